/*
 * Draws a horizontal bar as two stacked images, each clipped by a black rectangle mask whose width
 * tracks a value, so each image is revealed from the left edge. The constructor stores the size
 * and image paths, then Init builds the delta image before the fill image, so the fill is added
 * above the delta. Every value setter stores its field and then calls UpdateValues, which
 * recomputes both mask widths from the minimum, the maximum and the delta or current value.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Controls;
using System;
using UserInterface.Controls;
using Ixtarex.Engine.UI.Layout;

namespace UserInterface.Widgets
{
    public class MaskedProgressBar : ContainerControl, IFastAccess
    {
        public float MaxValue
        {
            get => _maxValue;
            set { _maxValue = value; UpdateValues(); }
        }
		
		public float DeltaValue
		{
			get => _deltaValue;
			set { _deltaValue = value; UpdateValues(); }
		}

        public float MinValue
        {
            get => _minValue;
            set { _minValue = value; UpdateValues(); }
        }

        public float CurrentValue
        {
            get => _currentValue;
            // Only the upper bound is enforced here: values below MinValue pass through, and
            // lowering MaxValue later does not re-clamp an already stored current value.
            set { _currentValue = Math.Min(MaxValue, value); UpdateValues(); }
        }

        public BitmapBase Fill => _fill;
        public BitmapBase Delta => _delta;

        private BitmapBase _fill;

        private BitmapBase _delta;


        private RectangleSprite _deltaMask;
        private RectangleSprite _fillMask;

        private float _maxValue = 1f;
		
		private float _deltaValue = 0.5f;

        private float _minValue = 0f;

        private float _currentValue = 0f;

        private float _width;

        private float _height;
        private string _fillImagePath;
        private string _deltaImagePath;
        private bool _hasDelta;

        public MaskedProgressBar(float width, float height, string fillImagePath, string deltaImagePath = "")
        {
            _width = width;
            _height = height;
            _fillImagePath = fillImagePath;
            // With an empty delta path, UpdateValues never resizes the delta mask, so it keeps the
            // full width given in Init.
            _hasDelta = deltaImagePath != "";
            _deltaImagePath = deltaImagePath;
            Init();
        }

        private void Init()
        {
            AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, _width, _height);

            // Configure delta image and mask
			_delta = new BitmapBase();
			_delta.Img = _deltaImagePath;
            _delta.Width = AnchorBounds.Width;
            // Height copies the width scale so the image keeps its aspect ratio; the height passed
            // to the constructor is not applied to the image.
            _delta.ScaleY = _delta.ScaleX;
            AddChild(_delta);

            // The mask starts at the full bounds, so until a setter runs, nothing is clipped.
            _deltaMask = new RectangleSprite(AnchorBounds, Color32.Black, Color32.Black, 1, -1, -1);
            AddChild(_deltaMask);

            _delta.Mask = _deltaMask;

            // Configure main progress image and mask
            _fill = new BitmapBase();
            _fill.Img = _fillImagePath;
            _fill.Width = AnchorBounds.Width;
            _fill.ScaleY = _fill.ScaleX;
            AddChild(_fill);

            _fillMask = new RectangleSprite(AnchorBounds, Color32.Black, Color32.Black, 1, -1, -1);
            AddChild(_fillMask);

            _fill.Mask = _fillMask;
        }

        private void UpdateValues()
        {
            if(_hasDelta)
            _deltaMask.Width = AnchorBounds.Width * ((_minValue + _deltaValue) / _maxValue);
            // With width 200, min 0.2, current 0.3 and max 1, the fill mask is 200 * 0.5 = 100
            // wide.
            _fillMask.Width = AnchorBounds.Width * ((_minValue + _currentValue) / _maxValue);
            // The fill is hidden only on an exact float match, such as a current value of 0 with
            // the default minimum of 0.
            if (_minValue == _currentValue)
            {
                _fill.Visible = false;
            }
            else
            {
                _fill.Visible = true;
            }
        }
    }
}
