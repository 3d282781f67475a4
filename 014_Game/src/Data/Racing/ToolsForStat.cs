/*
 * Maps each car stat type to the token that serves as its upgrade tool, through a table keyed by
 * stat and fetched once from the game database.
 */
using Game.Data.Cells;
using Game.Data.Generic;
using Game.Utils;
using Ixtarex.Engine.TableLoader;

namespace Game.Data.Racing
{
    public static class ToolsForStat
    {
        static GameDataTableDict<CarStatType, ToolForStat> _table = null;

        public static GameDataTableDict<CarStatType, ToolForStat> Table => _table ?? (_table = GameDatabase.FindDict<CarStatType, ToolForStat>(nameof(ToolForStat)));
    }

    public class ToolForStat : BaseData, GenericElement<CarStatType>
    {
        /// <summary>
        /// Keyed by the stat, so the dictionary holds one tool entry per stat type.
        /// </summary>
        public CarStatType Id => Stat;
        public TokenCell TokenID { get; set; }

        public CarStatType Stat { get; set; }
    }
}
