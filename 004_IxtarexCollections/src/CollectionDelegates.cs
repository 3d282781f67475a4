namespace Ixtarex.Collections
{
    /// <summary>
    /// Handles an item added to or removed from an <see cref="ObservableHashSet&lt;T&gt;"/>.
    /// </summary>
    public delegate void CollectionItemEventHandler<T>(object sender, CollectionItemEventArgs<T> e);

    /// <summary>
    /// Handles an item added to or removed from an <see cref="ObservableList&lt;T&gt;"/>, with its index.
    /// </summary>
    public delegate void IndexedListItemDelegate<T>(IndexedListItemArgs<T> e);

    /// <summary>
    /// Told of each change of the <see cref="ObservableCollection&lt;T&gt;"/> it is given to.
    /// </summary>
    public interface ICollectionObserver<T>
    {
        void OnBeforeItemAdded(ObservableCollection<T> collection, T item, int index);
        void OnItemAdded(ObservableCollection<T> collection, T item, int index);
        void OnBeforeItemRemoved(ObservableCollection<T> collection, T item, int index);
        void OnItemRemoved(ObservableCollection<T> collection, T item, int index);
    }

    /// <summary>
    /// A set whose items are added and removed untyped.
    /// </summary>
    public interface ISet
    {
        bool AddItem(object item);
        bool RemoveItem(object item);
    }
}
