/*
 * Numbers the easing curves. Empty is 0 and Linear is 1. From 2 to 31, each curve family takes
 * three consecutive values.
 */
namespace Ixtarex.Engine.UI.Animation.Easing
{
    /// <summary>
    /// Easing curves available for animations.
    /// </summary>
    public enum EaseType
    {
        Empty = 0,
        Linear = 1,
        Back_EaseIn = 2,
        Back_EaseOut = 3,
        Back_EaseInOut = 4,
        Bounce_EaseIn = 5,
        Bounce_EaseOut = 6,
        Bounce_EaseInOut = 7,
        Circular_EaseIn = 8,
        Circular_EaseOut = 9,
        Circular_EaseInOut = 10,
        Cubic_EaseIn = 11,
        Cubic_EaseOut = 12,
        Cubic_EaseInOut = 13,
        /// <summary>
        /// Elastic lists EaseOut before EaseIn, so its EaseIn is 15 rather than 14. For every other
        /// family the value is 2 + 3 × family index + variant (In 0, Out 1, InOut 2), e.g.
        /// Cubic_EaseIn = 2 + 3 × 3 + 0 = 11.
        /// </summary>
        Elastic_EaseOut = 14,
        Elastic_EaseIn = 15,
        Elastic_EaseInOut = 16,
        Exponential_EaseIn = 17,
        Exponential_EaseOut = 18,
        Exponential_EaseInOut = 19,
        Quadratic_EaseIn = 20,
        Quadratic_EaseOut = 21,
        Quadratic_EaseInOut = 22,
        Quartic_EaseIn = 23,
        Quartic_EaseOut = 24,
        Quartic_EaseInOut = 25,
        Quintic_EaseIn = 26,
        Quintic_EaseOut = 27,
        Quintic_EaseInOut = 28,
        Sine_EaseIn = 29,
        Sine_EaseOut = 30,
        Sine_EaseInOut = 31
    }
}
