/*
 * Shows a bottom-anchored panel of filter tabs over a horizontally scrolling list of tokens, with
 * a tooltip for the tapped token. Init builds the footer window, and CreateFooter then builds the
 * tab bar through CreateTabs and the masked list. OnPush selects the first tab and fills the list
 * through FilterItems. FilterItems stores the chosen tokens in _tokenListData and sets the list's
 * item count, and OnItemData reads that list by index to fill each display item. Tapping an item
 * selects it and shows the tooltip; a stage tap, a scroll or a refill of that display item hides
 * it again, and a stage resize rebuilds the tabs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Components;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.PlayerProfile;
using Game.Components.Utils;
using Game.Data;
using Game.Data.MiniGameEvents;
using Game.Tutorial;
using Game.Utils;
using Ixtarex.Engine;
using static Ixtarex.Engine.PlatformInfo;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Input;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Bridges;
using UserInterface.Controls;
using UserInterface.Menus.Shop;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using Ixtarex.Engine.UI.Sprites;
using MiniGameEvents = Game.Data.MiniGameEvents;

namespace UserInterface.Menus.ProductionCoodinator {
	public class ProductionCoordinatorMenu : MenuBase {
		public enum TokenTabs {
			All,
			Materials,
			Parts,
			Tools,
			Cars,
			Event
		}

		FancyButton _closeButton;
		TextBase _title;
		ContainerControl _footer;
		ContainerControl _tabs;
		ContainerControl _tabsContainer;
		ContainerControl _listContainer;
		ScrollingList _tokenList;
		ProdToolTip _toolTip;
		/// <summary>
		/// The display item that is drawn as selected; display items are reused, so this is paired
		/// with _currentItemIndex.
		/// </summary>
		ProdCoordinatorToken _currentItem;
		/// <summary>
		/// Tokens for the current tab in display order; OnItemData indexes it with the list's item
		/// index.
		/// </summary>
		List < Token > _tokenListData;
		HorizontalLayout _layout;
		TopBarWindow _footerWindow;

		List < ShopTabButton > _tabButtonList = new List < ShopTabButton >();
		/// <summary>
		/// Data index of the selected entry, or -1 when nothing is selected.
		/// </summary>
		int _currentItemIndex = - 1;
		/// <summary>
		/// Index into _tabButtonList, which holds the tabs in the order they sit in _tabsContainer.
		/// </summary>
		int _currentTabIndex = 0;
		/// <summary>
		/// Read once in Init, so every filter uses the level the player had when the menu was
		/// built.
		/// </summary>
		int _playerLevel;

		const float _tabsHeight = 90f;
		/// <summary>
		/// Height of the whole footer window; _footerHeight is the part of it given to the list.
		/// </summary>
		const float _windowHeight = 315f;
		const float _footerHeight = 235f;
		const float _itemsSpacing = 25f;
		const float _listMargin = 30;

		public ProductionCoordinatorMenu() : base() {
			IsKeepingBelowVisible = false;
		}

		protected override void Destroy() {
			base.Destroy();
			Stage.CaptureTouchTap -= Stage_TouchTap;
			// Undoes the hiding done in OnPush.
			Root.LayerFreemiumBar.Visible = true;
		}

		protected override void OnPush(object sender, MenuEventArgs e) {
			base.OnPush(sender, e);
			Root.LayerFreemiumBar.Visible = false;
			// All is always the first tab, so the list opens on the All filter.
			_tabButtonList[0].Selected = true;
			FilterItems(_tabButtonList[0].Filter);
			if(Interactions != null)
				Interactions.StateChanged(MenusTypes.ProductionCoordinator, MenuInteractions.MenuStates.Shown);
		}

		protected override void OnPop(object sender, EventArgs e) {
			base.OnPop(sender, e);
			if(Interactions != null)
				Interactions.StateChanged(MenusTypes.ProductionCoordinator, MenuInteractions.MenuStates.Hidden);
		}

		protected override void Init() {
			base.Init();
			_playerLevel = GameDll.World.GetPlayerProfile().Level;
			var rect = LocalViewport;
			AnchorBounds = new Rectangle(0f , 0f , rect.Width , rect.Height);
			_footerWindow = new TopBarWindow(AnchorBounds.Width  , _windowHeight , "menu.CUSTOM".LocString(), TopBarWindow.Style.Footer , 0  , false , false, "");

			_footerWindow.stripe.Visible = false;
			_footerWindow.footer.Visible = false;
			_footerWindow.closeButton.TouchTap += OnTapClose;

			_footerWindow.X = rect.X;
			// Puts the window's bottom edge on the viewport's bottom edge, e.g. viewport Y 0 and
			// height 720 give Y = 720 - 315 = 405 for a 315-high window.
			_footerWindow.Y = rect.Y + rect.Height - _footerWindow.AnchorBounds.Height;
			AddChild(_footerWindow);

			// Re-adds the top bar at the content's position in the child list, which puts it
			// directly before the content.
			_footerWindow.AddChildAt(_footerWindow.topBar, _footerWindow.GetChildIndex(_footerWindow.content));
			CreateFooter();

			_toolTip = new ProdToolTip();
			_toolTip.OnRedirect += OnRedirect;
			AddChild(_toolTip);
			_toolTip.Visible = false;
		}

		void OnRedirect() {
			MenuStack.Pop();
		}

		void OnTapClose(object sender, TouchEventArgs touchEvent) {
			MenuStack.Pop();
		}

		void CreateFooter() {
			var rect = LocalViewport;
			_footer = new ContainerControl();
			_footer.AnchorBounds = new Rectangle(0f , 0f , AnchorBounds.Width  , _footerHeight);
			_footerWindow.content.AddChild(_footer);

			_tabsContainer = new ContainerControl();
			_footerWindow.topBar.AddChild(_tabsContainer);
			_footerWindow.topBar.GetChildByName("topBarBg").Visible = false;
			_footerWindow.topBar.GetChildByName("title").Visible = false;
			// The list does not exist yet at this point. Only the All tab is known, and it is
			// always present, so CreateTabs does not reach FilterItems here.
			CreateTabs();

			_listContainer = new ContainerControl();
			_listContainer.AnchorBounds = new Rectangle(0f , 0f , _footer.AnchorBounds.Width , _footerHeight);
			_footer.AddChild(_listContainer);

			_layout = new HorizontalLayout();
			_layout.HSpacing = _itemsSpacing;
			_layout.HAnchor = HorizontalAnchor.Center;
			_layout.VAnchor = VerticalAnchor.Center;

			// Both bounds are narrowed by the margin because _listContainer is shifted right by
			// the same margin, so the list ends at the footer's right edge.
			Rectangle innerBounds    = new Rectangle(0f , 0f , _listContainer.AnchorBounds.Width - _listMargin , _listContainer.AnchorBounds.Height);
			Rectangle outerBounds    = new Rectangle(0f , 0f , _listContainer.AnchorBounds.Width - _listMargin , _listContainer.AnchorBounds.Height);
			// With X -30 and Y -700 set below, the mask spans from 700 units above the list down
			// to its bottom, and from the container's left edge to the list's right edge.
			RectangleSprite maskMask = new RectangleSprite(new Rectangle(0 , 0 , _listContainer.AnchorBounds.Width + _listMargin , _listContainer.AnchorBounds.Height + 700) , Color32.Black , Color32.Black , 1f , 0f , 0f);

			RectangleSprite topHalf = new RectangleSprite(new Rectangle(0 , 0 , _listContainer.AnchorBounds.Width , _listContainer.AnchorBounds.Height) , Color32.Black , Color32.Black , 1f , 0f , 0f);
			// Fills the list area at near-zero alpha, so it is present in the display list without
			// being seen.
			topHalf.Alpha = 0.00001f;

			maskMask.MouseEnabled = maskMask.MouseChildren = false;
			_tokenList = new ScrollingList(typeof(ProdCoordinatorToken))
			{
				Layout = _layout,
				InnerBounds = innerBounds ,
				OuterBounds = outerBounds,
				Mask = maskMask
			};

			_tokenList.Move += OnListMove;
			_tokenList.ItemTap += OnItemTap;
			_tokenList.ItemData += OnItemData;

			_listContainer.X = _listMargin;
			_listContainer.AddChild(topHalf);
			_listContainer.AddChild(maskMask);
			maskMask.X = -30;
			maskMask.Y = -700;
			_listContainer.AddChild(_tokenList);
		}

		protected override void RegisterBaseListeners() {
			Stage.StageResized += OnStageResized;
			base.RegisterBaseListeners();
		}

		protected override void UnregisterBaseListeners() {
			if(Stage != null) {
				Stage.StageResized -= OnStageResized;
			}

			base.UnregisterBaseListeners();
		}

		void OnStageResized(object sender, EventArgs e) {
			CreateTabs();
		}

		void CreateTabs() {
			for(int i = 0; i < _tabButtonList.Count; i++) {
				// The tab buttons use the TouchEventArgs overload of OnItemTap; the handler is
				// removed before the old buttons are dropped.
				_tabButtonList[i].TouchTap -= OnItemTap;
			}

			// The selected tab is kept by its filter, as the rebuild can add or drop the Cars and
			// Event tabs.
			TokenTabs selectedTab = _tabButtonList.Count > 0 ? _tabButtonList[_currentTabIndex].Filter : TokenTabs.All;
			_tabsContainer.RemoveAllChildren();
			_tabButtonList.Clear();
			List < TokenTabs > tabs = new List < TokenTabs >()
			{
				TokenTabs.All, TokenTabs.Materials, 
				TokenTabs.Parts, TokenTabs.Tools
			};

			var cars = new List < Token >();
			// Collects player cars whose origin building is unlocked, only to decide whether a
			// Cars tab appears. FilterItems' Cars case also requires type Cars and the token's own
			// UnlockLevel, so the tab can appear with fewer entries than counted here.
			for(int i = 0; i < Tokens.Table.Count; i++) {
				Token token = Tokens.Table.ElementAt(i);
				if(!token.IsDataScopeActive
				   || token.FilterType != Token.EFilterType.PlayerCar || token.FilterType == Token.EFilterType.Real)
					continue;
			    
				Building origin;
				IEnumerable < BuildingComponent > buildingComponents = token.DetermineOrigin(Stage.World , out origin);

				if(origin == null)
					continue;

				if(_playerLevel < origin.UnlockLevel)
					continue;
			    
				cars.Add(token);
			}

			if(cars.Count > 0) {
				tabs.Add(TokenTabs.Cars);
			}

			// The null-conditional chain yields UNKNOWN when there is no calendar or no running
			// event, so the Event tab exists only while a mini-game event is on.
			var eventType = Calendar.Get(Stage.World)?.CurrentMiniGameEvent?.Type ?? MiniGameEvents.EEventType.UNKNOWN;
		    if (eventType != MiniGameEvents.EEventType.UNKNOWN)
				tabs.Add(TokenTabs.Event);

			// Account for safe area
			var safeArea = PlatformInfo.GetSafeAreaInsets();

			// The tab strip gets the top bar's width minus the close button and both safe-area
			// insets. The close button is moved left by the right inset.
			float tabsWidth = _footerWindow.topBar.AnchorBounds.Width - _footerWindow.closeButton.Width;
			tabsWidth -= safeArea.Left;
			_tabsContainer.X = safeArea.Left;
			tabsWidth -= safeArea.Right;
			_footerWindow.closeButton.X = _footerWindow.AnchorBounds.Width - _footerWindow.closeButton.AnchorBounds.Width - safeArea.Right;
			_tabsContainer.AnchorBounds = new Rectangle(0 , 0 , tabsWidth , _footerWindow.topBar.AnchorBounds.Height);
			// Tabs share the width equally, e.g. 1000 units over 5 tabs gives 200 each.
			float tabWidth = tabsWidth / tabs.Count;

			float xOffset = 0f;
			int tabMargin = -17;
			for(int i = 0; i < tabs.Count; i++) {
				ShopTabButton tab = new ShopTabButton(tabWidth , _footerWindow.topBar.AnchorBounds.Height, i == 0);
				_tabsContainer.AddChild(tab);
				tab.SetContent(tabs[i]);
				 // With tabMargin -17, each tab starts 17 units past the previous tab's width: for
				 // a width of 200, X is 0, 217, 434 and so on.
				 tab.X = (tab.AnchorBounds.Width - tabMargin) * i;
				tab.TouchTap += OnItemTap;
				_tabButtonList.Add(tab);
			}

			// The same tab stays selected after a resize. A tab that is gone (its event ended)
			// gives way to the first one and its list.
			_currentTabIndex = tabs.IndexOf(selectedTab);
			if(_currentTabIndex < 0) {
				_currentTabIndex = 0;
				FilterItems(TokenTabs.All);
			}
			_tabButtonList[_currentTabIndex].Selected = true;
		}

		void UnSelectAll() {
			for(int i = 0; i < _tabButtonList.Count; i++) {
				_tabButtonList[i].Selected = false;
			}
		}

		void OnItemTap(object sender, TouchEventArgs touchEvent) {
			ShopTabButton tempButtonTab = touchEvent.CurrentTarget as ShopTabButton;

			if(!tempButtonTab.Selected) {
				UnSelectAll();
				tempButtonTab.Selected = true;
				// The child index equals the index in _tabButtonList, because both are filled in
				// the same order after a clear.
				_currentTabIndex = _tabsContainer.GetChildIndex(tempButtonTab);
				FilterItems(tempButtonTab.Filter);
				// Tracked only when the tab actually changes; tapping the selected tab does
				// nothing.
				HUDTrackerUtils.Tracker?.CustomEvent("ProductionCoordinatorMenu", "OnTabSelected", HUDTrackerComponent.MenuEventType.BuyWindow);
			}
		}

		void FilterItems(TokenTabs filter) {
			var eventType = Calendar.Get(Stage.World)?.CurrentMiniGameEvent?.Type ?? MiniGameEvents.EEventType.UNKNOWN;
			// Keeps tokens of no event, plus those of the running event; with no event running,
			// only tokens whose EventType is UNKNOWN pass. This is a deferred query, so each
			// Count() and ElementAt(i) below walks Tokens.Table again.
			IEnumerable<Token> currentTokens = Tokens.Table.Where(t => t.EventType == MiniGameEvents.EEventType.UNKNOWN || t.EventType == eventType);
			switch(filter) {
				case TokenTabs.All:
					_tokenListData = new List < Token >();
					for(int i = 0; i < currentTokens.Count(); i++) {
						Token token = currentTokens.ElementAt(i);

						// In the All tab, inactive tokens, currency-like tokens, the special ones
						// (levels, xp, scores) and event tokens are skipped. The exception is a
						// token of the current event that is not Hoot, Money, Premium or Alien.
						if((!token.IsDataScopeActive
						   || token.FilterType == Token.EFilterType.Money
						   || token.Type == Token.EType.Premium || token.FilterType == Token.EFilterType.Gems || token.FilterType == Token.EFilterType.Hoot
						   || token.FilterType == Token.EFilterType.Alien || token.FilterType == Token.EFilterType.Special
						   || token.EventType != MiniGameEvents.EEventType.UNKNOWN)
						   && !(token.EventType != MiniGameEvents.EEventType.UNKNOWN && token.EventType == eventType
						       && !(token.FilterType == Token.EFilterType.Hoot 
						           || token.FilterType == Token.EFilterType.Money
						           || token.Type == Token.EType.Premium 
						           || token.FilterType == Token.EFilterType.Alien)))
							continue;

						// Player cars must also have an origin building the player has unlocked;
						// other tokens need only their own unlock level.
						if(token.FilterType != Token.EFilterType.PlayerCar) {
							if(token.UnlockLevel > _playerLevel)
								continue;
							_tokenListData.Add(token);
						} else {
							Building origin;
							IEnumerable < BuildingComponent > buildingComponents = token.DetermineOrigin(Stage.World , out origin);

							if(origin == null)
								continue;

							if(_playerLevel < origin.UnlockLevel)
								continue;
							if(token.UnlockLevel > _playerLevel)
								continue;

							_tokenListData.Add(token);
						}

					}

					// Groups by filter type first, then by unlock level, e.g. two Money-type
					// entries at levels 5 and 2 appear as 2 then 5 within their group.
					_tokenListData = _tokenListData.OrderBy(t => t.FilterType).ThenBy(t => t.UnlockLevel).ToList();
					break;
				case TokenTabs.Materials:
					_tokenListData = currentTokens.Where(t => t.UnlockLevel <= _playerLevel
					                                    && t.IsDataScopeActive
					                                    && t.Type == Token.EType.Consumable 
					                                    && t.FilterType != Token.EFilterType.Real).ToList();
					_tokenListData = _tokenListData.OrderBy(t => t.UnlockLevel).ToList();
					
					break;
				case TokenTabs.Parts:
					// The first branch takes unlocked, active, non-event Transformed tokens. The
					// second takes Transformed tokens of the running event that are not Money,
					// Premium or Hoot, with no level or active check.
					_tokenListData = currentTokens.Where(t =>
						 (t.UnlockLevel <= _playerLevel && t.IsDataScopeActive && t.Type == Token.EType.Transformed 
						  && t.EventType == MiniGameEvents.EEventType.UNKNOWN)
						  || (t.EventType != MiniGameEvents.EEventType.UNKNOWN && t.EventType == eventType
						      && ((t.Type == Token.EType.Transformed
						        && t.FilterType != Token.EFilterType.Money
						            && t.Type != Token.EType.Premium))
						            && t.FilterType != Token.EFilterType.Hoot)
						).ToList();
					_tokenListData = _tokenListData.OrderBy(t => t.UnlockLevel).ToList();

					break;
				case TokenTabs.Tools:
					_tokenListData = currentTokens.Where(t => t.UnlockLevel <= _playerLevel
					                                    && t.IsDataScopeActive
					                                    && t.Type == Token.EType.Tool 
					                                    && t.FilterType != Token.EFilterType.Real).ToList();
					_tokenListData = _tokenListData.OrderBy(t => t.UnlockLevel).ToList();

					break;
					
				case TokenTabs.Cars:
					 _tokenListData = new List < Token >();
					 for(int i = 0; i < currentTokens.Count(); i++) {
					 	Token token = currentTokens.ElementAt(i);
					
					 	if(!token.IsDataScopeActive || token.Type != Token.EType.Cars || token.FilterType != Token.EFilterType.PlayerCar
					 		|| token.FilterType == Token.EFilterType.Real || token.UnlockLevel > _playerLevel)
					 		continue;
					
					 	Building origin;
					 	IEnumerable < BuildingComponent > buildingComponents = token.DetermineOrigin(Stage.World , out origin);
					
					 	if(origin == null)
					 		continue;
					
					 	if(_playerLevel < origin.UnlockLevel)
					 		continue;
					
					 	_tokenListData.Add(token);
					 }
					
					_tokenListData = _tokenListData.OrderBy(t => t.UnlockLevel).ToList();
				
				break;
				
				case TokenTabs.Event:
				// No sort is applied here, so event tokens keep their table order.
				_tokenListData = currentTokens.Where(t => t.UnlockLevel <= _playerLevel
				    && t.IsDataScopeActive
				    && t.EventType != MiniGameEvents.EEventType.UNKNOWN 
				    && (t.EventType == eventType 
				              && t.FilterType != Token.EFilterType.Money
				              && t.Type != Token.EType.Premium
				              && t.FilterType != Token.EFilterType.Hoot)).ToList();
				break;
			}
			// OnItemData indexes _tokenListData, so the count must match the list just built.
			_tokenList.ItemCount = _tokenListData.Count;
		}

		/// <summary>
		/// Scrolling moves items away from the tooltip, so the selection, the tooltip and its
		/// stage-tap handler are all cleared.
		/// </summary>
		void OnListMove(object sender, MoveEventArgs e) {
			if(Stage != null) {
				Stage.CaptureTouchTap -= Stage_TouchTap;
			}

			_currentItemIndex = - 1;
			if(_currentItem != null) {
				_currentItem.Selected = false;
			}
			_toolTip.Visible = false;
		}

		void Stage_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			// The handler removes itself, so one stage tap closes the tooltip only once.
			Stage.CaptureTouchTap -= Stage_TouchTap;
			_toolTip.Visible = false;
		}

		void OnItemTap(object sender, ListViewItemEventArgs e) {
			ProdCoordinatorToken updateToken = e.DisplayItem as ProdCoordinatorToken;
			_currentItemIndex = e.ItemIndex;

			if(_currentItem != null) {
				_currentItem.Selected = false;
			}

			_currentItem = updateToken;

			_toolTip.SetContent(updateToken.Data);
			if(Stage != null) {
				// Removing before adding keeps at most one subscription when items are tapped in a
				// row.
				Stage.CaptureTouchTap -= Stage_TouchTap;
				Stage.CaptureTouchTap += Stage_TouchTap;
			}
			_toolTip.Visible = true;
			_currentItem.Selected = true;
			// Positioned after the content is set and the tooltip is made visible, relative to the
			// tapped display item.
			_toolTip.SetPos(updateToken);
		}

		void OnItemData(object sender, ListViewItemEventArgs e) {
			ProdCoordinatorToken updateToken = e.DisplayItem as ProdCoordinatorToken;

			// Index is the data index this display item showed before. If it was the selected
			// entry, the item is about to show other data, so the selection and tooltip are
			// dropped.
			if(_currentItemIndex != - 1 && updateToken.Index != - 1 && _currentItemIndex == updateToken.Index) {

				_currentItemIndex = - 1;
				Stage.CaptureTouchTap -= Stage_TouchTap;
				_toolTip.Visible = false;
				if(_currentItem != null) {
					_currentItem.Selected = false;
				}
			}

			// Stores the new data index so the next refill can be compared against
			// _currentItemIndex.
			updateToken.Index = e.ItemIndex;
			updateToken.SetContent(_tokenListData[e.ItemIndex]);
		}
	}
}
