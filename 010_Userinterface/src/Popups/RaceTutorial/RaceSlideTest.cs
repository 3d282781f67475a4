/*
 * Animates a tutorial slide. Init builds a horizontal shake on Mehdi and leaves it stopped.
 * StartAnim then runs that shake together with two yoyo tweens that move Buffy and Pauline between
 * Y = -25 and Y = -45, with Pauline's tween starting 200 later. StopAnim halts all three
 * animations and sets both bitmaps back to -25. Init must run before either method, because both
 * of them use the shake it creates.
 */
using System;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Components;
using UserInterface.Components.Generic;
using UserInterface.Controls;
using UserInterface.Popups;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Popups.RaceTutorial
{
    [UIAsset("Menus/UITemplates/race_tutorial/race_test_slide.ui")]
    [UIDesigner()]
    public class RaceSlideTest : BaseSlide
    {
        private ShakeAnim _shakeAnim;
        private Tween _buffySine;
        private Tween _paulineSine;
        private BitmapBase Buffy;
        private BitmapBase Pauline;
        private BitmapBase Mehdi;

        protected override void Init(object sender, EventArgs e)
        {
            base.Init(sender, e);

            // The shake is created stopped and added as a child, so it only plays between
            // StartAnim and StopAnim.
            _shakeAnim = new ShakeAnim(Mehdi, 25, 25, 1, ShakeAnim.ShakeType.X, Easing.Quartic.EaseOut);
            _shakeAnim.StopAnimation();
            AddChild(_shakeAnim);
        }

        public override void StartAnim()
        {
            base.StartAnim();

            _shakeAnim.StartAnimation();
            // -25 - 20 is the rest height of -25 that StopAnim restores, lowered by 20, so the
            // target is Y = -45.
            _buffySine = Tween.To(Buffy, 420f, new TweenProperties(new { Y = -25 - 20 }, 0f, Sine.EaseInOut));
            _buffySine.Yoyo = true;
            _paulineSine = Tween.To(Pauline, 420f, new TweenProperties(new { Y = -25 - 20 }, 200f, Sine.EaseInOut));
            _paulineSine.Yoyo = true;
        }

        public override void StopAnim()
        {
            base.StopAnim();
            _shakeAnim.StopAnimation();
            // The null checks cover StopAnim being called before any StartAnim has created the
            // tweens.
            _buffySine?.Stop();
            _paulineSine?.Stop();
            Buffy.Y = Pauline.Y = -25;
        }

        private void InitializeEvents()
        {
        }
    }
}
