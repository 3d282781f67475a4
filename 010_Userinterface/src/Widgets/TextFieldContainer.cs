/*
 * Wraps an assigned input textfield, edit icon and nine-slice background, and switches them
 * between an editable look and a greyed, non-editable look. UpdateVisuals runs when IsDisabled is
 * set and when the control is added to the stage, and it does nothing until all three parts are
 * assigned. While the control is on stage, a text-change handler forces uppercase when IsUppercase
 * is set and reapplies the font. The handler is removed when the control leaves the stage.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Sprites;
using System;
using Ixtarex.Engine.UI.Flash.Display;
using System.ComponentModel;
using UserInterface.Utilities;

namespace UserInterface.Widgets
{
	public class TextFieldContainer : ContainerControl
	{
		private bool isDisabled;

		[Category("Sprites")]
		public Textfield InputTextfield { get; set; }

		[Category("Sprites")]
		public ImageSprite EditSprite { get; set; }

		[Category("Sprites")]
		public NineSliceSprite BackgroundSprite { get; set; }

	
		public bool IsDisabled
		{
			get
			{
				return isDisabled;
			}
			set
			{
				isDisabled = value;
				UpdateVisuals();
			}
		}

		
		public bool IsUppercase { get; set; }

		public TextFieldContainer()
		{
			AddedToStage += OnAddedToStage;
			RemovedFromStage += OnRemovedFromStage;
		}

		private void OnRemovedFromStage(object sender, EventArgs e)
		{
			InputTextfield.TextChanged -= InputTextfield_TextChanged;
		}


		private void OnAddedToStage(object sender, EventArgs e)
		{
			UpdateVisuals();
			// These limits are reapplied on every stage entry: one line and 20 characters.
			InputTextfield.MaxLines = 1;
			InputTextfield.MaxChars = 20;
			InputTextfield.TextChanged += InputTextfield_TextChanged;
		}

		private void InputTextfield_TextChanged(object sender, EventArgs args)
		{
			if (IsUppercase)
			{
				InputTextfield.Text = InputTextfield.Text.ToUpper();
			}

			// Set the font again after each text change, to avoid a "bug" with the saira italic font
			InputTextfield.FontName = "SairaExtraCondensed-BoldItalic";
		}

		private void UpdateVisuals()
		{
			// Setting IsDisabled before the parts are assigned only stores the flag, and
			// OnAddedToStage applies it later.
			if (
				BackgroundSprite != null && 
				EditSprite != null && 
				InputTextfield != null
			)
			{
				if (isDisabled)
				{
					BackgroundSprite.ImagePath = "Menus/assets/png/newUIAssets/nine_slice/textfield_grey.png";
					Colorize.Tint(EditSprite, 0xC9C9C9);
					Colorize.Tint(InputTextfield, 0xC9C9C9);
					// The Dynamic type shows text but takes no typing; the Input type set below
					// restores editing.
					InputTextfield.TextfieldType = TextfieldType.Dynamic;
					return;
				}

				BackgroundSprite.ImagePath = "Menus/assets/png/newUIAssets/nine_slice/textfield.png";
				Colorize.ClearColorTransform(EditSprite);
				Colorize.ClearColorTransform(InputTextfield);
				InputTextfield.TextfieldType = TextfieldType.Input;
			}
		}
	}
}
