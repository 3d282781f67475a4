/*
 * Shows a countdown window for one garage order: a heading, the remaining time, a skip button with
 * its cost, and an optional watch-ad button. The constructor only stores the size, and the
 * controls are built once the sprite is added to the stage, so SetContent must be called after
 * that. SetContent stores the order, chooses which buttons show and starts the timer. Each tick
 * then refreshes the remaining time and the skip cost until the window leaves the stage and the
 * timer is stopped. The IFastAccess members at the end read and write each field by an integer
 * token and pass other levels to the base sprite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using IOrder = Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent.IOrder;
using Game.Components.PlayerProfile;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;

namespace UserInterface.Menus.Garage {
    public class GarageCooldownWindow : Sprite, IFastAccess {
        /// <summary>
        /// Invisible filled rectangle of the constructor's size. Its Width and Height are the frame
        /// that Init and AlignAssets use to size and place every control.
        /// </summary>
        public Sprite bounds;
        IOrder _data;
        float _height;
        /// <summary>
        /// Created with 500 and reused rather than recreated. OnTimerEvent runs on its ticks only
        /// while it is subscribed through StartCooldownTimer.
        /// </summary>
        Timer _cooldownTimer = new Timer(500);
        Controls.TextBase _timerLabel;
        Controls.TextBase _nextRepairLabel;
        Widgets.FancyButton _skipButton;
        Widgets.FancyButton _watchAdsButton;
        Widgets.TextWithIcon _payAmount;
        Textfield _free;

        /// <summary>
        /// Exposes the cost widget that CreateSkipButton hands back through its out parameter.
        /// </summary>
        internal Widgets.TextWithIcon PayAmount { get => _payAmount; set => _payAmount = value; }
        float _width;
        private GameAdsComponent _gameAdsComponent;
        /// <summary>
        /// Only records the size and hooks the stage events. No child exists until Init runs.
        /// </summary>
        public GarageCooldownWindow(float width, float height) {
            _height = height;
            _width = width;

            AddedToStage += Init;
            RemovedFromStage += Destroy;
        }

        /// <summary>
        /// Dereferences the labels and buttons, so it fails if called before Init has built them. A
        /// null order changes nothing and does not start the timer.
        /// </summary>
        public void SetContent(IOrder data, bool truck = false) {
            _data = data;

            if(_data != null) {
                _nextRepairLabel.Text = "menu.NEXT_ORDER_LABEL".LocString();

                // For a truck both buttons are shown unconditionally. The ads button is guarded
                // because Init may not have created it.
                if(truck) {
                    _skipButton.Visible = true;
                    if(_watchAdsButton != null) {
                        _watchAdsButton.Visible = true;
                    }
                }
                else {
                    // Otherwise skipping is offered only for an order that was cancelled, and the
                    // ad button also needs an ad to be available right now.
                    _skipButton.Visible = (_data as Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent.Order).WasCancelled;

                    if(_watchAdsButton != null) {
                        var isAdAvailable = _gameAdsComponent.AdAvailable(GameAdsComponent.AdUse.ReduceTimerGarageOrderCancelation);
                        // Availability is checked again here, as it can change after the button was created.
                        _watchAdsButton.Visible = (_data as Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent.Order).WasCancelled & isAdAvailable;
                    }
                }

                StartCooldownTimer();
            }
        }

        /// <summary>
        /// Unsubscribes itself first, so the controls are built only once even if the window is
        /// added to the stage again.
        /// </summary>
        void Init(object sender, EventArgs e) {
            AddedToStage -= Init;

            // Drawn only to give the window a measurable size. Hiding it keeps the fill off
            // screen.
            bounds = new Sprite();
            bounds.Graphics.BeginFill();
            bounds.Graphics.DrawRect(0, 0, _width, _height);
            bounds.Graphics.EndFill();
            bounds.Visible = false;
            AddChild(bounds);

            _nextRepairLabel = new Controls.TextBase();
            _nextRepairLabel.Name = "nextRepairLabel";
            _nextRepairLabel.Width = bounds.Width;
            _nextRepairLabel.FontName = "rajdhani_semibold";
            _nextRepairLabel.TextColor = 0xffffff;
            _nextRepairLabel.Align = TextFormatAlign.Center;
            _nextRepairLabel.Text = "menu.NEXT_REPAIR_LABEL".LocString();
            _nextRepairLabel.FontSize = 50;
            AddChild(_nextRepairLabel);

            _timerLabel = new Controls.TextBase();
            _timerLabel.Name = "timerLabel ";
            _timerLabel.Width = bounds.Width;
            _timerLabel.TextColor = 0xffffff;
            _timerLabel.FontName = "rajdhani_semibold";
            _timerLabel.Align = TextFormatAlign.Center;
            _timerLabel.Text = "00:00:00";
            _timerLabel.FontSize = 60;
            AddChild(_timerLabel);

            _skipButton = Utilities.MenuUtils.CreateSkipButton(380, 85, out _payAmount, out _free);
            _skipButton.onClick += Skip;
            AddChild(_skipButton);

            _gameAdsComponent = GameDll.World.GetGameAdsComponent();
            // With no ads component, availability falls back to false. A missing profile counts as
            // level 0, and a missing component counts as level threshold 0.
            var available = _gameAdsComponent?.AdAvailable(GameAdsComponent.AdUse.ReduceTimerGarageOrderCancelation) ?? false;
            var levelAllowed = (GameDll.World.GetPlayerProfile()?.Level ?? 0) >= (_gameAdsComponent?.WatchAdsLevel ?? 0);
            // Forces the level check to fail when there is no ads component, so only the debug
            // toggle can create the button in that case.
            if(_gameAdsComponent == null) {
                levelAllowed = false;
            }
            // The ad button is created only when an ad is available and the player level meets
            // WatchAdsLevel, or when the debug toggle is set. Otherwise _watchAdsButton stays
            // null, which is why later code checks it.
            if((available && levelAllowed) || Utilities.MenuUtils.s_dbgToggleShowAdsButton) {
                _watchAdsButton = Utilities.MenuUtils.CreateWatchAdsButton(435f, 85f, "Menus/assets/png/ads_menu/ads_button.png", new Borders(0, 30f, 0, 30f), "menu.WATCH_AN_AD".LocString());
                _watchAdsButton.onClick += OnWatchAds;
                AddChild(_watchAdsButton);
            }

            AlignAssets();
        }

        private void OnWatchAds() {
            if(_gameAdsComponent != null) {
                // Records which order and owner the ad applies to, then requests the incentive ad
                // for that use.
                _gameAdsComponent.GarageOrder = new GameAdsComponent.GarageOrderInfo(_data.Index, _data.Owner, true);
                _gameAdsComponent.IncentiveAdPlay(GameAdsComponent.AdUse.ReduceTimerGarageOrderCancelation);
            }
            // Closes every menu above the HUD, including the one holding this window, whether or
            // not an ad was requested.
            GetParentOfType<Controls.MenuBase>().MenuStack.PopAllAbove(typeof(HUD.HUD));
        }

        /// <summary>
        /// Unsubscribes itself and stops the timer, so ticks stop once the window is off the stage.
        /// </summary>
        void Destroy(object sender, EventArgs e) {
            RemovedFromStage -= Destroy;
            KillCoolDownTimer();
        }

        void AlignAssets() {
            _nextRepairLabel.Y = 100;
            // The timer label sits 10 units below the heading's actual text height, so a wrapped
            // heading pushes it down.
            _timerLabel.Y = _nextRepairLabel.Y + _nextRepairLabel.TextHeight + 10;

            _skipButton.X = (bounds.Width * 0.5f) - (_skipButton.AnchorBounds.Width * 0.5f);
            // Centred horizontally and kept 25 units above the bottom of bounds.
            _skipButton.Y = bounds.Height - _skipButton.AnchorBounds.Height - 25;

            if(_watchAdsButton != null) {
                // When the ad button exists it takes the bottom slot.
                _watchAdsButton.Y = bounds.Height - _watchAdsButton.AnchorBounds.Height - 25;
                _watchAdsButton.X = (bounds.Width * 0.5f) - (_watchAdsButton.AnchorBounds.Width * 0.5f);
                // The skip button then moves 20 units below the ad button. For example, with
                // bounds height 600 and an ad button 85 high, the ad button Y is 490 and the skip
                // button Y is 595.
                _skipButton.Y = _watchAdsButton.Y + _watchAdsButton.AnchorBounds.Height + 20;
            }
        }

        void Skip() {
            // Does nothing when the order has no owner.
            _data.Owner?.SkipOrder(_data);
        }

        void ConfirmSkip() {

        }

        /// <summary>
        /// Subscribes before starting, then refreshes once immediately so the labels are correct
        /// before the first tick.
        /// </summary>
        public void StartCooldownTimer() {
            _cooldownTimer.Tick += OnTimerEvent;
            _cooldownTimer.Start();
            UpdateTime();
            UpdateSkipCost();
        }

        private void OnTimerEvent(object sender, EventArgs e) {
            UpdateTime();
            UpdateSkipCost();
        }

        private void UpdateSkipCost() {
            if(_data?.Owner == null)
                return;

            // Only the first cost entry is shown. A null cost list yields null here.
            var skipCost = _data.Owner.GetOrderSkipCost(_data)?.FirstOrDefault();

            // Both indicators are hidden first, so with no cost neither one shows.
            _payAmount.Visible = false;
            _free.Visible = false;

            if(skipCost != null) {
                // A positive amount shows the price. A zero or negative amount shows the free
                // label instead.
                if(skipCost.Amount > 0) {
                    _payAmount.Visible = true;
                    _payAmount.SetText(skipCost.Amount.ToString(), 2000);
                }
                else {
                    _free.Visible = true;
                }
            }
        }

        /// <summary>
        /// Unsubscribes, resets and stops the timer, so a later StartCooldownTimer begins from a
        /// fresh state.
        /// </summary>
        public void KillCoolDownTimer() {
            _cooldownTimer.Tick -= OnTimerEvent;
            _cooldownTimer.Restart();
            _cooldownTimer.Stop();
        }

        private void UpdateTime() {
            // An invalid end time shows zeros instead of computing a difference.
            if(!_data.EndTime.IsValid()) {
                _timerLabel.Text = "00:00:00";
                return;
            }

            // Remaining time is measured against server time, not the local clock.
            TimeSpan time = _data.EndTime - ServerTime.Now;
            _timerLabel.Text = Utilities.TextUtilities.LocalizedFormatTime(time);
        }

        ///* BEGIN AUTOGENERATED CODE SECTION: FAST_ACCESS*/

        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Sets a field by token. Level 0 addresses this class, and any higher level is passed to
        /// the base class with the level reduced by one.
        /// </summary>
        void IFastAccess.SetFastValue( int token, int level, object value ) {

            if ( level != 0 ) { base.SetFastValueAtLevel( token, level - 1, value ); return; }

            switch ( token ) {

            case 1: // bounds
                bounds = ( Sprite )value;
                break;

            case 2: // _data
                _data = ( IOrder )value;
                break;

            case 3: // _height
                _height = ( float )value;
                break;

            case 4: // _cooldownTimer
                _cooldownTimer = ( Timer )value;
                break;

            case 5: // _timerLabel
                _timerLabel = ( Controls.TextBase )value;
                break;

            case 6: // _nextRepairLabel
                _nextRepairLabel = ( Controls.TextBase )value;
                break;

            case 7: // _skipButton
                _skipButton = ( Widgets.FancyButton )value;
                break;

            case 8: // _watchAdsButton
                _watchAdsButton = ( Widgets.FancyButton )value;
                break;

            case 9: // _payAmount
                _payAmount = ( Widgets.TextWithIcon )value;
                break;

            case 10: // _free
                _free = ( Textfield )value;
                break;

            case 11: // _width
                _width = ( float )value;
                break;

            case 12: // _gameAdsComponent
                _gameAdsComponent = ( GameAdsComponent )value;
                break;

            case 13: // PayAmount
                PayAmount = ( Widgets.TextWithIcon )value;
                break;

            default:
                throw new FastAccessException( token );
            }
        }

        /// <summary>
        /// Reads a field by token with the same level rule as SetFastValue. An unknown token at
        /// level 0 throws FastAccessException.
        /// </summary>
        object IFastAccess.GetFastValue( int token, int level ) {

            if ( level != 0 ) return base.GetFastValueAtLevel( token, level - 1 );

            switch ( token ) {

            case 1: // bounds
                return bounds;

            case 2: // _data
                return _data;

            case 3: // _height
                return _height;

            case 4: // _cooldownTimer
                return _cooldownTimer;

            case 5: // _timerLabel
                return _timerLabel;

            case 6: // _nextRepairLabel
                return _nextRepairLabel;

            case 7: // _skipButton
                return _skipButton;

            case 8: // _watchAdsButton
                return _watchAdsButton;

            case 9: // _payAmount
                return _payAmount;

            case 10: // _free
                return _free;

            case 11: // _width
                return _width;

            case 12: // _gameAdsComponent
                return _gameAdsComponent;

            case 13: // PayAmount
                return PayAmount;

            default:
                throw new FastAccessException( token );
            }
        }

        /// <summary>
        /// Synchronized so that concurrent first calls do not both build the shared map.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
        protected static new int asb( FastTokenKey fastTokenKey, int level ) {

            // Built lazily on first call. It maps each type-and-member key to its token from 1 to
            // 13.
            if ( __FastAccessMap == null ) __FastAccessMap = new Dictionary<FastTokenKey, int>( 13 ) {
                [new FastTokenKey( "[UserInterface.dll]UserInterface.Menus.Garage.GarageCooldownWindow", "bounds" )] = 1,
                [new FastTokenKey( "[UserInterface.dll]UserInterface.Menus.Garage.GarageCooldownWindow", "_data" )] = 2,
                [new FastTokenKey( "[UserInterface.dll]UserInterface.Menus.Garage.GarageCooldownWindow", "_height" )] = 3,
                [new FastTokenKey( "[UserInterface.dll]UserInterface.Menus.Garage.GarageCooldownWindow", "_cooldownTimer" )] = 4,
                [new FastTokenKey( "[UserInterface.dll]UserInterface.Menus.Garage.GarageCooldownWindow", "_timerLabel" )] = 5,
                [new FastTokenKey( "[UserInterface.dll]UserInterface.Menus.Garage.GarageCooldownWindow", "_nextRepairLabel" )] = 6,
                [new FastTokenKey( "[UserInterface.dll]UserInterface.Menus.Garage.GarageCooldownWindow", "_skipButton" )] = 7,
                [new FastTokenKey( "[UserInterface.dll]UserInterface.Menus.Garage.GarageCooldownWindow", "_watchAdsButton" )] = 8,
                [new FastTokenKey( "[UserInterface.dll]UserInterface.Menus.Garage.GarageCooldownWindow", "_payAmount" )] = 9,
                [new FastTokenKey( "[UserInterface.dll]UserInterface.Menus.Garage.GarageCooldownWindow", "_free" )] = 10,
                [new FastTokenKey( "[UserInterface.dll]UserInterface.Menus.Garage.GarageCooldownWindow", "_width" )] = 11,
                [new FastTokenKey( "[UserInterface.dll]UserInterface.Menus.Garage.GarageCooldownWindow", "_gameAdsComponent" )] = 12,
                [new FastTokenKey( "[UserInterface.dll]UserInterface.Menus.Garage.GarageCooldownWindow", "PayAmount" )] = 13
            };

            // On a miss, the lookup continues in Sprite one level up. On a hit, the level is
            // packed above bit 24. For example, level 2 with token 5 gives 5 | (2 << 24) =
            // 33554437.
            int token; if ( !__FastAccessMap.TryGetValue( fastTokenKey, out token ) ) token = Sprite.GetFastTokenAtLevel( fastTokenKey, level + 1 ); else token |= level << 24;

            return token;
        }

        /* END AUTOGENERATED CODE SECTION: FAST_ACCESS*/

    }
}
