/*
 * Binds the "RacingGlobalVariables" table and its row type, keyed by RacingGlobalVariablesID.
 * PRMinus falls back to 1000f and QtyFailsToTriggerTuto to 0 when a row does not set them.
 */
using Ixtarex.Engine.TableLoader;

using Game.Data.Generic;
using Game.Utils;

namespace Game.Data.Cars
{
    public static class RacingGlobalVariables
    {
        private static GameDataTableDict<string, RacingGlobalVariable> _table = null;
        public static GameDataTableDict<string, RacingGlobalVariable> Table { get { return (_table == null ? (_table = GameDatabase.FindDict<string, RacingGlobalVariable>("RacingGlobalVariables")) : _table); } }
    }

    public class RacingGlobalVariable : BaseData, GenericElement<string>
    {
        /// <summary>
        /// The key mirrors RacingGlobalVariablesID.
        /// </summary>
        public string Id { get { return RacingGlobalVariablesID; } }
        public string RacingGlobalVariablesID { get; set; } = string.Empty;
        public float PRMinus { get; set; } = 1000f;
        public int QtyFailsToTriggerTuto { get; set; }
    }
}
