using System;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Cubic Bezier curve through P0 and P3 with control points P1 and P2. Keyframe tracks and
    /// camera transitions use X as time and Y as value: GetY solves the curve for a given X.
    /// </summary>
    public class CubicBezier
    {
        const int MaxIterations = 32;
        const float Epsilon = 1e-5f;

        public Vector2 P0 { get; set; }
        public Vector2 P1 { get; set; }
        public Vector2 P2 { get; set; }
        public Vector2 P3 { get; set; }

        public CubicBezier()
        {
        }

        /// <summary>
        /// Point of the curve at parameter t (0 at P0, 1 at P3).
        /// </summary>
        public Vector2 GetValue(float t)
        {
            float u = 1 - t;
            return P0 * (u * u * u) + P1 * (3 * u * u * t) + P2 * (3 * u * t * t) + P3 * (t * t * t);
        }

        /// <summary>
        /// Derivative of the curve at parameter t.
        /// </summary>
        public Vector2 GetTangentValue(float t)
        {
            float u = 1 - t;
            return (P1 - P0) * (3 * u * u) + (P2 - P1) * (6 * u * t) + (P3 - P2) * (3 * t * t);
        }

        /// <summary>
        /// Y of the curve where its X equals x; X is taken as monotonic between P0 and P3, and an
        /// x outside that range gives the Y of the nearer end.
        /// </summary>
        public float GetY(float x)
        {
            return GetValue(GetParameterForX(x)).Y;
        }

        float GetParameterForX(float x)
        {
            bool increasing = P3.X >= P0.X;
            float lo = 0, hi = 1;

            if (increasing ? x <= P0.X : x >= P0.X)
                return 0;
            if (increasing ? x >= P3.X : x <= P3.X)
                return 1;

            // Newton steps from the linear guess, falling back to bisection whenever a step leaves
            // the bracket or the slope is flat.
            float t = (x - P0.X) / (P3.X - P0.X);
            for (int i = 0; i < MaxIterations; i++)
            {
                float error = GetValue(t).X - x;
                if (Math.Abs(error) < Epsilon)
                    return t;

                if ((error < 0) == increasing)
                    lo = t;
                else
                    hi = t;

                float slope = GetTangentValue(t).X;
                float next = slope != 0 ? t - error / slope : float.NaN;
                t = next > lo && next < hi ? next : (lo + hi) / 2;
            }

            return t;
        }
    }
}
