using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// An axis-aligned rectangle given by its two corners; native code reads and writes it by
	/// pointer (viewports, scissors), so the layout, MinEdge then MaxEdge, must not change.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct AxisBox2 : IEquatable<AxisBox2>
	{
		public Vector2 MinEdge;
		public Vector2 MaxEdge;

		/// <summary>
		/// The box with the two points as opposite corners, in any order.
		/// </summary>
		public static AxisBox2 FromPoints(Vector2 a, Vector2 b)
		{
			return new AxisBox2
			{
				MinEdge = new Vector2(System.Math.Min(a.X, b.X), System.Math.Min(a.Y, b.Y)),
				MaxEdge = new Vector2(System.Math.Max(a.X, b.X), System.Math.Max(a.Y, b.Y)),
			};
		}

		/// <summary>
		/// Takes min and max as they are, for callers that already know which is which.
		/// </summary>
		public static AxisBox2 FromOrderedPoints(Vector2 min, Vector2 max)
		{
			return new AxisBox2 { MinEdge = min, MaxEdge = max };
		}

		public static bool operator ==(AxisBox2 a, AxisBox2 b) => a.MinEdge == b.MinEdge && a.MaxEdge == b.MaxEdge;
		public static bool operator !=(AxisBox2 a, AxisBox2 b) => !(a == b);

		public bool Equals(AxisBox2 other) => MinEdge.Equals(other.MinEdge) && MaxEdge.Equals(other.MaxEdge);

		public override bool Equals(object obj) => obj is AxisBox2 b && Equals(b);

		public override int GetHashCode() => HashCode.Combine(MinEdge, MaxEdge);

		public override string ToString() => MinEdge + " - " + MaxEdge;
	}
}
