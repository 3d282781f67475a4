/*
 * Draws a horizontal gradient strip with a slider over it, so the user can pick one HSL component:
 * hue, saturation or lightness, fixed at construction. The other two components are held in
 * fields. The Hue, Saturation and Lightness properties read and write the slider for the chosen
 * component and the fields for the rest, so Color combines the slider value with the stored
 * values. Each slider change reports that combined color through onColorChanged. For a saturation
 * picker, UpdateGradient redraws the strip after Hue has been changed.
 */
using Game.Components.Util;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Widgets;

namespace UserInterface.Menus.CarCenter.Customization.Components
{
    class HorizontalColorPicker : Ixtarex.Engine.UI.Controls.Control
    {
        public delegate void OnColorChanged(Color32 color);
        public OnColorChanged onColorChanged;

        private int _hue;
        private int _saturation;
        private int _lightness;
        /// <summary>
        /// Hue at the last gradient draw. The -1 start lets the constructor's first draw run, and
        /// later calls skip drawing while Hue is unchanged.
        /// </summary>
        private int _previousHueGradientDraw = -1;
        private Sprite _gradient;
        private Slider _slider;
        private Type _type = Type.Color;
        

        public enum Type
        {
            Color,
            Saturation,
            Lightness
        }

        public Color32 Color {
            get { return ColorUtils.GetColorFromHSL(Hue, Saturation, Lightness); }
            set {
                Vector3 hsl = ColorUtils.GetHSLFromColor(value);
                Hue = (int)GameMath.Round(hsl.X);
                // A rounded saturation or lightness of 0 is stored as 5, the minimum of the
                // non-hue slider range.
                Saturation = GameMath.Round(hsl.Y) == 0 ? 5 : (int)GameMath.Round(hsl.Y);
                Lightness = GameMath.Round(hsl.Z) == 0 ? 5 : (int)GameMath.Round(hsl.Z);
            }
        }

        public int Hue {
            // The slider value is a float, so it is rounded to the nearest whole degree or step
            // when read.
            get { return _type == Type.Color ? (int)System.Math.Round(_slider.value) : _hue; }
            set { if (_type == Type.Color) _slider.value = value; else _hue = value; }
        }
        public int Saturation {
            get { return _type == Type.Saturation ? (int)System.Math.Round(_slider.value) : _saturation; }
            set { if (_type == Type.Saturation) _slider.value = value; else _saturation = value; }
        }

        public int Lightness
        {
            get { return _type == Type.Lightness ? (int)System.Math.Round(_slider.value) : _lightness; }
            set { if (_type == Type.Lightness) _slider.value = value; else _lightness = value; }
        }

        public HorizontalColorPicker(float width, float height, Type type = Type.Color, float sliderHeight = 80)
        {
            Name = "HorizontalColorPicker";
            AnchorBounds = new Rectangle(0f, 0f, width, height);

            _type = type;

            Ixtarex.Engine.UI.Controls.ContainerControl container = new Ixtarex.Engine.UI.Controls.ContainerControl();
            container.AnchorBounds = new Rectangle(0f, 0f, width, height);
            AddChild(container);

            _gradient = new Sprite();
            container.AddChild(_gradient);

            // Hue sliders span 0 to 360; saturation and lightness sliders span 5 to 95.
            int minValue = _type == Type.Color ? 0 : 5;
            int maxValue = _type == Type.Color ? 360 : 95;
            // The knob is 92 wide and 80 taller than the slider track, so it sticks out above and
            // below the strip.
            _slider = new Slider(width, sliderHeight, minValue, maxValue, true, null, null, CreateKnob(92f, sliderHeight + 80), 0f);
            _slider.Name = "HorizontalColorPickerSlider";
            _slider.onValueChanged += Update;
            container.AddChild(_slider);

            DrawGradient();
        }

        public void UpdateGradient() {
            if (_type == Type.Saturation) DrawGradient();
        }

        private void DrawGradient() {
            if (_previousHueGradientDraw == Hue) return;

            _gradient.Graphics.Clear();

            int steps = _type == Type.Color ? 360 : 100;
            // The strip is split into 360 bars for hue or 100 otherwise. For example, a 720-wide
            // hue picker gets 2-wide bars, and bar i starts at x = i*2.
            float barLength = AnchorBounds.Width/steps;
            for (int i = 0; i < steps; i++) {
                float x = i/(float) steps*AnchorBounds.Width;
                // Hue bars show the pure hue at angle i. Saturation bars use the current Hue at
                // lightness 50. Lightness bars use hue 0 at saturation 5, giving a nearly grey
                // ramp.
                Color32 color =
                    _type == Type.Color ? ColorUtils.GetHueFromAngle(i) : 
                    _type == Type.Saturation ? ColorUtils.GetColorFromHSL(Hue, i, 50) : 
                    ColorUtils.GetColorFromHSL(0, 5, i);
                _gradient.Graphics.BeginFill(color);
                // Bar height follows the slider track, not the picker's own height.
                _gradient.Graphics.DrawRect(new Rectangle(x, 0, barLength, _slider.AnchorBounds.Height));
                _gradient.Graphics.EndFill();
            }
            _previousHueGradientDraw = Hue;
        }

        private void Update(float value) {
            // The slider value passed in is ignored, because Color reads it again through the
            // matching component property.
            onColorChanged?.Invoke(Color);
        }

        private Ixtarex.Engine.UI.Controls.ContainerControl CreateKnob(float width, float height) {
            Ixtarex.Engine.UI.Controls.ContainerControl control = new Ixtarex.Engine.UI.Controls.ContainerControl();
            control.AnchorBounds = new Rectangle(0f, 0f, width, height);

            string path = "Menus/assets/png/" + Assets.car_customization.color_btn;
            NineSliceSprite background = new NineSliceSprite(path, width, height, 0, 0, 0, 0);
            control.AddChild(background);

            // Turning off MouseChildren makes the knob container take pointer events as a whole
            // instead of its background sprite.
            control.MouseChildren = false;
            control.Name = "HorizontalColorPickerSliderButton";

            return control;
        }
    }
}
