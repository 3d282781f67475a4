/*
 * Places a non-interactive arrow image above the middle of its parent when it is added to the
 * stage, and bobs it with a yoyo tween that is stopped on removal. Its position, bob distance and
 * tween length change for certain parent types. The arrow flips to sit below the middle when its
 * computed global position falls above the viewport's Y.
 */
using System;

namespace UserInterface.Components.Generic
{
    using Ixtarex.Engine;
    using Ixtarex.Engine.UI;
    using Ixtarex.Engine.UI.Controls;
    using Ixtarex.Engine.UI.Flash.Geom;
    using UserInterface.Controls;
    using Ixtarex.Engine.UI.Animation;
    using Ixtarex.Engine.UI.Animation.Easing;

    public class TutorialHighlightArrow : ContainerControl
    {
        BitmapBase _arrow;

        Tween _animation;

        /// <summary>
        /// Resting Y after all placement rules. The bob tween moves up from here.
        /// </summary>
        float _yPos;

        /// <summary>
        /// Multiplies both the tween length and the bob distance. It is reset to 1 on every add
        /// unless a parent type overrides it.
        /// </summary>
        float _animAmplitude;

        public TutorialHighlightArrow()
        {
            Init();
            this.AddedToStage += OnAdded;
            this.RemovedFromStage += OnRemoved;
            this.MouseEnabled = this.MouseChildren = false;
        }

        private void OnRemoved(object sender, EventArgs e)
        {
            _animation?.Stop();
        }

        private void OnAdded(object sender, EventArgs e)
        {
            // Defaults to the parent's full size, and the parent's anchor bounds replace it when
            // they are valid.
            Rectangle rect = new Rectangle(0, 0, Parent.Width, Parent.Height);

            if (Parent is ContainerControl && (Parent as ContainerControl).AnchorBounds.IsValid)
            {
                rect = (Parent as ContainerControl).AnchorBounds;
            }

            // Example: a rect 200 wide and an arrow 40 wide give X = 80, which centres it. Y puts
            // the arrow's bottom 20 above the vertical middle.
            X = rect.Width * 0.5f - Width * 0.5f;
            Y = rect.Height * 0.5f - Height - 20;

            // Captured before the parent-specific changes below, so the flip test uses the centred
            // position.
            Vector2 parentGlobal = Parent.LocalToGlobal(new Vector2(X, Y));

            _animAmplitude = 1;

            if (Parent is UserInterface.Widgets.FancyButton)
            {
                if (((Parent as UserInterface.Widgets.FancyButton).TutoOffet) != 0)
                {
                    X += ((Parent as UserInterface.Widgets.FancyButton).TutoOffet);
                }

                // Overrides the centred Y so that only the lower 20% of the arrow overlaps the
                // button's top.
                Y = -Height * 0.8f;

                _animAmplitude = (Parent as UserInterface.Widgets.FancyButton).AnimAmplitude;
            }
            // The offset and amplitude come from the inner Button, and the Y from the centring
            // above is kept.
            if (Parent is UserInterface.Popups.IAPBundlePopup.Component.IAPButton)
            {
                if (((Parent as UserInterface.Popups.IAPBundlePopup.Component.IAPButton).Button.TutoOffet) != 0)
                {
                    X += ((Parent as UserInterface.Popups.IAPBundlePopup.Component.IAPButton).Button.TutoOffet);
                }
                _animAmplitude = (Parent as UserInterface.Popups.IAPBundlePopup.Component.IAPButton).Button.AnimAmplitude;
            }
            if (Parent is UserInterface.Menus.Social.FriendView)
            {
                Y = -Height * 0.6f;
                _animAmplitude = 1.2f;
            }

            // When flipped, the image is mirrored vertically and moved below the middle, so it
            // still points at the parent.
            if (LocalViewport.Y > parentGlobal.Y)
            {
                ScaleY = -1;
                Y = rect.Height * 0.5f + Height;
            }
            else
            {
                ScaleY = 1;
            }

            _yPos = Y;

            StartAnimation();
        }

        private void StartAnimation()
        {
            // Example: an amplitude of 1 gives a 420 tween up to _yPos - 20, and 1.2 gives 504 and
            // 24. Yoyo makes it swing back and forth.
            _animation = Tween.To(this,
                420f * _animAmplitude, new TweenProperties(new
                {
                    Y = _yPos - 20 * _animAmplitude
                }, 0, Sine.EaseInOut),
                null);
            _animation.Yoyo = true;
        }

        private void Init()
        {
            _arrow = new UserInterface.Controls.BitmapBase();
            _arrow.Img = "Menus/assets/png/" + Assets.tutorial.arrow;
            this.AddChild(_arrow);
        }
    }
}
