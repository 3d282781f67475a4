/*
 * Order progression table typed to modular rows; level lookup is inherited.
 */
using Game.Data.Generic;

namespace Game.Data.Economy
{
	public class ModularOrderProgressionTable : OrderProgressionTable<ModularOrderProgression>
	{
		public ModularOrderProgressionTable() : base() { }
		public ModularOrderProgressionTable(string tableName) : base(tableName) { }
	}
}
