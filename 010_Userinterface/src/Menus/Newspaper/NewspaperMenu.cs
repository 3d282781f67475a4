/*
 * Shows the market newspaper as a two-page magazine whose ads are laid out into pages and turned
 * by dragging them. OnPush fetches the newspaper from the market bridge, and Refresh passes its
 * ads to GeneratePages, which builds the page list, resets the spread to the cover and starts
 * OpenMagazine's automatic opening flip. Touch begin fills the two flip views with the sheet about
 * to turn, touch move rotates one of them by the drag distance, and touch end or the pause timer
 * starts either a flip tween or a spring-back tween. Advance plays the active tween and, when it
 * ends, hides the flip views and lets RefreshPage redraw the static spread from _currentPage.
 * Tapping an ad calls LoadTycoon with its FedId, and the close button or a backdrop tap closes the
 * market and pops the menu.
 */
using System.Collections.Generic;
using Game.Components.Market;
using Easing = Ixtarex.Engine.UI.Animation.Easing;
using Game.Data;
using Game.Data.Extensions;
using Game.Motion;
using Game.Online;
using Game.Tutorial;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Bridges;
using UserInterface.Bridges.Market;
using UserInterface.Controls;
using UserInterface.Menus.HUD;
using UserInterface.Prompts;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Ixtarex.Aspects;

namespace UserInterface.Menus.Newspaper {
    /// <summary>
    /// Spread state lives in _currentPage, the index of the left-hand page of the open spread,
    /// which moves in steps of two between the cover index -2 and the page count, where the back
    /// cover shows.
    /// </summary>
    [Aspect(Aspect.AspectScope.Instance)]
    class NewspaperMenu : MenuBase {
        /// <summary>
        /// Fetched from the menu root in OnPush; while it is null no newspaper is loaded and no
        /// change events arrive.
        /// </summary>
        private MarketBridge _market;

        private ContainerControl _container;
        private ContainerControl _window;
        /// <summary>
        /// Created in Refresh only while a free newspaper is still counting down, and stopped when
        /// the menu leaves the stage.
        /// </summary>
        private Timer _refreshTimer;

        /// <summary>
        /// One entry per printed page, each holding the ads drawn on it; GeneratePages rebuilds it
        /// and leaves an even count of at least two.
        /// </summary>
        private List<List<AdData>> _pages = new List<List<AdData>>();

        /// <summary>
        /// Looked up on each access and null while the menu has no Root, which is why every caller
        /// uses ?..
        /// </summary>
        private MenuInteractions _interactions {
            get { return Root?.GetBridge<MenuInteractions>(); }
        }

        /// <summary>
        /// -2 (_indexPageCover) means the closed front cover, and any value at or above
        /// _indexPageBack, which GeneratePages sets to the page count, means the back cover; with 4
        /// pages the states run -2, 0, 2, 4.
        /// </summary>
        private int _currentPage = 0, _indexPageCover = -2, _indexPageBack = 0;
        private NewspaperPageView _leftPage, _rightPage;
        /// <summary>
        /// Overlays at the same positions as the static pages, visible only while a sheet is
        /// dragged or animated; each one plays one face of the turning sheet.
        /// </summary>
        private NewspaperPageView _leftPageFlip, _rightPageFlip;
        /// <summary>
        /// Advance plays at most one of these per frame: the flip blocks new drags, and the
        /// spring-back returns a released sheet to flat.
        /// </summary>
        private Tween<float> _pageFlip, _springBack;
        private Vector2 _startTouchPos;
        /// <summary>
        /// Touching is set when a touch begins inside a page zone, and dragging is set only once it
        /// moves; only the dragging flags make a release flip the page or spring it back.
        /// </summary>
        private bool _isDraggingLeftPage = false, _isDraggingRightPage = false, _isTouchingLeftPage = false, _isTouchingRightPage = false;
        /// <summary>
        /// True during the automatic cover-opening flip, so that GeneratePages keeps _currentPage
        /// and refills the flip views instead of going back to the cover.
        /// </summary>
        private bool _isMagazineOpening = false;

        /// <summary>
        /// Set when an ad starts loading, and nothing in this class clears it, so every later ad
        /// tap is ignored.
        /// </summary>
        private bool _isLoadingLauched = false;

        private const float _marginH = 1f;
        private const float _marginV = 2f;

        /// <summary>
        /// Subscribed on touch begin and restarted on every move, so it only ticks after the finger
        /// has held still for one interval mid-drag.
        /// </summary>
        Timer _pageSlideTimer = new Timer(270);

        private const float _skipButtonWidth = 270f;
        private const float _skipButtonHeight = 80f;

        private const int _smallAdsPerLarge = 3;

        /// <summary>
        /// Durations in seconds for the drag-triggered flip and for the spring-back; the automatic
        /// opening flip uses its own one-second duration.
        /// </summary>
        private const float _flipDuration = 0.6f;
        private const float _springBackDuration = 0.3f;

        /// <summary>
        /// A release needs 150 units of horizontal travel toward the spine to turn the page. Drag
        /// is capped at 800, which times 0.1 gives at most 80 degrees, so a dragged sheet never
        /// reaches the 90-degree point where a flip swaps views.
        /// </summary>
        private const float _minPageDrag = 150f;
        private const float _maxPageDrag = 800f;
        private const float _pageRotationMult = 0.1f;

        public NewspaperMenu() {
            IsKeepingBelowVisible = true;
        }

        protected override void Init() {
            base.Init();
            
            Rectangle viewport = LocalViewport;
            
            Sprite background = new Sprite();
            AddChild(background);
            Draw.DrawRectangle(viewport, 0x00000000, background);
            
            // Near-zero alpha keeps the full-viewport rectangle practically invisible while it
            // stays in place as the backdrop whose tap closes the menu.
            background.Alpha = 0.00001f;
            
			_container = new ContainerControl();
			// The container fills the viewport below the HUD top bar, and the newspaper window is
			// centred in that remaining area.
			_container.AnchorBounds = new Rectangle(0f, 0f, viewport.Width, viewport.Height - HUD.HUD.topBarHeight);
			_container.X = viewport.X;
			_container.Y = viewport.Y + HUD.HUD.topBarHeight;
			AddChild(_container);
            
            Vector2 newspaperSize = MenuUtils.GetMenuSize(LocalViewport, 20f, 0f);

            _window = new ContainerControl();
            _window.AnchorBounds = new Rectangle(0f, 0f, newspaperSize.X, newspaperSize.Y);
            _window.AnchorReference = AnchorReference.Parent;
            _window.HAnchor = HorizontalAnchor.Center;
            _window.VAnchor = VerticalAnchor.Center;
            _container.AddChild(_window);
            // Each page gets half the window width minus both horizontal margins. With a 1000 by
            // 600 window a page is 498 by 596, the left page spans x 2 to 500, and the right page
            // starts at 500.
            var height = _window.AnchorBounds.Height - 2 * _marginV;
            var width = (_window.AnchorBounds.Width / 2) - 2 * _marginH;
            _leftPage = new NewspaperPageView(width, height, false);
            _leftPage.X = 2 * _marginH;
            _leftPage.Y = _marginV;
            _leftPage.selectAd += SelectAd;
            _window.AddChild(_leftPage);

            _rightPage = new NewspaperPageView(width, height, true);
            _rightPage.X = _window.AnchorBounds.Width / 2;
            _rightPage.Y = _marginV;
            _rightPage.selectAd += SelectAd;
            _window.AddChild(_rightPage);

            // The flip views lie exactly over the static pages and start hidden; the touch
            // handlers fill and reveal them before a page turns.
            _leftPageFlip = new NewspaperPageView(width, height, false);
            _leftPageFlip.X = 2 * _marginH;
            _leftPageFlip.Y = _marginV;
            _leftPageFlip.Visible = false;
            _leftPageFlip.selectAd += SelectAd;
            _window.AddChild(_leftPageFlip);

            _rightPageFlip = new NewspaperPageView(width, height, true);
            _rightPageFlip.X = _window.AnchorBounds.Width / 2;
            _rightPageFlip.Y = _marginV;
            _rightPageFlip.Visible = false;
            _rightPageFlip.selectAd += SelectAd;
            _window.AddChild(_rightPageFlip);

            float closeButtonHeight = height * .14f;
            float closeButtonWidth = height * .09f;
            FancyButton closeButton = MenuUtils.CreateBitmapButton(closeButtonHeight, closeButtonWidth,"Menus/assets/png/"+Assets.magazine.btn_close_magazine);
            // Copying ScaleY into ScaleX keeps the button bitmap's proportions.
            closeButton.ScaleX = closeButton.ScaleY;
            // Its left edge sits half a button width plus 14 units inside the right page's outer
            // edge.
            closeButton.X = _rightPage.X + width - closeButton.Width / 2 - 14f;
            closeButton.Y = _marginV + (height * 0.005f);
            closeButton.onClick += CloseWindow;
            _window.AddChild(closeButton);

			background.TouchTap += OnBlockerTouchEnd;

            // Page tweens only advance through Advance, which re-arms this flag on every call.
            NeedsAdvance = true;

            // Page dragging: begin prepares the flip views, move rotates them, and end chooses
            // between a flip and a spring-back.
            CaptureTouchBegin += OnCaptureTouchBegin;
            CaptureTouchMove += OnCaptureTouchMove;
            CaptureTouchEnd += OnCaptureTouchEnd;

            // Unsubscribing from the market and stopping the refresh timer happen when the menu
            // leaves the stage, not in OnPop.
            RemovedFromStage += OnRemoved;

            // Starting state before any data arrives: the closed cover is on the right flip view
            // and there is no left page. GeneratePages later sets _currentPage to the cover index.
            _rightPageFlip.ShowCover();
            _leftPageFlip.Visible = false;
            _rightPageFlip.Visible = true;
            _leftPage.Visible = false;
            _rightPageFlip.RotationY = 0f;
            _currentPage = 0;
        }

        /// <summary>
        /// Plays the one-second flip that opens the cover onto the first two pages. It is reached
        /// from GeneratePages with _currentPage at -2, so the guard only needs more than one page,
        /// and its OnFinish handler clears the opening flag.
        /// </summary>
        private void OpenMagazine() {
            if (_pages.Count > (_currentPage + 3)) {
                _isMagazineOpening = true;
                _rightPageFlip.ShowCover();
                // Indices are taken while _currentPage is still -2, so the left flip view gets
                // page 0 labelled 1 and the static right page gets page 1 labelled 2.
                _leftPageFlip.RefreshContent(_pages[_currentPage + 2], _currentPage + 3, _pages.Count);
                _rightPage.RefreshContent(_pages[_currentPage + 3], _currentPage + 4, _pages.Count);
                _leftPageFlip.Visible = false;
                _rightPageFlip.Visible = true;

                _rightPageFlip.RotationY = 0f;
                // Only now does the spread index move to the first pages; NextPageFlipUpdate swaps
                // from the cover face to the left flip view at 90 degrees.
                _currentPage = 0;
                    
                HUDTrackerUtils.Tracker?.CustomEvent(nameof(NewspaperMenu), "OnPageFlip", Game.Components.Utils.HUDTrackerComponent.MenuEventType.MenuPush);
                
                // Advance plays this tween and, once it ends, hides both flip views and redraws
                // the spread.
                _pageFlip = new Tween<float>(System.TimeSpan.FromSeconds(1.0f), _rightPageFlip.RotationY, 180, Game.Motion.Interpolation.Lerp, Easing.Quadratic.EaseOut);
                _pageFlip.OnUpdate += NextPageFlipUpdate;
                _pageFlip.OnFinish += OnInitPageFlipCompleted;
            }
        }
        /// <summary>
        /// Clears the opening flag so that later rebuilds return to the cover again, redraws the
        /// spread, and detaches both handlers from the finished tween.
        /// </summary>
        private void OnInitPageFlipCompleted() {
            _isMagazineOpening = false;
            RefreshPage();
            _pageFlip.OnUpdate -= NextPageFlipUpdate;
            _pageFlip.OnFinish -= OnInitPageFlipCompleted;
        }
        private void OnBlockerTouchEnd(object sender, TouchEventArgs touchEvent) {
            CloseWindow();
        }

        /// <summary>
        /// Prepares the flip views for a possible page turn when the primary touch lands on a page,
        /// and does nothing while a flip tween runs. For a turn in either direction, the flip view
        /// takes the current page and the views underneath take what the turn will reveal. Touches
        /// on the left of the cover or the right of the back cover return early, because nothing
        /// lies beyond them.
        /// </summary>
        private void OnCaptureTouchBegin(object sender, TouchEventArgs touchEvent) {
            if (touchEvent.PrimaryTouch && _pageFlip == null) {
                // Subscribed here, but the move handler's Restart is what arms the timer, so a
                // touch that never moves cannot spring anything back.
                _pageSlideTimer.Tick += OnPageSlideTimer;

                // Hit zones in stage space: the left one is a page wide from the container's left
                // edge, the right one starts at the container's horizontal midpoint, and both are
                // as tall as the window.
                Rectangle leftPageZone = new Rectangle(_container.X, _container.Y + _window.Y, _leftPage.AnchorBounds.Width, _window.AnchorBounds.Height);
                Rectangle rightPageZone = new Rectangle(_container.X + (_container.AnchorBounds.Width / 2), _container.Y + _window.Y, _rightPage.AnchorBounds.Width, _window.AnchorBounds.Height);

                if (leftPageZone.ContainsPoint(touchEvent.StagePos)) {
                    if (_currentPage == _indexPageCover)
                        return;
                    _isTouchingLeftPage = true;
                    _startTouchPos = touchEvent.StagePos;
                    // First spread (_currentPage 0): turning back reveals the cover, so the right
                    // flip view is set to the cover, and the static left page hides because
                    // nothing lies under it.
                    if (_currentPage - 2 <= _indexPageCover) {
                        _leftPage.Visible = false;
                        _rightPageFlip.ShowCover();
                        _leftPageFlip.RefreshContent(_pages[_currentPage], _currentPage + 1, _pages.Count);
                        _rightPageFlip.Visible = false;
                        _leftPageFlip.Visible = true;
                        _leftPageFlip.RotationY = 0f;
                    } else if (_currentPage < _pages.Count) {
                        _leftPage.RefreshContent(_pages[_currentPage - 2], _currentPage - 1, _pages.Count);
                        _rightPageFlip.RefreshContent(_pages[_currentPage - 1], _currentPage, _pages.Count);
                        _leftPageFlip.RefreshContent(_pages[_currentPage], _currentPage + 1, _pages.Count);
                        _rightPageFlip.Visible = false;
                        _leftPageFlip.Visible = true;
                        _leftPageFlip.RotationY = 0f;
                    } else {
                        _leftPageFlip.ShowBack();
                        _leftPage.RefreshContent(_pages[_currentPage - 2], _currentPage - 1, _pages.Count);
                        _rightPageFlip.RefreshContent(_pages[_currentPage - 1], _currentPage, _pages.Count);
                        _rightPageFlip.Visible = false;
                        _leftPageFlip.Visible = true;
                        _leftPageFlip.RotationY = 0f;
                    }
                } else if (rightPageZone.ContainsPoint(touchEvent.StagePos)) {
                    if (_currentPage == _indexPageBack) {
                        return;
                    }
                    _isTouchingRightPage = true;
                    _startTouchPos = touchEvent.StagePos;
                    // Last spread: the right flip view shows the current right page, its reverse
                    // is the back cover, and the static right page hides. With 4 pages and
                    // _currentPage 2 the flip view shows page 3. With at least two pages this test
                    // can never match the cover index, so it is safe to check first.
                    if (_currentPage >= _indexPageBack - 2) {
                        _leftPageFlip.ShowBack();
                        _rightPageFlip.RefreshContent(_pages[_currentPage + 1], _currentPage + 2, _pages.Count);
                        _leftPageFlip.Visible = false;
                        _rightPageFlip.Visible = true;
                        _rightPage.Visible = false;
                        _rightPageFlip.RotationY = 0f;
                    } else if (_currentPage == _indexPageCover) {
                        _rightPageFlip.ShowCover();
                        _leftPageFlip.RefreshContent(_pages[_currentPage + 2], _currentPage + 3, _pages.Count);
                        _rightPage.RefreshContent(_pages[_currentPage + 3], _currentPage + 4, _pages.Count);
                        _leftPageFlip.Visible = false;
                        _rightPageFlip.Visible = true;
                        _rightPageFlip.RotationY = 0f;
                    } else {
                        _rightPageFlip.RefreshContent(_pages[_currentPage + 1], _currentPage + 2, _pages.Count);
                        _leftPageFlip.RefreshContent(_pages[_currentPage + 2], _currentPage + 3, _pages.Count);
                        _rightPage.RefreshContent(_pages[_currentPage + 3], _currentPage + 4, _pages.Count);
                        _leftPageFlip.Visible = false;
                        _rightPageFlip.Visible = true;
                        _rightPageFlip.RotationY = 0f;
                    }
                }
            }
        }

        /// <summary>
        /// Runs when the finger rests for one timer interval mid-drag, and returns the sheet to
        /// flat as if it had been released short. Clearing every touch flag means the rest of the
        /// gesture neither rotates the page nor turns it on release.
        /// </summary>
        private void OnPageSlideTimer(object sender, System.EventArgs e) {
            _pageSlideTimer.Tick -= OnPageSlideTimer;
            _pageSlideTimer.Stop();

            HUDTrackerUtils.Tracker?.CustomEvent(nameof(NewspaperMenu), "OnPageSpringback", Game.Components.Utils.HUDTrackerComponent.MenuEventType.MenuPush);
            
            if (_isDraggingLeftPage) {
                _springBack = new Tween<float>(System.TimeSpan.FromSeconds(_springBackDuration), _leftPageFlip.RotationY, 0f, Game.Motion.Interpolation.Lerp, Easing.Quadratic.EaseInOut);
                _springBack.OnUpdate += SpringBackLeftPageUpdate;
            } else {
                _springBack = new Tween<float>(System.TimeSpan.FromSeconds(_springBackDuration), _rightPageFlip.RotationY, 0f, Game.Motion.Interpolation.Lerp, Easing.Quadratic.EaseInOut);
                _springBack.OnUpdate += SpringBackRightPageUpdate;
            }

            _isDraggingLeftPage = false;
            _isDraggingRightPage = false;
            _isTouchingLeftPage = false;
            _isTouchingRightPage = false;
        }

        /// <summary>
        /// Rotates the flip view by the horizontal distance from the touch start, in either
        /// direction: a 300-unit drag gives 30 degrees, and anything past 800 stays at 80. Left
        /// pages get negative angles and right pages positive ones, matching the signs the flip
        /// updates continue from.
        /// </summary>
        private void OnCaptureTouchMove(object sender, TouchEventArgs touchEvent) {
            if (touchEvent.PrimaryTouch) {
                if (_isTouchingLeftPage || _isTouchingRightPage) {
                    // Every move pushes the pause timer back, so only a longer pause springs the
                    // sheet back.
                    _pageSlideTimer.Restart();
                    Vector2 positionDelta = touchEvent.StagePos - _startTouchPos;
                    float distance = System.Math.Abs(positionDelta.X);
                    if (distance > _maxPageDrag)
                        distance = _maxPageDrag;
                    if (_isTouchingLeftPage) {
                        _leftPageFlip.RotationY = -distance * _pageRotationMult;
                        _isDraggingLeftPage = true;
                    } else {
                        _rightPageFlip.RotationY = distance * _pageRotationMult;
                        _isDraggingRightPage = true;
                    }
                }
            }
        }

        /// <summary>
        /// When a drag is released, a right page moved at least 150 units leftward turns forward
        /// and a left page moved at least 150 units rightward turns back; anything else springs
        /// back. Only the signed delta counts here, so a right page dragged rightward rotates
        /// during the drag but still springs back.
        /// </summary>
        private void OnCaptureTouchEnd(object sender, TouchEventArgs touchEvent) {
            if (touchEvent.PrimaryTouch) {
                if (_isDraggingLeftPage || _isDraggingRightPage) {
                    _pageSlideTimer.Tick -= OnPageSlideTimer;
                    _pageSlideTimer.Stop();

                    Vector2 positionDelta = touchEvent.StagePos - _startTouchPos;
                    if (_isDraggingRightPage && -positionDelta.X >= _minPageDrag) {
                        NextPage();
                    } else if (_isDraggingLeftPage && positionDelta.X >= _minPageDrag) {
                        PreviousPage();
                    } else {
                        if (_isDraggingLeftPage) {
                            HUDTrackerUtils.Tracker?.CustomEvent(nameof(NewspaperMenu), "OnPageSpringback", Game.Components.Utils.HUDTrackerComponent.MenuEventType.MenuPush);
                            _springBack = new Tween<float>(System.TimeSpan.FromSeconds(_springBackDuration), _leftPageFlip.RotationY, 0f, Game.Motion.Interpolation.Lerp, Easing.Quadratic.EaseInOut);
                            _springBack.OnUpdate += SpringBackLeftPageUpdate;
                        } else {
                            HUDTrackerUtils.Tracker?.CustomEvent(nameof(NewspaperMenu), "OnPageSpringback", Game.Components.Utils.HUDTrackerComponent.MenuEventType.MenuPush);
                            _springBack = new Tween<float>(System.TimeSpan.FromSeconds(_springBackDuration), _rightPageFlip.RotationY, 0f, Game.Motion.Interpolation.Lerp, Easing.Quadratic.EaseInOut);
                            _springBack.OnUpdate += SpringBackRightPageUpdate;
                        }
                    }

                    _isDraggingLeftPage = false;
                    _isDraggingRightPage = false;
                    _isTouchingLeftPage = false;
                    _isTouchingRightPage = false;
                } else {
                    // A touch without a drag detaches the timer handler so that a later tick
                    // cannot start a spring-back.
                    _pageSlideTimer.Tick -= OnPageSlideTimer;
                    _isTouchingLeftPage = false;
                    _isTouchingRightPage = false;
                }
            }
        }

        /// <summary>
        /// Tween callback that copies the eased angle onto the left flip view as it returns to 0.
        /// </summary>
        private void SpringBackLeftPageUpdate(float value, float progress) {
            _leftPageFlip.RotationY = value;
        }

        private void SpringBackRightPageUpdate(float value, float progress) {
            _rightPageFlip.RotationY = value;
        }

        /// <summary>
        /// On every push, subscribes to newspaper changes, asks the market to open the newspaper,
        /// and builds pages straight away from the newspaper the bridge currently holds.
        /// </summary>
        protected override void OnPush(object sender, MenuEventArgs e) {
            base.OnPush(sender, e);

            _market = Root.GetBridge<MarketBridge>();

            if (_market != null) {
                _market.NewspaperChanged += OnNewspaperChanged;
                _market.OpenNewspaper();

                Refresh(_market.GetNewspaperVO());
            }

            _interactions?.StateChanged(MenusTypes.NEWSPAPER, MenuInteractions.MenuStates.Shown);
        }

        protected override void OnPop(object sender, System.EventArgs e) {
            base.OnPop(sender, e);

            _interactions?.StateChanged(MenusTypes.NEWSPAPER, MenuInteractions.MenuStates.Hidden);
        }

        /// <summary>
        /// Undoes what OnPush and Refresh set up; the refresh timer's tick lambda stays attached,
        /// but the timer is stopped.
        /// </summary>
        private void OnRemoved(object sender, System.EventArgs e) {
            if (_market != null) {
                _market.NewspaperChanged -= OnNewspaperChanged;
            }

            if (_refreshTimer != null) {
                _refreshTimer.Stop();
            }
        }

        /// <summary>
        /// Play returns false once a tween has finished, and at that point the flip views are
        /// hidden and RefreshPage draws the spread for the new _currentPage. Because of the else, a
        /// spring-back only advances on frames with no active flip.
        /// </summary>
        public override void Advance(ref System.TimeSpan dt) {
            base.Advance(ref dt);
            // Re-armed on every call so that Advance keeps running for as long as the menu is
            // shown.
            NeedsAdvance = true;

            if (_pageFlip != null && !_pageFlip.Play(dt)) {
                _pageFlip = null;
                _leftPageFlip.Visible = false;
                _rightPageFlip.Visible = false;
                RefreshPage();
            } else if (_springBack != null && !_springBack.Play(dt)) {
                _springBack = null;
                _leftPageFlip.Visible = false;
                _rightPageFlip.Visible = false;
                RefreshPage();
            }
        }

        private void OnNewspaperChanged(object sender, NewspaperChangedEventArgs args) {
            // A failed change shows an error alert, but the pages are rebuilt from the market's
            // current newspaper in both cases.
            if (!args.success) {
                PromptData data = new PromptData();
				data.title = "ERROR_UNEXPECTED_TITLE".LocString();
				data.subtitle = "ERROR_UNEXPECTED_SUBTITLE".LocString();
				data.desc = "ERROR_UNEXPECTED_DESC".LocString();
                data.promptType = PromptType.Alert;
                data.buttons.Add(new PromptData.ButtonData()
                {
                    name = "menu.OK".LocString(),
                    img = "Menus/assets/png/"+Assets.common.btn_generique_green,
                    callback = null
                });
                Root.PromptManager.ShowPrompt(data);
            }

            Refresh(_market.GetNewspaperVO());
        }

        private void SkipTime() {
			PromptData prompt = new PromptData();
			prompt.promptType = PromptType.Alert;
			prompt.buttons.Add(new PromptData.ButtonData() {
				name = "//Ok",
				img = "Menus/assets/png/" + Assets.common.btn_generique_green,
                callback = OnConfirmSkipTime
			});
			prompt.buttons.Add(new PromptData.ButtonData() {
				name = "//CANCEL",
				img = "Menus/assets/png/" + Assets.common.btn_generique_red,
                callback = null
			});
			prompt.title = "//SKIP";
			prompt.desc = "//ARE YOU SURE YOU WANT OT SPEND MONEY?";
			// The root is found from the stage, and the prompt is skipped if that root or its
			// prompt manager is missing.
			DisplayObjectUtilities.GetRoot(this.Stage)?.PromptManager?.ShowPrompt(prompt);
        }

        private void OnConfirmSkipTime() {
        }

        /// <summary>
        /// Starts a forward turn from the dragged angle to 180 and moves _currentPage on by two
        /// straight away, so the redraw after the tween shows the new spread. From the last spread
        /// this lands on _indexPageBack, and RefreshPage shows the back cover.
        /// </summary>
        private void NextPage() {
            if (_currentPage >= _indexPageBack)
                return;
                
            HUDTrackerUtils.Tracker?.CustomEvent(nameof(NewspaperMenu), "OnPageFlip", Game.Components.Utils.HUDTrackerComponent.MenuEventType.MenuPush);
            
            _pageFlip = new Tween<float>(System.TimeSpan.FromSeconds(_flipDuration), _rightPageFlip.RotationY, 180, Game.Motion.Interpolation.Lerp, Easing.Quadratic.EaseOut);
            _pageFlip.OnUpdate += NextPageFlipUpdate;
            _currentPage += 2;
        }

        /// <summary>
        /// Below 90 degrees the right flip view turns. From 90 on, the left flip view, which holds
        /// the sheet's reverse, takes over at -(180 - value): 120 gives -60, and 180 gives 0, lying
        /// flat on the left.
        /// </summary>
        private void NextPageFlipUpdate(float value, float progress) {
            if (value < 90f) {
                _rightPageFlip.RotationY = value;
            } else {
                _leftPageFlip.Visible = true;
                _rightPageFlip.Visible = false;
                _leftPageFlip.RotationY = (180f - value) * -1f;
            }
        }

        /// <summary>
        /// Mirror of NextPage: tweens the left flip view from its negative drag angle to -180 and
        /// steps _currentPage back by two, so from the first spread it reaches -2, the cover.
        /// </summary>
        private void PreviousPage() {
            if (_currentPage == _indexPageCover)
                return;
            HUDTrackerUtils.Tracker?.CustomEvent(nameof(NewspaperMenu), "OnPageFlip", Game.Components.Utils.HUDTrackerComponent.MenuEventType.MenuPush);
            _pageFlip = new Tween<float>(System.TimeSpan.FromSeconds(_flipDuration), _leftPageFlip.RotationY, -180, Game.Motion.Interpolation.Lerp, Easing.Quadratic.EaseOut);
            _pageFlip.OnUpdate += PreviousPageFlipUpdate;
            _currentPage -= 2;
        }

        /// <summary>
        /// Past -90 the right flip view, which holds the reverse, takes over at 180 + value: -120
        /// gives 60, and -180 gives 0.
        /// </summary>
        private void PreviousPageFlipUpdate(float value, float progress) {
            if (-value < 90f) {
                _leftPageFlip.RotationY = value;
            } else {
                _leftPageFlip.Visible = false;
                _rightPageFlip.Visible = true;
                _rightPageFlip.RotationY = 180f - (value * -1f);
            }
        }

        /// <summary>
        /// Copies the ads into a new list so that GeneratePages can remove items without touching
        /// newspaper.Ads. While a free newspaper is still pending, a new timer with interval 16
        /// replaces any earlier one and calls RefreshTime on each tick.
        /// </summary>
        private void Refresh(NewspaperVO newspaper) {
            GeneratePages(new List<AdVO>(newspaper.Ads.Values));

            if (_market.GetTimeUntilFreeNewspaper() > 0) {
                _refreshTimer?.Stop();
                _refreshTimer = new Timer(16);
                _refreshTimer.Start();
                _refreshTimer.Tick += (s, evt) => RefreshTime();
            }

            RefreshTime();
        }

        /// <summary>
        /// Draws the static pages for _currentPage: the cover on the right at the cover index, the
        /// back cover on the left at or past the end, and otherwise pages _currentPage and
        /// _currentPage + 1 labelled with one-based numbers. Values past the end are snapped back
        /// to the page count, because the right-touch guard compares with equality.
        /// </summary>
        private void RefreshPage() {
            if (_currentPage == _indexPageCover) {
                _rightPage.ShowCover();
                _leftPage.Visible = false;
            } else if (_currentPage >= _indexPageBack) {
                _currentPage = _pages.Count;
                _leftPage.ShowBack();
                _rightPage.Visible = false;
            } else {
                _leftPage.Visible = true;
                _rightPage.Visible = true;
                if (_currentPage < _pages.Count) {
                    _leftPage.RefreshContent(_pages[_currentPage], _currentPage + 1, _pages.Count);
                } else {
                    // An index outside the page list is drawn with null content.
                    _leftPage.RefreshContent(null, _currentPage + 1, _pages.Count);
                }
                if (_currentPage + 1 < _pages.Count) {
                    _rightPage.RefreshContent(_pages[_currentPage + 1], _currentPage + 2, _pages.Count);
                } else {
                    _rightPage.RefreshContent(null, _currentPage + 2, _pages.Count);
                }
            }
        }

        /// <summary>
        /// Lays the ads out into pages. Big posters and car ads are pulled out first; each pass of
        /// the main loop opens a page holding one poster and up to two regular ads, or else one car
        /// ad and up to two regular ads, or else up to four regular ads. Leftover posters and car
        /// ads get pages of their own, and the list is padded so spreads pair up.
        /// </summary>
        private void GeneratePages(List<AdVO> ads) {
            _pages = new List<List<AdData>>();
            
            // Counted before the removals below, so a newspaper holding only posters or car ads
            // still counts as non-empty.
            var adsCount = ads.Count;

            var largeAdsType = Token.EType.HQ_AD_BIG_POSTER;
            var carAdsType = Token.EType.Cars;

            List<AdVO> largeAds = ads.FindAll(a => a.TokenId.ToToken().Type == largeAdsType);
            ads.RemoveAll(a => a.TokenId.ToToken().Type == largeAdsType);

            List<AdVO> carAds = ads.FindAll(a => a.TokenId.ToToken().Type == carAdsType);
            ads.RemoveAll(a => a.TokenId.ToToken().Type == carAdsType);

            var adDiv = 1;
            if (ads.Count > 0) {
                adDiv = ads.Count / 4;
                if (adDiv == 0) {
                    adDiv = 1;
                }
            }

            var maxAdPerPage = 4;

            int pageCount = 0;

            for (int i = 0; i < ads.Count; i++) {
                _pages.Add(new List<AdData>());
                
                // Posters are taken from the end of the list. Example: 10 regular ads, one poster
                // and one car ad give the pages [poster, 0, 1], [car, 2, 3], [4 to 7] and [8, 9].
                if (largeAds.Count != 0) {
                    _pages[pageCount].Add(new AdData() { data = largeAds[largeAds.Count - 1], isLarge = true });
                    largeAds.RemoveAt(largeAds.Count - 1);

                    int adCount = 0;
                    for (int j = i; j < (i + (maxAdPerPage - 2)); j++) {
                        if (j < ads.Count && pageCount < _pages.Count) {
                            _pages[pageCount].Add(new AdData() { data = ads[j], isLarge = false });
                            adCount++;
                        }
                    }
                    // i moves on by the number of regular ads placed, less one for the loop's own
                    // increment. Since ads[i] always fits, each pass places at least one ad.
                    i += adCount - 1;
                    pageCount++;
                }else if (carAds.Count != 0) {
                    _pages[pageCount].Add(new AdData() { data = carAds[carAds.Count - 1], isLarge = false });
                    carAds.RemoveAt(carAds.Count - 1);

                    int adCount = 0;
                    for (int j = i; j < (i + (maxAdPerPage - 2)); j++) {
                        if (j < ads.Count && pageCount < _pages.Count) {
                            _pages[pageCount].Add(new AdData() { data = ads[j], isLarge = false });
                            adCount++;
                        }
                    }
                    i += adCount - 1;
                    pageCount++;
                } else {
                    int adCount = 0;
                    for (int j = i; j < (i + maxAdPerPage); j++) {
                        if (j < ads.Count && pageCount < _pages.Count) {
                            _pages[pageCount].Add(new AdData() { data = ads[j], isLarge = false });
                            adCount++;
                        }
                    }
                    i += adCount - 1;
                    pageCount++;
                }
            }
            // Posters not paired with regular ads get one page each, still taken from the end of
            // the list.
            for (int k = largeAds.Count - 1; k >= 0; k--) {
                _pages.Add(new List<AdData>());
                _pages[pageCount].Add(new AdData() { data = largeAds[k], isLarge = true });
                pageCount++;
            }
            if (carAds.Count > 0)
            {
                // Remaining car ads are packed two per page: the extra j++ steps over the second
                // ad, so three cars give [0, 1] and [2].
                for (int j = 0; j < carAds.Count; j++)
                {
                    _pages.Add(new List<AdData>());
                    _pages[pageCount].Add(new AdData() { data = carAds[j], isLarge = false });
                    if (j + 1 < carAds.Count)
                    {
                        _pages[pageCount].Add(new AdData() { data = carAds[j + 1], isLarge = false });
                    }
                    pageCount++;
                    j++;
                }
            }

            // With no ads at all this adds one empty page, and the parity check below adds a
            // second.
            if (_pages.Count <= 1)
            {
                _pages.Add(new List<AdData>());
            }
            
            if (_pages.Count % 2 != 0) {
                _pages.Add(new List<AdData>());
            }

			// A rebuild normally closes the magazine back to the cover; during the opening flip
			// the spread index is left as it is.
			_currentPage = !_isMagazineOpening ? _indexPageCover : _currentPage;
            _indexPageBack = _pages.Count;

            // With ads and no opening in progress, the cover is drawn and the opening flip starts.
            // During an opening flip, the flip views are refilled with the new first two pages
            // instead. An empty newspaper triggers neither.
            if (adsCount != 0 && !_isMagazineOpening){
                RefreshPage();
                OpenMagazine();
            }else if (adsCount != 0){
                _rightPageFlip.ShowCover();
                _leftPageFlip.RefreshContent(_pages[_currentPage], _currentPage + 1, _pages.Count);
                _rightPage.RefreshContent(_pages[_currentPage + 1], _currentPage + 2, _pages.Count);
                _leftPageFlip.Visible = false;
                _rightPageFlip.Visible = true;
            }
        }

        private void RefreshTime() {
        }
        
        /// <summary>
        /// Ignored while a flip animates or once a load has started. Both ad view types carry a
        /// data object whose FedId is passed to LoadTycoon.
        /// </summary>
        private void SelectAd(Control ad) {
            if (_isLoadingLauched)
            {
                return;
            }
            
            if(_pageFlip != null){
                return;
            }
            
            PlayerUtils.IsFromMarketOrNewsPaper = true;
            if (ad is NewspaperAdBigView)
            {
                NewspaperAdBigView newspaperAdBigView = ad as NewspaperAdBigView;
                _isLoadingLauched = true;
                Stage.World.GetGlobalComponent<GameClientComponent>().LoadTycoon(newspaperAdBigView.data.FedId, true);
            }else
            {
                NewspaperAdView newspaperAdView = ad as NewspaperAdView;
                _isLoadingLauched = true;
                Stage.World.GetGlobalComponent<GameClientComponent>().LoadTycoon(newspaperAdView.data.FedId, true);
            }
        }

        /// <summary>
        /// Pops only when a NewspaperMenu is on top, so a menu pushed above it is left alone.
        /// </summary>
        private void AdSelectedCallback(RequestResponse response) {
            MenuStack stack = MenuStack;
            if (stack.Top is NewspaperMenu) {
                stack.Pop();
            }
        }
        
        /// <summary>
        /// Called by the close button and by a backdrop tap; it uses the _market that OnPush set,
        /// closing the market before popping this menu.
        /// </summary>
        private void CloseWindow() {
            _market.CloseMarket();
            MenuStack.Pop();
        }
    }
}
