/*
 * Plays a staged completion animation and then reveals a reward window inside a popup.
 * ElementsSetup builds the display objects once and adds them in drawing order. Show stores the
 * payload, positions everything, resets the animated pieces to a hidden, shrunken start state, and
 * schedules StartAnimation one second later. From there, each stage starts the next through tween
 * OnComplete callbacks: StartAnimation, then OnAnimPart2CheckMark and OnAnimPart2DualBar, then
 * OnShineFadeOut, FadeOutGlow, StartRewardReveal and finally OnRemoveFlashScreen, which hands over
 * to the reward window's own animation. A tap on the backdrop or on the window's continue button
 * cancels the pending start and hides the popup.
 */
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;

using UserInterface.Controls;
using UserInterface.Popups.SpecRewards;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Ixtarex.Engine.UI.VFX;

namespace UserInterface.Popups
{
    public class PopupSpecRewards : PopupBase
    {
        /// <summary>
        /// Full-viewport black rectangle at 7% alpha, drawn first so it sits behind everything and
        /// takes backdrop taps.
        /// </summary>
        private Sprite _blocker;
        /// <summary>
        /// Hidden 1660x980 rectangle used only as a layout frame; it is centered in the viewport
        /// and the title and reward window are placed relative to it.
        /// </summary>
        private Sprite bounds;
        /// <summary>
        /// Effect bitmaps that all sit at the viewport center; the "Fade" copies reuse the same
        /// image and are animated as expanding, fading echoes of their partners.
        /// </summary>
        private BitmapBase _shineCircle;
        private BitmapBase _glow;
        private BitmapBase _circle;
        private BitmapBase _checkMark;
        private BitmapBase _dualBar;
        private BitmapBase _dualBarFade;
        private BitmapBase _checkMarkFade;
        private TextBase _popupTitle;
        /// <summary>
        /// Each tween field holds the latest tween for one element and is reassigned as later
        /// stages start new tweens on the same target.
        /// </summary>
        private Tween _animShineCircle;
        private Tween _animGlow;
        private Tween _animCircle;
        private Tween _animDualBar;
        private Tween _animDualBarFade;
        private Tween _animCheckmark;
        private Tween _animCheckmarkFade;
        private Tween _animTitle;
        private Tween _animFlashScreen;
        private Tween _animRewardBox;
        /// <summary>
        /// Handle to the one-second delayed StartAnimation call, kept so OnContinueTap can stop it
        /// if the popup is closed first.
        /// </summary>
        private Tween _delayedStart;
        private SpecPopupRewardWindow _rewardWindow;
        private NineSliceSprite _flashScreen;
        /// <summary>
        /// Payload from Show, cast with "as", so it is null when the popup data carries a different
        /// type.
        /// </summary>
        private PopupSpecRewardArgs _data;

        // vfx holder
        private WorldDisplay mc_ModelsHolder;
        /// <summary>
        /// Created in StartAnimation and unloaded in StartRewardReveal; it is null outside that
        /// window of time.
        /// </summary>
        private VFX           _rewardRevealVfx;

        public PopupSpecRewards()
        {
            Name = "PopupSpecRewards";
        }

        public override void Show(PopupData data)
        {
            // Base Show runs first; the rest assumes ElementsSetup has already created every
            // element used here.
            base.Show(data);

            _data = data.Data as PopupSpecRewardArgs;

            _popupTitle.Text = "THIS IS NAME YES";

            // Re-run on every show so positions follow the current viewport.
            AlignAssets();

            SetupAnim();

            // Delay in milliseconds, matching the other tween durations in this class.
            _delayedStart = Tween.DelayedCall(1000f, StartAnimation);
        }

        private void SetupAnim()
        {
            // Pieces start at a near-zero alpha and 20% scale and are grown to 1 by
            // StartAnimation; Visible is left true so the tweens can be seen.
            _glow.Alpha            = 0.00001f;
            _shineCircle.Alpha     = 0.00001f;
            _circle.Alpha          = 0.00001f;
            _circle.ScaleX         = _circle.ScaleY = 0.2f;
            _dualBar.Alpha         = 0.00001f;
            _dualBar.ScaleX        = _dualBar.ScaleY = 0.2f;
            _dualBarFade.Alpha     = 0.00001f;
            _dualBarFade.ScaleX    = _dualBarFade.ScaleY = 0.2f;
            _dualBarFade.Alpha     = 0.00001f;
            _dualBarFade.ScaleX    = _dualBarFade.ScaleY = 0.2f;
            _checkMark.Alpha       = 0.00001f;
            _checkMark.ScaleX      = _checkMark.ScaleY = 0.2f;
            _checkMarkFade.Alpha   = 0.00001f;
            _checkMarkFade.ScaleX  = _checkMarkFade.ScaleY = 0.2f;
            _popupTitle.Alpha      = 0.00001f;
            // StartRewardReveal hides these pieces, so they are made visible again here for a
            // repeated show.
            _popupTitle.Visible = _dualBarFade.Visible = _dualBar.Visible = _checkMarkFade.Visible = _checkMark.Visible = _circle.Visible = true;
            _rewardWindow.Visible  = false;
            _flashScreen.Visible   = false;
            // The flash tween ends at alpha 0, so alpha is restored to 1 before it is shown again.
            _flashScreen.Alpha     = 1f;
        }

        private void StartAnimation(object sender)
        {
            var dur = 500f;

            // The effect is placed at the viewport center, the same point AlignAssets uses for the
            // completion bitmaps.
            var viewPort = LocalViewport;

            // load vfx
            _rewardRevealVfx = this.LoadVFX("3d/VFX/ui/UI_claim.tx", VFXManager.ReleaseMode.RemoveOnDone);

            _rewardRevealVfx.X              = viewPort.X + viewPort.Width * 0.5f;
            _rewardRevealVfx.Y              = viewPort.Y + viewPort.Height * 0.5f;
            _rewardRevealVfx.NeedsAdvance   = true;
            // Speed and time are reset so the clip plays from its start at normal speed.
            _rewardRevealVfx.AnimatorComponent.TimeScale = 1.0f;
            _rewardRevealVfx.AnimatorComponent.Time      = 0.0f;

            mc_ModelsHolder.AddChild(_rewardRevealVfx);

            // With dur 500, the checkmarks start at once, the circle after 50 ms and both dual
            // bars after 100 ms, so the dual bars finish about 600 ms in; both of their callbacks
            // start the second stage.
            _animCheckmark      = Tween.To(_checkMark, dur, new TweenProperties(new { alpha = 1f, scaleX = 1f, scaleY = 1f }, 0f, Ixtarex.Engine.UI.Animation.Easing.Back.EaseOut));
            _animCheckmarkFade  = Tween.To(_checkMarkFade, dur, new TweenProperties(new { alpha = 1f, scaleX = 1f, scaleY = 1f }, 0f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut));
            _animCircle         = Tween.To(_circle, dur, new TweenProperties(new { alpha = 1f, scaleX = 1f, scaleY = 1f }, dur * 0.1f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut));
            _animDualBar        = Tween.To(_dualBar, dur, new TweenProperties(new { alpha = 1f, scaleX = 1f, scaleY = 1f }, dur * 0.2f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut) { OnComplete = OnAnimPart2CheckMark });
            _animDualBarFade    = Tween.To(_dualBarFade, dur, new TweenProperties(new { alpha = 1f, scaleX = 1f, scaleY = 1f }, dur * 0.2f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut) { OnComplete = OnAnimPart2DualBar });
        }

        private void OnAnimPart2CheckMark(object sender)
        {
            // With dur 450, the glow fades in after 90 ms over 450 ms, and the shine fades in
            // while turning to 180 degrees over 600 ms; its completion starts OnShineFadeOut.
            var dur = 450f;

            _animGlow = Tween.To(_glow, dur, new TweenProperties(new { alpha = 1f }, dur * 0.2f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut));
            _animShineCircle = Tween.To(_shineCircle, dur + 150f, new TweenProperties(new { alpha = 1f, angle = 180 }, dur * 0.2f, Ixtarex.Engine.UI.Animation.Easing.Linear.EaseNone) { OnComplete = OnShineFadeOut });

            // The echo checkmark grows to 1.7x while fading out, giving an outward pulse past the
            // solid checkmark.
            _animCheckmarkFade = Tween.To(_checkMarkFade, dur, new TweenProperties(new { alpha = 0f, scaleX = 1.7f, scaleY = 1.7f }, 0f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut));

            // The title fades in over 750 ms after a 150 ms delay.
            _animTitle = Tween.To(_popupTitle, dur + 300, new TweenProperties(new { alpha = 1f }, 150, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut));
        }

        private void OnShineFadeOut(object sender)
        {
            // Over 600 ms the shine continues from 180 to 360 degrees with linear easing, so it
            // keeps turning at a steady rate as it fades.
            var dur = 600;

            _animGlow = Tween.To(_glow, dur, new TweenProperties(new { alpha = 0f }, 50f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut));
            // Completion of this rotation drives the fade of the remaining completion graphics.
            _animShineCircle = Tween.To(_shineCircle, dur, new TweenProperties(new { alpha = 0f, angle = 360 }, 0f, Ixtarex.Engine.UI.Animation.Easing.Linear.EaseNone) { OnComplete = FadeOutGlow });
        }

        private void OnAnimPart2DualBar(object sender)
        {
            var dur = 450f;

            // Same outward pulse as the checkmark echo, started 150 ms late so the two echoes are
            // staggered.
            _animDualBarFade = Tween.To(_dualBarFade, dur, new TweenProperties(new { alpha = 0f, scaleX = 1.7f, scaleY = 1.7f }, 150f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut));
        }

        private void FadeOutGlow(object sender)
        {
            var dur = 750;

            // Only the 500 ms title fade carries the callback, so StartRewardReveal runs before
            // these 750 ms fades finish and cuts them short by hiding the pieces.
            _animCircle = Tween.To(_circle, dur, new TweenProperties(new { alpha = 0f }, 0f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut));
            _animCheckmark = Tween.To(_checkMark, dur, new TweenProperties(new { alpha = 0f }, 0f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut));
            _animDualBar = Tween.To(_dualBar, dur, new TweenProperties(new { alpha = 0f }, 0f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut));
            _animTitle = Tween.To(_popupTitle, 500, new TweenProperties(new { alpha = 0f }, 0f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut) { OnComplete = StartRewardReveal });
        }

        private void StartRewardReveal(object sender)
        {
            // Hides every completion graphic at once so only the reward window and the flash
            // remain.
            _popupTitle.Visible = _dualBarFade.Visible = _dualBar.Visible = _checkMarkFade.Visible = _checkMark.Visible = _circle.Visible = false;
            _rewardWindow.Visible = true;
            _flashScreen.Visible = true;

            // The window is moved 100 px left and tweened back to this saved x; with Back.EaseOut
            // it overshoots slightly before settling.
            var rewardX = _rewardWindow.X;
            _rewardWindow.X -= 100f;

            // The effect is released here, and the field is cleared so no later stage uses the
            // unloaded object.
            this.UnloadVFX(ref _rewardRevealVfx);
            _rewardRevealVfx = null;

            _animRewardBox = Tween.To(_rewardWindow, 450f, new TweenProperties(new { x = rewardX }, 0f, Ixtarex.Engine.UI.Animation.Easing.Back.EaseOut));
            // The tinted flash, which covers the window's bounds, starts fully opaque and fades
            // over 750 ms after 50 ms; when it ends, the window's own animation begins.
            _animFlashScreen = Tween.To(_flashScreen, 750f, new TweenProperties(new { alpha = 0f }, 50f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut) { OnComplete = OnRemoveFlashScreen });
        }

        private void OnRemoveFlashScreen(object sender)
        {
            // Runs only after the flash has faded, so the window's animation starts once the
            // window is fully visible.
            _rewardWindow.StartAnim();
            _flashScreen.Visible = false;
        }

        protected override void ElementsSetup()
        {
            base.ElementsSetup();

            var viewPort = LocalViewport;

            // Children are drawn in the order they are added, so the blocker ends up at the back
            // and the effect holder at the front.
            _blocker = new Sprite();
            AddChild(_blocker);
            Draw.DrawRectangle(viewPort, 0x000000, _blocker);
            _blocker.Alpha = 0.07f;

            bounds = new Sprite();
            bounds.Graphics.BeginFill(0x000000);
            bounds.Graphics.DrawRect(0, 0, 1660, 980);
            bounds.Graphics.EndFill();
            bounds.Visible = false;
            AddChild(bounds);

            // Spans the full 1660 px of the bounds and is centered, so AlignAssets only has to
            // match the left edges.
            _popupTitle = new TextBase() { Name = "_menuTitle", Width = bounds.Width, FontName = "rajdhani_semibold", Align = TextFormatAlign.Center, Text = "//YOUR REWARDS:", FontSize = 70, TextColor = 0x06FDB5 };

            AddChild(_popupTitle);

            _glow = new BitmapBase() { Img = Assets.specializations.mfx_glow_completion };
            AddChild(_glow);
            // The glow is scaled to 3x before centering, so it spreads well beyond the circle it
            // frames.
            _glow.ScaleX = _glow.ScaleY = 3f;
            _glow.Center();

            _circle = new BitmapBase() { Img = Assets.specializations.mfx_circle_completion };
            AddChild(_circle);
            _circle.Center();

            _checkMark = new BitmapBase() { Img = Assets.specializations.mfx_checkmark_completion };
            AddChild(_checkMark);
            _checkMark.Center();

            _checkMarkFade = new BitmapBase() { Img = Assets.specializations.mfx_checkmark_completion };
            AddChild(_checkMarkFade);
            _checkMarkFade.Center();

            _dualBar = new BitmapBase() { Img = Assets.specializations.mfx_half_circle_completion };
            AddChild(_dualBar);
            _dualBar.Center();

            _dualBarFade = new BitmapBase() { Img = Assets.specializations.mfx_half_circle_completion };
            AddChild(_dualBarFade);
            _dualBarFade.Center();

            _shineCircle = new BitmapBase() { Img = Assets.specializations.mfx_lensflare_Circle_green };
            AddChild(_shineCircle);
            _shineCircle.ScaleX = _shineCircle.ScaleY = 1.9f;
            // Additive blending brightens whatever is under the shine instead of covering it.
            _shineCircle.BlendMode = BlendMode.Add;
            _shineCircle.Center();

            _rewardWindow = new SpecPopupRewardWindow();
            AddChild(_rewardWindow);
            _rewardWindow.Visible = false;

            // The flash is sized from the reward window's anchor bounds, so the window must be
            // created first.
            _flashScreen    = new NineSliceSprite($"Menus/assets/png/{Assets.specializations.background_main}", _rewardWindow.AnchorBounds.Width, _rewardWindow.AnchorBounds.Height);
            AddChild(_flashScreen);
            Colorize.Tint(_flashScreen, 0x3F8494, 1f);
            _flashScreen.Visible = false;

            mc_ModelsHolder                 = new WorldDisplay();
            mc_ModelsHolder.Name            = "mc_vfxHolder";
            // Mouse input is turned off on the effect layer so taps reach the blocker and the
            // button beneath it.
            mc_ModelsHolder.MouseChildren   = false;
            mc_ModelsHolder.MouseEnabled    = false;
            AddChild(mc_ModelsHolder);

            // First layout pass, made once all elements exist; Show repeats it.
            AlignAssets();
        }

        private void OnContinueTap(object sender, TouchEventArgs touchEvent)
        {
            // Stops StartAnimation from starting after the popup has been dismissed during the
            // one-second wait.
            _delayedStart?.Stop();

            Hide();
        }

        protected override void AddBaseEventListeners()
        {
            base.AddBaseEventListeners();

            // Backdrop and button share one handler, so either one closes the popup;
            // RemoveBaseEventListeners must detach exactly the same pair.
            _blocker.TouchTap                   += OnContinueTap;
            _rewardWindow.ContinueButton.TouchTap += OnContinueTap;
        }

        protected override void RemoveBaseEventListeners()
        {
            base.RemoveBaseEventListeners();

            _blocker.TouchTap -= OnContinueTap;
            _rewardWindow.ContinueButton.TouchTap -= OnContinueTap;
        }

        private void AlignAssets()
        {
            var viewPort            = LocalViewport;
            // With a 1920x1080 viewport at the origin, bounds land at (130, 50).
            bounds.X                = viewPort.X + viewPort.Width * 0.5f - bounds.Width * 0.5f;
            bounds.Y                = viewPort.Y + viewPort.Height * 0.5f - bounds.Height * 0.5f;

            _popupTitle.X           = bounds.X + bounds.Width * 0.5f - _popupTitle.Width * 0.5f;
            // Puts the title against the bottom edge of the bounds: with the numbers above, y is
            // 1030 minus the text height.
            _popupTitle.Y           = bounds.Y + bounds.Height - _popupTitle.TextHeight;

            // Every effect graphic is centered on this one viewport point.
            _shineCircle.X          = viewPort.X + viewPort.Width * 0.5f;
            _shineCircle.Y          = viewPort.Y + viewPort.Height * 0.5f;

            _glow.X                 = viewPort.X + viewPort.Width * 0.5f;
            _glow.Y                 = viewPort.Y + viewPort.Height * 0.5f;

            _circle.X               = viewPort.X + viewPort.Width * 0.5f;
            _circle.Y               = viewPort.Y + viewPort.Height * 0.5f;

            _checkMark.X            = viewPort.X + viewPort.Width * 0.5f;
            _checkMark.Y            = viewPort.Y + viewPort.Height * 0.5f;

            _checkMarkFade.X        = viewPort.X + viewPort.Width * 0.5f;
            _checkMarkFade.Y        = viewPort.Y + viewPort.Height * 0.5f;

            _dualBar.X              = viewPort.X + viewPort.Width * 0.5f;
            _dualBar.Y              = viewPort.Y + viewPort.Height * 0.5f;

            _dualBarFade.X          = viewPort.X + viewPort.Width * 0.5f;
            _dualBarFade.Y          = viewPort.Y + viewPort.Height * 0.5f;

            // Flash and window share a top-left corner that centers the window's anchor bounds
            // inside the layout bounds, so the flash covers the window exactly.
            _flashScreen.X          = _rewardWindow.X        = bounds.X + bounds.Width * 0.5f - _rewardWindow.AnchorBounds.Width * 0.5f;
            _flashScreen.Y          = _rewardWindow.Y        = bounds.Y + bounds.Height * 0.5f - _rewardWindow.AnchorBounds.Height * 0.5f;

        }

        private FancyButton CreateOkButton(float width, float height, int fontSize)
        {
            // Both state bitmaps come from the same asset; the selected copy is tinted grey at
            // 0.75.
            BitmapBase assetBase = new BitmapBase(Assets.specializations.btn_green, false, 50, 50);
            assetBase.Name = "Bg";
            assetBase.Width = width;
            assetBase.Height = height;

            BitmapBase assetBaseSelected = new BitmapBase(Assets.specializations.btn_green, false, 50, 50);
            Colorize.Tint(assetBaseSelected, 0x8E9197, 0.75f);
            assetBaseSelected.Width = width;
            assetBaseSelected.Height = height;

            // The plain bitmap is passed in both the first and the last state slot, with the
            // tinted copy between them.
            FancyButton fancyButton = new FancyButton(assetBase.Width, assetBase.Height, assetBase, assetBaseSelected, assetBase);

            TextBase okText = new TextBase() { FontName = "rajdhani_semibold", TextColor = 0x3A3532 };
            okText.Name = "buttonText";
            okText.Align = TextFormatAlign.Center;
            okText.VAlign = TextFormatVAlign.Middle;
            okText.FontSize = fontSize;
            // The label is sized to the button's anchor bounds, so the centered alignment puts the
            // text in the middle of the button.
            okText.Width = fancyButton.AnchorBounds.Width;
            okText.Height = fancyButton.AnchorBounds.Height;
            okText.Text = "//OK";

            fancyButton.AddChild(okText);

            return fancyButton;
        }
    }
}
