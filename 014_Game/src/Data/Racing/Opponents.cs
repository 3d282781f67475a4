/*
 * Lazily loads the "Opponents" table as a string-keyed dictionary and caches it after the first
 * non-null result.
 */
using Game.Data.Generic;
using Game.Utils;

namespace Game.Data.Racing
{
    static public class Opponents
    {
        static GameDataTableDict<string, Opponent> _table;
        static public GameDataTableDict<string, Opponent> Table
        {
            get { return _table == null ? _table = GameDatabase.FindDict<string, Opponent>("Opponents") : _table; }
        }
    }
}
