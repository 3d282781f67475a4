/*
 * Connects a player's profile data and CRM triggers to the atlas ad manager. It loads birthdate
 * and gender from the stored standard profile, keeps them as synced properties, and for the local
 * player copies them to local storage and raises change events. Once async init finishes, CRM
 * pointcut actions are turned into interstitial, banner or incentivized ad calls. Ad manager
 * callbacks drive a HUD lock with a timeout and a fullscreen gate. The stored ads inventory is
 * compared with the provider's copy, and any change becomes a pending reward that fires
 * RewardReceived.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Logs;
using Ixtarex.Templates;
using Ixtarex.Util;
using EngineOnline.OnlinePlatform;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace EngineOnline.Engine
{
    [Ixtarex.Engine.Component(
        rootName: "Online Platform/Business/Ads"
    )]
    public class AdsComponent : CrmBaseComponent, atlas.AdsManager.IAdsListener
    {
        /// <summary>
        /// Profile section that is only read: it starts as an empty JSON object, and its save
        /// override completes without writing anything.
        /// </summary>
        public class AdsInventorySection : ProfileSection
        {
            public AdsInventorySection(Profile profile) : base(profile, "_inventory")
            {
                this.ProfileString = "{}";
            }

            protected override Task SaveImplementation(
                StorageApi.Operation operation,
                bool useEtag,
                CancellationToken ct,
                [CallerFilePath] string file = "",
                [CallerMemberName] string member = "",
                [CallerLineNumber] int line = 0) => Task.CompletedTask;
        }


        /// <summary>
        /// Live reference to the provider's inventory dictionary, or null when the provider or its
        /// standard data is missing. CheckInventory writes new quantities into it, so the next
        /// comparison starts from those values.
        /// </summary>
        private Dictionary<string, int> inventory => provider?.CrmStandardData?.AdsInventory;

        protected override void OnCreate()
        {
            base.OnCreate();
        }

        /// <summary>
        /// In the editor the component disables itself and never registers with the ad manager.
        /// Everywhere else it registers as listener and sets isInit straight away, before any async
        /// init has run.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            if(Ixtarex.Engine.MainLoop.IsEditor)
            {
                Enabled = false;
            }
            else
            {
                InitAdsManager();
                isInit = true;
            }
        }

#region Game Synced

        //Birthdate
        private static AdsComponent _this;
        private StandardProfile standardProfile;
        private DateTime birthdate;
        /// <summary>
        /// Set from the standard profile or SetBirthdateAndGender. default(DateTime) means unknown;
        /// OnPropertyChanged and InitClient both test for it.
        /// </summary>
        [Synced]
        public DateTime Birthdate
        {
            get
            {
                return birthdate;
            }
            private set
            {
                 NotifySet( ref birthdate, value );
            }
        }
        //Gender
        private string gender;
        [Synced]
        public string Gender
        {
            get
            {
                return gender;
            }
            private set
            {
                 NotifySet( ref gender, value );
            }
        }
        //Age
        public int? Age
        {
            // Derived on every read from Birthdate, so it only changes when Birthdate is set.
            get => Birthdate.GetAge();
        }

        private ICrmStandardDataProvider provider = null;
#endregion
#region Server synched

        /// <summary>
        /// Completed only at the very end of a successful InitAsync. HandleActionAsync waits on it,
        /// so CRM actions are not acted on until profile data, base init and the first inventory
        /// check have started. If init is cancelled, it is never completed.
        /// </summary>
        private TaskCompletionSource<bool> adsManagerInitialized = new TaskCompletionSource<bool>();

        /// <summary>
        /// The order matters: the provider must be fetched before CheckInventory reads inventory,
        /// and server data must load before base init and the client setup, which waits for a
        /// non-default Birthdate. CRM hookup, client init and the inventory check run without being
        /// awaited. Cancellation is swallowed, so a cancelled init leaves adsManagerInitialized
        /// pending.
        /// </summary>
        protected override async Task InitAsync(CancellationToken ct)
        {
            try
            {
                provider = await World.GetProfileManager().GetUserComponentAsync<ICrmStandardDataProvider>( FedId, ct );
                ct.ThrowIfCancellationRequested();
				// Not awaited, so CRM triggers may start arriving before the rest of init is done;
				// HandleActionAsync holds them back until adsManagerInitialized completes.
				InitCrmAsync(ct).FireAndForgetTask();
                await InitServerDataTask(ct);
                ct.ThrowIfCancellationRequested();
                if( BelongsToLocalPlayer )
                {
                    InitClient(ct).FireAndForgetTask();
                    World.GetLocalization().LanguageChanged += Localization_LanguageChanged;
                }
                await base.InitAsync( ct );
                // First inventory check with isInit true: it skips reloading a section that is
                // already loaded, and its reward args carry IsInit so receivers can tell startup
                // diffs from live ones.
                CheckInventory(ct, source: BasicAdEventType_private.IncentivizedReward, isInit: true).FireAndForgetTask();
                adsManagerInitialized.TrySetResult(true);
            }
            catch (OperationCanceledException)
            {

            }
        }
        private void Localization_LanguageChanged(Culture? from, Culture to)
        {
			
        }
        /// <summary>
        /// Subscribes to the CRM component's pointcut triggers only when a CRM system exists and
        /// returns a component for this player. Cancellation ends the attempt without subscribing.
        /// </summary>
        private async Task InitCrmAsync(CancellationToken ct)
        {
            try
            {
                if (World.GetCRM() != null)
                {
                    var crm = await World.GetCRM().GetUserComponentAsync<CRMComponent>(FedId, ct);

                    ct.ThrowIfCancellationRequested();

                    if (crm != null)
                    {
                        crm.PointcutActionTriggered += CrmComponent_OnPointCutActionTriggered;
                    }
                }
            }
            catch (OperationCanceledException)
            {

            }
        }
        
        #endregion

        /// <summary>
        /// Birthdate and Gender side effects run only while the component is Active and only for
        /// the local player. The pending-reward check below runs in every state.
        /// </summary>
        protected override void OnPropertyChanged( string propertyName )
        {
            base.OnPropertyChanged( propertyName );
            if( Active )
            {
                switch( propertyName )
                {
                    case nameof(Birthdate):
                        if( BelongsToLocalPlayer )
                        {
                            // A real birthdate writes the derived age to local storage and saves
                            // before raising AgeChanged. Clearing it to default raises AgeReset
                            // and leaves the stored age as it was.
                            if(Birthdate != default(DateTime))
                            {
                                World.GetLocalStorage()?.Set("age", Age.Value );
                                World.GetLocalStorage()?.Save();
                                AgeChanged?.Invoke(this, Age.Value);
                            }
                            else
                            {
                                AgeReset?.Invoke(this, new EventArgs());
                            }
                        }
                        break;
                    case nameof(Gender):
                        // A null or empty gender is not stored and raises no event, so clearing
                        // gender leaves the last stored value.
                        if (BelongsToLocalPlayer && !string.IsNullOrEmpty(Gender))
                        {
                            World.GetLocalStorage()?.Set("gender", Gender);
                            World.GetLocalStorage()?.Save();
                            GenderChanged?.Invoke(this, Gender);
                        }
                        break;
                }
            }

            // Assigning PendingRewardReceivedArgs in CheckInventory lands here. Each non-null
            // value raises RewardReceived and then the onClaimed ad event.
            if(propertyName == nameof(PendingRewardReceivedArgs))
            {
                if(PendingRewardReceivedArgs != null)
                {
                    RewardReceived?.Invoke(this, PendingRewardReceivedArgs);
                    InvokeAdEvent(AdEvent.onClaimed);
                }
            }
        }
        /// <summary>
        /// Compares every "ads_"-prefixed key of the stored inventory section with the local
        /// inventory and records the changes. For example, stored ads_coins=15 against local
        /// coins=10 gives diff coins=+5; stored ads_gems=3 with no local gems gives gems=+3; equal
        /// values give no entry. Keys without the prefix are ignored.
        /// </summary>
        private async Task CheckInventory(
            CancellationToken ct,
            BasicAdEventType_private source = BasicAdEventType_private.IncentivizedReward,
            bool isInit = false)
        {
            var storageService = Session.GetService<StorageService>();
            var systemInventory = storageService.GetProfile().GetProfileSection<AdsInventorySection>("adsInventory");
            // Outside the init pass the section is always reloaded, so later checks see fresh
            // server data. During init an already loaded section is reused.
            if (!isInit || !systemInventory.IsLoaded)
			{
                await systemInventory.Load(ct);
			}
            ct.ThrowIfCancellationRequested();
			
			
            var diff = new Dictionary<string, int>();
            var currentInventory = inventory ?? new Dictionary<string, int>();
            foreach (var prop in systemInventory.JsonProfile)
            {
                if (!prop.Key.StartsWith("ads_"))
                {
                    continue;
                }
                var name = prop.Key.Substring("ads_".Length);
                var newQuantity = (int)prop.Value;
                
                // When the provider or its data is missing, an empty local inventory is used, so
                // every stored item is reported with its full quantity.
                if (currentInventory.TryGetValue(name, out int oldQuantity))
                {
                    if (oldQuantity != newQuantity)
                        diff[name] = newQuantity - oldQuantity;
                }
                else
                {
                    diff[name] = newQuantity;
                }
                // Updating the local copy here means the same stored quantity produces no diff on
                // the next check.
                currentInventory[name] = newQuantity;
            }
            // With no differences nothing is published, so RewardReceived does not fire. Any
            // source other than IncentivizedReward is reported as a Survey reward.
            if (diff.Count > 0)
            {
                RewardSource rwdSource = source == BasicAdEventType_private.IncentivizedReward ?
                    RewardSource.Incentivized : RewardSource.Survey;
                PendingRewardReceivedArgs = new RewardReceivedArgs(rwdSource, diff, isInit);
            }
        }

        /// <summary>
        /// Finds the ads agency service address and reads session and game definition values.
        /// Cancellation is rethrown to the caller; online request failures are swallowed so client
        /// init can continue.
        /// </summary>
        private async Task InitGlads(CancellationToken ct)
        {
            try
            {
                string adsAgencyUrl = await Session.Federation.LocateService(OnlineService.AdsAgency, Federation.Protocol.Unspecified, ct);
                ct.ThrowIfCancellationRequested();

				string datacenter = this.Session.Federation.DatacenterName;
				Credential credential = this.Session.Credential;
				var def =  GameApplication.Instance.GetSystem<GameDefinitionSystem>().GameDefinitionComponent;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e) when (e is IOnlineRequestException)
            {
            }
        }
        /// <summary>
        /// Stores this instance in the static field and registers it with atlas.AdsManager, so the
        /// ad callbacks below start arriving.
        /// </summary>
        private void InitAdsManager()
        {
            _this = this;
            atlas.AdsManager.RegisterAdListener(this);
        }

        /// <summary>
        /// Waits until Birthdate holds a real value before any client-side ad setup, so a player
        /// with no birthdate never gets the focus handlers or this registration.
        /// </summary>
        private async Task InitClient(CancellationToken ct)
        {
            await AwaitPredicate<DateTime>(nameof(Birthdate), x => x != default(DateTime), ct);
            await InitGlads(ct);
            ct.ThrowIfCancellationRequested();


            GameApplication.Instance.AppFocusGained += Instance_AppFocusGained;
            GameApplication.Instance.AppFocusLost += Instance_AppFocusLost;
            GameApplication.Instance.AppMinimized += Instance_AppMinimized;
            GameApplication.Instance.AppResumed += Instance_AppResumed;
            InitAdsManager();
        }

        private void Instance_AppResumed()
        {
        }

        private void Instance_AppMinimized()
        {
        }

        private void Instance_AppFocusLost()
        {
        }

        private void Instance_AppFocusGained()
        {
        }

        /// <summary>
        /// Reads birthdate and gender from the standard profile into the synced properties. A
        /// missing birthdate becomes default(DateTime). Cancellation and online request failures
        /// leave both values at their defaults.
        /// </summary>
        private async Task InitServerDataTask(CancellationToken ct)
        {
            try
            {
                var storageService = Session.GetService<StorageService>();
                standardProfile = await storageService.GetProfile().GetStandardProfile(ct);
                ct.ThrowIfCancellationRequested();
                Birthdate = standardProfile.Birthdate ?? default;
                Gender = standardProfile.Gender;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e) when (e is IOnlineRequestException)
            {
            }
        }

        /// <summary>
        /// Reverses the setup: detaches the CRM handler if a CRM component is found, hides all five
        /// ad types, and removes the app focus and language handlers before base teardown.
        /// </summary>
        protected override void OnDestroy()
        {
            var crm = GetComponent<CRMComponent>();
            if (crm != null)
            {
                GetComponent<CRMComponent>().PointcutActionTriggered -= CrmComponent_OnPointCutActionTriggered;
            }
			atlas.AdsManager.HideAd( atlas.AdsManager.AdType.Banner );
			atlas.AdsManager.HideAd(atlas.AdsManager.AdType.ExpectAd);
			atlas.AdsManager.HideAd(atlas.AdsManager.AdType.FullScreenAd);
			atlas.AdsManager.HideAd(atlas.AdsManager.AdType.MyAppsWall);
			atlas.AdsManager.HideAd(atlas.AdsManager.AdType.OfferWall);
            GameApplication.Instance.AppFocusGained -= Instance_AppFocusGained;
	        GameApplication.Instance.AppFocusLost -= Instance_AppFocusLost;
	        GameApplication.Instance.AppMinimized -= Instance_AppMinimized;
	        GameApplication.Instance.AppResumed -= Instance_AppResumed;

            World.GetLocalization().LanguageChanged -= Localization_LanguageChanged;
            base.OnDestroy();
        }

        /// <summary>
        /// A non-null birthdate more than 36500 days ago is rejected unless it is
        /// default(DateTime); null passes and clears the stored birthdate. Gender other than
        /// exactly "male" or "female" is stored as null.
        /// </summary>
        public async Task<AgeSetResult> SetBirthdateAndGender(DateTime? birthdate, string gender, CancellationToken ct)
        {

            if (birthdate != null && DateTime.Now - TimeSpan.FromDays(36500) > birthdate && birthdate != default(DateTime))
            {
                return AgeSetResult.InvalidAge;
            }
            if (gender != "male" && gender != "female")
            {
                gender = null;
            }

            var storageService = Session.GetService<StorageService>();
            standardProfile = await storageService.GetProfile().GetStandardProfile(ct);
            ct.ThrowIfCancellationRequested();

            standardProfile.Birthdate = birthdate;
            // The synced properties are set before the save is attempted, so their change events
            // fire even when the save then returns FailedRequest.
            this.Birthdate = birthdate ?? default;
            standardProfile.Gender = this.Gender = gender;
            try
            {
                // Merge save of the standard profile. Cancellation and
                // OnlineRequestFailedException both come back as FailedRequest instead of an
                // exception.
                await standardProfile.Save(StorageApi.Operation.Merge, ct);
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

        public Task<AgeSetResult> SetAgeAndGender(int age, string gender, CancellationToken ct)
        {
            // Turns an age into a birthdate on today's date that many years back, e.g. age 30
            // gives today minus 30 years, then goes through the same checks and save.
            return SetBirthdateAndGender(DateTime.Today.AddYears(-age), gender, ct);
        }

        public enum AgeSetResult
        {
            Success,
            InvalidAge,
            InvalidGender,
            FailedRequest
        }

        /// <summary>
        /// Only IncentivizedReward is checked by name in this file, when CheckInventory picks a
        /// reward source.
        /// </summary>
        public enum BasicAdEventType_private
        {
            Loaded,
            View,
            Clicked,
            Finished,
            Request,
            ChangedProvider,
            Error,
            IncentivizedReward,
            CheckAdAvailable,
            InGameRedirectTo,
            WillPauseUserMusic,
            ResumeUserMusic,
            MRAIDBannerExpand,
            MRAIDBannerClose,
            SurveyReward
        }
        /// <summary>
        /// Set by OnAdClicked and cleared when a new ad view starts.
        /// </summary>
        protected bool OnAdsClicked = false;

        #region Rendrer related


        public bool isInit { get; set; } = false;
        /// <summary>
        /// Gate for interstitials: the pointcut handler closes it when it meets a show_ad action,
        /// and OnAdError, a finished fullscreen ad, or an incentivized reward callback opens it
        /// again.
        /// </summary>
        private bool canShowFullscreen = true;
		/// <summary>
		/// Latest incentivized availability per location, filled only by
		/// OnIncentivizedAvailabilityChanged. Locations never reported are absent, not unavailable.
		/// </summary>
		Dictionary<string, atlas.AdsManager.AvailabilityStatus> _adsLocationsAvailability = new Dictionary<string, atlas.AdsManager.AvailabilityStatus>();

        [TemplateIgnore(false)]
        private Dictionary<string, BannerPositioning> BannerPositionings { get; set; } = new Dictionary<string, BannerPositioning>();

        public class BannerPositioning
        {
            public float BannerPositionX { get; set; }
            public float BannerPositionY { get; set; }
            public atlas.AdsManager.AdsAlign BannerAnchor { get; set; }
        }

        protected void SetCanShowFullscreen(bool newState) {
            canShowFullscreen = newState;
        }

        /// <summary>
        /// Picks banner placement for a location, falling back to the "default" entry and then to a
        /// zeroed BannerPositioning with the anchor enum's default value.
        /// </summary>
        private BannerPositioning GetPositioningForLocation(string location)
        {
            if (BannerPositionings.TryGetValue(location, out BannerPositioning positioning))
            {
                return positioning;
            }
            else if (BannerPositionings.TryGetValue("default", out BannerPositioning defaultPositioning))
            {
                return defaultPositioning;
            }
            return new BannerPositioning();
        }

        private void HandleAction(CRMComponent.TriggeredAction triggeredAction)
        {
            HandleActionAsync(triggeredAction).FireAndForgetTask();
        }

        /// <summary>
        /// Waits for init to finish, bounded by the component's CancellationToken, then maps the
        /// CRM action type to an ad call, with the condition's AdsLocation as placement. "popup"
        /// passes the ads filter but ends in the default branch with no call.
        /// </summary>
        private async Task HandleActionAsync(CRMComponent.TriggeredAction triggeredAction)
        {
            // wait for the ads manager to initialise
			await adsManagerInitialized.Task.WithCancellation( true, CancellationToken );
            var type = triggeredAction.Action.Type;
            var adLocation = triggeredAction.Condition.AdsLocation;

            switch (type)
            {
                case "show_ad":
					// The HUD is locked before the interstitial is requested, which also starts
					// the unlock timeout in PostInvokeAdEvent.
					this.InvokeAdEvent(AdEvent.HudLock);
                    atlas.AdsManager.ShowInterstitial(adLocation);
                    OnAdRequestInternal(atlas.AdsManager.AdType.FullScreenAd, adLocation);
                    break;
                case "show_ad_banner":
                    BannerPositioning positioning = GetPositioningForLocation(adLocation);
                    atlas.AdsManager.ShowBanner(adLocation, (int)positioning.BannerPositionX, (int)positioning.BannerPositionY, positioning.BannerAnchor);
                    OnAdRequestInternal(atlas.AdsManager.AdType.Banner, adLocation);
                    break;
                case "show_ad_button":
                    // The rewarded ad is shown only if that exact location was last reported
                    // Available; an unknown location counts as not available.
                    if (_adsLocationsAvailability.ContainsKey(adLocation) && _adsLocationsAvailability[adLocation] ==  atlas.AdsManager.AvailabilityStatus.Available)
                    {
                        atlas.AdsManager.ShowIncentivized(adLocation, false);
                        OnAdRequestInternal(atlas.AdsManager.AdType.ExpectAd, adLocation);
                    }
                    else
                    {
                        // not handled - don't reward the user
                    }
                    break;
                default:
                    // nothing to do
                    break;
            }
        }
		
        /// <summary>
        /// Looks up the location under an "enter_section_" prefix, e.g. "shop" is read from
        /// "enter_section_shop". If that key is absent it returns the enum's default value.
        /// </summary>
        public atlas.AdsManager.AvailabilityStatus GetAdsAvailabilityStatus(string adLocation)
        {
            if (_adsLocationsAvailability.ContainsKey("enter_section_" + adLocation))
            {
                return _adsLocationsAvailability["enter_section_" + adLocation];
            }
            return default(atlas.AdsManager.AvailabilityStatus);
        }

        private static bool IsAdsAction(CRMComponent.TriggeredAction action) {
            return action.Action.Type.StartsWith("show_ad") || action.Action.Type == "popup";
        }

        /// <summary>
        /// Sort key that puts "show_ad" actions after all others. OrderBy is stable, so the other
        /// actions keep their original order.
        /// </summary>
        private static int InterstitialsLast(CRMComponent.TriggeredAction action) {
            return action.Action.Type == "show_ad" ? 1: 0;
        }

        /// <summary>
        /// Handles ad-related actions from one CRM trigger, with interstitials last. Only the first
        /// show_ad reached while canShowFullscreen is true is shown; it closes the gate, and every
        /// later show_ad, in this batch or a later one, is marked not handled until an ad callback
        /// reopens it.
        /// </summary>
        private void CrmComponent_OnPointCutActionTriggered(object sender, CRMComponent.PointcutActionTriggeredArgs args)
        {
            foreach (var triggeredAction in args.Actions.Where(IsAdsAction).OrderBy(InterstitialsLast)) {
                if (triggeredAction.Action.Type == "show_ad") {
                    if (!canShowFullscreen) {
                        triggeredAction.Handled = false;
                    }
                    else
                    {
                        HandleAction(triggeredAction);
                    }
                    canShowFullscreen = false;
                }
                else
                {
                    HandleAction(triggeredAction);
                }
            }
        }

        #endregion
        #region AdListener
        
        public enum ErrorType
        {
            Unknown,
        }

		/// <summary>
		/// AgeReset, AgeChanged and GenderChanged are raised from OnPropertyChanged, only for the
		/// local player.
		/// </summary>
		public event EventHandler AgeReset;
        public event EventHandler < int > AgeChanged;
        public event EventHandler<string> GenderChanged;
        public delegate IntPtr GetAppIdCallback(int instance, string platform, string module);
        public delegate void OnAdEventCallback(int instance, BasicAdEventType_private eventType, string eventData);

        /// <summary>
        /// Numbered explicitly; InvokeAdEvent raises each value to AdsEvent listeners and to
        /// RaiseAdsEvent.
        /// </summary>
        public enum AdEvent
        {
            MusikPaused = 0,
            MusikResumed = 1,
            HudLock = 2,
            HudUnlock = 3,
            onClaimed = 4
        }

        public event EventHandler<AdEvent> AdsEvent;

        private RewardReceivedArgs pendingRewardReceivedArgs;
        /// <summary>
        /// Goes through NotifySet so a new args object reaches OnPropertyChanged, which fires
        /// RewardReceived.
        /// </summary>
        private RewardReceivedArgs PendingRewardReceivedArgs { get => pendingRewardReceivedArgs; set => NotifySet(ref pendingRewardReceivedArgs, value); }
        public event EventHandler<RewardReceivedArgs> RewardReceived;

        public enum RewardSource
        {
            Incentivized,
            Survey
        }
        public class RewardReceivedArgs : IDiffEvent
        {
			
			[Serialize]
            private uint transactionId = ++currentId;
            private static uint currentId = 0;

			[Serialize]
            private bool isInit { get; set; } = false;
			[Serialize]
            private RewardSource source;
			[Serialize]
            private Dictionary<string, int> diff;

			public bool IsInit => isInit;
            public RewardSource Source => source;
            public IReadOnlyDictionary<string, int> Diff => diff;

            public RewardReceivedArgs(RewardSource source, IReadOnlyDictionary<string, int> diff, bool isInit)
            {
                this.source = source;
                // The diff is copied into a new dictionary, so later changes to the caller's
                // dictionary do not reach these args.
                this.diff = diff.ToDictionary(x => x.Key, x => x.Value);
                this.isInit = isInit;
            }
			RewardReceivedArgs()
			{
			}
        }

        private bool _hudIsLoked = false;
        private bool _AdViewBegin = false;

        /// <summary>
        /// Seconds the HUD stays locked after HudLock if no ad view begins; 60 gives a 60-second
        /// timeout.
        /// </summary>
        public int SecondToUnlock = 60;

        public bool GetHudIsLocked() { return _hudIsLoked; }
        public void SetHudIsLocked(bool status) { _hudIsLoked = status; }

        /// <summary>
        /// Raised on every HudUnlock, so an unlock timer started before it sees a different id and
        /// does nothing.
        /// </summary>
        private int _HudLockId = 0;

        /// <summary>
        /// Ad manager callbacks may arrive on other threads. The event is handled inline on the
        /// game's main thread and posted to it otherwise, so listeners and the HUD state always
        /// change on that thread.
        /// </summary>
        public void InvokeAdEvent(AdEvent adEvent)
        {
			GameSynchronizationContext mainThreadContext = GameApplication.Instance.Context;
			if(mainThreadContext.IsOnExecutingThread)
			{
				PostInvokeAdEvent(adEvent);
			}
			else
			{
				mainThreadContext.Post(x=> PostInvokeAdEvent(adEvent), null);
			}
        }

        /// <summary>
        /// Listeners on AdsEvent are called before the lock state changes; the RaiseAdsEvent hook
        /// is called after it.
        /// </summary>
        private void PostInvokeAdEvent(AdEvent adEvent)
        {
            AdsEvent?.Invoke(this, adEvent);
            if(adEvent == AdEvent.HudLock)
            {
                _hudIsLoked = true;
                _AdViewBegin = false;
                // Not awaited. If an unlock happens first, this timer's captured id no longer
                // matches and it exits.
                UnlockAfterTime(new TimeSpan(0, 0, SecondToUnlock)).FireAndForgetTask();
            }

            if(adEvent == AdEvent.HudUnlock)
            {
                ++_HudLockId;
                _hudIsLoked = false;
			}
			
			RaiseAdsEvent(adEvent);
        }

        /// <summary>
        /// Captures the lock id, waits, and unlocks only if no other unlock came in between and no
        /// ad view began. If a view began, the lock stays until a finish, error or reward callback
        /// unlocks it.
        /// </summary>
        private async Task UnlockAfterTime(TimeSpan time)
        {
            var currentHudLockId = _HudLockId;

            await Task.Delay(time);

            if (currentHudLockId != _HudLockId)
                return;

            if (!_AdViewBegin)
            {
                InvokeAdEvent(AdEvent.HudUnlock);
                // A timeout with no ad view counts as an unknown error after the HUD is released.
                RaiseError(ErrorType.Unknown);
            }
        }

        protected virtual void RaiseError(ErrorType error, bool clientOnly = true)
        {
            
        }

        #region AdsEvents
        /// <summary>
        /// Marks the view as started, which stops a pending unlock timer from releasing the HUD,
        /// and clears the click flag before calling the subclass hook.
        /// </summary>
        public void OnAdView(atlas.AdsManager.AdType adType, atlas.AdsManager.AdProvider adProvider, string location, string uuid, int campaignID, int creativeID)
        {
            _AdViewBegin = true;
            OnAdsClicked = false;

            OnAdViewInternal(adType, adProvider, location, uuid, campaignID, creativeID);
        }
        /// <summary>
        /// Reopens the fullscreen gate, unlocks the HUD, resumes music and clears the view flag,
        /// then raises the error on the main thread.
        /// </summary>
        public void OnAdError(atlas.AdsManager.AdType adType, string location)
        {
            SetCanShowFullscreen(true);
            InvokeAdEvent(AdEvent.HudUnlock);
            InvokeAdEvent(AdEvent.MusikResumed);
            _AdViewBegin = false;
			
			var mainThreadContext = GameApplication.Instance.Context;
			if(mainThreadContext.IsOnExecutingThread)
			{
				this.RaiseError(ErrorType.Unknown, true);
			}
			else
			{
				mainThreadContext.Post(x => this.RaiseError(ErrorType.Unknown, true), null);
			}
        }
        public void OnAdClicked(atlas.AdsManager.AdType adType, atlas.AdsManager.AdProvider adProvider, string location, string uuid)
        {
            OnAdsClicked = true;
        }
        /// <summary>
        /// Only a finished fullscreen ad reopens the gate and unlocks the HUD here; other types
        /// only reach the close hook.
        /// </summary>
        public void OnAdFinished(atlas.AdsManager.AdType adType, atlas.AdsManager.AdProvider adProvider, string location, string uuid, int campaignID, int creativeID)
        {
            switch (adType)
            {
                case atlas.AdsManager.AdType.FullScreenAd:
                    SetCanShowFullscreen(true);
                    InvokeAdEvent(AdEvent.HudUnlock);
                    break;
                default:
                    break;
            }

            OnAdClosedInternal(adType, adProvider, location, uuid, campaignID, creativeID);
        }
        /// <summary>
        /// The availability map is written on the calling thread; only the subclass notification is
        /// moved to the main thread.
        /// </summary>
        public void OnIncentivizedAvailabilityChanged(string location, atlas.AdsManager.AvailabilityStatus status)
        {
            _adsLocationsAvailability[location] = status;

			var mainThreadContext = GameApplication.Instance.Context;

			if(mainThreadContext.IsOnExecutingThread)
			{
				RaiseAvaillabilityChange(location, status);
			}
			else
			{
				mainThreadContext.Post(x => RaiseAvaillabilityChange(location, status), null);
			}
        }
        public void OnOfferWallAvailabilityChanged(string location, atlas.AdsManager.AvailabilityStatus status)
        {
        }
        /// <summary>
        /// The gate is reopened and the HUD unlocked whether or not the reward was delivered. Only
        /// a delivered reward reaches the gift hook, on the main thread.
        /// </summary>
        public void OnIncentivizedAdReward(atlas.AdsManager.AdType adType, atlas.AdsManager.AdProvider adProvider, bool rewardDelivered, string rewardName, string location, string uuid, int campaignID, int creativeID)
        {
            SetCanShowFullscreen(true);
            InvokeAdEvent(AdEvent.HudUnlock);
            if (rewardDelivered)
            {  
				var mainThreadContext = GameApplication.Instance.Context;
				if(mainThreadContext.IsOnExecutingThread)
				{
					GiftRewardOnIncentiveAdFinished(adType, adProvider, rewardDelivered, rewardName, location, uuid, campaignID, creativeID);
				}
				else
				{
					mainThreadContext.Post(x => GiftRewardOnIncentiveAdFinished(adType, adProvider, rewardDelivered, rewardName, location, uuid, campaignID, creativeID), null);
				}
            }
        }
        public void OnAdInGameRedirectTo(atlas.AdsManager.AdType adType, string destination)
        {
            
        }
        public void OnAdHasResumedUserMusic()
        {
            InvokeAdEvent(AdEvent.MusikResumed);
        }
        public void OnMRAIDBannerWillExpand(string location)
        {
            
        }
        public void OnAdWillPauseUserMusic()
        {
            InvokeAdEvent(AdEvent.MusikPaused);
        }
        public void OnMRAIDBannerWasClosed(string location)
        {
            
        }
        public void OnAdSendTraking( uint eventId, string jsonString )
        {
        }
        #endregion

        /// <summary>
        /// Hooks from here down are empty in this class and are reached from the ad flow above. The
        /// close, request and view hooks are called on the thread of the triggering call; the gift,
        /// availability and ads-event hooks only on the main thread.
        /// </summary>
        protected virtual void OnAdClosedInternal(atlas.AdsManager.AdType adType, atlas.AdsManager.AdProvider adProvider, string location, string uuid, int campaignID, int creativeID)
        {

        }

        protected virtual void OnAdRequestInternal(atlas.AdsManager.AdType adType, string location)
        {

        }

        protected virtual void OnAdViewInternal(atlas.AdsManager.AdType adType, atlas.AdsManager.AdProvider adProvider, string location, string uuid, int campaignID, int creativeID)
        {

        }

        protected virtual void GiftRewardOnIncentiveAdFinished(atlas.AdsManager.AdType adType, atlas.AdsManager.AdProvider adProvider, bool rewardDelivered, string rewardName, string location, string uuid, int campaignID, int creativeID)
        {

        }

        protected virtual void RaiseAvaillabilityChange(string location, atlas.AdsManager.AvailabilityStatus status)
        {

        }

        protected virtual void RaiseAdsEvent(AdEvent adEvent)
        {

        }

        #endregion
    }
}
