/*
 * A fixed 300 by 95 tab button that shows one of two nine-slice backgrounds and one of two label
 * colours, depending on its Selected flag. Its caption is set through Label. The constructor
 * builds all children before clearing the selection, because the Selected setter writes to the
 * sprites and the label.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using UserInterface;
using UserInterface.Controls;

namespace UserInterface.Menus.CarCenter
{
	public class CarProjectOrderButton : Ixtarex.Engine.UI.Controls.Control
	{
		private bool _selected;

		private string _text;

		private TextBase _label;

		private NineSliceSprite _bg;

		private NineSliceSprite _bgSelected;

		public bool Selected
		{
			get
			{
				return _selected;
			}
			// Exactly one background is visible at a time, and the label colour follows. This
			// relies on Init having created _bgSelected, _bg and _label.
			set
			{
				_selected = value;
				_bgSelected.Visible = _selected;
				_bg.Visible = !_selected;
				if (_selected)
				{
					_label.TextColor = 12124159u;
				}
				else
				{
					_label.TextColor = 6388637u;
				}
			}
		}

		public string Label
		{
			get
			{
				return _text;
			}
			set
			{
				_text = value;
				_label.Text = _text;
			}
		}

		public CarProjectOrderButton()
		{
			Init();
			// Going through the property rather than the field hides _bgSelected and replaces the
			// colour Init gave the label with the unselected one.
			Selected = false;
		}

		private void Init()
		{
			base.AnchorBounds = new Rectangle(0f, 0f, 300f, 95f);
			_bg = new NineSliceSprite("Menus/assets/png/" + Assets.common.bg_tab, base.AnchorBounds.Width, base.AnchorBounds.Height, 0f, 28f, 0f, 28f);
			AddChild(_bg);
			_bgSelected = new NineSliceSprite("Menus/assets/png/" + Assets.common.tab_selected, base.AnchorBounds.Width, base.AnchorBounds.Height, 0f, 28f, 0f, 28f);
			// Both backgrounds cover the same bounds. The label is added last, so it draws above
			// whichever background is visible.
			AddChild(_bgSelected);
			_label = new TextBase();
			_label.FontName = "rajdhani_semibold";
			_label.TextColor = 12124159u;
			_label.Align = TextFormatAlign.Center;
			_label.VAlign = TextFormatVAlign.Middle;
			_label.FontSize = 40;
			_label.AntiSpillType = AntiSpillType.None;
			_label.Width = base.AnchorBounds.Width;
			_label.Height = base.AnchorBounds.Height;
			AddChild(_label);
		}
	}
}
