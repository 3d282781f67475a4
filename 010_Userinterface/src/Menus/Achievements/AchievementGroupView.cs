/*
 * Shows one achievement group as a panel that is either locked or unlocked. When unlocked it holds
 * up to three achievement views that can be tapped to claim rewards. SetContent builds the child
 * hierarchy on first use and then picks a layout from the group's Locked and Seen flags and its
 * achievement count. For a group that is unlocked but not yet seen, the panel stays in its locked
 * look until StartUnlockAnim runs a chain of tweens. The width tween and the lock split come
 * first. OnFadeInComplete then swaps to the achievement views, and OnUnlockComplete marks every
 * achievement as seen, refreshes the views and raises OnAnimDone.
 */
using UserInterface.Controls;
using UserInterface.Assets;
using Game.Data.Economy;
using Ixtarex.Engine.UI.Animation;
using System.Collections.Generic;
using System.Linq;
using Game.Components.PlayerProfile;
using System;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Event = Ixtarex.Engine.UI.Flash.Events.Event;
using DisplayObject = Ixtarex.Engine.UI.Flash.Display.DisplayObject;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Components.Generic;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.VSS;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Menus.Achievements
{
    public class AchievementGroupView : ContainerControl
    {
        /// <summary>
        /// Raised from OnUnlockComplete, once the whole unlock tween chain has finished.
        /// </summary>
        public delegate void AnimDone(AchievementGroupView item);
        public AnimDone OnAnimDone;

        /// <summary>
        /// Raised on every write to AnimatedWidth, so it fires on each frame of the width tween.
        /// </summary>
        public delegate void WidthChange(AchievementGroupView item);
        public WidthChange OnWidthChange;

        /// <summary>
        /// Tweened by StartUnlockAnim. Each write re-centres the bounds on x = 0 and moves the
        /// children to match.
        /// </summary>
        public float AnimatedWidth
        {
            get
            {
                return _animatedWidth;
            }
            set
            {
                _animatedWidth = value;
                // Keeps the group centred. For example, a width of 745 gives X = -372.5.
                AnchorBounds = new Rectangle(-(_animatedWidth / 2), 0, _animatedWidth, 810);
                _achievementGroupLocked.X = AnchorBounds.X + 50;
                _achievementViewContainer.X = AnchorBounds.X;
                // Centres the lock horizontally over the locked panel. Its Y is set only in
                // AlignAssets.
                _lockContainer.X = _achievementGroupLocked.X + (_achievementGroupLocked.AnchorBounds.Width * 0.5f) - (_lockContainer.Width * 0.5f);
                OnWidthChange?.Invoke(this);
            }
        }

        private float _animatedWidth = 0;
        private float _animatedHeight = 0;
        private NineSliceSprite _bgLockedAnim;
        private Tween _widthAnim;
        private Tween _lockedSplitTween;
        private Tween _lockContainerTween;

        private Tween _achievementGroupLockedAnim;
        private Tween _achievementGroupLockedAnimX;
        private Tween _bgLockedAnimTween;
        private Tween _achievementViewTween;
        List<AchievementView> _achievenmentViewList;
        List<PlayerProgressionComponent.IAchievement> _achievenmentList;

        private AchievementGroup _data;
        ContainerControl _achievementViewContainer;
        AchievementGroupLocked _achievementGroupLocked;

        Action<AchievementView, PlayerProgressionComponent.IAchievement> _claimReward;
        PlayerProgressionComponent _progressionComponent;
        BitmapBase _lockTop;
        BitmapBase _lockBottom;
        ContainerControl _lockContainer;
        Action<int> _getImage;
        bool _initialized = false;
        /// <summary>
        /// Final width for a group with three or fewer achievements. Larger groups animate to 1390.
        /// </summary>
        const float unlockedGroupWidth = 745;

        public AchievementGroupView()
        {
            // Stops running tweens once the view leaves the stage, so their callbacks no longer
            // drive it.
            RemovedFromStage += AchievementGroupView_RemovedFromStage;
        }

        private void AchievementGroupView_RemovedFromStage(object sender, EventArgs e)
        {
            KillAnimation();
        }

        /// <summary>
        /// Init runs only on the first call. Every later call reuses the same children and views.
        /// </summary>
        public void SetContent(Action<AchievementView, PlayerProgressionComponent.IAchievement> claim, int playerLevel, AchievementGroupInfo data, PlayerProgressionComponent progressionComponent, BitmapBase image)
        {
            if (!_initialized)
            {
                Init();
            }

            // Stops any unlock sequence still running from earlier content before the state is
            // replaced.
            KillAnimation();
            MouseEnabled = true;
            _lockContainer.Visible = false;
            _claimReward = claim;            
            _achievenmentList = data.AchievementList;
            _progressionComponent = progressionComponent;
            _data = data.Data;
            // A locked group shows only the locked panel, and its achievement views are not
            // filled.
            if (data.Locked)
            {
                SetLocked(image);
            }
            else
            {
                // An unlocked but unseen group also looks locked, but its views are filled below
                // so that StartUnlockAnim can reveal them.
                if (!data.Seen)
                {
                    SetLocked(image);
                }
                else
                {
                    _achievementViewContainer.Visible = true;
                    _achievementGroupLocked.Visible = false;
                    _achievementViewContainer.Alpha = 1;
                }

                // Bounds for a seen group depend on its size: X -415 and width 745 for up to three
                // achievements, or X -685 and width 100 for more. An unseen group keeps the 510
                // width set by SetLocked.
                if (_achievenmentList.Count() <= 3)
                {
                    if (data.Seen)
                    {
                        AnchorBounds = new Rectangle(-415f, 0, unlockedGroupWidth, 810);
                    }
                }
                else
                {
                    if (data.Seen)
                    {
                        AnchorBounds = new Rectangle(-685, 0, 100, 810);
                    }
                }
                RefreshAchievements();
            }
            AlignAssets();
        }

        /// <summary>
        /// Pairs views with achievements by index. The handler is removed before it is added so
        /// repeated refreshes never subscribe twice. Views with no matching achievement are hidden
        /// and unsubscribed, and achievements past the view count get no view.
        /// </summary>
        void RefreshAchievements()
        {
            for (var i = 0; i < _achievenmentViewList.Count(); i++)
            {
                if (i < _achievenmentList.Count())
                {
                    _achievenmentViewList.ElementAt(i).TouchTap -= OnClaim;
                    _achievenmentViewList.ElementAt(i).TouchTap += OnClaim;
                    _achievenmentViewList.ElementAt(i).Visible = true;
                    _achievenmentViewList.ElementAt(i).SetContent(_achievenmentList.ElementAt(i));
                }
                else
                {
                    _achievenmentViewList.ElementAt(i).TouchTap -= OnClaim;
                    _achievenmentViewList.ElementAt(i).Visible = false;
                }
            }
        }

        /// <summary>
        /// Null checks are needed because these tweens exist only after an unlock sequence has
        /// started.
        /// </summary>
        void KillAnimation()
        {
            _achievementGroupLockedAnimX?.Stop();            
            _achievementGroupLockedAnim?.Stop();            
            _achievementViewTween?.Stop();            
            _lockedSplitTween?.Stop();            
            _widthAnim?.Stop();
            _lockContainerTween?.Stop();
        }

        /// <summary>
        /// Needs a stage, both for the audio component and for the animation. With no stage it does
        /// nothing, so OnAnimDone is never raised.
        /// </summary>
        public void StartUnlockAnim()
        {
            if (Stage == null)
            {
                return;
            }

            // The width tween starts from the current bounds width, for example 510 from
            // SetLocked, and goes to 745 or 1390.
            _animatedWidth = AnchorBounds.Width;
            _achievementViewContainer.Visible = false;
            _achievementGroupLocked.Visible = true;

            var sound = Stage.World.GetGlobalComponent<AudioGlobalActorComponent>();
            sound.StartAction("sfx_your_rewards");


            _lockContainer.Visible = true;
            _lockContainer.Alpha = 1;

            var finalWidth = unlockedGroupWidth;
            if (_achievenmentList.Count() > 3)
            {
                finalWidth = 1390;
            }

            // Tweening the property rather than the bounds makes every frame pass through the
            // setter, which re-centres the layout and raises OnWidthChange.
            _widthAnim = Tween.To(this, 340, new TweenProperties(new { AnimatedWidth = finalWidth }, 400, Easing.Quartic.EaseOut));
            OnLockSplit(null);
        }

        void OnLockSplit(object sender)
        {
            int dur = 340;
            int dur2 = 300;

            // The lock rises 100 and fades out. Its completion starts the next step of the chain.
            _lockContainerTween = Tween.To(_lockContainer, dur+200, new TweenProperties(new { Y = _lockContainer.Y - 100, Alpha = 0f }, dur2, Easing.Back.EaseIn) { OnComplete = OnFadeInComplete });
            // The top half of the lock rises away from the bottom half, which looks like the lock
            // springing open.
            _lockedSplitTween = Tween.To(_lockTop, dur, new TweenProperties(new { Y = _lockTop.Y - 100 }, dur + dur2, Easing.Quartic.EaseOut));
        }

        void OnFadeInComplete(object sender)
        {
            var dur = 420;
            _achievementViewContainer.Visible = true;
            _achievementViewContainer.Alpha = 0.00001f;
            // The X is captured before tweening so the panel slides to 200 to the right of where
            // it starts.
            var lockedGProp = _achievementGroupLocked.X;
            // This fade is the longest tween in this step, and its completion finishes the unlock
            // sequence.
            _achievementGroupLockedAnim = Tween.To(_achievementGroupLocked, dur + 500, new TweenProperties(new { Alpha = 0f }, 0, Easing.Quartic.EaseOut) { OnComplete = OnUnlockComplete }); 
            _achievementGroupLockedAnimX = Tween.To(_achievementGroupLocked, dur, new TweenProperties(new { X = lockedGProp + 200 }, 0, Easing.Back.EaseIn));            
            _achievementViewTween = Tween.To(_achievementViewContainer, dur + 200, new TweenProperties(new { Alpha = 1f }, 200, Easing.Quartic.EaseOut));            
        }


        void OnUnlockComplete(object sender)
        {
            // Every achievement in the group is flagged as seen before the list is rebuilt.
            for (var i = 0; i < _achievenmentList.Count; i++)
            {
                _progressionComponent.FlagAchievementAsSeen(_achievenmentList.ElementAt(i));
            }
            
            // The list is re-read from the progression component by group ID, so the views show
            // the state after the flags were set.
            _achievenmentList = _progressionComponent.Achievements.Where(a => a.Data.GroupID.Data.ID == _data.ID).ToList();        
            RefreshAchievements();
            // Restores the input that SetLocked turned off.
            MouseEnabled = true;
            
            OnAnimDone?.Invoke(this);
        }

        void OnClaim(object sender, TouchEventArgs touchEvent)
        {
            AchievementView trans = touchEvent.CurrentTarget as AchievementView;
            // Taps on a tooltip hit zone only show the tooltip and never claim.
            if (touchEvent.Target is ToolTipHitZone)
            {
                return;
            }

            if(trans.CurrentTask != null)
            {
                // Only a task that is completed and not yet claimed triggers the claim callback
                // and the claim animation.
                if (trans.CurrentTask.IsCompleted && !trans.CurrentTask.IsClaimed)
                {
                    _claimReward?.Invoke(trans, trans.Data);
                    trans.StartClaimAnim();
                }
            }
        }

        void SetLocked(BitmapBase image)
        {
            // Locked panels use a fixed 510 width, whatever the achievement count.
            AnchorBounds = new Rectangle(-261, 0, 510, 810);
            // A locked group ignores input until it is shown unlocked.
            MouseEnabled = false;
            _achievementViewContainer.Visible = false;
            _achievementGroupLocked.Alpha = 1;
            _achievementGroupLocked.Visible = true;            
            _achievementGroupLocked.SetContent(_data, image);            
        }

        /// <summary>
        /// Builds the children once. The lock container is added last, so it draws above both
        /// panels.
        /// </summary>
        void Init()
        {
            _initialized = true;

            AnchorBounds = new Rectangle(-695f, 0, 100, 810);
            _achievenmentViewList = new List<AchievementView>();

            _achievementViewContainer = new ContainerControl();
            AddChild(_achievementViewContainer);
            _achievementViewContainer.Y = -20;

            _achievementGroupLocked = DisplayObject.Create<AchievementGroupLocked>();
            _achievementGroupLocked.MouseChildren = _achievementGroupLocked.MouseEnabled = false;
            // Scales the locked panel to 96% of the 810 height, which is 777.6, and then copies
            // that scale to X to keep its aspect ratio.
            _achievementGroupLocked.Height = AnchorBounds.Height * 0.96f;
            _achievementGroupLocked.ScaleX = _achievementGroupLocked.ScaleY;
            // These bounds are what AlignAssets and the AnimatedWidth setter use to centre the
            // lock.
            _achievementGroupLocked.AnchorBounds = new Rectangle(0, 0, _achievementGroupLocked.Width, _achievementGroupLocked.Height);
            AddChild(_achievementGroupLocked);
            _achievementGroupLocked.Visible = false;

            // Views are stacked 265 apart, at y 15, 280 and 545. Each view's x comes from xV by
            // index: 155, 95 and 35.
            var yV = 15;
            var xV = new List<float> { 155, 95, 35, 725, 660, 600 };
            for (var i = 0; i < 3; i++)
            {
                var view = DisplayObject.Create<AchievementView>();
                view.Name = "AchievementView";
                view.MouseChildren = false;
                _achievenmentViewList.Add(view);

                view.X = xV.ElementAt(i);
                view.Y = yV;
                _achievementViewContainer.AddChild(view);
                yV += 265;
                if (i != 0 && i % 2 == 0 && i != 4)
                {
                    yV = 15;
                }
            }

            _lockContainer = new ContainerControl();
            AddChild(_lockContainer);

            _lockTop = new BitmapBase();
            _lockTop.Img = achievements.img_lock_top;
            _lockContainer.AddChild(_lockTop);

            _lockBottom = new BitmapBase();
            _lockBottom.Img = achievements.img_lock_down;
            // Sits the bottom half of the lock 35 below the top half.
            _lockBottom.Y = 35;
            _lockContainer.AddChild(_lockBottom);

            _lockContainer.Visible = false;
            // Keeps the tween's starting width in step with the initial bounds width of 100.
            _animatedWidth = AnchorBounds.Width;
            AlignAssets();
        }

        /// <summary>
        /// Places the children relative to the current AnchorBounds, so it must run after the
        /// bounds change. The lock is centred on the locked panel.
        /// </summary>
        void AlignAssets()
        {
            _achievementGroupLocked.X = AnchorBounds.X + 50;
            _achievementViewContainer.X = AnchorBounds.X;
            _lockContainer.X = _achievementGroupLocked.X + (_achievementGroupLocked.AnchorBounds.Width * 0.5f) - (_lockContainer.Width * 0.5f);
            _lockContainer.Y = _achievementGroupLocked.Y + (_achievementGroupLocked.AnchorBounds.Height * 0.5f) - (_lockContainer.Height * 0.5f);
        }

    }
}
