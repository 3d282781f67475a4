/*
 * Edits a color with three sliders: hue from 0 to 360, and saturation and lightness from 0 to 100
 * each. Each slider is drawn over a strip showing how the color changes along it. The sliders hold
 * all the state: the hue, saturation and lightness properties round the slider values, and color
 * is computed from them on each read. When a slider moves, the strips that depend on it are
 * redrawn and onColorChanged receives the combined color.
 */
using System;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using Game;
using Game.Components.Util;
using UserInterface.Assets;
using UserInterface.Utilities;

namespace UserInterface.Widgets
{
    public class HSLColorPicker : Control, IFastAccess
    {
        public delegate void OnColorChanged(Color32 color);

        public OnColorChanged onColorChanged;
        public Color32 color
        {
            get => ColorUtils.GetColorFromHSL(hue, saturation, lightness);
            set
            {
                // The HSL parts come back as floats and are rounded before being written to the
                // sliders, so a color read back may differ slightly from the one set.
                var hsl = ColorUtils.GetHSLFromColor(value);
                hue = (int) GameMath.Round(hsl.X);
                saturation = (int) GameMath.Round(hsl.Y);
                lightness = (int) GameMath.Round(hsl.Z);
            }
        }
        public int hue
        {
            get => (int)Math.Round(_hueSlider.value);
            set => _hueSlider.value = value;
        }
        public int saturation
        {
            get => (int)Math.Round(_saturationSlider.value);
            set => _saturationSlider.value = value;
        }
        public int lightness
        {
            get => (int)Math.Round(_lightnessSlider.value);
            set => _lightnessSlider.value = value;
        }

        private Sprite _hueGradient;
        private Slider _hueSlider;

        private Sprite _saturationGradient;
        private Slider _saturationSlider;

        private Sprite _lightnessGradient;
        private Slider _lightnessSlider;

        public HSLColorPicker(float width, float height, float sliderHeight = 80)
        {
            AnchorBounds = new Rectangle(0, 0, width, height);

            var visualsContainer = new ContainerControl();
            visualsContainer.AnchorBounds = new Rectangle(0, 0, width, height);
            AddChild(visualsContainer);

            // The leftover height is split into the two gaps between the three sliders. Height 300
            // with sliderHeight 80 gives spacing 30, which puts the sliders at Y 0, 110 and 220.
            var spacing = (height - sliderHeight * 3) / 2;

            _hueGradient = new Sprite();
            // Each gradient is added just before its slider, so the slider is drawn over it. Each
            // gradient also takes its slider's Y so the two line up.
            visualsContainer.AddChild(_hueGradient);

            _hueSlider = new Slider(width, sliderHeight, 0, 360, true, null, null, CreateKnob(50, sliderHeight + 20));
            _hueSlider.onValueChanged += UpdateHue;
            visualsContainer.AddChild(_hueSlider);

            _saturationGradient = new Sprite();
            visualsContainer.AddChild(_saturationGradient);

            _saturationSlider = new Slider(width, sliderHeight, 0, 100, true, null, null, CreateKnob(50, sliderHeight + 20));
            _saturationSlider.Y = _hueSlider.Y + sliderHeight + spacing;
            _saturationSlider.onValueChanged += UpdateSaturation;
            visualsContainer.AddChild(_saturationSlider);
            _saturationGradient.Y = _saturationSlider.Y;

            _lightnessGradient = new Sprite();
            visualsContainer.AddChild(_lightnessGradient);

            _lightnessSlider = new Slider(width, sliderHeight, 0, 100, true, null, null, CreateKnob(50, sliderHeight + 20));
            _lightnessSlider.Y = _saturationSlider.Y + sliderHeight + spacing;
            _lightnessSlider.onValueChanged += UpdateLightness;
            visualsContainer.AddChild(_lightnessSlider);
            _lightnessGradient.Y = _lightnessSlider.Y;

            // The gradients are drawn last because the saturation and lightness strips read all
            // three slider values.
            DrawHueGradient();
            DrawSaturationGradient();
            DrawLightnessGradient();
        }

        private void UpdateHue(float value)
        {
            // Both other strips depend on hue, so both are redrawn. The hue strip depends on
            // neither of the other two and is drawn only once.
            DrawSaturationGradient();
            DrawLightnessGradient();
            onColorChanged?.Invoke(color);
        }

        private void UpdateSaturation(float value)
        {
            // Each strip sweeps its own channel across the width with the other two fixed. So a
            // saturation change redraws only the lightness strip, and a lightness change only the
            // saturation strip.
            DrawLightnessGradient();
            onColorChanged?.Invoke(color);
        }

        private void UpdateLightness(float value)
        {
            DrawSaturationGradient();
            onColorChanged?.Invoke(color);
        }

        private ContainerControl CreateKnob(float width, float height)
        {
            var root = new ContainerControl();
            root.AnchorBounds = new Rectangle(0, 0, width, height);

            var nineSlice = new NineSliceSprite("Menus/assets/png/" + common.panel_bg, width, height);
            root.AddChild(nineSlice);

            return root;
        }

        private void DrawHueGradient()
        {
            _hueGradient.Graphics.Clear();
            // One rectangle per degree, each width/360 wide. For a width of 720 each rectangle is
            // 2 wide and degree 90 starts at x 180.
            float pixelSize = AnchorBounds.Width / 360f;
            for (int i = 0; i < 360; i++)
            {
                float x = (float) i / 360 * AnchorBounds.Width;
                var color = ColorUtils.GetHueFromAngle(i);
                _hueGradient.Graphics.BeginFill(color);
                _hueGradient.Graphics.DrawRect(new Rectangle(x, 0, pixelSize, _hueSlider.AnchorBounds.Height));
                _hueGradient.Graphics.EndFill();
            }
        }

        private void DrawSaturationGradient()
        {
            _saturationGradient.Graphics.Clear();
            float pixelSize = AnchorBounds.Width / 100f;
            // The strips cover values 0 to 99 only. The last one starts at 99% of the width and
            // reaches the right edge.
            for (int i = 0; i < 100; i++)
            {
                float x = (float) i / 100 * AnchorBounds.Width;
                var color = ColorUtils.GetColorFromHSL(hue, i, lightness);
                _saturationGradient.Graphics.BeginFill(color);
                _saturationGradient.Graphics.DrawRect(new Rectangle(x, 0, pixelSize, _saturationSlider.AnchorBounds.Height));
                _saturationGradient.Graphics.EndFill();
            }
        }

        private void DrawLightnessGradient()
        {
            _lightnessGradient.Graphics.Clear();
            float pixelSize = AnchorBounds.Width / 100f;
            for (int i = 0; i < 100; i++)
            {
                float x = (float) i / 100 * AnchorBounds.Width;
                var color = ColorUtils.GetColorFromHSL(hue, saturation, i);
                _lightnessGradient.Graphics.BeginFill(color);
                _lightnessGradient.Graphics.DrawRect(new Rectangle(x, 0, pixelSize, _lightnessSlider.AnchorBounds.Height));
                _lightnessGradient.Graphics.EndFill();
            }
        }
    }
}
