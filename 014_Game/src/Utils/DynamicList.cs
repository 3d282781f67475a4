using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;

#pragma warning disable CA1812 //: is an internal class that is apparently never instantiated.

namespace Game.Utils
{
    /// <summary>
    /// Replicate of .Net's ArrayList. But this implementation don't shrink when
    /// removing items. Mostly used in place of "List&lt;>"
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DynamicList<T>
    {
        private int CAPACITY_INITIAL;
        private int CAPACITY_INCREMENT;

        T[] t;
        int m_count = 0;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="c0">Capacity intial</param>
        /// <param name="c1">Capacity increment</param>
        public DynamicList(int c0, int c1)
        {
            CAPACITY_INITIAL = c0;
            CAPACITY_INCREMENT = c1;

            // The backing array starts at c0 slots; c1 must be positive or Add on a full array
            // would not grow it.
            t = new T[CAPACITY_INITIAL];
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="c0">Capacity intial</param>
        /// <param name="c1">Capacity increment</param>
        /// <param name="v">Default value</param>
        public DynamicList(int c0, int c1, T v)
        {
            CAPACITY_INITIAL = c0;
            CAPACITY_INCREMENT = c1;

            t = Enumerable.Repeat(v, CAPACITY_INITIAL).ToArray();
        }

        /// <summary>
        /// Count
        /// </summary>
        public int Count { get { return m_count; } }

        /// <summary>
        /// Adds an item to list
        /// </summary>
        /// <param name="item">Item</param>
        public void Add(T item)
        {
            // is there enough space for this new item?
            if (m_count + 1 > t.Length)
            {
                // no, make a new array and copy the elements over.
                // increase the array size to be ready for more items.
                T[] tmp = new T[t.Length + CAPACITY_INCREMENT];
                // Growth is linear by the increment, e.g. 4 and 4 grow to 8, then 12.
                t.CopyTo(tmp, 0);
                t = tmp;
            }

            t[m_count] = item;
            m_count++;
        }

        /// <summary>
        /// Add a range to list
        /// </summary>
        /// <param name="range">Range</param>
        public void AddRange(T[] range)
        {
            // is there enough space for this new item?
            if (m_count + range.Length > t.Length)
            {
                // Resize array

                T[] tmp = new T[t.Length + (CAPACITY_INCREMENT * (range.Length / CAPACITY_INCREMENT)) + CAPACITY_INCREMENT];
                t.CopyTo(tmp, 0);
                t = tmp;
            }

            range.CopyTo(t, m_count);
            m_count += range.Length;
        }

        /// <summary>
        /// Clears the array
        /// </summary>
        public void Clear()
        {
            // Only the count resets; old elements stay referenced in the array.
            m_count = 0;
        }

        /// <summary>
        /// Indexer
        /// </summary>
        /// <param name="index">index</param>
        /// <returns>item</returns>
        public T this[int index]
        {
            // The indexer checks only the array bounds, not Count, so slots past Count can be read
            // and written.
            get { return t[index]; }
            set { t[index] = value; }
        }

        /// <summary>
        /// Unsafe version of the array so the it can be manipulated by reference.
        /// Use with caution.
        /// </summary>
        public T[] UnsafeArray
        {
            // Exposes the live buffer; its Length is capacity, not Count, and the reference is
            // replaced on growth.
            get { return t; }
        }
    }
}
