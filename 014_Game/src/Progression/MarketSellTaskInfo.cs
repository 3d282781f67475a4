/*
 * Sums the prices of sold offers as they are collected from the market.
 */
using System;

using Newtonsoft.Json.Linq;

using Game.Utils;

using Game.Components.Market;
using Game.Components.PlayerProfile;


namespace Game.Progression
{
	[Serializable]
	public class MarketSellTaskInfo : MarketTaskInfo
	{
		public override string Message
		{
			get { return this.GetLabelID("task.todo_market_sell").LocString(TotalAmount); }
		}

		//------------------------------------------

		protected override void OnSell(JObject offer)
		{
			base.OnSell(offer);
			// Each collected sale adds its price to the counter.
			this.Increment(offer[SharedProfileSection.PriceKey].Value<int>());
		}
	}
}
