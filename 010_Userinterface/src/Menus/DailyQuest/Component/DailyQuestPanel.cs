/*
 * Shows the daily quest panel: task rows with a completed-count bubble, a blueprint reward with
 * its upgrade progress, and a countdown to the next reset. SetContent is the one refresh path. It
 * stores the quest data, fills the task rows, then the blueprint reward, then the timer, and turns
 * on advancing. The panel hooks two player-progression events when added to the stage and unhooks
 * them on removal, and both handlers rerun SetContent with the stored data and fromInit false.
 * That flag is what lets a newly all-claimed state start the claim animation, while Advance keeps
 * the countdown text current.
 */
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Generic;
using Game.Utils;
using Game.Utils.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Components.Generic;
using UserInterface.Components.Info;
using UserInterface.Controls;
using UserInterface.Widgets;
using static Game.Components.PlayerProfile.PlayerProgressionComponent;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Utilities;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Menus.DailyQuest.Component
{
    /// <summary>
    /// TaskContainer's children are cast to DailyQuestEntry by index, so each of them is expected
    /// to be one.
    /// </summary>
    public class DailyQuestPanel : ContainerControl
    {
        // Data
        public DailyQuestInfos _data;
        // Progress
        private PlayerProgressionComponent _playerProg { get => GameExt.GetPlayerProgression(Game.GameDll.World); }
        // Rect
        private Rectangle _bubbleAnimORect;
        /// <summary>
        /// The original count-bubble bounds and a copy 75 units wider; SetTasks and the claim
        /// animation switch the bubble between the two.
        /// </summary>
        private Rectangle _bubbleAnimLargeRect;
        // Tween
        private Tween _bubbleAnim;
        /// <summary>
        /// Last seen AllClaimed value, so the claim animation plays on the change from not all
        /// claimed to all claimed, not on every refresh after it.
        /// </summary>
        private bool _fullRewardWasClaimed = false;
        /// <summary>
        /// Once set, SetBlueprint shows the checkmark and darkened screen and replays the claim
        /// animation on every later refresh, since nothing here clears it.
        /// </summary>
        private bool _isForced = false;
        private TweenCancellationToken _claimSequenceCancellationToken;

        private bool isOn = false;
        private bool _bubbleBoundsCaptured = false;

        /// <summary>
        /// SetTasks runs on every refresh, so this set keeps each row's click handler from being
        /// added more than once.
        /// </summary>
        private readonly HashSet<DailyQuestEntry> _subscribedItems = new HashSet<DailyQuestEntry>();

        [Category("Sprites")]
        public ToolTipHitZone BlueprintToolTip { get; set; }

        // Blueprint
        [Category("Sprites")]
        public MediumBlueprint Blueprint { get; set; }

        // Blueprint Progress
        [Category("Sprites")]
        public LabeledProgressBar BlueprintProgress { get; set; }

        // Text
        [Category("Sprites")]
        public TextBase TaskCount { get; set; }

        [Category("Sprites")]
        public TextBase RewardDesc { get; set; }

        // Container
        [Category("Sprites")]
        public ContainerControl CountContainer { get; set; }

        [Category("Sprites")]
        public ContainerControl TimeContainer { get; set; }

        [Category("Sprites")]
        public ContainerControl BlueprintContainer { get; set; }

        [Category("Sprites")]
        public TextBase TimeText { get; set; }

        [Category("Sprites")]
        public SkewedMask DarkenBlueprintScreen { get; set; }

        [Category("Sprites")]
        public BitmapBase BigCheckmark { get; set; }

        [Category("Sprites")]
        public ContainerControl TaskContainer { get; set; }

        public DailyQuestPanel() : base()
        {
            // Both handlers stay attached, so the progression events are hooked on every add and
            // unhooked on every remove, including when the panel is added again after removal.
            AddedToStage += Init;
            RemovedFromStage += Destroy;
        }

        void Init(object sender, EventArgs e)
        {
            // Captured only on the first add, before SetTasks or the claim animation resize the
            // bubble, so later adds keep the original size. For example, a width of 40 gives a
            // large width of 115.
            if (CountContainer != null && !_bubbleBoundsCaptured)
            {
                _bubbleBoundsCaptured = true;
                _bubbleAnimORect = new Rectangle(CountContainer.AnchorBounds.X, CountContainer.AnchorBounds.Y, CountContainer.AnchorBounds.Width, CountContainer.AnchorBounds.Height);
                _bubbleAnimLargeRect = new Rectangle(_bubbleAnimORect.X, _bubbleAnimORect.Y, _bubbleAnimORect.Width + 75, _bubbleAnimORect.Height);
            }
            if (_playerProg != null)
            {
                _playerProg.OnDailyQuestChanged += PlayerProg_OnDailyQuestChanged;
                _playerProg.OnDailyQuestTaskChanged += PlayerProg_OnDailyQuestTaskChanged;
            }
            // Destroy turns advancing off, so data set before an earlier removal needs it turned
            // back on for the timer to resume.
            if (_data != null)
                NeedsAdvance = true;
        }

        void OnForeceRefresh(object sender, TouchEventArgs touchEvent)
        {
            // Makes SetBlueprint show the claimed visuals and play the claim sequence whatever the
            // value of AllClaimed.
            _isForced = true;
            SetContent(_data, false);
        }

        void SetText(object sender)
        {
            TaskCount.Text = "menu.CLAIMED".LocString();
        }

        void Destroy(object sender, EventArgs e)
        {
            if (_playerProg != null)
            {
                _playerProg.OnDailyQuestChanged -= PlayerProg_OnDailyQuestChanged;
                _playerProg.OnDailyQuestTaskChanged -= PlayerProg_OnDailyQuestTaskChanged;
            }

            // Stops the per-frame timer refresh while the panel is off the stage.
            NeedsAdvance = false;
        }

        public void SetContent(DailyQuestInfos data, bool fromInit = true)
        {
            _data = data;
            RewardDesc.Text = "menu.DAILY_QUESTS_DESC".LocString();

            // SetTasks first snaps the bubble to its final bounds. If SetBlueprint then starts the
            // claim animation, the bubble tweens begin from the original bounds, so the change
            // plays as a transition.
            SetTasks(fromInit);
            SetBlueprint(fromInit);
            RefreshTime();
            NeedsAdvance = true;
        }

        void RefreshTime()
        {
            PlayerProgressionComponent progressionComponent = GameExt.GetPlayerProgression(Game.GameDll.World);
            if (progressionComponent != null)
            {
                // The reset is the midnight after TimeUpdated. For example, TimeUpdated at 21:30
                // gives the next 00:00 and a remaining time of 2h 30m. The value comes from
                // TimeUpdated, not the current clock.
                DateTime rewardsResetDate = (progressionComponent.TimeUpdated + new TimeSpan(1, 0, 0, 0)).Date;
                TimeSpan time = rewardsResetDate.Date - progressionComponent.TimeUpdated;
                if (TimeText != null)
                    TimeText.Text = TextUtilities.LocalizedFormatTime(time);

                TimeContainer?.UpdateLayout();
            }
        }

        void SetBlueprint(bool fromInit = true)
        {
            // Everything below uses only the token of the first reward entry.
            if (_data.FullCompletionReward != null && _data.FullCompletionReward[0] != null)
            {
                if (BigCheckmark != null)
                    BigCheckmark.Visible = _data.AllClaimed || _isForced;
                if (DarkenBlueprintScreen != null)
                    DarkenBlueprintScreen.Visible = _data.AllClaimed || _isForced;
                if (BlueprintToolTip != null)
                    BlueprintToolTip.TooltipData = new TokenToolTipData(_data.FullCompletionReward[0].Token);
                if (Blueprint != null)
                    Blueprint.SetContent(_data.FullCompletionReward[0].Token, false);

                bool needAnim = false;
                // The animation plays when forced, or on a refresh after the first load where
                // AllClaimed has just become true. On a first load that is already all claimed,
                // the end state shows with no animation.
                if (_isForced || (!fromInit && _data.AllClaimed && !_fullRewardWasClaimed))
                {
                    needAnim = true;
                    PlayClaimSequence();
                }

                // When animating, the progress bar update is left to UpdateBlueprintProgress,
                // which runs partway through the claim sequence.
                if (!needAnim)
                {
                    CarInfo carInfo = MenuUtils.GetCarInfoFromToken(_data.FullCompletionReward[0].Token);

                    if (carInfo != null)
                    {
                        // An empty cost table means there is no next rank, so the bar is filled as
                        // 1 of 1 with the maxed-out label.
                        bool maxedOut = carInfo.NextRankCostTable.Count == 0;
                        if (maxedOut)
                        {
                            BlueprintProgress.MaxValue = BlueprintProgress.CurrentValue = 1;
                            BlueprintProgress.SetText("menu.MAXED_OUT".LocString());
                        }
                        else
                        {
                            // Shows the owned count of the next rank's cost token against the
                            // amount needed, for example 30 of 50.
                            int tokenValue = GameExt.GetInventory(Game.GameDll.World).GetToken(carInfo.NextRankCostTable[0].Token);
                            BlueprintProgress.MaxValue = carInfo.NextRankCostTable[0].Amount;
                            BlueprintProgress.CurrentValue = tokenValue;
                            BlueprintProgress.IsTextValueRounded = true;
                        }
                    }
                }

                // Recorded after the animation decision, so the comparison above uses the value
                // from the previous refresh.
                _fullRewardWasClaimed = _data.AllClaimed;
            }
        }

        /// <summary>
        /// Plays five sequences in parallel, and each one lasts 1000 ms. Tweens whose start and end
        /// values match act as delays that keep the steps aligned. The scale sequence is
        /// 133+133+600+134, the checkmark 866+134, and the bubble and text 600+130+130+140 each.
        /// </summary>
        void PlayClaimSequence()
        {
            TweenProperties noProperty = new TweenProperties()
            {
                Ease = Easing.Quartic.EaseInOut
            };

            // Blueprint container scale sequence
            TweenSequence blueprintScaleSequence = new TweenSequence(cancellationToken: _claimSequenceCancellationToken);

            blueprintScaleSequence.Chain(
                Tween.FromTo(BlueprintContainer, 133f, null, new { ScaleX = 1f, ScaleY = 1f }, new { ScaleX = 0.88f, ScaleY = 0.88f }));
            blueprintScaleSequence.Chain(
                Tween.FromTo(BlueprintContainer, 133f, null, new { ScaleX = 0.88f, ScaleY = 0.88f }, new { ScaleX = 1.28f, ScaleY = 1.28f }));
            // This step ends at 866 ms, at peak scale, and refreshes the progress bar then. This
            // is the same moment the checkmark and darkened screen begin to fade in.
            blueprintScaleSequence.Chain(
                Tween.FromTo(BlueprintContainer, 600f, new TweenProperties()
                {
                    Ease = Easing.Quartic.EaseInOut,
                    OnComplete = UpdateBlueprintProgress
                }, new { ScaleX = 1.28f, ScaleY = 1.28f }, new { ScaleX = 1.32f, ScaleY = 1.32f }));
            blueprintScaleSequence.Chain(
                Tween.FromTo(BlueprintContainer, 134, null, new { ScaleX = 1.32f, ScaleY = 1.32f }, new { ScaleX = 1f, ScaleY = 1f }));

            blueprintScaleSequence.Play();

            // check
            TweenSequence checkSequence = new TweenSequence(cancellationToken: _claimSequenceCancellationToken);

            // Held hidden for 866 ms, then it fades in while shrinking from 1.44 to 0.72 as the
            // container settles back to scale 1.
            checkSequence.Chain(Tween.FromTo(BigCheckmark, 866f, null, new { Alpha = 0f, ScaleX = 1.44f, ScaleY = 1.44f }, new { Alpha = 0f, ScaleX = 1.44f, ScaleY = 1.44f }));
            checkSequence.Chain(Tween.FromTo(BigCheckmark, 134, null, new { Alpha = 0f, ScaleX = 1.44f, ScaleY = 1.44f }, new { Alpha = 1f, ScaleX = 0.72f, ScaleY = 0.72f }));
            checkSequence.Play();

            // Container
            Rectangle rect1 = new Rectangle(_bubbleAnimORect.X, _bubbleAnimORect.Y, 33, _bubbleAnimORect.Height);

            Rectangle rect2 = new Rectangle(_bubbleAnimORect.X, _bubbleAnimORect.Y, _bubbleAnimLargeRect.Width + 16, _bubbleAnimORect.Height);
            TweenSequence countContainerSequence = new TweenSequence(cancellationToken: _claimSequenceCancellationToken);

            countContainerSequence.Chain(Tween.FromTo(CountContainer, 600, null, new { AnchorBounds = _bubbleAnimORect }, new { AnchorBounds = _bubbleAnimORect }));
            countContainerSequence.Chain(Tween.FromTo(CountContainer, 130, noProperty, new { AnchorBounds = _bubbleAnimORect }, new { AnchorBounds = rect1 }));
            // The label is set at 860 ms (600+130+130), while the text sequence holds its alpha at
            // 0. It fades back in over the last 140 ms.
            countContainerSequence.Chain(Tween.FromTo(CountContainer, 130, new TweenProperties()
            {
                Ease = Easing.Quartic.EaseInOut,
                OnComplete = SetTextComplete
            }, new { AnchorBounds = rect1 }, new { AnchorBounds = rect2 }));
            countContainerSequence.Chain(Tween.FromTo(CountContainer, 140, noProperty, new { AnchorBounds = rect2 }, new { AnchorBounds = _bubbleAnimLargeRect }));
            countContainerSequence.Play();

            // Text
            TweenSequence textSequence = new TweenSequence(cancellationToken: _claimSequenceCancellationToken);

            textSequence.Chain(Tween.FromTo(TaskCount, 600, null, new { Alpha = 1f }, new { Alpha = 1f }));
            textSequence.Chain(Tween.FromTo(TaskCount, 130, null, new { Alpha = 1f }, new { Alpha = 0f }));
            textSequence.Chain(Tween.FromTo(TaskCount, 130, null, new { Alpha = 0f }, new { Alpha = 0f }));
            textSequence.Chain(Tween.FromTo(TaskCount, 140, null, new { Alpha = 0f }, new { Alpha = 1f }));

            textSequence.Play();

            // Darken screen
            TweenSequence darkenScreenSequence = new TweenSequence(cancellationToken: _claimSequenceCancellationToken);

            // Stays transparent for 866 ms, then darkens to 0.72 alpha in step with the checkmark.
            darkenScreenSequence.Chain(Tween.FromTo(DarkenBlueprintScreen, 866f, noProperty, new { Alpha = 0f }, new { Alpha = 0f }));
            darkenScreenSequence.Chain(Tween.FromTo(DarkenBlueprintScreen, 134, noProperty, new { Alpha = 0f }, new { Alpha = 0.72f }));

            darkenScreenSequence.Play();
        }

        void SetTextComplete(object sender)
        {
            TaskCount.Text = "menu.CLAIMED".LocString();
        }

        /// <summary>
        /// Does the same as the not-maxed branch of SetBlueprint. When the cost table is empty, the
        /// bar is left unchanged.
        /// </summary>
        void UpdateBlueprintProgress(object sender)
        {
            CarInfo carInfo = MenuUtils.GetCarInfoFromToken(_data.FullCompletionReward[0].Token);

            if (carInfo != null && carInfo?.NextRankCostTable.Count > 0)
            {
                int tokenValue = GameExt.GetInventory(Game.GameDll.World).GetToken(carInfo.NextRankCostTable[0].Token);
                BlueprintProgress.MaxValue = carInfo.NextRankCostTable[0].Amount;
                BlueprintProgress.CurrentValue = tokenValue;
                BlueprintProgress.IsTextValueRounded = true;
            }
        }

        /// <summary>
        /// Rows are matched to quests by index. Rows beyond the quest count are hidden, and quests
        /// beyond the row count get no row.
        /// </summary>
        void SetTasks(bool fromInit = true)
        {
            int count = 0;

            for (int i = 0; i < TaskContainer.NumChildren; i++)
            {
                DailyQuestEntry item = TaskContainer.GetChildAt(i) as DailyQuestEntry;
                if (i < _data.QuestList.Count)
                {
                    item.Visible = true;
                    item.SetContent(_data.QuestList[i], fromInit);
                    // Completed tasks are counted whether or not they are claimed. For example,
                    // two completed out of three gives "2/3".
                    if (_data.QuestList[i].Task.IsCompleted) {
                        count += 1;
                    }
                    if (_subscribedItems.Add(item))
                        item.Button.onClick +=  () => OnTapItem(item);
                }
                else
                {
                    item.Visible = false;
                }
            }

            // When all are claimed, the bubble takes the large bounds with the claimed label.
            // Otherwise it takes the original bounds with the count fraction.
            if (_data.AllClaimed)
            {
                CountContainer.AnchorBounds = _bubbleAnimLargeRect;
                TaskCount.Text = "menu.CLAIMED".LocString();
            }
            else
            {
                CountContainer.AnchorBounds = _bubbleAnimORect;
                TaskCount.Text = count + "/" + _data.QuestList.Count;
            }
        }

        void PlayerProg_OnDailyQuestTaskChanged(Game.Progression.ITask task)
        {
            // The changed task is ignored, and the whole panel is rebuilt from the stored data.
            SetContent(_data, false);
        }

        void PlayerProg_OnDailyQuestsChanged()
        {
            SetContent(_data, false);
        }

        void PlayerProg_OnDailyQuestChanged(IDailyQuest dailyQuest)
        {
            SetContent(_data, false);
        }

        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);
            // Keeps asking to be advanced while data is set, so the countdown updates on each
            // advance. It stops once the data is null.
            if (_data != null)
            {
                RefreshTime();
                NeedsAdvance = true;
            }
            else
                NeedsAdvance = false;
        }

        void OnTapItem(DailyQuestEntry item)
        {
            // Only a completed, unclaimed task collects rewards here, and this path does no
            // refresh of its own. Any other tap just refreshes the panel from the stored data.
            if ((item.Data.Task.IsCompleted) && (!item.Data.Task.IsClaimed))
            {
                PlayerProgressionComponent _playerProgression = GameExt.GetPlayerProgression(Game.GameDll.World);
                _playerProgression.CollectDailyQuestTaskRewards(item.Data);
            }
            else
                SetContent(_data, false);
        }
    }
}
