/*
 * Forwards add and remove notifications, both before and after the change, to a single optional
 * observer, passing itself, the item and its index. Subclasses call the protected hooks. When
 * there is no observer, the hooks do nothing.
 */
namespace Ixtarex.Collections
{
    public class ObservableCollection<T>
    {
        /// <summary>
        /// Set only by the constructor. It stays null when the parameterless constructor is used.
        /// </summary>
        private ICollectionObserver<T> observer;

        public ObservableCollection() {}
        public ObservableCollection(ICollectionObserver<T> observer)
        {
            this.observer = observer;
        }

        protected virtual void OnItemAdded(T item, int index)
        {
            if (observer != null)
            {
                observer.OnItemAdded(this, item, index);
            }
        }

        protected virtual void OnItemRemoved(T item, int index)
        {
            if (observer != null)
            {
                observer.OnItemRemoved(this, item, index);
            }
        }

        protected virtual void OnBeforeItemAdded(T item, int index)
        {
            if (observer != null)
            {
                observer.OnBeforeItemAdded(this, item, index);
            }
        }

        protected virtual void OnBeforeItemRemoved(T item, int index)
        {
            if (observer != null)
            {
                observer.OnBeforeItemRemoved(this, item, index);
            }
        }
    }

}
