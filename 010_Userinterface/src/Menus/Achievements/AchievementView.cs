/*
 * Displays one achievement as a task card: its title, the first unclaimed task (or the
 * achievement's active task), progress text and gauge, star strokes and the rewards for that task,
 * or a completed layout when there is no task. The first SetContent call runs Init, which adds the
 * reward and completed containers and records the gauge's full width and the mfx sprite's scale
 * from the template. StartClaimAnim cross-fades the collect and base backgrounds and blows out
 * mfx, then OnAnimComplete restores mfx and raises OnAnimOver. While a completed but unclaimed
 * task is shown, mfx alpha loops through OnFadeOutComplete and OnFadeInComplete.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Generic;
using Easing = Ixtarex.Engine.UI.Animation.Easing;
using Game.Progression;
using Game.Utils.TokenTables;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Game.Utils;
using UserInterface.Assets;
using UserInterface.Components;
using UserInterface.Components.Info;
using UserInterface.Components.Generic;
using UserInterface.Controls;
using UserInterface.Utilities;
using IAchievement = Game.Components.PlayerProfile.PlayerProgressionComponent.IAchievement;

namespace UserInterface.Menus.Achievements
{
    [UIDesigner, UIAsset("Menus/UITemplates/achievements/achievement_task.ui")]
    public class AchievementView : ContainerControl, IToolTippable
    {
        /// <summary>
        /// Signature of OnAnimOver, which gets this view and the achievement it held when the claim
        /// animation ended or was cut short.
        /// </summary>
        public delegate void AnimOverEvent(AchievementView item, IAchievement data);

        /// <summary>
        /// Public delegate field; every invocation is null-checked, so leaving it unassigned is
        /// allowed.
        /// </summary>
        public AchievementView.AnimOverEvent OnAnimOver;

        private IAchievement _data;
        /// <summary>
        /// The task shown on the card; null selects the completed layout in SetContent.
        /// </summary>
        private ITask _currentTask;

        private ContainerControl _rewardsContainer;
        private ContainerControl _completedContainer;
        private TextBase _completedLabel;

        /// <summary>
        /// Holds the mfx claim tween so that SetContent can detect and stop it if it is still
        /// running.
        /// </summary>
        private Tween _anim;
        private Tween _animBg;
        private Tween _animBgBase;
        /// <summary>
        /// The current leg of the looping mfx glow; each leg replaces it, so stopping it in
        /// SetContent ends the loop.
        /// </summary>
        private Tween _bgGlowAnim;

        public IAchievement Data
        {
            get { return this._data; }
        }
        public ITask CurrentTask
        {
            get { return this._currentTask; }
        }

        /// <summary>
        /// The mfx scale read in Init; the claim animation grows from it by 0.4 and OnAnimComplete
        /// restores it.
        /// </summary>
        private float _mfxOScale = 0;
        /// <summary>
        /// The gauge width from the template, read once in Init, which stands for 100% progress.
        /// </summary>
        private float _gaugeMaxWidth = 0;
        private NineSliceSprite bg_completed;
        private NineSliceSprite mfx;
        private NineSliceSprite bg_collect;
        private NineSliceSprite bg_base;
        private TextBase explainations;
        private NineSliceSprite bg_gauge;
        private NineSliceSprite gauge;
        private TextBase amount;
        private TextBase title;
        private ContainerControl star_container;
        private ImageSprite checkmark;

        /// <summary>
        /// Null while a task awaits claiming or when no task is left; otherwise a TaskToolTipData
        /// built in SetContent.
        /// </summary>
        public IToolTipData TooltipData { get; private set; }

        private bool _initialized = false;

        public AchievementView()
        {
        }

        /// <summary>
        /// Needs a prior SetContent call, because Init sets the mfx pivot and _mfxOScale. All three
        /// tweens run for 300 ms with no delay, but only the mfx tween has a completion handler, so
        /// it alone ends the animation. For example, a template scale of 1 grows to 1.4 while mfx
        /// fades out.
        /// </summary>
        public void StartClaimAnim()
		{
			int time = 300;
			bg_base.Visible = true;
			// bg_base starts almost transparent so that it can fade in to 1 alongside the collect
			// background fading out.
			bg_base.Alpha = 0.00001f;

			_animBg = Ixtarex.Engine.UI.Animation.Tween.To(bg_collect, time, new TweenProperties(new
			{
				alpha = 0f
			}, 0, new Tween.EaseDelegate(Easing.Cubic.EaseOut)));

			_animBgBase = Ixtarex.Engine.UI.Animation.Tween.To(bg_base, time, new TweenProperties(new
			{
				alpha = 1f
			}, 0, new Tween.EaseDelegate(Easing.Cubic.EaseOut)));

			_anim = Ixtarex.Engine.UI.Animation.Tween.To(mfx, time, new TweenProperties(new
			{
				scaleX = _mfxOScale + 0.4f,
				scaleY = _mfxOScale + 0.4f,
				alpha = 0f
			}, 0, new Tween.EaseDelegate(Easing.Cubic.EaseOut))
			{
				OnComplete = OnAnimComplete
			});
		}

		/// <summary>
		/// Puts mfx and bg_collect back to full alpha and the original scale so that the next
		/// SetContent starts from template values. bg_base keeps the alpha it faded in to.
		/// </summary>
		private void OnAnimComplete(object sender)
        {
            mfx.Alpha = 1f;
            bg_collect.Alpha = 1f;
            mfx.ScaleX = mfx.ScaleY = _mfxOScale;

            OnAnimOver?.Invoke(this, this._data);
        }

        public void SetContent(IAchievement data)
        {
            if (!_initialized)
            {
                Init();
            }

            // Stopping a running claim tween here means its handler does not run. OnAnimOver is
            // therefore raised by hand, before _data is replaced, so listeners still get the
            // outgoing achievement.
            if (this._anim != null && this._anim.IsRunning())
            {
                this._anim.Stop();
                this.OnAnimOver?.Invoke(this, this._data);
            }

            this._data = data;

            this.title.Visible = false;
            this.title.Text = data.Data.Name.LocString();

            // Tasks are searched in order for the first unclaimed one. If every task is claimed,
            // ActiveTask is used instead, and it may be null.
            ITask task = data.Tasks.Where(t => !t.IsClaimed).FirstOrDefault();

            if (task != null)
            {
                this.TooltipData = null;
                this._currentTask = task;
            }
            else
            {
                this._currentTask = data.ActiveTask;
            }

            this._rewardsContainer.RemoveAllChildren();

            int rewardIndex = 0;

            if (this._currentTask != null)
            {
                explainations.Text = this._currentTask.Message;
                // Shows "3/10" style progress while the current amount is below the total.
                // Otherwise it shows the completed string, including when the current amount
                // exceeds the total.
                amount.Text = this._currentTask.CurrentAmount < this._currentTask.TotalAmount ? (this._currentTask.CurrentAmount.LocNumber() + "/" + this._currentTask.TotalAmount.LocNumber()) : "menu.COMPLETED_PROPER".LocString();

                // The collect background is visible and clickable only while the task is completed
                // but not yet claimed.
                bg_collect.MouseChildren = bg_collect.MouseEnabled = bg_collect.Visible = _currentTask.IsCompleted && !_currentTask.IsClaimed;
                bg_base.Visible = !_currentTask.IsCompleted;
                mfx.Visible = _currentTask.IsCompleted;

                explainations.TextColor = amount.TextColor = 0x34424E;

                gauge.Visible = bg_gauge.Visible = star_container.Visible = true;
                // While a reward waits to be claimed, the reward icons take no pointer input.
                _rewardsContainer.MouseChildren = _rewardsContainer.MouseEnabled = !_currentTask.IsCompleted || _currentTask.IsClaimed;


                // These tints can be undone by the star loop below, which clears the stroke of
                // every task index that has a star_on child unless the current task is claimable.
                if (_currentTask.IsCompleted)
                {
                    star_container.GetChildByName("stroke1").Tint(0xBBFF00);
                    star_container.GetChildByName("stroke2").Tint(0xBBFF00);
                    star_container.GetChildByName("stroke3").Tint(0xBBFF00);
                }

                // An amount equal to the total fills the gauge, zero hides it, and any other
                // amount scales it by the ratio capped at 1. For example, 3 of 12 gives a width of
                // 0.25 × _gaugeMaxWidth.
                if (_currentTask.CurrentAmount != _currentTask.TotalAmount)
                {
                    if (_currentTask.CurrentAmount == 0)
                    {
                        this.gauge.Visible = false;
                    }
                    else
                    {
                        this.gauge.Visible = true;
                        float w = _currentTask.CurrentAmount < _currentTask.TotalAmount ? (float)_currentTask.CurrentAmount / (float)_currentTask.TotalAmount : 1;
                        gauge.Width = _gaugeMaxWidth * w;
                    }
                }
                else
                {
                    gauge.Width = _gaugeMaxWidth;
                }

                // Finds the index of the current task by UniqueID, with the last match winning and
                // 0 kept if none match. Stars "star_on1", "star_on2" and so on light when their
                // task is both completed and claimed. A stroke is touched only if the matching
                // star child exists.
                for (int i = 0; i < data.Tasks.Count(); i++)
                {
                    if(data.Tasks.ElementAt(i).UniqueID == _currentTask.UniqueID)
                    {
                        rewardIndex = i;
                    }

                    if (star_container.GetChildByName("star_on" + (i + 1)) != null)
                    {
                        star_container.GetChildByName("star_on" + (i + 1)).Visible = data.Tasks.ElementAt(i).IsCompleted && data.Tasks.ElementAt(i).IsClaimed;
                        if (data.Tasks.ElementAt(i).IsCompleted && (_currentTask.IsCompleted && !_currentTask.IsClaimed))
                        {
                            star_container.GetChildByName("stroke" + (i + 1)).Tint(0xBBFF00);
                        }
                        else
                        {
                            star_container.GetChildByName("stroke" + (i + 1)).ClearColorTransform();
                        }
                    }
                }

                this.CreateRewardList(rewardIndex);

                // Centres the rewards across bg_base and leaves 20 px below them. For example, a
                // bg_base width of 400 and a rewards width of 200 give X = 100.
                _rewardsContainer.X = bg_base.Width * 0.5f - _rewardsContainer.Width * 0.5f;
                _rewardsContainer.Y = bg_base.Height - _rewardsContainer.Height - 20;
                _completedContainer.Visible = false;


                // Stops any earlier glow loop before a new one may start, so loops never stack
                // across repeated SetContent calls.
                this._bgGlowAnim?.Stop();

                if (_currentTask.IsCompleted && !_currentTask.IsClaimed)
                {
                    this.TooltipData = null;

                    bg_collect.Alpha = 1f;

                    // The first leg fades mfx out over 550 ms. After that, the handlers alternate
                    // between fading in and fading out over 750 ms each until the tween is
                    // stopped.
                    _bgGlowAnim = Ixtarex.Engine.UI.Animation.Tween.To(mfx, 550, new TweenProperties(new { alpha = 0f }, 0, new Tween.EaseDelegate(Easing.Circular.EaseOut))
                    {
                        OnComplete = OnFadeOutComplete
                    });
                }
                else
                {
                    // The tooltip for a task that is not claimable shows where to find the task
                    // and hides the description and time.
                    this.TooltipData = new TaskToolTipData(_currentTask);
                    (this.TooltipData as TaskToolTipData).ShowFind = true;
                    (this.TooltipData as TaskToolTipData).ShowDesc = false;
                    (this.TooltipData as TaskToolTipData).ShowTime = false;
                    (this.TooltipData as TaskToolTipData).AchievementId = this.Data.Data.ID;
                }

                bg_base.ClearColorTransform();
            }
            else
            {
                // No task is left, so all task widgets are hidden and the label and stars built in
                // Init are shown.
                this.TooltipData = null;
                _completedContainer.Visible = true;

                gauge.Visible = false;
                bg_gauge.Visible = false;

                explainations.Text = "";
                amount.Text = "";

                bg_collect.Visible = false;
                star_container.Visible = false;
                checkmark.Visible = false;
                mfx.Visible = false;
                bg_base.Visible = false;
            }

            // Set in both branches from AllCompleted alone, without regard to which task is shown.
            bg_completed.Visible = data.AllCompleted;
        }

        private void OnFadeInComplete(object sender)
        {
            _bgGlowAnim = Ixtarex.Engine.UI.Animation.Tween.To(mfx, 750, new TweenProperties(new { alpha = 0f }, 0)
            {
                OnComplete = OnFadeOutComplete
            });
        }

        private void OnFadeOutComplete(object sender)
        {
            _bgGlowAnim = Ixtarex.Engine.UI.Animation.Tween.To(mfx, 750, new TweenProperties(new { alpha = 1f }, 0)
            {
                OnComplete = OnFadeInComplete
            });
        }

        /// <summary>
        /// Only indices 0, 1 and 2 select a table, namely RewardTable1 to RewardTable3. Entries are
        /// laid out from last to first, left to right, each one 15 px past the previous entry's
        /// AnchorBounds width. For example, widths of 120 and 90 give X = 0 and X = 135.
        /// </summary>
        private void CreateRewardList(int rewardIndex)
		{
			TokenTable rewards = null;

			switch (rewardIndex)
			{
				case 0:
				    rewards = this._data.Data.RewardTable1;
					break;
				case 1:
                    rewards = this._data.Data.RewardTable2;
					break;
				case 2:
                    rewards = this._data.Data.RewardTable3;
					break;
			}

            float x = 0;

			for (int i = rewards.Entries.Count() - 1; i >= 0; i--)
			{
				ContainerControl reward = CreateRewardsDisplay(rewards.Entries.ElementAt(i));

				reward.X = x;

				this._rewardsContainer.AddChild(reward);

				x += 15 + reward.AnchorBounds.Width;
			}
		}

		/// <summary>
		/// Builds an icon scaled to a height of 75 with its aspect ratio kept, and the amount text
		/// 5 px to its right. The AnchorBounds width, which is the icon width plus 10 plus the
		/// rendered text width, is what CreateRewardList uses for spacing.
		/// </summary>
		private ContainerControl CreateRewardsDisplay(ITokenTableEntry rewardData)
		{
			ContainerControl display = new ContainerControl();

            BitmapBase icon = new BitmapBase();
            icon.Img = rewardData.Token.ProductionWheelIcon;
			icon.Height = 75;
			icon.ScaleX = icon.ScaleY;
            display.AddChild(icon);

            TextBase textAmount = new TextBase();
			textAmount.Name = "textAmount";
			textAmount.Width = 100;
			textAmount.Height = 75;
			textAmount.FontSize = this.explainations.FontSize;
			textAmount.TextColor = 0x34424E;
			textAmount.Align = TextFormatAlign.Left;
			textAmount.VAlign = TextFormatVAlign.Middle;
			textAmount.X = icon.Width + 5;
			display.AddChild(textAmount);

			textAmount.Text = rewardData.Amount.LocNumber();

			display.AnchorBounds = new Rectangle(0, 0, icon.Width + 10 + textAmount.TextWidth, 0);

			//show tooltip with tokenname and description
			ToolTipHitZone tooltipped = new ToolTipHitZone(icon.Width, icon.Height, new TokenToolTipData(rewardData.Token) { ShowDesc = true, ShowFind = false }, 0.0f);
			display.AddChild(tooltipped);

			return display;
		}

		/// <summary>
		/// Runs once, before SetContent changes any template values, so the gauge width and mfx
		/// scale it records are the template's own. The centred pivot makes the claim animation
		/// scale mfx about its middle.
		/// </summary>
		private void Init()
        {
            this._initialized = true;

            this._rewardsContainer = new ContainerControl();
            this.AddChild(this._rewardsContainer);

            this._completedContainer = new ContainerControl();
            this.AddChild(this._completedContainer);

            this.mfx.NormalizedPivot = new Vector2(0.5f, 0.5f);

            this._gaugeMaxWidth = this.gauge.Width;


            _completedLabel = new TextBase();
            _completedLabel.Name = "_completedLabel";
            _completedLabel.FontSize = 55;
            // The label is 70% of bg_completed's width, centred across bg_base and aligned to the
            // top.
            _completedLabel.Width = bg_completed.Width * 0.7f;
            _completedLabel.Height = bg_base.Height * 0.45f;
            _completedLabel.TextColor = 0xEAECF6;
            _completedLabel.Align = TextFormatAlign.Center;
            _completedLabel.VAlign = TextFormatVAlign.Bottom;
            _completedLabel.MouseEnabled = false;
            _completedLabel.Text = "menu.ACHIEVEMENT_COMPLETED".LocString();
            _completedLabel.FontName = "Raleway_SemiBoldItalic";
            _completedLabel.Multiline = true;
            _completedLabel.AntiSpillType = AntiSpillType.None;

            this._completedContainer.AddChild(_completedLabel);

            _completedLabel.Y = 0;
            _completedLabel.X = (bg_base.Width - _completedLabel.Width) / 2f;

            ContainerControl starCollection = new ContainerControl();
            this._completedContainer.AddChild(starCollection);

            // Three 80 px stars with 10 px gaps sit at X = 0, 90 and 180. The row is then centred
            // horizontally and at 60% of bg_base's height.
            for (int i = 0; i < 3; i++)
            {
                BitmapBase star = new BitmapBase();
                star.Img = Assets.achievements.icon_star;
                star.Width = 80;
                star.ScaleY = star.ScaleX;
                star.X = (star.Width + 10) * i;
                starCollection.AddChild(star);
            }

            starCollection.X = bg_base.Width * 0.5f - starCollection.Width * 0.5f;
            starCollection.Y = bg_base.Height * 0.6f - starCollection.Height * 0.5f;

            _mfxOScale = mfx.ScaleX;

            // Every template part starts with pointer input off. SetContent turns it back on for
            // bg_collect only when a task is claimable.
            bg_completed.MouseChildren = bg_completed.MouseEnabled =
                bg_collect.MouseChildren = bg_collect.MouseEnabled =
                mfx.MouseChildren = mfx.MouseEnabled =
                bg_base.MouseChildren = bg_base.MouseEnabled =
                explainations.MouseEnabled = amount.MouseEnabled = title.MouseEnabled =
                star_container.MouseChildren = star_container.MouseEnabled =
                gauge.MouseChildren = gauge.MouseEnabled =
                bg_gauge.MouseChildren = bg_gauge.MouseEnabled =
                checkmark.MouseChildren = checkmark.MouseEnabled = false;
        }

        /// <summary>
        /// Declared with new, so it hides rather than overrides the base member. Calls made through
        /// the AchievementView type run this empty body.
        /// </summary>
        private new void InitializeEvents()
        {

        }
    }
}
