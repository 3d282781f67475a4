/*
 * Holds weighted token entries limited to a level range and picks one at random for a given world
 * and level. Tables are cached per name through GetTokenTable. Selection first filters the entries
 * by weight, level range, token presence, unlock state and active data scope. It then draws by
 * weight, or uniformly when every entry that passed the filter weighs zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game.Data;
using Ixtarex.Engine;

namespace Game.Data
{
    public class ConversionTokenTableEntry : DataTokenTableEntry
    {
        public int Weight { get; set; }
        public int MinLevel { get; set; }
        public int MaxLevel
        {
            get { return _maxLevel; }
            // A negative value means no upper bound: it is stored as int.MaxValue, so the level
            // check against it never fails.
            set { _maxLevel = (value >= 0) ? value : int.MaxValue; }
        }

        private int _maxLevel = int.MaxValue;
    }

    public class ConversionTokenTable : DataTokenTable<ConversionTokenTableEntry>
    {
        public static readonly ConversionTokenTable Empty = new ConversionTokenTable();

        private static Dictionary<string, ConversionTokenTable> _tokenTables = new Dictionary<string, ConversionTokenTable>();

        /// <summary>
        /// A null name returns null without touching the cache; otherwise the first call for a name
        /// creates the table and later calls return that same instance.
        /// </summary>
        public static ConversionTokenTable GetTokenTable(string tableName)
        {
            ConversionTokenTable t = null;
            if (tableName != null && !_tokenTables.TryGetValue(tableName, out t))
            {
                t = new ConversionTokenTable(tableName);
                _tokenTables.Add(tableName, t);
            }
            return t;
        }

        public ConversionTokenTable()
            : base()
        {

        }

        private ConversionTokenTable(string tableName)
            : base(tableName)
        {

        }

        /// <summary>
        /// Skips entries with negative weight, a level outside MinLevel..MaxLevel inclusive, no
        /// token, a locked token or an inactive data scope; zero-weight entries are kept but add
        /// nothing to totalWeight.
        /// </summary>
        private IList<ConversionTokenTableEntry> _GetFilteredEntries(World w, int level, out int totalWeight)
        {
            List<ConversionTokenTableEntry> filteredEntries = new List<ConversionTokenTableEntry>();
            totalWeight = 0;
            for (int i = 0, e = Count; i < e; i++)
            {
                var entry = this[i];
                var entryWeight = entry.Weight;
                if (entryWeight < 0)
                    continue;
                if (level < entry.MinLevel || level > entry.MaxLevel)
                    continue;
                if (entry.Token == null)
                    continue;
                if (!entry.Token.IsUnlocked(w))
                    continue;
                if (!entry.Token.IsDataScopeActive)
                    continue;
                totalWeight += entryWeight;
                filteredEntries.Add(entry);
            }
            return filteredEntries;
        }

        public ConversionTokenTableEntry SelectRandom(World w, int level, Random rng = null)
        {
            int totalWeight;
            var entries = _GetFilteredEntries(w, level, out totalWeight);
            rng = rng ?? new Random();
            if (totalWeight > 0)
            {
                // Draws in [0, totalWeight) and walks the entries, subtracting each weight; e.g.
                // weights 2 and 3 with a draw of 3: 3 is not below 2 and becomes 1, which is below
                // 3, so the second entry is returned.
                int weightSum = rng.Next(totalWeight);
                for (int i = 0, e = entries.Count; i < e; i++)
                {
                    var entry = entries[i];
                    if (weightSum < entry.Weight)
                    {
                        return entry;
                    }
                    weightSum -= entry.Weight;
                }
            }
            else if (entries.Count > 0)
            {
                // Reached only when every kept entry weighs zero, so each has an equal chance.
                var idx = rng.Next(entries.Count);
                return entries[idx];
            }
            // Null when no entry passes the filter.
            return null;
        }
    }
}
