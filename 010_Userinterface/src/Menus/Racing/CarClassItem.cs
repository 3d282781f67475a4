/*
 * Builds a fixed-height, selectable row showing a right-aligned label over two stacked black
 * rectangles, one tinted for the selected state. The Selected setter switches which rectangle is
 * visible. SetContent only stores the CarClass. TrialsMenuArg is a plain holder of a class ID,
 * chapter ID and campaign type.
 */
using Game.Data.Cars;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using UserInterface.Utilities;

namespace UserInterface.Menus.Racing
{
	public class TrialsMenuArg
	{
		public string CarClassID;

		/// <summary>
		/// Defaults to an empty string rather than null.
		/// </summary>
		public string ChapterID = string.Empty;

		public Game.Data.ChapterType CampaignType = Game.Data.ChapterType.Trials;
	}
	public class CarClassItem : ContainerControl, IFastAccess
	{
		public bool _selected = false;

		private RectangleSprite _bg;

		private RectangleSprite _bgSelected;

		private TextBase _label;

		public CarClass Data;

		private float _width;

		private float _height = 150f;

		public string Label
		{
			get
			{
				return _label.Text;
			}
			set
			{
				_label.Text = value;
			}
		}

		public bool Selected
		{
			get
			{
				return _selected;
			}
			set
			{
				// Exactly one background is visible at a time: _bg when unselected, _bgSelected
				// when selected.
				_selected = value;
				_bg.Visible = !_selected;
				_bgSelected.Visible = _selected;
			}
		}

		public CarClassItem(float width)
		{
			_width = width;
			// Init reads _width and _height, so _width must be assigned first.
			Init();
		}

		public void SetContent(CarClass data)
		{
			// The label text is not changed here; callers set Label separately.
			Data = data;
		}

		private void Init()
		{
			base.AnchorBounds = new Rectangle(0f, 0f, _width, _height);
			_bg = new RectangleSprite(base.AnchorBounds, Color32.Black);
			base.AddChild(_bg);
			_bgSelected = new RectangleSprite(base.AnchorBounds, Color32.Black);
			_bgSelected.Visible = false;
			base.AddChild(_bgSelected);
			Colorize.Tint(_bgSelected, 8618883u);
			_label = new TextBase();
			_label.FontName = "rajdhani_semibold";
			_label.TextColor = 16768374u;
			_label.Name = "_label";
			_label.VAlign = TextFormatVAlign.CENTER;
			_label.Align = TextFormatAlign.RIGHT;
			_label.Width = base.AnchorBounds.Width;
			_label.Height = base.AnchorBounds.Height;
			_label.FontSize = 65;
			// This later assignment wins, leaving the label 75 tall inside the 150-tall row.
			_label.Height = 75f;
			_label.AntiSpillType = AntiSpillType.None;
			_label.HtmlText = "X300";
			base.AddChild(_label);
		}
	}
}
