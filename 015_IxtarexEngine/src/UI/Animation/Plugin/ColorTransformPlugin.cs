using System;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Animation.Plugin
{
    /// <summary>
    /// Tweens the colour transform of a display object through the pseudo-property "Color":
    /// new { Color = new { Tint = Color32.White, TintAmount = 0.85f } } moves the object towards
    /// the tint colour by that share (0 keeps its own colours, 1 shows the tint alone). The alpha
    /// stays as it is.
    /// </summary>
    public class ColorTransformPlugin : TweenPlugin
    {
        public const string PropertyName = "Color";

        public static void Activate()
        {
            Register(PropertyName, new ColorTransformPlugin());
        }

        public override void SetFromTo(object target, Tween tween, object fromValue, object toValue, out object from, out object to)
        {
            ColorTransform current = ((DisplayObject)target).ColorTransform;
            from = fromValue != null ? ToTransform(fromValue, current) : current;
            to = toValue != null ? ToTransform(toValue, current) : current;
        }

        public override void SetValue(object target, Tween tween, object from, object to, double currentTimeValue, double timeRatio)
        {
            ColorTransform a = (ColorTransform)from;
            ColorTransform b = (ColorTransform)to;
            float t = (float)currentTimeValue;
            ((DisplayObject)target).ColorTransform = new ColorTransform(Lerp(a.red, b.red, t), Lerp(a.green, b.green, t), Lerp(a.blue, b.blue, t), Lerp(a.alpha, b.alpha, t));
        }

        private static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            return new Vector2(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);
        }

        /// <summary>
        /// Tint and TintAmount of the values object; a missing amount tints fully, a missing tint
        /// keeps the current transform.
        /// </summary>
        private static ColorTransform ToTransform(object values, ColorTransform current)
        {
            object tint = values.Get("Tint");
            if (tint == null)
            {
                return current;
            }
            Color32 color = (Color32)tint;
            object amountValue = values.Get("TintAmount");
            float amount = amountValue != null ? Math.Max(0f, Math.Min(1f, Convert.ToSingle(amountValue))) : 1f;
            float keep = 1f - amount;
            return new ColorTransform(new Vector2(keep, color.R * amount), new Vector2(keep, color.G * amount), new Vector2(keep, color.B * amount), current.alpha);
        }
    }
}
