/*
 * Renders one blueprint shop slot. The constructor builds the whole display tree once through
 * Init, and every later SetContent call reuses those children, showing or hiding panels and
 * rewriting text. SetContent first picks a layout from the item's state. It then finds the car
 * whose blueprint token matches the item and compares the blueprints the player owns with that
 * car's first next-rank cost to word the progress label, or to switch to the maxed-out panel. It
 * finishes with SetPrice and, when the item's token matches the active racing event car's
 * blueprint, applies the event styling last. Callers read Data, IsLocked, IsMaxedOut and Index
 * after SetContent.
 */
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay.Buildings;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using Game.Components.PlayerProfile;
using Game.Data.Cars;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using System.Linq;
using UserInterface.Assets;
using Game.Components;
using UserInterface.Components.Generic;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Menus.EventMenu;
using Timer = UserInterface.Menus.EventMenu.Timer;
using Engine = Ixtarex.Engine;
using Geom = Ixtarex.Engine.UI.Flash.Geom;
using gfx = Ixtarex.Engine.UI.Flash.Text;
using static Game.Components.Gameplay.Buildings.ShopComponent;

namespace UserInterface.Menus.BlueprintShop
{
    /// <summary>
    /// A fixed 505x255 slot whose children live for the whole life of the control, so each
    /// SetContent call has to reset any state an earlier call may have changed.
    /// </summary>
    public class BlueprintOffer : ContainerControl, IFastAccess
    {
        /// <summary>
        /// Displays if there is an event this car is relevant to and links to the current event
        /// </summary>
        RacingEventComponent _currentEvent => Game.Components.Gameplay.Buildings.Events.EventManagerComponent.SafeLoader.Client?.ActiveEvent as RacingEventComponent;
        /// <summary>
        /// Re-evaluated on every read, so it follows whatever event is active at that moment. When
        /// no racing event is active, _currentEvent is null and a null car id is passed to
        /// GetCarInfo.
        /// </summary>
        PlayerProgressionComponent.ICarInfo _eventCarInfo => GameExt.GetPlayerProgression(Game.GameDll.World).GetCarInfo(_currentEvent?.Event.CarIdReal);

        /// <summary>
        /// Written only by SetContent and then read for the label stylesheet and for the choice to
        /// call SetEventDisplay.
        /// </summary>
        bool _isEventBlueprint = false;

        /// <summary>
        /// Added to the display list before _bg, so it draws behind the slot background as a glow
        /// frame.
        /// </summary>
        NineSliceSprite _eventHighlightBg;
        BitmapBase _bg;
        /// <summary>
        /// Created in CreateRightContainer and shared as the mask of both _rightContainer and
        /// _lockedContainer.
        /// </summary>
        SkewedMask _bigMask;
        BigBlueprint _blueprint;
        ContainerControl _lockedContainer;
        ContainerControl _lockedLabelContainer;
        TextBase _lockedLabel;
        BitmapBase _lockedIco;
        ContainerControl _rightContainer;
        ContainerControl _stockContainer;
        TextBase _stockAmount;
        ContainerControl _stateSoldOut;
        ContainerControl _stateMaxedOut;
        ContainerControl _stateOnGoing;
        TextBase _maxedOutLabel;
        TextBase _onGoingLabel;
        ContainerControl _priceContainer;
        RectangleSprite _priceContainerBg;
        TextBase _priceValue;
        BitmapBase _priceIco;
        Timer _timer;

        IItem _data;
        public IItem Data { get { return _data; } }
        /// <summary>
        /// Reset to false on each SetContent call and set true only when the matched car has an
        /// empty next-rank cost table.
        /// </summary>
        public bool IsMaxedOut = false;
        /// <summary>
        /// Set by SetLocked and cleared at the start of SetContent, so it reflects only the latest
        /// call.
        /// </summary>
        public bool IsLocked = false;
        /// <summary>
        /// Not assigned anywhere in this class; it stays -1 unless a caller sets it.
        /// </summary>
        public int Index = -1;
        public BlueprintOffer()
        {
            Init();
        }

        public void SetContent(IItem data, int playerLevel)
        {
            _data = data;

            // The control is reused, so the flag from a previous item must be cleared before
            // deciding again.
            IsLocked = false;

            // A null item shows the locked panel and returns before any member of _data is read.
            if (_data == null)
            {
                SetLocked();
                return;
            }

            // Example: the active event's car has blueprint token ID 42 and this item's token ID
            // is 42, so the flag is true and event styling is applied at the end.
            _isEventBlueprint = _eventCarInfo != null && _eventCarInfo?.Data.BlueprintToken.ID == _data.Token?.ID;

            // Restores the default look before the state switch, because the previous item may
            // have left any panel shown, hidden, desaturated or on the event background.
            _stateSoldOut.Visible = false;
            _stateOnGoing.Visible = false;
            _stateMaxedOut.Visible = false;
            _lockedContainer.Visible = false;
            _rightContainer.Visible = true;
            _blueprint.Visible = true;
            _bg.Visible = true;
            _bg.Img = "Menus/assets/png/" + blueprint_shop.unlocked_shop_slot;
            _eventHighlightBg.Visible = false;
            _timer.Visible = false;
            _priceContainer.ClearColorTransform();
            _priceContainer.SetSaturation(1);

            // Restores the default label colour and shadow that the "ready" branch and
            // SetEventDisplay both change.
            _onGoingLabel.TextColor = 0xffffff;
            _onGoingLabel.Filters = TextColors.LightBlueShadow;

            switch (_data.State)
            {
                case EItemState.Locked:
                    _rightContainer.Visible = false;
                    _bg.Visible = false;
                    _lockedContainer.Visible = true;
                    _blueprint.Visible = false;
                    _lockedIco.Visible = true;
                    // Shows the level at which the item unlocks. The icon and text are then
                    // centred together as one group.
                    _lockedLabel.Text = "menu.CAR_CENTER_UNLOCK_LEVEL".LocString(_data.Data.UnlockLevel);
                    // Example: icon width 90, gap 10 and text width 200 give 300. With a 505-wide
                    // strip the icon X is 252.5 - 150 = 102.5 and the label X is 202.5.
                    float width = _lockedIco.Width + 10 + _lockedLabel.TextWidth;
                    _lockedIco.X = ((_lockedLabelContainer.AnchorBounds.Width * 0.5f) - (width * 0.5f));
                    _lockedLabel.X = _lockedIco.X + _lockedIco.Width + 10f;
                    break;
                case EItemState.Empty:
                    _lockedLabel.Text = "menu.EMPTY_CAPS".LocString(false);
                    _lockedIco.Visible = false;
                    // The icon is hidden in this case, so only the text width is centred.
                    _lockedLabel.X = ((_lockedLabelContainer.AnchorBounds.Width * 0.5f) - (_lockedLabel.TextWidth * 0.5f));
                    break;
                case EItemState.SoldOut:
                    // Sold out always shows a stock of 0 and greys the price.
                    _stockAmount.Text = "menu.STOCK".LocString(0);
                    _stateSoldOut.Visible = true;
                    _priceContainer.Desaturate();
                    break;
                case EItemState.Available:
                    _stockAmount.Text = "menu.STOCK".LocString(_data.Amount);
                    _stateOnGoing.Visible = true;
                    break;
            }

            // Cleared here and set again only further down when the car has no remaining rank
            // cost.
            IsMaxedOut = false;
            if (_data.Token != null)
            {
                _blueprint.SetContent(_data.Token);
                // Cars without a blueprint token are filtered out first so the ID comparison never
                // reads a null token.
                Car car = Cars.Table.Where(c => c.BlueprintToken != null).Where(c => c.BlueprintToken.ID == _data.Token.ID).FirstOrDefault();
                if (car != null)
                {
                    var progression = GameExt.GetPlayerProgression(Game.GameDll.World);
                    var carInfos = progression.CarInfos.Where(cp => cp.Data.Id == car.Id);
                    var carInfo = carInfos.FirstOrDefault();
                    if (carInfo != null)
                    {
                        // The number of this car's blueprint tokens currently held in the player's
                        // inventory.
                        int blueprintsOwned = Game.Components.PlayerProfile.ProfileComponentsExtension.GetInventoryProfile(Game.GameDll.World).GetToken(car.BlueprintToken.ID);

                        int unlockCost = 0;

                        // Only the first entry of the next-rank cost table counts. Example: it
                        // asks for 10 and the player owns 4, so unlockCost is 6. If the table is
                        // empty, unlockCost stays 0.
                        if (carInfo.NextRankCostTable.Count > 0)
                        {
                            unlockCost = carInfo.NextRankCostTable[0].Amount - blueprintsOwned;
                        }

                        // A positive cost means blueprints are still missing. The wording depends
                        // on whether more than 5 are missing and whether the car is already
                        // unlocked.
                        if (unlockCost > 0)
                        {
                            if (carInfo.IsUnlocked)
                            {
                                _onGoingLabel.HtmlText = unlockCost > 5 ? "menu.BLUEPRINT_REQUIRED_ABOVE_5".LocString(unlockCost) : "menu.BLUEPRINT_REQUIRED_BELOW_5".LocString(unlockCost);
                            }
                            else
                            {
                                _onGoingLabel.HtmlText = unlockCost > 5 ? "menu.BLUEPRINT_REQUIRED_ABOVE_5_UNLOCK".LocString(unlockCost) : "menu.BLUEPRINT_REQUIRED_BELOW_5_UNLOCK".LocString(unlockCost);
                            }
                        }
                        else
                        {
                            // Zero or negative means the player already holds enough, so the label
                            // turns green.
                            _onGoingLabel.TextColor = 0xBBFF00;
                            _onGoingLabel.Filters = TextColors.LightGreenShadow;
                            // An unlocked car, or an empty cost table, gets the rank-up wording.
                            // The empty-table case is then covered by the maxed-out panel below.
                            if (carInfo.NextRankCostTable.Count > 0 && !carInfo.IsUnlocked)
                            {
                                _onGoingLabel.HtmlText = "menu.UNLOCK_AVAILABLE".LocString(false);
                            }
                            else
                            {
                                _onGoingLabel.HtmlText = "menu.RANK_UP_AVAILABLE".LocString(false);
                            }
                        }
                        // No further rank cost means the car is maxed out. This overrides the
                        // sold-out or on-going panel chosen by the state switch.
                        if (carInfo.NextRankCostTable.Count == 0)
                        {
                            _priceContainer.Desaturate();
                            _stateSoldOut.Visible = false;
                            _stateOnGoing.Visible = false;
                            _stateMaxedOut.Visible = true;
                            IsMaxedOut = true;
                        }
                    }
                }
            }
            else
            {
                // An item without a token cannot show a blueprint, so the slot falls back to the
                // locked panel.
                SetLocked();
            }

            _priceContainerBg.Alpha = 0.5f;
            // The stylesheet depends on the event flag, so it is applied after that flag is known.
            _onGoingLabel.StyleSheet = TextColors.GetBlueprintQuantityStyleSheet(30, _isEventBlueprint);

            // _data is non-null here because the null case returned earlier.
            SetPrice();

            // Runs last so its colours and stock text replace the ones set above.
            if (_isEventBlueprint)
            {
                SetEventDisplay();
            }
        }
        #region SetContent

        /// <summary>
        /// Highlights if relevant to a current event.
        /// </summary>
        void SetEventDisplay()
        {
            // Switches to the event slot art. The label loses its shadow and turns dark, and the
            // stock text is replaced by a time-limited notice.
            _eventHighlightBg.Visible = true;
            _bg.Img = "Menus/assets/png/" + blueprint_shop.specialevent_unlocked_shop_slot;
            // Darkens both labels. The maxed-out label's colour is not restored by SetContent.
            _onGoingLabel.TextColor = _maxedOutLabel.TextColor = 0x0f2844;
            _onGoingLabel.Filters = new Filter[] { };
            _timer.Visible = true;
            // The countdown is driven by the active event, which is read again through
            // _currentEvent.
            _timer.Start(_currentEvent);
            _stockAmount.Text = "event.TIME_LIMITED".LocString(false);
        }

        /// <summary>
        /// This doesn't remove visually other components of the component, but at least removes the token
        /// </summary>
        public void SetLocked()
        {
            // Leaves the locked label and icon text as they were, so they still show whatever was
            // set before.
            IsLocked = true;
            _blueprint.Visible = false;
            _stateSoldOut.Visible = false;
            _stateOnGoing.Visible = false;
            _stateMaxedOut.Visible = false;
            _rightContainer.Visible = false;
            _bg.Visible = false;
            _lockedContainer.Visible = true;
        }

        void SetPrice()
        {
            // Only the first cost entry is displayed. A null or empty table leaves the previous
            // icon and price in place.
            if (_data.CostTable != null && _data.CostTable.Count != 0)
            {
                _priceIco.Img = _data.CostTable[0].Token.ProductionWheelIcon;
                // Example: container height 65 gives an icon 45 high. ScaleX copies ScaleY so the
                // icon keeps its proportions.
                _priceIco.Height = _priceContainer.AnchorBounds.Height - 20;
                _priceIco.ScaleX = _priceIco.ScaleY;
                _priceIco.Y = 10;
                _priceValue.Text = _data.CostTable[0].Amount.LocNumber();
                float width = _priceIco.Width + 10f + _priceValue.TextWidth;
                // Centres icon, 10 px gap and number as one group inside the 248-wide price strip.
                _priceIco.X = (_priceContainer.AnchorBounds.Width * 0.5f - (width * 0.5f));
                _priceValue.X = _priceIco.X + _priceIco.Width + 10f;
            }
        }
        #endregion

        #region TEST
        public void SetContent()
        {
            // Shows one state panel chosen at random, for previewing layouts without item data.
            System.Random rnd = new System.Random();
            int randomNum = rnd.Next(0, 3);

            _stateSoldOut.Visible = false;
            _stateOnGoing.Visible = false;
            _stateMaxedOut.Visible = false;
            _lockedContainer.Visible = false;
            switch (randomNum)
            {
                case 0:
                    _stateSoldOut.Visible = true;
                    break;
                case 1:
                    _stateOnGoing.Visible = true;
                    break;
                case 2:
                    _lockedContainer.Visible = true;
                    break;
                case 3:
                    _stateMaxedOut.Visible = true;
                    break;
            }
        }
        #endregion
        #region Init
        void Init()
        {
            // Every child layout below is derived from these 505x255 bounds.
            AnchorBounds = new Geom.Rectangle(0, 0, 505, 255);

            _bg = new BitmapBase();
            _bg.Img = "Menus/assets/png/" + blueprint_shop.unlocked_shop_slot;
            // The nine-slice is 32 wider than the slot art and 416 tall. Its Y puts its bottom
            // edge 5 px below the bottom of _bg.
            _eventHighlightBg = new NineSliceSprite("Menus/assets/png/" + collection.bg_special_event_collection, _bg.Width + 32, 416, 0, 90, 0, 90);
            _eventHighlightBg.X = -5;
            _eventHighlightBg.Y = _bg.Height - _eventHighlightBg.Height + 5;
            AddChild(_eventHighlightBg);
            AddChild(_bg);

            // The timer comes from a UI template and sits 70 px above the slot. It stays hidden
            // until SetEventDisplay shows it.
            _timer = Engine.UI.Flash.Display.DisplayObject.CreateFromFile("Menus/UITemplates/menu/event_menu/timer.ui") as Timer;
            _timer.TimerBackground.Width = 415;
            _timer.TimerBackground.Height = 60;
            _timer.X = 80;
            _timer.Y = -70;
            AddChild(_timer);

            // Must run before CreateLockedContainer, which masks with the _bigMask created here.
            CreateRightContainer();
            _blueprint = new BigBlueprint();
            _blueprint.Height = AnchorBounds.Height - 6;
            _blueprint.ScaleX = _blueprint.ScaleY;
            _blueprint.Y = -2;
            AddChild(_blueprint);
            // Gives the blueprint initial content from the first car in the table until SetContent
            // supplies the real token.
            var car = Cars.Table.ElementAt(0);
            _blueprint.SetContent(car);
            CreateLockedContainer();
        }

        void CreateLockedContainer()
        {
            _lockedContainer = new ContainerControl();
            // Covers the whole slot so that it replaces the normal view when shown.
            _lockedContainer.AnchorBounds = new Geom.Rectangle(0, 0, AnchorBounds.Width, AnchorBounds.Height);
            AddChild(_lockedContainer);

            BitmapBase bg = new BitmapBase();
            bg.Img = "Menus/assets/png/" + blueprint_shop.locked_shop_slot;
            bg.X = -5;
            _lockedContainer.AddChild(bg);

            _lockedLabelContainer = new ContainerControl();
            _lockedLabelContainer.AnchorBounds = new Geom.Rectangle(0, 0, AnchorBounds.Width, 70);
            // Vertically centres the 70-high strip: (255 - 70) / 2 = 92.5.
            _lockedLabelContainer.Y = ((_lockedContainer.AnchorBounds.Height * 0.5f) - (_lockedLabelContainer.AnchorBounds.Height * 0.5f));
            _lockedContainer.AddChild(_lockedLabelContainer);

            // A black strip at 40% opacity behind the lock icon and text.
            RectangleSprite labelBg = new RectangleSprite(_lockedLabelContainer.AnchorBounds, Color32.Black, Color32.Black);
            labelBg.Alpha = 0.4f;
            _lockedLabelContainer.AddChild(labelBg);

            _lockedIco = new BitmapBase();
            _lockedIco.Img = "Menus/assets/png/" + amp.lock_glow;
            _lockedIco.Width = 90;
            _lockedIco.ScaleY = _lockedIco.ScaleX;
            _lockedIco.Y = (_lockedLabelContainer.AnchorBounds.Height * 0.5f) - (_lockedIco.Height * 0.5f);
            _lockedLabelContainer.AddChild(_lockedIco);

            _lockedLabel = new TextBase();
            _lockedLabel.FontName = "rajdhani_semibold";
            _lockedLabel.TextColor = 0xb8f1ff;
            _lockedLabel.Filters = TextColors.LightBlueShadow;
            _lockedLabel.FontSize = 40;
            _lockedLabel.Width = _lockedLabelContainer.AnchorBounds.Width;
            _lockedLabel.Height = _lockedLabelContainer.AnchorBounds.Height;
            _lockedLabel.Align = gfx.TextFormatAlign.Left;
            _lockedLabel.VAlign = gfx.TextFormatVAlign.BOTTOM;
            // Placeholder text, replaced in SetContent. It is set here so the first centring below
            // has a width to measure.
            _lockedLabel.Text = "LEVEL 16";
            _lockedLabelContainer.AddChild(_lockedLabel);
            _lockedLabel.MouseEnabled = false;

            float width = _lockedIco.Width + 10 + _lockedLabel.TextWidth;
            _lockedIco.X = ((_lockedLabelContainer.AnchorBounds.Width * 0.5f) - (width * 0.5f));
            _lockedLabel.X = _lockedIco.X + _lockedIco.Width + 10f;

            // Reuses the notched mask already built for the right container.
            _lockedContainer.Mask = _bigMask;
        }

        void CreateRightContainer()
        {
            _rightContainer = new ContainerControl();
            // A 290-wide column on the right of the slot, starting at X = 505 - 290 = 215.
            _rightContainer.AnchorBounds = new Geom.Rectangle(0, 0, 290, AnchorBounds.Height);
            _rightContainer.X = AnchorBounds.Width - _rightContainer.AnchorBounds.Width;
            AddChild(_rightContainer);

            _stockContainer = new ContainerControl();
            _stockContainer.AnchorBounds = new Geom.Rectangle(0, 0, 245, 50);
            // The 245-wide stock strip is right-aligned in the column at X = 45.
            _stockContainer.X = _rightContainer.AnchorBounds.Width - _stockContainer.AnchorBounds.Width;
            _rightContainer.AddChild(_stockContainer);

            var bgStock = new RectangleSprite(_stockContainer.AnchorBounds, Color32.Black, Color32.Black);
            // Tints the black rectangle white so the dark stock text stands out.
            Utilities.Colorize.Tint(bgStock, 0xffffff, 1);
            _stockContainer.AddChild(bgStock);

            _stockAmount = new TextBase();
            _stockAmount.FontName = "rajdhani_semibold";
            _stockAmount.TextColor = 0x0f2844;
            _stockAmount.FontSize = 30;
            _stockAmount.Width = _stockContainer.AnchorBounds.Width;
            _stockAmount.Height = _stockContainer.AnchorBounds.Height;
            _stockAmount.Align = gfx.TextFormatAlign.Right;
            _stockAmount.VAlign = gfx.TextFormatVAlign.BOTTOM;
            _stockAmount.Text = "STOCK: 0";
            _stockContainer.AddChild(_stockAmount);
            _stockAmount.MouseEnabled = false;

            // The price container must exist before CreateOnGoingState, which sizes itself from
            // _priceContainer.Y.
            CreateSoldOutState();
            CreateMaxedOutState();
            CreatePriceContainer();
            CreateOnGoingState();

            int sizeNotch = 52;
            // The mask is 453 wide and 257 tall with a 52 px notch.
            _bigMask = new SkewedMask(AnchorBounds.Width - sizeNotch, AnchorBounds.Height + 2, sizeNotch, false, 0xffffff);
            AddChild(_bigMask);
            _rightContainer.Mask = _bigMask;
        }

        void CreateOnGoingState()
        {
            _stateOnGoing = new ContainerControl();
            // Sits directly under the 50-high stock strip. Its height runs down to the top of the
            // price strip: 188 - 50 = 138.
            _stateOnGoing.Y = _stockContainer.Y + _stockContainer.AnchorBounds.Height;
            _stateOnGoing.AnchorBounds = new Geom.Rectangle(0, 0, 210, _priceContainer.Y - _stateOnGoing.Y);
            // Centred in the 290 column and nudged 10 right: 145 - 105 + 10 = 50.
            _stateOnGoing.X = (_rightContainer.AnchorBounds.Width * 0.5f) - (_stateOnGoing.AnchorBounds.Width * 0.5f) + 10;
            _rightContainer.AddChild(_stateOnGoing);

            _onGoingLabel = new TextBase();
            _onGoingLabel.FontName = "rajdhani_semibold";
            _onGoingLabel.FontSize = 27;
            _onGoingLabel.Width = _stateOnGoing.AnchorBounds.Width;
            _onGoingLabel.Height = _stateOnGoing.AnchorBounds.Height;
            _onGoingLabel.TextColor = 0xffffff;
            _onGoingLabel.Filters = TextColors.LightBlueShadow;
            _onGoingLabel.Align = gfx.TextFormatAlign.Right;
            _onGoingLabel.VAlign = gfx.TextFormatVAlign.BOTTOM;
            // ReduceFont and the negative leading let two-line localized messages fit the 210x138
            // box.
            _onGoingLabel.AntiSpillType = gfx.AntiSpillType.ReduceFont;
            _onGoingLabel.Leading = -10;
            _onGoingLabel.Multiline = true;
            _onGoingLabel.HtmlText = "menu.BLUEPRINT_REQUIRED_BELOW_5".LocString(2);
            _stateOnGoing.AddChild(_onGoingLabel);
            _onGoingLabel.MouseEnabled = false;
        }

        void CreateSoldOutState()
        {
            _stateSoldOut = new ContainerControl();
            _stateSoldOut.AnchorBounds = new Geom.Rectangle(0, 0, 220, 95);
            _stateSoldOut.X = (_rightContainer.AnchorBounds.Width * 0.5f) - (_stateSoldOut.AnchorBounds.Width * 0.5f) + 10;
            // Centred in the column and shifted 10 right and 10 up: X = 45, Y = 127.5 - 47.5 - 10
            // = 70.
            _stateSoldOut.Y = (_rightContainer.AnchorBounds.Height * 0.5f) - (_stateSoldOut.AnchorBounds.Height * 0.5f) - 10;
            _rightContainer.AddChild(_stateSoldOut);

            TextBase priceValue = new TextBase();
            priceValue.FontName = "rajdhani_semibold";
            priceValue.FontSize = 35;
            priceValue.Width = _stateSoldOut.AnchorBounds.Width;
            priceValue.Height = _stateSoldOut.AnchorBounds.Height;
            priceValue.Align = gfx.TextFormatAlign.Right;
            priceValue.TextColor = 0xfc5775;
            priceValue.Filters = TextColors.LightRedShadow;
            priceValue.VAlign = gfx.TextFormatVAlign.BOTTOM;
            priceValue.AntiSpillType = gfx.AntiSpillType.ReduceFont;
            priceValue.Text = "menu.SOLD_OUT".LocString(false);
            // Wraps only when the localized text contains a space, so single-word translations
            // stay on one line.
            priceValue.Multiline = priceValue.Text.Contains(" ") ? true : false;
            _stateSoldOut.AddChild(priceValue);
            priceValue.MouseEnabled = false;
        }

        void CreateMaxedOutState()
        {
            _stateMaxedOut = new ContainerControl();
            _stateMaxedOut.AnchorBounds = new Geom.Rectangle(0, 0, 150, 95);
            // Centred with no offset: X = 145 - 75 = 70, Y = 127.5 - 47.5 = 80.
            _stateMaxedOut.X = (_rightContainer.AnchorBounds.Width * 0.5f) - (_stateMaxedOut.AnchorBounds.Width * 0.5f);
            _stateMaxedOut.Y = (_rightContainer.AnchorBounds.Height * 0.5f) - (_stateMaxedOut.AnchorBounds.Height * 0.5f);
            _rightContainer.AddChild(_stateMaxedOut);

            _maxedOutLabel = new TextBase();
            _maxedOutLabel.FontName = "rajdhani_semibold";
            _maxedOutLabel.TextColor = 0xfff59e;
            _maxedOutLabel.Filters = TextColors.LightYellowShadow;
            _maxedOutLabel.FontSize = 35;
            _maxedOutLabel.Width = _stateMaxedOut.AnchorBounds.Width;
            _maxedOutLabel.Height = _stateMaxedOut.AnchorBounds.Height;
            _maxedOutLabel.Align = gfx.TextFormatAlign.Right;
            _maxedOutLabel.VAlign = gfx.TextFormatVAlign.BOTTOM;
            _maxedOutLabel.Multiline = true;
            _maxedOutLabel.AntiSpillType = gfx.AntiSpillType.ReduceFont;
            _maxedOutLabel.Text = "menu.MAXED_OUT".LocString(false);
            _stateMaxedOut.AddChild(_maxedOutLabel);
            _maxedOutLabel.MouseEnabled = false;
        }

        void CreatePriceContainer()
        {
            _priceContainer = new ContainerControl();
            _priceContainer.AnchorBounds = new Geom.Rectangle(0, 0, 248, 65);
            _priceContainer.X = 10;
            // Placed at the bottom of the column with a 2 px margin: Y = 255 - 65 - 2 = 188.
            _priceContainer.Y = _rightContainer.AnchorBounds.Height - _priceContainer.AnchorBounds.Height - 2;
            _rightContainer.AddChild(_priceContainer);

            _priceContainerBg = new RectangleSprite(_priceContainer.AnchorBounds, Color32.Black, Color32.Black);
            _priceContainerBg.Alpha = 0.5f;
            _priceContainer.AddChild(_priceContainerBg);

            _priceValue = new TextBase();
            _priceValue.FontName = "rajdhani_semibold";
            _priceValue.TextColor = 0xFFFFFF;
            _priceValue.FontSize = 35;
            _priceValue.Width = _priceContainer.AnchorBounds.Width;
            _priceValue.Height = _priceContainer.AnchorBounds.Height;
            _priceValue.Align = gfx.TextFormatAlign.Left;
            _priceValue.VAlign = gfx.TextFormatVAlign.BOTTOM;
            _priceValue.Text = "3000";
            _priceContainer.AddChild(_priceValue);
            _priceValue.MouseEnabled = false;

            _priceIco = new BitmapBase();
            _priceIco.Img = "Menus/assets/png/" + currencies.icon_race;
            _priceIco.Height = _priceContainer.AnchorBounds.Height - 20;
            _priceIco.ScaleX = _priceIco.ScaleY;
            _priceIco.Y = 10;
            _priceContainer.AddChild(_priceIco);

            // The initial centring uses the placeholder "3000" and race icon. SetPrice recomputes
            // it for real cost data.
            float width = _priceIco.Width + 10f + _priceValue.TextWidth;
            _priceIco.X = (_priceContainer.AnchorBounds.Width * 0.5f - (width * 0.5f));
            _priceValue.X = _priceIco.X + _priceIco.Width + 10;
        }
        #endregion
    }
}
