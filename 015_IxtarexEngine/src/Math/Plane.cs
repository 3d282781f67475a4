using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The plane through Point, normal to Normal (a unit vector).
	/// </summary>
	public struct Plane
	{
		public Vector3 Point;
		public Vector3 Normal;

		public static Plane FromPointNormal(Vector3 point, Vector3 normal)
		{
			return new Plane { Point = point, Normal = normal.GetNormalized() };
		}

		/// <summary>
		/// The plane through three points; the normal is (b - a) x (c - a), so counterclockwise
		/// points face it.
		/// </summary>
		public static Plane FromPoints(Vector3 a, Vector3 b, Vector3 c)
		{
			return FromPointNormal(a, (b - a).Cross(c - a));
		}

		/// <summary>
		/// Where the infinite line through line.Start and line.End meets the plane; Vector3.NaN
		/// when they are parallel.
		/// </summary>
		public Vector3 IntersectWithLine(Line3 line)
		{
			Vector3 d = line.End - line.Start;
			float denominator = Normal.Dot(d);
			if (denominator == 0)
				return Vector3.NaN;
			return line.Start + d * (Normal.Dot(Point - line.Start) / denominator);
		}
	}
}
