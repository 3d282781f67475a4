using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A colour of four bytes in memory order R, G, B, A (as vertex colours are laid out).
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Color32 : IEquatable<Color32>, IColor
	{
		public byte R;
		public byte G;
		public byte B;
		public byte A;

		public static readonly Color32 Black = new Color32(0, 0, 0);
		public static readonly Color32 White = new Color32(255, 255, 255);
		public static readonly Color32 Red = new Color32(255, 0, 0);
		public static readonly Color32 Green = new Color32(0, 255, 0);
		public static readonly Color32 Blue = new Color32(0, 0, 255);
		public static readonly Color32 Yellow = new Color32(255, 255, 0);
		public static readonly Color32 Cyan = new Color32(0, 255, 255);
		public static readonly Color32 Magenta = new Color32(255, 0, 255);
		public static readonly Color32 DarkGray = new Color32(64, 64, 64);
		public static readonly Color32 Gray = new Color32(128, 128, 128);
		public static readonly Color32 Silver = new Color32(192, 192, 192);
		public static readonly Color32 LightSilver = new Color32(224, 224, 224);

		public Color32(byte r, byte g, byte b, byte a)
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}

		/// <summary>
		/// Opaque.
		/// </summary>
		public Color32(byte r, byte g, byte b)
			: this(r, g, b, 255)
		{
		}

		/// <summary>
		/// The colour's R, G and B with another alpha.
		/// </summary>
		public Color32(Color32 color, byte a)
			: this(color.R, color.G, color.B, a)
		{
		}

		/// <summary>
		/// From 0xAARRGGBB.
		/// </summary>
		public static Color32 FromARGB(uint argb)
		{
			return new Color32((byte)(argb >> 16), (byte)(argb >> 8), (byte)argb, (byte)(argb >> 24));
		}

		/// <summary>
		/// As 0xAARRGGBB.
		/// </summary>
		public uint ToARGB()
		{
			return (uint)A << 24 | (uint)R << 16 | (uint)G << 8 | B;
		}

		/// <summary>
		/// The same colour with another alpha.
		/// </summary>
		public Color32 WithA(byte a)
		{
			return new Color32(R, G, B, a);
		}

		public static implicit operator Color(Color32 c) => c.ToColor();

		public Color ToColor()
		{
			return new Color(R / 255f, G / 255f, B / 255f, A / 255f);
		}

		/// <summary>
		/// Linear interpolation of all four channels, t clamped to 0..1 and rounded to the nearest
		/// byte.
		/// </summary>
		public static Color32 Mix(Color32 a, Color32 b, float t)
		{
			t = t < 0 ? 0 : t > 1 ? 1 : t;
			return new Color32(Lerp(a.R, b.R, t), Lerp(a.G, b.G, t), Lerp(a.B, b.B, t), Lerp(a.A, b.A, t));
		}

		private static byte Lerp(byte a, byte b, float t)
		{
			return (byte)(a + (b - a) * t + 0.5f);
		}

		/// <summary>
		/// Reads "RRGGBB" (opaque) or "RRGGBBAA", with or without a leading '#'. Throws
		/// FormatException for anything else.
		/// </summary>
		public static Color32 ParseHex(string hex)
		{
			Color32 color;
			if (!TryParseHex(hex, out color))
				throw new FormatException("Not a hex colour: " + hex);
			return color;
		}

		/// <summary>
		/// As ParseHex; on failure returns false and color is transparent black.
		/// </summary>
		public static bool TryParseHex(string hex, out Color32 color)
		{
			color = default(Color32);
			if (hex == null)
				return false;
			if (hex.StartsWith('#'))
				hex = hex.Substring(1);
			uint value;
			if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value))
				return false;
			if (hex.Length == 6)
				value = value << 8 | 0xFF;
			color = new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
			return true;
		}

		public static bool operator ==(Color32 a, Color32 b) => a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A;
		public static bool operator !=(Color32 a, Color32 b) => !(a == b);

		public bool Equals(Color32 other) => this == other;

		public override bool Equals(object obj) => obj is Color32 c && Equals(c);

		public override int GetHashCode() => (int)ToARGB();

		/// <summary>
		/// "#rrggbbaa", which ParseHex reads back.
		/// </summary>
		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "#{0:x2}{1:x2}{2:x2}{3:x2}", R, G, B, A);
		}
	}
}
