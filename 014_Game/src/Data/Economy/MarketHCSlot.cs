/*
 * Slot price row keyed by NumSlots, so each slot count maps to one Price, which defaults to 1.
 */
using Game.Data.Generic;
using Ixtarex.Engine.TableLoader;

namespace Game.Data.Economy
{
	public class MarketHCSlot : BaseData, GenericElement<int>
	{
		public int Id { get { return NumSlots; } }
		public int NumSlots { get; set; }
		public int Price { get; set; } = 1;

		public static readonly MarketHCSlot Default = new MarketHCSlot();
	}
}
