/*
 * Keeps one LeaderboardData per distinct id, size and filter combination, creating and registering
 * it on first request, and delegates refreshing to it so each combination throttles on its own.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Game.Utils;

namespace Game.Social
{
    public class LeaderboardsData
    {
        [Ixtarex.Util.Serialize] List<LeaderboardData> _leaderboards = new List<LeaderboardData>();

        public IEnumerable<LeaderboardData> leaderboards { get { return _leaderboards; } }

        public LeaderboardData FindLeaderboard(string id, int size = 20,
            LeaderboardFilter filter = LeaderboardFilter.AroundMe)
        {
            // Callers relying on the defaults of 20 and AroundMe find only a cache created with
            // those same values.
            return _leaderboards.Find(l => l.id == id && l.size == size && l.filter == filter);
        }

        public async Task<GameSocialComponent.SocialRequestResponse> RefreshLeaderboard(CancellationToken ct,
            GameSocialComponent socialComponent,
            string leaderboardId, int size, LeaderboardFilter filter,
            Action<GameSocialComponent.SocialRequestResponse> callback, bool force = false)
        {
            LeaderboardData leaderboard = FindLeaderboard(leaderboardId, size, filter);
            if (leaderboard == null)
            {
                leaderboard = new LeaderboardData {id = leaderboardId, size = size, filter = filter};
                // Registered before refreshing, so a failed first refresh still leaves an empty
                // cache entry.
                _leaderboards.Add(leaderboard);
            }
            return await leaderboard.Refresh(ct, socialComponent, callback, force);
        }
    }
}
