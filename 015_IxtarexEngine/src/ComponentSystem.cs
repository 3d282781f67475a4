/*
 * Lets a system component follow component groups. AddGroup fetches a group from the World,
 * subscribes to its add and remove events, and replays the group's current members, so the virtual
 * OnComponentAdded sees existing members as well as later ones. OnDestroy unsubscribes from each
 * group again. The generic variant registers the group for T at creation and forwards
 * notifications to typed overloads.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Marks the components that act as a world's systems (see ComponentSystemAttribute).
    /// </summary>
    public interface IComponentSystem
    {
    }

    public abstract class ComponentSystem : Component, IComponentSystem
    {
        #region ComponentGroups
        
        protected void AddGroup<T>()
        {
            var group = World.GetGroup<T>(ComponentGroupOptions.None);
            groups.Add(group);
            group.ComponentAdded += OnComponentAddedInternal;
            group.ComponentRemoved += OnComponentRemovedInternal;
            // The replay runs after subscribing, so existing members go through the same handler
            // as later additions.
            foreach (var component in group.Components)
                OnComponentAddedInternal(component, group);
        }
       
        /// <summary>
        /// Does not call base.OnDestroy; it only undoes the event subscriptions and keeps the
        /// groups list.
        /// </summary>
        protected override void OnDestroy()
        {
            foreach (var group in groups)
            {
                group.ComponentAdded -= OnComponentAddedInternal;
                group.ComponentRemoved -= OnComponentRemovedInternal;
            }
        }

        void OnComponentAddedInternal(Component component, ComponentGroup group)
        {
            OnComponentAdded(component, group);
        }
        void OnComponentRemovedInternal(Component component, ComponentGroup group)
        {
            OnComponentRemoved(component, group);
        }

        public IEnumerable<Component> Components
        {
            get
            {
                // Flattens the groups in the order they were added, so a component in two groups
                // appears twice.
                return groups.SelectMany(g => g.Components);
            }
        }

        List<ComponentGroup> groups = new List<ComponentGroup>();

        protected virtual void OnComponentAdded(Component component, ComponentGroup group)
        {
        }
        protected virtual void OnComponentRemoved(Component component, ComponentGroup group)
        {
        }
        #endregion ComponentGroups
      }

    public abstract class ComponentSystem<T> : ComponentSystem where T : class
    {
        #region ComponentGroups

        protected override void OnCreate()
        {
            base.OnCreate();
            AddGroup<T>();
        }

        protected override void OnComponentAdded(Component component, ComponentGroup group)
        {
            if (component is T)
            {
                // The cast goes through object because T is constrained only to class, not to
                // Component. The untyped base hook is still called afterwards.
                OnComponentAdded((T)(object)component, group);
            }
            base.OnComponentAdded(component, group);
        }

        protected override void OnComponentRemoved(Component component, ComponentGroup group)
        {
            if (component is T)
            {
                OnComponentRemoved((T)(object)component, group);
            }
            base.OnComponentRemoved(component, group);
        }

        protected virtual void OnComponentAdded(T component, ComponentGroup group)
        {
        }
        protected virtual void OnComponentRemoved(T component, ComponentGroup group)
        {
        }
        #endregion ComponentGroups
      }
}
