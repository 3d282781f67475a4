/*
 * A confirm variant of the full-width window. OK and Cancel report true or false through
 * ConfirmAction and then call CloseAction, and either of these may be unset. The button handlers
 * are attached when the window is added to the stage and detached when it is removed.
 */
using System;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Util;
using System.ComponentModel;

namespace UserInterface.Widgets.FullWidthWindow
{
	[UIAsset("Menus/UITemplates/popup/full_width_popup/full_width_confirm_popup.ui")]
	internal class FullWidthAdaptableConfirmWindow : FullWidthAdaptableBaseWindow
	{
		public Action<bool> ConfirmAction;
		public Action CloseAction;

		[Category("Sprites")]
		public FancyButtonAnimated OkButton { get; set; }

		[Category("Sprites")]
		public FancyButtonAnimated CancelButton { get; set; }

		public FullWidthAdaptableConfirmWindow()
		{
			AddedToStage += Init;
			RemovedFromStage += Destroy;
		}

		private void Init(object sender, EventArgs e)
		{
			// Each button is checked for null, so a template without it is simply skipped.
			if (OkButton != null)
				OkButton.onClick += OnOkButtonClicked;	
			if (CancelButton != null)
				CancelButton.onClick += OnCancelButtonClicked;
		}

		private void Destroy(object sender, EventArgs e)
		{
			if (OkButton != null)
				OkButton.onClick -= OnOkButtonClicked;
			if (CancelButton != null)
				CancelButton.onClick -= OnCancelButtonClicked;
		}

		private void OnOkButtonClicked()
		{
			ConfirmAction?.Invoke(true);
			CloseAction?.Invoke();
		}

		private void OnCancelButtonClicked()
		{
			ConfirmAction?.Invoke(false);
			CloseAction?.Invoke();
		}
	}
}
