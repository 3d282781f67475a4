/*
 * Records one component's membership in any number of groups, keyed by group. A group with no
 * entry counts as joined, so entries matter only once membership has changed. The event fires only
 * on a real change.
 */
namespace Ixtarex.Engine
{
    using System.Collections.Generic;

    public class UngroupComponentHandler
    {
        Dictionary<ComponentGroup, bool> groups = new Dictionary<ComponentGroup, bool>();

        public UngroupComponentHandler(Component component)
        {
            this.Component = component;
        }

        public bool IsGroupMember(ComponentGroup group)
        {
            bool value;
            if (groups.TryGetValue(group, out value))
                return value;
            return true;
        }

        public void SetGroupMembership(ComponentGroup group, bool value)
        {
            bool oldValue;
            // A missing entry is treated as true, so setting true for an unseen group stores
            // nothing and raises nothing, while setting false stores false and raises the event.
            if (!groups.TryGetValue(group, out oldValue))
                oldValue = true;
            if (oldValue != value)
            {
                // Switching back to true overwrites the entry with true instead of removing it.
                groups[group] = value;
                // Raised only when a handler is attached.
                var handler = GroupMembershipChanged;
                if (handler != null)
                    handler(Component, group);
            }
        }

        public event System.Action<Component, ComponentGroup> GroupMembershipChanged;
        public Component Component { get; private set; }
    }
}
