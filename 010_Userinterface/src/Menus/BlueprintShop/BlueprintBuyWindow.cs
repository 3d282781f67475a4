/*
 * Shows a dimmed confirmation window for buying one car blueprint from a car shop, with a normal
 * layout and an event layout chosen by whether the blueprint belongs to the active racing event's
 * car. The owner constructs it with menu interactions and calls SetShopComponent to subscribe to
 * shop refresh and update events. Being added to the stage builds the controls in Init, and being
 * removed unsubscribes in Destroy. SetContent rebuilds the labels, stock, cost and blueprint
 * progress from the shop item, player progression and inventory, and on a refresh can open a
 * rank-up popup whose close result leads to an unlock popup or the car center. Buy taps are
 * counted against the stock and start an async purchase, or open a missing-resources popup when
 * the currency is short, while a name table maps fields to integer tokens for reading and writing
 * them by number.
 */
using UI = Ixtarex.Engine.UI;
using EngineControls = Ixtarex.Engine.UI.Controls;
using Flash = Ixtarex.Engine.UI.Flash;
using Flash2 = Ixtarex.Engine.UI.Flash;
using Flash3 = Ixtarex.Engine.UI.Flash;
using FlashText = Ixtarex.Engine.UI.Flash.Text;
using FlashText2 = Ixtarex.Engine.UI.Flash.Text;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Utilities = UserInterface.Utilities;
using Events = UserInterface.Bridges;
using Controls = UserInterface.Controls;
using Controls2 = UserInterface.Controls;
using Controls3 = UserInterface.Controls;
using Controls4 = UserInterface.Controls;
using Menus = UserInterface.Menus;
using Widgets = UserInterface.Widgets;
using Tracker = Game.Components.Utils.HUDTrackerComponent;
using TokenTable = Game.Utils.TokenTables;
using CarShop = Game.Components.Gameplay.Buildings.ShopComponent;
using Ixtarex.Util;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Game.Components.PlayerProfile;
using Ixtarex.Engine.UI.Controls;
using Game.Data.Cars;
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using Game.Utils;
using UserInterface.Components.Generic;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Widgets.FlatGrey;
using UserInterface.Popups.BlueprintPopup;
using UserInterface.Popups;
using UserInterface.Assets;
using UserInterface.Managers;
using UserInterface.Popups.CarUpgrade;
using UserInterface.Utilities;
using Game.Tutorial;
using UserInterface.Menus.HUD;
using UserInterface.Popups.CarUnlock;
using UserInterface.Menus.CarCenter;

namespace UserInterface.Menus.BlueprintShop
{
    /// <summary>
    /// Holds the blocker, the window and all its parts. The controls that SetContent touches exist
    /// only after Init has run on stage add.
    /// </summary>
    public class BlueprintBuyWindow : EngineControls.ContainerControl, Ixtarex.Aspects.IFastAccess
    {
#pragma warning disable 0169
        #region Fields
        /// <summary>
        /// Looked up from the event manager client on every read. It is null when there is no
        /// client or when the active event is not a racing event.
        /// </summary>
        private RacingEventComponent _currentEvent
        {
            get { return EventManagerComponent.SafeLoader.Client?.ActiveEvent as RacingEventComponent; }
        }

        /// <summary>
        /// Progression entry for the active event's car, fetched again on each read. SetContent
        /// compares its blueprint token with the shown item to pick the event layout.
        /// </summary>
        private PlayerProgressionComponent.ICarInfo _eventCarInfo
        {
            get { return Game.GameDll.World.GetPlayerProgression().GetCarInfo(_currentEvent?.Event.CarIdReal); }
        }
        private TopBarWindow _window;
        private UI.Sprites.RectangleSprite _blocker;
        private BigBlueprint _blueprint;
        private EngineControls.ContainerControl _middleContainer;
        private Controls4.TextBase _confirmationlabel;
        private Controls2.TextBase _quantitylabel;
        private Controls3.TextBase _maxedOutLabel;
        private Controls4.TextBase _soldOutLabel;
        private Widgets.LabeledProgressBar _bluePrintProgression;
        private Controls2.TextBase _stockValue;

        private EngineControls.ContainerControl _footer;
        private Widgets.FancyButton _buyButton;
        private FlashText2.Textfield _buyLabel;
        private Widgets.TextWithIcon _payAmount;

        private EngineControls.ContainerControl _timeBox;
        private Controls2.BitmapBase _timeIco;
        private Controls2.TextBase _timeLabel;

        /// <summary>
        /// Shop item currently shown. It is stored even when SetContent returns early while hidden,
        /// so the refresh and update handlers can still match on its Index.
        /// </summary>
        private CarShop.IItem _data;

        /// <summary>
        /// Captured by SetContent. OnCurrentPopupClose later uses it to pay for the rank up, or to
        /// open the car center on this car.
        /// </summary>
        private PlayerProgressionComponent.ICarInfo _currentCarInfo;
        private CarShop _shopComponent;

        /// <summary>
        /// Blueprints owned and blueprints needed for the next rank, as computed by the last
        /// SetContent.
        /// </summary>
        private int _currentCarBlueprintAmount = 0;
        private int _blueprintNeeded = 0;

        /// <summary>
        /// Height of the footer strip. It is also subtracted from the content height to size the
        /// event background mask and to place the progress bar above the footer.
        /// </summary>
        private const float _footerHeight = 140f;

        /// <summary>
        /// Stock seen when content was last set without refresh, paired with the taps counted
        /// since. Refreshes keep both, so a changing shop amount does not reset the count.
        /// </summary>
        private int _initialStock = 0;
        private int _amountBought = 0;
        private const float _middleContainerWidth = 565f;
        private const float _middleContainerHeight = 325f;

        private Events.MenuInteractions _interactions;

        //Event variables
        private bool _isEventBlueprint = false;
        /// <summary>
        /// Event-layout controls. They are shown instead of the normal middle panel when the item's
        /// blueprint matches the event car.
        /// </summary>
        private UI.Sprites.ImageSprite _eventBlueprintBackground;
        private Controls2.TextBase _eventQuantitylabel;
        private Controls3.TextBase _eventMaxedOutLabel;
        private EngineControls.ContainerControl _eventMiddleContainer;
        private Menus.EventMenu.Timer _eventTimer;
        private Controls2.TextBase _eventConfirmationlabel;
        #endregion
#pragma warning restore 0169

        /// <summary>
        /// Only stores the interactions and hooks the stage events. The controls are built later in
        /// Init, when the window is added to the stage.
        /// </summary>
        public BlueprintBuyWindow(Events.MenuInteractions interactions) 
        { 
            _interactions = interactions;
            base.AddedToStage += new EventHandler(OnAddedToStage);
            base.RemovedFromStage += Destroy;
        }

        private ContainerControl _container;

        /// <summary>
        /// Undoes the subscriptions made by SetShopComponent and Init, and clears the buy button
        /// registered in CreateFooter, so shop events no longer reach a window that has left the
        /// stage. It dereferences _shopComponent and _blocker, so SetShopComponent must have been
        /// called and Init must have run.
        /// </summary>
        void Destroy(object sender, EventArgs e)
        {
            _shopComponent.OnItemsRefreshed -= OnItemRefreshed;
            _shopComponent.OnItemUpdated -= OnUpdate;
            _blocker.TouchTap -= OnBlocker;
            _interactions.ClearRegisteredControl(MenusTypes.BUY_BLUEPRINT);
        }

        /// <summary>
        /// A tap on the dimmed area outside the window hides the window. Unlike OnClose, it sends
        /// no tracker event and no state change.
        /// </summary>
        private void OnBlocker(object sender, Flash.Display.TouchEventArgs touchEvent)
        {
            Visible = false;
        }

        /// <summary>
        /// On a full shop refresh, looks up the item with the same Index in the new list and
        /// redraws it as a refresh, which keeps the purchase counters.
        /// </summary>
        private void OnItemRefreshed()
        {
            if (_data != null)
            {
                SetContent(_shopComponent.Items.Where(e => e.Index == _data.Index).FirstOrDefault(), false, true);
            }
        }

        /// <summary>
        /// Redraws only when the updated item has the same Index as the shown one. Passing
        /// fromRefresh true keeps _initialStock and _amountBought.
        /// </summary>
        private void OnUpdate(CarShop.IItem item)
        {
            if(_data != null && item != null)
            {
                if(item.Index == _data.Index)
                {
                    SetContent(item, false, true);
                }
            }
        }

        /// <summary>
        /// Must be called before the shop raises any events. Each call adds both handlers again.
        /// </summary>
        public void SetShopComponent(CarShop shopComponent)
        {
            _shopComponent = shopComponent;
            _shopComponent.OnItemsRefreshed += OnItemRefreshed;
            _shopComponent.OnItemUpdated += OnUpdate;
        }

        /// <summary>
        /// Builds the whole control tree each time the window is added to the stage.
        /// </summary>
        private void OnAddedToStage(object sender, EventArgs e)
        {
            Init();
        }

        /// <summary>
        /// Redraws the window for an item. With fromRefresh false it starts a new purchase session:
        /// it takes a stock snapshot, zeroes the tap count and re-enables the button. isMaxedOut
        /// swaps the requirement text for the maxed-out label.
        /// </summary>
        public void SetContent(CarShop.IItem data, bool isMaxedOut, bool fromRefresh = false)
        {
            _data = data;

            // A hidden window stores the item but draws nothing, so callers make the window
            // visible before calling.
            if (!Visible)
                return;

            if(!fromRefresh)
            {
                _initialStock = data.Amount;
                _amountBought = 0;
                // The button is enabled again here because OnPurchaseClick disables it once the
                // taps reach the stock.
                _buyButton.interactable = true;
            }
            

            // Uses the event layout when the blueprint token ID of the active event's car equals
            // this item's token ID.
            _isEventBlueprint = _eventCarInfo != null && _eventCarInfo?.Data.BlueprintToken.ID == _data.Token?.ID;

            // Resets every label to its default so that the state switch and the maxed-out check
            // below turn the right ones back on.
            _quantitylabel.Visible = false;
            _maxedOutLabel.Visible = false;
            _soldOutLabel.Visible = false;
            _stockValue.Visible = true;
            _buyButton.Visible = true;

            // The two middle panels are exclusive. The stock text is hidden in the event layout.
            _eventBlueprintBackground.Visible = _isEventBlueprint;
            _eventMiddleContainer.Visible = _isEventBlueprint;
            _middleContainer.Visible = !_isEventBlueprint;
            _stockValue.Visible = !_isEventBlueprint;

            if (_isEventBlueprint)
            {
                // The event layout places the container 40 below the top bar instead of directly
                // under it, as Init does, and starts the event timer for the current event.
                var viewPortForEvent = LocalViewport;
                _container.Y = viewPortForEvent.Y + HUD.HUD.topBarHeight + 40;
                _eventTimer.Start(_currentEvent);
            }

            _blueprint.SetContent(data.Token);
            // The stock text is built from the item's amount; for example, an Amount of 3 passes 3
            // into the STOCK string.
            _stockValue.Text = "menu.STOCK".LocString(_data.Amount);

            // The button shows only the first cost entry. With a null or empty cost table, the
            // button keeps its previous icon and amount.
            if( _data.CostTable != null && _data.CostTable.Count != 0)
            {
                _payAmount.SetIcon(_data.CostTable[0].Token.ProductionWheelIcon);
                _payAmount.SetText(_data.CostTable[0].Amount.ToString(), 2000f);
            }

            // button
            switch (_data.State)
            {
                // Sold out hides the stock text and the buy button, and shows the sold-out and
                // requirement labels. Empty shows only the requirement label. Any other state
                // keeps the reset values, so the requirement text stays hidden.
                case CarShop.EItemState.SoldOut:
                    _stockValue.Visible = false;
                    _buyButton.Visible = false;
                    _quantitylabel.Visible = true;
                    _soldOutLabel.Visible = true;
                    break;
                case CarShop.EItemState.Empty:
                    _quantitylabel.Visible = true;
                    break;
            }

            // Finds the car whose blueprint token ID matches the item, then that car's progression
            // entry, then how many of its blueprints the inventory holds. At each step the first
            // match is used.
            var progression = Game.GameDll.World.GetPlayerProgression();
            var car = Cars.Table.Where(c => c.BlueprintToken != null).Where(c => c.BlueprintToken.ID == _data.Token.ID).FirstOrDefault();
            var carInfo = progression.CarInfos.Where(cp => cp.Data.Id == car.Id).FirstOrDefault();
            var blueprintAmount = Game.GameDll.World.GetInventoryProfile().GetToken(car.BlueprintToken.ID);

            _currentCarInfo = carInfo;
            _currentCarBlueprintAmount = blueprintAmount;
            // Stays 0 when the car has no next-rank cost. blueprintRemaining is then zero or
            // negative, so the hint branch below runs.
            _blueprintNeeded = 0;
            
            if(carInfo.NextRankCostTable.Count > 0)
            {
                _blueprintNeeded = carInfo.NextRankCostTable[0].Amount;
            }

            // The rank-up popup opens only on a refresh, only when owned blueprints exactly equal
            // the next-rank cost, and only when the current popup is not already a rank-up popup.
            // It opens in Rank mode with redirect set. For example, needing 10 and owning 10 after
            // a purchase opens it, while owning 11 does not.
            if (fromRefresh && _currentCarBlueprintAmount == _blueprintNeeded && (Stage.GetRoot().PopupManager.CurrentPopup == null || (Stage.GetRoot().PopupManager.CurrentPopup != null && !(Stage.GetRoot().PopupManager.CurrentPopup is UserInterface.Popups.CarUpgrade.CarRankOrTierUpPopup))))
            {
                var carUpArgs = new CarUpArgs();
                carUpArgs.CarInfo = _currentCarInfo;
                carUpArgs.Mode = CarRankOrTierUpPopup.CarUpMode.Rank;
                carUpArgs.MenuInteractions = _interactions;
                carUpArgs.IsRedirect = true;

                Stage.GetRoot().PopupManager.ShowPopup(new PopupData(typeof(CarRankOrTierUpPopup), carUpArgs));
                // Reports the rank-up popup as shown; OnCurrentPopupClose reports it hidden again.
                _interactions?.StateChanged(MenusTypes.CAR_RANK_OR_TIERUP, Events.MenuInteractions.MenuStates.Shown);
                
                // Removing the handler before adding it keeps a single close handler, even when
                // this branch runs more than once.
                Stage.GetRoot().PopupManager.CurrentPopupClose -= OnCurrentPopupClose;
                Stage.GetRoot().PopupManager.CurrentPopupClose += OnCurrentPopupClose;
            }
            
            // For example, needing 10 and owning 3 leaves 7, which is above 5 and picks an ABOVE_5
            // string, while owning 6 leaves 4 and picks BELOW_5. The UNLOCK variants are used
            // while the car is still locked.
            int blueprintRemaining = _blueprintNeeded - _currentCarBlueprintAmount;


            if (blueprintRemaining > 0)
            {
                if(carInfo.IsUnlocked)
                {
                    if (blueprintRemaining > 5)
                    {
                        SetQuantityLabel("menu.BLUEPRINT_REQUIRED_ABOVE_5".LocString(blueprintRemaining));
                    }
                    else
                    {
                        SetQuantityLabel("menu.BLUEPRINT_REQUIRED_BELOW_5".LocString(blueprintRemaining));
                    }
                }
                else
                {
                    if (blueprintRemaining > 5)
                    {
                        SetQuantityLabel("menu.BLUEPRINT_REQUIRED_ABOVE_5_UNLOCK".LocString(blueprintRemaining));
                    }
                    else
                    {
                        SetQuantityLabel("menu.BLUEPRINT_REQUIRED_BELOW_5_UNLOCK".LocString(blueprintRemaining));
                    }
                }
                

            }
            else
            {
                // When nothing remains, or the count is negative, the hint shows the car's
                // localized short name in upper case and says the car can be unlocked or ranked
                // up.
                if (!carInfo.IsUnlocked)
                {
                    SetQuantityLabel("menu.BLUEPRINT_HINT_CAN_UNLOCK".LocString(car.ShortName.LocString().ToLocalUpper()));
                }
                else
                {
                    SetQuantityLabel("menu.BLUEPRINT_HINT_CAN_RANK_UP".LocString(car.ShortName.LocString().ToLocalUpper()));
                }

            }

            // Applied after the text is set, so in the normal layout the maxed-out label replaces
            // the requirement label. The event layout's label is not touched.
            if(isMaxedOut)
            {
                _quantitylabel.Visible = false;
                _maxedOutLabel.Visible = true;
            }

            // The bar shows owned against needed, for example 3 of 10. When needed is 0, the
            // maximum is 0.
            _bluePrintProgression.MaxValue = _blueprintNeeded;

            _bluePrintProgression.CurrentValue = blueprintAmount;
        }

        /// <summary>
        /// Writes the same HTML text into both layouts, so whichever middle panel is visible shows
        /// it.
        /// </summary>
        private void SetQuantityLabel(string text)
        {
            _quantitylabel.HtmlText = text;
            _eventQuantitylabel.HtmlText = text;
        }

        /// <summary>
        /// Counts taps against the stock snapshot before the async purchase starts. With a stock of
        /// 3, the first three taps go through; the fourth disables the button and does nothing
        /// else. OnPurchase gives the tap back when the player lacks the currency.
        /// </summary>
        private void OnPurchaseClick(object sender, Flash.Display.TouchEventArgs touchEvent)
        {
            if (_amountBought < _initialStock)
            {
                _amountBought++;
            }
            else
            {
                _buyButton.interactable = false;
                return;
            }

            // The task is not awaited, so the tap handler returns at once while the purchase runs.
            MoreAsync.FireAndForgetTask(OnPurchase());
        }

        /// <summary>
        /// Checks the player's balance of the first cost token. If the balance is short, it rolls
        /// back the counted tap and opens the missing-resources popup, flagged as an event offer
        /// when the blueprint's car is the active racing event's car. Otherwise it awaits the shop
        /// purchase and then sends a tracker event.
        /// </summary>
        async Task OnPurchase()
        {
            int playerToken = Game.GameDll.World.GetInventoryProfile().GetToken(_data.CostTable[0].Token.Id);
            if (playerToken < _data.CostTable[0].Amount)
            {
                _amountBought--;

                bool isEventOffer = false;
                // Each missing link leaves isEventOffer false: no car with this blueprint, no
                // event manager client, or an active event that is not a racing event.
                var car = Cars.Table.Where(c => c.BlueprintToken != null && c.BlueprintToken.Id == _data.Token.Id).FirstOrDefault();
                if(car != null)
                {
                    var eventManager = EventManagerComponent.SafeLoader.Client;
                    
                    if(eventManager != null)
                    {
                        var currentEvent = eventManager.ActiveEvent as RacingEventComponent;

                        if(currentEvent != null)
                        {
                            if(car.Id == currentEvent.Event.CarIdReal)
                            {
                                isEventOffer = true;
                            }
                        }
                    }
                }

                // The popup arguments carry the event flag and the cost token the player lacks.
                var popupData = new PopupData(typeof(DustFinderPopup), new DustFinderPopupArgs());
                (popupData.Data as DustFinderPopupArgs).IsEvent = isEventOffer;
                (popupData.Data as DustFinderPopupArgs).TokenCost = _data.CostTable[0].Token;
                Stage.GetRoot().PopupManager.ShowPopup(popupData);

                HUDTrackerUtils.Tracker?.CustomEvent("BlueprintShopMenu", "OnMissingRessourcesOpen", Tracker.MenuEventType.menu_action, 0);
                return;
            }

            await _shopComponent.PurchaseItem(_data);
            HUDTrackerUtils.Tracker?.CustomEvent("BlueprintShopMenu", "OnBuyItem", Tracker.MenuEventType.menu_action, 0);
        }

        /// <summary>
        /// Handles only the close of the rank-up popup, then unsubscribes so later popups are
        /// ignored. A plain close does nothing more. An unlock choice pays the rank-up cost, clears
        /// the menus above the HUD and shows the car unlock popup. Any other choice clears the
        /// menus above the HUD and opens the car center on this car.
        /// </summary>
        private void OnCurrentPopupClose(UserInterface.Popups.PopupEventArgs e)
        {
            if(e.type == typeof(CarRankOrTierUpPopup))
            {
                var rootManager = this.Stage.GetRoot();
                rootManager.PopupManager.CurrentPopupClose -= OnCurrentPopupClose;

                _interactions?.StateChanged(MenusTypes.CAR_RANK_OR_TIERUP, Events.MenuInteractions.MenuStates.Hidden);

                // Expects the close data of this popup type to be CarUpClosingArgs.
                var closeParams = (e.data as CarUpClosingArgs);
                if(closeParams.WasClose)
                {
                    return;
                }
                else
                {
                    if(closeParams.IsUnlock)
                    {
                        var progression = Game.GameDll.World.GetPlayerProgression();
                        // Payment comes before the menus are popped, and it uses the car captured
                        // by the SetContent call that opened the popup.
                        progression.PayForCarRankUp(_currentCarInfo);

                        rootManager.MenuStack.PopAllAbove(typeof(HUD.HUD));
                        var carData =  new PopupCarUnlockData();
                        carData.carData = _currentCarInfo.Data;
                        carData.Interactions = _interactions;

                        rootManager.PopupManager.ShowPopup(new PopupData(typeof(CarUnlockPopup), carData));
                    }
                    else
                    {
                        var menuStack = this.Stage.GetRoot().MenuStack;
                        menuStack.PopAllAbove(typeof(HUD.HUD));

                        var carCenterArgs = new CarCenterArgs();
                        carCenterArgs.CarID = _currentCarInfo.Data.Id;
                        menuStack.Push(typeof(CarCenterV2), carCenterArgs);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Builds the control tree in drawing order: blocker, container, window, masked event
        /// background, progress bar, both middle panels, footer, blueprint and labels. The progress
        /// bar must exist before CreateEventMidContainer, which reads its Y. That method also reads
        /// _middleContainer, so CreateMidContainer runs first.
        /// </summary>
        private void Init( )
        {
            // blocker
            Flash.Geom.Rectangle viewport = LocalViewport;

            // A black rectangle over the whole viewport at half alpha dims the screen behind the
            // window and catches taps outside it.
            _blocker = new UI.Sprites.RectangleSprite(viewport, Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black, 1, -1, -1);
            _blocker.Alpha = 0.5f;
            _blocker.TouchTap += OnBlocker;

            AddChild(_blocker);

            _container = new ContainerControl();
            // The container covers the viewport below the top bar, so its height is the viewport
            // height minus topBarHeight.
            _container.AnchorBounds = new Flash.Geom.Rectangle(0, 0, viewport.Width, viewport.Height - HUD.HUD.topBarHeight);
            _container.X = viewport.X;
            _container.Y = viewport.Y + HUD.HUD.topBarHeight;
            _container.MouseEnabled = false;
            base.AddChild(_container);

            _window = new TopBarWindow(960f, _middleContainerWidth, "menu.BUY_CONFIRMATION".LocString(), TopBarWindow.Style.LargeMenu, 0, false);
            _window.AnchorReference = UI.Layout.AnchorReference.Viewport;
            _window.HAnchor = UI.Layout.HorizontalAnchor.CENTER;
            _window.VAnchor = UI.Layout.VerticalAnchor.CENTER;
            _window.closeButton.TouchTap += OnClose;
            _container.AddChild(_window);

            //Background for Event Blueprint
            _eventBlueprintBackground = new UI.Sprites.ImageSprite($"Menus/assets/png/{common.bg_specialevent_popup_medium}");
            _eventBlueprintBackground.X = -10f;

            //mask
            UI.Sprites.ImageSprite mask = new UI.Sprites.ImageSprite($"Menus/assets/png/{common.square_empty}");
            // The mask covers the content area down to the footer, that is, the content height
            // minus 140. This clips the event background above the footer.
            mask.Width = _window.content.AnchorBounds.Width;
            mask.Height = _window.content.AnchorBounds.Height - _footerHeight;
            _eventBlueprintBackground.Mask = mask;

            _window.content.AddChild(_eventBlueprintBackground);
            _window.content.AddChild(mask);

            int colour = 0xFFFFFF;
            _bluePrintProgression = new Widgets.LabeledProgressBar( $"Menus/assets/png/{common.progression_bar_blueprin_bg}",  $"Menus/assets/png/{common.progression_bar_blueprint}",
                new Flash.Geom.Rectangle(0, 0, 415, 80), 
                new Flash.Geom.Rectangle(0, 0, 386, 46),
                new Flash.Geom.Borders(15, 27, 15, 27), new Flash.Geom.Borders(0, 15, 0, 15), true, 40, "rajdhani_semibold", Convert.ToUInt32(colour), false);

            _bluePrintProgression.Name = "_bluePrintProgression";
            // Centers the bar on a point 282.5 from the right edge, which is the middle of the
            // 565-wide panel placed flush right. Its bottom sits 10 above the footer.
            _bluePrintProgression.X = _window.content.AnchorBounds.Width - 282.5f - _bluePrintProgression.Width * 0.5f;
            _bluePrintProgression.Y = _window.content.AnchorBounds.Height - _footerHeight - _bluePrintProgression.Height - 10f;
            // Initial value only; SetContent replaces both MaxValue and CurrentValue.
            _bluePrintProgression.CurrentValue = 0.5f;
            _window.content.AddChild(_bluePrintProgression);
            _bluePrintProgression.Fill.X = 15;
            _bluePrintProgression.Fill.Y = 17;

            _bluePrintProgression.IsTextValueRounded = true;
            _bluePrintProgression.AddIcon($"Menus/assets/png/{common.icon_blueprint}", 10);
            _bluePrintProgression.SetIconColor(0xFFFFFF);
            
            CreateMidContainer();
            CreateEventMidContainer();
            CreateFooter();

            _blueprint = new BigBlueprint();
            _blueprint.Height = 380;
            // Copies the vertical scale produced by the 380 height onto the horizontal scale,
            // which keeps the blueprint's proportions.
            _blueprint.ScaleX = _blueprint.ScaleY;
            _blueprint.X = 30;
            _blueprint.Y = 20;
            // Shows the first car in the table until SetContent passes the real blueprint token.
            _blueprint.SetContent(Game.Data.Cars.Cars.Table.ElementAt(0));
            _window.content.AddChild(_blueprint);

            _soldOutLabel = new Controls4.TextBase();
            _soldOutLabel.Width = 326;
            _soldOutLabel.Height = 40;
            _soldOutLabel.FontSize = 40;
            _soldOutLabel.FontName = "rajdhani_semibold";
            _soldOutLabel.TextColor = 0xFC5775;
            _soldOutLabel.Filters = Config.TextColors.LightRedShadow;
            _soldOutLabel.StyleSheet = Config.TextColors.GetBlueprintQuantityStyleSheet(35, false);
            _soldOutLabel.AntiSpillType = FlashText2.AntiSpillType.None;
            _soldOutLabel.Align = FlashText2.TextFormatAlign.CENTER;
            _soldOutLabel.VAlign = FlashText2.TextFormatVAlign.MIDDLE;
            _soldOutLabel.Text = "menu.SOLD_OUT".LocString();
            _soldOutLabel.X = _blueprint.X;
            // Placed below the blueprint, 10 lower than the stock text, which starts right at the
            // blueprint's bottom edge.
            _soldOutLabel.Y = _blueprint.Y + _blueprint.Height + 10;
            _window.content.AddChild(_soldOutLabel);
            _soldOutLabel.Visible = false;

            _stockValue = new Controls2.TextBase();
            _stockValue.Width = 326;
            _stockValue.Height = 40;
            _stockValue.FontSize = 30;
            _stockValue.FontName = "rajdhani_semibold";
            _stockValue.TextColor = 0xFFFFFF;
            _stockValue.AntiSpillType = FlashText2.AntiSpillType.None;
            _stockValue.Multiline = true;
            _stockValue.Align = FlashText2.TextFormatAlign.CENTER;
            _stockValue.VAlign = FlashText2.TextFormatVAlign.MIDDLE;
            // Initial amount only; SetContent replaces it with the item's amount.
            _stockValue.Text = "menu.STOCK".LocString(2);
            _window.content.AddChild(_stockValue);
            _stockValue.X = _blueprint.X;
            _stockValue.Y = _blueprint.Y + _blueprint.Height;
        }

        /// <summary>
        /// Unlike a tap on the blocker, this also tracks the close and reports the confirmation
        /// menu as hidden.
        /// </summary>
        private void OnClose(object sender, Flash.Display.TouchEventArgs touchEvent)
        {
            HUDTrackerUtils.Tracker?.CustomEvent("BlueprintShopMenu", "OnBuyConfirmationClose", Tracker.MenuEventType.menu_action, 0);
            
            Visible = false;
            _interactions.StateChanged(MenusTypes.BUY_BLUEPRINT_CONFIRMATION, Events.MenuInteractions.MenuStates.Hidden);
        }

        /// <summary>
        /// Event-layout panel with the same size and position as the normal middle panel. The
        /// requirement label sits just above the progress bar's Y, a dark band at Y 30 holds the
        /// confirmation text, and a timer loaded from a UI template straddles the band's bottom
        /// edge.
        /// </summary>
        private void CreateEventMidContainer()
        {
            _eventMiddleContainer = new EngineControls.ContainerControl();
            _eventMiddleContainer.AnchorBounds = new Flash.Geom.Rectangle(0, 0, _middleContainerWidth, _middleContainerHeight);
            // Sits flush with the content's right edge, at the content width minus 565.
            _eventMiddleContainer.X = _window.content.AnchorBounds.Width - _eventMiddleContainer.AnchorBounds.Width;
            _eventMiddleContainer.Y = 30;
            _window.content.AddChild(_eventMiddleContainer);

            _eventQuantitylabel = new Controls2.TextBase();
            _eventQuantitylabel.Width = 520;
            _eventQuantitylabel.Height = 85;
            _eventQuantitylabel.FontSize = 30;
            _eventQuantitylabel.FontName = "rajdhani_semibold";
            _eventQuantitylabel.TextColor = 0x0F2844;
            _eventQuantitylabel.StyleSheet = Config.TextColors.GetBlueprintQuantityStyleSheet(35, true);
            _eventQuantitylabel.AntiSpillType = FlashText2.AntiSpillType.None;
            _eventQuantitylabel.Align = FlashText2.TextFormatAlign.CENTER;
            _eventQuantitylabel.VAlign = FlashText2.TextFormatVAlign.MIDDLE;
            _eventQuantitylabel.Text = "menu.BLUEPRINT_REQUIRED_BELOW_5".LocString(4);
            // Centering uses the normal panel's width, which equals this panel's width, so
            // _middleContainer must already exist.
            _eventQuantitylabel.X = _middleContainer.AnchorBounds.Width * 0.5f - _eventQuantitylabel.Width * 0.5f;
            _eventQuantitylabel.Y = _bluePrintProgression.Y - _eventQuantitylabel.Height;
            _eventMiddleContainer.AddChild(_eventQuantitylabel);

            UI.Sprites.RectangleSprite blueRectangle = new UI.Sprites.RectangleSprite(new Flash.Geom.Rectangle(0, 0, _eventMiddleContainer.AnchorBounds.Width, 100), Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black, 1, -1, -1);
            blueRectangle.Alpha = 0.8f;
            blueRectangle.Y = 30;
            _eventMiddleContainer.AddChild(blueRectangle);

            //Create event Timer

            int timerWidth = 415;
            int timerHeight = 60;

            // The timer is loaded from its UI template and its background is resized to 415 by 60.
            _eventTimer = DisplayObject.CreateFromFile("Menus/UITemplates/menu/event_menu/timer.ui") as Menus.EventMenu.Timer;
            _eventTimer.TimerBackground.Width = timerWidth;
            _eventTimer.TimerBackground.Height = timerHeight;
            _eventTimer.X = _middleContainer.AnchorBounds.Width * 0.5f - (timerWidth * 0.5f);
            // The timer is centered on the band's bottom edge: 30 + 100 - 60/2 = 100.
            _eventTimer.Y = blueRectangle.Y + blueRectangle.Height - (timerHeight * 0.5f);
            _eventMiddleContainer.AddChild(_eventTimer);


            _eventConfirmationlabel = new Controls2.TextBase();
            _eventConfirmationlabel.Width = 500;
            // The label fills the band above the timer's upper half: 100 - 60/2 = 70.
            _eventConfirmationlabel.Height = blueRectangle.Height - timerHeight * 0.5f;
            _eventConfirmationlabel.FontSize = 35;
            _eventConfirmationlabel.FontName = "rajdhani_semibold";
            _eventConfirmationlabel.TextColor = 0xFFFFFF;
            _eventConfirmationlabel.AntiSpillType = FlashText2.AntiSpillType.None;
            _eventConfirmationlabel.Align = FlashText2.TextFormatAlign.CENTER;
            _eventConfirmationlabel.VAlign = FlashText2.TextFormatVAlign.MIDDLE;
            _eventConfirmationlabel.Text = "event.PURCHASE_EVENT_BLUEPRINT".LocString();
            _eventConfirmationlabel.X = _eventMiddleContainer.AnchorBounds.Width * 0.5f - (_eventConfirmationlabel.Width * 0.5f - 10);
            _eventConfirmationlabel.Y = blueRectangle.Y;
            _eventMiddleContainer.AddChild(_eventConfirmationlabel);

        }

        /// <summary>
        /// Normal-layout panel. It holds a dark band centered vertically at Y = 325/2 - 125/2 =
        /// 100, which carries the requirement and maxed-out labels, with the purchase question at
        /// the panel's top.
        /// </summary>
        private void CreateMidContainer()
        {
            _middleContainer = new EngineControls.ContainerControl();
            _middleContainer.AnchorBounds = new Flash.Geom.Rectangle(0, 0, _middleContainerWidth, _middleContainerHeight);
            _middleContainer.X = _window.content.AnchorBounds.Width - _middleContainer.AnchorBounds.Width;
            _middleContainer.Y = 30;
            _window.content.AddChild(_middleContainer);

            var container = new UI.Sprites.RectangleSprite(new Flash.Geom.Rectangle(0, 0, _middleContainer.AnchorBounds.Width, 125), Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black, 1, -1, -1);
            container.Alpha = 0.7f;
            container.Y = _middleContainer.AnchorBounds.Height * 0.5f - container.Height * 0.5f;
            _middleContainer.AddChild(container);

            _confirmationlabel = new Controls4.TextBase();
            _confirmationlabel.Width = 326;
            _confirmationlabel.Height = 85;
            _confirmationlabel.FontSize = 30;
            _confirmationlabel.FontName = "rajdhani_semibold";
            _confirmationlabel.TextColor = 0xFFFFFF;
            _confirmationlabel.AntiSpillType = FlashText2.AntiSpillType.None;
            _confirmationlabel.Multiline = true;
            _confirmationlabel.Align = FlashText2.TextFormatAlign.CENTER;
            _confirmationlabel.VAlign = FlashText2.TextFormatVAlign.MIDDLE;
            _confirmationlabel.Text = "menu.WANT_TO_BUY_BLUEPRINT".LocString();
            _confirmationlabel.X = _middleContainer.AnchorBounds.Width * 0.5f - _confirmationlabel.Width * 0.5f;
            _middleContainer.AddChild(_confirmationlabel);

            _quantitylabel = new Controls2.TextBase();
            _quantitylabel.Width = 350; 
            _quantitylabel.Height = 85;
            _quantitylabel.FontSize = 30; 
            _quantitylabel.FontName = "rajdhani_semibold"; 
            _quantitylabel.TextColor = 0xFFFFFF; 
            _quantitylabel.Filters = Config.TextColors.LightBlueShadow;
            _quantitylabel.StyleSheet = Config.TextColors.GetBlueprintQuantityStyleSheet(35, false);
            _quantitylabel.Multiline = true;
            _quantitylabel.AntiSpillType = FlashText2.AntiSpillType.None;
            _quantitylabel.Align = FlashText2.TextFormatAlign.CENTER;
            _quantitylabel.VAlign = FlashText2.TextFormatVAlign.MIDDLE;
            _quantitylabel.Text = "menu.BLUEPRINT_REQUIRED_BELOW_5".LocString(4);
            _quantitylabel.X = _middleContainer.AnchorBounds.Width * 0.5f - _quantitylabel.Width * 0.5f;
            _quantitylabel.Y = container.Y + container.Height * 0.5f - _quantitylabel.Height * 0.5f;
            _middleContainer.AddChild(_quantitylabel);

            _maxedOutLabel = new Controls3.TextBase();
            _maxedOutLabel.Width = 130;
            _maxedOutLabel.Height = 85;
            _maxedOutLabel.FontSize = 40;
            _maxedOutLabel.FontName = "rajdhani_semibold";
            _maxedOutLabel.TextColor = 0xFFF59E;
            _maxedOutLabel.Filters = Config.TextColors.LightYellowShadow;
            _maxedOutLabel.StyleSheet = Config.TextColors.GetBlueprintQuantityStyleSheet(35, false);
            _maxedOutLabel.Multiline = true;
            _maxedOutLabel.AntiSpillType = FlashText2.AntiSpillType.None;
            _maxedOutLabel.Align = FlashText2.TextFormatAlign.CENTER;
            _maxedOutLabel.VAlign = FlashText2.TextFormatVAlign.MIDDLE;
            _maxedOutLabel.Text = "menu.MAXED_OUT".LocString();
            _maxedOutLabel.X = _middleContainer.AnchorBounds.Width * 0.5f - _maxedOutLabel.Width * 0.5f;
            _maxedOutLabel.Y = container.Y + container.Height * 0.5f - _maxedOutLabel.Height * 0.5f;
            _middleContainer.AddChild(_maxedOutLabel);
            _maxedOutLabel.Visible = false;
        }

        /// <summary>
        /// Footer strip along the bottom of the content. The buy button is right-aligned 85 from
        /// the edge and centered vertically, and it is registered with the interactions under
        /// BUY_BLUEPRINT, which Destroy clears.
        /// </summary>
        private void CreateFooter()
        {
            _footer = new EngineControls.ContainerControl();
            _footer.AnchorBounds = new Flash.Geom.Rectangle(0, 0, _window.content.AnchorBounds.Width, _footerHeight);
            // Docked to the content's bottom: Y is the content height minus 140.
            _footer.Y = _window.content.AnchorBounds.Height - _footer.AnchorBounds.Height;
            _window.content.AddChild(_footer);

            var background = new UI.Sprites.RectangleSprite(_footer.AnchorBounds, Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black, 1, -1, -1);
            background.Alpha = 0.5f;
            _footer.AddChild(background);

            // The out parameters fill _payAmount and _buyLabel; SetContent later writes the first
            // cost into _payAmount.
            _buyButton = CreateBuyButton(415, 75, out _payAmount, out _buyLabel, 10, 35, 25);
            _buyButton.X = _footer.AnchorBounds.Width - _buyButton.AnchorBounds.Width - 85;
            _buyButton.Y = _footer.AnchorBounds.Height * 0.5f - _buyButton.AnchorBounds.Height * 0.5f;
            _buyButton.TouchTap += OnPurchaseClick;
            _buyButton.Name = "_buyButton";
            _footer.AddChild(_buyButton);

            _interactions.RegisterControl<Widgets.FancyButton>(MenusTypes.BUY_BLUEPRINT, _buyButton);
        }
        /// <summary>
        /// Builds a green nine-slice button from two sprites, with the tinted copy passed twice.
        /// The amount and the label are laid out around 17 percent of the width. With a width of
        /// 415, payoutWidth is 70.55, so the right-aligned amount is 344.45 wide at X 0 and the
        /// label starts at X 70.55.
        /// </summary>
        private UserInterface.Widgets.FancyButton CreateBuyButton(float width, float height, out Widgets.TextWithIcon payAmount,
            out FlashText2.Textfield refreshLabel, int iconMargins = 10, int fontSize = 35, int currencyIcoMargin = 25)
        {
            UI.Sprites.NineSliceSprite _disabledButtonSprite = new UI.Sprites.NineSliceSprite($"Menus/assets/png/{common.btn_generique_green}", width, height, 0, 26, 0, 26);
            UI.Sprites.NineSliceSprite _normalButtonSprite = new UI.Sprites.NineSliceSprite($"Menus/assets/png/{common.btn_generique_green}", width, height, 0, 26, 0, 26);

            Utilities.Colorize.Tint(_normalButtonSprite, 0u, 20);

            Widgets.FancyButton refreshButton = new Widgets.FancyButton(_disabledButtonSprite.Width, _disabledButtonSprite.Height, _disabledButtonSprite, _normalButtonSprite, _normalButtonSprite);

            float payoutWidth = width * 0.17f;
            payAmount = new Widgets.TextWithIcon(refreshButton.AnchorBounds.Width - payoutWidth, refreshButton.AnchorBounds.Height, "rajdhani_semibold", fontSize,
                $"Menus/assets/png/{UserInterface.Assets.currencies.icon_race}", height - currencyIcoMargin, 5, FlashText.TextFormatAlign.RIGHT, FlashText.TextFormatVAlign.MIDDLE, true);
            payAmount.SetTextColor(0x04161D);
            payAmount.SetText("0", 2000);
            payAmount.X = refreshButton.AnchorBounds.Width - payAmount.AnchorBounds.Width - payoutWidth;
            refreshButton.additionalContent.AddChild(payAmount);

            refreshLabel = new FlashText2.Textfield();
            refreshLabel.Width = refreshButton.AnchorBounds.Width;
            refreshLabel.Height = refreshButton.AnchorBounds.Height;
            refreshLabel.FontSize = 35;
            refreshLabel.FontName = "rajdhani_semibold";
            refreshLabel.TextColor = 0x04161D;
            refreshLabel.AntiSpillType = FlashText2.AntiSpillType.None;
            refreshLabel.Align = FlashText2.TextFormatAlign.LEFT;
            refreshLabel.VAlign = FlashText2.TextFormatVAlign.MIDDLE;
            refreshLabel.Text = "menu.BUY".LocString();
            refreshLabel.X = payoutWidth;
            refreshButton.additionalContent.AddChild(refreshLabel);

            return refreshButton;
        }

        #region Utils

        /// <summary>
        /// Combined with each field name to build the lookup keys.
        /// </summary>
        private const string FastAccessTypeKey = "[UserInterface.dll]UserInterface.Menus.BlueprintShop.BlueprintBuyWindow";

        /// <summary>
        /// The order sets the token numbers: each name's index plus one, so _window is 1 and
        /// _eventCarInfo is 35. SetFastValue and GetFastValue switch on the same numbers, so this
        /// list and both switches must change together.
        /// </summary>
        private static readonly string[] _fastAccessFields =
        {
            "_window", "_blocker", "_blueprint", "_middleContainer", "_confirmationlabel",
            "_quantitylabel", "_maxedOutLabel", "_soldOutLabel", "_bluePrintProgression", "_stockValue",
            "_footer", "_buyButton", "_buyLabel", "_payAmount", "_timeBox",
            "_timeIco", "_timeLabel", "_data", "_currentCarInfo", "_shopComponent",
            "_currentCarBlueprintAmount", "_blueprintNeeded", "_interactions", "_initialStock", "_amountBought",
            "_isEventBlueprint", "_eventBlueprintBackground", "_eventQuantitylabel", "_eventMaxedOutLabel", "_eventMiddleContainer",
            "_eventTimer", "_eventConfirmationlabel", "_container", "_currentEvent", "_eventCarInfo"
        };

        /// <summary>
        /// Built lazily by cuv on its first call and shared by all instances.
        /// </summary>
        private static Dictionary<FastTokenKey, int> _fastAccessMap;

        /// <summary>
        /// A nonzero level forwards to the base class with the level lowered by one. At level 0 the
        /// token picks the field. Tokens 34 and 35 are the computed _currentEvent and
        /// _eventCarInfo, which have no setter, so writes to them are ignored. Unknown tokens
        /// throw.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
            {
                base.SetFastValueAtLevel(token, level - 1, value);
                return;
            }

            switch (token)
            {
                case 1: _window = (TopBarWindow)value; break;
                case 2: _blocker = (UI.Sprites.RectangleSprite)value; break;
                case 3: _blueprint = (BigBlueprint)value; break;
                case 4: _middleContainer = (EngineControls.ContainerControl)value; break;
                case 5: _confirmationlabel = (Controls.TextBase)value; break;
                case 6: _quantitylabel = (Controls.TextBase)value; break;
                case 7: _maxedOutLabel = (Controls.TextBase)value; break;
                case 8: _soldOutLabel = (Controls.TextBase)value; break;
                case 9: _bluePrintProgression = (Widgets.LabeledProgressBar)value; break;
                case 10: _stockValue = (Controls.TextBase)value; break;
                case 11: _footer = (EngineControls.ContainerControl)value; break;
                case 12: _buyButton = (Widgets.FancyButton)value; break;
                case 13: _buyLabel = (FlashText.Textfield)value; break;
                case 14: _payAmount = (Widgets.TextWithIcon)value; break;
                case 15: _timeBox = (EngineControls.ContainerControl)value; break;
                case 16: _timeIco = (Controls.BitmapBase)value; break;
                case 17: _timeLabel = (Controls.TextBase)value; break;
                case 18: _data = (CarShop.IItem)value; break;
                case 19: _currentCarInfo = (PlayerProgressionComponent.ICarInfo)value; break;
                case 20: _shopComponent = (CarShop)value; break;
                case 21: _currentCarBlueprintAmount = (int)value; break;
                case 22: _blueprintNeeded = (int)value; break;
                case 23: _interactions = (Events.MenuInteractions)value; break;
                case 24: _initialStock = (int)value; break;
                case 25: _amountBought = (int)value; break;
                case 26: _isEventBlueprint = (bool)value; break;
                case 27: _eventBlueprintBackground = (UI.Sprites.ImageSprite)value; break;
                case 28: _eventQuantitylabel = (Controls.TextBase)value; break;
                case 29: _eventMaxedOutLabel = (Controls.TextBase)value; break;
                case 30: _eventMiddleContainer = (EngineControls.ContainerControl)value; break;
                case 31: _eventTimer = (Menus.EventMenu.Timer)value; break;
                case 32: _eventConfirmationlabel = (Controls.TextBase)value; break;
                case 33: _container = (EngineControls.ContainerControl)value; break;
                case 34:
                case 35:
                    break;
                default:
                    throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// Routes tokens the same way as SetFastValue. Tokens 34 and 35 evaluate the computed
        /// properties at the time of the read.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0)
            {
                return base.GetFastValueAtLevel(token, level - 1);
            }

            switch (token)
            {
                case 1: return _window;
                case 2: return _blocker;
                case 3: return _blueprint;
                case 4: return _middleContainer;
                case 5: return _confirmationlabel;
                case 6: return _quantitylabel;
                case 7: return _maxedOutLabel;
                case 8: return _soldOutLabel;
                case 9: return _bluePrintProgression;
                case 10: return _stockValue;
                case 11: return _footer;
                case 12: return _buyButton;
                case 13: return _buyLabel;
                case 14: return _payAmount;
                case 15: return _timeBox;
                case 16: return _timeIco;
                case 17: return _timeLabel;
                case 18: return _data;
                case 19: return _currentCarInfo;
                case 20: return _shopComponent;
                case 21: return _currentCarBlueprintAmount;
                case 22: return _blueprintNeeded;
                case 23: return _interactions;
                case 24: return _initialStock;
                case 25: return _amountBought;
                case 26: return _isEventBlueprint;
                case 27: return _eventBlueprintBackground;
                case 28: return _eventQuantitylabel;
                case 29: return _eventMaxedOutLabel;
                case 30: return _eventMiddleContainer;
                case 31: return _eventTimer;
                case 32: return _eventConfirmationlabel;
                case 33: return _container;
                case 34: return _currentEvent;
                case 35: return _eventCarInfo;
                default:
                    throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// Synchronized on a static method locks on the type, so only one thread at a time builds
        /// or reads the map.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int cuv(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            // Fills the map once, numbering from 1 so the tokens match both switches.
            if (_fastAccessMap == null)
            {
                _fastAccessMap = new Dictionary<FastTokenKey, int>(_fastAccessFields.Length);
                for (int i = 0; i < _fastAccessFields.Length; i++)
                {
                    _fastAccessMap[new FastTokenKey(FastAccessTypeKey, _fastAccessFields[i])] = i + 1;
                }
            }

            int token;
            // Names not found in this class go to the base class with the level raised by one.
            if (!_fastAccessMap.TryGetValue(fastTokenKey, out token))
            {
                return ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1);
            }
            // Packs the level into bits 24 and up. For example, _blocker at level 1 gives 2 | (1
            // << 24) = 16777218, so tokens must stay below 2^24.
            return token | (level << 24);
        }

        #endregion
    }
}
