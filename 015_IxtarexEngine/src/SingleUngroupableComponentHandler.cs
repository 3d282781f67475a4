/*
 * Tracks one component's membership in a single group, starting as a member. Queries about any
 * other group always report membership, and SetGroupMembership raises GroupMembershipChanged only
 * when the flag actually changes.
 */
namespace Ixtarex.Engine
{
    public class SingleUngroupableComponentHandler
    {
        bool member;

        public SingleUngroupableComponentHandler(Component component, ComponentGroup group)
        {
            this.Component = component;
            this.Group = group;
            this.member = true;
        }

        public bool IsGroupMember(ComponentGroup group)
        {
            // Only the tracked group can be left; every other group counts as joined.
            if (Group != group)
                return true;
            return member;
        }

        public void SetGroupMembership(bool value)
        {
            if (member != value)
            {
                member = value;
                GroupMembershipChanged?.Invoke(Component, Group);
            }
        }

        public event System.Action<Component, ComponentGroup> GroupMembershipChanged;
        /// <summary>
        /// Reassigning Group makes the current flag apply to the new group, and no event is raised.
        /// </summary>
        public ComponentGroup Group { get; set; }
        public Component Component { get; private set; }
    }
}
