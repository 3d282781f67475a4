/*
 * A fixed-size shop tab button that stacks two nine-slice backgrounds under one label. The
 * constructor stores the size and builds the children, and SetContent later fills the label with a
 * localized submenu name. Selected swaps which background shows and recolors the label.
 */
using Game.Data;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using UI = Ixtarex.Engine.UI;
using Ixtarex.Aspects;
using static Game.Utils.LocStringExtensions;
using UserInterface.Utilities;

namespace UserInterface.Menus.Shop
{
	public class ShopBottomTabs : UI.Controls.ContainerControl, IFastAccess
	{
		bool _selected;
		NineSliceSprite _bg;
		NineSliceSprite _bgSelected;
		TextBase _label;
		SubMenuType _data;
		float _width;
		float _height;
		const float _hMargin = 10f;

		public string Label
		{
			get { return _label.Text; }
			set { _label.Text = value; }
		}

		public bool Selected
		{
			get { return _selected; }
			set
			{
				// Exactly one background is visible at a time, and the label color follows the
				// same flag.
				_selected = value;
				_bgSelected.Visible = _selected;
				_bg.Visible = !_selected;

				_label.TextColor = _selected
					? (uint)0xB8F1FF
					: (uint)0x617B9D;
			}
		}

		public ShopBottomTabs(float width, float height)
		{
			_width = width;
			_height = height;

			// Init reads _width and _height, so they must be stored first.
			Init();

			// With children blocked from mouse input, events target the button itself rather than
			// its sprites or label.
			MouseChildren = false;
			Name = "ShopBottomTabButton";
		}

		public void SetContent(SubMenuType data)
		{
			_data = data;
			Label = _data.MenuNameID.LocString(false);
		}

		void Init()
		{
			AnchorBounds = new Rectangle(0, 0, _width, _height);

			_bg = new NineSliceSprite(
				"Menus/assets/png/" + Assets.common.tab_top_notselected,
				_width, _height,
				0, 20,
				0, 20
			);
			Colorize.Tint(_bg, 0x2E4765, 90);
			AddChild(_bg);

			// Built from the same image as _bg and added on top of it, it stays hidden until
			// selected, so only the tint tells the two states apart.
			_bgSelected = new NineSliceSprite(
				"Menus/assets/png/" + Assets.common.tab_top_notselected,
				_width, _height,
				0, 20,
				0, 20
			);
			_bgSelected.Visible = false;
			Colorize.Tint(_bgSelected, 0x00ABFF, 90);
			AddChild(_bgSelected);

			_label = new TextBase();
			// Twenty narrower, offset by _hMargin: a 200-wide tab puts the text between 10 and
			// 190.
			_label.Width = _width - 20;
			_label.Height = _height;
			_label.FontName = "rajdhani_semibold";
			_label.TextColor = 0x617B9D;
			_label.Align = TextFormatAlign.CENTER;
			_label.VAlign = TextFormatVAlign.Bottom;
			_label.FontSize = 38;
			_label.AntiSpillType = AntiSpillType.None;
			_label.X = _hMargin;
			AddChild(_label);
		}
	}
}
