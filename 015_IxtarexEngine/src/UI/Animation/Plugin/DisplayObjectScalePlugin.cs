using System;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Animation.Plugin
{
    /// <summary>
    /// The axis scale pseudo-properties every tween knows: "_ScaleX" moves a display object's ScaleX,
    /// "_ScaleY" its ScaleY.
    /// </summary>
    public class DisplayObjectScalePlugin : TweenPlugin
    {
        public const string ScaleX = "_ScaleX";
        public const string ScaleY = "_ScaleY";

        private readonly string _property;

        internal DisplayObjectScalePlugin(string property)
        {
            _property = property;
        }

        public override void SetFromTo(object target, Tween tween, object fromValue, object toValue, out object from, out object to)
        {
            var displayObject = (DisplayObject)target;
            float current = _property == ScaleX ? displayObject.ScaleX : displayObject.ScaleY;
            from = fromValue != null ? Convert.ToSingle(fromValue) : current;
            to = toValue != null ? Convert.ToSingle(toValue) : current;
        }

        public override void SetValue(object target, Tween tween, object from, object to, double currentTimeValue, double timeRatio)
        {
            float a = (float)from, b = (float)to;
            float value = a + (b - a) * (float)currentTimeValue;
            if (_property == ScaleX)
                ((DisplayObject)target).ScaleX = value;
            else
                ((DisplayObject)target).ScaleY = value;
        }
    }
}
