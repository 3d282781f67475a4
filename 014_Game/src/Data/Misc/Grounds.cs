/*
 * Gives lazy static access to the ground data: three tables each looked up by name in the game
 * database on first use and kept once found, plus per-layer parameter rows picked from the
 * parameters table.
 */
using System.Linq;

namespace Game.Data.Misc
{
    public static class Grounds
    {
        private static Game.Utils.GameDataTableDict<int, GroundParameters> _paramsTable;
        private static GroundParameters _paramsLayer0, _paramsLayer1, _paramsLayerW;
        private static Game.Utils.GameDataTableDict<int, Ground> _table;
        private static Game.Utils.GameDataTableList<GroundLayout> _layoutsTable;
        
        public static Game.Utils.GameDataTableDict<int, GroundParameters> ParamsTable 
        { 
            // A null lookup result is not kept, so the lookup repeats on the next access until the
            // table is found.
            get { return _paramsTable != null ? _paramsTable : (_paramsTable = Game.Utils.GameDatabase.FindDict<int, GroundParameters>("Grounds_Parameters_Table" )); }
        }

        public static GroundParameters ParamsLayer0 
        {
            get 
            { 
                // The first row with Layer 0, or Empty when none exists; whichever is found is
                // stored, so a fallback to Empty stays in place for the rest of the run.
                return _paramsLayer0 ?? (_paramsLayer0 = ParamsTable.FirstOrDefault(p => p.Layer == 0) ?? GroundParameters.Empty);
            }
        }

        public static GroundParameters ParamsLayer1 
        {
            get 
            { 
                return _paramsLayer1 ?? (_paramsLayer1 = ParamsTable.FirstOrDefault(p => p.Layer == 1) ?? GroundParameters.Empty);
            }
        }

        public static GroundParameters ParamsLayerW 
        {
            get 
            { 
                // Water parameters are the row with Layer 2.
                return _paramsLayerW ?? (_paramsLayerW = ParamsTable.FirstOrDefault(p => p.Layer == 2) ?? GroundParameters.Empty);
            }
        }
        
        public static Game.Utils.GameDataTableDict<int, Ground> Table 
        { 
            get { return _table != null ? _table : (_table = Game.Utils.GameDatabase.FindDict<int, Ground>("Grounds_Table" )); }
        }

        public static Game.Utils.GameDataTableList<GroundLayout> Layouts 
        {
            get { return _layoutsTable != null ? _layoutsTable : (_layoutsTable = Game.Utils.GameDatabase.FindList<GroundLayout>("Grounds_Default_Layouts")); }
        }
    }
}
