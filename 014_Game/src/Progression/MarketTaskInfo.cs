/*
 * Shared base for market tasks. It listens to three static MarketComponent events (buy completed,
 * sell collected, advertise) while active and turns them into the OnBuy, OnSell and OnAdvertise
 * hooks. Each handler ignores events whose sender is not a MarketComponent or that arrive when the
 * owner has no context. Purchases count only when the buy succeeded, the slot index is within the
 * market's slot count, and the task is not yet complete. ParamID names the building that serves as
 * the hint, falling back to the base hint when no such building is on the map.
 */
using System;
using System.Linq;

using Newtonsoft.Json.Linq;

using Game.Utils;

using Game.Components.PlayerProfile;
using Game.Components.Market;
using Game.Components.Gameplay.Buildings.Generic;

namespace Game.Progression
{
	[Serializable]
	public abstract class MarketTaskInfo : CounterTaskInfo
	{
		/// <summary>
		/// Read from the owner's context on each access, so it throws if Owner is null.
		/// </summary>
		public MarketComponent Market		=> Owner.Context.MarketCmp;

		public string BuildingID			=> Data.ParamID;
		/// <summary>
		/// Searches the map's buildings on every access, giving the first with a matching id or
		/// null.
		/// </summary>
		public BuildingComponent Building	=> Owner.Context.Map.GetBuildings().FirstOrDefault(b => b.Data.Id == BuildingID);

		//------------------------------------------

		protected override void OnActivate()
		{
			base.OnActivate();
			MarketComponent.BuyOfferCompletedServer		+= _OnMarketBuy;
			MarketComponent.SellOfferCollected			+= _OnMarketSell;
			MarketComponent.AdvertiseOffer				+= _OnAdvertise;
		}

		//------------------------------------------

		protected override void OnDeactivate()
		{
			MarketComponent.BuyOfferCompletedServer		-= _OnMarketBuy;
			MarketComponent.SellOfferCollected			-= _OnMarketSell;
			MarketComponent.AdvertiseOffer 				-= _OnAdvertise;
			base.OnDeactivate();
		}

		//------------------------------------------

		protected override BuildingComponent CalcHint()		
		{ 
			// Falls back to the base hint, which is null unless a subclass overrides it.
			return this.Building ?? base.CalcHint(); 
		}

		//------------------------------------------

		private void _OnMarketBuy(object sender, BuyOfferCompletedEventArgs args)
		{
			var market = sender as MarketComponent;
			// Owner is dereferenced without a null check here, unlike Owner.Context.
			if (this.Owner.Context == null || market == null)
			{
				return;
			}

			// An out-of-range slot index makes the purchase count as nothing.
			if (args.BuyOfferArgs.BuyStatus == MarketBuyOfferEventArgs.BUY_STATUS.SUCCESS &&
				args.BuyOfferArgs.SlotIndex < market.SlotsCount &&
				this.IsCompleted == false)
			{
				// VisitAI becomes the npcMarket flag for subclasses.
				this.OnBuy(market.VisitAI, args.Offer);
			}
		}

		//------------------------------------------

		private void _OnMarketSell(object sender, SellOfferCollectedEventArgs args)
		{
			var market = sender as MarketComponent;
			if (this.Owner.Context == null || market == null)
			{
				return;
			}

			// Sales arriving after completion are dropped before they reach OnSell.
			if (this.IsCompleted == false)
			{
				this.OnSell(args.Offer);
			}
		}

		//------------------------------------------

		private void _OnAdvertise(object sender, AdvertiseOfferEventArgs args)
		{
			var market = sender as MarketComponent;
			if (this.Owner.Context == null || market == null)
			{
				return;
			}

			// Advertising has no completion check here; Increment does nothing past completion
			// except grow the counter.
			this.OnAdvertise();
		}

		//------------------------------------------

		protected virtual void OnBuy(bool npcMarket, JObject offer)		{}
		protected virtual void OnSell(JObject offer)					{}
		protected virtual void OnAdvertise()							{}
	}
}
