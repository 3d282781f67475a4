/*
 * Sums the prices of successful market purchases of any kind. It is active in both local and
 * visited scenes.
 */
using System;

using Newtonsoft.Json.Linq;

using Game.Utils;

using Game.Components.PlayerProfile;


namespace Game.Progression
{
	[Serializable]
	public class MarketBuyTaskInfo : MarketTaskInfo
	{
		public override string Message
		{
			get { return this.GetLabelID("task.todo_market_buy").LocString(TotalAmount); }
		}

		//------------------------------------------

		public override EActivationType ActivationType { get { return EActivationType.Always; } }

		//------------------------------------------

		protected override void OnBuy(bool npcMarket, JObject offer)
		{
			base.OnBuy(npcMarket, offer);
			// Adds the offer's price, so the target amount is a total of spent value.
			this.Increment(offer[SharedProfileSection.PriceKey].Value<int>());
		}
	}
}
