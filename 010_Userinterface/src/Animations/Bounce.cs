/*
 * Wraps a child container in a control of fixed size and moves it with one tween that eases its y
 * up to minus bounceHeight and, with yoyo on, back again. Start, Stop, Pause and Resume all
 * forward to that tween, and content meant to bounce is added to bouncyContainer.
 */
using System;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;

namespace UserInterface.Animations
{
    class Bounce : Control
    {
        private Tween _bounceMotion;
        public ContainerControl bouncyContainer { get; private set; }

        public Bounce(float width, float height, float speed, float bounceHeight)
        {
            AnchorBounds = new Rectangle(0, 0, width, height);

            bouncyContainer = new ContainerControl();
            bouncyContainer.AnchorBounds = new Rectangle(0, 0, width, height);
            AddChild(bouncyContainer);

            // Duration is 1000 divided by speed, and the sign is dropped, so speed 2 and speed -2
            // both give 500. Speed 0 gives an infinite duration.
            float duration = Math.Abs(1000f / speed);
            _bounceMotion = new Tween(bouncyContainer, duration, new TweenProperties(new { y = -bounceHeight }, 0, Ixtarex.Engine.UI.Animation.Easing.Quadratic.EaseOut));
            _bounceMotion.Yoyo = true;
        }

        public void Start()
        {
            _bounceMotion.Start();
        }

        public void Stop()
        {
            _bounceMotion.Stop();
        }

        public void Pause()
        {
            _bounceMotion.Pause();
        }

        public void Resume()
        {
            _bounceMotion.Resume();
        }
    }
}
