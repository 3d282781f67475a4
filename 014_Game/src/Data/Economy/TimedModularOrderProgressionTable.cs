/*
 * Order progression table typed to timed modular rows; level lookup is inherited.
 */
using Game.Data.Generic;

namespace Game.Data.Economy
{
	public class TimedModularOrderProgressionTable : OrderProgressionTable<TimedModularOrderProgression>
	{
		public TimedModularOrderProgressionTable() : base() { }
		public TimedModularOrderProgressionTable(string tableName) : base(tableName) { }
	}
}
