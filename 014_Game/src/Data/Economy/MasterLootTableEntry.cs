/*
 * Row of the master loot table, holding only a name.
 */
using Game.Data.Generic;

namespace Game.Data.Economy
{
	public class MasterLootTableEntry : BaseData
	{
		public string Name { get; set; }
	}
}
