/*
 * Sums the prices of successful purchases made at an NPC market. It stays active in both local and
 * visited scenes.
 */
using System;

using Newtonsoft.Json.Linq;

using Game.Utils;

using Game.Components.Market;
using Game.Components.PlayerProfile;


namespace Game.Progression
{
	[Serializable]
	public class MarketBuyNPCTaskInfo : MarketTaskInfo
	{
		public override string Message
		{
			get { return this.GetLabelID("task.todo_market_buy_npc").LocString(TotalAmount); }
		}

		//------------------------------------------

		public override EActivationType ActivationType { get { return EActivationType.Always; } }

		//------------------------------------------

		protected override void OnBuy(bool npcMarket, JObject offer)
		{
			// npcMarket is the market's VisitAI flag; other purchases are ignored.
			if (npcMarket)
			{
				base.OnBuy(npcMarket, offer);
				// Progress grows by the offer's price, not by one per purchase.
				this.Increment(offer[SharedProfileSection.PriceKey].Value<int>());
			}
		}
	}
}
