using System;
using System.Collections.Generic;

namespace Ixtarex.Util
{
	public static class MoreList
	{
		/// <summary>
		/// Reorders the list in place into a random order drawn from rng (Fisher-Yates).
		/// </summary>
		public static void Shuffle<T>(this IList<T> list, Random rng)
		{
			for (int i = list.Count - 1; i > 0; --i)
			{
				int j = rng.Next(i + 1);
				T value = list[i];
				list[i] = list[j];
				list[j] = value;
			}
		}

		/// <summary>
		/// True when the first count items of the segment equal the first count items of other.
		/// </summary>
		public static bool SequenceEqual<T>(this ArraySegment<T> segment, T[] other, int count)
		{
			if (count > segment.Count || count > other.Length)
				return false;

			var comparer = EqualityComparer<T>.Default;
			for (int i = 0; i < count; ++i)
			{
				if (!comparer.Equals(segment.Array[segment.Offset + i], other[i]))
					return false;
			}
			return true;
		}
	}
}
