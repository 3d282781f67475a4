using System;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Animation.Plugin
{
    /// <summary>
    /// The pseudo-properties every tween knows that name one of a display object's own values: "updateAlpha"
    /// moves its Alpha, "angle" its RotationZ (in degrees).
    /// </summary>
    public class DisplayObjectValuePlugin : TweenPlugin
    {
        public const string UpdateAlpha = "updateAlpha";
        public const string Angle = "angle";

        private readonly Func<DisplayObject, float> _get;
        private readonly Action<DisplayObject, float> _set;

        internal DisplayObjectValuePlugin(Func<DisplayObject, float> get, Action<DisplayObject, float> set)
        {
            _get = get;
            _set = set;
        }

        public override void SetFromTo(object target, Tween tween, object fromValue, object toValue, out object from, out object to)
        {
            float current = _get((DisplayObject)target);
            from = fromValue != null ? Convert.ToSingle(fromValue) : current;
            to = toValue != null ? Convert.ToSingle(toValue) : current;
        }

        public override void SetValue(object target, Tween tween, object from, object to, double currentTimeValue, double timeRatio)
        {
            float a = (float)from, b = (float)to;
            _set((DisplayObject)target, a + (b - a) * (float)currentTimeValue);
        }
    }
}
