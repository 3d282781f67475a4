/*
 * Builds and runs an in-game store screen that shows premium passes, bundles, hard-currency packs
 * and either soft-currency packs or an HC shop side by side in one horizontally scrolling pane,
 * with a tab bar that follows the scroll position. Once the menu is on stage it finds the IAP
 * store component, either directly or after CRM data arrives. It then rebuilds every section
 * through RefreshContent, which clears the sections, recreates them, rebuilds the tabs and
 * positions the containers, in that order. Tabs, deep links from the push arguments and drags all
 * move the pane, either through SendToTab tweens or through the scroll pane's own change events.
 * Purchases go through BuyItem, which is guarded by _transactionPending; store callbacks clear
 * that flag, unfreeze the HUD and rebuild the content.
 */
using Game.Components.CRM;
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.VFX;
using static Ixtarex.Engine.EnumExtensions;
using UserInterface.Assets;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using UserInterface.Drawing;
using UserInterface.Menus.HUD;
using UserInterface.Menus.Store.HcShop;
using UserInterface.Menus.Store.PremiumPass;
using UserInterface.Animations;
using UserInterface.Components.Generic;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Extensions;
using Game.Data.Misc;
using Game.Utils.Extensions;

namespace UserInterface.Menus.Store
{
    using System.Threading;
    using Game;
    using Game.Components.Utils;
    using Game.Utils;
    using global::UserInterface.Popups.IAPBundlePopup.Component;
    using Ixtarex.Aspects;
    using Ixtarex.DeltaDNA;
    using EngineOnline.Engine;

    internal class StoreMenu : MenuBase
    {
        /// <summary>
        /// Static event raised from OnBeginScroll whenever a touch starts on the store's scroll
        /// pane. Because it is static, subscribers hear drags from any StoreMenu instance.
        /// </summary>
        public delegate void DragList();
        public static event DragList OnDragList;

        /// <summary>
        /// Section keys. GetFirstSectionIndex, SendToTab and OnToggleChanged rely on these numeric
        /// values (None 0, PremiumPass 1, Bundle 2, HardCurrency 3, HcShop 4) following the fixed
        /// order in which CreateTabBar adds tabs.
        /// </summary>
        public enum EStoreSection
        {
            None,
            PremiumPass,
            Bundle,
            HardCurrency,
            HcShop
        }

        const int _columns = 4;
        const float _hMargins = 25.0f;
        const float _vMargins = 25.0f;
        const float _itemSpacing = 35.0f;
        const float _spinnerSize = 100.0f;

        /// <summary>
        /// Store component that supplies the pack lists. It stays null until OnAdded or
        /// OnCrmDataSet finds it, and FindPackStoreItem returns null while it is unset.
        /// </summary>
        GameIapStoreComponent _store;

        /// <summary>
        /// CRM component captured in OnCrmLoaded. It is kept so OnAdded can reattach the CrmDataSet
        /// handler and OnRemoved can detach it.
        /// </summary>
        GameCrmComponent _crm;

        TopBarWindow _window;

        public TopBarWindow Window
        {
            get { return _window; }
        }

        /// <summary>
        /// Full-viewport backdrop behind the window; a tap on it closes the menu through
        /// CloseWindow.
        /// </summary>
        RectangleSprite _blocker;

        /// <summary>
        /// Top-bar container that holds the tab toggles. Every CreateTabBar call replaces it, first
        /// removing the old one and its mask.
        /// </summary>
        ContainerControl _tabsContainer;

        /// <summary>
        /// True from the start of BuyItem until the purchase await ends or a store completion or
        /// error callback arrives. While it is set, BuyItem returns at once, CloseWindow refuses to
        /// pop, and the back key cannot leave the menu.
        /// </summary>
        public bool _transactionPending { get; private set; } = false;

        int _selectedItem;
        ContainerControl _spinner;

        /// <summary>
        /// Per-section item containers, created once in InitItemsContainers, emptied in
        /// ClearStoreSections and refilled by CreateStoreSections on each refresh.
        /// </summary>
        ContainerControl _softCurrencyContainer;
        ContainerControl _hardCurrencyContainer;
        ContainerControl _bundleContainer;
        ContainerControl _premiumPassContainer;
        ContainerControl _hcShopContainer;

        /// <summary>
        /// Non-interactive twin of the soft-currency container at the same X and Y, so a glow
        /// placed with an item's local coordinates in InitVfx lines up with that item.
        /// </summary>
        ContainerControl _softCurrencyVfxContainer;

        /// <summary>
        /// Looping glow around the focused item, and the holder it lives in. The glow is unloaded
        /// on removal from stage, on a purchase completion and on every section clear.
        /// </summary>
        VFX _vfx;
        WorldDisplay _vfxHolder;

        /// <summary>
        /// Same role as _softCurrencyVfxContainer, here for hard-currency packs and for bundles
        /// respectively.
        /// </summary>
        ContainerControl _hardCurrencyVfxContainer;
        ContainerControl _bundleVfxContainer;

        /// <summary>
        /// Set between touch begin and touch end on the scroll pane. While it is set,
        /// OnToggleChanged ignores toggle changes, so no SendToTab tween starts during a drag.
        /// </summary>
        bool _isScrolling = false;

        /// <summary>
        /// Horizontal scroll pane that holds every section. _scrollPaneContent is the content it
        /// moves, and _scrollPaneContentAnim is the running tab tween, which is stopped before a
        /// new one starts.
        /// </summary>
        ScrollPane _currencyScrollPane;
        ContainerControl _scrollPaneContent;
        Tween _scrollPaneContentAnim;

        /// <summary>
        /// Pack to highlight once a deep-link scroll ends. It is set in OnPush, bumped in
        /// OnScrollComplete, and cleared by StartVfx after its glow has been created.
        /// </summary>
        ContainerControl _focusItem = null;

        /// <summary>
        /// Exclusive group of tab toggles. A toggle's index equals its section's enum value minus
        /// GetFirstSectionIndex().
        /// </summary>
        ToggleGroup _tabsGroup;

        Toggle _tabCoins;
        Toggle _tabCash;
        Toggle _tabBundles;
        Toggle _tabPremiumPasses;

        /// <summary>
        /// Arguments from the push. They may be null, in which case OnPush selects the first tab.
        /// </summary>
        StoreMenuArgs _args;

        /// <summary>
        /// Delayed call, scheduled by OnScrollComplete, that starts the focus glow 420 after a tab
        /// scroll completes.
        /// </summary>
        Tween _delayVfx;

        DisplayObjectToTexture _test;

        /// <summary>
        /// Details popup for bundles. OnInfo shows it, its purchase event routes to BuyItem, and
        /// the back key closes it before closing the menu.
        /// </summary>
        InfoWindow _infoWindow;

        /// <summary>
        /// Player calendar component, fetched while building premium passes and reused by OnInfo.
        /// While it is null, OnInfo falls back to showing the bundle alone.
        /// </summary>
        GameRewardCalendarComponent _calendarsRewards;

        /// <summary>
        /// Set by CreateTabBar when the matching section has items, and reset by
        /// ClearStoreSections. They drive the tab index mapping and the horizontal layout in
        /// RefreshContent.
        /// </summary>
        bool _hasBundle = false;
        bool _hasPremium = false;
        bool _hasHCShop = false;

        /// <summary>
        /// Real-money notice. CheckIfRealMoney slides it along with the hard-currency section as
        /// the pane moves.
        /// </summary>
        ContainerControl _costMoneyContainer;

        /// <summary>
        /// Slot, item, quantity and price of an offline HC-shop purchase.
        /// OnHcShopItemPurchasedCompleted reads it to record the slot.
        /// </summary>
        HCShopBuyPendingData _pendingHCShopBuyItem;

        /// <summary>
        /// Sections that received at least one child during the last CreateStoreSections run, in
        /// creation order (hard currency, bundles, premium, HC shop). SendToTab and CreateTabBar
        /// look sections up here.
        /// </summary>
        List<KeyValuePair<EStoreSection, ContainerControl>> _storeSectionList = new List<KeyValuePair<EStoreSection, ContainerControl>>();

        public StoreMenu() : base()
        {
            // Menus below this one are not kept visible. The stage hooks load the store when the
            // menu is added and release its handlers when it is removed.
            IsKeepingBelowVisible = false;
            AddedToStage += OnAdded;
            RemovedFromStage += OnRemoved;
        }

        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);

            // Param is cast with as, so a missing or differently typed argument leaves _args null
            // and takes the default-tab branch.
            _args = e.Param as StoreMenuArgs;

            if (_args != null)
            {
                if (_args.SelectedTab != EStoreSection.None)
                {
                    // An explicit tab takes precedence over a missing-token or bundle deep link.
                    SendToTab(_args.SelectedTab);
                }
                else if (_args.MissingToken != null || !string.IsNullOrEmpty(_args.BundleId))
                {
                    GameItemData targetProduct = null;

                    if (!string.IsNullOrEmpty(_args.BundleId))
                    {
                        // A bundle id is matched by exact Id against every pack the store lists.
                        // With no store, the lookup yields null and nothing is focused.
                        targetProduct = _store?.AllPacks.Where(p => p.Id == _args.BundleId).FirstOrDefault();
                    }
                    else if (_args.MissingToken.ID == Constants.CURRENCYID_SOFT ||
                             _args.MissingToken.ID == Constants.CURRENCYID_HARD)
                    {
                        // Soft packs are used for missing soft currency and hard packs for missing
                        // hard currency. Any other token leaves targetProduct null.
                        var packList = _args.MissingToken.ID == Constants.CURRENCYID_SOFT ?
                            _store?.PackSC :
                            _store?.PackHC;

                        if (packList?.Count > 0)
                        {
                            // Takes the first pack whose quantity of its first item's token covers
                            // the shortfall, or else the last pack. Example: with packs granting
                            // 100, 500 and 1200 in list order and 300 missing, the 500 pack is
                            // picked; with 5000 missing no pack qualifies, so the 1200 pack is
                            // used.
                            targetProduct = packList.FirstOrDefault(p => _args.MissingAmount <= p.GetItemQuantity(p.Items[0].Token.Id)) ?? packList.Last();
                        }
                    }

                    if (targetProduct != null)
                    {
                        // The lookup also scrolls to the pack's tab. When that tween completes,
                        // this item is bumped and its glow is scheduled.
                        _focusItem = FindPackStoreItem(targetProduct);

                        if (_focusItem != null)
                        {
                            // The focused item starts out fully transparent.
                            _focusItem.Alpha = 0;
                        }
                    }
                }
            }
            else
            {
                // With no arguments, opens on the first tab, if the tab bar already exists.
                _tabsGroup?.SelectToggle(0);
            }
        }

        protected override void OnPop(object sender, EventArgs e)
        {
            if (Stage != null)
            {
                // Sends a synthetic touch end to the stage before leaving, so any drag in progress
                // ends and the scroll pane's touch-end handler can clear _isScrolling.
                Stage.DispatchTouchEnd(new TouchEventArgs(TouchEventArgs.TouchType.END, true));
            }
            base.OnPop(sender, e);
        }

        public override void OnBackKeyPress()
        {
            // Back first dismisses the info popup. Only when the popup is hidden and no purchase
            // is pending does back leave the menu.
            if (_infoWindow.Visible)
            {
                _infoWindow.Visible = false;
            }
            else if (!_transactionPending)
            {
                base.OnBackKeyPress();
            }
        }

        /// <summary>Looks up for a specific StoreItem and shows it if found.</summary>
        /// <param name="data">The item to look up for.</param>
        /// <param name="sendToTab">Send menu to the tab nav hosting the item.</param>
        /// <returns>Returns <see cref="ContainerControl">ContainerControl</see> component found or null.</returns>
        ContainerControl FindPackStoreItem(GameItemData data, bool sendToTab = true)
        {
            if (_store == null || data == null)
            {
                return null;
            }

            // HcShop page is independent.
            if (data.IsHCShop() && _hasHCShop)
            {
                // An HC-shop item is shown by selecting the HC shop tab only, and no item is
                // returned, so no bump or glow follows. When no HC shop section exists, the item
                // falls through to the list search below.
                SendToTab(EStoreSection.HcShop);
                return null;
            }

            // Each entry pairs a section key with that section's pack list and the container built
            // from it. The search relies on a pack's position in its list matching its child
            // position in the container.
            var searchRange = new List<Tuple<EStoreSection, List<GameItemData>, ContainerControl>>
            {
                new Tuple<EStoreSection, List<GameItemData>, ContainerControl>(EStoreSection.HardCurrency, _store.PackHC.Cast<GameItemData>().ToList(), _hardCurrencyContainer),
                new Tuple<EStoreSection, List<GameItemData>, ContainerControl>(EStoreSection.HcShop, _store.PackSC.Cast<GameItemData>().ToList(), _softCurrencyContainer),
                new Tuple<EStoreSection, List<GameItemData>, ContainerControl>(EStoreSection.Bundle, _store.PackBundle.Cast<GameItemData>().ToList(), _bundleContainer),
                new Tuple<EStoreSection, List<GameItemData>, ContainerControl>(EStoreSection.PremiumPass, _store.PremiumBundle.Cast<GameItemData>().ToList(), _premiumPassContainer),
                new Tuple<EStoreSection, List<GameItemData>, ContainerControl>(EStoreSection.HcShop, _store.PackHCShop.Cast<GameItemData>().ToList(), _hcShopContainer),
            };

            foreach (var entry in searchRange)
            {
                // IndexOf uses the item type's equality, so the matching data must be present in
                // that store list.
                var storeItemIndex = entry.Item2.IndexOf(data);

                if (storeItemIndex >= 0)
                {
                    // If a pack is found in a list whose container has fewer children, the search
                    // ends with null rather than trying the later lists.
                    if (entry.Item3.Children.Count() > storeItemIndex)
                    {
                        if (sendToTab)
                        {
                            // Bundle Section requires send to specific bundle item.
                            if (entry.Item1 == EStoreSection.Bundle)
                            {
                                // All bundles share one tab, so the child's X is passed as an
                                // extra offset that scrolls that specific bundle into view.
                                SendToTab(entry.Item1, entry.Item3.GetChildAt(storeItemIndex).X);
                            }
                            else
                            {
                                SendToTab(entry.Item1);
                            }
                        }

                        return entry.Item3.GetChildAt(storeItemIndex) as ContainerControl;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            return null;
        }

        void InitVfx()
        {
            // Nothing glows unless a deep link has set a focus item.
            if (_focusItem == null)
                return;

            ContainerControl container;

            if (_focusItem is StoreItem)
            {
                // Store items go to the hard or soft VFX layer by pack type. Anything else goes to
                // the bundle layer, which also selects the larger glow effect below.
                container = (_focusItem as StoreItem).data.IsHCPack() ? _hardCurrencyVfxContainer : _softCurrencyVfxContainer;
            }
            else
            {
                container = _bundleVfxContainer;
            }

            // The holder ignores input, so the glow never intercepts touches meant for the items
            // beneath it.
            _vfxHolder = new WorldDisplay();
            _vfxHolder.Name = "mc_vfxHolder";
            _vfxHolder.MouseChildren = false;
            _vfxHolder.MouseEnabled = false;

            container.AddChild(_vfxHolder);

            _vfx = this.LoadVFX(container == _bundleVfxContainer ? "3d/VFX/ui/UI_glow_iap_big.tx" : "3d/VFX/ui/UI_glow_iap.tx");

            if (_vfx != null)
            {
                _vfx.GameObject.Enabled = true;
                // Centres the glow on the item using the item's own X and Y. This lines up only
                // because each VFX layer sits at the same position as its item container.
                _vfx.X = _focusItem.X + _focusItem.AnchorBounds.Width * 0.5F;
                _vfx.Y = _focusItem.Y + _focusItem.AnchorBounds.Height * 0.5F;
                // The glow loops until it is unloaded by a purchase completion, a section clear or
                // removal from stage.
                _vfx.Loop = true;

                _vfxHolder.AddChild(_vfx);
            }
        }

        /// <summary>
        /// Scrolls the pane so the requested section sits near the left edge, and selects its tab.
        /// It does nothing when that section has no items, because the section is then absent from
        /// _storeSectionList.
        /// </summary>
        void SendToTab(EStoreSection sectionID, float itemPos = 0f)
        {
            _scrollPaneContentAnim?.Stop();

            // FirstOrDefault on a list of KeyValuePair structs returns a default pair whose Value
            // is null when no section matches.
            ContainerControl tab = _storeSectionList.Where(section => section.Key == sectionID).FirstOrDefault().Value;
            if (tab == null)
                return;

            // Example: with premium, bundles, cash and HC shop all present, the first index is 1,
            // so HcShop (4) selects toggle 3. With neither premium nor bundles it is 3, so
            // HardCurrency (3) selects toggle 0.
            _tabsGroup.SelectToggle(sectionID.ToInt() - GetFirstSectionIndex());

            _scrollPaneContentAnim?.Stop();

            // The section's X is negated so its left edge lands 150 from the pane's left, less any
            // per-item offset. Example: a section at X 3373 with no offset gives a target X of
            // -3223. Y keeps the content's current value.
            Vector2 pos = new Vector2(-tab.X + 150.0f - itemPos, _scrollPaneContent.Y);

            pos = PositionUtilities.GetScrollPanePositionInBounds(pos, _currencyScrollPane);

            // Tween of duration 500 with quartic ease-out that animates only x. Each update
            // repositions the real-money label, and completion triggers the focus bump.
            _scrollPaneContentAnim = Tween.To(
                _scrollPaneContent,
                500,
                new TweenProperties(new { x = pos.X },
                    0,
                    Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut)
                {
                    OnUpdate = OnCheckIfRealMoney,
                    OnComplete = OnScrollComplete
                });

            HUDTrackerUtils.Tracker?.CustomEvent("StoreMenu", "OnTabSelected", HUDTrackerComponent.MenuEventType.TAB_CHANGE);
        }

        /// <summary>
        /// Runs when a tab tween finishes, or by hand when a new drag cuts the tween short. It acts
        /// only when a focus item is pending.
        /// </summary>
        void OnScrollComplete(object sender)
        {
            if (_focusItem != null)
            {
                if (_focusItem is StoreItem)
                {
                    (_focusItem as StoreItem).Bump(false);
                }

                if (_focusItem is BaseBundle)
                {
                    (_focusItem as BaseBundle).Bump();
                }

                // The glow starts after a delay of 420, and StartVfx then clears the focus so the
                // glow is created once.
                _delayVfx = Tween.DelayedCall(420, StartVfx);
            }
        }

        void StartVfx(object sender)
        {
            InitVfx();
            _focusItem = null;
        }

        protected override void Init()
        {
            base.Init();

            Rectangle localViewport = LocalViewport;

            // Backdrop that covers the viewport and stretches with it, drawn at 80% opacity.
            _blocker = new RectangleSprite(
                LocalViewport,
                Color32.FromARGB(0xFF152E43),
                Color32.FromARGB(0xFF152E43)
            );

            _blocker.HAnchor = HorizontalAnchor.STRETCH;
            _blocker.VAnchor = VerticalAnchor.Stretch;
            _blocker.Alpha = 0.8f;
            AddChild(_blocker);

            // Holds the window below the HUD top bar: it is shifted down by the bar's height and
            // shortened by the same amount.
            ContainerControl containerControl = new ContainerControl
            {
                AnchorBounds = new Rectangle(
                    0,
                    0,
                    localViewport.Width,
                    localViewport.Height - HUD.HUD.topBarHeight
                ),
                X = localViewport.X,
                Y = localViewport.Y + HUD.HUD.topBarHeight
            };

            AddChild(containerControl);

            Vector2 size = MenuUtils.GetMenuSize(localViewport, 0, 0);

            // More than two menus on the stack means this one was opened over another menu. That
            // result, negated, is passed to the window constructor.
            var hasBackArrowBtn = ((ViewsStack<Menu>)Root.MenuStack).Count > 2;

            _window = new TopBarWindow(
                localViewport.Width,
                size.Y,
                "",
                TopBarWindow.Style.LargeMenu,
                0,
                false,
                !hasBackArrowBtn,
                "Menus/assets/png/" + iap.popup_shop
            )
            {
                AnchorReference = AnchorReference.Parent,
                HAnchor = HorizontalAnchor.LEFT,
                VAnchor = VerticalAnchor.TOP
            };

            containerControl.AddChild(_window);
            _window.AddChildAt(_window.topBar, 1);

            // Clips the scrolling content to the window's content area. The mask ignores input so
            // touches reach the items.
            RectangleSprite mask = new RectangleSprite(_window.content.AnchorBounds, Color32.Black, Color32.Black)
            {
                MouseChildren = false,
                MouseEnabled = false
            };

            _window.AddChild(mask);
            mask.Y = _window.content.Y;

            _window.content.Mask = mask;

            // The scroll pane and the section containers are built here once, and every later
            // RefreshContent reuses them.
            InitListView(_window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height);

            InitItemsContainers();

            // Both the close button and a backdrop tap go through CloseWindow, which refuses while
            // a purchase is pending.
            _window.closeButton.onClick += CloseWindow;
            _blocker.TouchTap += CloseWindow;

            _infoWindow = new InfoWindow();

            _infoWindow.OnPurchase += BuyItem;
            AddChild(_infoWindow);

            // Real-money notice: a 400 by 40 strip near the top of the content, holding an icon
            // and a label that fills the width left after the icon plus 10.
            _costMoneyContainer = new ContainerControl();
            _costMoneyContainer.Y = 6.0f;
            _costMoneyContainer.AnchorBounds = new Rectangle(0, 0, 400, 40);
            _window.content.AddChild(_costMoneyContainer);

            var barImage = new BitmapBase();
            barImage.Img = "Menus/assets/png/" + iap.icon_cost_text;
            // The icon is centred vertically in the 40-high strip.
            barImage.Y = (_costMoneyContainer.AnchorBounds.Height * 0.5F) - (barImage.Height * 0.5F);
            _costMoneyContainer.AddChild(barImage);

            var text = new Textfield();
            text.Width = 400.0f - (barImage.Width + 10.0f);
            text.Height = 40.0f;
            text.FontName = "rajdhani_semibold";
            text.TextColor = 0xFFFFFF;
            text.FontSize = 36;
            text.Align = TextFormatAlign.LEFT;
            text.VAlign = TextFormatVAlign.CENTER;
            text.AntiSpillType = AntiSpillType.None;
            text.Multiline = false;
            text.Text = "menu.LEGAL_COST_REAL_MONEY".LocString().ToLocalUpper();

            _costMoneyContainer.AddChild(text);
            text.X = barImage.Width + 10.0f;

            // Starts right-aligned in the content; CheckIfRealMoney later moves it with the
            // hard-currency section.
            _costMoneyContainer.X = _window.content.AnchorBounds.Width - _costMoneyContainer.AnchorBounds.Width;
        }

        protected override void Destroy()
        {
            _window.closeButton.onClick -= CloseWindow;
            _blocker.TouchTap -= CloseWindow;

            _infoWindow.OnPurchase -= BuyItem;

            base.Destroy();
        }

        void CreateTabBar()
        {
            // A rebuild removes the previous tab container and its mask from the top bar before
            // creating new ones.
            if (_tabsContainer != null)
            {
                _window.topBar.RemoveChild(_tabsContainer.Mask);
                _window.topBar.RemoveChild(_tabsContainer);
            }

            // The tab area is the top bar's width minus the close button's width, so the tabs
            // never cover the button.
            _tabsContainer = new ContainerControl
            {
                AnchorBounds = new Rectangle(
                    0,
                    0,
                    _window.topBar.AnchorBounds.Width - _window.closeButton.AnchorBounds.Width,
                    _window.topBar.AnchorBounds.Height
                )
            };

            RectangleSprite mask = new RectangleSprite(new Rectangle(0, 0, _window.topBar.AnchorBounds.Width - _window.closeButton.AnchorBounds.Width, _window.topBar.AnchorBounds.Height), Color32.Black, Color32.Black);
            _tabsContainer.Mask = mask;
            _window.topBar.AddChild(mask);

            _tabsGroup = new ToggleGroup(false);

            HorizontalLayout layout = new HorizontalLayout()
            {
                HAnchor = HorizontalAnchor.CENTER,
                VAnchor = VerticalAnchor.CENTER,
                HSpacing = 0,
                Container = _tabsContainer
            };

            // Each tab's width is that area split evenly among the sections that have items.
            // Example: an area 1600 wide with four sections gives tabs 400 wide.
            int sectionCount = _storeSectionList.Count;

            // Tabs are added in the fixed order premium, bundles, cash, HC shop, regardless of
            // section creation order. The flags set here are what GetFirstSectionIndex and the
            // layout in RefreshContent read afterwards.
            if (_storeSectionList.Where(section => section.Key == EStoreSection.PremiumPass).Count() > 0)
            {
                _hasPremium = true;
                _tabPremiumPasses = CreateTabButton(_tabsContainer.AnchorBounds.Width / sectionCount, _tabsContainer.AnchorBounds.Height, "menu.PREMIUM_TAB".LocString());
                _tabsContainer.AddChild(_tabPremiumPasses);
                _tabsGroup.AddToggle(_tabPremiumPasses);
            }
            if (_storeSectionList.Where(section => section.Key == EStoreSection.Bundle).Count() > 0)
            {
                _hasBundle = true;
                _tabBundles = CreateTabButton(_tabsContainer.AnchorBounds.Width / sectionCount, _tabsContainer.AnchorBounds.Height, "menu.BUNDLES_TAB".LocString());
                _tabsContainer.AddChild(_tabBundles);
                _tabsGroup.AddToggle(_tabBundles);
            }
            if (_storeSectionList.Where(section => section.Key == EStoreSection.HardCurrency).Count() > 0)
            {
                _tabCash = CreateTabButton(_tabsContainer.AnchorBounds.Width / sectionCount, _tabsContainer.AnchorBounds.Height, "menu.GET_MORE_CASH".LocString());
                _tabsContainer.AddChild(_tabCash);
                _tabsGroup.AddToggle(_tabCash);
            }
            if (_storeSectionList.Where(section => section.Key == EStoreSection.HcShop).Count() > 0)
            {
                _hasHCShop = true;
                string s_hc_shop = "menu.HC_SHOP".LocString();

                _tabCoins = CreateTabButton(_tabsContainer.AnchorBounds.Width / sectionCount, _tabsContainer.AnchorBounds.Height, s_hc_shop);
                _tabsContainer.AddChild(_tabCoins);
                _tabsGroup.AddToggle(_tabCoins);
            }

            // The handler is attached to the newly created group, which replaces the previous one.
            _tabsGroup.onToggleChanged += OnToggleChanged;

            _window.topBar.AddChild(_tabsContainer);
            layout.UpdateLayout();
        }

        /// <summary>
        /// Maps a tab index back to a section by adding the first section index, the inverse of
        /// SendToTab's mapping. Changes are ignored during a drag.
        /// </summary>
        private void OnToggleChanged(int index)
        {
            if (!_isScrolling)
            {
                SendToTab((EStoreSection)(index + GetFirstSectionIndex()));
            }
        }

        /// <summary>
        /// Section value of the leftmost tab: PremiumPass (1), advanced by one for each of premium
        /// and bundles that is absent. Example: with bundles but no premium it returns 2, so toggle
        /// 0 maps to Bundle.
        /// </summary>
        private int GetFirstSectionIndex()
        {
            var firstSectionIndex = (int)EStoreSection.PremiumPass;

            if (!_hasPremium)
            {
                firstSectionIndex++;
            }

            if (!_hasBundle)
            {
                firstSectionIndex++;
            }

            return firstSectionIndex;
        }

        private void OnCheckIfRealMoney(object sender)
        {
            CheckIfRealMoney();
        }

        /// <summary>
        /// Places the real-money label so its right edge sits 70 left of the hard-currency
        /// section's right edge in window-content space, but never past the content's right edge.
        /// </summary>
        private void CheckIfRealMoney()
        {
            float maxPos = _window.content.AnchorBounds.Width - _costMoneyContainer.AnchorBounds.Width;
            // Content-space position of the hard-currency section's left edge: pane X plus
            // scrolled content X plus section X.
            float pos = _currencyScrollPane.X + _scrollPaneContent.X + _hardCurrencyContainer.X;
            // Example: a content width of 1920 and a label width of 400 give maxPos 1520. With
            // pane X 0, content X -500 and section X 375, pos is -125 and newPos is -125 + 1450 -
            // 400 - 70 = 855, so the label moves to 855.
            float newPos = pos + _hardCurrencyContainer.AnchorBounds.Width - _costMoneyContainer.AnchorBounds.Width - 70;

            _costMoneyContainer.X = newPos < maxPos ? newPos : maxPos;
        }

        Toggle CreateTabButton(float width, float height, string name)
        {
            // Unselected look: light text on the not-selected background at the tab's height.
            ContainerControl upState = CreateTabButtonState(
                width: width,
                height: height,
                text: name,
                textColor: 0x61ACE1,
                bgImg: "Menus/assets/png/" + common.tab_top_notselected
            );

            // Selected look: dark text on a taller, 200-high selected background.
            ContainerControl selectedState = CreateTabButtonState(
                width: width,
                height: 200,
                text: name,
                textColor: 0x2E4765,
                bgImg: "Menus/assets/png/" + common.tab_top_selected,
                selected: true
            );

            // Pressed look: the same as the unselected look, with a tint applied to the
            // background.
            ContainerControl downState = CreateTabButtonState(
                width: width,
                height: height,
                text: name,
                textColor: 0x61ACE1,
                bgImg: "Menus/assets/png/" + common.tab_top_notselected,
                pressed: true
            );

            // The pressed state is passed for both of the last two state slots.
            Toggle button = new Toggle(
                width,
                80,
                selectedState,
                upState,
                downState,
                downState
            )
            {
                Name = "Tab"
            };

            return button;
        }

        ContainerControl CreateTabButtonState(float width, float height, string text, uint textColor, string bgImg, bool pressed = false, bool selected = false)
        {
            ContainerControl retContainer = new ContainerControl();
            retContainer.AnchorBounds = new Rectangle(0, 0, width, height);

            NineSliceSprite bg;

            // The nine-slice background is wider than the tab and shifted left by the extra
            // amount, 50 when selected and 20 otherwise, so it overlaps the tab to its left. The
            // extra width equals the slice inset.
            if (selected)
            {
                bg = new NineSliceSprite(bgImg, width + 50, height, 0, 50, 0, 50);
                bg.X = -50;
            }
            else
            {
                bg = new NineSliceSprite(bgImg, width + 20, height, 0, 20, 0, 20);
                bg.X = -20;
            }

            retContainer.AddChild(bg);

            if (pressed)
            {
                Colorize.Tint(bg, 0, 20);
            }

            Textfield label = new Textfield();
            label.FontName = "Raleway_SemiBoldItalic";
            label.TextColor = textColor;
            // The label starts 68 in and takes the remaining width, on a single line, upper-cased
            // with local casing rules.
            label.X = 68;
            label.Align = TextFormatAlign.LEFT;
            label.VAlign = TextFormatVAlign.CENTER;
            label.AntiSpillType = AntiSpillType.None;
            label.FontSize = 35;
            label.Width = width - 68;
            label.Height = 80;
            label.Text = text.ToLocalUpper();
            label.Multiline = false;
            retContainer.AddChild(label);

            return retContainer;
        }

        /// <summary>
        /// Reaches the store in one of three ways: use an active store component at once, wait for
        /// CRM data if the CRM is already known, or wait for the CRM itself to load.
        /// </summary>
        void OnAdded(object sender, EventArgs e)
        {
            _store = Stage.World.EnumerateActiveComponents<GameIapStoreComponent>().FirstOrDefault();

            if (_store != null)
            {
                InitStore();
            }
            else if (_crm != null)
            {
                _crm.CrmDataSet += OnCrmDataSet;
            }
            else
            {
                Stage.World.AddHandler<EngineOnline.Engine.CrmManager.CRMEventArgs>(EngineOnline.Engine.CrmManager.CRMLoaded, OnCrmLoaded);
            }
        }

        /// <summary>
        /// One-shot handler: it removes itself, keeps the CRM and then waits for that CRM's data
        /// before building.
        /// </summary>
        void OnCrmLoaded(Ixtarex.Util.IRoutedEventNode sender, global::EngineOnline.Engine.CrmManager.CRMEventArgs e)
        {
            if (Stage != null)
            {
                Stage.World.RemoveHandler<EngineOnline.Engine.CrmManager.CRMEventArgs>(EngineOnline.Engine.CrmManager.CRMLoaded, OnCrmLoaded);

                if (e.Crm != null)
                {
                    _crm = (GameCrmComponent)e.Crm;
                    _crm.CrmDataSet += OnCrmDataSet;
                }
            }
        }

        void OnCrmDataSet(object sender, EngineOnline.Engine.CRMComponent.CrmDataSetArgs e)
        {
            // The store is taken from the CRM's game object, and the handler detaches itself after
            // the first data set.
            _store = _crm.GameObject.GetComponent<GameIapStoreComponent>();

            InitStore();

            _crm.CrmDataSet -= OnCrmDataSet;
        }

        void InitStore()
        {
            if (_store != null)
            {
                // These three store events drive refresh, purchase success and errors; OnRemoved
                // detaches the same three.
                _store.StoreRefreshed += OnStoreRefreshed;

                _store.OnStorePurchaseCompleted += ShowPurchaseSuccessful;
                _store.OnError += OnTransactionError;

                // Opening the store marks every IAP as seen.
                _store.MarkAllIAPAsSeen();

                RefreshStore(_store.Data?.Items);
            }
        }

        void OnRemoved(object sender, EventArgs e)
        {
            if (_store != null)
            {
                if (_store != null)
                {
                    _store.StoreRefreshed -= OnStoreRefreshed;

                    _store.OnStorePurchaseCompleted -= ShowPurchaseSuccessful;
                    _store.OnError -= OnTransactionError;
                }
            }

            if (_crm != null)
            {
                _crm.CrmDataSet -= OnCrmDataSet;
            }

            // Also detaches the CRM-loaded handler, in case the CRM never arrived while the menu
            // was on stage.
            Stage?.World.RemoveHandler<EngineOnline.Engine.CrmManager.CRMEventArgs>(EngineOnline.Engine.CrmManager.CRMLoaded, OnCrmLoaded);

            if (_currencyScrollPane != null)
            {
                this._currencyScrollPane.Change -= this.OnScrollValueChanged;
                this._currencyScrollPane.TouchBegin -= this.OnBeginScroll;
                this._currencyScrollPane.TouchEnd -= this.OnEndScroll;
            }

            if (_vfx != null)
            {
                this.UnloadVFX(ref _vfx);
                _vfx = null;
            }

            _vfxHolder?.Dispose();
        }

        /// <summary>
        /// The item list is not used: every refresh rebuilds all sections from the store
        /// component's own pack lists.
        /// </summary>
        public void RefreshStore(IReadOnlyList<GameIapStoreComponent.StoreData.ItemData> items)
        {
            RefreshContent();
        }

        private void OnStoreRefreshed(object sender, GameIapStoreComponent.StoreRefreshedArgs evt)
        {
            RefreshStore(evt.Data?.Items);
        }

        /// <summary>
        /// Runs one purchase at a time. It freezes HUD updates, records a flowIAP analytics event,
        /// sets the pending flag and awaits the store. Any exception is swallowed, and the finally
        /// block always clears the pending flag and unfreezes the HUD.
        /// </summary>
        public async void BuyItem(GameItemData itemData)
        {
            if (_transactionPending)
                return;

            // The HUD is looked up by type on the menu stack and is dereferenced without a check.
            HUD.HUD hud = this.MenuStack.GetMenuByType(typeof(HUD.HUD)) as HUD.HUD;
            hud.IsUpdateFrozen = true;

            GameEvent gameEvent = new GameEvent("flowIAP")
                                          .AddPlayerProgress(this.Stage.World.GetPlayerProfile())
                                          .AddParam("actionIAP", "Click On Button")
                                          .AddParam("locationIAP", "Store")
                                          .AddParam("productID", itemData.Id);

            Singleton<DDNA>.Instance?.RecordEvent(gameEvent);

            _transactionPending = true;

            LoadingScreen loadingScreen = (Root as RootAction).LoadingScreen;

            // Offline items are paid in the game's currencies. No loading screen is shown, and an
            // HC shop item's slot is recorded on completion.
            bool isOffline = itemData.IsOffline;

            if (!isOffline)
            {
                // On iOS the loading screen is first moved to this menu's viewport origin.
                if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.iOS)
                {
                    loadingScreen.Update(LocalViewport.X, LocalViewport.Y);
                }

                loadingScreen.Show();
            }

            // An offline HC-shop purchase subscribes a one-shot completion handler and keeps the
            // slot data it needs. The slot tag must parse as an integer.
            if (isOffline && itemData.IsHCShop())
            {
                _store.OnStorePurchaseCompleted += OnHcShopItemPurchasedCompleted;

                int hcShopSlotNumber = int.Parse(itemData.CRMData.GetTagData(GameItemData.TAG_SLOT));
                string itemID = itemData.Items.FirstOrDefault().Token.ID;
                int itemQuantity = itemData.Items.FirstOrDefault().Quantity;
                float itemPrice = itemData.Pricing.Price;

                _pendingHCShopBuyItem = new HCShopBuyPendingData(hcShopSlotNumber, itemID, itemQuantity, itemPrice);
            }

            try
            {
                // Uses the store's own cancellation token.
                await _store.BuyItem(itemData, _store.CancellationToken);
            }
            catch (Exception)
            {
            }
            finally
            {
                _transactionPending = false;
                hud.IsUpdateFrozen = false;
            }
        }

        /// <summary>
        /// Detaches itself on the first completion. On success it writes the slot purchase into the
        /// player profile and rebuilds the sections; on failure it drops the pending data.
        /// </summary>
        private void OnHcShopItemPurchasedCompleted(object sender, GameIapStoreComponent.GamePurchaseCompletedArg e)
        {
            _store.OnStorePurchaseCompleted -= OnHcShopItemPurchasedCompleted;

            if (e.Success)
            {
                Stage.World.GetPlayerProfile().SetHCSlotPurchase(_pendingHCShopBuyItem.slot, _pendingHCShopBuyItem.itemID);
                RefreshContent();
            }
            else
            {
                _pendingHCShopBuyItem = null;
            }
        }

        /// <summary>
        /// Handles every store completion: it unloads the glow and clears the pending flag. On
        /// success it also hides the window when items were granted, hides the info popup and
        /// rebuilds the sections.
        /// </summary>
        void ShowPurchaseSuccessful(object sender, GameIapStoreComponent.GamePurchaseCompletedArg e)
        {
            if (_vfx != null)
            {
                this.UnloadVFX(ref _vfx);
                _vfx = null;
            }

            _transactionPending = false;

            if (e.Success)
            {
                if (e?.Items != null)
                {
                    this.SetWindowVisibility(false);
                }

                if (_infoWindow != null)
                {
                    _infoWindow.Visible = false;
                }

                // The scroll position is saved as a ratio and restored after the rebuild. Example:
                // a ratio of 0.5 keeps the pane at the midpoint of the new content width.
                var elementRatioX = _currencyScrollPane.PositionRatioX;
                RefreshContent();
                _currencyScrollPane.PositionRatioX = elementRatioX;

                // A purchase that granted a calendar token closes the menu. CloseWindow succeeds
                // because the pending flag was cleared above.
                var tokenTypeCalendar = e?.Items.Where(c => c.Token.Type == Token.EType.Calendar);
                if (tokenTypeCalendar != null && tokenTypeCalendar.Count() > 0)
                {
                    CloseWindow();
                }
            }
        }

        /// <summary>
        /// Shows or hides the window together with the sparkles of every soft and hard currency
        /// item.
        /// </summary>
        public void SetWindowVisibility(bool visible)
        {
            _window.Visible = visible;

            SetSparklesActive(visible);
        }

        private void SetSparklesActive(bool active)
        {
            // Children that are not StoreItem instances are skipped.
            for (int i = 0; i < _softCurrencyContainer.Children.Count(); i++)
            {
                StoreItem item = _softCurrencyContainer.Children[i] as StoreItem;

                if (item != null)
                {
                    item.SetSparklesActive(active);
                }
            }

            for (int i = 0; i < _hardCurrencyContainer.Children.Count(); i++)
            {
                StoreItem item = _hardCurrencyContainer.Children[i] as StoreItem;

                if (item != null)
                {
                    item.SetSparklesActive(active);
                }
            }
        }

        /// <summary>
        /// Error path from the store: it unfreezes the HUD and clears the pending flag, so the menu
        /// can be closed or another purchase started.
        /// </summary>
        void OnTransactionError(GameIapStoreComponent.PurchaseResult result)
        {
            HUD.HUD hud = this.MenuStack.GetMenuByType(typeof(HUD.HUD)) as HUD.HUD;
            hud.IsUpdateFrozen = false;

            _transactionPending = false;
        }

        void CloseWindow(object sender, TouchEventArgs touchEvent) => CloseWindow();

        void CloseWindow()
        {
            // Closing is refused while a purchase is pending. On close, the button handler is
            // detached before the menu is popped.
            if (!_transactionPending)
            {
                _window.closeButton.onClick -= CloseWindow;
                this.MenuStack?.Pop();
            }
        }

        void InitListView(float width, float height)
        {
            // Sets the static width shared by all StoreItem instances.
            StoreItem.Width = 488;

            _currencyScrollPane = new ScrollPane();

            _currencyScrollPane.Y = 25.0f;

            _window.content.AddChild(_currencyScrollPane);

            // Invisible bounds sprite, 50 shorter than the content area, which the pane uses as
            // its scroll bounds.
            Sprite boundsSprite = new Sprite();

            boundsSprite.Graphics.BeginFill(0);
            boundsSprite.Graphics.DrawRect(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height - 50.0f);
            boundsSprite.Graphics.EndFill();
            boundsSprite.Alpha = 0.0f;
            boundsSprite.Name = "bounds";

            _currencyScrollPane.AddChild(boundsSprite);
            _currencyScrollPane.Bounds = boundsSprite;

            _scrollPaneContent = new ContainerControl();
            _scrollPaneContent.Name = "content";
            _currencyScrollPane.AddChild(_scrollPaneContent);

            _currencyScrollPane.Content = _scrollPaneContent;

            // Scrolling is horizontal only.
            _currencyScrollPane.ScrollHorizontally = true;
            _currencyScrollPane.ScrollVertically = false;

            // Clips the pane to the full content area.
            Sprite mask = new Sprite();
            mask.Graphics.BeginFill(0);
            mask.Graphics.DrawRect(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height);
            mask.Graphics.EndFill();
            mask.Name = "scrollPaneMask";
            _currencyScrollPane.AddChild(mask);

            _currencyScrollPane.Mask = mask;
            // The change, touch-begin and touch-end handlers are detached in OnRemoved.
            _currencyScrollPane.Change += OnScrollValueChanged;

            _currencyScrollPane.TouchBegin += OnBeginScroll;
            _currencyScrollPane.TouchEnd += OnEndScroll;
        }

        private void OnEndScroll(object sender, TouchEventArgs touchEvent)
        {
            _isScrolling = false;
        }

        private void OnBeginScroll(object sender, TouchEventArgs touchEvent)
        {
            _isScrolling = true;

            OnDragList?.Invoke();

            // A drag that interrupts a tab tween stops it and runs the completion by hand, so a
            // pending focus item still gets its bump and glow.
            if (_scrollPaneContentAnim?.IsRunning() ?? false)
            {
                _scrollPaneContentAnim?.Stop();
                OnScrollComplete(null);
            }
        }

        /// <summary>
        /// Keeps the tab bar in step with drags. It finds which section lies under the content's
        /// offset, selects that tab with false as the second argument, then moves the real-money
        /// label.
        /// </summary>
        private void OnScrollValueChanged(object sender)
        {
            if (sender is null)
            {
                return;
            }

            // This offset turns a section slot into a toggle index: 0 with up to two tabs, 1 with
            // three, and 2 with four.
            int toggleOffset = _tabsGroup.Count > 2 ? 1 : 0;

            if (_tabsGroup.Count > 3)
            {
                toggleOffset++;
            }

            int sectionIndex = 0;

            // The reference point is the content X shifted left by half the window content's
            // width.
            float pos = _scrollPaneContent.X - _window.content.AnchorBounds.Width / 2;

            // Each range compares that point with a section's negated left and right edges. The
            // premium and bundle ranges are widened by 150 past their right edge.
            if (pos <= -_premiumPassContainer.X + 150 && pos >= -(_premiumPassContainer.X + _premiumPassContainer.AnchorBounds.Width + 150))
            {
                // Premium sits two slots before hard currency when bundles exist, and one slot
                // before it otherwise.
                sectionIndex = _hasBundle ? -2 : -1;
            }
            else if (pos <= -_bundleContainer.X + 150 && pos >= -(_bundleContainer.X + _bundleContainer.AnchorBounds.Width + 150))
            {
                sectionIndex = -1;
            }
            else if (pos <= -_hardCurrencyContainer.X + 150 && pos >= -(_hardCurrencyContainer.X + _hardCurrencyContainer.AnchorBounds.Width))
            {
                sectionIndex = 0;
            }
            else if (pos <= -_softCurrencyContainer.X + 150 && pos >= -(_softCurrencyContainer.X + _softCurrencyContainer.AnchorBounds.Width))
            {
                sectionIndex = 1;
            }

            // Example: with four tabs the offset is 2, so premium (-2) selects toggle 0, bundles
            // 1, hard currency 2 and the soft range 3. A position that matches no range falls back
            // to slot 0, the hard-currency slot.
            this._tabsGroup.SelectToggle(sectionIndex + toggleOffset, false);

            CheckIfRealMoney();
        }

        void CreateSpinner()
        {
            Rectangle localViewport = LocalViewport;

            _spinner = new ContainerControl();
            _spinner.AnchorBounds = new Rectangle(0, 0, localViewport.Width, localViewport.Height - 25.0f);

            _spinner.X = localViewport.X;
            _spinner.Y = localViewport.Y;

            Sprite bg = Draw.DrawRectangle(_spinner.AnchorBounds);
            bg.Alpha = 0.5f;
            _spinner.AddChild(bg);

            Spin spin = new Spin(_spinnerSize, _spinnerSize, 0.5f, Ixtarex.Engine.UI.Animation.Easing.Linear.EaseNone);
            spin.X = (_spinner.AnchorBounds.Width - spin.AnchorBounds.Width) / 2;
            spin.Y = (_spinner.AnchorBounds.Height - spin.AnchorBounds.Height) / 2;
            spin.Start();
            _spinner.AddChild(spin);

            BitmapBase spinny = new BitmapBase(common.spinner, false, 50, 50);
            spinny.Width = _spinnerSize;
            spinny.Height = _spinnerSize;

            spin.spinnyContainer.AddChild(spinny);

            this.AddChild(_spinner);
        }

        /// <summary>
        /// Rebuilds the whole pane in this order: clear, recreate the sections, rebuild the tabs
        /// (which sets the section flags), then lay the containers out left to right as premium,
        /// bundles, hard currency, then soft currency or the HC shop. The flags read below are
        /// valid only after CreateTabBar has run.
        /// </summary>
        void RefreshContent()
        {
            ClearStoreSections();

            // Create HC Container and Items
            CreateStoreSections();

            CreateTabBar();

            _softCurrencyContainer.UpdateLayout();
            _hardCurrencyContainer.UpdateLayout();
            _bundleContainer.UpdateLayout();
            _premiumPassContainer.UpdateLayout();
            _hcShopContainer.UpdateLayout();

            // The leading gap is 125 with premium passes and 250 without. pos accumulates each
            // earlier section's width plus a 224 gap.
            int hcWidth = _hasPremium ? 125 : 250;
            float pos = _hasPremium ? _premiumPassContainer.AnchorBounds.Width + 224.0f : 0.0f;

            if (_hasBundle)
            {
                // Each VFX layer shares its item container's X so glows line up with items.
                _bundleVfxContainer.X = _bundleContainer.X = hcWidth + pos;
                pos += _bundleContainer.AnchorBounds.Width + 224.0f;
            }

            // Near-transparent rectangle that fills the leading gap at the content's left. Its
            // width is the base for the premium and hard-currency positions.
            RectangleSprite hcPerm = new RectangleSprite(
                new Rectangle(0, 0,
                    hcWidth,
                    _window.content.AnchorBounds.Height
                ),
                Color32.Black,
                Color32.Black);

            hcPerm.Alpha = 0.0001f;

            _scrollPaneContent.AddChild(hcPerm);

            // Example: premium passes 800 wide and bundles 2000 wide give a gap of 125 and a
            // starting pos of 1024. Bundles then sit at 1149, pos becomes 3248, and hard currency
            // lands at 3373.
            _hardCurrencyVfxContainer.X = _hardCurrencyContainer.X = hcPerm.Width + pos;
            _scrollPaneContent.AddChild(_hardCurrencyVfxContainer);
            _scrollPaneContent.AddChild(_hardCurrencyContainer);

            Sprite separator = new Sprite();
            separator.Graphics.BeginFill(0x5ca6de);
            separator.Graphics.DrawRect(0, 0, 4, 720);
            separator.Graphics.EndFill();
            // The separator is drawn at the hard-currency section's right edge less the item
            // spacing of 35; in the example above, 3373 + 1450 - 35 = 4788.
            separator.X = _hardCurrencyContainer.X + _hardCurrencyContainer.AnchorBounds.Width - _itemSpacing;
            separator.Y = 40;

            _scrollPaneContent.AddChild(separator);

            // Soft currency starts 115 past the 4-wide separator.
            _softCurrencyVfxContainer.X = _softCurrencyContainer.X = separator.X + separator.Width + 115.0f;
            _scrollPaneContent.AddChild(_softCurrencyVfxContainer);
            _scrollPaneContent.AddChild(_softCurrencyContainer);

            if (_hasBundle)
            {
                Sprite separator2 = new Sprite();
                separator2.Name = "separator2";
                separator2.Graphics.BeginFill(0x5ca6de);
                separator2.Graphics.DrawRect(0, 0, 4, 720);
                separator2.Graphics.EndFill();
                separator2.X = _bundleContainer.X + _bundleContainer.AnchorBounds.Width + 120.0f;
                separator2.Y = 40;
                _scrollPaneContent.AddChild(separator2);

                _scrollPaneContent.AddChild(_bundleVfxContainer);
                _scrollPaneContent.AddChild(_bundleContainer);
            }

            if (_hasPremium)
            {
                // Premium passes sit directly after the leading gap, with their separator 120
                // beyond their right edge.
                _premiumPassContainer.X = hcPerm.Width;

                Sprite separator3 = new Sprite();
                separator3.Name = "separator3";
                separator3.Graphics.BeginFill(0x5ca6de);
                separator3.Graphics.DrawRect(0, 0, 4, 720);
                separator3.Graphics.EndFill();
                separator3.X = _premiumPassContainer.X + _premiumPassContainer.AnchorBounds.Width + 120.0f;
                separator3.Y = 40;
                _scrollPaneContent.AddChild(_premiumPassContainer);
                _scrollPaneContent.AddChild(separator3);
            }

            if (_hasHCShop)
            {
                // When an HC shop exists it takes the soft-currency slot: the first separator and
                // the soft container are hidden, and the shop is placed 85 left of that separator.
                separator.Visible = _softCurrencyContainer.Visible = false;
                _hcShopContainer.X = separator.X - 85.0f;
                _scrollPaneContent.AddChild(_hcShopContainer);
            }

            // Add Spacer at the end of the list.
            ContainerControl spacer = new ContainerControl();
            spacer.AnchorBounds = new Rectangle(0, 0, 250, 700);
            // A 250-wide spacer follows the hard-currency container.
            spacer.X = _hardCurrencyContainer.X + _hardCurrencyContainer.Width;
            _scrollPaneContent.AddChild(spacer);
        }

        /// <summary>
        /// Fills the containers from the store's pack lists. Each section that ends up with
        /// children is registered in _storeSectionList, in the order hard currency, bundles,
        /// premium, HC shop.
        /// </summary>
        void CreateStoreSections()
        {
            // Hard currency starts only 35 wide, so an empty section takes little room. It widens
            // to 1450 once packs are added.
            _hardCurrencyVfxContainer.AnchorBounds = _hardCurrencyContainer.AnchorBounds = new Rectangle(0, 0, _itemSpacing, 750);
            if (_store?.PackHC != null)
            {
                var itemIndex = 0;
                foreach (GameSingleItemData data in _store.PackHC)
                {
                    // Each pack item receives its index in the list and BuyItem as its purchase
                    // callback.
                    _hardCurrencyContainer.AddChild(new StoreItem(data, BuyItem, itemIndex++));
                }

                if (_hardCurrencyContainer.NumChildren > 0)
                {
                    _storeSectionList.Add(new KeyValuePair<EStoreSection, ContainerControl>(EStoreSection.HardCurrency, _hardCurrencyContainer));
                    _hardCurrencyVfxContainer.AnchorBounds = _hardCurrencyContainer.AnchorBounds = new Rectangle(0, 0, 1450, 750);
                }
            }

            // Bundles
            if (_store?.PackBundle != null && _store.PackBundle.Count > 0)
            {
                float posX = 0;

                foreach (GameBundleItemData data in _store.PackBundle)
                {
                    // Bundles tagged for the HC shop are skipped here.
                    if (data.IsHCShop()) continue;

                    bool containsCar = data.Items.Where(bi => bi.Token.Type == Token.EType.Cars).ToList().Count > 0;
                    string templatePath = data.MenuStorePath();
                    BaseBundle bundleObject;

                    // Template choice: the bundle's own store template when it has one, otherwise
                    // the car template if any item is a car, otherwise the storage template.
                    if (data.HasStoreTemplate)
                    {
                        bundleObject = DisplayObject.CreateFromFile(templatePath) as BaseBundle;
                    }
                    else
                    {
                        if (containsCar)
                        {
                            bundleObject = DisplayObject.CreateFromFile("Menus/UITemplates/iap/car_bundle_template.ui") as BaseBundle;
                        }
                        else
                        {
                            bundleObject = DisplayObject.CreateFromFile("Menus/UITemplates/iap/storage_bundle_view_template.ui") as BaseBundle;
                        }
                    }

                    bundleObject.ScaleX = bundleObject.ScaleY = 0.88f;
                    bundleObject.SetContent(data, BuyItem, OnInfo);
                    _bundleContainer.AddChild(bundleObject);

                    // posX sums each bundle's scaled width plus the 70 spacing, and the trailing
                    // spacing is removed below. Example: three bundles 600 wide scale to 528 each,
                    // giving a posX of 1794 and a section width of 1724.
                    posX += (bundleObject.AnchorBounds.Width * 0.88F) + (_bundleContainer.Layout as HorizontalLayout).HSpacing;
                }

                _bundleContainer.AnchorBounds = new Rectangle(0, 0, posX - (_bundleContainer.Layout as HorizontalLayout).HSpacing, _bundleContainer.AnchorBounds.Height);

                if (_bundleContainer.NumChildren > 0)
                    _storeSectionList.Add(new KeyValuePair<EStoreSection, ContainerControl>(EStoreSection.Bundle, _bundleContainer));
            }

            if (_store?.PremiumBundle != null && _store.PremiumBundle.Count > 0)
            {
                Rectangle baseBounds = new Rectangle();

                List<PremiumPassBaseBundle> bundleList = new List<PremiumPassBaseBundle>();

                _calendarsRewards = Stage.World.GetPlayerProfile().GetComponent<GameRewardCalendarComponent>();

                foreach (GameBundleItemData data in _store.PremiumBundle)
                {
                    // A pass is shown only if it is flagged premium and its calendar token maps to
                    // at least one calendar at the current server time.
                    if (!data.CRMData.IsPremium) continue;

                    IEnumerable<RewardCalendar> calendars = null;
                    Dictionary<string, GameRewardCalendarComponent.CalendarReward> rewards = null;
                    BundleItem calendarToken = data.Items.Where(c => c.Token.Type == Token.EType.Calendar).FirstOrDefault();

                    if (calendarToken.Token != null)
                        calendars = _calendarsRewards.GetCalendarsFromToken(ServerTime.Now, calendarToken.Token.ID);

                    if (calendars == null || calendars.Count() <= 0) continue;

                    rewards = _calendarsRewards.GetRewards(calendars.FirstOrDefault().CalendarID);

                    // Uses PremiumPassBundleBpItem when any reward of the first calendar is a car,
                    // and PremiumPassBundleCurrencyItem otherwise.
                    PremiumPassBaseBundle bundleObject = rewards != null && rewards.Where(bi => bi.Key.ToToken().Type == Token.EType.Cars).ToList().Count > 0 ? DisplayObject.Create(typeof(PremiumPassBundleBpItem)) as PremiumPassBaseBundle : DisplayObject.Create(typeof(PremiumPassBundleCurrencyItem)) as PremiumPassBaseBundle;
                    _premiumPassContainer.AddChild(bundleObject);
                    bundleObject.SetContent(data, calendars, _calendarsRewards, BuyItem, OnInfo);
                    // The bounds of the last pass created are used to size the whole section.
                    baseBounds = bundleObject.AnchorBounds;

                    if (bundleObject.IsAlreadyPuchased)
                    {
                        bundleList.Add(bundleObject);
                    }
                }

                // Already-purchased passes are moved to the end one by one, keeping their relative
                // order, so unpurchased passes come first.
                foreach (PremiumPassBaseBundle item in bundleList)
                {
                    _premiumPassContainer.SetChildIndex(item, _premiumPassContainer.Children.Length - 1);
                }

                // The width assumes every pass matches the last one's width: n widths plus n - 1
                // spacings of 25. Example: three passes 500 wide give 1550.
                _premiumPassContainer.AnchorBounds = new Rectangle(0, 0, _premiumPassContainer.NumChildren * baseBounds.Width + (_premiumPassContainer.NumChildren - 1) * (_premiumPassContainer.Layout as HorizontalLayout).HSpacing, baseBounds.Height);

                if (_premiumPassContainer.NumChildren > 0)
                    _storeSectionList.Add(new KeyValuePair<EStoreSection, ContainerControl>(EStoreSection.PremiumPass, _premiumPassContainer));
            }

            if (_store.PackHCShop != null && _store.PackHCShop.Count > 0)
            {
                // Shop packs are ordered by the first character of their slot tag. Packs without
                // CRM data get a null key, which sorts first.
                var sortedhcShopPData = _store.PackHCShop.OrderBy(x => x.CRMData?.GetTagData(GameItemData.TAG_SLOT).FirstOrDefault());

                // All shop packs go into one view built from a template.
                HcShopView hcShopView = DisplayObject.CreateFromFile("Menus/UITemplates/hc_shop/hc_shop_view_template.ui") as HcShopView;
                hcShopView.SetContent(sortedhcShopPData.ToList(), BuyItem, OnInfo);
                _hcShopContainer.AddChild(hcShopView);

                if (_hcShopContainer.NumChildren > 0)
                    _storeSectionList.Add(new KeyValuePair<EStoreSection, ContainerControl>(EStoreSection.HcShop, _hcShopContainer));
            }
        }

        /// <summary>
        /// Empties every section and takes the bundle, premium and HC shop containers off the
        /// scroll content. It then resets the section list and the flags that CreateTabBar will set
        /// again.
        /// </summary>
        void ClearStoreSections()
        {
            if (_softCurrencyContainer != null)
            {
                _softCurrencyContainer.RemoveAllChildren();
            }

            if (_hardCurrencyContainer != null)
            {
                _hardCurrencyContainer.RemoveAllChildren();
            }

            if (_bundleContainer != null)
            {
                _bundleContainer.RemoveAllChildren();

                // The glow is unloaded on every clear, before the bundle VFX layer is emptied.
                if (_vfx != null)
                {
                    this.UnloadVFX(ref _vfx);
                    _vfx = null;
                }

                _bundleVfxContainer.RemoveAllChildren();
                _scrollPaneContent.RemoveChild(_bundleVfxContainer);
                _scrollPaneContent.RemoveChild(_bundleContainer);
                _scrollPaneContent.RemoveChild(_scrollPaneContent.GetChildByName("separator2"));

                (_scrollPaneContent).UpdateLayout();
            }

            if (_premiumPassContainer != null)
            {
                _premiumPassContainer.RemoveAllChildren();
                _scrollPaneContent.RemoveChild(_premiumPassContainer);

                (_scrollPaneContent).UpdateLayout();
            }

            if (_hcShopContainer != null)
            {
                _hcShopContainer.RemoveAllChildren();

                _scrollPaneContent.RemoveChild(_hcShopContainer);
                (_scrollPaneContent).UpdateLayout();
            }

            _storeSectionList.Clear();
            _hasBundle = false;
            _hasPremium = false;
            _hasHCShop = false;
        }

        /// <summary>
        /// Shows the info popup with calendar rewards and purchase state only when the bundle has a
        /// calendar token that maps to exactly one current calendar. Otherwise it shows the bundle
        /// alone.
        /// </summary>
        void OnInfo(GameBundleItemData bundle)
        {
            BundleItem calendarToken = bundle.Items.Where(c => c.Token.Type == Token.EType.Calendar).FirstOrDefault();

            if (_calendarsRewards != null && calendarToken.Token != null)
            {
                IEnumerable<RewardCalendar> calendars = _calendarsRewards.GetCalendarsFromToken(ServerTime.Now, calendarToken.Token.ID);

                if (calendars?.Count() == 1)
                {
                    _infoWindow.SetContent(bundle, _calendarsRewards.GetRewards(calendars.FirstOrDefault().CalendarID), _calendarsRewards.IsAlreadyPurchased(calendarToken.Token.ID));
                    _infoWindow.Visible = true;
                }
                else
                {
                    _infoWindow.SetContent(bundle);
                    _infoWindow.Visible = true;
                }
            }
            else
            {
                _infoWindow.SetContent(bundle);
                _infoWindow.Visible = true;
            }
        }

        /// <summary>
        /// Creates each section container and its layout once. Each item container and its VFX
        /// layer share Y and bounds, so glows align with items.
        /// </summary>
        void InitItemsContainers()
        {
            // Soft currency layout
            GridLayout softCurrencyLayout = new GridLayout();
            softCurrencyLayout.Orientation = GridLayout.GridLayoutOrientation.Horizontal;
            softCurrencyLayout.CellWidth = 0.3f;
            softCurrencyLayout.CellHeight = 0.5f;
            softCurrencyLayout.VSpacing = _itemSpacing;
            softCurrencyLayout.HSpacing = -5250.0f;
            softCurrencyLayout.HAnchor = HorizontalAnchor.CENTER;
            softCurrencyLayout.VAnchor = VerticalAnchor.CENTER;

            // Hard currency layout
            GridLayout hardCurrencyLayout = new GridLayout();
            hardCurrencyLayout.Orientation = GridLayout.GridLayoutOrientation.Horizontal;
            hardCurrencyLayout.CellWidth = 0.3f;
            hardCurrencyLayout.CellHeight = 0.5f;
            hardCurrencyLayout.VSpacing = _itemSpacing;
            hardCurrencyLayout.HSpacing = -5250.0f;
            hardCurrencyLayout.HAnchor = HorizontalAnchor.CENTER;
            hardCurrencyLayout.VAnchor = VerticalAnchor.CENTER;

            _softCurrencyVfxContainer = new ContainerControl();
            _softCurrencyVfxContainer.MouseEnabled = _softCurrencyVfxContainer.MouseChildren = false;
            _softCurrencyContainer = new ContainerControl();

            _softCurrencyVfxContainer.Y = 20;
            _softCurrencyContainer.Y = 20;

            _softCurrencyVfxContainer.AnchorBounds = _softCurrencyContainer.AnchorBounds = new Rectangle(0, 0, 1450, 750);
            _softCurrencyContainer.Layout = softCurrencyLayout;

            _hardCurrencyVfxContainer = new ContainerControl();
            _hardCurrencyVfxContainer.MouseEnabled = _hardCurrencyVfxContainer.MouseChildren = false;
            _hardCurrencyContainer = new ContainerControl();

            _hardCurrencyVfxContainer.Y = 20;
            _hardCurrencyContainer.Y = 20;

            _hardCurrencyVfxContainer.AnchorBounds = _hardCurrencyContainer.AnchorBounds = new Rectangle(0, 0, 1450, 750);
            _hardCurrencyContainer.Layout = hardCurrencyLayout;

            HorizontalLayout bundleLayout = new HorizontalLayout()
            {
                HSpacing = 70,
                HAnchor = HorizontalAnchor.CENTER,
                VAnchor = VerticalAnchor.TOP
            };

            _bundleVfxContainer = new ContainerControl();
            _bundleVfxContainer.MouseEnabled = _bundleVfxContainer.MouseChildren = false;
            _bundleContainer = new ContainerControl();

            _bundleVfxContainer.Y = 12;
            _bundleContainer.Y = 12;

            _bundleVfxContainer.AnchorBounds = _bundleContainer.AnchorBounds = new Rectangle(0, 0, 1450, 750);
            _bundleContainer.Layout = bundleLayout;

            // Premium passes are laid out right-anchored with 25 spacing; their bounds are set
            // later in CreateStoreSections.
            HorizontalLayout premiumLayout = new HorizontalLayout()
            {
                HSpacing = 25,
                HAnchor = HorizontalAnchor.RIGHT,
                VAnchor = VerticalAnchor.TOP
            };

            _premiumPassContainer = new ContainerControl();

            _premiumPassContainer.Y = 30;
            _premiumPassContainer.Layout = premiumLayout;

            // The HC shop uses a vertical grid with 40 spacing in both directions, placed at Y 35,
            // the item spacing.
            GridLayout hcShopLayout = new GridLayout();

            hcShopLayout.Orientation = GridLayout.GridLayoutOrientation.Vertical;
            hcShopLayout.CellWidth = 0.3f;
            hcShopLayout.CellHeight = 0.5f;
            hcShopLayout.VSpacing = 40;
            hcShopLayout.HSpacing = 40;
            hcShopLayout.HAnchor = HorizontalAnchor.CENTER;
            hcShopLayout.VAnchor = VerticalAnchor.CENTER;

            _hcShopContainer = new ContainerControl();
            _hcShopContainer.AnchorBounds = new Rectangle(0, 0, 1450, 750);
            _hcShopContainer.Y = _itemSpacing;
            _hcShopContainer.Layout = hcShopLayout;
        }
    }
}
