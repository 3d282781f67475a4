/*
 * Drives a clan-creation form built from a UI template: it labels the name and motto fields and
 * mirrors the name field into a full-width input while the on-screen keyboard is shown. When the
 * view is added to the stage, it hides the emblem button, sets the localized labels, subscribes to
 * the keyboard show and hide events, and copies the name field's character limit to the full-width
 * input. When the keyboard shows, the name text is copied into the positioned full-width field.
 * When the keyboard hides, the text is copied back and the full-width field is hidden. Removal
 * from the stage drops every subscription.
 */
using System;
using System.ComponentModel;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Components.Generic;
using UserInterface.Controls;
using UserInterface.Menus.EmpireBrand;
using UserInterface.Widgets;
using UserInterface.Utilities;
using Ixtarex.Aspects;
namespace UserInterface.Menus.Social
{
	[UIAsset("Menus/UITemplates/menu/clans/clans_creation_design.ui")]
	[GenerateReactiveProperties]
	internal class CreateClanView : ContainerControl
	{
		[Category("Sprites")]
		public TextFieldContainer NameTextInput
		{
			get;
			set;
		}

		[Category("Sprites")]
		public TextFieldContainer MottoTextInput
		{
			get;
			set;
		}

		[Category("Sprites")]
		public FancyButtonAnimated EditEmblemButton
		{
			get;
			set;
		}

		[Category("Sprites")]
		public ImageSprite EmblemSprite
		{
			get;
			set;
		}

		[Category("Sprites")]
		public TextBase NameText
		{
			get;
			set;
		}

		[Category("Sprites")]
		public TextBase MottoText
		{
			get;
			set;
		}

		[Category("Sprites")]
		public FullWidthTextInput FullWidthInput
		{
			get;
			set;
		}

		/// <summary>
		/// The input system is looked up from the application on each access rather than cached, so
		/// it may be null; every use checks it first.
		/// </summary>
		private InputManager _inputManager => GameApplication.Instance.GetSystem<InputManager>();

		public CreateClanView()
		{
			base.AddedToStage += CreateClanView_AddedToStage;
			base.RemovedFromStage += CreateClanView_RemovedFromStage;
		}

		private void CreateClanView_RemovedFromStage(object sender, EventArgs e)
		{
			// Removing the stage handlers here means setup runs only on the first add, because the
			// constructor is the only place they are attached.
			base.AddedToStage -= CreateClanView_AddedToStage;
			base.RemovedFromStage -= CreateClanView_RemovedFromStage;
			if (_inputManager != null)
			{
				_inputManager.KeyboardWillShow -= OnKeyboardWillShow;
				_inputManager.KeyboardWillHide -= OnKeyboardWillHide;
			}
		}

		private void CreateClanView_AddedToStage(object sender, EventArgs e)
		{
			EditEmblemButton.Visible = false;
			if (NameText != null && MottoText != null)
			{
				NameText.Text = "menu.CLAN_NAME_INPUT_LABEL".LocString();
				MottoText.Text = "menu.CLAN_MOTTO_INPUT_LABEL".LocString();
			}
			if (_inputManager != null)
			{
				_inputManager.KeyboardWillShow += OnKeyboardWillShow;
				_inputManager.KeyboardWillHide += OnKeyboardWillHide;
			}
			if (NameTextInput != null && FullWidthInput?.TextField != null)
			{
				// Matching MaxChars keeps the full-width field from accepting a longer name than
				// the template's name field allows.
				FullWidthInput.TextField.MaxChars = NameTextInput.InputTextfield.MaxChars;
			}
		}

		private void OnKeyboardWillHide(object sender, KeyboardEventArgs e)
		{
			if (NameTextInput != null && FullWidthInput?.TextField != null)
			{
				// The full-width field is where typing happened, so its text is written back into
				// the real name input before it is hidden.
				NameTextInput.InputTextfield.Text = FullWidthInput.TextField.Text;
				FullWidthInput.Visible = false;
			}
		}

		private void OnKeyboardWillShow(object sender, KeyboardEventArgs e)
		{
			if (NameTextInput != null && FullWidthInput?.TextField != null)
			{
				// The field is positioned from the keyboard event first, then given a synthetic
				// tap at a zero position, as a user touch would.
				FullWidthInput.UpdatePosition(e);
				FullWidthInput.TextField.Text = NameTextInput.InputTextfield.Text;
				FullWidthInput.Visible = true;
				FullWidthInput.TextField.DispatchTouchTap(new TouchEventArgs(TouchEventArgs.TouchType.TAP, true, true, 0, false, default(Vector2), default(Vector2)));
			}
		}

		private void OpenLogoEditor()
		{
			PlayerUtils.Root?.MenuStack.Push(typeof(CreateEmpireLogoMenu));
		}
	}
}
