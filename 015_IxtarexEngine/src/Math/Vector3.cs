using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Three floats, X, Y, Z; the native side reads it by pointer, so the layout must not change.
	/// World axes are right-handed with Y up: Right is +X, Up is +Y and Front is -Z.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Vector3 : IEquatable<Vector3>
	{
		public float X;
		public float Y;
		public float Z;

		public static readonly Vector3 Zero = new Vector3(0, 0, 0);
		public static readonly Vector3 One = new Vector3(1, 1, 1);
		public static readonly Vector3 NaN = new Vector3(float.NaN, float.NaN, float.NaN);
		public static readonly Vector3 Right = new Vector3(1, 0, 0);
		public static readonly Vector3 Left = new Vector3(-1, 0, 0);
		public static readonly Vector3 Up = new Vector3(0, 1, 0);
		public static readonly Vector3 Down = new Vector3(0, -1, 0);
		public static readonly Vector3 Front = new Vector3(0, 0, -1);
		public static readonly Vector3 Back = new Vector3(0, 0, 1);

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public Vector3(Vector2 xy, float z)
		{
			X = xy.X;
			Y = xy.Y;
			Z = z;
		}

		/// <summary>
		/// 0 is X, 1 is Y, 2 is Z.
		/// </summary>
		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return X;
					case 1: return Y;
					case 2: return Z;
					default: throw new IndexOutOfRangeException();
				}
			}
			set
			{
				switch (index)
				{
					case 0: X = value; break;
					case 1: Y = value; break;
					case 2: Z = value; break;
					default: throw new IndexOutOfRangeException();
				}
			}
		}

		public bool IsZero => X == 0 && Y == 0 && Z == 0;

		public bool IsNaN => float.IsNaN(X) || float.IsNaN(Y) || float.IsNaN(Z);

		public float LengthSq => X * X + Y * Y + Z * Z;

		public float Length => (float)System.Math.Sqrt(LengthSq);

		/// <summary>
		/// Two of the components in another order, e.g. v.Sizzle.YX is (v.Y, v.X).
		/// </summary>
		public Swizzle Sizzle => new Swizzle(this);

		public struct Swizzle
		{
			private readonly Vector3 v;

			public Swizzle(Vector3 v)
			{
				this.v = v;
			}

			public Vector2 XY => new Vector2(v.X, v.Y);
			public Vector2 YX => new Vector2(v.Y, v.X);
		}

		public float Dot(Vector3 v)
		{
			return X * v.X + Y * v.Y + Z * v.Z;
		}

		public static float Dot(Vector3 a, Vector3 b)
		{
			return a.Dot(b);
		}

		/// <summary>
		/// Right-handed: Right.Cross(Up) is Back.
		/// </summary>
		public Vector3 Cross(Vector3 v)
		{
			return new Vector3(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
		}

		public static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return a.Cross(b);
		}

		public float Distance(Vector3 v)
		{
			return (this - v).Length;
		}

		public static float Distance(Vector3 a, Vector3 b)
		{
			return (a - b).Length;
		}

		public float DistanceSq(Vector3 v)
		{
			return (this - v).LengthSq;
		}

		public static float DistanceSq(Vector3 a, Vector3 b)
		{
			return (a - b).LengthSq;
		}

		/// <summary>
		/// A zero vector stays zero.
		/// </summary>
		public Vector3 GetNormalized()
		{
			float length = Length;
			return length > 0 ? this / length : this;
		}

		public void Normalize()
		{
			this = GetNormalized();
		}

		public static Vector3 Normalize(Vector3 v)
		{
			return v.GetNormalized();
		}

		/// <summary>
		/// Keeps the direction; a zero vector stays zero.
		/// </summary>
		public void SetLength(float length)
		{
			this = GetNormalized() * length;
		}

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			return a + (b - a) * t;
		}

		/// <summary>
		/// The unsigned angle between the two directions, 0 to pi. A zero vector gives 0.
		/// </summary>
		public Angle AngleBetween(Vector3 v)
		{
			return AngleBetween(this, v);
		}

		public static Angle AngleBetween(Vector3 a, Vector3 b)
		{
			return Angle.FromRadians((float)System.Math.Atan2(a.Cross(b).Length, a.Dot(b)));
		}

		/// <summary>
		/// The signed angle that turns from onto to about axis, both seen in the plane normal to
		/// the axis; positive is counterclockwise looking down the axis (right-handed), so from
		/// Front to Left about Up is +90 degrees.
		/// </summary>
		public static Angle AngleAroundAxis(Vector3 from, Vector3 to, Vector3 axis)
		{
			Vector3 n = axis.GetNormalized();
			Vector3 a = from - n * from.Dot(n);
			Vector3 b = to - n * to.Dot(n);
			return Angle.FromRadians((float)System.Math.Atan2(n.Dot(a.Cross(b)), a.Dot(b)));
		}

		/// <summary>
		/// Transforms the point by m, translation included (row vector times matrix).
		/// </summary>
		public static Vector3 Transform(Vector3 v, Matrix4 m)
		{
			return m.TransformCoord(v);
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		public static Vector3 operator -(Vector3 v) => new Vector3(-v.X, -v.Y, -v.Z);
		public static Vector3 operator *(Vector3 a, Vector3 b) => new Vector3(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
		public static Vector3 operator *(Vector3 v, float s) => new Vector3(v.X * s, v.Y * s, v.Z * s);
		public static Vector3 operator *(float s, Vector3 v) => new Vector3(v.X * s, v.Y * s, v.Z * s);
		public static Vector3 operator /(Vector3 a, Vector3 b) => new Vector3(a.X / b.X, a.Y / b.Y, a.Z / b.Z);
		public static Vector3 operator /(Vector3 v, float s) => new Vector3(v.X / s, v.Y / s, v.Z / s);
		public static bool operator ==(Vector3 a, Vector3 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

		public bool Equals(Vector3 other) => X.Equals(other.X) && Y.Equals(other.Y) && Z.Equals(other.Z);

		public override bool Equals(object obj) => obj is Vector3 v && Equals(v);

		public override int GetHashCode() => HashCode.Combine(X, Y, Z);

		/// <summary>
		/// Written as "[x; y; z]", the form script values are read back in.
		/// </summary>
		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "[{0}; {1}; {2}]", X, Y, Z);
		}
	}
}
