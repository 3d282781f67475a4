/*
 * Finds the Tutorial_Events dictionary on the first read of Table and keeps it in _table
 * afterwards.
 */
namespace Game.Data.Tutorial
{
    public static class Events
    {
        private static Utils.GameDataTableDict<string, Event> _table;

        public static Utils.GameDataTableDict<string, Event> Table =>
            _table ?? (_table = Utils.GameDatabase.FindDict<string, Event>("Tutorial_Events"));   
    }
}
