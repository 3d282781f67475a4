/*
 * Draws a gas pedal as an up image or a down image and animates a glow behind it. The constructor
 * builds all children at once, so SetIsUp can be called right after construction. Each SetIsUp
 * call stops the glow tween that is running and starts one toward the glow's state for that pedal
 * position.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using UserInterface.Controls;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Menus.Racing.Components
{
    /// <summary>
    /// Holds three stacked bitmaps inside a 323 by 348 bounds area. IsUp records the state that was
    /// last set.
    /// </summary>
    public class PedalAsset : ContainerControl
    {
        private ContainerControl _assetDownContainer;
        private BitmapBase _assetUp;
        private BitmapBase _assetDown;
        private BitmapBase _assetDownGlow;
        /// <summary>
        /// Glow tween that is running, kept so the next state change can stop it first.
        /// </summary>
        private Tween _assetDownGlowAnim;

        public bool IsUp { get; private set; } = true;

        public PedalAsset()
        {
            Init();
        }

        public void SetIsUp(bool isUp)
        {
            IsUp = isUp;

            _assetDown.Visible = !isUp;
            _assetUp.Visible = isUp;

            // Stopping the old tween first keeps two tweens from driving the glow's scale and
            // alpha at the same time.
            _assetDownGlowAnim?.Stop();
            int time = 1000;
            // Releasing shrinks the glow to 0.1 and fades it out. Pressing grows it to full scale
            // and full alpha.
            if (isUp)
                _assetDownGlowAnim = Tween.To(_assetDownGlow, time, new TweenProperties(new { scaleX = 0.1f, scaleY = 0.1f, alpha = 0f }, 100, Easing.Quartic.EaseOut));
            else
                _assetDownGlowAnim = Tween.To(_assetDownGlow, time, new TweenProperties(new { scaleX = 1f, scaleY = 1f, alpha = 1f }, 0, Easing.Quartic.EaseOut));
        }

        private void Init()
        {
            AnchorBounds = new Rectangle(0, 0, 323, 348);

            _assetDownGlow = new BitmapBase();
            _assetDownGlow.Img = "Menus/assets/png/" + Assets.racing.gas_pedal_glow;
            // Added first, so it sits lowest in the child order. It starts at scale 0.2 and
            // hidden.
            AddChild(_assetDownGlow);
            _assetDownGlow.ScaleX = _assetDownGlow.ScaleY = 0.2f;
            _assetDownGlow.Alpha = 0;
            // A centred pivot makes the glow scale around its middle, not its corner.
            _assetDownGlow.NormalizedPivot = new Vector2(0.5f, 0.5f);

            _assetDown = new BitmapBase();
            _assetDown.Img = "Menus/assets/png/" + Assets.racing.gas_pedal2;
            // Centres the bitmap in the bounds. For example, a 200-wide image gets X = 161.5 - 100
            // = 61.5.
            _assetDown.X = AnchorBounds.Width * 0.5f - _assetDown.Width * 0.5f;
            _assetDown.Y = AnchorBounds.Height * 0.5f - _assetDown.Height * 0.5f;
            AddChild(_assetDown);
            _assetDown.Visible = false;

            _assetUp = new BitmapBase();
            _assetUp.Img = "Menus/assets/png/" + Assets.racing.gas_pedal1;
            _assetUp.X = AnchorBounds.Width * 0.5f - _assetUp.Width * 0.5f;
            _assetUp.Y = AnchorBounds.Height * 0.5f - _assetUp.Height * 0.5f;
            AddChild(_assetUp);
        }
    }
}
