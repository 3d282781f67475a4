using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine.UI.Flash.Geom
{
	/// <summary>
	/// A per-channel colour transform: each channel's X multiplies and Y then adds
	/// (c * X + Y). Eight floats, red, green, blue, alpha, each multiplier then offset; native
	/// rendering reads this layout.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct ColorTransform : IEquatable<ColorTransform>
	{
		public Vector2 red;
		public Vector2 green;
		public Vector2 blue;
		public Vector2 alpha;

		public static readonly ColorTransform Identity = new ColorTransform(new Vector2(1, 0), new Vector2(1, 0), new Vector2(1, 0), new Vector2(1, 0));

		public ColorTransform(Vector2 red, Vector2 green, Vector2 blue, Vector2 alpha)
		{
			this.red = red;
			this.green = green;
			this.blue = blue;
			this.alpha = alpha;
		}

		/// <summary>
		/// Eight values in field order: red multiplier, red offset, green multiplier, ... alpha
		/// offset.
		/// </summary>
		public ColorTransform(float[] values)
			: this(new Vector2(values[0], values[1]), new Vector2(values[2], values[3]), new Vector2(values[4], values[5]), new Vector2(values[6], values[7]))
		{
		}

		/// <summary>
		/// The alpha multiplier.
		/// </summary>
		public float Alpha
		{
			get { return alpha.X; }
			set { alpha.X = value; }
		}

		/// <summary>
		/// a then b: the colour goes through a first, then through b.
		/// </summary>
		public static ColorTransform operator *(ColorTransform a, ColorTransform b)
		{
			return new ColorTransform(Then(a.red, b.red), Then(a.green, b.green), Then(a.blue, b.blue), Then(a.alpha, b.alpha));
		}

		private static Vector2 Then(Vector2 first, Vector2 second)
		{
			return new Vector2(first.X * second.X, first.Y * second.X + second.Y);
		}

		public static bool operator ==(ColorTransform a, ColorTransform b) => a.Equals(b);
		public static bool operator !=(ColorTransform a, ColorTransform b) => !a.Equals(b);

		public bool Equals(ColorTransform other) => red == other.red && green == other.green && blue == other.blue && alpha == other.alpha;

		public override bool Equals(object obj) => obj is ColorTransform c && Equals(c);

		public override int GetHashCode() => HashCode.Combine(red, green, blue, alpha);
	}
}
