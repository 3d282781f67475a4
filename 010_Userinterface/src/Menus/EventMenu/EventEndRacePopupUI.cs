/*
 * Shows the end-of-race popup for a racing event. Init stores the race-end arguments, resolves the
 * event, chapter, race and progression from them, fills the reward, title, difficulty, time and
 * currency widgets, and then starts the slide-in animation. Every reward figure comes from
 * GetTrophyRewards, which yields amounts only for trophy flags set in the arguments. When the
 * slide-in sequence completes, the upgrade-tool items appear one after another and the two
 * currency boxes count up to the inventory amounts while a trail flies toward them. Init must run
 * first, because every other method reads the fields it sets.
 */
using System;
using System.Linq;
using System.ComponentModel;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.VSS;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Components.Generic;
using UserInterface.Popups.RaceEndPopup;
using UserInterface.Popups.NewRaceEndPopup;
using UserInterface.Popups.IAPBundlePopup.Component;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using Game.Utils.Extensions;
using Game.Utils;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Data;
using Game.Data.Generic;
using Game.Data.Generic.Cells;
using Game.Data.SemEvents;
using UserInterface.Components.Info;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine;
using System.Threading.Tasks;
using Ixtarex.Logs;
using Game.Components.PlayerProfile;
using UserInterface.Utilities;
using Game.Utils.TokenTables;
using UserInterface.Config;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Menus.EventMenu
{
    /// <summary>
    /// Popup bound to the UI template named in the attribute; the Sprites-category properties are
    /// the template's child widgets, and each one may be null, which is why most uses are guarded.
    /// </summary>
    [UIAsset("Menus/UITemplates/menu/event_menu/event_end_race.ui")]
    public class EventEndRacePopupUI : DisplayObjectContainer, IFastAccess
    {
        /// <summary>
        /// Both parameters default to null, so the Continue handler can invoke it with no
        /// arguments.
        /// </summary>
        public delegate void OnClose(object sender = null, TouchEventArgs touchEvent = null);
        /// <summary>
        /// Raised when the player leaves the popup; the owner subscribes to it to close or advance.
        /// </summary>
        public OnClose onClose;

        private RacingEventComponent _currentEvent;
        private AudioGlobalActorComponent _audioGlobalActorComponent;
        private RaceEndPopupArgs _data;
        private RaceChapter _chapter;
        private Race _race;
        private RacingProgression _racingProgression;
        private RacingProgression.RaceChapterProg _chapterProgression;
        private RacingProgression.RaceProg _raceProgression;
        /// <summary>
        /// Token for the running slide-in sequence, kept so that a later AnimateShowPopup call can
        /// signal the previous sequence before starting a new one.
        /// </summary>
        private TweenCancellationToken _showPopupCancellationToken;

        [Category("Sprites")]
        public IAPButton ContinueButton { get; set; }

        [Category("Sprites")]
        public ImageSprite TicketsImage { get; set; }

        [Category("Sprites")]
        public ToolTipHitZone TicketsTooltip { get; set; }

        [Category("Sprites")]
        public ImageSprite TokensImage { get; set; }

        [Category("Sprites")]
        public ToolTipHitZone TokensTooltip { get; set; }

        [Category("Sprites")]
        public Textended NewRecordLabel { get; set; }

        [Category("Sprites")]
        public Textended OpponentTimeValue { get; set; }

        [Category("Sprites")]
        public Textended YourTimeValue { get; set; }

        [Category("Sprites")]
        public Textended TimeDifferenceValue { get; set; }

        [Category("Sprites")]
        public Textended RewardsTicketsValue { get; set; }

        [Category("Sprites")]
        public Textended RewardsTokensValue { get; set; }

        [Category("Sprites")]
        public Textended BonusTicketsValue { get; set; }

        [Category("Sprites")]
        public Textended TotalTicketsValue { get; set; }

        [Category("Sprites")]
        public Textended TotalTokensValue { get; set; }

        [Category("Sprites")]
        public Textended TotalUpgradeToolsValue { get; set; }

        [Category("Sprites")]
        public UpgradeToolsRewardsItem UpgradeToolsRewards1 { get; set; }

        [Category("Sprites")]
        public UpgradeToolsRewardsItem UpgradeToolsRewards2 { get; set; }

        [Category("Sprites")]
        public UpgradeToolsRewardsItem UpgradeToolsRewards3 { get; set; }

        [Category("Sprites")]
        public Textended EventTitleLabel { get; set; }

        [Category("Sprites")]
        public Textended EventCompleteLabel { get; set; }

        [Category("Sprites")]
        public Textended DifficultyLabel { get; set; }

        [Category("Sprites")]
        public Textended TotalLabel { get; set; }

        [Category("Sprites")]
        public ContainerControl ResultsPanel { get; set; }

        [Category("Sprites")]
        public ContainerControl TitlePanel { get; set; }

        [Category("Sprites")]
        public ContainerControl CurrenciesPanel { get; set; }

        [Category("Sprites")]
        public ToolTipHitZone RewardsTicketsTooltip { get; set; }

        [Category("Sprites")]
        public ToolTipHitZone RewardsTokensTooltip { get; set; }

        [Category("Sprites")]
        public ToolTipHitZone BonusTicketsTooltip { get; set; }

        [Category("Sprites")]
        public ToolTipHitZone TotalTicketsTooltip { get; set; }

        [Category("Sprites")]
        public ToolTipHitZone TotalTokensTooltip { get; set; }

        [Category("Sprites")]
        public ToolTipHitZone TotalUpgradeToolsTooltip { get; set; }

        [Category("Sprites")]
        public Textended RewardsTicketsLabel { get; set; }

        [Category("Sprites")]
        public Textended RewardsTokensLabel { get; set; }

        [Category("Sprites")]
        public Textended RewardsUpgradeToolsLabel { get; set; }

        [Category("Sprites")]
        public Textended YourTimeLabel { get; set; }

        [Category("Sprites")]
        public IAPCurrencyBox TicketsCurrencyBox { get; set; }

        [Category("Sprites")]
        public IAPCurrencyBox TokensCurrencyBox { get; set; }

        [Category("Sprites")]
        public ContainerControl RewardsContainer { get; set; }

        [Category("Sprites")]
        public ContainerControl BonusContainer { get; set; }

        [Category("Sprites")]
        public ContainerControl TotalContainer { get; set; }

        [Category("Sprites")]
        public ContainerControl EventEndedContainer { get; set; }

        /// <summary>
        /// Re-reads the inventory profile from the world on every access instead of caching it, so
        /// later reads see amounts granted after Init.
        /// </summary>
        private InventoryComponent _inventory { get { return Game.GameDll.World.GetInventoryProfile(); } }

        /// <summary>
        /// Entry point; the Set and Display calls below rely on the fields assigned here, so this
        /// assignment block has to come first.
        /// </summary>
        public void Init(RaceEndPopupArgs data)
        {
            _audioGlobalActorComponent = Stage.World.GetGlobalComponent<AudioGlobalActorComponent>();
            _data = data;
            _currentEvent = data.currentEvent;
            _chapter = _data.config.Chapter;
            _race = _data.config.Race;
            _racingProgression = GameApplication.Instance.World.GetRacingProgression();

            // Chapter progression is looked up only for a known chapter, and race progression only
            // when that lookup succeeded; either can stay null.
            if (_chapter != null)
                _chapterProgression = _racingProgression.GetRaceProgression(_chapter);

            if (_chapterProgression != null)
                _raceProgression = _chapterProgression.GetRaceProgress(_race.Index);

            // Reward, title, time and currency widgets are filled before the animation so their
            // values are already in place when the panels slide in.
            SetRewards();
            SetEventTitleAndDifficulty();
            SetTime();
            DisplayCurrencies();

            if (ContinueButton != null)
            {
                ContinueButton.onClick += OnContinueButtonClicked;
                ContinueButton.SetLabel("menu.CONTINUE".LocString());
            }

            // Gives the listed labels the light blue shadow filter; null widgets are skipped.
            var textElements = new[] { EventCompleteLabel, YourTimeValue, RewardsTicketsValue, RewardsTokensValue, BonusTicketsValue, TotalTicketsValue, TotalTokensValue, TotalUpgradeToolsValue, TotalLabel };

            foreach (var text in textElements)
                if (text != null) text.Filters = TextColors.LightBlueShadow;

            if (TotalLabel != null) TotalLabel.Text = "menu.TOTAL".LocString().ToLocalUpper();
            if (YourTimeLabel != null) YourTimeLabel.Text = "menu.YOUR_TIME".LocString().ToLocalUpper();
            if (EventCompleteLabel != null) EventCompleteLabel.Text = "menu.EVENT_COMPLETE".LocString().ToLocalUpper();

            // When the event is already over, the reward, bonus and total blocks are hidden and
            // the ended notice is shown instead.
            if (_currentEvent.Data.EndDate <= ServerTime.Now)
            {
                RewardsContainer.Visible = BonusContainer.Visible = TotalContainer.Visible = false;
                EventEndedContainer.Visible = true;
            }

            AnimateShowPopup();
        }

        /// <summary>
        /// Chains tweens of the Padding property between consecutive entries of steps. With a base
        /// delay of 100 and four steps, the three tweens get delays 100, 500 and 700 and durations
        /// 400, 200 and 200, so each starts as the previous one ends. The first move is the long
        /// slide and the rest settle the overshoot.
        /// </summary>
        private void AddToShowPopupSequence(TweenSequence sequence, object target, Borders[] steps, float delay)
        {
            // With fewer than two steps there is no pair to tween between, so nothing is added.
            if (steps.Length > 1)
                for (var i = 1; i < steps.Length; i++)
                {
                    var from = steps[i - 1];
                    var to = steps[i];
                    var totalDelay = delay + (i - 1) * 200;
                    if (i > 1) totalDelay += 200;
                    sequence.Add(Tween.FromTo(target, i == 1 ? 400 : 200, new TweenProperties { Ease = Easing.Quartic.EaseInOut, Delay = totalDelay }, new { Padding = from }, new { Padding = to }));
                }
        }

        /// <summary>
        /// Builds one sequence in which the title, results, currencies and Continue button slide in
        /// with base delays of 0, 100, 200 and 300.
        /// </summary>
        private void AnimateShowPopup()
        {
            // Signals the earlier sequence's token before it is replaced.
            if (_showPopupCancellationToken != null)
                _showPopupCancellationToken?.Invoke(false);

            _showPopupCancellationToken = new TweenCancellationToken();
            var sequence = new TweenSequence(null, _showPopupCancellationToken);
            // The platform's right safe-area inset is added to the results panel's targets so it
            // stops clear of screen cut-outs.
            var safeArea = PlatformInfo.SafeArea;

            if (TitlePanel != null)
            {
                var steps = new[]
                {
                    new Borders(-140, 0, 0, -20),
                    new Borders(75, 0, 0, -20),
                    new Borders(59, 0, 0, -20),
                    new Borders(63, 0, 0, -20)
                };
                AddToShowPopupSequence(sequence, TitlePanel, steps, 0);
            }

            if (ResultsPanel != null)
            {
                var initialStep = new Borders(-115, -810, 0, 0);
                // A tween from the off-screen padding to the same padding holds the panel off
                // screen for its 100 ms lead-in; the currency panel and the button use the same
                // pattern with 200 and 300 ms.
                sequence.Add(Tween.FromTo(ResultsPanel, 100, null, new { Padding = initialStep }, new { Padding = initialStep }));

                var steps = new[]
                {
                    initialStep,
                    new Borders(-115, -22 + (int)safeArea.Right, 0, 0),
                    new Borders(-115, -41 + (int)safeArea.Right, 0, 0),
                    new Borders(-115, -25 + (int)safeArea.Right, 0, 0)
                };
                AddToShowPopupSequence(sequence, ResultsPanel, steps, 100);
            }

            if (CurrenciesPanel != null)
            {
                var initialStep = new Borders(0, 0, -90, 39);
                sequence.Add(Tween.FromTo(CurrenciesPanel, 200, null, new { Padding = initialStep }, new { Padding = initialStep }));

                var steps = new[]
                {
                    initialStep,
                    new Borders(0, 0, 40, 39),
                    new Borders(0, 0, 30, 39),
                    new Borders(0, 0, 33, 39)
                };
                AddToShowPopupSequence(sequence, CurrenciesPanel, steps, 200);
            }

            if (ContinueButton != null)
            {
                var initialStep = new Borders(0, 10, -140, 0);
                sequence.Add(Tween.FromTo(ContinueButton, 300, null, new { Padding = initialStep }, new { Padding = initialStep }));

                var steps = new[]
                {
                    initialStep,
                    new Borders(0, 10, 30, 0),
                    new Borders(0, 10, 17, 0),
                    new Borders(0, 10, 20, 0)
                };
                AddToShowPopupSequence(sequence, ContinueButton, steps, 300);
            }

            // The sequence is played only while the event is still running; the upgrade-tool items
            // are hidden first so that AnimateRewards can reveal them when the sequence completes.
            if (_currentEvent.Data.EndDate > ServerTime.Now)
            {
                HideRewards();
                sequence.OnComplete = _ => AnimateRewards();
                sequence.Play();
            }
        }

        /// <summary>
        /// Hides the three upgrade-tool items ahead of their staggered reveal.
        /// </summary>
        private void HideRewards()
        {
            UpgradeToolsRewards1.Hide();
            UpgradeToolsRewards2.Hide();
            UpgradeToolsRewards3.Hide();
        }

        /// <summary>
        /// Runs after the slide-in finishes. The items appear at 0, 300 and 600 ms, and the tickets
        /// and tokens boxes animate at 1200 and 1400 ms.
        /// </summary>
        private void AnimateRewards()
        {
            UpgradeToolsRewards1.AnimateShowReward();
            UpgradeToolsRewards2.AnimateShowReward(300);
            UpgradeToolsRewards3.AnimateShowReward(600);

            AnimateCurrencyValue(_currentEvent?.EventData?.ScoreToken?.Data, TotalTicketsValue, TicketsCurrencyBox, TicketsImage, 1200);
            AnimateCurrencyValue(_currentEvent?.Event?.BPDustToken, TotalTokensValue, TokensCurrencyBox, TokensImage, 1400);
        }

        /// <summary>
        /// Fills your time, opponent time and their difference, and chooses between the
        /// all-time-best and new-record texts.
        /// </summary>
        private void SetTime()
        {
            if (_racingProgression == null || _race == null) return;
            var trackProg = _racingProgression.GetTrackProgression(_race);

            var completedTime = _data.PathCompletedsArg.TotalTimeInMilliseconds;
            // Only the first AI time is used; with no AI times FirstOrDefault yields 0, so the
            // difference equals your own time.
            var OpponentTime = _data.PathCompletedsArg.AIsTotalTimeInMilliseconds.FirstOrDefault();
            if (YourTimeValue != null) YourTimeValue.Text = TextUtilities.GetMachineTimer(Time.FromMilliseconds(completedTime), TextUtilities.TimeType.Minutes);
            if (OpponentTimeValue != null) OpponentTimeValue.Text = TextUtilities.GetMachineTimer(Time.FromMilliseconds(OpponentTime), TextUtilities.TimeType.Minutes);
            // The difference is your time minus the opponent's, so it is negative when you
            // finished ahead.
            if (TimeDifferenceValue != null) TimeDifferenceValue.Text = TextUtilities.GetMachineTimer(Time.FromMilliseconds(completedTime - OpponentTime), TextUtilities.TimeType.Minutes);

            if (NewRecordLabel != null)
            {
                NewRecordLabel.TextColor = 0xFBFC84;
                NewRecordLabel.Text = "menu.YOUR_TIME".LocString().ToLocalUpper();

                // The stored best is shown only when it is positive and strictly faster than this
                // run. For example, a best of 61000 against a run of 62500 shows the best time,
                // while a best of 0 or any time not faster than the run falls to the new-record
                // branch with a glow.
                if (trackProg != null && trackProg.BestTime > 0 && trackProg.BestTime < completedTime)
                {
                    var trackTime = Time.FromMilliseconds(trackProg.BestTime);

                    NewRecordLabel.TextColor = 0xD9E9F6;
                    NewRecordLabel.Filters = TextColors.LightBlueShadow;
                    NewRecordLabel.Text = $"{"menu.ALL_TIME_BEST".LocString().ToLocalUpper()}: {TextUtilities.GetMachineTimer(trackTime, TextUtilities.TimeType.Minutes)}";
                }
                else
                {
                    NewRecordLabel.Filters = new Filter[]
                    {
                        new GlowFilter(Color32.FromARGB(0xFFA1794C), 10, 10, 1, false)
                    };

                    NewRecordLabel.Text = "menu.NEW_RECORD".LocString().ToLocalUpper();
                }
            }
        }

        /// <summary>
        /// The sponsor title comes from the current event. Difficulty starts as Easy and is
        /// overridden by the race index.
        /// </summary>
        private void SetEventTitleAndDifficulty()
        {
            if (EventTitleLabel != null && _currentEvent != null) EventTitleLabel.Text = _currentEvent.Event.Sponsor.Title;

            if (DifficultyLabel != null && _race != null)
            {
                DifficultyLabel.Text = "event.DIFFICULTY_EASY".LocString();
                DifficultyLabel.TextColor32 = new Color32(0x7D, 0xE5, 0x11, 0xFF);

                // Index 1 gives Medium and index 2 gives Hard; index 0 and any other index keep
                // Easy.
                switch (_race.Index)
                {
                    case 1:
                        DifficultyLabel.Text = "event.DIFFICULTY_MEDIUM".LocString();
                        DifficultyLabel.TextColor32 = new Color32(0xF3, 0xBB, 0x07, 0xFF);
                        break;
                    case 2:
                        DifficultyLabel.Text = "event.DIFFICULTY_HARD".LocString();
                        DifficultyLabel.TextColor32 = new Color32(0xED, 0x2D, 0x50, 0xFF);
                        break;
                }
            }
        }

        /// <summary>
        /// Sets up the tooltips, icons and starting amounts of the tickets and tokens boxes from
        /// the event's score token and blueprint dust token.
        /// </summary>
        private void DisplayCurrencies()
        {
            if (_currentEvent == null) return;

            var scoreToken = _currentEvent?.EventData.ScoreToken?.Data;
            var blueprintShopToken = _currentEvent.Event.BPDustToken;

            if (TicketsTooltip != null)
                TicketsTooltip.TooltipData = new TokenToolTipData(scoreToken) { ShowDesc = true, ShowFind = false, ShowDuration = false };

            if (TokensTooltip != null)
                TokensTooltip.TooltipData = new TokenToolTipData(blueprintShopToken) { ShowDesc = true, ShowFind = false, ShowDuration = false };

            // Trials chapters read rewards with the progression's current racing config; other
            // chapters pass null.
            var config = _chapter?.Type == ChapterType.Trials ? _racingProgression.__CurrentRacingConfig : null;
            var rewardsTotal = GetTrophyRewards(RacingProgression.RaceProg.RaceTrophy.Completition, config);

            // Looks up how much of each token the completion reward grants. A token with no entry
            // counts as 0, and so does any token when the completion flag is not set, because the
            // table is then empty.
            var rewardTickets = rewardsTotal.FirstOrDefault(reward => reward.Token.ID == scoreToken?.ID);
            var rewardTicketsAmount = rewardTickets != null ? rewardTickets.Amount : 0;
            // The boxes start at the current inventory amounts, and AnimateCurrencyValue later
            // animates them to whatever the inventory holds at that time.
            var currentTicketsAmount = _inventory.GetToken(scoreToken?.ID);
            var rewardBlueprintAmount = rewardsTotal.FirstOrDefault(reward => reward.Token.ID == blueprintShopToken?.ID)?.Amount ?? 0;
            var currentBlueprintAmount = _inventory.GetToken(blueprintShopToken?.ID);

            if (TicketsCurrencyBox != null)
                TicketsCurrencyBox.Amount = currentTicketsAmount;

            if (TokensCurrencyBox != null)
                TokensCurrencyBox.Amount = currentBlueprintAmount;

            if (TicketsImage != null && scoreToken != null)
                TicketsImage.Path = "Menus/assets/png/" + scoreToken.ProductionWheelIcon;

            if (TokensImage != null && blueprintShopToken != null)
                TokensImage.Path = "Menus/assets/png/" + blueprintShopToken.ProductionWheelIcon;
        }

        /// <summary>
        /// Fire-and-forget, so callers do not wait for it. After the delay it animates the box to
        /// the live inventory amount, sends a trail from the reward value to the box, and pulses
        /// the currency image.
        /// </summary>
        private async void AnimateCurrencyValue(Token token, Textended rewardValue, IAPCurrencyBox currencyBox, ImageSprite currencyImage, int delay)
        {
            if (currencyBox == null) return;

            // The delay staggers the two currencies after the reward reveal.
            await Task.Delay(delay);

            currencyBox.Ico.Visible = false;
            currencyBox.AnimateSetText(_inventory.GetToken(token?.ID));

            if (rewardValue != null)
            {
                _audioGlobalActorComponent?.StartAction("Play sfx_race_outro_total_flare_effect");
                var trail = new EndRaceTrail();
                // Start and end points are the centre of the reward label and the centre of the
                // currency box, both converted into this popup's local space, because the trail is
                // added as this popup's child.
                var fromPos = GlobalToLocal(rewardValue.LocalToGlobal(new Vector2(rewardValue.AnchorBounds.X + (rewardValue.AnchorBounds.Width / 2), rewardValue.AnchorBounds.Y + rewardValue.Height / 2)));
                var toPos = GlobalToLocal(currencyBox.LocalToGlobal(new Vector2(currencyBox.Width * 0.5f, currencyBox.Height * 0.5f)));
                trail.X = fromPos.X;
                trail.Y = fromPos.Y;
                AddChild(trail);
                trail.SetContent(EndRaceTrail.Destination.Coins, toPos);
            }

            if (currencyImage != null)
            {
                // The image pulse waits a further 1000 ms, then eases from 1.04 scale back to 1.
                var imgAnimationProps = new TweenProperties { Ease = Easing.Back.EaseOut, Delay = 1000 };
                Tween.FromTo(currencyImage, 420, imgAnimationProps, new { Scale = new Vector3(1.04f, 1.04f, 1) }, new { Scale = Vector3.One });
            }
        }

        /// <summary>
        /// Fills the upgrade-tool, tickets and tokens reward rows. It needs both chapter and race,
        /// and it stops early for a chapter with no trophy entries, because GetTrophyRewards
        /// indexes TrophiesList.
        /// </summary>
        private void SetRewards()
        {
            if (_chapter == null || _race == null) return;

            if (!_chapter.TrophiesList.Any()) return;

            var config = _chapter.Type == ChapterType.Trials ? _racingProgression.__CurrentRacingConfig : null;
            // The upgrade-tools token is taken from the first bronze reward and labels the tooltip
            // and total row, whether or not bronze was earned.
            var upgradeToolsToken = _race.GetTrophiesRewards(_chapter, RacingProgression.RaceProg.RaceTrophy.Bronze, config)?.FirstOrDefault()?.Token;

            if (TotalUpgradeToolsTooltip != null)
                TotalUpgradeToolsTooltip.TooltipData = new TokenToolTipData(upgradeToolsToken) { ShowDesc = true, ShowFind = false, ShowDuration = false };

            if (RewardsUpgradeToolsLabel != null) RewardsUpgradeToolsLabel.Text = upgradeToolsToken != null ? upgradeToolsToken?.Name.ToLocalUpper() : "";

            // These lookups only test whether each trophy was earned: GetTrophyRewards returns an
            // empty table for an unset flag, so FirstOrDefault gives null.
            var rewards1 = GetTrophyRewards(RacingProgression.RaceProg.RaceTrophy.Bronze, null)?.FirstOrDefault();
            var rewards2 = GetTrophyRewards(RacingProgression.RaceProg.RaceTrophy.Silver, null)?.FirstOrDefault();
            var rewards3 = GetTrophyRewards(RacingProgression.RaceProg.RaceTrophy.Gold, null)?.FirstOrDefault();

            // Each item receives the earned flag, that trophy's condition and the reward it would
            // grant, so unearned trophies can still show their prize.
            UpgradeToolsRewards1.SetContent(rewards1 != null, _race.ListTrophyConditions.Bronze, _race.GetTrophiesRewards(_chapter, RacingProgression.RaceProg.RaceTrophy.Bronze, config)?.FirstOrDefault());
            UpgradeToolsRewards2.SetContent(rewards2 != null, _race.ListTrophyConditions.Silver, _race.GetTrophiesRewards(_chapter, RacingProgression.RaceProg.RaceTrophy.Silver, config)?.FirstOrDefault());
            UpgradeToolsRewards3.SetContent(rewards3 != null, _race.ListTrophyConditions.Gold, _race.GetTrophiesRewards(_chapter, RacingProgression.RaceProg.RaceTrophy.Gold, config)?.FirstOrDefault());

            // Adds up the first reward of each earned trophy; for example, bronze 5 and silver 10
            // with gold not earned gives 15.
            int rewardToken = 0;
            foreach (var reward in new[] { rewards1, rewards2, rewards3 })
                if (reward != null) rewardToken += reward.Amount;

            var upgradeToolsIcon = MenuUtils.GetHtmlScaledIcon(upgradeToolsToken?.ProductionWheelIcon);
            if (TotalUpgradeToolsValue != null) TotalUpgradeToolsValue.HtmlText = $"{upgradeToolsIcon} {rewardToken}";

            // The base score comes from the event's per-race list, indexed by this race's position
            // within the chapter.
            var baseScore = _currentEvent?.EventData.BaseScores[_chapter.GetRaceIdx(_race)];
            var rewards = GetTrophyRewards(RacingProgression.RaceProg.RaceTrophy.Completition, config);
            var scoreToken = _currentEvent.EventData.ScoreToken?.Data;
            var tooltipData = new TokenToolTipData(scoreToken) { ShowDesc = true, ShowFind = false, ShowDuration = false };

            if (RewardsTicketsTooltip != null) RewardsTicketsTooltip.TooltipData = tooltipData;
            if (BonusTicketsTooltip != null) BonusTicketsTooltip.TooltipData = tooltipData;
            if (TotalTicketsTooltip != null) TotalTicketsTooltip.TooltipData = tooltipData;

            if (RewardsTicketsLabel != null) RewardsTicketsLabel.Text = scoreToken != null ? scoreToken?.Name.ToLocalUpper() : "";

            var tokenReward = rewards.FirstOrDefault(reward => reward.Token.ID == scoreToken?.ID);

            if (tokenReward != null)
            {
                var icon = MenuUtils.GetHtmlScaledIcon(tokenReward.Token.ProductionWheelIcon);
                if (RewardsTicketsValue != null) RewardsTicketsValue.HtmlText = $"{icon} {baseScore}";
                // The bonus is the completion reward minus the base score; for example, a reward
                // of 150 with a base of 100 shows a bonus of 50.
                if (BonusTicketsValue != null) BonusTicketsValue.HtmlText = $"{icon} {tokenReward.Amount - baseScore}";
                if (TotalTicketsValue != null) TotalTicketsValue.HtmlText = $"{icon} {tokenReward.Amount}";
            }

            var blueprintShopToken = _currentEvent.Event.BPDustToken;
            var blueprintTooltipData = new TokenToolTipData(blueprintShopToken) { ShowDesc = true, ShowFind = false, ShowDuration = false };

            if (RewardsTokensTooltip != null) RewardsTokensTooltip.TooltipData = blueprintTooltipData;
            if (TotalTokensTooltip != null) TotalTokensTooltip.TooltipData = blueprintTooltipData;
            if (RewardsTokensLabel != null) RewardsTokensLabel.Text = blueprintShopToken != null ? blueprintShopToken?.Name.ToLocalUpper() : "";

            // Token rows are filled only when the completion reward contains the blueprint token;
            // the rewards and total rows show the same amount.
            var blueprintReward = rewards.FirstOrDefault(reward => reward.Token.ID == blueprintShopToken?.ID);
            var blueprintIcon = MenuUtils.GetHtmlScaledIcon(blueprintShopToken?.ProductionWheelIcon);

            if (blueprintReward != null)
            {
                if (RewardsTokensValue != null) RewardsTokensValue.HtmlText = $"{blueprintIcon} {blueprintReward.Amount}";
                if (TotalTokensValue != null) TotalTokensValue.HtmlText = $"{blueprintIcon} {blueprintReward.Amount}";
            }
        }

        /// <summary>
        /// Returns the chapter's reward table for this race and trophy when the race has a chapter
        /// and that trophy flag was earned, and an empty table otherwise. Callers can therefore
        /// search it without a null check.
        /// </summary>
        private BaseTokenTable GetTrophyRewards(RacingProgression.RaceProg.RaceTrophy trophy, RacingProgression.RacingConfig config = default(RacingProgression.RacingConfig))
        {
            return _chapter != null && _data.trophies.HasFlag(trophy) ? _chapter.TrophiesList[_chapter.RaceList.IndexOf(_race)].GetRewards(_chapter, _race, trophy, config) : new BaseTokenTable();
        }

        /// <summary>
        /// Forwards Continue presses to onClose; the subscription is made in Init.
        /// </summary>
        private void OnContinueButtonClicked() { onClose?.Invoke(); }

        /// <summary>
        /// Same forwarding as the Continue handler, with the close signature.
        /// </summary>
        private void Close(object sender, TouchEventArgs touchEvent) { onClose?.Invoke(); }

        /// <summary>
        /// Removes the Continue subscription added in Init, so a released popup no longer reacts to
        /// the button.
        /// </summary>
        private void OnRemovedFromStage(object sender, EventArgs e)
        {
            if (ContinueButton != null) ContinueButton.onClick -= OnContinueButtonClicked;
        }
    }
}
