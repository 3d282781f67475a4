/*
 * Bridges a native ads library to the engine's component, sync and remote-call systems. On the
 * server, InitAsync loads the player's standard profile into the synced Birthdate and Gender
 * properties and subscribes to CRM pointcut actions and connection control messages. It also
 * compares the "adsInventory" profile section against the provider's inventory and publishes the
 * differences through the synced PendingRewardReceivedArgs. On the owning client, it waits for a
 * non-default Birthdate, initializes the native layer and ads manager, and shows the ads that
 * server-side CRM actions route to it through HandleAction. Native code calls back through static
 * delegates keyed by an integer instance id, and events that arrive off the game-application
 * thread are queued until OnUpdate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.OnlinePlatform.StandardCrm;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Ixtarex.Templates;
using Newtonsoft.Json;
using Ixtarex.Util;
using System.Runtime.InteropServices;
using MonoTouch;

namespace Ixtarex.Engine
{
    [Component("Online Platform/Business/Ads", false)]
    public class AdsComponent : CrmBaseComponent, IDisposable, INativeReference
    {
        /// <summary>
        /// Codes that the native callback passes to OnAdEvent. DispatchEvent switches on these
        /// numeric values, so renumbering a member changes which event an incoming code raises.
        /// </summary>
        public enum BasicAdEventType_private
        {
            Loaded = 0,
            View = 1,
            Clicked = 2,
            Finished = 3,
            Request = 4,
            ChangedProvider = 5,
            Error = 6,
            IncentivizedReward = 7,
            CheckAdAvailable = 8,
            InGameRedirectTo = 9,
            WillPauseUserMusic = 10,
            ResumeUserMusic = 11,
            MRAIDBannerExpand = 12,
            MRAIDBannerClose = 13,
            SurveyReward = 14,
        }
        /// <summary>
        /// Passed by value to the native HideAd and CheckAdAvailable calls, and read from the
        /// "adType" integer in event JSON.
        /// </summary>
        public enum AdType
        {
            Banner = 0,
            Interstitial = 1,
            Native = 2,
            Incentivized = 3,
        }
        /// <summary>
        /// Members have no explicit values, so their order fixes the integers read from
        /// "adProvider"; inserting a member shifts every later provider.
        /// </summary>
        public enum AdProvider
        {
            AdMob,
            FAN,
            AdColony,
            GLAds,
            UnityAds,
            Vungle,
        }
        /// <summary>
        /// Passed straight to the native banner call; TopLeft is 0, so a freshly constructed
        /// BannerPositioning anchors there.
        /// </summary>
        public enum AdAnchor
        {
            TopLeft = 0,
            TopRight = 1,
            TopCenter = 2,
            BottomCenter = 3,
            BottomLeft = 4,
            BottomRight = 5,
            MiddleRight = 6,
            MiddleLeft = 7,
            Center = 8,
        }
        /// <summary>
        /// Read from the "status" field of availability events; a missing field gives NotAvailable.
        /// </summary>
        public enum AdAvailabilityStatus
        {
            NotAvailable = 0,
            CappingReached = 1,
            Available = 2,
        }
        /// <summary>
        /// CheckInventory maps the incentivized reward event to Incentivized and every other source
        /// to Survey.
        /// </summary>
        public enum RewardSource
        {
            Incentivized = 0,
            Survey = 1,
        }
        /// <summary>
        /// Profile section whose "ads_"-prefixed keys CheckInventory reads as the stored reward
        /// counts.
        /// </summary>
        public class AdsInventorySection : ProfileSection
        {
            public AdsInventorySection(Profile profile)
                : base(profile, "_inventory")
            {
                // Initial content is an empty JSON object.
                ProfileString = "{}";
            }
        }
        /// <summary>
        /// Base for payloads parsed from the native JSON event string; a missing "adType" yields
        /// Banner (0).
        /// </summary>
        public class AdEventBaseData
        {
            public AdType AdType { get; }

            public AdEventBaseData(JObject obj)
            {
                AdType = (AdType)obj.SafeGetInt("adType", 0);
            }
        }

        /// <summary>
        /// Payload of CheckAdAvailable events, which are raised after RecheckLastButton queries a
        /// location.
        /// </summary>
        public class AdAvailabilityEvent : AdEventBaseData
        {
            public AdAvailabilityStatus Status { get; }
            public string Location { get; }

            public AdAvailabilityEvent(JObject obj) : base(obj)
            {
                Status = (AdAvailabilityStatus)obj.SafeGetInt("status", 0);
                Location = obj.SafeGetString("location", "");
            }
        }

        /// <summary>
        /// Payload of in-game redirect events; a missing destination becomes an empty string.
        /// </summary>
        public class AdRedirectionEventData : AdEventBaseData
        {
            public string Destination { get; }

            public AdRedirectionEventData(JObject obj) : base(obj)
            {
                Destination = obj.SafeGetString("destination", "");
            }
        }

        /// <summary>
        /// A missing "adProvider" field maps to the first provider, AdMob.
        /// </summary>
        public class AdEventData : AdEventBaseData
        {
            public AdProvider AdProvider { get; }

            public AdEventData(JObject obj) : base(obj)
            {
                AdProvider = (AdProvider)obj.SafeGetInt("adProvider", 0);
            }
        }

        /// <summary>
        /// ErrorCode is 0 when the JSON has no "errorCode".
        /// </summary>
        public class AdErrorEventData : AdEventData
        {
            public int ErrorCode { get; }

            public AdErrorEventData(JObject obj) : base(obj)
            {
                ErrorCode = obj.SafeGetInt("errorCode", 0);
            }
        }

        /// <summary>
        /// Built from the same JSON object that DispatchEvent also reads the "delay" from.
        /// </summary>
        public class AdRewardEventData : AdEventData
        {
            public bool RewardDelivered { get; }
            public int RewardAmount { get; }
            public string RewardName { get; }

            public AdRewardEventData(JObject obj) : base(obj)
            {
                RewardDelivered = obj.SafeGetBool("rewardDelivered", false);
                RewardAmount = obj.SafeGetInt("rewardAmount", 0);
                RewardName = obj.SafeGetString("rewardName", "");
            }
        }

        /// <summary>
        /// Not derived from AdEventBaseData, so MRAID events carry only a location and no ad type.
        /// </summary>
        public class AdMRAIDEventData
        {
            public string Location { get; }

            public AdMRAIDEventData(JObject obj)
            {
                Location = obj.SafeGetString("location", "");
            }
        }

        /// <summary>
        /// Screen placement for a banner location; a new instance has X and Y of 0 with the TopLeft
        /// anchor.
        /// </summary>
        public class BannerPositioning
        {
            public float BannerPositionX { get; set; }
            public float BannerPositionY { get; set; }
            public AdAnchor BannerAnchor { get; set; }
        }

        /// <summary>
        /// Serializable reward notification carried by PendingRewardReceivedArgs. Because each
        /// instance gets a fresh transactionId, two rewards with identical diffs still serialize
        /// differently, which matters because that property syncs in StreamCompare mode.
        /// </summary>
        public class RewardReceivedArgs : IDiffEvent
        {
            /// <summary>
            /// Counter shared by every RewardReceivedArgs.
            /// </summary>
            private static uint currentId = 0;
            [Serialize] private bool isInit;
            [Serialize] private RewardSource source;
            [Serialize] private Dictionary<string, int> diff;
            /// <summary>
            /// This initializer runs in both constructors, so every instance, including one made
            /// through the private constructor, takes the next counter value.
            /// </summary>
            [Serialize] private uint transactionId = ++currentId;

            public bool IsInit { get { return isInit; } }
            public RewardSource Source { get { return source; } }
            public IReadOnlyDictionary<string, int> Diff { get { return diff; } }

            public RewardReceivedArgs(RewardSource source, IReadOnlyDictionary<string, int> diff, bool isInit)
            {
                this.source = source;
                // Copies the caller's entries into a new dictionary, so changes to the source
                // after construction do not alter this notification.
                this.diff = diff.ToDictionary(x => x.Key, x => x.Value);
                this.isInit = isInit;
            }

            /// <summary>
            /// Parameterless constructor; all fields except transactionId stay at their defaults.
            /// </summary>
            private RewardReceivedArgs()
            {
            }
        }

        public enum AgeSetResult
        {
            Success,
            InvalidAge,
            InvalidGender,
            FailedRequest,
        }

        /// <summary>
        /// Holds the two CRM configuration strings that InitAdsManager passes to the native ads
        /// manager.
        /// </summary>
        private class CrmData
        {
            public string PlacementIdsMap;
            public string PriorityOrderMap;

            public CrmData()
            {
            }
        }

        /// <summary>
        /// The provider's AdsInventory dictionary, or null when the provider or its data is
        /// missing. CheckInventory reads and overwrites entries in it.
        /// </summary>
        private Dictionary<string, int> inventory =>
            provider?.CrmStandardData?.AdsInventory;
        /// <summary>
        /// Key into the static instances map; native callbacks identify this component by it.
        /// </summary>
        private int selfId;

        /// <summary>
        /// Ad events are raised by DispatchEvent, which runs either directly on the
        /// game-application thread or from OnUpdate for events queued from other threads.
        /// </summary>
        public event EventHandler<AdEventData> AdLoaded;
        public event EventHandler<AdEventData> AdView;
        public event EventHandler<AdEventData> AdFinished;
        public event EventHandler<AdErrorEventData> AdError;
        public event EventHandler<AdEventData> AdClicked;
        public event EventHandler<AdEventData> AdRequest;
        public event EventHandler<AdEventData> AdChangedProvider;
        public event EventHandler<AdRedirectionEventData> AdRedirect;
        public event EventHandler<AdRewardEventData> AdReward;
        public event EventHandler<AdAvailabilityEvent> AdAvailable;
        public event EventHandler AdResumeUserMusic;
        public event EventHandler AdPauseUserMusic;
        public event EventHandler<AdMRAIDEventData> AdExpandMRAIDBanner;
        public event EventHandler<AdMRAIDEventData> AdCloseMRAIDBanner;

        /// <summary>
        /// These three are raised from OnPropertyChanged only on the local player's component.
        /// </summary>
        public event EventHandler AgeReset;
        public event EventHandler<int> AgeChanged;
        public event EventHandler<string> GenderChanged;
        /// <summary>
        /// Raised from OnPropertyChanged each time PendingRewardReceivedArgs is set to a non-null
        /// value.
        /// </summary>
        public event EventHandler<RewardReceivedArgs> RewardReceived;

        /// <summary>
        /// Platform id to module to app id, consulted by the native GetAppId callback; an unknown
        /// pair yields an empty string.
        /// </summary>
        [TemplateIgnore(false)]
        private Dictionary<string, Dictionary<string, string>> AppIdMap { get; set; } = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Banner placement per ad location, with a "default" entry used as the fallback by
        /// GetPositioningForLocation.
        /// </summary>
        [TemplateIgnore(false)]
        private Dictionary<string, BannerPositioning> BannerPositionings { get; set; } = new Dictionary<string, BannerPositioning>();

        /// <summary>
        /// Loaded on the server by InitServerDataTask and reloaded by each SetBirthdateAndGender
        /// before it saves.
        /// </summary>
        private StandardProfile standardProfile;
        /// <summary>
        /// Set only on the server; needed so OnDestroy can unsubscribe from its control messages.
        /// </summary>
        private Connection connection;
        private ICrmStandardDataProvider provider;
        /// <summary>
        /// Synced birthdate; default(DateTime) means unset. InitClient does not start the native
        /// layer until this holds another value.
        /// </summary>
        [SyncReliable(false, -1, SyncAttribute.DirtyAttributeMode.NotifySet)]
        public DateTime Birthdate
        {
            get => birthdate;
            private set => NotifySet(ref birthdate, value);
        }
        [SyncReliable(false, -1, SyncAttribute.DirtyAttributeMode.NotifySet)]
        public string Gender
        {
            get => gender;
            private set => NotifySet(ref gender, value);
        }
        /// <summary>
        /// OnPropertyChanged reads Age.Value only after checking that Birthdate is not the default.
        /// </summary>
        public int? Age => Birthdate.GetAge();

        private DateTime birthdate;
        private string gender;
        
        /// <summary>
        /// Completed by InitAdsManager after the CRM maps reach the native manager;
        /// ShowIncentivizedAsync and HandleActionAsync wait on it before calling native show
        /// functions.
        /// </summary>
        private TaskCompletionSource<bool> adsManagerInitialized = new TaskCompletionSource<bool>();
        /// <summary>
        /// Server-side gate for interstitials. It is cleared whenever a "show_ad" action is
        /// processed and set again when the client reports through SetCanShowFullscreen that an ad
        /// finished or failed.
        /// </summary>
        private bool canShowFullscreen = true;

        /// <summary>
        /// Synced reward notification; each assignment raises RewardReceived through
        /// OnPropertyChanged and requests synchronization.
        /// </summary>
        [SyncReliable(false, -1, SyncAttribute.DirtyAttributeMode.StreamCompare)]
        private RewardReceivedArgs PendingRewardReceivedArgs {
            get => pendingRewardReceivedArgs;
            set => NotifySet(ref pendingRewardReceivedArgs, value);
        }

        private RewardReceivedArgs pendingRewardReceivedArgs;
        /// <summary>
        /// Location from the last "show_ad_button" action; RecheckLastButton throws while it is
        /// null or empty.
        /// </summary>
        private string lastButton;
        /// <summary>
        /// Native events received off the game-application thread. QueueEvent adds to this list and
        /// OnUpdate drains it, both under a lock on the list.
        /// </summary>
        private List<Tuple<BasicAdEventType_private, string>> queuedEvents = new List<Tuple<BasicAdEventType_private, string>>();

        /// <summary>
        /// Native handle. CloseHandle sets it back to zero, after which the Self getter throws.
        /// </summary>
        [TemplateIgnore(true)]
        private IntPtr self;
        private bool disposed;
        private bool autoDestroy = true;

        /// <summary>
        /// The id is registered in instances before the native object is created, so callbacks made
        /// during or after construction can already find this component.
        /// </summary>
        public AdsComponent()
        {
            AssignId();
            ConstructNative(selfId, OnAdRewardDelegate, GetAppIdDelegate);
        }

        private void AssignId()
        {
            // Ids come from a static counter that starts at 0, so the first component gets 1.
            selfId = ++currentId;
            lock (instances)
            {
                instances[selfId] = this;
            }
        }

        /// <summary>
        /// After removal, OnAdEvent drops events for this id and the native GetAppId callback
        /// returns IntPtr.Zero.
        /// </summary>
        private void UnassignId()
        {
            lock (instances)
            {
                instances.Remove(selfId);
            }
        }

        /// <summary>
        /// Sets up the server side or the local player's side, then calls the base initialization.
        /// Cancellation at any awaited step ends the method quietly.
        /// </summary>
        protected async override Task InitAsync(CancellationToken ct)
        {
            try
            {
                // The provider must be set before CheckInventory runs, because the inventory
                // property reads through it.
                provider = await World.GetProfileManager().GetUserComponentAsync<ICrmStandardDataProvider>(FedId, ct);
                ct.ThrowIfCancellationRequested();

                if (World.IsServer())
                {
                    // CRM hookup runs without being awaited, so pointcut actions may start
                    // arriving after the profile has loaded.
                    InitCrmAsync(ct).FireAndForgetTask();
                    connection = World.GetServer().Connections.ByFedId(FedId);
                    if (connection != null)
                    {
                        connection.ControlMessageReceived += AdsComponent_ControlMessageReceived;
                    }

                    // Awaited so that Birthdate and Gender come from the stored profile before
                    // base initialization completes.
                    await InitServerDataTask(ct);
                    ct.ThrowIfCancellationRequested();
                }
                else if (BelongsToLocalPlayer)
                {
                    // The client reopens the server's fullscreen gate whenever an ad finishes or
                    // fails.
                    AdError += AdsComponent_AdError;
                    AdFinished += AdsComponent_AdFinished;
                    InitClient(ct).FireAndForgetTask();
                    World.GetLocalization().LanguageChanged += Localization_LanguageChanged;
                }

                await base.InitAsync(ct);

                if (World.IsServer())
                {
                    // Runs after base initialization with isInit true; it reuses an already loaded
                    // section and marks any resulting notification as initial.
                    CheckInventory(ct, BasicAdEventType_private.IncentivizedReward, true).FireAndForgetTask();
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Pushes the new language code to the native layer; only the local player's component
        /// subscribes.
        /// </summary>
        private void Localization_LanguageChanged(Culture? from, Culture to)
        {
            UpdateLanguage_private(to.Language.LanguageCode);
        }

        /// <summary>
        /// Subscribes the server to CRM pointcut actions. If there is no CRM service or component,
        /// no ads actions are ever handled.
        /// </summary>
        async Task InitCrmAsync(CancellationToken ct)
        {
            try
            {
                if (World.GetCRM() != null)
                {
                    var crmServerStandardComponent = await World.GetCRM().GetUserComponentAsync<CRMComponent>(FedId, ct);
                    ct.ThrowIfCancellationRequested();

                    if (crmServerStandardComponent != null)
                    {
                        crmServerStandardComponent.PointcutActionTriggered += CrmComponent_OnPointCutActionTriggered;
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Reacts to changes in synced properties. Birthdate and Gender changes are handled only
        /// while the component is active, and only the local player's side writes to local storage
        /// and the native layer; reward changes are handled regardless of Active.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            if (Active)
            {
                switch (propertyName)
                {
                    case nameof(Birthdate):
                        if (BelongsToLocalPlayer)
                        {
                            // Clearing the birthdate to default raises AgeReset instead of pushing
                            // an age.
                            if (Birthdate != default(DateTime))
                            {
                                // The derived age, not the birthdate, is stored under "age" and
                                // saved immediately.
                                World.GetLocalStorage()?.Set("age", Age.Value);
                                World.GetLocalStorage()?.Save();
                                SetAge_private(Age.Value);

                                AgeChanged?.Invoke(this, Age.Value);
                            }
                            else
                            {
                                AgeReset?.Invoke(this, new EventArgs());
                            }
                        }

                        // Synchronization is requested on every side, not just for the local
                        // player.
                        World.GetSynchronization().RequestSynchronization();
                        break;

                    case nameof(Gender):
                        // An empty or null gender skips the storage write and native call but
                        // still requests synchronization below.
                        if (BelongsToLocalPlayer && !string.IsNullOrEmpty(Gender))
                        {
                            World.GetLocalStorage()?.Set("gender", Gender);
                            World.GetLocalStorage()?.Save();
                            SetGender_private(Gender);

                            GenderChanged?.Invoke(this, Gender);
                        }

                        World.GetSynchronization().RequestSynchronization();
                        break;
                }
            }

            // Checked outside the Active test, so reward notifications fire even when the
            // component is inactive.
            if (propertyName == nameof(PendingRewardReceivedArgs))
            {
                if (PendingRewardReceivedArgs != null)
                {
                    RewardReceived?.Invoke(this, PendingRewardReceivedArgs);
                }

                World.GetSynchronization().RequestSynchronization();
            }
        }

        /// <summary>
        /// Compares the stored "ads_"-prefixed counts with the in-memory inventory, records the
        /// changes, and publishes them as one reward notification. Example: profile
        /// {"ads_gems":15,"ads_coins":3} with inventory {gems:10} gives diff {gems:5, coins:3} and
        /// leaves inventory {gems:15, coins:3}. Keys removed from the profile stay in the inventory
        /// and produce no diff.
        /// </summary>
        async Task CheckInventory(CancellationToken ct, BasicAdEventType_private source = BasicAdEventType_private.IncentivizedReward, bool isInit = false)
        {
            var storageService = Session.GetService<StorageService>();
            var systemInventory = storageService.GetProfile().GetProfileSection<AdsInventorySection>("adsInventory");

            // On the initial check an already loaded section is reused; every other call reloads
            // it so that server-granted rewards are seen.
            if (!isInit || !systemInventory.IsLoaded)
            {
                await systemInventory.Load(ct);
            }
            ct.ThrowIfCancellationRequested();

            var diff = new Dictionary<string, int>();
            foreach (var profileItem in systemInventory.JsonProfile)
            {
                if (profileItem.Key.StartsWith("ads_"))
                {
                    var key = profileItem.Key.Substring("ads_".Length);
                    // The stored number is read as a long and cast to int without an overflow
                    // check, so values outside the int range wrap.
                    int value = unchecked((int)(long)((JValue)profileItem.Value).Value);
                    if (inventory.TryGetValue(key, out int currentValue))
                    {
                        if (currentValue != value)
                        {
                            // Records the change rather than the new total, so a drop from 10 to 7
                            // gives -3.
                            diff[key] = value - currentValue;
                        }
                    }
                    else
                    {
                        diff[key] = value;
                    }

                    inventory[key] = value;
                }
            }

            // Nothing is published when all counts match, so RewardReceived is not raised for an
            // unchanged inventory.
            if (diff.Count != 0)
            {
                var rewardSource = source == BasicAdEventType_private.IncentivizedReward ? RewardSource.Incentivized : RewardSource.Survey;
                PendingRewardReceivedArgs = new RewardReceivedArgs(rewardSource, diff, isInit);
            }
        }

        /// <summary>
        /// Initializes the native ads layer with the located ads service URL, the session
        /// credential, the datacenter, the current language, the age and the game definition
        /// fields.
        /// </summary>
        async Task InitGlads(CancellationToken ct)
        {
            try
            {
                var glads = await Session.Federation.LocateService(OnlineService.AdsAgency, Federation.Protocol.Http, ct);
                ct.ThrowIfCancellationRequested();
                var datacenter = Session.Federation.DatacenterName;

                var credential = Session.Credential;

                GameDefinitionComponent gameDefinition = GameApplication.Instance.GetSystem<GameDefinitionSystem>().GameDefinitionComponent;
                // Age.Value relies on InitClient having waited for a non-default Birthdate.
                Init_private((string)credential, datacenter, World.GetLocalization().Language.LanguageCode,
                    glads, Age.Value, gameDefinition.ClientID, gameDefinition.ClientID_GGI,
                    gameDefinition.GameCode, gameDefinition.Version);
            }
            catch (OperationCanceledException)
            {
                // Cancellation propagates to the caller. Online request failures are swallowed so
                // the client continues, and any other exception is rethrown.
                throw;
            }
            catch (Exception ex)
            {
                if (!(ex is IOnlineRequestException))
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Fetches the CRM config and passes its priority and placement maps to the native ads
        /// manager. Without a CRM service or component, adsManagerInitialized never completes, and
        /// show calls keep waiting until cancellation.
        /// </summary>
        async Task InitAdsManager(CancellationToken ct)
        {
            try
            {
                if (World.GetCRM() != null)
                {
                    var crmServerStandardComponent = await World.GetCRM().GetUserComponentAsync<CRMComponent>(FedId, ct);
                    ct.ThrowIfCancellationRequested();

                    if (crmServerStandardComponent != null)
                    {
                        ct.ThrowIfCancellationRequested();
                        var crmConfig = await crmServerStandardComponent.CrmConfigAsync(ct);
                        ct.ThrowIfCancellationRequested();

                        var crmData = new CrmData
                        {
                            PriorityOrderMap = crmConfig.PriorityOrderMap,
                            PlacementIdsMap = crmConfig.PlacementIdsMap
                        };

                        // Null maps are sent as empty strings.
                        InitAdsManager_private(crmData.PriorityOrderMap ?? "", crmData.PlacementIdsMap ?? "");

                        // TrySetResult makes a repeated completion harmless.
                        adsManagerInitialized.TrySetResult(true);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Local player startup, in order: wait for a birthdate, initialize the native layer, hook
        /// app focus, then initialize the ads manager without awaiting it.
        /// </summary>
        async Task InitClient(CancellationToken ct)
        {
            // Waits until Birthdate becomes non-default, whether it arrives from sync or from a
            // local SetBirthdateAndGender.
            await this.AwaitPredicate(nameof(Birthdate), (DateTime x) => x != default(DateTime), ct);
            
            await InitGlads(ct);
            ct.ThrowIfCancellationRequested();

            // Focus handlers are attached only after native init, so Pause and Resume are not sent
            // to an uninitialized layer.
            GameApplication.Instance.AppFocusGained += Instance_AppFocusGained;
            GameApplication.Instance.AppFocusLost += Instance_AppFocusLost;

            InitAdsManager(ct).FireAndForgetTask();
        }

        /// <summary>
        /// Pauses the native ads layer when the app loses focus; Instance_AppFocusGained resumes
        /// it.
        /// </summary>
        private void Instance_AppFocusLost()
        {
            Pause_private();
        }

        private void Instance_AppFocusGained()
        {
            Resume_private();
        }

        /// <summary>
        /// Loads the standard profile on the server and copies its birthdate and gender into the
        /// synced properties; a missing birthdate becomes default (unset).
        /// </summary>
        async Task InitServerDataTask(CancellationToken ct)
        {
            try
            {
                standardProfile = await Session.GetService<StorageService>().GetProfile().GetStandardProfile(ct);
                ct.ThrowIfCancellationRequested();

                Birthdate = standardProfile.Birthdate ?? default(DateTime);
                Gender = standardProfile.Gender;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Exceptions other than online request failures are rethrown.
                if(!(ex is IOnlineRequestException))
                {
                    throw;
                }
                (ex as OperationCanceledException)?.LogError();
            }
        }

        /// <summary>
        /// Handles connection control messages on the server. Only requests whose action is
        /// SetAgeAndGender are acted on, and the resulting task is not awaited.
        /// </summary>
        void AdsComponent_ControlMessageReceived(object sender, JObject e)
        {
            // The message type is parsed case-insensitively, and Enum.Parse throws for an unknown
            // value. The action below is parsed case-sensitively, and a parse failure simply
            // ignores the message.
            if ((Connection.MessageType)Enum.Parse(typeof(Connection.MessageType), e["messageType"].ToString(), true) == Connection.MessageType.Request)
            {
                if (Enum.TryParse(e["action"].ToString(), out Connection.RequestName request) && request == Connection.RequestName.SetAgeAndGender)
                {
                    SetAgeAndGender(e.SafeGetInt("age"), e.SafeGetString("gender"), CancellationToken);
                }
            }
        }

        /// <summary>
        /// Reopens the fullscreen gate on the server after an ad completes.
        /// </summary>
        void AdsComponent_AdFinished(object sender, AdEventData e)
        {
            SetCanShowFullscreen(true);
        }

        /// <summary>
        /// An ad error reopens the gate as well, so a failed interstitial does not block later
        /// ones.
        /// </summary>
        void AdsComponent_AdError(object sender, AdErrorEventData e)
        {
            SetCanShowFullscreen(true);
        }

        /// <summary>
        /// The server detaches its CRM and connection handlers. The client hides all four ad types
        /// and detaches the focus, language and ad handlers. Both sides then drop their instance
        /// registration; the native handle itself is released only through Dispose.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (World.IsServer())
            {
                GetComponent<CRMComponent>().PointcutActionTriggered -= CrmComponent_OnPointCutActionTriggered;

                if (connection != null)
                {
                    connection.ControlMessageReceived -= AdsComponent_ControlMessageReceived;
                }
            }
            else
            {
                HideAd(AdType.Interstitial);
                HideAd(AdType.Incentivized);
                HideAd(AdType.Banner);
                HideAd(AdType.Native);

                GameApplication.Instance.AppFocusGained -= Instance_AppFocusGained;
                GameApplication.Instance.AppFocusLost -= Instance_AppFocusLost;
                World.GetLocalization().LanguageChanged -= Localization_LanguageChanged;
                AdError -= AdsComponent_AdError;
                AdFinished -= AdsComponent_AdFinished;
            }

            UnassignId();
        }

        /// <summary>
        /// Validates and stores a birthdate and gender, runs on the server, and returns the result
        /// to a remote caller.
        /// </summary>
        [Remote(RemoteAttribute.Permission.Any, RemoteAttribute.Permission.Server)]
        public async Task<AgeSetResult> SetBirthdateAndGender(DateTime? birthdate, string gender, CancellationToken ct)
        {
            var remoteCall = this.RemoteRequest();
            if (remoteCall.ShouldInvoke)
            {
                // A non-server caller forwards the arguments and returns the server's result.
                return (AgeSetResult)await remoteCall.InvokeAsync(birthdate, gender, ct);
            }

            // Rejects a birthdate more than 36500 days in the past; for example, one 101 years
            // back returns InvalidAge. A null birthdate or default(DateTime) passes and clears the
            // stored birthdate.
            if (birthdate != null &&
                DateTime.Now - TimeSpan.FromDays(36500) > birthdate && birthdate != default(DateTime))
            {
                return AgeSetResult.InvalidAge;
            }

            // Any value other than "male" or "female", including null, is stored as null.
            if (gender != "male" && gender != "female")
            {
                gender = null;
            }
            standardProfile = await Session.GetService<StorageService>().GetProfile().GetStandardProfile(ct);
            ct.ThrowIfCancellationRequested();

            this.standardProfile.Birthdate = birthdate;
            // A null birthdate becomes default(DateTime), which OnPropertyChanged treats as a
            // reset.
            Birthdate = birthdate ?? default(DateTime);

            standardProfile.Gender = Gender = gender;
            try
            {
                // Replaces the stored standard profile; a cancellation or failed request returns
                // FailedRequest.
                await standardProfile.Save(StorageApi.Operation.Replace, ct);
                ct.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
                return AgeSetResult.FailedRequest;
            }
            catch (OnlineRequestFailedException)
            {
                return AgeSetResult.FailedRequest;
            }

            return AgeSetResult.Success;
        }

        /// <summary>
        /// Converts an age to a birthdate that many years before today. For example, age 30 gives
        /// today minus 30 years, while age 101 is older than 36500 days and returns InvalidAge.
        /// </summary>
        public Task<AgeSetResult> SetAgeAndGender(int age, string gender, CancellationToken ct)
        {
            return SetBirthdateAndGender(DateTime.Today.AddYears(-age), gender, ct);
        }

        /// <summary>
        /// Waits until the ads manager is initialized, shows the ad, then tells the server that a
        /// fullscreen ad is on screen.
        /// </summary>
        async Task ShowIncentivizedAsync(string adLocation)
        {
            await adsManagerInitialized.Task.WithCancellation(true, CancellationToken);
            ShowIncentivized_private(adLocation);
            SetCanShowFullscreen(false);
        }

        /// <summary>
        /// Starts the show without awaiting it; the result is reported through the ad events.
        /// </summary>
        public virtual void ShowIncentivized(string adLocation)
        {
            ShowIncentivizedAsync(adLocation).FireAndForgetTask();
        }

        /// <summary>
        /// Runs on the server. When the call is made from a client, CheckAndInvoke forwards it and
        /// returns true, so the field is set only on the server.
        /// </summary>
        [Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server)]
        void SetCanShowFullscreen(bool newState)
        {
            if (this.RemoteCall(true).CheckAndInvoke(newState))
                return;

            canShowFullscreen = newState;
        }

        /// <summary>
        /// Looks up the exact location, then "default", then falls back to a new positioning. For
        /// example, an unlisted "shop" location with no "default" entry places the banner at 0,0
        /// TopLeft.
        /// </summary>
        BannerPositioning GetPositioningForLocation(string location)
        {
            if (BannerPositionings.TryGetValue(location, out var positioning))
            {
                return positioning;
            }
            if (BannerPositionings.TryGetValue("default", out positioning))
            {
                return positioning;
            }
            return new BannerPositioning();
        }

        /// <summary>
        /// Sent from the server to the client, where the actual ad is shown.
        /// </summary>
        [Remote(RemoteAttribute.Permission.Server, RemoteAttribute.Permission.Client)]
        void HandleAction(CRMComponent.TriggeredAction triggeredAction)
        {
            if (this.RemoteCall(true).CheckAndInvoke(triggeredAction))
                return;

            HandleActionAsync(triggeredAction).FireAndForgetTask();
        }

        /// <summary>
        /// Maps CRM action types to native calls once the ads manager is ready. Other types,
        /// including "popup", do nothing here.
        /// </summary>
        private async Task HandleActionAsync(CRMComponent.TriggeredAction triggeredAction)
        {
            await adsManagerInitialized.Task.WithCancellation(true, CancellationToken);

            var actionType = triggeredAction.Action.Type;
            var location = triggeredAction.Condition.AdsLocation;

            switch (actionType)
            {
                case "show_ad":
                    ShowInterstitial_private(location);
                    break;
                case "show_ad_banner":
                    var positioning = GetPositioningForLocation(location);
                    ShowBanner_private(location, positioning.BannerPositionX, positioning.BannerPositionY, positioning.BannerAnchor);
                    break;
                case "show_ad_button":
                    // Remembers the location and asks the native layer whether an incentivized ad
                    // is available there; the answer arrives as AdAvailable.
                    lastButton = location;
                    RecheckLastButton();
                    break;
            }
        }

        /// <summary>
        /// Editor-only reward of 1 of the given item, published on the server as an incentivized
        /// reward notification.
        /// </summary>
        [Remote(RemoteAttribute.Permission.Any, RemoteAttribute.Permission.Server)]
        public void ForceReward(string reward)
        {
            if (!MainLoop.IsEditor)
                return;

            var call = this.RemoteCall(true);
            if (call.ShouldInvoke)
            {
                call.Invoke(reward);
                return;
            }

            if (World.IsServer())
            {
                var adRewardInventory = new Dictionary<string, int> { [reward] = 1 };
                PendingRewardReceivedArgs = new RewardReceivedArgs(RewardSource.Incentivized, adRewardInventory, false);
            }
        }

        /// <summary>
        /// Repeats the availability query for the last button location.
        /// </summary>
        public void RecheckLastButton()
        {
            if (string.IsNullOrEmpty(lastButton))
            {
                throw new InvalidOperationException("No last button to check");
            }

            CheckAdAvailable_private(AdType.Incentivized, lastButton);
        }

        /// <summary>
        /// Runs on the server and re-reads the inventory, so reward notifications always come from
        /// the stored profile.
        /// </summary>
        [Remote(RemoteAttribute.Permission.Any, RemoteAttribute.Permission.Server)]
        void NotifyAdRewardReceived(BasicAdEventType_private source)
        {
            if (this.RemoteCall(true).CheckAndInvoke(source))
                return;

            CheckInventory(CancellationToken, source).FireAndForgetTask();
        }

        /// <summary>
        /// A client waits for its client link before the delay, so the forwarded call has a
        /// connection to travel on. The delay comes from the native reward event.
        /// </summary>
        async Task NotifyAdRewardReceived(TimeSpan delay, BasicAdEventType_private source, CancellationToken ct)
        {
            if (!World.IsServer())
            {
                await World.GetClient().GetCurrentClientLinkAsync(ct);
                ct.ThrowIfCancellationRequested();
            }

            await Task.Delay(delay, ct);
            NotifyAdRewardReceived(source);
        }

        /// <summary>
        /// Selects the actions handled here: any type starting with "show_ad", plus "popup".
        /// </summary>
        static bool IsAdsAction(CRMComponent.TriggeredAction action)
        {
            return action.Action.Type.StartsWith("show_ad") ||
                   action.Action.Type == "popup";
        }

        /// <summary>
        /// Sort key that moves "show_ad" actions after all others; OrderBy is stable, so the others
        /// keep their original order.
        /// </summary>
        static int InterstitialsLast(CRMComponent.TriggeredAction action)
        {
            return action.Action.Type == "show_ad" ? 1 : 0;
        }

        /// <summary>
        /// Routes CRM ads actions to the client, letting through at most one interstitial per gate
        /// opening. Example: [show_ad A, show_ad_banner B, show_ad C] with the gate open sends B,
        /// then A, then closes the gate and marks C as not handled.
        /// </summary>
        void CrmComponent_OnPointCutActionTriggered(object sender, CRMComponent.PointcutActionTriggeredArgs args)
        {
            foreach (var action in args.Actions.Where(IsAdsAction).OrderBy(InterstitialsLast))
            {
                if (action.Action.Type == "show_ad")
                {
                    if (!canShowFullscreen)
                    {
                        // Marked unhandled when an interstitial is already on screen.
                        action.Handled = false;
                    }
                    else
                    {
                        HandleAction(action);
                    }
                    // The gate closes even when the action was refused, and it stays closed until
                    // SetCanShowFullscreen(true).
                    canShowFullscreen = false;
                }
                else
                {
                    HandleAction(action);
                }
            }
        }

        /// <summary>
        /// Turns a native event code and its JSON text into the matching public event. An unknown
        /// code throws.
        /// </summary>
        private void DispatchEvent(BasicAdEventType_private eventType, string eventData)
        {
            switch (eventType)
            {
                case BasicAdEventType_private.ChangedProvider:
                    AdChangedProvider?.Invoke(this, new AdEventData(Json.LoadObject(eventData)));
                    break;
                case BasicAdEventType_private.Clicked:
                    AdClicked?.Invoke(this, new AdEventData(Json.LoadObject(eventData)));
                    break;
                case BasicAdEventType_private.Finished:
                    AdFinished?.Invoke(this, new AdEventData(Json.LoadObject(eventData)));
                    break;
                case BasicAdEventType_private.Loaded:
                    AdLoaded?.Invoke(this, new AdEventData(Json.LoadObject(eventData)));
                    break;
                case BasicAdEventType_private.Request:
                    AdRequest?.Invoke(this, new AdEventData(Json.LoadObject(eventData)));
                    break;
                case BasicAdEventType_private.View:
                    AdView?.Invoke(this, new AdEventData(Json.LoadObject(eventData)));
                    break;
                case BasicAdEventType_private.MRAIDBannerClose:
                    AdCloseMRAIDBanner?.Invoke(this, new AdMRAIDEventData(Json.LoadObject(eventData)));
                    break;
                case BasicAdEventType_private.MRAIDBannerExpand:
                    AdExpandMRAIDBanner?.Invoke(this, new AdMRAIDEventData(Json.LoadObject(eventData)));
                    break;
                case BasicAdEventType_private.ResumeUserMusic:
                    AdResumeUserMusic?.Invoke(this, new EventArgs());
                    break;
                case BasicAdEventType_private.WillPauseUserMusic:
                    AdPauseUserMusic?.Invoke(this, new EventArgs());
                    break;
                case BasicAdEventType_private.InGameRedirectTo:
                    AdRedirect?.Invoke(this, new AdRedirectionEventData(Json.LoadObject(eventData)));
                    break;
                case BasicAdEventType_private.IncentivizedReward:
                    var rewardData = Json.LoadObject(eventData);
                    // The native JSON gives the delay in milliseconds before the server is asked
                    // to re-read the inventory.
                    var delay = TimeSpan.FromMilliseconds(rewardData.SafeGetInt("delay"));
                    NotifyAdRewardReceived(delay, eventType, CancellationToken).FireAndForgetTask();
                    // AdReward fires immediately; the inventory-based RewardReceived follows after
                    // the delay and the server round trip.
                    AdReward?.Invoke(this, new AdRewardEventData(rewardData));
                    break;
                case BasicAdEventType_private.Error:
                    AdError?.Invoke(this, new AdErrorEventData(Json.LoadObject(eventData)));
                    break;
                case BasicAdEventType_private.CheckAdAvailable:
                    AdAvailable?.Invoke(this, new AdAvailabilityEvent(Json.LoadObject(eventData)));
                    break;
                case BasicAdEventType_private.SurveyReward:
                    // Survey rewards notify the server at once, with no delay and no AdReward
                    // event.
                    NotifyAdRewardReceived(eventType);
                    break;
                default:
                    throw new Exception($"Unhandled event {eventType}");
            }
        }

        /// <summary>
        /// Dispatches at once on the game-application thread; events from any other thread wait in
        /// queuedEvents for OnUpdate.
        /// </summary>
        private void QueueEvent(BasicAdEventType_private eventType, string eventData)
        {
            if (Thread.CurrentThread == GameApplication.Instance.GameApplicationThread)
            {
                DispatchEvent(eventType, eventData);
            }
            else
            {
                lock (queuedEvents)
                {
                    queuedEvents.Add(new Tuple<BasicAdEventType_private, string>(eventType, eventData));
                }
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            // Events are dispatched while the lock is held, so native threads calling QueueEvent
            // block until the queue has been drained.
            lock (queuedEvents)
            {
                foreach (var entry in queuedEvents)
                {
                    DispatchEvent(entry.Item1, entry.Item2);
                }
                queuedEvents.Clear();
            }
        }

        /// <summary>
        /// Maps native instance ids to live components; every access is locked because native
        /// callbacks can arrive on other threads.
        /// </summary>
        private static Dictionary<int, AdsComponent> instances = new Dictionary<int, AdsComponent>();
        private static int currentId = 0;

        /// <summary>
        /// Static delegate fields keep the callbacks reachable for as long as the native side holds
        /// pointers to them, so the garbage collector cannot collect them.
        /// </summary>
        private static OnAdEventCallback OnAdRewardDelegate = OnAdEvent;
        private static GetAppIdCallback GetAppIdDelegate = GetAppId;

        /// <summary>
        /// The signature must match what the native library calls with: instance id, event code and
        /// JSON text.
        /// </summary>
        public delegate void OnAdEventCallback(int instance, BasicAdEventType_private eventType, string eventData);
        public delegate IntPtr GetAppIdCallback(int instance, string platform, string module);

        /// <summary>
        /// Returns the app id configured for this platform and module, or an empty string.
        /// </summary>
        private string GetAppId(string platformId, string module)
        {
            if (AppIdMap.TryGetValue(platformId, out var platformAppIds) &&
                platformAppIds.TryGetValue(module, out var appId))
            {
                return appId;
            }
            return "";
        }

        /// <summary>
        /// Static entry point for native events. An id that is not registered, for example after
        /// OnDestroy, drops the event.
        /// </summary>
        [MonoPInvokeCallback(typeof(OnAdEventCallback))]
        private static void OnAdEvent(int instance, BasicAdEventType_private eventType, string eventData)
        {
            AdsComponent component;
            lock (instances)
            {
                instances.TryGetValue(instance, out component);
            }
            component?.QueueEvent(eventType, eventData);
        }

        /// <summary>
        /// Returns a native string allocated by MoreMarshal with the app id, or IntPtr.Zero when
        /// the instance is gone.
        /// </summary>
        [MonoPInvokeCallback(typeof(GetAppIdCallback))]
        private static IntPtr GetAppId(int id, string platform, string module)
        {
            AdsComponent adsComponent;
            lock (instances)
            {
                instances.TryGetValue(id, out adsComponent);
            }
            if(adsComponent != null)
            {
                return MoreMarshal.CreateNativeString(adsComponent.GetAppId(platform, module));
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Each native entry point below takes the handle from AdsComponent_Construct as its first
        /// argument.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AdsComponent_Destruct(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AdsComponent_Construct(int instanceId, OnAdEventCallback adEventCallback, GetAppIdCallback getAppIdCallback);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AdsComponent_Init_private(IntPtr self, string anonymous, string datacenter, string lang,
            string serviceUrl, Int32 age, string clientId, string ggi, string gameCode, string version);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AdsComponent_InitAdsManager_private(IntPtr self, string priorityOrder, string placementId);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AdsComponent_SetAge_private(IntPtr self, Int32 age);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AdsComponent_SetGender_private(IntPtr self, string gender);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AdsComponent_UpdateLanguage_private(IntPtr self, string language);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AdsComponent_Resume_private(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AdsComponent_Pause_private(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AdsComponent_HideAd(IntPtr self, AdType type);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AdsComponent_ShowInterstitial_private(IntPtr self, string adLocation);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AdsComponent_ShowIncentivized_private(IntPtr self, string adLocation);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AdsComponent_ShowBanner_private(IntPtr self, string adLocation, float xPos, float yPos, AdAnchor anchor);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AdsComponent_CheckAdAvailable_private(IntPtr self, AdType type, string adLocation);

        /// <summary>
        /// The return is marshalled as a single byte to match the native bool.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool AdsComponent_HandleBackKey_private(IntPtr self);

        /// <summary>
        /// Throws ObjectDisposedException once CloseHandle has cleared the handle, so every native
        /// wrapper below fails loudly after disposal.
        /// </summary>
        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                if (self == IntPtr.Zero)
                {
                    throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                }
                return self;
            }
        }

        protected event Action Disposing;

        /// <summary>
        /// With autoDestroy false, the finalizer is suppressed and CloseHandle never destroys the
        /// native object.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
            {
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Destroys the native object only when this component owns it, then zeroes the handle.
        /// </summary>
        private void CloseHandle()
        {
            if (self != IntPtr.Zero && autoDestroy)
            {
                AdsComponent_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Runs the disposal logic, then suppresses the finalizer so its warning does not print for
        /// a disposed object.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose2(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// The disposed flag makes repeated calls do nothing. Disposing handlers run only on the
        /// explicit path, while CloseHandle runs on both.
        /// </summary>
        protected virtual void Dispose2(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    Disposing?.Invoke();
                }
                CloseHandle();
                disposed = true;
            }
        }

        /// <summary>
        /// The finalizer only prints a warning; it does not release the native object.
        /// </summary>
        ~AdsComponent()
        {
            Console.WriteLine("WARNING: Object of type AdsComponent was not disposed");
        }

        /// <summary>
        /// Called from the constructor after the id is registered; the native object receives the
        /// id and the two static callbacks.
        /// </summary>
        protected virtual void ConstructNative(int instanceId, OnAdEventCallback adEventCallback, GetAppIdCallback getAppIdCallback)
        {
            InitSelf(AdsComponent_Construct(instanceId, adEventCallback, getAppIdCallback), true);
        }

        /// <summary>
        /// Every wrapper reads the handle through Self, so it throws ObjectDisposedException after
        /// disposal.
        /// </summary>
        protected void Init_private(string anonymous, string datacenter, string lang,
            string serviceUrl, Int32 age, string clientId, string ggi, string gameCode, string version)
        {
            AdsComponent_Init_private(((INativeReference)this).Self, anonymous, datacenter, lang, serviceUrl, age, clientId, ggi, gameCode, version);
        }

        protected void InitAdsManager_private(string priorityOrder, string placementId)
        {
            AdsComponent_InitAdsManager_private(((INativeReference)this).Self, priorityOrder, placementId);
        }

        protected void SetAge_private(Int32 age)
        {
            AdsComponent_SetAge_private(((INativeReference)this).Self, age);
        }

        protected void SetGender_private(string gender)
        {
            AdsComponent_SetGender_private(((INativeReference)this).Self, gender);
        }

        protected void UpdateLanguage_private(string language)
        {
            AdsComponent_UpdateLanguage_private(((INativeReference)this).Self, language);
        }

        protected void Resume_private()
        {
            AdsComponent_Resume_private(((INativeReference)this).Self);
        }

        protected void Pause_private()
        {
            AdsComponent_Pause_private(((INativeReference)this).Self);
        }

        /// <summary>
        /// Public so callers and OnDestroy can hide any ad type.
        /// </summary>
        public void HideAd(AdType type)
        {
            AdsComponent_HideAd(((INativeReference)this).Self, type);
        }

        protected void ShowInterstitial_private(string adLocation)
        {
            AdsComponent_ShowInterstitial_private(((INativeReference)this).Self, adLocation);
        }

        protected void ShowIncentivized_private(string adLocation)
        {
            AdsComponent_ShowIncentivized_private(((INativeReference)this).Self, adLocation);
        }

        protected void ShowBanner_private(string adLocation, float xPos, float yPos, AdAnchor anchor)
        {
            AdsComponent_ShowBanner_private(((INativeReference)this).Self, adLocation, xPos, yPos, anchor);
        }

        protected void CheckAdAvailable_private(AdType type, string adLocation)
        {
            AdsComponent_CheckAdAvailable_private(((INativeReference)this).Self, type, adLocation);
        }

        /// <summary>
        /// Returns the native layer's answer to a back key press.
        /// </summary>
        protected Boolean HandleBackKey_private()
        {
            return AdsComponent_HandleBackKey_private(((INativeReference)this).Self);
        }
    }
}
