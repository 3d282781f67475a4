/*
 * Lazily fetches the "Tools" dictionary from GameDatabase and offers selection maps keyed and
 * valued by tool id.
 */
using Game.Utils;
using System.Collections.Generic;
using System.Linq;

namespace Game.Data
{
    public static class Tools
    {
        private static GameDataTableDict<string, Tool> _table;

        public static GameDataTableDict<string, Tool> Table => _table ?? (_table = GameDatabase.FindDict<string, Tool>("Tools"));
        public static Dictionary<string, string> Choices => Table.ToDictionary(r => r.Id, r => r.Id);
        /// <summary>
        /// The leading empty entry lets a selection be left blank; a tool with an empty Id would
        /// clash with it.
        /// </summary>
        public static Dictionary<string, string> ChoicesWithEmpty =>
            new Dictionary<string, string>() { { string.Empty, string.Empty } }.Concat(Choices).ToDictionary(p => p.Key, p => p.Value);
    }
}
