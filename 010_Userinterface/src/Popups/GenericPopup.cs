/*
 * Shows a message popup built from a GenericPopupData. It draws a full-viewport, near-transparent
 * blocker, then a centred TopBarWindow holding a title and a centred multiline description, with
 * one button per button entry in its bottom bar. Show needs PopupData whose Data is a
 * GenericPopupData. Tokens 1 and 2 name _window and _popupData for the token-based get and set,
 * and other keys are resolved through PopupBase.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Popups.Params;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using Rectangle = Ixtarex.Engine.UI.Flash.Geom.Rectangle;

namespace UserInterface.Popups
{
	internal class GenericPopup : PopupBase, IFastAccess
	{
		#region Auto-generated Code

		[Aspect(Scope = "Global")]
		[AspectClassTransformation]
		[ReplaceAspect]
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			// Above level zero the call goes to PopupBase with the level reduced by one, so only
			// level-zero tokens reach this switch.
			if (level > 0) { base.SetFastValueAtLevel(token, --level, value); return; }
			switch (token)
			{
				case 1:
					this._window = (TopBarWindow)value;
					break;
				case 2:
					this._popupData = (GenericPopupData)value;
					break;
				default:
					throw new FastAccessException(token);
			}
		}

		[Aspect(Scope = "Global")]
		[AspectClassTransformation]
		[ReplaceAspect]
		object IFastAccess.GetFastValue(int token, int level)
		{
			if (level > 0) return base.GetFastValueAtLevel(token, --level);
			switch (token)
			{
				case 1: return this._window;
				case 2: return this._popupData;
				default:
					throw new FastAccessException(token);
			}
		}

		[OriginalCode("0.1/FastAccessWeaver", "1.3.3")]
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static new int GetFastTokenAndAdjustLevel(FastTokenKey fastTokenKey, int level)
		{
			// The map is built on the first call. The method is synchronized, so two callers
			// cannot both create it.
			if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>
			{
				{ new FastTokenKey("[UserInterface.dll]UserInterface.Popups.GenericPopup", "_window"), 1 },
				{ new FastTokenKey("[UserInterface.dll]UserInterface.Popups.GenericPopup", "_popupData"), 2 },
			};

			int fastToken;
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out fastToken))
			{
				fastToken = PopupBase.GetPopupBaseFastToken(fastTokenKey, level + 1);
			}
			else
			{
				// A found token carries its level in the top byte. For example, _popupData at
				// level 1 gives 2 | (1 << 24) = 16777218.
				fastToken |= level << 24;
			}

			return fastToken;
		}
		#endregion
		private TopBarWindow _window;
		private GenericPopupData _popupData;

		private const float _hMargins = 50;
		private const float _vMargins = 50;

		private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;

		public GenericPopup()
		{
			Name = "GenericPopup";
		}

		public override void OnBackKeyPress()
		{
			base.OnBackKeyPress();
		}

		public override void Show(PopupData data)
		{
			base.Show(data);

			var bounds = LocalViewport;


			// The as cast yields null for any other data type, and the CloseCallBack check below
			// then throws.
			_popupData = data.Data as GenericPopupData;

			Sprite blocker = new Sprite();
			AddChild(blocker);

			// The blocker is added before the window, so the window draws above it and taps
			// outside the window reach the blocker.
			Draw.DrawRectangle(bounds, 0x00, blocker);

			blocker.Alpha = 0.00001f;


			// With a close callback set, a tap outside only runs that callback and does not hide
			// the popup. Without one, the tap hides it.
			if (_popupData.CloseCallBack != null)
			{
				blocker.TouchTap += OnBlockerClick;
			}
			else
			{
				blocker.TouchTap += (sender, touchEvent) => Hide();
			}


			_window = new TopBarWindow(data.title, TopBarWindow.Style.Popup, _popupData.footerHeight);
			_window.HAnchor = HorizontalAnchor.CENTER;
			_window.VAnchor = VerticalAnchor.CENTER;

			_window.closeButton.Visible = _popupData.showCloseButton;
			_window.closeButton.onClick += Hide;

			AddChild(_window);

			// Desc
			Textfield desc = new Textfield();
			desc.FontName = "Raleway_SemiBoldItalic";
			desc.TextColor = 0x34424e;
			desc.X = _hMargins;
			// The description spans the content width minus both margins, so a content width of
			// 900 gives 800 at X 50. The bottom margin is taken off only when the footer height is
			// zero.
			desc.Width = _window.content.AnchorBounds.Width - 2 * _hMargins;
			desc.Height = _window.content.AnchorBounds.Height;
			if (_popupData.footerHeight == 0) desc.Height -= _vMargins;
			desc.Align = TextFormatAlign.Center;
			desc.VAlign = TextFormatVAlign.Center;
			desc.AntiSpillType = AntiSpillType.None;
			desc.FontSize = _popupData.descFontSize;
			desc.Multiline = true;
			desc.Text = data.desc;
			_window.content.AddChild(desc);


			// Buttons
			foreach (GenericPopupData.ButtonData buttonData in _popupData.buttons)
			{
				FancyButton button = MenuUtils.CreateNineSliceButton(320, 80, buttonData.img, buttonData.name, 40, 0x3a3532);
				// Each iteration gets its own buttonData, so every button keeps its own callback.
				button.onClick += () =>
				{
					Click(buttonData.callback);
				};
				button.Name = buttonData.labelSFX;
				_window.bottomBar.AddChild(button);
			}

			HorizontalLayout buttonLayout = new HorizontalLayout
			{
				HAnchor = HorizontalAnchor.CENTER,
				VAnchor = VerticalAnchor.CENTER,
				HSpacing = 20,
				Container = _window.bottomBar
			};

			// The layout runs after all buttons are in the bottom bar, so it centres the whole row
			// with 20 units between buttons.
			buttonLayout.UpdateLayout();
		}

		void OnBlockerClick(object sender, TouchEventArgs touchEvent)
		{
			_popupData.CloseCallBack.Invoke();
		}

		void Click(Action callback)
		{
			// A null callback is skipped and the popup still hides.
			callback?.Invoke();
			Hide();
		}
	}
}
