using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A small xorshift generator: the same seed gives the same sequence on every platform,
	/// unlike System.Random. Without a seed it starts from the clock.
	/// </summary>
	public class FastRandom
	{
		private const double RealUnitInt = 1.0 / (int.MaxValue + 1.0);
		private uint x, y, z, w;

		public FastRandom() : this(Environment.TickCount)
		{
		}

		public FastRandom(int seed)
		{
			x = (uint)seed;
			y = 842502087;
			z = 3579807591;
			w = 273326509;
		}

		private uint NextUInt()
		{
			uint t = x ^ (x << 11);
			x = y;
			y = z;
			z = w;
			return w = (w ^ (w >> 19)) ^ (t ^ (t >> 8));
		}

		/// <summary>
		/// A value in [0, int.MaxValue).
		/// </summary>
		public int Next()
		{
			uint value = NextUInt() & 0x7FFFFFFF;
			return value == 0x7FFFFFFF ? Next() : (int)value;
		}

		/// <summary>
		/// A value in [0, upperBound); 0 when upperBound is 0.
		/// </summary>
		public int Next(int upperBound)
		{
			if (upperBound < 0)
				throw new ArgumentOutOfRangeException(nameof(upperBound), upperBound, "upperBound must be >= 0");
			return (int)(RealUnitInt * (int)(0x7FFFFFFF & NextUInt()) * upperBound);
		}

		/// <summary>
		/// A value in [0, 1).
		/// </summary>
		public double NextDouble()
		{
			return RealUnitInt * (int)(0x7FFFFFFF & NextUInt());
		}
	}
}
