/*
 * Turns touches on a circular area into a polar value: an angle and a distance mapped linearly
 * onto the range from minDistance to maxDistance. A touch that begins inside the radius starts a
 * drag. Stage-wide move events then keep updating both values until the touch ends. The angle and
 * distance setters clamp the value, round it if wholeNumbers is set, move the optional knob and
 * raise onValueChanged. The min and max setters only re-clamp and redraw.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using System;
using UserInterface;
using UserInterface.Controls;

namespace UserInterface.Widgets
{
    internal class CircularPicker : Control
    {
        public delegate void OnValueChanged(Angle angle, float distance);

        /// <summary>
        /// Called after every angle or distance assignment with both current values, even when the
        /// value did not change.
        /// </summary>
        public OnValueChanged onValueChanged;

        private Angle _angle;
        private float _distance;
        private float _minDistance;
        private float _maxDistance;
        private bool _wholeNumbers;
        private bool _movingKnob;

        public bool interactable { get; set; } = true;
        public bool wholeNumbers
        {
            get
            {
                return _wholeNumbers;
            }
            set
            {
                _wholeNumbers = value;
                distance = _distance; // for clamping the value
            }
        }
        public Angle angle
        {
            get
            {
                return _angle;
            }
            set
            {
                // The result stays within 0 to 360 degrees. With whole numbers it is rounded to
                // the nearest degree, so 45.6 becomes 46.
                _angle = value.Clamp(Angle.Zero, Angle.FromDegrees(360));
                if (_wholeNumbers)
                    _angle = Angle.FromDegrees((float)Math.Round(_angle.Degrees));
                UpdateVisuals();
                if (onValueChanged != null)
                    onValueChanged(_angle, _distance);
            }
        }
        public float distance
        {
            get
            {
                return _distance;
            }
            set
            {
                // Clamping happens before rounding. With a range of 0 to 10, 12.4 becomes 10, and
                // with whole numbers 3.6 becomes 4.
                _distance = GameMath.Clamp(value, _minDistance, _maxDistance);
                if (_wholeNumbers)
                    _distance = (float)Math.Round(_distance);
                UpdateVisuals();
                if (onValueChanged != null)
                    onValueChanged(_angle, _distance);
            }
        }
        public float minDistance
        {
            get
            {
                return _minDistance;
            }
            set
            {
                _minDistance = value;
                // This re-clamp skips rounding and does not raise onValueChanged.
                _distance = GameMath.Clamp(_distance, _minDistance, _maxDistance);
                UpdateVisuals();
            }
        }
        public float maxDistance
        {
            get
            {
                return _maxDistance;
            }
            set
            {
                _maxDistance = value;
                _distance = GameMath.Clamp(_distance, _minDistance, _maxDistance);
                UpdateVisuals();
            }
        }
        public Control knob { get; private set; }
        public Vector2 center { get; private set; }
        public float radius { get; private set; }

        public CircularPicker(float size, float minDistance, float maxDistance, bool wholeNumbers, Control knob)
        {
            _minDistance = minDistance;
            _maxDistance = maxDistance;
            _wholeNumbers = wholeNumbers;
            AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, size, size);

            center = new Vector2(size / 2, size / 2);
            radius = size / 2;

            BitmapBase graphics = new BitmapBase(Assets.common.circle);
            graphics.Width = graphics.Height = size;
            // The alpha keeps the circle practically invisible, but its TouchBegin is what starts
            // a drag.
            graphics.Alpha = 0.00001f;
            AddChild(graphics);

            if (knob != null)
            {
                this.knob = knob;
                // The knob starts centred, and the UpdateVisuals call below moves it to the
                // current value.
                this.knob.X = (size - knob.AnchorBounds.Width) / 2;
                this.knob.Y = (size - knob.AnchorBounds.Height) / 2;
                // Turning off mouse input on the knob keeps it from taking the touches itself.
                this.knob.MouseEnabled = this.knob.MouseChildren = false;
                AddChild(this.knob);
            }

            graphics.TouchBegin += GrabKnob;

            UpdateVisuals();

            AddedToStage += OnAdded;
            RemovedFromStage += OnRemoved;
        }
        private void OnAdded(object sender, EventArgs e)
        {
            // Move and end events come from the stage so a drag keeps going after the finger
            // leaves the circle. They are unsubscribed again when the picker leaves the stage.
            Stage.CaptureTouchMove += MoveKnob;
            Stage.CaptureTouchEnd += ReleaseKnob;
        }
        private void OnRemoved(object sender, EventArgs e)
        {
            Stage.CaptureTouchMove -= MoveKnob;
            Stage.CaptureTouchEnd -= ReleaseKnob;
        }
        private void GrabKnob(object sender, TouchEventArgs touchEvent)
        {
            var dir = GlobalToLocal(touchEvent.GlobalPos) - center;
            var length = dir.Length;
            if (interactable && length <= radius)
            {
                // Distance is set before angle, so onValueChanged fires twice per touch and the
                // first call still carries the old angle. With radius 50 and a range of 0 to 10, a
                // touch 25 from the centre gives 5.
                distance = (length / radius) * (_maxDistance - _minDistance) + _minDistance;
                angle = AngleFromPosition(dir);
                _movingKnob = true;
            }
        }
        private void MoveKnob(object sender, TouchEventArgs touchEvent)
        {
            if (_movingKnob)
            {
                var dir = GlobalToLocal(touchEvent.GlobalPos) - center;
                var length = dir.Length;
                // Neither the radius nor interactable is checked while dragging, so a point past
                // the rim maps above maxDistance and the distance setter clamps it.
                distance = (length / radius) * (_maxDistance - _minDistance) + _minDistance;
                angle = AngleFromPosition(dir);
            }
        }
        private void ReleaseKnob(object sender, TouchEventArgs touchEvent)
        {
            _movingKnob = false;
        }
        private Angle AngleFromPosition(Vector2 pos)
        {
            // Atan alone only covers -90 to 90 degrees, so a quadrant correction gives a result
            // from 0 to 2π. For example, (-1,-1) gives π/4 + π = 225 degrees, and (0,-1) gives
            // -π/2 + 2π = 270 degrees.
            double angle = Math.Atan(pos.Y / pos.X);
            if (pos.X < 0)
            {
                angle += Math.PI;
            }
            else if (pos.Y < 0)
            {
                angle += 2 * Math.PI;
            }
            return Angle.FromRadians((float)angle);
        }
        private void UpdateVisuals()
        {
            if (knob == null)
                return;
            // This is the inverse of the touch mapping: distance 5 in a range of 0 to 10 with
            // radius 50 places the knob's centre 25 from the circle's centre along the angle.
            float dist = ((distance - _minDistance) / (_maxDistance - _minDistance)) * radius;
            knob.X = center.X + dist * (float)Math.Cos(angle.Radians) - knob.AnchorBounds.Width / 2;
            knob.Y = center.Y + dist * (float)Math.Sin(angle.Radians) - knob.AnchorBounds.Height / 2;
        }
    }
}
