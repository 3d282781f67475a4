/*
 * Shows a modal shop menu of buildings, grouped by top tabs and optional bottom sub-tabs, and
 * starts a building purchase when an item is bought. Init builds the dim blocker, the window, the
 * footer, the empty-tab label and the scrolling item list. OnPush and tab taps pick a tab.
 * FilterItem or SubFilterItems then rebuilds _buildingList, and the list reads each row's data
 * from it through OnShopItemSet. The tutorial and redirect highlights store building ids rather
 * than display objects. They are taken off before scrolling or refiltering and put back
 * afterwards. The IFastAccess members read and write the private fields by number tokens.
 */
using Game;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Generic;
using Game.Tutorial;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Input;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using System;
using System.Collections.Generic;
using System.Linq;
using UserInterface.Bridges;
using UserInterface.Bridges.Gameplay;
using UserInterface.Bridges.Inventory;
using static UserInterface.Bridges.MenuInteractions;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets.FlatGrey;
using static UserInterface.Utilities.ShopUtils;
using GameFlash = Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Menus.Shop
{
    /// <summary>
    /// Shop menu pushed on the menu stack; besides its UI it maps each private field to a token for
    /// IFastAccess get and set.
    /// </summary>
    public class ShopMenu : MenuBase, IFastAccess
    {
        public ShopMenu() : base()
        {
            Name = "ShopMenu";
        }

        /// <summary>
        /// Footer height in pixels. It sizes the footer and sub-tab container and centres the empty
        /// label in the content area above it.
        /// </summary>
        private const float _footerHeight = 80f;

        private RectangleSprite _blocker;
        private TopBarWindow _window;
        private List<MenuType> _orderedTabs;
        private List<ShopTabButton> _tabsButtonList;
        private List<ShopBottomTabs> _subTabsButtonList;
        private GameplayBridge _gameplayBridge;
        private ContainerControl _footer;
        private ContainerControl _bottomTabContainer;
        private HorizontalLayout _bottomTabLayout;
        private TextBase _labelEmpty;
        private ScrollingList _shopItemList;
        private float _itemsSpacing = 10f;
        /// <summary>
        /// Index into _orderedTabs of the selected top tab; -1 means no tab is selected, as set by
        /// UnSelectAll.
        /// </summary>
        private int _selectedTabIndex = -1;
        /// <summary>
        /// Index into _subTabsButtonList of the selected sub-tab; FilterItem resets it to -1
        /// whenever it rebuilds the sub-tabs.
        /// </summary>
        private int _selectedSubTabIndex = -1;
        /// <summary>
        /// Reports shown by _shopItemList; a list data index is an index into this list, so it must
        /// be replaced before ItemCount is set.
        /// </summary>
        private List<ShopItemReport> _buildingList;
        /// <summary>
        /// Building id for the tutorial highlight; null or empty means none. It is kept across
        /// refilters so the highlight can be put back on the new list.
        /// </summary>
        private string _tutorialHighlight;
        /// <summary>
        /// Building id for the redirect highlight set by GotoBuilding; cleared by
        /// ResetRedirectionHighlight and on any tab or sub-tab change.
        /// </summary>
        private string _redirectHighlight;
        /// <summary>
        /// Field-name to token map built lazily by bie under a lock on the type; null until the
        /// first lookup.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        // highlights current object in ShoptTab
        // if any other highlights are required, they need to follow the same logic as here
        public void SetTutorialHighlight(string tabId, string building)
        {
            // The redirect highlight is cleared first, so only the tutorial highlight stays on the
            // shop grid.
            ResetRedirectionHighlight();
            _tutorialHighlight = building;

            if (!string.IsNullOrEmpty(tabId))
            {
                // GotoTab refilters, and FilterItem calls back into this method with an empty
                // tabId because the tutorial id is already set. The empty tabId skips this branch,
                // so the calls do not loop.
                GotoTab(tabId);
            }

            if (!string.IsNullOrEmpty(_tutorialHighlight))
            {
                // Finds the building's position in the current _buildingList and asks the list for
                // the display item bound to that data index; the cast to Sprite gives null if the
                // item is not a Sprite.
                var curBild = _shopItemList.GetItemByDataIndex(_buildingList.FindIndex(i => i.building.Id == _tutorialHighlight));
                Interactions.Highlight(curBild as GameFlash.Sprite, true, HighlightPriority.prio_tutorial, true);
            }
        }

        //cleans the tutorial highlight
        public void ResetTutorialHighlight(bool clearTheHilight = true)
        {
            // Only the visual highlight is removed here; with clearTheHilight false the id is kept
            // so FilterItem can reapply it on the rebuilt list.
            if (!string.IsNullOrEmpty(_tutorialHighlight))
            {
                var curBild = _shopItemList.GetItemByDataIndex(_buildingList.FindIndex(i => i.building.Id == _tutorialHighlight));
                Interactions.Highlight(curBild as GameFlash.Sprite, false, HighlightPriority.prio_tutorial, true);
            }

            if (clearTheHilight)
            {
                _tutorialHighlight = null;
            }
        }
        protected override void Init()
        {
            base.Init();

            // Cached bridge used for profile lookups, notifications, crafting and marking
            // buildings as seen.
            _gameplayBridge = Root.GetBridge<GameplayBridge>();
            _subTabsButtonList = new List<ShopBottomTabs>();

            var viewport = LocalViewport;
            // Half-transparent black rectangle stretched over the whole viewport to dim what lies
            // behind the menu.
            _blocker = new RectangleSprite(viewport, Color32.Black);
            _blocker.Alpha = 0.5f;
            _blocker.HAnchor = HorizontalAnchor.Stretch;
            _blocker.VAnchor = VerticalAnchor.Stretch;
            AddChild(_blocker);

            var container = new ContainerControl();
            // The container starts below the HUD top bar and is shortened by the same height, so
            // the centred window never covers that bar.
            container.AnchorBounds = new Rectangle(0f, 0f, viewport.Width, viewport.Height - HUD.HUD.topBarHeight);
            container.X = viewport.X;
            container.Y = viewport.Y + HUD.HUD.topBarHeight;
            container.MouseEnabled = false;
            AddChild(container);

            Vector2 menuSize = MenuUtils.GetMenuSize(viewport);
            _window = new TopBarWindow(menuSize.X, menuSize.Y, "", TopBarWindow.Style.LargeMenu);
            _window.AnchorReference = AnchorReference.Parent;
            _window.HAnchor = HorizontalAnchor.Center;
            _window.VAnchor = VerticalAnchor.Center;
            container.AddChild(_window);
            _window.closeButton.onClick += CloseMenu;
            // Re-inserts the top bar at the content's index, placing it just before the content in
            // the child order.
            _window.AddChildAt(_window.topBar, _window.GetChildIndex(_window.content));

            _footer = new ContainerControl();
            _footer.AnchorBounds = new Rectangle(0f, 0f, _window.AnchorBounds.Width, _footerHeight);
            _footer.AnchorReference = AnchorReference.Parent;
            _footer.HAnchor = HorizontalAnchor.Center;
            _footer.VAnchor = VerticalAnchor.Bottom;
            // Padding takes 20 from one side of the footer; the footer still spans the full window
            // width.
            _footer.Padding = new Borders(0f, 0f, 20f, 0f);
            _window.content.AddChild(_footer);
            var footerBlocker = new RectangleSprite(_footer.AnchorBounds, Color32.Black);
            footerBlocker.Alpha = 0.35f;
            _footer.AddChild(footerBlocker);


            _bottomTabContainer = new ContainerControl();
            // The sub-tab container is 20 narrower than the window and offset by 10 on X, leaving
            // 10 on each side. CreateSubTabs divides this width among the sub-tabs.
            _bottomTabContainer.AnchorBounds = new Rectangle(0f, 0f, _window.AnchorBounds.Width - 20f, _footerHeight);
            _bottomTabContainer.X = 10f;
            _bottomTabContainer.Y = 5f;
            _footer.AddChild(_bottomTabContainer);

            _bottomTabLayout = new HorizontalLayout();
            _bottomTabLayout.HAnchor = HorizontalAnchor.Center;
            // Negative spacing makes neighbouring sub-tabs overlap by 5 pixels.
            _bottomTabLayout.HSpacing = -5;
            _bottomTabLayout.Container = _bottomTabContainer;

            // Tabs need _window.topBar and _gameplayBridge, so this call must come after both are
            // set up.
            CreateTabs();

            _labelEmpty = new TextBase();
            this._labelEmpty.FontName = "Raleway_SemiBoldItalic";
            this._labelEmpty.Height = 100;
            this._labelEmpty.AntiSpillType = AntiSpillType.Squeeze;
            this._labelEmpty.TextColor = 0xbfeffb;
            this._labelEmpty.Align = TextFormatAlign.Center;
            this._labelEmpty.VAlign = TextFormatVAlign.Middle;
            this._labelEmpty.FontSize = 95;
            this._labelEmpty.Width = _window.content.AnchorBounds.Width;
            _window.content.AddChild(_labelEmpty);
            // Text is set before Y is computed because the centring below reads TextHeight.
            this._labelEmpty.Text = "menu.SHOP_TAB_EMPTY".LocString();
            // Centres the label vertically in the content area above the footer, e.g. content
            // height 700 and text height 100 give (700 - 80) * 0.5 - 50 = 260.
            this._labelEmpty.Y = (_window.content.AnchorBounds.Height - _footerHeight) * 0.5f - _labelEmpty.TextHeight * 0.5f;
            this._labelEmpty.Visible = false;

            // The parse result is ignored, so glowColor stays at its default value if the hex
            // string does not parse.
            Color32.TryParseHex("6a81b3", out Color32 glowColor);
            var labelEmptyGlowFilter = new GlowFilter(glowColor, 6, 6, 2, false)
            {
                Strength = 5,
                BlurX = 7,
                BlurY = 7
            };
            this._labelEmpty.Filters = new Filter[] { labelEmptyGlowFilter };

            var layout = new HorizontalLayout();
            layout.HSpacing = _itemsSpacing;
            layout.HAnchor = HorizontalAnchor.Left;
            layout.VAnchor = VerticalAnchor.Top;

            // The inner bounds are 175 narrower than the outer bounds; both keep the full content
            // height.
            Rectangle innerBounds = new Rectangle(0f, 0f, _window.content.AnchorBounds.Width - 175, _window.content.AnchorBounds.Height);
            Rectangle outerBounds = new Rectangle(0f, 0f, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height);
            RectangleSprite mask = new RectangleSprite(new Rectangle(0f, 0f, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height), Color32.Black);
            // The mask takes no mouse input, so it does not catch taps meant for the items under
            // it.
            mask.MouseEnabled = (mask.MouseChildren = false);
            _shopItemList = new ScrollingList(typeof(ShopBigItem))
            {
                Layout = layout,
                InnerBounds = innerBounds,
                OuterBounds = outerBounds,
                Mask = mask
            };
            _shopItemList.X = 20f;
            _shopItemList.Y = 10f;
            // ItemData fires when a display item is bound to a data index; MoveBegin and MoveEnd
            // wrap scrolling so highlights can be lifted and restored around it.
            _shopItemList.ItemData += OnShopItemSet;
            _shopItemList.MoveBegin += OnMoveBegin;
            _shopItemList.MoveEnd += OnMoveEnd;
            _shopItemList.AddChild(mask);
            _window.content.AddChild(_shopItemList);
        }

        /// <summary>
        /// Before a scroll moves items, this removes the highlights from the display items
        /// currently bound to the highlighted ids and clears the ShopGridItem registration;
        /// OnMoveEnd then registers the visible items again.
        /// </summary>
        private void OnMoveBegin(object sender, MoveEventArgs e)
        {

            // The redirect highlight is always removed here, but OnMoveEnd puts it back only when
            // more than five buildings are listed.
            if (!string.IsNullOrEmpty(_redirectHighlight))
            {
                var curBild = _shopItemList.GetItemByDataIndex(_buildingList.FindIndex(i => i.building.Id == _redirectHighlight));
                Interactions.Highlight(curBild as GameFlash.Sprite, false, HighlightPriority.prio_redirect, true);

                // here we clear the mistaken registered control
                Interactions.ClearRegisteredControl(MenusTypes.ShopGridItem);
            }

            // The tutorial highlight is removed only when more than five buildings are listed, but
            // OnMoveEnd reapplies it whenever an id is set.
            if (!string.IsNullOrEmpty(_tutorialHighlight) && _buildingList.Count > 5)
            {
                var curBild = _shopItemList.GetItemByDataIndex(_buildingList.FindIndex(i => i.building.Id == _tutorialHighlight));
                Interactions.Highlight(curBild as GameFlash.Sprite, false, HighlightPriority.prio_tutorial, true);

                // here we clear the mistaken registered control
                Interactions.ClearRegisteredControl(MenusTypes.ShopGridItem);
            }
        }

        private void OnMoveEnd(object sender, MoveEventArgs e)
        {
            if (!string.IsNullOrEmpty(_redirectHighlight) && _buildingList.Count > 5)
            {
                // After scrolling, the now visible items are registered as ShopGridItem first,
                // then the item bound to the redirect id is highlighted again.
                Interactions.RegisterControl<GameFlash.DisplayObject>(MenusTypes.ShopGridItem, _shopItemList.GetDisplayedItems());

                var curBild = _shopItemList.GetItemByDataIndex(_buildingList.FindIndex(i => i.building.Id == _redirectHighlight));
                Interactions.Highlight(curBild as GameFlash.Sprite, true, HighlightPriority.prio_redirect, true);
            }

            if (!string.IsNullOrEmpty(_tutorialHighlight))
            {
                var curBild = _shopItemList.GetItemByDataIndex(_buildingList.FindIndex(i => i.building.Id == _tutorialHighlight));
                Interactions.RegisterControl<GameFlash.DisplayObject>(MenusTypes.ShopGridItem, _shopItemList.GetDisplayedItems());
                Interactions.Highlight(curBild as GameFlash.Sprite, true, HighlightPriority.prio_tutorial, true);
            }
        }
        /// <summary>
        /// Binds one display item to _buildingList[e.ItemIndex] and passes OnPurchaseBuilding as
        /// the purchase callback.
        /// </summary>
        private void OnShopItemSet(object sender, ListViewItemEventArgs e)
        {
            ShopBigItem shopBigItem = e.DisplayItem as ShopBigItem;
            bool neverSeenBuilding = false;
            // Flags the building as new when its ID is in the profile's never-seen set;
            // OnPurchaseBuilding marks it seen after a purchase.
            if (_gameplayBridge.PlayerProfile.NeverSeenBuildings_v2.Contains(_buildingList[e.ItemIndex].building.ID))
            {
                neverSeenBuilding = true;
            }
            shopBigItem.SetContent(_buildingList[e.ItemIndex], OnPurchaseBuilding, neverSeenBuilding);
        }

        /// <summary>
        /// Buys the tapped item: closes this menu, then asks the gameplay bridge to craft the
        /// building at the screen centre and marks it seen.
        /// </summary>
        private void OnPurchaseBuilding(ShopBigItem shoptItem)
        {
            var viewport = LocalViewport;
            // Centre of the menu viewport in local space, e.g. viewport (0, 0, 1920, 1080) gives
            // (960, 540), then converted to global coordinates through Root.
            var feather = new Vector2(viewport.X + viewport.Width * 0.5f, viewport.Y + viewport.Height * 0.5f);
            feather = Root.LocalToGlobal(feather);
            Stage stage = this.Stage;
            // The menu is popped before crafting begins.
            MenuStack.Pop();
            _gameplayBridge.CraftBuilding(shoptItem.DataReport.building.Id, feather);
            _gameplayBridge.MarkBuildingAsSeen(new List<string>() { shoptItem.DataReport.building.Id });
        }

        /// <summary>
        /// Chooses the starting tab from the optional ShopMenuArg, falling back to the first tab,
        /// and reports the Shown state to Interactions.
        /// </summary>
        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);
            if (e.Param != null)
            {
                var arg = e.Param as ShopMenuArg;
                // A non-empty tabID selects that tab; otherwise the first tab in MenuOrder is
                // selected and filtered.
                if (arg.tabID != string.Empty)
                {
                    GotoTab(arg.tabID);
                }
                else
                {
                    _selectedTabIndex = 0;
                    this._tabsButtonList[this._selectedTabIndex].Selected = true;
                    FilterItem();
                }

                // Runs after the tab has been filtered, because GotoBuilding searches
                // _buildingList, which the tab selection fills.
                if (arg.buildingID != string.Empty)
                {
                    GotoBuilding(arg.buildingID, arg.DoHighlight);
                }

            }
            else
            {
                _selectedTabIndex = 0;
                _tabsButtonList[0].Selected = true;
                this.FilterItem();
            }
            // The null-conditional call skips the Shown notification when Interactions is null.
            Interactions?.StateChanged(MenusTypes.ShopMenu, MenuStates.Shown);

        }

        /// <summary>
        /// Selects the tab whose FriendlyMenuType equals tabId and refilters; other tab buttons
        /// keep their Selected state.
        /// </summary>
        public void GotoTab(string tabId)
        {
            var idx = _orderedTabs.IndexOf(_orderedTabs.Where(mt => mt.FriendlyMenuType == tabId).FirstOrDefault());
            this._selectedTabIndex = idx;
            this._tabsButtonList[idx].Selected = true;
            this.FilterItem();
        }

        /// <summary>
        /// Scrolls the list to the building's index in the current _buildingList and, when
        /// highlight is true, registers a redirect highlight for it by id.
        /// </summary>
        public void GotoBuilding(string buildingID, bool highlight = true)
        {
            var buildingIndex = _buildingList.IndexOf(_buildingList.Where(b => b.building.ID == buildingID).FirstOrDefault());
            if (highlight)
            {
                _redirectHighlight = buildingID;
                Interactions.Highlight(MenusTypes.ShopGridItem, true, HighlightPriority.prio_redirect, _redirectHighlight);
            }

            // Setting Value scrolls the list to that data index.
            _shopItemList.Value = buildingIndex;
        }

        /// <summary>
        /// Reports the Hidden state after the base pop handling; the null-conditional skips it when
        /// Interactions is null.
        /// </summary>
        protected override void OnPop(object sender, EventArgs e)
        {
            base.OnPop(sender, e);
            Interactions?.StateChanged(MenusTypes.ShopMenu, MenuStates.Hidden);
        }

        /// <summary>
        /// Takes off the redirect highlight by id and forgets it; does nothing when no redirect id
        /// is set.
        /// </summary>
        public void ResetRedirectionHighlight()
        {
            if (!string.IsNullOrEmpty(_redirectHighlight))
            {
                Interactions.Highlight(MenusTypes.ShopGridItem, false, HighlightPriority.prio_redirect, _redirectHighlight);
                _redirectHighlight = null;
            }
        }

        void CloseMenu()
        {
            MenuStack.Pop();
        }
        private void CreateTabs()
        {
            // Copies every MenuType in the table into a list; each entry becomes one top tab.
            _orderedTabs = MenuTypes.Table.ToList<MenuType>();
            // Tab width splits the top bar width less the close button evenly over all tabs, e.g.
            // (1000 - 80) / 4 = 230.
            float _tabButonWidth = (this._window.topBar.AnchorBounds.Width - this._window.closeButton.Width) / (float)this._orderedTabs.Count();

            // Sorts by ascending MenuOrder; this order fixes the tab indices used by
            // _selectedTabIndex.
            _orderedTabs.Sort((MenuType x, MenuType y) => { return x.MenuOrder < y.MenuOrder ? -1 : 1; });

            this._tabsButtonList = new List<ShopTabButton>();
            int tabSpacing = -17;
            for (int i = 0; i < _orderedTabs.Count(); i++)
            {
                // The last argument is true only for the first tab.
                var tabsButton = new ShopTabButton(_tabButonWidth, this._window.topBar.AnchorBounds.Height, i == 0);
                tabsButton.Label = this._orderedTabs[i].MenuNameID.LocString();
                // tabSpacing is negative, so each step is the button width plus 17, e.g. a
                // 230-wide button puts tab 2 at (230 + 17) * 2 = 494.
                tabsButton.X = (float)((tabsButton.AnchorBounds.Width - tabSpacing) * i);
                tabsButton.SetContent(this._orderedTabs[i]);
                tabsButton.TouchTap += this.OnTabTab;
                this._tabsButtonList.Add(tabsButton);
                this._window.topBar.AddChild(tabsButton);
            }

            // The mask is as wide as the top bar and 300 tall, clipping tab buttons that reach
            // past the bar's width.
            RectangleSprite tabContainerMask = new RectangleSprite(new Rectangle(0f, 0f, this._window.topBar.AnchorBounds.Width, 300f), Color32.Black);
            this._window.topBar.Mask = tabContainerMask;
            this._window.topBar.AddChild(tabContainerMask);

            RefreshNotifOnTab();
        }

        /// <summary>
        /// Sets each tab button's badge from the bridge's notification count for that tab's
        /// FriendlyMenuType.
        /// </summary>
        private void RefreshNotifOnTab()
        {
            foreach (ShopTabButton currentButton in _tabsButtonList)
            {
                var notif = _gameplayBridge.GetNumberOfNotif(currentButton.Data.FriendlyMenuType);
                currentButton.Notifications = notif;
            }
        }

        /// <summary>
        /// Switches top tabs on tap; tapping the already selected tab returns early, so the list is
        /// not rebuilt.
        /// </summary>
        private void OnTabTab(object sender, TouchEventArgs touchEvent)
        {
            ShopTabButton shopTabButton = touchEvent.CurrentTarget as ShopTabButton;
            if (this._selectedTabIndex == this._orderedTabs.IndexOf(shopTabButton.Data))
            {
                return;
            }
            // Clears all tab selections and the redirect highlight before the new tab is selected
            // and filtered.
            this.UnSelectAll();
            ResetRedirectionHighlight();
            this._selectedTabIndex = this._orderedTabs.IndexOf(shopTabButton.Data);
            shopTabButton.Selected = true;
            this.FilterItem();
            HUDTrackerUtils.Tracker?.CustomEvent("ShopMenu", "OnTabSelected", Game.Components.Utils.HUDTrackerComponent.MenuEventType.EnhancedBI);
        }

        /// <summary>
        /// Rebuilds the listing for the selected top tab. Unlocked buildings are shown first, then
        /// locked ones, or sub-tabs are rebuilt if the tab has any. ShopGridItem is re-registered
        /// and the tutorial highlight is reapplied.
        /// </summary>
        private void FilterItem()
        {
            var friendlyMenu = _orderedTabs[_selectedTabIndex].FriendlyMenuType;
            var playerProfile = ProfileComponentsExtension.GetPlayerProfile(Stage.World);
            var currentLevel = playerProfile.Level;
            List<Building> sortedBuildingList = new List<Building>();

            // Unlocked means UnlockLevel at most the player level and ShowInShop set, ordered by
            // OrderInShop, e.g. at level 5, B(unlock 1, order 1) and A(unlock 3, order 2) come out
            // as B, A.
            List<Building> buildingsUnlocked =
                _gameplayBridge.GetBuildingsWithMenuIdForInventory(friendlyMenu)
                    .OrderBy(b => b.OrderInShop)
                    .Where(b => b.UnlockLevel <= currentLevel && b.ShowInShop)
                    .ToList();

            // Locked buildings follow, ordered by UnlockLevel, leaving out those flagged
            // DontShowInShopIfLocked, e.g. at level 5, C(unlock 8) and D(unlock 6) come out as D,
            // C after B, A.
            List<Building> buildingsLocked =
                _gameplayBridge.GetBuildingsWithMenuIdForInventory(friendlyMenu).OrderBy(b => b.UnlockLevel)
                    .Where(b => b.UnlockLevel > currentLevel && b.ShowInShop && b.DontShowInShopIfLocked == false)
                    .ToList();

            sortedBuildingList.AddRange(buildingsUnlocked);
            sortedBuildingList.AddRange(buildingsLocked);

            // Removes the tutorial highlight from the old list's display item while it is still
            // bound, keeping the id for the reapply at the end.
            ResetTutorialHighlight(false);
            _buildingList = GetAllShopItemReports(sortedBuildingList, Stage, Root.GetBridge<InventoryBridge>().Inventory);
            // Old sub-tabs are dropped on every refilter; CreateSubTabs adds new ones when the tab
            // has sub-menus.
            _bottomTabContainer.RemoveAllChildren();
            _subTabsButtonList.Clear();
            _selectedSubTabIndex = -1;

            _shopItemList.Visible = true;
            _labelEmpty.Visible = false;
            // if current tab contains sub-menus
            if (_orderedTabs[_selectedTabIndex].SubMenuTypes.Count > 0)
            {
                // CreateSubTabs selects the first sub-tab and SubFilterItems replaces
                // _buildingList and sets ItemCount, so the list built just above is not displayed.
                CreateSubTabs();
            }
            else
            {
                _shopItemList.ItemCount = _buildingList.Count;
            }

            // Clears and re-registers the visible items so ShopGridItem matches the rebuilt list.
            Interactions.ClearRegisteredControl(MenusTypes.ShopGridItem);
            Interactions.RegisterControl<GameFlash.DisplayObject>(MenusTypes.ShopGridItem, _shopItemList.GetDisplayedItems());
            if (_tutorialHighlight != null && _tutorialHighlight != "")
            {
                // An empty tabId reapplies the highlight without calling GotoTab.
                SetTutorialHighlight("", _tutorialHighlight);
            }
        }

        /// <summary>
        /// Builds one bottom tab per sub-menu of the selected tab, selects the first and filters
        /// for it.
        /// </summary>
        private void CreateSubTabs()
        {
            // Splits the sub-tab container width evenly, e.g. 1180 / 3 is about 393.3 per sub-tab.
            var tabWidth = _bottomTabContainer.AnchorBounds.Width / _orderedTabs[_selectedTabIndex].SubMenuTypes.Count;
            for (int i = 0; i < _orderedTabs[_selectedTabIndex].SubMenuTypes.Count; i++)
            {
                var curTab = new ShopBottomTabs(tabWidth, 70);
                _bottomTabContainer.AddChild(curTab);
                curTab.TouchTap += OnTabSubTab;
                curTab.SetContent(_orderedTabs[_selectedTabIndex].SubMenuTypes[i]);
                this._subTabsButtonList.Add(curTab);
            }

            this._selectedSubTabIndex = 0;
            // The first sub-tab is always selected after a rebuild.
            this._subTabsButtonList[0].Selected = true;
            this.SubFilterItems();

            // The layout is only updated when the container has children.
            if (_bottomTabContainer.NumChildren != 0)
            {
                _bottomTabLayout.UpdateLayout();
            }
        }

        /// <summary>
        /// Switches sub-tabs on tap; tapping the selected one returns early without refiltering.
        /// </summary>
        private void OnTabSubTab(object sender, TouchEventArgs touchEvent)
        {
            ShopBottomTabs shopSubTabButton = touchEvent.CurrentTarget as ShopBottomTabs;
            if (this._selectedSubTabIndex == this._subTabsButtonList.IndexOf(shopSubTabButton))
            {
                return;
            }

            UnselectSubTabs();

            ResetRedirectionHighlight();

            this._selectedSubTabIndex = this._subTabsButtonList.IndexOf(shopSubTabButton);
            shopSubTabButton.Selected = true;
            SubFilterItems();
            HUDTrackerUtils.Tracker?.CustomEvent("ShopMenu", "OnTabSelected", Game.Components.Utils.HUDTrackerComponent.MenuEventType.EnhancedBI);
        }

        /// <summary>
        /// Filters the selected tab's buildings for the selected sub-tab. Unlocking here compares
        /// UnlockLevel with the inventory count of the building's UnlockToken, not with the player
        /// level.
        /// </summary>
        private void SubFilterItems()
        {
            var friendlyMenu = _orderedTabs[_selectedTabIndex].FriendlyMenuType;
            List<Building> sortedBuildingList = new List<Building>();

            var currentLevel = ProfileComponentsExtension.GetPlayerProfile(Stage.World).Level;
            var inventory = Root.GetBridge<InventoryBridge>().Inventory;

            var buildingsUnlocked1 = _gameplayBridge.GetBuildingsWithMenuIdForInventory(friendlyMenu).ToList();
            var buildingsUnlocked2 = new List<Building>();
            for (int i = 0; i < buildingsUnlocked1.Count; i++)
            {
                Building currentBuild = buildingsUnlocked1[i];
                var token = inventory.GetToken(currentBuild.UnlockToken.Id);
                // A building counts as unlocked when its UnlockLevel is at most the token count,
                // e.g. UnlockLevel 2 with 3 tokens held is unlocked.
                if (currentBuild.UnlockLevel <= token && currentBuild.ShowInShop)
                {
                    buildingsUnlocked2.Add(currentBuild);
                }
            }
            buildingsUnlocked2 = buildingsUnlocked2.OrderBy(b => b.OrderInShop).ToList();

            // The locked pass reads the same source list with the opposite test; unlike FilterItem
            // it does not check DontShowInShopIfLocked here, which is applied at the end instead.
            var buildingsLocked1 = buildingsUnlocked1;
            var buildingsLocked2 = new List<Building>();
            for (int i = 0; i < buildingsLocked1.Count; i++)
            {
                Building currentBuild = buildingsLocked1[i];
                var token = inventory.GetToken(currentBuild.UnlockToken.Id);
                if (currentBuild.UnlockLevel > token && currentBuild.ShowInShop)
                {
                    buildingsLocked2.Add(currentBuild);
                }
            }
            buildingsLocked2 = buildingsLocked2.OrderBy(b => b.UnlockLevel).ToList();

            sortedBuildingList.AddRange(buildingsUnlocked2);
            sortedBuildingList.AddRange(buildingsLocked2);

            // Inventory sub-tabs ignore the tab's buildings and list every building in the table
            // whose Token ID is a key among the inventory tokens.
            if (_orderedTabs[_selectedTabIndex].SubMenuTypes[_selectedSubTabIndex].IsInventory)
            {
                var buildsWithInventory =
                    Game.Data.Buildings.Table.Where(
                        b => inventory.GetTokens().Any(t => t.Key == b?.Token?.ID));
                _buildingList = GetInventoryItemReports(buildsWithInventory, Stage, Root.GetBridge<InventoryBridge>().Inventory);
            }
            else
            {
                // A named sub-tab keeps only buildings whose SubMenuTypeID equals the sub-tab's
                // ID.
                if (_orderedTabs[_selectedTabIndex].SubMenuTypes[_selectedSubTabIndex].SubMenuTypeID != "All")
                {
                    var list = sortedBuildingList
                        .Where(building => building.SubMenuTypeID == this._orderedTabs[this._selectedTabIndex].SubMenuTypes[this._selectedSubTabIndex].SubMenuTypeID).ToList();
                    _buildingList = GetAllShopItemReports(list, Stage, Root.GetBridge<InventoryBridge>().Inventory);
                }
                else
                {
                    // The "All" sub-tab also adds buildings hidden from the shop that the player
                    // holds as inventory tokens.
                    var sortedSecondary =
                        Game.Data.Buildings.Table.Where(b =>
                                b.ShowInShop == false && inventory.GetTokens().Any(t => t.Key == b?.Token?.ID));
                    sortedBuildingList.AddRange(sortedSecondary);
                    // Sorting descending on the Storage test moves Storage reports to the front;
                    // LINQ ordering is stable, so each group keeps its order, e.g. X, Y(Storage),
                    // Z become Y, X, Z.
                    _buildingList = GetAllShopItemReports(sortedBuildingList.ToList(), Stage, Root.GetBridge<InventoryBridge>().Inventory).OrderByDescending(x => x.state == ShopItemReport.State.Storage).ToList();
                }

            }

            // The empty label and the list swap visibility based on the report count at this
            // point.
            if (_buildingList.Count == 0)
            {
                _labelEmpty.Visible = true;
                _shopItemList.Visible = false;
            }
            else
            {
                _shopItemList.Visible = true;
                _labelEmpty.Visible = false;
            }

            // Drops LevelLocked reports whose building is flagged DontShowInShopIfLocked; every
            // other state stays.
            _buildingList = _buildingList.Where(sr => sr.state != ShopItemReport.State.LevelLocked || sr.state == ShopItemReport.State.LevelLocked && sr.building.DontShowInShopIfLocked == false).ToList();

            // Setting ItemCount makes the list rebind display items through OnShopItemSet.
            _shopItemList.ItemCount = _buildingList.Count;
        }

        private void UnselectSubTabs()
        {
            for (int i = 0; i < this._subTabsButtonList.Count; i++)
            {
                this._subTabsButtonList[i].Selected = false;
            }
        }
        private void UnSelectAll()
        {
            // The index is set to -1 because no tab is selected until the caller picks a new one.
            this._selectedTabIndex = -1;
            for (int i = 0; i < this._tabsButtonList.Count; i++)
            {
                ShopTabButton _shopTabButton = this._tabsButtonList[i];
                _shopTabButton.Selected = false;
            }
        }

        /// <summary>
        /// At level 0 the token picks one of this class's fields and casts value to its type; a
        /// higher level is passed to the base class with the level reduced by one. An unknown token
        /// throws FastAccessException.
        /// </summary>
        void IFastAccess.SetFastValue(System.Int32 token, System.Int32 level, System.Object value)
        {
            if (level != 0) { base.SetFastValueAtLevel(token, level - 1, value); return; }
            switch (token)
            {
                case 1: _blocker = (RectangleSprite)value; return;
                case 2: _window = (TopBarWindow)value; return;
                case 3: _orderedTabs = (List<MenuType>)value; return;
                case 4: _tabsButtonList = (List<ShopTabButton>)value; return;
                case 5: _subTabsButtonList = (List<ShopBottomTabs>)value; return;
                case 6: _gameplayBridge = (GameplayBridge)value; return;
                case 7: _footer = (ContainerControl)value; return;
                case 8: _bottomTabContainer = (ContainerControl)value; return;
                case 9: _bottomTabLayout = (HorizontalLayout)value; return;
                case 10: _labelEmpty = (TextBase)value; return;
                case 11: _shopItemList = (ScrollingList)value; return;
                case 12: _itemsSpacing = (System.Single)value; return;
                case 13: _selectedTabIndex = (System.Int32)value; return;
                case 14: _selectedSubTabIndex = (System.Int32)value; return;
                case 15: _buildingList = (List<ShopItemReport>)value; return;
                case 16: _tutorialHighlight = (System.String)value; return;
                case 17: _redirectHighlight = (System.String)value; return;
            }
            throw new FastAccessException(token);
        }

        /// <summary>
        /// Mirrors SetFastValue: level 0 reads a field of this class by token, a higher level goes
        /// to the base with the level reduced by one, and an unknown token throws.
        /// </summary>
        System.Object IFastAccess.GetFastValue(System.Int32 token, System.Int32 level)
        {
            if (level != 0) return base.GetFastValueAtLevel(token, level - 1);
            switch (token)
            {
                case 1: return _blocker;
                case 2: return _window;
                case 3: return _orderedTabs;
                case 4: return _tabsButtonList;
                case 5: return _subTabsButtonList;
                case 6: return _gameplayBridge;
                case 7: return _footer;
                case 8: return _bottomTabContainer;
                case 9: return _bottomTabLayout;
                case 10: return _labelEmpty;
                case 11: return _shopItemList;
                case 12: return _itemsSpacing;
                case 13: return _selectedTabIndex;
                case 14: return _selectedSubTabIndex;
                case 15: return _buildingList;
                case 16: return _tutorialHighlight;
                case 17: return _redirectHighlight;
            }
            throw new FastAccessException(token);
        }

        /// <summary>
        /// Resolves a field key to a token. Keys of this class give 1 to 17 with the level stored
        /// from bit 24 up; other keys go to MenuBase with the level increased by one.
        /// </summary>
        protected static System.Int32 bie(FastTokenKey fastTokenKey, System.Int32 level)
        {
            // Locking on the type makes the lazy creation and the lookups run one thread at a
            // time.
            lock (typeof(ShopMenu))
            {
                if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, System.Int32>(17) { [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopMenu", "_blocker")] = 1, [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopMenu", "_window")] = 2, [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopMenu", "_orderedTabs")] = 3, [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopMenu", "_tabsButtonList")] = 4, [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopMenu", "_subTabsButtonList")] = 5, [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopMenu", "_gameplayBridge")] = 6, [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopMenu", "_footer")] = 7, [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopMenu", "_bottomTabContainer")] = 8, [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopMenu", "_bottomTabLayout")] = 9, [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopMenu", "_labelEmpty")] = 10, [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopMenu", "_shopItemList")] = 11, [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopMenu", "_itemsSpacing")] = 12, [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopMenu", "_selectedTabIndex")] = 13, [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopMenu", "_selectedSubTabIndex")] = 14, [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopMenu", "_buildingList")] = 15, [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopMenu", "_tutorialHighlight")] = 16, [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopMenu", "_redirectHighlight")] = 17 };

                if (!__FastAccessMap.TryGetValue(fastTokenKey, out var _resultToken))
                {
                    _resultToken = UserInterface.Controls.MenuBase.GetFastTokenAtLevel(fastTokenKey, level + 1);
                }
                else
                {
                    // The level goes into bits 24 and up, e.g. _window at level 1 gives 2 | (1 <<
                    // 24) = 16777218.
                    _resultToken |= level << 24;
                }
                return _resultToken;
            }
        }
    }
}
