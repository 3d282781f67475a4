/*
 * Adds tweened feedback to Toggle by overriding its animation hooks. It pulses a child named
 * "border" in AdditionalVisualContainer and gives the whole toggle a scale bump. Each Play method
 * calls base, stops both stored tweens through KillAllAnim, and then starts new ones in
 * _borderAnim and _bumpAnim. A release chains into the looping on or idle animation through
 * OnComplete. Init and every hook use the border lookup result directly, so that child is expected
 * to exist once the toggle reaches the stage.
 */
using System;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using UserInterface.Utilities;

namespace UserInterface.Widgets
{
    public class ToggleAnimated : Toggle, IFastAccess
    {
        /// <summary>
        /// Holds the current border tween; each Play method replaces it, and KillAllAnim stops it.
        /// </summary>
        private Tween _borderAnim;
        /// <summary>
        /// Holds the scale tween applied to the toggle itself during a press and release.
        /// </summary>
        private Tween _bumpAnim;
        
        public ToggleAnimated(float width, float height, 
            DisplayObjectContainer on, 
            DisplayObjectContainer off, 
            DisplayObjectContainer pressed, 
            DisplayObjectContainer disabled, 
            float hitOvershoot = 0) :
            base(width, height, on, off, pressed, disabled, hitOvershoot)
        {
            // A centred pivot makes the bump scale shrink and grow the toggle around its middle.
            NormalizedPivot = new Vector2(0.5f, 0.5f);
            // Setup waits until the toggle is on stage, and Init unsubscribes itself so that it
            // runs once.
            AddedToStage += Init;
        }

        private void Init(object sender, EventArgs e)
        {
            AddedToStage -= Init;

            DisplayObject border = AdditionalVisualContainer.GetChildByName("border");
            border.NormalizedPivot = new Vector2(0.5f, 0.5f);
            
            // The base constructor only sets the off visuals, so the idle pulse is started here.
            PlayIdleAnim();
        }

        protected override void KillAllAnim()
        {
            _borderAnim?.Stop();
            _bumpAnim?.Stop();
        }

        protected override void PlayOnAnim()
        {
            base.PlayOnAnim();
            KillAllAnim();

            DisplayObject border = AdditionalVisualContainer.GetChildByName("border");
            
            // The on pulse resets the border to scale 0.9 with a tint and alpha 0.72, then grows
            // it to 1.2 while it fades to 0 over a duration of 1000, repeating.
            border.ScaleX = border.ScaleY = 0.9f;
            border.Tint(0xffea00);
            border.Alpha = 0.72f;
            
            _borderAnim = Tween.To(border, 1000, new TweenProperties(new
            {
                ScaleX = 1.2f,
                ScaleY = 1.2f,
                Alpha = 0.0f
            }, 
                easeMethod:Quartic.EaseOut));

            _borderAnim.Loop = true;
        }
        
        protected override void PlayPressAnim()
        {
            base.PlayPressAnim();
            KillAllAnim();

            const int duration = 100;
            
            DisplayObject border = AdditionalVisualContainer.GetChildByName("border");
            
            _bumpAnim = Tween.To(this, duration, new TweenProperties(new
            {
                ScaleX = 0.9f,
                ScaleY = 0.9f
            }, 
                easeMethod:Quartic.EaseOut));
            
            // The border shrinks with the toggle only when the toggle is off; when it is on, the
            // border keeps wherever the stopped on pulse left it.
            if (!isOn)
            {
                _borderAnim = Tween.To(border, duration, new TweenProperties(new
                {
                    ScaleX = 0.9f,
                    ScaleY = 0.9f
                }, 
                    easeMethod:Quartic.EaseOut));
            }
        }
        
        protected override void SetInteractability(bool value)
        {
            base.SetInteractability(value);

            // The base call has already stopped the tweens through the overridden KillAllAnim, so
            // here the border is set to a static look: scale 1, no tint and alpha 0.72.
            if (!value)
            {
                var border = AdditionalVisualContainer.GetChildByName("border");
                border.ScaleX = border.ScaleY = 1;
                border.ClearColorTransform();
                border.Alpha = 0.72f;
            }
        }

        protected override void PlayReleaseAnim()
        {
            base.PlayReleaseAnim();
            KillAllAnim();

            DisplayObject border = AdditionalVisualContainer.GetChildByName("border");

            const int duration = 100;
            
            // The border snaps to 0.9 while the toggle scales back to 1 over a duration of 100.
            border.ScaleX = border.ScaleY = 0.9f;
            
            _bumpAnim = Tween.To(this, duration, new TweenProperties(new
            {
                ScaleX = 1.0f,
                ScaleY = 1.0f
            }, 
                easeMethod:Quartic.EaseOut));
            
            // After a touch end, isOn already holds the new value; turning on, or a touch out
            // while on, flashes the border at alpha 1 out to 1.7 and then starts the looping on
            // pulse.
            if (isOn)
            {
                border.Alpha = 1;
                _borderAnim = Tween.To(border, 1000, new TweenProperties(new
                {
                    ScaleX = 1.7f,
                    ScaleY = 1.7f,
                    Alpha = 0.0f
                }, 
                    easeMethod:Quartic.EaseOut)
                {
                    OnComplete = new Action<object>(StartOnAnim)
                });
            }
            else
            {
                border.ClearColorTransform();
                border.Alpha = 0.16f;
                // The off branch sets the border back to scale 1 and then hands over to the idle
                // pulse.
                _borderAnim = Tween.To(border, duration, new TweenProperties(new
                {
                    ScaleX = 1.0f,
                    ScaleY = 1.0f
                }, 
                    easeMethod:Quartic.EaseOut)
                {
                    OnComplete = new Action<object>(StartIdleAnim)
                });
            }
        }

        protected override void PlayIdleAnim()
        {
            base.PlayIdleAnim();
            KillAllAnim();

            DisplayObject border = AdditionalVisualContainer.GetChildByName("border");
            
            border.ScaleX = border.ScaleY = 1;
            border.ClearColorTransform();
            border.Alpha = 0.16f;
            
            // The idle pulse fades the untinted border between alpha 0.16 and 0.48 and back,
            // repeating indefinitely.
            _borderAnim = Tween.To(border, 1000, new TweenProperties(new
                {
                    Alpha = 0.48f
                }, 
                easeMethod:Sine.EaseInOut));
            
            _borderAnim.Yoyo = true;
            _borderAnim.Loop = true;
        }

        /// <summary>
        /// Adapts PlayIdleAnim to the Action&lt;object&gt; signature that OnComplete uses.
        /// </summary>
        private void StartIdleAnim(object sender)
        {
            PlayIdleAnim();
        }
        
        private void StartOnAnim(object sender)
        {
            PlayOnAnim();
        }

        /// <summary>
        /// Only forwards to the base implementation.
        /// </summary>
        protected override void StopOnAnim()
        {
            base.StopOnAnim();
        }
    }
}
