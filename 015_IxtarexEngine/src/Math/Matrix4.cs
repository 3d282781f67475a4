using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Sixteen floats, row by row, M11 to M44; the native side reads it by pointer, so the layout
	/// must not change. Points are row vectors multiplied on the left: the translation lives in
	/// M41, M42, M43, and a * b applies a first, then b (scale * rotation * translation).
	/// m * v transforms v by m the same way.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Matrix4 : IEquatable<Matrix4>
	{
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		public static readonly Matrix4 Identity = new Matrix4(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);

		public static readonly Matrix4 NaN = new Matrix4(
			float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN,
			float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN);

		public Matrix4(float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24,
			float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44)
		{
			M11 = m11; M12 = m12; M13 = m13; M14 = m14;
			M21 = m21; M22 = m22; M23 = m23; M24 = m24;
			M31 = m31; M32 = m32; M33 = m33; M34 = m34;
			M41 = m41; M42 = m42; M43 = m43; M44 = m44;
		}

		/// <summary>
		/// row and col from 0 to 3: this[0, 0] is M11, this[3, 0] is M41.
		/// </summary>
		public unsafe float this[int row, int col]
		{
			get
			{
				if ((uint)row > 3 || (uint)col > 3)
					throw new IndexOutOfRangeException();
				fixed (float* m = &M11)
				{
					return m[row * 4 + col];
				}
			}
		}

		public static Matrix4 CreateScale(float scale)
		{
			return CreateScale(scale, scale, scale);
		}

		public static Matrix4 CreateScale(Vector3 scale)
		{
			return CreateScale(scale.X, scale.Y, scale.Z);
		}

		public static Matrix4 CreateScale(float x, float y, float z)
		{
			return new Matrix4(x, 0, 0, 0, 0, y, 0, 0, 0, 0, z, 0, 0, 0, 0, 1);
		}

		public static Matrix4 CreateTranslation(Vector3 translation)
		{
			return CreateTranslation(translation.X, translation.Y, translation.Z);
		}

		public static Matrix4 CreateTranslation(float x, float y, float z)
		{
			return new Matrix4(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, x, y, z, 1);
		}

		/// <summary>
		/// The same turn about Up as Quaternion.FromAngleAxis(angle, Vector3.Up).
		/// </summary>
		public static Matrix4 CreateRotationY(Angle angle)
		{
			float c = (float)System.Math.Cos(angle.Radians);
			float s = (float)System.Math.Sin(angle.Radians);
			return new Matrix4(c, 0, -s, 0, 0, 1, 0, 0, s, 0, c, 0, 0, 0, 0, 1);
		}

		public static Matrix4 FromQuaternion(Quaternion q)
		{
			float xx = q.X * q.X, yy = q.Y * q.Y, zz = q.Z * q.Z;
			float xy = q.X * q.Y, xz = q.X * q.Z, yz = q.Y * q.Z;
			float wx = q.W * q.X, wy = q.W * q.Y, wz = q.W * q.Z;
			return new Matrix4(
				1 - 2 * (yy + zz), 2 * (xy + wz), 2 * (xz - wy), 0,
				2 * (xy - wz), 1 - 2 * (xx + zz), 2 * (yz + wx), 0,
				2 * (xz + wy), 2 * (yz - wx), 1 - 2 * (xx + yy), 0,
				0, 0, 0, 1);
		}

		/// <summary>
		/// Splits a scale * rotation * translation matrix into its parts. A mirrored matrix gets a
		/// negative X scale; a zero scale leaves the rotation at Identity.
		/// </summary>
		public static void Decompose(Matrix4 m, out Vector3 scale, out Quaternion rotation, out Vector3 translation)
		{
			translation = new Vector3(m.M41, m.M42, m.M43);
			Vector3 x = new Vector3(m.M11, m.M12, m.M13);
			Vector3 y = new Vector3(m.M21, m.M22, m.M23);
			Vector3 z = new Vector3(m.M31, m.M32, m.M33);
			scale = new Vector3(x.Length, y.Length, z.Length);
			if (x.Cross(y).Dot(z) < 0)
			{
				scale.X = -scale.X;
				x = -x;
			}
			if (scale.X == 0 || scale.Y == 0 || scale.Z == 0)
			{
				rotation = Quaternion.Identity;
				return;
			}
			rotation = Quaternion.FromBasis(x.GetNormalized(), y.GetNormalized(), z.GetNormalized());
		}

		public static Matrix4 Transpose(Matrix4 m)
		{
			return new Matrix4(
				m.M11, m.M21, m.M31, m.M41,
				m.M12, m.M22, m.M32, m.M42,
				m.M13, m.M23, m.M33, m.M43,
				m.M14, m.M24, m.M34, m.M44);
		}

		/// <summary>
		/// Returns false for a singular matrix, and result is then NaN.
		/// </summary>
		public static bool Invert(Matrix4 m, out Matrix4 result)
		{
			// 2x2 minors of the top two rows (s) and of the bottom two rows (c).
			double s0 = (double)m.M11 * m.M22 - (double)m.M21 * m.M12;
			double s1 = (double)m.M11 * m.M23 - (double)m.M21 * m.M13;
			double s2 = (double)m.M11 * m.M24 - (double)m.M21 * m.M14;
			double s3 = (double)m.M12 * m.M23 - (double)m.M22 * m.M13;
			double s4 = (double)m.M12 * m.M24 - (double)m.M22 * m.M14;
			double s5 = (double)m.M13 * m.M24 - (double)m.M23 * m.M14;
			double c5 = (double)m.M33 * m.M44 - (double)m.M43 * m.M34;
			double c4 = (double)m.M32 * m.M44 - (double)m.M42 * m.M34;
			double c3 = (double)m.M32 * m.M43 - (double)m.M42 * m.M33;
			double c2 = (double)m.M31 * m.M44 - (double)m.M41 * m.M34;
			double c1 = (double)m.M31 * m.M43 - (double)m.M41 * m.M33;
			double c0 = (double)m.M31 * m.M42 - (double)m.M41 * m.M32;

			double det = s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0;
			if (det == 0 || double.IsNaN(det) || double.IsInfinity(det))
			{
				result = NaN;
				return false;
			}
			double k = 1 / det;
			result = new Matrix4(
				(float)((m.M22 * c5 - m.M23 * c4 + m.M24 * c3) * k),
				(float)((-m.M12 * c5 + m.M13 * c4 - m.M14 * c3) * k),
				(float)((m.M42 * s5 - m.M43 * s4 + m.M44 * s3) * k),
				(float)((-m.M32 * s5 + m.M33 * s4 - m.M34 * s3) * k),
				(float)((-m.M21 * c5 + m.M23 * c2 - m.M24 * c1) * k),
				(float)((m.M11 * c5 - m.M13 * c2 + m.M14 * c1) * k),
				(float)((-m.M41 * s5 + m.M43 * s2 - m.M44 * s1) * k),
				(float)((m.M31 * s5 - m.M33 * s2 + m.M34 * s1) * k),
				(float)((m.M21 * c4 - m.M22 * c2 + m.M24 * c0) * k),
				(float)((-m.M11 * c4 + m.M12 * c2 - m.M14 * c0) * k),
				(float)((m.M41 * s4 - m.M42 * s2 + m.M44 * s0) * k),
				(float)((-m.M31 * s4 + m.M32 * s2 - m.M34 * s0) * k),
				(float)((-m.M21 * c3 + m.M22 * c1 - m.M23 * c0) * k),
				(float)((m.M11 * c3 - m.M12 * c1 + m.M13 * c0) * k),
				(float)((-m.M41 * s3 + m.M42 * s1 - m.M43 * s0) * k),
				(float)((m.M31 * s3 - m.M32 * s1 + m.M33 * s0) * k));
			return true;
		}

		/// <summary>
		/// Row by row, M11 to M44.
		/// </summary>
		public float[] ToArray()
		{
			return new float[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
		}

		/// <summary>
		/// The point v (w = 1) transformed by this matrix, divided by the resulting w when it is
		/// not 1.
		/// </summary>
		internal Vector3 TransformCoord(Vector3 v)
		{
			Vector4 r = this * new Vector4(v, 1);
			return r.W == 1 || r.W == 0 ? r.XYZ : r.XYZ / r.W;
		}

		public static Matrix4 operator *(Matrix4 a, Matrix4 b)
		{
			return new Matrix4(
				a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41,
				a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42,
				a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43,
				a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44,
				a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41,
				a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42,
				a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43,
				a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44,
				a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41,
				a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42,
				a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43,
				a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44,
				a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41,
				a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42,
				a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43,
				a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44);
		}

		/// <summary>
		/// v transformed by m (the row vector v times m).
		/// </summary>
		public static Vector4 operator *(Matrix4 m, Vector4 v)
		{
			return new Vector4(
				v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + v.W * m.M41,
				v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + v.W * m.M42,
				v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + v.W * m.M43,
				v.X * m.M14 + v.Y * m.M24 + v.Z * m.M34 + v.W * m.M44);
		}

		/// <summary>
		/// The direction v transformed by m: rotation and scale only, no translation (w = 0).
		/// </summary>
		public static Vector3 operator *(Matrix4 m, Vector3 v)
		{
			return (m * new Vector4(v, 0)).XYZ;
		}

		public static bool operator ==(Matrix4 a, Matrix4 b) => a.Equals(b);
		public static bool operator !=(Matrix4 a, Matrix4 b) => !a.Equals(b);

		public bool Equals(Matrix4 other)
		{
			return M11 == other.M11 && M12 == other.M12 && M13 == other.M13 && M14 == other.M14
				&& M21 == other.M21 && M22 == other.M22 && M23 == other.M23 && M24 == other.M24
				&& M31 == other.M31 && M32 == other.M32 && M33 == other.M33 && M34 == other.M34
				&& M41 == other.M41 && M42 == other.M42 && M43 == other.M43 && M44 == other.M44;
		}

		public override bool Equals(object obj) => obj is Matrix4 m && Equals(m);

		public override int GetHashCode()
		{
			var hash = new HashCode();
			foreach (float f in ToArray())
				hash.Add(f);
			return hash.ToHashCode();
		}
	}
}
