using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Two floats, X then Y; the native side reads it by pointer, so the layout must not change.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Vector2 : IEquatable<Vector2>
	{
		public float X;
		public float Y;

		public static readonly Vector2 Zero = new Vector2(0, 0);
		public static readonly Vector2 One = new Vector2(1, 1);

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// Keeps X and Y of a Vector3 and drops Z.
		/// </summary>
		public Vector2(Vector3 v)
		{
			X = v.X;
			Y = v.Y;
		}

		/// <summary>
		/// 0 is X, 1 is Y.
		/// </summary>
		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return X;
					case 1: return Y;
					default: throw new IndexOutOfRangeException();
				}
			}
			set
			{
				switch (index)
				{
					case 0: X = value; break;
					case 1: Y = value; break;
					default: throw new IndexOutOfRangeException();
				}
			}
		}

		public bool IsZero => X == 0 && Y == 0;

		public bool IsNaN => float.IsNaN(X) || float.IsNaN(Y);

		public float LengthSq => X * X + Y * Y;

		public float Length => (float)System.Math.Sqrt(LengthSq);

		/// <summary>
		/// The vector turned a quarter turn counterclockwise: (x, y) gives (-y, x).
		/// </summary>
		public Vector2 Perpendicular => new Vector2(-Y, X);

		public float Dot(Vector2 v)
		{
			return X * v.X + Y * v.Y;
		}

		/// <summary>
		/// The Z of the 3D cross product: positive when v turns counterclockwise from this.
		/// </summary>
		public float Cross(Vector2 v)
		{
			return X * v.Y - Y * v.X;
		}

		public float DistanceSq(Vector2 v)
		{
			return (this - v).LengthSq;
		}

		/// <summary>
		/// A zero vector stays zero.
		/// </summary>
		public Vector2 GetNormalized()
		{
			float length = Length;
			return length > 0 ? this / length : this;
		}

		public void Normalize()
		{
			this = GetNormalized();
		}

		/// <summary>
		/// Keeps the direction; a zero vector stays zero.
		/// </summary>
		public void SetLength(float length)
		{
			this = GetNormalized() * length;
		}

		public static Vector2 Abs(Vector2 v)
		{
			return new Vector2(System.Math.Abs(v.X), System.Math.Abs(v.Y));
		}

		/// <summary>
		/// Turns v counterclockwise by the angle: a quarter turn maps (1, 0) to (0, 1).
		/// </summary>
		public static Vector2 Rotate(Vector2 v, Angle angle)
		{
			float c = (float)System.Math.Cos(angle.Radians);
			float s = (float)System.Math.Sin(angle.Radians);
			return new Vector2(v.X * c - v.Y * s, v.X * s + v.Y * c);
		}

		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);
		public static Vector2 operator -(Vector2 v) => new Vector2(-v.X, -v.Y);
		public static Vector2 operator *(Vector2 a, Vector2 b) => new Vector2(a.X * b.X, a.Y * b.Y);
		public static Vector2 operator *(Vector2 v, float s) => new Vector2(v.X * s, v.Y * s);
		public static Vector2 operator *(float s, Vector2 v) => new Vector2(v.X * s, v.Y * s);
		public static Vector2 operator /(Vector2 a, Vector2 b) => new Vector2(a.X / b.X, a.Y / b.Y);
		public static Vector2 operator /(Vector2 v, float s) => new Vector2(v.X / s, v.Y / s);
		public static bool operator ==(Vector2 a, Vector2 b) => a.X == b.X && a.Y == b.Y;
		public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);

		public bool Equals(Vector2 other) => X.Equals(other.X) && Y.Equals(other.Y);

		public override bool Equals(object obj) => obj is Vector2 v && Equals(v);

		public override int GetHashCode() => HashCode.Combine(X, Y);

		/// <summary>
		/// Written as "[x; y]", the form script values are read back in.
		/// </summary>
		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "[{0}; {1}]", X, Y);
		}
	}
}
