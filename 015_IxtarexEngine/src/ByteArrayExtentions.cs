using System.Runtime.CompilerServices;

namespace Ixtarex.Engine
{
	public static class ByteArrayExtentions
	{
		/// <summary>
		/// Compares two byte arrays of the same size efficiently by comparing 8 bytes at a time when allowed.
		/// </summary>
		/// <param name="a1">The byte array to compare against.</param>
		/// <param name="a2">The byte array to compare.</param>
		/// <param name="paddingSize">The number of least significant bits to ignore from the last byte.</param>
		/// <remarks>When paddingSize i passed, this method assumes that the size of the arrays is the same but the length of the array excludes the padding.</remarks>
		/// <returns>True if both byte arrays are equal, ignoring the padding bits from the last byte, false otherwise.</returns>
		public static bool Compare(this byte[] a1, byte[] a2, int paddingSize = 0)
		{
			return UnsafeCompare(a1, a2, -1, paddingSize);
		}

		/// <summary>
		/// Compares two byte arrays efficiently by comparing 8 bytes at a time when allowed.
		/// </summary>
		/// <param name="a1">The byte array to compare against.</param>
		/// <param name="a2">The byte array to compare.</param>
		/// <param name="length">The length to compare.</param>
		/// <returns>True if both byte arrays are equal, ignoring the padding bits from the last byte, false otherwise.</returns>
		public static unsafe bool UnsafeCompare(this byte[] a1, byte[] a2, int length = -1, int paddingSize = 0)
		{
			// A null array never equals anything, including another null.
			if (a1 == null || a2 == null)
			{
				return false;
			}
			// -1 means compare whole arrays, which must then have equal length.
			if (length == -1)
			{
				if (a1.Length != a2.Length)
				{
					return false;
				}
				length = a1.Length;
			}
			else if (length > a1.Length || length > a2.Length)
			{
				return false;
			}

			fixed (byte* pa1 = a1, pa2 = a2)
			{
				byte* p1 = pa1, p2 = pa2;
				// With padding, the last byte is excluded here and checked through a mask below.
				int toCompare = paddingSize == 0 ? length : (length - 1);    // always skip the padding bits from the last byte when there is padding
				for (int i = 0; i < toCompare / 8; i++, p1 += 8, p2 += 8)
				{
					if (*((long*)p1) != *((long*)p2))
					{
						return false;
					}
				}

				// The remainder after 8-byte blocks is covered by 4, 2 and 1 byte steps; for 13
				// bytes: one long, one int, one byte.
				if ((toCompare & 4) != 0)
				{
					if (*((int*)p1) != *((int*)p2))
					{
						return false;
					}
					p1 += 4;
					p2 += 4;
				}
				if ((toCompare & 2) != 0)
				{
					if (*((short*)p1) != *((short*)p2))
					{
						return false;
					}
					p1 += 2;
					p2 += 2;
				}
				if ((toCompare & 1) != 0)
				{
					if (*(p1) != *(p2))
					{
						return false;
					}
					p1 += 1;
					p2 += 1;
				}
				if (paddingSize != 0)
				{
					// Keeps the high bits; paddingSize 3 gives mask 0xF8.
					byte mask = (byte)(0xff << paddingSize);
					if ((*p1 & mask) != (*p2 & mask))
					{
						return false;
					}
				}
				return true;
			}
		}
	}
}
