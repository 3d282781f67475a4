/*
 * Wraps one named leaderboard on the online service: it posts and deletes the player's score,
 * reads pages of entries (top, around the player, nearby, friends, clan), creates a league and
 * loads the board's settings. Each call builds a request through LeaderboardApi with this board's
 * Name and SortString and sends it on the session given to the constructor. Read calls parse the
 * JSON reply into LeaderboardData, a total plus a list of LeaderboardEntry rows whose fields are
 * stored as strings. GetSettings is the only method that fills ContainerType and GroupSize, so
 * they keep their defaults until it has run.
 */
using Ixtarex;
using Ixtarex.Logs;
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
        public enum LeaderboardSort
        {
            Ascending,
            Descending
        }

        /// <summary>
        /// Tells the server when a new score may replace the stored one; Always sends no condition,
        /// the others send their lowercased name.
        /// </summary>
        public enum ReplaceWhen
        {
            Always,
            Higher,
            Lower
        }

        public int Score { get; private set; }
        public LeaderboardSort Sort { get; private set; }
        public string Name { get; private set; }
        public string DisplayName { get; private set; }
        public LeaderboardType ContainerType { get; private set;}
        public int GroupSize { get; private set; }

        /// <summary>
        /// Supplies the ban list, the request sender and JSON requests for every call; it is set
        /// once by the constructor.
        /// </summary>
        private Session session;

        public Leaderboard(Session session, string name, LeaderboardSort sort = LeaderboardSort.Descending)
        {
            Name = name;
            Sort = sort;
            this.session = session;
        }

        /// <summary>
        /// Banned players return early without a request; otherwise one post request is sent and
        /// its reply is not read.
        /// </summary>
        public async Task PostScore(int score, string displayName = null, CustomProperties customArgs = null, ReplaceWhen replaceWhen = ReplaceWhen.Always, CancellationToken ct = default)
        {
            // if banned, clear out the score to be 0.
            if (session.BannedFroms.Any(x => x.From == "leaderboard"))
            {
                // Only a ban entry whose From is "leaderboard" gets here, and the return below
                // means nothing is sent.
                score = 0;
                return;
            }

            // For example, Higher is sent as "higher" and Lower as "lower", while Always leaves
            // the value null so no condition goes out.
            string replaceWhenString = null;
            if (replaceWhen != ReplaceWhen.Always)
                replaceWhenString = replaceWhen.ToString().ToLower();

            using (var request = LeaderboardApi.GetPostRequest(session, Name, SortString, score, replaceWhenString, displayName, customArgs))
            {
                await session.Federation.SendRequest(request, ct);
            }
        }

        public async Task<LeaderboardData> AroundMe(int offset = 0, int limit = 100, CancellationToken ct = default)
        {
            using (var request = LeaderboardApi.GetAroundMe(session, Name, SortString, offset, limit))
            {
                var response = await session.JsonRequest(request, ct);
                return new LeaderboardData(response.Token as JObject);
            }
        }

        /// <summary>
        /// The flag passed as true asks for entries around the player rather than the top of the
        /// nearby list, as TopLocal does with false.
        /// </summary>
        public async Task<LeaderboardData> AroundMeLocal(int offset = 0, int limit = 100, int distance = -1, CancellationToken ct = default)
        {
            using (var request = LeaderboardApi.GetLocationEntries(session, Name, SortString, offset, limit, true, distance))
            {
                var response = await session.JsonRequest(request, ct);
                return new LeaderboardData(response.Token as JObject);
            }
        }

        /// <summary>
        /// Asks for a one-row page around the player and reads its first row, so the result is the
        /// player's own entry.
        /// </summary>
        public async Task<LeaderboardEntry> SelfEntry(CancellationToken ct)
        {
            using (var request = LeaderboardApi.GetAroundMe(session, Name, SortString, 0, 1))
            {
                var response = await session.JsonRequest(request, ct);
                var leaderboard = response.Token as JObject;
                // A reply that is not an object or has no "data" array falls through to the final
                // return and gives null.
                if (leaderboard != null && leaderboard["data"] is JArray jsonData)
                {
                    if (jsonData.Count > 0)
                    {
                        return new LeaderboardEntry(jsonData[0]);
                    }
                    else
                    {
                        // An empty "data" array gives an entry with no Data, whose properties all
                        // return their default values.
                        return new LeaderboardEntry();
                    }
                }
            }

            return null;
        }

        public async Task DeleteScore(CancellationToken ct)
        {
            using (var request = LeaderboardApi.GetDeleteEntryRequest(session, Name, SortString))
            {
                await session.Federation.SendRequest(request, ct);
            }
        }

        public async Task<LeaderboardData> Top(int offset = 0, int limit = 100, CancellationToken ct = default)
        {
            using (var request = LeaderboardApi.GetTopEntries(session, Name, SortString, offset, limit))
            {
                var response = await session.JsonRequest(request, ct);
                return new LeaderboardData(response.Token as JObject);
            }
        }

        public async Task<LeaderboardData> TopLocal(int offset = 0, int limit = 100, int distance = -1, CancellationToken ct = default)
        {
            using (var request = LeaderboardApi.GetLocationEntries(session, Name, SortString, offset, limit, false, distance))
            {
                var response = await session.JsonRequest(request, ct);
                return new LeaderboardData(response.Token as JObject);
            }
        }

        /// <summary>
        /// Failed requests are logged and then passed on to the caller.
        /// </summary>
        public async Task<LeaderboardData> Friends(CancellationToken ct, int offset = 0, int limit = 100)
        {
            try
            {
                using (var request = LeaderboardApi.GetFriends(session, Name, SortString, offset, limit, "friend"))
                {
                    var response = await session.JsonRequest(request, ct);
                    return new LeaderboardData(response.Token as JObject);
                }
            }
            catch (OnlineRequestFailedException e)
            {
                Log.Error(e.Message);
                throw e;
            }
        }

        public async Task<LeaderboardData> Clan(CancellationToken ct, string clanId, int offset = 0, int limit = 100)
        {
            try
            {
                using (var request = LeaderboardApi.GetClan(session, Name, clanId, SortString, offset, limit))
                {
                    var response = await session.JsonRequest(request, ct);
                    return new LeaderboardData(response.Token as JObject);
                }
            }
            catch (OnlineRequestFailedException e)
            {
                Log.Error(e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Creating a league that already exists is treated as success, so this can be called each
        /// time without checking first.
        /// </summary>
        public async Task CreateLeague(int groupSize = 100, int expiration = 2592000, CancellationToken ct = default)
        {
            using (var request = LeaderboardApi.GetCreateLeagueRequest(session, Name, SortString, groupSize, expiration))
            {
                try
                {
                    await session.Federation.SendRequest(request, ct);
                }
                catch (OnlineRequestFailedException e)
                {
                    if (e.Response?.StatusCode == HttpStatusCode.BadRequest)
                    {
                        // already exists, we should NOT throw
                        return;
                    }

                    // Any other failure goes up to the caller unchanged.
                    throw;
                }
            }
        }

        /// <summary>
        /// Fills ContainerType and GroupSize from the server's settings reply and returns nothing.
        /// </summary>
        public async Task GetSettings(CancellationToken ct)
        {
            using (var request = LeaderboardApi.GetSettingsRequest(session, Name, SortString))
            {
                var response = await session.JsonRequest(request, ct);
                var jsonObj = response.Token as JObject;
                if (jsonObj != null)
                {
                    var type = jsonObj.Value<string>("container_type");
                    if (type != null)
                    {
                        // The parse ignores case and its result is not checked, so an unknown name
                        // leaves containerType at its default, Simple.
                        Enum.TryParse(type, true, out LeaderboardType containerType);
                        ContainerType = containerType;
                    }
                    // A missing "group_size" key reads as 0.
                    GroupSize = jsonObj.Value<int>("group_size");
                }
            }
        }

        public string SortString
        {
            get
            {
                // Only Descending gives "desc"; Ascending gives "asc".
                return (Sort == LeaderboardSort.Descending) ? "desc" : "asc";
            }
        }

        public enum LeaderboardType
        {
            Simple,
            League,
            Tiered
        }

        /// <summary>
        /// One page of results: the rows returned, the reported total, and the player's own row
        /// when the server sends one.
        /// </summary>
        public class LeaderboardData
        {
            public LeaderboardEntry myEntry;
            public int totalEntries;
            public List<LeaderboardEntry> entries = new List<LeaderboardEntry>();

            public LeaderboardData()
            { }

            internal LeaderboardData(JObject leaderboard)
            {
                var cells = leaderboard["data"] as JArray;
                entries.AddRange(cells.Select(cell => new LeaderboardEntry(cell)));
                // Never lower than the rows in hand: a reply with total_entries 0 but three rows
                // gives 3.
                totalEntries = Math.Max(leaderboard.Value<int>("total_entries"), entries.Count);
                // myEntry stays null when the reply has no "my_entry" key.
                var jsonToken = leaderboard.Value<JToken>("my_entry");
                if (jsonToken != null)
                {
                    myEntry = new LeaderboardEntry(jsonToken);
                }
            }
        }

        /// <summary>
        /// One leaderboard row kept as string pairs; each property reads one key and falls back to
        /// a fixed value when the key or Data is absent.
        /// </summary>
        public class LeaderboardEntry
        {
            public Dictionary<string, string> Data { get; set; }

            public string Name
            {
                get
                {
                    return GetDataValue("display_name", "NoName");
                }
            }

            public Credential Credential
            {
                get
                {
                    // A missing key casts an empty string to Credential.
                    return (Credential)GetDataValue("credential", "");
                }
            }

            public string Index
            {
                get
                {
                    return GetDataValue("index", "-1");
                }
            }

            public string Rank
            {
                get
                {
                    return GetDataValue("rank", "-1");
                }
            }

            public string Score
            {
                get
                {
                    return GetDataValue("score", "-1");
                }
            }

            public string FedId
            {
                get
                {
                    return GetDataValue("_fed_id", "");
                }
            }

            public LeaderboardEntry()
            {
            }

            public LeaderboardEntry(Dictionary<string, string> data)
            {
                Data = data;
            }

            /// <summary>
            /// Expects a JSON object; each property is stored under its name with its value turned
            /// to text, so nested objects are kept as JSON strings.
            /// </summary>
            public LeaderboardEntry(JToken jsonObject)
            {
                Data = new Dictionary<string, string>();
                foreach (JProperty item in jsonObject)
                {
                    Data[item.Name] = item.Value.ToString();
                }
            }

            /// <summary>
            /// Returns defaultValue when Data is null or lacks the key.
            /// </summary>
            private string GetDataValue(string key, string defaultValue)
            {
                if (Data?.ContainsKey(key) != true)
                    return defaultValue;

                return Data[key];
            }
        }
    }
}
