/*
 * Membership levels with explicit values 0 to 3, from NonMember up to Owner.
 */
namespace Game.Social
{
    public enum EMembershipState
    {
        NonMember = 0,
        PendingMember = 1,
        Member = 2,
        Owner = 3,
    }
}
