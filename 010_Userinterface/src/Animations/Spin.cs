/*
 * Wraps a child container, pivoted on its centre, in a fixed-size control and turns it with a
 * looping tween of one full turn on RotationZ. The magnitude of speed sets the duration and its
 * sign sets the direction. Start, Stop, Pause and Resume forward to the tween, and Dispose kills
 * the tween before disposing the control.
 */
using System;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;

namespace UserInterface.Animations
{
    class Spin : Control
    {
        private Tween _spinMotion;
        public ContainerControl spinnyContainer { get; private set; }

        /// <summary>
        /// Half a turn a second, at an even pace.
        /// </summary>
        public Spin(float width, float height) : this(width, height, 0.5f, Ixtarex.Engine.UI.Animation.Easing.Linear.EaseNone)
        {
        }

        public Spin(float width, float height, float speed, Tween.EaseDelegate easing)
        {
            AnchorBounds = new Rectangle(0, 0, width, height);

            spinnyContainer = new ContainerControl();
            spinnyContainer.AnchorBounds = new Rectangle(0, 0, width, height);
            // The pivot sits at the centre so the container turns in place, not about its corner.
            spinnyContainer.Pivot = new Ixtarex.Engine.Vector2(width/2, height/2);
            AddChild(spinnyContainer);


            // Speed 0.5 gives 2000. Speed -0.5 gives the same duration, but it sets the rotation
            // to -360.
            float duration = Math.Abs(1000f / speed);
            float rotation = speed < 0f ? -360f : 360f;
            _spinMotion = new Tween(spinnyContainer, duration, new TweenProperties(new { RotationZ = rotation }, 0, easing));
            _spinMotion.Loop = true;
        }

        public override void Dispose()
        {
            // Clearing the field after Kill lets a second Dispose skip the kill.
            _spinMotion?.Kill();
            _spinMotion = null;
            base.Dispose();
        }

        public void Start()
        {
            _spinMotion.Start();
        }

        public void Stop()
        {
            _spinMotion.Stop();
        }

        public void Pause()
        {
            _spinMotion.Pause();
        }

        public void Resume()
        {
            _spinMotion.Resume();
        }
    }
}
