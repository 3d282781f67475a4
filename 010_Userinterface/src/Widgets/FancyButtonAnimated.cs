/*
 * Animates a button's border sprite and its own scale through idle, focus, press, release and tap
 * states, on top of the base FancyButton behaviour. When the button is added to the stage, Init
 * records the border's unscaled size, which every later scale calculation divides by. Each state
 * method stops the running border and bump tweens before starting its own, so only one state's
 * tweens run at a time. A tap delays the click: onClick fires only when the tap tween finishes,
 * after the button has returned to its idle or focus loop. The _isFocusAnimation flag decides
 * which of those two loops follows a tap or release.
 */
using System;
using System.ComponentModel;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using UserInterface.Utilities;

namespace UserInterface.Widgets
{
    public class FancyButtonAnimated : FancyButton
    {
        public DisplayObject Border
        {
            // An explicitly assigned ButtonBorder wins; otherwise the child named "border" inside
            // the background container is used, and the result is null when neither exists.
            get { return ButtonBorder ?? (backgroundContent as DisplayObjectContainer)?.GetChildByName("border"); }
        }
        [Category("Sprites")]
        public DisplayObject ButtonBorder { get; set; }
        public DisplayObject Border2 { get { return (backgroundContent as DisplayObjectContainer)?.GetChildByName("SecondaryBorder"); } }

        protected Tween _borderAnim2;
        protected Tween _border2AlphaDelay;
        protected Tween _borderAnim;
        protected Tween _bumpAnim;

        /// <summary>
        /// Read by StartIdleAnim to choose between the focus loop and the alpha-pulse idle loop.
        /// </summary>
        protected bool _isFocusAnimation = false;

        /// <summary>
        /// Unscaled border size taken in Init; every scaleX formula divides by _borderRealWidth.
        /// </summary>
        protected float _borderRealWidth;
        protected float _borderRealHeight;

        [Category("Properties")]
        public bool ClearColorTransform { get; set; } = true;

        [Category("Properties")]
        public float BorderFocusScale { get; set; } = 1.15f;
        [Category("Properties")]
        public float BorderFocusSmallScale { get; set; } = 0.98f;
        [Category("Properties")]
        public int BoderFocusAnimLength { get; set; } = 1500;

        [Category("Properties")]
        public int BoderPressAnimLength { get; set; } = 100;
        public int ButtonPressAnimLength { get; set; } = 100;
        [Category("Properties")]
        public float BorderPressScale { get; set; } = 0.95f;
        [Category("Properties")]
        public float ButtonPressScale { get; set; } = 0.96f;

        [Category("Properties")]
        public float BorderTapScale { get; set; } = 1.4f;
        [Category("Properties")]
        public float BorderTapSmallScale { get; set; } = 0.9f;
        [Category("Properties")]
        public int BoderTapAnimLength { get; set; } = 250;
        [Category("Properties")]
        public int ButtonTapAnimLength { get; set; } = 100;

        [Category("Properties")]
        public int BorderReleaseAnimLength { get; set; } = 100;
        [Category("Properties")]
        public int ButtonReleaseAnimLength { get; set; } = 100;

        [Category("Properties")]
        public int IdleAnimLength { get; set; } = 1000;

        public FancyButtonAnimated()
        {
            AddedToStage += Init;
        }
        public FancyButtonAnimated(float width, float height, DisplayObject released, DisplayObject pressed, DisplayObject disabled, float hitOvershoot = 0, TapAnimationParams tapAnimation = null) : base(width, height, released, pressed, disabled, hitOvershoot, tapAnimation)
        {
            AddedToStage += Init;
        }
        /// <summary>
        /// Runs on AddedToStage, so the border is measured at scale 1, before any state method has
        /// changed it.
        /// </summary>
        protected virtual void Init(object sender, EventArgs e)
        {
            if (Border != null)
            {
                _borderRealWidth = Border.Width;
                _borderRealHeight = Border.Height;
            }
            PlayIdleAnim();
        }
        protected override void OnTouchTap(object sender, TouchEventArgs touchEvent)
        {
            // A disabled button ignores taps entirely, so no tween runs and no click is raised.
            if (!interactable) return;
            PlayTapAnim();
        }
        protected override void KillAllAnim()
        {
            _borderAnim?.Stop();
            _bumpAnim?.Stop();
        }

        /// <summary>
        /// Stores the mode and restarts at once, so turning focus on or off takes effect without
        /// waiting for the next tap or release.
        /// </summary>
        public void StartFocusAnimation(bool on)
        {
            _isFocusAnimation = on;
            StartIdleAnim(null);
        }
        public void PlayFocusAnimation()
        {
            if (Border == null) return;

            KillAllAnim();

            // The border is scaled so that it exceeds the anchor bounds by the same number of
            // pixels on both axes. For example, with a real height of 100, a real width of 220 and
            // anchor bounds of 200×90, delta = 115 − 90 = 25 and scaleX = 225 / 220 ≈ 1.02, giving
            // a 225×115 border around a 200×90 area.
            var delta = _borderRealHeight * BorderFocusScale - AnchorBounds.Height;
            var scaleX = (AnchorBounds.Width + delta) / _borderRealWidth;
            Border.ScaleX = scaleX;
            Border.ScaleY = BorderFocusScale;
            Border.Alpha = 0.72f;

            delta = _borderRealHeight * BorderFocusSmallScale - AnchorBounds.Height;
            scaleX = (AnchorBounds.Width + delta) / _borderRealWidth;
            // Starts from the large focus scale and shrinks linearly to the small one; with Loop
            // set it jumps back to the large size each cycle.
            _borderAnim = Tween.To(
                Border,
                BoderFocusAnimLength,
                new TweenProperties(
                    new
                    {
                        scaleX = scaleX,
                        scaleY = BorderFocusSmallScale
                    },
                    0,
                    Linear.EaseNone
                )
            );
            _borderAnim.Loop = true;
        }
        protected override void PlayPressAnim()
        {
            base.PlayPressAnim();

            KillAllAnim();

            // Shrinks the whole button to ButtonPressScale, while a separate tween below scales
            // the border.
            _bumpAnim = Tween.To(this, BoderPressAnimLength,
                new TweenProperties(
                    new
                    {
                        scaleX = ButtonPressScale,
                        scaleY = ButtonPressScale,
                    },
                    0,
                    Quartic.EaseOut
                )
            );

            // Without a border only the button shrink plays.
            if (Border == null) return;

            var delta = _borderRealHeight * BorderPressScale - AnchorBounds.Height;
            var scaleX = (AnchorBounds.Width + delta) / _borderRealWidth;
            _borderAnim = Tween.To(Border, ButtonPressAnimLength,
                new TweenProperties(
                    new
                    {
                        scaleX = scaleX,
                        scaleY = BorderPressScale,
                    },
                    0,
                    Quartic.EaseOut
                )
            );
        }
        /// <summary>
        /// On disable, the border is reset to its natural size, its tint is optionally cleared and
        /// its alpha is fixed at 0.72, so a disabled button shows a static, visible outline.
        /// </summary>
        protected override void SetInteractability(bool value)
        {
            base.SetInteractability(value);
            if (Border == null) return;

            if (!value)
            {
                Border.ScaleX = Border.ScaleY = 1;
                if (ClearColorTransform)
                {
                    Colorize.ClearColorTransform(Border);
                }
                Border.Alpha = 0.72f;
            }
        }
        protected override void PlayTapAnim()
        {
            base.PlayTapAnim();

            KillAllAnim();
            // Both branches grow the button back to scale 1, which undoes the press shrink.
            var btnLength = ButtonTapAnimLength;

            if (Border == null)
            {
                _bumpAnim = Tween.To(this, btnLength,
                    new TweenProperties(
                        new
                        {
                            scaleX = 1f,
                            scaleY = 1f,
                        },
                        0,
                        Quartic.EaseOut
                    )
                    {
                        // Without a border the click is raised when the button finishes growing
                        // back.
                        OnComplete = OnCompleteTapAnim
                    }
                );
            }
            else
            {
                _bumpAnim = Tween.To(this, btnLength,
                    new TweenProperties(
                        new
                        {
                            scaleX = 1f,
                            scaleY = 1f,
                        },
                        0,
                        Quartic.EaseOut
                    )
                );
                // The border jumps to the small tap size at full opacity and then expands linearly
                // to the large tap size; the click is raised only when that expansion completes.
                Border.Alpha = 1;
                var delta = _borderRealHeight * BorderTapScale - AnchorBounds.Height;
                var scaleX = (AnchorBounds.Width + delta) / _borderRealWidth;
                delta = _borderRealHeight * BorderTapSmallScale - AnchorBounds.Height;
                var scaleX2 = (AnchorBounds.Width + delta) / _borderRealWidth;
                Border.ScaleX = scaleX2;
                Border.ScaleY = BorderTapSmallScale;
                _borderAnim = Tween.To(Border, BoderTapAnimLength,
                    new TweenProperties(
                        new
                        {
                            scaleX = scaleX,
                            scaleY = BorderTapScale,
                        },
                        0,
                        Linear.EaseNone
                    )
                    {
                        OnComplete = OnCompleteTapAnim
                    }
                );
            }
        }

        /// <summary>
        /// The idle or focus loop restarts first, then interactable is checked again, so a button
        /// disabled during the tap tween raises no click.
        /// </summary>
        protected virtual void OnCompleteTapAnim(object sender)
        {
            StartIdleAnim(null);

            if (interactable)
            {
                onClick?.Invoke();
            }

        }
        protected override void PlayReleaseAnim()
        {
            base.PlayReleaseAnim();

            KillAllAnim();
            if (Border == null)
            {
                _bumpAnim = Tween.To(this, ButtonReleaseAnimLength,
                    new TweenProperties(
                        new
                        {
                            scaleX = 1f,
                            scaleY = 1f,
                        },
                        0,
                        Quartic.EaseOut
                    )
                    {
                        // The matching object-sender signature lets StartIdleAnim serve directly
                        // as a tween completion callback.
                        OnComplete = StartIdleAnim
                    }
                );
            }
            else
            {
                _bumpAnim = Tween.To(this, ButtonReleaseAnimLength,
                    new TweenProperties(
                        new
                        {
                            scaleX = 1f,
                            scaleY = 1f,
                        },
                        0,
                        Quartic.EaseOut
                    )
                );
                // Unlike the other states, the release snaps the border to a uniform press scale
                // without the width correction, then eases it back to 1 at a faint 0.16 alpha.
                Border.ScaleX = Border.ScaleY = BorderPressScale;
                Border.Alpha = 0.16f;
                _borderAnim = Tween.To(Border, BorderReleaseAnimLength,
                    new TweenProperties(
                        new
                        {
                            scaleX = 1f,
                            scaleY = 1f,
                        },
                        0,
                        Quartic.EaseOut
                    )
                    {
                        OnComplete = StartIdleAnim
                    }
                );
            }
        }
        /// <summary>
        /// The base idle runs even without a border, but the tweens here are stopped and replaced
        /// only when a border exists.
        /// </summary>
        protected override void PlayIdleAnim()
        {
            base.PlayIdleAnim();
            if (Border == null) return;
            KillAllAnim();
            Border.ScaleX = Border.ScaleY = 1;
            Border.Alpha = 0.16f;
            // Pulses the border alpha between 0.16 and 0.48; Yoyo plus Loop makes it fade in and
            // out continuously, with each direction lasting IdleAnimLength.
            _borderAnim = Tween.To(Border, IdleAnimLength,
                new TweenProperties(
                    new
                    {
                        alpha = 0.48f,
                    },
                    0,
                    Sine.EaseInOut
                )
            );
            _borderAnim.Yoyo = true;
            _borderAnim.Loop = true;
        }
        /// <summary>
        /// The sender is ignored; this is the common return point after tap, release and
        /// StartFocusAnimation.
        /// </summary>
        protected void StartIdleAnim(object sender)
        {
            if (_isFocusAnimation)
            {
                PlayFocusAnimation();
            }
            else
            {
                PlayIdleAnim();
            }
        }

        protected override void StopOnAnim()
        {
            base.StopOnAnim();
        }
    }
}
