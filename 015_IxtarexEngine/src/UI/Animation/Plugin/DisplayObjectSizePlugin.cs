using System;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Animation.Plugin
{
    /// <summary>
    /// The size pseudo-properties every tween knows: "_scale" (and "updateScale") moves a display object's
    /// ScaleX and ScaleY together to one value, "_ScaleX" and "_ScaleY" one axis each, "_width" its Width;
    /// and two of its other values: "updateAlpha" its Alpha, "angle" its RotationZ (in degrees).
    /// </summary>
    public class DisplayObjectSizePlugin : TweenPlugin
    {
        public const string Scale = "_scale";
        public const string ScaleX = "_ScaleX";
        public const string ScaleY = "_ScaleY";
        public const string Width = "_width";
        public const string UpdateScale = "updateScale";
        public const string UpdateAlpha = "updateAlpha";
        public const string Angle = "angle";

        private readonly string _property;

        internal DisplayObjectSizePlugin(string property)
        {
            _property = property;
        }

        private float Get(DisplayObject target) =>
            _property == Width ? target.Width : _property == ScaleY ? target.ScaleY : _property == UpdateAlpha ? target.Alpha
            : _property == Angle ? target.RotationZ : target.ScaleX;

        public override void SetFromTo(object target, Tween tween, object fromValue, object toValue, out object from, out object to)
        {
            float current = Get((DisplayObject)target);
            from = fromValue != null ? Convert.ToSingle(fromValue) : current;
            to = toValue != null ? Convert.ToSingle(toValue) : current;
        }

        public override void SetValue(object target, Tween tween, object from, object to, double currentTimeValue, double timeRatio)
        {
            float a = (float)from, b = (float)to;
            float value = a + (b - a) * (float)currentTimeValue;
            var displayObject = (DisplayObject)target;
            if (_property == Width)
                displayObject.Width = value;
            if (_property == Scale || _property == ScaleX)
                displayObject.ScaleX = value;
            if (_property == Scale || _property == ScaleY)
                displayObject.ScaleY = value;
            if (_property == UpdateAlpha)
                displayObject.Alpha = value;
            if (_property == Angle)
                displayObject.RotationZ = value;
        }
    }
}
