/*
 * Extension methods over sequences: sums and averages of 2D and 3D vectors, random element choice,
 * None, run-length encoding, intersection of several lists, distinct-by-key filtering and sample
 * standard deviation. The vector, count and deviation helpers read the source once, and the random
 * pickers read it twice. RunLengthEncode and DistinctBy are iterators that run only as their
 * results are enumerated.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace Ixtarex.Engine
{
	public static class LinqExtensions
	{
		#region Average
		public static Vector2 Average(this IEnumerable<Vector2> source)
		{
			int count = 0;

			Vector2 sum = Vector2.Zero;

			foreach (var v in source)
			{
				sum = sum + v;
				count++;
			}

			// An empty source leaves count at 0, so 1.0f / count is float infinity rather than an
			// exception.
			return (1.0f / count) * sum;
		}

		public static Vector2 Average<TSource>(this IEnumerable<TSource> source, Func<TSource, Vector2> selector)
		{
			int count = 0;

			Vector2 sum = Vector2.Zero;
			foreach (var item in source)
			{
				sum = sum + selector(item);
				count++;
			}

			return (1.0f / count) * sum;
		}

        public static Vector3 Average(this IEnumerable<Vector3> source)
        {
            int count = 0;

            Vector3 sum = Vector3.Zero;

            foreach (var v in source)
            {
                sum = sum + v;
                count++;
            }

            return (1.0f / count) * sum;
        }

        public static Vector3 Average<TSource>(this IEnumerable<TSource> source, Func<TSource, Vector3> selector)
        {
            int count = 0;

            Vector3 sum = Vector3.Zero;
            foreach (var item in source)
            {
                sum = sum + selector(item);
                count++;
            }

            return (1.0f / count) * sum;
        }
        #endregion

        #region Sum
        public static Vector2 Sum(this IEnumerable<Vector2> source)
        {
            Vector2 sum = Vector2.Zero;

            foreach (var v in source)
            {
                sum = sum + v;
            }

            return sum;
        }

        public static Vector2 Sum<TSource>(this IEnumerable<TSource> source, Func<TSource, Vector2> selector)
        {
            Vector2 sum = Vector2.Zero;
            foreach (var item in source)
            {
                sum = sum + selector(item);
            }

            return sum;
        }

        public static Vector3 Sum(this IEnumerable<Vector3> source)
        {
            Vector3 sum = Vector3.Zero;

            foreach (var v in source)
            {
                sum = sum + v;
            }

            return sum;
        }

        public static Vector3 Sum<TSource>(this IEnumerable<TSource> source, Func<TSource, Vector3> selector)
        {
            Vector3 sum = Vector3.Zero;
            foreach (var item in source)
            {
                sum = sum + selector(item);
            }

            return sum;
        }
        #endregion

        #region IEnumerable
        static Random random = new Random();
        public static T RandomElement<T>(this IEnumerable<T> q)
        {
            // Passes the shared System.Random, so the Random overload is chosen.
            return q.RandomElementUsing(random);
        }

		public static T RandomElementUsing<T>(this IEnumerable<T> q, FastRandom r)
		{
			return q.Skip(r.Next(q.Count())).FirstOrDefault();
		}

		public static T RandomElementUsing<T>(this IEnumerable<T> q, Random r)
		{
			// Count() reads the source once and Skip reads it again, so both passes must see the
			// same items. Next(count) falls in [0, count); an empty source gives Next(0) = 0, and
			// FirstOrDefault returns default.
			return q.Skip(r.Next(q.Count())).FirstOrDefault();
		}

		public static bool None<TSource>(this IEnumerable<TSource> source)
		{
			return !source.Any();
		}

		public static bool None<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
		{
			return !source.Any(predicate);
		}

		/// <summary>
		/// Groups neighbouring equal items into (item, count) runs, in order; the counts add up to the
		/// number of items. A null item, or one equal to the wildcard, takes the value of the run it
		/// falls in: it joins the current run, or the next one when it comes first. Only a source made
		/// of such items alone gives a run of its first item.
		/// </summary>
		public static IEnumerable<Tuple<T, int>> RunLengthEncode<T>(this IEnumerable<T> source, T wildcard = default(T))
		{
			var comparer = EqualityComparer<T>.Default;
			T current = default(T);
			bool hasValue = false;
			int count = 0;
			foreach (var item in source)
			{
				// For a value-type T the null test is always false, so only the wildcard matches.
				bool isWildcard = item == null || comparer.Equals(item, wildcard);
				if (count == 0)
				{
					current = item;
					hasValue = !isWildcard;
				}
				else if (!isWildcard)
				{
					if (!hasValue)
					{
						current = item;
						hasValue = true;
					}
					else if (!comparer.Equals(item, current))
					{
						// Trace with wildcard null over [null, A, A, null, B]: the leading null
						// starts a run, A gives it its value and the later null joins it. B then
						// yields (A, 4) and starts (B, 1), which is emitted after the loop.
						yield return Tuple.Create(current, count);
						current = item;
						// Reset to 0 because the increment below counts the new item as 1.
						count = 0;
					}
				}
				count++;
			}
			if (count > 0)
				yield return Tuple.Create(current, count);
		}
		#endregion

		public static int AggregateCount<T>(this List<ArraySegment<T>> segments)
		{
			int count = 0;
			foreach (var s in segments)
				count += s.Count;

			return count;
		}

		public static IEnumerable<T> Intersect<T>(this List<List<T>> lists)
		{
			IEnumerable<T> intersectIndex = new List<T>();

			// A single list is returned as is, duplicates kept. Two or more go through
			// Enumerable.Intersect, which yields distinct items in first-list order and is
			// evaluated only when enumerated. Null or empty input gives an empty list.
			if (lists?.Count == 1)
				return lists[0];

			if (lists == null || lists.Count == 0)
				return intersectIndex;

			intersectIndex = lists[0];

			for (int i = 1; i < lists.Count; i++)
				intersectIndex = intersectIndex.Intersect(lists[i]);

			return intersectIndex;
		}

		public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
		{
			HashSet<TKey> seenKeys = new HashSet<TKey>();
			foreach (TSource element in source)
			{
				// HashSet.Add returns false for a seen key, so only the first element per key is
				// yielded.
				if (seenKeys.Add(keySelector(element)))
				{
					yield return element;
				}
			}
		}

		public static double StandardDeviation<T>(this IEnumerable<T> list, Func<T, double> values)
		{
			double mean = 0.0, sum = 0.0, stdDev = 0.0;
			int n = 0;
			// Updates a running mean and sum of squared deviations in one pass. Example 2, 4:
			// after 2, mean is 2 and sum 0; after 4, delta is 2, mean 3 and sum 2, giving sqrt(2 /
			// 1) ≈ 1.414.
			foreach (double item in list.Select(values))
			{
				n++;
				double delta = item - mean;
				mean += delta / n;
				sum += delta * (item - mean);
			}
			// Uses the n - 1 sample divisor; fewer than two values gives 0.
			if (1 < n)
				stdDev = Math.Sqrt(sum / (n - 1));

			return stdDev;
		}
	}
}
