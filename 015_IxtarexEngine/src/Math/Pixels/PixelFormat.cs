using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The pixel layout of a texture or render target, as Texture.ToGlitchFormat and
	/// Texture.FromGlitchFormat map it to the renderer's formats. The first names give the
	/// channels in memory order; the other names are the same formats as the files also call
	/// them: packed words from the high bits down (A8R8G8B8 is a 32-bit ARGB word, so B, G, R, A
	/// in memory), Float/Half/F/f suffixes for 32- and 16-bit float channels.
	/// </summary>
	public enum PixelFormat
	{
		/// <summary>
		/// No format given: the texture types put their default in its place.
		/// </summary>
		None,
		RGBA8,
		SRGB8_Alpha8,
		RGB8,
		BGRA8,
		BGRX8,
		BGR8,
		R16F,
		RG16F,
		RGB16F,
		RGBA16F,
		R32F,
		RG32F,
		RGB32F,
		RGBA32F,
		/// <summary>
		/// Red in bits 0-9, green 10-19, blue 20-29, alpha 30-31.
		/// </summary>
		A2_BGR10,
		/// <summary>
		/// Unsigned floats: red in bits 0-10, green 11-21, blue 22-31.
		/// </summary>
		B10f_G11f_R11f,
		/// <summary>
		/// Three 9-bit mantissas (red in the low bits) and a shared 5-bit exponent.
		/// </summary>
		E5_BGR9,
		/// <summary>
		/// A renderer format that none of the above names.
		/// </summary>
		Unknown,
		DEPTH24,

		Empty = None,
		RGBA = RGBA8,
		Rgba8 = RGBA8,
		R8G8B8A8_UNorm = RGBA8,
		SRgba8 = SRGB8_Alpha8,
		RGB = RGB8,
		B8G8R8 = RGB8,
		A8R8G8B8 = BGRA8,
		X8R8G8B8 = BGRX8,
		R8G8B8 = BGR8,
		R16f = R16F,
		RGBHalf = RGB16F,
		ARGB16F = RGBA16F,
		Rgba16f = RGBA16F,
		R32Float = R32F,
		RGBFloat = RGB32F,
		RGBAFloat = RGBA32F,
		ARGB32F = RGBA32F,
		R11G11B10F = B10f_G11f_R11f,
	}

	public static class PixelFormatExtensions
	{
		/// <summary>
		/// The bytes one pixel takes. Throws NotSupportedException for None and Unknown, which
		/// have no layout.
		/// </summary>
		public static int SizeInBytes(this PixelFormat format)
		{
			switch (format)
			{
				case PixelFormat.RGB8:
				case PixelFormat.BGR8:
					return 3;
				case PixelFormat.RGBA8:
				case PixelFormat.SRGB8_Alpha8:
				case PixelFormat.BGRA8:
				case PixelFormat.BGRX8:
				case PixelFormat.RG16F:
				case PixelFormat.R32F:
				case PixelFormat.A2_BGR10:
				case PixelFormat.B10f_G11f_R11f:
				case PixelFormat.E5_BGR9:
				case PixelFormat.DEPTH24:
					return 4;
				case PixelFormat.R16F:
					return 2;
				case PixelFormat.RGB16F:
					return 6;
				case PixelFormat.RGBA16F:
				case PixelFormat.RG32F:
					return 8;
				case PixelFormat.RGB32F:
					return 12;
				case PixelFormat.RGBA32F:
					return 16;
				default:
					throw new NotSupportedException("Pixel format " + format + " has no size.");
			}
		}
	}
}
