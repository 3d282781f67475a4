/*
 * Tracks per game object whether it can be synchronized by keeping separate sets of synchronizable
 * and unsynchronizable components. The constructor subscribes to the object's Changed event so
 * activation transitions raise StatusChanged. It also subscribes to each synchronizable
 * component's status changes to mark "Enabled" dirty. AddComponent, RemoveComponent and the
 * AllowSynchronization setter each snapshot the previous state, apply the change, and raise
 * SynchronizableChanged only if IsSynchronizable or syncOnlyIfDirty actually flipped.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Engine;
using System.Linq;

namespace EngineOnline.Engine
{
    public class GameObjectSyncInfo
    {
        GameObject parent;
        bool active;
        HashSet<UnsynchronizableComponent> unsynchronizableComponents = new HashSet<UnsynchronizableComponent>();
        HashSet<Component> synchronizableComponents = new HashSet<Component>();
        bool allowSynchronization = true;
        /// <summary>
        /// True when every synchronizable component uses the dirty attribute cache; an empty set
        /// also gives true, since Any finds nothing.
        /// </summary>
        bool syncOnlyIfDirty = true;
        public GameObjectSyncInfo(GameObject go, int id)
        {
            GameObject = go;
            Id = id;
            parent = go.Parent;
            active = go.Active;
            go.Changed += Go_Changed;
        }

        public event Action<GameObjectSyncInfo> StatusChanged;
        public event Action<GameObjectSyncInfo, Component> SynchronizableChanged;

        public int Id { get; private set; }
        public GameObject GameObject { get; private set; }
        /// <summary>
        /// Needs synchronization allowed, no unsynchronizable component, and at least one
        /// synchronizable one; a single unsynchronizable component blocks the whole object.
        /// </summary>
        public bool IsSynchronizable => AllowSynchronization && unsynchronizableComponents.Count == 0 && synchronizableComponents.Count != 0;
        public bool HasComponents => unsynchronizableComponents.Count != 0 || synchronizableComponents.Count != 0;
        public bool SyncOnlyIfDirty => syncOnlyIfDirty;
        public bool AllowSynchronization
        {
            get => allowSynchronization;
            set
            {
                if (value != allowSynchronization)
                {
                    var wasSynchronizable = IsSynchronizable;
                    allowSynchronization = value;
                    // Raised with a null component because the change comes from the flag, not
                    // from a component.
                    if (IsSynchronizable != wasSynchronizable)
                        SynchronizableChanged?.Invoke(this, null);
                }
            }
        }

        private void Go_Changed(object sender, EventArgs e)
        {
            var go = sender as GameObject;
            // Compared against the cached value so that only real activation transitions raise
            // StatusChanged.
            if (go.Active != active)
            {
                active = go.Active;
                StatusChanged?.Invoke(this);
            }
        }

        public void AddComponent(Component component)
        {
            var wasSynchronizable = IsSynchronizable;
            var wasSyncOnlyIfDirty = syncOnlyIfDirty;
            if (component is UnsynchronizableComponent)
            {
                unsynchronizableComponents.Add(component as UnsynchronizableComponent);
            }
            else
            {
                // HashSet.Add returns false for a duplicate, so the status handler is subscribed
                // once per component.
                if (synchronizableComponents.Add(component))
                    component.OnStatusChanged += Component_OnStatusChanged;
                // Recomputed over the whole set after each add, because one component not using
                // the dirty cache makes the object sync even when not dirty.
                syncOnlyIfDirty = !synchronizableComponents.Any(x => !component.World.GetSynchronization_Atlas().IsComponentUsingDirtyAttributeCache(x));
            }
            // The component that caused the flip is passed along to subscribers.
            if (IsSynchronizable != wasSynchronizable || syncOnlyIfDirty != wasSyncOnlyIfDirty)
                SynchronizableChanged?.Invoke(this, component);
        }

        private void Component_OnStatusChanged(object sender, Component.StatusChangedArgs e)
        {
            var component = sender as Component;
            if (e.EnableChanged)
            {
                component.World.GetSynchronization_Atlas().SetComponentPropertyDirty(component, "Enabled");
            }
        }

        public void RemoveComponent(Component component)
        {
            var wasSynchronizable = IsSynchronizable;
            var wasSyncOnlyIfDirty = syncOnlyIfDirty;
            if (component is UnsynchronizableComponent)
            {
                unsynchronizableComponents.Remove(component as UnsynchronizableComponent);
            }
            else
            {
                synchronizableComponents.Remove(component);
                component.OnStatusChanged -= Component_OnStatusChanged;
                // Recomputed after removal; removing the last component that does not use the
                // dirty cache turns syncOnlyIfDirty back to true.
                syncOnlyIfDirty = !synchronizableComponents.Any(x => !component.World.GetSynchronization_Atlas().IsComponentUsingDirtyAttributeCache(x));
            }
            if (IsSynchronizable != wasSynchronizable || syncOnlyIfDirty != wasSyncOnlyIfDirty)
                SynchronizableChanged?.Invoke(this, component);
        }
    }
}
