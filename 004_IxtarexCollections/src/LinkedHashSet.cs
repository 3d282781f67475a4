/*
 * Keeps a set that remembers insertion order. A dictionary maps each item to its node in a linked
 * list, which gives constant-time lookup and removal, while enumeration and CopyTo follow the
 * list. Each change updates both structures so that they always hold the same items.
 */
using System.Collections;
using System.Collections.Generic;

namespace Ixtarex.Collections
{
    public class LinkedHashSet<T> : ICollection<T>
    {
        /// <summary>
        /// Count is read from this dictionary, and equality is decided by its comparer.
        /// </summary>
        private readonly Dictionary<T, LinkedListNode<T>> dictionary;
        private readonly LinkedList<T> list;

        public LinkedHashSet() : this(EqualityComparer<T>.Default)
        {
        }

        public LinkedHashSet(IEqualityComparer<T> comparer)
        {
            dictionary = new Dictionary<T, LinkedListNode<T>>(comparer);
            list = new LinkedList<T>();
        }

        #region ICollection<T> Members

        /// <summary>
        /// The explicit interface version drops the bool that the public Add returns.
        /// </summary>
        void ICollection<T>.Add(T item)
        {
            Add(item);
        }

        public void Clear()
        {
            list.Clear();
            dictionary.Clear();
        }

        /// <summary>
        /// The stored node lets the list unlink the item without scanning for it.
        /// </summary>
        public bool Remove(T item)
        {
            LinkedListNode<T> node;
            bool found = dictionary.TryGetValue(item, out node);
            if (!found) return false;
            dictionary.Remove(item);
            list.Remove(node);
            return true;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool Contains(T item)
        {
            return dictionary.ContainsKey(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            list.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// A duplicate returns false and keeps its original position. An item that is removed and
        /// added again goes to the end.
        /// </summary>
        public bool Add(T item)
        {
            if (dictionary.ContainsKey(item)) return false;
            LinkedListNode<T> node = list.AddLast(item);
            dictionary.Add(item, node);
            return true;
        }

        public int Count
        {
            get { return dictionary.Count; }
        }

        public virtual bool IsReadOnly
        {
            get { return false; }
        }

        #endregion
    }
}
