/*
 * Builds market view objects from JSON profile data. Offer describes one slot's sale and its
 * buyer, and MarketVO maps a MarketComponent's numeric slot keys to Offers along with unlock
 * costs. AdVO and NewspaperVO do the same for newspaper ads, dropping ads whose token is unknown.
 * JSON keys come from SharedProfileSection constants.
 */
using Game.Components.Market;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using Game.Data.Extensions;
using EngineOnline;
using EngineOnline.OnlinePlatform;
using Game.Components.PlayerProfile;
using Game.Social;

namespace UserInterface.Bridges.Market
{
    public class Offer
    {
        public string TokenId;
        public int Quantity;
        public int Price;
        public bool Sold;
        public bool Advertised;
        public Credential BuyerFedId;
        public string BuyerDisplayName;
        public int BuyerLevel;
        public string BuyerAvatar;
        public bool BuyerIsMe;

        /// <summary>
        /// Unknown token ids fall back to Int32.MaxValue, above any real unlock level.
        /// </summary>
        public int UnlockLevel
        {
            get
            {
                return TokenId.ToToken()?.UnlockLevel ?? Int32.MaxValue;
            }
        }

        /// <summary>
        /// Builds an unsold offer locally, with no buyer fields set.
        /// </summary>
        public Offer(string tokenId, int quantity, int price, bool advertised)
        {
            TokenId = tokenId;
            Quantity = quantity;
            Price = price;
            Sold = false;
            Advertised = advertised;
        }

        /// <summary>
        /// Token id, quantity, price and the sold flag are read with the indexer, so a missing key
        /// throws; the buyer fields are optional.
        /// </summary>
        public Offer(JObject offer, Credential myFedId, bool advertised, Player npcInfo)
        {
            TokenId = offer[SharedProfileSection.TokenIdKey].ToObject<string>();
            Quantity = offer[SharedProfileSection.QuantityKey].ToObject<int>();
            Price = offer[SharedProfileSection.PriceKey].ToObject<int>();
            Sold = offer[SharedProfileSection.SoldKey].ToObject<bool>();
            Advertised = advertised;
            BuyerFedId = new Credential(offer[SharedProfileSection.BuyerFedId]?.ToObject<string>());
            // The credential string "none:AI_FRIEND" marks the buyer as the AI friend, whose name,
            // level and avatar come from npcInfo rather than the offer. Otherwise a valid
            // credential reads them from the offer, with level defaulting to 1, and an invalid one
            // leaves them unset.
            if ((string)BuyerFedId == "none:AI_FRIEND")
            {
                BuyerDisplayName = npcInfo.info.DisplayName;
                BuyerLevel = npcInfo.info.Level;
                BuyerAvatar = npcInfo.info.Avatar;
            }
            else if (BuyerFedId.IsValid)
            {
                BuyerDisplayName = offer[SharedProfileSection.DisplayName]?.ToObject<string>();
                BuyerLevel = offer[SharedProfileSection.Level]?.ToObject<int>() ?? 1;
                BuyerAvatar = offer[SharedProfileSection.Avatar]?.ToObject<string>();
            }

            // Credentials are compared as strings, so equal credential text counts as the local
            // player.
            BuyerIsMe = (string) BuyerFedId == (string) myFedId;
        }
    }

    public class MarketVO : VariableObject
    {
        public int SlotCount;

        public int GemsToUnlockEntry;

        public int FacebookFriendsToUnlockEntry;

        public Dictionary<int, Offer> Offers = new Dictionary<int, Offer>();

        public Credential MyFedId;
        public Credential CurrentPlayerFedId;
        public int MyLevel;

        /// <summary>
        /// A null market leaves the counts at zero and Offers empty.
        /// </summary>
        public MarketVO(MarketComponent market, Credential myFedId, Credential currentPlayerFedId, int localLevel, Player npcInfo)
        {
            MyFedId = myFedId;
            CurrentPlayerFedId = currentPlayerFedId;
            MyLevel = localLevel;
            if (market != null)
            {
                SlotCount = market.CurrentSlotsCount;
                GemsToUnlockEntry = market.GetGemsForUnlock();
                FacebookFriendsToUnlockEntry = market.GetFriendsForUnlock();
                if (market.CurrentMarket != null)
                {
                    foreach (var offer in market.CurrentMarket)
                    {
                        int key;
                        // Only keys that parse as integers become slot numbers, and null slots are
                        // skipped; two keys parsing to the same number, such as "1" and "01",
                        // would make Add throw.
                        if (Int32.TryParse(offer.Key, out key))
                        {
                            if (offer.Value != null)
                            {
                                Offer offerVO = new Offer(offer.Value as JObject, MyFedId, market.IsSlotAdvertised(key), npcInfo);
                                Offers.Add(key, offerVO);
                            }
                        }
                    }
                }
            }
        }
    }

    public class AdVO
    {
        public Credential FedId;
        public string DisplayName;
        public string Avatar;
        public int Level;

        public string TokenId;
        public int Quantity;
		public int Price;
        public bool NeedsHelp;

        /// <summary>
        /// A null ad leaves every field at its default. Token id, quantity, price and seller id are
        /// required, while the help flag, name, avatar and level default to false, empty and 0.
        /// </summary>
        public AdVO(JObject ad)
        {
            if (ad != null)
            {
                TokenId = ad[SharedProfileSection.TokenIdKey].Value<string>();
                Quantity = ad[SharedProfileSection.QuantityKey].Value<int>();
				Price = ad[SharedProfileSection.PriceKey].Value<int>();
                NeedsHelp = (ad[SharedProfileSection.NeedsHelpKey]?.Value<bool>()) ?? false;
                DisplayName = ad[SharedProfileSection.DisplayName]?.Value<string>() ?? string.Empty;
                Avatar = ad[SharedProfileSection.Avatar]?.Value<string>() ?? string.Empty;
                Level = ad[SharedProfileSection.Level]?.Value<int>() ?? 0;
                FedId = new Credential(ad[SharedProfileSection.SellerFedId].Value<string>());
            }
        }
    }

    public class NewspaperVO : VariableObject
    {
        public Dictionary<int, AdVO> Ads = new Dictionary<int, AdVO>();

        public NewspaperVO(NewspaperManager nm)
        {
            if (nm != null && nm.Newspaper != null)
            {
                // i advances only for kept ads, so keys stay contiguous: three ads with an unknown
                // token in the second give keys 0 and 1.
                int i = 0;
                foreach (var ad in nm.Newspaper)
                {
                    AdVO adVO = new AdVO(ad as JObject);

                    if (adVO.TokenId.ToToken() != null)
                        Ads[i++] = adVO;
                }
            }
        }
    }
}
