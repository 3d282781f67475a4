/*
 * Event arguments carrying a single item, fixed when constructed.
 */
using System;

namespace Ixtarex.Util
{
    public class ItemEventArgs<T> : EventArgs
    {
        public ItemEventArgs(T item)
        {
            Item = item;
        }

        public T Item { get; private set; }
    }
}
