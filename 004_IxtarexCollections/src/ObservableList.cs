using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Ixtarex.Collections
{
    /// <summary>
    /// A generic collection of objects with notifications upon changing its elements. This ObservableList implements IList.
    /// </summary>
    /// <typeparam name="T">Type of the element of the array included in the list.</typeparam>
    public class ObservableList<T> : ObservableCollection<T>, IList<T>, IList, ICollection
    {
        /// <summary>
        /// Set while Changing or Changed has a subscriber. Besides gating those events, it enables
        /// the membership check in Remove that skips a removal with no effect.
        /// </summary>
        private bool raiseChange;
        private Action changingEvent;
        private Action changedEvent;

        /// <summary>
        /// The main list of items in this class
        /// </summary>
        private List<T> list;
        /// <summary>
        /// Raised after an item has been added to the list.
        /// </summary>
        public event IndexedListItemDelegate<T> ItemAdded;

        /// <summary>
        /// Raised after an item has been removed from the list.
        /// </summary>
        public event IndexedListItemDelegate<T> ItemRemoved;

        /// <summary>
        /// Raised before an item is added to the list.
        /// </summary>
        public event IndexedListItemDelegate<T> BeforeItemAdded;

        /// <summary>
        /// Raised before an item is removed from the list.
        /// </summary>
        public event IndexedListItemDelegate<T> BeforeItemRemoved;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObservableList&lt;T&gt;"/> class.
        /// </summary>
        public ObservableList() { }

        /// <summary>
        /// Like the parameterless constructor, this leaves the inner list null until the first
        /// write, and reads treat a null list as empty.
        /// </summary>
        public ObservableList(ICollectionObserver<T> observer) :
            base(observer) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObservableList&lt;T&gt;"/> class
        /// that is empty and has the specified initial capacity.
        /// </summary>
        /// <param name="capacity">Number of elements that the new list can initially store</param>
        public ObservableList(int capacity)
        {
            // A negative capacity makes List<T> throw ArgumentOutOfRangeException.
            list = new List<T>(capacity);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObservableList&lt;T&gt;"/> class that
        /// contains elements copied from the specified collection and has sufficient capacity
        /// to accommodate the number of elements copied.
        /// </summary>
        /// <param name="collection">Collection whose elements are copied to the new list</param>
        public ObservableList(IEnumerable<T> collection)
        {
            // The elements are copied into a new List<T>, and no add events are raised for them.
            list = new List<T>(collection);
        }

        /// <summary>
        /// Searches for the specified object and returns the zero-based index of the
        /// first occurrence within the entire <see cref="ObservableList&lt;T&gt;"/>/>
        /// </summary>
        /// <param name="item">Object to locate in the list.</param>
        /// <returns>The zero-based index of the first occurence of item within the entire 
        /// <see cref="ObservableCollection&lt;T&gt;"/> if found; otherwise, -1</returns>
        public int IndexOf(T item)
        {
            // A null list means nothing has been written yet, so -1 is returned instead of
            // throwing.
            return list?.IndexOf(item) ?? -1;
        }

        /// <summary>
        /// Searches for the specified object and returns the zero-based index of the first 
        /// occurrence within the range of elements in the <see cref="ObservableList&lt;T&gt;"/>
        /// that extends from the specified index to the last one.
        /// </summary>
        /// <param name="item">Object to locate in the list.</param>
        /// <param name="startIndex">The zero-based starting index of the search.</param>
        public int IndexOf(T item, int startIndex)
        {
            // With a null list, -1 is returned even for an out-of-range startIndex; otherwise the
            // range checks of List<T> apply.
            return list?.IndexOf(item, startIndex) ?? -1;
        }

        /// <summary>
        /// Searches for the specified object and returns the zero-based index of the first 
        /// occurrence within the range of elements in the <see cref="ObservableList&lt;T&gt;"/>
        /// that starts at the specified index and contains the specified number of elements.
        /// </summary>
        /// <param name="item">Object to locate in the list.</param>
        /// <param name="startIndex">The zero-based starting index of the search.</param>
        /// <param name="count">The number of elements in the section to search.</param>
        public int IndexOf(T item, int startIndex, int count)
        {
            return list?.IndexOf(item, startIndex, count) ?? -1;
        }

        /// <summary>
        /// Searches for the specified object and returns the zero-based index of
        /// the last occurrence within the entire <see cref="ObservableCollection&lt;T&gt;"/>
        /// </summary>
        /// <param name="item">Object to locate in the list.</param>
        /// <returns>The zero-based index of the last occurence of item within the entire 
        /// <see cref="ObservableCollection&lt;T&gt;"/> if found; otherwise, -1</returns>
        public int LastIndexOf(T item)
        {
            return list?.LastIndexOf(item) ?? -1;
        }

        /// <summary>
        /// Searches for the specified object and returns the zero-based index of the last 
        /// occurrence within the range of elements in the <see cref="ObservableList&lt;T&gt;"/>
        /// that extends from the first element to the specified index.
        /// </summary>
        /// <param name="item">Object to locate in the list.</param>
        /// <param name="startIndex">The zero-based starting index of the search.</param>
        /// <returns>The zero-based index of the last occurence of item within the section that 
        /// extends from the first element to the startIndex if found; otherwise, -1</returns>
        public int LastIndexOf(T item, int startIndex)
        {
            return list?.LastIndexOf(item, startIndex) ?? -1;
        }

        /// <summary>
        /// Searches for the specified object and returns the zero-based index of the last 
        /// occurrence within the range of elements in the <see cref="ObservableList&lt;T&gt;"/>
        /// that contains the specified number of elements and ends at the specified index.
        /// </summary>
        /// <param name="item">Object to locate in the list.</param>
        /// <param name="startIndex">The zero-based starting index of the search.</param>
        /// <param name="count">The number of elements in the section to search.</param>
        /// <returns>The zero-based index of the last occurence of item within the section that contains the 
        /// specified number of elements and ends at the startIndex if found; otherwise, -1</returns>
        public int LastIndexOf(T item, int startIndex, int count)
        {
            return list?.LastIndexOf(item, startIndex, count) ?? -1;
        }

        /// <summary>
        /// Searches for an element that matches the conditions defined by the specified predicate, 
        /// and returns the zero-based index of the first occurrence within the entire <see cref="ObservableList&lt;T&gt;"/>.
        /// </summary>
        /// <param name="predicate">A function delegate that defines the conditions of the element to search for.</param>
        /// <returns>The zero-based index of the first occurrence of an element that matches 
        /// the conditions defined by match, if found; otherwise, –1.</returns>
        public int FindIndex(Predicate<T> predicate)
        {
            // With a null list the predicate is neither checked for null nor called.
            return list?.FindIndex(predicate) ?? -1;
        }

        /// <summary>
        /// Searches for an element that matches the conditions defined by the specified predicate,
        /// and returns the zero-based index of the first occurrence within the range of elements 
        /// in the <see cref="ObservableList&lt;T&gt;"/> that extends from the specified index to the last element.
        /// </summary>
        /// <param name="startIndex">The zero-based starting index of the search.</param>
        /// <param name="predicate">A function delegate that defines the conditions of the element to search for.</param>
        /// <returns>The zero-based index of the first occurrence of an element that matches the conditions defined 
        /// by match, if found; otherwise, –1.</returns>
        public int FindIndex(int startIndex, Predicate<T> predicate)
        {
            return list?.FindIndex(startIndex, predicate) ?? -1;
        }

        /// <summary>
        /// Searches for an element that matches the conditions defined by the specified predicate,
        /// and returns the zero-based index of the first occurrence within the range of elements 
        /// in the <see cref="ObservableList&lt;T&gt;"/> that starts at the specified index and contains the specified number of elements.
        /// </summary>
        /// <param name="startIndex">The zero-based starting index of the search.</param>
        /// <param name="count">The number of elements in the section to search.</param>
        /// <param name="predicate">A function delegate that defines the conditions of the element to search for.</param>
        /// <returns>The zero-based index of the first occurrence of an element that matches the conditions defined 
        /// by match, if found; otherwise, –1.</returns>
        public int FindIndex(int startIndex, int count, Predicate<T> predicate)
        {
            return list?.FindIndex(startIndex, count, predicate) ?? -1;
        }

        /// <summary>
        /// Searches for an element that matches the conditions defined by the specified predicate, 
        /// and returns the zero-based index of the last occurrence within the entire <see cref="ObservableList&lt;T&gt;"/>.
        /// </summary>
        /// <param name="predicate">A function delegate that defines the conditions of the element to search for.</param>
        /// <returns>The zero-based index of the last occurrence of an element that matches 
        /// the conditions defined by match, if found; otherwise, –1.</returns>
        public int FindLastIndex(Predicate<T> predicate)
        {
            return list?.FindLastIndex(predicate) ?? -1;
        }

        /// <summary>
        /// Searches for an element that matches the conditions defined by the specified predicate,
        /// and returns the zero-based index of the last occurrence within the range of elements 
        /// in the <see cref="ObservableList&lt;T&gt;"/> that extends from the first element to the specified index.
        /// </summary>
        /// <param name="startIndex">The zero-based starting index of the search.</param>
        /// <param name="predicate">A function delegate that defines the conditions of the element to search for.</param>
        /// <returns>The zero-based index of the last occurrence of an element that matches the conditions defined 
        /// by match, if found; otherwise, –1.</returns>
        public int FindLastIndex(int startIndex, Predicate<T> predicate)
        {
            return list?.FindLastIndex(startIndex, predicate) ?? -1;
        }

        /// <summary>
        /// Searches for an element that matches the conditions defined by the specified predicate,
        /// and returns the zero-based index of the last occurrence within the range of elements 
        /// in the <see cref="ObservableList&lt;T&gt;"/> that contains the specified number of elements and ends at the specified index.
        /// </summary>
        /// <param name="startIndex">The zero-based starting index of the search.</param>
        /// <param name="count">The number of elements in the section to search.</param>
        /// <param name="predicate">A function delegate that defines the conditions of the element to search for.</param>
        /// <returns>The zero-based index of the last occurrence of an element that matches the conditions defined 
        /// by match, if found; otherwise, –1.</returns>
        public int FindLastIndex(int startIndex, int count, Predicate<T> predicate)
        {
            return list?.FindLastIndex(startIndex, count, predicate) ?? -1;
        }

        /// <summary>
        /// Inserts an item to the <see cref="ObservableList&lt;T&gt;"/> at the specified index.
        /// If there is already an element at that index, the new element will be inserted just before this one
        /// moving it to its next position and moving each subsequent item up one position.
        /// </summary>
        /// <param name="index">The zero-based index at which item should be inserted.</param>
        /// <param name="item">The object to insert into the <see cref="ObservableList&lt;T&gt;"/> </param>
        public void Insert(int index, T item)
        {
            // Creating the list here lets Insert at index 0 succeed after the parameterless
            // constructor.
            if (list == null)
            {
                list = new List<T>();
            }

            if (index <= list.Count)
            {
                OnChanging();
            }
            // Both item events carry the requested index. An index above Count throws from
            // list.Insert after BeforeItemAdded has already fired.
            OnBeforeItemAdded(item, index);
            list.Insert(index, item);
            OnItemAdded(item, index);
            OnChanged();
        }

        /// <summary>
        /// Removes the element at the specified index of the <see cref="ObservableList&lt;T&gt;"/>
        /// any subsequent items will be moved down one position.
        /// </summary>
        /// <param name="index">The zero-based index of the element to remove</param>
        public void RemoveAt(int index)
        {
            // Before anything is written, RemoveAt does nothing for any index.
            if (list == null)
            {
                return;
            }

            // The item is read first so the events can report it. An out-of-range index throws
            // here, before any event is raised.
            T item = list[index];
            // Order of events: Changing, BeforeItemRemoved, the removal, ItemRemoved, Changed.
            OnChanging();
            OnBeforeItemRemoved(item, index);
            list.RemoveAt(index);
            OnItemRemoved(item, index);
            OnChanged();
        }

        /// <summary>
        /// Gets or sets the element at the specified index of the <see cref="ObservableList&lt;T&gt;"/>.
        /// </summary>
        /// <param name="index">The zero - based index of the element to get or set.</param>
        /// <returns>The element at the specified index</returns>
        public T this[int index]
        {
            get { return list[index]; }
            set
            {
                // The setter creates the list, but List<T> still throws for an index not below
                // Count. Replacing an element this way raises no item or change events.
                if (list == null)
                {
                    list = new List<T>();
                }
                list[index] = value;
            }
        }

        /// <summary>
        /// Adds an item to the <see cref="ObservableList&lt;T&gt;"/>.
        /// </summary>
        /// <param name="item">The object to add to the <see cref="ObservableList&lt;T&gt;"/>.</param>
        public void Add(T item)
        {
            // Changing and Changed wrap the item events raised in AddItem, giving Changing,
            // BeforeItemAdded, ItemAdded, Changed.
            OnChanging();
            AddItem(item);
            OnChanged();
        }

        /// <summary>
        /// Removes all elements from the <see cref="ObservableList&lt;T&gt;"/>.
        /// </summary>
        public void Clear()
        {
            // An empty or never-created list returns without raising any event.
            if (list != null && list.Any())
            {
                OnChanging();

                // A copy is iterated because each removal shrinks the list. Every item goes
                // through RemoveItem and RemoveAt, so each gets its own removal events. RemoveAt
                // also raises Changing and Changed again inside this outer pair.
                foreach (T item in list.ToArray())
                {
                    // Removal always takes the front element, so every ItemRemoved reports index
                    // 0. Clearing [a, b, c] raises it three times, each with index 0.
                    RemoveItem(item);
                }

                OnChanged();
            }
        }

        /// <summary>
        /// Determines whether an element is in the <see cref="ObservableList&lt;T&gt;"/>.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="ObservableList&lt;T&gt;"/></param>
        /// <returns>
        /// true if item is found in the <see cref="ObservableCollection&lt;T&gt;"/>;
        /// otherwise, false.
        /// </returns>
        public bool Contains(T item)
        {
            return list != null && list.Contains(item);
        }

        /// <summary>
        /// Copies the entire <see cref="ObservableList&lt;T&gt;"/> to a compatible
        /// one-dimensional array, starting at the specified index of the target arrray.
        /// </summary>
        /// <param name="array">
        /// The one-dimensional Array that is the destination of the elements copied from
        /// <see cref="ObservableList&lt;T&gt;"/>. The array must have zero-based indexing.
        /// </param>
        /// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            if (list != null)
            {
                list.CopyTo(array, arrayIndex);
            }
        }

        /// <summary>
        /// Gets the number of elements contained in the <see cref="ObservableList&lt;T&gt;"/>.
        /// </summary>
        public int Count
        {
            get { return list != null ? list.Count : 0; }
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the <see cref="ObservableList&lt;T&gt;"/>. 
        /// </summary>
        /// <param name="item">The object to remove from the <see cref="ObservableList&lt;T&gt;"/>.</param>
        /// <returns>
        /// true if item is successfully removed; otherwise, false.
        /// This method also returns false if item was not found
        /// in the <see cref="ObservableList&lt;T&gt;"/>.
        /// </returns>
        public bool Remove(T item)
        {
            // The membership test runs only when change subscribers exist, so a missing item
            // raises neither Changing nor Changed. Without subscribers, RemoveItem alone reports
            // false.
            if (raiseChange && (list == null || !list.Contains(item)))
                return false;
            OnChanging();
            // Only the first occurrence is removed; later duplicates stay in the list.
            var result = RemoveItem(item);
            OnChanged();
            return result;
        }

        /// <summary>
        /// Returns an enumerator that iterates through the <see cref="ObservableList&lt;T&gt;"/>.
        /// </summary>
        /// <returns>
        /// An <see cref="IEnumerator"/> 
        /// </returns>
        public IEnumerator<T> GetEnumerator()
        {
            // The List<T> enumerator throws InvalidOperationException on MoveNext after the list
            // has been modified; GetSafeEnumerator tolerates such changes. A never-created list
            // enumerates as empty.
            return list? .GetEnumerator() ?? Enumerable.Empty<T>().GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through the <see cref="ObservableList&lt;T&gt;"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="IEnumerator"/> 
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return list?.GetEnumerator() ?? Enumerable.Empty<T>().GetEnumerator();
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the <see cref="ObservableList&lt;T&gt;"/>,
        /// without raising Changed or Changing events.
        /// </summary>
        /// <param name="item">The object to remove from the <see cref="ObservableList&lt;T&gt;"/>.</param>
        /// <returns>
        /// true if item is successfully removed; otherwise, false.
        /// This method also returns false if item was not found
        /// in the <see cref="ObservableList&lt;T&gt;"/>.
        /// </returns>
        private bool RemoveItem(T item)
        {
            // Takes the first equal element and removes it through RemoveAt, so its item events,
            // Changing and Changed all fire for it.
            int index = list? .IndexOf(item) ?? -1;
            if (index != -1)
            {
                RemoveAt(index);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds item without triggering change events, and returns true if the item is added,
        /// or false otherwise.
        /// </summary>
        /// <param name="item">The object to add to the <see cref="ObservableCollection&lt;T&gt;"/>.</param>
        private bool AddItem(T item)
        {
            if (list == null)
            {
                list = new List<T>();
            }
            // Both events report the old Count as the index: adding to a 3-item list reports 3
            // before and after.
            OnBeforeItemAdded(item, list.Count);
            list.Add(item);
            OnItemAdded(item, list.Count - 1);
            // Always true, because duplicates are allowed.
            return true;
        }

        /// <summary>
        /// Raises the <see cref="E:Ixtarex.Collections.ObservableList`1.ItemAdded"/> event.
        /// </summary>
        /// <param name="item">The item that was added to the list.</param>
        /// <param name="index">The index in the list that the item was added to.</param>
        protected override void OnItemAdded(T item, int index)
        {
            // The observer is notified before ItemAdded subscribers; the other three hooks keep
            // the same order.
            base.OnItemAdded(item, index);
            if (ItemAdded != null)
            {
                // Each handler receives a copy of the struct, so a change one handler makes is not
                // seen by the others.
                ItemAdded(new IndexedListItemArgs<T>
                {
                    Item = item,
                    Index = index
                });
            }
        }

        /// <summary>
        /// Raises the <see cref="E:Ixtarex.Collections.ObservableList`1.ItemRemoved"/> event.
        /// </summary>
        /// <param name="item">The item that was removed from the list.</param>
        /// <param name="index">The index in the list that the item was removed from.</param>
        protected override void OnItemRemoved(T item, int index)
        {
            base.OnItemRemoved(item, index);
            if (ItemRemoved != null)
            {
                ItemRemoved(new IndexedListItemArgs<T>
                {
                    Item = item,
                    Index = index
                });
            }
        }

        /// <summary>
        /// Raises the <see cref="E:Ixtarex.Collections.ObservableList`1.BeforeItemAdded"/> event.
        /// </summary>
        /// <param name="item">The item that was added to the list.</param>
        /// <param name="index">The index in the list that the item was added to.</param>
        protected override void OnBeforeItemAdded(T item, int index)
        {
            base.OnBeforeItemAdded(item, index);
            if (BeforeItemAdded != null)
            {
                BeforeItemAdded(new IndexedListItemArgs<T>
                {
                    Item = item,
                    Index = index
                });
            }
        }

        /// <summary>
        /// Raises the <see cref="E:Ixtarex.Collections.ObservableList`1.BeforeItemRemoved"/> event.
        /// </summary>
        /// <param name="item">The item that was removed from the list.</param>
        /// <param name="index">The index in the list that the item was removed from.</param>
        protected override void OnBeforeItemRemoved(T item, int index)
        {
            base.OnBeforeItemRemoved(item, index);
            if (BeforeItemRemoved != null)
            {
                BeforeItemRemoved(new IndexedListItemArgs<T>
                {
                    Item = item,
                    Index = index
                });
            }
        }

        /// <summary>
        /// Raises the <see cref="E:Changing"/> event.
        /// </summary>
        protected virtual void OnChanging()
        {
            // Skips the call while no one is subscribed to either Changing or Changed.
            if (raiseChange && changingEvent != null)
            {
                changingEvent();
            }
        }

        /// <summary>
        /// Raises the <see cref="E:Changed"/> event.
        /// </summary>
        protected virtual void OnChanged()
        {
            if (raiseChange && changedEvent != null)
            {
                changedEvent();
            }
        }

        /// <summary>
        /// Raised before the list changes. Can be expensive to compute so it has been hidden and is not raised unless subscribed to.
        /// </summary>
        public event Action Changing
        {
            add
            {
                changingEvent += value;
                raiseChange = true;
            }
            remove {
                changingEvent -= value;
                // Removing a handler recomputes raiseChange, so it clears only when both Changing
                // and Changed are empty.
                raiseChange = (changingEvent != null || changedEvent != null);
            }
        }

        /// <summary>
        /// Raised after the list has changed. Can be expensive to compute so it has been hidden and is not raised unless subscribed to.
        /// </summary>
        public event Action Changed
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
        /// Indexes into the list by position and follows changes through the list's ItemAdded and
        /// ItemRemoved events. It stays subscribed until Dispose. An enumerator that has reached
        /// the end of [a, b] sits at index 2, so a later Add reports index 2 and throws.
        /// </summary>
        private class SafeEnumerator : IEnumerator<T>
        {
            /// <summary>
            /// -1 means positioned before the first element.
            /// </summary>
            public int index;
            private ObservableList<T> list;

            #region IEnumerator and IEnumerator<T> Members

            public SafeEnumerator(ObservableList<T> list)
            {
                index = -1;
                this.list = list;
                list.ItemAdded += list_ItemAdded;
                list.ItemRemoved += list_ItemRemoved;
            }

            void list_ItemAdded(IndexedListItemArgs<T> e)
            {
                // The throw leaves the adding call after the item is already in the list, because
                // ItemAdded fires after the insert. That call's Changed is then not raised.
                if (e.Index <= index)
                {
                    throw new InvalidOperationException("Item added "
                        + "to list before an active enumerator position.");
                }
            }

            void list_ItemRemoved(IndexedListItemArgs<T> e)
            {
                // Stepping back keeps the current element, so MoveNext moves on to what follows
                // it. Example: at index 2, removing index 1 sets index to 1, and the next MoveNext
                // returns the element that was at 3.
                if (e.Index <= index)
                {
                    --index;
                }
            }

            public T Current
            {
                get
                {
                    // Before the first MoveNext, or past the end, this throws from the list
                    // indexer.
                    return list[index];
                }
            }

            public void Dispose()
            {
                // Unsubscribing drops the list's reference to this enumerator. Reset keeps the
                // subscriptions.
                list.ItemAdded -= list_ItemAdded;
                list.ItemRemoved -= list_ItemRemoved;
            }

            object IEnumerator.Current
            {
                get
                {
                    return Current;
                }
            }

            public bool MoveNext()
            {
                index++;
                // Count is read on every call, so the end follows items added or removed during
                // enumeration.
                return index < list.Count;
            }

            public void Reset()
            {
                index = -1;
            }
            #endregion
        }

        /// <summary>
        /// Gets an enumerator for this list with some limited support for being changed during enumeration. Items added prior to 
        /// the current index raise an exception, items added after the current index are not iterated, items removed
        /// prior to the current index decrement the current enumerator index so that each item is iterated exactly once,
        /// </summary>
        public IEnumerator<T> GetSafeEnumerator()
        {
            // Callers must Dispose the result to detach it from the list's events.
            return new SafeEnumerator(this);
        }

        #region IList<T> Members

        bool ICollection<T>.IsReadOnly
        {
            get { return false; }
        }

        #endregion

        #region IList Members

        bool IList.IsReadOnly
        {
            // These non-generic members forward to the inner List<T>; before the first write they
            // report false or null.
            get { return ((IList)list)?.IsReadOnly ?? false; }
        }

        bool IList.IsFixedSize
        {
            get { return ((IList)list)?.IsFixedSize ?? false; }
        }

        object ICollection.SyncRoot
        {
            get { return ((ICollection)list)?.SyncRoot ?? null; }
        }

        bool ICollection.IsSynchronized
        {
            get { return ((ICollection)list)?.IsSynchronized ?? false; }
        }

        object IList.this[int index]
        {
            get
            {
                return ((IList)list)[index];
            }
            set
            {
                if (list == null)
                {
                    list = new List<T>();
                }
                ((IList)list)[index] = value;
            }
        }

        /// <summary>
        /// Changes through the non-generic IList members go straight to the inner list and raise no
        /// item, observer or change events. A value of the wrong type makes List&lt;T&gt; throw
        /// ArgumentException.
        /// </summary>
        int IList.Add(object value)
        {
            if (list == null)
            {
                list = new List<T>();
            }
            return ((IList)list).Add(value);
        }

        bool IList.Contains(object value)
        {
            return ((IList)list)?.Contains(value) ?? false;
        }

        int IList.IndexOf(object value)
        {
            return ((IList)list)?.IndexOf(value) ?? -1;
        }

        void IList.Insert(int index, object value)
        {
            if (list == null)
            {
                list = new List<T>();
            }
            ((IList)list).Insert(index, value);
        }

        /// <summary>
        /// Does nothing while the inner list is null.
        /// </summary>
        void IList.Remove(object value)
        {
            ((IList)list)?.Remove(value);
        }
        #endregion

        #region ICollection Members

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)list)?.CopyTo(array, index);
        }

        #endregion
    }

    /// <summary>
    /// Provides data about an event produced by updates to the 
    /// <see cref="ObservableList&lt;T&gt;"/>/>.
    /// </summary>
    /// <typeparam name="T">Type of items in the observed 
    /// <see cref="ObservableList&lt;T&gt;"/>/></typeparam>
    public struct IndexedListItemArgs<T>
    {
        /// <summary>
        /// The item that was involved in the update to the 
        /// <see cref="ObservableList&lt;T&gt;"/>/>.
        /// </summary>
        public T Item;

        /// <summary>
        /// The index where the item was involved in the update to the 
        /// <see cref="ObservableList&lt;T&gt;"/>/>.
        /// </summary>
        public int Index;

        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="IndexedListItemArgs&lt;T&gt;"/> struct.
        /// </summary>
        /// <param name="item">The item involved in the update.</param>
        /// <param name="index">The index that the item was involved in.</param>
        public IndexedListItemArgs(T item, int index)
        {
            Item = item;
            Index = index;
        }
    }

}
