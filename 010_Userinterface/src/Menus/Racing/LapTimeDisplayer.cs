/*
 * Stacks lines of text, such as lap times, down a fixed-size panel, each sliding down into its row
 * while fading in. Rows are 75 high, and a counter of shown lines picks the next row until
 * ClearText removes them all.
 */
using Game;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using System.Collections.Generic;
using UserInterface.Config;
using UserInterface.Controls;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Menus.Racing
{
	public class LapTimeDisplayer : ContainerControl
	{
		ContainerControl _textContainer;
		Tween _textAnim;

		/// <summary>
		/// Number of lines now shown, which is also the row index for the next AddText.
		/// </summary>
		int _nbOfText = 0;
		float _textHeight = 75;
		float _textMargin = 35;

		float _width;
		float _height;

		List<TextBase> _textList;

		public LapTimeDisplayer(float width, float height) : base()
		{
			_width = width;
			_height = height;

			AddedToStage += Init;
		}

		private void Init(object sender, System.EventArgs e)
		{
			AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, _width, _height);

			_textContainer = new ContainerControl();
			AddChild(_textContainer);

			_textList = new List<TextBase>();
		}

		/// <summary>
		/// Needs Init to have run, as _textContainer and _textList are created there.
		/// </summary>
		public void AddText(string text)
		{
			var t = CreateText();
			t.Text = text;
			_textContainer.AddChild(t);

			_textList.Add(t);

			t.Alpha = 0f;
			// Starts at half its final row height and moves down, e.g. the third line (index 2)
			// goes from Y 75 to 150.
			t.Y = (_textHeight * _nbOfText) * 0.5f;
			// Only the newest line's tween is kept in _textAnim.
			_textAnim = Tween.To(t, 0.37f * 1000, new TweenProperties(
				 new
				 {
					 Y = ((_nbOfText) * _textHeight),
					 Alpha = 1f
				 }, 0f, Easing.Quartic.EaseOut
				));

			_nbOfText++;

		}

		public void ClearText()
		{
			_textContainer.RemoveAllChildren();
			// Resetting the count makes the next line start again at the top row.
			_nbOfText = 0;
		}

		private TextBase CreateText()
		{
			var textBase = new TextBase
			{
				Name = "textfield",
				Width = AnchorBounds.Width - _textMargin,
				Height = _textHeight,
				X = _textMargin,
				FontSize = 40,
				FontName = "rajdhani_semibold",
				TextColor = 0xb8f1ff,
				Filters = TextColors.BlueShadow,
				Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.LEFT,
				VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.Center,
				MouseEnabled = false
			};

			return textBase;
		}
	}
}
