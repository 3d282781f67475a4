/*
 * Supplies the common tweening curves as static functions that all share one signature, so a tween
 * can hold any of them as a delegate and call it each frame with the elapsed time. Each class is
 * one curve family: EaseIn starts slowly, EaseOut ends slowly, and EaseInOut splits the duration
 * into two mirrored halves. The functions keep no state and don't clamp t, so a time outside 0..d
 * extrapolates the curve.
 */
using System;

namespace Ixtarex.Engine.UI.Animation.Easing
{
    // Easing equations in the Tween.EaseDelegate form: t elapsed time, b start value, c change
    // (final - start), d duration. Each returns b at t = 0 and b + c at t = d.

    public static class Linear
    {
        /// <summary>
        /// All four Linear variants are the same straight line; for t = 1, b = 10, c = 20, d = 4
        /// each gives 15.
        /// </summary>
        public static double EaseNone(double t, double b, double c, double d) { return c * t / d + b; }
        public static double EaseIn(double t, double b, double c, double d) { return c * t / d + b; }
        public static double EaseOut(double t, double b, double c, double d) { return c * t / d + b; }
        public static double EaseInOut(double t, double b, double c, double d) { return c * t / d + b; }
    }

    public static class Sine
    {
        public static double EaseIn(double t, double b, double c, double d) { return -c * Math.Cos(t / d * (Math.PI / 2)) + c + b; }
        public static double EaseOut(double t, double b, double c, double d) { return c * Math.Sin(t / d * (Math.PI / 2)) + b; }
        /// <summary>
        /// Follows a half cosine from 0 to pi; at t = d/2 the cosine is 0 and the result is b +
        /// c/2.
        /// </summary>
        public static double EaseInOut(double t, double b, double c, double d) { return -c / 2 * (Math.Cos(Math.PI * t / d) - 1) + b; }
    }

    public static class Quadratic
    {
        public static double EaseIn(double t, double b, double c, double d) { t /= d; return c * t * t + b; }
        public static double EaseOut(double t, double b, double c, double d) { t /= d; return -c * t * (t - 2) + b; }
        public static double EaseInOut(double t, double b, double c, double d)
        {
            // Dividing by half the duration maps t to 0..2. The first half stays below 1, and the
            // second half is shifted back by one to reuse the ease-out shape. At t = d/2 both
            // branches give b + c/2.
            t /= d / 2;
            if (t < 1) return c / 2 * t * t + b;
            t--;
            return -c / 2 * (t * (t - 2) - 1) + b;
        }
    }

    public static class Cubic
    {
        public static double EaseIn(double t, double b, double c, double d) { t /= d; return c * t * t * t + b; }
        /// <summary>
        /// Shifting t to -1..0 makes the cube climb from -1 to 0, so adding 1 maps it to 0..1 with
        /// the fast part first.
        /// </summary>
        public static double EaseOut(double t, double b, double c, double d) { t = t / d - 1; return c * (t * t * t + 1) + b; }
        public static double EaseInOut(double t, double b, double c, double d)
        {
            t /= d / 2;
            if (t < 1) return c / 2 * t * t * t + b;
            t -= 2;
            return c / 2 * (t * t * t + 2) + b;
        }
    }

    public static class Quartic
    {
        public static double EaseIn(double t, double b, double c, double d) { t /= d; return c * t * t * t * t + b; }
        public static double EaseOut(double t, double b, double c, double d) { t = t / d - 1; return -c * (t * t * t * t - 1) + b; }
        public static double EaseInOut(double t, double b, double c, double d)
        {
            t /= d / 2;
            if (t < 1) return c / 2 * t * t * t * t + b;
            t -= 2;
            return -c / 2 * (t * t * t * t - 2) + b;
        }
    }

    public static class Quintic
    {
        public static double EaseIn(double t, double b, double c, double d) { t /= d; return c * t * t * t * t * t + b; }
        public static double EaseOut(double t, double b, double c, double d) { t = t / d - 1; return c * (t * t * t * t * t + 1) + b; }
        public static double EaseInOut(double t, double b, double c, double d)
        {
            t /= d / 2;
            if (t < 1) return c / 2 * t * t * t * t * t + b;
            t -= 2;
            return c / 2 * (t * t * t * t * t + 2) + b;
        }
    }

    public static class Exponential
    {
        /// <summary>
        /// At t = 0 the power term would still be 2 to the -10, about a thousandth of c, so t == 0
        /// is answered with b exactly.
        /// </summary>
        public static double EaseIn(double t, double b, double c, double d) { return t == 0 ? b : c * Math.Pow(2, 10 * (t / d - 1)) + b; }
        /// <summary>
        /// The same power term leaves a remainder of 2 to the -10 at t = d, so t == d returns b + c
        /// exactly.
        /// </summary>
        public static double EaseOut(double t, double b, double c, double d) { return t == d ? b + c : c * (-Math.Pow(2, -10 * t / d) + 1) + b; }
        public static double EaseInOut(double t, double b, double c, double d)
        {
            if (t == 0) return b;
            if (t == d) return b + c;
            t /= d / 2;
            if (t < 1) return c / 2 * Math.Pow(2, 10 * (t - 1)) + b;
            t--;
            return c / 2 * (-Math.Pow(2, -10 * t) + 2) + b;
        }
    }

    public static class Circular
    {
        /// <summary>
        /// A t outside 0..d makes 1 - t*t negative, and Math.Sqrt then returns NaN.
        /// </summary>
        public static double EaseIn(double t, double b, double c, double d) { t /= d; return -c * (Math.Sqrt(1 - t * t) - 1) + b; }
        public static double EaseOut(double t, double b, double c, double d) { t = t / d - 1; return c * Math.Sqrt(1 - t * t) + b; }
        public static double EaseInOut(double t, double b, double c, double d)
        {
            t /= d / 2;
            if (t < 1) return -c / 2 * (Math.Sqrt(1 - t * t) - 1) + b;
            t -= 2;
            return c / 2 * (Math.Sqrt(1 - t * t) + 1) + b;
        }
    }

    /// <summary>
    /// Overshoots by the usual 10 percent (s = 1.70158).
    /// </summary>
    public static class Back
    {
        private const double S = 1.70158;

        public static double EaseIn(double t, double b, double c, double d) { t /= d; return c * t * t * ((S + 1) * t - S) + b; }
        public static double EaseOut(double t, double b, double c, double d) { t = t / d - 1; return c * (t * t * ((S + 1) * t + S) + 1) + b; }
        public static double EaseInOut(double t, double b, double c, double d)
        {
            // Both halves use this larger s, so InOut dips below b early in the first half and
            // rises above b + c late in the second.
            double s = S * 1.525;
            t /= d / 2;
            if (t < 1) return c / 2 * (t * t * ((s + 1) * t - s)) + b;
            t -= 2;
            return c / 2 * (t * t * ((s + 1) * t + s) + 2) + b;
        }
    }

    /// <summary>
    /// Period d * 0.3 (d * 0.45 for EaseInOut) with amplitude c.
    /// </summary>
    public static class Elastic
    {
        public static double EaseIn(double t, double b, double c, double d)
        {
            // Setting s = p/4 makes the sine equal -1 at t = d, so the formula already lands on b
            // + c there; the t == 0 check removes the 2 to the -10 remainder the formula would
            // leave at the start.
            if (t == 0) return b;
            t /= d;
            if (t == 1) return b + c;
            double p = d * 0.3;
            double s = p / 4;
            t -= 1;
            return -(c * Math.Pow(2, 10 * t) * Math.Sin((t * d - s) * (2 * Math.PI) / p)) + b;
        }

        public static double EaseOut(double t, double b, double c, double d)
        {
            if (t == 0) return b;
            t /= d;
            if (t == 1) return b + c;
            double p = d * 0.3;
            double s = p / 4;
            // At t = 0 the sine is -1 and the terms cancel to b. The decay 2 to the -10t still
            // leaves a ripple of about a thousandth of c near the end, which the t == 1 check
            // trims.
            return c * Math.Pow(2, -10 * t) * Math.Sin((t * d - s) * (2 * Math.PI) / p) + c + b;
        }

        public static double EaseInOut(double t, double b, double c, double d)
        {
            if (t == 0) return b;
            // t is mapped to 0..2 and then shifted to -1..1, so the sign of t picks the growing
            // first half or the decaying second half.
            t /= d / 2;
            if (t == 2) return b + c;
            double p = d * (0.3 * 1.5);
            double s = p / 4;
            t -= 1;
            if (t < 0) return -0.5 * (c * Math.Pow(2, 10 * t) * Math.Sin((t * d - s) * (2 * Math.PI) / p)) + b;
            return c * Math.Pow(2, -10 * t) * Math.Sin((t * d - s) * (2 * Math.PI) / p) * 0.5 + c + b;
        }
    }

    public static class Bounce
    {
        public static double EaseOut(double t, double b, double c, double d)
        {
            t /= d;
            // The curve is four parabolas with the same 7.5625 curvature; for t/d = 0.2 the first
            // gives 0.3025 c. At t/d = 1 the last piece gives 7.5625 × 0.0454545² + 0.984375 = 1,
            // so the curve ends on b + c.
            if (t < 1 / 2.75) return c * (7.5625 * t * t) + b;
            if (t < 2 / 2.75) { t -= 1.5 / 2.75; return c * (7.5625 * t * t + 0.75) + b; }
            if (t < 2.5 / 2.75) { t -= 2.25 / 2.75; return c * (7.5625 * t * t + 0.9375) + b; }
            t -= 2.625 / 2.75;
            return c * (7.5625 * t * t + 0.984375) + b;
        }

        /// <summary>
        /// Runs EaseOut backwards in time and flips it, so the bounces come at the start.
        /// </summary>
        public static double EaseIn(double t, double b, double c, double d) { return c - EaseOut(d - t, 0, c, d) + b; }

        public static double EaseInOut(double t, double b, double c, double d)
        {
            // Each half plays a full-length curve at double speed and half height; the second half
            // adds c/2 so that it starts where the first one ended.
            if (t < d / 2) return EaseIn(t * 2, 0, c, d) * 0.5 + b;
            return EaseOut(t * 2 - d, 0, c, d) * 0.5 + c * 0.5 + b;
        }
    }
}
