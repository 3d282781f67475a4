/*
 * Clan settings record: creation cost as a token cell plus an amount, search and member limits,
 * and token request delays kept as seconds. Default supplies these values when no parameter row is
 * loaded.
 */
using Game.Data.Cells;
using Game.Data.Generic;
using Game.Data.Generic.Cells;

namespace Game.Data.Social
{
    public class ClanParameters : BaseData
    {
        #region Parameters: cost

        public TokenCell CreationCostTokenID { get; set; }
        /// <summary>
        /// Null when no token id is set.
        /// </summary>
        public Token CreationCostToken { get { return CreationCostTokenID?.Data; } }
        public int CreationCostAmount { get; set; }

        #endregion

        public int SearchLimit { get; set; } = 100;
        public int NumMembers { get; set; } = 20;

        public TimeCell TokenRequestDelay { get; set; } = new TimeCell(System.TimeSpan.FromHours(1), TimeCell.ESpanType.Seconds);
        public TimeCell TokenRequestCleanUpDelay { get; set; } = new TimeCell(System.TimeSpan.FromDays(5), TimeCell.ESpanType.Seconds);

        public static readonly ClanParameters Default = new ClanParameters();
    }
}
