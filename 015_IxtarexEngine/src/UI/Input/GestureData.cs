using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Input
{
    /// <summary>
    /// Handler that receives the full move arguments.
    /// </summary>
    public delegate void MoveDelegate(object sender, MoveEventArgs e);
    /// <summary>
    /// Handler that receives only the new coordinates, with no event arguments object.
    /// </summary>
    public delegate void MoveCoordsDelegate(object sender, float x, float y);

    /// <summary>
    /// Both limits must hold for the second tap to count. With DisplacementMax 10 and DurationMax
    /// 0.3, a second tap 12 units away is rejected.
    /// </summary>
    public struct DoubleTapConfiguration
    {
        /// <summary>
        /// Represents the maximum displacement on axes X and Y between two taps in order to be considered a double tap.
        /// </summary>
        public float DisplacementMax;

        /// <summary>
        /// Represents the maximum duration between two taps in order to be considered a double tap.
        /// </summary>
        public float DurationMax;
    }

    /// <summary>
    /// A swipe must fall inside both the displacement window and the duration window, and also
    /// inside the angle range measured about the positive and negative X axes.
    /// </summary>
    public struct SwipeConfiguration
    {
        /// <summary>
        /// Represents the minimum displacement between two points that should be in order for the gesture to be identified
        /// as a swipe.
        /// </summary>
        public float DisplacementMin;

        /// <summary>
        /// Represents the maximum displacement between two points that should be in order for the gesture to be
        /// identified as a swipe.
        /// </summary>
        public float DisplacementMax;

        /// <summary>
        /// Represents the minimum duration for the gesture to be identified as a swipe.
        /// </summary>
        public float DurationMin;

        /// <summary>
        /// Represents the maximum duration for the gesture to be identified as a swipe.
        /// </summary>
        public float DurationMax;

        /// <summary>
        /// Represents the minimum angle that should be between two edges of the identified gesture in order to be a
        /// swipe. The angle is used from both the X+ (as a positive angle) and X- (as a negative one) axes, meaning
        /// that 2 (two) angle ranges are analysed for identification.
        /// </summary>
        public float AngleRange;
    }

    /// <summary>
    /// A gesture counts as a tap only if it stays within both maxima. Exceeding either one
    /// disqualifies it.
    /// </summary>
    public struct TapConfiguration
    {
        /// <summary>
        /// Represents the maximum displacement for the gesture to be identified as a tap.
        /// </summary>
        public float DisplacementMax;

        /// <summary>
        /// Represents the maximum duration for the gesture to be identified as a tap.
        /// </summary>
        public float DurationMax;
    }
}
