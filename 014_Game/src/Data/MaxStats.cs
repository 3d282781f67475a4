/*
 * Provides the cached MaxStats table, one row per stat name with its maximum value, which Cars
 * uses to build its synthetic best car.
 */
using Game.Data.Generic;
using Game.Utils;
using Ixtarex.Engine.TableLoader;

namespace Game.Data
{
    public static class MaxStats
    {
        public static GameDataTableDict<string, MaxStat> Table
        {
            get { return _table ?? (_table = GameDatabase.FindDict<string, MaxStat>("MaxStats")); }
        }

        private static GameDataTableDict<string, MaxStat> _table = null;
    }

    public class MaxStat : BaseData, GenericElement<string>
    {
        public string Id
        {
            get { return Stat; }
        }

        public string Stat { get; set; } = string.Empty;
        public float MaximumStat { get; set; } = 0;
    }
}
