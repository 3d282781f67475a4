/*
 * Shows a full-width popup over a dimming layer. It picks the confirm window when the data is
 * confirm data and the plain window otherwise. It then copies the title and description into the
 * window, routes the close button to one handler and starts the window's reveal animation.
 */
using System;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Popups;
using UserInterface.Utilities;

namespace UserInterface.Widgets.FullWidthWindow
{
	internal class FullWidthAdaptablePopup : PopupBase
	{
		private FullWidthAdaptablePopupData _popupData;
		private Sprite _menuBlocker;
		private FullWidthAdaptableBaseWindow _window;

		public override void Show(PopupData data)
		{
			base.Show(data);
			_popupData = data.Data as FullWidthAdaptablePopupData;

			_menuBlocker = new Sprite();
			AddChild(_menuBlocker);
			// The blocker is a filled rectangle over the whole viewport, drawn at 70% opacity.
			Draw.DrawRectangle(LocalViewport, 0x152E43, _menuBlocker);
			_menuBlocker.Alpha = 0.7f;

			if (_popupData is FullWidthAdaptableConfirmPopupData confirmPopupData)
			{
				var confirmWindow = Create<FullWidthAdaptableConfirmWindow>();
				confirmWindow.ConfirmAction = confirmPopupData.ConfirmAction;
				// OK and Cancel close through the same handler as the close button.
				confirmWindow.CloseAction = OnCloseButtonClicked;
				_window = confirmWindow;
			}
			else
			{
				_window = Create<FullWidthAdaptableBaseWindow>();
			}

			_window.Title.Text = _popupData.Title;
			_window.Description.Text = _popupData.Description;

			_window.closeButton.onClick += OnCloseButtonClicked;
			AddChild(_window);
			_window.PlayAnim();
		}

		private void OnCloseButtonClicked()
		{
			// A CloseAction supplied by the caller replaces the default Hide, so closing is then
			// left to that caller.
			if (_popupData.CloseAction != null)
			{
				_popupData.CloseAction.Invoke();
			}
			else
			{
				Hide();
			}
		}
	}

	class FullWidthAdaptablePopupData
	{
		public string Title;
		public string Description;
		public Action CloseAction;
	}
	
	class FullWidthAdaptableConfirmPopupData : FullWidthAdaptablePopupData
	{
		public Action<bool> ConfirmAction;
	}
}
