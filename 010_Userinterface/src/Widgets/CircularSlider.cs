/*
 * Shows a value between a minimum and a maximum as a partially filled RadialFill child, sized to a
 * square twice the radius wide. Each setter stores its field, clamps the value again where the
 * bounds change, and calls UpdateVisuals. UpdateVisuals maps the value to a 0–1 ratio and hides
 * the fill when that ratio is not positive.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Drawing;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using UserInterface.Utilities;
using Userinterface.Drawing;

namespace UserInterface.Widgets
{
    class CircularSlider : Control
    {
        /// <summary>
        /// The setters pass _value through GameMath.Clamp with the current bounds; the constructor
        /// leaves it at 0.
        /// </summary>
        float _value, _minValue, _maxValue, _startAngle;

        public float StartAngle
        {
            get { return _startAngle; }
            set
            {
                _startAngle = value;
                fill.StartingAngle = _startAngle;

                UpdateVisuals();
            }
        }

        #region public variables

        public float value
        {
            get { return _value; }
            set
            {
                _value = GameMath.Clamp(value, _minValue, _maxValue);
                UpdateVisuals();
            }
        }

        public float minValue
        {
            get { return _minValue; }
            set
            {
                _minValue = value;
                // The stored value is clamped again against the new lower bound before the redraw.
                _value = GameMath.Clamp(_value, _minValue, _maxValue);
                UpdateVisuals();
            }
        }

        public float maxValue
        {
            get { return _maxValue; }
            set
            {
                _maxValue = value;
                _value = GameMath.Clamp(_value, _minValue, _maxValue);
                UpdateVisuals();
            }
        }

        #endregion public variables

        public RadialFill fill { get; private set; }

        #region Constructor

        public CircularSlider(float radius, string img, float minValue, float maxValue, float startAngle = 90f)
        {
            _minValue = minValue;
            _maxValue = maxValue;
            _startAngle = startAngle;

            AnchorBounds = new Rectangle(0, 0, radius * 2f, radius * 2f);

            // The fill takes the diameter, the image and the start angle, and is set to sweep
            // clockwise.
            fill = new RadialFill(radius * 2f, img, _startAngle);
            fill.Clockwise = true;
            AddChild(fill);

            // _value is still 0 here and is not clamped, so with minValue 10 and maxValue 20 the
            // ratio is -1 and the fill starts hidden.
            UpdateVisuals();
        }

        #endregion Constructor

        #region Methods

        private void UpdateVisuals()
        {
            // Example: min 0, max 200 and value 50 give (50 - 0) / 200 = 0.25 of the circle
            // filled.
            float ratio = (_value - _minValue) / (_maxValue - _minValue);

            fill.Ratio = ratio;
            fill.Visible = ratio > 0;
        }

        #endregion Methods
    }
}
