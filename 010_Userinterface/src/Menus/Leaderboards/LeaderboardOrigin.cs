/*
 * Source of a leaderboard. Unknown is last, so the zero default is SpecialEvent.
 */
namespace UserInterface.Menus.Leaderboards
{
    public enum LeaderboardOrigin
    {
        SpecialEvent,
        Boat,
        Unknown,
    }
}
