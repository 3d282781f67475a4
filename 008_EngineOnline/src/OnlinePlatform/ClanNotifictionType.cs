/*
 * Names clan notification kinds, covering membership, rank changes, declines and score updates.
 */
namespace EngineOnline.OnlinePlatform
{
    public enum ClanNotifictionType
    {
        JoinedClan,
        LeftClan,
        KickedMember,
        ClanMemberChanged,
        ClanMemberPromoted,
        ClanMemberDemoted,
        ScoreUpdated,
        DeclinedMember
    }
}
