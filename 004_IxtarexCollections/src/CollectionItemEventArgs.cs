using System;

namespace Ixtarex.Collections
{
    /// <summary>
    /// Provides data about an event produced by an update to the collection 
    /// being observed.
    /// </summary>
    /// <typeparam name="T">The type of items in the observed collection.</typeparam>
    public class CollectionItemEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Item is fixed here because its setter is private, so handlers cannot change which item
        /// the event reports.
        /// </summary>
        public CollectionItemEventArgs(T item)
        {
            Item = item;
        }

        /// <summary>
        /// References the item that was involved in the update to the 
        /// collection.
        /// </summary>
        public T Item { get; private set; }
    }
}
