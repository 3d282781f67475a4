/*
 * Picks a random token entry whose chance grows with how many of that token the player owns.
 * Tables are cached per name via GetTokenTable. Selection computes a weight for each entry whose
 * token unlock level is at or below the given level. It drops entries weighing zero or less, then
 * draws by weight. Without an inventory, every entry gets its WeightIfZero bonus.
 */
using System;
using System.Collections.Generic;
using Game.Components.PlayerProfile;
using Ixtarex.Logs;
using Ixtarex.Engine;
using Game.Components.Gameplay;
using Game.Data;


namespace Game.Data
{
    public class RandomTokenTableEntry : DataTokenTableEntry
    {
        public int Weight { get; set; }
        public int WeightIfZero { get; set; }
    }

    public class RandomTokenTable : DataTokenTable<RandomTokenTableEntry>
    {
        public static readonly RandomTokenTable Empty = new RandomTokenTable();

        private static Dictionary<string, RandomTokenTable> _tokenTables = new Dictionary<string, RandomTokenTable>();

        /// <summary>
        /// Returns null for a null name; otherwise returns one shared instance per name, created on
        /// first request.
        /// </summary>
        public static RandomTokenTable GetTokenTable(string tableName)
        {
            RandomTokenTable t = null;
            if (tableName != null && !_tokenTables.TryGetValue(tableName, out t))
            {
                t = new RandomTokenTable(tableName);
                _tokenTables.Add(tableName, t);
            }
            return t;
        }


        public RandomTokenTable()
            : base()
        {

        }

        private RandomTokenTable(string tableName)
            : base(tableName)
        {

        }

        /// <summary>
        /// Base weight plus the owned count, or plus WeightIfZero when none are owned; e.g. Weight
        /// 5 with 3 owned gives 8, and with none owned and WeightIfZero 10 gives 15.
        /// </summary>
        private int _CalcWeight(InventoryComponent inventory, RandomTokenTableEntry entry)
        {
            int weight = entry.Weight;
            int owned = inventory?.GetToken(entry.Token) ?? 0;
            if (owned > 0)
            {
                weight += owned;
            }
            else
            {
                weight += entry.WeightIfZero;
            }
            return weight;
        }

        /// <summary>
        /// Entries whose weight is zero or less are left out, so they neither count toward
        /// totalWeight nor can be drawn.
        /// </summary>
        private Dictionary<RandomTokenTableEntry, int> _CreateWeightedEntries(InventoryComponent inventory, int level, out int totalWeight)
        {
            var entries = new Dictionary<RandomTokenTableEntry, int>();
            totalWeight = 0;
            for (int i = 0, e = Count; i < e; ++i)
            {
                var entry = this[i];
                // The default level of int.MaxValue lets every token pass this check.
                if (entry.Token.UnlockLevel <= level)
                {
                    var entryWeight = _CalcWeight(inventory, entry);
                    if (entryWeight > 0)
                    {
                        entries.Add(entry, entryWeight);
                        totalWeight += entryWeight;
                    }
                }
            }
            return entries;
        }

        public RandomTokenTableEntry SelectRandom(InventoryComponent inventory = null, int level = int.MaxValue, Random rng = null)
        {
            int totalWeight;
            var entries = _CreateWeightedEntries(inventory, level, out totalWeight);
            if (totalWeight > 0)
            {
                rng = rng ?? new Random();
                // Draws in [0, totalWeight) and subtracts weights until the sum turns negative,
                // following the dictionary's enumeration order; e.g. weights 8 and 15 with a draw
                // of 10: 10-8=2, then 2-15 is below 0, so the second entry is returned.
                var weightSum = rng.Next(0, totalWeight);
                foreach (var kvp in entries)
                {
                    var entry = kvp.Key;
                    var weight = kvp.Value;
                    weightSum -= weight;
                    if (weightSum < 0)
                    {
                        return entry;
                    }
                }
            }
            // Null when no entry has a positive weight.
            return null;
        }
    }
}
