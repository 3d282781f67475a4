using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A rotation as X, Y, Z, W (the native layout). q * v rotates v; a * b rotates by b first,
	/// then by a. Positive angles turn counterclockwise looking down the axis (right-handed).
	/// Yaw turns right (about Down), pitch turns up (about Right) and roll turns clockwise as seen
	/// from behind (about Front); Front, Up and Right are those of Vector3.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Quaternion : IEquatable<Quaternion>
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public static readonly Quaternion Identity = new Quaternion(0, 0, 0, 1);

		private Quaternion(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		public bool IsNaN => float.IsNaN(X) || float.IsNaN(Y) || float.IsNaN(Z) || float.IsNaN(W);

		/// <summary>
		/// True for a unit quaternion, the only kind that is a rotation.
		/// </summary>
		public bool IsValid => System.Math.Abs(X * X + Y * Y + Z * Z + W * W - 1) < 1e-3f;

		public static Quaternion FromBaseValues(float x, float y, float z, float w)
		{
			return new Quaternion(x, y, z, w);
		}

		/// <summary>
		/// The axis need not be normalized; a zero axis gives Identity.
		/// </summary>
		public static Quaternion FromAngleAxis(Angle angle, Vector3 axis)
		{
			Vector3 n = axis.GetNormalized();
			if (n.IsZero)
				return Identity;
			double half = angle.Radians * 0.5;
			float s = (float)System.Math.Sin(half);
			return new Quaternion(n.X * s, n.Y * s, n.Z * s, (float)System.Math.Cos(half));
		}

		/// <summary>
		/// Turns Front to the direction given by yaw (to the right) and pitch (upwards).
		/// </summary>
		public static Quaternion FromYawPitch(Angle yaw, Angle pitch)
		{
			return FromAngleAxis(yaw, Vector3.Down) * FromAngleAxis(pitch, Vector3.Right);
		}

		/// <summary>
		/// Roll first, then pitch, then yaw, each about the object's own axes.
		/// </summary>
		public static Quaternion FromYawPitchRoll(Angle yaw, Angle pitch, Angle roll)
		{
			return FromYawPitch(yaw, pitch) * FromAngleAxis(roll, Vector3.Front);
		}

		/// <summary>
		/// The yaw and pitch that turn Front where this rotation turns it; looking straight up or
		/// down gives a yaw of 0.
		/// </summary>
		public void ToYawPitch(out Angle yaw, out Angle pitch)
		{
			Vector3 f = this * Vector3.Front;
			yaw = Angle.FromRadians((float)System.Math.Atan2(f.X, -f.Z));
			pitch = Angle.FromRadians((float)System.Math.Atan2(f.Y, System.Math.Sqrt(f.X * f.X + f.Z * f.Z)));
		}

		/// <summary>
		/// The inverse of FromYawPitchRoll: yaw in (-pi, pi], pitch in [-pi/2, pi/2].
		/// </summary>
		public void ToYawPitchRoll(ref Angle yaw, ref Angle pitch, ref Angle roll)
		{
			ToYawPitch(out yaw, out pitch);
			Vector3 up = FromYawPitch(yaw, pitch).Inverse() * this * Vector3.Up;
			roll = Angle.FromRadians((float)System.Math.Atan2(up.X, up.Y));
		}

		/// <summary>
		/// The shortest rotation that turns the direction from onto the direction to. Opposite
		/// directions give a half turn about an axis normal to from.
		/// </summary>
		public static Quaternion FromToRotation(Vector3 from, Vector3 to)
		{
			Vector3 a = from.GetNormalized();
			Vector3 b = to.GetNormalized();
			float d = a.Dot(b);
			if (d >= 1 - 1e-6f)
				return Identity;
			if (d <= -1 + 1e-6f)
			{
				Vector3 axis = Vector3.Right.Cross(a);
				if (axis.LengthSq < 1e-6f)
					axis = Vector3.Up.Cross(a);
				return FromAngleAxis(Angle.Pi, axis);
			}
			Vector3 c = a.Cross(b);
			return new Quaternion(c.X, c.Y, c.Z, 1 + d).GetNormalized();
		}

		/// <summary>
		/// The rotation that turns Front to forward and Up as near to up as it can. A zero forward,
		/// or one along up, has no such rotation: the result is then the zero quaternion, which is
		/// not IsValid.
		/// </summary>
		public static Quaternion LookRotation(Vector3 forward, Vector3 up)
		{
			Vector3 f = forward.GetNormalized();
			Vector3 side = f.Cross(up.GetNormalized());
			if (side.LengthSq < 1e-10f)
				return default(Quaternion);
			Vector3 right = side.GetNormalized();
			return FromBasis(right, right.Cross(f), -f);
		}

		/// <summary>
		/// The rotation that maps X, Y and Z to the given orthonormal axes.
		/// </summary>
		internal static Quaternion FromBasis(Vector3 x, Vector3 y, Vector3 z)
		{
			float m00 = x.X, m01 = y.X, m02 = z.X;
			float m10 = x.Y, m11 = y.Y, m12 = z.Y;
			float m20 = x.Z, m21 = y.Z, m22 = z.Z;
			float trace = m00 + m11 + m22;
			Quaternion q;
			if (trace > 0)
			{
				float s = (float)System.Math.Sqrt(trace + 1) * 2;
				q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
			}
			else if (m00 > m11 && m00 > m22)
			{
				float s = (float)System.Math.Sqrt(1 + m00 - m11 - m22) * 2;
				q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
			}
			else if (m11 > m22)
			{
				float s = (float)System.Math.Sqrt(1 + m11 - m00 - m22) * 2;
				q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
			}
			else
			{
				float s = (float)System.Math.Sqrt(1 + m22 - m00 - m11) * 2;
				q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
			}
			return q.GetNormalized();
		}

		public Quaternion Inverse()
		{
			float lengthSq = X * X + Y * Y + Z * Z + W * W;
			return new Quaternion(-X / lengthSq, -Y / lengthSq, -Z / lengthSq, W / lengthSq);
		}

		private Quaternion GetNormalized()
		{
			float length = (float)System.Math.Sqrt(X * X + Y * Y + Z * Z + W * W);
			return new Quaternion(X / length, Y / length, Z / length, W / length);
		}

		private static float Dot(Quaternion a, Quaternion b)
		{
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z + a.W * b.W;
		}

		/// <summary>
		/// Along the shorter arc: t = 0 gives a, t = 1 gives b (or -b, the same rotation).
		/// </summary>
		public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
		{
			float d = Dot(a, b);
			if (d < 0)
			{
				d = -d;
				b = new Quaternion(-b.X, -b.Y, -b.Z, -b.W);
			}
			float wa, wb;
			if (d > 0.9995f)
			{
				wa = 1 - t;
				wb = t;
			}
			else
			{
				double theta = System.Math.Acos(d);
				double sin = System.Math.Sin(theta);
				wa = (float)(System.Math.Sin((1 - t) * theta) / sin);
				wb = (float)(System.Math.Sin(t * theta) / sin);
			}
			return new Quaternion(a.X * wa + b.X * wb, a.Y * wa + b.Y * wb, a.Z * wa + b.Z * wb, a.W * wa + b.W * wb).GetNormalized();
		}

		/// <summary>
		/// The angle of the rotation that takes a to b, 0 to pi.
		/// </summary>
		public static Angle AngleBetween(Quaternion a, Quaternion b)
		{
			float d = System.Math.Min(1f, System.Math.Abs(Dot(a.GetNormalized(), b.GetNormalized())));
			return Angle.FromRadians(2 * (float)System.Math.Acos(d));
		}

		/// <summary>
		/// Turns from toward to by at most maxAngle, reaching to when it is nearer than that.
		/// </summary>
		public static Quaternion RotateTowards(Quaternion from, Quaternion to, Angle maxAngle)
		{
			float angle = AngleBetween(from, to).Radians;
			if (angle <= maxAngle.Radians || angle == 0)
				return to;
			return Slerp(from, to, maxAngle.Radians / angle);
		}

		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
				a.W * b.Y - a.X * b.Z + a.Y * b.W + a.Z * b.X,
				a.W * b.Z + a.X * b.Y - a.Y * b.X + a.Z * b.W,
				a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);
		}

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			Vector3 u = new Vector3(q.X, q.Y, q.Z);
			Vector3 t = u.Cross(v) * 2;
			return v + t * q.W + u.Cross(t);
		}

		public static bool operator ==(Quaternion a, Quaternion b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
		public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);

		public bool Equals(Quaternion other) => X.Equals(other.X) && Y.Equals(other.Y) && Z.Equals(other.Z) && W.Equals(other.W);

		public override bool Equals(object obj) => obj is Quaternion q && Equals(q);

		public override int GetHashCode() => HashCode.Combine(X, Y, Z, W);

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "[{0}; {1}; {2}; {3}]", X, Y, Z, W);
		}
	}
}
