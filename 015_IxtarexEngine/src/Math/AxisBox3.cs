using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// An axis-aligned box given by its two corners (the native layout: MinEdge, then MaxEdge).
	/// Empty has MinEdge above MaxEdge, so a Union with it gives the other box.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct AxisBox3 : IEquatable<AxisBox3>
	{
		public Vector3 MinEdge;
		public Vector3 MaxEdge;

		public static readonly AxisBox3 Empty = new AxisBox3
		{
			MinEdge = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity),
			MaxEdge = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity),
		};

		public bool IsEmpty => MinEdge.X > MaxEdge.X || MinEdge.Y > MaxEdge.Y || MinEdge.Z > MaxEdge.Z;

		public Vector3 Center => (MinEdge + MaxEdge) * 0.5f;

		/// <summary>
		/// The full size along each axis, MaxEdge - MinEdge.
		/// </summary>
		public Vector3 Extent => MaxEdge - MinEdge;

		/// <summary>
		/// The eight corners; bit 0 of the index picks X from MaxEdge, bit 1 Y, bit 2 Z.
		/// </summary>
		public Vector3[] Points
		{
			get
			{
				var points = new Vector3[8];
				for (int i = 0; i < 8; i++)
				{
					points[i] = new Vector3(
						(i & 1) == 0 ? MinEdge.X : MaxEdge.X,
						(i & 2) == 0 ? MinEdge.Y : MaxEdge.Y,
						(i & 4) == 0 ? MinEdge.Z : MaxEdge.Z);
				}
				return points;
			}
		}

		/// <summary>
		/// The smallest box holding every point; no points give Empty.
		/// </summary>
		public static AxisBox3 FromPoints(IEnumerable<Vector3> points)
		{
			AxisBox3 box = Empty;
			foreach (var p in points)
				box = box.Add(p);
			return box;
		}

		/// <summary>
		/// The box with the two points as opposite corners, in any order.
		/// </summary>
		public static AxisBox3 FromPoints(Vector3 a, Vector3 b)
		{
			return Empty.Add(a).Add(b);
		}

		/// <summary>
		/// The cube of the given edge length centred on the point.
		/// </summary>
		public static AxisBox3 FromPointSize(Vector3 center, float size)
		{
			return FromPointSize(center, new Vector3(size, size, size));
		}

		/// <summary>
		/// The box of the given size centred on the point.
		/// </summary>
		public static AxisBox3 FromPointSize(Vector3 center, Vector3 size)
		{
			Vector3 half = size * 0.5f;
			return new AxisBox3 { MinEdge = center - half, MaxEdge = center + half };
		}

		private AxisBox3 Add(Vector3 p)
		{
			return new AxisBox3
			{
				MinEdge = new Vector3(System.Math.Min(MinEdge.X, p.X), System.Math.Min(MinEdge.Y, p.Y), System.Math.Min(MinEdge.Z, p.Z)),
				MaxEdge = new Vector3(System.Math.Max(MaxEdge.X, p.X), System.Math.Max(MaxEdge.Y, p.Y), System.Math.Max(MaxEdge.Z, p.Z)),
			};
		}

		/// <summary>
		/// The smallest box holding both; an empty box adds nothing.
		/// </summary>
		public static AxisBox3 Union(AxisBox3 a, AxisBox3 b)
		{
			if (a.IsEmpty)
				return b;
			if (b.IsEmpty)
				return a;
			return a.Add(b.MinEdge).Add(b.MaxEdge);
		}

		/// <summary>
		/// True when the point lies inside or on the box.
		/// </summary>
		public bool Contains(Vector3 p)
		{
			return p.X >= MinEdge.X && p.X <= MaxEdge.X
				&& p.Y >= MinEdge.Y && p.Y <= MaxEdge.Y
				&& p.Z >= MinEdge.Z && p.Z <= MaxEdge.Z;
		}

		/// <summary>
		/// True when b lies wholly inside or on this box; an empty b is inside any box.
		/// </summary>
		public bool Contains(AxisBox3 b)
		{
			return b.IsEmpty || (Contains(b.MinEdge) && Contains(b.MaxEdge));
		}

		/// <summary>
		/// True when the boxes overlap or touch; an empty box meets nothing.
		/// </summary>
		public bool Intersects(AxisBox3 b)
		{
			return !IsEmpty && !b.IsEmpty
				&& MinEdge.X <= b.MaxEdge.X && b.MinEdge.X <= MaxEdge.X
				&& MinEdge.Y <= b.MaxEdge.Y && b.MinEdge.Y <= MaxEdge.Y
				&& MinEdge.Z <= b.MaxEdge.Z && b.MinEdge.Z <= MaxEdge.Z;
		}

		public AxisBox3 Translate(Vector3 offset)
		{
			return new AxisBox3 { MinEdge = MinEdge + offset, MaxEdge = MaxEdge + offset };
		}

		/// <summary>
		/// Clips the segment from line.Start to line.End against the box. Returns false when no
		/// part of it is inside; otherwise entrance and exit are the first and last points of the
		/// segment inside the box (entrance is Start when Start is inside).
		/// </summary>
		public bool IntersectsWithSegment(Line3 line, out Vector3 entrance, out Vector3 exit)
		{
			entrance = exit = Vector3.NaN;
			if (IsEmpty)
				return false;
			Vector3 d = line.End - line.Start;
			float tMin = 0, tMax = 1;
			for (int axis = 0; axis < 3; axis++)
			{
				float start = line.Start[axis], dir = d[axis];
				float min = MinEdge[axis], max = MaxEdge[axis];
				if (dir == 0)
				{
					if (start < min || start > max)
						return false;
					continue;
				}
				float t0 = (min - start) / dir, t1 = (max - start) / dir;
				if (t0 > t1)
				{
					float t = t0;
					t0 = t1;
					t1 = t;
				}
				tMin = System.Math.Max(tMin, t0);
				tMax = System.Math.Min(tMax, t1);
				if (tMin > tMax)
					return false;
			}
			entrance = line.Start + d * tMin;
			exit = line.Start + d * tMax;
			return true;
		}

		public static bool operator ==(AxisBox3 a, AxisBox3 b) => a.MinEdge == b.MinEdge && a.MaxEdge == b.MaxEdge;
		public static bool operator !=(AxisBox3 a, AxisBox3 b) => !(a == b);

		public bool Equals(AxisBox3 other) => MinEdge.Equals(other.MinEdge) && MaxEdge.Equals(other.MaxEdge);

		public override bool Equals(object obj) => obj is AxisBox3 b && Equals(b);

		public override int GetHashCode() => HashCode.Combine(MinEdge, MaxEdge);

		public override string ToString() => MinEdge + " - " + MaxEdge;
	}
}
