/*
 * A fixed-size tab button for the production coordinator menu, made of two stacked background
 * rectangles and a centred text label. The constructor stores the size and builds the children
 * through Init, and SetContent later replaces the label text according to a TokenTabs value.
 * Selected switches which background is shown. The IFastAccess members read and write members by
 * integer token, using a static table from name keys to tokens that is built on first lookup, and
 * they pass any level above zero to the base class.
 */
using Ixtarex.Aspects;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Utilities;

namespace UserInterface.Menus.ProductionCoodinator
{
	public class ProdTabButton : ContainerControl, IFastAccess
	{
		private ProductionCoordinatorMenu.TokenTabs _filter;
		private float _width;
		private float _height;
		private Controls.TextBase _label;
		private RectangleSprite _bg;
		private RectangleSprite _bgSelected;
		/// <summary>
		/// Maps a (type key, member name) pair to tokens 1 to 9; it stays null until the first
		/// token lookup fills it.
		/// </summary>
		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		private bool _selected = false;
		public bool Selected
		{
			get { return _selected; }
			// Exactly one background is visible after every set; _bg and _bgSelected must exist,
			// which the constructor guarantees by calling Init.
			set
			{
				_selected = value;
				_bg.Visible = !_selected;
				_bgSelected.Visible = _selected;
			}
		}

		public ProductionCoordinatorMenu.TokenTabs Filter { get { return _filter; } }

		public ProdTabButton(float width, float height)
		{
			_width = width;
			_height = height;
			// Init sizes everything from _width and _height, so both must be assigned before this
			// call.
			Init();
		}

		public void SetContent(ProductionCoordinatorMenu.TokenTabs filter)
		{
			_filter = filter;
			// A filter outside the five listed cases still updates _filter but leaves the label
			// text unchanged.
			switch (_filter)
			{
				case ProductionCoordinatorMenu.TokenTabs.All:
					_label.Text = "menu.ALL_CAPS".LocString();
					break;
				case ProductionCoordinatorMenu.TokenTabs.Materials:
					_label.Text = "menu.MATERIAL_CAPS".LocString();
					break;
				case ProductionCoordinatorMenu.TokenTabs.Parts:
					_label.Text = "menu.PARTS_CAPS".LocString();
					break;
				case ProductionCoordinatorMenu.TokenTabs.Tools:
					_label.Text = "menu.TOOLS".LocString();
					break;
				case ProductionCoordinatorMenu.TokenTabs.Cars:
					_label.Text = "menu.CARS_CAPS".LocString();
					break;

			}
		}

		private void Init()
		{
			// Set first because both backgrounds and the label copy their size from AnchorBounds.
			AnchorBounds = new Rectangle(0, 0, _width, _height);

			_bg = new RectangleSprite(AnchorBounds, Color32.Black, Color32.Black, 1f);
			AddChild(_bg);
			Colorize.Tint(_bg, 0x2E2E2E, 1);
			
			_bgSelected = new RectangleSprite(AnchorBounds, Color32.Black, Color32.Black, 1f);
			_bgSelected.Visible = false;
			AddChild(_bgSelected);
			Colorize.Tint(_bgSelected, 0x114654, 1);


			_label = new Controls.TextBase();
			_label.Name = "_label";
			_label.FontSize = 55;
			_label.Height = AnchorBounds.Height;
			_label.Width = AnchorBounds.Width;
			_label.FontName = "rajdhani_semibold";
			_label.TextColor = 16777215;
			_label.Align = TextFormatAlign.Center;
			_label.VAlign = TextFormatVAlign.Middle;
			// Lets clicks reach the button rather than stopping at the label.
			_label.MouseEnabled = false;
			// Title text shown until SetContent replaces it.
			_label.Text = "menu.PRODUCTION_COORDINATOR".LocString();
			AddChild(_label);

		}



		/// <summary>
		/// Level 0 addresses this class's own members, and each higher level is passed to the base
		/// with one subtracted. Token 1 writes _selected without changing background visibility,
		/// while token 8 goes through the Selected setter. Token 9 (Filter) has no setter, so it is
		/// accepted and ignored.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level == 0)
			{
				switch (token)
				{
					case 9:
						break;
					case 1:
						_selected = (bool)value;
						break;
					case 2:
						_filter = (ProductionCoordinatorMenu.TokenTabs)value;
						break;
					case 3:
						_width = (float)value;
						break;
					case 4:
						_height = (float)value;
						break;
					case 5:
						_label = (Controls.TextBase)value;
						break;
					case 6:
						_bg = (RectangleSprite)value;
						break;
					case 7:
						_bgSelected = (RectangleSprite)value;
						break;
					case 8:
						Selected = (bool)value;
						break;
					default:
						throw new FastAccessException(token);
				}
			}
			else
				SetFastValueAtLevel(token, level - 1, value);
		}

		object IFastAccess.GetFastValue(int token, int level)
		{
			object __value;
			if (level == 0)
			{
				switch (token)
				{
					case 1:
						__value = _selected;
						break;
					case 2:
						__value = _filter;
						break;
					case 3:
						__value = _width;
						break;
					case 4:
						__value = _height;
						break;
					case 5:
						__value = _label;
						break;
					case 6:
						__value = _bg;
						break;
					case 7:
						__value = _bgSelected;
						break;
					case 8:
						__value = Selected;
						break;
					case 9:
						__value = Filter;
						break;
					default:
						throw new FastAccessException(token);
				}
			}
			else
				__value = GetFastValueAtLevel(token, level - 1);
			return __value;
		}

		/// <summary>
		/// A synchronized static method locks on the type, so concurrent first calls cannot both
		/// build the map.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static int GetProdTabButtonFastToken(FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null)
			{
				const string typeKey = "[UserInterface.dll]UserInterface.Menus.ProductionCoodinator.ProdTabButton";
				__FastAccessMap = new Dictionary<FastTokenKey, int>(9)
				{
					{ new FastTokenKey(typeKey, "_selected"), 1 },
					{ new FastTokenKey(typeKey, "_filter"), 2 },
					{ new FastTokenKey(typeKey, "_width"), 3 },
					{ new FastTokenKey(typeKey, "_height"), 4 },
					{ new FastTokenKey(typeKey, "_label"), 5 },
					{ new FastTokenKey(typeKey, "_bg"), 6 },
					{ new FastTokenKey(typeKey, "_bgSelected"), 7 },
					{ new FastTokenKey(typeKey, "Selected"), 8 },
					{ new FastTokenKey(typeKey, "Filter"), 9 },
				};
			}
			int token;
			// A found token carries its level in bits 24 and up. For example, "_width" at level 2
			// gives 3 | (2 << 24) = 33554435. Names this class does not know are resolved by
			// ContainerControl at level + 1.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
				token = ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1);
			else
				token |= level << 24;
			return token;
		}
	}
}
