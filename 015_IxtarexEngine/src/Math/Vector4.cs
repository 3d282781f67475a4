/*
 * Stores a four-float vector and offers component access, a three-component view, a dot product
 * and componentwise arithmetic. Every operator returns a new value; only the indexer setter and
 * the XYZ setter change a vector in place. NaN is a ready-made all-NaN value that IsNaN detects.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Four floats, X, Y, Z, W; passed to the native side by value, so the layout must not change.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Vector4 : IEquatable<Vector4>
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public static readonly Vector4 Zero = new Vector4(0, 0, 0, 0);
		public static readonly Vector4 NaN = new Vector4(float.NaN, float.NaN, float.NaN, float.NaN);

		public Vector4(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		/// <summary>
		/// Widens a Vector3, e.g. (1, 2, 3) with w 1 gives [1; 2; 3; 1].
		/// </summary>
		public Vector4(Vector3 xyz, float w)
		{
			X = xyz.X;
			Y = xyz.Y;
			Z = xyz.Z;
			W = w;
		}

		/// <summary>
		/// The getter builds a new Vector3, so changes must go through the setter, which leaves W
		/// untouched.
		/// </summary>
		public Vector3 XYZ
		{
			get { return new Vector3(X, Y, Z); }
			set
			{
				X = value.X;
				Y = value.Y;
				Z = value.Z;
			}
		}

		/// <summary>
		/// 0 is X, 1 is Y, 2 is Z, 3 is W.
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
					case 3: return W;
					// Any index outside 0 to 3, negatives included, throws rather than wrapping.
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
					case 3: W = value; break;
					default: throw new IndexOutOfRangeException();
				}
			}
		}

		/// <summary>
		/// True when at least one component is NaN, not only for the NaN constant.
		/// </summary>
		public bool IsNaN => float.IsNaN(X) || float.IsNaN(Y) || float.IsNaN(Z) || float.IsNaN(W);

		public float Dot(Vector4 v)
		{
			// Sums all four products, W included: [1; 2; 3; 4] dot [1; 1; 1; 1] is 10.
			return X * v.X + Y * v.Y + Z * v.Z + W * v.W;
		}

		public static Vector4 operator +(Vector4 a, Vector4 b) => new Vector4(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
		public static Vector4 operator -(Vector4 a, Vector4 b) => new Vector4(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W);
		public static Vector4 operator -(Vector4 v) => new Vector4(-v.X, -v.Y, -v.Z, -v.W);
		/// <summary>
		/// Componentwise, not a dot product: [1; 2; 3; 4] * [2; 2; 2; 2] is [2; 4; 6; 8].
		/// </summary>
		public static Vector4 operator *(Vector4 a, Vector4 b) => new Vector4(a.X * b.X, a.Y * b.Y, a.Z * b.Z, a.W * b.W);
		public static Vector4 operator *(Vector4 v, float s) => new Vector4(v.X * s, v.Y * s, v.Z * s, v.W * s);
		public static Vector4 operator *(float s, Vector4 v) => new Vector4(v.X * s, v.Y * s, v.Z * s, v.W * s);
		/// <summary>
		/// A zero divisor gives infinities or NaN per component, with no exception.
		/// </summary>
		public static Vector4 operator /(Vector4 v, float s) => new Vector4(v.X / s, v.Y / s, v.Z / s, v.W / s);
		/// <summary>
		/// Float == makes a vector holding NaN unequal to itself, while Equals uses float.Equals
		/// and counts such vectors equal; GetHashCode agrees with Equals.
		/// </summary>
		public static bool operator ==(Vector4 a, Vector4 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
		public static bool operator !=(Vector4 a, Vector4 b) => !(a == b);

		public bool Equals(Vector4 other) => X.Equals(other.X) && Y.Equals(other.Y) && Z.Equals(other.Z) && W.Equals(other.W);

		public override bool Equals(object obj) => obj is Vector4 v && Equals(v);

		public override int GetHashCode() => HashCode.Combine(X, Y, Z, W);

		public override string ToString()
		{
			// Invariant culture keeps '.' as the decimal mark on every locale, e.g. [1.5; 0; 0;
			// 1].
			return string.Format(CultureInfo.InvariantCulture, "[{0}; {1}; {2}; {3}]", X, Y, Z, W);
		}
	}
}
