using System;
using System.Globalization;

namespace Ixtarex.Engine
{
	/// <summary>
	/// How Angle.Normalize wraps an angle.
	/// </summary>
	public enum AngleNormalizeMode
	{
		/// <summary>
		/// Into [0, 2 pi).
		/// </summary>
		Repeat,

		/// <summary>
		/// Into [-pi, pi).
		/// </summary>
		MinusPiToPi,

		/// <summary>
		/// The same range as MinusPiToPi, named in degrees.
		/// </summary>
		PlusMinus180 = MinusPiToPi,
	}

	/// <summary>
	/// An angle stored in radians.
	/// </summary>
	public struct Angle : IEquatable<Angle>, IComparable<Angle>
	{
		private const float DegToRad = (float)(System.Math.PI / 180.0);
		private const float RadToDeg = (float)(180.0 / System.Math.PI);

		private float radians;

		public static readonly Angle Zero = new Angle();
		public static readonly Angle Pi = FromRadians((float)System.Math.PI);
		public static readonly Angle Tau = FromRadians((float)(2 * System.Math.PI));

		public float Radians
		{
			get { return radians; }
			set { radians = value; }
		}

		public float Degrees
		{
			get { return radians * RadToDeg; }
			set { radians = value * DegToRad; }
		}

		public static Angle FromRadians(float radians)
		{
			return new Angle { radians = radians };
		}

		public static Angle FromDegrees(float degrees)
		{
			return new Angle { radians = degrees * DegToRad };
		}

		/// <summary>
		/// The same direction wrapped into the mode's range, e.g. 270 degrees gives -90 with
		/// MinusPiToPi and -90 gives 270 with Repeat.
		/// </summary>
		public Angle Normalize(AngleNormalizeMode mode)
		{
			double tau = 2 * System.Math.PI;
			double r = radians % tau;
			if (r < 0)
				r += tau;
			// A whole number of turns stored as a float can miss 2 pi by a hair; that is 0.
			if (tau - r < 1e-6)
				r = 0;
			if (mode == AngleNormalizeMode.MinusPiToPi && r >= System.Math.PI)
				r -= tau;
			return FromRadians((float)r);
		}

		public Angle Clamp(Angle min, Angle max)
		{
			if (radians < min.radians)
				return min;
			if (radians > max.radians)
				return max;
			return this;
		}

		public static Angle operator +(Angle a, Angle b) => FromRadians(a.radians + b.radians);
		public static Angle operator -(Angle a, Angle b) => FromRadians(a.radians - b.radians);
		public static Angle operator -(Angle a) => FromRadians(-a.radians);
		public static Angle operator *(Angle a, float s) => FromRadians(a.radians * s);
		public static Angle operator *(float s, Angle a) => FromRadians(a.radians * s);
		public static Angle operator /(Angle a, float s) => FromRadians(a.radians / s);
		public static float operator /(Angle a, Angle b) => a.radians / b.radians;
		public static bool operator <(Angle a, Angle b) => a.radians < b.radians;
		public static bool operator >(Angle a, Angle b) => a.radians > b.radians;
		public static bool operator <=(Angle a, Angle b) => a.radians <= b.radians;
		public static bool operator >=(Angle a, Angle b) => a.radians >= b.radians;
		public static bool operator ==(Angle a, Angle b) => a.radians == b.radians;
		public static bool operator !=(Angle a, Angle b) => a.radians != b.radians;

		public int CompareTo(Angle other) => radians.CompareTo(other.radians);

		public bool Equals(Angle other) => radians.Equals(other.radians);

		public override bool Equals(object obj) => obj is Angle a && Equals(a);

		public override int GetHashCode() => radians.GetHashCode();

		public override string ToString()
		{
			return Degrees.ToString(CultureInfo.InvariantCulture) + "°";
		}
	}
}
