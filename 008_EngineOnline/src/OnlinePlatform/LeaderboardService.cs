namespace EngineOnline.OnlinePlatform
{
    public class LeaderboardService : Service
    {
        // <summary>
        // Returns the `Leaderboards` object used to access the leaderboards after they are downloaded from the server.
        // </summary>
        //
        // <param name=`name:`> Leaderboard name. </param>
        // <param name=`sort:`> Scores sorting order (if any). If not specified, it will be descending.</param>
        public Leaderboard GetLeaderboard(string name, Leaderboard.LeaderboardSort sort = Leaderboard.LeaderboardSort.Descending)
        {
            // A new Leaderboard is created on every call. The default sort is Descending when none
            // is given.
            return new Leaderboard(Session, name, sort);
        }
    }
}
