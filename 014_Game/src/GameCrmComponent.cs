/*
 * Applies remote CRM configuration once it is available, and turns native pointcut actions into
 * bundle or rate-the-game popup events. The configuration either is already loaded at OnPostStart,
 * in which case the handler runs at once, or arrives later through CrmDataSet. The handler starts
 * Crashlytics and Analytics, sets inbox options, the disabled-building list, the A/B tag string
 * and an FTUE save-point override. Pointcut handling is subscribed in OnStart, gated by
 * EnablePointcuts and polled on each constant update. The remaining methods are lookups over
 * CrmConfig's IAP and offline store items and the global IAP store data: prices, currencies,
 * quantities, limitation rules parsed from "key=value" categories, and promotion end dates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using static EngineOnline.OnlinePlatform.StandardCrm;
using Game.Components;
using Game.Components.CRM;
using Game.Components.DebugUtilities;
using Game.Components.PlayerProfile;
using Game.Components.Scene;
using Game.Online;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Firebase.Analytics;
using Ixtarex.Firebase.Crashlytics;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using Vector3 = Ixtarex.Engine.Vector3;

namespace Game
{
    [Component("Game Specific/Online/Crm", false)]
    public class GameCrmComponent : CRMComponent
    {
	    private const string CRM_TRIAL_VERSIONS_KEY = "_TrialVersions";
	    private const string CRM_TRIAL_SUBSCRIBTIONS_KEY = "AllowNewSubscribtions";
	    private const string CRM_TRIAL_PERIOD_KEY = "TrialPeriodOver";
        /// <summary>
        /// Keys read from CrmConfig.RawGameParameters by the Process methods below; CRM_ENABLE is
        /// the boolean flag looked up inside the Crashlytics and Analytics objects.
        /// </summary>
        private const string CRM_CRASHALYTICS = "CrashlyticsParams";
        private const string CRM_ANALYTICS = "AnalyticsParams";
        private const string CRM_INBOXPARAMS = "InboxParams";
        private const string CRM_BUILDING_DISABLED = "BuildingDisabled";
        private const string CRM_ENABLE = "Enable";
        private const string CRM_FTUE = "FTUEParams";
        private const string CRM_FTUE_OVERRIDE_SAVEPOINTS = "OverrideSavePoints";

        /// <summary>
        /// Shared loader that is raised with this instance when CRM data is first applied and
        /// cleared again in OnStop.
        /// </summary>
        public static readonly SafeLoader<GameCrmComponent> SafeLoader = new();
        /// <summary>
        /// Comma-joined tags that contain a dot, capped at 256 characters; empty until CRM data is
        /// processed or when the data has no tags.
        /// </summary>
        public string ABGroups { get; private set; } = "";
        /// <summary>
        /// Raised when a native pointcut names a bundle that matches a pack in the active IAP
        /// store; carries the pack and the popup template name.
        /// </summary>
        public event EventHandler<BuddlePopupEventArgs> OnBundlePopupTriggered;
        public event EventHandler OnRateTheGamePopupTriggered;
        
        /// <summary>
        /// Starts false, so pointcuts stay blocked until EnablePointcuts(true) is called.
        /// </summary>
        private bool PointcutsEnabled  {get; set; } = false;
        /// <summary>
        /// Makes ProcessCrashalytics run its setup at most once per instance, even if CRM data is
        /// processed again.
        /// </summary>
        private bool _crashalyticsStarted = false;

        /// <summary>
        /// Set only after Firebase Analytics has been initialised with a valid user id, which stops
        /// ProcessAnalytics from initialising it twice.
        /// </summary>
        public bool AnalyticsStated { get; private set; } = false;

        private void GameCrmComponent_CrmDataSet(object sender, CrmDataSetArgs e)
        {
            // The handler removes itself first, so later CrmDataSet raises do not rerun the
            // one-time setup below.
            CrmDataSet -= GameCrmComponent_CrmDataSet;
            SafeLoader.RaiseLoad(this);
            // Item validation runs only in the editor, before the parameter groups are applied.
            if (MainLoop.IsEditor)
            {
                ValidateAllItems();
            }

            ProcessCrashalytics();
            ProcessAnalytics();
            ProcessInboxParams();
            ProcessBuildingDisabled();
            ProcessABGroups(e.NewData.Tags);
            ProcessFTUEOverride();
        }

        private void ProcessABGroups(string[] tags)
        {
            if(tags != null){
                // Only tags containing a '.' are kept, e.g. ["ab.red", "vip", "ab.fast"] gives
                // "ab.red,ab.fast".
                ABGroups = string.Join(",", tags.Where(c => c.Contains('.')));
                // Truncates to at most 256 characters; shorter strings pass through unchanged.
                ABGroups = ABGroups.Substring(0, Math.Min(ABGroups.Length, 256));
            }else{
                ABGroups = "";
            }
        }

        public void ValidateAllItems()
        {
            // Validates every item in the global IAP store data against its list of bundle item
            // names; does nothing if the store or its data is missing.
            var iapStore = (GameIapStoreComponent)World.GetGlobalComponent<IapStoreComponent>();
            if (iapStore != null && iapStore.Data != null && iapStore.Data.Items != null)
            {
                foreach (var itemData in iapStore.Data.Items)
                {
                    iapStore.ItemIsValid(itemData.Id, itemData.BundleItems.Select(x => x.Item).ToList());
                }
            }
        }

        public T GetRawGameValue<T>(string name, char sep = '.')
        {
	        // name is a path split on sep, with default(T) passed as the fallback; CrmConfig being
	        // null leaves parameters null.
	        var parameters = CrmConfig?.RawGameParameters;
            return parameters.FindValue(name, default(T), sep);
        }
        /// <summary>
        /// Same lookup as GetRawGameValue but returns the raw JToken, with null passed as the
        /// fallback.
        /// </summary>
        public JToken GetRawGameToken(string name, char sep = '.')
        {
	        var parameters = CrmConfig?.RawGameParameters;
            return parameters.FindValue<JToken>(name, null, sep);
        }

        public override void OnStart()
        {
            base.OnStart();
            
            // Subscribed here and removed in OnStop, so pointcut actions are only handled between
            // start and stop.
            PointcutActionTriggered += GameCrmComponent_PointcutActionTriggered;
        }

        public override void OnPostStart()
        {
            base.OnPostStart();

            // CRM data may already be present when the component starts; running the handler
            // directly covers that case, and subscribing covers data that arrives later.
            if (CrmConfig != null)
            {
                //The module loaded the CRM data before the component was ready.
                GameCrmComponent_CrmDataSet(this, new CrmDataSetArgs(null, CrmConfig));
            }
            else
            {
                CrmDataSet += GameCrmComponent_CrmDataSet;
            }
        }

        public override void OnStop()
        {
            // Both handlers and the SafeLoader instance are released before the base stop so no
            // event reaches a stopped component.
            CrmDataSet -= GameCrmComponent_CrmDataSet;
            PointcutActionTriggered -= GameCrmComponent_PointcutActionTriggered;
            SafeLoader.ClearInstance(this);
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        private void GameCrmComponent_PointcutActionTriggered(object sender, PointcutActionTriggeredArgs e)
        {
            // Only actions whose type is "native" are handled here; each one starts its popup task
            // without awaiting it.
            foreach (TriggeredAction triggeredAction in e.Actions)
            {
                if (triggeredAction.Action.Type == "native")
                {
                    ProcessNativePopup(triggeredAction.Action).FireAndForgetTask();
                }
            }
        }

        private async Task ProcessNativePopup(PointCutAction action)
        {
            // "rateTheGame" raises the rating event; any other value, including null, is treated
            // as a bundle popup.
            var popupType = action.GetCategoryFieldValue<string>("popupType");
            switch (popupType)
            {
                case "rateTheGame":
                    await TriggerRateTheGamePopup();
                    break;
                default:
                {
                    var bundleId = action.GetCategoryFieldValue<string>("bundle");
                    var popupTemplate = action.GetCategoryFieldValue<string>("popup");

                    // A native action without a bundle id produces no popup.
                    if (!string.IsNullOrEmpty(bundleId))
                    {
                        await TriggerBundlePopup(bundleId, popupTemplate);
                    }
                    break;
                }
            }
        }

        private Task TriggerBundlePopup(string bundleId, string popupTemplate)
        {
            // Uses the first active GameIapStoreComponent and matches the pack on BaseId; if
            // either is missing, nothing is raised.
            var iapStore = World.EnumerateActiveComponents<GameIapStoreComponent>().FirstOrDefault();
            if (iapStore != null)
            {
                var itemData = iapStore.AllPacks.FirstOrDefault(x => x.BaseId == bundleId);
                if (itemData != null)
                {
                    OnBundlePopupTriggered?.Invoke(this, new BuddlePopupEventArgs(itemData, popupTemplate));
                }
            }
            // The work is synchronous, so an already completed task is returned to fit the awaited
            // call site.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Debug command that looks up the current user's CRM component by FedId and raises the
        /// rate-the-game event on it; it does nothing if the component is not found.
        /// </summary>
        [Debug("CRM")]
        public static void TriggerGameRating()
        {
            var fedId = GameDll.World.GetAuthentication().FedId;
            var crmComponent = (GameCrmComponent)GameDll.World.GetCRM().GetUserComponent<GameCrmComponent>(fedId);
            if (crmComponent == null)
                return;
            crmComponent.OnRateTheGamePopupTriggered?.Invoke(crmComponent, EventArgs.Empty);
        }
        
        /// <summary>
        /// Debug command that refetches the CRM configuration for the current user without awaiting
        /// the result.
        /// </summary>
        [Debug("CRM")]
        public static void ForceRefreshCRM()
        {
            var fedId = GameDll.World.GetAuthentication().FedId;
            var crmComponent = (GameCrmComponent)GameDll.World.GetCRM().GetUserComponent<GameCrmComponent>(fedId);
            if (crmComponent == null)
                return;
            
            crmComponent.RefreshCrmConfig(GameDll.World.CancellationToken).FireAndForgetTask();
        }
        
        private Task TriggerRateTheGamePopup()
        {
            OnRateTheGamePopupTriggered?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The rating is stored and saved on the player profile first; if there is no profile,
        /// nothing is saved and no review is shown.
        /// </summary>
        public void MarkGameRatingCompleted(int rating)
        {
            var playerProfile = World.GetPlayerProfile(FedId);
            if (playerProfile == null)
                return;

            playerProfile.GameRating = rating;
            playerProfile.Save();

            // Open url in native Apple or Google Play review form or show native dialog
            if (rating >= 4)
            {
                // Ratings of 4 or 5 lead to a review request, e.g. 3 is only saved while 5 also
                // opens the review; the browser component is the fallback when no native prompt is
                // available.
                if (GameApplication.CanShowNativeReviewPrompt())
                {
                    GameApplication.ShowNativeReviewPrompt();
                }
                else
                {
                    var browserComponent = World.GetGlobalComponent<BrowserComponent>();
                    browserComponent?.ShowGameReview();
                }
            }
        }

        /// <summary>
        /// Overrides the base gate with the flag set through EnablePointcuts.
        /// </summary>
        protected override bool AllowPointcuts
        {
	        get { return PointcutsEnabled; }
        }

        public void EnablePointcuts(bool enabled)
        {
	        this.PointcutsEnabled = enabled;
        }

        public override void OnConstantUpdate()
        {
	        base.OnConstantUpdate();
	        // Pending pointcuts are retried on every constant update while they are allowed, so
	        // actions that were queued while disabled fire once they are enabled.
	        if (AllowPointcuts)
	        {
		        TryTriggerPendingPointcuts();
	        }
        }

        public bool HasIapLimitations()
        {
            // Returns false when the CRM has no IAP store component for the user.
            return World.GetCRM().GetUserComponent<IapStoreComponent>()?.LimitationsActive() ?? false;
        }

        /// <summary>
        /// Every requested entry must appear in the bundle with exactly that quantity; extra bundle
        /// items are ignored, e.g. {gold:100} matches a bundle of gold 100 plus gems 5, and an
        /// empty dictionary matches any bundle.
        /// </summary>
        public bool VerifyItems(IapStoreItem iap, IReadOnlyDictionary<string, int> items)
        {
            foreach (var item in items)
            {
                var iapBundle = iap.BundleItems.Find(x => x.Item == item.Key);
                if (iapBundle == null || iapBundle.Quantity != item.Value)
                {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Returns the first IAP store item, in config order, whose bundle passes VerifyItems; null
        /// when none matches or the store data is missing.
        /// </summary>
        public IapStoreItem GetItem(IReadOnlyDictionary<string, int> items)
        {
            if (CrmConfig != null && CrmConfig.IapStore != null && CrmConfig.IapStore.Items != null)
            {
                foreach (var iap in CrmConfig.IapStore.Items)
                {
                    if (VerifyItems(iap, items))
                    {
                        return iap;
                    }
                }
            }
            
            return null;
        }

        /// <summary>
        /// Matches on EntryId and returns the first hit, or null.
        /// </summary>
        public IapStoreItem GetItem(string id)
        {
            if (CrmConfig != null && CrmConfig.IapStore != null && CrmConfig.IapStore.Items != null)
            {
                foreach (var iap in CrmConfig.IapStore.Items)
                {
                    if (iap.EntryId == id)
                    {
                        return iap;
                    }
                }
            }

            return null;
        }
        
        /// <summary>
        /// Offline store items are matched on Name rather than an id field.
        /// </summary>
        public OfflineStoreItem GetOfflineStoreItem(string id)
        {
            if (CrmConfig != null && CrmConfig.OfflineStore != null && CrmConfig.OfflineStore.Items != null)
            {
                foreach (var iap in CrmConfig.OfflineStore.Items)
                {
                    if (iap.Name == id)
                    {
                        return iap;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Each category is read as "key=value" and split on the first '=' only, so
        /// "Limitation=3Per7Days" yields "3Per7Days" and "a=b=c" yields "b=c"; "key=" and "=value"
        /// lose their empty part and are skipped.
        /// </summary>
        public string FindItemKey(IapStoreItem item, string key)
        {
            if (item != null)
            {
                var separator = new[] { '=' };
                foreach (var then in item.Categories)
                {
                    var opt = then.Json.ToString().Split(separator, 2, StringSplitOptions.RemoveEmptyEntries);
                    if (opt.Count() == 2)
                    {
                        if (opt[0] == key)
                        {
                            return opt[1];
                        }
                    }
                }
            }

            return null;
        }
        
        /// <summary>
        /// Same "key=value" parsing as the IAP version, but offline categories are plain strings.
        /// </summary>
        public string FindItemKey(OfflineStoreItem item, string key)
        {
            if (item != null)
            {
                var separator = new[] { '=' };
                foreach (var then in item.Categories)
                {
                    var opt = then.Split(separator, 2, StringSplitOptions.RemoveEmptyEntries);
                    if (opt.Count() == 2)
                    {
                        if (opt[0] == key)
                        {
                            return opt[1];
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// True only when a category's whole text equals the attribute, so a "key=value" category
        /// never matches its key alone.
        /// </summary>
        public bool IsItemAttribute(IapStoreItem item, string attribute)
        {            
            if (item != null)
            {
                foreach (var then in item.Categories)
                {
                    if (then.Json.ToString() == attribute)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool IsOfflineStoreItemAttribute(OfflineStoreItem item, string attribute)
        {
            if (item != null)
            {
                foreach (var then in item.Categories)
                {
                    if (then == attribute)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// An expiry of DateTime.MinValue counts as unset and is reported as DateTime.MaxValue, as
        /// is a missing config.
        /// </summary>
        public DateTime MyExpiryDate
        {
	        get
	        {
		        if (CrmConfig != null && CrmConfig.Expiry != DateTime.MinValue)
			        return CrmConfig.Expiry;
		        return DateTime.MaxValue;
	        }
        }

        /// <summary>
        /// Returns the base component's ExpiryDate, which is a separate value from MyExpiryDate.
        /// </summary>
        public DateTime GetCampaignExpirationDate()
        {
            return ExpiryDate;
        }

        /// <summary>
        /// Reads the leading number of the Limitation value, e.g. "3Per7Days" or "5PerWeek" gives 3
        /// or 5; a missing key, no match or a number too large for int gives 0.
        /// </summary>
        public int GetLimitationCount(IapStoreItem item)
        {
            var limits = FindItemKey(item, "Limitation");
            if (limits != null)
            {
                // The pattern is not anchored, so the first digits followed by "Per" and a word
                // are used wherever they appear.
                const string matchLimits = "(\\d+)(Per\\w+)";
                Match matchLimit = Regex.Match(limits, matchLimits);
                if (matchLimit.Success && matchLimit.Groups.Count == 3)
                {
                    if (Int32.TryParse(matchLimit.Groups[1].ToString(), out var tcount))
                    {
                        return tcount;
                    }
                }
            }

            return 0;
        }
        
        public int GetLimitationCount(OfflineStoreItem item)
        {
            var limits = FindItemKey(item, "Limitation");
            if (limits != null)
            {
                const string matchLimits = "(\\d+)(Per\\w+)";
                Match matchLimit = Regex.Match(limits, matchLimits);
                if (matchLimit.Success && matchLimit.Groups.Count == 3)
                {
                    if (Int32.TryParse(matchLimit.Groups[1].ToString(), out var tcount))
                    {
                        return tcount;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Reads the day span from a Limitation value shaped like "3Per7Days", giving 7; forms such
        /// as "5PerWeek" do not match and give 0.
        /// </summary>
        public int GetLimitationDays(IapStoreItem item)
        {
            var limits = FindItemKey(item, "Limitation");
            if (limits != null)
            {
                const string matchLimits = "(\\d+)Per(\\d+)Days";
                Match matchLimit = Regex.Match(limits, matchLimits);
                if (matchLimit.Success && matchLimit.Groups.Count == 3)
                {
                    if (Int32.TryParse(matchLimit.Groups[2].ToString(), out var days))
                    {
                        return days;
                    }
                }
            }

            return 0;
        }
        
        public int GetLimitationDays(OfflineStoreItem item)
        {
            var limits = FindItemKey(item, "Limitation");
            if (limits != null)
            {
                const string matchLimits = "(\\d+)Per(\\d+)Days";
                Match matchLimit = Regex.Match(limits, matchLimits);
                if (matchLimit.Success && matchLimit.Groups.Count == 3)
                {
                    if (Int32.TryParse(matchLimit.Groups[2].ToString(), out var days))
                    {
                        return days;
                    }
                }
            }

            return 0;
        }
        
        /// <summary>
        /// First looks for an exact id match; if none exists, it compares ids with their last five
        /// characters removed, e.g. "starter_v0001" matches stored "starter_v0002" because both
        /// reduce to "starter_".
        /// </summary>
        public IapStoreComponent.StoreData.ItemData getItemData(string itemId)
        {
            var iapStore = (GameIapStoreComponent)World.GetGlobalComponent<IapStoreComponent>();
            if (iapStore != null && iapStore.Data != null && iapStore.Data.Items != null)
            {
                foreach (var itemData in iapStore.Data.Items)
                {
                    if (itemData.Id == itemId)
                    {
                        return itemData;
                    }
                }
                foreach (var itemData in iapStore.Data.Items)
                {
                    if (itemData.Id.Substring(0, itemData.Id.Length - 5) == itemId.Substring(0, itemId.Length - 5))
                    {
                        return itemData;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns 0 when no store item matches.
        /// </summary>
        public float GetPrice(string itemId)
        {
            var itemData = getItemData(itemId);
            if (itemData != null)
            {
                return itemData.Pricing.Current.Price;
            }
            return 0.0f;
        }

        /// <summary>
        /// Returns 0 rather than null when no store item matches; the nullable type comes from the
        /// stored old price.
        /// </summary>
        public float? GetReplacedPrice(string itemId)
        {
            var itemData = getItemData(itemId);
            if (itemData != null)
            {
                return itemData.Pricing.Old.Price;
            }
            return 0.0f;
        }

        /// <summary>
        /// Returns the item's currency code, or null when no store item matches.
        /// </summary>
        public string GetDisplayCurrencySymbol(string itemId)
        {
            var itemData = getItemData(itemId);
            if (itemData != null)
            {
                return itemData.Pricing.CurrencyCode;
            }
            return null;
        }

        public string GetDisplayPrice(string itemId)
        {
            var itemData = getItemData(itemId);
            if (itemData != null)
            {
                return itemData.Pricing.Current.DisplayPrice;
            }
            return null;
        }
        
        public string GetReplacedDisplayPrice(string itemId)
        {
            var itemData = getItemData(itemId);
            if (itemData != null)
            {
                return itemData.Pricing.Old.DisplayPrice;
            }
            return null;
        }

        public DateTime? GetPromotionEndDate(string itemId)
        {
            var itemData = getItemData(itemId);
            if (itemData != null)
            {
                return itemData.EndTime;
            }
            return null;
        }
        
        /// <summary>
        /// With more than one bundle entry, the item's own Quantity is used; otherwise the first
        /// bundle entry's Quantity is used, and 1 is the default when anything along the way is
        /// missing.
        /// </summary>
        public float GetOfflineQuantity(string itemId)
        {
            var itemData = GetOfflineStoreItem(itemId);
            
            if (itemData?.BundleItems?.Count > 1)
                return itemData?.Quantity ?? 1;
            
            return itemData?.BundleItems?.FirstOrDefault()?.Quantity ?? 1;
        }
        
        /// <summary>
        /// Same choice as GetOfflineQuantity, but the default is 0.
        /// </summary>
        public float GetOfflineReplacedQuantity(string itemId)
        {
            var itemData = GetOfflineStoreItem(itemId);
            if (itemData?.BundleItems.Count > 1)
                return itemData?.ReplacedQuantity ?? 0;
            
            return itemData?.BundleItems?.FirstOrDefault()?.ReplacedQuantity ?? 0;
        }
        
        /// <summary>
        /// Uses the first billing method and its first item price; a missing link in that chain
        /// gives 0.
        /// </summary>
        public float GetOfflinePrice(string itemId)
        {
            var itemData = GetOfflineStoreItem(itemId);
            return (float)(itemData?.BillingMethods?.FirstOrDefault()?.ItemPrices?.FirstOrDefault()?.Price ?? 0);
        }

        /// <summary>
        /// Same path as GetOfflinePrice through the replaced prices, but returns null instead of 0
        /// when missing.
        /// </summary>
        public float? GetOfflineReplacedPrice(string itemId)
        {
            var itemData = GetOfflineStoreItem(itemId);
            return (float?)(itemData?.BillingMethods?.FirstOrDefault()?.ReplacedPrices?.FirstOrDefault()?.Price);
        }

        public string GetOfflineCurrency(string itemId)
        {
            var itemData = GetOfflineStoreItem(itemId);
            return itemData?.BillingMethods?.FirstOrDefault()?.ItemPrices?.FirstOrDefault()?.Currency;
        }
        
        public string GetOfflineReplacedCurrency(string itemId)
        {
            var itemData = GetOfflineStoreItem(itemId);
            return itemData?.BillingMethods?.FirstOrDefault()?.ReplacedPrices?.FirstOrDefault()?.Currency;
        }
        
        /// <summary>
        /// The itemId is not used; the end date is the store-wide offline promotion end.
        /// </summary>
        public DateTime? GetOfflinePromotionEndDate(string itemId)
        {
            return CrmConfig?.OfflineStore?.PromoData?.EndTime;
        }
        
        protected void ProcessInboxParams()
        {
	        var inboxProfile = World.GetInboxProfile();

	        // The profile is changed only when InboxParams is an object and a profile exists;
	        // otherwise its settings are left as they were.
	        if (CrmConfig?.RawGameParameters?.GetValue(CRM_INBOXPARAMS) is JObject InboxParams && inboxProfile != null)
	        {
		        // The startup method is reset to none first, so leaving StartupMethod out or empty
		        // disables it rather than keeping the old value.
		        inboxProfile.StartupMethod = InboxComponent.EInboxStartupMethod.none;
		        inboxProfile.MessageExpireDays = InboxParams.SafeGet("MessageExpireDays", 0);
		        var StartupMethod = InboxParams.SafeGetString("StartupMethod");
		        if (!string.IsNullOrEmpty(StartupMethod))
		        {
			        inboxProfile.StartupMethod =
				        (InboxComponent.EInboxStartupMethod)GenericEnumConverter.GetEnumValueFromString(StartupMethod,
					        typeof(InboxComponent.EInboxStartupMethod));
		        }
	        }
        }

        protected void ProcessCrashalytics()
        {
	        if (!_crashalyticsStarted)
	        {
		        // Setup only happens when the CrashlyticsParams object has Enable set to true; the
		        // started flag is set before Init, so the setup is not retried even if a later
		        // step fails.
		        if (CrmConfig?.RawGameParameters?.GetValue(CRM_CRASHALYTICS) is JObject crashalytics)
		        {
			        JToken jtoken = crashalytics.GetValue(CRM_ENABLE);
			        if (jtoken != null && jtoken.Value<bool>())
			        {
				        _crashalyticsStarted = true;
				        FirebaseCrashlyticsManager.Instance.Init();
				        
                        GlobalOnScreenDisplayComponent.AddBuildInfoToCrashlytics();
                        
				        var client = World.GetClient();
                        var debugApp = GameApplication.Instance.Settings.GetComponent<Game.Components.Util.GameDebugAppPreferenceComponent>();
                        Crashlytics.Instance.SetString($"{client.CurrentClientMode}", "clientmode");
                        Crashlytics.Instance.SetString($"{GameDataComponent.VersionScope}", "scope");
                        string silo = World.GetOnlinePlatform().Federation.DatacenterName;
                        Crashlytics.Instance.SetString(silo, "datacenter");
                        
                        PlayerProfileComponent player = World.GetPlayer();
                        // "-error-" is recorded when no player profile is available.
                        Crashlytics.Instance.SetString(player?.Level.ToString() ?? "-error-", "PlayerLevel");
                        Crashlytics.Instance.SetString(player?.IsDeveloper.ToString() ?? "-error-", "PlayerIsDev");
                        
                        Crashlytics.Instance.SetString(World.CurrentLevelPath ?? "-error-", "Scene");

                        // Visit details are only recorded when the client is the game-specific
                        // client type.
                        if (client is GameClientComponent gameClient)
                        {
					        Crashlytics.Instance.SetString(gameClient.VisitedPlayer.ToString(), "Visiting");
					        Crashlytics.Instance.SetString(gameClient.VisitAI.ToString(), "IsNPC");
                        }

                        // The same identifiers are copied into the debug app preferences, which
                        // are then saved at the end of this block.
                        debugApp.Silo = silo;
                        debugApp.ClientIdVersion = GameApplication.Instance.ClientId;
                        debugApp.Credential = (string) World.GetAuthentication().FedId;
                        debugApp.DeviceId = debugApp.DeviceId = client.Session().DeviceId;
				        // The Crashlytics user identifier is set only when a formatted credential
				        // exists.
				        if (World.GetAuthentication()?.FedId.FormattedCredential != null)
				        {
					        Crashlytics.Instance.SetUserIdentifier(World.GetAuthentication().FedId.FormattedCredential);
				        }

                        AppPreferences.SavePreferences();
			        }
		        }
	        }
        }

        protected void ProcessAnalytics()
        {
	        if (AnalyticsStated)
		        return;
	        if (CrmConfig?.RawGameParameters?.GetValue(CRM_ANALYTICS) is JObject analytics)
	        {
		        if (analytics.GetValue(CRM_ENABLE) is JToken jtoken && jtoken.Value<bool>())
		        {
			        AuthenticationComponent authentication = World.GetAuthentication();
			        Credential fedId = authentication.FedId;
			        // Requires Enable true and a valid FedId with a formatted credential; if not,
			        // AnalyticsStated stays false, so a later call can still start Analytics.
			        if ((string)fedId != null && fedId.IsValid && fedId.FormattedCredential != null)
			        {
				        FirebaseAnalytics.Instance.Init();
				        FirebaseAnalytics.Instance.SetUserID((string)fedId);
				        AnalyticsStated = true;
			        }
		        }
	        }
        }
        /// <summary>
        /// Replaced with a new list on each ProcessBuildingDisabled call, so buildings left out of
        /// new CRM data become enabled again.
        /// </summary>
        public List<string> DisabledBuildings = new List<string>();

        /// <summary>
        /// Clans count as disabled when "menu_clans" is in the CRM list.
        /// </summary>
        public bool IsClanDisabled => DisabledBuildings?.Contains("menu_clans") ?? false;
        
        protected void ProcessBuildingDisabled()
        {
			DisabledBuildings = new List<string>();

	        if (CrmConfig?.RawGameParameters?.GetValue(CRM_BUILDING_DISABLED) is JArray BuildingsDisable 
	            && BuildingsDisable.Count() > 0)
	        {
		        // Each array entry is stored as its token text, one entry per disabled building.
		        foreach (var item in BuildingsDisable)
		        {
			        DisabledBuildings.Add(item.ToString());
		        }
	        }
        }

        /// <summary>
        /// Holds the chosen save-point table name; stays "" when no entry is picked.
        /// </summary>
        public string OverrideFTUESavePoints = "";
        protected void ProcessFTUEOverride()
        {
	        if (CrmConfig?.RawGameParameters?.GetValue(CRM_FTUE) is JObject FTUEParams && FTUEParams.GetValue(CRM_FTUE_OVERRIDE_SAVEPOINTS) is JArray Savepoints
		        && Savepoints.Count() > 0)
	        {
		        // One roll from 0 to 99 is shared by all entries, and the first entry with
		        // randValue below its Probability wins, so the chances are not cumulative: for
		        // entries of 30 and 50, rolls 0 to 29 pick the first, 30 to 49 pick the second,
		        // and 50 to 99 pick neither.
		        int randValue = new System.Random().Next(100);
		        foreach (var item in Savepoints)
		        {
			        var ftueOriiginal = item as JObject;
			        // Entries that are not objects get a null probability, which fails the check
			        // below and is skipped, as is a probability of 0.
			        var probability = item is JObject ? ftueOriiginal.SafeGet("Probability", 0) : (int?)null;
			        if (probability > 0 && randValue < probability)
			        {
				        OverrideFTUESavePoints = (item as JObject).SafeGet("Table", "");
				        return;
			        }
		        }
	        }
        }
        
        /// <summary>
        /// Replaces CrmConfig directly; the Process methods are not rerun for the new data.
        /// </summary>
        public void SetCrmData(StandardCrm.Data data)
        {
            CrmConfig = data;
        }

        /// <summary>
        /// Event data for OnBundlePopupTriggered: the matched store pack and the popup template
        /// name taken from the pointcut action.
        /// </summary>
        public class BuddlePopupEventArgs : EventArgs
        {
            public BuddlePopupEventArgs(GameItemData itemData, string popupTemplate)
            {
                ItemData = itemData;
                PopupTemplate = popupTemplate;
            }

            public GameItemData ItemData { get; private set; }
            public string PopupTemplate { get; private set; }
        }
        
        public DateTime LastConfigExpired;
    }
}
