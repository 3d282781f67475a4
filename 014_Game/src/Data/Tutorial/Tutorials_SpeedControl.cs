/*
 * Lazily looks up the speed-control tutorial save-point table from GameDatabase by name and caches
 * it; a null result is looked up again on the next access.
 */
using Game.Utils;

namespace Game.Data.Tutorial
{
    public static class Tutorials_SpeedControl
    {
        private static GameDataTableDict<string, Game.Data.Tutorial.Tutorial> _table;
        public static GameDataTableDict<string, Game.Data.Tutorial.Tutorial> Table
        {
            get
            {
                return _table ?? (_table = GameDatabase.FindDict<string, Game.Data.Tutorial.Tutorial>("Tutorial_SpeedControl_SavePoints"));
            }
        }
    }
}
