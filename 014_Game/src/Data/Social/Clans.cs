/*
 * Loads the clan parameter and rank tables from GameDatabase on first access and caches them;
 * Params takes the first parameter row or ClanParameters.Default.
 */
using System.Linq;
using Game.Data.Generic;
using Game.Data.Generic.Cells;
using Game.Utils;

namespace Game.Data.Social
{
    public static class Clans
    {
        #region Databases

        private static GameDataTableList<ClanParameters> _paramsTable;
        public static GameDataTableList<ClanParameters> ParamsTable
        {
            // A null lookup result is not cached, so the lookup runs again on the next access.
            get { return _paramsTable ?? (_paramsTable = GameDatabase.FindList<ClanParameters>("Clans_Parameters_Table")); }
        }

        private static GameDataTableList<ClanRank> _ranksTable;
        public static GameDataTableList<ClanRank> Ranks
        {
            get { return _ranksTable ?? (_ranksTable = GameDatabase.FindList<ClanRank>("Clans_Ranks_Table")); }
        }

        #endregion

        #region Params

        public static ClanParameters Params { get { return ParamsTable?.FirstOrDefault() ?? ClanParameters.Default; } }

        #endregion
    }
}
