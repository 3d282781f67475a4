/*
 * Lazily loads and caches the market config list and the MarketHCSlots table, which is keyed by
 * slot count.
 */
using System.Linq;
using Newtonsoft.Json;
using Game.Utils;
using Game.Data.Generic.Cells;
using Game.Data.Generic;
using Ixtarex.Engine.TableLoader;

namespace Game.Data.Economy
{
	public static class Market
	{
		private static GameDataTableList<MarketConfigData> _marketConfigs;
		public static GameDataTableList<MarketConfigData> MarketConfigs
		{
			get { return _marketConfigs ?? (_marketConfigs = GameDatabase.FindList<MarketConfigData>("MarketConfig")); }
		}

		public static MarketConfigData MarketConfig
		{
			// Only the first config row is used; an empty table gives the shared Default.
			get { return MarketConfigs.FirstOrDefault() ?? MarketConfigData.Default; }
		}

		private static GameDataTableDict<int, MarketHCSlot> _marketHCSlots;
		public static GameDataTableDict<int, MarketHCSlot> MarketHCSlots
		{
			get { return _marketHCSlots ?? (_marketHCSlots = GameDatabase.FindDict<int, MarketHCSlot>("MarketHCSlots")); }
		}
	}
}
