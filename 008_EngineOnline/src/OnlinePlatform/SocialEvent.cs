/*
 * Models a timed social event, which can be a leaderboard tournament with reward tiers. It is
 * built either from given values or by reading a JSON object one property at a time. Known keys
 * fill typed properties, the tournament block becomes a sorted list of rank or percentile reward
 * tiers, and any other key is kept as text in Fields. The class and its reward type also implement
 * IFastAccess: GetFastToken turns a type and member name into a small integer token, and
 * GetFastValue and SetFastValue read or write the member for that token, so all three tables must
 * use the same numbering.
 */
using Ixtarex.Aspects;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EngineOnline.OnlinePlatform
{
    [FastAccess]
    public class SocialEvent : IFastAccess
    {
        public enum EParticipationType { User, Clan };
        /// <summary>
        /// None is also used for tournaments whose type string matches neither known award method.
        /// </summary>
        public enum TournamentMethod { None, Rank, Percentile };

        public string Id { get; private set; }
        public string Name { get; private set; }
        public int Revision { get; private set; }
        public DateTime StartDate { get; private set; }
        public DateTime EndDate { get; private set; }
        public EParticipationType ParticipationType { get; private set; }

        public TournamentMethod TournamentType { get; private set; }
        public string LeaderboardId { get; private set; }
        public string LeaderboardSort { get; private set; }
        public int LeaderboardMinScore { get; private set; }
        public List<TournamentRewards> LeaderboardRewards { get; private set; }

        public Dictionary<string, object> Fields { get; private set; }
        
        public override string ToString()
        {
            // Falls back to the type name only when Name is null; the parsing constructor avoids
            // that by starting from an empty string.
            return Name ?? base.ToString();
        }

        /// <summary>
        /// Parses the text with Json.LoadObject and passes the result to the JToken constructor.
        /// </summary>
        public SocialEvent(string roomObj)
            : this(Json.LoadObject(roomObj))
        {
        }

        /// <summary>
        /// Leaves the tournament properties unset: LeaderboardRewards and LeaderboardId stay null
        /// and TournamentType is None.
        /// </summary>
        public SocialEvent(string id = "", string name = "", DateTime start = new DateTime(), DateTime end = new DateTime())
        {
            Id = id;
            Name = name;
            StartDate = start;
            EndDate = end;
            Fields = new Dictionary<string, object>();
        }

        public SocialEvent(JToken eventObj)
        {
            // Defaults are set first, so a token that is not a JSON object, or an object without
            // these keys, still gives an empty Id and Name and an empty Fields map; the dates then
            // keep the default DateTime value.
            Id = "";
            Name = "";
            Fields = new Dictionary<string, object>();

            var event_obj = eventObj as JObject;
            if (event_obj != null)
            foreach (var prop in event_obj.Properties())
            {
                switch (prop.Name)
                {
                    case "id":
                        Id = prop.Value.ToString();
                        break;
                    case "name":
                        Name = prop.Value.ToString();
                        break;
                    case "start_date":
                        StartDate = DateTimeUtil.FromISO8601(prop.Value.ToString());
                        break;
                    case "end_date":
                        EndDate = DateTimeUtil.FromISO8601(prop.Value.ToString());
                        break;
                    case "participation_type":
                        // Only the exact string clan selects Clan; any other value, including
                        // different casing, maps to User.
                        ParticipationType = prop.Value.ToString() == "clan"
                            ? EParticipationType.Clan
                            : EParticipationType.User;
                        break;
                    case "tournament":
                        var tournament = prop.Value as JObject;
                        if (tournament != null)
                        {
                            // The leaderboard object with its name and order entries must be
                            // present, because each lookup indexes straight into the result of the
                            // one before it.
                            LeaderboardId = tournament["leaderboard"]["name"].Value<string>();
                            LeaderboardSort = tournament["leaderboard"]["order"].Value<string>();
                            // The minimum score is read through SafeGet, with 0 passed as the
                            // fallback value.
                            LeaderboardMinScore = tournament["leaderboard"]["requirement"].SafeGet("min_score", 0);

                            // The type is worked out before the awards loop because it decides
                            // which reward subclass each award becomes: award_by_rank gives
                            // RankedRewards, while award_by_percentile and any other or missing
                            // type give PercentileRewards.
                            var typeBase = tournament.Value<string>("type");
                            TournamentType = typeBase == "award_by_rank" ? TournamentMethod.Rank :
                                             typeBase == "award_by_percentile" ? TournamentMethod.Percentile :
                                                                                   TournamentMethod.None;
                            
                            LeaderboardRewards = new List<TournamentRewards>();
                            // A missing awards or gifts array is replaced by an empty one, so the
                            // tournament ends up with an empty reward list instead of null.
                            foreach (var rewards in tournament.Value<JArray>("awards") ?? new JArray())
                            {
                                // Each gift becomes a Reward built from its name and value
                                // entries.
                                var gifts = (rewards.Value<JArray>("gifts") ?? new JArray())
                                            .Select(x => new Reward {
                                                Item = x.Value<string>("name"),
                                                Quantity = x.Value<int>("value")
                                                }).ToList();
                                if (TournamentType == TournamentMethod.Rank)
                                {
                                    // rank_interval must be an array of integers, and its first
                                    // element is the sort key used below; a missing minimum_score
                                    // defaults to 1.
                                    LeaderboardRewards.Add(new RankedRewards
                                    {
                                        Rewards = gifts,
                                        RankInterval = rewards["rank_interval"].Values<int>().ToArray(),
                                        MinimumScore = rewards["minimum_score"] == null ? 1 : rewards["minimum_score"].Value<int>()
                                    });
                                    // The list is sorted again after every add, ascending by the
                                    // first rank bound. OrderBy is stable, so tiers with equal
                                    // bounds keep their JSON order. For example, awards with
                                    // intervals [11,20] and then [1,10] end up in the order
                                    // [1,10], [11,20].
                                    LeaderboardRewards = LeaderboardRewards.OrderBy(x => ((RankedRewards)x).RankInterval[0]).ToList();
                                }
                                else
                                {
                                    LeaderboardRewards.Add(new PercentileRewards
                                    {
                                        Rewards = gifts,
                                        Percentile = rewards["percentile"].Value<float>()
                                    });
                                    // Tiers are kept in ascending percentile order, so awards
                                    // given as 0.5 and then 0.1 end up as 0.1, 0.5.
                                    LeaderboardRewards = LeaderboardRewards.OrderBy(x => ((PercentileRewards)x).Percentile).ToList();
                                }
                            }
                        }
                        break;
                    case "_version":
                        // Parsed with the invariant culture so the version number does not depend
                        // on the device locale; a value that is not a number throws.
                        Revision = Convert.ToInt32(prop.Value.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        break;
                    default:
                        // Any key not matched above is stored as its JSON text, so a nested object
                        // or array ends up as a serialized string, not a structured value.
                        Fields[prop.Name] = prop.Value.ToString();
                        break;
                }
            }
        }

        #region IFastAccess
        /// <summary>
        /// Writes the member for a token from GetFastToken. Only level 0 is accepted. The value
        /// must already have the member's exact type, because each case casts or unboxes it;
        /// Revision, for example, needs a boxed int.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0) throw new FastAccessException(token);
            switch (token)
            {
                case 1: Id = (string)value; break;
                case 2: Name = (string)value; break;
                case 3: Revision = (int)value; break;
                case 4: StartDate = (DateTime)value; break;
                case 5: EndDate = (DateTime)value; break;
                case 6: ParticipationType = (EParticipationType)value; break;
                case 7: TournamentType = (TournamentMethod)value; break;
                case 8: LeaderboardId = (string)value; break;
                case 9: LeaderboardSort = (string)value; break;
                case 10: LeaderboardMinScore = (int)value; break;
                case 11: LeaderboardRewards = (List<TournamentRewards>)value; break;
                case 12: Fields = (Dictionary<string, object>)value; break;
                default: throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// Reads the member for a token, using the same numbering as SetFastValue; value-type
        /// members come back boxed.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0) throw new FastAccessException(token);
            switch (token)
            {
                case 1: return Id;
                case 2: return Name;
                case 3: return Revision;
                case 4: return StartDate;
                case 5: return EndDate;
                case 6: return ParticipationType;
                case 7: return TournamentType;
                case 8: return LeaderboardId;
                case 9: return LeaderboardSort;
                case 10: return LeaderboardMinScore;
                case 11: return LeaderboardRewards;
                case 12: return Fields;
                default: throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// Built on the first GetFastToken call and reused after that.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Synchronized makes concurrent first calls wait on a lock for the type, so the map is
        /// built only once.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private static int GetFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(12)
            {
                [new FastTokenKey("[Game.dll]EngineOnline.OnlinePlatform.SocialEvent", "Id")] = 1,
                [new FastTokenKey("[Game.dll]EngineOnline.OnlinePlatform.SocialEvent", "Name")] = 2,
                [new FastTokenKey("[Game.dll]EngineOnline.OnlinePlatform.SocialEvent", "Revision")] = 3,
                [new FastTokenKey("[Game.dll]EngineOnline.OnlinePlatform.SocialEvent", "StartDate")] = 4,
                [new FastTokenKey("[Game.dll]EngineOnline.OnlinePlatform.SocialEvent", "EndDate")] = 5,
                [new FastTokenKey("[Game.dll]EngineOnline.OnlinePlatform.SocialEvent", "ParticipationType")] = 6,
                [new FastTokenKey("[Game.dll]EngineOnline.OnlinePlatform.SocialEvent", "TournamentType")] = 7,
                [new FastTokenKey("[Game.dll]EngineOnline.OnlinePlatform.SocialEvent", "LeaderboardId")] = 8,
                [new FastTokenKey("[Game.dll]EngineOnline.OnlinePlatform.SocialEvent", "LeaderboardSort")] = 9,
                [new FastTokenKey("[Game.dll]EngineOnline.OnlinePlatform.SocialEvent", "LeaderboardMinScore")] = 10,
                [new FastTokenKey("[Game.dll]EngineOnline.OnlinePlatform.SocialEvent", "LeaderboardRewards")] = 11,
                [new FastTokenKey("[Game.dll]EngineOnline.OnlinePlatform.SocialEvent", "Fields")] = 12,
            };
            int token;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token)) return 0;
            // An unknown key gives 0. A known key returns its token with the level stored from bit
            // 24 up, so Revision at level 1 gives 3 | (1 << 24) = 16777219.
            return token | (level << 24);
        }
        #endregion

        [FastAccess]
        public class TournamentRewards : IFastAccess
        {
            /// <summary>
            /// The gifts paid out for one tier, taken from the award's gifts array.
            /// </summary>
            public List<Reward> Rewards { get; set; }

            #region IFastAccess
            /// <summary>
            /// Uses the same scheme as the outer class, with Rewards as the only token.
            /// </summary>
            void IFastAccess.SetFastValue(int token, int level, object value)
            {
                if (level != 0) throw new FastAccessException(token);
                switch (token)
                {
                    case 1: Rewards = (List<Reward>)value; break;
                    default: throw new FastAccessException(token);
                }
            }

            object IFastAccess.GetFastValue(int token, int level)
            {
                if (level != 0) throw new FastAccessException(token);
                switch (token)
                {
                    case 1: return Rewards;
                    default: throw new FastAccessException(token);
                }
            }

            private static Dictionary<FastTokenKey, int> __FastAccessMap;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            private static int GetFastToken(FastTokenKey fastTokenKey, int level)
            {
                if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(1)
                {
                    [new FastTokenKey("[Game.dll]EngineOnline.OnlinePlatform.SocialEvent/TournamentRewards", "Rewards")] = 1,
                };
                int token;
                if (!__FastAccessMap.TryGetValue(fastTokenKey, out token)) return 0;
                return token | (level << 24);
            }
            #endregion
        }

        [FastAccess]
        public class RankedRewards : TournamentRewards
        {
            /// <summary>
            /// Rank bounds read from rank_interval; the parser sorts tiers by the first element.
            /// </summary>
            public int[] RankInterval { get; set; }
            /// <summary>
            /// Taken from minimum_score, or 1 when the award does not give one.
            /// </summary>
            public int MinimumScore { get; set; }
        }

        [FastAccess]
        public class PercentileRewards : TournamentRewards
        {
            /// <summary>
            /// Read from the award's percentile entry; tiers are sorted by this value in ascending
            /// order.
            /// </summary>
            public float Percentile { get; set; }
        }
    }
}
