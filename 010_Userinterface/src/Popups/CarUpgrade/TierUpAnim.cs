/*
 * Displays a tier label and number side by side, and plays a tier-up effect that raises the number
 * by one. Init runs when the control is added to the stage: it creates both text fields and loads
 * a blast VFX that starts hidden and frozen. Removal from the stage stops the tweens, unloads the
 * VFX and detaches the children, so SetContent and StartAnimation work only while the control is
 * on stage. StartAnimation schedules OnAnimStart, which fires the VFX, increments the tier and
 * tweens AnimatedScale from 5 back to 1.
 */
using System;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Easing = Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.VFX;
using UserInterface.Assets;
using UserInterface.Controls;
using UserInterface.Utilities;

namespace UserInterface.Popups.CarUpgrade
{
    public class TierUpAnim : ContainerControl
    {
        /// <summary>
        /// Scales the tier number alone, and its setter re-centers the whole group so the number
        /// can shrink without drifting.
        /// </summary>
        public float AnimatedScale
        {
            get
            {
                return _animatedScale;
            }
            set
            {
                _animatedScale = value;
                _tierValue.ScaleX = _tierValue.ScaleY = _animatedScale;
                AlignText();
            }
        }
        float _animatedScale = 1f;

        private TextBase _tierLabel;
        private TextBase _tierValue;
        private float _width;
        private float _height;
        private int _tier;
        private Tween _tierAnimation;
        private Tween _bounceBackAnim;
        private Tween _delay;
        private VFX _feedbackVfx;
        private WorldDisplay _feedbackVfxHolder;

        public TierUpAnim(float width, float height)
        {
            _width = width;
            _height = height;

            // Children are built again on each add and torn down on each removal.
            AddedToStage += OnAdded;
            RemovedFromStage += Destroy;
        }

        void OnAdded(object sender, EventArgs e)
        {
            Init();
        }

        void Destroy(object sender, EventArgs e)
        {
            // Remove animations
            _tierAnimation?.Stop();
            _delay?.Stop();
            _bounceBackAnim?.Stop();

            // Remove VFX
            this.UnloadVFX(ref _feedbackVfx);
            _feedbackVfx = null;

            // Detach and dispose remaining assets
            if (_tierLabel != null) RemoveChild(_tierLabel);
            if (_tierValue != null) RemoveChild(_tierValue);
            if (_feedbackVfxHolder != null) RemoveChild(_feedbackVfxHolder);
            _feedbackVfxHolder?.Dispose();
        }

        public void SetContent(int tier)
        {
            _tier = tier;
            _tierValue.Text = tier.ToString();
            AlignText();
        }

        public void StartAnimation()
        {
            // Show vfx after a short delay
            _delay = Tween.DelayedCall(250, OnAnimStart);
        }

        public void OnAnimStart(object sender)
        {
            // Undoes the hidden, frozen state that Init left the VFX in, and restarts the clip
            // from time 0 so every call replays the blast.
            _feedbackVfx.GameObject.Enabled = true;
            _feedbackVfx.NeedsAdvance = true;
            _feedbackVfx.AnimatorComponent.TimeScale = 1;
            _feedbackVfx.AnimatorComponent.Time = 0;

            // Animate tier up
            AnimatedScale = 5f;
            // Stores the new value, so SetContent(3) followed by StartAnimation shows 4, and a
            // second StartAnimation would show 5.
            SetContent(_tier + 1);
            _tierAnimation = Tween.To(this, 250, new TweenProperties(new {
                AnimatedScale = 1f
            }, 100, Easing.Back.EaseOut));
        }

        void Init()
        {
            // init container
            AnchorBounds = new Rectangle(0, 0, _width, _height);

            // Tier label
            _tierLabel = new TextBase();
            _tierLabel.Name = "tierLabel";
            _tierLabel.FontSize = 105;
            _tierLabel.Width = AnchorBounds.Width;
            _tierLabel.Height = AnchorBounds.Height;
            _tierLabel.FontName = "Raleway_SemiBoldItalic";
            _tierLabel.TextColor = 0xFFFFFF;
            _tierLabel.Align = TextFormatAlign.Left;
            _tierLabel.VAlign = TextFormatVAlign.Middle;
            _tierLabel.MouseEnabled = false;
            _tierLabel.Text = "menu.TIER_CAPS".LocString();
            _tierLabel.NormalizedPivot = new Vector2(0.5f, 0.5f);
            AddChild(_tierLabel);

            // Tier Count
            _tierValue = new TextBase();
            _tierValue.Name = "tierValue";
            _tierValue.NormalizedPivot = new Vector2(0.5f, 0.5f);
            _tierValue.FontSize = 115;
            _tierValue.Width = 150f;
            _tierValue.Height = AnchorBounds.Height;
            _tierValue.FontName = "Raleway_SemiBoldItalic";
            _tierValue.TextColor = 0xFFFFFF;
            _tierValue.Align = TextFormatAlign.Right;
            _tierValue.VAlign = TextFormatVAlign.Middle;
            _tierValue.MouseEnabled = false;
            _tierValue.Text = "7";
            AddChild(_tierValue);

            // load VFX
            _feedbackVfxHolder = new WorldDisplay();
            _feedbackVfxHolder.Name = "vfxHolder";
            _feedbackVfxHolder.MouseChildren = _feedbackVfxHolder.MouseEnabled = false;
            AddChild(_feedbackVfxHolder);

            _feedbackVfx = this.LoadVFX("3d/VFX/ui/UI_tier_up_blast.tx", VFXManager.ReleaseMode.DontRelease);
            _feedbackVfx.GameObject.Enabled = false;
            // A time scale of 0 holds the clip still until OnAnimStart sets it to 1.
            _feedbackVfx.AnimatorComponent.TimeScale = 0;
            _feedbackVfx.AnimatorComponent.CurrentClipName = "loop";
            _feedbackVfx.Loop = false;
            _feedbackVfxHolder.AddChild(_feedbackVfx);

            // Puts the VFX at the vertical middle of the number; AlignText sets its X.
            _feedbackVfx.Y = _tierValue.Y + _tierValue.Height * 0.5f;
            AlignText();
        }

        void AlignText()
        {
            // Centers the label, a 10 unit gap and the scaled number as one block. Example: the
            // container is 600 wide, the label's text width is 200 and the number's is 60 at scale
            // 5. The total is 510, so the label sits at 45 and the number at 255. At scale 1 the
            // total is 270, the label moves to 165 and the number to 375.
            var totalWidth = _tierLabel.TextWidth + 10 + _tierValue.TextWidth * _tierValue.ScaleX;
            _tierLabel.X = AnchorBounds.Width *0.5f - totalWidth * 0.5f;
            _tierValue.X = _tierLabel.X + _tierLabel.TextWidth + 10f;
            // Centers the VFX on the scaled number: 405 in both cases above, so the blast stays in
            // place while the number shrinks.
            _feedbackVfx.X = _tierValue.X + _tierValue.TextWidth * _tierValue.ScaleX * 0.5f;
        }
    }
}
