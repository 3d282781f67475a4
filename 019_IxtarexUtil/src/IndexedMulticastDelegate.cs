/*
 * Keeps an ordered, duplicate-free set of delegates. A doubly linked list holds insertion order,
 * and a concurrent dictionary maps each delegate to its list node, so adding and removing avoid
 * scanning the list. Every mutation and every snapshot locks the dictionary, keeping the list, its
 * first and last pointers and the dictionary count consistent. Enumerating returns a copied array,
 * so handlers may be added or removed while a caller walks the snapshot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace Ixtarex.Util
{
    public class IndexedMulticastDelegate<T> : IEnumerable<T> where T : class
    {
        public IndexedMulticastDelegate()
        {
            // The generic constraint only requires a class, so the delegate requirement is checked
            // at construction.
            if (!typeof(Delegate).IsAssignableFrom(typeof(T)))
            {
                throw new InvalidOperationException("IndexedMulticastDelegate only supports Delegate types (given " + typeof(T).Name + " instead)");
            }
        }

        public void Add(T handler)
        {
            lock (entries)
            {
                // Delegates equal by Delegate.Equals, such as two delegates for the same method on
                // the same target, are stored once; a later duplicate is ignored and the original
                // keeps its position.
                if (entries.ContainsKey(new DelegateWrapper(handler))) { return; }
                DoublyLinkedEntry self = new DoublyLinkedEntry { Previous = last, Self = handler, Next = null };

                if (first == null) { first = self; }
                if (last != null) { last.Next = self; }
                last = self;

                entries[new DelegateWrapper(handler)] = self;
            }
        }

        public void Remove(T handler)
        {
            lock (entries)
            {
                DoublyLinkedEntry self;
                // Unknown handlers are ignored. Unlinking fixes first and last before the
                // neighbours, and clearing the node's fields lets the removed delegate be
                // collected.
                if (entries.TryRemove(new DelegateWrapper(handler), out self))
                {
                    if (self == last) { last = self.Previous; }
                    if (self == first) { first = self.Next; }

                    if (self.Previous != null) { self.Previous.Next = self.Next; }
                    if (self.Next != null) { self.Next.Previous = self.Previous; }

                    self.Previous = null;
                    self.Next = null;
                    self.Self = null;
                }
            }
        }

        private T[] Collect()
        {
            lock (entries)
            {
                int numEntries = entries.Count;
                var result = new T[numEntries];

                var it = first;
                // Walks exactly Count nodes from first, which relies on the dictionary and the
                // list holding the same entries; both change only inside this lock.
                for (int i = 0; i < numEntries; ++i)
                {
                    result[i] = it.Self;
                    it = it.Next;
                }

                return result;
            }
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator() { return (Collect() as IEnumerable<T>).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return Collect().GetEnumerator(); }

        internal class DoublyLinkedEntry
        {
            internal DoublyLinkedEntry Previous;
            internal T Self;
            internal DoublyLinkedEntry Next;
        }

        internal struct DelegateWrapper : IEquatable<DelegateWrapper>
        {
            public DelegateWrapper(T del)
            {
                self = del as Delegate;
            }

            public override int GetHashCode()
            {
                // Static methods have a null Target, which contributes 0.
                return (self.Method?.GetHashCode() ?? 0) * 23 + (self.Target?.GetHashCode() ?? 0);
            }

            public override bool Equals(object obj)
            {
                if (obj is DelegateWrapper) { return Equals((DelegateWrapper)obj); }
                return false;
            }

            public bool Equals(DelegateWrapper other)
            {
                return self.Equals(other.self);
            }

            private Delegate self;
        }

        private DoublyLinkedEntry first;
        private DoublyLinkedEntry last;

        private ConcurrentDictionary<DelegateWrapper, DoublyLinkedEntry> entries = new ConcurrentDictionary<DelegateWrapper, DoublyLinkedEntry>();
    }
}
