using Game.Data.Generic;
using Game.Data.Generic.Cells;

namespace Game.Data.Economy
{
	/// <summary>
	/// Single-row market settings; defaults of 1 keep the game running when the table is missing.
	/// </summary>
	public class MarketConfigData : BaseData
	{
		public int DefaultSlots { get; set; } = 1;
		public int MaxTokensPerOffer { get; set; } = 1;
		public int DeleteOfferCost { get; set; } = 1;

		public int FreeAdvertiseInterval { get; set; } = 1;
		public int AdvertiseCost { get; set; } = 1;
		public int AdvertiseDuration { get; set; } = 1;

		public int FreeNewspaperInterval { get; set; } = 1;

		// Minutes between each NPCBuyChance roll
		public TimeCell NPCBuyIntervalMinutes { get; set; } = new TimeCell(1, TimeCell.ESpanType.Minutes);

		// Generated NPC offers must survive for at least this time before having a chance to be bought
		public TimeCell OfferAgeAvailableForNPCMinutes { get; set; } = new TimeCell(1, TimeCell.ESpanType.Minutes);

		// Minutes between each market refresh
		public TimeCell NPCMarketRefreshIntervalMinutes { get; set; } = new TimeCell(1, TimeCell.ESpanType.Minutes);

		// Generated valid NPC offers per refresh
		public int NPCMarketSlotsCount { get; set; } = 1;

		/// <summary>
		/// Caps on the newspaper listing; the NPC share is taken within the overall cap.
		/// </summary>
		public int MaxNewspaperOffers { get; set; } = 50;
		public int MaxNewspaperOffersFromNPC { get; set; } = 10;

		public static readonly MarketConfigData Default = new MarketConfigData();
	}
}
