/*
 * Exposes the character table, a cached list of its enabled characters, and label-to-ID
 * dictionaries for selection lists. Each selection dictionary is rebuilt from the table on every
 * read, while the enabled list is built once on first use and kept.
 */
using System.Collections.Generic;
using System.Linq;

using Game.Data.Cells;
using Game.Utils;

namespace Game.Data
{
    public static class Characters
    {
        static GameDataTableDict<string, Character> _table;

        static List<Character> _enabledList;
        public static IList<Character> EnabledList
        {
            get
            {
                // Filled on first access and never refreshed, so enabling or disabling a character
                // afterwards does not change this list.
                if (_enabledList is null)
                {
                    _enabledList = Table.Where(c => c.IsEnabled).ToList();
                }

                return _enabledList;
            }
        }

        public static Dictionary<string, string> Choices
        {
            // Keys take the form "Index.Name", so Index 3 with Name "Ann" gives "3.Ann". Two
            // characters with the same label make ToDictionary throw.
            get { return Table.ToDictionary(c => $"{c.Index}.{c.Name}", c => c.ID); }
        }

        public static Dictionary<string, string> ChoicesWithEmpty
        {
            get
            {
                var empty = new Dictionary<string, string>()
                {
                    { string.Empty, string.Empty }
                };

                // The empty entry comes first and can never collide with a table key, because
                // every table key contains a dot.
                return empty.Concat(Choices).ToDictionary(p => p.Key, p => p.Value);
            }
        }

        /// <summary>
        /// Set once, when the class is first initialized, from the database table named
        /// "Characters".
        /// </summary>
        public static GameDataTableDict<string, Character> Table =
            _table ?? (_table = GameDatabase.FindDict<string, Character>("Characters"));
    }
}
