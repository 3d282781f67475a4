/*
 * Leaderboard query modes, each pinned to an explicit value from 0 to 6.
 */
namespace Game.Social
{
    public enum LeaderboardFilter
    {
        Top = 0,
        AroundMe = 1,
        Rank = 2,
        TopLocal = 3,
        AroundMeLocal = 4,
        Friends = 5,
        Clan = 6,
    }
}
