/*
 * Declares two deprecated enums that split an easing into a curve type and an in/out behavior. The
 * Obsolete attribute makes the compiler warn wherever they are used.
 */
using System;

namespace Ixtarex.Engine.UI.Animation
{
    [Obsolete("This has been deprecated in favor of Easing.EaseType enum")]
    public enum TweenEasingBehaviorTypes
    {
        EaseIn = 0,
        EaseOut = 1,
        EaseInOut = 2
    }

    [Obsolete("This has been deprecated in favor of Easing.EaseType enum")]
    public enum TweenEasingTypes
    {
        /// <summary>
        /// Linear is 0 here but 1 in EaseType, so casting between the enums does not keep names.
        /// </summary>
        Linear = 0,
        Sine = 1,
        Quadratic = 2,
        Cubic = 3,
        Quartic = 4,
        Quintic = 5,
        Exponential = 6,
        Circular = 7,
        Back = 8,
        Elastic = 9,
        Bounce = 10
    }
}
