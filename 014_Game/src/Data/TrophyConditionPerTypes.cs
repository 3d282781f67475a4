/*
 * Loads per-race-type trophy condition rows from the "TrophyConditionPerType" dictionary on first
 * access. Each row names its default condition by id. defaultCondition resolves that id against
 * the TrophyConditions table.
 */
using static Game.Components.Gameplay.MiniGames.racing.RacingProgression;
using Game.Data.Generic;
using Game.Utils;
using Ixtarex.Engine.TableLoader;
using System.Linq;

namespace Game.Data
{
    public static class TrophyConditionPerTypes
    {
        public static GameDataTableDict<string, TrophyConditionPerType> Table
        {
            get
            {
                return _table ?? (_table = GameDatabase.FindDict<string, TrophyConditionPerType>("TrophyConditionPerType"));
            }
        }
        /// <summary>
        /// Stays null until Table is first read; a null lookup result is not stored, so the lookup
        /// repeats.
        /// </summary>
        private static GameDataTableDict<string, TrophyConditionPerType> _table = null;
    }

    public class TrophyConditionPerType : BaseData, GenericElement<string>
    {
        public string Id { get; set; } = string.Empty;
        public string Default { get; set; } = string.Empty;
        public RacingMode RaceType { get; set; }
        public TrophyCondition defaultCondition
        {
            get
            {
                // Scans the whole condition table on every read and returns the first match, or
                // null when no condition has the Default id.
                return TrophyConditions.Table.Where(tc => tc.Id == Default).FirstOrDefault();
            }
        }
        public string TypeName { get; set; }

        public string TypeDescription { get; set; }

    }
}
