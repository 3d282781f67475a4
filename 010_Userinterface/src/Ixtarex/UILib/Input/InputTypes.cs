/*
 * Threshold settings for tap, double tap and swipe recognition, each a plain struct of float
 * limits, plus delegate types for gesture and transform events. Any field left unset on a struct
 * is zero.
 */
namespace Ixtarex.UILib.Input
{
    public struct DoubleTapConfiguration
    {
        public float DisplacementMax;
        public float DurationMax;
    }

    public delegate void GestureEventHandler(object sender, GestureEventArgs e);

    public struct SwipeConfiguration
    {
        public float DisplacementMin;
        public float DisplacementMax;
        public float DurationMin;
        public float DurationMax;
        public float AngleRange;
    }

    public struct TapConfiguration
    {
        public float DisplacementMax;
        public float DurationMax;
    }

    public delegate void TransformEventHandler(object sender, TransformInputEventArgs e);
}
