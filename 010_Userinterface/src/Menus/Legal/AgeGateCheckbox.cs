/*
 * A checkbox built on CheckBoxBase that layers an empty-box bitmap, a checked-box bitmap, a
 * checkmark bitmap and a right-aligned label sitting to the left of the box. Whenever the label
 * text changes, the hit rectangle is rebuilt from the label's measured text width, so the hit area
 * stretches left over the text as well as the box. RefreshDisplay picks which background shows
 * from Checked.
 */
using UserInterface.Controls;
using UserInterface.Assets;
using common = UserInterface.Assets.common;

using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Utilities;
using Ixtarex.Aspects;

namespace UserInterface.Menus.Legal
{
	class AgeGateCheckbox : CheckBoxBase
	{
		private TextBase _label;
		private BitmapBase _background_off;
		private BitmapBase _background_on;

		public TextBase TextField
		{
			get
			{
				return _label;
			}
		}

		public string LabelText
		{
			get
			{
				return _label.Text;
			}
			set
			{
				_label.Text = value;
				RefreshHitRect();
			}
		}

		public float CheckboxX
		{
			get{
				// HitRect.X is negative, so this is the left edge of the hit area including the
				// label, not of the box itself. For example, X = 100 and TextWidth = 86 give
				// HitRect.X = -100, so the result is 0.
				return this.X + HitRect.X;
			}
		}

		private float _boxSize = 48f;

		public AgeGateCheckbox()
		{
			_background_off = new BitmapBase("Menus/assets/png/tutorial/race_tutorial/checkbox_empty.png", false, 50f, 50f);
			_background_off.Height = _background_off.Width = _boxSize;
			_background_off.Name = "background_off";
			AddChild(_background_off);

			_background_on = new BitmapBase("Menus/assets/png/tutorial/race_tutorial/checkbox_checked.png", false, 50f, 50f);
			_background_on.Height = _background_on.Width = _boxSize;
			_background_on.Name = "background_on";
			AddChild(_background_on);

			mc_on = new BitmapBase("Menus/assets/png/" + common.checkmark, false, 50f, 50f);
			// Width is fixed first and ScaleY then copies ScaleX, which keeps the checkmark's
			// aspect ratio.
			mc_on.Width = 64f;
			mc_on.ScaleY = mc_on.ScaleX;
			mc_on.Y = -10f;
			mc_on.Name = "mc_on";
			AddChild(mc_on);

			_label = new TextBase(); 
			_label.Name = "tf_label";
			// The 200-wide label starts at -214 and ends at -14, leaving the same 14-pixel gap
			// before the box that RefreshHitRect adds.
			_label.X = -214f;
			_label.Width = 200f;
			_label.Height = _boxSize;
			_label.FontSize = 30;
			_label.FontName = "Raleway_SemiBoldItalic";
			_label.TextColor = 0xEAECF6;
			_label.Align = TextFormatAlign.Right;
			_label.VAlign = TextFormatVAlign.Middle;
			AddChild(_label);

			// Must run after the label exists because it reads _label.TextWidth.
			RefreshHitRect();
			Checked = false;
		}

		private void RefreshHitRect()
		{
			// Example: TextWidth 120 gives an offset of 134, so the rect spans x -134 to 48 (width
			// 182) and y -25 to 73, which is 25 beyond the 48-pixel box on each side.
			int labelOffsetX = _label.TextWidth + 14;
			HitRect = new Rectangle(-labelOffsetX, -25f, _boxSize + labelOffsetX, _boxSize + 50f);
		}

		protected override void RefreshDisplay()
		{
			base.RefreshDisplay();

			_background_off.Visible = !Checked;
			_background_on.Visible = Checked;
		}
	}
}
