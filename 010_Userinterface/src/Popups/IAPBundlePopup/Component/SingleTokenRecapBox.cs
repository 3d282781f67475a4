/*
 * Shows a post-purchase recap: a token icon with its quantity, a thank-you line and a continue
 * button over a looping background effect. The layout is built in Init when the control is added
 * to the stage, so SetContent and StartAnimation only work after that, and SetContent must run
 * before StartAnimation because it sets the icon and creates the shake animation used later.
 * StartAnimation pops the token and text in, then reveals the quantity and button. Tapping
 * continue fades the text and button, shakes and tints the token, ends the background clip and
 * raises AnimationDone. Removal from the stage unloads the effect and stops stored tweens.
 */
using System;
using Game.Components.CRM;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.VFX;
using Ixtarex.VSS;
using UserInterface.Assets;
using UserInterface.Components.Generic;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Color32 = Ixtarex.Engine.Color32;

namespace UserInterface.Popups.IAPBundlePopup.Component
{
    public class SingleTokenRecapBox : ContainerControl
    {
        public delegate void OnAnimationDone();

        /// <summary>
        /// Invoked by AnimEnd at the end of the sequence, about 2157 ms after the continue button's
        /// fade finishes.
        /// </summary>
        public OnAnimationDone AnimationDone;

        private TextBase _textInfo;

        private TextBase _textQuantity;

        private BitmapBase _tokenIco;

        private FancyButton _continueButton;

        public FancyButton ContinueButton => _continueButton;

        private Tween _textInfoAnim;
        private Tween _textQuantityAnim;
        private Tween _tokenIcoAnim;
        private Tween _tokenIcoScaleAnim;
        private Tween _tokenShakeAnim;
        private Tween _delay;
        private Tween _continueButtonAnim;
        private BundleItem      _data;

        /// <summary>
        /// Created in SetContent as a child of the icon, started in StartShake, and stopped in
        /// HideUi once the token is hidden.
        /// </summary>
        private ShakeAnim      _currencyShake;
        private VFX            _vfxBg;
        private WorldDisplay   _vfxBgHolder;
        private VFX            _vfxExplosion;
        private WorldDisplay   _vfxExplosionHolder;

        public SingleTokenRecapBox()
        {
            AddedToStage += Init;
            RemovedFromStage += Destroy;
        }

        /// <summary>
        /// Unloads the background effect and stops every stored tween so no callback runs on a
        /// control that has left the stage. _delay holds only the most recent delayed call.
        /// </summary>
        private void Destroy(object sender, EventArgs e)
        {
            if (_vfxBg != null)
                this.UnloadVFX(ref _vfxBg);
            _vfxBgHolder?.Dispose();
            if (_vfxExplosion != null)
                this.UnloadVFX(ref _vfxExplosion);
            _vfxExplosionHolder?.Dispose();

            _textInfoAnim?.Stop();
            _textQuantityAnim?.Stop();
            _tokenIcoAnim?.Stop();
            _continueButtonAnim?.Stop();
            _delay?.Stop();
            _tokenIcoScaleAnim?.Stop();
            _tokenShakeAnim?.Stop();
        }

        public void SetContent(BundleItem data)
        {
            _tokenIco.Img = data.Token.ProductionWheelIcon;
            _tokenIco.Height = 204;
            // Setting Height fixes the vertical scale. Copying it to ScaleX keeps the icon's
            // aspect ratio whatever the source image size.
            _tokenIco.ScaleX = _tokenIco.ScaleY;
            _tokenIco.X = AnchorBounds.Width * 0.5f - _tokenIco.Width * 0.5f;
            _tokenIco.Y = AnchorBounds.Height * 0.5f - _tokenIco.Height * 0.5f;
            // Built here rather than in Init because it needs the sized icon as its target.
            _currencyShake = new ShakeAnim(_tokenIco, 5f, 5f, 1, ShakeAnim.ShakeType.XY);
            _tokenIco.AddChild(_currencyShake);

            _textQuantity.Text = "X " + TextUtilities.FormatNumber(data.Quantity);
            // Bottom of the quantity text lines up with the bottom of the icon. X starts at the
            // icon's right edge, so with a 204-wide icon it is 400 + 102 = 502.
            _textQuantity.Y = _tokenIco.Y + _tokenIco.Height - _textQuantity.Height;
            _textQuantity.X = AnchorBounds.Width * 0.5f + _tokenIco.Width * 0.5f;
        }

        public void StartAnimation()
        {
            _textQuantity.Alpha = 0;
            _continueButton.Alpha = 0;
            _textInfo.ScaleY = _textInfo.ScaleX = 0.2f;
            // The icon starts four times larger and invisible, then shrinks back. For example, a
            // scale of 0.5 starts at 2.0 and returns to 0.5.
            float tokenOrgScale = _tokenIco.ScaleX;
            _tokenIco.ScaleY = _tokenIco.ScaleX = tokenOrgScale * 4;
            _tokenIco.Alpha = 0;

            _textInfo.ScaleY = _textInfo.ScaleX = 0.5f;
            // Back easing overshoots before settling. Its completion reveals the continue button.
            // The quantity appears at 700 ms, just before this 750 ms tween ends.
            _tokenIcoAnim = Tween.To(_tokenIco, 750, new TweenProperties(new {Alpha = 1f, ScaleX = tokenOrgScale, ScaleY = tokenOrgScale}, 0f, Back.EaseOut){OnComplete = OnTokenBounceComplete});
            _textInfoAnim = Tween.To(_textInfo, 750, new TweenProperties(new {ScaleX = 1f, ScaleY = 1f}, 0f, Bounce.EaseOut));
            _textQuantityAnim = Tween.DelayedCall(700, OnShowQuantity);

            InitVfxBg();
            // After 333 ms the background leaves its "begin" clip for "idle". Because Loop is on,
            // idle then repeats until Explosion.
            Tween.DelayedCall(333, OnChangeBgToIdle);
        }

        private void OnChangeBgToIdle(object sender)
        {
            if (_vfxBg != null)
                _vfxBg.AnimatorComponent.CurrentClipName = "idle";
        }

        private void OnTokenBounceComplete(object sender)
        {
            _continueButton.Alpha = 1;
            float continueButtonOrgScale = _continueButton.ScaleX;
            // The button appears slightly smaller and bounces back. For example, a scale of 1.0
            // drops to 0.7 and returns to 1.0 over 750 ms.
            _continueButton.ScaleX = _continueButton.ScaleY = continueButtonOrgScale - 0.3f;
            _continueButtonAnim = Tween.To(_continueButton, 750, new TweenProperties(new {ScaleX = continueButtonOrgScale, ScaleY = continueButtonOrgScale}, 0f, Bounce.EaseOut));
        }

        private void OnShowQuantity(object sender)
        {
            _textQuantity.Alpha = 1;
        }

        private void InitVfxBg()
        {
            _vfxBg = this.LoadVFX("3d/VFX/ui/ui_bg_single_token_recap.tx", VFXManager.ReleaseMode.LIFETIME_VISIBLE);
            _vfxBg.AnimatorComponent.Time = 0;
            _vfxBg.AnimatorComponent.TimeScale = 1f;
            _vfxBg.AnimatorComponent.CurrentClipName = "begin";
            // The effect is centred on the 800x600 box, not on the icon.
            _vfxBg.ScaleX = _vfxBg.ScaleY = 1.5f;
            _vfxBg.X = AnchorBounds.Width * 0.5f;
            _vfxBg.Y = AnchorBounds.Height * 0.5f;
            _vfxBg.Loop = true;
            _vfxBgHolder.AddChild(_vfxBg);
        }

        private void OnAnimPart2(object sender, TouchEventArgs touchEvent)
        {
            // Input is disabled at once, so a second tap during the fade cannot start the sequence
            // again. The handler itself is removed later in StartShake.
            _continueButton.MouseChildren = _continueButton.MouseEnabled = false;
            _textInfoAnim = Tween.To(_textInfo, 750, new TweenProperties(new {Alpha = 0f}, 0f, Quartic.EaseOut){OnComplete = StartShake});
            _continueButtonAnim = Tween.To(_continueButton, 750, new TweenProperties(new {Alpha = 0f}, 0f, Quartic.EaseOut));
        }

        private void StartShake(object sender)
        {
            Stage.World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction("play_sfx_ui_iap_shake");
            _continueButton.TouchTap -= OnAnimPart2;

            _currencyShake.StartAnimation();
            // Every timing below comes from this 2207 ms total.
            int time = 2207;
            float tokenOrgScale = _tokenIco.ScaleX;

            // A 2096.65 ms delay and a 110.35 ms duration make the icon squash only at the very
            // end. Height shrinks by 0.3 and width by 0.2.
            _tokenIcoScaleAnim = Tween.To(_tokenIco, time - time * 0.95f, new TweenProperties(new {ScaleX = tokenOrgScale - 0.2f, ScaleY = tokenOrgScale - 0.3f}, time * 0.95f, Quartic.EaseOut));
            // The tint to white runs 2157 ms and then hides the icon and quantity.
            _tokenIcoAnim = Tween.To(_tokenIco, time - 50, new TweenProperties(new {Color = new {Tint = Color32.White, TintAmount = 0.85f}}, 0f, Back.EaseOut){OnComplete = HideUi});
            // Shake amplitude grows from its starting 5 to 10 over the full 2207 ms, so the
            // shaking intensifies.
            _tokenShakeAnim = Tween.To(_currencyShake, time, new TweenProperties(new {XVariation = 10, YVariation = 10}, 0f, Quartic.EaseOut));
            // Fires at 2007 ms, 200 ms before the total ends.
            _delay = Tween.DelayedCall(time - 200, Explosion);
        }

        private void Explosion(object sender)
        {
            if (_vfxBg != null)
            {
                // Turning Loop off lets the "end" clip play once instead of repeating.
                _vfxBg.Loop = false;
                _vfxBg.AnimatorComponent.CurrentClipName = "end";
            }
            // Lands at 2157 ms, the same moment the tint completes and HideUi runs.
            _delay = Tween.DelayedCall(150, AnimEnd);
        }

        private void HideUi(object sender)
        {
            _tokenIco.Visible = false;
            _currencyShake.StopAnimation();
            _textQuantity.Visible = false;
        }

        private void AnimEnd(object sender)
        {
            AnimationDone?.Invoke();
        }

        private void Init(object sender, EventArgs e)
        {
            // Fixed 800x600 bounds. All centring in this class is computed from these.
            AnchorBounds = new Rectangle(0f, 0f, 800f, 600f);

            _vfxBgHolder = new WorldDisplay
            {
                Name = "_vfxBgHolder",
                MouseChildren = false,
                MouseEnabled = false
            };
            // Children are added in drawing order: background effect first, then icon, explosion
            // holder, text and button on top.
            AddChild(_vfxBgHolder);

            _tokenIco = new BitmapBase
            {
                NormalizedPivot = new Ixtarex.Engine.Vector2(0.5f, 0.5f)
            };
            AddChild(_tokenIco);

            _vfxExplosionHolder = new WorldDisplay
            {
                Name = "_vfxExplosionHolder",
                MouseChildren = false,
                MouseEnabled = false
            };
            AddChild(_vfxExplosionHolder);

            _textInfo = new TextBase
            {
                NormalizedPivot = new Ixtarex.Engine.Vector2(0.5f, 0.5f),
                Name = "_textInfo",
                FontSize = 56,
                Width = AnchorBounds.Width,
                Height = 60,
                AntiSpillType = AntiSpillType.None,
                FontName = "rajdhani_semibold",
                TextColor = 0x74b3d4,
                Align = TextFormatAlign.CENTER,
                VAlign = TextFormatVAlign.MIDDLE,
                MouseEnabled = false,
                Multiline = false,
                Text = "menu.THANKS_FOR_PURCHASE".LocString()
            };
            AddChild(_textInfo);

            // The text is as wide as the box, so X works out to 400 - 400 = 0.
            _textInfo.X = AnchorBounds.Width * 0.5f - _textInfo.Width * 0.5f;

            _textQuantity = new TextBase
            {
                Name = "_textQuantity",
                FontSize = 72,
                Width = AnchorBounds.Width,
                Height = 80,
                AntiSpillType = AntiSpillType.None,
                FontName = "rajdhani_semibold",
                TextColor = 0xb8f3ff,
                Filters = TextColors.LightBlueShadow,
                Align = TextFormatAlign.LEFT,
                VAlign = TextFormatVAlign.MIDDLE,
                MouseEnabled = false,
                Multiline = false
            };
            AddChild(_textQuantity);

            _continueButton = MenuUtils.CreateCustomNineSliceButton(592, 72, "Menus/assets/png/" + common.btn_generique, new Borders(0f, 26f, 0f, 26f),
                "menu.CONTINUE".LocString(),
                "rajdhani_semibold",
                40,
                0x3a3532,
                TextFormatAlign.CENTER);
            AddChild(_continueButton);
            _continueButton.NormalizedPivot = new Ixtarex.Engine.Vector2(0.5f, 0.5f);
            // Centres the button horizontally and puts it at the bottom. With 592x72 bounds this
            // gives X = 400 - 296 = 104 and Y = 600 - 72 = 528.
            _continueButton.X = AnchorBounds.Width * 0.5f - _continueButton.AnchorBounds.Width * 0.5f;
            _continueButton.Y = AnchorBounds.Height - _continueButton.AnchorBounds.Height;
            // Tapping continue starts the second half of the sequence in OnAnimPart2.
            _continueButton.TouchTap += OnAnimPart2;
        }
    }
}
