/*
 * Pairs a building reference with a random token table, and adds a list of these pairs that finds
 * the table for a given building and draws one random entry from it.
 */
using System;
using System.Linq;
using Game.Data.Cells;
using Game.Data.Extensions;
using Game.Data.Generic;
using Game.Utils;

namespace Game.Data.MiniGameEvents.Common
{
    public class TycoonLoot : BaseData
    {
        public BuildingCell BuildingID { get; set; } = null;
        public Building Building => BuildingID?.Data;
        public RandomTokenTable LootTable { get; set; } = new RandomTokenTable();

        public TycoonLoot() { }
    }

    public class TycoonLootTable : DataList<TycoonLoot>
    {
        public TycoonLootTable() : base() { }
        public TycoonLootTable(string tableName) : base(tableName) { }

        public RandomTokenTable GetTokenTable(Building building)
        {
            // Uses the first entry whose resolved Building equals the argument; if nothing
            // matches, or the match has a null LootTable, it returns RandomTokenTable.Empty, so
            // PickTokenEntry never gets null from here.
            return this.Where(tl => tl.Building == building).FirstOrDefault()?.LootTable ?? RandomTokenTable.Empty;
        }

        public RandomTokenTableEntry PickTokenEntry(Building building, Random rng)
        {
            return GetTokenTable(building).SelectRandom(rng: rng);
        }
    }
}
