/*
 * Maps a run-time type to a function that blends two boxed values of that type, so a tween can
 * animate values whose type is only known at run time. Numeric types blend in double and round
 * back, vectors and colours use their own operators, and any other type switches from the start
 * value to the end value.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Animation.Interpolators
{
    /// <summary>
    /// Blends a tweened value between its start and end for an eased time t (0 gives the start,
    /// 1 the end; easings may go past either end).
    /// </summary>
    public static class Interpolator
    {
        public delegate object InterpolateMethod(object from, object to, double t);

        /// <summary>
        /// Values are unboxed by exact cast, so each must be of the key type. Integer types are
        /// blended in double and rounded with Math.Round, which rounds halves to even: 0 to 5 at t
        /// = 0.5 gives 2.5, then 2. The uint entry turns b into double before subtracting, so 10 to
        /// 4 at t = 0.5 gives 10 - 3 = 7 rather than wrapping below zero. The vector, Color and
        /// Rectangle entries narrow t to float.
        /// </summary>
        private static readonly Dictionary<Type, InterpolateMethod> methods = new Dictionary<Type, InterpolateMethod>
        {
            [typeof(float)] = (a, b, t) => (float)((float)a + ((float)b - (float)a) * t),
            [typeof(double)] = (a, b, t) => (double)a + ((double)b - (double)a) * t,
            [typeof(int)] = (a, b, t) => (int)Math.Round((int)a + ((int)b - (int)a) * t),
            [typeof(uint)] = (a, b, t) => (uint)Math.Round((uint)a + ((double)(uint)b - (uint)a) * t),
            [typeof(long)] = (a, b, t) => (long)Math.Round((long)a + ((long)b - (long)a) * t),
            [typeof(short)] = (a, b, t) => (short)Math.Round((short)a + ((short)b - (short)a) * t),
            [typeof(byte)] = (a, b, t) => (byte)Math.Round((byte)a + ((byte)b - (byte)a) * t),
            [typeof(Vector2)] = (a, b, t) => (Vector2)a + ((Vector2)b - (Vector2)a) * (float)t,
            [typeof(Vector3)] = (a, b, t) => (Vector3)a + ((Vector3)b - (Vector3)a) * (float)t,
            [typeof(Vector4)] = (a, b, t) => (Vector4)a + ((Vector4)b - (Vector4)a) * (float)t,
            [typeof(Color)] = (a, b, t) => (Color)a + ((Color)b - (Color)a) * (float)t,
            [typeof(Color32)] = (a, b, t) => LerpColor32((Color32)a, (Color32)b, t),
            [typeof(Rectangle)] = (a, b, t) => LerpRectangle((Rectangle)a, (Rectangle)b, (float)t),
        };

        /// <summary>
        /// Types that cannot be blended jump from the start to the end value when t reaches 1.
        /// </summary>
        public static InterpolateMethod GetInterpolateMethod(Type type)
        {
            InterpolateMethod method;
            // The lookup is by exact type, so a nullable or derived type gets the fallback below.
            if (methods.TryGetValue(type, out method))
            {
                return method;
            }
            // With an overshooting easing, t can pass 1 before the end of the tween, so the value
            // may switch early.
            return (a, b, t) => t >= 1 ? b : a;
        }

        private static Color32 LerpColor32(Color32 a, Color32 b, double t)
        {
            return new Color32(LerpByte(a.R, b.R, t), LerpByte(a.G, b.G, t), LerpByte(a.B, b.B, t), LerpByte(a.A, b.A, t));
        }

        private static byte LerpByte(byte a, byte b, double t)
        {
            // Easings can push t outside 0..1, so the result is clamped: 200 to 250 at t = 1.2
            // gives 260, which is stored as 255.
            double v = Math.Round(a + (b - a) * t);
            return (byte)(v < 0 ? 0 : v > 255 ? 255 : v);
        }

        private static Rectangle LerpRectangle(Rectangle a, Rectangle b, float t)
        {
            return new Rectangle(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t, a.Width + (b.Width - a.Width) * t, a.Height + (b.Height - a.Height) * t);
        }
    }
}
