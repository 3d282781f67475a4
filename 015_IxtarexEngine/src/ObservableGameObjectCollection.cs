/*
 * Base for watched game object collections. Four protected virtual hooks send before and after add
 * and remove notifications to an optional observer and do nothing when none was given; subclasses
 * call them around each change. The struct pairs an affected object with its index for event
 * payloads.
 */
namespace Ixtarex.Engine
{
    using System;
    using Ixtarex.Util;

    public class ObservableGameObjectCollection
    {
        /// <summary>
        /// Stays null with the parameterless constructor, so every hook is then a no-op.
        /// </summary>
        private IGameObjectCollectionObserver observer;

        public ObservableGameObjectCollection()
        {
        }

        public ObservableGameObjectCollection(IGameObjectCollectionObserver observer)
        {
            this.observer = observer;
        }

        protected virtual void OnItemAdded(GameObject item, int index)
        {
            if (observer != null)
                observer.OnItemAdded(this, item, index);
        }

        protected virtual void OnItemRemoved(GameObject item, int index)
        {
            if (observer != null)
                observer.OnItemRemoved(this, item, index);
        }

        protected virtual void OnBeforeItemAdded(GameObject item, int index)
        {
            if (observer != null)
                observer.OnBeforeItemAdded(this, item, index);
        }

        protected virtual void OnBeforeItemRemoved(GameObject item, int index)
        {
            if (observer != null)
                observer.OnBeforeItemRemoved(this, item, index);
        }

    }

    public struct IndexedGameObjectListItemArgs
    {
        public GameObject Item;
        public int Index;

        public IndexedGameObjectListItemArgs(GameObject item, int index)
        {
            this.Item = item;
            this.Index = index;
        }

    }

}
