using System;

namespace Ixtarex.Engine.UI.Data.List
{
    /// <summary>
    /// Source of list data that notifies when elements are added or removed.
    /// </summary>
    public interface IDataListSource
    {
        /// <summary>
        /// Listeners rely on these events to keep views in step with Count.
        /// </summary>
        event EventHandler<ListDataEventArgs> DataAdded;
        event EventHandler<ListDataEventArgs> DataRemoved;
        /// <summary>
        /// Indices run from 0 to Count - 1.
        /// </summary>
        object ElementAt(int index);
        int Count { get; }
    }

    /// <summary>
    /// The typed ElementAt hides the object one, so the element type depends on the interface used.
    /// </summary>
    public interface IDataListSource<T> : IDataListSource
    {
        new T ElementAt(int index);
    }
}
