/*
 * Four membership states; NonMember is 0 and therefore the default.
 */
namespace Game.Social
{
    public enum MembershipState
    {
        NonMember,
        PendingMember,
        Member,
        Owner
    }
}
