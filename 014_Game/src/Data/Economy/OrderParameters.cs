/*
 * Order board settings: the skip cost table and the Atm reward multiplier range, with an Empty
 * fallback.
 */
using Game.Data.Generic;

namespace Game.Data.Economy
{
	public class OrderParameters : BaseData
	{
		public SkipCostTokenTable SkipCost { get; set; } = new SkipCostTokenTable();

		public float AtmRewardMinMultiplier { get; set; } = 0.5f;
		public float AtmRewardMaxMultiplier { get; set; } = 2f;

		public static readonly OrderParameters Empty = new OrderParameters();
	}
}
