/*
 * Lazily loads and caches the random reward category table, keyed by the Id RandomRewardCategory
 * computes, and the master loot table list.
 */
using Game.Components.Scene;
using Game.Data.Generic.Extensions;
using Game.Data.Cells;
using Game.Data.Generic.Cells;
using Ixtarex.Engine.TableLoader;
using Game.Utils;

namespace Game.Data.Economy
{
	public static class RandomRewards
	{
		private static GameDataTableDict<int, RandomRewardCategory> _categories;
		/// <summary>
		/// Game database table api
		/// </summary>
		public static GameDataTableDict<int, RandomRewardCategory> Categories
		{
			// The lookup is retried on each read while it returns null.
			get { return _categories ?? (_categories = GameDatabase.FindDict<int, RandomRewardCategory>("RandomReward_Categories")); }
		}

		private static GameDataTableList<MasterLootTableEntry> _masterLootTable;
		/// <summary>
		/// Master loot table
		/// </summary>
		public static GameDataTableList<MasterLootTableEntry> MasterLootTable
		{
			get { return _masterLootTable ?? (_masterLootTable = GameDatabase.FindList<MasterLootTableEntry>("RandomReward_MasterLootTable")); }
		}
	}
}
