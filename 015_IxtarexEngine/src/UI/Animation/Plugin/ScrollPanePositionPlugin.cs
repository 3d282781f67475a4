using System;
using Ixtarex.Engine.UI.Controls;

namespace Ixtarex.Engine.UI.Animation.Plugin
{
    /// <summary>
    /// The scroll position pseudo-property every tween knows: "value" moves a scroll pane's content down its
    /// length, from 0 (its top) to 1 (its bottom), as its PositionRatioY.
    /// </summary>
    public class ScrollPanePositionPlugin : TweenPlugin
    {
        public const string Value = "value";

        public override void SetFromTo(object target, Tween tween, object fromValue, object toValue, out object from, out object to)
        {
            float current = ((ScrollPane)target).PositionRatioY;
            from = fromValue != null ? Convert.ToSingle(fromValue) : current;
            to = toValue != null ? Convert.ToSingle(toValue) : current;
        }

        public override void SetValue(object target, Tween tween, object from, object to, double currentTimeValue, double timeRatio)
        {
            float a = (float)from, b = (float)to;
            ((ScrollPane)target).PositionRatioY = a + (b - a) * (float)currentTimeValue;
        }
    }
}
