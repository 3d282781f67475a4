using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A segment from Start to End; also used as a ray or an infinite line through both points.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Line3 : IEquatable<Line3>
	{
		public Vector3 Start;
		public Vector3 End;

		public Line3(Vector3 start, Vector3 end)
		{
			Start = start;
			End = end;
		}

		public static Line3 FromPoints(Vector3 start, Vector3 end)
		{
			return new Line3(start, end);
		}

		/// <summary>
		/// The segment from point to point + direction, so the direction's length is the
		/// segment's.
		/// </summary>
		public static Line3 FromPointDirection(Vector3 point, Vector3 direction)
		{
			return new Line3(point, point + direction);
		}

		public Vector3 NormalizedDirection => (End - Start).GetNormalized();

		/// <summary>
		/// The foot of the perpendicular from p on the infinite line; a zero-length line gives
		/// Start.
		/// </summary>
		public Vector3 ProjectPoint(Vector3 p)
		{
			Vector3 d = End - Start;
			float lengthSq = d.LengthSq;
			if (lengthSq == 0)
				return Start;
			return Start + d * ((p - Start).Dot(d) / lengthSq);
		}

		public static bool operator ==(Line3 a, Line3 b) => a.Start == b.Start && a.End == b.End;
		public static bool operator !=(Line3 a, Line3 b) => !(a == b);

		public bool Equals(Line3 other) => Start.Equals(other.Start) && End.Equals(other.End);

		public override bool Equals(object obj) => obj is Line3 l && Equals(l);

		public override int GetHashCode() => HashCode.Combine(Start, End);

		public override string ToString() => Start + " - " + End;
	}
}
