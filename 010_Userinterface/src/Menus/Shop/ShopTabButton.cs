/*
 * A shop tab button with two nine-slice backgrounds that Selected swaps, a centered label and a
 * notification badge. Init builds these children from the size fields set in the constructor.
 * SetContent with a TokenTabs value sets the filter and a localized label, and SetContent with a
 * MenuType only stores Data.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Game;
using Game.Data;
using Game.Utils;
using UserInterface.Controls;
using UserInterface.Menus.ProductionCoodinator;
using UserInterface.Widgets;
using static Game.Utils.LocStringExtensions;

namespace UserInterface.Menus.Shop
{
	public class ShopTabButton : ContainerControl
	{
		float _width;
		float _heigth;
		bool _isFirst;

		int _notifications;
		bool _selected;

		NineSliceSprite _bg;
		NineSliceSprite _bgSelected;
		TextBase _label;
		Notification _notification;

		float _hMargin = 30f;
		
		/// <summary>
		/// Any nonzero count shows the badge, negatives included, and the value is always passed to
		/// the badge.
		/// </summary>
		public int Notifications
		{
			get 
			{
				return _notifications;
			}
			set  
			{
				_notifications = value;
				_notification.Visible = _notifications != 0;
				_notification.SetValue(_notifications);
			}
		}

		/// <summary>
		/// Selection swaps the visible background, the label color and the control Name between two
		/// fixed values.
		/// </summary>
		public bool Selected
		{
			get 
			{
				return _selected;
			}
			set 
			{
				_selected = value;
				_bgSelected.Visible = _selected;
				_bg.Visible = !_selected;

				if (_selected)
				{
					_label.TextColor = 0x436884;
					Name = "ShopTabButtonSelected"; 
				}
				else
				{					
					_label.TextColor = 0x61ACE1;
					Name = "ShopTabButton"; 
				}
			}
		}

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

		public MenuType Data
		{
			get; 
			private set;
		}

		public ProductionCoordinatorMenu.TokenTabs Filter
		{
			get; 
			private set;
		}
		
		/// <summary>
		/// Size fields must be set before Init, which reads them. MouseChildren is false so the
		/// button as a whole takes input.
		/// </summary>
		public ShopTabButton(float width, float heigth, bool isFirst = false)
		{
			_width = width;
			_heigth = heigth;
			_isFirst = isFirst;
			Init();

			MouseChildren = false;
			Name = "ShopTabButton"; 
		}

		/// <summary>
		/// Hides the badge. A filter with no case below leaves the label text unchanged.
		/// </summary>
		public void SetContent(ProductionCoordinatorMenu.TokenTabs data)
		{
			Filter = data;
			_notification.Visible = false;
			switch(Filter)
			{
				case ProductionCoordinatorMenu.TokenTabs.All:{ _label.Text = "menu.ALL_CAPS".LocString(); break; }
				case ProductionCoordinatorMenu.TokenTabs.Materials:{ _label.Text = "menu.MATERIAL_CAPS".LocString(); break; }
				case ProductionCoordinatorMenu.TokenTabs.Parts:{ _label.Text = "menu.PARTS_CAPS".LocString(); break; }
				case ProductionCoordinatorMenu.TokenTabs.Tools:{ _label.Text = "menu.TOOLS".LocString(); break; }
				case ProductionCoordinatorMenu.TokenTabs.Cars:{ _label.Text = "menu.CARS_CAPS".LocString(); break; }
				case ProductionCoordinatorMenu.TokenTabs.Event:{ _label.Text = "menu.EVENT".LocString(); break; }

			}
		}

		public void SetContent(MenuType data)
		{
			Data = data;
		}

		void Init()
		{
			AnchorBounds = new Rectangle(0, 0, _width, _heigth);

			// The unselected background is 35 wider than the tab. The selected one is 60 wider,
			// 120 taller and shifted 26 to the left.
			_bg = new NineSliceSprite("Menus/assets/png/" + Assets.common.tab_top_notselected, _width + 35, _heigth, 0f, 21f, 0f, 21f);
			AddChild(_bg);

			_bgSelected = new NineSliceSprite("Menus/assets/png/" + Assets.common.tab_top_selected, _width + 60, _heigth + 120, 0f, 67f, 0f, 67f);
			_bgSelected.X = -26;
			_bgSelected.Visible = false;
			AddChild(_bgSelected);

			// The first tab's backgrounds start further left and are clipped by a mask beginning
			// at x 0. With width 200 the unselected background spans -20 to 235, so its left 20
			// units are cut off.
			if(_isFirst)
			{
				_bg.X = -20f;
				_bgSelected.X = -60f;

				_bg.Width = AnchorBounds.Width + 55f;
				_bgSelected.Width = AnchorBounds.Width + 95f;

				var mask = new RectangleSprite(new Rectangle(0, 0, AnchorBounds.Width + 100, _heigth + 120), Color32.Black, Color32.Black, 1, -1, -1)
				{
					MouseEnabled = false,
					MouseChildren = false
				};

				AddChild(mask);
				_bg.Mask = _bgSelected.Mask = mask;
			}

			_label = new TextBase();
			// Leaves a margin on each side plus 10: width 300 gives a label 230 wide starting at x
			// 30.
			_label.Width = _width - _hMargin * 2 - 10;
			_label.Height = _heigth;
			_label.FontName = "Raleway_SemiBoldItalic";
			_label.TextColor = 0x61ACE1;
			_label.Align = TextFormatAlign.CENTER; ;
			_label.VAlign = TextFormatVAlign.MIDDLE;
			_label.FontSize = 38;
			_label.AntiSpillType = AntiSpillType.None;
			_label.X = _hMargin;
			AddChild(_label);

			_notification = new Notification(50f);
			// The badge sits flush with the right edge and is centered vertically.
			_notification.X = AnchorBounds.Width - _notification.AnchorBounds.Width;
			_notification.Y = AnchorBounds.Height * 0.5f - _notification.AnchorBounds.Height * 0.5f;
			AddChild(_notification);
		}
	}
}
