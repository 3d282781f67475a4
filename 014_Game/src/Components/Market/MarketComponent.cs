/*
 * Manages one player's market, held as a JSON object whose integer-string keys are slots holding
 * offers, plus a generated NPC market and the local player's purchases from visited markets. The
 * owner's actions (add, advertise, remove, collect) change Market through MarketOperations and are
 * also queued as numbered operations. The queue is added to local saves and trimmed when a portal
 * save reports the last operation it applied. When the shared profile section updates, Market is
 * rebuilt from the profile copy, and queued operations newer than that copy are replayed on top.
 * Buying takes currency first, asks the portal to complete the buy, then either deposits the goods
 * or refunds; each update also refreshes NPC offers and lets an NPC buy an aged offer at
 * intervals.
 */
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Economy;
using Game.Data.Extensions;
using Game.Data.Generic;
using Game.Data.Generic.Extensions;
using Game.Online;
using Game.Tutorial;
using Game.UI;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using Ixtarex.Rpc.Core;
using Ixtarex.Templates;
using Ixtarex.Util;
using Google.Protobuf;
using Newtonsoft.Json.Linq;
using Portal.Common;
using Portal.Common.IDs;
using Portal.Common.SharedProfile;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Game.Components.Market
{
    /// <summary>
    /// This instance is passed to MarketOperations in the constructor, and its
    /// IsMarketOperationValidator.IsValid returns true for every operation.
    /// </summary>
    [Template]
    public class MarketComponent : GameComponent, IMarketOperationValidator
    {
        #region Statics

        /// <summary>
        /// Static, so subscribers hear every MarketComponent instance and must check the sender. It
        /// is raised after a profile reload, after each ApplyOperation call and at the end of each
        /// buy request.
        /// </summary>
        public static event EventHandler       MarketChanged;
        /// <summary>
        /// Raised from the BuyOffer callback for every outcome, with the final buy status copied
        /// into the args.
        /// </summary>
        public static event BuyOfferCompletedDelegate BuyOfferCompleted;
        /// <summary>
        /// Raised only when the portal reports Ok, or at once when buying from the NPC market,
        /// before the goods are deposited.
        /// </summary>
        public static event BuyOfferCompletedDelegate BuyOfferCompletedServer;
        public static event SellOfferCollectedDelegate SellOfferCollected;
        /// <summary>
        /// Raised only after an NPC purchase of one of the owner's offers succeeds on the portal
        /// and is applied locally.
        /// </summary>
        public static event SellOfferOccuredDelegate SellOfferOccured;
        /// <summary>
        /// Raised with the slot's offer object after an advertised AddOffer or a successful
        /// Advertise.
        /// </summary>
        public static event AdvertiseOfferDelegate AdvertiseOffer;
        /// <summary>
        /// The flag is true when the timer was already free or the gem payment succeeded, and false
        /// when the payment failed.
        /// </summary>
        public static event EventHandler<bool>      SkippedAdTimer;

        /// <summary>
        /// Read on every access, so the constants below follow the current economy data rather than
        /// a value captured at startup.
        /// </summary>
        private static MarketConfigData Config => Game.Data.Economy.Market.MarketConfig;

        /// <summary>
        /// An instance is raised at the end of OnStart and cleared in OnStop.
        /// </summary>
        public static readonly SafeLoader<MarketComponent> SafeLoader = new SafeLoader<MarketComponent>();

        /// <summary>
        /// DELETE_OFFER_COST and ADVERTISE_COST are hard-currency amounts charged by RemoveOffer
        /// and SkipAddTimer. ADVERTISE_DURATION is read as seconds, once, in the constructor.
        /// </summary>
        public static int DELETE_OFFER_COST       => Config.DeleteOfferCost;
        public static int ADVERTISE_COST          => Config.AdvertiseCost;
        public static int ADVERTISE_DURATION      => Config.AdvertiseDuration;
        /// <summary>
        /// These three intervals drive _UpdateNPC: how old an offer must be before an NPC may buy
        /// it, how long between NPC buys, and how long between NPC market refreshes.
        /// </summary>
        public static TimeSpan OFFER_AGE_ELIGIBLE_FOR_AI => Config.OfferAgeAvailableForNPCMinutes;
        public static TimeSpan AI_BUY_OFFER_INTERVAL    => Config.NPCBuyIntervalMinutes;
        public static TimeSpan NCP_MARKET_REFRESH_INTERVAL => Config.NPCMarketRefreshIntervalMinutes;

        // Stores the local player's NPC market in tycoon
        // so it can be displayed when fedIds don't match
        private static readonly SafeStatic<JObject> s_localNpcMarket = new SafeStatic<JObject>();

        #endregion Statics

        #region Non-serialized properties

        /// <summary>
        /// The default minimum DateTime is older than any refresh threshold, so the owner's first
        /// update regenerates the NPC offers.
        /// </summary>
        [TemplateProperty] public DateTime LastNPCMarketRefreshTimestamp { get; set; } = default(DateTime);
        /// <summary>
        /// With the default value, the buy interval has already passed, so an NPC may buy on the
        /// first update that finds an eligible offer.
        /// </summary>
        [TemplateProperty] public DateTime AILastPurchaseTime { get; set; } = default(DateTime);
        /// <summary>
        /// Replaced wholesale by _GenerateNPCMarketOffers rather than edited slot by slot.
        /// </summary>
        [TemplateIgnore(localOnly:true)] public JObject NPCMarket {get; set;} = new JObject();

        /// <summary>
        /// String form of NPCMarket for persistence. The setter parses the text and, on the local
        /// player's own unvisited market, also mirrors it into the shared static copy.
        /// </summary>
        public string SaveNPCMarket
        {
            get => Ixtarex.Util.Json.ToCompactString(NPCMarket);
            set
            {
                NPCMarket = JObject.Parse(value);
                _SetLocalNPCMarket(NPCMarket);
            }
        }

        private AlertListener _alertListener;
        private Random _rnd = new Random();
        /// <summary>
        /// Set before _NPCBuyOffer is fired and cleared in its finally block, so later updates
        /// cannot start a second NPC buy while one is still awaiting the portal.
        /// </summary>
        private bool _buyingOffer;
        /// <summary>
        /// Operations applied locally but not yet confirmed by a portal save. Ids are enqueued in
        /// increasing order, which the trimming loop in ProfileManagerComponent_PostSavePortalEvent
        /// depends on.
        /// </summary>
        private readonly Queue<MarketOperation> _operationQueue = new Queue<MarketOperation>();

        private ProfileManagerComponent ProfileManagerComponent     => World.GetGlobalComponent<ProfileManagerComponent>();
        private PlayerProfileComponent PlayerProfileComponent       => GameObject?.GetComponent<PlayerProfileComponent>();

        private SharedProfileSection SharedProfileSection => PlayerProfileComponent?.SharedProfileSection;

        /// <summary>
        /// Public and settable so it can be restored. Ids are also used for NPC and buy operations
        /// that are never queued, so queued ids can have gaps.
        /// </summary>
        public int CurrentMarketOperationId { get; set; } = 0;

        private readonly MarketOperations marketOperations;

        /// <summary>
        /// Pre-increments, so from the initial 0 the first id handed out is 1.
        /// </summary>
        private int GetNextMarketOperationId()
        {
            return ++CurrentMarketOperationId;
        }

        #endregion Non-serialized properties

        #region Properties

        /// <summary>
        /// When there is no local profile, both flags fall back to false.
        /// </summary>
        public string COMPATIBILITY_STRING => CommonIDs.GetCompatibilityString(
            LocalProfileComponent?.IsDeveloper ?? false,
            LocalProfileComponent?.IsCheater ?? false);

        /// <summary>
        /// False when the client is not a GameClientComponent or reports no AI visit.
        /// </summary>
        public bool VisitAI => (((World.GetClient() as GameClientComponent)?.VisitAI) ?? false);

        /// <summary>
        /// The three Local* properties resolve the local player's profile object, using the
        /// client's LocalPlayerFedId or else the authenticated FedId. While visiting, they point at
        /// the visitor, not at the owner of this component.
        /// </summary>
        public InventoryComponent LocalInventory => World.GetProfileGameObject(((World.GetClient() as GameClientComponent).LocalPlayerFedId) ?? World.GetAuthentication().FedId )?.GetComponent<InventoryComponent>();

        public MarketComponent LocalMarket => World.GetProfileGameObject(((World.GetClient() as GameClientComponent).LocalPlayerFedId) ?? World.GetAuthentication().FedId)?.GetComponent<MarketComponent>();

        public PlayerProfileComponent LocalProfileComponent => World.GetProfileGameObject(((World.GetClient() as GameClientComponent).LocalPlayerFedId) ?? World.GetAuthentication().FedId)?.GetComponent<PlayerProfileComponent>();

        /// <summary>
        /// Prefers the attached profile's credential and otherwise uses the base implementation.
        /// </summary>
        public override Credential FedId => PlayerProfileComponent?.FedId ?? base.FedId;

        public override bool VisitedPlayer => World.GetGameClient().VisitedPlayer;

        /// <summary>
        /// Compares the local player's formatted credential with this game object's name; a missing
        /// client or credential yields false.
        /// </summary>
        public bool IsPlayerMarket => World.GetGameClient()?.LocalPlayerFedId?.FormattedCredential == GameObject.Name;

        /// <summary>
        /// An AI visit shows the configured NPC slot count instead of the owner's purchased
        /// SlotsCount.
        /// </summary>
        public int CurrentSlotsCount => VisitAI ? Config.NPCMarketSlotsCount : SlotsCount;

        /// <summary>
        /// Buy logic reads through this property, so purchases on an AI visit act on the NPC market
        /// copy and not on Market.
        /// </summary>
        public JObject CurrentMarket => VisitAI ? _GetLocalNPCMarket() : Market;

        /// <summary>
        /// Serializes the pending queue as one protobuf JSON string per operation, with
        /// default-valued fields included.
        /// </summary>
        public List<string> OperationQueue
        {
            get
            {
                var formatter = new JsonFormatter(new JsonFormatter.Settings(true));

                return _operationQueue.Select(x => formatter.Format(x)).ToList();
            }
            set
            {
                // Unknown fields are ignored when parsing, so stored operations carrying extra
                // fields still load.
                var parser = new JsonParser(JsonParser.Settings.Default.WithIgnoreUnknownFields(true));

                _operationQueue.Clear();
                // Replaces the whole queue and keeps the stored order, which the id-ordered
                // trimming relies on.
                _operationQueue.EnqueueRange(value.Select(x => parser.Parse<MarketOperation>(x)));
            }
        }

        #endregion Properties

        #region Public Variables

        /// <summary>
        /// Besides slot offers keyed by slot index, the object may hold metadata keys such as the
        /// last operation id and the slot count. Offer enumeration skips any key that does not
        /// parse as an integer.
        /// </summary>
        [TemplateIgnore(localOnly:true)]
        public JObject Market { get; set; } = new JObject();

        /// <summary>
        /// Starts at the configured default and is increased by BuySlot.
        /// </summary>
        public int SlotsCount { get; set; } = Config.DefaultSlots;
        public int SlotsUnlockedUsingGems { get; set; } = 0;

        /// <summary>
        /// Time of the last free advertisement. The minimum value means an ad has never been used,
        /// and IsFreeAdd treats that as free.
        /// </summary>
        [TemplateProperty] public DateTime LastFreeAddTimestamp { get; set; } = default(DateTime);
        #endregion

        #region Constructor

        public MarketComponent()
        {
            // The component waits for both the scene and synchronization before it counts as
            // ready.
            ReadinessReq = EReadinessReq.SceneLoaded | EReadinessReq.SynchronizationReady;
            // ADVERTISE_DURATION is read here once, so later config changes do not reach this
            // MarketOperations instance.
            marketOperations = new MarketOperations(this, TimeSpan.FromSeconds(ADVERTISE_DURATION));
        }

        #endregion Constructor

        #region Private methods

        /// <summary>
        /// Does nothing to Market when the profile has no market entry, but still raises
        /// MarketChanged at the end.
        /// </summary>
        private void _InitMarketFromProfile()
        {
            var marketToken = SharedProfileSection?.JsonProfile?[SharedProfileSection.MarketProfileKey];
            if (marketToken != null)
            {
                // A deep clone keeps local changes and replays from altering the profile's JSON.
                Market = marketToken.DeepClone() as JObject;

                // When viewing another real player's market, only the slot count is taken from the
                // profile, and the queue is neither replayed nor cleared.
                if (VisitedPlayer && !VisitAI && World.GetGameClient().CurrentPlayerFedId?.FormattedCredential == this.GameObject.Name)
                {
                    SlotsCount = Market[SharedProfileSection.SlotsCountKey]?.Value<int>() ?? SlotsCount;
                }
                else
                {
                    // Replays queued operations the profile has not yet seen. For example, with a
                    // last id of 5 and queued ids 4, 6 and 7, only 6 and 7 are applied.
                    if (Market.ContainsKey(MarketOperations.LastOperationIdKey))
                    {
                        try
                        {
                            var lastOperationId = Market[MarketOperations.LastOperationIdKey].Value<int>();
                            JToken operationResult = null;
                            foreach (var op in _operationQueue.Where(x => x.Id > lastOperationId))
                            {
                                // Only add, advertise, remove and collect are replayed; other
                                // operation types in the queue are passed over.
                                switch (op.Type)
                                {
                                    case MarketOperationType.AddOffer:
                                        marketOperations.AddOffer(Market, op, out operationResult);
                                        break;

                                    case MarketOperationType.AdvertiseOffer:
                                        marketOperations.AdvertiseOffer(Market, op, out operationResult);
                                        break;

                                    case MarketOperationType.RemoveOffer:
                                        marketOperations.RemoveOffer(Market, op, out operationResult);
                                        break;

                                    case MarketOperationType.CollectOffer:
                                        marketOperations.CollectOffer(Market, op, out operationResult);
                                        break;
                                }
                            }
                        }
                        catch (InvalidMarketOperationException)
                        {
                            // The queue is dropped after a failed replay. Operations applied
                            // before the failure stay in Market.
                            _operationQueue.Clear();
                        }                        
                    }
                    else
                    {
                        // With no last-id marker there is nothing to compare against, so pending
                        // operations are discarded.
                        _operationQueue.Clear();
                    }
                }
            }

            // Raised even when the profile held no market, so listeners refresh after each reload
            // attempt.
            MarketChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Saves only when there are pending operations and the profile allows saving. RPC failures
        /// are reported to error tracking; other exceptions reach the caller's task.
        /// </summary>
        private async Task _TrySaveToPortalAsync(CancellationToken ct)
        {
            try
            {
                if (_operationQueue.Count > 0 && PlayerProfileComponent.CanSaveProfile)
                {
                    await PlayerProfileComponent.SaveToPortalAsync(ct);
                }
            }
            catch (RpcException e)
            {
                World.GetGlobalComponent<ErrorTrackingSystem>()
                    .TrackConnectionError(e, $"Failed to save to portal: {e.StatusCode}");
            }
        }

        /// <summary>
        /// Does nothing when the trading building is not in the scene or this is not the local
        /// player's market.
        /// </summary>
        private void _UpdateMarketNotifications()
        {
            var marketGo = World.Root.FindObject("/Buildings/menu_trading");
            if (marketGo != null && IsPlayerMarket)
            {
                // Shows the soft-currency bubble only when neither this component nor the client
                // is visiting and at least one offer is sold; otherwise the bubble is cleared.
                if (!VisitedPlayer && !((World.GetClient() as GameClientComponent).VisitedPlayer)
                    && _HasSoldOffers())
                {
                    BubbleManager.SetBubble(marketGo, Bubble.CreateSoftCurrency());
                }
                else
                {
                    BubbleManager.SetBubble(marketGo, null);
                }
            }
        }

        /// <summary>
        /// Only SetProfile alerts are acted on; they ask the shared profile section to re-sync,
        /// which later triggers OnUpdateSharedProfileSectionEvent.
        /// </summary>
        private void OnAlertReceived(object sender, Alert alertInfo)
        {
            if (alertInfo.Type == AlertType.SetProfile)
            {
                SharedProfileSection?.OnSetProfileAlert(World.CancellationToken);
            }
        }

        /// <summary>
        /// Rebuilds Market from the updated profile, replaying pending operations, then refreshes
        /// the sold-offer bubble.
        /// </summary>
        private void OnUpdateSharedProfileSectionEvent(object sender, UpdateSharedProfileSectionEventArgs ars)
        {
            _InitMarketFromProfile();
            _UpdateMarketNotifications();
        }

        #endregion Private methods

        #region NPC

        /// <summary>
        /// When viewed from outside (visiting, or not the local player's market), returns the
        /// static copy saved from the local player's own NPC market, falling back to this
        /// instance's NPCMarket when no copy is set.
        /// </summary>
        private JObject _GetLocalNPCMarket()
        {
            if (VisitedPlayer || !IsPlayerMarket)
            {
                return s_localNpcMarket.Get(World, false) ?? NPCMarket;
            }

            return NPCMarket;
        }

        /// <summary>
        /// Only the local player's own unvisited market writes the shared copy, so visiting another
        /// market never overwrites it.
        /// </summary>
        private void _SetLocalNPCMarket(JObject market)
        {
            if (!VisitedPlayer && IsPlayerMarket)
            {
                s_localNpcMarket.Set(market, World);
            }
        }

        /// <summary>
        /// Runs only on the component belonging to the local player while not visiting. Credentials
        /// are compared as strings, and a missing local profile compares against null.
        /// </summary>
        private void _UpdateNPC()
        {
            var localFedId = LocalProfileComponent?.FedId;
            if (VisitedPlayer || (string)FedId != (localFedId.HasValue ? (string)localFedId.Value : null))
                return;

            // Refreshes once the last refresh is older than the interval. For example, with 60
            // minutes and a refresh at 10:00, the first update after 11:00 regenerates.
            if (!VisitAI && LastNPCMarketRefreshTimestamp < ServerTime.Now - NCP_MARKET_REFRESH_INTERVAL)
            {
                RefreshMarketNpcOffer();
            }

            // An NPC may buy once AILastPurchaseTime plus the buy interval has passed and no NPC
            // buy is already pending.
            if (!_buyingOffer && (AILastPurchaseTime + AI_BUY_OFFER_INTERVAL).IsPast())
            {
                var eligibleOffers = new Dictionary<int, JObject>();
                foreach (var (slotIndex, offer) in _GetOffersAsObjects())
                {
                    if (offer.IsSold)
                        continue;

                    // An offer with no creation timestamp is eligible at once. Otherwise it must
                    // be strictly older than the eligibility age; with 30 minutes, an offer
                    // created at 10:00 qualifies just after 10:30.
                    var creationTimestamp = offer.CreationTimestamp;
                    if (!creationTimestamp.HasValue || (ServerTime.Now - creationTimestamp.Value).TotalMinutes > OFFER_AGE_ELIGIBLE_FOR_AI.TotalMinutes)
                    {
                        eligibleOffers[slotIndex] = offer.Raw;
                    }
                }

                if (eligibleOffers.Count > 0)
                {
                    var slots = eligibleOffers.Keys.ToList();
                    // Picks one eligible slot uniformly at random.
                    var slot = slots[_rnd.Next(slots.Count)];
                    // Set before the task starts so the next frame's update sees the buy as
                    // pending.
                    _buyingOffer = true;
                    _NPCBuyOffer(slot).FireAndForgetTask();
                }
            }
        }

        /// <summary>
        /// Stamps the refresh time first, then regenerates, mirrors the new NPC market into the
        /// static copy and updates the bubble.
        /// </summary>
        private void RefreshMarketNpcOffer()
        {
            LastNPCMarketRefreshTimestamp = ServerTime.Now;
            _GenerateNPCMarketOffers();
            _SetLocalNPCMarket(NPCMarket);
            _UpdateMarketNotifications();
        }

        /// <summary>
        /// Replaces NPCMarket entirely. Each slot gets a token drawn at random with replacement, so
        /// the same token can fill several slots, always at quantity 1 and DefaultPrice truncated
        /// to an int.
        /// </summary>
        private void _GenerateNPCMarketOffers()
        {
            NPCMarket = new JObject();

            // Eligible tokens must be unlocked at the local player's level, in production scope,
            // tagged for the NPC market and producible in this world.
            var availableTokens = Tokens.Table
                .Where(t => t.UnlockLevel <= LocalProfileComponent.Level
                    && t.IsProductionScope
                    && t.FilterTypes.Any(f => f == Token.EFilterType.NPCMarket)
                    && t.CanBeProduced(World))
                .ToList();

            // With no eligible tokens, NPCMarket stays empty.
            if (availableTokens.Count > 0)
            {
                JToken addedOffer = null;
                var slotsCount = Config.NPCMarketSlotsCount;
                for (int slotIndex = 0; slotIndex < slotsCount; slotIndex++)
                {
                    var token = availableTokens[_rnd.Next(availableTokens.Count)];

                    // These operations consume operation ids but are applied only to NPCMarket and
                    // never queued for saving.
                    var op = new MarketOperation()
                    {
                        Id = GetNextMarketOperationId(),
                        Type = MarketOperationType.AddOffer,
                        SlotIndex = slotIndex,
                        AddOffer = new AddOffer()
                        {
                            Id = "",
                            TokenId = token.Id,
                            Price = (int)token.DefaultPrice,
                            Quantity = 1,
                        },
                    };

                    marketOperations.AddOffer(NPCMarket, op, out addedOffer);
                }
            }
        }

        /// <summary>
        /// Asks the portal to record an NPC purchase of one of the owner's slots, and applies it
        /// locally only after an Ok result. A non-Ok result changes no timestamp, so a later update
        /// may pick an offer again.
        /// </summary>
        private async Task _NPCBuyOffer(int slotIndex)
        {
            try
            {
                var op = new MarketOperation()
                {
                    Id = GetNextMarketOperationId(),
                    Type = MarketOperationType.BuyOffer,
                    SlotIndex = slotIndex,
                    BuyOffer = new BuyOffer()
                    {
                        NpcBuy = true,
                    },
                };

                var request = new ProcessMarketRequest()
                {
                    RequestId = Guid.NewGuid().ToString(),
                };
                request.Operations.Add(op);

                // The request carries no credential, unlike the player buy in BuyOfferRequest.
                var response = await World.GetPortal().Market.BuyOfferAsync(request, World.CancellationToken);
                if (response.Result == MarketResult.Ok)
                {
                    var npcInfo = new PlayerInfo()
                    {
                        Credential = "none:AI_FRIEND",
                        Avatar = "",
                    };

                    // The NPC is recorded as buyer with a fixed NPC credential and an empty
                    // avatar.
                    marketOperations.BuyOffer(Market, op, npcInfo, out _);
                    _UpdateMarketNotifications();
                    // Restarts the buy interval from the time of this purchase.
                    AILastPurchaseTime = ServerTime.Now;
                    SellOfferOccured?.Invoke(this, new SellOfferOccuredEventArgs());
                }
            }
            catch (RpcException)
            {
                // Schedules the next attempt one minute out: (now - interval + 1 min) + interval =
                // now + 1 min.
                AILastPurchaseTime = ServerTime.Now - AI_BUY_OFFER_INTERVAL + TimeSpan.FromMinutes(1);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // Cleared on every path, including cancellation, so NPC buying can resume.
                _buyingOffer = false;
            }
        }

        /// <summary>
        /// Debug helper for the local player's own market. It makes an NPC buy due now and
        /// backdates each offer's creation time by exactly the eligibility age; the strict age
        /// check then passes once a moment has elapsed.
        /// </summary>
        public void CHEAT_NPCBuyOffer()
        {
            var localFedId = LocalProfileComponent?.FedId;
            if ((string)FedId != (localFedId.HasValue ? (string)localFedId.Value : null))
                return;

            AILastPurchaseTime = ServerTime.Now - AI_BUY_OFFER_INTERVAL;

            foreach (var offer in _GetOffers())
            {
                offer.Item2[SharedProfileSection.CreateTimestamp] = ServerTime.Now - OFFER_AGE_ELIGIBLE_FOR_AI;
            }
        }

        /// <summary>
        /// Yields only entries whose key parses as an integer slot index, which skips the metadata
        /// keys stored in the same object.
        /// </summary>
        private IEnumerable<(int, JToken)> _GetOffers()
        {
            foreach (var offer in Market)
            {
                if (int.TryParse(offer.Key, out int slotIndex) && offer.Value != null)
                {
                    yield return (slotIndex, offer.Value);
                }
            }
        }

        /// <summary>
        /// Entries that are not JSON objects are skipped.
        /// </summary>
        private IEnumerable<(int, JObject)> _GetOffersAsJObjects()
        {
            foreach (var offer in _GetOffers())
            {
                if (offer.Item2 is JObject infoObj)
                {
                    yield return (offer.Item1, infoObj);
                }
            }
        }

        /// <summary>
        /// Wraps each offer lazily; the MarketOffer reads the same JObject rather than a copy.
        /// </summary>
        private IEnumerable<(int, MarketOffer)> _GetOffersAsObjects()
        {
            foreach (var offer in _GetOffersAsJObjects())
            {
                yield return (offer.Item1, new MarketOffer(offer.Item2));
            }
        }

        private bool _HasSoldOffers()
        {
            return _GetOffersAsObjects().Any(p => p.Item2.IsSold);
        }

        /// <summary>
        /// Withdraws the offer's token quantity from this inventory. A null offer, unknown token,
        /// non-positive quantity or missing inventory makes it do nothing.
        /// </summary>
        private void _RemoveTokens(JObject offer)
        {
            if (offer == null)
                return;

            var tokenId = offer[SharedProfileSection.TokenIdKey].Value<string>();
            var quantity = offer[SharedProfileSection.QuantityKey].Value<int>();
            var token = tokenId.ToToken();

            if (token != null && quantity > 0 && Inventory != null)
            {
                var table = new BaseTokenTable(token, quantity);
                var withdrawContext = new InventoryComponent.OperationContext(table, InventoryComponent.OperationContext.EReason.Market, InventoryComponent.OperationContext.EInteraction.OnlyIfError, 0, checkLimits: true);
                Inventory.Withdraw(withdrawContext);
            }
        }

        /// <summary>
        /// Deposits the offer's price in soft currency, with limit checks off.
        /// </summary>
        private void _GiveCashForSoldOffer(JObject offer)
        {
            var table = new BaseTokenTable();
            table.FastAdd(Token.SCToken, offer[SharedProfileSection.PriceKey].Value<int>());

            var depositContext = new InventoryComponent.OperationContext(table, InventoryComponent.OperationContext.EReason.Market, InventoryComponent.OperationContext.EInteraction.OnlyIfError, 0, checkLimits: false);
            Inventory.Deposit(depositContext);
        }

        #endregion NPC

        #region GameComponent

        protected override void OnReady()
        {
            base.OnReady();
            // Shows the sold-offer bubble as soon as the component is ready.
            _UpdateMarketNotifications();
        }

        /// <summary>
        /// Order matters: Market is loaded from the profile before update events are hooked, so the
        /// first reload is not missed and nothing is applied twice.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            _InitMarketFromProfile();

            if (SharedProfileSection != null)
            {
                SharedProfileSection.UpdateSharedProfileSectionEvent += OnUpdateSharedProfileSectionEvent;
            }

            // Save hooks exist only for the local player's own tycoon market, so other players'
            // components never add their queues to the local save.
            if (!VisitedPlayer && World.GetGameClient().IsTycoon)
            {
                if (PlayerProfileComponent != null)
                {
                    PlayerProfileComponent.PreSaveLocalEvent += PlayerProfileComponent_PreSaveLocalEvent;
                }

                if (ProfileManagerComponent != null)
                {
                    ProfileManagerComponent.PostSavePortalEvent += ProfileManagerComponent_PostSavePortalEvent;
                }

                // If the initial load already finished, the section will not reload by itself, so
                // a reload is started here.
                if (World.GetGameClient().InitialLoadCompleted)
                {
                    SharedProfileSection?.ReloadSharedProfileSection(World.CancellationToken).FireAndForgetTask();
                }
            }

            // While playing and viewing another real player's market, listens for SetProfile
            // alerts aimed at that player so the view follows their changes.
            if (VisitedPlayer && !VisitAI && World.PlayMode == PlayMode.Playing
                && World.GetGameClient().CurrentPlayerFedId?.FormattedCredential == this.GameObject.Name)
            {
                if (_alertListener == null)
                {
                    // Created at most once per start; OnStop stops the listener and resets the
                    // field.
                    _alertListener = LocalProfileComponent.Session?.GetService<AlertService>()?.GetAlert();

                    if (_alertListener != null)
                    {
                        var credentialsList = new List<Credential>() {
                            (Credential)this.GameObject.Name,
                        };

                        var alertTypes = new List<AlertType>()
                        {
                            AlertType.SetProfile,
                        };

                        _alertListener.GetTargetAlerts = true;
                        _alertListener.AlertReceived += OnAlertReceived;
                        _alertListener.StartListening(credentialsList, alertTypes);
                    }
                }
            }

            // Raised last so listeners receive a component whose market and subscriptions are
            // already set up.
            SafeLoader.RaiseLoad(this);
        }

        /// <summary>
        /// Appends every pending operation, including ones sent in earlier saves but not yet
        /// confirmed.
        /// </summary>
        private void PlayerProfileComponent_PreSaveLocalEvent(PreSaveLocalEvent hookEvent)
        {
            hookEvent.LocalProfile.MarketOperations.Operations.AddRange(_operationQueue);
        }

        /// <summary>
        /// Drops confirmed operations from the front. For example, queued ids 3, 4 and 5 with a
        /// confirmed last id of 4 leave only 5.
        /// </summary>
        private void ProfileManagerComponent_PostSavePortalEvent(PostSavePortalEvent hookEvent)
        {
            while (_operationQueue.Count > 0 && _operationQueue.Peek().Id <= hookEvent.Response.MarketResponse.LastOperationId)
            {
                _operationQueue.Dequeue();
            }
        }

        /// <summary>
        /// Undoes each subscription made in OnStart and stops the alert listener without waiting
        /// for it.
        /// </summary>
        public override void OnStop()
        {
            base.OnStop();

            if (PlayerProfileComponent != null)
            {
                PlayerProfileComponent.PreSaveLocalEvent -= PlayerProfileComponent_PreSaveLocalEvent;
            }

            if (ProfileManagerComponent != null)
            {
                ProfileManagerComponent.PostSavePortalEvent -= ProfileManagerComponent_PostSavePortalEvent;
            }

            if (SharedProfileSection != null)
            {
                SharedProfileSection.UpdateSharedProfileSectionEvent -= OnUpdateSharedProfileSectionEvent;
            }

            if (_alertListener != null)
            {
                _alertListener.StopListening(World.CancellationToken).FireAndForgetTask();
                _alertListener.AlertReceived -= OnAlertReceived;
                _alertListener = null;
            }

            SafeLoader.ClearInstance(this);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            // NPC refresh and NPC buying are checked on every update.
            _UpdateNPC();
        }

        /// <summary>
        /// Sets the timestamp to exactly the threshold; the refresh check uses strict less-than, so
        /// the first update after time advances regenerates.
        /// </summary>
        public void DebugRefreshNPCMarket()
        {
            LastNPCMarketRefreshTimestamp = ServerTime.Now - NCP_MARKET_REFRESH_INTERVAL;
        }
        /// <summary>
        /// Forces a refresh only until the friend shop visit tutorial step is finished.
        /// </summary>
        public void TutoForceRefreshMarket()
        {
            if (World.GetTutorialProfile((World.GetClient() as GameClientComponent).LocalPlayerFedId ?? World.GetAuthentication().FedId).IsStepFinished(SyncTutorialComponent.STEP_FRIEND_SHOP_VISIT))
                return;

            LastNPCMarketRefreshTimestamp = ServerTime.Now - NCP_MARKET_REFRESH_INTERVAL;
        }

        /// <summary>
        /// Dispatches to the matching operation. Any exception is swallowed, leaving the response
        /// last assigned, and an unknown type returns an empty response. MarketChanged and the
        /// callback are always invoked afterwards. Buying goes through BuyOffer instead.
        /// </summary>
        public async Task<MarketOperationResponse> ApplyOperation(MarketOfferEventArgs args, Action<MarketOperationResponse> callback = null)
        {
            var response = new MarketOperationResponse();

            try
            {
                switch (args.Type)
                {
                    case PendingTransactionType.ADD_OFFER:
                        response = AddOffer(args);
                        break;

                    case PendingTransactionType.ADVERTISE_OFFER:
                        response = Advertise(args);
                        break;

                    case PendingTransactionType.REMOVE_OFFER:
                        response = await RemoveOffer(args);
                        break;

                    case PendingTransactionType.COLLECT_OFFER:
                        response = CollectOffer(args);
                        break;

                    case PendingTransactionType.BUY_SLOT:
                        response = await BuySlot(args);
                        break;
                }
            }
            catch (Exception) { }

            MarketChanged?.Invoke(this, null);
            callback?.Invoke(response);
            return response;
        }

        public MarketOperationResponse AddOffer(MarketOfferEventArgs args)
        {
            // Only the owner's real market accepts offers; an AI visit is rejected.
            if (VisitAI)
            {
                return RespondErrorT<MarketOperationResponse>(new GameError());
            }

            if (Market == null)
            {
                return RespondErrorT<MarketOperationResponse>(new GameError());
            }

            // Validations

            var slot = Market[args.SlotIndex.ToString()];
            // An occupied slot is rejected; the offer must go into an empty slot.
            if (slot != null)
            {
                return RespondErrorT<MarketOperationResponse>(new GameError());
            }

            var token = args.TokenId.ToToken();
            if (token == null)
            {
                return RespondErrorT<MarketOperationResponse>(new GameError());
            }

            // The seller must own the full quantity, and the quantity may not exceed the
            // configured maximum per offer.
            if (Inventory.GetToken(args.TokenId) < args.Quantity || args.Quantity > Config.MaxTokensPerOffer)
            {
                return RespondErrorT<MarketOperationResponse>(new GameError());
            }

            // Price is the total for the whole quantity. With MaxSellPrice 10 and quantity 3 the
            // price may be at most 30; the lower bound is MinSellPrice but never below 1, whatever
            // the quantity.
            if (args.Price > token.MaxSellPrice * args.Quantity || args.Price < Math.Max(1.0f, token.MinSellPrice))
            {
                return RespondErrorT<MarketOperationResponse>(new GameError());
            }

            if (token.LockState(Inventory, World.GetPlayerProgression()) == ELockState.LockedByLevel)
            {
                return RespondErrorT<MarketOperationResponse>(new GameError());
            }

            // An advertised add uses up the free advertisement, so it is refused while the timer
            // runs.
            if (args.Advertise && !IsFreeAdd())
            {
                return RespondErrorT<MarketOperationResponse>(new GameError());
            }

            // Do the offer

            var table = new BaseTokenTable(token, args.Quantity);
            var depositContext = new InventoryComponent.OperationContext(table, InventoryComponent.OperationContext.EReason.Market, InventoryComponent.OperationContext.EInteraction.OnlyIfError, 0, checkLimits: true);
            // The goods leave the inventory before the offer is written.
            Inventory.Withdraw(depositContext);

            var op = new MarketOperation()
            {
                Id = GetNextMarketOperationId(),
                Type = MarketOperationType.AddOffer,
                SlotIndex = args.SlotIndex,
                AddOffer = new AddOffer()
                {
                    Id = args.Id,
                    TokenId = args.TokenId,
                    Price = args.Price,
                    Quantity = args.Quantity,
                    Advertise = args.Advertise,
                },
            };

            JToken addedOffer = null;
            marketOperations.AddOffer(Market, op, out addedOffer);
            // Queued after being applied locally, so a later profile reload replays it until a
            // save confirms it.
            _operationQueue.Enqueue(op);

            if (args.Advertise)
            {
                // An advertised add restarts the free-advertisement timer.
                LastFreeAddTimestamp = ServerTime.Now;
            }

            if(args.Advertise)
            {
                AdvertiseOffer?.Invoke(this, new AdvertiseOfferEventArgs(Market[args.SlotIndex.ToString()] as JObject));
            }

            return new MarketOperationResponse()
            {
                Status = global::Game.Online.RequestResponse.RequestStatus.Success,
                lastFreeAddTimestamp = LastFreeAddTimestamp
            };
        }

        /// <summary>
        /// Performs the buyer's side of a purchase from a visited player or the NPC market. It
        /// validates the offer, takes the price in the token's sell currency, confirms with the
        /// portal (skipped for NPC markets), then deposits the goods or refunds the price. All
        /// failures come back as a BuyOfferResponse status rather than an exception.
        /// </summary>
        private async Task<BuyOfferResponse> BuyOfferRequest(MarketBuyOfferEventArgs args)
        {
            var response = new BuyOfferResponse()
            {
                ExtraInfo = "client",
            };

            // Check player's credentials are correct (prevent cheating)
            if (!VisitAI && !(LocalProfileComponent.IsCheater == this.PlayerProfileComponent.IsCheater))
            {
                // Both players must share the same cheater flag. The status says which side is
                // restricted, from the buyer's point of view.
                response.BuyStatus = LocalProfileComponent.IsCheater ? MarketBuyOfferEventArgs.BUY_STATUS.YOU_RESTRICTED : MarketBuyOfferEventArgs.BUY_STATUS.OTHER_RESTRICTED;
                response.Status = global::Game.Online.RequestResponse.RequestStatus.Failure;
                return response;
            }

            // Validations

            if (CurrentMarket == null)
            {
                RaiseGameError(new GameError());
                response.BuyStatus = MarketBuyOfferEventArgs.BUY_STATUS.VALIDATION_ERROR;
                response.Status = global::Game.Online.RequestResponse.RequestStatus.Failure;
                return response;
            }

            // Buying requires visiting another player or the NPC market; the owner cannot buy from
            // their own market.
            if (!VisitAI && !VisitedPlayer)
            {
                RaiseGameError(new GameError());
                response.BuyStatus = MarketBuyOfferEventArgs.BUY_STATUS.VALIDATION_ERROR;
                response.Status = global::Game.Online.RequestResponse.RequestStatus.Failure;
                return response;
            }

            var key = args.SlotIndex.ToString();
            var offer = CurrentMarket[key] as JObject;

            if (offer == null)
            {
                RaiseGameError(new GameError());
                response.BuyStatus = MarketBuyOfferEventArgs.BUY_STATUS.VALIDATION_ERROR;
                response.Status = global::Game.Online.RequestResponse.RequestStatus.Failure;
                return response;
            }

            var tokenData = offer[SharedProfileSection.TokenIdKey].Value<string>()?.ToToken();
            var alreadySold = offer[SharedProfileSection.SoldKey].Value<bool>();

            // Offers with an unknown token, a token without a sell currency, or already marked
            // sold are rejected.
            if (tokenData == null || tokenData.SellCurrency == null || alreadySold)
            {
                RaiseGameError(new GameError());
                response.BuyStatus = MarketBuyOfferEventArgs.BUY_STATUS.VALIDATION_ERROR;
                response.Status = global::Game.Online.RequestResponse.RequestStatus.Failure;
                return response;
            }

            // The level lock is checked against the buyer's inventory and progression, not the
            // seller's.
            if (tokenData.LockState(LocalInventory, World.GetPlayerProgression()) == ELockState.LockedByLevel)
            {
                RaiseGameError(new GameError());
                response.BuyStatus = MarketBuyOfferEventArgs.BUY_STATUS.LEVEL_LOCKED;
                response.Status = global::Game.Online.RequestResponse.RequestStatus.Failure;
                return response;
            }

            var table = new BaseTokenTable(tokenData, offer[SharedProfileSection.QuantityKey].Value<int>());
            // Checked before any currency is taken, so a full storage fails without a refund step.
            if (!LocalInventory.CanDeposit(table))
            {
                response.BuyStatus = MarketBuyOfferEventArgs.BUY_STATUS.INSUFFICIENT_STORAGE;
                response.Status = global::Game.Online.RequestResponse.RequestStatus.Failure;
                return response;
            }

            // Remove currency from the buyer's inventory
            var currencyTable = new BaseTokenTable(tokenData.SellCurrency, offer[SharedProfileSection.PriceKey].Value<int>());
            var withdrawalCtx = new InventoryComponent.OperationContext(currencyTable, InventoryComponent.OperationContext.EReason.Market, checkLimits: true);
            // Currency is withdrawn before the portal call; the else branch at the end returns it
            // when the buy does not complete.
            var withdrawResult = await LocalInventory.WithdrawAsync(withdrawalCtx);

            if (!withdrawResult.IsSuccess)
            {
                response.BuyStatus = MarketBuyOfferEventArgs.BUY_STATUS.INSUFFICIENT_CURRENCY;
                response.Status = global::Game.Online.RequestResponse.RequestStatus.Failure;
                return response;
            }

            // Complete the buy on the server
            try
            {
                // Only player markets go to the portal; an NPC market purchase is treated as
                // successful locally.
                if (!VisitAI)
                {
                    var request = new ProcessMarketRequest()
                    {
                        Credential = (string)SceneFedId,
                        RequestId = Guid.NewGuid().ToString(),
                    };

                    request.Operations.Add(new MarketOperation()
                    {
                        Id = GetNextMarketOperationId(),
                        Type = MarketOperationType.BuyOffer,
                        SlotIndex = args.SlotIndex,
                        BuyOffer = new BuyOffer(),
                    });

                    var buyResponse = await World.GetPortal().Market.BuyOfferAsync(request, World.CancellationToken);
                    // The status is copied into args as well, so BuyOfferCompletedServer listeners
                    // see it.
                    response.BuyStatus = buyResponse.Result == MarketResult.Ok ? MarketBuyOfferEventArgs.BUY_STATUS.SUCCESS : MarketBuyOfferEventArgs.BUY_STATUS.REQUEST_ERROR;
                    args.BuyStatus = response.BuyStatus;
                }
                else
                {
                    response.BuyStatus = MarketBuyOfferEventArgs.BUY_STATUS.SUCCESS;
                    args.BuyStatus = response.BuyStatus;
                }

                if (response.BuyStatus == MarketBuyOfferEventArgs.BUY_STATUS.SUCCESS)
                {
                    BuyOfferCompletedServer?.Invoke(this, new BuyOfferCompletedEventArgs(args, offer));
                }
                else
                {
                    // After a non-Ok result, the seller's section is reloaded to pick up the
                    // server's real offer state. Status still ends as Success, but BuyStatus stays
                    // REQUEST_ERROR, so the currency is refunded below.
                    await SharedProfileSection.ReloadSharedProfileSection(World.CancellationToken);
                }

                response.Status = global::Game.Online.RequestResponse.RequestStatus.Success;
            }
            catch (RpcException)
            {
                response.BuyStatus = MarketBuyOfferEventArgs.BUY_STATUS.REQUEST_ERROR;
                response.Status = global::Game.Online.RequestResponse.RequestStatus.Failure;
            }
            catch (OperationCanceledException)
            {
                response.BuyStatus = MarketBuyOfferEventArgs.BUY_STATUS.REQUEST_ERROR;
                // On cancellation, Status is left to SetTimeout, so the success test below fails
                // and the currency is refunded.
                response.SetTimeout();
            }

            if (response.Status == global::Game.Online.RequestResponse.RequestStatus.Success && response.BuyStatus == MarketBuyOfferEventArgs.BUY_STATUS.SUCCESS)
            {
                // Only a successful request with a SUCCESS buy status marks the offer bought and
                // deposits the goods.
                ApplyBuyOffer(args, table);

                if (!VisitAI)
                {
                    // The push notification goes to the seller's credential, using the buyer's
                    // session.
                    GameDll.World.GetGlobalComponent<GameNotificationComponent>()?.SendPushNotification(FedId, LocalProfileComponent.Session, "notifications", "ITEM_BOUGHT_FROM_MARKET");
                }

                NewspaperManager newspaperCmp = World.GetGlobalComponent<NewspaperManager>();
                // Removes any newspaper entry for this offer, keyed by the seller's credential or
                // by the NPC credential on AI visits.
                if (newspaperCmp.Contains((VisitAI ? "none:AI_FRIEND" : FedId.ToString()), offer, out int index))
                    newspaperCmp.Newspaper.RemoveAt(index);
            }
            else
            {
                // Fail to complete the transaction => undo it
                var depositContext = new InventoryComponent.OperationContext(currencyTable, InventoryComponent.OperationContext.EReason.Market, checkLimits: true);
                // Returns the withdrawn price through the same currency table.
                LocalInventory.Deposit(depositContext);
            }

            MarketChanged?.Invoke(this, null);
            return response;
        }

        /// <summary>
        /// Records the authenticated player as buyer on the viewed market and marks the matching
        /// property dirty for sync. The operation is not queued because the market belongs to
        /// another player or the NPC.
        /// </summary>
        private void ApplyBuyOffer(MarketBuyOfferEventArgs args, BaseTokenTable table)
        {
            var op = new MarketOperation()
            {
                Id = GetNextMarketOperationId(),
                Type = MarketOperationType.BuyOffer,
                SlotIndex = args.SlotIndex,
            };

            var buyer = new PlayerInfo()
            {
                Credential = (string)EngineOnline.Engine.AuthenticationExtensions.GetAuthentication(World).FedId,
                EmpireName = args.DisplayName,
                Level = args.Level,
                Avatar = args.Avatar,
            };

            var success = marketOperations.BuyOffer(CurrentMarket, op, buyer, out _);
            SetSyncDirty(VisitAI ? "NPCMarket" : "Market", true);

            var depositContext = new InventoryComponent.OperationContext(table, InventoryComponent.OperationContext.EReason.Market, checkLimits: true);
            // Limit checks are switched off after construction, so bought goods are deposited even
            // when limits would refuse them.
            depositContext.CheckLimits = false;
            LocalInventory.Deposit(depositContext);
        }

        /// <summary>
        /// Turns a cancellation escaping BuyOfferRequest into a timed-out REQUEST_ERROR response,
        /// so the callback still runs.
        /// </summary>
        private async Task BuyOfferTask(CancellationToken ct, MarketBuyOfferEventArgs args, Action<BuyOfferResponse> callback)
        {
            BuyOfferResponse response;

            try
            {
                response = await BuyOfferRequest(args);
            }
            catch (OperationCanceledException)
            {
                response = new BuyOfferResponse(MarketBuyOfferEventArgs.BUY_STATUS.REQUEST_ERROR, "request canceled");
                response.SetTimeout();
            }

            callback.Invoke(response);
        }

        /// <summary>
        /// Runs without waiting. When the request finishes, the callback reads the slot afresh from
        /// CurrentMarket instead of reusing the object the request inspected, copies the status
        /// into args, tracks the event and raises BuyOfferCompleted.
        /// </summary>
        public void BuyOffer(MarketBuyOfferEventArgs args, CancellationToken ct)
        {
            BuyOfferTask(ct, args, delegate (BuyOfferResponse response)
            {
                var key = args.SlotIndex.ToString();
                var offer = CurrentMarket[key] as JObject;

                args.BuyStatus = response.BuyStatus;
                args.ExtraInfo = response.ExtraInfo;

                _TRACK_BuyOffer(args, offer, response);

                BuyOfferCompleted?.Invoke(this, new BuyOfferCompletedEventArgs(args, offer));
            }).FireAndForgetTask();
        }

        /// <summary>
        /// Advertises an existing offer in the owner's market using the free advertisement. Each
        /// rejection raises a game error and returns a response whose status was never set.
        /// </summary>
        public MarketOperationResponse Advertise(MarketOfferEventArgs args)
        {
            var response = new MarketOperationResponse();

            if (VisitAI)
            {
                RaiseGameError(new GameError());
                return response;
            }

            // Only the local player may advertise, and only on their own market.
            if ((string)FedId != (string)LocalProfileComponent.FedId)
            {
                RaiseGameError(new GameError());
                return response;
            }

            if (Market == null)
            {
                RaiseGameError(new GameError());
                return response;
            }

            var key = args.SlotIndex.ToString();
            if (Market[key] == null)
            {
                RaiseGameError(new GameError());
                return response;
            }

            var token = Tokens.Table.GetByKey(Market[key][SharedProfileSection.TokenIdKey].Value<string>()).Data;
            if (token == null)
            {
                RaiseGameError(new GameError());
                return response;
            }

            // Advertising needs the free timer to have expired; SkipAddTimer can pay to expire it.
            if (!IsFreeAdd())
            {
                RaiseGameError(new GameError());
                return response;
            }

            var op = new MarketOperation()
            {
                Id = GetNextMarketOperationId(),
                Type = MarketOperationType.AdvertiseOffer,
                SlotIndex = args.SlotIndex,
            };

            JToken advertisedOffer = null;
            marketOperations.AdvertiseOffer(Market, op, out advertisedOffer);
            // Queued like other owner operations so it survives a profile reload until a save
            // confirms it.
            _operationQueue.Enqueue(op);

            LastFreeAddTimestamp = ServerTime.Now;

            response.lastFreeAddTimestamp = LastFreeAddTimestamp;
            response.Status = global::Game.Online.RequestResponse.RequestStatus.Success;

            if (response.Status == global::Game.Online.RequestResponse.RequestStatus.Success)
            {
                AdvertiseOffer?.Invoke(this, new AdvertiseOfferEventArgs((Market[key] as JObject)));
            }

            return response;
        }

        /// <summary>
        /// Succeeds without charge when an ad is already free. Otherwise it takes ADVERTISE_COST in
        /// hard currency and on success backdates the timer so IsFreeAdd passes.
        /// </summary>
        public async Task<MarketOperationResponse> SkipAddTimer()
        {
            var response = new MarketOperationResponse();

            if (IsFreeAdd())
            {
                SkippedAdTimer?.Invoke(this, true);
                response.Status = global::Game.Online.RequestResponse.RequestStatus.Success;

                return response;
            }

            // Remove currency from the player's inventory
            var currencyTable = new BaseTokenTable(Token.HCToken, ADVERTISE_COST);
            var withdrawalCtx = new InventoryComponent.OperationContext(currencyTable, InventoryComponent.OperationContext.EReason.Market, checkLimits: true);
            var result = await Inventory.WithdrawAsync(withdrawalCtx);

            if (result.IsSuccess)
            {
                // Backdated by twice the interval; with an interval of 3600 seconds, the timestamp
                // becomes 7200 seconds ago.
                LastFreeAddTimestamp = ServerTime.Now - new TimeSpan(0, 0, 2 * Config.FreeAdvertiseInterval);
                response.lastFreeAddTimestamp = LastFreeAddTimestamp;
                response.Status = global::Game.Online.RequestResponse.RequestStatus.Success;
            }

            if(response.Status == global::Game.Online.RequestResponse.RequestStatus.Success)
            {
                _TRACK_SkipAddTimer(withdrawalCtx);
            }

            SkippedAdTimer?.Invoke(this, response.Status == global::Game.Online.RequestResponse.RequestStatus.Success);
            return response;
        }

        /// <summary>
        /// Returns the seconds left before the next free ad, never negative. An unset timestamp is
        /// first rewritten to interval + 1 seconds ago, so the result is 0. With a 600-second
        /// interval and the last ad 200 seconds ago, it returns 400.
        /// </summary>
        public int GetTimeUntilFreeAdvertise()
        {
            if (LastFreeAddTimestamp == DateTime.MinValue)
            {
                LastFreeAddTimestamp = ServerTime.Now - new TimeSpan(0, 0, (int)Config.FreeAdvertiseInterval + 1);
            }

            var elapsed = ServerTime.Now - LastFreeAddTimestamp;
            return Math.Max(0, (int)Config.FreeAdvertiseInterval - (int)elapsed.TotalSeconds);
        }

        private bool IsFreeAdd()
        {
            // Strict greater-than: at exactly the interval the ad is not yet free.
            return LastFreeAddTimestamp == DateTime.MinValue || (ServerTime.Now - LastFreeAddTimestamp).TotalSeconds > Config.FreeAdvertiseInterval;
        }

        public int GetFriendsForUnlock()
        {
            return 1;
        }

        public int GetGemsForUnlock()
        {
            // The next gem-bought slot number picks the tier with the largest NumSlots not above
            // it. With tiers at 1, 3 and 5 and three slots already bought, slot 4 uses the tier-3
            // price; with no matching tier, the default entry is used.
            var table = Game.Data.Economy.Market.MarketHCSlots;
            var slotNumber = SlotsUnlockedUsingGems + 1;
            var entry = table.OrderByDescending(p => p.NumSlots).FirstOrDefault(p => p.NumSlots <= slotNumber) ?? Game.Data.Economy.MarketHCSlot.Default;
            return entry.Price;
        }

        /// <summary>
        /// The stored timestamp is read as the advertisement's end time. A missing or unparsable
        /// value counts as not advertised, and AI visits always return false.
        /// </summary>
        public bool IsSlotAdvertised(int slotIndex)
        {
            if (VisitAI)
                return false;

            JToken slot = Market[slotIndex.ToString()];
            if (slot != null)
            {
                string str = slot[SharedProfileSection.AdvertiseTimeStamp]?.Value<string>();
                if (DateTime.TryParse(str, out DateTime adEnd))
                {
                    return ServerTime.Now < adEnd;
                }
            }
            return false;
        }

        /// <summary>
        /// Charges the current tier's gem price and grows both counters only after the withdrawal
        /// succeeds, then reports the new slot count in args.
        /// </summary>
        public async Task<MarketOperationResponse> BuySlot(MarketOfferEventArgs args)
        {
            if (VisitAI)
            {
                return RespondErrorT<MarketOperationResponse>(new GameError());
            }

            var costTable = new BaseTokenTable(Token.HCToken, GetGemsForUnlock());
            var opContext = new InventoryComponent.OperationContext(costTable, InventoryComponent.OperationContext.EReason.Market, checkLimits: true, otherReason: new BuyMarketSlotReason());
            var result = await Inventory.WithdrawAsync(opContext);
            if (!result.IsSuccess)
            {
                return RespondErrorT<MarketOperationResponse>((string)null);
            }

            SlotsCount++;
            SlotsUnlockedUsingGems++;
            args.SlotsCount = SlotsCount;
            return new MarketOperationResponse()
            {
                Status = global::Game.Online.RequestResponse.RequestStatus.Success,
            };
        }

        #endregion GameComponent

        #region Operations

        /// <summary>
        /// Sold offers cannot be removed and must be collected instead. Removal costs
        /// DELETE_OFFER_COST in hard currency, charged before the offer is removed.
        /// </summary>
        public async Task<MarketOperationResponse> RemoveOffer(MarketOfferEventArgs args)
        {
            if (VisitAI)
            {
                return RespondErrorT<MarketOperationResponse>(new GameError());
            }

            var offer = Market[args.SlotIndex.ToString()];
            if (offer == null)
            {
                return RespondErrorT<MarketOperationResponse>(new GameError());
            }

            if (offer[SharedProfileSection.SoldKey].Value<bool>())
            {
                return RespondErrorT<MarketOperationResponse>(new MarketOperationResponse(), "menu.MARKET_OFFER_ALREADY_SOLD");
            }

            var costTable = new BaseTokenTable(Token.HCToken, DELETE_OFFER_COST);
            // Passes the offer in a RemoveOfferReason so the withdrawal carries it.
            var opContext = new InventoryComponent.OperationContext(costTable, InventoryComponent.OperationContext.EReason.Market, InventoryComponent.OperationContext.EInteraction.Always, 0, checkLimits: true, otherReason: new RemoveOfferReason() { data = offer });
            var result = await Inventory.WithdrawAsync(opContext);
            if (!result.IsSuccess)
            {
                return RespondErrorT<MarketOperationResponse>((string)null);
            }

            var op = new MarketOperation()
            {
                Id = GetNextMarketOperationId(),
                Type = MarketOperationType.RemoveOffer,
                SlotIndex = args.SlotIndex,
            };

            JToken removedOffer = null;
            marketOperations.RemoveOffer(Market, op, out removedOffer);
            _operationQueue.Enqueue(op);

            _TRACK_SellOfferRemoved(Token.HCToken, DELETE_OFFER_COST);

            // Success is judged by whether the slot is now empty.
            return new MarketOperationResponse()
            {
                Status = Market[args.SlotIndex.ToString()] == null
                    ? global::Game.Online.RequestResponse.RequestStatus.Success
                    : global::Game.Online.RequestResponse.RequestStatus.Failure,
            };
        }

        /// <summary>
        /// Collects the proceeds of a sold offer in the owner's market. The event, deposit and
        /// tracking all use the offer object read before the collect operation ran.
        /// </summary>
        public MarketOperationResponse CollectOffer(MarketOfferEventArgs args)
        {
            if (VisitAI)
            {
                return RespondErrorT<MarketOperationResponse>(new GameError());
            }

            var key = args.SlotIndex.ToString();
            var offer = Market[key] as JObject;
            if (offer == null)
            {
                return RespondErrorT<MarketOperationResponse>(new GameError());
            }

            var token = Tokens.Table.GetByKey(offer[SharedProfileSection.TokenIdKey].Value<string>())?.Data;
            if (token?.SellCurrency == null)
            {
                return RespondErrorT<MarketOperationResponse>(new GameError());
            }

            // Unsold offers cannot be collected.
            if (!offer[SharedProfileSection.SoldKey].Value<bool>())
            {
                return RespondErrorT<MarketOperationResponse>(new GameError());
            }

            var op = new MarketOperation()
            {
                Id = GetNextMarketOperationId(),
                Type = MarketOperationType.CollectOffer,
                SlotIndex = args.SlotIndex,
            };

            JToken collectedOffer = null;
            marketOperations.CollectOffer(Market, op, out collectedOffer);
            _operationQueue.Enqueue(op);

            SellOfferCollected?.Invoke(this, new SellOfferCollectedEventArgs(offer));
            // The price is paid in soft currency.
            _GiveCashForSoldOffer(offer);
            _TRACK_SellOfferCollected(args, offer);

            return new MarketOperationResponse()
            {
                Status = global::Game.Online.RequestResponse.RequestStatus.Success,
            };
        }

        /// <summary>
        /// Saves pending operations when the market UI closes, without waiting for the result.
        /// </summary>
        public void OnMarketClosed()
        {
            _TrySaveToPortalAsync(CancellationToken).FireAndForgetTask();
        }

        bool IMarketOperationValidator.IsValid(MarketOperation operation) => true;

        #endregion Operations

        #region Tracking

        private void _TRACK_BuySlot(InventoryComponent.OperationContext withdrawalCtx)
        {
            new GameEvent("transaction")
                .AddPlayerProgress(LocalProfileComponent)
                .AddTransaction("purchase", "market_buy_slot", "Market")
                .AddProduct("productsSpent", withdrawalCtx.Tokens, true)
                .AddProduct("productsReceived", "market_slot", "slot", 1, false)
                .Record();
        }

        /// <summary>
        /// Records only successful purchases; the offer counts as advertised when it has an
        /// advertise timestamp key.
        /// </summary>
        private void _TRACK_BuyOffer(MarketBuyOfferEventArgs args, JObject offer, BuyOfferResponse response)
        {
            if (offer != null && response != null && response.BuyStatus == MarketBuyOfferEventArgs.BUY_STATUS.SUCCESS)
            {
                new GameEvent("transaction")
                    .AddPlayerProgress(LocalProfileComponent)
                    .AddTransaction("purchase", "marketBuy", "Market")
                    .AddProduct("productsSpent", Token.SCToken, offer[SharedProfileSection.PriceKey].Value<int>(), false)
                    .AddProduct("productsReceived", offer[SharedProfileSection.TokenIdKey].Value<string>().ToToken(), offer[SharedProfileSection.QuantityKey].Value<int>(), false)
                    .AddParam("isNPC", VisitAI)
                    .AddParam("isAds", offer[SharedProfileSection.AdvertiseTimeStamp] != null)
                    .Record();
            }
        }

        /// <summary>
        /// The buyer counts as an NPC when the stored buyer id does not form a valid credential.
        /// </summary>
        private void _TRACK_SellOfferCollected(MarketOfferEventArgs args, JObject offer)
        {
            if (offer != null)
            {
                var buyerFedId = offer[SharedProfileSection.BuyerFedId]?.Value<string>();

                new GameEvent("transaction")
                    .AddPlayerProgress(Player)
                    .AddTransaction("sale", "marketSale", "Market")
                    .AddProduct("productsSpent", offer[SharedProfileSection.TokenIdKey].Value<string>().ToToken(), offer[SharedProfileSection.QuantityKey].Value<int>(), false)
                    .AddProduct("productsReceived", Token.SCToken, offer[SharedProfileSection.PriceKey].Value<int>(), false)
                    .AddParam("isNPC", !new Credential(buyerFedId).IsValid)
                    .AddParam("isAds", offer[SharedProfileSection.AdvertiseTimeStamp] != null)
                    .Record();
            }
        }

        /// <summary>
        /// Records the hard-currency removal fee as spent, with an empty product received.
        /// </summary>
        private void _TRACK_SellOfferRemoved(Token token, int quantity)
        {
            new GameEvent("transaction")
                .AddPlayerProgress(LocalProfileComponent)
                .AddParam("transactionName", "marketRemoval")
                .AddProduct("productsSpent", token, quantity, false)
                .AddParam("productsReceived", new Ixtarex.DeltaDNA.Product())
                .AddParam("transactionType", "TRADE")
                .Record();
        }

        /// <summary>
        /// Records the gems spent on skipping the advertisement timer, with nothing received.
        /// </summary>
        private void _TRACK_SkipAddTimer(InventoryComponent.OperationContext withdrawalCtx)
        {
            new GameEvent("transaction")
                .AddTransaction("purchase", "skiptimer_advertising", "Market")
                .AddProduct("productsSpent", withdrawalCtx.Tokens, true)
                .AddProduct("productsReceived", (ITokenTable)null, false)
                .Record();
        }

        #endregion Tracking


        #region Debug
        /// <summary>
        /// Writes the component path and the raw market JSON to the console.
        /// </summary>
        private void _DEBUG_PrintMarketStats()
        {
            System.Console.WriteLine("[Client] Current market : " + Path);
            System.Console.WriteLine($"        Content = {Market}");
        }
        #endregion

        /// <summary>
        /// Read-only view over one offer's JSON. A null object becomes an empty one, a missing sold
        /// flag reads as false, and a missing creation time reads as null.
        /// </summary>
        public class MarketOffer
        {
            public JObject Raw { get; }

            public DateTime? CreationTimestamp => Raw[SharedProfileSection.CreateTimestamp]?.ToObject<DateTime>();
            public bool      IsSold            => Raw[SharedProfileSection.SoldKey]?.ToObject<bool>()        ?? false;
            public string    GUID              => Raw[SharedProfileSection.OfferGUIDKey]?.Value<string>();

            public MarketOffer(JObject raw)
            {
                Raw = raw ?? new JObject();
            }
        }

        /// <summary>
        /// Marker passed as the extra reason in BuySlot's gem withdrawal.
        /// </summary>
        public class BuyMarketSlotReason
        {

        }

        /// <summary>
        /// Carries the removed offer's JSON with the removal fee withdrawal.
        /// </summary>
        public class RemoveOfferReason
        {
            public JToken data;
        }
    }
}
