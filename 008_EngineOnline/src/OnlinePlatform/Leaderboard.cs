/*
 * Wraps one named leaderboard that belongs to a Session and sends its requests through the
 * LeaderboardApi request builders. Read calls such as Top, AroundMe, Friends and Clan build a
 * request, await session.JsonRequest, and turn the JSON object into a LeaderboardData. Write calls
 * such as PostScore, DeleteScore and CreateLeague send through session.Federation.SendRequest and
 * return no data. Each request also carries the sort order as "asc" or "desc", taken from
 * SortString. GetSettings must run before ContainerType and GroupSize hold server values.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace EngineOnline.OnlinePlatform
{
    public class Leaderboard
    {
        /// <summary>
        /// Every request is built from this session and sent through it.
        /// </summary>
        readonly Session session;

        public Leaderboard(Session session, string name, LeaderboardSort sort = LeaderboardSort.Descending)
        {
            this.Name = name;
            this.Sort = sort;
            this.session = session;
        }

        public int Score { get; private set; }
        public LeaderboardSort Sort { get; private set; }
        public string Name { get; private set; }
        public string DisplayName { get; private set; }
        public LeaderboardType ContainerType { get; private set; }
        public int GroupSize { get; private set; }

        public enum LeaderboardSort
        {
            Ascending,
            Descending,
        }

        public enum LeaderboardType
        {
            Simple,
            League,
            Tiered,
        }

        public enum ReplaceWhen
        {
            Always,
            Higher,
            Lower,
        }

        /// <summary>
        /// Submits a score. A non-Always ReplaceWhen is sent as its lowercase name, so the server
        /// can decide whether the new score replaces the stored one.
        /// </summary>
        public async Task PostScore(int score, string displayName = null, CustomProperties customArgs = null, ReplaceWhen replaceWhen = ReplaceWhen.Always, CancellationToken ct = default(CancellationToken))
        {
            // A session that has a ban whose From is "leaderboard" returns early, and no request
            // is sent.
            if (session.BannedFroms.Any(x => x.From == "leaderboard"))
            {
                score = 0;
                return;
            }

            // For example, Higher becomes "higher", and Always becomes an empty string.
            var replaceScoreIf = (replaceWhen != ReplaceWhen.Always ? replaceWhen.ToString().ToLower() : "");

            using (var request = LeaderboardApi.GetPostRequest(session, Name, SortString, score, replaceScoreIf, displayName, customArgs))
            {
                await session.Federation.SendRequest(request, ct);
            }
        }

        /// <summary>
        /// Bridges a callback to a Task: the TaskCompletionSource is handed to the callback from
        /// CallbackManager, and the method waits until that callback completes it.
        /// </summary>
        async Task<LeaderboardData> GetData(atlas.LeaderboardType type, string Name, bool Sort, int offset,
            int limit, int distance, CancellationToken ct = default(CancellationToken))
        {
            var res = new TaskCompletionSource<LeaderboardData>();
            atlas.Gaia.GetLeaderboard(type,
                Name,
                Sort,
                offset,
                limit,
                true,
                1000,
                true,
                CallbackManager.GetInstance().LeaderboardDataCallback(ct, res)
                );
            return await res.Task;
        }

        public class LeaderboardData
        {
            public LeaderboardEntry myEntry;
            public List<LeaderboardEntry> entries = new List<LeaderboardEntry>();
            public int totalEntries = 0;

            public LeaderboardData() { }

            /// <summary>
            /// Requires "data" to be a JSON array, because Select throws on null. Each element
            /// becomes one entry.
            /// </summary>
            internal LeaderboardData(JObject leaderboard)
            {
                var jEntries = leaderboard["data"] as JArray;
                entries.AddRange(jEntries.Select(cell => new LeaderboardEntry(cell)));

                // Never reports fewer entries than were returned: total_entries 3 with 5 rows
                // gives 5.
                totalEntries = Math.Max(leaderboard.Value<int>("total_entries"), entries.Count);

                // "my_entry" is optional, and myEntry stays null when it is absent.
                var myEntryToken = leaderboard.Value<JToken>("my_entry");
                if (myEntryToken != null)
                {
                    myEntry = new LeaderboardEntry(myEntryToken);
                }
            }
        }

        public class LeaderboardEntry
        {
            public Dictionary<string, string> Data { get; set; }

            /// <summary>
            /// Each accessor returns a fixed default when the key is missing, for example "-1" for
            /// Index, Rank and Score.
            /// </summary>
            public string Name => GetDataValue("display_name", "NoName");
            /// <summary>
            /// Depends on an explicit conversion from string defined on Credential.
            /// </summary>
            public Credential Credential => (Credential)GetDataValue("credential", "");
            public string Index => GetDataValue("index", "-1");
            public string Rank => GetDataValue("rank", "-1");
            public string Score => GetDataValue("score", "-1");
            public string FedId => GetDataValue("_fed_id", "");

            public LeaderboardEntry() { }
            public LeaderboardEntry(Dictionary<string, string> data)
            {
                Data = data;
            }

            /// <summary>
            /// Stores every property value as its string form, so nested objects and arrays are
            /// kept as JSON text.
            /// </summary>
            public LeaderboardEntry(JToken jsonObject)
            {
                Data = new Dictionary<string, string>();

                foreach (JProperty jobject in jsonObject)
                {
                    Data[jobject.Name] = jobject.Value.ToString();
                }
            }

            private string GetDataValue(string key, string defaultValue)
            {
                // A null Data dictionary also returns the default, so an entry built with the
                // parameterless constructor is safe to read.
                return Data?.ContainsKey(key) == true ? Data[key] : defaultValue;
            }
        }

        /// <summary>
        /// Sends a delete request for this board's entry, using the same name and sort order as the
        /// other calls.
        /// </summary>
        public async void DeleteScore(CancellationToken ct)
        {
            using (var request = LeaderboardApi.GetDeleteEntryRequest(session, Name, SortString))
            {
                await session.Federation.SendRequest(request, ct);
            }
        }

	    /// <summary>
	    /// Expects the response token to be a JSON object. Any other shape becomes null and makes
	    /// the LeaderboardData constructor fail.
	    /// </summary>
	    public async Task<LeaderboardData> AroundMe(int offset = 0, int limit = 100, CancellationToken ct = default(CancellationToken))
        {
            using (var request = LeaderboardApi.GetAroundMe(session, Name, SortString, offset, limit))
            {
                JsonResponse response = await session.JsonRequest(request, ct);
                JObject json = response.Token as JObject;
                return new LeaderboardData(json);
            }
        }

        #region AroundMe Local
        /// <summary>
        /// Differs from TopLocal only in passing true where TopLocal passes false. The default
        /// distance of -1 is passed through unchanged.
        /// </summary>
        public async Task<LeaderboardData> AroundMeLocal(int offset = 0, int limit = 100, int distance = -1, CancellationToken ct = default(CancellationToken))
        {
            using (var request = LeaderboardApi.GetLocationEntries(session, Name, SortString, offset, limit, true, distance))
            {
                JsonResponse response = await session.JsonRequest(request, ct);
                JObject json = response.Token as JObject;
                return new LeaderboardData(json);
            }
        }
        #endregion

        /// <summary>
        /// Asks for one row around the player. It returns that row, an empty entry when the array
        /// is empty, or null when the response lacks an object with a "data" array.
        /// </summary>
        public async Task<LeaderboardEntry> SelfEntry(CancellationToken ct)
        {
            using (var request = LeaderboardApi.GetAroundMe(session, Name, SortString, 0, 1))
            {
                JsonResponse response = await session.JsonRequest(request, ct);

                if (response.Token is JObject leaderboard)
                {
                    if (leaderboard["data"] is JArray data)
                    {
                        if (data.Count > 0)
                        {
                            return new LeaderboardEntry(data[0]);
                        }
                        else
                        {
                            return new LeaderboardEntry();
                        }
                    }
                }

                return null;
            }
        }

        public async Task<LeaderboardData> Top(int offset = 0, int limit = 100, CancellationToken ct = default(CancellationToken))
        {
            using (var request = LeaderboardApi.GetTopEntries(session, Name, SortString, offset, limit))
            {
                JsonResponse response = await session.JsonRequest(request, ct);
                JObject json = response.Token as JObject;
                return new LeaderboardData(json);
            }
        }
        #region Top Local

        public async Task<LeaderboardData> TopLocal(int offset = 0, int limit = 100, int distance = -1, CancellationToken ct = default(CancellationToken))
        {
            using (var request = LeaderboardApi.GetLocationEntries(session, Name, SortString, offset, limit, false, distance))
            {
                JsonResponse response = await session.JsonRequest(request, ct);

                JObject json = response.Token as JObject;
                return new LeaderboardData(json);
            }
        }
        #endregion

        #region Friends
        /// <summary>
        /// The catch rethrows the request failure unchanged, so callers see the same
        /// OnlineRequestFailedException.
        /// </summary>
        public async Task<LeaderboardData> Friends(CancellationToken ct, int offset = 0, int limit = 100)
        {
            try
            {
                using (var request = LeaderboardApi.GetFriends(session, Name, SortString, offset, limit, "friend"))
                {
                    JsonResponse response = await session.JsonRequest(request, ct);

                    JObject json = response.Token as JObject;
                    return new LeaderboardData(json);
                }
            }
            catch (OnlineRequestFailedException)
            {
                throw;
            }
        }
        #endregion

        #region Clan
        public async Task<LeaderboardData> Clan(CancellationToken ct, string clanId, int offset = 0, int limit = 100)
        {
            try
            {
                using (var request = LeaderboardApi.GetClan(session, Name, clanId, SortString, offset, limit))
                {
                    JsonResponse response = await session.JsonRequest(request, ct);
                    JObject json = response.Token as JObject;
                    return new LeaderboardData(json);
                }
            }
            catch (OnlineRequestFailedException)
            {
                throw;
            }
        }
        #endregion

        #region Leagues
        /// <summary>
        /// A 400 Bad Request response is swallowed, so the call completes normally. Any other
        /// request failure is rethrown.
        /// </summary>
        public async Task CreateLeague(int groupSize = 100, int expiration = 2592000, CancellationToken ct = default(CancellationToken))
        {
            using (var request = LeaderboardApi.GetCreateLeagueRequest(session, Name, SortString, groupSize, expiration))
            {
                try
                {
                    await session.Federation.SendRequest(request, ct);
                }
                catch (OnlineRequestFailedException e)
                {
                    if (e.Response?.StatusCode != HttpStatusCode.BadRequest)
                        throw;
                }
            }
        }
        #endregion

        /// <summary>
        /// Fills ContainerType and GroupSize from the board's settings. It leaves both unchanged
        /// when the response is not a JSON object.
        /// </summary>
        public async Task GetSettings(CancellationToken ct)
        {
            using (var request = LeaderboardApi.GetSettingsRequest(session, Name, SortString))
            {
                JsonResponse response = await session.JsonRequest(request, ct);
                JObject res = response.Token as JObject;
                if (res != null)
                {
                    var type = res.Value<string>("container_type");
                    if (type != null)
                    {
                        // The match ignores case, so "tiered" gives Tiered. An unrecognised name
                        // leaves typeEnum at its default value, Simple.
                        Enum.TryParse(type, true, out LeaderboardType typeEnum);
                        ContainerType = typeEnum;
                    }
                    GroupSize = res.Value<int>("group_size");
                }
            }
        }

        /// <summary>
        /// True only for Ascending.
        /// </summary>
        public bool SortBool => Sort == LeaderboardSort.Ascending;

        public string SortString => Sort == LeaderboardSort.Descending ? "desc" : "asc";
    }
}
