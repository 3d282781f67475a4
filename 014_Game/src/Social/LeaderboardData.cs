/*
 * Caches one leaderboard, identified by id, size and filter, as Player objects built from
 * leaderboard entries. Refresh reloads at most once per five minutes unless forced. On success it
 * appends the local player's entry when their rank lies past size, converts every entry and stamps
 * the time. A failure whose SubStatus is not Error also stamps the time, so an unforced retry
 * happens immediately only after Error failures.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using static EngineOnline.OnlinePlatform.Leaderboard;
using Game.Online;
using Game.Utils;
using Ixtarex.Util;

namespace Game.Social
{
    public class LeaderboardData
    {
        [Serialize] bool _isRefreshing;
        [Serialize] List<Player> _entries = new List<Player>();
        [Serialize] DateTime _lastRefresh;

        readonly TimeSpan _minRefreshDelay = TimeSpan.FromMinutes(5);

        public string id { get; set; }

        public int size { get; set; }

        public LeaderboardFilter filter { get; set; }

        public IEnumerable<Player> entries
        {
            get { return _entries; }
        }

        public LeaderboardData()
        {
            _lastRefresh = DateTime.MinValue;
        }

        public async Task<GameSocialComponent.SocialRequestResponse> Refresh(CancellationToken ct,
            GameSocialComponent socialComponent,
            Action<GameSocialComponent.SocialRequestResponse> callback, bool forceUpdate = false)
        {
            var response = new GameSocialComponent.SocialRequestResponse
                {Status = RequestResponse.RequestStatus.Success};
            if (forceUpdate || (!_isRefreshing && ServerTime.Now - _lastRefresh >= _minRefreshDelay))
            {
                _isRefreshing = true;
                _lastRefresh = DateTime.MinValue;

                var leaderboardResponse = await socialComponent.GetLeaderboardTask(ct, id, size, filter);
                if (leaderboardResponse.Status != RequestResponse.RequestStatus.Success)
                {
                    response = leaderboardResponse;
                    // Non-Error failures are throttled like successes, so they are not requested
                    // again for five minutes.
                    if (leaderboardResponse.SubStatus != SocialRequestStatus.Error)
                    {
                        _lastRefresh = ServerTime.Now;
                    }
                }
                else
                {
                    if (leaderboardResponse.Leaderboard.myEntry != null)
                    {
                        int myRank = 1;
                        // TryParse writes 0 on failure, overwriting the 1, so an unparsable rank
                        // never triggers the append; with size 20, rank "57" is appended and rank
                        // "12" is already in the list.
                        Int32.TryParse(leaderboardResponse.Leaderboard.myEntry.Rank, out myRank);
                        if (myRank > this.size)
                            leaderboardResponse.Leaderboard.entries.Add(leaderboardResponse.Leaderboard.myEntry);
                    }
                    SetPlayersInfo(leaderboardResponse.Leaderboard.entries, leaderboardResponse.Leaderboard.myEntry);

                    _lastRefresh = ServerTime.Now;
                }
            }

            _isRefreshing = false;
            return response;
        }

        void SetPlayersInfo(List<LeaderboardEntry> entries, LeaderboardEntry myEntry)
        {
            var playersInfo = new List<Player>();
            foreach (var entry in entries)
            {
                // An unparsable rank becomes 0, not 1, because out is always assigned.
                int rank = 1;
                Int32.TryParse(entry.Rank, out rank);
                // The local entry is recognised by comparing credentials as strings.
                bool isMe = myEntry != null && (string)entry.Credential == (string)myEntry.Credential;
                // True only for the local entry ranked past size, which is the entry appended
                // during Refresh.
                bool outOfRange = isMe && (rank > size);
                var info = new PlayerInfo();
                info.DisplayName = entry.Name;

                // CrewName is empty when Data is missing or lacks the key.
                info.CrewName = entry.Data != null && entry.Data.ContainsKey("_crewName")
                    ? entry.Data["_crewName"]
                    : "";

                // Data may be missing or lack the "id" key, checked the same way as above.
                info.FedId = "fed_id:" + (entry.Data != null && entry.Data.ContainsKey("id")
                    ? entry.Data["id"]
                    : "");

                int level = 1;
                // A missing level reads as 1; text that fails to parse gives 0.
                Int32.TryParse(entry.Data != null && entry.Data.ContainsKey("_level") ? entry.Data["_level"] : "1",
                    out level);
                info.Level = level;
                // Score must be integer text, or int.Parse throws before _entries is replaced;
                // leaderboard players carry no social connection.
                playersInfo.Add(new Player()
                {
                    connection = null,
                    info = info,
                    leaderboardRank = rank,
                    leaderboardScore = int.Parse(entry.Score),
                    isMe = isMe,
                    outOfLeaderboardRange = outOfRange
                });
            }
            // Replaced wholesale with the freshly converted list.
            this._entries = playersInfo;
        }
    }
}
