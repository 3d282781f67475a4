using Ixtarex.Engine;
using Ixtarex.Engine.UI.Drawing.Fill;
using Ixtarex.Engine.UI.Sprites;

namespace UserInterface.Components.Menus
{
    /// <summary>
    /// An image shown along part of a circle: the arc starts at the start angle (degrees) and
    /// sweeps Ratio of a full turn, clockwise or not.
    /// </summary>
    public class CircularBar : ArcSprite
    {
        private readonly float _startAngle;
        private float _ratio;
        private bool _clockwise = true;

        public CircularBar(string imagePath, float startAngle, float radius, float ratio)
            : base(radius, Color32.FromARGB(0), Color32.White, 0f)
        {
            Fill = new BitmapFill(imagePath);
            _startAngle = startAngle;
            _ratio = ratio;
            UpdateArc();
        }

        public bool Clockwise
        {
            get { return _clockwise; }
            set
            {
                _clockwise = value;
                UpdateArc();
            }
        }

        /// <summary>
        /// The part of a full turn shown, 0 to 1.
        /// </summary>
        public float Ratio
        {
            get { return _ratio; }
            set
            {
                _ratio = value;
                UpdateArc();
            }
        }

        private void UpdateArc()
        {
            float sweep = 360f * _ratio;
            StartAngle = _clockwise ? _startAngle : _startAngle - sweep;
            EndAngle = _clockwise ? _startAngle + sweep : _startAngle;
        }
    }
}
