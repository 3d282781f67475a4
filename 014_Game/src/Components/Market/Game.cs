/*
 * Holds the market's request-response and event-argument types, plus a NewspaperManager that
 * builds the local player's newspaper, a list of market sell offers. GetNewspaper only proceeds
 * once the free interval has passed since LastFreeNewspaperTimestamp. It then has _FillNewspaper
 * search online storage for other players' token offers, decode them into Newspaper and top the
 * list up with unsold offers from the local NPC market, and it raises NewspaperChanged.
 * Separately, once the player level loads, _CheckForNewMagazine reports through NewspaperAvailable
 * whether a free newspaper is ready and uses a one-shot timer to check again when the wait runs
 * out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Game.Components.Market;
using Game.Components.Map;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Economy;
using Game.Data.Extensions;
using Game.Online;
using Game.Tutorial;
using Game.UI;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Rpc.Core;
using Ixtarex.Rpc.Transport.Http.Client;
using Ixtarex.Util;
using Google.Protobuf.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;
using Portal.Common;

namespace Game.Components.Market
{
    /// <summary>
    /// Carries the buy status and an extra info string for a buy-offer request.
    /// </summary>
    public class BuyOfferResponse : RequestResponse
    {
        public PlayerProfile.MarketBuyOfferEventArgs.BUY_STATUS BuyStatus;
        public string ExtraInfo;

        public BuyOfferResponse()
        {
        }

        public BuyOfferResponse(PlayerProfile.MarketBuyOfferEventArgs.BUY_STATUS buyStatus, string info)
        {
            BuyStatus = buyStatus;
            ExtraInfo = info;
        }
    }

    //Actions
    public class MarketOperationResponse : RequestResponse
    {
        public DateTime lastFreeAddTimestamp;

        public MarketOperationResponse()
        {
            // Starts as a failure, so a response counts as successful only when its Status is set
            // to something else.
            Status = RequestStatus.Failure;
        }
    }

    public class RefreshMarketResponse : MarketOperationResponse
    {
        public JObject market;
        public JObject npcMarket;
        public DateTime lastNPCMarketRefreshTimestamp;
        public int slotsCount;
        public int slotsUnlockedUsingGems;
    }

    //Events
    public class BuyOfferCompletedEventArgs : EventArgs
    {
        public PlayerProfile.MarketBuyOfferEventArgs BuyOfferArgs;
        public JObject Offer;

        public BuyOfferCompletedEventArgs(PlayerProfile.MarketBuyOfferEventArgs args, JObject offer)
        {
            BuyOfferArgs = args;
            Offer = offer;
        }
    }

    public class SellOfferCollectedEventArgs : EventArgs
    {
        public JObject Offer;

        public SellOfferCollectedEventArgs(JObject offer)
        {
            Offer = offer;
        }
    }

    public class SellOfferOccuredEventArgs : EventArgs
    {
        public SellOfferOccuredEventArgs()
        {
        }
    }

    public class NewspaperChangedEventArgs : EventArgs
    {
        public bool success = false;
    }

    public class NewspaperManager : Component
    {
        public JArray Newspaper = new JArray();

        private System.Timers.Timer _newspaperAvailableTimer;

        public static event NewspaperChangedDelegate NewspaperChanged;

        public static event EventHandler<bool> NewspaperAvailable;

        private static MarketConfigData Config => Game.Data.Economy.Market.MarketConfig;

        public static int FREE_NEWSPAPER_INTERVAL => Config.FreeNewspaperInterval;
        public static int NEWSPAPER_COST => 1;

        /// <summary>
        /// Each of these looks up the local player's components again on every access; LocalPlayer
        /// reads the nullable LocalPlayerFedId through Value.
        /// </summary>
        private Credential LocalPlayer => (World.GetClient() as GameClientComponent).LocalPlayerFedId.Value;
        private PlayerProfile.PlayerProfileComponent LocalProfileComponent => World.GetProfileComponent<PlayerProfile.PlayerProfileComponent>(LocalPlayer);
        private MarketComponent LocalMarket => World.GetProfileComponent<MarketComponent>(LocalPlayer);
        private PlayerProfile.InventoryComponent LocalInventory => World.GetProfileComponent<PlayerProfile.InventoryComponent>(LocalPlayer);

        private DateTime _lastFreeNewspaperTimestamp;
        public DateTime LastFreeNewspaperTimestamp
        {
            get => _lastFreeNewspaperTimestamp;
            set => _lastFreeNewspaperTimestamp = value;
        }

        /// <summary>
        /// True when no free newspaper was ever taken or when strictly more than
        /// FREE_NEWSPAPER_INTERVAL seconds have passed since the last one.
        /// </summary>
        public bool IsFreeNewspaper => LastFreeNewspaperTimestamp == DateTime.MinValue || (ServerTime.Now - LastFreeNewspaperTimestamp).TotalSeconds > FREE_NEWSPAPER_INTERVAL;

        /// <summary>
        /// Time in seconds until next free newspaper.
        /// </summary>
        public int GetTimeUntilFreeNewspaper()
        {
            // A never-set timestamp is backdated by interval + 1 seconds, so the code below yields
            // 0 and later calls see the same ready state.
            if (LastFreeNewspaperTimestamp == DateTime.MinValue)
            {
                //Add a small value so that the condition ( now - lastTS > interval ) be true
                LastFreeNewspaperTimestamp = ServerTime.Now - new TimeSpan(0, 0, FREE_NEWSPAPER_INTERVAL + 1);
            }

            var timeUntilFreeNewspaper = ServerTime.Now - LastFreeNewspaperTimestamp;
            // Example: with an interval of 3600 and a newspaper taken 1000 seconds ago, this
            // returns 2600; once 3600 or more seconds have passed, Max clamps the result to 0.
            return Math.Max(0, FREE_NEWSPAPER_INTERVAL - (int)timeUntilFreeNewspaper.TotalSeconds);
        }

        /// <summary>
        /// Returns true if the newspaper contains the given offer.
        /// </summary>
        /// <param name="offer"></param>
        /// <param name="index">Index of the offer if it is found, 0 otherwise</param>
        public bool Contains(string fedId, JObject offer, out int index)
        {
            // Entries match on seller fed id, token id, quantity and price; index counts the
            // entries checked before the match, which makes it the match's position in Newspaper.
            index = 0;
            foreach (var token in Newspaper)
            {
                JToken sellerFedId = token[SharedProfileSection.SellerFedId];
                JToken TokenIdKey = token[SharedProfileSection.TokenIdKey];
                JToken quantityKey = token[SharedProfileSection.QuantityKey];
                JToken priceKey = token[SharedProfileSection.PriceKey];

                JToken offerTokenIdKey = offer[SharedProfileSection.TokenIdKey];
                JToken offerQuantityKey = offer[SharedProfileSection.QuantityKey];
                JToken offerPriceKey = offer[SharedProfileSection.PriceKey];

                if (sellerFedId.Value<string>() == fedId
                    && TokenIdKey.Value<string>() == offerTokenIdKey.Value<string>()
                    && quantityKey.Value<int>() == offerQuantityKey.Value<int>()
                    && priceKey.Value<int>() == offerPriceKey.Value<int>())
                {
                    return true;
                }

                index++;
            }

            return false;
        }

        private void _CheckForNewMagazine()
        {
            var time = GetTimeUntilFreeNewspaper();

            // NewspaperAvailable is raised by posting to World.Context because this method also
            // runs from the timer's Elapsed handler; the flag is true only when the wait is 0.
            World.Context.Post(_ => NewspaperAvailable?.Invoke(this, time == 0), null);

            // The timer is one-shot and reused: it is created on first need, otherwise stopped and
            // rearmed. When the wait is already 0, no timer is started.
            if (time > 0)
            {
                if (_newspaperAvailableTimer == null)
                {
                    _newspaperAvailableTimer = new System.Timers.Timer()
                    {
                        AutoReset = false
                    };
                    _newspaperAvailableTimer.Elapsed += _OnNewspaperAvailableTimerEvent;
                }
                else
                {
                    _newspaperAvailableTimer.Stop();
                }

                // The interval is in milliseconds and capped at one full interval. For example,
                // 2600 seconds left gives 2,600,000 ms, after which the handler runs this method
                // again.
                _newspaperAvailableTimer.Interval = Math.Min(time, FREE_NEWSPAPER_INTERVAL) * 1000;
                _newspaperAvailableTimer.Start();
            }
        }

        private void _OnNewspaperAvailableTimerEvent(object source, System.Timers.ElapsedEventArgs e) => _CheckForNewMagazine();

        private async Task<bool> _FillNewspaper()
        {
            // Two filter expressions, one on the token level key and one on the compatibility
            // string with the local market's COMPATIBILITY_STRING, are sent as the JSON text of
            // this array.
            var filters = new JArray
            {
                string.Format("{0}=0,{1}", SharedProfileSection.TokenLevelKey, LocalInventory.GetToken(Token.PrimaryLevelToken)),
                string.Format("{0}={0}{1}", SharedProfileSection.CompatibilityString, LocalMarket.COMPATIBILITY_STRING)
            };

            var optionalParams = new RequestParameters
            {
                {"filters", filters.ToString()},
                {"category", "tokens"},
                {"randomize", true}
            };
            // The limit parameter is only added when a positive maximum is configured.
            if (Config.MaxNewspaperOffers > 0)
            {
                optionalParams.Add("limit", Config.MaxNewspaperOffers);
            }

            using (var request = StorageApi.SearchDataRequest(LocalProfileComponent.Session, LocalProfileComponent.FedId, "storage", "tokens",
                optionalParams))
            {
                try
                {
                    var response = await LocalProfileComponent.Session.Federation.SendRequest(request, World.CancellationToken);

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        var responseData = await response.Content.ReadAsStringAsync();
                        var searchResults = JArray.Parse(responseData);

                        // Newspaper is cleared only after an OK response, so a failed request
                        // leaves the previous offers in place.
                        Newspaper.Clear();
                        foreach (var result in searchResults)
                        {
                            var fedId = result[SharedProfileSection.SellerFedId];
                            var value = result["value"].Value<string>();
                            var key = result["key"];

                            // Each result stores its offer as Base64-encoded UTF-8 JSON in value.
                            // The seller id gets a fed_id: prefix so it can be compared with the
                            // local player's FedId.
                            var data = Convert.FromBase64String(value);
                            var decodedString = Encoding.UTF8.GetString(data);
                            var ad = JObject.Parse(decodedString);
                            var fedIdStr = "fed_id:" + fedId.Value<string>();
                            ad[SharedProfileSection.SellerFedId] = fedIdStr;

                            // Drops the local player's own offers and offers whose token id does
                            // not resolve through ToToken.
                            if (fedIdStr == LocalProfileComponent.FedId)
                            {
                                continue;
                            }

                            if (ad[SharedProfileSection.TokenIdKey].Value<string>().ToToken() == null)
                            {
                                continue;
                            }

                            Newspaper.Add(ad);
                        }

                        // NPC offers fill the room left under MaxNewspaperOffers, capped by
                        // MaxNewspaperOffersFromNPC. For example, a max of 10, 7 player offers and
                        // an NPC cap of 5 gives 3. With MaxNewspaperOffers at 0 the result is not
                        // positive, so no NPC offers are added.
                        var npcMaxOffers = Math.Min(Config.MaxNewspaperOffers - Newspaper.Count, Config.MaxNewspaperOffersFromNPC);

                        if (npcMaxOffers > 0)
                        {
                            var availableOffers = new List<string>();
                            // available offers
                            foreach (var offer in LocalMarket.NPCMarket)
                            {
                                // Only entries with integer keys that hold a JObject count, and a
                                // missing sold flag is treated as sold.
                                if (int.TryParse(offer.Key, out _) && offer.Value != null)
                                {
                                    if (offer.Value is JObject offerData)
                                    {
                                        var sold = offerData[SharedProfileSection.SoldKey]?.Value<bool>() ?? true;
                                        if (!sold)
                                        {
                                            availableOffers.Add(offer.Key);
                                        }
                                    }
                                }
                            }

                            npcMaxOffers = Math.Min(npcMaxOffers, availableOffers.Count);

                            // Takes the first npcMaxOffers available entries in the NPC market's
                            // enumeration order.
                            for (var i = 0; i < npcMaxOffers; ++i)
                            {
                                var availableOffer = availableOffers[i];
                                var offer = LocalMarket.NPCMarket[availableOffer] as JObject;

                                // NPC ads copy token, quantity, price and the help flag (false
                                // when absent), and use a localized AI friend display name with
                                // the none:AI_FRIEND seller id.
                                var advertisemenData = new JObject
                                {
                                    { SharedProfileSection.TokenIdKey, offer[SharedProfileSection.TokenIdKey] },
                                    { SharedProfileSection.QuantityKey, offer[SharedProfileSection.QuantityKey] },
                                    { SharedProfileSection.PriceKey, offer[SharedProfileSection.PriceKey] },
                                    { SharedProfileSection.NeedsHelpKey, offer[SharedProfileSection.NeedsHelpKey] ?? false },
                                    { SharedProfileSection.DisplayName, "menu.AI_FRIEND".LocString() },
                                    { SharedProfileSection.SellerFedId, "none:AI_FRIEND".ToString() }
                                };

                                Newspaper.Add(advertisemenData);
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (OnlineRequestFailedException)
                {
                    return false;
                }
                catch (OperationCanceledException)
                {
                    return false;
                }
            }

            return true;
        }

        public async Task<bool> GetNewspaper()
        {
            // Returns false without sending a request while the free newspaper is not ready.
            if (GetTimeUntilFreeNewspaper() > 0)
            {
                return false;
            }

            var success = await _FillNewspaper();
            // NewspaperChanged is raised on failure too, with success telling listeners whether
            // Newspaper was refreshed. Only a successful fill restarts the free interval.
            NewspaperChanged?.Invoke(this, new NewspaperChangedEventArgs()
            {
                success = success
            });

            if (success)
            {
                LastFreeNewspaperTimestamp = ServerTime.Now;

                return true;
            }

            return false;
        }

        private async Task _InitAsync(CancellationToken ct)
        {
            GameClientComponent clientComponent = World.GetGameClient();
            // The availability check starts only after the player level has loaded; if the wait
            // ends without it loaded, no check or timer is started.
            await clientComponent.WaitForPlayerLevelLoadedAsync(ct);
            if (clientComponent.IsPlayerLevelLoaded)
            {
                _CheckForNewMagazine();
            }
        }

        public override void OnPostStart()
        {
            base.OnPostStart();

            // Runs without being awaited, so start-up is not held up by the level-load wait;
            // World.CancellationToken is passed through to that wait.
            MoreAsync.FireAndForgetTask(_InitAsync(World.CancellationToken));
        }

        public override void OnStop()
        {
            // Stopping and dropping the timer ends the scheduled re-checks, and a later
            // _CheckForNewMagazine would create a new timer.
            if (_newspaperAvailableTimer != null)
            {
                _newspaperAvailableTimer.Stop();
                _newspaperAvailableTimer = null;
            }
        }

        //DEBUG
        public void DEBUG_RefreshNewspaper()
        {
            // Backdates the timestamp by interval + 1 seconds so the free newspaper is ready at
            // once.
            LastFreeNewspaperTimestamp = ServerTime.Now - new TimeSpan(0, 0, FREE_NEWSPAPER_INTERVAL + 1);
        }

        public void TutoForceRefreshMarketAds() 
        {
            var localPlayerFedId = (World.GetClient() as GameClientComponent).LocalPlayerFedId;
            // Makes the newspaper free at once only while the friend-shop-visit tutorial step is
            // unfinished. The player id falls back to the authenticated FedId when
            // LocalPlayerFedId is null.
            if (World.GetTutorialProfile(localPlayerFedId ?? AuthenticationExtensions.GetAuthentication(World).FedId).IsStepFinished(SyncTutorialComponent.STEP_FRIEND_SHOP_VISIT))
                return;
            LastFreeNewspaperTimestamp = ServerTime.Now - new TimeSpan(0, 0, FREE_NEWSPAPER_INTERVAL + 1);
        }
    }
}
