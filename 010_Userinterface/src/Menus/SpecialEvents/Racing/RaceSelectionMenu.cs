/*
 * Shows one racing cup at a time in a centre panel, with previews of the previous and next cups on
 * either side, wrapping around the owner's cup list. Horizontal drags slide a shared container
 * holding all three panels. Releasing far enough starts a swipe tween to the neighbouring cup;
 * otherwise a spring-back tween returns the container. Advance plays these tweens, and when a
 * swipe ends it recentres the layout and reloads panel content. The cup arrives on push, and the
 * menu listens for cup and token changes until it is removed or a race starts.
 */
using Game.Components.Gameplay.MiniGames.Events;
using Game.Data.MiniGameEvents;
using Game.Motion;
using Game.Tutorial;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using System;
using System.Collections.Generic;
using System.Linq;
using UserInterface.Animations;
using UserInterface.Assets;
using UserInterface.Bridges;
using UserInterface.Bridges.Inventory;
using UserInterface.Controls;
using UserInterface.Menus.HUD;
using UserInterface.Menus.TLEProgressiveRewards;
using UserInterface.Popups;
using UserInterface.Utilities;
using UserInterface.Widgets;
using ICup = Game.Components.Gameplay.MiniGames.Events.SpeedControlEventComponent.ICup;
using static Ixtarex.Engine.Component;

namespace UserInterface.Menus.SpecialEvents.Racing
{
    public class RaceSelectionMenu : MenuBase
    {
        /// <summary>
        /// The only interactive panel; the left and right panels are non-interactive previews of
        /// the neighbouring cups.
        /// </summary>
        private RaceView _currentRace;
        private RaceView _leftRace;
        private RaceView _rightRace;
        /// <summary>
        /// Captured in Init; every drag limit, swipe target and recentring position is measured
        /// from its X.
        /// </summary>
        private Rectangle _stageBounds;
        /// <summary>
        /// Holds all three panels, so changing its X slides them together.
        /// </summary>
        private ContainerControl _container;
        /// <summary>
        /// Full-stage overlay shown once a race starts; its visibility also blocks the back key.
        /// </summary>
        private ContainerControl _spinner;
        /// <summary>
        /// Cup shown in the centre panel; set on push, replaced by NextCup or PreviousCup before
        /// their swipe plays, and cleared on removal.
        /// </summary>
        private ICup _cup;
        private InventoryBridge _inventory = null;

        private const float _windowSpacing = 15f;
        private const float _spinnerSize = 100f;
        private const float _swipeDuration = 0.3f;
        private const float _springBackDuration = 0.3f;
        /// <summary>
        /// Release threshold: ending a drag 250 or more from the stage X picks a neighbour, so with
        /// stage X 0, releasing at -300 goes to the next cup and -200 springs back.
        /// </summary>
        private const float _minContainerDrag = 250f;
        /// <summary>
        /// Drags are clamped to 500 either side of the stage X.
        /// </summary>
        private const float _maxContainerDrag = 500f;

        /// <summary>
        /// Set only when a primary touch begins over the panel strip while no swipe is running.
        /// </summary>
        private bool _isDragging = false;
        private Vector2 _lastTouchPos;
        /// <summary>
        /// Each tween is non-null only while it animates; Advance clears it once Play reports it
        /// has finished.
        /// </summary>
        private Tween<float> _springBack = null;
        private Tween<float> _swipe = null;

        protected MenuInteractions Interactions => Root?.GetBridge<MenuInteractions>();

        public ICup Cup => _cup;

        public RaceSelectionMenu()
        {
            IsKeepingBelowVisible = true;
            // Hooked here so the cup and token handlers added in OnPush are removed when the menu
            // leaves the stage.
            RemovedFromStage += OnRemoved;
        }

        protected override void Init()
        {
            base.Init();

            _stageBounds = LocalViewport;
            // Nearly invisible full-stage layer under the panels; a touch ending on it closes the
            // menu.
            Sprite backgroundView = new Sprite();
            AddChild(backgroundView);
            Draw.DrawRectangle(_stageBounds, 0x152E43, backgroundView);
            backgroundView.Alpha = 0.00001f;

            _container = new ContainerControl();
            // The container sits below the HUD top bar, so its height leaves out that bar.
            _container.AnchorBounds = new Rectangle(0, 0, _stageBounds.Width, _stageBounds.Height - HUD.HUD.topBarHeight);
            _container.X = _stageBounds.X;
            _container.Y = _stageBounds.Y + HUD.HUD.topBarHeight;
            _container.MouseEnabled = false;
            this.AddChild(_container);

            Vector2 raceSize = MenuUtils.GetMenuSize(_stageBounds, 65);
            _currentRace = new RaceView(raceSize.X, raceSize.Y);
            _currentRace.Y = (_container.AnchorBounds.Height - raceSize.Y) / 2;
            _currentRace.X = (_container.AnchorBounds.Width - raceSize.X) / 2;
            _currentRace.closeButton.onClick += CloseWindow;
            _currentRace.nextCupButton.onClick += NextCup;
            _currentRace.previousCupButton.onClick += PreviousCup;

            // Only the centre panel's events are wired; the side panels have their buttons hidden
            // and input disabled.
            _currentRace.onStartRace += StartRace;
            _currentRace.onBuyTokens += BuyTokens;
            _currentRace.onSkipCooldown += SkipCooldown;
            _currentRace.onShowRewards += ShowRewards;

            _container.AddChild(_currentRace);

            _leftRace = new RaceView(raceSize.X, raceSize.Y);
            _leftRace.Y = (_container.AnchorBounds.Height - raceSize.Y) / 2;
            // Left preview sits one panel width plus spacing to the left of the centre panel; the
            // right one mirrors it.
            _leftRace.X = _currentRace.X - raceSize.X - _windowSpacing;
            _leftRace.closeButton.Visible = _leftRace.nextCupButton.Visible = _leftRace.previousCupButton.Visible = false;
            _leftRace.MouseEnabled = _leftRace.MouseChildren = false;
            _container.AddChild(_leftRace);

            _rightRace = new RaceView(raceSize.X, raceSize.Y);
            _rightRace.Y = (_container.AnchorBounds.Height - raceSize.Y) / 2;
            _rightRace.X = _currentRace.X + raceSize.X + _windowSpacing;
            _rightRace.closeButton.Visible = _rightRace.nextCupButton.Visible = _rightRace.previousCupButton.Visible = false;
            _rightRace.MouseEnabled = _rightRace.MouseChildren = false;
            _container.AddChild(_rightRace);

            // Added after the container, so the spinner draws above the panels.
            CreateSpinner(_stageBounds);

            backgroundView.TouchEnd += (object sender, TouchEventArgs touchEvent) => { CloseWindow(); };

            // Advance sets this again on every frame, so the menu keeps ticking while tweens run.
            NeedsAdvance = true;

            CaptureTouchBegin += OnCaptureTouchBegin;
            CaptureTouchMove += OnCaptureTouchMove;
            CaptureTouchEnd += OnCaptureTouchEnd;
        }

        private void OnCaptureTouchBegin(object sender, TouchEventArgs touchEvent)
        {
            if (touchEvent.PrimaryTouch && _swipe == null)
            {
                // Hit area spans the full container width at the centre panel's height, so touches
                // on either preview also start a drag.
                var raceRect = new Rectangle(_container.X, _container.Y + _currentRace.Y, _container.AnchorBounds.Width, _currentRace.AnchorBounds.Height);
                if (raceRect.ContainsPoint(touchEvent.StagePos))
                {
                    _isDragging = true;
                    _lastTouchPos = touchEvent.StagePos;
                }
            }
        }

        private void OnCaptureTouchMove(object sender, TouchEventArgs touchEvent)
        {
            if (touchEvent.PrimaryTouch && _isDragging)
            {
                // Only the horizontal part of the movement since the last event is applied.
                var delta = touchEvent.StagePos - _lastTouchPos;
                _lastTouchPos = touchEvent.StagePos;

                _container.X += delta.X;
                if (_container.X < _stageBounds.X - _maxContainerDrag)
                {
                    _container.X = _stageBounds.X - _maxContainerDrag;
                }
                else if (_container.X > _stageBounds.X + _maxContainerDrag)
                {
                    _container.X = _stageBounds.X + _maxContainerDrag;
                }
            }
        }

        private void OnCaptureTouchEnd(object sender, TouchEventArgs touchEvent)
        {
            if (touchEvent.PrimaryTouch && _isDragging)
            {
                _isDragging = false;

                // Dragging left past the threshold moves to the next cup, and dragging right moves
                // to the previous one.
                if (_container.X <= _stageBounds.X - _minContainerDrag)
                {
                    NextCup();
                }
                else if (_container.X >= _stageBounds.X + _minContainerDrag)
                {
                    PreviousCup();
                }
                else
                {
                    // Eases from wherever the drag was released back to the stage X.
                    _springBack = new Tween<float>(TimeSpan.FromSeconds(_springBackDuration),
                                                   _container.X,
                                                   _stageBounds.X,
                                                   Interpolation.Lerp,
                                                   Quadratic.EaseInOut);

                    _springBack.OnUpdate += SpringBackUpdate;
                }
            }
        }

        private void SpringBackUpdate(float value, float progress)
        {
            _container.X = value;
        }

        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);
            NeedsAdvance = true;
            // A running swipe takes priority, so the spring-back is not played in a frame where a
            // swipe is still active.
            if (_swipe != null && !_swipe.Play(dt))
            {
                _swipe = null;

                // The swipe left the container one panel over and moved one side panel across.
                // Resetting both and refreshing puts the new cup in the centre and its neighbours
                // on each side, so nothing visibly jumps.
                _container.X = _stageBounds.X;
                _leftRace.X = _currentRace.X - _currentRace.AnchorBounds.Width - _windowSpacing;
                _rightRace.X = _currentRace.X + _currentRace.AnchorBounds.Width + _windowSpacing;
                Refresh();

                Interactions.StateChanged(MenusTypes.TIMELESS_RACING, MenuInteractions.MenuStates.Changed);
            }
            else if (_springBack != null && !_springBack.Play(dt))
            {
                _springBack = null;
            }
        }

        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);

            // The push parameter must be an ICup; anything else leaves _cup null, and the next
            // line throws.
            _cup = e.Param as ICup;
            _inventory = Root.GetBridge<InventoryBridge>();
            _cup.Owner.OnCupsChanged += Refresh;
            _cup.Owner.OnCupChanged += OnCupChanged;
            _inventory.Inventory.OnTokenChanged += OnTokenChanged;

            Refresh();

            Interactions.StateChanged(MenusTypes.TIMELESS_RACING, MenuInteractions.MenuStates.Shown);
        }

        protected override void OnPop(object sender, EventArgs e)
        {
            base.OnPop(sender, e);

            Interactions.StateChanged(MenusTypes.TIMELESS_RACING, MenuInteractions.MenuStates.Hidden);
        }

        private void OnRemoved(object sender, EventArgs e)
        {
            // StartRace may already have removed these handlers; removing a handler that is not
            // subscribed does nothing for standard events.
            _cup.Owner.OnCupsChanged -= Refresh;
            _cup.Owner.OnCupChanged -= OnCupChanged;
            _inventory.Inventory.OnTokenChanged -= OnTokenChanged;
            _cup = null;
        }
        
        public override void OnBackKeyPress()
        {
            // While the race-start spinner shows, the back key does nothing.
            if (!_spinner.Visible)
                MenuStack.Pop();
        }

        private void OnEventStateChanged(object sender, StatusChangedArgs e)
        {
            CloseWindow();
        }

        private void OnTokenChanged(Game.Data.Token token, int oldQuantity, int newQuantity, Game.Components.PlayerProfile.InventoryComponent.OperationContext.EReason reason)
        {
            // Any token change except coins reloads all three panels.
            if (token.Type != Game.Data.Token.EType.COIN)
            {
                Refresh();
            }
        }

        private void OnCupChanged(ICup cup)
        {
            // Matched by Index, and only changes to the centred cup trigger a reload.
            if (cup.Index == _cup.Index)
            {
                Refresh();
            }
        }

        private void PreviousCup()
        {
            // _cup switches at once, but the panels keep their old content until the swipe ends.
            // The left preview already shows this cup, so sliding right lets it land in the centre
            // slot.
            int index = PreviousIndex();

            _cup = _cup.Owner.Cups.ElementAt<ICup>(index);

            _swipe = new Tween<float>(TimeSpan.FromSeconds(_swipeDuration),
                                      _container.X,
                                      _stageBounds.X + _currentRace.AnchorBounds.Width + _windowSpacing,
                                      Interpolation.Lerp,
                                      Quadratic.EaseOut);

            _swipe.OnUpdate += PreviousCupSwipeUpdate;

            // Cancels any spring-back and drag so they cannot fight the swipe over the container's
            // X.
            _springBack = null;
            _isDragging = false;
        }

        private int PreviousIndex()
        {
            // Wraps to the last cup, so with four cups, index 0 gives 3. This assumes Index
            // matches the cup's position in Owner.Cups.
            if (_cup.Index - 1 < 0)
            {
                return _cup.Owner.Cups.Count() - 1;
            }
            return _cup.Index - 1;
        }

        private void PreviousCupSwipeUpdate(float value, float progress)
        {
            _container.X = value;

            // Once past halfway, the right panel jumps to the far left, beyond the left preview,
            // to fill the space coming into view. The X comparison makes this happen only once.
            if (progress > 0.5f && _rightRace.X > _currentRace.X)
            {
                _rightRace.X = _leftRace.X - _currentRace.AnchorBounds.Width - _windowSpacing;
            }
            else if (progress > 0.9f)
            {
                // After the jump, updates past 90% snap the container to the final offset of panel
                // width plus spacing, for example stage X + 615 for a 600-wide panel.
                _container.X = _stageBounds.X + _currentRace.AnchorBounds.Width + _windowSpacing;
            }
        }

        private void NextCup()
        {
            int index = NextIndex();

            _cup = _cup.Owner.Cups.ElementAt<ICup>(index);

            // Mirror of PreviousCup: slides left by one panel width plus spacing, so the right
            // preview lands in the centre slot.
            _swipe = new Tween<float>(TimeSpan.FromSeconds(_swipeDuration),
                                      _container.X,
                                      _stageBounds.X - _currentRace.AnchorBounds.Width - _windowSpacing,
                                      Interpolation.Lerp,
                                      Quadratic.EaseOut);

            _swipe.OnUpdate += NextCupSwipeUpdate;

            _springBack = null;
            _isDragging = false;
        }

        private int NextIndex()
        {
            // Wraps forward, so with four cups, index 3 gives 0.
            return (_cup.Index + 1) % _cup.Owner.Cups.Count();
        }

        private void NextCupSwipeUpdate(float value, float progress)
        {
            _container.X = value;

            // Once past halfway, the left panel jumps to the far right to fill the space coming
            // into view.
            if (progress > 0.5f && _leftRace.X < _currentRace.X)
            {
                _leftRace.X = _rightRace.X + _currentRace.AnchorBounds.Width + _windowSpacing;
            }
            else if (progress > 0.9f)
            {
                _container.X = _stageBounds.X - _currentRace.AnchorBounds.Width - _windowSpacing;
            }
        }

        private void Refresh()
        {
            // Once the event is no longer in progress, the menu closes instead of showing stale
            // cups.
            if (_cup.Owner.State != EventComponent.EEventState.InProgress)
            {
                CloseWindow();
                return;
            }

            // Clears the previous registration first so start buttons from earlier content are not
            // kept. Then the start buttons of all three panels are registered. With a single cup,
            // all three panels show that same cup.
            Interactions.ClearRegisteredControl(MenusTypes.TIMELESS_RACING_SELECTION, null);
            var butonList = new List<FancyButton>();
            _currentRace.SetContent(_cup, _inventory);
            butonList.AddRange(_currentRace.StartButtonList);

            _leftRace.SetContent(_cup.Owner.Cups.ElementAt<ICup>(PreviousIndex()), _inventory);
            butonList.AddRange(_leftRace.StartButtonList);

            _rightRace.SetContent(_cup.Owner.Cups.ElementAt<ICup>(NextIndex()), _inventory);
            butonList.AddRange(_rightRace.StartButtonList);

            Interactions.RegisterControl(MenusTypes.TIMELESS_RACING_SELECTION, butonList.ToArray());
        }

        private void StartRace(SpeedControlToken driver)
        {
            Interactions.StateChanged(MenusTypes.TIMELESS_RACING, MenuInteractions.MenuStates.ButtonPressed);

            // The spinner is never hidden again here, so it stays up until the menu is removed.
            // The handlers are dropped first so changes caused by starting the race no longer
            // refresh or close this menu.
            _spinner.Visible = true;
            _cup.Owner.OnCupsChanged -= Refresh;
            _cup.Owner.OnCupChanged -= OnCupChanged;
            _inventory.Inventory.OnTokenChanged -= OnTokenChanged;
            _cup.Owner.StartRace(_cup, driver.DriverToken);
        }

        private void BuyTokens(SpeedControlToken driver)
        {
            // Opens the driver purchase popup for the event that owns the current cup and for the
            // chosen driver token.
            var param = new BuyDriversParam();
            param.eventComponent = _cup.Owner;
            param.token = driver;
            Root.PopupManager.ShowPopup(new PopupData(typeof(BuyDriversPopup), param));
        }

        private void SkipCooldown()
        {
            // Only requests the skip; the panels update through the cup change events.
            _cup.Owner.SkipCupTimer(_cup);
        }

        private void ShowRewards()
        {
            // The rewards menu receives the event owner, not the cup.
            MenuStack.Push(typeof(TLEProgressiveRewardsMenu), _cup.Owner);
        }

        private void CreateSpinner(Rectangle stageBounds)
        {
            _spinner = new ContainerControl();
            // Covers the whole stage so it blocks touches on everything beneath it while shown.
            _spinner.AnchorBounds = new Rectangle(0f, 0f, stageBounds.Width, stageBounds.Height);
            _spinner.X = stageBounds.X;
            _spinner.Y = stageBounds.Y;

            // Dim half-transparent backdrop behind the spinning image.
            var bg = Draw.DrawRectangle(_spinner.AnchorBounds, 0, null);
            bg.Alpha = 0.5f;
            _spinner.AddChild(bg);

            var spinBackground = new Spin(_spinnerSize, _spinnerSize, 0.5f, Linear.EaseNone);
            // Centres the spinner on the stage.
            spinBackground.X = (_spinner.AnchorBounds.Width - spinBackground.AnchorBounds.Width) / 2;
            spinBackground.Y = (_spinner.AnchorBounds.Height - spinBackground.AnchorBounds.Height) / 2;
            spinBackground.Start();

            _spinner.AddChild(spinBackground);

            var bitmapForSpinner = new BitmapBase(common.spinner);
            bitmapForSpinner.Width = _spinnerSize;
            bitmapForSpinner.Height = _spinnerSize;

            spinBackground.spinnyContainer.AddChild(bitmapForSpinner);

            AddChild(_spinner);
            _spinner.Visible = false;
        }

        private void CloseWindow()
        {
            // Pops whatever menu is on top of the stack, so this assumes this menu is the top one.
            MenuStack.Pop();
        }
    }
}
