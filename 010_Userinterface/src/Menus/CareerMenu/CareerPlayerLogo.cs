/*
 * Builds a career-menu badge that shows the player's empire logo over tinted circle bitmaps, with
 * an arrow beside it, and sways the badge sideways. The constructor only hooks stage events. All
 * children are created once the control reaches the stage, using the player profile reached
 * through the root manager's bridge. SetSide then starts a looping yoyo tween on X, which is
 * stopped when the control leaves the stage. SetSide needs those children to exist first.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using UserInterface.Assets;
using UserInterface.Bridges;
using UserInterface.Bridges.PlayerProfile;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Menus.EmpireBrand;
using UserInterface.Utilities;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Menus.CareerMenu
{
    internal class CareerPlayerLogo : ContainerControl
    {
        private EmpireLogo _logo;

        // Big bg
        private BitmapBase _bg;

        private BitmapBase _arrow;

        private Tween _leftRightAnimationTween;

        // Small bg
        private BitmapBase _bgSmallDark;

        public CareerPlayerLogo()
        {
            // Each handler unsubscribes itself, so setup and teardown each run at most once per
            // instance.
            base.AddedToStage += OnAddedToStage;
            base.RemovedFromStage += OnRemovedFromStage;
        }

        private void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.RemovedFromStage -= OnRemovedFromStage;
            // Stops the looping tween so it no longer drives X after removal; the null-conditional
            // covers the case where SetSide was never called.
            _leftRightAnimationTween?.Stop();
            _leftRightAnimationTween = null;
        }

        private void OnAddedToStage(object sender, EventArgs e)
        {
            base.AddedToStage -= OnAddedToStage;

            // Fixed 248x116 area that every centered child is placed against.
            base.AnchorBounds = new Rectangle(0, 0, 248, 116);

            RootManager root = DisplayObjectUtilities.GetRoot(base.Stage);

            PlayerProfileBridge playerProfileBridge = root.GetBridge<PlayerProfileBridge>();

            _logo = new EmpireLogo();
            _logo.LogoData = new Game.Components.PlayerProfile.PlayerProfileComponent.EmpireLogoData(playerProfileBridge.PlayerProfile.EmpireLogo);
            _logo.Height = 116;
            // Height is set first, then the width scale copies the resulting vertical scale so the
            // logo keeps its proportions.
            _logo.ScaleX = _logo.ScaleY;
            _logo.X = base.AnchorBounds.Width * 0.5f - _logo.Width * 0.5f;
            // A 116-high logo in 116-high bounds gives Y = 58 - 58 = 0.
            _logo.Y = base.AnchorBounds.Height * 0.5f - _logo.Height * 0.5f;

            ContainerControl containerControl = new ContainerControl();
            containerControl.AnchorBounds = base.AnchorBounds;
            // The circles live in their own container so this alpha dims them without dimming the
            // arrow or logo.
            containerControl.Alpha = 0.64f;
            base.AddChild(containerControl);

            _bg = new BitmapBase("Menus/assets/png/" + racing.big_circle_flag_career, false, 50f, 50f);
            _bg.X = base.AnchorBounds.Width * 0.5f - _bg.Width * 0.5f;
            _bg.Y = base.AnchorBounds.Height * 0.5f - _bg.Height * 0.5f;
            Colorize.Tint(_bg, (uint)_logo.LogoData.ColorBG, 100);

            containerControl.AddChild(_bg);

            _bgSmallDark = new BitmapBase("Menus/assets/png/" + racing.small_circle_flag_career, false, 50f, 50f);
            _bgSmallDark.X = base.AnchorBounds.Width * 0.5f - _bgSmallDark.Width * 0.5f;
            _bgSmallDark.Y = base.AnchorBounds.Height * 0.5f - _bgSmallDark.Height * 0.5f;

            // The small circle is tinted with 0 only when the logo's background color differs from
            // this exact value; otherwise it keeps its bitmap colors.
            if ((uint)_logo.LogoData.ColorBG != 4278190080u)
                Colorize.Tint(_bgSmallDark, 0u, 100);

            _bgSmallDark.Alpha = 0.4f;
            containerControl.AddChild(_bgSmallDark);

            _arrow = new BitmapBase("Menus/assets/png/" + racing.arrow_circle_flag_career, false, 50f, 50f);
            _arrow.NormalizedPivot = new Vector2(0.5f, 0.5f);
            // Places the arrow 10 units past the big circle's right edge.
            _arrow.X = _bg.X + _bg.Width + 10;
            _arrow.Y = base.AnchorBounds.Height * 0.5f - _arrow.Height * 0.5f;
            base.AddChild(_arrow);

            // Added last so the logo draws above the circles and the arrow.
            base.AddChild(_logo);
        }

        public void SetSide(bool isOnRightSide)
        {
            if (isOnRightSide)
            {
                _arrow.RotationX = 0;
                // Targets X 40 units right of the current position; with Yoyo and Loop set below,
                // the badge swings back and forth, taking 1600 units each way.
                _leftRightAnimationTween = Tween.To(this, 1600f, new TweenProperties(new { X = base.X + 40 }, 0f, Easing.Sine.EaseInOut));
            }
            else
            {
                // Rotates the arrow 180 about X and moves it to the left edge.
                _arrow.RotationX = 180;
                _arrow.X = 0;
                _leftRightAnimationTween = Tween.To(this, 1600f, new TweenProperties(new { X = base.X - 40 }, 0f, Easing.Sine.EaseInOut));
            }

            _leftRightAnimationTween.Yoyo = true;
            _leftRightAnimationTween.Loop = true;
        }
    }
}
