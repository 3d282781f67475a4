/*
 * Orders clan members by a rank enum and then by name. Ranks are stored as strings and parsed into
 * the enum type given to the constructor; an empty rank counts as the enum's largest numeric
 * value. Without a rank type every pair compares equal.
 */
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using static EngineOnline.OnlinePlatform.Clan;

namespace EngineOnline.OnlinePlatform
{
    public class SortMembersByClanRank : IComparer<ClanMember>
    {
        int DefaultValue;

        //currently just uses Clan.Rank, cannot easily sort by custom prop in Atlas
        private Type clanRankType = null;

        public SortMembersByClanRank(Type clanRankType)
        {
            if (clanRankType != null)
            {
                if (!MoreReflection.IsEnum(clanRankType))
                    throw new ArgumentException("clanRankType:" + clanRankType.Name + " is not an Enum");

                this.clanRankType = clanRankType;

                List<int> ranks = Enum.GetValues(clanRankType).Cast<int>().ToList();
                // Equals ranks.Max(); the Cast to int requires an int-backed enum, and an enum
                // with no values makes Max throw.
                DefaultValue = ranks[ranks.IndexOf(ranks.Max())];
            }
        }

        public int Compare(ClanMember x, ClanMember y)
        {
            if (clanRankType != null)
            {
                // An empty rank becomes the largest value as a numeric string; with values 0, 1
                // and 2, it parses to the member named 2 and sorts after all others.
                string strX = string.IsNullOrEmpty(x.Rank) ? DefaultValue.ToString() : x.Rank;
                string strY = string.IsNullOrEmpty(y.Rank) ? DefaultValue.ToString() : y.Rank;

                Enum rankX = (Enum)Enum.Parse(clanRankType, strX);
                Enum rankY = (Enum)Enum.Parse(clanRankType, strY);

                int rankResult = rankX.CompareTo(rankY);

                // Members of equal rank are ordered by a culture-sensitive name comparison.
                rankResult = rankResult == 0 ? x.Name.CompareTo(y.Name) : rankResult;

                return rankResult;
            }

            // Without a rank type every pair is treated as equal, so sorting leaves relative order
            // to the sort algorithm.
            return 0;
        }
    }
}
