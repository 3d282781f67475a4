using System;
using System.Collections.Generic;

namespace Ixtarex.Util
{
    public static class MoreLinq
    {
        /// <summary>
        /// Runs the action on each item in order.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }

        /// <summary>
        /// A comparer that orders by the given comparison.
        /// </summary>
        public static IComparer<T> CreateComparer<T>(Comparison<T> comparison)
        {
            return Comparer<T>.Create(comparison);
        }

        /// <summary>
        /// The position of the first item equal to value, or -1.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> source, T value)
        {
            int index = 0;
            foreach (var item in source)
            {
                if (EqualityComparer<T>.Default.Equals(item, value))
                    return index;
                index++;
            }
            return -1;
        }

        /// <summary>
        /// The item alone, as a sequence.
        /// </summary>
        public static IEnumerable<T> Yield<T>(this T item)
        {
            yield return item;
        }
    }
}
