using System;
using Ixtarex.Engine;

namespace Game.Utils.Extensions
{
    /// <summary>
    /// Rotations from Euler angles about the world's X, Y and Z axes: Z turns first, then X, then
    /// Y, so Y is the heading, X the pitch and Z the roll.
    /// </summary>
    public static class GameExQuat
    {
        private static readonly Vector3 AxisX = new Vector3(1, 0, 0);
        private static readonly Vector3 AxisY = new Vector3(0, 1, 0);
        private static readonly Vector3 AxisZ = new Vector3(0, 0, 1);

        public static Quaternion FromEuler(Angle x, Angle y, Angle z)
            => Quaternion.FromAngleAxis(y, AxisY) * Quaternion.FromAngleAxis(x, AxisX) * Quaternion.FromAngleAxis(z, AxisZ);

        public static Quaternion FromEulerDeg(Vector3 degrees)
            => FromEuler(Angle.FromDegrees(degrees.X), Angle.FromDegrees(degrees.Y), Angle.FromDegrees(degrees.Z));

        /// <summary>
        /// The inverse of FromEulerDeg: X in [-90, 90], Y and Z in (-180, 180].
        /// </summary>
        public static Vector3 ToEulerDeg(Quaternion q)
        {
            double sinX = Math.Max(-1.0, Math.Min(1.0, 2.0 * (q.W * q.X - q.Y * q.Z)));
            double x = Math.Asin(sinX);
            double y = Math.Atan2(2.0 * (q.W * q.Y + q.X * q.Z), 1.0 - 2.0 * (q.X * q.X + q.Y * q.Y));
            double z = Math.Atan2(2.0 * (q.W * q.Z + q.X * q.Y), 1.0 - 2.0 * (q.X * q.X + q.Z * q.Z));
            const double toDeg = 180.0 / Math.PI;
            return new Vector3((float)(x * toDeg), (float)(y * toDeg), (float)(z * toDeg));
        }
    }
}
