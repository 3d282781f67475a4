/*
 * Picks one element at random, in proportion to its positive Weight.
 */
using System;
using System.Collections.Generic;

namespace Game.Data.Generic.Extensions
{
	public static class WeightedExtensions
	{
		public static T SelectAs<T>(this IEnumerable<T> self, Random rng = null, T defaultValue = null) where T : class, IWeighted
		{
			int total = 0;

			if (self != null)
			{
				foreach (var s in self)
				{
					if (s.Weight > 0)
						total += s.Weight;
				}
			}

			if (total > 0)
			{
				rng = rng ?? new Random();
				// Weights 2, 0 and 3 give a total of 5; a draw of 3 passes the first (3-2=1),
				// skips the zero weight and picks the third. The sequence is enumerated twice.
				int r = rng.Next(total);
				foreach (var s in self)
				{
					if (s.Weight > 0)
					{
						if (r < s.Weight)
							return s;
						r -= s.Weight;
					}
				}
			}

			// Reached when the sequence is null or holds no positive weight.
			return defaultValue;
		}
	}
}
