/*
 * Builds a new Leaderboard on every call, sorted descending unless told otherwise.
 */
namespace Ixtarex.OnlinePlatform
{
	public class LeaderboardService : Service
	{
		public Leaderboard GetLeaderboard(string name, Leaderboard.LeaderboardSort sort = Leaderboard.LeaderboardSort.Descending)
		{
			return new Leaderboard(Session, name, sort);
		}
	}
}
