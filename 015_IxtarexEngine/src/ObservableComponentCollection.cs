/*
 * Lets add and remove operations on component lists be watched. The base class forwards before and
 * after notifications to an optional observer, and ObservableComponentList is an array-backed list
 * of Components that adds events for them and Changing/Changed events around each mutation.
 * Storage works like a growable list: the array doubles from 4 and _size counts the slots in use.
 * For each Add the order is Changing, BeforeItemAdded, store, ItemAdded, Changed. The enumerator
 * reads the live list by index, so changing it during enumeration does not throw.
 */
namespace Ixtarex.Engine
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Ixtarex.Util;

    public class ObservableComponentCollection {
        /// <summary>
        /// Stays null with the parameterless constructor, and the hooks then do nothing.
        /// </summary>
        private IComponentCollectionObserver observer;

        public ObservableComponentCollection() {
        }

        public ObservableComponentCollection(IComponentCollectionObserver observer) {
            this.observer = observer;
        }

        protected virtual void OnItemAdded(Component item, int index) {
            if (observer != null)
                observer.OnItemAdded(this, item, index);
        }

        protected virtual void OnItemRemoved(Component item, int index) {
            if (observer != null)
                observer.OnItemRemoved(this, item, index);
        }

        protected virtual void OnBeforeItemAdded(Component item, int index) {
            if (observer != null)
                observer.OnBeforeItemAdded(this, item, index);
        }

        protected virtual void OnBeforeItemRemoved(Component item, int index) {
            if (observer != null)
                observer.OnBeforeItemRemoved(this, item, index);
        }
    }

    public class ObservableComponentList : ObservableComponentCollection, IList<Component>, IList
    {
        /// <summary>
        /// Struct enumerator with no version check; each Current reads the list at the moment it is
        /// called.
        /// </summary>
        private struct ObservableComponentEnumerator : IEnumerator<Component>
        {
            public int index; // the enumerated object could be modified during enumeration
            ObservableComponentList list;

            public ObservableComponentEnumerator(ObservableComponentList list) {
                this.index = -1;
                this.list = list;
            }

            public Component Current { get { return this.list[this.index]; } }
            public void Dispose() { }
            object IEnumerator.Current { get { return this.list[this.index]; } }
            /// <summary>
            /// Removing the current item shifts later ones down: for [A,B,C], removing A at index 0
            /// moves B to 0, and the next MoveNext lands on C, so B is skipped.
            /// </summary>
            public bool MoveNext() { index++; return index < this.list.Count; }
            public void Reset() { this.index = -1; }
        }

        /// <summary>
        /// Shared by every empty list, so empty lists allocate no array.
        /// </summary>
        private static readonly Component[] _emptyArray = new Component[0];
        private const int _defaultCapacity = 4;

        private static IndexedComponentListItemArgs _forceInstance = default(IndexedComponentListItemArgs);

        /// <summary>
        /// Kept true while a Changing or Changed handler is attached; it gates OnChanging,
        /// OnChanged and the check in Remove.
        /// </summary>
        private bool raiseChange = false;
        private System.Action changingEvent;
        private System.Action changedEvent;
        private int _size;
        private Component[] list;

        public event IndexedComponentListItemDelegate ItemAdded;
        public event IndexedComponentListItemDelegate ItemRemoved;
        public event IndexedComponentListItemDelegate BeforeItemAdded;
        public event IndexedComponentListItemDelegate BeforeItemRemoved;

        public event System.Action Changing {
            add { this.changingEvent += value; this.raiseChange = true; }
            // Recomputed on removal, so it falls back to false only when both events have no
            // handlers.
            remove { this.changingEvent -= value; this.raiseChange = this.changingEvent != null || this.changedEvent != null; }
        }

        public event System.Action Changed {
            add { this.changedEvent += value; this.raiseChange = true; }
            remove { this.changedEvent -= value; this.raiseChange = this.changingEvent != null || this.changedEvent != null; }
        }

        public ObservableComponentList() {
            this.list = _emptyArray;
        }
        
        public ObservableComponentList(IComponentCollectionObserver observer) : base(observer) {
            this.list = _emptyArray;
        }

        public ObservableComponentList(int capacity) {
            if (capacity == 0) {
                this.list = _emptyArray;
            } else {
                this.list = new Component[capacity];
            }
        }

        /// <summary>
        /// A collection that has a Count is copied in one step; any other sequence is added item by
        /// item through Add.
        /// </summary>
        public ObservableComponentList(IEnumerable<Component> collection) {
            if (collection != null) {
                ICollection<Component> c = collection as ICollection<Component>;
                if (c != null) {
                    int count = c.Count;
                    if (count == 0) {
                        this.list = _emptyArray;
                    }
                    else {
                        this.list = new Component[count];
                        c.CopyTo(this.list, 0);
                        this._size = count;
                    }
                }
                else {
                    this.list = _emptyArray;
                    using (IEnumerator<Component> en = collection.GetEnumerator()) {
                        while (en.MoveNext()) {
                            Add(en.Current);
                        }
                    }
                }
            }
            else
                this.list = _emptyArray;
        }

        public int IndexOf(Component item) {
            // Searches only the used slots, never the spare capacity.
            return System.Array.IndexOf(this.list, item, 0, _size);
        }

        public int IndexOf(Component item, int startIndex) {
            return System.Array.IndexOf(this.list, item, startIndex, _size - startIndex);
        }

        public int IndexOf(Component item, int startIndex, int count) {
            return System.Array.IndexOf(this.list, item, startIndex, count);
        }

        public int LastIndexOf(Component item) {
            // Searches backwards from the last used slot over all _size items; an empty list
            // returns -1.
            if (_size == 0) return -1;
            return System.Array.LastIndexOf(this.list, item, _size - 1, _size);
        }

        public int LastIndexOf(Component item, int startIndex) {
            // Searches backward from startIndex to the start: startIndex 3 covers slots 3, 2, 1
            // and 0.
            return System.Array.LastIndexOf(this.list, item, startIndex, startIndex + 1);
        }

        public int LastIndexOf(Component item, int startIndex, int count) {
            return System.Array.LastIndexOf(this.list, item, startIndex, count);
        }

        public int FindIndex(Predicate<Component> predicate) {
            return System.Array.FindIndex(this.list, 0, this._size, predicate);
        }

        public int FindIndex(int startIndex, Predicate<Component> predicate) {
            return System.Array.FindIndex(this.list, startIndex, this._size - startIndex, predicate);
        }

        public int FindIndex(int startIndex, int count, Predicate<Component> predicate) {
            return System.Array.FindIndex(this.list, startIndex, count, predicate);
        }

        public int FindLastIndex(Predicate<Component> predicate) {
            if (this._size == 0) return -1;
            // Starts at the last used slot and covers all _size items.
            return System.Array.FindLastIndex(this.list, this._size - 1, this._size, predicate);
        }

        public int FindLastIndex(int startIndex, Predicate<Component> predicate) {
            return System.Array.FindLastIndex(this.list, startIndex, startIndex + 1, predicate);
        }

        public int FindLastIndex(int startIndex, int count, Predicate<Component> predicate) {
            return System.Array.FindLastIndex(this.list, startIndex, count, predicate);
        }

        /// <summary>
        /// Changing is raised only when existing items must shift, not when appending at index ==
        /// Count; Changed is always raised. The index is expected to be at most Count.
        /// </summary>
        public void Insert(int index, Component item) {
            if (index < _size) OnChanging();
            OnBeforeItemAdded(item, index);
            // Grows before shifting, so there is room for the tail to move right.
            if (_size == list.Length) this.EnsureCapacity(_size + 1);
            if (index < _size) {
                // Moves the tail right by one: inserting X at 1 in [A,B,C] copies B and C to slots
                // 2 and 3, giving [A,X,B,C].
                System.Array.Copy((Array)list, index, (Array)list, index + 1, _size - index);
            }
            list[index] = item;
            _size++;
            OnItemAdded(item, index);
            OnChanged();
        }

        public void RemoveAt(int index) {
            // An empty list returns silently; otherwise the index is not checked against Count.
            if (_size == 0) return;
            var item = this.list[index];
            OnChanging();
            OnBeforeItemRemoved(item, index);
            // Decremented before the shift, so _size - index is the number of items after the
            // removed one: removing 1 from [A,B,C,D] copies 2 items down, giving [A,C,D].
            _size--;
            if (index < _size) {
                System.Array.Copy((Array)list, index + 1, (Array)list, index, _size - index);
            }
            // Clears the freed slot so the array keeps no reference to the last item.
            list[_size] = null;
            OnItemRemoved(item, index);
            OnChanged();
        }

        public Component this[int index] {
            get { return this.list[index]; }
            set {
                // Indexes at or past Count are silently ignored, and a replacement raises no add
                // or remove events.
                if (index < _size) {
                    this.list[index] = value;
                }
            }
        }

        public void Add(Component item) {
            OnChanging();
            this.AddItem(item);
            OnChanged();
        }

        public void Clear() {
            if (_size > 0) {
                OnChanging();
                // Each item goes through RemoveAt, so it gets its own removal notifications and
                // nested Changing/Changed between the outer pair. The copy covers the whole array,
                // but null spare slots find no match in the used range and are skipped.
                foreach (var item in this.list.ToArray())
                    RemoveItem(item);
                OnChanged();
            }
        }

        public bool Contains(Component item) {
            return this.IndexOf(item) >= 0;
        }

        public void CopyTo(Component[] array, int arrayIndex) {
            System.Array.Copy((Array)list, 0, (Array)array, arrayIndex, _size);
        }

        public int Count { get { return this._size; } }

        bool ICollection<Component>.IsReadOnly { get { return false; } }
        bool IList.IsReadOnly { get { return list.IsReadOnly; } }
        bool IList.IsFixedSize { get { return false; } }
        object ICollection.SyncRoot { get { return list.SyncRoot; } }
        bool ICollection.IsSynchronized { get { return list.IsSynchronized; } }

        public bool Remove(Component item) {
            // Contains runs only while a change handler is attached, so Changing is raised only
            // for a real removal; without handlers the method returns true whether or not the item
            // was found.
            if (this.raiseChange == false || Contains(item)) {
                OnChanging();
                RemoveItem(item);
                OnChanged();
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Going through the interface boxes the struct enumerator.
        /// </summary>
        IEnumerator<Component> IEnumerable<Component>.GetEnumerator() {
            return new ObservableComponentEnumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return new ObservableComponentEnumerator(this);
        }

        private bool RemoveItem(Component item) {
            // Only the first occurrence is removed.
            var index = System.Array.IndexOf(this.list, item, 0, _size);
            if (index != -1) {
                this.RemoveAt(index);
                return true;
            }
            return false;
        }

        private bool AddItem(Component item) {
            // The before-add notification is given the slot the item will take, which is the
            // current Count.
            OnBeforeItemAdded(item, _size);
            if (_size == list.Length) {
                this.EnsureCapacity(_size + 1);
            }
            list[_size++] = item;
            // _size has already been incremented, so the new item sits at _size - 1.
            OnItemAdded(item, _size - 1);
            return true;
        }

        /// <summary>
        /// The observer is notified before the list's own event.
        /// </summary>
        protected override void OnItemAdded(Component item, int index) {
            base.OnItemAdded(item, index);
            if (ItemAdded != null) {
                ItemAdded(new IndexedComponentListItemArgs() { Item = item, Index = index });
            }
        }

        protected override void OnItemRemoved(Component item, int index) {
            base.OnItemRemoved(item, index);
            if (ItemRemoved != null) {
                ItemRemoved(new IndexedComponentListItemArgs() { Item = item, Index = index });
            }
        }

        protected override void OnBeforeItemAdded(Component item, int index) {
            base.OnBeforeItemAdded(item, index);
            if (BeforeItemAdded != null) {
                BeforeItemAdded(new IndexedComponentListItemArgs() { Item = item, Index = index });
            }
        }

        protected override void OnBeforeItemRemoved(Component item, int index) {
            base.OnBeforeItemRemoved(item, index);
            if (BeforeItemRemoved != null) {
                BeforeItemRemoved(new IndexedComponentListItemArgs() { Item = item, Index = index });
            }
        }

        protected virtual void OnChanging() {
            // Both the flag and a handler are needed; the flag stays set after handlers are
            // removed only while the other event still has one.
            if (this.raiseChange && this.changingEvent != null)
                this.changingEvent();
        }

        protected virtual void OnChanged() {
            if (this.raiseChange && this.changedEvent != null)
                this.changedEvent();
        }

        object IList.this[int index] {
            get { return this.list[index]; }
            set {
                if (index < this._size) {
                    // A value that is not a Component is stored as null.
                    this.list[index] = value as Component;
                }
            }
        }

        int IList.Add(object value) {
            // Raises Changing and Changed around the add, like Add.
            OnChanging();
            this.AddItem(value as Component);
            OnChanged();
            // Returns the new item's index, as IList.Add requires.
            return _size - 1;
        }

        bool IList.Contains(object value) {
            return this.Contains(value as Component);
        }

        int IList.IndexOf(object value) {
            return this.IndexOf(value as Component);
        }

        void IList.Insert(int index, object value) {
            this.Insert(index, value as Component);
        }

        void IList.Remove(object value) {
            this.Remove(value as Component);
        }

        void ICollection.CopyTo(System.Array array, int index) {
            // An array that is not a Component[] becomes null here before being passed on to
            // CopyTo.
            this.CopyTo(array as Component[], index);
        }

        private void EnsureCapacity(int min) {
            if (this.list.Length < min) {
                // Growth goes 0 to 4, then doubles: a full 8-slot array that needs 9 grows to 16.
                // A larger minimum is used when doubling is not enough.
                int capacity = (this.list.Length == 0) ? 4 : (this.list.Length * 2);
                if (capacity < min) {
                    capacity = min;
                }
                this.Capacity = capacity;
            }
        }

        private int Capacity {
            get { return this.list.Length; }
            set {
                // Copies only the used slots; a capacity of 0 switches back to the shared empty
                // array.
                if (value != this.list.Length) {
                    if (value > 0) {
                        var newItems = new Component[value];
                        if (this._size > 0) {
                            System.Array.Copy(this.list, 0, newItems, 0, this._size);
                        }
                        this.list = newItems;
                    }
                    else {
                        this.list = _emptyArray;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Payload for the list events: the affected component and its index at the time of the change.
    /// </summary>
    public struct IndexedComponentListItemArgs
    {
        public Component Item;
        public int Index;

        public IndexedComponentListItemArgs(Component item, int index) {
            this.Item = item;
            this.Index = index;
        }
    }
}
