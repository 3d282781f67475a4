/*
 * Lets the user pick a color as hue, saturation and lightness. A circular picker over a
 * color-wheel image sets hue from its angle and saturation from its distance, and a slider below
 * it sets lightness. The three values are not stored separately: the int properties read and write
 * the two child controls, rounding to whole numbers, and color converts through ColorUtils. Moving
 * the circular picker redraws the lightness strip behind the slider and raises onColorChanged.
 * Moving the slider only raises onColorChanged.
 */
using Game.Components.Util;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using System;
using UserInterface.Controls;

namespace UserInterface.Widgets
{
    public class HSLCircularColorPicker : Control
    {
        public delegate void OnColorChanged(Color32 color);

        public OnColorChanged onColorChanged;

        private CircularPicker _hueSaturationPicker;

        private Sprite _lightnessGradient;

        private Slider _lightnessSlider;

        public Color32 color
        {
            get
            {
                // The color is rebuilt from the rounded values each time, so reading it back after
                // setting it can differ slightly from the value that was set.
                return ColorUtils.GetColorFromHSL(hue, saturation, lightness);
            }
            set
            {
                // The rounded X, Y and Z are used as hue in degrees, saturation and lightness,
                // matching the getters.
                Vector3 hsl = ColorUtils.GetHSLFromColor(value);
                hue = (int)GameMath.Round(hsl.X);
                saturation = (int)GameMath.Round(hsl.Y);
                lightness = (int)GameMath.Round(hsl.Z);
            }
        }

        public int hue
        {
            get
            {
                return (int)Math.Round(_hueSaturationPicker.angle.Degrees);
            }
            set
            {
                _hueSaturationPicker.angle = Angle.FromDegrees(value);
            }
        }

        public int saturation
        {
            get
            {
                return (int)Math.Round(_hueSaturationPicker.distance);
            }
            set
            {
                // The picker is built with a 0 to 100 distance range, so saturation is taken on
                // that scale.
                _hueSaturationPicker.distance = value;
            }
        }

        public int lightness
        {
            get
            {
                return (int)Math.Round(_lightnessSlider.value);
            }
            set
            {
                _lightnessSlider.value = value;
            }
        }

        public HSLCircularColorPicker(float width, float height, int minLightness = 0, int maxLightness = 100, float sliderHeight = 40.0f)
        {
            AnchorBounds = new Rectangle(0.0f, 0.0f, width, height);
            ContainerControl container = new ContainerControl();
            container.AnchorBounds = new Rectangle(0.0f, 0.0f, width, height);
            AddChild(container);

            // Example: with a height of 300 and the default slider height of 40, the wheel is 240
            // square, centered across the width, and leaves a 20-unit gap above the slider at Y
            // 260.
            float circularSpriteWidth = height - sliderHeight - 20.0f;
            BitmapBase circularSprite = new BitmapBase(UserInterface.Assets.common.color_wheel, false, 50.0f, 50.0f);
            circularSprite.Width = circularSprite.Height = circularSpriteWidth;
            circularSprite.X = (width - circularSpriteWidth) / 2.0f;
            container.AddChild(circularSprite);

            _hueSaturationPicker = new CircularPicker(circularSpriteWidth, 0.0f, 100.0f, true, CreateKnob(50.0f, 50.0f));
            _hueSaturationPicker.X = (width - circularSpriteWidth) / 2.0f;
            _hueSaturationPicker.onValueChanged += UpdateHueSaturation;
            container.AddChild(_hueSaturationPicker);

            _lightnessGradient = new Sprite();
            container.AddChild(_lightnessGradient);
            // The knob is 20 units taller than the slider track, so it sticks out past the track.
            _lightnessSlider = new Slider(width, sliderHeight, minLightness, maxLightness, true, null, null, CreateKnob(50.0f, sliderHeight + 20.0f), 0.0f);
            _lightnessSlider.Y = height - sliderHeight;
            _lightnessSlider.onValueChanged += UpdateLightness;
            container.AddChild(_lightnessSlider);

            // The gradient is added before the slider, so the slider draws on top of it. It shares
            // the slider's Y so the strip sits behind the track.
            _lightnessGradient.Y = _lightnessSlider.Y;
            // This is drawn last because it reads the picker's hue and saturation and the slider's
            // height, which exist only after both controls are built.
            DrawLightnessGradient();
        }

        private void UpdateHueSaturation(Angle angle, float distance)
        {
            // The strip depends on hue and saturation only, so a change in lightness does not
            // redraw it.
            DrawLightnessGradient();
            onColorChanged?.Invoke(color);
        }

        private void UpdateLightness(float value)
        {
            onColorChanged?.Invoke(color);
        }

        private ContainerControl CreateKnob(float width, float height)
        {
            ContainerControl knob = new ContainerControl();
            knob.AnchorBounds = new Rectangle(0.0f, 0.0f, width, height);
            Ixtarex.Engine.UI.Sprites.NineSliceSprite knobSprite = new Ixtarex.Engine.UI.Sprites.NineSliceSprite("Menus/assets/png/" + Assets.common.panel_bg, width, height, 0.0f, 0.0f, 0.0f, 0.0f);
            knob.AddChild(knobSprite);
            return knob;
        }

        private void DrawLightnessGradient()
        {
            // Clearing first keeps each redraw from stacking new fills on top of the old ones.
            _lightnessGradient.Graphics.Clear();
            float rectWidth = AnchorBounds.Width / 100.0f;
            // The strip always has 100 bands across the full width, for lightness 0 to 99,
            // whatever minLightness and maxLightness the slider was given. With a width of 400,
            // band i starts at 4 * i and is 4 wide.
            for (int i = 0; i < 100; i++)
            {
                float startX = (float)i / 100.0f * AnchorBounds.Width;
                Color32 color = ColorUtils.GetColorFromHSL(hue, saturation, i);
                _lightnessGradient.Graphics.BeginFill(color);
                _lightnessGradient.Graphics.DrawRect(new Rectangle(startX, 0.0f, rectWidth, _lightnessSlider.AnchorBounds.Height));
                _lightnessGradient.Graphics.EndFill();
            }
        }
    }
}
