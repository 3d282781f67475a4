/*
 * Connects the native in-app purchase manager to the game. It turns raw store JSON into StoreData,
 * runs single-item purchases and restores as awaitable tasks, and compares the server inventory
 * with a local cache to report what a transaction granted. Native code calls static callbacks,
 * which reach the live component through the static mainInstance set in OnCreate; a callback that
 * arrives while it is null is dropped. InitAsync must finish first: it waits for the native
 * library, fetches the CRM data provider and reads the non-consumable item list. After that,
 * OnStart starts an inventory check, which stays blocked until SetPurchaseHandlerReady is called.
 * A successful transaction flows through OnIAPTransactionCompleted, ProcessResult,
 * ProcessResultRemote and CheckInventory, and ends in a PurchaseCompleted or GoogleRedeemCode
 * event.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using EngineOnline.Engine;
using EngineOnline.Engine.Utils;
using EngineOnline.OnlinePlatform;
using static EngineOnline.OnlinePlatform.StandardCrm;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ixtarex.Atlas;
using Ixtarex.Engine;
using Ixtarex.Logs;
using Ixtarex.Util;
using MonoTouch;
using System.Diagnostics;

namespace EngineOnline.Engine
{
    [Component("Online Platform/Business/IAP Store", false)]
    public class IapStoreComponent : CrmBaseComponent
    {
        /// <summary>
        /// Passed to the native buy call as the user payload; when it is null, BuyItem_ sends "{}"
        /// instead.
        /// </summary>
        protected string userJson;

        /// <summary>
        /// Static so the static native callbacks can reach an instance. OnCreate sets it and
        /// OnDestroy clears it, so with several instances the most recently created one receives
        /// every callback.
        /// </summary>
        private static IapStoreComponent mainInstance;

        /// <summary>
        /// Backing field for PendingPurchaseCompletedArgs; assigning through that property is what
        /// raises PurchaseCompleted.
        /// </summary>
        private PurchaseCompletedArgs pendingPurchaseCompletedArgs;
        /// <summary>
        /// Item of the purchase in flight. BuyItem compares against it so that a repeat call for
        /// the same item joins the existing wait instead of failing.
        /// </summary>
        private string pendingItem;
        /// <summary>
        /// Fetched in InitAsync for both local and remote players; the inventory property reads
        /// through it.
        /// </summary>
        private ICrmStandardDataProvider provider = null;
        /// <summary>
        /// Non-null exactly while BuyItem is waiting. ProcessResult completes or faults it when the
        /// native transaction result arrives, and BuyItem's finally block resets it to null.
        /// </summary>
        private TaskCompletionSource<bool> buyItemTcs;
        /// <summary>
        /// Filled by ReadGameObjects from entries marked "consumable": false. CheckInventory treats
        /// these ids as ownership flags rather than counts.
        /// </summary>
        public HashSet<string> nonConsumableItems = new HashSet<string>();
        /// <summary>
        /// Linked into the token of every BuyItem call, so cancelling this source aborts every
        /// purchase wait at once.
        /// </summary>
        private CancellationTokenSource ctsrc = new CancellationTokenSource();

        /// <summary>
        /// Every RestoreTransactions call runs through this one shared task object.
        /// </summary>
        private SharedTask restoreTransactionTask = new SharedTask();

        /// <summary>
        /// Gate that CheckInventory awaits before doing anything. SetPurchaseHandlerReady completes
        /// it once, and the checks queued before then run afterwards.
        /// </summary>
        private TaskCompletionSource<bool> purchaseHandlerReady = new TaskCompletionSource<bool>();

        /// <summary>
        /// Maps native transaction codes to PurchaseResult. 0 is Ok, and the listed groups fold
        /// into Canceled, LimitReached, CrmMismatch and StoreError. Any other value is cast
        /// straight to the enum, so 1 becomes Unavailable and 4 becomes PendingPurchase, while
        /// values above 7 or below 0 yield unnamed enum values.
        /// </summary>
        public static PurchaseResult IntToPurchaseResult(int result)
        {
            switch (result)
            {
                case 0:
                    return PurchaseResult.Ok;
                case -6003:
                case 2:
                case -1005:
                    return PurchaseResult.Canceled;
                case -45:
                case -44:
                case -43:
                    return PurchaseResult.LimitReached;
                case -65:
                    return PurchaseResult.CrmMismatch;
                case -1200:
                case -301:
                    return PurchaseResult.StoreError;
                default:
                    return (PurchaseResult)result;
            }
        }

        /// <summary>
        /// Registers the static transaction and store-refresh callbacks with the native manager at
        /// construction. This happens before OnCreate sets mainInstance, so callbacks in that
        /// window find no instance and are ignored.
        /// </summary>
        public IapStoreComponent()
        {
            atlas.IAPManager.RegisterTransactionCompletedCallback(OnIAPTransactionCompleted);
            atlas.IAPManager.RegisterStoreRefreshedCallback(OnIAPStoreRefreshed);
            UpdateSignatures();
            UpdateIAPGameObject();
        }

        /// <summary>
        /// Null whenever the provider or its CRM data is null. CheckInventory reads old quantities
        /// from it and writes new ones into it.
        /// </summary>
        protected Dictionary<string, int> inventory => provider?.CrmStandardData?.Inventory;

        /// <summary>
        /// Set by ProcessResult from the transaction's "limit" field when a purchase hits its
        /// limit. It is set before the purchase task is faulted, so BuyItem's catch block already
        /// sees the new value.
        /// </summary>
        public DateTime LimitExpiration { get; private set; }

        /// <summary>
        /// Only two native codes are recognised, -15 for Canceled and -13 for NothingToRestore;
        /// every other code becomes Unknown, and Ok is never produced here.
        /// </summary>
        private static RestoreResult FromNativeRestoreError(int error)
        {
            if (error == -15)
            {
                return RestoreResult.Canceled;
            }
            return error == -13 ? RestoreResult.NothingToRestore : RestoreResult.Unknown;
        }

        /// <summary>
        /// Parsed form of a native request response, holding the IAP and ecommerce error fields
        /// together with an optional transaction time.
        /// </summary>
        private class RequestCompletedArgs
        {
            public int RequestId { get; }
            public int IapErrorCode { get; }
            public string IapErrorString { get; }
            public int EcommErrorCode { get; }
            public string EcommErrorString { get; }
            public string EcommErrorMessage { get; }
            public DateTime? TransactionTime { get; }

            private RequestCompletedArgs(int reqId, int iapErrorCode, string iapErrorString, int ecommErrorCode, string ecommErrorString, string ecommErrorMessage, DateTime? transactionTime)
            {
                RequestId = reqId;
                IapErrorCode = iapErrorCode;
                IapErrorString = iapErrorString;
                EcommErrorCode = ecommErrorCode;
                EcommErrorString = ecommErrorString;
                EcommErrorMessage = ecommErrorMessage;
                TransactionTime = transactionTime;
            }

            public static RequestCompletedArgs FromJson(int reqId, string jsonStr)
            {
                var json = Json.LoadObject(jsonStr);
                int iapErrorCode = json.SafeGetInt("iap_error");
                string iapErrorString = json.SafeGetString("iap_error_string");
                int ecommErrorCode = json.SafeGetInt("ecomm_error");
                string ecommErrorString = json.SafeGetString("ecomm_error_string");
                string ecommErrorMessage = json.SafeGetString("ecomm_error_message");
                var transactionTime = json.SafeGetDateTime("ecomm_transaction_time");

                // A transaction time equal to default(DateTime) is stored as null, so callers can
                // tell that no time was present.
                return new RequestCompletedArgs(reqId, iapErrorCode, iapErrorString, ecommErrorCode, ecommErrorString, ecommErrorMessage, transactionTime == default(DateTime) ? (DateTime?)null : transactionTime);
            }
        }

        /// <summary>
        /// Raised by CheckInventory instead of PurchaseCompleted when the transaction data has
        /// isRedeemCode set and the inventory actually changed.
        /// </summary>
        public event EventHandler<GoogleRedeemCodeArgs> GoogleRedeemCode;

        /// <summary>
        /// Raised by BuyItem right after PurchaseFailed when the result is LimitReached, carrying
        /// LimitExpiration.
        /// </summary>
        public event EventHandler<PurchaseLimitReachedArgs> PurchaseLimitReached;

        /// <summary>
        /// Raised by BuyItem for every failure or cancellation that reaches its catch blocks, just
        /// before the exception is rethrown.
        /// </summary>
        public event EventHandler<PurchaseFailedArgs> PurchaseFailed;

        /// <summary>
        /// Raised whenever PendingPurchaseCompletedArgs is assigned a non-null value.
        /// RestoreTransactionsImpl also listens to it to detect restore results.
        /// </summary>
        public event EventHandler<PurchaseCompletedArgs> PurchaseCompleted;

        /// <summary>
        /// Raised when the native restore-failed callback fires; RestoreTransactionsImpl turns it
        /// into an exception.
        /// </summary>
        public event EventHandler<RestoreFailedArgs> RestoreFailed;

        /// <summary>
        /// Raised by PropagateNewData each time the store has been reformatted and Data replaced.
        /// </summary>
        public event EventHandler<StoreRefreshedArgs> StoreRefreshed;

        /// <summary>
        /// Key, signature and two numeric values returned by GetSignatures; the default
        /// implementation returns none.
        /// </summary>
        public struct Signature
        {
            public string key, signature;
            public ulong v0, v1;
            public Signature(string key, string signature, ulong v0, ulong v1)
            {
                this.key = key;
                this.signature = signature;
                this.v0 = v0;
                this.v1 = v1;
            }
        }

        /// <summary>
        /// Three strings returned by GetIapGameObject; the default implementation returns all empty
        /// strings.
        /// </summary>
        public struct IAPGameObject
        {
            public string data, seed1, seed2;
            public IAPGameObject(string data, string seed1, string seed2)
            {
                this.data = data;
                this.seed1 = seed1;
                this.seed2 = seed2;
            }
        }

        /// <summary>
        /// Inside IapStoreComponent this nested type hides System.Exception, so an unqualified
        /// Exception in this class means this type. That is why catch clauses elsewhere write
        /// System.Exception explicitly.
        /// </summary>
        public class Exception : System.Exception
        {
            public Exception(string msg, System.Exception inner = null) : base(msg, inner)
            {
            }
        }

        /// <summary>
        /// Carries the PurchaseResult that BuyItem forwards to PurchaseFailed before rethrowing.
        /// </summary>
        public class PurchaseFailedException : Exception
        {
            public PurchaseResult Result { get; }

            public PurchaseFailedException(string msg, PurchaseResult result, System.Exception inner = null) : base(msg, inner)
            {
                this.Result = result;
            }
        }

        /// <summary>
        /// Used by ProcessResult for user cancellation; BuyItem reports it as PurchaseFailed with
        /// Canceled.
        /// </summary>
        public class PurchaseCanceledException : Exception
        {
            public PurchaseCanceledException(string msg, System.Exception inner = null) : base(msg, inner)
            {
            }
        }

        /// <summary>
        /// Profile section named "inventory". It starts as an empty JSON object, so before Load the
        /// inventory check sees no items.
        /// </summary>
        public class InventorySection : ProfileSection
        {
            public InventorySection(Profile profile) : base(profile, "inventory")
            {
                ProfileString = "{}";
            }
        }

        /// <summary>
        /// Serializable payload for PurchaseCompleted, with Diff mapping item names to the
        /// quantities gained.
        /// </summary>
        public class PurchaseCompletedArgs : IDiffEvent
        {
            /// <summary>
            /// Shared counter for transactionId. The field initializer runs in both constructors,
            /// so every instance, including ones made through the parameterless constructor, takes
            /// the next number starting from 1.
            /// </summary>
            private static uint currentId = 0;

            [Ixtarex.Util.Serialize]
            private uint transactionId = ++currentId;

            [Ixtarex.Util.Serialize]
            private bool isRestore;

            [Ixtarex.Util.Serialize]
            private bool isInit;

            [Ixtarex.Util.Serialize]
            private Dictionary<string, int> diff;

            [Ixtarex.Util.Serialize]
            private string packId;

            [Ixtarex.Util.Serialize]
            private string fullPackId;

            [Ixtarex.Util.Serialize]
            private string additionalData;

            public uint TransactionID => transactionId;

            public bool IsRestore => isRestore;

            public bool IsInit => isInit;

            public IReadOnlyDictionary<string, int> Diff => diff;

            public string PackId => packId;

            public string FullPackId => fullPackId;

            public string AdditionalData => additionalData;

            /// <summary>
            /// Diff is copied into a new dictionary, so the caller's dictionary can change later
            /// without affecting the event. PackId drops the last underscore segment: "gems_pack_2"
            /// splits into three pieces, and the first two give "gems_pack". A packId without an
            /// underscore gives "", and a null or empty one leaves PackId null.
            /// </summary>
            public PurchaseCompletedArgs(IReadOnlyDictionary<string, int> diff, string packId, bool isInit, bool isRestore, string additionalData)
            {
                this.isRestore = isRestore;
                this.isInit = isInit;
                this.diff = diff.ToDictionary(x => x.Key, x => x.Value);
                this.fullPackId = packId;
                this.additionalData = additionalData;

                if (!String.IsNullOrEmpty(packId))
                {
                    var pieces = fullPackId.Split('_');
                    this.packId = string.Join("_", pieces.Take(pieces.Length - 1));
                }
            }
            /// <summary>
            /// Parameterless constructor; every field stays at its default except transactionId,
            /// which still takes a number from the counter.
            /// </summary>
            PurchaseCompletedArgs()
            {
            }
        }

        /// <summary>
        /// EndDate is the value of LimitExpiration at the moment BuyItem raises the event.
        /// </summary>
        public class PurchaseLimitReachedArgs
        {
            public DateTime EndDate { get; }

            public PurchaseLimitReachedArgs(DateTime endDate)
            {
                this.EndDate = endDate;
            }
        }

        /// <summary>
        /// Result holds the raw transaction JSON string passed in by CheckInventory, not a status
        /// code; Diff is a copy of the inventory changes.
        /// </summary>
        public class GoogleRedeemCodeArgs
        {
            [Ixtarex.Util.Serialize]
            private Dictionary<string, int> diff;

            /// <summary>
            /// Set from the additionalData JSON text that triggered the redeem.
            /// </summary>
            public string Result { get; }

            public IReadOnlyDictionary<string, int> Diff => diff;

            public GoogleRedeemCodeArgs(string result, IReadOnlyDictionary<string, int> diff)
            {
                this.Result = result;
                this.diff = diff.ToDictionary(x => x.Key, x => x.Value);
            }

            GoogleRedeemCodeArgs()
            {
            }
        }

        public class PurchaseFailedArgs
        {
            public PurchaseResult Result { get; }

            public PurchaseFailedArgs(PurchaseResult result)
            {
                this.Result = result;
            }
        }

        /// <summary>
        /// Wraps a RestoreResult already converted from the native code by FromNativeRestoreError.
        /// </summary>
        public class RestoreFailedArgs
        {
            public RestoreResult Error { get; }

            public RestoreFailedArgs(RestoreResult error)
            {
                Error = error;
            }
        }

        public class StoreRefreshedArgs
        {
            public StoreData Data { get; }

            internal StoreRefreshedArgs(StoreData data)
            {
                this.Data = data;
            }
        }

        /// <summary>
        /// Typed view over formatter output, which has a "store" array and optional "promo_data".
        /// RawData keeps the source object so ProcessResult can rebuild the store later.
        /// </summary>
        public class StoreData
        {
            public IReadOnlyList<ItemData> Items { get; }

            public PromoData Promo { get; }

            public bool HasPromo => Promo != null;

            public JObject RawData { get; }

            /// <summary>
            /// For an empty object, or one without "store", Items and Promo both stay null. Promo
            /// is built only when promo_data exists and at least one visible item has HasPromo. The
            /// formatter sets HasPromo only during an active promotion, so expired or fully hidden
            /// promos leave HasPromo false.
            /// </summary>
            public StoreData(Ixtarex.Engine.World world, JObject storeData)
            {
                RawData = storeData;
                if (storeData.HasValues)
                {
                    JToken store;
                    if (storeData.TryGetValue("store", out store))
                    {
                        // "store" must be a JSON array whose elements are all objects; each one
                        // becomes an ItemData.
                        Items = new List<ItemData>(((JArray)store).Cast<JObject>().Select((x) => new ItemData(world, x)));

                        var promoData = storeData["promo_data"];
                        if (promoData != null && Items.Any(x => x.HasPromo && !x.Hidden))
                        {
                            Promo = new PromoData(world, (JObject)promoData);
                        }
                    }
                }
            }
            /// <summary>
            /// One store entry read from a formatter item object, covering pricing, bundle
            /// contents, categories and optional limits.
            /// </summary>
            public class ItemData
            {
                #region Fields
                Ixtarex.Engine.World world;
                #endregion

                #region Properties
                /// <summary>
                /// Represents the content of a bundle
                /// </summary>
                public IReadOnlyList<BundleItemData> BundleItems { get; }

                public PricingData Pricing { get; }

                /// <summary>
                /// Return all the categories the item is in
                /// </summary>
                public IReadOnlyList<string> Categories { get; }

                /// <summary>
                /// Nullable end of the item's promotion, cleared to null further down when the JSON
                /// had no usable date.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                readonly DateTime? m_endTime;
                public DateTime? EndTime => m_endTime;
                public bool HasPromo { get; }
                public string Id { get; }
                public bool Hidden { get; }
                public string Type { get; }
                public string Icon { get; }
                public string Image { get; }
                public string Name { get; }
                public string Description { get; }
                /// <summary>
                /// Transaction cid and sku come from the string fields the formatter wrote under
                /// transaction_cid and transaction_sku.
                /// </summary>
                public int Cid { get; }
                public int Sku { get; }
                /// <summary>
                /// Stays 0 unless a category tag of the form OrderId_n parses; see the constructor.
                /// </summary>
                public int OrderId { get; }

                /// <summary>
                /// Returns the remaining quantity of this item if any
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                readonly int? m_remaining;

                /// <summary>
                /// Returns the count of this item purchased by the user if set
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                readonly int? m_purchasedCount;
                /// <summary>
                /// Null when the source item had no "remaining" key, which lets callers tell an
                /// absent limit from a count of zero.
                /// </summary>
                public int? Remaining => m_remaining;
                /// <summary>
                /// Null when the source item had no "purchased_count" key.
                /// </summary>
                public int? PurchasedCount => m_purchasedCount;

                /// <summary>
                /// Required end time to be calculated correctly
                /// </summary>
                public TimeSpan? RemainingTime
                {
                    // Null until server time has been validated or when there is no end time;
                    // after the end time passes the value is negative.
                    get
                    {
                        return (ServerTime.IsServerTimeValidate && EndTime != null)
                            ? EndTime.Value - ServerTime.Now
                            : (TimeSpan?)null;
                    }
                }
                #endregion

                #region Constructor
                /// <summary>
                /// Reads the fields written by IapStoreFormatter.ProcessItem. The "bundle" value is
                /// cast to a JSON array of objects.
                /// </summary>
                internal ItemData(Ixtarex.Engine.World world, JObject itemData)
                {
                    this.world = world;

                    BundleItems = new List<BundleItemData>(((JArray)itemData["bundle"]).Cast<JObject>().Select((x) => new BundleItemData(x)));

                    Pricing = new PricingData(itemData);

                    // Categories come from one ';'-joined string: "OrderId_3;Featured" becomes
                    // ["OrderId_3", "Featured"].
                    Categories = new List<string>(itemData.SafeGetString("category").Split(';'));

                    Id = itemData.SafeGetString("id");
                    Type = itemData.SafeGetString("type");
                    Cid = itemData.SafeGetInt("transaction_cid");
                    Sku = itemData.SafeGetInt("transaction_sku");
                    Icon = itemData.SafeGetString("icon");
                    Image = itemData.SafeGetString("img");
                    Name = itemData.SafeGetString("name");
                    Description = itemData.SafeGetString("description");
                    HasPromo = itemData.SafeGetBool("hasPromo");
                    Hidden = itemData.SafeGetBool("hidden");
                    // Read here and compared below; a missing date leaves default(DateTime), which
                    // is then turned into null.
                    m_endTime = itemData.SafeGetDateTime("end_date");

                    // Optional process
                    m_remaining = null;
                    m_purchasedCount = null;

                    // Remaining
                    if (itemData.ContainsKey("remaining"))
                        m_remaining = itemData.SafeGetInt("remaining");

                    // PurchasedCount
                    if (itemData.ContainsKey("purchased_count"))
                        m_purchasedCount = itemData.SafeGetInt("purchased_count");

                    // this is for items without discount
                    if (EndTime == default(DateTime))
                        m_endTime = null;

                    // Order Id in category?
                    // Look for the orderId tag
                    var orderidTag = Categories.FirstOrDefault((x) => x.ToLower().Contains("orderid"));

                    // If we found it
                    if (orderidTag != null)
                    {
                        // It should follow this form : OrderId_{index}
                        var pieces = orderidTag.Split('_');
                        // TryParse always writes the out value, 0 on failure, so this starting
                        // value is overwritten. OrderId is assigned only on success: "OrderId_3"
                        // gives 3, while an unparseable index leaves OrderId at 0.
                        int orderId = 1000;

                        // And we try to get the index
                        bool parseSuccess = int.TryParse(pieces[1], global::System.Globalization.NumberStyles.Integer, global::System.Globalization.CultureInfo.InvariantCulture, out orderId);

                        if (parseSuccess)
                            OrderId = orderId;
                    }
                }
                #endregion

                /// <summary>
                /// One bundle entry. OldQuantity is the quantity before a bonus and is null when
                /// there is none, which also makes BonusQuantity null.
                /// </summary>
                public class BundleItemData
                {
                    public string Item { get; }

                    public int Quantity { get; }

                    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                    readonly int? m_oldQuantity;

                    public int? OldQuantity => m_oldQuantity;

                    /// <summary>
                    /// Nullable arithmetic: with Quantity 120 and OldQuantity 100 this is 20; with
                    /// OldQuantity null it is null.
                    /// </summary>
                    public int? BonusQuantity => Quantity - OldQuantity;

                    /// <summary>
                    /// A fraction, not a percentage: 20 / 100 gives 0.2. When OldQuantity is null,
                    /// the division by null gives null.
                    /// </summary>
                    public float? BonusQuantityPercent => ((float?)BonusQuantity ?? 0) / OldQuantity;

                    /// <summary>
                    /// The formatter writes replaced_quantity equal to quantity when there is no
                    /// bonus, and that case is mapped to a null OldQuantity here.
                    /// </summary>
                    internal BundleItemData(JObject bundleItemData)
                    {
                        Item = bundleItemData.SafeGetString("item");
                        Quantity = bundleItemData.SafeGetInt("quantity");
                        m_oldQuantity = bundleItemData.SafeGetInt("replaced_quantity");

                        if (OldQuantity == Quantity)
                            m_oldQuantity = null;
                    }
                }

                /// <summary>
                /// Current and previous price of an item, plus the relative change between them.
                /// </summary>
                public class PricingData
                {
                    public string CurrencyCode { get; }

                    public string CountryCode { get; }

                    public PriceData Current { get; }

                    public PriceData Old { get; }

                    public float? Variation { get; }

                    /// <summary>
                    /// Old is built whenever oldDisplayPrice is not blank; Current's values are
                    /// passed as fallbacks for each old field. The formatter writes the old* fields
                    /// only during an active price promotion.
                    /// </summary>
                    internal PricingData(JObject itemData)
                    {
                        CurrencyCode = itemData.SafeGetString("content_currency_code");
                        CountryCode = itemData.SafeGetString("country_code");
                        Current = new PriceData(
                            itemData.SafeGet<float>("price"),
                            itemData.SafeGetString("displayPrice"),
                            itemData.SafeGetString("content_id")
                        );

                        var oldDisplayPrice = itemData.SafeGetString("oldDisplayPrice", Current.DisplayPrice);
                        if (!string.IsNullOrWhiteSpace(oldDisplayPrice))
                        {
                            Old = new PriceData(
                                itemData.SafeGet<float>("oldPrice", Current.Price),
                                oldDisplayPrice,
                                itemData.SafeGetString("original_content_id", Current.ContentId)
                            );

                            // Relative change, negative for a discount: current 4.99 against old
                            // 9.99 gives about -0.50, and equal prices give 0.
                            Variation = (Current.Price - Old.Price) / Old.Price;
                        }
                    }

                    /// <summary>
                    /// Mutable holder for a numeric price, its display text and the store content
                    /// id.
                    /// </summary>
                    public class PriceData
                    {
                        public float Price { get; set; }
                        public string DisplayPrice { get; set; }
                        public string ContentId { get; set; }

                        internal PriceData(float price, string displayPrice, string contentId)
                        {
                            Price = price;
                            DisplayPrice = displayPrice;
                            ContentId = contentId;
                        }
                    }
                }
            }

            /// <summary>
            /// Promotion end time and description. It needs a World to reach the localization
            /// component when building the countdown message.
            /// </summary>
            public class PromoData
            {
                private readonly Ixtarex.Engine.World world;
                private readonly string remainingTimeMessage;

                public DateTime EndTime { get; }

                /// <summary>
                /// Computed from the current server time on each read, so it never is null and
                /// becomes negative once the promotion has ended.
                /// </summary>
                public TimeSpan? RemainingTime => EndTime - ServerTime.Now;

                /// <summary>
                /// The message template is picked once at construction. Each read fills placeholder
                /// {0} with the current RemainingTime, but the wording tier does not change as time
                /// passes.
                /// </summary>
                public string RemainingTimeMessage => string.Format(remainingTimeMessage, RemainingTime);

                public string Description { get; }

                public PromoData(Ixtarex.Engine.World world, JObject promoData)
                {
                    if (world == null)
                    {
                        // A null world is rejected immediately, because GetRemainingMessage
                        // dereferences it.
                        throw new ArgumentNullException("A valid world must be provided");
                    }

                    this.world = world;

                    EndTime = promoData.SafeGetDateTime("end_time");

                    Description = promoData.SafeGetString("description");

                    remainingTimeMessage = GetRemainingMessage();
                }

                /// <summary>
                /// Picks a localized message by remaining time: more than 4 days gives
                /// PromoEndingSoon; 2 to 4 days give PromoDaysLeft; 1 day gives PromoTimeLeft;
                /// under a day but positive gives PromoLastHour. For 3 days 5 hours: days=3,
                /// total_hours=77, hours=5, and PromoDaysLeft is chosen. Unvalidated server time,
                /// no localization component, or an ended promotion all give "".
                /// </summary>
                private string GetRemainingMessage()
                {
                    LocalizationComponent textCmp = world.GetGlobalComponent<LocalizationComponent>();

                    if (ServerTime.IsServerTimeValidate && textCmp != null)
                    {
                        var remaining = EndTime - ServerTime.Now;
                        var fParameters = new Dictionary<string, object>();
                        fParameters["days"] = remaining.Days;
                        fParameters["total_hours"] = (int)remaining.TotalHours;
                        fParameters["hours"] = remaining.Hours % 24;
                        fParameters["minutes"] = remaining.Minutes;
                        fParameters["seconds"] = remaining.Seconds;

                        if (remaining.Days > 4)
                        {
                            return textCmp.FormatString(new LocId("crm.PromoEndingSoon"), fParameters);
                        }
                        else if (remaining.Days >= 2)
                        {
                            return textCmp.FormatString(new LocId("crm.PromoDaysLeft"), fParameters);
                        }
                        else if (remaining.Days >= 1)
                        {
                            // The two most significant units of the remaining time, formatted by
                            // the localization component, fill the "time" parameter for the
                            // shorter messages.
                            fParameters["time"] = textCmp.FormatDuration(remaining, 2);
                            return textCmp.FormatString(new LocId("crm.PromoTimeLeft"), fParameters);
                        }
                        else if (remaining.TotalSeconds > 0)
                        {
                            fParameters["time"] = textCmp.FormatDuration(remaining, 2);
                            return textCmp.FormatString(new LocId("crm.PromoLastHour"), fParameters);
                        }
                    }

                    return "";
                }
            }
        }

        /// <summary>
        /// Declaration order defines the numeric values 0 to 7. IntToPurchaseResult casts unmapped
        /// native codes straight to this enum, so reordering members changes how those codes are
        /// read.
        /// </summary>
        public enum PurchaseResult
        {
            Ok,
            Unavailable,
            Canceled,
            LimitReached,
            PendingPurchase,
            CrmMismatch,
            StoreError,
            Unknown
        }

        #region store

        /// <summary>
        /// Asset path of a JSON array of game objects, chosen in the component template; when it is
        /// blank, ReadGameObjects reads nothing.
        /// </summary>
        [Ixtarex.Templates.TemplateIgnore(false), Ixtarex.Util.FileName("Game Objects", "*.json")]
        private string GameObjectsPath { get; set; }

        /// <summary>
        /// Restore outcome. Ok is never produced by the native-code mapping, and AlreadyRestored
        /// comes only from RestoreTransactionsImpl.
        /// </summary>
        public enum RestoreResult
        {
            Ok,
            Unknown,
            /// <summary>
            /// The user canceled the restore, or used a different Apple ID
            /// </summary>
            Canceled,
            /// <summary>
            /// The selected Apple ID didn't have anything to restore
            /// </summary>
            NothingToRestore,
            AlreadyRestored
        }

        /// <summary>
        /// Base restore exception. MakeException picks a subtype for Canceled and NothingToRestore
        /// and uses this class for every other result.
        /// </summary>
        public class RestoreFailedException : Exception
        {
            public RestoreResult Error { get; set; }

            public RestoreFailedException(string msg, RestoreResult error) : base(msg)
            {
                Error = error;
            }
        }

        /// <summary>
        /// Thrown when a restore completes with an empty inventory diff.
        /// </summary>
        public class AlreadyRestoredException : RestoreFailedException
        {
            public AlreadyRestoredException(string msg) : base(msg, RestoreResult.AlreadyRestored)
            {
            }
        }

        public class NothingToRestoreException : RestoreFailedException
        {
            public NothingToRestoreException(string msg) : base(msg, RestoreResult.NothingToRestore)
            {
            }
        }

        public class RestoreCanceledByUserException : RestoreFailedException
        {
            public RestoreCanceledByUserException(string msg) : base(msg, RestoreResult.Canceled)
            {
            }
        }

        /// <summary>
        /// Replaced by PropagateNewData and ProcessResultRemote. ProcessResult reads Data.RawData
        /// on success, so Data must already be set before a transaction succeeds.
        /// </summary>
        public StoreData Data { get; private set; }

        /// <summary>
        /// Assigning a new value is how inventory changes are announced. The setter goes through
        /// NotifySet, and OnPropertyChanged then turns the change into PurchaseCompleted.
        /// CheckInventory always assigns a fresh instance.
        /// </summary>
        protected PurchaseCompletedArgs PendingPurchaseCompletedArgs
        {
            get { return this.pendingPurchaseCompletedArgs; }

            private set { base.NotifySet(ref this.pendingPurchaseCompletedArgs, value, nameof(PendingPurchaseCompletedArgs)); }
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // Only this property triggers extra work; other property names just pass to the base
            // handler.
            switch (propertyName)
            {
                case nameof(PendingPurchaseCompletedArgs):
                    OnPurchaseCompleted(this.PendingPurchaseCompletedArgs);
                    break;
                default:
                    break;
            }
        }

        protected void OnPurchaseCompleted(PurchaseCompletedArgs purchaseCompletedArgs)
        {
            // A null value is not announced, so clearing the property never raises
            // PurchaseCompleted.
            if (purchaseCompletedArgs != null)
            {
                this.PurchaseCompleted?.Invoke(this, purchaseCompletedArgs);
            }
        }

        /// <summary>
        /// Guards each structural step of the game-object parser, so a malformed file fails with
        /// InvalidDataException instead of being misread.
        /// </summary>
        void EnsureTokenType(global::Newtonsoft.Json.JsonReader reader, JsonToken token)
        {
            if (reader.TokenType != token)
            {
                throw new global::System.IO.InvalidDataException($"Invalid game_object file : expected {token} token, got {reader.TokenType}");
            }
        }

        /// <summary>
        /// Moves one token forward and unboxes the raw value. JsonTextReader gives strings as
        /// string and booleans as bool, so "consumable": "false" as a string fails the cast and is
        /// reported as InvalidDataException.
        /// </summary>
        void ReadProperty<T>(JsonReader reader, string name, ref T property)
        {
            try
            {
                reader.Read();
                property = (T)reader.Value;
            }
            catch (System.InvalidCastException)
            {
                throw new global::System.IO.InvalidDataException($"Invalid game_object file : Error while reading {name}. Got {reader.ValueType.Name}, expected {typeof(T).Name} with TokenType : {reader.TokenType}");
            }
        }

        /// <summary>
        /// Reads one object and keeps only id and consumable, skipping every other property along
        /// with its nested value. Consumable defaults to true, so only an entry such as
        /// {"id":"no_ads","consumable":false} is added as non-consumable; entries with a blank id
        /// are ignored.
        /// </summary>
        void ReadGameObject(JsonReader reader)
        {
            EnsureTokenType(reader, JsonToken.StartObject);
            string id = null;
            bool consumable = true;

            while (reader.Read())
            {
                if (reader.TokenType == JsonToken.EndObject)
                    break;

                if (reader.TokenType == JsonToken.PropertyName)
                {
                    switch ((string)reader.Value)
                    {
                        case "id":
                            ReadProperty(reader, (string)reader.Value, ref id);
                            break;
                        case "consumable":
                            ReadProperty(reader, (string)reader.Value, ref consumable);
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }
            // Reached both after an EndObject and when the input runs out; in the second case this
            // check throws.
            EnsureTokenType(reader, JsonToken.EndObject);

            if (!String.IsNullOrWhiteSpace(id) && !consumable)
            {
                nonConsumableItems.Add(id);
            }
        }

        /// <summary>
        /// Parses the configured file as a top-level array of objects. An empty file, a non-array
        /// root or a non-object element throws. Ids are added to a set, so duplicates and repeated
        /// loads leave one entry each.
        /// </summary>
        void ReadGameObjects()
        {
            if (!string.IsNullOrWhiteSpace(GameObjectsPath))
            {
                using (var assetStream = AssetStream.OpenRead(GameObjectsPath))
                {
                    if (!assetStream.CanRead)
                        throw new System.IO.IOException($"game_object path specified, but cannot read it : {GameObjectsPath}");

                    using (var reader = new System.IO.StreamReader(assetStream))
                    {
                        using (var jsonReader = new JsonTextReader(reader))
                        {
                            if (!jsonReader.Read())
                                throw new System.IO.InvalidDataException($"Invalid game_object file : empty file");

                            EnsureTokenType(jsonReader, JsonToken.StartArray);

                            while (jsonReader.Read())
                            {
                                if (jsonReader.TokenType == JsonToken.EndArray)
                                    break;

                                ReadGameObject(jsonReader);
                            }
                            EnsureTokenType(jsonReader, JsonToken.EndArray);
                        }
                    }
                }
            }
        }
        #endregion store

        /// <summary>
        /// Makes this the instance the static native callbacks route to.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();
            mainInstance = this;
        }

        protected override void OnDestroy()
        {
            mainInstance = null;

            base.OnDestroy();
        }

        /// <summary>
        /// For the local player it first waits for native setup, then fetches the CRM data
        /// provider; for others it only fetches the provider. Base initialization and the
        /// game-object file come after. Cancellation is absorbed here, so an early cancel returns
        /// normally and may leave provider unset and the file unread.
        /// </summary>
        protected override async Task InitAsync(CancellationToken ct)
        {
            try
            {
                if (this.BelongsToLocalPlayer)
                {
                    await this.InitNative(ct);
                    ct.ThrowIfCancellationRequested();
                    ct.ThrowIfCancellationRequested();
                    provider = await World.GetProfileManager().GetUserComponentAsync<ICrmStandardDataProvider>(FedId, ct);
                    ct.ThrowIfCancellationRequested();
                }
                else
                {
                    provider = await World.GetProfileManager().GetUserComponentAsync<ICrmStandardDataProvider>(FedId, ct);
                    ct.ThrowIfCancellationRequested();
                }

                await base.InitAsync(ct);
                ct.ThrowIfCancellationRequested();

                ReadGameObjects();
                
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Uses the session's federation when there is one, otherwise the platform's. It locates
        /// the ecommerce and CRM IAP services, checking cancellation after each, then blocks until
        /// the native library reports it is initialized.
        /// </summary>
        private async Task InitNative(CancellationToken ct)
        {
            var federation = Session?.Federation ?? World.GetOnlinePlatform().Federation;

            string ecommUrl = await federation.LocateService(OnlineService.Ecommerce, Federation.Protocol.Unspecified, ct);
            ct.ThrowIfCancellationRequested();

            string crmIapUrl = await federation.LocateService(OnlineService.CrmIap, Federation.Protocol.Unspecified, ct);
            ct.ThrowIfCancellationRequested();

            string datacenter = federation.DatacenterName;
            await WaitLibInitialization(ct);
        }

        /// <summary>
        /// Runs only on the instance that is initialized and registered in mainInstance. Removing
        /// the handler before adding it keeps exactly one subscription across repeated starts. The
        /// inventory check uses isInit true, so it may reuse the login-cached inventory, and it
        /// waits for SetPurchaseHandlerReady.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            if (mainInstance != null && IsInitialized)
            {
                var crmComp = GetComponent<CRMComponent>();
                if (crmComp != null)
                {
                    crmComp.CrmRefreshAttempted -= Crm_CrmRefreshAttempted;
                    crmComp.CrmRefreshAttempted += Crm_CrmRefreshAttempted;
                }

                //Do an inventory check ASAP
                CheckInventory(null, true, CancellationToken).FireAndForgetTask();
            }
        }

        /// <summary>
        /// Unhooks the CRM handler that OnStart added, but only if initialization happened.
        /// </summary>
        public override void OnStop()
        {
            base.OnStop();

            if (IsInitialized)
            {
                var crmComp = GetComponent<CRMComponent>();
                if (crmComp != null)
                {
                    crmComp.CrmRefreshAttempted -= Crm_CrmRefreshAttempted;
                }
            }
        }

        /// <summary>
        /// Forwards a refreshed CRM config to the native CRM; an empty or null config string is not
        /// forwarded.
        /// </summary>
        private void Crm_CrmRefreshAttempted(object sender, OnlinePlatform.StandardCrm.Data e)
        {
            if (!String.IsNullOrEmpty(e.JsonConfigStr))
            {
                int crmPushConfigStatusRet = atlas.CRM.PushCrmConfig(e.JsonConfigStr);
            }
        }

        /// <summary>
        /// Two-step read from native memory: first ask for the size, then fill a buffer of exactly
        /// that capacity. A size of 0 means there is no data. Only a fill call that returns 0 leads
        /// to the data being formatted and published; for example, a size of 512 gives a
        /// 512-character buffer.
        /// </summary>
        private void RefreshStore()
        {
            StringBuilder sb = new StringBuilder(1);
            int size = atlas.IAPManager.ComputeAndGetIAPDataSize();
            if (size != 0)
            {
                sb.Capacity = size;
                size = atlas.IAPManager.GetIAPData(sb, (uint)sb.Capacity);
                if (size == 0)
                {
                    PropagateNewData(sb.ToString());
                }
            }
        }

        /// <summary>
        /// Only one purchase can be in flight. A different item while one is pending fails with
        /// PendingPurchase; the same item joins the existing wait without another native call. If
        /// the token is cancelled first, the await throws OperationCanceledException, which passes
        /// through without raising PurchaseFailed.
        /// </summary>
        public virtual async Task BuyItem(string item, CancellationToken ct)
        {
            try
            {
                // Links the caller's token with the component-wide source, so either one can end
                // the wait.
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, ctsrc.Token))
                {
                    if (buyItemTcs != null && item != pendingItem)
                        throw new PurchaseFailedException("There is already a pending purchase", PurchaseResult.PendingPurchase);

                    try
                    {
                        if (buyItemTcs == null)
                        {
                            this.buyItemTcs = new TaskCompletionSource<bool>();
                            this.pendingItem = item;
                            // The native call runs synchronously here; any exception it wraps as
                            // PurchaseFailedException reaches the outer catch.
                            BuyItem_(item, cts.Token);
                        }

                        // The registration is disposed after the wait, so a later cancellation
                        // cannot touch a newer purchase's completion source.
                        using (cts.Token.Register(() => buyItemTcs.TrySetCanceled()))
                        {
                            await buyItemTcs.Task;
                            if (cts.Token.IsCancellationRequested)
                                throw new PurchaseFailedException("Task cancelled while waiting for transaction result", PurchaseResult.Canceled);
                        }
                    }
                    finally
                    {
                        // Clears the pending state on every exit path, so the next BuyItem can
                        // start a fresh purchase.
                        buyItemTcs = null;
                        this.pendingItem = null;
                    }
                }
            }
            catch (PurchaseFailedException e)
            {
                // Listeners hear about every failure before the exception reaches the caller.
                RaisePurchaseFailed(e.Result);

                if (e.Result == PurchaseResult.LimitReached)
                {
                    // Uses the LimitExpiration that ProcessResult set from the transaction's
                    // "limit" field just before faulting the purchase.
                    PurchaseLimitReached?.Invoke(this, new PurchaseLimitReachedArgs(LimitExpiration));
                }

                throw;
            }
            catch (PurchaseCanceledException)
            {
                RaisePurchaseFailed(PurchaseResult.Canceled);
                throw;
            }
        }

        /// <summary>
        /// Converts a RestoreResult into the matching exception subtype; results without a
        /// dedicated subtype get the base RestoreFailedException carrying the result.
        /// </summary>
        private static RestoreFailedException MakeException(RestoreResult error)
        {
            switch (error)
            {
                case RestoreResult.NothingToRestore:
                    return new NothingToRestoreException("No item to restore for this iTunes account");
                case RestoreResult.Canceled:
                    return new RestoreCanceledByUserException("The restore action was canceled by the user");
            }
            return new RestoreFailedException($"An unknown error of type {error} occurred", error);
        }

        public Task RestoreTransactions(CancellationToken ct)
        {
            //We don't need to call this multiple times
            return restoreTransactionTask.RunTask(() => RestoreTransactionsImpl(ct));
        }

        /// <summary>
        /// Subscribes before starting the native restore, so results raised during the call are not
        /// missed. A PurchaseCompleted with IsRestore set finishes the task: an empty diff becomes
        /// AlreadyRestoredException, otherwise the diff is returned. Ordinary purchase events are
        /// ignored, and a RestoreFailed event faults the task. Both handlers are removed on every
        /// exit.
        /// </summary>
        protected virtual async Task<IReadOnlyDictionary<string, int>> RestoreTransactionsImpl(CancellationToken ct)
        {
            var tcs = new TaskCompletionSource<IReadOnlyDictionary<string, int>>();

            EventHandler<RestoreFailedArgs> restoreFailed = (sender, args) =>
            {
                tcs.SetException(MakeException(args.Error));
            };

            EventHandler<PurchaseCompletedArgs> purchaseCompleted = (sender, args) =>
            {
                if (args.IsRestore)
                {
                    if (args.Diff.Count == 0)
                    {
                        tcs.SetException(new AlreadyRestoredException("Items were already restored"));
                    }
                    else
                    {
                        tcs.SetResult(args.Diff);
                    }
                }
            };

            RestoreFailed += restoreFailed;
            PurchaseCompleted += purchaseCompleted;
            try
            {
                atlas.IAPManager.RestorePurchases();

                return await tcs.Task.WithCancellation(true, ct);
            }
            finally
            {
                RestoreFailed -= restoreFailed;
                PurchaseCompleted -= purchaseCompleted;
            }
        }

        /// <summary>
        /// Starts a non-init inventory check without waiting for it. The server inventory is always
        /// reloaded, and additionalData describes the transaction when one is known.
        /// </summary>
        public void CheckInventoryRemote(string additionalData = "")
        {
            CheckInventory(additionalData, false, CancellationToken).FireAndForgetTask();
        }

        /// <summary>
        /// Releases every inventory check waiting on the gate; later calls have no effect.
        /// </summary>
        public void SetPurchaseHandlerReady() => purchaseHandlerReady.TrySetResult(true);

        /// <summary>
        /// Compares server quantities with the cached inventory and writes each server value back
        /// into the cache. Consumables report the difference: gems going from 100 to 150 gives +50.
        /// Non-consumables report 1 only when going from 0 to non-zero. Names missing from the
        /// cache report their full quantity. Cached names absent from the server are left
        /// untouched.
        /// </summary>
        private async Task CheckInventory(string additionalData, bool isInit, CancellationToken ct)
        {
            try
            {
                await purchaseHandlerReady.Task.WithCancellation(ct);

                var storageService = Session.GetService<StorageService>();
                InventorySection systemInventory = storageService.GetProfile().GetProfileSection<InventorySection>("inventory");
                if (!isInit || !systemInventory.IsLoaded) //Avoid re-downloading the player's inventory again if we already have it cached from the login
                {
                    await systemInventory.Load(ct);
                }

                ct.ThrowIfCancellationRequested();

                var diff = new Dictionary<string, int>();

                foreach (var kvp in systemInventory.JsonProfile)
                {
                    var name = kvp.Key;
                    // Each profile value must be a JSON integer; the reader returns these boxed as
                    // long, so they are unboxed to long and then narrowed to int.
                    var newQuantity = (int)(long)((JValue)kvp.Value).Value;
                    int oldQuantity;
                    if (inventory.TryGetValue(name, out oldQuantity))
                    {
                        if (nonConsumableItems.Contains(name))
                        {
                            if (oldQuantity == 0 && newQuantity != 0)
                            {
                                diff[name] = 1;
                            }
                        }
                        else
                        {
                            if (oldQuantity != newQuantity)
                            {
                                diff[name] = newQuantity - oldQuantity;
                            }
                        }
                    }
                    else
                    {
                        diff[name] = newQuantity;
                    }
                    inventory[name] = newQuantity;
                }

                var isRedeemTransaction = false;
                var isRestore = false;

                string fullPackId = null;

                if (!string.IsNullOrEmpty(additionalData))
                {
                    // additionalData is the merged transaction JSON built in
                    // OnIAPTransactionCompleted, so it carries item_id, is_restore and
                    // isRedeemCode when the native side sent them.
                    var transactionJson = Json.LoadObject(additionalData);

                    // Fetch itemId
                    fullPackId = transactionJson.SafeGetString("item_id");

                    // gamecoach orders have no item_id, but the one and only property is the pack name
                    if (string.IsNullOrEmpty(fullPackId))
                    {
                        fullPackId = transactionJson.Properties().First().Name;
                    }

                    isRedeemTransaction = transactionJson.SafeGetBool("isRedeemCode");
                    isRestore = transactionJson.SafeGetBool("is_restore");

                    var pieces = fullPackId.Split('_');
                    // The same trimming as PurchaseCompletedArgs: "gems_pack_2" becomes
                    // "gems_pack", which is the id reported to the CRM.
                    var packId = string.Join("_", pieces.Take(pieces.Length - 1));
                    if (diff.Count != 0)
                    {
                        // The CRM config is loaded before the purchase is recorded, and only when
                        // the inventory actually changed.
                        await GetComponent<CRMComponent>().CrmConfigAsync(ct);
                        GetComponent<CRMComponent>().IapPurchase(packId, 1);
                    }
                }

                // A redeem with changes raises only GoogleRedeemCode. A restore with no changes
                // still raises PurchaseCompleted, which is how RestoreTransactionsImpl detects
                // AlreadyRestored. A redeem with no changes that is not a restore raises nothing.
                if (isRedeemTransaction && diff.Count != 0)
                {
                    RaiseGoogleRedeemCode(additionalData, diff);
                }
                else if (diff.Count != 0 || isRestore)
                {
                    //There is a change in our inventory, or this is a restore (we need to inform the backend)
                    PendingPurchaseCompletedArgs = new PurchaseCompletedArgs(diff, fullPackId, isInit, isRestore, additionalData);
                }
            }
            catch (System.Exception e)
            {
                // Online request failures are swallowed because the check runs fire-and-forget and
                // is repeated on later triggers. Any other exception is rethrown.
                if (!(e is EngineOnline.OnlinePlatform.IOnlineRequestException))
                    throw;
            }
        }

        private void RaiseGoogleRedeemCode(string extraData, IReadOnlyDictionary<string, int> diff)
        {
            GoogleRedeemCode?.Invoke(this, new GoogleRedeemCodeArgs(extraData, diff));
        }

        private void RaisePurchaseFailed(PurchaseResult result)
        {
            PurchaseFailed?.Invoke(this, new PurchaseFailedArgs(result));
        }

        private void RaiseRestoreFailed(int error)
        {
            RestoreFailed?.Invoke(this, new RestoreFailedArgs(FromNativeRestoreError(error)));
        }

        /// <summary>
        /// Turns a native result into the outcome of the pending purchase. Every ?. allows results
        /// that arrive with no BuyItem waiting, such as restores. On Ok, the purchase is completed
        /// first, and then the store rebuild and inventory check run in the background.
        /// </summary>
        private void ProcessResult(PurchaseResult result, string additionalData)
        {
            if (result == PurchaseResult.Canceled)
            {
                buyItemTcs?.SetException(new PurchaseCanceledException("Purchase canceled by the user"));
            }
            else if (result != PurchaseResult.Ok)
            {
                if (result == PurchaseResult.LimitReached)
                {
                    //Convert additional data str to json to get limit value
                    var transactionJson = Json.LoadObject(additionalData);
                    // The "limit" field is read as an integer epoch value and converted to
                    // LimitExpiration before the purchase task is faulted.
                    var limitDate = transactionJson.SafeGetInt("limit");

                    LimitExpiration = DateTimeUtil.FromEpoch(limitDate);
                }

                buyItemTcs?.SetException(new PurchaseFailedException("Purchase failed", result));
            }
            else
            {
                buyItemTcs?.TrySetResult(true);
                // Serializes the current raw store data so ProcessResultRemote can rebuild it;
                // Data must already be set.
                ProcessResultRemote(result, additionalData, Data.RawData.ToString(), CancellationToken).FireAndForgetTask();
            }
        }

        /// <summary>
        /// Rebuilds Data from the serialized store JSON, then runs a non-init inventory check with
        /// the transaction JSON, so the server inventory is reloaded.
        /// </summary>
        private async Task ProcessResultRemote(PurchaseResult result, string additionalData, string storeData, CancellationToken ct)
        {
            Data = new StoreData(World, Json.LoadObject(storeData));
            await CheckInventory(additionalData, false, ct);
        }

        /// <summary>
        /// Static entry point for native code; it forwards to the live instance and does nothing
        /// when there is none.
        /// </summary>
        [MonoPInvokeCallback(typeof(PurchaseResultFunc))]
        static void OnPurchaseResult(PurchaseResult result, string additionalData)
        {
            mainInstance?.ProcessResult(result, additionalData);
        }

        [MonoPInvokeCallback(typeof(RestoreFailedFunc))]
        static void OnRestoreFailed(int error)
        {
            // Routes the native restore error to the live instance, which maps it and raises
            // RestoreFailed.
            mainInstance?.RaiseRestoreFailed((int)error);
        }

        /// <summary>
        /// Turns the native store JSON, with "items" and an optional "promotion", into the shape
        /// StoreData reads: "store" plus "promo_data". It also decides which items show as
        /// promoted.
        /// </summary>
        private class IapStoreFormatter
        {
            DateTime m_serverTime;

            /// <summary>
            /// A null server time leaves m_serverTime at DateTime.MinValue, so any promotion with a
            /// later end date counts as active.
            /// </summary>
            public IapStoreFormatter(DateTime? serverTimeUTC)
            {
                if (serverTimeUTC.HasValue)
                {
                    m_serverTime = serverTimeUTC.Value;
                }
            }

            /// <summary>
            /// promo_data is written whenever a promotion exists, even an expired one. has_promo is
            /// true only while the server time is before its end_date; when it is false, no item
            /// gets hasPromo, and StoreData leaves Promo null.
            /// </summary>
            public JObject ProcessStore(string jsonStr)
            {
                JObject strore = new JObject();

                JObject data = Json.LoadObject(jsonStr);
                JToken items = data["items"];
                JToken promotion = data["promotion"];
                bool has_promo = false;
                if (promotion != null)
                {
                    DateTime promoEndTime = promotion.SafeGetDateTime("end_date");
                    has_promo = m_serverTime < promoEndTime;
                    string description = promotion.SafeGetString("description");
                    JObject promoData = new JObject();
                    promoData["description"] = description;
                    promoData["end_time"] = promoEndTime;
                    strore["promo_data"] = promoData;
                }
                strore["store"] = ProcessItems(items, has_promo);
                return strore;
            }

            /// <summary>
            /// ProcessItem returns an empty object for unusable items, so only objects that gained
            /// an "id" key are kept.
            /// </summary>
            public JToken ProcessItems(JToken items, bool has_promo)
            {
                JArray newItems = new JArray();
                foreach (JObject item in items.AsEnumerable())
                {
                    JObject newItem = ProcessItem(item, has_promo);
                    if (newItem != null && newItem.ContainsKey("id"))
                    {
                        newItems.Add(newItem);
                    }
                }

                return newItems;
            }

            /// <summary>
            /// Only the first billing method is read. An item with no name, no billing_methods, or
            /// neither display_price nor replaced_display_price is returned empty and later
            /// dropped.
            /// </summary>
            public JObject ProcessItem(JObject item, bool has_promo)
            {
                JObject newItem = new JObject();

                string item_name = item.SafeGetString("name");
                JToken billing_methods = null;
                item.TryGetValue("billing_methods", out billing_methods);
                JObject pricing = (JObject)billing_methods?[0];
                if (item_name == "" ||
                    billing_methods == null ||
                    !pricing.ContainsKey("replaced_display_price") && !pricing.ContainsKey("display_price"))
                {
                    return newItem;
                }

                if (item.ContainsKey("promotion"))
                {
                    newItem["end_date"] = item["promotion"].SafeGetString("end_date");
                }
                newItem["id"] = item.SafeGetString("entry_id");
                newItem["name"] = item.SafeGetString("name");
                newItem["description"] = item.SafeGetString("description");
                newItem["transaction_sku"] = item.SafeGetString("sku");
                newItem["transaction_cid"] = item.SafeGetString("cid");
                // icon and img both receive the icon name with ".png" appended, or "" when the
                // item has no icon.
                newItem["icon"] = newItem["img"] = item.ContainsKey("icon") ? item.SafeGetString("icon") + ".png" : "";

                if (item.ContainsKey("remaining"))
                {
                    newItem["remaining"] = item.SafeGetInt("remaining");
                }

                if (item.ContainsKey("purchased_count"))
                {
                    newItem["purchased_count"] = item.SafeGetInt("purchased_count");
                }

                string replaced_display_price = pricing.SafeGetString("replaced_display_price");
                float replaced_price = pricing.SafeGet<float>("replaced_price");
                float price = pricing.SafeGet<float>("price");
                string display_price = pricing.SafeGet<string>("display_price");
                string currency_symbol = pricing.SafeGet<string>("currency_symbol");
                string currency = pricing.SafeGet<string>("currency");
                // Digit characters used to locate the numeric part of a display price.
                char[] numbers = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };

                //Filter "/month" text from display_price & replaced_price
                if (!string.IsNullOrEmpty(display_price))
                {
                    // Keeps the span from the first digit to the last one and prefixes the
                    // currency code: "$4.99/month" with currency "USD" becomes "USD 4.99".
                    var start = display_price.IndexOfAny(numbers);
                    var end = display_price.LastIndexOfAny(numbers) + 1;

                    display_price = currency + " " + display_price.Substring(start, end - start);
                }

                if (!string.IsNullOrEmpty(replaced_display_price))
                {
                    var start = replaced_display_price.IndexOfAny(numbers);
                    var end = replaced_display_price.LastIndexOfAny(numbers) + 1;

                    replaced_display_price = currency + " " + replaced_display_price.Substring(start, end - start);
                }

                // An item is marked promoted only while the store promotion is active and it has
                // either a price cut or a quantity bonus.
                newItem["hasPromo"] = has_promo && (HasPricePromotion(replaced_display_price, replaced_price, price) || HasAmountPromotion(item));
                newItem["hidden"] = item.SafeGetBool("hidden");

                JToken bundlePack = null;
                item.TryGetValue("bundle", out bundlePack);
                // Item-level quantity fields below depend on whether the item has bundle entries.
                newItem["is_bundle"] = bundlePack.Count() > 0;
                newItem["bundle_item_count"] = bundlePack.Count();
                if (bundlePack.Count() > 0)
                {
                    JArray bundle = new JArray();
                    foreach (JObject p in bundlePack.AsEnumerable())
                    {
                        JObject b = new JObject();
                        int quantity = p.SafeGetInt("quantity");
                        int replaced_quantity = p.SafeGetInt("replaced_quantity");
                        b["item"] = p.SafeGetString("item");
                        b["quantity"] = quantity;
                        // Without a replaced quantity, replaced_quantity falls back to quantity;
                        // ItemData then maps that equality to a null OldQuantity.
                        b["replaced_quantity"] = replaced_quantity > 0 ? replaced_quantity : quantity;
                        b["bonusQuantity"] = replaced_quantity > 0 ? (replaced_quantity - quantity) : 0;
                        // Bonus percentage rounded to a whole number: quantity 120 with replaced
                        // 100 gives 20, and no replaced quantity gives 0.
                        b["bonusQuantityPercent"] = replaced_quantity > 0 ? Math.Round(100.0 * ((float)quantity - replaced_quantity) / replaced_quantity) : 0;
                        bundle.Add(b);
                    }
                    newItem["bundle"] = bundle;
                    // Content ids and country code are written only for bundle items; PricingData
                    // reads them with fallbacks.
                    newItem["content_id"] = pricing.SafeGetString("content_id");
                    newItem["country_code"] = item.SafeGetString("locale");
                    newItem["original_content_id"] = pricing.SafeGetString("replaced_content_id");
                }
                newItem["displayPrice"] = display_price;
                newItem["price"] = price;

                // During an active promotion the discounted price stays current and the old price
                // is added: replaced 10 and price 7.5 give priceReductionPercent 25. Outside a
                // promotion the replaced price is shown as the current price instead.
                if (HasPricePromotion(replaced_display_price, replaced_price, price))
                {
                    if (has_promo)
                    {
                        newItem["oldDisplayPrice"] = replaced_display_price;
                        newItem["oldPrice"] = replaced_price;
                        newItem["priceReductionPercent"] = Math.Round((100.0) * (replaced_price - price) / replaced_price);
                    }
                    else
                    {
                        newItem["displayPrice"] = replaced_display_price;
                        newItem["price"] = replaced_price;
                    }
                }
                // Bundles always report a quantity of 1; other items take their "amount" field.
                int quantityGot = 1;
                if (bundlePack.Count() <= 0)
                {
                    quantityGot = item.SafeGetInt("amount");
                }

                newItem["quantity"] = quantityGot;
                if (item.ContainsKey("category"))
                {
                    string category = "";
                    // Categories are joined with ';', the separator ItemData splits categories on.
                    foreach (var cate in item.SafeGetArray<string>("category"))
                    {
                        if (!string.IsNullOrEmpty(category))
                        {
                            category += ";";
                        }
                        category += cate;
                    }

                    newItem["category"] = category;
                }
                newItem["content_currency_code"] = currency;
                // During an active promotion the bonus split is published: quantity 150 with
                // replaced_quantity 100 gives oldQuantity 50, bonusQuantity 100 and
                // bonusQuantityPercent 50. Without a promotion, quantity is overwritten with 150 -
                // 100 = 50.
                if (HasAmountPromotion(item))
                {
                    int quantity = item.SafeGetInt("quantity");
                    int replaced_quantity = item.SafeGetInt("replaced_quantity");
                    if (has_promo)
                    {
                        newItem["oldQuantity"] = quantity - replaced_quantity;
                        newItem["bonusQuantity"] = replaced_quantity;
                        newItem["bonusQuantityPercent"] = Math.Round((100.0) * ((float)quantity - replaced_quantity) / replaced_quantity);
                    }
                    else
                    {
                        newItem["quantity"] = quantity - replaced_quantity;
                    }
                }

                return newItem;
            }

            /// <summary>
            /// True only when a replacement price text exists, the replacement price is positive
            /// and it exceeds the current price: 9.99 against 4.99 is true.
            /// </summary>
            public bool HasPricePromotion(string replaced_display_price, float replaced_price, float price)
            {
                if (!String.IsNullOrEmpty(replaced_display_price) && replaced_price > 0)
                {
                    return (replaced_price > price);
                }
                return false;
            }

            /// <summary>
            /// For bundles, the first entry with both quantities positive decides the answer; for
            /// other items, the item-level quantity and replaced_quantity decide.
            /// </summary>
            public bool HasAmountPromotion(JObject item)
            {
                JToken bundlePack = null;
                item.TryGetValue("bundle", out bundlePack);
                if (bundlePack.Count() > 0)
                {
                    foreach (JToken p in bundlePack.AsEnumerable())
                    {
                        int replaced_quantity = p.SafeGetInt("replaced_quantity");
                        int quantity = p.SafeGetInt("quantity");
                        if (replaced_quantity > 0 && quantity > 0)
                        {
                            return quantity > replaced_quantity;
                        }
                    }
                }
                else
                {
                    int replaced_quantity = item.SafeGetInt("replaced_quantity");
                    int quantity = item.SafeGetInt("quantity");
                    if (replaced_quantity > 0 && quantity > 0)
                    {
                        return quantity > replaced_quantity;
                    }
                }
                return false;
            }

            public int GetTierFromItem(JToken item)
            {
                return 0;
            }
        }

        /// <summary>
        /// Formats the store against the current server time, replaces Data, then notifies
        /// listeners. Listeners always see the new Data.
        /// </summary>
        protected void PropagateNewData(string data)
        {
            var serverTime = ServerTime.Now; // accurate enough
            
            IapStoreFormatter forrmatter = new IapStoreFormatter(serverTime);
            Data = new StoreData(World, forrmatter.ProcessStore(data));
            StoreRefreshed?.Invoke(this, new StoreRefreshedArgs(Data));
        }

        /// <summary>
        /// Virtual hook between the native store callback and PropagateNewData; overrides can
        /// change how raw store text is handled.
        /// </summary>
        protected virtual void RaiseStoreRefreshed(string data)
        {
            PropagateNewData(data);
        }

        /// <summary>
        /// The native buffer is decoded as UTF-8 using the given byte count before it reaches the
        /// live instance.
        /// </summary>
        [MonoPInvokeCallback(typeof(StoreRefreshedFunc))]
        static void OnStoreRefreshed(IntPtr data, uint size)
        {
            string dataStr = data.ToUtf8(size);
            mainInstance?.RaiseStoreRefreshed(dataStr);
        }

        /// <summary>
        /// The native status flag is not inspected; the store data is always pulled through
        /// RefreshStore.
        /// </summary>
        [MonoPInvokeCallback(typeof(atlas.IAPManager.IAP_StoreRefreshedCallback))]
        static void OnIAPStoreRefreshed(bool status)
        {
            mainInstance?.RefreshStore();
        }

        /// <summary>
        /// Builds the transaction JSON by adding item, certificate, signature and transaction
        /// fields to the store JSON. JObject.Add throws on a duplicate name, so the store JSON must
        /// not already contain these keys. When the transaction has no item id, "" is stored, and
        /// CheckInventory then uses the first property name instead.
        /// </summary>
        [MonoPInvokeCallback(typeof(atlas.IAPManager.IAP_TransactionCompletedCallback))]
        public static void OnIAPTransactionCompleted(
             string storeItemsJson,
             int transactionResult,
             string transactionMessage,
             string transactionJson,
             string userJson
             )
        {
            var transactionObject = Json.LoadObject(transactionJson);
            var storeObject = Json.LoadObject(storeItemsJson);
            storeObject.Add("item_id", (transactionObject.SelectToken("item")?.SafeGetString("id") ?? ""));
            storeObject.Add("store_certificate", transactionObject.SafeGetString("store_certificate"));
            storeObject.Add("store_signature", transactionObject.SafeGetString("store_signature"));
            storeObject.Add("original_transaction_identifier", transactionObject.SafeGetString("original_transaction_identifier"));
            storeObject.Add("transaction_id", transactionObject.SafeGetString("transaction_id"));
            storeObject.Add("transaction_receipt", transactionObject.SafeGetString("transaction_receipt"));
            PurchaseResult result = IapStoreComponent.IntToPurchaseResult(transactionResult);

            // The tracking hook runs before ProcessResult, so it sees the transaction before the
            // purchase task completes.
            mainInstance?.trackPurchase(transactionObject, storeObject, transactionMessage, transactionResult);

            mainInstance?.ProcessResult(result, storeObject.ToString());

            if (result == PurchaseResult.Ok)
            {
                // After a successful transaction the native user profile is refreshed as well.
                atlas.UserProfile.RefreshSeshatProfile(OnRefreshSeshatProfile);
            }
        }

        [MonoPInvokeCallback(typeof(atlas.UserProfile.UserProfile_RefreshCallback))]
        public static void OnRefreshSeshatProfile(int status)
        {
        }

        /// <summary>
        /// Virtual hook with an empty default, given the parsed transaction, the merged store JSON,
        /// the message and the raw native code.
        /// </summary>
        protected virtual void trackPurchase(JObject transactionStr, JObject storeITemsJson, string transactionMessage, int result)
        {
        }

        #region NATIVE
        /// <summary>
        /// Starts the native purchase with userJson, or "{}" when it is null.
        /// OperationCanceledException becomes Canceled and OnlineRequestFailedException becomes
        /// Unknown. The last catch names the nested Exception type, so other system exceptions pass
        /// through unwrapped.
        /// </summary>
        void BuyItem_(string item, CancellationToken ct)
        {
            try
            {
                    int buyResult = atlas.IAPManager.IAPBuy(item, userJson ?? "{}");
            }
            catch (OperationCanceledException e)
            {
                throw new PurchaseFailedException("Task canceled while getting access token", PurchaseResult.Canceled, e);
            }
            catch (OnlineRequestFailedException e)
            {
                throw new PurchaseFailedException("Something went wrong while getting access token", PurchaseResult.Unknown, e);
            }
            catch (Exception e)
            {
                throw new PurchaseFailedException("Something went wrong while getting access token", PurchaseResult.Unknown, e);
            }
        }

        void UpdateSignatures()
        {
        }

        void UpdateIAPGameObject()
        {
        }

        /// <summary>
        /// Returns at once if the native library is already up. Otherwise it waits for
        /// LibInitialized, which OnUpdate raises on every frame while the library reports
        /// initialized, so the wait ends at the first update after initialization. The token
        /// cancels the wait, and the handler is always removed.
        /// </summary>
        async Task WaitLibInitialization(CancellationToken ct)
        {
            if (!EngineOnlineDll.AtlasInitialized)
            {
                TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
                using (ct.Register(() => tcs.TrySetCanceled()))
                {
                    EventHandler handler = (obj, evt) => tcs.TrySetResult(true);
                    LibInitialized += handler;
                    try
                    {
                        await tcs.Task;
                    }
                    finally
                    {
                        LibInitialized -= handler;
                    }
                }
            }
        }

        /// <summary>
        /// Raised from OnUpdate on every frame after the native library reports initialization, not
        /// just once.
        /// </summary>
        event EventHandler LibInitialized;

        public override void OnUpdate()
        {
            base.OnUpdate();

            if (EngineOnlineDll.AtlasInitialized)
            {
                LibInitialized?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Overridable signature source; the default supplies none.
        /// </summary>
        protected virtual IEnumerable<Signature> GetSignatures()
        {
            return Enumerable.Empty<Signature>();
        }

        /// <summary>
        /// Overridable key; the default is four zero words.
        /// </summary>
        protected virtual uint[] GetSignatureKey()
        {
            return new uint[4];
        }

        protected virtual IAPGameObject GetIapGameObject()
        {
            return new IAPGameObject("", "", "");
        }

        /// <summary>
        /// Queries the native manager directly on each call; the result is not cached.
        /// </summary>
        public bool LimitationsActive()
        {
            return atlas.IAPManager.CheckIfLimitationsActive();
        }

        /// <summary>
        /// The native-callable delegates are kept in static fields, so they stay reachable for the
        /// lifetime of the type.
        /// </summary>
        static PurchaseResultFunc PurchaseResultDelegate = new PurchaseResultFunc(OnPurchaseResult);
        static RestoreFailedFunc RestoreFailedDelegate = new RestoreFailedFunc(OnRestoreFailed);
        static StoreRefreshedFunc StoreRefreshedDelegate = new StoreRefreshedFunc(OnStoreRefreshed);
        #endregion //NATIVE
    }
}
