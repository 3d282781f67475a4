/*
 * A single-line text entry built from two overlapping textfields: a near-invisible input field
 * that receives typing and a visible field that shows the same text. On each text change, the
 * input text is passed through the localization component's ApplyIdealFont and written into the
 * visible field as HTML. The nine-slice background sits above an almost transparent hit-area
 * bitmap that reaches 50 units past each edge, which enlarges the clickable region. The change
 * handler is attached in the constructor, reattached on stage entry and detached on removal.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using System;
using Ixtarex.Aspects;

namespace UserInterface.Widgets
{
	internal class TextInputField : Control
	{
		private Textfield _inputField;
		
		private Textfield _inputFieldVisual;

		private LocalizationComponent _localization;

		public string text
		{
			get
			{
				// Metrics are refreshed before the text is read. The getter returns null and the
				// setter does nothing if the input field is absent.
				_inputField?.ForceUpdateMetrics();
				return _inputField?.Text;
			}

			set
			{
				if(_inputField != null)
				{
					_inputField.Text = value;
				}
			}
		}

		private const float _margins = 20f;

		#region Public Methods

		public TextInputField(float width, float height,
			float inputOffset = 0, int maxCharacters = 32,
			string bgImage = "./Menus/assets/png/common/panel_bg.png",
			Borders nineSliceBorder = default,
			string fontName = "roboto_regular",
			uint textColor = 0x3A3532)
		{
			AnchorBounds = new Rectangle(0f, 0f, width, height);

			NineSliceSprite bg = new NineSliceSprite(bgImage, width, height,
				nineSliceBorder.Top, nineSliceBorder.Right, nineSliceBorder.Bottom, nineSliceBorder.Left);

			// The background ignores the mouse, so clicks reach the hit area and the textfields.
			bg.MouseEnabled = bg.MouseChildren = false;

			AddChild(bg);

			// Example with width 400 and height 80: the hit area is 500 by 180 at (-50, -50),
			// covering 50 units on every side.
			Controls.BitmapBase hitArea = new Controls.BitmapBase(UserInterface.Assets.common.panel_bg, false, 50f, 50f);

			hitArea.Width = width + 100f;
			hitArea.Height = height + 100f;

			hitArea.X = -50f;
			hitArea.Y = -50f;

			hitArea.Alpha = 0.00001f;

			// Index 0 places it beneath the background and both textfields.
			AddChildAt(hitArea, 0);

			_inputFieldVisual = new Textfield();

			_inputFieldVisual.MaxChars = maxCharacters;

			

			_inputFieldVisual.MouseEnabled = true;
			_inputFieldVisual.FontSize = 30;
			_inputFieldVisual.AntiSpillType = AntiSpillType.None | AntiSpillType.None;
			_inputFieldVisual.FontName = fontName;
			_inputFieldVisual.TextColor = textColor;
			_inputFieldVisual.Align = TextFormatAlign.Left;
			_inputFieldVisual.VAlign = TextFormatVAlign.Middle;
			_inputFieldVisual.Multiline = false;

			// Example with width 400, height 80 and inputOffset 30: the field is 310 by 40 at (50,
			// 20).
			_inputFieldVisual.Width = width - _margins * 2f - inputOffset;
			_inputFieldVisual.Height = height - _margins * 2f;

			_inputFieldVisual.X = _margins + inputOffset;
			_inputFieldVisual.Y = _margins;

			// HitRect is in the field's own coordinates. Subtracting inputOffset cancels the
			// offset part of the field's X, so in widget coordinates the left edge stays at -30
			// (the 20 margin minus 50) whatever the offset.
			_inputFieldVisual.HitRect = new Rectangle(-50f - inputOffset, -50f, width + 100f, height + 100f);


			AddChild(_inputFieldVisual);

			_inputField = new Textfield();
			_inputField.TextfieldType = TextfieldType.Input;

			_inputField.MaxChars = maxCharacters;

			// Effectively invisible; what the user sees is _inputFieldVisual, which was added
			// earlier and is drawn beneath it.
			_inputField.Alpha = 0.00001f;

			_inputField.MouseEnabled = true;
			_inputField.FontSize = 30;
			_inputField.AntiSpillType = AntiSpillType.None | AntiSpillType.None;
			_inputField.FontName = fontName;
			_inputField.TextColor = textColor;
			_inputField.Align = TextFormatAlign.Left;
			_inputField.VAlign = TextFormatVAlign.Middle;

			_inputField.Multiline = false;

			_inputField.Width = width - _margins * 2f - inputOffset;
			_inputField.Height = height - _margins * 2f;

			_inputField.X = _margins + inputOffset;
			_inputField.Y = _margins;

			_inputField.HitRect = new Rectangle(-50f - inputOffset, -50f, width + 100f, height + 100f);
			
			

			AddChild(_inputField);

			_inputField.TextChanged += OnTextChanged;

			AddedToStage += OnAddedToStage;
			RemovedFromStage += Destroy;
		}
		#endregion Public Methods

		#region Private Methods

		private void OnAddedToStage(object sender, EventArgs e)
		{
			// Looked up on stage entry; OnTextChanged also looks it up if text changes before the
			// widget is on stage.
			_localization = Game.GameDll.World.GetGlobalComponent<LocalizationComponent>();
			// Removing the handler first keeps a single subscription, since the constructor
			// already attached it and Destroy detaches it before any re-entry.
			_inputField.TextChanged -= OnTextChanged;
			_inputField.TextChanged += OnTextChanged;
		}

		private void Destroy(object sender, EventArgs e)
		{
			_inputField.TextChanged -= OnTextChanged;
		}

		private void OnTextChanged(object sender, EventArgs args)
		{
			_localization = _localization ?? Game.GameDll.World.GetGlobalComponent<LocalizationComponent>();
			// After each change, the visible field shows the hidden field's text in the HTML form
			// that ApplyIdealFont returns.
			_inputFieldVisual.HtmlText = _localization.ApplyIdealFont(_inputField.Text);
		}
		#endregion Private Methods
	}
}
