/*
 * Tracks whether one game object may be synchronized, based on the components it holds. It raises
 * SynchronizableChanged when that verdict or the dirty-only mode flips, and StatusChanged when the
 * object's Active flag changes. AddComponent and RemoveComponent put each component into one of
 * two sets, by whether it is an UnsynchronizableComponent. They hook synchronizable ones so that
 * enable toggles are marked dirty, and recompute the dirty-only mode through the world's
 * synchronization component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Collections;
using Ixtarex.Util;

namespace Ixtarex.Engine {
    internal class GameObjectSyncInfo {
        private GameObject parent;
        /// <summary>
        /// Last seen Active value, compared in Go_Changed so that StatusChanged fires only on a
        /// real change.
        /// </summary>
        private bool active;

        Ixtarex.Collections.HashSet<UnsynchronizableComponent> unsynchronizableComponents = new Ixtarex.Collections.HashSet<UnsynchronizableComponent>();
        Ixtarex.Collections.HashSet<Component> synchronizableComponents = new Ixtarex.Collections.HashSet<Component>();

        internal GameObjectSyncInfo( GameObject go, int id ) {
            this.GameObject = go;
            Id = id;

            parent = go.Parent;
            active = go.Active;

            go.Changed += Go_Changed;
        }

        public int Id { get; private set; }

        public event Action<GameObjectSyncInfo> StatusChanged;
        public event Action<GameObjectSyncInfo, Component> SynchronizableChanged;

        public GameObject GameObject { get; private set; }

        /// <summary>
        /// A single UnsynchronizableComponent blocks the whole object, and an object with no
        /// synchronizable component is never synchronizable.
        /// </summary>
        public bool IsSynchronizable => AllowSynchronization && unsynchronizableComponents.Count == 0 && synchronizableComponents.Count > 0;

        public bool HasComponents => unsynchronizableComponents.Count > 0 || synchronizableComponents.Count > 0;

        public bool SyncOnlyIfDirty => syncOnlyIfDirty;

        private bool allowSynchronization = true;
        public bool AllowSynchronization {
            get { return allowSynchronization; }
            set {
                if ( value != allowSynchronization ) {
                    // Sampled before the change so the event fires only when the overall verdict
                    // flips. For example, with no synchronizable components IsSynchronizable stays
                    // false either way and no event is raised. The component argument is null
                    // here.
                    var wasSynchronizable = IsSynchronizable;

                    allowSynchronization = value;

                    if ( IsSynchronizable != wasSynchronizable ) {
                        SynchronizableChanged?.Invoke( this, null );
                    }
                }
            }
        }

        private bool syncOnlyIfDirty = true;

        private void Go_Changed( object sender, EventArgs e ) {
            var go = sender as GameObject;

            if ( go.Active != active ) {
                active = go.Active;
                StatusChanged?.Invoke( this );
            }
        }

        public void AddComponent( Component component ) {
            var wasSynchronizable = IsSynchronizable;
            var wasSyncOnlyIfDirty = syncOnlyIfDirty;

            if ( component is UnsynchronizableComponent ) {
                unsynchronizableComponents.Add( component as UnsynchronizableComponent );
            } else {
                // Subscribes only when the set really gained the component, so adding the same one
                // twice does not subscribe twice.
                if ( synchronizableComponents.Add( component ) ) {
                    component.OnStatusChanged += Component_OnStatusChanged;
                }

                // True when every synchronizable component uses the dirty attribute cache; an
                // empty set makes Any false, so the flag becomes true.
                syncOnlyIfDirty = !synchronizableComponents.Any( x => !component.World.GetSynchronization().IsComponentUsingDirtyAttributeCache( x ) );
            }

            if ( IsSynchronizable != wasSynchronizable || syncOnlyIfDirty != wasSyncOnlyIfDirty ) {
                SynchronizableChanged?.Invoke( this, component );
            }
        }

        void Component_OnStatusChanged( object sender, Component.StatusChangedArgs e ) {
            var c = sender as Component;

            if ( e.EnableChanged ) {
                // Only enable toggles are marked, as the Enabled property, in the world's
                // synchronization component.
                c.World.GetSynchronization().SetComponentPropertyDirty( c, "Enabled" );
            }
        }

        public void RemoveComponent( Component component ) {
            var wasSynchronizable = IsSynchronizable;
            var wasSyncOnlyIfDirty = syncOnlyIfDirty;

            if ( component is UnsynchronizableComponent ) {
                unsynchronizableComponents.Remove( component as UnsynchronizableComponent );
            } else {
                synchronizableComponents.Remove( component );
                component.OnStatusChanged -= Component_OnStatusChanged;

                // Recomputed from the remaining components, reaching the synchronization component
                // through the removed component's World.
                syncOnlyIfDirty = !synchronizableComponents.Any( x => !component.World.GetSynchronization().IsComponentUsingDirtyAttributeCache( x ) );
            }

            if ( IsSynchronizable != wasSynchronizable || syncOnlyIfDirty != wasSyncOnlyIfDirty ) {
                SynchronizableChanged?.Invoke( this, component );
            }
        }
    }
}
