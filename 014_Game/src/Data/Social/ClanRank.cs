/*
 * Clan rank with permission flags and a numeric level where lower means more senior: 0 is the
 * leader and int.MaxValue the lowest. Promotion and demotion step one level and take the first
 * rank in Clans.Ranks at or beyond that level, falling back to the last rank or to DEFAULT.
 */
using Game.Data.Generic;
using Game.Utils;

using System.Linq;

namespace Game.Data.Social
{
    public class ClanRank : BaseData
    {
        private const int LEADER_LEVEL = 0;
        private const int MINION_LEVEL = int.MaxValue;

        #region Permissions

        public bool EditInfo { get; set; }
        public bool PromoteMember { get; set; }
        public bool DemoteMember { get; set; }
        public bool InvitePlayer { get; set; }
        public bool KickPlayer { get; set; }
        public bool AcceptPlayer { get; set; }
        public bool DeclinePlayer { get; set; }

        #endregion

        public string RankNameID { get; set; }
        public string RankName { get { return RankNameID?.LocString(false) ?? $"Rank #{ Level }"; } }

        private int? _level;
        /// <summary>
        /// Falls back to Index when no explicit level was set.
        /// </summary>
        public int Level { get { return _level ?? Index; } }

        #region Special ranks

        public bool IsLeader { get { return Level == LEADER.Level; } }

        #endregion

        #region Constructors

        public ClanRank() { }

        /// <summary>
        /// The built-in ranks grant every permission at the leader level and none at any other
        /// level.
        /// </summary>
        private ClanRank(int level)
        {
            _level = level;

            EditInfo =
            PromoteMember =
            DemoteMember =
            InvitePlayer =
            KickPlayer =
            AcceptPlayer =
            DeclinePlayer = level == LEADER_LEVEL;
        }

        #endregion

        #region Utilities
        
        public static ClanRank GetRankByLevel(int level)
        {
            // With ranks ordered at levels 0, 1 and 5, asking for 3 returns the level-5 rank, and
            // asking for 9 also falls back to that last rank; a missing or empty table yields
            // DEFAULT.
            return Clans.Ranks?.FirstOrDefault(r => r.Level >= level) ??
                   (Clans.Ranks?.Any() == true ? Clans.Ranks?.Last() : DEFAULT);
        }

        public ClanRank GetPromotedRank()
        {
            if (Level == -1)
                return this;

            return GetRankByLevel(Level - 1);
        }

        public ClanRank GetDemotedRank()
        {
            // The lowest rank cannot be demoted further, and a level of -1 is returned unchanged
            // in both directions.
            if (Level == -1 || Level == MINION_LEVEL)
                return this;

            return GetRankByLevel(Level + 1);
        }

        public bool NeedOwnership { get { return EditInfo || PromoteMember || DemoteMember || InvitePlayer || KickPlayer || AcceptPlayer || DeclinePlayer; } }
        #endregion

        public static readonly ClanRank DEFAULT = new ClanRank(MINION_LEVEL);
        public static readonly ClanRank LEADER = new ClanRank(LEADER_LEVEL);
    }
}
