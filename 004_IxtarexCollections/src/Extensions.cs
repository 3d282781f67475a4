/*
 * Picks out the smallest count items of a sequence under a given ordering. QuickSelect leaves them
 * at the front in no particular order, while PartialSort puts them in order. Both first copy the
 * input into a list and then repeatedly partition it around the middle element. The IComparable
 * and IComparer overloads only turn their ordering into the Func form that the working methods
 * take.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Ixtarex.Collections
{
    public static class Extensions
    {
        public static IEnumerable<T> QuickSelect<T>(this IEnumerable<T> enumerable,
            int count) where T : IComparable<T>
        {
            return QuickSelect(enumerable, count, (a, b) => a.CompareTo(b));
        }

        public static IEnumerable<T> QuickSelect<T>(this IEnumerable<T> enumerable,
            int count, IComparer<T> comparer)
        {
            return QuickSelect(enumerable, count, comparer.Compare);
        }

        public static IEnumerable<T> QuickSelect<T>(this IEnumerable<T> enumerable,
            int count, Func<T, T, int> comparator)
        {
            // Working on a copy leaves the caller's sequence in its original order.
            var l = enumerable.ToList();

            //nothing to do
            if (l.Count <= count)
            {
                // When count is at least the number of items, every item qualifies, so the
                // original sequence is returned unchanged and unsorted.
                return enumerable;
            }

            //actual quick select
            QuickSelectRecurse<T>(l, count, 0, l.Count - 1, comparator);

            //just take our count
            return l.Take(count);
        }

        /// <summary>
        /// Moves the pivot to the right end and sweeps every smaller item to the front of the
        /// range, then swaps the pivot into place and returns its index. For [5,1,4,2,3], with
        /// pivot index 2 (value 4), the list becomes [1,3,2,4,5] and the method returns 3.
        /// </summary>
        static int Partition<T>(List<T> list, int left, int right, int pivotIndex, Func<T, T, int> comparision)
        {
            T pivotValue = list[pivotIndex];
            list[pivotIndex] = list[right];
            list[right] = pivotValue;

            int storeIndex = left;
            for (int i = left; i < right; i++)
            {
                if (comparision(list[i], pivotValue) < 0)
                {
                    T value = list[i];
                    list[i] = list[storeIndex];
                    list[storeIndex] = value;

                    storeIndex++;
                }
            }

            T displaced = list[storeIndex];
            list[storeIndex] = list[right];
            list[right] = displaced;
            return storeIndex;
        }

        /// <summary>
        /// Always picks the middle index of the range, whatever the values.
        /// </summary>
        static int Pivot<T>(List<T> list, int left, int right)
        {
            return (left + right) / 2;
        }

        /// <summary>
        /// Narrows to the side that holds index count until a pivot lands exactly at count. The
        /// count items before that pivot then all compare less than it. For [5,1,4,2,3] with count
        /// 3, the first pivot lands at 3, so Take(3) gives 1, 3 and 2.
        /// </summary>
        static void QuickSelectRecurse<T>(List<T> list, int count, int left, int right, Func<T, T, int> comparison)
        {
            //don't actually have to sort, just have to ensure that we have the
            //top count items in the right sub array

            //last item - nothing else to sort
            if (left == right)
            {
                return;
            }

            int pivot = Pivot(list, left, right);
            pivot = Partition<T>(list, left, right, pivot, comparison);

            //we are sorted - great - nothing else to do
            if (count == pivot)
            {
                return;
            }

            //sorted to the left of the pivot
            if (count < pivot)
            {
                QuickSelectRecurse(list, count, left, pivot - 1, comparison);
            }
            else //sorted to the right of the pivot
            {
                QuickSelectRecurse(list, count, pivot + 1, right, comparison);
            }
        }

        public static IEnumerable<T> PartialSort<T>(this IEnumerable<T> enumerable,
            int count) where T : IComparable<T>
        {
            return PartialSort(enumerable, count, (a, b) => a.CompareTo(b));
        }

        public static IEnumerable<T> PartialSort<T>(this IEnumerable<T> enumerable,
            int count, IComparer<T> comparer)
        {
            return PartialSort(enumerable, count, comparer.Compare);
        }

        public static IEnumerable<T> PartialSort<T>(this IEnumerable<T> enumerable,
            int count, Func<T, T, int> comparison)
        {
            var l = enumerable.ToList();
            // There is no early return here, so the whole copy is partitioned even when count
            // covers every item.
            PartialSortRecurse(l, count, 0, l.Count - 1, comparison);
            return l.Take(count);
        }

        static void PartialSortRecurse<T>(List<T> list, int count, int left, int right, Func<T, T, int> comparison)
        {
            if (left < right)
            {
                int pivot = Pivot(list, left, right);
                pivot = Partition<T>(list, left, right, pivot, comparison);

                PartialSortRecurse(list, count, left, pivot - 1, comparison);

                // The right side is sorted only when some of the first count positions lie past
                // the pivot. With count 3 and the pivot at 1, index 2 still needs sorting.
                if (pivot < count - 1)
                {
                    PartialSortRecurse(list, count, pivot + 1, right, comparison);
                }
            }
        }
    }
}
