/*
 * Shows the build shop as a panel that slides in from the left edge of the viewport, with one tab
 * per menu type, sorted by MenuOrder. RefreshTabs builds the panel, the tabs, the per-tab content
 * and the notification badges, all keyed by FriendlyMenuType. Open and Close tween the panel
 * between its hidden and shown X positions. Tab changes and level-ups pull building lists and
 * notification counts from the GameplayBridge. A building dragged past the panel's right edge is
 * crafted, and the shop closes with the purchase flag set so that OnExitEditMode can reopen it.
 * Stage, menu-stack and layout-editing events are subscribed in the constructor and unsubscribed
 * in Dispose when the control leaves the stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Components.Gameplay;
using Game.Components.PlayerProfile;
using Game.Components.Utils;
using Game.Data;
using Game.Data.Extensions;
using static Game.GameDll;
using Game.Tutorial;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.VSS;
using UserInterface.Assets;
using UserInterface.Bridges;
using UserInterface.Bridges.Gameplay;
using UserInterface.Bridges.Inventory;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Menus.HUD;
using UserInterface.Popups;
using UserInterface.Utilities;
using static UserInterface.Utilities.ShopUtils;
using UserInterface.Widgets;
using Easing = Ixtarex.Engine.UI.Animation.Easing;
using Game;

namespace UserInterface.Menus.Shop
{
	/// <summary>
	/// Shop menu.
	/// </summary>
	public partial class Shop : Control
	{
		/// <summary>
		/// Raised at the start of every Close call, even when the shop is already closed.
		/// </summary>
		public static event CloseShop OnCloseShop;

        public delegate void CloseShop();

		/// <summary>
		/// Callback to open the menu.
		/// </summary>
		public delegate void OnOpen();

		/// <summary>
		/// Event called to open the menu.
		/// </summary>
		public OnOpen onOpen;

        /// <summary>
        /// Public visibility flag. Open sets it at once, but only the end of the hide tween clears
        /// it, so it stays true while the panel slides out.
        /// </summary>
        public bool isOpened { get; private set; } = false;

        /// <summary>
        /// The root.
        /// </summary>
        RootManager _root = null;
		/// <summary>
		/// Source of building lists, notification counts, seen-marking and crafting.
		/// </summary>
		GameplayBridge _gameplayBridge;
		/// <summary>
		/// Holds the shadow, backgrounds and tabs; moving its X is what shows and hides the shop.
		/// </summary>
		ContainerControl _slidingPanel;
		/// <summary>
		/// Both dictionaries are keyed by MenuType.FriendlyMenuType and are rebuilt by RefreshTabs.
		/// </summary>
		Dictionary<string,ShopTabContent> _tabContent = new Dictionary<string,ShopTabContent>();
		Dictionary<string,Notification> _tabNotifications = new Dictionary<string,Notification>();
		/// <summary>
		/// The building icon currently being dragged out of a tab; ReleaseBuilding sets it back to
		/// null.
		/// </summary>
		BuildingIcon _currentBuilding = null;
		TabsContainer _tabsContainer;
		/// <summary>
		/// Menu types sorted by MenuOrder. Tabs are added in this order, so an index here equals
		/// the tab index used by _tabsContainer.
		/// </summary>
		List<MenuType> _orderedTabs;

		/// <summary>
		/// Logical open state, which flips immediately on Open and Close, unlike isOpened.
		/// </summary>
		private bool _isOpened = false;
		/// <summary>
		/// Set on every Close; true only when the close came from dragging a building out, which
		/// OnExitEditMode needs before it reopens.
		/// </summary>
		private bool _closedFromPurchase = false;
		private Tween _animShow;
		private Tween _animHide;

		private float _animDuration = 400f;

        /// <summary>
        /// Values Used When Creating a new Tab.
        /// </summary>
        private const int _maxTabs = 5;
        /// <summary>
        /// The panel width is the sum of the content, shadow and tab-column widths: 624 + 64 + 200
        /// = 888.
        /// </summary>
        private const float _panelWidth = 624f;
        private const float _shadowWidth = 64f;
        private const float _tabButtonPadding = 50f;
        private const float _tabButtonWidth = 200f;
        private const float _tabButtonHeight = 153f;
        private const float _tabContentMargins = 0f;

        private HUDTrackerComponent _tracker;

        private MenuInteractions _interactions => _root?.GetBridge<MenuInteractions>();

        public Shop(RootManager root)
		{
			Name = "shop";

			_root = root;
			_root.LayerPopUps.AddChild(this);

			// Takes the first active tracker component, if the world has any.
			_tracker = GameApplication.Instance.World.EnumerateActiveComponents<HUDTrackerComponent>().FirstOrDefault();

			_gameplayBridge = root.GetBridge<GameplayBridge>();

			_slidingPanel = new ContainerControl();
			AddChild(_slidingPanel);

			// Must run before the onTabChanged subscription below, because it creates
			// _tabsContainer and fills _slidingPanel.
			RefreshTabs();

			LayoutManagement layoutManagement = GameExt.GetLayoutManagement(root.Stage.World);
			if (layoutManagement != null)
			{
				layoutManagement.OnExitEditMode += OnExitEditMode;
				layoutManagement.OnEnterEditMode += OnEnterEditMode;
			}

			root.MenuStack.StackChanged += OnMenuStackChanged;

			PlayerProfileComponent.SafeLoader.OnClientLoad((prof) =>
			{
				prof.OnPlayerLeveledUp += PlayerLevelUp;
            }, null);

			Stage.CaptureTouchEnd += OnTouchEnd;
			Stage.CaptureTouchMove += OnTouchMove;
			Stage.CaptureTouchTap += OnTouchTap;

			// Cleanup is tied to leaving the stage rather than to an explicit call.
			RemovedFromStage += Dispose;

			_tabsContainer.onTabChanged += OnTabChanged;
		}

		/// <summary>
		/// Uses the public isOpened, so content also refreshes while the panel is still sliding
		/// out.
		/// </summary>
		void PlayerLevelUp(int previousLevel, int newLevel)
		{
			if (isOpened)
			{
				RefreshContent();
            }
        }

		#region touch

		/// <summary>
		/// Leaves the shop when layout edit mode is entered successfully.
		/// </summary>
		void OnEnterEditMode(bool success)
		{
			if (_isOpened && success)
			{
				Close();
			}
		}
		#endregion touch

        /// <summary>
        /// Requires menuTypeId to be the FriendlyMenuType of an existing tab. The content found is
        /// used without a check.
        /// </summary>
        public void SetTutorialHighlight(string menuTypeId, string buildingId) {
            _tabContent.TryGetValue((menuTypeId), out ShopTabContent content);
            content.SetTutorialHighlight(buildingId);
        }
        public void ResetTutorialHighlight(string menuTypeId)
        {
            _tabContent.TryGetValue((menuTypeId), out ShopTabContent content);
            content.ResetTutorialHighlight();
        }

		/// <summary>
		/// Opens with sendToNotif left true, then overrides the selected tab. If no tab matches
		/// menuTypeId, the shop stays open on whichever tab Open chose.
		/// </summary>
		public void OpenAt(string menuTypeId, string buildingID = "")
		{
			Open();

			MenuType selectedMenu = _orderedTabs.Where(x => x.FriendlyMenuType == menuTypeId).FirstOrDefault();

			int tabIndex = _orderedTabs.IndexOf(selectedMenu);

			if (tabIndex == -1)
				return;

			_tabsContainer.SelectTab(tabIndex);

			// With a building, it first switches to the building's sub-menu inside the tab, then
			// moves to the building itself.
			if (buildingID != "") {
                _tabContent.TryGetValue((menuTypeId), out ShopTabContent content);
				content.GotoTab(buildingID.ToBuildingData().Data.SubMenuTypeID);
				content.GoToBuilding(buildingID);
            }
		}

		/// <summary>
		/// Open the menu.
		/// </summary>
		/// <param name="sendToNotif">Whether to jump to a tab with new items.</param>
		public void Open(bool sendToNotif = true)
		{
			if (!_isOpened)
			{
				// Only runs when the shop is logically closed, so repeated calls don't replay the
				// tween or the callbacks.
				onOpen?.Invoke();

				_isOpened = true;
				isOpened = true;

				RefreshContent();

				if (sendToNotif)
				{
					SendToTabWithNotif();
				}

				// Stops a running hide tween, so its OnComplete never clears isOpened after this
				// reopen.
				KillAnimations();

				Rectangle viewport = LocalViewport;

				// Slides the panel to the viewport's left edge; with the 888-wide panel, X goes
				// from vp.X - 888 to vp.X.
				_animShow = Tween.To(_slidingPanel, _animDuration, new TweenProperties(
					new { x = viewport.X },
					0f,
					Easing.Quartic.EaseOut));

				_interactions?.StateChanged(MenusTypes.MENU_SHOP, MenuInteractions.MenuStates.Shown);

				_tracker.CustomEvent(Name, "", HUDTrackerComponent.MenuEventType.menu_close, 1);
            }
			
		}

		/// <summary>
		/// Close Menu
		/// </summary>
		/// <param name="closeFromPurchase">Whether the shop is closed because an item was purchased.</param>
		public void Close(bool closeFromPurchase = false)
		{
			_closedFromPurchase = closeFromPurchase;

			OnCloseShop?.Invoke();

			// A building still being dragged is let go, whatever the open state.
			if (_currentBuilding != null)
			{

				_currentBuilding.Release();

			}

			if (_isOpened)
			{
				_isOpened = false;

				KillAnimations();

				Rectangle viewport = LocalViewport;

				// Moves the panel fully off-screen to the left by its own width. The same position
				// is set when RefreshTabs builds it.
				_animHide = Tween.To(_slidingPanel, _animDuration, new TweenProperties(
					new { x = viewport.X - _slidingPanel.AnchorBounds.Width },
					0f,
					Easing.Quartic.EaseOut));

				// isOpened is cleared only when this tween finishes.
				_animHide.OnComplete += AnimHideCompleted;

				_interactions?.StateChanged(MenusTypes.MENU_SHOP, MenuInteractions.MenuStates.Hidden);

				_tracker.CustomEvent(Name, "", HUDTrackerComponent.MenuEventType.menu_close, 4);
			}
			
		}

		/// <summary>
		/// Toggle Element on and off.
		/// </summary>
		public void Toggle()
		{
			if (_isOpened)
			{
				Close();
			}
			else
			{
				Open();
			}
		}

		/// <summary>
		/// The shop slides over the HUD only: any menu pushed over the HUD closes it.
		/// </summary>
		void OnMenuStackChanged(object sender, MenuEventArgs e)
		{
			if (_isOpened && !(_root?.MenuStack?.Top is HUD.HUD))
			{
				Close();
			}
		}

		/// <summary>
		/// Undoes the subscriptions made in the constructor and unregisters the shop from
		/// MenuInteractions.
		/// </summary>
		void Dispose(object sender, EventArgs e)
		{
            _tracker = null;
            if (_root != null)
            {
				_root.MenuStack.StackChanged -= OnMenuStackChanged;
			}

			LayoutManagement layoutManagement = GameExt.GetLayoutManagement(Stage.World);
			if (layoutManagement != null)
			{
				layoutManagement.OnExitEditMode -= OnExitEditMode;
			}

			PlayerProfileComponent playerProfile = Game.Components.PlayerProfile.ProfileComponentsExtension.GetPlayerProfile(GameDll.World);
			if (playerProfile != null)
			{
				playerProfile.OnPlayerLeveledUp -= PlayerLevelUp;
			}

			Stage.CaptureTouchEnd -= OnTouchEnd;
			Stage.CaptureTouchMove -= OnTouchMove;
			Stage.CaptureTouchTap -= OnTouchTap;

			_interactions?.ClearRegisteredControl(MenusTypes.MENU_SHOP);
		}

		/// <summary>
		/// Runs only if the hide tween is not killed by a later Open.
		/// </summary>
		void AnimHideCompleted(object sender)
		{
			isOpened = false;
		}

		void KillAnimations()
		{
			_animShow?.Kill();

			_animHide?.Kill();
		}

		/// <summary>
		/// Mark the current Tab as Seen.
		/// </summary>
		void MarkCurrentTabAsSeen()
		{
			// Tabs whose RemoveNotifOnBuy is non-zero keep their notifications until a building is
			// bought. That marking happens in OnTouchMove.
			if (_orderedTabs.ElementAt(_tabsContainer.CurrentTab()).RemoveNotifOnBuy == 0)
			{
				IEnumerable<ShopItemThumbnail> allThumbnails = (_tabsContainer.CurrentTabContent() as ShopTabContent).GetThumbnailItems();

				if ((_tabsContainer.CurrentTabContent() as ShopTabContent).GetThumbnailItems().Count() > 0)
				{
					// Mark as Seen.
					_gameplayBridge.MarkBuildingAsSeen((_tabsContainer.CurrentTabContent() as ShopTabContent).GetThumbnailItems()
                        .Where(x => x != null)
                        .Select(x => x.data.building.ID)
                        .ToList());
				}
			}
		}

        /// <summary>
		/// Open the Shop to a Tab, and scroll down to the first of the builings that are not seen.
		/// </summary>
		void SendToTabWithNotif()
		{
			// Skips tab switching entirely when the profile has no never-seen buildings.
			if (_gameplayBridge.PlayerProfile.NeverSeenBuildings_v2.Count > 0)
			{
				int tabIndexToOpen = GetHighestTabIndexWithNotif();

				if (tabIndexToOpen != -1)
				{
					_tabsContainer.SelectTab(tabIndexToOpen);
					GoToBuildingWithNotif();
					MarkCurrentTabAsSeen();
				}
			}
		}

        /// <summary>
		/// Look for a building with notif in the selected tab (using the order of the _neverSeenBuildings array).
		/// </summary>
		void GoToBuildingWithNotif()
		{
			for (int i = 0; i < _gameplayBridge.PlayerProfile.NeverSeenBuildings_v2.Count(); i++)
			{
				int buildingIndex = (_tabsContainer.CurrentTabContent() as ShopTabContent).buildings.FindIndex(x => x.ID == _gameplayBridge.PlayerProfile.NeverSeenBuildings_v2.ElementAt(i));

				if (buildingIndex != -1)
				{
					return;
				}
			}
		}

		/// <summary>
		/// Get the heighest tab ID with new items to purchase.
		/// </summary>
		int GetHighestTabIndexWithNotif()
		{
			// Never-seen IDs that don't resolve to a building are dropped; the rest collapse to
			// their distinct menu type IDs.
			IEnumerable<string> neverSeenMenuTypes = _gameplayBridge.PlayerProfile.NeverSeenBuildings_v2
                .Select(x => x.ToBuilding())
                .Where(b => b != null)
                .Select(b => b.MenuTypeID)
                .Distinct();

			// Returns the first index in MenuOrder order whose menu type has a never-seen
			// building, or -1 if none has. For example, if only tabs 1 and 3 match, it returns 1.
			for (int i = 0; i < _orderedTabs.Count(); i++)
			{
				if (neverSeenMenuTypes.Contains(_orderedTabs.ElementAt(i).FriendlyMenuType))
				{
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Read the numbers of new buildings in the PlayerProfile and set the notifications in the Tabs.
		/// </summary>
		void RefreshNotifOnTab()
		{
			// Display in tabs
			foreach (KeyValuePair<string, Notification> tab in _tabNotifications)
			{
				// Every tab's badge is updated, not only the selected one.
				int notifCount = _gameplayBridge.GetNumberOfNotif(tab.Key);
				tab.Value.SetValue(notifCount);
			}
		}

		/// <summary>
		/// On select tab, refresh the content of the ShopTabContent;
		/// </summary>
		void RefreshContent()
		{
			// Looks up the selected tab's type through _orderedTabs, relying on its order matching
			// the tab indices.
			string friendlyType = _orderedTabs[_tabsContainer.CurrentTab()].FriendlyMenuType;
			foreach (ShopTabContent content in _tabContent.Values)
            {
				// Redirection highlights are cleared on all tabs, but only the selected tab gets
				// new content.
				content.ResetRedirectionHighlight();
			}

			ShopTabContent tabContent = _tabContent[friendlyType];
			tabContent.SetContent(_gameplayBridge.GetBuildingsWithMenuId(friendlyType).ToList(),
				_gameplayBridge,
				friendlyType);

			RefreshNotifOnTab();
		}

		/// <summary>
		/// Rebuild all the tabs with content and mc_button's.
		/// </summary>
		void RefreshTabs()
		{
			// Builds from scratch: it kills tweens, empties the panel and replaces both
			// dictionaries, so earlier tab content objects are dropped.
			_orderedTabs = MenuTypes.Table.ToList();

			Rectangle vp = LocalViewport;

			//Calc the button param
			float panelTabPadding = (vp.Height - _tabButtonPadding * 2 - _tabButtonHeight * _maxTabs) / 4f;

			KillAnimations();

			_slidingPanel.RemoveAllChildren();
			_slidingPanel.Y = vp.Y;
			_slidingPanel.AnchorBounds = new Rectangle(0, 0, _panelWidth + _shadowWidth + _tabButtonWidth, vp.Height);
			// Starts hidden: one panel width left of the viewport.
			_slidingPanel.X = vp.X - _slidingPanel.AnchorBounds.Width;

			BitmapBase shadow = new BitmapBase(Assets.shop.shadow, false, _tabButtonPadding, _tabButtonPadding);
			shadow.Width = _shadowWidth;
			shadow.Height = _slidingPanel.AnchorBounds.Height + 20f;
			// Places the shadow at the panel's right edge: 888 - 64 - 5 = 819, slightly taller
			// than the panel on both ends.
			shadow.X = _slidingPanel.AnchorBounds.Width - _shadowWidth - 5f;
			shadow.Y = -10f;
			shadow.MouseChildren = shadow.MouseEnabled = false;
			_slidingPanel.AddChild(shadow);

			// The panel background covers everything except the shadow strip, so it is 824 wide.
			NineSliceSprite p = new NineSliceSprite("Menus/assets/png/" + Assets.common.panel_bg, _slidingPanel.AnchorBounds.Width - _shadowWidth, 
				_slidingPanel.AnchorBounds.Height, 0, 0, 0, 0);
			p.Tint(0x2C323B, 100);
			_slidingPanel.AddChild(p);

			BitmapBase bgCategoryPanel = new BitmapBase(Assets.shop.bg_category, false, _tabButtonPadding, _tabButtonPadding);
			bgCategoryPanel.Width = _tabButtonWidth;
			bgCategoryPanel.Height = _slidingPanel.AnchorBounds.Height;
			_slidingPanel.AddChild(bgCategoryPanel);

			// Sort tabs
			_orderedTabs.Sort(delegate (MenuType x, MenuType y)
			{
				return x.MenuOrder < y.MenuOrder ? -1 : 1;
			});

			//Create TabsContainer
			_tabsContainer = new TabsContainer(_slidingPanel.AnchorBounds.Width - _shadowWidth, _slidingPanel.AnchorBounds.Height, TabsContainer.Layout.TopLeftToBottom,
				_tabButtonWidth, panelTabPadding, _tabButtonPadding, _tabContentMargins);

			_tabContent = new Dictionary<string, ShopTabContent>();
			_tabNotifications = new Dictionary<string, Notification>();

			// Create Tabs
			foreach (MenuType tab in _orderedTabs)
			{
				//Create and add the panel to right
				ShopTabContent tabContent = new ShopTabContent(
					_tabsContainer.tabContentBounds.Width + 0,
					_tabsContainer.tabContentBounds.Height + 0,
					tab.MenuNameID,
					Stage,
					_root.GetBridge<InventoryBridge>(),
					_interactions,
					tab.SubMenuTypes);

				// A view style change in one tab is applied to every tab.
				tabContent.onViewStyleChanged += SetViewStyle;

				//Add Content of Tab.
				_tabContent.Add(tab.FriendlyMenuType, tabContent);

				//Create the toggle for the content
				Toggle tabButton = CreateTabButton(tab.FriendlyMenuType, tab.MenuNameID, _tabButtonWidth, _tabButtonHeight);

				//Add the notification
				Notification notif = new Notification(45f,
					-1,
					"rajdhani_semibold",
					false,
					0,
					0);
				notif.Name = "mc_notif";
				tabButton.AddChild(notif);
				// Right-aligns the badge 20 units in from the button edge.
				notif.X = _tabButtonWidth - notif.AnchorBounds.Width - 20;
				notif.Y = 5;

				//Add the noficiation to the Tab.
				_tabNotifications.Add(tab.FriendlyMenuType, notif);

				//Add The button and the conten to the TabContainer
				_tabsContainer.AddTab(tabButton, tabContent);

				// Dragging starts from tab content through this event, which fills
				// _currentBuilding.
				tabContent.onGrabBuilding += GrabBuilding;
			}

			_slidingPanel.AddChild(_tabsContainer);
		}

		/// <summary>
		/// Keeps all tabs in the same thumbnail or list style.
		/// </summary>
		void SetViewStyle(Shop.ViewStyle style)
        {
			foreach(ShopTabContent tab in _tabContent.Values)
            {
				tab.SetViewStyle(style);
            }
        }

		/// <summary>
		/// Plays the drag-start sound before handing the icon to the root so it can follow the
		/// touch.
		/// </summary>
		void GrabBuilding(BuildingIcon building, Vector2 touchStagePos)
		{
			_currentBuilding = building;
			AudioGlobalActorComponent audioComponent = Stage.World.GetGlobalComponent<AudioGlobalActorComponent>();
			audioComponent?.StartAction("Play_AE_shop_item_start_dragging");

			_currentBuilding.Grab(_root, touchStagePos);
		}

		void ReleaseBuilding()
		{
			if (_currentBuilding != null)
			{
				_currentBuilding.Release();
				_currentBuilding = null;
			}
		}

		#region stage_events
		/// <summary>
		/// Acts only after a close triggered by a purchase drag.
		/// </summary>
		void OnExitEditMode(LayoutManagement.MoveResult result, Building building)
		{
			if (!_closedFromPurchase)
            {
				return;
            }

			// A plain SUCCESS always reopens. PURCHASE_SUCCESS reopens only when the current tab's
			// ReopenShop is non-zero. In either case the HUD must be the top menu.
			bool shouldReopenShop = result == LayoutManagement.MoveResult.SUCCESS
				|| ((result == LayoutManagement.MoveResult.PURCHASE_SUCCESS || result == LayoutManagement.MoveResult.SUCCESS)
					&& _orderedTabs.ElementAt(_tabsContainer.CurrentTab()).ReopenShop != 0);

			if (shouldReopenShop)
			{
				HUD.HUD hudMenu = _root.MenuStack.Top as HUD.HUD;
				if (hudMenu != null)
				{
					// Reopens without jumping to a notification tab, so the user stays on the tab
					// they bought from.
					Open(false);
				}
			}
		}

		void OnTouchTap(object sender, TouchEventArgs touchEvent)
		{
            // Closes on a primary tap to the right of the panel's right edge (root coordinates),
            // unless the tap comes from a dialog popup.
            if (_isOpened && touchEvent.PrimaryTouch &&
            _root.GlobalToLocal(touchEvent.GlobalPos).X > _slidingPanel.X + _slidingPanel.AnchorBounds.Width && !(sender is DialogPopup))
            //as outside touch is on none menu
            {
				Close();
			}
		}

		/// <summary>
		/// Drops any dragged building when a primary touch ends, whether the shop is open or not.
		/// </summary>
		void OnTouchEnd(object sender, TouchEventArgs touchEvent)
		{
			if (touchEvent.PrimaryTouch)
			{
				ReleaseBuilding();
			}
		}

		void OnTouchMove(object sender, TouchEventArgs touchEvent)
		{
			if (touchEvent.PrimaryTouch && _currentBuilding != null)
			{
				_currentBuilding.Move(touchEvent.StagePos);
				// if touch is outside the shop container, purchase the item
				if (_currentBuilding.icon.X > _slidingPanel.X + _slidingPanel.AnchorBounds.Width)
                {
					// Calc the position of the bottom middle of the item to be purchased
					Vector2 posInWrapper = new Vector2(
						_currentBuilding.icon.X + _currentBuilding.icon.Width / 2,
						_currentBuilding.icon.Y + _currentBuilding.icon.Height);

					Vector2 wrapperToRoot = _root.LocalToGlobal(posInWrapper);
                    _gameplayBridge.CraftBuilding(_currentBuilding.data.building.Id, wrapperToRoot);

                    // Buildings placed from storage are not marked as seen.
                    if (_currentBuilding.data.state != ShopItemReport.State.Storage)
                    {
						_gameplayBridge.MarkBuildingAsSeen(new List<string>() { _currentBuilding.data.building.Id });
					}

					AudioGlobalActorComponent audioComponent = Stage.World.GetGlobalComponent<AudioGlobalActorComponent>();
					audioComponent?.StartAction("Play_AE_place_building");

					ReleaseBuilding();
					// The purchase flag lets OnExitEditMode decide whether to reopen the shop.
					Close(true); // close shop to allow editing
				}
			}
		}
		#endregion stage_events

		/// <summary>
		/// The order is: update badges, mark the new tab's items as seen, then load its content.
		/// </summary>
		void OnTabChanged(int index)
		{
			RefreshNotifOnTab();
			MarkCurrentTabAsSeen();
			RefreshContent();
		}

		/// <summary>
		/// Create tab Toggle.
		/// </summary>
		/// <param name="menuType">Corresponds to campaign events.</param>
		/// <param name="menuStringID">Corresponds to campaign events.</param>
		Toggle CreateTabButton(string menuType, string menuStringID, float width, float height)
		{
			// The icon file name comes from the menu type, so every FriendlyMenuType needs a
			// matching shop icon asset.
			string icon = "shop/icn_" + (menuType) + ".png";

			//-----------------------------------------------------------------
			// For each Button state a ContainerControl is created
			//-----------------------------------------------------------------
			ContainerControl offStateNormal = CreateTabButtonState(icon, null, menuStringID, width, height, 0x6E7387);
			// The four states differ only by tint and by whether the tab_button_ON background is
			// present. The colour tints both the icon and the label.
			ContainerControl offStateOver = CreateTabButtonState(icon, null, menuStringID, width, height, 0x505670);
			ContainerControl onStateNormal = CreateTabButtonState(icon, Assets.shop.tab_button_ON, menuStringID, width, height, 0xFFFFFF); ;
			ContainerControl onStateOver = CreateTabButtonState(icon, Assets.shop.tab_button_ON, menuStringID, width, height, 0x6E7387);

			// The Toggle takes states in the order on-normal, off-normal, on-over, off-over.
			Toggle tabButton = new Toggle(width, height, 
				onStateNormal, offStateNormal, 
				onStateOver, offStateOver);

			tabButton.Name = "shopTabButton";
			// Disabling child mouse input keeps the icon, label and badge from taking the button's
			// input.
			tabButton.MouseChildren = false;
			

			return tabButton;
		}

		/// <summary>
		/// Creates a ContainerControl for one given state. Allows providing a background asset for the state (bgName). A bitmap is loaded as an icon and also a text field for the title.
		/// </summary>
		ContainerControl CreateTabButtonState(string iconName, string bgName, string title, float width, float height, uint color)
		{
			// ContainerControl to return.
			ContainerControl content = new ContainerControl();
			content.AnchorBounds = new Rectangle (0, 0, width, height);

			if (bgName != null)
			{
				BitmapBase bg = new BitmapBase(bgName, false, _tabButtonPadding, _tabButtonPadding);
				bg.Height = height;
				// The background is 28 units wider than the button, so it extends past the right
				// edge.
				bg.Width = width + 28;

                content.AddChild(bg);
			}

			// Create Icon image
			BitmapBase icon = new BitmapBase(iconName, false, _tabButtonPadding, _tabButtonPadding);
			// The square icon is centred horizontally. For a 200 by 153 button it is 103 wide with
			// X = 48.5.
			icon.Height = height - _tabButtonPadding;
			icon.Width = icon.Height;
			icon.X = (width - icon.Width) / 2;
			icon.Y = 5;
			icon.Tint(color, 100);

			content.AddChild(icon);

			// Create Text field
			Textfield t = new Textfield();
			t.X = 10;
			

			// The label starts 10 above the icon's bottom and is 180 wide, using negative leading
			// for two-line titles.
			t.Y = icon.Height - 10;
			t.Width = width - 20;
			t.Height = _tabButtonPadding;

			t.FontSize = 24;
			t.FontName = "rajdhani_semibold";
			t.TextColor = color;
			t.AntiSpillType = AntiSpillType.None;
			t.Align = TextFormatAlign.Center;
			t.VAlign = TextFormatVAlign.Top;
			t.Leading = -15;
			t.Multiline = true;
			t.Text = title.LocString();

			content.AddChild(t);

			return content;
		}

		/// <summary>
		/// The style that SetViewStyle pushes to every tab.
		/// </summary>
		public enum ViewStyle
		{
			Thumbnail = 0,
			List = 1,
		}
	}
}
