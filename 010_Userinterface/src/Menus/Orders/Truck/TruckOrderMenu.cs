/*
 * Runs the truck-order screen for one order building handed in when the menu is pushed. The left
 * side holds six order cards in a three-by-two grid; the right side shows a map rotated by 45
 * degrees with one marker per active order, an availability badge, and a panel where either a
 * detail window or a cooldown window slides in. OnPush keeps the building through a weak reference
 * and subscribes to building, inventory, ad and stage-touch events; most of these, and OnFocusIn,
 * end in RefreshContent, which fills the cards, redraws markers, picks a selection and calls
 * SelectOrder. SelectOrder then decides which right-hand window to tween in and recentres the map
 * on the order's map point, with _selected (a card index, or -1 for none) as the state they share.
 * The IFastAccess region maps field names to integer tokens so fields can be read and written by
 * token, handing unknown names to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Components.PlayerProfile;
using Game.Components.Utils;
using static Game.GameAdsComponent;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using UserInterface.Bridges;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using UserInterface.Utilities;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface;
using UserInterface.Bridges.Inventory;
using static UserInterface.Bridges.MenuInteractions;
using UserInterface.Components.Info;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Menus.Garage;
using UserInterface.Menus.HUD;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using static Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent;

namespace UserInterface.Menus.Orders.Truck
{
    /// <summary>
    /// Menu pushed with an order building as its parameter; the cards, the right-hand windows and
    /// the map are built once in Init and then only refilled and tweened.
    /// </summary>
    internal class TruckOrderMenu : MenuBase, IFastAccess
    {
        /// <summary>
        /// Evaluates to 804 and sizes the right background; the detail and cooldown windows use 804
        /// - 230 = 574 as their width, and ShowRightPanel repeats that arithmetic for the detail
        /// window's resting X.
        /// </summary>
        public static float RIGHT_WINDOW_WIDTH = 720 + 40 + 40 + 4;

        /// <summary>
        /// Weak reference, so the menu does not keep the building alive; Target is null until
        /// OnPush sets it and again if the building is collected.
        /// </summary>
        private WeakRef<Game.Components.Gameplay.Buildings.Orders.AtomicComponent> _buildingRef = new WeakRef<Game.Components.Gameplay.Buildings.Orders.AtomicComponent>(null);

        /// <summary>
        /// Every read goes through the weak reference, so each use may see null; RefreshContent
        /// copies it into a local once so one refresh works on one object.
        /// </summary>
        private Game.Components.Gameplay.Buildings.Orders.AtomicComponent _building
        {
            get { return _buildingRef.Target; }
        }
        private InventoryBridge _inventory;
        private InventoryComponent _invCmpt;
        private Sprite _blocker;
        private TopBarWindow _window;

        /// <summary>
        /// Exactly six card controls, created in CreateLeftPanel; card i always shows the i-th
        /// entry of the building's order list.
        /// </summary>
        private List<TruckOrder> _orders = new List<TruckOrder>();

        private ContainerControl _ordersContainer;
        private ContainerControl _highlightedOrderContainer;

        private RectangleSprite _map;
        private ContainerControl _mapMarkers;
        private TruckOrderSpeedUp _orderSpeedUp;

        /// <summary>
        /// Three columns by two rows gives the six cards; the column is i % 3 and the row is i / 3.
        /// </summary>
        private const int _columns = 3;
        private const int _rows = 2;

        private const float _detailsWidth = 930;
        private const float _detailsMargins = 70;

        private const float _leftPanelWidth = 866;
        private const float _hMargins = 30;
        private const float _vMargins = 50;
        /// <summary>
        /// Negative spacing makes neighbouring cards overlap: each column starts 252 - 50 = 202
        /// units after the previous one.
        /// </summary>
        private const float _itemHSpacing = -50;
        private const float _itemVSpacing = 22;
        private const float _footer = 85;

        private const string _defaultOrderTitle = "menu.REFRESH_THE_TRUCK_ORDER_TITLE";
        /// <summary>
        /// Map point used both for markers and for map centring when an order has no character to
        /// supply OrderMapX and OrderMapY.
        /// </summary>
        private const float _defaultOrderXMarker = 150;
        private const float _defaultOrderYMarker = 150;

        /// <summary>
        /// Index into _orders of the selected card, or -1 after a deselect; RefreshContent may move
        /// it and then passes it back to SelectOrder.
        /// </summary>
        private int _selected = 0;
        private TextBase _availableTxt;
        private GarageDetailWIndow _detailWindow;
        private NineSliceSprite _bgRight;

        private Tween _rightPanelAnim;
        private Tween _rightPanelCooldownAnim;
        private Tween _rightPanelBgAnim;
        private Sprite _confirmCancelPopupBlocker;
        private TopBarWindow _confirmCancelPopup;
        private FancyButton _confirmCancelPopupButton;
        private Tween _showConfirmOrderAnim;
        private GarageCooldownWindow _cooldownWindow;

        /// <summary>
        /// Removal from the stage is hooked here rather than in OnPush so that OnRemoved can undo
        /// the subscriptions that OnPush made.
        /// </summary>
        public TruckOrderMenu()
        {
            IsKeepingBelowVisible = true;

            RemovedFromStage += OnRemoved;
        }

        protected override void Init()
        {
            base.Init();

            var localViewport = LocalViewport;

            // Full-viewport sprite behind the window; its TouchEnd handler at the end of Init
            // closes the menu when a touch ends on it, i.e. outside the window.
            _blocker = new Sprite();
            AddChild(_blocker);
            Utilities.Draw.DrawRectangle(localViewport, 0u, _blocker);
            // Alpha is tiny but not zero, which keeps the sprite invisible while it stays in the
            // display list to receive touches.
            _blocker.Alpha = 0.00001f;

            var contentContainer = new ContainerControl();
            // The content area starts below the HUD top bar and is shortened by the same height,
            // so the window is centred in the space under the bar.
            contentContainer.AnchorBounds = new Rectangle(0, 0, localViewport.Width, localViewport.Height - HUD.HUD.topBarHeight);
            contentContainer.X = localViewport.X;
            contentContainer.Y = localViewport.Y + HUD.HUD.topBarHeight;
            contentContainer.MouseEnabled = false;
            AddChild(contentContainer);

            var windowSize = Utilities.MenuUtils.GetMenuSize(localViewport, 0, 0);
            _window = new TopBarWindow(windowSize.X, windowSize.Y, "menu.TRUCK_ORDERS".LocString(), TopBarWindow.Style.LargeMenu, 0, false, true);
            _window.AnchorReference = AnchorReference.Parent;
            _window.HAnchor = HorizontalAnchor.Center;
            _window.VAnchor = VerticalAnchor.Middle;
            contentContainer.AddChild(_window);

            CreateMap();
            CreateLeftPanel();
            CreateTruckDisponibilityMarker();

            // Right-hand background aligned to the right edge of the window content; it starts
            // hidden and is repositioned off screen a few lines later.
            _bgRight = new NineSliceSprite("Menus/assets/png/" + Assets.garage.bg_requirement, RIGHT_WINDOW_WIDTH, _window.content.AnchorBounds.Height, 10, 10, 10, 250);
            _bgRight.X = _window.content.AnchorBounds.Width - _bgRight.Width;
            _bgRight.Visible = false;
            _window.content.AddChild(_bgRight);

            _detailWindow = new GarageDetailWIndow(RIGHT_WINDOW_WIDTH - 230, _window.content.AnchorBounds.Height, true);
            // Resting position of the detail window: content width minus 574 minus a 25-unit gap;
            // ShowRightPanel tweens back to this same value.
            _detailWindow.X = _window.content.AnchorBounds.Width - (RIGHT_WINDOW_WIDTH - 230) - 25;
            _detailWindow.onCancelOrder += ShowConfirmOrderCancelPopup;
            _detailWindow.Visible = false;
            _detailWindow.OnSkipTimer += OnTimerSkipped;
            _window.content.AddChild(_detailWindow);

            // Overrides the positions just set: both panels are parked at the right edge with
            // almost zero alpha, the same end state HideRightPanel produces, so the first
            // ShowRightPanel slides them in from the edge.
            _detailWindow.X = _bgRight.X = _window.content.AnchorBounds.Width;
            _detailWindow.Alpha = _bgRight.Alpha = 0.00001f;

            // Visible can be true from here on because the near-zero alpha and off-screen X keep
            // them hidden; showing and hiding is done by tweens only.
            _bgRight.Visible = _detailWindow.Visible = true;

            // Cooldown window is 574 by 470, right-aligned and vertically centred; ShowRightPanel
            // later moves it 50 units in from the edge.
            _cooldownWindow = new GarageCooldownWindow(RIGHT_WINDOW_WIDTH - 230, 470);
            _cooldownWindow.Visible = false;
            _window.content.AddChild(_cooldownWindow);
            _cooldownWindow.X = _window.content.AnchorBounds.Width - _cooldownWindow.bounds.Width;
            _cooldownWindow.Y = _window.content.AnchorBounds.Height * 0.5f - _cooldownWindow.bounds.Height * 0.5f;

            CreateConfirmCancelOrderPopup();

            // Both the close button and a touch ending on the transparent blocker pop this menu
            // off the menu stack.
            _window.closeButton.onClick += CloseWindow;
            _blocker.TouchEnd += delegate (object sender, TouchEventArgs touchEvent)
            {
                CloseWindow();
            };
        }

        /// <summary>
        /// Builds the badge at x = 886 with a truck icon and a text whose colour and wording
        /// RefreshContent switches between available and away.
        /// </summary>
        private void CreateTruckDisponibilityMarker()
        {
            var container = new ContainerControl();
            container.AnchorBounds = new Rectangle(0, 0, 440, 104);
            container.X = 886;
            _window.content.AddChild(container);

            var avaliableIconContainer = new NineSliceSprite("Menus/assets/png/" + Assets.Hud.bg_currency_keys, 328, 75, 0, 20, 0, 25);
            avaliableIconContainer.X = 40;
            avaliableIconContainer.Y = container.AnchorBounds.Height * 0.5f - avaliableIconContainer.Height * 0.5f;
            container.AddChild(avaliableIconContainer);

            _availableTxt = new TextBase();
            _availableTxt.Width = 288;
            _availableTxt.Height = avaliableIconContainer.Height;
            _availableTxt.FontName = "rajdhani_semibold";
            _availableTxt.FontSize = 40;
            _availableTxt.TextColor = 0xB4F700u;
            _availableTxt.Filters = TextColors.BlueShadow;
            _availableTxt.X = 80;
            _availableTxt.Y = 13;
            _availableTxt.Text = "menu.AVAILABLE".LocString();
            _availableTxt.Align = TextFormatAlign.Center;
            _availableTxt.VAlign = TextFormatVAlign.Middle;

            container.AddChild(_availableTxt);
            var iconAv = new BitmapBase();
            iconAv.Img = Assets.orders.icon_truck;
            iconAv.Center();
            iconAv.Height = 100;
            // Height is set to 100 first, then the horizontal scale copies the vertical one so the
            // icon keeps its aspect ratio.
            iconAv.ScaleX = iconAv.ScaleY;
            iconAv.X = _hMargins;
            iconAv.Y = avaliableIconContainer.Y + avaliableIconContainer.Height * 0.5f;
            container.AddChild(iconAv);
        }

        /// <summary>
        /// Builds the cancel-order confirmation: a dimming blocker at 0.7 alpha over the viewport,
        /// a centred popup with text, a truck icon with a red cross, and a confirm button; it is
        /// added after the other children, so it draws above them.
        /// </summary>
        private void CreateConfirmCancelOrderPopup()
        {
           Rectangle localViewport = LocalViewport;
            _confirmCancelPopupBlocker = Utilities.Draw.DrawRectangle(localViewport, 1388099u, null);
            _confirmCancelPopupBlocker.Alpha = 0.7f;
            _confirmCancelPopupBlocker.Visible = false;
            base.AddChild(_confirmCancelPopupBlocker);

            _confirmCancelPopup = new TopBarWindow("menu.CANCEL_ORDER_TITLE".LocString(), TopBarWindow.Style.Popup, 0f);
            // Centres the popup in the viewport: X = viewport X + (viewport width - popup width) /
            // 2, and likewise for Y.
            _confirmCancelPopup.X = localViewport.X + (localViewport.Width - _confirmCancelPopup.AnchorBounds.Width) / 2f;
            _confirmCancelPopup.Y = localViewport.Y + (localViewport.Height - _confirmCancelPopup.AnchorBounds.Height) / 2f;
            _confirmCancelPopup.Visible = false;
            base.AddChild(_confirmCancelPopup);

            Textfield confirmCancelPopupText = new Textfield();
            confirmCancelPopupText.X = 25;
            confirmCancelPopupText.Width = _confirmCancelPopup.AnchorBounds.Width - _vMargins;
            // The text box is one and a half times the top bar height, so the description sits in
            // a band across the top of the content.
            confirmCancelPopupText.Height = _confirmCancelPopup.topBar.AnchorBounds.Height * 1.5f;
            confirmCancelPopupText.FontName = "rajdhani_semibold";
            confirmCancelPopupText.Align = TextFormatAlign.Center;
            confirmCancelPopupText.VAlign = TextFormatVAlign.Middle;
            confirmCancelPopupText.AntiSpillType = AntiSpillType.None;
            confirmCancelPopupText.TextColor = 0x34424Eu;
            confirmCancelPopupText.FontSize = 40;
            confirmCancelPopupText.Text = "menu.CANCEL_ORDER_DESC".LocString();
            confirmCancelPopupText.MouseEnabled = false;
            _confirmCancelPopup.content.AddChild(confirmCancelPopupText);

            BitmapBase iconCart = new BitmapBase(Assets.orders.icon_truck, false, _vMargins, _vMargins);
            iconCart.Width = _confirmCancelPopup.content.AnchorBounds.Width * 0.3f;
            iconCart.ScaleY = iconCart.ScaleX;
            // Icon is 30 percent of the content width with its height scaled to match, then
            // centred in the content area.
            iconCart.X = (_confirmCancelPopup.content.AnchorBounds.Width - iconCart.Width) / 2;
            iconCart.Y = (_confirmCancelPopup.content.AnchorBounds.Height - iconCart.Height) / 2;
            _confirmCancelPopup.content.AddChild(iconCart);

            BitmapBase cross = new BitmapBase(Assets.edit_mode.icon_cancel, false, _vMargins, _vMargins);
            cross.Width = iconCart.Width * 0.4f;
            cross.ScaleY = cross.ScaleX;
            cross.Tint(0xE14B65u, 1f);
            // Places the cross on the icon's top-right corner: its left edge is 80 percent of its
            // width inside the icon's right edge, and it is lifted by 30 percent of its own
            // height.
            cross.X = iconCart.X + iconCart.Width - cross.Width * 0.8f;
            cross.Y = iconCart.Y - cross.Height * 0.3f;
            _confirmCancelPopup.content.AddChild(cross);

            _confirmCancelPopupButton = Utilities.MenuUtils.CreateNineSliceButton(350, 90, "Menus/assets/png/" + Assets.common.btn_generique_green, "menu.CONFIRM".LocString(), 40, 0x3A3532u, TextFormatAlign.Center, null, 0f, 0f, 20, false, true, "", "rajdhani_semibold", 0);
            _confirmCancelPopupButton.X = (_confirmCancelPopup.AnchorBounds.Width - _confirmCancelPopupButton.AnchorBounds.Width) / 2;
            // Confirm button is centred horizontally and sits 30 units above the popup's bottom
            // edge.
            _confirmCancelPopupButton.Y = _confirmCancelPopup.AnchorBounds.Height - _confirmCancelPopupButton.AnchorBounds.Height - _hMargins;
            _confirmCancelPopup.AddChild(_confirmCancelPopupButton);

            // The confirm button runs the cancel; the close button and a tap on the dimming
            // blocker only dismiss the popup.
            _confirmCancelPopupButton.onClick += OnOrderCancelConfirmed;
            _confirmCancelPopup.closeButton.onClick += HideConfirmOrderCancelPopup;
            _confirmCancelPopupBlocker.TouchTap += HideConfirmOrderCancelPopup;
        }
        /// <summary>
        /// A skipped timer changes order state, so the whole menu is rebuilt from the building.
        /// </summary>
        private void OnTimerSkipped()
        {
            RefreshContent();
        }

        /// <summary>
        /// Order matters: the detail window cancels its current order first, then the popup closes
        /// and the right panel slides out.
        /// </summary>
        public void OnOrderCancelConfirmed()
        {
            Utilities.HUDTrackerUtils.Tracker?.CustomEvent("TruckOrderMenu", nameof(OnOrderCancelConfirmed), HUDTrackerComponent.MenuEventType.Action);
            _detailWindow.CancelOrder();
            HideConfirmOrderCancelPopup();
            HideRightPanel();
        }

        /// <summary>
        /// Opens the popup at near-zero alpha and shifted left by 40 percent of its X, then tweens
        /// it over 450 ms to full alpha at its original X; for X = 300 it starts at 180.
        /// </summary>
        public void ShowConfirmOrderCancelPopup(string carID)
        {
            Utilities.HUDTrackerUtils.Tracker?.CustomEvent("TruckOrderMenu", "OnShowConfirmOrderCancelPopup", HUDTrackerComponent.MenuEventType.Action);
            _confirmCancelPopupBlocker.Visible = true;
           _confirmCancelPopup.Alpha = 0.00001f;
            _confirmCancelPopup.Visible = true;

            float xPos = _confirmCancelPopup.X;
            _confirmCancelPopup.X -= _confirmCancelPopup.X * 0.4f;
            _showConfirmOrderAnim = Tween.To(_confirmCancelPopup, 450f, new TweenProperties(new { Alpha = 1f, X = xPos }, 0f, Quartic.EaseOut));
        }

        /// <summary>
        /// Hides popup and blocker at once and kills the entry tween so a running animation cannot
        /// keep changing the hidden popup.
        /// </summary>
        public void HideConfirmOrderCancelPopup()
        {
            Utilities.HUDTrackerUtils.Tracker?.CustomEvent("TruckOrderMenu", "OnHideConfirmOrderCancelPopup", HUDTrackerComponent.MenuEventType.Action);
            _confirmCancelPopupBlocker.Visible = false;
            _confirmCancelPopup.Visible = false;
            _showConfirmOrderAnim?.Kill();
        }

        /// <summary>
        /// Overload with the touch-event signature so the blocker's TouchTap can call the same hide
        /// logic.
        /// </summary>
        public void HideConfirmOrderCancelPopup(object sender, TouchEventArgs touchEvent)
        {
            HideConfirmOrderCancelPopup();
        }

        #region Menu
        /// <summary>
        /// Draws the map bitmap through a 45-degree Z rotation matrix in the area right of x = 433,
        /// masks it to its own rectangle, and adds a marker container rotated by the same 45
        /// degrees so markers placed in map coordinates line up with the rotated image.
        /// </summary>
        private void CreateMap()
        {
            var m = new Matrix(new Vector3(1, 1, 1), new Vector3(0, 0, Matrix.Deg2Rad(45)), new Vector3(0, 0, 0));

            var orientedInterfaceWidth = _window.content.AnchorBounds.Width - 433;
            var orientedInterfaceHeight = (_window.content.AnchorBounds.Height);

            // The fill matrix m carries the rotation; CenterMap later writes translation into this
            // same matrix, so rotation and panning share one transform.
            _map = new RectangleSprite(orientedInterfaceWidth, orientedInterfaceHeight, new Ixtarex.Engine.Color32(0, 0, 0, 0), BitmapData.FromFile("Menus/assets/png/" + Assets.orders.mapslocal), m, false, 0f, 15, 15);
            _map.X = 433;
            _map.MouseEnabled = false;
            _map.MouseChildren = false;
            _window.content.AddChild(_map);

            Sprite mask = new Sprite();
            mask.Graphics.BeginFill(0x00FFFF);
            // Mask covers exactly the map rectangle, so markers moved outside it by panning are
            // clipped.
            mask.Graphics.DrawRect(new Rectangle(0, 0, _map.Width, _map.Height));
            mask.Graphics.EndFill();
            _map.AddChild(mask);

            _mapMarkers = new ContainerControl();
            _mapMarkers.AnchorBounds = new Rectangle(0, 0, _map.Width, _map.Height);
            _mapMarkers.RotationZ = 45f;
            // Same 45-degree turn as the fill matrix, which is why AddMarkerOnMap counter-rotates
            // each marker by -45.
            _mapMarkers.Mask = mask;
            _map.AddChild(_mapMarkers);

            // Initial view centred on map point (1024, 1024) until an order is selected.
            CenterMap(1024, 1024); // cote isometrique de la map
        }

        /// <summary>
        /// Builds the left panel background, the grid of six cards and a separate container used to
        /// display a highlighted card above the rest.
        /// </summary>
        private void CreateLeftPanel()
        {
            var leftPanelContainer = new ContainerControl();
            leftPanelContainer.AnchorBounds = new Rectangle(0, 0, _leftPanelWidth, _window.content.AnchorBounds.Height);
            _window.content.AddChild(leftPanelContainer);

            var leftPanelBgContainer = new NineSliceSprite("Menus/assets/png/" + Assets.common.bg_popup_side, leftPanelContainer.AnchorBounds.Width, leftPanelContainer.AnchorBounds.Height, 5f, 235f, 5f, 5f);
            leftPanelContainer.AddChild(leftPanelBgContainer);

            _ordersContainer = new ContainerControl();
            // Usable grid area: width 866 - 60 - 235 = 571 and height equals panel height minus
            // 100 of vertical margins and the 85 footer.
            _ordersContainer.AnchorBounds = new Rectangle(0, 0, leftPanelContainer.AnchorBounds.Width - _hMargins * 2 - 235f, leftPanelContainer.AnchorBounds.Height - _vMargins * 2 - _footer);
            _ordersContainer.X = _hMargins;
            _ordersContainer.Y = _vMargins;
            leftPanelContainer.AddChild(_ordersContainer);

            float iHeight = 353;
            float iWidth = 252;
            for (int i = 0; i < _columns * _rows; ++i)
            {
                TruckOrder order = new TruckOrder(iWidth, iHeight);
                // Grid placement: card 4 is column 1, row 1, so X = 202 and Y = 353 + 22 = 375.
                order.X = (iWidth + _itemHSpacing) * (i % _columns);
                order.Y = (iHeight + _itemVSpacing) * (i / _columns);
                // Copies the loop counter, because a C# for loop shares one variable across
                // iterations and the closure would otherwise see its final value, 6.
                int index = i;

                order.TouchTap += delegate (object sender, TouchEventArgs args)
                {
                    SelectOrder(index);
                };

                _ordersContainer.AddChild(order);
                _orders.Add(order);
            }

            // Added to the window content after the map and left panel, so a highlighted card
            // drawn in here appears above both.
            _highlightedOrderContainer = new ContainerControl();
            _highlightedOrderContainer.AnchorBounds = new Rectangle(0, 0, _leftPanelWidth, _window.content.AnchorBounds.Height);
            _highlightedOrderContainer.X = _hMargins;
            _window.content.AddChild(_highlightedOrderContainer);
        }

        #endregion

        /// <summary>
        /// Every time the menu gains focus, cards and selection are rebuilt, so changes made while
        /// another menu was on top show up.
        /// </summary>
        protected override void OnFocusIn(object sender, EventArgs e)
        {
            base.OnFocusIn(sender, e);
            RefreshContent();
            Interactions?.StateChanged(Game.Tutorial.MenusTypes.TruckOrders, MenuInteractions.MenuStates.Shown);
        }

        /// <summary>
        /// Back closes an open confirmation popup first; only when it is hidden does the back key
        /// reach the base menu.
        /// </summary>
        public override void OnBackKeyPress()
        {
            if (_confirmCancelPopup.Visible)
            {
                _confirmCancelPopup.Visible = false;
                _confirmCancelPopupBlocker.Visible = false;
            }
            else
                base.OnBackKeyPress();
        }

        /// <summary>
        /// Subscribes to the ad time reduction, inventory changes, stage touches and the building's
        /// order events; the ad handler is removed in OnPop and the others in OnRemoved.
        /// </summary>
        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);
            base.Stage.World.GetGameAdsComponent().GarageOrderTimeReduction += OnOrderTimeUpdate;
            // The parameter is cast with as, so anything other than an order building gives null,
            // and the building subscriptions and every refresh are skipped.
            _buildingRef.Target = e.Param as Game.Components.Gameplay.Buildings.Orders.AtomicComponent;
            _inventory = Root.GetBridge<InventoryBridge>();

            _invCmpt = Game.GameDll.World.GetGlobalComponent<InventoryComponent>();
            _invCmpt.OnDeposit += OnInventoryChange;
            _invCmpt.OnWithdrawal += OnInventoryChange;

            // Capture-phase touch end sees every touch on the stage, letting OnCaptureTouchEnd
            // deselect when the touch lands outside the order UI.
            base.Stage.CaptureTouchEnd += OnCaptureTouchEnd;

            if (_building != null)
            {
                _building.OnOrdersModified += RefreshContent;
                _building.OnOrderCompleted += OnOrderCompleted;
            }
        }

        /// <summary>
        /// Any deposit or withdrawal can change which recipes are affordable, so card states,
        /// marker colours and selection are recomputed.
        /// </summary>
        private void OnInventoryChange(InventoryComponent.OperationContext context)
        {
            RefreshContent();
        }

        /// <summary>
        /// Only the ad subscription and the tutorial state are undone here; the rest waits for
        /// removal from the stage.
        /// </summary>
        protected override void OnPop(object sender, EventArgs e)
        {
            base.OnPop(sender, e);
            base.Stage.World.GetGameAdsComponent().GarageOrderTimeReduction -= OnOrderTimeUpdate;
            Interactions?.StateChanged(Game.Tutorial.MenusTypes.TruckOrders, MenuInteractions.MenuStates.Hidden);
        }

        /// <summary>
        /// Reverses the subscriptions of OnPush and Init; it uses _invCmpt directly, so it expects
        /// OnPush to have run first, and skips the building if the weak reference is already empty.
        /// </summary>
        private void OnRemoved(object sender, EventArgs e)
        {
            Interactions?.ClearRegisteredControl(Game.Tutorial.MenusTypes.TruckOrdersContainer);

            base.Stage.CaptureTouchEnd -= OnCaptureTouchEnd;

            _invCmpt.OnDeposit -= OnInventoryChange;
            _invCmpt.OnWithdrawal -= OnInventoryChange;

            _detailWindow.onCancelOrder -= ShowConfirmOrderCancelPopup;

            if (_building != null)
            {
                _building.OnOrdersModified -= RefreshContent;
                _building.OnOrderCompleted -= OnOrderCompleted;
            }
        }

        /// <summary>
        /// Hands the order to the building for fulfilment; does nothing once the building is gone.
        /// </summary>
        private void OnFullfillOrder(IOrder order)
        {
            _building?.FulfillOrder(order);
        }

       

        /// <summary>
        /// Reports the press to the tutorial interactions, then pops the menu when the building
        /// reports a completed order.
        /// </summary>
        private void OnOrderCompleted(IOrder order)
        {
            Interactions?.StateChanged(Game.Tutorial.MenusTypes.TruckOrders, MenuInteractions.MenuStates.ButtonPressed);
            CloseWindow();
        }

        /// <summary>
        /// Deselects on any touch end whose target is not an order card, card content, button, card
        /// item, tooltip source, token tooltip or the right-hand background, so touches inside the
        /// panel keep the selection.
        /// </summary>
        private void OnCaptureTouchEnd(object sender, TouchEventArgs touchEvent)
        {
            if (
                !(touchEvent.Target is TruckOrder) &&
                !(touchEvent.Target is TruckOrderContent) &&
                !(touchEvent.Target is FancyButton) &&
                !(touchEvent.Target is TruckOrderItem) &&
                !(touchEvent.Target is IToolTippable) &&
                !(touchEvent.Target is TokenTooltip) &&
                touchEvent.Target != _bgRight
            )
            {
                SelectOrder(-1);
            }
        }


        private void CloseWindow()
        {
            MenuStack.Pop();
        }

        /// <summary>
        /// Chooses between three outcomes: a valid index with data opens the cooldown window or the
        /// detail window, and -1 or an empty card closes the right panel and releases every
        /// highlight.
        /// </summary>
        private void SelectOrder(int index)
        {
            // The index check comes first so -1 never reaches the list indexer.
            if (index != -1 && _orders[index].data != null)
            {
                _selected = index;
                Highlight(_orders[_selected]);

                IOrder data = _orders[_selected].data;
                // Orders on cooldown show the cooldown window; ShowRightPanel reads the same flag
                // and slides the detail window out while the cooldown window slides in.
                if (data.IsOnCooldown)
                {
                    HideRightPanel();

                    _cooldownWindow.Visible = true;
                    _cooldownWindow.SetContent(data, true);
                    ShowRightPanel();
                }
                else
                {
                    // A positive time before the next fulfil puts the detail window in cooldown
                    // mode with the building; otherwise it is shown in normal mode.
                    var timeBeforeNextOrder = _building.GetTimeBeforeNextFulfill();
                    var claimDelay = _building.SharedDelayAfterClaim;

                    _cooldownWindow.Visible = false;
                    _detailWindow.SetContent(data);


                    // Title is the character's destination name upper-cased, or the localized
                    // refresh title when the order has no character.
                    String orderedCharacter = (data.Character != null) ? data.Character.OrderDestinationName.ToLocalUpper() : "menu.REFRESH_THE_TRUCK_ORDER_TITLE".LocString().ToLocalUpper();
                    _detailWindow.SetTitle(orderedCharacter);

                    if (timeBeforeNextOrder.IsPos())
                    {
                        _detailWindow.SetCooldownMode(true, _building);
                    }
                    else
                    {
                        _detailWindow.SetCooldownMode(false);
                    }


                    ShowRightPanel();

                    // Centres the map on the order's point, or on (150, 150) for orders without a
                    // character.
                    var xMarker = (data.Character != null) ? data.Character.OrderMapX : _defaultOrderXMarker;
                    var yMarker = (data.Character != null) ? data.Character.OrderMapY : _defaultOrderYMarker;
                    CenterMap(xMarker, yMarker);
                }
            }
            else
            {
                // deselected order
                ReleaseAll();
                // Slides the right panel out before _selected changes, so the cooldown window is
                // also hidden at once rather than left fading.
                HideRightPanel();
                _cooldownWindow.Visible = false;

                // The index is stored even when it is -1; the selection rule in RefreshContent
                // never moves away from -1, so a deselect survives later refreshes.
                _selected = index;
                Utilities.HUDTrackerUtils.Tracker?.CustomEvent("TruckOrderMenu", "unselectTruckOrder", HUDTrackerComponent.MenuEventType.Action);

            }
        }

        /// <summary>
        /// Stops all three panel tweens so no earlier tween keeps moving the same window, then
        /// slides one window in and the other out over 420 ms with a quartic ease-out, along with
        /// the background.
        /// </summary>
        private void ShowRightPanel()
        {

            Utilities.HUDTrackerUtils.Tracker?.CustomEvent("TruckOrderMenu", "OnShowRightPanel", HUDTrackerComponent.MenuEventType.Action);

            _rightPanelCooldownAnim?.Stop();
            _rightPanelAnim?.Stop();
            _rightPanelBgAnim?.Stop();

            // Relies on SelectOrder having set _selected to a card with data, so the indexer and
            // the data access are within range.
            if (_orders != null && _orders.Count > 0 && _orders[_selected].data.IsOnCooldown)
            {
                // Cooldown window rests 50 units in from the right edge, while the detail window
                // goes back to the edge at near-zero alpha.
                _rightPanelCooldownAnim = Tween.To(_cooldownWindow, 420f, new TweenProperties(new { Alpha = 1f, X = (float)_window.content.AnchorBounds.Width - (float)(_cooldownWindow.bounds.Width) - _vMargins }, 0f, Quartic.EaseOut));

                _rightPanelAnim = Tween.To(_detailWindow, 420f, new TweenProperties(new { Alpha = 0.00001f, X = (float)_window.content.AnchorBounds.Width }, 0f, Quartic.EaseOut)
                {
                    OnComplete = OnDetailShowComplete
                });
            }
            else
            {
                // Detail window returns to the resting X set in Init: content width minus 574
                // minus 25.
                _rightPanelAnim = Tween.To(_detailWindow, 420f, new TweenProperties(new { Alpha = 1f, X = (float)_window.content.AnchorBounds.Width - (float)(RIGHT_WINDOW_WIDTH - 230) - 25 }, 0f, Quartic.EaseOut)
                {
                    OnComplete = OnDetailShowComplete
                });

                _rightPanelCooldownAnim = Tween.To(_cooldownWindow, 420f, new TweenProperties(new { Alpha = 0.00001f, X = (float)_window.content.AnchorBounds.Width }, 0f, Quartic.EaseOut));
            }

            _rightPanelBgAnim = Tween.To(_bgRight, 420f, new TweenProperties(new { Alpha = 1f, X = (float)_window.content.AnchorBounds.Width - (float)(_bgRight.Width) }, 0f, Quartic.EaseOut));
        }

        /// <summary>
        /// Input on the detail window is turned on only when its slide-in finishes, so it cannot be
        /// pressed mid-animation.
        /// </summary>
        private void OnDetailShowComplete(object sender)
        {
            _detailWindow.MouseEnabled = _detailWindow.MouseChildren = true;
        }

        /// <summary>
        /// Sends the cooldown window, the detail window and the background to the right edge at
        /// near-zero alpha over 420 ms; input on the detail window is turned off when that tween
        /// ends.
        /// </summary>
        private void HideRightPanel()
        {
            Utilities.HUDTrackerUtils.Tracker?.CustomEvent("TruckOrderMenu", "OnHideRightPanel", HUDTrackerComponent.MenuEventType.Action);
            _rightPanelCooldownAnim?.Stop();
            _rightPanelAnim?.Stop();
            _rightPanelBgAnim?.Stop();
          

            _rightPanelCooldownAnim = Tween.To(_cooldownWindow, 420f, new TweenProperties(new { Alpha = 0.00001f, X = _window.content.AnchorBounds.Width }, 0f, Quartic.EaseOut));


            _rightPanelAnim = Tween.To(_detailWindow, 420f, new TweenProperties(new { Alpha = 0.00001f, X = _window.content.AnchorBounds.Width }, 0f, Quartic.EaseOut)
            {
                OnComplete = OnDetailHideComplete
            });

            _rightPanelBgAnim = Tween.To(_bgRight, 420f, new TweenProperties(new { Alpha = 0.00001f, X = _window.content.AnchorBounds.Width }, 0f, Quartic.EaseOut));
        }

        private void OnDetailHideComplete(object sender)
        {
            _detailWindow.MouseEnabled = _detailWindow.MouseChildren = false;
        }

        /// <summary>
        /// Rotates the map point by 45 degrees and translates the map so that point lands near the
        /// centre of the area right of the left panel; the same offset moves the marker container
        /// so markers stay on their points.
        /// </summary>
        private void CenterMap(float x, float y)
        {
            double ROT = Math.PI / 4;
            Vector2 u = new Vector2((float)Math.Cos(ROT), (float)Math.Sin(ROT));
            // u is already unit length (cos 45°, sin 45°), about (0.7071, 0.7071); v is u turned a
            // further 90 degrees.
            u.Normalize();

            Vector2 v = new Vector2(-u.Y, u.X);

            // Worked case for (1024, 1024): o = (1024·0.7071 - 1024·0.7071, 1024·0.7071 +
            // 1024·0.7071) = (0, about 1448), so xOffset = (width - 866) / 2 - 25 and yOffset =
            // height / 2 - 1448 + 140.
            Vector2 o = x * u + y * v;
            float xOffset = (_window.content.AnchorBounds.Width - _leftPanelWidth) / 2f - o.X - 25;
            float yOffset = _window.content.AnchorBounds.Height / 2f - o.Y + 140;

            Matrix matrix = _map.FillMatrix2D;
            // Only the translation column of the fill matrix is replaced, so the 45-degree
            // rotation set in CreateMap is kept.
            matrix[0, 3] = xOffset;
            matrix[1, 3] = yOffset;
            _map.FillMatrix2D = matrix;
            _mapMarkers.X = xOffset;
            _mapMarkers.Y = yOffset;
        }

        /// <summary>
        /// Releasing every card before highlighting keeps at most one card highlighted.
        /// </summary>
        private void Highlight(TruckOrder order)
        {
            ReleaseAll();

            order.Highlight(_highlightedOrderContainer);
        }

        private void ReleaseAll()
        {
            foreach (TruckOrder order in _orders)
            {
                order.Release();
            }
        }
        /// <summary>
        /// Ad-driven time reductions change cooldowns, so the full refresh runs again.
        /// </summary>
        public void OnOrderTimeUpdate(object sender, GarageOrderInfo order)
        {
            RefreshContent();
        }
        /// <summary>
        /// Rebuilds the six order slots from the building's current orders and reselects. Runs on
        /// focus, inventory deposit or withdrawal, order list changes, skipped timers and ad time
        /// reductions, so it must stay idempotent. When no building was passed on push, or it was
        /// collected, it returns without changing anything.
        /// </summary>
        private void RefreshContent()
        {
            // Holds the building strongly for the whole refresh; without one there is nothing to show.
            var building = _building;
            if (building == null)
                return;

            // Tutorial registration is cleared before the cards change and redone at the end with
            // the refreshed cards.
            Interactions?.ClearRegisteredControl(Game.Tutorial.MenusTypes.TruckOrdersContainer);

            // Copies the orders into a list so indexing below is stable while slots are filled. A
            // null order collection yields an empty list, which resets every
            // slot.
            var orders = building.Orders?.ToList() ?? Enumerable.Empty<IOrder>().ToList();


            // Markers are rebuilt from scratch on each refresh so removed or cancelled orders
            // leave none behind.
            _mapMarkers.RemoveAllChildren();

            bool selectionChanged = false;
            for (int i = 0; i < _orders.Count; ++i)
            {
                // Each card's Index is reset to its slot number on every refresh.
                _orders[i].Index = i;

                if (i < orders.Count)
                {
                    var canFullfill = CanFullfill(orders[i]);
                    _orders[i].SetContent(orders[i], canFullfill);
                    // Markers appear only for orders that are neither on cooldown nor cancelled;
                    // their colour follows affordability.
                    if (!orders[i].IsOnCooldown && orders[i].State != Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent.EOrderState.Cancelled)
                    {
                        AddMarkerOnMap(orders[i], canFullfill);
                    }

                    // Picks the first affordable order at or before the current selection. With
                    // _selected = 3 and affordability [no, yes, no, yes], slot 1 wins because 3 >
                    // 1; with _selected = 0 the first affordable slot wins; with no affordable
                    // order or _selected = -1, _selected is left as it was.
                    if (!selectionChanged)
                    {
                        if ((canFullfill && _selected == i)
                            || (canFullfill && (_selected == 0 || _selected > i))
                        )
                        {
                            _selected = i;
                            selectionChanged = true;
                        }
                    }
                }
                else
                {
                    // Slots beyond the building's order count are cleared and given the level at
                    // which that slot unlocks.
                    _orders[i].ResetContent(building.GetUnlockLevelForOrder(i));
                }
            }

            // A positive wait before the next fulfil switches the badge to the away text in red;
            // otherwise it shows available in green.
            if (building.GetTimeBeforeNextFulfill().IsPos())
            {
                _availableTxt.TextColor = 0xFC5775u;
                _availableTxt.Text = "menu.AWAY".LocString();
            }
            else
            {
                _availableTxt.TextColor = 0xB4F700u;
                _availableTxt.Text = "menu.AVAILABLE".LocString();
            }

            

            // Reapplies the selection, which refills the right panel and recentres the map, or
            // hides the panel when the index is -1 or the card is empty.
            SelectOrder(_selected);
            Interactions?.RegisterControl<TruckOrder>(Game.Tutorial.MenusTypes.TruckOrdersContainer, _orders.ToArray());
        }

        /// <summary>
        /// Adds a 70 by 70 pin whose bottom centre sits on the order's map point: X is shifted by
        /// half the width (35) and Y by the full height (70). Orders without a character use (150,
        /// 150) without that shift.
        /// </summary>
        private void AddMarkerOnMap(IOrder order, bool canFullfill)
        {
            BitmapBase marker = new BitmapBase(Assets.orders.location, false, _vMargins, _vMargins);
            marker.Width = _detailsMargins;
            marker.Height = _detailsMargins;
            marker.X = (order != null && order.Character != null) ? order.Character.OrderMapX - 35 : _defaultOrderXMarker;
            marker.Y = (order != null && order.Character != null) ? order.Character.OrderMapY - _detailsMargins : _defaultOrderYMarker;
            marker.Pivot = new Vector2(marker.Width / 2, marker.Height);
            // Cancels the marker container's +45 degree rotation so pins stand upright on the
            // rotated map.
            marker.RotationZ = -45;

            // Green marks an order the inventory can cover, orange one it cannot, using the result
            // of CanFullfill.
            if (canFullfill)
            {
                Utilities.Colorize.Tint(marker, 0x02E4A0u, 100);
            }
            else
            {
                Utilities.Colorize.Tint(marker, 0xE98800u, 100);
            }

            _mapMarkers.AddChild(marker);
        }

        /// <summary>
        /// True only when every recipe entry's amount is at most the inventory count of that token;
        /// a recipe needing 5 of a token while 3 are held returns false. A null recipe is false, an
        /// empty recipe true.
        /// </summary>
        private bool CanFullfill(IOrder order)
        {
            if (order.Recipe == null)
                return false;

            foreach (ITokenTableEntry token in order.Recipe)
            {
                if (token.Amount > _inventory.Inventory.GetToken(token.Token.Id))
                {
                    return false;
                }
            }

            return true;
        }

        #region IFastAccess implementation
		/// <summary>
		/// Name-to-token table for the 24 fields, built lazily on first use; the Synchronized
		/// attribute on a static method locks on the type, so concurrent first calls build it once.
		/// </summary>
		private static Dictionary<FastTokenKey, int> __FastAccessMap;
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected new static int GetTruckOrderMenuFastToken(FastTokenKey fastTokenKey, int level)
		{
            if (__FastAccessMap == null)
			__FastAccessMap = new Dictionary<FastTokenKey, int>(24)
			{
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Orders.Truck.TruckOrderMenu", "_buildingRef")] = 1,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Orders.Truck.TruckOrderMenu", "_inventory")] = 2,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Orders.Truck.TruckOrderMenu", "_invCmpt")] = 3,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Orders.Truck.TruckOrderMenu", "_blocker")] = 4,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Orders.Truck.TruckOrderMenu", "_window")] = 5,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Orders.Truck.TruckOrderMenu", "_orders")] = 6,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Orders.Truck.TruckOrderMenu", "_ordersContainer")] = 7,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Orders.Truck.TruckOrderMenu", "_highlightedOrderContainer")] = 8,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Orders.Truck.TruckOrderMenu", "_map")] = 9,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Orders.Truck.TruckOrderMenu", "_mapMarkers")] = 10,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Orders.Truck.TruckOrderMenu", "_orderSpeedUp")] = 11,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Orders.Truck.TruckOrderMenu", "_selected")] = 12,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Orders.Truck.TruckOrderMenu", "_availableTxt")] = 13,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Orders.Truck.TruckOrderMenu", "_detailWindow")] = 14,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Orders.Truck.TruckOrderMenu", "_bgRight")] = 15,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Orders.Truck.TruckOrderMenu", "_rightPanelAnim")] = 16,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Orders.Truck.TruckOrderMenu", "_rightPanelCooldownAnim")] = 17,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Orders.Truck.TruckOrderMenu", "_rightPanelBgAnim")] = 18,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Orders.Truck.TruckOrderMenu", "_confirmCancelPopupBlocker")] = 19,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Orders.Truck.TruckOrderMenu", "_confirmCancelPopup")] = 20,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Orders.Truck.TruckOrderMenu", "_confirmCancelPopupButton")] = 21,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Orders.Truck.TruckOrderMenu", "_showConfirmOrderAnim")] = 22,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Orders.Truck.TruckOrderMenu", "_cooldownWindow")] = 23,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Orders.Truck.TruckOrderMenu", "_building")] = 24,
			};

			int token;
			// Names not in the table go to the base class with level + 1; names found carry the
			// level in bits 24 and up, so _window at level 2 becomes 5 | 2 << 24 = 33554437.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out token)) token = MenuBase.GetFastTokenAtLevel(fastTokenKey, level + 1);
            else token |= level << 24;
            return token;
		}
		/// <summary>
		/// A non-zero level is passed down the class chain with one less level; at level 0 the
		/// token selects the field, and the casts throw if the value has the wrong type.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0) { SetFastValueAtLevel(token, level - 1, value); return; }
			switch (token)
			{
				// _building is a read-only property over the weak reference, so setting it by
				// token is accepted and ignored.
				case 24: /* _building */
					break;
				case   1: /* _buildingRef */
					_buildingRef = (WeakRef<Game.Components.Gameplay.Buildings.Orders.AtomicComponent>)value; break;
				case   2: /* _inventory */
					_inventory = (InventoryBridge)value; break;
				case   3: /* _invCmpt */
					_invCmpt = (InventoryComponent)value; break;
				case   4: /* _blocker */
					_blocker = (Sprite)value; break;
				case   5: /* _window */
					_window = (TopBarWindow)value; break;
				case   6: /* _orders */
					_orders = (List<TruckOrder>)value; break;
				case   7: /* _ordersContainer */
					_ordersContainer = (ContainerControl)value; break;
				case   8: /* _highlightedOrderContainer */
					_highlightedOrderContainer = (ContainerControl)value; break;
				case   9: /* _map */
					_map = (RectangleSprite)value; break;
				case  10: /* _mapMarkers */
					_mapMarkers = (ContainerControl)value; break;
				case  11: /* _orderSpeedUp */
					_orderSpeedUp = (TruckOrderSpeedUp)value; break;
				case  12: /* _selected */
					_selected = (int)value; break;
				case  13: /* _availableTxt */
					_availableTxt = (TextBase)value; break;
				case  14: /* _detailWindow */
					_detailWindow = (GarageDetailWIndow)value; break;
				case  15: /* _bgRight */
					_bgRight = (NineSliceSprite)value; break;
				case  16: /* _rightPanelAnim */
					_rightPanelAnim = (Tween)value; break;
				case  17: /* _rightPanelCooldownAnim */
					_rightPanelCooldownAnim = (Tween)value; break;
				case  18: /* _rightPanelBgAnim */
					_rightPanelBgAnim = (Tween)value; break;
				case  19: /* _confirmCancelPopupBlocker */
					_confirmCancelPopupBlocker = (Sprite)value; break;
				case  20: /* _confirmCancelPopup */
					_confirmCancelPopup = (TopBarWindow)value; break;
				case  21: /* _confirmCancelPopupButton */
					_confirmCancelPopupButton = (FancyButton)value; break;
				case  22: /* _showConfirmOrderAnim */
					_showConfirmOrderAnim = (Tween)value; break;
				case  23: /* _cooldownWindow */
					_cooldownWindow = (GarageCooldownWindow)value; break;
				// Tokens not in the table throw instead of being silently dropped.
				default:
					throw new FastAccessException(token);
			}
		}
		/// <summary>
		/// Reads mirror SetFastValue with the same tokens and level handling.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level)
		{
			object obj;
			if (level != 0) { obj = GetFastValueAtLevel(token, level - 1); return obj; }
			switch (token)
			{
				case   1: /* _buildingRef */
					obj = _buildingRef; break;
				case   2: /* _inventory */
					obj = _inventory; break;
				case   3: /* _invCmpt */
					obj = _invCmpt; break;
				case   4: /* _blocker */
					obj = _blocker; break;
				case   5: /* _window */
					obj = _window; break;
				case   6: /* _orders */
					obj = _orders; break;
				case   7: /* _ordersContainer */
					obj = _ordersContainer; break;
				case   8: /* _highlightedOrderContainer */
					obj = _highlightedOrderContainer; break;
				case   9: /* _map */
					obj = _map; break;
				case  10: /* _mapMarkers */
					obj = _mapMarkers; break;
				case  11: /* _orderSpeedUp */
					obj = _orderSpeedUp; break;
				case  12: /* _selected */
					obj = _selected; break;
				case  13: /* _availableTxt */
					obj = _availableTxt; break;
				case  14: /* _detailWindow */
					obj = _detailWindow; break;
				case  15: /* _bgRight */
					obj = _bgRight; break;
				case  16: /* _rightPanelAnim */
					obj = _rightPanelAnim; break;
				case  17: /* _rightPanelCooldownAnim */
					obj = _rightPanelCooldownAnim; break;
				case  18: /* _rightPanelBgAnim */
					obj = _rightPanelBgAnim; break;
				case  19: /* _confirmCancelPopupBlocker */
					obj = _confirmCancelPopupBlocker; break;
				case  20: /* _confirmCancelPopup */
					obj = _confirmCancelPopup; break;
				case  21: /* _confirmCancelPopupButton */
					obj = _confirmCancelPopupButton; break;
				case  22: /* _showConfirmOrderAnim */
					obj = _showConfirmOrderAnim; break;
				case  23: /* _cooldownWindow */
					obj = _cooldownWindow; break;
				// Reads through the weak reference, so this returns null once the building is
				// collected.
				case  24: /* _building */
					obj = _building; break;
				default:
					throw new FastAccessException(token);
			}
			return obj;
		}
		#endregion
	}
}
