/*
 * Wraps an IList<T> as an observable list source: adding, inserting and removing raise DataAdded
 * or DataRemoved with the item and its index, while Clear and lookups pass straight to the wrapped
 * list. The indexer setter is built from RemoveAt then Insert, so overrides of those two also
 * change replacement. ListSourceExtensions supplies an IndexOf for any IEnumerable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Ixtarex.Engine.UI.Data.List
{
    public class ListDataEventArgs : EventArgs
    {
        public object Data { get; private set; }
        /// <summary>
        /// -1 marks an index that is not known.
        /// </summary>
        public int Index { get; private set; } = -1;

        public ListDataEventArgs(object data, int index = -1)
        {
            Data = data;
            Index = index;
        }
    }

    public class DataListSource<T> : IDataListSource<T>, IEnumerable<T>
    {
        /// <summary>
        /// When the constructor gets an IList&lt;T&gt; it keeps that same reference, so changes
        /// made through either side are seen by both.
        /// </summary>
        internal IList<T> entries;

        public event EventHandler<ListDataEventArgs> DataAdded;
        public event EventHandler<ListDataEventArgs> DataRemoved;

        public virtual int Count => entries.Count;

        public virtual bool IsReadOnly => entries.IsReadOnly;

        public virtual T this[int index]
        {
            get => entries.ElementAt(index);
            // Replacement raises DataRemoved for the old item and then DataAdded for the new one,
            // at the same index.
            set
            {
                RemoveAt(index);
                Insert(index, value);
            }
        }

        

        public DataListSource(IEnumerable<T> entries)
        {
            // An IList<T> is wrapped as is; any other sequence is copied with ToList, and null
            // becomes a new empty List<T>.
            if (!(entries is IList<T>))
            {
                if (entries == null)
                    entries = new List<T>();
                else
                    entries = entries.ToList();
            }
            
            this.entries = entries as IList<T>;
        }

        public virtual void Add(T item)
        {
            entries.Add(item);
            // The event index comes from IndexOf, which finds the first equal element, so with
            // duplicates it can be lower than the position just filled.
            DataAdded?.Invoke(this, new ListDataEventArgs(item, entries.IndexOf(item)));
        }

        public virtual void Insert(int index, T item)
        {
            entries.Insert(index, item);
            DataAdded?.Invoke(this, new ListDataEventArgs(item, entries.IndexOf(item)));
        }

        public virtual bool Remove(T item)
        {
            // The index is read before removal because it can't be found afterwards; for an absent
            // item it stays -1 and DataRemoved still fires.
            int index = entries.IndexOf(item);

            var removed = entries.Remove(item);
            DataRemoved?.Invoke(this, new ListDataEventArgs(item, index));

            return removed;
        }

        public virtual void RemoveAt(int index)
        {
            var item = entries.ElementAt(index);
            entries.RemoveAt(index);
            DataRemoved?.Invoke(this, new ListDataEventArgs(item, index));
        }

        public virtual void Clear()
        {
            // Raises no DataRemoved, so listeners aren't told about cleared items.
            entries.Clear();
        }

        public virtual bool Contains(T item)
        {
            return entries.Contains(item);
        }

        public virtual T ElementAt(int index)
        {
            return entries.ElementAt(index);
        }

        public virtual int IndexOf(T item)
        {
            return entries.IndexOf(item);
        }

        public virtual void CopyTo(T[] array, int arrayIndex)
        {
            entries.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return entries.GetEnumerator();
        }

        object IDataListSource.ElementAt(int index)
        {
            return ElementAt(index);
        }
    }

    static class ListSourceExtensions
    {
        /// <summary>
        /// Uses the list's own IndexOf for an IList&lt;T&gt;; otherwise it scans with the default
        /// equality comparer, e.g. {4, 7, 7} and 7 give 1, and an item not found gives -1.
        /// </summary>
        internal static int IndexOf<T>(this IEnumerable enumerable, T item)
        {
            if (enumerable is IList<T>)
                return (enumerable as IList<T>).IndexOf(item);

            int index = 0;
            var comparer = EqualityComparer<T>.Default;
            foreach (T element in enumerable)
            {
                if (comparer.Equals(element, item))
                    return index;
                ++index;
            }
            return -1;
        }
    }
}
