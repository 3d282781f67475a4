using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Reading and writing one pixel in a texture's memory layout. Channels are stored as they
	/// are: no gamma conversion for sRGB formats. Channels a format lacks read as 0 (alpha as 1).
	/// </summary>
	public partial struct Color
	{
		/// <summary>
		/// The pixel at bytes[offset]. Throws ArgumentOutOfRangeException when the pixel does not
		/// fit in the array, and NotSupportedException for a format it cannot read.
		/// </summary>
		public static unsafe Color FromBytes(PixelFormat format, byte[] bytes, int offset)
		{
			if (offset < 0 || offset + format.SizeInBytes() > bytes.Length)
				throw new ArgumentOutOfRangeException(nameof(offset));
			fixed (byte* p = &bytes[offset])
			{
				return FromBytes(format, p);
			}
		}

		public static unsafe Color FromBytes(PixelFormat format, byte* p)
		{
			switch (format)
			{
				case PixelFormat.RGBA8:
				case PixelFormat.SRGB8_Alpha8:
					return new Color(p[0] / 255f, p[1] / 255f, p[2] / 255f, p[3] / 255f);
				case PixelFormat.RGB8:
					return new Color(p[0] / 255f, p[1] / 255f, p[2] / 255f, 1);
				case PixelFormat.BGRA8:
					return new Color(p[2] / 255f, p[1] / 255f, p[0] / 255f, p[3] / 255f);
				case PixelFormat.BGRX8:
				case PixelFormat.BGR8:
					return new Color(p[2] / 255f, p[1] / 255f, p[0] / 255f, 1);
				case PixelFormat.R16F:
					return FromHalves((Half*)p, 1);
				case PixelFormat.RG16F:
					return FromHalves((Half*)p, 2);
				case PixelFormat.RGB16F:
					return FromHalves((Half*)p, 3);
				case PixelFormat.RGBA16F:
					return FromHalves((Half*)p, 4);
				case PixelFormat.R32F:
					return FromFloats((float*)p, 1);
				case PixelFormat.RG32F:
					return FromFloats((float*)p, 2);
				case PixelFormat.RGB32F:
					return FromFloats((float*)p, 3);
				case PixelFormat.RGBA32F:
					return FromFloats((float*)p, 4);
				case PixelFormat.A2_BGR10:
				{
					uint v = *(uint*)p;
					return new Color((v & 0x3FF) / 1023f, (v >> 10 & 0x3FF) / 1023f, (v >> 20 & 0x3FF) / 1023f, (v >> 30) / 3f);
				}
				case PixelFormat.B10f_G11f_R11f:
				{
					uint v = *(uint*)p;
					return new Color(SmallFloat(v & 0x7FF, 6), SmallFloat(v >> 11 & 0x7FF, 6), SmallFloat(v >> 22 & 0x3FF, 5), 1);
				}
				case PixelFormat.E5_BGR9:
				{
					uint v = *(uint*)p;
					float scale = MathF.Pow(2, (int)(v >> 27) - 15 - 9);
					return new Color((v & 0x1FF) * scale, (v >> 9 & 0x1FF) * scale, (v >> 18 & 0x1FF) * scale, 1);
				}
				default:
					throw new NotSupportedException("Cannot read pixels of format " + format);
			}
		}

		/// <summary>
		/// Writes this colour as one pixel of the format at p. 8-bit and 10-bit channels are
		/// clamped to 0..1 and rounded; throws NotSupportedException for a format it cannot write.
		/// </summary>
		public unsafe void ToBytes(PixelFormat format, byte* p)
		{
			switch (format)
			{
				case PixelFormat.RGBA8:
				case PixelFormat.SRGB8_Alpha8:
					p[0] = Unorm8(R); p[1] = Unorm8(G); p[2] = Unorm8(B); p[3] = Unorm8(A);
					break;
				case PixelFormat.RGB8:
					p[0] = Unorm8(R); p[1] = Unorm8(G); p[2] = Unorm8(B);
					break;
				case PixelFormat.BGRA8:
					p[0] = Unorm8(B); p[1] = Unorm8(G); p[2] = Unorm8(R); p[3] = Unorm8(A);
					break;
				case PixelFormat.BGRX8:
					p[0] = Unorm8(B); p[1] = Unorm8(G); p[2] = Unorm8(R); p[3] = 255;
					break;
				case PixelFormat.BGR8:
					p[0] = Unorm8(B); p[1] = Unorm8(G); p[2] = Unorm8(R);
					break;
				case PixelFormat.R16F:
					ToHalves((Half*)p, 1);
					break;
				case PixelFormat.RG16F:
					ToHalves((Half*)p, 2);
					break;
				case PixelFormat.RGB16F:
					ToHalves((Half*)p, 3);
					break;
				case PixelFormat.RGBA16F:
					ToHalves((Half*)p, 4);
					break;
				case PixelFormat.R32F:
					ToFloats((float*)p, 1);
					break;
				case PixelFormat.RG32F:
					ToFloats((float*)p, 2);
					break;
				case PixelFormat.RGB32F:
					ToFloats((float*)p, 3);
					break;
				case PixelFormat.RGBA32F:
					ToFloats((float*)p, 4);
					break;
				case PixelFormat.A2_BGR10:
					*(uint*)p = Unorm(R, 1023) | Unorm(G, 1023) << 10 | Unorm(B, 1023) << 20 | Unorm(A, 3) << 30;
					break;
				case PixelFormat.B10f_G11f_R11f:
					*(uint*)p = ToSmallFloat(R, 6) | ToSmallFloat(G, 6) << 11 | ToSmallFloat(B, 5) << 22;
					break;
				case PixelFormat.E5_BGR9:
					*(uint*)p = ToSharedExponent(R, G, B);
					break;
				default:
					throw new NotSupportedException("Cannot write pixels of format " + format);
			}
		}

		private static unsafe Color FromChannels(float* c, int count)
		{
			return new Color(c[0], count > 1 ? c[1] : 0, count > 2 ? c[2] : 0, count > 3 ? c[3] : 1);
		}

		private static unsafe Color FromHalves(Half* h, int count)
		{
			float* c = stackalloc float[4];
			for (int i = 0; i < count; i++)
				c[i] = (float)h[i];
			return FromChannels(c, count);
		}

		private static unsafe Color FromFloats(float* f, int count)
		{
			return FromChannels(f, count);
		}

		private unsafe void ToHalves(Half* h, int count)
		{
			for (int i = 0; i < count; i++)
				h[i] = (Half)Channel(i);
		}

		private unsafe void ToFloats(float* f, int count)
		{
			for (int i = 0; i < count; i++)
				f[i] = Channel(i);
		}

		private float Channel(int i)
		{
			return i == 0 ? R : i == 1 ? G : i == 2 ? B : A;
		}

		private static byte Unorm8(float v)
		{
			return (byte)Unorm(v, 255);
		}

		private static uint Unorm(float v, uint max)
		{
			if (!(v > 0))
				return 0;
			if (v >= 1)
				return max;
			return (uint)(v * max + 0.5f);
		}

		/// <summary>
		/// An unsigned float of 5 exponent bits (bias 15) and mantissaBits mantissa bits, as in
		/// the packed 11/11/10 format.
		/// </summary>
		private static float SmallFloat(uint bits, int mantissaBits)
		{
			uint mantissa = bits & ((1u << mantissaBits) - 1);
			int exponent = (int)(bits >> mantissaBits);
			float fraction = mantissa / (float)(1 << mantissaBits);
			if (exponent == 0)
				return fraction * MathF.Pow(2, -14);
			if (exponent == 31)
				return mantissa == 0 ? float.PositiveInfinity : float.NaN;
			return (1 + fraction) * MathF.Pow(2, exponent - 15);
		}

		/// <summary>
		/// The nearest code; negative values give 0, values past the largest finite one give it.
		/// </summary>
		private static uint ToSmallFloat(float v, int mantissaBits)
		{
			if (float.IsNaN(v))
				return 31u << mantissaBits | 1;
			if (!(v > 0))
				return 0;
			// Finite codes grow with their bits: find the last one not above v, then take the
			// nearer of it and the next.
			uint lo = 0, hi = (31u << mantissaBits) - 1;
			while (lo < hi)
			{
				uint mid = (lo + hi + 1) / 2;
				if (SmallFloat(mid, mantissaBits) <= v)
					lo = mid;
				else
					hi = mid - 1;
			}
			if (lo < (31u << mantissaBits) - 1 && SmallFloat(lo + 1, mantissaBits) - v < v - SmallFloat(lo, mantissaBits))
				return lo + 1;
			return lo;
		}

		/// <summary>
		/// Three 9-bit mantissas sharing one 5-bit exponent (bias 15); negative channels become 0.
		/// </summary>
		private static uint ToSharedExponent(float r, float g, float b)
		{
			const float max = 511f / 512f * 65536f;
			r = r > 0 ? MathF.Min(r, max) : 0;
			g = g > 0 ? MathF.Min(g, max) : 0;
			b = b > 0 ? MathF.Min(b, max) : 0;
			float largest = MathF.Max(r, MathF.Max(g, b));
			int exponent = largest > 0 ? System.Math.Max(-16, (int)MathF.Floor(MathF.Log2(largest))) + 16 : 0;
			float scale = MathF.Pow(2, exponent - 15 - 9);
			if ((uint)MathF.Round(largest / scale) == 512)
			{
				exponent++;
				scale *= 2;
			}
			uint rm = (uint)MathF.Round(r / scale), gm = (uint)MathF.Round(g / scale), bm = (uint)MathF.Round(b / scale);
			return rm | gm << 9 | bm << 18 | (uint)exponent << 27;
		}
	}
}
