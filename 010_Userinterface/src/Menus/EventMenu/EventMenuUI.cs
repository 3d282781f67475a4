/*
 * Runs the racing-event menu screen. It fills its labels, progress bars and tooltips from the
 * active RacingEventComponent and the player's inventory, and slides its panels in and out by
 * tweening their Padding. When the menu is added to the stage it subscribes its button, inventory
 * and leaderboard handlers, and it removes them again on removal. Init, which OnFocusIn also
 * calls, lays out the screen, plays the slide-in and refreshes every display. The rest is a chain:
 * when the slide-in ends a score collection is shown, ProgressBarIconBump tweens LastScore down to
 * zero, and then milestone and competition animations, a rewards popup and a milestone claim
 * follow. The chain shares _lastScore, the two milestone flags and the tween cancellation tokens.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using UserInterface.Controls;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Game.Components.Gameplay.Buildings;
using Game.Components.Gameplay.Buildings.Generic;
using UserInterface.Popups;
using UserInterface.Managers;
using UserInterface.Utilities;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Data.SemEvents;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using Game.Components.PlayerProfile;
using Game.Social;
using Game.Utils.Extensions;
using Ixtarex.Engine.UI.Animation;
using static Ixtarex.Engine.UI.Animation.Tween;
using UserInterface.Bridges.PlayerProfile;
using System.ComponentModel;
using UserInterface.Popups.IAPBundlePopup.Component;
using Ixtarex.Engine.UI;
using UserInterface.Assets;
using Game.Data.Cells;
using Game.Data;
using EngineOnline.Engine;
using UserInterface.Bridges;
using UserInterface.Components.Generic;
using UserInterface.Components.Info;
using UserInterface.Menus.CarCenter;
using UserInterface.Menus.EventMenu.Components;
using UserInterface.Menus.Leaderboards;
using UserInterface.Menus.TLEProgressiveRewards;
using UserInterface.Menus.HUD;
using UserInterface.Menus.Shop;
using Easing = Ixtarex.Engine.UI.Animation.Easing;
using Game.Utils;
using Game.Data.Extensions;
using Game.Data.Cars.Extensions;

namespace UserInterface.Menus.EventMenu
{
    /// <summary>
    /// Screen controller bound to the event menu UI template. The sprite properties below are
    /// null-checked at nearly every use, so a template that lacks a part still works.
    /// </summary>
    [UIAsset("Menus/UITemplates/menu/event_menu/event_menu.ui")]
    public class EventMenuUI : DisplayObjectContainer
    {
        /// <summary>
        /// Callback signature for onClaimToolbox.
        /// </summary>
        public delegate void OnNewMilestoneRewards();
        /// <summary>
        /// Invoked by OnPopupClose instead of a milestone claim when the player has reached the
        /// last milestone entry for the current score.
        /// </summary>
        public OnNewMilestoneRewards onClaimToolbox;
        
        //Buttons
        [FastAccess]
        [Category("Sprites")]
        public IAPButton BackButton { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public IAPButton RewardsButton { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public IAPButton CompetitionButton { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public IAPButton UpgradeButton { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public IAPButton SelectTrackButton { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public IAPButton HowToPlayButton { get; set; }

        [FastAccess]
        [Category("Sprites")]
        public DisplayObjectContainer RightPanel { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public ContainerControl CenterButtons { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public ContainerControl EventEnded { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public Textended UpgradeLabel { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public Textended RankLabel { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public Timer Timer { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public ToolTipHitZone TokensTooltip { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public ToolTipHitZone TicketsTooltip { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public BigBlueprint BigBlueprint { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public EventCarProgression DustProgression { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public IAPStarContainer StarContainer { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public ToolTipHitZone BluepritnToolTipHitzone { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public ProgressBar BlueprintProgressBar { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public BitmapBase ProgressBarNotifDot { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public ProgressBar TicketsProgressBar { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public ContainerControl TicketsProgressBarContainer { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public Textended PRLabel { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public Textended TicketsTotalLabel { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public TextBase TokenValue { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public ToolTipHitZone TotalTicketsTooltip { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public ImageSprite ProgressTokenSprite { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public ImageSprite NextPersonalGoalTokenSprite { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public ContainerControl EventLogoAndTimer { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public ContainerControl CompetitionPanelUnlocked { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public ContainerControl CompetitionPanelLocked { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public NineSliceSprite CompetitionLockedHighlighted { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public ImageSprite RankMedalSprite { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public TextBase CompetitionPanelLockedText { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public ImageSprite EventLogo { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public ContainerControl FuelContainer { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public ToolTipHitZone FuelTooltip { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public TextBase FuelValue { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public ImageSprite FuelIcon { get; set; }
        [FastAccess]
        [Category("Sprites")]
        public IAPButton FuelButton { get; set; }

        /// <summary>
        /// The score gained since the last visit that has not yet been counted into the display.
        /// DisplayScore subtracts it from the event score, so tweening it down to zero makes the
        /// shown total count up.
        /// </summary>
        public float LastScore {
            get => _lastScore;
            set
            {
                // Runs only on the first assignment, while _lastScore still holds its -1 sentinel.
                // It decides once whether a milestone was passed since the last claim and whether
                // this is the first claim, which unlocks the competition panel.
                if (_lastScore == -1 && CurrentEvent.Data is RacingEventBase RaceEvent)
                {
                    int claimedMilestone = RaceEvent.SaveEvent.MilestoneClaimed;
                    int lastMilestone = RaceEvent.MilestoneRewards.LastReachMileStone(CurrentEvent.Score);
                    _milestoneChanged = lastMilestone > claimedMilestone;
                    _competitionUnlocked = _milestoneChanged && claimedMilestone == 0;
                    SetCompetitionPanel();
                }
                // The value is truncated to int, so the fractional values set during a tween still
                // show whole-number scores.
                _lastScore = (int)value;
                DisplayScore();
            }
        }

        /// <summary>
        /// Setting this flag also disables every menu button while the score and milestone
        /// animations run, and enables them again when it is cleared.
        /// </summary>
        public bool ScoreChangeAnimationPlaying
        {
            get => _scoreChangeAnimationPlaying;
            set
            {
                _scoreChangeAnimationPlaying = value;
                EnableButtons(!_scoreChangeAnimationPlaying);
            }
        } 
        
        /// <summary>
        /// Set on the first LastScore assignment and read by AnimateMilestoneChange to decide
        /// whether to pulse the rewards widgets.
        /// </summary>
        [FastAccess] private bool _milestoneChanged = false;
        /// <summary>
        /// True only when a milestone was passed and none had been claimed before. It keeps the
        /// locked competition panel visible so the unlock slide can play.
        /// </summary>
        [FastAccess] private bool _competitionUnlocked = false;
        /// <summary>
        /// -1 means no score has been assigned yet. The first-assignment logic in LastScore depends
        /// on this sentinel.
        /// </summary>
        [FastAccess] private int _lastScore = -1;
        [FastAccess] private bool _scoreChangeAnimationPlaying = false;
        
        /// <summary>
        /// Shared by the show, hide and LastScore tweens, so starting any one of them cancels
        /// whichever is still running.
        /// </summary>
        private TweenCancellationToken _showMenuCancellationToken;
        private TweenCancellationToken _milestoneChangeCancellationToken;
        private TweenCancellationToken _competitionUnlockCancellationToken;
        private TweenCancellationToken _blueprintBarFullCancellationToken;

        /// <summary>
        /// Cache for the active event. It is looked up lazily and kept once found.
        /// </summary>
        [FastAccess] private RacingEventComponent __currentEvent = null;
        private InventoryComponent _inventoryComponent;
        /// <summary>
        /// Starts true so the first Init plays the slide-in. AnimateHideMenu sets it back to true,
        /// so returning to the menu replays the slide-in.
        /// </summary>
        [FastAccess] private bool _isHidden = true;
        private MenuStack _menuStack => PlayerUtils.Root?.MenuStack;
        private MenuInteractions _interactions => PlayerUtils.Root?.GetBridge<MenuInteractions>();
        [FastAccess]
        private RacingEventComponent _currentEvent => __currentEvent ?? (__currentEvent = Game.Components.Gameplay.Buildings.Events.EventManagerComponent.SafeLoader.Client?.ActiveEvent as RacingEventComponent);
        public RacingEventComponent CurrentEvent => _currentEvent;
        
        [FastAccess]
        private Game.Social.GameSocialComponent _social => Game.GameDll.World.GetSocial().GetUserComponent<Game.Social.GameSocialComponent>();
        [FastAccess]
        private InventoryComponent _inventory => Game.GameDll.World.GetInventoryProfile();
        [FastAccess]
        private Game.Components.PlayerProfile.PlayerProgressionComponent.ICarInfo _carInfo => Game.GameDll.World.GetPlayerProgression().GetCarInfo(_currentEvent?.Event?.CarIdReal);
        /// <summary>
        /// The event-supplied car info. It drives the power rating label and the upgrade
        /// notification.
        /// </summary>
        private Game.Components.PlayerProfile.PlayerProgressionComponent.ICarInfo _demoCarInfo => _currentEvent?.Event?.EventCarInfo;
        

        public EventMenuUI()
        {
            // Handlers are attached and detached per stage visit, not per instance.
            AddedToStage += OnAddedToStage;
            RemovedFromStage += OnRemovedFromStage;
        }

        public void Init()
        {
            // Layout must run before the slide-in, because AnimateShowMenu reads
            // CenterButtons.Padding, which AdaptLayout has just rewritten.
            AdaptLayout();
            if (_isHidden)
            {
                // The 500 ms delay holds the panels off-screen before they slide in.
                AnimateShowMenu(500);
            }
            SetButtonLabels();
            DisplayScore();
            DisplayBlueprintCostToken();
            DisplayCarInfo();
            DisplayFuel();
            // Not awaited. The rank text arrives later through RefreshLeaderboard when the
            // leaderboard refresh event fires.
            SetRank();
            SetCompetitionPanel();
            // Looks up the sponsor row whose Id matches the event's SponsorDataId to get the logo
            // path.
            SponsorData eventSponsor = SponsorData.DataTable.Where(d => d.Id == _currentEvent.Event.SponsorDataId).FirstOrDefault();
            if (EventLogo != null) EventLogo.Path = eventSponsor.Logo;
            if (UpgradeLabel != null) UpgradeLabel.Filters = new Filter[]{new GlowFilter(new Color32((byte)0, (byte)102, (byte)255, (byte)255), 24f, 24f, 1.0f, false)};
            if (Timer != null) Timer.Start(_currentEvent);
        }
        
        private void OnTokenChange(Token token, int oldQuantity, int newQuantity, InventoryComponent.OperationContext.EReason reason)
        {
            // Any token change may affect the blueprint counts, so the whole car section is
            // redrawn.
            DisplayCarInfo();
        }
        
        /// <summary>
        /// Chains padding tweens through consecutive entries of steps so that each starts when the
        /// previous one ends. The first tween lasts 300 ms and the rest 150 ms. With 4 steps and
        /// delay 500, the tweens run 500–800, 800–950 and 950–1100 ms. Fewer than 2 steps adds
        /// nothing.
        /// </summary>
        private void AddToShowSequence(TweenSequence sequence, object target, Borders[] steps, float delay)
        {
            if (steps.Length > 1)
            {
                for (var i = 1; i < steps.Length; i++)
                {
                    var tweenDelay = delay + (i - 1) * 150;
                    // Every tween after the first gets an extra 150 ms to cover the first tween's
                    // longer 300 ms duration.
                    if (i > 1) tweenDelay += 150;
                    sequence.Add(Tween.FromTo(target, i == 1 ? 300 : 150, new TweenProperties{Ease =  Easing.Quartic.EaseInOut, Delay = tweenDelay}, new { Padding = steps[i-1] }, new { Padding = steps[i] }));
                }
            }
        }
        
        /// <summary>
        /// Reverse of AddToShowSequence: every tween lasts 150 ms except the last, which lasts 300
        /// ms, and each starts 150 ms after the one before. With 3 steps and delay 0, the tweens
        /// run 0–150 and 150–450 ms.
        /// </summary>
        private void AddToHideSequence(TweenSequence sequence, object target, Borders[] steps, float delay)
        {
            if (steps.Length > 1)
            {
                for (var i = 1; i < steps.Length; i++)
                {
                    var tweenDelay = delay + (i - 1) * 150;
                    sequence.Add(Tween.FromTo(target, i == steps.Length - 1 ? 300 : 150, new TweenProperties{Ease =  Easing.Quartic.EaseInOut, Delay = tweenDelay}, new { Padding = steps[i-1] }, new { Padding = steps[i] }));
                }
            }
        }

        private void AnimateShowMenu(int delay = 0)
        {
            // Cancels any running show, hide or LastScore tween before starting this one.
            if(_showMenuCancellationToken?.HasBeenInvoked == false) _showMenuCancellationToken?.Invoke();
            _showMenuCancellationToken = new TweenCancellationToken();
            // With no event the center buttons are still animated. With an event that has ended,
            // they are left where they are.
            bool isInProgress = _currentEvent?.IsInProgress ?? true;

            var sequence = new TweenSequence(null, _showMenuCancellationToken);
            if (BackButton != null)
            {
                var show = new Borders(43, 0, 0, -140);
                // A from-equals-to tween that lasts the delay pins the button at its off-screen
                // padding until the slide begins.
                sequence.Add(Tween.FromTo(BackButton, delay, null, new { Padding = show }, new { Padding = show }, null));
                // Moves from off-screen to an overshoot of 8, back to -3, then settles at 0. That
                // gives a small bounce.
                Borders[] BackButtonSteps = { show, new Borders(43, 0, 0, 8), new Borders(43, 0, 0,-3), new Borders(43, 0, 0, 0) };
                AddToShowSequence(sequence, BackButton, BackButtonSteps, delay);
            }
            if(EventLogoAndTimer != null)
            {
                var show = new Borders(0, 0, 0, -455);
                sequence.Add(Tween.FromTo(EventLogoAndTimer, delay, null, new { Padding = show }, new { Padding = show }));
                Borders[] LogoAndTimerSteps = { show, new Borders(0, 0, 0, 27), new Borders(0, 0, 0, -9), new Borders(0, 0, 0, 0) };
                AddToShowSequence(sequence, EventLogoAndTimer, LogoAndTimerSteps, delay);
            }
            if (CenterButtons != null && isInProgress)
            {
                // Only the top and bottom padding change. The current left and right padding, set
                // by AdaptLayout, are kept in every step.
                var show = new Borders(0, CenterButtons.Padding.Right, -300, CenterButtons.Padding.Left);
                sequence.Add(Tween.FromTo(CenterButtons, delay, null, new { Padding = show }, new { Padding = show }));
                Borders[] CenterButtonsSteps = { show, new Borders(0, CenterButtons.Padding.Right, 18, CenterButtons.Padding.Left), new Borders(0, CenterButtons.Padding.Right, -6, CenterButtons.Padding.Left), new Borders(0, CenterButtons.Padding.Right, 0, CenterButtons.Padding.Left) };
                AddToShowSequence(sequence, CenterButtons, CenterButtonsSteps, delay);
            }
            if (RightPanel != null)
            {
                // The off-screen and resting offsets are multiplied by the panel's scale, so they
                // match the viewport-based scale AdaptLayout applied.
                var show = new Borders(0,  -1000 * RightPanel.Scale.X, 0, 0);
                sequence.Add(Tween.FromTo(RightPanel, delay, null, new { Padding = show }, new { Padding = show }));
                var safeArea = PlatformInfo.SafeArea;
                // The safe-area right inset is added to each visible position, so the panel clears
                // screen cutouts.
                Borders[] PanelSteps = { show, new Borders(0, -360 * RightPanel.Scale.X + safeArea.Right, 0, 0), new Borders(0, -408 * RightPanel.Scale.X + safeArea.Right, 0, 0), new Borders(0, -396 * RightPanel.Scale.X + safeArea.Right, 0, 0) };
                AddToShowSequence(sequence, RightPanel, PanelSteps, delay);
            }
            if(FuelContainer != null)
            {
                var show = new Borders(-100, FuelContainer.Padding.Right, FuelContainer.Padding.Bottom, FuelContainer.Padding.Left);
                sequence.Add(Tween.FromTo(FuelContainer, delay, null, new { Padding = show }, new { Padding = show }));
                Borders[] FuelSteps = { show,  new Borders(27, FuelContainer.Padding.Right, FuelContainer.Padding.Bottom, FuelContainer.Padding.Left), new Borders(18, FuelContainer.Padding.Right, FuelContainer.Padding.Bottom, FuelContainer.Padding.Left), new Borders(20, FuelContainer.Padding.Right, FuelContainer.Padding.Bottom, FuelContainer.Padding.Left) };
                AddToShowSequence(sequence, FuelContainer, FuelSteps, delay);
            }
          
            // The score collection starts only after the whole slide-in finishes.
            sequence.OnComplete = AnimateScoreChange;
            sequence.Play();
            // Set when the sequence starts, not when it ends.
            _isHidden = false;
        }

        private void AnimateScoreChange(object sender)
        {
            // Plays even when there is no score to collect. Only the token collection and the
            // button lock depend on LastScore being positive.
            DustProgression?.PlayAnim();
            if (LastScore <= 0 || _currentEvent == null) return;
            // Locks the buttons. The lock is released in AnimateMilestoneChange when no milestone
            // changed, or otherwise in MilestoneChangeComplete.
            ScoreChangeAnimationPlaying = true;
            RootAction root = PlayerUtils.Root as RootAction;
            // The center of this menu's viewport, converted to global coordinates, is where the
            // collected tokens appear.
            Vector2 globalScorePos = new Vector2(LocalViewport.X + LocalViewport.Width * 0.5f, LocalViewport.Y + LocalViewport.Height * 0.5f);
            Vector2 localPosUI = LocalToGlobal(globalScorePos);
            root.DepositWidthdrawDisplayer.ShowCollectSingleToken(_currentEvent.ScoreToken, (int)LastScore, localPosUI);
        }

        /// <summary>
        /// Runs when the LastScore count-down tween completes. It plays the milestone pulse and the
        /// competition unlock slide as two separate sequences.
        /// </summary>
        private void AnimateMilestoneChange(object sender)
        {
            //Check milestone
            if (_milestoneChanged)
            {
                if(_milestoneChangeCancellationToken?.HasBeenInvoked == false) _milestoneChangeCancellationToken?.Invoke();
                _milestoneChangeCancellationToken = new TweenCancellationToken();
                var sequence = new TweenSequence(null, _milestoneChangeCancellationToken);
                if (TicketsProgressBarContainer != null)
                {
                    // The tickets bar grows to 110% over 400 ms and shrinks back starting at 400
                    // ms, for 800 ms in total.
                    sequence.Add(Tween.FromTo(TicketsProgressBarContainer, 400, new TweenProperties{Ease =  Easing.Quartic.EaseInOut}, new { ScaleX = 1f, ScaleY = 1f }, new { ScaleX = 1.1f, ScaleY = 1.1f }));
                    sequence.Add(Tween.FromTo(TicketsProgressBarContainer, 400, new TweenProperties{Ease =  Easing.Quartic.EaseInOut, Delay = 400}, new { ScaleX = 1.1f, ScaleY = 1.1f }, new { ScaleX = 1f, ScaleY = 1f }));
                }

                if (RewardsButton != null)
                {
                    // This 100 ms tween keeps the scale at 1 before the pulse starts.
                    sequence.Add(Tween.FromTo(RewardsButton, 100, new TweenProperties{Ease =  Easing.Quartic.EaseInOut}, new { ScaleX = 1f, ScaleY = 1f }, new { ScaleX = 1f, ScaleY = 1f }));
                    sequence.Add(Tween.FromTo(RewardsButton, 400, new TweenProperties{Ease =  Easing.Quartic.EaseInOut, Delay = 100}, new { ScaleX = 1f, ScaleY = 1f }, new { ScaleX = 1.1f, ScaleY = 1.1f }));
                    sequence.Add(Tween.FromTo(RewardsButton, 400, new TweenProperties{Ease =  Easing.Quartic.EaseInOut, Delay = 500}, new { ScaleX = 1.15f, ScaleY = 1.15f }, new { ScaleX = 1f, ScaleY = 1f }));
                }

                sequence.OnComplete = MilestoneChangeComplete;
                sequence.Play();
            }
            else
            {
                // With no milestone change there is no popup step, so the button lock is released
                // here.
                ScoreChangeAnimationPlaying = false;
            }
            
            //Check competition
            if (_competitionUnlocked)
            {
                if(_competitionUnlockCancellationToken?.HasBeenInvoked == false) _competitionUnlockCancellationToken?.Invoke();
                _competitionUnlockCancellationToken = new TweenCancellationToken();
                var sequence = new TweenSequence(null, _competitionUnlockCancellationToken);
                if (CompetitionLockedHighlighted != null)
                {
                    sequence.Add(Tween.FromTo(CompetitionLockedHighlighted, 200, new TweenProperties{Ease =  Easing.Quartic.EaseInOut}, new { Alpha = 0f }, new { Alpha = 1f }));
                }
                if (CompetitionPanelLocked != null)
                {
                    // The starting X is captured so HideCompletionPanel can put the locked panel
                    // back after it slides away.
                    float lockedX = CompetitionPanelLocked.X;
                    sequence.Add(Tween.FromTo(CompetitionPanelLocked, 200, new TweenProperties{Ease =  Easing.Quartic.EaseInOut}, new { X = lockedX }, new { X = lockedX }));
                    sequence.Add(Tween.FromTo(CompetitionPanelLocked, 150, new TweenProperties{Ease =  Easing.Quartic.EaseInOut, Delay = 200}, new { X = lockedX }, new { X = lockedX - 36 }));
                    // The locked panel nudges 36 left, then slides 604 right over 300 ms and is
                    // hidden at 650 ms.
                    sequence.Add(Tween.FromTo(CompetitionPanelLocked, 300, new TweenProperties{Ease =  Easing.Quartic.EaseInOut, Delay = 350, OnComplete = _ => HideCompletionPanel(lockedX)}, new { X = lockedX - 36 }, new { X = lockedX + 604 }));
                }

                if (CompetitionPanelUnlocked != null)
                {
                    float unlockedX = CompetitionPanelUnlocked.X;
                    // Holds the unlocked panel 604 to the right for 650 ms, exactly until the
                    // locked panel has left. It then slides in to -36, bounces to +12 and settles
                    // at its own X at 1250 ms.
                    sequence.Add(Tween.FromTo(CompetitionPanelUnlocked, 650, new TweenProperties{Ease =  Easing.Quartic.EaseInOut}, new { X = unlockedX + 604 }, new { X = unlockedX + 604 }));
                    sequence.Add(Tween.FromTo(CompetitionPanelUnlocked, 300, new TweenProperties{Ease =  Easing.Quartic.EaseInOut, Delay = 650}, new { X = unlockedX + 604 }, new { X = unlockedX - 36 }));
                    sequence.Add(Tween.FromTo(CompetitionPanelUnlocked, 150, new TweenProperties{Ease =  Easing.Quartic.EaseInOut, Delay = 950}, new { X = unlockedX - 36 }, new { X = unlockedX + 12 }));
                    sequence.Add(Tween.FromTo(CompetitionPanelUnlocked, 150, new TweenProperties{Ease =  Easing.Quartic.EaseInOut, Delay = 1100}, new { X = unlockedX + 12 }, new { X = unlockedX }));
                }
                sequence.Play();
            }
        }

        /// <summary>
        /// Returns the reward list for the most recently reached milestone, or null when no
        /// milestone has been reached. Indices past the end of the step table are clamped to the
        /// last entry: with 5 entries and milestone 8 reached, index 7 becomes 4.
        /// </summary>
        public List<ScaledReward> GetMilestoneRewards()
        {
            var indexSelected = _currentEvent.Data.MilestoneRewards.GetStepScaleForCurrentScore(_currentEvent.Score);
            var repeatableMilestone = _currentEvent.Data.MilestoneRewards.LastReachMileStone(_currentEvent.Score) - 1;
            if (repeatableMilestone < 0) return null;
            return indexSelected.ElementAt(Math.Min(repeatableMilestone, indexSelected.Count() - 1)).Value;
        }

        /// <summary>
        /// True when the reached milestone index is at or past the last entry of the step table for
        /// the current score.
        /// </summary>
        private bool IsLastMilestone()
        {
            var indexSelected = _currentEvent.Data.MilestoneRewards.GetStepScaleForCurrentScore(_currentEvent.Score);
            var repeatableMilestone = _currentEvent.Data.MilestoneRewards.LastReachMileStone(_currentEvent.Score) - 1;
            return repeatableMilestone >= indexSelected.Count() - 1;
        }

        /// <summary>
        /// Final step of the score chain. It releases the button lock, then shows a rewards popup
        /// or goes straight to the claim step.
        /// </summary>
        private void MilestoneChangeComplete(object sender)
        {
            ScoreChangeAnimationPlaying = false;
            List<ScaledReward> lastRewardsReceived = GetMilestoneRewards();
            // Returns true as soon as any reward's token is not a blueprint, so the popup opens
            // for any list that contains a non-blueprint reward.
            bool isOnlyBp = CheckIfRewardIsOnlyBp(lastRewardsReceived);
            
            if (lastRewardsReceived != null && isOnlyBp)
            {
                PlayerUtils.Root.PopupManager.ShowPopup(new PopupData(typeof(MilestoneRewardsPopup), new MilestoneRewardsPopupData(lastRewardsReceived)));
                // The claim step is deferred until the popup closes.
                PlayerUtils.Root.PopupManager.CurrentPopupClose += OnPopupClose;
            }
            else
            {
                OnPopupClose(null);
            }
        }

        private void OnPopupClose(PopupEventArgs e)
        {
            // Unsubscribes first so the handler runs once per popup. On the direct call with null
            // there is nothing to remove.
            PlayerUtils.Root.PopupManager.CurrentPopupClose -= OnPopupClose;
            bool isLast = IsLastMilestone();
            if (isLast)
            {
                // At the last milestone the toolbox callback fires instead of a milestone claim.
                onClaimToolbox?.Invoke();
            }
            else
            {
                _currentEvent.CheckAndClaimNewMilestones(_currentEvent.Score);
            }
        }

        private void HideCompletionPanel(float lockedX)
        {
            if (CompetitionPanelUnlocked != null) CompetitionPanelUnlocked.Visible = true;
            if (CompetitionPanelLocked != null)
            {
                CompetitionPanelLocked.Visible = false;
                // Restores the captured X, so a later SetCompetitionPanel can show the locked
                // panel in its original place.
                CompetitionPanelLocked.X = lockedX;
            }
        }

        /// <summary>
        /// Slides every panel off-screen. The optional callback runs when the sequence completes,
        /// which OnUpgradeButtonClicked uses to change menus only after the slide-out.
        /// </summary>
        private void AnimateHideMenu(Action<object> callback = null)
        {
            if(_showMenuCancellationToken?.HasBeenInvoked == false) _showMenuCancellationToken?.Invoke();
            _showMenuCancellationToken = new TweenCancellationToken();
            var sequence = new TweenSequence(null, _showMenuCancellationToken);
            if (BackButton != null)
            {
                Borders[] BackButtonSteps = { new Borders(43, 0, 0, 0), new Borders(43, 0, 0,8), new Borders(43, 0, 0, -140) };
                AddToHideSequence(sequence, BackButton, BackButtonSteps, 0);
            }
            if(EventLogoAndTimer != null)
            {
                Borders[] LogoAndTimerSteps = { new Borders(0, 0, 0, 0), new Borders(0, 0, 0, 27), new Borders(0, 0, 0, -455) };
                AddToHideSequence(sequence, EventLogoAndTimer, LogoAndTimerSteps, 0);
            }
            if (CenterButtons != null)
            {
                Borders[] CenterButtonsSteps = { new Borders(0, CenterButtons.Padding.Right, 0, CenterButtons.Padding.Left), new Borders(0, CenterButtons.Padding.Right, 18, CenterButtons.Padding.Left), new Borders(0, CenterButtons.Padding.Right, -300, CenterButtons.Padding.Left) };
                AddToHideSequence(sequence, CenterButtons, CenterButtonsSteps, 0);
            }
            if (RightPanel != null)
            {
                // Unlike the show steps, these offsets do not include the safe-area inset.
                Borders[] PanelSteps = { new Borders(0, -396 * RightPanel.Scale.X, 0, 0), new Borders(0, -360 * RightPanel.Scale.X, 0, 0), new Borders(0, -1000 * RightPanel.Scale.X, 0, 0) };
                AddToHideSequence(sequence, RightPanel, PanelSteps, 0);
            }
            if(FuelContainer != null)
            {
                Borders[] FuelSteps = {  new Borders(20, FuelContainer.Padding.Right, FuelContainer.Padding.Bottom, FuelContainer.Padding.Left), new Borders(27, FuelContainer.Padding.Right, FuelContainer.Padding.Bottom, FuelContainer.Padding.Left), new Borders(-100, FuelContainer.Padding.Right, FuelContainer.Padding.Bottom, FuelContainer.Padding.Left) };
                AddToShowSequence(sequence, FuelContainer, FuelSteps, 0);
            }
            if (callback != null) sequence.OnComplete = callback;
            sequence.Play();
            // Marked hidden at once, so the next Init replays the slide-in.
            _isHidden = true;
        }

        private void DisplayFuel()
        {
            // Tooltip for the event's energy token, with only the description shown.
            TokenToolTipData TokenData = new TokenToolTipData(_currentEvent.EventData.EnergyToken?.Data.ID.ToToken()){ShowDesc = true, ShowFind = false, ShowDuration = false,};
            if(FuelTooltip != null)FuelTooltip.TooltipData = TokenData;
            if(FuelValue != null)FuelValue.Text = _inventory.GetToken(_currentEvent.EventData.EnergyToken?.Data.ID).ToString();
            string icon = _currentEvent.EventData.EnergyToken?.Value.ToToken().ProductionWheelIcon;
            // The icon path is set only when the token defines a production-wheel icon.
            if(FuelIcon != null && icon != null)FuelIcon.Path =  "Menus/assets/png/" + icon;
        }

        private void SetCompetitionPanel()
        {
            // Precedence groups this as (the event exists and is not ranked) or (a score is
            // pending and the competition was just unlocked). When it is true, the locked panel is
            // shown and the unlocked one hidden.
            bool showUnlocked = CurrentEvent != null && !CurrentEvent.IsInRankingLeaderboard || _lastScore > 0 && _competitionUnlocked;
            if (CompetitionPanelUnlocked != null && _currentEvent != null) CompetitionPanelUnlocked.Visible = !showUnlocked;
            if (CompetitionPanelLocked != null && _currentEvent != null) CompetitionPanelLocked.Visible = showUnlocked;
            if(CompetitionPanelLockedText != null){
                StyleSheet style = new StyleSheet();
                // Defines the gwen_color style used by the locked panel's text markup.
                style.SetStyle("gwen_color", new TextFormat { Color = 39354 });
                CompetitionPanelLockedText.StyleSheet = style;
            }
        }
        
        private void DisplayCarInfo()
        {
            if (_carInfo != null)
            {
                if(BluepritnToolTipHitzone != null) BluepritnToolTipHitzone.TooltipData = new TokenToolTipData(_carInfo.Data.BlueprintToken);
                // Blueprint count needed for the next rank. It is 0 when the car has no further
                // rank cost.
                int temp = _carInfo.NextRankCostTable.Count > 0 ? _carInfo.NextRankCostTable[0].Amount : 0;
                int quantity = _inventory.GetToken(_carInfo.Data.BlueprintToken.ID);
                if(BigBlueprint != null) BigBlueprint.SetContent(_carInfo.Data);
                if(StarContainer != null) StarContainer.SetContent(_carInfo, _carInfo.IsUnlocked);

                bool maxed = _carInfo.NextRankCostTable.Count == 0;
                
                if (BlueprintProgressBar != null)
                {
                    // Fixed offsets of the fill inside the bar artwork.
                    BlueprintProgressBar.Bar.Fill.X = 13;
                    BlueprintProgressBar.Bar.Fill.Y = 15;
                    BlueprintProgressBar.Bar.MaxValue = temp;
                    BlueprintProgressBar.Bar.CurrentValue = quantity;
                    BlueprintProgressBar.Bar.IsTextValueRounded = true;
                    if (maxed)
                    {
                        BlueprintProgressBar.Bar.Label.Text = "menu.MAXED_OUT".LocString();
                        BlueprintProgressBar.Bar.RemoveIcon();
                        BlueprintProgressBar.Bar.AlignText();
                    }
                    // Also true for a maxed car, where MaxValue is 0. The bar then pulses and
                    // becomes tappable, just as it does when enough blueprints are owned.
                    if (BlueprintProgressBar.Bar.CurrentValue >= BlueprintProgressBar.Bar.MaxValue)
                    {
                        // Cancels the previous pulse before starting a new one, so repeated
                        // refreshes do not stack tweens.
                        _blueprintBarFullCancellationToken?.Invoke();
                        _blueprintBarFullCancellationToken = new TweenCancellationToken();
                        ProgressBarNotifDot.Visible = true;
                        float notifScaleX = ProgressBarNotifDot.ScaleX;
                        float notifFinalScaleX = ProgressBarNotifDot.ScaleX + 0.05f;
                        // The pivot is moved to the center so the scale pulse grows evenly around
                        // the middle.
                        ProgressBarNotifDot.Pivot = new Vector2(ProgressBarNotifDot.Width / 2,ProgressBarNotifDot.Height / 2);
                
                        float barScaleX = BlueprintProgressBar.ScaleX;
                        float barFinalScaleX = BlueprintProgressBar.ScaleX + 0.05f;
                        BlueprintProgressBar.Pivot = new Vector2(BlueprintProgressBar.Width / 2, BlueprintProgressBar.Height / 2);
                        // This runs on every refresh while full, so the handler is removed before
                        // it is added and only one copy stays attached.
                        BlueprintProgressBar.TouchTap -= OnBluePrintProgressBarClicked;
                        BlueprintProgressBar.TouchTap += OnBluePrintProgressBarClicked;
                        var sequence = new TweenSequence(null, _blueprintBarFullCancellationToken);
                        // Yoyo makes the 800 ms grow to +0.05 scale play back, so the bar keeps
                        // breathing until the token is cancelled.
                        sequence.Add(Tween.FromTo(BlueprintProgressBar, 800, new TweenProperties{Ease =  Easing.Sine.EaseInOut, Yoyo = true}, new { ScaleX = barScaleX, ScaleY = barScaleX }, new { ScaleX = barFinalScaleX, ScaleY = barFinalScaleX }));
                        sequence.Add(Tween.FromTo(ProgressBarNotifDot, 800, new TweenProperties{Ease =  Easing.Sine.EaseInOut, Yoyo = true}, new { ScaleX = notifScaleX, ScaleY = notifScaleX }, new { ScaleX = notifFinalScaleX, ScaleY = notifFinalScaleX })); 
                        sequence.Play();
                    }
                }
                // Not awaited. It may claim a blueprint in the background.
                UpdateDustProgressBar();
            }
            
            if (_demoCarInfo != null)
            {
                // Power rating rounded to the nearest integer, followed by the localized PR
                // suffix.
                if(PRLabel != null)PRLabel.Text = ((int)Math.Round(_demoCarInfo.Stats.ToPowerRating())).LocNumber() + " " + "menu.PR".LocString();
                // Shows the upgrade badge when any next-tier cost entry is currently Fulfillable.
                var firstUpgrade = _demoCarInfo.NextTierCostTable.FirstOrDefault(item => _demoCarInfo.GetNextTierCostState(_demoCarInfo.NextTierCostTable.IndexOf(item)) == PlayerProgressionComponent.ECarInfoTierCostState.Fulfillable);
                if(UpgradeButton != null) UpgradeButton.Notification.Visible = firstUpgrade != null;
            }
        }

        private void DisplayBlueprintCostToken()
        {
            Token token = _currentEvent?.Event.BPDustToken;
            // Nothing is displayed when the event has no blueprint dust token.
            if (token == null) return;
            TokenToolTipData TokenData = new TokenToolTipData(token){ShowDesc = true, ShowFind = false, ShowDuration = false,};
            if (TokenValue != null) TokenValue.Text = _inventory.GetToken(token.ID).LocNumber();
            if (TokensTooltip != null)TokensTooltip.TooltipData = TokenData;
            if (ProgressTokenSprite != null) ProgressTokenSprite.Path = "Menus/assets/png/" + token.ProductionWheelIcon;
        }
        
        private void DisplayScore()
        {
            if (_currentEvent?.EventData.ScoreToken == null) return;
            Token scoreToken = _currentEvent.EventData.ScoreToken.Value.ToToken();
            TokenToolTipData TokenData = new TokenToolTipData(scoreToken){ShowDesc = true, ShowFind = false, ShowDuration = false,};
            if (TicketsTooltip != null) TicketsTooltip.TooltipData = TokenData;
            if (TotalTicketsTooltip != null) TotalTicketsTooltip.TooltipData = TokenData;
            if (NextPersonalGoalTokenSprite != null) NextPersonalGoalTokenSprite.Path = "Menus/assets/png/" + scoreToken.ProductionWheelIcon;

            // While a score is pending, the shown score leaves it out. For example, Score 500 and
            // LastScore 120 show 380, which rises to 500 as LastScore tweens to 0. When _lastScore
            // is 0 or -1, the full score is used.
            int actualScore = _lastScore > 0 ? _currentEvent.Score - _lastScore : _currentEvent.Score;
            if (_currentEvent.Data is RacingEventBase data)
            {
                var finalReward = data.MilestoneRewards.LastReachMileStone(actualScore);
                var indexSelected = data.MilestoneRewards.GetStepScaleForCurrentScore(actualScore);
                var stepsForCurrentScore = data.MilestoneRewards.GetStepScaleForCurrentScore(_currentEvent.Score);
                // True when the next milestone index would fall past the step table for the full
                // score. The title then switches to the repeatable-reward text.
                bool isLast = finalReward + 1 >= stepsForCurrentScore.Count();

                if (!isLast)
                {
                    ((RightPanel.GetChildByName("event_menu_next_personal_goal") as DisplayObjectContainer).GetChildByName("Title") as Textended).Text =
                        $"event.EVENT_PROGRESSIVE_REWARD_{finalReward + 1}".LocString();
                }
                else
                {
                    ((RightPanel.GetChildByName("event_menu_next_personal_goal") as DisplayObjectContainer).GetChildByName("Title") as Textended).Text =
                        "event.EVENT_PROGRESSIVE_REWARD_REPETABLE".LocString();
                }
                
                if (TicketsProgressBar != null)
                {
                    // Fixed offsets of the fill inside the tickets bar artwork.
                    TicketsProgressBar.Bar.Fill.X = 12;
                    TicketsProgressBar.Bar.Fill.Y = 16.5f;
                    TicketsProgressBar.Bar.IsTextValueRounded = true;
                
                    var stepsForActualScore = data.MilestoneRewards.GetStepScaleForCurrentScore(actualScore);
                    // The target is the threshold key of the next milestone, clamped to the last
                    // step.
                    var last = stepsForActualScore.Any() ? stepsForActualScore.ElementAt(Math.Min(finalReward, stepsForActualScore.Count() - 1)).Key : 0;
                    int first = 0;
                    // The start of the segment is 0 before any milestone, the previous step's key
                    // inside the table, and past the table either last minus the repeat interval
                    // or the second-to-last step key.
                    if(finalReward != 0) first = (finalReward >= indexSelected.Count()) ? (data.MilestoneRewards.RepeatedLastMileStone ? last - data.MilestoneRewards.RepeatedLastMileStoneDScore : data.MilestoneRewards.Steps.ElementAt(indexSelected.Count()-2).Key) : indexSelected.ElementAt(finalReward - 1).Key;
                
                    TicketsProgressBar.Bar.MaxValue = last;
                    TicketsProgressBar.Bar.CurrentValue = actualScore;
                    // The bar shows progress within the current segment, not from zero. For
                    // example, with keys 100, 250 and 500 and finalReward 2 at score 300, first is
                    // 250, last is 500 and the ratio is 50/250 = 0.2.
                    TicketsProgressBar.Bar.ForceRatio(((float)actualScore - (float)first) / ((float)last - (float)first));
                }
            }
            
            if (RewardsButton != null) RewardsButton.Notification.Visible = _currentEvent.RewardsPending;
            // Refueling is offered only while the event is running.
            if (FuelButton != null) FuelButton.Visible = _currentEvent.IsInProgress;
            string totalStarsLabel = scoreToken != null ? MenuUtils.GetHtmlScaledIcon(scoreToken.ProductionWheelIcon, 60, 20) : string.Empty;
            if (TicketsTotalLabel != null) TicketsTotalLabel.HtmlText = totalStarsLabel + " " + ((int)actualScore).LocNumber();
        }

        private void SetButtonLabels()
        {
            // Each label is an inline icon at a fixed size, followed by localized text.
            if (CompetitionButton != null) CompetitionButton.SetLabel(MenuUtils.GetHtmlIcon(tle.icon_competition, 52, 40, 15) + " " + "menu.COMPETITION".LocString());
            if (RewardsButton != null) RewardsButton.SetLabel(MenuUtils.GetHtmlIcon(tle.reward_icon_event, 41, 48, 15) + " " + "menu.REWARDS_BUTTON".LocString());
            if (UpgradeButton != null) UpgradeButton.SetLabel(MenuUtils.GetHtmlIcon(tle.upgrade_icon_event, 36, 33, 15) + " " + "menu.UPGRADE_CAPS".LocString());
            if (SelectTrackButton != null) SelectTrackButton.SetLabel("event.SELECT_TRACK_BUTTON".LocString());
        }

        private void AdaptLayout()
        {
            if (RightPanel != null)
            {
                // The panel is scaled relative to a 1080-pixel-high layout. A 720-pixel viewport
                // gives a scale of about 0.667.
                float scale = LocalViewport.Height / 1080f;
                RightPanel.NormalizedPivot = new Vector2(0.926f, 0.5f);
                RightPanel.Scale = new Vector3(scale, scale, 1f);
            }
            if(CenterButtons != null && RightPanel != null)
            {
                var padding = CenterButtons.Padding;
                // Positions the center buttons from the panel's scaled width. The 396 times scale
                // term matches the right panel's resting offset in AnimateShowMenu.
                padding.Left = -(RightPanel.Width - 396 * RightPanel.Scale.X - 604);
                CenterButtons.Padding = padding;
            }
        }

        private async Task SetRank()
        {
            // Cleared first, so unranked events or a missing event leave an empty label.
            if (RankLabel != null) RankLabel.Text = string.Empty;
            if (_currentEvent == null || RankLabel == null) return;
            if (!_currentEvent.IsInRankingLeaderboard) return;
            // Requests the entries around the player for the current score. UpdateRankInfo reads
            // the result when OnLeaderboardsRefreshed fires.
            await _social.RefreshLeaderboard(_currentEvent.RankedLeaderboard, _social.maxLeaderBoardEntries, Game.Social.LeaderboardFilter.AroundMe, false, _currentEvent.Score);
        }
        
        private void UpdateRankInfo()
        {
            if (_currentEvent == null || RankLabel == null) return;
            
            // Only events with leaderboard rewards show a rank or medal.
            if (!_currentEvent.SavedData.HasLeaderboardRewards) return;
            
            LeaderboardData data = _social.Leaderboards.FindLeaderboard(_currentEvent.RankedLeaderboard, _social.maxLeaderBoardEntries);
            Player me = data?.entries.FirstOrDefault(player => player.isMe);
            int? rank = me?.leaderboardRank;
            // A null rank, meaning the player was not found, prints as an empty string.
            RankLabel.Text = rank.ToString();

            if (RankMedalSprite != null)
            {
                List<LeaderboardReward> rewards = _currentEvent.Data.RankedRewards.ToList();
                // Finds the reward bracket whose inclusive RankInterval contains the rank.
                // Comparisons with a null rank are false, so the index is -1.
                int? index = rewards?.FindIndex(r =>
                    r.RankInterval[0] <= rank && r.RankInterval[1] >= rank);
                // The medal follows the bracket, not the raw rank. With brackets 1–1, 2–5 and
                // 6–20, rank 4 falls in bracket index 1, giving 2 and the silver medal.
                int? finalRank = index >= 0 ? index + 1 : rank;
                var medalPath = tle.icon_medal_generic;
                if (finalRank == 1) medalPath = tle.icon_medal_gold;
                else if (finalRank == 2) medalPath = tle.icon_medal_silver;
                else if (finalRank == 3) medalPath = tle.icon_medal_bronze;
                RankMedalSprite.Path = "Menus/assets/png/" + medalPath;
            }

            if (_currentEvent.RacingSaved != null && me != null && me.leaderboardScore > 0)
            {
                // Stores the leaderboard's score for the player when it is positive.
                _currentEvent.RacingSaved.LastPostScore = me.leaderboardScore;
            }
        }
        
        private async Task UpdateDustProgressBar()
        {
            if (DustProgression != null)
            {
                PlayerProfileBridge _playerBridge = Stage.GetRoot().GetBridge<PlayerProfileBridge>();
                DustProgression.MaxProgressionValue = _currentEvent.Event.BPCost;
                DustProgression.CurrentProgressionValue = _playerBridge.GetCurrencyValue(_currentEvent.Event.BPDustToken.ID);
                // When the owned dust covers the blueprint cost, a blueprint is claimed.
                if (DustProgression.CurrentProgressionValue >= DustProgression.MaxProgressionValue)
                {
                    bool claimed = await _currentEvent.ClaimBP();
                    if (claimed)
                    {
                        // After a successful claim the bar is re-read, so claims repeat while the
                        // balance still covers the cost. This call is not awaited.
                        UpdateDustProgressBar();
                    }
                }
            }
        }
        
        public void ProgressBarIconBump()
        {
            // Reuses the show token, so a hide, a new show or removal from the stage also stops
            // the count-down.
            if(_showMenuCancellationToken?.HasBeenInvoked == false) _showMenuCancellationToken?.Invoke();
            _showMenuCancellationToken = new TweenCancellationToken();
            // Counts LastScore down to 0 over 700 ms. The setter redraws the score each frame, and
            // on completion the milestone animations start.
            Tween.FromTo(this, 700, new TweenProperties{Ease =  Easing.Quartic.EaseOut, OnComplete = AnimateMilestoneChange}, 
                new { LastScore = LastScore }, new { LastScore = 0f }, _showMenuCancellationToken);
            // The token icon jumps to 0.4 larger and springs back to its current scale with a Back
            // ease.
            float scaleX = NextPersonalGoalTokenSprite.ScaleX + 0.4f;
            float finalScaleX = NextPersonalGoalTokenSprite.ScaleX;
            Tween.FromTo(NextPersonalGoalTokenSprite, 420, new TweenProperties{Ease =  Easing.Back.EaseOut}, new { ScaleX = scaleX, ScaleY = scaleX }, 
                new { ScaleX = finalScaleX, ScaleY = finalScaleX });
        }

        private void EnableButtons(bool enable)
        {
            List<IAPButton> buttons = new List<IAPButton>
            {
                BackButton, RewardsButton, CompetitionButton, UpgradeButton, SelectTrackButton, HowToPlayButton, FuelButton
            };
            foreach (var button in buttons)
            {
                // Disabling MouseChildren as well blocks taps on the button's inner sprites.
                if(button != null) button.MouseEnabled = button.MouseChildren = enable;
            }
        }

        private void OnAddedToStage(object sender, EventArgs e)
        {
            if (BlueprintProgressBar != null)
            {
                BlueprintProgressBar.Bar.AddIcon("Menus/assets/png/" + common.icon_blueprint, 10);
                BlueprintProgressBar.Bar.SetIconColor(0xFFFFFF);
            }
            // The background layer is hidden while this menu is on stage and restored on removal.
            if(PlayerUtils.Root?.LayerBackground != null)PlayerUtils.Root.LayerBackground.Visible = false;
            if (BackButton != null) BackButton.onClick += OnBackButtonClicked;
            if (RewardsButton != null) RewardsButton.onClick += OnRewardsButtonClicked;
            if (CompetitionButton != null) CompetitionButton.onClick += OnCompetitionButtonClicked;
            if (UpgradeButton != null) UpgradeButton.onClick += OnUpgradeButtonClicked;
            if (SelectTrackButton != null) SelectTrackButton.onClick += OnSelectTrackButtonClicked;
            if (HowToPlayButton != null) HowToPlayButton.onClick += OnHowToPlayButtonClicked;
            if (FuelButton != null) FuelButton.onClick += OnFuelButtonClicked;
          
            _inventoryComponent = Game.GameDll.World?.GetInventory();
            // The inventory reference is kept so the same instance can be unsubscribed on removal.
            if (_inventoryComponent != null) _inventoryComponent.OnTokenChanged += OnTokenChange;
            if (_social != null) _social.OnLeaderboardsRefreshed += RefreshLeaderboard;
        }

        private void OnRemovedFromStage(object sender, EventArgs e)
        {
            if (_inventoryComponent != null) _inventoryComponent.OnTokenChanged -= OnTokenChange;
            if(PlayerUtils.Root?.LayerBackground != null)PlayerUtils.Root.LayerBackground.Visible = true;
            // Cancels every running sequence, so no tween callbacks fire after the menu leaves the
            // stage.
            if(_showMenuCancellationToken?.HasBeenInvoked == false) _showMenuCancellationToken?.Invoke();
            if(_competitionUnlockCancellationToken?.HasBeenInvoked == false) _competitionUnlockCancellationToken?.Invoke();
            if(_milestoneChangeCancellationToken?.HasBeenInvoked == false) _milestoneChangeCancellationToken?.Invoke();
            if(_blueprintBarFullCancellationToken?.HasBeenInvoked == false) _blueprintBarFullCancellationToken?.Invoke();
            if (BackButton != null) BackButton.onClick -= OnBackButtonClicked; 
            if (RewardsButton != null) RewardsButton.onClick -= OnRewardsButtonClicked; 
            if (CompetitionButton != null) CompetitionButton.onClick -= OnCompetitionButtonClicked; 
            if (UpgradeButton != null) UpgradeButton.onClick -= OnUpgradeButtonClicked; 
            if (SelectTrackButton != null) SelectTrackButton.onClick -= OnSelectTrackButtonClicked; 
            if (HowToPlayButton != null) HowToPlayButton.onClick -= OnHowToPlayButtonClicked; 
            if (FuelButton != null) FuelButton.onClick -= OnFuelButtonClicked;
            if (_social != null) _social.OnLeaderboardsRefreshed -= RefreshLeaderboard;
            // Removes the tap handler that DisplayCarInfo attaches while the bar is full.
            if (BlueprintProgressBar != null) BlueprintProgressBar.TouchTap -= OnBluePrintProgressBarClicked;
        }

        /// <summary>
        /// Leaderboard refreshes update both the rank display and the score display.
        /// </summary>
        private void RefreshLeaderboard()
        {
            UpdateRankInfo();
            DisplayScore();
        }

        public void OnFocusIn()
        {
            // Refreshes everything when the menu regains focus. The slide-in replays only if
            // AnimateHideMenu ran before.
            Init();
        }
        private void OnFuelButtonClicked()
        {
            var buildings = Stage.World.GetMap()?.GetBuildings(true);
            // Opens the menu of the first building on the map with this ID. Nothing happens if no
            // such building exists.
            var buildingComponent = buildings?.Where(b => b.BuildingID == "atomic_event_faceoff_shop").FirstOrDefault();
            if (buildingComponent != null) MenuUtils.RedirectToBuilding(buildingComponent.Data.MenuID, buildingComponent, Stage, true);
        }

        private void OnHowToPlayButtonClicked()
        {
            PlayerUtils.Root.PopupManager.ShowPopup(new PopupData(typeof(HowToPlayPopup), null));
        }

        private void OnSelectTrackButtonClicked()
        {
            _menuStack?.Push(typeof(TrackSelectionMenu));
        }

        private void OnUpgradeButtonClicked()
        {
            // The menu change waits until the slide-out completes.
            AnimateHideMenu(args => { _menuStack?.Push(typeof(EventCarUpgradeMenu)); });
        }

        private void OnCompetitionButtonClicked()
        {
            CompetitionMenuParams param = new CompetitionMenuParams();
            param.currentEvent = _currentEvent;
            // Asks the competition menu to refresh when the event has rewards pending.
            param.forceRefresh = _currentEvent?.RewardsPending ?? false;
            _menuStack.Push(typeof(CompetitionMenu), param);
        }
        
        private void OnRewardsButtonClicked()
        {
            _menuStack?.Push(typeof(TLEProgressiveRewardsMenu), _currentEvent);
        }

        private void OnResearchCenterButtonClicked()
        {
            // Closes all menus above the HUD before opening the shop.
            _menuStack?.PopAllAbove(typeof(UserInterface.Menus.HUD.HUD));
            
            var buildings = PlayerUtils.Root?.Stage.World.GetMap()?.GetBuildings(true) ?? Enumerable.Empty<BuildingComponent>();
            var buildingComponent = buildings.Where(b => b.BuildingID == "menu_blueprint_shop").FirstOrDefault();
            
            if (buildingComponent == null)
            {
                // If the building is not on the map, the shop opens on the tab named by the
                // building's static data.
                var bluepringShopBuildingData = Game.Data.Buildings.Table.FirstOrDefault(x => x.Id == "menu_blueprint_shop");
                _menuStack?.Push(typeof(ShopMenu), new ShopMenuArg{tabID = bluepringShopBuildingData.MenuTypeID, buildingID = bluepringShopBuildingData.Id});
            }
            else
            {
                _menuStack?.Push(typeof(UserInterface.Menus.BlueprintShop.BlueprintShopMenu), buildingComponent);
            }
        }

        private void OnBluePrintProgressBarClicked(object sender, TouchEventArgs touchEvent)
        {
            // Closes all menus above the HUD. The car center opens only if that building exists on
            // the map.
            _menuStack?.PopAllAbove(typeof(UserInterface.Menus.HUD.HUD));
            
            var buildings = PlayerUtils.Root?.Stage.World.GetMap()?.GetBuildings(true) ?? Enumerable.Empty<BuildingComponent>();
            var buildingComponent = buildings.Where(b => b.BuildingID == "menu_car_center").FirstOrDefault();
            
            if (buildingComponent != null)
            {
                _menuStack?.Push(typeof(CarCenterV2), buildingComponent);
            }
        }
        
        private bool CheckIfRewardIsOnlyBp(List<ScaledReward> rewards)
        {
            for (int i = 0; i < rewards.Count; i++)
            {
                if (rewards[i].token.Type != Token.EType.Blueprint)
                {
                    return true;
                }
            }
            return false;
        }

        private void OnBackButtonClicked()
        {
            // Returns to the previous menu on the stack.
            _menuStack?.Pop();
        }
    }
}
