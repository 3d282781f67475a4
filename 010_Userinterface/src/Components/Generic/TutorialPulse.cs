/*
 * Shows a tinted circle centred on its parent that pulses by shrinking and fading while it is on
 * stage. When added, it centres itself using its own fixed anchor bounds and starts a chain:
 * StartAnimation resets the scale and alpha and shrinks to 0.2, then OnAnimComplete shrinks to
 * 0.05 and fades out while a delayed call restarts the cycle. Removal stops both the current tween
 * and the pending restart.
 */
using System;

namespace UserInterface.Components.Generic
{
    using Ixtarex.Engine;
    using Ixtarex.Engine.UI;
    using Ixtarex.Engine.UI.Flash.Filters;
    using Ixtarex.Engine.UI.Flash.Geom;
    using Ixtarex.Engine.UI.Controls;
    using UserInterface.Controls;
    using Ixtarex.Engine.UI.Animation.Easing;
    using Ixtarex.Engine.UI.Animation;
    using UserInterface.Utilities;

    public class TutorialPulse : ContainerControl
    {
        BitmapBase _circle;

        Tween _animation;

        /// <summary>
        /// The pending restart, held so that OnRemoved can cancel it.
        /// </summary>
        Tween _delay;

        public TutorialPulse()
        {
            Init();
            this.AddedToStage += OnAdded;
            this.RemovedFromStage += OnRemoved;
        }

        private void OnRemoved(object sender, EventArgs e)
        {
            _animation?.Stop();
            _delay?.Stop();
        }

        private void OnAdded(object sender, EventArgs e)
        {
            Rectangle rect = new Rectangle(0, 0, Parent.Width, Parent.Height);
            float offset = 0;

            if (Parent is Control && (Parent as Control).AnchorBounds.IsValid)
            {
                rect = (Parent as Control).AnchorBounds;
            }

            if (Parent is UserInterface.Widgets.FancyButton)
            {
                offset = (Parent as UserInterface.Widgets.FancyButton).TutoOffet;
            }

            // Centres using this control's 1200-square AnchorBounds rather than its drawn size.
            // Example: a parent 300 wide with no offset gives X = 150 - 600 = -450.
            X = rect.Width * 0.5f - AnchorBounds.Width * 0.5f + offset ;
            Y = rect.Height * 0.5f - AnchorBounds.Height * 0.5f;

            StartAnimation(null);
        }

        private void StartAnimation(object sender)
        {
            // Needed because the previous cycle ends at scale 0.05 and alpha 0.
            ScaleX = ScaleY = 1.0f;
            Alpha = 1f;

            _animation = Tween.To(this,
                730f, new TweenProperties(new
                {
                    ScaleX = .2f,
                    ScaleY = .2f,
                    Alpha = .7f,
                }, 0, Back.EaseOut)
                {
                    OnComplete = OnAnimComplete
                },
                null);
        }

        private void OnAnimComplete(object sender)
        {
            _animation = Tween.To(this,
                400f, new TweenProperties(new
                {
                    ScaleX = .05f,
                    ScaleY = .05f,
                    Alpha = 0f,
                }, 0, Back.EaseIn),
                null);

            // The delay runs alongside the 400 fade, so the next cycle starts 200 after the fade
            // ends.
            _delay = Tween.DelayedCall(600f, StartAnimation);
        }

        private void Init()
        {
            // The pivot is set to the centre, so scale tweens shrink around the middle.
            AnchorBounds = new Rectangle(0, 0, 1200, 1200);
            NormalizedPivot = new Vector2(0.5f, 0.5f);

            _circle = new UserInterface.Controls.BitmapBase();
            _circle.Img = "Menus/assets/png/" + UserInterface.Assets.car_customization.wheel_circle;
            _circle.Width = AnchorBounds.Width;
            // Copies the horizontal scale produced by setting the width, so the image keeps its
            // proportions.
            _circle.ScaleY = _circle.ScaleX;
            this.AddChild(_circle);

            Colorize.Tint(_circle, 0xbbff00, 1);
        }
    }
}
