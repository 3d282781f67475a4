using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A colour of four floats, R, G, B, A, nominally 0 to 1; the native side reads it by pointer,
	/// so the layout must not change.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public partial struct Color : IEquatable<Color>, IColor
	{
		public float R;
		public float G;
		public float B;
		public float A;

		public static readonly Color Black = new Color(0, 0, 0, 1);
		public static readonly Color White = new Color(1, 1, 1, 1);
		public static readonly Color Clear = new Color(0, 0, 0, 0);
		public static readonly Color Red = new Color(1, 0, 0, 1);
		public static readonly Color Green = new Color(0, 1, 0, 1);
		public static readonly Color Yellow = new Color(1, 1, 0, 1);
		public static readonly Color Cyan = new Color(0, 1, 1, 1);
		public static readonly Color Grey = new Color(0.5f, 0.5f, 0.5f, 1);
		public static readonly Color Purple = new Color(0.5f, 0, 0.5f, 1);

		/// <summary>
		/// The flat tangent-space normal (0, 0, 1) stored as a colour.
		/// </summary>
		public static readonly Color DefaultNormal = new Color(0.5f, 0.5f, 1, 1);

		public Color(float r, float g, float b, float a)
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}

		/// <summary>
		/// Opaque.
		/// </summary>
		public Color(float r, float g, float b)
			: this(r, g, b, 1)
		{
		}

		public bool IsNaN => float.IsNaN(R) || float.IsNaN(G) || float.IsNaN(B) || float.IsNaN(A);

		/// <summary>
		/// Relative luminance of the linear RGB (Rec. 709 weights); alpha is ignored.
		/// </summary>
		public float Luminosity => 0.2126f * R + 0.7152f * G + 0.0722f * B;

		/// <summary>
		/// Linear interpolation of all four channels: t = 0 gives a, t = 1 gives b.
		/// </summary>
		public static Color Mix(Color a, Color b, float t)
		{
			return new Color(a.R + (b.R - a.R) * t, a.G + (b.G - a.G) * t, a.B + (b.B - a.B) * t, a.A + (b.A - a.A) * t);
		}

		/// <summary>
		/// Channels are clamped to 0..1 and rounded to the nearest of 0..255.
		/// </summary>
		public Color32 ToColor32()
		{
			return new Color32(ToByte(R), ToByte(G), ToByte(B), ToByte(A));
		}

		private static byte ToByte(float v)
		{
			if (!(v > 0))
				return 0;
			if (v >= 1)
				return 255;
			return (byte)(v * 255 + 0.5f);
		}

		/// <summary>
		/// Decodes sRGB-encoded RGB to linear; alpha is kept.
		/// </summary>
		public Color ToLinearGamma()
		{
			return new Color(SrgbToLinear(R), SrgbToLinear(G), SrgbToLinear(B), A);
		}

		/// <summary>
		/// Encodes linear RGB as sRGB; alpha is kept.
		/// </summary>
		public Color ToSrgbGamma()
		{
			return new Color(LinearToSrgb(R), LinearToSrgb(G), LinearToSrgb(B), A);
		}

		private static float SrgbToLinear(float c)
		{
			return c <= 0.04045f ? c / 12.92f : (float)System.Math.Pow((c + 0.055) / 1.055, 2.4);
		}

		private static float LinearToSrgb(float c)
		{
			return c <= 0.0031308f ? c * 12.92f : (float)(1.055 * System.Math.Pow(c, 1 / 2.4) - 0.055);
		}

		/// <summary>
		/// The same colour with another alpha.
		/// </summary>
		public Color WithA(float a)
		{
			return new Color(R, G, B, a);
		}

		Color IColor.ToColor()
		{
			return this;
		}

		public static implicit operator Color32(Color c) => c.ToColor32();

		public Vector3 ToVector3()
		{
			return new Vector3(R, G, B);
		}

		public Vector4 ToVector4()
		{
			return new Vector4(R, G, B, A);
		}

		public static Color operator +(Color a, Color b) => new Color(a.R + b.R, a.G + b.G, a.B + b.B, a.A + b.A);
		public static Color operator -(Color a, Color b) => new Color(a.R - b.R, a.G - b.G, a.B - b.B, a.A - b.A);
		public static Color operator *(Color a, Color b) => new Color(a.R * b.R, a.G * b.G, a.B * b.B, a.A * b.A);
		public static Color operator *(Color c, float s) => new Color(c.R * s, c.G * s, c.B * s, c.A * s);
		public static Color operator *(float s, Color c) => new Color(c.R * s, c.G * s, c.B * s, c.A * s);
		public static bool operator ==(Color a, Color b) => a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A;
		public static bool operator !=(Color a, Color b) => !(a == b);

		public bool Equals(Color other) => R.Equals(other.R) && G.Equals(other.G) && B.Equals(other.B) && A.Equals(other.A);

		public override bool Equals(object obj) => obj is Color c && Equals(c);

		public override int GetHashCode() => HashCode.Combine(R, G, B, A);

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "[{0}; {1}; {2}; {3}]", R, G, B, A);
		}
	}
}
