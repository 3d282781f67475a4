/*
 * Order progression for modular orders, adding entry-count bounds (3 to 5 by default) and a token
 * count.
 */
using Game.Data.Cells;
using Game.Data.Generic;
using Game.Utils.Extensions;

namespace Game.Data.Economy
{
	public class ModularOrderProgression : OrderProgression
	{
		public int MinNumEntries { get; set; } = 3;
		public int MaxNumEntries { get; set; } = 5;
		public int MaxNumTokens { get; set; }
	}
}
