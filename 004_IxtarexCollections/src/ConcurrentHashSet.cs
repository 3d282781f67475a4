/*
 * Keeps a set of unique items that several threads can add to, remove from and test at once, by
 * storing them as the keys of a ConcurrentDictionary whose bool values are ignored. Enumeration
 * walks the dictionary's Keys collection.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Collections
{

    public class ConcurrentHashSet<T> : IEnumerable<T>
    {
        /// <summary>
        /// Only the keys matter. Every value stored is true.
        /// </summary>
        private ConcurrentDictionary<T, bool> dictionary;

        public ConcurrentHashSet()
        {
            dictionary = new ConcurrentDictionary<T, bool>();
        }

        public ConcurrentHashSet(IEnumerable<T> range)
        {
            // Duplicates are removed first, since a duplicate key makes the ConcurrentDictionary
            // constructor throw ArgumentException. TryAdd, by contrast, returns false for a duplicate.
            dictionary = new ConcurrentDictionary<T, bool>(range.Distinct().Select(r => new KeyValuePair<T, bool>(r, true)));
        }

        /// <summary>
        /// The comparer decides which items count as equal for every later Contains, TryAdd and
        /// TryRemove call.
        /// </summary>
        public ConcurrentHashSet(IEqualityComparer<T> comparer)
        {
            dictionary = new ConcurrentDictionary<T, bool>(comparer);
        }


        public bool Contains(T item)
        {
            return dictionary.ContainsKey(item);
        }

        /// <summary>
        /// Returns false, and leaves the set unchanged, when an equal item is already present.
        /// </summary>
        public bool TryAdd(T item)
        {
            return dictionary.TryAdd(item, true);
        }

        public bool TryRemove(T item)
        {
            bool val;
            // The removed value is always true, so it is discarded.
            return dictionary.TryRemove(item, out val);
        }

        public int Count
        {
            get
            {
                return dictionary.Count;
            }
        }

        public void Clear()
        {
            dictionary.Clear();
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return dictionary.Keys.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return dictionary.Keys.GetEnumerator();
        }
    }
}
