/*
 * Loads trophy conditions from the "TrophyCondition" dictionary on first access. Each condition
 * holds bronze, silver and gold threshold values, with a string id for each tier.
 */
using Game.Data.Generic;
using Ixtarex.Engine.TableLoader;
using Game.Components.PlayerProfile;
using Game.Utils;

namespace Game.Data
{
	public static class TrophyConditions
	{
        public static GameDataTableDict<string, TrophyCondition> Table
        {
            get
            {
                return _table ?? (_table = GameDatabase.FindDict<string, TrophyCondition>("TrophyCondition"));
            }
        }
        /// <summary>
        /// Stays null until Table is first read; a null lookup result is not stored, so the lookup
        /// repeats on the next read.
        /// </summary>
        private static GameDataTableDict<string, TrophyCondition> _table = null;
    }

    public class TrophyCondition : BaseData, GenericElement<string>
    {
        public string Id { get; set; } = string.Empty;
        public float Bronze { get; set; }
        public string BronzeStringID { get; set; } = string.Empty;
        public float Silver { get; set; }
        public string SilverStringID { get; set; } = string.Empty;
        public float Gold { get; set; }
        public string GoldStringID { get; set; } = string.Empty;
    }
}
