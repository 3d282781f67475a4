using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Collections
{
    /// <summary>
    /// A generic hash set with notifications upon changing its elements.
    /// Should function nicely in data bindings. This ObservableHashSet implements ISet
    /// and therefore complements many set operations as the default implementation of HashSet.
    /// </summary>
    /// <typeparam name="T">The type of the elements of the set.</typeparam>
    public class ObservableHashSet<T> : ISet<T>
    {
        /// <summary>
        /// Event handler for when a new item is added to the set.
        /// </summary>
        public event CollectionItemEventHandler<T> ItemAdded;
        /// <summary>
        /// Event handler for when an item is removed from the set.
        /// </summary>
        public event CollectionItemEventHandler<T> ItemRemoved;

        /// <summary>
        /// Raised before the set changes. Can be expensive to compute so it has been hidden and is not raised unless subscribed to.
        /// </summary>
        public event EventHandler Changing
        {
            add
            {
                changingEvent += value;
                // Any subscription turns raiseChange on; removing a handler recomputes it from
                // both delegates.
                raiseChange = true;
            }
            remove
            {
                changingEvent -= value;
                raiseChange = (changingEvent != null || changedEvent != null);
            }
        }

        public event EventHandler Changed
        {
            add
            {
                changedEvent += value;
                raiseChange = true;
            }
            remove
            {
                changedEvent -= value;
                raiseChange = (changingEvent != null || changedEvent != null);
            }
        }

        /// <summary>
        /// The source of the event described by System.EventArgs.E.
        /// </summary>
        private object sender;
        /// <summary>
        /// True while Changing or Changed has a handler. The mutators then check for a change with
        /// no effect and return early, so those events mark only real changes. Without handlers the
        /// checks are skipped, because nothing would be raised.
        /// </summary>
        private bool raiseChange;
        private EventHandler changingEvent;
        private EventHandler changedEvent;

        /// <summary>
        /// The main set of items in this class.
        /// </summary>
        private HashSet<T> set;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObservableHashSet&lt;T&gt;"/> class.
        /// The ObservableHashSet instance uses itself as the event source.
        /// </summary>
        public ObservableHashSet()
        {
            sender = this;
            // HashSet<T> here is this namespace's HashSet, which name lookup prefers over
            // System.Collections.Generic.HashSet<T>.
            set = new HashSet<T>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObservableHashSet&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        public ObservableHashSet(object sender)
        {
            // A null sender falls back to this set, so handlers always receive a non-null source.
            this.sender = sender ?? this;
            set = new HashSet<T>();
        }

        public void ReplaceWith(T item)
        {
            // The set ends up holding only item. Each removal raises its own event, and so does
            // the addition if item was absent.
            ReplaceWith(new T[] { item });
        }

        /// <summary>
        /// Removes existing items not found in the new enumeration, and then adds 
        /// new items from the new enumeration.
        /// </summary>
        /// <param name="items"></param>
        public void ReplaceWith(IEnumerable<T> items)
        {
            // With handlers attached, equal contents return before Changing. items is scanned once
            // per set element here and again below, so it must yield the same elements on each
            // enumeration.
            if (raiseChange &&
                !set.Any(s => !items.Contains(s)) &&
                !items.Any(o => !set.Contains(o)))
                return;

            OnChanging();
            // Removals come before additions. Each loop works from an array because RemoveItem and
            // AddItem change set, which the live HashSet enumerator does not allow.
            foreach (T item in set.Where(s => !items.Contains(s)).ToArray())
                RemoveItem(item);
            // The filter runs before any addition, so a duplicate in items passes it twice; the
            // check in AddItem adds it only once.
            foreach (T item in items.Where(i => !set.Contains(i)).ToArray())
                AddItem(item);
            OnChanged();
        }

        /// <summary>
        /// Raises the <see cref="E:ItemAdded"/> event.
        /// </summary>
        protected virtual void OnItemAdded(T item)
        {
            // Raised after the set has changed, with the configured sender as the source.
            if (ItemAdded != null)
                ItemAdded(sender, new CollectionItemEventArgs<T>(item));
        }

        /// <summary>
        /// Raises the <see cref="E:ItemRemoved"/> event.
        /// </summary>
        protected virtual void OnItemRemoved(T item)
        {
            if (ItemRemoved != null)
                ItemRemoved(sender, new CollectionItemEventArgs<T>(item));
        }

        /// <summary>
        /// Raises the <see cref="E:Changing"/> event.
        /// </summary>
        protected virtual void OnChanging()
        {
            if (raiseChange && changingEvent != null)
                changingEvent(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="E:Changed"/> event.
        /// </summary>
        protected virtual void OnChanged()
        {
            if (raiseChange && changedEvent != null)
                changedEvent(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Removes an item from the set.
        /// </summary>
        private bool RemoveItem(T item)
        {
            // The false result for an absent item raises no event; SymmetricExceptWith uses it to
            // decide to add the item instead.
            if (set.Contains(item))
            {
                set.Remove(item);
                OnItemRemoved(item);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds an item to the set.
        /// </summary>
        private bool AddItem(T item)
        {
            if (!set.Contains(item))
            {
                set.Add(item);
                OnItemAdded(item);
                return true;
            }
            return false;
        }

        #region ISet<T> Members

        /// <summary>
        /// Adds an item to the set.
        /// </summary>
        public bool Add(T item)
        {
            // With handlers attached, a duplicate returns false before Changing. Without handlers,
            // AddItem alone returns false and nothing is raised.
            if (raiseChange && set.Contains(item))
                return false;
            OnChanging();
            var result = AddItem(item);
            OnChanged();
            return result;
        }

        /// <summary>
        /// Removes all elements in the specified collection from the current set.
        /// </summary>
        /// <param name="other">The collection of items to remove.</param>
        public void ExceptWith(IEnumerable<T> other)
        {
            // other is scanned once per set element here and then copied. The copy lets other be
            // this set itself without modifying the set during its own enumeration.
            if (raiseChange && !set.Any(s => other.Contains(s)))
                return;
            OnChanging();
            foreach (T item in other.ToArray())
                RemoveItem(item);
            OnChanged();
        }

        /// <summary>
        /// Modifies the current set so that it contains only elements that are also 
        /// in a specified collection.
        /// </summary>
        /// <param name="other">The collection in which to look for items.</param>
        public void IntersectWith(IEnumerable<T> other)
        {
            // When every element is already in other, there is nothing to remove.
            if (raiseChange && set.IsSubsetOf(other))
                return;

            OnChanging();
            // Enumerable.Contains walks other for each set element unless other supplies its own
            // Contains.
            foreach (T item in set.Where(i => !other.Contains(i)).ToArray())
                RemoveItem(item);
            OnChanged();
        }

        /// <summary>
        /// Determines whether the current set is a property (strict) subset of a specified collection.
        /// </summary>
        public bool IsProperSubsetOf(IEnumerable<T> other)
        {
            return set.IsProperSubsetOf(other);
        }

        /// <summary>
        /// Determines whether the current set is a correct superset of a specified collection.
        /// </summary>
        public bool IsProperSupersetOf(IEnumerable<T> other)
        {
            //don't need to check if set != other because this will return false in that case
            return IsSupersetOf(other) && Count > other.Distinct().Count();
        }

        /// <summary>
        /// Determines whether a set is a subset of a specified collection.
        /// </summary>
        public bool IsSubsetOf(IEnumerable<T> other)
        {
            return set.All(i => other.Contains(i));
        }

        /// <summary>
        /// Determines whether the current set is a superset of a specified collection.
        /// </summary>
        public bool IsSupersetOf(IEnumerable<T> other)
        {
            // Contains here is this set's, so duplicates in other do not affect the result.
            return other.All(i => Contains(i));
        }

        /// <summary>
        /// Determines whether the current set overlaps with the specified collection.
        /// </summary>
        public bool Overlaps(IEnumerable<T> other)
        {
            return set.Any(i => other.Contains(i));
        }

        /// <summary>
        /// Determines whether the current set and the specified collection contain the same elements.
        /// </summary>
        public bool SetEquals(IEnumerable<T> other)
        {
            return IsSubsetOf(other) && Count == other.Distinct().Count();
        }

        /// <summary>
        /// Modifies the current set so that it contains only elements that are present either in 
        /// the current set or in the specified collection, but not both.
        /// </summary>
        public void SymmetricExceptWith(IEnumerable<T> other)
        {
            // There is no early return here: with handlers, Changing and Changed fire even when
            // other is empty.
            OnChanging();
            // Distinct stops a repeated item from toggling twice: other [x, x] with x absent adds
            // x once, instead of adding and then removing it. The array copy also lets other be
            // this set.
            foreach (T item in other.Distinct().ToArray())
            {
                if (!RemoveItem(item))
                    AddItem(item);
            }
            OnChanged();
        }

        /// <summary>
        /// Modifies the current set so that it contains all elements that are present in
        /// the current set, in the specified collection, or in both.
        /// </summary>
        /// <param name="other">The collection to compare to the current set.</param>
        public void UnionWith(IEnumerable<T> other)
        {
            // With handlers, returns early when other would add nothing new.
            if (raiseChange && !other.Any(o => !set.Contains(o)))
                return;

            OnChanging();
            // other is enumerated directly while items are added, and AddItem skips those already
            // present.
            foreach (T item in other)
                AddItem(item);
            OnChanged();
        }

        #endregion

        #region ICollection<T> Members

        /// <summary>
        /// Adds an item to the set.
        /// </summary>
        void ICollection<T>.Add(T item)
        {
            Add(item);
        }

        /// <summary>
        /// Clears the set.
        /// </summary>
        public void Clear()
        {
            // Clearing an empty set with handlers attached raises nothing.
            if (raiseChange && !set.Any())
                return;

            OnChanging();
            // Items leave one by one so each gets its own ItemRemoved; the array copy keeps the
            // loop off the set being emptied.
            foreach (T item in set.ToArray())
                RemoveItem(item);
            OnChanged();
        }

        /// <summary>
        /// Determines whether the set contains a specific value.
        /// </summary>
        /// <param name="item">The object to locate in the set.</param>
        public bool Contains(T item)
        {
            return set.Contains(item);
        }

        /// <summary>
        /// Copies the entire set to a compatible one-dimensional array, starting at the specified index of the target array.
        /// </summary>
        /// <param name="array">
        /// The one-dimensional System.Array that is the destination of the elements copied from <see cref="ObservableHashSet&lt;T&gt;"/>.
        /// The array must have zero-based indexing.
        /// </param>
        /// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            set.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets the number of elements that are contained in the <see cref="ObservableHashSet&lt;T&gt;"/>.
        /// </summary>
        public int Count
        {
            get { return set.Count; }
        }

        bool ICollection<T>.IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Removes an item from the set.
        /// </summary>
        /// <param name="item">The object to remove from the set.</param>
        public bool Remove(T item)
        {
            // With handlers attached, a missing item returns false before Changing is raised.
            if (raiseChange && !set.Contains(item))
                return false;

            OnChanging();
            var result = RemoveItem(item);
            OnChanged();
            return result;
        }
        #endregion

        #region IEnumerable<T> Members

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            // HashSet enumeration order is unspecified, and the enumerator throws once the set is
            // modified.
            return set.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return set.GetEnumerator();
        }

        #endregion
    }
}
