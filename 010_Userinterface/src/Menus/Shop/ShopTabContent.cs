/*
 * Shows the shop's building list either as one panel or as a row of sub-tabs, each tab holding its
 * own ShopSwitchViewStyles panel. The constructor builds the tabs, SetContent stores the buildings
 * and bridges, and Refresh fills only the selected tab's panel. Switching tabs clears redirection
 * highlights, updates _currentTab and refreshes again. Grab and view-style events from any panel
 * are passed on through this control's own delegates. The fast-access members map tokens to fields
 * so that fields can be read and written by number.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Game.Data;
using Game.Data.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Assets;
using UserInterface.Bridges;
using UserInterface.Bridges.Gameplay;
using UserInterface.Bridges.Inventory;
using UserInterface.Controls;
using UserInterface.Widgets;
using UserInterface.Utilities;
using static UserInterface.Menus.Shop.Shop;

namespace UserInterface.Menus.Shop
{
	internal class ShopTabContent : Control, IFastAccess
	{
		public delegate void OnGrabBuilding(BuildingIcon building, Vector2 touchStagePos);

		public delegate void OnViewStyleChanged(ViewStyle style);

		public List<Building> buildings
		{
			get;
			private set;
		}

		/// <summary>
		/// Raised when any sub-tab panel reports that a building icon was grabbed, with the touch
		/// position in stage coordinates.
		/// </summary>
		public OnGrabBuilding onGrabBuilding;

		public OnViewStyleChanged onViewStyleChanged;

		private TabsContainer _tabsContainer;

		/// <summary>
		/// One panel per sub-tab, in the same order as the tabs were added, so a tab index is also
		/// an index into this list. Without sub-tabs it holds a single panel.
		/// </summary>
		private List<ShopSwitchViewStyles> _subTabContent = new List<ShopSwitchViewStyles>();

		/// <summary>
		/// Index of the selected tab in _subTabContent. It starts at 0, so the methods that act on
		/// the current tab use the first panel until a tab change arrives.
		/// </summary>
		private int _currentTab;

		private Stage _stage;

		private InventoryBridge _inventory;

		private GameplayBridge _gameplayBridge;

		private string _menuKey;

		/// <summary>
		/// Replaced in the constructor by the width divided evenly among the sub-tabs.
		/// </summary>
		private float _tabWidth = 150f;

		private const float _tabHeight = 103f;

		private const float _tabsContainerOffset = 115f;

		private const float _shadowWidth = 64f;

		/// <summary>
		/// Built lazily on the first token lookup and shared by every instance.
		/// </summary>
		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		public ShopTabContent(float width, float height, string title, Stage stage, InventoryBridge inventory, MenuInteractions interactions, SubMenuTypes tabs = null)
		{
			_stage = stage;
			_inventory = inventory;
			base.AnchorBounds = new Rectangle(0f, 0f, width, height);
			// Tabs are built only when at least one sub-menu type is given. A null or empty list
			// gives a single full-size panel with no tab strip.
			if (tabs != null && ((DataList<SubMenuType>)(object)tabs).Count > 0)
			{
				// The tab strip starts _tabsContainerOffset below the top, so its height is
				// reduced by the same amount to stay inside the bounds.
				_tabsContainer = new TabsContainer(base.AnchorBounds.Width, base.AnchorBounds.Height - _tabsContainerOffset, TabsContainer.Layout.TopLeftToRight, _tabHeight, 0f, 0f, 0f);
				((DisplayObject)_tabsContainer).Y = _tabsContainerOffset;
				// Each tab gets an equal share of the width: a width of 600 with 4 sub-menu types
				// gives tabs 150 wide.
				_tabWidth = base.AnchorBounds.Width / (float)Enumerable.Count<SubMenuType>((IEnumerable<SubMenuType>)tabs);
				foreach (SubMenuType t in (DataList<SubMenuType>)(object)tabs)
				{
					Toggle toggle = CreateTabButton(_tabWidth, _tabHeight, t.SubMenuTypeID);
					// The panel is sized to the container's content area rather than to the full
					// control, so it fits below the tab buttons.
					ShopSwitchViewStyles switchViewStyles = new ShopSwitchViewStyles(_tabsContainer.tabContentBounds.Width, _tabsContainer.tabContentBounds.Height, title, t, interactions, 115f, -218f);
					switchViewStyles.onGrabBuilding += OnGrab;
					switchViewStyles.onViewStyleChanged += OnViewStyle;
					_subTabContent.Add(switchViewStyles);
					_tabsContainer.AddTab(toggle, switchViewStyles);
				}
				// Subscribed after all tabs are added, so adding tabs does not fire
				// OnSubTabChanged.
				_tabsContainer.onTabChanged += OnSubTabChanged;
				AddChild(_tabsContainer);
			}
			else
			{
				ShopSwitchViewStyles switchViewStyles = new ShopSwitchViewStyles(width, height, title, null, interactions, 0f, 0f);
				switchViewStyles.onGrabBuilding += OnGrab;
				switchViewStyles.onViewStyleChanged += OnViewStyle;
				_subTabContent.Add(switchViewStyles);
				AddChild(switchViewStyles);
			}
			// Added last so it draws above the content. Its height is 20 more than the control and
			// it starts at -10, so it overlaps 10 above and 10 below, and it takes no mouse input.
			BitmapBase shadow = new BitmapBase(shop.shadow, false, 50f, 50f);
			((DisplayObject)shadow).Width = _shadowWidth;
			((DisplayObject)shadow).Height = height + 20f;
			((DisplayObject)shadow).X = -1f;
			((DisplayObject)shadow).Y = (-10f);
			((DisplayObject)shadow).Alpha = 0.5f;
			((DisplayObjectContainer)shadow).MouseChildren = (((InteractiveObject)shadow).MouseEnabled = false);
			AddChild(shadow);
		}

		/// <summary>
		/// Must run before Refresh or a tab change, because Refresh reads buildings,
		/// _gameplayBridge and _menuKey. It fills only the current tab, and other tabs are filled
		/// when they are selected.
		/// </summary>
		public void SetContent(List<Building> buildings, GameplayBridge gameplayBridge, string menuKey)
		{
			this.buildings = buildings;
			_gameplayBridge = gameplayBridge;
			_menuKey = menuKey;
			Refresh();
		}

		/// <summary>
		/// Does nothing when there is no tab strip. Each panel whose SubTabId matches triggers
		/// SelectTab, so if several match, the last one stays selected.
		/// </summary>
		public void GotoTab(string TabID)
		{
			if (_tabsContainer == null)
			{
				return;
			}
			for (int i = 0; i < Enumerable.Count<ShopSwitchViewStyles>((IEnumerable<ShopSwitchViewStyles>)_subTabContent); i++)
			{
				ShopSwitchViewStyles shopSwitchViewStyles = Enumerable.ElementAt<ShopSwitchViewStyles>((IEnumerable<ShopSwitchViewStyles>)_subTabContent, i);
				if (shopSwitchViewStyles.SubTabId == TabID)
				{
					_tabsContainer.SelectTab(i);
				}
			}
		}

		/// <summary>
		/// Acts only on the selected tab's panel, and so do the other single-tab methods below.
		/// </summary>
		public void SetTutorialHighlight(string buildingId)
		{
			_subTabContent[_currentTab].SetTutorialHighlight(buildingId);
		}

		public void ResetTutorialHighlight()
		{
			_subTabContent[_currentTab].ResetTutorialHighlight();
		}

		public void GoToBuilding(string buildingid)
		{
			_subTabContent[_currentTab].GoToBuilding(buildingid);
		}

		/// <summary>
		/// Clears highlights on every panel, not just the selected one.
		/// </summary>
		public void ResetRedirectionHighlight()
		{
			foreach (ShopSwitchViewStyles switchViewStyles in _subTabContent)
			{
				switchViewStyles.ResetRedirectionHighlight();
			}
		}

		/// <summary>
		/// Applies the style to every panel so that switching tabs keeps the same view style.
		/// </summary>
		public void SetViewStyle(ViewStyle style)
		{
			foreach (ShopSwitchViewStyles switchViewStyles in _subTabContent)
			{
				switchViewStyles.SetViewStyle(style);
			}
		}

		public IEnumerable<ShopItemThumbnail> GetThumbnailItems()
		{
			return _subTabContent[_currentTab].GetThumbnailItems();
		}

		public IEnumerable<ShopItemDetailed> GetDetailedItems()
		{
			return _subTabContent[_currentTab].GetDetailedItems();
		}

		/// <summary>
		/// Chooses the item reports for the selected panel. A panel with no sub-menu type gets
		/// every building with an empty tab id. An inventory tab asks the gameplay bridge for
		/// buildings under _menuKey. The "All" tab gets every building. Any other tab gets only
		/// buildings whose SubMenuTypeID equals the tab's Id.
		/// </summary>
		private void Refresh()
		{
			ShopSwitchViewStyles subTab = _subTabContent[_currentTab];
			if (subTab.subMenuType == null)
			{
				subTab.SetContent(ShopUtils.GetAllShopItemReports(buildings, _stage, _inventory.Inventory), "");
				return;
			}
			// Inventory tabs ignore the stored buildings list and use the bridge's result with
			// inventory reports instead.
			if (subTab.subMenuType.IsInventory)
			{
				List<Building> building = _gameplayBridge.GetBuildingsWithMenuIdForInventory(_menuKey).ToList();
				subTab.SetContent(ShopUtils.GetInventoryItemReports(building, _stage, _inventory.Inventory), subTab.subMenuType.Id);
				return;
			}
			if (subTab.subMenuType.Id == "All")
			{
				subTab.SetContent(ShopUtils.GetAllShopItemReports(buildings, _stage, _inventory.Inventory), subTab.subMenuType.Id);
				return;
			}
			// Deferred query, evaluated when ShopUtils enumerates it. A tab with no matching
			// building gets an empty sequence.
			IEnumerable<Building> buildingList = from b in buildings
			where b.SubMenuTypeID == subTab.subMenuType.Id
			select b;
			subTab.SetContent(ShopUtils.GetAllShopItemReports(buildingList, _stage, _inventory.Inventory), subTab.subMenuType.Id);
		}

		/// <summary>
		/// Highlights are cleared before the index changes, so no panel keeps a redirection
		/// highlight left from the previous tab.
		/// </summary>
		private void OnSubTabChanged(int index)
		{
			ResetRedirectionHighlight();
			_currentTab = index;
			Refresh();
		}

		/// <summary>
		/// Forwards a panel's style change. Nothing is sent when no handler is attached.
		/// </summary>
		private void OnViewStyle(ViewStyle style)
		{
			onViewStyleChanged?.Invoke(style);
		}

		private void OnGrab(BuildingIcon building, Vector2 touchStagePos)
		{
			onGrabBuilding?.Invoke(building, touchStagePos);
		}

		/// <summary>
		/// Builds three visual states from the tab id text. The unselected state uses the panel
		/// background tinted with a colour, the other two use the tab background. The selected
		/// state is passed to Toggle twice.
		/// </summary>
		private Toggle CreateTabButton(float width, float height, string name)
		{
			ContainerControl upState = CreateTabButtonState(width, height, name, 7238535u, "Menus/assets/png/" + common.panel_bg, 3422530u);
			ContainerControl overState = CreateTabButtonState(width, height, name, 16777215u, "Menus/assets/png/" + friends.tab_bg);
			ContainerControl selectedState = CreateTabButtonState(width, height, name, 7238535u, "Menus/assets/png/" + friends.tab_bg);
			return new Toggle(width, height, overState, upState, selectedState, selectedState, 0f);
		}

		/// <summary>
		/// Returns a container with a background image stretched to width by height and a
		/// single-line label of the same size placed on top.
		/// </summary>
		private ContainerControl CreateTabButtonState(float width, float height, string text, uint textColor, string bgImg, uint bgColor = 16777215u)
		{
			ContainerControl containerControl = new ContainerControl();
			((Control)containerControl).AnchorBounds = new Rectangle(0f, 0f, width, height);
			BitmapBase bitmapBase = new BitmapBase(bgImg, false, 50f, 50f);
			((DisplayObject)bitmapBase).Width = width;
			((DisplayObject)bitmapBase).Height = height;
			// The default bgColor acts as a "no tint" value: passing it, or leaving it out, keeps
			// the image's own colours.
			if (bgColor != 16777215)
			{
				Colorize.Tint((DisplayObject)(object)bitmapBase, bgColor, 1f);
			}
			((DisplayObjectContainer)containerControl).AddChild(bitmapBase);
			Textfield textfield = new Textfield();
			textfield.FontName = "rajdhani_semibold";
			textfield.TextColor = textColor;
			textfield.Align = (TextFormatAlign)2;
			textfield.VAlign = (TextFormatVAlign)3;
			textfield.AntiSpillType = (AntiSpillType)3;
			textfield.FontSize = 35;
			((DisplayObject)textfield).Width = width;
			((DisplayObject)textfield).Height = height;
			textfield.Text = text;
			textfield.Multiline = false;
			((DisplayObjectContainer)containerControl).AddChild(textfield);
			return containerControl;
		}

		/// <summary>
		/// Synchronized so that lazy creation of the shared map runs once even when several threads
		/// call it.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static int GetShopTabContentFastToken(FastTokenKey fastTokenKey, int level)
		{
			if (ShopTabContent.__FastAccessMap == null)
			{
				ShopTabContent.__FastAccessMap = new Dictionary<FastTokenKey, int>(11)
				{

					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopTabContent", "onGrabBuilding"),
						1
					},

					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopTabContent", "onViewStyleChanged"),
						2
					},

					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopTabContent", "_tabsContainer"),
						3
					},

					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopTabContent", "_subTabContent"),
						4
					},

					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopTabContent", "_currentTab"),
						5
					},

					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopTabContent", "_stage"),
						6
					},

					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopTabContent", "_inventory"),
						7
					},

					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopTabContent", "_gameplayBridge"),
						8
					},

					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopTabContent", "_menuKey"),
						9
					},

					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopTabContent", "_tabWidth"),
						10
					},

					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopTabContent", "buildings"),
						11
					}
				};
			}
			int token;
			// Keys not declared here are looked up in Control one level further up the class
			// chain.
			if (!ShopTabContent.__FastAccessMap.TryGetValue(fastTokenKey, out token))
			{
				token = Control.GetFastTokenAtLevel(fastTokenKey, level + 1);
			}
			else
			{
				// The class level goes into the bits from 24 upward and the field number into the
				// low bits. For example, _currentTab at level 2 gives 5 | (2 << 24) = 33554437.
				token |= level << 24;
			}
			return token;
		}

		/// <summary>
		/// Level 0 means a field declared here. A higher level is passed to the base class with one
		/// level removed.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
            if (level != 0)
            {
				base.SetFastValueAtLevel(token, level - 1, value);
				return;
            }
			// Numbers 1 to 11 match the map in GetShopTabContentFastToken. The value is cast to
			// the field's type, so a value of the wrong type throws InvalidCastException.
			switch (token)
			{
				case 1:
					this.onGrabBuilding = (OnGrabBuilding)value;
					return;
				case 2:
					this.onViewStyleChanged = (OnViewStyleChanged)value;
					return;
				case 3:
					this._tabsContainer = (TabsContainer)value;
					return;
				case 4:
					this._subTabContent = (List<ShopSwitchViewStyles>)value;
					return;
				case 5:
					this._currentTab = (int)value;
					return;
				case 6:
					this._stage = (Stage)value;
					return;
				case 7:
					this._inventory = (InventoryBridge)value;
					return;
				case 8:
					this._gameplayBridge = (GameplayBridge)value;
					return;
				case 9:
					this._menuKey = (string)value;
					return;
				case 10:
					this._tabWidth = (float)value;
					return;
				case 11:
					this.buildings = (List<Building>)value;
					return;
			}

			// Reached when a level-0 token names no field of this class.
			throw new FastAccessException(token);
		}

		/// <summary>
		/// Mirrors SetFastValue. _currentTab and _tabWidth are returned boxed.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level)
		{
            if (level != 0)
            {
				return base.GetFastValueAtLevel(token, level - 1);
            }
			switch (token)
			{
				case 1:
					return this.onGrabBuilding;
				case 2:
					return this.onViewStyleChanged;
				case 3:
					return this._tabsContainer;
				case 4:
					return this._subTabContent;
				case 5:
					return this._currentTab;
				case 6:
					return this._stage;
				case 7:
					return this._inventory;
				case 8:
					return this._gameplayBridge;
				case 9:
					return this._menuKey;
				case 10:
					return this._tabWidth;
				case 11:
					return this.buildings;
			}
			// Reached when a level-0 token names no field of this class.
			throw new FastAccessException(token);
		}
	}
}
