/*
 * Lazily fetches the "Recipes" dictionary from GameDatabase and offers selection maps keyed and
 * valued by recipe id.
 */
using Game.Utils;
using System.Collections.Generic;
using System.Linq;

namespace Game.Data
{
    public static class Recipes
    {
        private static GameDataTableDict<string, Recipe> _table;

        public static GameDataTableDict<string, Recipe> Table => _table ?? (_table = GameDatabase.FindDict<string, Recipe>("Recipes"));
        public static Dictionary<string, string> Choices => Table.ToDictionary(r => r.Id, r => r.Id);
        /// <summary>
        /// Prepends an empty entry. A recipe whose Id is empty would clash with it and make
        /// ToDictionary throw.
        /// </summary>
        public static Dictionary<string, string> ChoicesWithEmpty =>
            new Dictionary<string, string>() { { string.Empty, string.Empty } }.Concat(Choices).ToDictionary(p => p.Key, p => p.Value);
    }
}
