/*
 * Draws a range bar from a background sprite, an optional glow sprite and a fill sprite whose
 * width follows a value clamped between minValue and maxValue. Each setter of value, minValue or
 * maxValue clamps the stored value and calls UpdateVisuals, which resizes the fill, and the glow
 * if present, from AnchorBounds. Children are added as background, then glow, then fill, so the
 * glow is layered beneath the fill.
 */
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Utilities;

namespace UserInterface.Widgets
{
    class ProgressBar : Control
    {
        private NineSliceSprite _bg;
        private NineSliceSprite _fill;
        private NineSliceSprite _glow;
        private float _value;
        private float _minValue;
        private float _maxValue;
        private float _fillMargins;
        private float _glowAmount;

        public float value
        {
            get { return _value; }
            set
            {
                // Out-of-range input is clamped rather than rejected, so the getter may return a
                // different number than was set.
                _value = (float)Ixtarex.Engine.GameMath.Clamp(value, _minValue, _maxValue);
                UpdateVisuals();
            }
        }
        public float minValue 
        { 
            get { return _minValue; }
            set
            {
                _minValue = value;
                // Changing a bound re-clamps the current value so it stays inside the new range.
                _value = (float)Ixtarex.Engine.GameMath.Clamp(_value, _minValue, _maxValue);
                UpdateVisuals();
            }
        }
        public float maxValue 
        {
            get { return _maxValue; }
            set
            {
                _maxValue = value;
                _value = (float)Ixtarex.Engine.GameMath.Clamp(_value, _minValue, _maxValue);
                UpdateVisuals();
            }
        }
        public NineSliceSprite bg { get { return _bg;  } }
        public NineSliceSprite fill { get { return _fill; } }
        public NineSliceSprite glow { get { return _glow; } }

        public ProgressBar(float width, float height, float minValue, float maxValue, string bgImg, string fillImg, string glowImg = null, float fillMargins = 0, float glowAmount = 8)
        {            
            _fillMargins = fillMargins;
            _glowAmount = glowAmount;
            _minValue = minValue;
            _maxValue = maxValue;
            AnchorBounds = new Rectangle(0, 0, width, height);
            _bg = new NineSliceSprite(bgImg, width, height);
            AddChild(_bg);
            if (glowImg != null)
            {
                // Width starts at zero and is set by UpdateVisuals; the height is the fill's
                // height plus glowAmount above and below.
                _glow = new NineSliceSprite(glowImg, 0, height - fillMargins*2 + glowAmount*2);
                _glow.X = -glowAmount;
                _glow.Y = -glowAmount;
                AddChild(_glow);
            }
            _fill = new NineSliceSprite(fillImg, 1, height - fillMargins*2);
            _fill.X = _fillMargins;
            _fill.Y = _fillMargins;
            AddChild(_fill);
            UpdateVisuals();
        }

        public void SetFillColor(uint color)
        {
            Colorize.Tint(_fill, color, 100);
        }

        public void SetGlowColor(uint color)
        {
            // _glow is null when no glow image was given to the constructor.
            if (_glow != null)
                Colorize.Tint(_glow, color, 100);
        }

        public void SetBgColor(uint color)
        {
            Colorize.Tint(_bg, color, 100);
        }

        private void UpdateVisuals()
        {
            // For example, a range of 0 to 200 with value 50 gives amount 0.25, and a 100-wide bar
            // with margins 2 gives a fill width of 96 * 0.25 = 24.
            float amount = (_value - _minValue) / (_maxValue - _minValue);
            _fill.Width = (AnchorBounds.Width - _fillMargins * 2) * amount;
            // The width is kept at least 1, and the fill is hidden by Visible when the value sits
            // at the minimum.
            if (_fill.Width < 1) _fill.Width = 1;
            _fill.Visible = amount > 0;
            if (_glow != null)
            {
                // The glow is glowAmount wider than the fill on each side.
                _glow.Width = _fill.Width + _glowAmount * 2;
                _glow.Visible = amount > 0;
            }
        }
    }
}
