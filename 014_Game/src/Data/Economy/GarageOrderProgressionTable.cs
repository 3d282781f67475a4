/*
 * Order progression table typed to garage rows; level lookup is inherited.
 */
using Game.Data.Generic;

namespace Game.Data.Economy
{
	public class GarageOrderProgressionTable : OrderProgressionTable<GarageOrderProgression>
	{
		public GarageOrderProgressionTable() : base() { }
		public GarageOrderProgressionTable(string tableName) : base(tableName) { }
	}
}
