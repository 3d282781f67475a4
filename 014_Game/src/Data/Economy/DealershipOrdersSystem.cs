/*
 * Extends the atomic order progression with dealership-specific data: a refresh cost table, a star
 * reward token, business-day and close times in seconds, and star cap settings. A matching table
 * type wraps the rows.
 */
using Game.Data.Cells;
using Game.Data.Generic;
using Game.Data.Generic.Cells;
using Game.Utils;
using Ixtarex.Engine.TableLoader;

namespace Game.Data.Economy
{
    public class DealershipOrderProgression : AtomicOrderProgression
    {
        public TokenTable RefreshCostTable { get; set; }
        public TokenCell StarRewardTokenID { get; set; }
        public Token StarRewardToken { get { return StarRewardTokenID == null ? null : StarRewardTokenID.Data; } }

        public TimeCell BusinessDayTime { get; set; } = new TimeCell(TimeCell.ESpanType.Seconds);
        public TimeCell CloseTime { get; set; } = new TimeCell(TimeCell.ESpanType.Seconds);

        /// <summary>
        /// The defaults are 5 for InitialMaxStar, 15 for FinalMaxStar and 1 for MaxStarIncrement.
        /// </summary>
        public int InitialMaxStar { get; set; } = 5;
        public int FinalMaxStar { get; set; } = 15;
        public int MaxStarIncrement { get; set; } = 1;
    }

    public class DealershipOrderProgressionTable : OrderProgressionTable<DealershipOrderProgression>
    {
        public DealershipOrderProgressionTable() { }
        public DealershipOrderProgressionTable(string tableName) : base(tableName) { }
    }
}
