using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Animations
{
    /// <summary>
    /// Plays a pop-in scale effect on a display object. Scale snaps to zero, then four chained
    /// tweens of 130, 130, 140 and 130 take it 0 to 1, then 1.04, then 0.98, then back to 1. Each
    /// stage is started from the previous stage's OnComplete. _anim is reassigned at every stage,
    /// so it holds the newest tween for StopAnim or a fresh StartAnim to stop.
    /// </summary>
    public class ButtonInAnim
    {
        Tween _anim;
        DisplayObject _target;

        public ButtonInAnim(DisplayObject target)
        {
            _target = target;
        }

        public void StartAnim(int delay = 0)
        {
            // The scale is reset before the delay starts, so the target stays collapsed for the
            // whole delay.
            _target.ScaleX = 0f;
            _target.ScaleY = 0f;

            int t1ms = 130;


            // Stopping the earlier tween first keeps a restart from leaving two tweens driving the
            // same scale.
            _anim?.Stop();

            // Only this first stage uses the delay; every later stage passes 0.
            _anim = Tween.To(
                _target,
                t1ms,
                new TweenProperties(
                    new
                    {
                        scaleX = 1f,
                        scaleY = 1f
                    },
                    delay,
                    Easing.Cubic.EaseInOut
                )
                {
                    OnComplete = AnimPart2
                }
            );
        }

        void AnimPart2(object sender)
        {
            int t2ms = 130;

            // This stage overshoots slightly past full size.
            _anim = Tween.To(
                _target,
                t2ms,
                new TweenProperties(
                    new
                    {
                        scaleX = 1.04f,
                        scaleY = 1.04f
                    },
                    0f,
                    Easing.Cubic.EaseInOut
                )
                {
                    OnComplete = AnimPart3
                }
            );
        }

        void AnimPart3(object sender)
        {
            int t3ms = 140;
            // The dip below 1 after the overshoot gives the small wobble before the final settle.
            _anim = Tween.To(
                _target,
                t3ms,
                new TweenProperties(
                    new
                    {
                        scaleX = 0.98f,
                        scaleY = 0.98f
                    },
                    0f,
                    Easing.Cubic.EaseInOut
                )
                {
                    OnComplete = AnimPart4
                }
            );
        }

        void AnimPart4(object sender)
        {
            int t4ms = 130;

            // The chain ends at exactly 1, the same scale the first stage reached.
            _anim = Tween.To(
                _target,
                t4ms,
                new TweenProperties(
                    new
                    {
                        scaleX = 1f,
                        scaleY = 1f
                    },
                    0f,
                    Easing.Cubic.EaseInOut
                )
                {
                    OnComplete = OnAnimComplete
                }
            );
        }

        /// <summary>
        /// This is the end of the chain; no further stage is started.
        /// </summary>
        private void OnAnimComplete(object sender)
        {
        }

        /// <summary>
        /// Because _anim is replaced at each stage, this reaches whichever stage is current.
        /// </summary>
        public void StopAnim()
        {
            _anim?.Stop();
        }
    }
}
