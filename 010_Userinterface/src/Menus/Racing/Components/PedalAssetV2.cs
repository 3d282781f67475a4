/*
 * Draws a pedal over a background, with a fixed pulse ring and a second copy of that ring that can
 * pulse. Pressing grows and dims the background, shrinks the pedal and starts a looping pulse.
 * Releasing eases both back to scale 1 and hides the pulse. The children exist only after the
 * AddedToStage handler has run, so SetIsUp needs the control to be on stage first. Each call stops
 * all three stored tweens before starting new ones.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using System;
using UserInterface.Controls;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Menus.Racing.Components
{
    public class PedalAssetV2 : ContainerControl
    {
        private BitmapBase _assetBg;
        private BitmapBase _assetPedal;
        private BitmapBase _assetPulse;
        private BitmapBase _assetPulseAnimated;
        private Tween _animBg;
        private Tween _animPedal;
        private Tween _animPulse;

        public bool IsUp { get; private set; } = true;

        public PedalAssetV2()
        {
            // Child creation waits until the control is on stage. Until then the bitmap fields are
            // null.
            AddedToStage += Init;
        }

        public void SetIsUp(bool isUp)
        {
            IsUp = isUp;
            int time = 1000;

            // The pulse tween loops, so stopping it here is the only way a state change ends the
            // pulse.
            _animBg?.Stop();
            _animPedal?.Stop();
            _animPulse?.Stop();

            // Both branches start with the pulse hidden and transparent. Only the pressed branch
            // restarts it.
            _assetPulseAnimated.Visible = false;
            _assetPulseAnimated.Alpha = 0;

            if (isUp)
            {
                // Releasing returns the background to scale 1 and alpha 1, and the pedal to scale
                // 1.
                _animBg = Tween.To(_assetBg, time, new TweenProperties(new { scaleX = 1f, scaleY = 1f, alpha = 1f }, 0, Easing.Quartic.EaseOut));

                _animPedal = Tween.To(_assetPedal, time, new TweenProperties(new { scaleX = 1f, scaleY = 1f }, 0, Easing.Quartic.EaseOut));
            }
            else
            {
                // Pressing grows the background to 1.24 at half alpha and shrinks the pedal to
                // 0.9.
                _animBg = Tween.To(_assetBg, time, new TweenProperties(new { scaleX = 1.24f, scaleY = 1.24f, alpha = 0.5f }, 50, Easing.Quartic.EaseOut));

                _animPedal = Tween.To(_assetPedal, time, new TweenProperties(new { scaleX = 0.9f, scaleY = 0.9f }, 50, Easing.Quartic.EaseOut));

                OnStartPulse();
            }
        }

        private void OnStartPulse(object sender = null)
        {
            int time = 1800;

            // Each pulse restarts from 0.01 scale at alpha 0.8. It grows to 0.95 at full alpha,
            // then loops from that start.
            _assetPulseAnimated.Visible = true;
            _assetPulseAnimated.Alpha = 0.8f;
            _assetPulseAnimated.ScaleX = _assetPulseAnimated.ScaleY = 0.01f;
            _animPulse = Tween.To(_assetPulseAnimated, time, new TweenProperties(new { scaleX = 0.95f, scaleY = 0.95f, alpha = 1f }, 75, Easing.Linear.EaseNone));
            _animPulse.Loop = true;
        }

        private void Init(object sender, EventArgs e)
        {
            // Each child is centred in a 280 by 280 box. For example, a 100-wide bitmap gets X =
            // 140 - 50 = 90.
            AnchorBounds = new Rectangle(0, 0, 280, 280);

            _assetBg = new BitmapBase();
            _assetBg.Img = "Menus/assets/png/" + Assets.racing.background_pedal;
            AddChild(_assetBg);
            _assetBg.X = AnchorBounds.Width * 0.5f - _assetBg.Width * 0.5f;
            _assetBg.Y = AnchorBounds.Height * 0.5f - _assetBg.Height * 0.5f;
            // A centred pivot makes the scale tweens in SetIsUp grow and shrink around the middle.
            _assetBg.NormalizedPivot = new Vector2(0.5f, 0.5f);

            _assetPedal = new BitmapBase();
            _assetPedal.Img = "Menus/assets/png/" + Assets.racing.gas_pedalA;
            AddChild(_assetPedal);
            _assetPedal.X = AnchorBounds.Width * 0.5f - _assetPedal.Width * 0.5f;
            _assetPedal.Y = AnchorBounds.Height * 0.5f - _assetPedal.Height * 0.5f;
            _assetPedal.NormalizedPivot = new Vector2(0.5f, 0.5f);

            _assetPulse = new BitmapBase();
            _assetPulse.Img = "Menus/assets/png/" + Assets.racing.pulse_pedal;
            AddChild(_assetPulse);
            _assetPulse.X = AnchorBounds.Width * 0.5f - _assetPulse.Width * 0.5f;
            // This ring has no pivot set and no tween, so it stays as a fixed ring under the
            // animated copy.
            _assetPulse.Y = AnchorBounds.Height * 0.5f - _assetPulse.Height * 0.5f;

            _assetPulseAnimated = new BitmapBase();
            _assetPulseAnimated.Img = "Menus/assets/png/" + Assets.racing.pulse_pedal;
            // Uses the same image as the fixed ring. Only this copy is scaled, and it starts
            // hidden.
            AddChild(_assetPulseAnimated);
            _assetPulseAnimated.X = AnchorBounds.Width * 0.5f - _assetPulseAnimated.Width * 0.5f;
            _assetPulseAnimated.Y = AnchorBounds.Height * 0.5f - _assetPulseAnimated.Height * 0.5f;
            _assetPulseAnimated.NormalizedPivot = new Vector2(0.5f, 0.5f);

            _assetPulseAnimated.Visible = false;
        }
    }
}
