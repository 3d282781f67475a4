/*
 * Holds a 4x4 float matrix in 16 contiguous row-major fields and builds, combines and takes apart
 * transforms with it, with translation in the fourth column (M14, M24, M34) so points act as
 * column vectors. The matrix * operator applies its left operand first, so the combined builders
 * equal chains of the simpler ones written in application order. A 2D subset (M11, M12, M14, M21,
 * M22, M24) is shared by the float[] constructor, To2dArray and the Vector2 and Rectangle
 * operators. The indexer relies on the explicit layout for pointer access, and IFastAccess exposes
 * each field by token 1 to 16.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Ixtarex.Aspects;
using Ixtarex.Engine.Templates;
using Ixtarex.Engine;

namespace Ixtarex.Engine.UI.Flash.Geom
{
	[StructLayout(LayoutKind.Explicit)]
	[FastAccess]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public partial struct Matrix : IFastAccess
	{
		/// <summary>
		/// Explicit offsets place the 16 floats 4 bytes apart in row-major order, M11 at 0 through
		/// M44 at 60; the indexer's pointer arithmetic depends on this.
		/// </summary>
		[FieldOffset(0)]
		public float M11;
		[FieldOffset(4)]
		public float M12;
		[FieldOffset(8)]
		public float M13;
		[FieldOffset(12)]
		public float M14;
		[FieldOffset(16)]
		public float M21;
		[FieldOffset(20)]
		public float M22;
		[FieldOffset(24)]
		public float M23;
		[FieldOffset(28)]
		public float M24;
		[FieldOffset(32)]
		public float M31;
		[FieldOffset(36)]
		public float M32;
		[FieldOffset(40)]
		public float M33;
		[FieldOffset(44)]
		public float M34;
		[FieldOffset(48)]
		public float M41;
		[FieldOffset(52)]
		public float M42;
		[FieldOffset(56)]
		public float M43;
		[FieldOffset(60)]
		public float M44;

		public static readonly Matrix Identity = new Matrix(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);

		public Matrix(float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24, float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44)
		{
			M11 = m11;
			M12 = m12;
			M13 = m13;
			M14 = m14;

			M21 = m21;
			M22 = m22;
			M23 = m23;
			M24 = m24;

			M31 = m31;
			M32 = m32;
			M33 = m33;
			M34 = m34;

			M41 = m41;
			M42 = m42;
			M43 = m43;
			M44 = m44;
		}

		[Obsolete("Use Matrix.ScaleRotationTranslationMatrix")]
		public Matrix(Vector3 s, Vector3 r, Vector3 t)
		{
			// Assigns the whole struct at once from the static builder.
			this = ScaleRotationTranslationMatrix(s, r, t);
		}

		/// <summary>
		/// Maps (row, col) to the flat index row * 4 + col, so [1, 3] is M24. Neither index is
		/// range-checked; callers must keep both in 0..3.
		/// </summary>
		public float this[int row, int col]
		{
			get { return GetIndex(this, row * 4 + col); }
			set { SetIndex(ref this, row * 4 + col, value); }
		}

		static unsafe float GetIndex(Matrix m, int index)
		{
			// m is a by-value copy on the stack, so its address can be taken without pinning.
			float* mindex = (float*)&m;
			return mindex[index];
		}

		/// <summary>
		/// Writes through the reference, so the caller's matrix changes.
		/// </summary>
		static unsafe void SetIndex(ref Matrix m, int index, float value)
		{
			// fixed pins the referenced matrix, which may live inside a heap object, while the
			// pointer writes into it.
			fixed (Matrix* pm = &m)
			{
				((float*)pm)[index] = value;
			}
		}

		public Matrix(float[] data)
		{
			// Starts from Identity, then reads six values as 2D affine entries in the order
			// To2dArray writes them. data needs at least six elements or the array access throws;
			// extra ones are ignored.
			this = Identity;
			int i = 0;
			M11 = data[i++];
			M12 = data[i++];
			M14 = data[i++];
			M21 = data[i++];
			M22 = data[i++];
			M24 = data[i++];
		}

		public static Matrix operator *(Matrix lhs, float s)
		{
			return new Matrix(lhs.M11 * s, lhs.M12 * s, lhs.M13 * s, lhs.M14 * s, lhs.M21 * s, lhs.M22 * s, lhs.M23 * s, lhs.M24 * s, lhs.M31 * s, lhs.M32 * s, lhs.M33 * s, lhs.M34 * s, lhs.M41 * s, lhs.M42 * s, lhs.M43 * s, lhs.M44 * s);
		}

		public static Matrix operator *(float s, Matrix lhs)
		{
			return lhs * s;
		}
		public static Matrix operator /(Matrix m, float s)
		{
			// s = 0 gives infinite or NaN entries rather than an exception.
			return m * (1 / s);
		}

		public static Matrix operator *(Matrix left, Matrix right)
		{
			// Each entry is a row of right dotted with a column of left, the conventional product
			// right·left. So (left * right) * v applies left first: TranslationMatrix(t) *
			// ScaleMatrix(s) moves by t and then scales the moved point.
			return new Matrix
			{
				M11 = right.M11 * left.M11 + right.M12 * left.M21 + right.M13 * left.M31 + right.M14 * left.M41,
				M12 = right.M11 * left.M12 + right.M12 * left.M22 + right.M13 * left.M32 + right.M14 * left.M42,
				M13 = right.M11 * left.M13 + right.M12 * left.M23 + right.M13 * left.M33 + right.M14 * left.M43,
				M14 = right.M11 * left.M14 + right.M12 * left.M24 + right.M13 * left.M34 + right.M14 * left.M44,

				M21 = right.M21 * left.M11 + right.M22 * left.M21 + right.M23 * left.M31 + right.M24 * left.M41,
				M22 = right.M21 * left.M12 + right.M22 * left.M22 + right.M23 * left.M32 + right.M24 * left.M42,
				M23 = right.M21 * left.M13 + right.M22 * left.M23 + right.M23 * left.M33 + right.M24 * left.M43,
				M24 = right.M21 * left.M14 + right.M22 * left.M24 + right.M23 * left.M34 + right.M24 * left.M44,

				M31 = right.M31 * left.M11 + right.M32 * left.M21 + right.M33 * left.M31 + right.M34 * left.M41,
				M32 = right.M31 * left.M12 + right.M32 * left.M22 + right.M33 * left.M32 + right.M34 * left.M42,
				M33 = right.M31 * left.M13 + right.M32 * left.M23 + right.M33 * left.M33 + right.M34 * left.M43,
				M34 = right.M31 * left.M14 + right.M32 * left.M24 + right.M33 * left.M34 + right.M34 * left.M44,

				M41 = right.M41 * left.M11 + right.M42 * left.M21 + right.M43 * left.M31 + right.M44 * left.M41,
				M42 = right.M41 * left.M12 + right.M42 * left.M22 + right.M43 * left.M32 + right.M44 * left.M42,
				M43 = right.M41 * left.M13 + right.M42 * left.M23 + right.M43 * left.M33 + right.M44 * left.M43,
				M44 = right.M41 * left.M14 + right.M42 * left.M24 + right.M43 * left.M34 + right.M44 * left.M44,

			};
		}

		public Matrix Transposed()
		{
			return new Matrix
					(
					M11, M21, M31, M41,
					M12, M22, M32, M42,
					M13, M23, M33, M43,
					M14, M24, M34, M44
					);
		}

		public float Determinant()
		{

			// Cofactor expansion along the first row: a0..a5 are the six 2x2 minors of rows 3 and
			// 4, and b holds the signed cofactors of M11..M14.
			float a0 = M33 * M44 - M43 * M34;
			float a1 = M32 * M44 - M42 * M34;
			float a2 = M32 * M43 - M42 * M33;
			float a3 = M31 * M44 - M41 * M34;
			float a4 = M31 * M43 - M41 * M33;
			float a5 = M31 * M42 - M41 * M32;

			Vector4 b = new Vector4(M22 * a0 - M23 * a1 + M24 * a2, -(M21 * a0 - M23 * a3 + M24 * a4), M21 * a1 - M22 * a3 + M24 * a5, -(M21 * a2 - M22 * a4 + M23 * a5));

			return M11 * b.X + M12 * b.Y + M13 * b.Z + M14 * b.W;
		}

		public Matrix Inverse()
		{

			float a = M11;
			float b = M12;
			float c = M13;
			float d = M14;

			float e = M21;
			float f = M22;
			float g = M23;
			float h = M24;

			float i = M31;
			float j = M32;
			float k = M33;
			float l = M34;

			float m = M41;
			float n = M42;
			float o = M43;
			float p = M44;

			// Adjugate method: x, y, z, aa are first-row cofactors, bb the determinant, and each
			// cofactor C(i,j) times cc goes to entry (j,i). Minors come from rows 3 and 4 (q..w),
			// 2 and 4 (dd..ii), 2 and 3 (jj..oo). A zero determinant makes cc infinite and the
			// entries infinite or NaN.
			float q = k * p - l * o;
			float r = j * p - l * n;
			float s = j * o - k * n;

			float t = i * p - l * m;
			float v = i * o - k * m;
			float w = i * n - j * m;

			float x = f * q - g * r + h * s;
			float y = -(e * q - g * t + h * v);
			float z = e * r - f * t + h * w;
			float aa = -(e * s - f * v + g * w);

			float bb = a * x + b * y + c * z + d * aa;
			float cc = 1f / bb;

			// All 16 fields of this unassigned struct local are written below, which the compiler
			// requires before it is returned.
			Matrix r1;
			r1.M11 = x * cc;
			r1.M21 = y * cc;
			r1.M31 = z * cc;
			r1.M41 = aa * cc;

			r1.M12 = -(b * q - c * r + d * s) * cc;
			r1.M22 = (a * q - c * t + d * v) * cc;
			r1.M32 = -(a * r - b * t + d * w) * cc;
			r1.M42 = (a * s - b * v + c * w) * cc;

			float dd = g * p - h * o;
			float ee = f * p - h * n;
			float ff = f * o - g * n;
			float gg = e * p - h * m;
			float hh = e * o - g * m;
			float ii = e * n - f * m;

			r1.M13 = (b * dd - c * ee + d * ff) * cc;
			r1.M23 = -(a * dd - c * gg + d * hh) * cc;
			r1.M33 = (a * ee - b * gg + d * ii) * cc;
			r1.M43 = -(a * ff - b * hh + c * ii) * cc;

			float jj = g * l - h * k;
			float kk = f * l - h * j;
			float ll = f * k - g * j;
			float mm = e * l - h * i;
			float nn = e * k - g * i;
			float oo = e * j - f * i;

			r1.M14 = -(b * jj - c * kk + d * ll) * cc;
			r1.M24 = (a * jj - c * mm + d * nn) * cc;
			r1.M34 = -(a * kk - b * mm + d * oo) * cc;
			r1.M44 = (a * ll - b * nn + c * oo) * cc;

			return r1;
		}

		public void ToParams(out Vector3 S, out Vector3 R, out Vector3 T)
		{
			// The entries are copied into a Matrix4 and transposed before Decompose; the three
			// angles from the quaternion are stored in R with the first and third negated.
			Matrix4.Decompose(Matrix4.Transpose(new Matrix4(M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44)), out S, out Quaternion q, out T);
			Angle x = default, y = default, z = default;
			q.ToYawPitchRoll(ref x, ref y, ref z);
			R = new Vector3(-x.Radians, y.Radians, -z.Radians);
		}

		/// <summary>
		/// Each of these three getters runs the full decomposition and keeps one part; call
		/// ToParams once when more than one is needed.
		/// </summary>
		public Vector3 GetScale()
		{
			Vector3 S, R, T;
			ToParams(out S, out R, out T);
			return S;
		}

		public Vector3 GetRotation()
		{
			Vector3 S, R, T;
			ToParams(out S, out R, out T);
			return R;
		}

		public Vector3 GetTranslation()
		{
			Vector3 S, R, T;
			ToParams(out S, out R, out T);
			return T;
		}

		/// <summary>
		/// Applies only the upper-left 3x3 block, so the fourth-column translation is skipped;
		/// suited to directions rather than points.
		/// </summary>
		public Vector3 TransformNoTranslate(Vector3 v)
		{
			return new Vector3
			{
				X = M11 * v.X + M12 * v.Y + M13 * v.Z,
				Y = M21 * v.X + M22 * v.Y + M23 * v.Z,
				Z = M31 * v.X + M32 * v.Y + M33 * v.Z
			};
		}

		public float[] ToArray()
		{
			return new float[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
		}

		public float[] To2dArray()
		{
			// Same six entries and order the float[] constructor reads back.
			return new float[] { M11, M12, M14, M21, M22, M24 };
		}

		Vector3 ExtractRotations()
		{
			// Euler angles from the entries: atan2(M32, M33) for X, atan2(-M31, sqrt(M32² + M33²))
			// for Y, negated atan2(M21, M11) for Z.
			return new Vector3
			{
				[0] = (float)Math.Atan2(M32, M33),
				[1] = (float)Math.Atan2(-M31, Math.Sqrt(M32 * M32 + M33 * M33)),
				[2] = -(float)Math.Atan2(M21, M11),
			};
		}

		
		/// <summary>
		/// 2D affine transform with translation in M14 and M24, not M13 and M23, matching
		/// To2dArray. Example: TranslationMatrix((5, 7, 0)) maps (1, 1) to (6, 8).
		/// </summary>
		public static Vector2 operator *(Matrix m, Vector2 v)
		{
			return new Vector2
			{
				X = m.M11 * v.X + m.M12 * v.Y + m.M14,
				Y = m.M21 * v.X + m.M22 * v.Y + m.M24
			};
		}

		/// <summary>
		/// Affine point transform: the fourth row is ignored, so there is no division by w.
		/// </summary>
		public static Vector3 operator *(Matrix m, Vector3 v)
		{
			return new Vector3
			{
				X = m.M11 * v.X + m.M12 * v.Y + m.M13 * v.Z + m.M14,
				Y = m.M21 * v.X + m.M22 * v.Y + m.M23 * v.Z + m.M24,
				Z = m.M31 * v.X + m.M32 * v.Y + m.M33 * v.Z + m.M34
			};
		}
		/// <summary>
		/// Transforms the four corners and returns their axis-aligned bounding box. Example:
		/// RotationZ(π/2) sends (0, 0, 2, 1) to corners about (0,0), (0,2), (-1,0), (-1,2), giving
		/// x -1, y 0, width 1, height 2.
		/// </summary>
		public static Rectangle operator *(Matrix m, Rectangle rect)
		{

			Vector2 v1 = m * new Vector2(rect.X, rect.Y);
			Vector2 v2 = m * new Vector2(rect.X + rect.Width, rect.Y);
			Vector2 v3 = m * new Vector2(rect.X, rect.Y + rect.Height);
			Vector2 v4 = m * new Vector2(rect.X + rect.Width, rect.Y + rect.Height);
			float x = Math.Min(v1.X, Math.Min(v2.X, Math.Min(v3.X, v4.X)));
			float y = Math.Min(v1.Y, Math.Min(v2.Y, Math.Min(v3.Y, v4.Y)));
			float xx = Math.Max(v1.X, Math.Max(v2.X, Math.Max(v3.X, v4.X)));
			float yy = Math.Max(v1.Y, Math.Max(v2.Y, Math.Max(v3.Y, v4.Y)));

			return new Rectangle(x, y, xx - x, yy - y);
		}

		public static Matrix ScaleMatrix(Vector3 S)
		{
			return new Matrix
			(
				S.X, 0, 0, 0,
				0, S.Y, 0, 0,
				0, 0, S.Z, 0,
				0, 0, 0, 1
			);
		}

		/// <summary>
		/// Translation sits in the fourth column, matching the Vector3 and Vector2 operators.
		/// </summary>
		public static Matrix TranslationMatrix(Vector3 T)
		{
			return new Matrix
			(
				1, 0, 0, T.X,
				0, 1, 0, T.Y,
				0, 0, 1, T.Z,
				0, 0, 0, 1
			);
		}



		/// <summary>
		/// Rotation about the X axis by ang radians, in the same column-vector convention as
		/// RotationY and RotationZ.
		/// </summary>
		public static Matrix RotationX(float ang)
		{
			var sinX = (float)Math.Sin(ang);
			var cosX = (float)Math.Cos(ang);
			return new Matrix
			(
				  1,    0,     0,     0,
				  0, cosX, -sinX,     0,
				  0, sinX,  cosX,     0,
				  0,    0,     0,     1
			);
		}

		public static Matrix RotationY(float ang)
		{
			var sinY = (float)Math.Sin(ang);
			var cosY = (float)Math.Cos(ang);
			return new Matrix
			(
				 cosY,    0,  sinY,    0,
				    0,    1,     0,    0,
				-sinY,    0,  cosY,    0,
					0,    0,      0,    1
			);
		}

		public static Matrix RotationZ(float ang)
		{
			var sinZ = (float)Math.Sin(ang);
			var cosZ = (float)Math.Cos(ang);
			return new Matrix
			(
				 cosZ, -sinZ,  0,    0,
				 sinZ,  cosZ,  0,    0,
					0,     0,  1,    0,
					0,     0,  0,    1
			);
		}



		/// <summary>
		/// Entries equal the conventional product Rz(R.Z)·Ry(R.Y)·Rz(R.X), which is RotationZ(R.X)
		/// * RotationY(R.Y) * RotationZ(R.Z) with this struct's operator; R.X turns about the Z
		/// axis and is applied first.
		/// </summary>
		public static Matrix RotationMatrix(Vector3 R)
		{
			var c = new Vector3((float)Math.Cos(R.X), (float)Math.Cos(R.Y), (float)Math.Cos(R.Z));
			var s = new Vector3((float)Math.Sin(R.X), (float)Math.Sin(R.Y), (float)Math.Sin(R.Z));
			return new Matrix
			(
				c.Z * c.Y * c.X - s.Z * s.X, -c.Z * c.Y * s.X - s.Z * c.X,  c.Z * s.Y, 0,
				s.Z * c.Y * c.X + c.Z * s.X, -s.Z * c.Y * s.X + c.Z * c.X,  s.Z * s.Y, 0,
							 -s.Y * c.X,                s.Y * s.X,        c.Y,     0,
							      0,                         0,            0,      1
			);
		}

		/// <summary>
		/// Creates a typical transformation matrix, scale, rotation, translation, in that order
		/// </summary>
		public static Matrix ScaleRotationTranslationMatrix(Vector3 S, Vector3 R, Vector3 T)
		{
			// Each rotation column is multiplied by one scale component (rotation times diag(S))
			// and T fills the fourth column, so a point is scaled, rotated, then moved:
			// ScaleMatrix(S) * RotationMatrix(R) * TranslationMatrix(T).
			var c = new Vector3((float)Math.Cos(R.X), (float)Math.Cos(R.Y), (float)Math.Cos(R.Z));
			var s = new Vector3((float)Math.Sin(R.X), (float)Math.Sin(R.Y), (float)Math.Sin(R.Z));
			return new Matrix
			(
				S.X * (c.Z * c.Y * c.X - s.Z * s.X), S.Y * (-c.Z * c.Y * s.X - s.Z * c.X), S.Z * c.Z * s.Y, T.X,
				S.X * (s.Z * c.Y * c.X + c.Z * s.X), S.Y * (-s.Z * c.Y * s.X + c.Z * c.X), S.Z * s.Z * s.Y, T.Y,
				S.X *                 -s.Y * c.X  ,  S.Y *                  s.Y * s.X  , S.Z *        c.Y , T.Z,
											  0     ,                       0          ,      0       ,    1
			);
		}

		/// <summary>
		/// Creates a transformation matrix, scale, rotation, in that order
		/// </summary>
		public static Matrix ScaleRotationMatrix(Vector3 S, Vector3 R)
		{
			// Same as ScaleRotationTranslationMatrix with a zero translation column.
			var c = new Vector3((float)Math.Cos(R.X), (float)Math.Cos(R.Y), (float)Math.Cos(R.Z));
			var s = new Vector3((float)Math.Sin(R.X), (float)Math.Sin(R.Y), (float)Math.Sin(R.Z));
			return new Matrix
			(
				S.X * (c.Z * c.Y * c.X - s.Z * s.X), S.Y * (-c.Z * c.Y * s.X - s.Z * c.X), S.Z * c.Z * s.Y, 0,
				S.X * (s.Z * c.Y * c.X + c.Z * s.X), S.Y * (-s.Z * c.Y * s.X + c.Z * c.X), S.Z * s.Z * s.Y, 0,
				S.X *                 -s.Y * c.X  ,  S.Y *                  s.Y * s.X  , S.Z *        c.Y , 0,
											  0     ,                       0          ,      0       ,    1
			);
		}

		/// <summary>
		/// Creates a transformation matrix, scale, translation, in that order
		/// </summary>
		public static Matrix ScaleTranslationMatrix(Vector3 S, Vector3 T)
		{
			// Maps v to S·v + T per axis, e.g. S (2,2,2), T (1,0,0) sends (1,1,1) to (3,2,2).
			return new Matrix
			(
				S.X, 0, 0, T.X,
				0, S.Y, 0, T.Y,
				0, 0, S.Z, T.Z,
				0, 0, 0, 1
			);
		}

		/// <summary>
		/// Creates a transformation matrix, rotation, translation, in that order
		/// </summary>
		public static Matrix RotationTranslationMatrix(Vector3 R, Vector3 T)
		{
			// RotationMatrix's rotation block with T in the fourth column, so a point is rotated
			// and then moved.
			var c = new Vector3((float)Math.Cos(R.X), (float)Math.Cos(R.Y), (float)Math.Cos(R.Z));
			var s = new Vector3((float)Math.Sin(R.X), (float)Math.Sin(R.Y), (float)Math.Sin(R.Z));
			return new Matrix
			(
				c.Z * c.Y * c.X - s.Z * s.X, -c.Z * c.Y * s.X - s.Z * c.X, c.Z * s.Y, T.X,
				s.Z * c.Y * c.X + c.Z * s.X, -s.Z * c.Y * s.X + c.Z * c.X, s.Z * s.Y, T.Y,
				-s.Y * c.X, s.Y * s.X, c.Y, T.Z,
				0, 0, 0, 1
			);
		}

		public static float Deg2Rad(float deg)
		{
			// Example: Deg2Rad(90) is π/2, about 1.5708; the Vector3 overloads use the same
			// formula through Vector3's operators.
			return deg / 180f * (float)Math.PI;
		}
		public static float Rad2Deg(float rad)
		{
			return rad / (float)Math.PI * 180f;
		}
		public static Vector3 Deg2Rad(Vector3 deg)
		{
			return deg / 180f * (float)Math.PI;
		}
		public static Vector3 Rad2Deg(Vector3 rad)
		{
			return rad / (float)Math.PI * 180f;
		}

		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			// Tokens 1 to 16 follow row-major field order, so token 4 is M14 and token 5 is M21. A
			// nonzero level is ignored, an unknown token throws FastAccessException, and value
			// must be a boxed float or the unboxing cast throws.
			if (level != 0) return;
			switch (token)
			{
				case 1:
					M11 = (float)value;
					break;
				case 2:
					M12 = (float)value;
					break;
				case 3:
					M13 = (float)value;
					break;
				case 4:
					M14 = (float)value;
					break;
				case 5:
					M21 = (float)value;
					break;
				case 6:
					M22 = (float)value;
					break;
				case 7:
					M23 = (float)value;
					break;
				case 8:
					M24 = (float)value;
					break;
				case 9:
					M31 = (float)value;
					break;
				case 10:
					M32 = (float)value;
					break;
				case 11:
					M33 = (float)value;
					break;
				case 12:
					M34 = (float)value;
					break;
				case 13:
					M41 = (float)value;
					break;
				case 14:
					M42 = (float)value;
					break;
				case 15:
					M43 = (float)value;
					break;
				case 16:
					M44 = (float)value;
					break;
				default:
					throw new FastAccessException(token);
			}
		}

		object IFastAccess.GetFastValue(int token, int level)
		{
			// Same token order as SetFastValue; a nonzero level returns null.
			if (level != 0) return null;
			switch (token)
			{
				case 1:
					return M11;
				case 2:
					return M12;
				case 3:
					return M13;
				case 4:
					return M14;
				case 5:
					return M21;
				case 6:
					return M22;
				case 7:
					return M23;
				case 8:
					return M24;
				case 9:
					return M31;
				case 10:
					return M32;
				case 11:
					return M33;
				case 12:
					return M34;
				case 13:
					return M41;
				case 14:
					return M42;
				case 15:
					return M43;
				case 16:
					return M44;
				default:
					throw new FastAccessException(token);
			}
		}

		private static int __getToken(FastTokenKey fastTokenKey, int level)
		{
			// Builds the map on first call like Line2D's; a missing name yields 0 plus the level
			// bits. Example: M22 at level 2 gives 6 | (2 << 24) = 33554438.
			if (__FastAccessMap == null) __FastAccessMap =
				new Dictionary<FastTokenKey, int>(16)
				{
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Geom.Matrix", "M11"), 1 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Geom.Matrix", "M12"), 2 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Geom.Matrix", "M13"), 3 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Geom.Matrix", "M14"), 4 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Geom.Matrix", "M21"), 5 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Geom.Matrix", "M22"), 6 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Geom.Matrix", "M23"), 7 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Geom.Matrix", "M24"), 8 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Geom.Matrix", "M31"), 9 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Geom.Matrix", "M32"), 10 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Geom.Matrix", "M33"), 11 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Geom.Matrix", "M34"), 12 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Geom.Matrix", "M41"), 13 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Geom.Matrix", "M42"), 14 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Geom.Matrix", "M43"), 15 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Geom.Matrix", "M44"), 16 }
				};
			int value;
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out value))
			{ }
			return value |= level << 24;
		}

		static Dictionary<FastTokenKey, int> __FastAccessMap;
	}
}
