/*
 * Order progression table typed to atomic rows; level lookup is inherited.
 */
using Game.Data.Generic;

namespace Game.Data.Economy
{
	public class AtomicOrderProgressionTable : OrderProgressionTable<AtomicOrderProgression>
	{
		public AtomicOrderProgressionTable() : base() { }
		public AtomicOrderProgressionTable(string tableName) : base(tableName) { }
	}
}
