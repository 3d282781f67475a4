/*
 * Event payloads for player-profile work: a refreshed shared-profile JSON section, an offer to
 * advertise, a failed market profile write, a market offer operation and the result of buying from
 * a market slot. Each is filled in its constructor. Only SlotsCount, BuyStatus and ExtraInfo have
 * public setters, so a handler can record a result on the same object it received.
 */
using System;
using Ixtarex.Util;
using Ixtarex.Engine;
using EngineOnline.OnlinePlatform;
using Newtonsoft.Json.Linq;
using Portal.Common;

namespace Game.Components.PlayerProfile
{
	public class UpdateSharedProfileSectionEventArgs : EventArgs
	{
		public JObject SharedSection {
			get;
		}

		public UpdateSharedProfileSectionEventArgs (JObject sharedSection)
			=> SharedSection = sharedSection;
	}

	public class AdvertiseOfferEventArgs : EventArgs
	{
		public JObject Offer { get; }

		public AdvertiseOfferEventArgs (JObject offer) {
			Offer = offer;
		}
	}

	public class SetProfileMarketFailedEventArgs : EventArgs
	{
		public OnlineRequestFailedException Exception { get; }

		public SetProfileMarketFailedEventArgs (OnlineRequestFailedException e)
			=> Exception = e;
	}
	public class MarketOfferEventArgs : SharedOperationEventArgs
	{
		public string Id {
			get;
			private set;
		}
		public int SlotIndex {
			get;
			private set;
		}
		public string TokenId {
			get;
			private set;
		}
		public int Quantity {
			get;
			private set;
		}
		public int Price {
			get;
			private set;
		}
		public bool Advertise {
			get;
			private set;
		}

		public int SlotsCount {
			get;
			set;
		}
		public PendingTransactionType Type {
			get;
			private set;
		}

		/// <summary>
		/// The parameterless constructor leaves Id null and every other value at its type default.
		/// Only the other constructor assigns a fresh Id.
		/// </summary>
		public MarketOfferEventArgs () : base()
		{
			
		}

		/// <summary>
		/// The defaults mark fields that are not in use: slotIndex -1 means no slot, tokenId is
		/// null, and quantity, price and slot count are zero.
		/// </summary>
		public MarketOfferEventArgs (
			PendingTransactionType type,
			int slotIndex = -1,
			string tokenId = null,
			int quantity = 0,
			int price = 0,
			bool advertise = false,
			int slotsCount = 0
		) : base()
		{
			// Each operation gets a new GUID, so two operations with the same slot, token,
			// quantity and price still have distinct ids.
			Id = Guid.NewGuid().ToString();
			Type = type;
			SlotIndex = slotIndex;
			TokenId = tokenId;
			Quantity = quantity;
			Price = price;
			Advertise = advertise;
			SlotsCount = slotsCount;
		}
		/// <summary>
		/// Every market offer operation targets the shared section's "market" key, whatever its
		/// type.
		/// </summary>
		public string GetProfileKey ()
		{
			return SharedProfileSection.MarketProfileKey;
		}
	}

	public class MarketBuyOfferEventArgs : EventArgs {
		public int SlotIndex {
			get;
			private set;
		}
		public Credential FedId {
			get;
			private set;
		}
		public string DisplayName {
			get;
			private set;
		}
		public int Level {
			get;
			private set;
		}
		public string Avatar {
			get;
			private set;
		}
		public BUY_STATUS BuyStatus {
			get;
			set;
		}
		public string ExtraInfo {
			get; set;
		}

		public MarketBuyOfferEventArgs () : base()
		{
		}

		/// <summary>
		/// buyStatus defaults to NOT_SET. BuyStatus has a public setter, so the outcome can be
		/// stored on this same object afterwards.
		/// </summary>
		public MarketBuyOfferEventArgs (
			int slotIndex,
			Credential fedId,
			string displayName,
			int level,
			string avatar,
			string info,
			BUY_STATUS buyStatus = BUY_STATUS.NOT_SET
		) : base()
		{
			SlotIndex = slotIndex;
			FedId = fedId;
			DisplayName = displayName;
			this.Level = level;
			Avatar = avatar;
			BuyStatus = buyStatus;
			ExtraInfo = info;
		}

		/// <summary>
		/// NOT_SET is the first member, so it is also the enum's default value 0.
		/// </summary>
		public enum BUY_STATUS
		{
			NOT_SET,
			SUCCESS,
			ALREADY_BOUGHT,
			REQUEST_ERROR,
			VALIDATION_ERROR,
			INSUFFICIENT_STORAGE,
			INSUFFICIENT_CURRENCY,
			LEVEL_LOCKED,
			YOU_RESTRICTED,
			OTHER_RESTRICTED,
		}
	}
}
