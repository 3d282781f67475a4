/*
 * Looks up the Tutorial_Achievements dictionary on the first read of Table and caches it in _table
 * for every later read.
 */
namespace Game.Data.Tutorial
{
    public static class Achievements
    {
        private static Utils.GameDataTableDict<string, Achievement> _table;

        public static Utils.GameDataTableDict<string, Achievement> Table =>
            _table ?? (_table = Utils.GameDatabase.FindDict<string, Achievement>("Tutorial_Achievements"));
        
    }
}
