/*
 * Lazily merges four token tables into one lookup on first use, and derives filtered views and
 * selection maps from it. GetTokensForLevel draws from production-scope tokens only.
 */
using Game.Components;
using Game.Components.Cheats;
using Game.Data.Generic;
using Game.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Data
{
    public static class Tokens
    {
        private static GameDataTableMergedDict<string, Token> _table;

        public static GameDataTableMergedDict<string, Token> Table => _table
            ?? (_table = new GameDataTableMergedDict<string, Token>(new[] {
                "Tokens",
                "Tokens_CarUnlock",
                "Tokens_Meta",
                "Tokens_Buildings"
            }));

        /// <summary>
        /// ActiveTokens filters on the data-scope flag, while ProdTokens filters on the
        /// production-scope flag.
        /// </summary>
        public static IEnumerable<Token> ActiveTokens => Table.Where(t => t.IsDataScopeActive);
        public static IEnumerable<Token> ProdTokens => Table.Where(t => t.IsProductionScope);

        public static Dictionary<string, string> Choices => Table.ToDictionary(t => $"{t.TableIndex}.{t.Name}", t => t.Id);
        public static Dictionary<string, string> ChoicesWithEmpty =>
            new Dictionary<string, string>() { { string.Empty, string.Empty } }.Concat(Choices).ToDictionary(p => p.Key, p => p.Value);

        /// <summary>
        /// Keeps tokens whose UnlockLevel does not exceed level, plus the custom filter when one is
        /// given. Example: at level 5, a token unlocking at 5 is included and one unlocking at 6 is
        /// not.
        /// </summary>
        public static IEnumerable<Token> GetTokensForLevel(int level, Func<Token, bool> customFilter = null) =>
            customFilter == null ? ProdTokens.Where(t => t.UnlockLevel <= level) :
            ProdTokens.Where(t => t.UnlockLevel <= level && customFilter(t));
    }
}
