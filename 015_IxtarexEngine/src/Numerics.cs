using System;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Numerical integration and the functions integrated with it.
    /// </summary>
    public static class Numerics
    {
        /// <summary>
        /// The integral of f from a to b by Simpson's rule over the given number of intervals,
        /// rounded up to an even number.
        /// </summary>
        public static float SimpsonRule(Func<float, float> f, float a, float b, int subdivisions)
        {
            int n = subdivisions + (subdivisions & 1);
            float h = (b - a) / n;
            float sum = f(a) + f(b);
            for (int i = 1; i < n; i++)
                sum += ((i & 1) == 1 ? 4 : 2) * f(a + i * h);
            return sum * h / 3;
        }

        /// <summary>
        /// The density of the normal distribution of mean 0 and deviation sigma at x.
        /// </summary>
        public static float NormalGaussian(float x, float sigma)
        {
            return (float)(Math.Exp(-x * x / (2 * sigma * sigma)) / (sigma * Math.Sqrt(2 * Math.PI)));
        }
    }
}
