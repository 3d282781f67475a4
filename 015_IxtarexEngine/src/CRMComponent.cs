/*
 * Keeps a per-user CRM configuration and turns game events ("pointcuts") into configured actions.
 * On the server, RefreshCrmConfig fetches the configuration from the online CRM service, or falls
 * back to a bundled JSON preconfiguration, and assigns CrmConfig. That setter reapplies per-user
 * database overrides, raises CrmDataSet, swaps the pointcut action list and marks the JSON text
 * dirty so it syncs to clients, where the CrmJsonString setter rebuilds the same Data. Game calls
 * such as LevelUp build a data dictionary and pass a trigger to World.GetCRM(); triggers queued
 * through TriggerPointCut count down in TryTriggerPendingPointcuts and are then matched. Matching
 * applies conditions, a random frequency, per-action and fatigue-group time limits and priority
 * groups before PointcutActionTriggered handlers are told.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Ixtarex.Util;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.OnlinePlatform.StandardCrm;
using Ixtarex.Templates.Ads;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Server and client copies share state only through the synced ConfigTimestamp and
    /// CrmJsonString; the provider, and with it the time limits, is set only on the server in
    /// InitAsync.
    /// </summary>
    [Component("Online Platform/Business/CRM")]
    [KeepInHeadlessMode(true)]
    public class CRMComponent : CrmBaseComponent, IPointCut
    {
        /// <summary>
        /// Actions from the current config; replaced wholesale whenever a non-null config is set.
        /// </summary>
        List<PointCutAction> pointCutActions;
        /// <summary>
        /// Triggers waiting for their Delay to count down; entries are removed once checked.
        /// </summary>
        List<PointCutTrigger> delayedPointcuts;

        /// <summary>
        /// Completion source for the refresh in flight; while it is incomplete, further
        /// RefreshCrmConfig calls await it instead of sending another request.
        /// </summary>
        TaskCompletionSource<Data> refreshTcs;

        /// <summary>
        /// Fixed seed 0 gives every component instance the same sequence of frequency draws.
        /// </summary>
        FastRandom random = new FastRandom(0);

        public CRMComponent()
        {
            // Both lists start empty so a pointcut checked before any config arrives matches
            // nothing.
            pointCutActions = new List<PointCutAction>();
            delayedPointcuts = new List<PointCutTrigger>();
            CrmConfig = null;
        }

        #region DataFlow

        DateTime configTimestamp;
        /// <summary>
        /// Stamped at the end of each refresh request that actually runs, successful or not; a
        /// change also requests synchronization in OnPropertyChanged.
        /// </summary>
        [SyncReliable(Dirty = SyncAttribute.DirtyAttributeMode.NotifySet)]
        public DateTime ConfigTimestamp
        {
            get { return configTimestamp; }
            protected set { NotifySet(ref configTimestamp, value); }
        }

        /// <summary>
        /// Synced text form of CrmConfig with manual dirtiness: the CrmConfig setter marks it dirty
        /// on change, so the sync layer carries the JSON string rather than the Data object.
        /// </summary>
        [SyncReliable(Dirty = SyncAttribute.DirtyAttributeMode.Manual)]
        protected string CrmJsonString
        {
            get 
            { 
                return CrmConfig?.JsonConfigStr; 
            }
            set
            {
                // A synced null clears the config; no events fire because CrmConfig is then null.
                if (value == null)
                {
                    CrmConfig = null;
                }
                else
                {
                    // Identical text is skipped so an echoed value does not rebuild Data, rerun
                    // database overrides or raise CrmDataSet again.
                    if (value != CrmJsonString)
                    {
                        CrmConfig = new Data(value);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the config at once when present; otherwise waits for the next CrmDataSet event
        /// or for ct to be cancelled, in which case the awaited task is cancelled and throws
        /// OperationCanceledException.
        /// </summary>
        public async Task<Data> CrmConfigAsync(CancellationToken ct)
        {
            if (CrmConfig == null)
            {
                var tcs = new TaskCompletionSource<Data>();
                
                // TrySetCanceled is used because the event may already have completed the source.
                var registration = ct.Register(() => tcs.TrySetCanceled());
                
                EventHandler<CrmDataSetArgs> eventHandler = (sender, args) =>
                {
                    tcs.TrySetResult(args.NewData);
                };

                try
                {
                    CrmDataSet += eventHandler;
                    await tcs.Task;
                    // Covers the case where the event completed the source but the token was
                    // cancelled as well.
                    ct.ThrowIfCancellationRequested();
                }
                finally
                {
                    // Done in finally so the handler and token callback never outlive the wait, on
                    // success and on cancellation alike.
                    CrmDataSet -= eventHandler;
                    registration.Dispose();
                }
            }
            return CrmConfig;
        }

        public Data CrmConfig
        {
            get { return crmConfig; }
            protected set
            {
                // Captured before NotifySet so CrmDataSetArgs can carry the previous config.
                Data old = CrmConfig;
                if (NotifySet(ref crmConfig, value))
                {
                    // Database overrides are reapplied before CrmDataSet listeners run, and the
                    // action list is replaced after them, so a listener calling IsPopupValid still
                    // sees the previous actions.
                    if (CrmConfig != null)
                    {
                        RefreshDatabases();
                        CrmDataSet?.Invoke(this, new CrmDataSetArgs(old, CrmConfig));
                        pointCutActions = CrmConfig.PointCutActions;
                    }
                    // Marked dirty even when the new value is null, so a cleared config is synced
                    // too.
                    World.GetSynchronization().SetComponentPropertyDirty(this, nameof(CrmJsonString));
                }
                // Sits outside the change check, so CrmRefreshAttempted is raised after every
                // non-null assignment, including one that repeats the current object.
                if (CrmConfig != null)
                {
                    NotifyCrmRefreshAttempted();
                }
            }
        }
        Data crmConfig;

        /// <summary>
        /// Null until InitAsync on the server fetches the provider; the time-limit methods and
        /// Launch read through it.
        /// </summary>
        CrmStandardData crmData { get { return provider?.CrmStandardData; } }
        ICrmStandardDataProvider provider;

        /// <summary>
        /// OldData is null when Init replays a config that was already present.
        /// </summary>
        public class CrmDataSetArgs
        {
            public Data OldData { get; }
            public Data NewData { get; }

            public CrmDataSetArgs(Data oldData, Data newData)
            {
                OldData = oldData;
                NewData = newData;
            }
        }

        public event EventHandler CrmExpired;

        public event EventHandler<Data> CrmRefreshAttempted;

        public event EventHandler<CrmDataSetArgs> CrmDataSet;

        public event EventHandler<PointCutTrigger> PointcutBeforeItIsChecked;

        public event EventHandler<PointcutActionTriggeredArgs> PointcutActionTriggered;

        /// <summary>
        /// One matched action plus the index of the condition that matched it. The full constructor
        /// sets Handled to true; a PointcutActionTriggered handler can clear it so
        /// VerifyPointCutAction records no time limit for that action.
        /// </summary>
        public class TriggeredAction
        {
            public bool Handled { get; set; }
            public int ConditionIndex { get; private set; }
            
            public PointCutAction Action { get; private set; }
            /// <summary>
            /// Requires Action, which the empty constructor leaves null.
            /// </summary>
            public PointCutActionConditions Condition => Action.Conditions[ConditionIndex];

            public TriggeredAction()
            { }

            public TriggeredAction(PointCutAction action, int conditionIndex)
            {
                Handled = true;
                Action = action;
                ConditionIndex = conditionIndex;
            }
        }

        /// <summary>
        /// Carries the selected actions and the pointcut that produced them to
        /// PointcutActionTriggered handlers.
        /// </summary>
        public class PointcutActionTriggeredArgs
        {
            public List<TriggeredAction> Actions { get; private set; }

            public PointCutData Pointcut { get; private set; }

            public PointcutActionTriggeredArgs()
            { }

            public PointcutActionTriggeredArgs(List<TriggeredAction> actions, PointCutData pointcut)
            {
                Actions = actions;
                Pointcut = pointcut;
            }
        }

        /// <summary>
        /// Token source of the language change currently waiting for an in-flight refresh; a newer
        /// change cancels it.
        /// </summary>
        CancellationTokenSource queuedCts;

        /// <summary>
        /// A new config and a new timestamp both need to reach other peers, so either change asks
        /// the synchronization system for a pass.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(CrmConfig):
                    World.GetSynchronization().RequestSynchronization();
                    break;
                case nameof(ConfigTimestamp):
                    World.GetSynchronization().RequestSynchronization();
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region Functions to check bases on the CRM

        /// <summary>
        /// Requires a non-null CrmConfig; a MinValue expiry is returned as is here, unlike
        /// InternalExpiryDate.
        /// </summary>
        public DateTime ExpiryDate => CrmConfig.Expiry;

        /// <summary>
        /// A missing config or a MinValue expiry counts as never expiring, so OnConstantUpdate does
        /// not treat it as expired.
        /// </summary>
        DateTime InternalExpiryDate => (CrmConfig == null || CrmConfig.Expiry == DateTime.MinValue) ? DateTime.MaxValue : CrmConfig.Expiry;

        /// <summary>
        /// False when there is no config; TryTriggerPendingPointcuts holds queued triggers while
        /// this is true.
        /// </summary>
        public bool ConfigExpired => CrmConfig != null && InternalExpiryDate < DateTime.UtcNow;

        [Remote(RemoteAttribute.Permission.Server, RemoteAttribute.Permission.Client)]
        void NotifyCrmRefreshAttempted()
        {
            CrmRefreshAttempted?.Invoke(this, CrmConfig);
        }

        public string GetDataCenter()
        {
            // Null when there is no session.
            return Session?.Federation.DatacenterName;
        }
        #endregion

        #region On CRM refresh

        /// <summary>
        /// Only the local player's component forwards configs to GlueSystem; a config that arrived
        /// before Init is replayed with OldData null so it is not missed.
        /// </summary>
        protected override void Init()
        {
            base.Init();

            if (BelongsToLocalPlayer)
            {
                CrmDataSet += CRMComponent_OnCRMDataSet;

                if (CrmConfig != null)
                {
                    CRMComponent_OnCRMDataSet(this, new CrmDataSetArgs(null, CrmConfig));
                }
            }
        }

        /// <summary>
        /// Server order is config first, then the standard data provider for FedId. A cancellation
        /// at any step is swallowed and also skips base.InitAsync.
        /// </summary>
        protected override async Task InitAsync(CancellationToken ct)
        {
            try
            {
                if (World.IsServer())
                {
                    await RefreshCrmConfig(ct);
                    ct.ThrowIfCancellationRequested();
                    provider = await ProfileManagerExtensions.GetProfileManager(World).GetUserComponentAsync<ICrmStandardDataProvider>(FedId, ct);
                    ct.ThrowIfCancellationRequested();
                }

                await base.InitAsync(ct);
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Returns an empty object when the file is missing or empty, so callers can index it
        /// without null checks.
        /// </summary>
        protected JObject LoadPreconfiguration()
        {
            // If the crm is not available in the beginning, the game will initialize the values in the local crm preconfiguration, and when it's available, it will override them.
            if (TalrolinStream.Exists("Config/crmpreconfiguration.json"))
            {
                // The whole file is read in one call and decoded as UTF-8.
                using (var stream = AssetStream.OpenRead("Config/crmpreconfiguration.json"))
                {
                    if (stream.Length > 0)
                    {
                        byte[] bytes = new byte[stream.Length];
                        stream.Read(bytes, 0, (int)stream.Length);
                        return Json.LoadObject(Encoding.UTF8.GetString(bytes));
                    }
                }
            }
            return Json.LoadObject("{}");
        }

        /// <summary>
        /// Server-only and requires a Session. Concurrent callers share one request through
        /// refreshTcs; each run ends by completing it with whatever CrmConfig holds and stamping
        /// ConfigTimestamp.
        /// </summary>
        public async Task<Data> RefreshCrmConfig(CancellationToken ct)
        {
            if (!World.IsServer())
            {
                throw new InvalidOperationException("RefreshCrmConfig should never be called on the client");
            }

            if (Session == null)
            {
                throw new InvalidOperationException("RefreshCrmConfig should never be called with a null session");
            }

            // A null or completed source means no request is running, so a new one starts;
            // otherwise this call only awaits the running one.
            if (refreshTcs == null || refreshTcs.Task.IsCompleted)
            {
                refreshTcs = new TaskCompletionSource<Data>();

                try
                {
                    var crm = await Session.GetService<CrmService>().GetCRM().GetStandardConfiguration(true, ct);

                    ct.ThrowIfCancellationRequested();

                    // The setter's sync, database and event work all run before refreshTcs
                    // completes.
                    CrmConfig = crm.GetReader();
                }
                catch (Exception e)
                {
                    // Only online request failures and cancellation fall back to the
                    // preconfiguration; any other exception reaches this caller, though finally
                    // still completes refreshTcs for the others.
                    if (!(e is IOnlineRequestException || e is OperationCanceledException))
                    {
                        throw;
                    }

                    var preconfiguration = LoadPreconfiguration();
                    // Load the preconfiguration.  Since we query the crm after the language has been loaded, the iap and language were loaded correctly, so we need to override them here.

                    if (preconfiguration["iap"] != null && !ct.IsCancellationRequested)
                    {
                        // The bundled iap section is indexed by language, so an iap object keyed
                        // by two languages becomes just the value stored under the player's
                        // profile language.
                        var profile = await Session.GetService<StorageService>().GetProfile().GetStandardProfile(ct);
                        ct.ThrowIfCancellationRequested();
                        preconfiguration["iap"] = preconfiguration["iap"][profile.Language];
                    }

                    // The fallback also goes through the CrmConfig setter, so clients receive it
                    // and CrmDataSet fires.
                    CrmConfig = new Data(preconfiguration.ToString());
                    preconfiguration = null;
                }
                finally
                {
                    // Completing here releases waiting callers even when this call rethrows; they
                    // then receive whatever config was already set.
                    refreshTcs.TrySetResult(CrmConfig);
                    ConfigTimestamp = DateTime.UtcNow;
                }
            }

            // The starter awaits the source it just completed, so every caller returns the same
            // value.
            return await refreshTcs.Task;
        }

        /// <summary>
        /// Each call ages every queued trigger by one: a trigger whose Delay is 1 is checked on the
        /// next call, one whose Delay is 15 on the fifteenth. Nothing ages off the server or while
        /// the config is expired.
        /// </summary>
        protected void TryTriggerPendingPointcuts()
        {
            if (World.IsServer() && !ConfigExpired && delayedPointcuts.Count > 0)
            {
                for (int i = 0; i < delayedPointcuts.Count; i++)
                {
                    var pointcutTrigger = delayedPointcuts[i];
                    if (--pointcutTrigger.Delay <= 0)
                    {
                        CheckPointcut(delayedPointcuts[i]);
                        // Removing at i and stepping back keeps the following element from being
                        // skipped.
                        delayedPointcuts.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Listeners hear of expiry first; the refresh then runs in the background with the
        /// component's token, joining any request already in flight.
        /// </summary>
        void OnCrmExpired()
        {
            CrmExpired?.Invoke(this, new EventArgs());
            MoreAsync.FireAndForgetTask(RefreshCrmConfig(CancellationToken));
        }

        /// <summary>
        /// Refetches the config after a server-side language change. If a refresh is running it
        /// waits for that one first, because RefreshCrmConfig would otherwise just join the running
        /// request.
        /// </summary>
        async Task Localization_LanguageChanged(Culture to)
        {
            try
            {
                var ct = CancellationToken;

                if (refreshTcs?.Task.IsCompleted == false) // Task may not be active because it can be a result of a lazy stale task fastforward
                {
                    using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct))
                    {
                        try
                        {
                            // Only the newest waiter is kept: rapid changes A then B cancel A's
                            // wait, A's handler swallows the cancellation without refreshing, and
                            // B refreshes once.
                            if (queuedCts != null)
                            {
                                MoreAsync.CancelAndDispose(ref queuedCts);
                            }

                            queuedCts = cts;

                            await refreshTcs.Task.WithCancellation(true, cts.Token);

                            cts.Token.ThrowIfCancellationRequested();
                        }
                        finally
                        {
                            // Cleared only if a newer change has not already replaced it.
                            if (queuedCts == cts)
                            {
                                queuedCts = null;
                            }
                        }
                    }
                }

                // After the wait the shared source is complete, so this normally starts a new
                // request instead of joining one.
                await RefreshCrmConfig(ct);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// On resume, sends a launch pointcut marked resumed and not first.
        /// </summary>
        void World_EnterForeground()
        {
            Launch(false, true);
        }

        /// <summary>
        /// On the server, once expired, OnCrmExpired runs on every constant update;
        /// RefreshCrmConfig collapses those calls while a request is in flight.
        /// </summary>
        public override void OnConstantUpdate()
        {
            base.OnConstantUpdate();
            if (World.IsServer())
            {
                DateTime expiry = InternalExpiryDate;
                if (Session != null && DateTime.UtcNow >= expiry)
                {
                    OnCrmExpired();
                }
            }
        }
        #endregion

        #region Client Methods

        /// <summary>
        /// Tells GlueSystem which ad features the config needs, along with its raw JSON: banners
        /// for show_ad_banner actions, a video source for show_ad or show_ad_button.
        /// </summary>
        void CRMComponent_OnCRMDataSet(object sender, CrmDataSetArgs e)
        {
            bool requireAd     = e.NewData.PointCutActions.Any(x => x.Type == "show_ad_banner");
            bool requireAdVideoSource = e.NewData.PointCutActions.Any(x => x.Type == "show_ad" || x.Type == "show_ad_button");
            
            World.GetApplicationSystem<GlueSystem>().SetCRMConfig_internal(CrmJsonString, requireAdVideoSource, requireAd);
        }

        #endregion

        #region Component Lifecycle

        /// <summary>
        /// Hooks resume on every peer, language changes on the server, and a one-time launch on
        /// clients.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();

            World.AppResumed += World_EnterForeground;

            if (World.IsServer())
            {
                World.GetLocalization().LanguageChangedAsync += Localization_LanguageChanged;
            }

            if (World.GetSynchronization().IsClient)
            {
                var tempCacheComponent = World.GetGlobalComponent<TemporaryCacheComponent>();
                // The flag lives in TemporaryCacheComponent, not in this component, so a recreated
                // CRM component does not send launch again while the cache keeps the flag.
                if (!tempCacheComponent.GetData<bool>("crm.launched"))
                {
                    tempCacheComponent.SetData("crm.launched", true);
                    Launch();
                }
            }

            // Registers with the world CRM object, if there is one; OnDestroy unregisters.
            World.GetCRM()?.OnCRMCreated(this);

            StartDatabase();
        }

        /// <summary>
        /// Undoes the subscriptions made in OnCreate and Init; removing the CrmDataSet handler has
        /// no effect when Init never added it.
        /// </summary>
        protected override void OnDestroy()
        {
            World.GetCRM()?.OnCRMUnloaded(this);

            World.AppResumed -= World_EnterForeground;

            CrmDataSet -= CRMComponent_OnCRMDataSet;

            if (World.IsServer())
            {
                World.GetLocalization().LanguageChangedAsync -= Localization_LanguageChanged;
            }

            StopDatabase();
            base.OnDestroy();
        }

        /// <summary>
        /// Databases loaded later get overrides from PerUserDatabase_DatabaseLoaded; ones already
        /// loaded are covered by RefreshDatabases when the config changes.
        /// </summary>
        void StartDatabase()
        {
            PerUserDatabase.DatabaseLoaded += PerUserDatabase_DatabaseLoaded;
        }

        void StopDatabase()
        {
            PerUserDatabase.DatabaseLoaded -= PerUserDatabase_DatabaseLoaded;
        }

        /// <summary>
        /// Reassigns the override changer of each database loaded for this FedId from the current
        /// game parameters; a null config yields an empty override object.
        /// </summary>
        void RefreshDatabases()
        {
            foreach (var kv in PerUserDatabase.GetDatabases(FedId))
            {
                kv.Value.Changer = GetChanger(CrmConfig?.RawGameParameters, kv.Key);
            }
        }

        private void PerUserDatabase_DatabaseLoaded(PerUserDatabase.DatabaseLoadedArgs obj)
        {
            obj.Database.Changer = GetChanger(CrmConfig?.RawGameParameters, obj.Database.File);
        }

        public override void OnStart()
        {
            base.OnStart();

            // Server only: a failed purchase with an Unknown result triggers a config refresh;
            // OnStop removes the handler.
            if (World.IsServer())
            {
                var iapStoreComponent = GetComponent<IapStoreComponent>();
                if (iapStoreComponent != null)
                {
                    iapStoreComponent.PurchaseFailed += Iap_PurchaseFailed;
                }
            }
        }

        public override void OnStop()
        {
            base.OnStop();

            if (World.IsServer())
            {
                var iapStoreComponent = GetComponent<IapStoreComponent>();
                if (iapStoreComponent != null)
                {
                    iapStoreComponent.PurchaseFailed -= Iap_PurchaseFailed;
                }
            }
        }

        private void Iap_PurchaseFailed(object sender, IapStoreComponent.PurchaseFailedArgs e)
        {
            if (e.Result == IapStoreComponent.PurchaseResult.Unknown)
            {
                // The refresh uses World.LevelCancellationToken rather than this component's own
                // token.
                MoreAsync.FireAndForgetTask(RefreshCrmConfig(World.LevelCancellationToken));
            }
        }

        #endregion

        #region Pointcut Methods

        /// <summary>
        /// Subclasses can return false to evaluate pointcuts without raising actions or recording
        /// time limits.
        /// </summary>
        protected virtual bool AllowPointcuts => true;

        /// <summary>
        /// Dropped before initialization, without a valid FedId, or when World.GetCRM() is null;
        /// otherwise routed there with this user's FedId.
        /// </summary>
        public void Pointcut(string pointcut, Dictionary<string, object> data, uint delay = 1)
        {
            if (!IsInitialized)
                return;

            if (!FedId.IsValid)
                return;

            World.GetCRM()?.Pointcut(new PointCutTrigger(pointcut, data, delay), FedId);
        }

        public void TriggerPointCut(PointCutTrigger pointCutTrigger)
        {
            // Only queues; matching happens once TryTriggerPendingPointcuts counts the Delay down.
            delayedPointcuts.Add(pointCutTrigger);
        }

        /// <summary>
        /// Reads only the current action list, so a popup missing from a new config stops being
        /// valid at once.
        /// </summary>
        public bool IsPopupValid(string popupId)
        {
            if (pointCutActions.Find((X) => X.Type == "popup" && X.PopupId == popupId) == null)
                return (false);
            return (true);
        }

        /// <summary>
        /// Keeps every action whose condition matches, passes its frequency draw and is within its
        /// time limits. Per priority group only the lowest Priority survives (the earliest on a
        /// tie); Priority -1 actions skip grouping and are all kept, e.g. group g with priorities 2
        /// and 0 plus one -1 action yields the priority 0 action and the -1 action.
        /// </summary>
        void VerifyPointCutAction(PointCutData pointCut)
        {
            if(pointCut.Value == null) { return; }
            
            var triggeredActions = new List<TriggeredAction>();
            
            foreach (var action in pointCutActions)
            {
                TriggeredAction pointCutAction;
                if (PointCutTriggered(action, pointCut, out pointCutAction))
                {
                    if (TimeLimitsSatisfied(action))
                    {
                        triggeredActions.Add(pointCutAction);
                    }
                }
            }

            var nonPriority = triggeredActions.Where(x => x.Action.Priority == -1);
            var toDo = triggeredActions.Where(x => x.Action.Priority != -1)
                                       .GroupBy(x => x.Action.PriorityGroup)
                                       .SelectMany(group => group.OrderBy(item => item.Action.Priority).Take(1))
                                       .Concat(nonPriority)
                                       .ToList();

            // Limits are recorded after handlers run, and only for actions still marked Handled.
            if (toDo.Count > 0 && AllowPointcuts)
            {
                RaisePointcutActionTriggered(new PointcutActionTriggeredArgs(toDo, pointCut));

                foreach (var pointcutAction in toDo)
                {
                    if (pointcutAction.Handled)
                    {
                        AddTimeLimit(pointcutAction.Action);
                    }
                }
            }

        }

        void RaisePointcutActionTriggered(PointcutActionTriggeredArgs args)
        {
            PointcutActionTriggered?.Invoke(this, args);
        }

        internal void RaisePointcutBeforeItIsChecked(PointCutTrigger args)
        {
            PointcutBeforeItIsChecked?.Invoke(this, args);
        }

        /// <summary>
        /// Every sub-condition must pass; an empty list passes.
        /// </summary>
        bool AllConditionsMet(PointCutActionConditions condition, JObject locationValue)
        {
            foreach (var conditionValue in condition.Conditions)
            {
                if (!conditionValue.Evaluate(locationValue))
                {
                    return (false);
                }
            }
            return (true);
        }

        /// <summary>
        /// Takes the first condition named after the pointcut's location whose sub-conditions all
        /// pass, or that has none, and records its index. A match then fires only if the random
        /// draw is at most Frequency.
        /// </summary>
        bool PointCutTriggered(PointCutAction pointCutAction, PointCutData pointcut, out TriggeredAction triggeredAction)
        {
            bool pointcutResult = false;
            triggeredAction = null;

            if (pointCutAction.Conditions.Count > 0)
            {
                for (int i = 0; i < pointCutAction.Conditions.Count; i++)
                {
                    var condition = pointCutAction.Conditions[i];

                    if (condition.Name != pointcut.Location)
                    {
                        continue;
                    }

                    if (condition.Conditions.Count > 0)
                    {
                        if (AllConditionsMet(condition, pointcut.Value))
                        {
                            pointcutResult = true;
                        }
                    }
                    else
                    {
                        pointcutResult = true;
                    }
                    if (pointcutResult)
                    {
                        triggeredAction = new TriggeredAction(pointCutAction, i);
                        break;
                    }
                }
            }

            if (pointcutResult)
            {

                if (pointCutAction.Frequency == 0) // OK to use float comparison since we're comparing with a known value, and the backend is able to set this value.  An error would not be possible
                {
                    // A zero frequency never fires, whatever the draw.
                    return (false);
                }
                return random.NextDouble() <= pointCutAction.Frequency;
            }
            return (false);
        }

        /// <summary>
        /// Stored timestamps are expiry times, so after purging each remaining one is a firing
        /// still inside its window; the check fails once live firings reach any limit's Max, e.g.
        /// Max 3 with three live stamps blocks a fourth. Requires crmData, which only the server
        /// sets.
        /// </summary>
        bool TimeLimitsSatisfied(string limitId, IEnumerable<PointCutLimit> limits)
        {
            DeleteExpiredLimits();
            if (!limits.Any()
                || !crmData.CRMLimits.ContainsKey(limitId)
                || crmData.CRMLimits[limitId].TimeStamps.Count == 0)
            {
                return true;
            }

            List<DateTime> timeLimits = crmData.CRMLimits[limitId].TimeStamps;

            foreach (var pointCutLimit in limits)
            {
                if (timeLimits.Count >= pointCutLimit.Max)
                {
                    return false;
                }
            }
            return true;
        }

        bool TimeLimitsSatisfied(PointCutAction pointCutAction)
        {
            if (!TimeLimitsSatisfied(pointCutAction.Id, pointCutAction.Limits))
            {
                return false;
            }
            IEnumerable<PointCutLimit> fatigueMaxLimits;
            // The fatigue group is checked only when named and defined in FatigueGroups; otherwise
            // the action's own limits decide.
            return string.IsNullOrEmpty(pointCutAction.FatigueGroup) || !CrmConfig.FatigueGroups.TryGetValue(pointCutAction.FatigueGroup, out fatigueMaxLimits) || TimeLimitsSatisfied(pointCutAction.FatigueGroup, fatigueMaxLimits);
        }

        /// <summary>
        /// Purges every limit id, not just the one being checked.
        /// </summary>
        void DeleteExpiredLimits()
        {
            foreach (var crmLimit in crmData.CRMLimits.Values)
            {
                crmLimit.TimeStamps.RemoveAll(x => x <= DateTime.UtcNow);
            }
        }

        /// <summary>
        /// One firing adds one timestamp that expires after the longest interval in the set;
        /// intervals of 60 and 3600 seconds give a stamp live for an hour, counting against every
        /// Max in the set until then. A missing CRMLimit entry is created first.
        /// </summary>
        void AddTimeLimit(string limitId, IEnumerable<PointCutLimit> limits)
        {
            if (limits == null || !limits.Any())
            {
                return;
            }

            CRMLimit crmLimit = null;

            if (!crmData.CRMLimits.TryGetValue(limitId, out crmLimit))
            {
                crmData.CRMLimits[limitId] = crmLimit = new CRMLimit();
            }

            TimeSpan max = new TimeSpan();

            foreach (var pointCutLimit in limits)
            {
                max = TimeSpan.FromSeconds(Math.Max(max.TotalSeconds, pointCutLimit.Interval.TotalSeconds));
            }

            crmLimit.TimeStamps.Add(DateTime.UtcNow + max);
        }

        /// <summary>
        /// Records against the action's own id and, for a defined fatigue group, against the group,
        /// mirroring TimeLimitsSatisfied.
        /// </summary>
        void AddTimeLimit(PointCutAction pointCutAction)
        {
            AddTimeLimit(pointCutAction.Id, pointCutAction.Limits);

            IEnumerable<PointCutLimit> fatigueMaxLimits;

            if (!string.IsNullOrEmpty(pointCutAction.FatigueGroup) && CrmConfig.FatigueGroups.TryGetValue(pointCutAction.FatigueGroup, out fatigueMaxLimits))
            {
                AddTimeLimit(pointCutAction.FatigueGroup, fatigueMaxLimits);
            }
        }

        void CheckPointcut(PointCutTrigger pointcutTrigger)
        {
            VerifyPointCutAction(pointcutTrigger.PointCut);
        }
        #endregion

        #region Database Changer
        /// <summary>
        /// Looks up the table by file name without extension, so a path ending in items.db uses the
        /// items key of _OverrideTables; a missing key yields null, while no parameters or no
        /// tables yield an empty object.
        /// </summary>
        static JObject GetChangerJson(JObject gameParams, string dbPath)
        {
            if (gameParams != null)
            {
                JToken overrideTables = gameParams["_OverrideTables"];
                if (overrideTables != null && overrideTables.HasValues)
                {
                    string dbName = System.IO.Path.GetFileNameWithoutExtension(dbPath);
                    return (overrideTables[dbName] as JObject);
                }
            }

            return new JObject();
        }

        public static CRMDatabaseChanger GetChanger(JObject gameParams, string dbPath)
        {
            return new CRMDatabaseChanger(GetChangerJson(gameParams, dbPath));
        }

        public Database GetDatabase(string dbPath)
        {
            return PerUserDatabase.GetDatabase(dbPath, FedId, false);
        }
        #endregion

        #region Pointcuts Functions

        // Remote to avoid double launch when loading from backup game data
        [Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server)]
        protected void Launch()
        {
            // Does nothing without crmData; otherwise reports the stored first-launch flag and
            // clears it, so only the first launch on record is sent with first_time true.
            if (crmData != null)
            {
                Launch(crmData.FirstLaunch);
                crmData.FirstLaunch = false;
            }
        }

        void Launch(bool firstLaunch, bool resumed = false)
        {
            var data = new Dictionary<string, object> {
                { "first_time", firstLaunch },
                { "resumed", resumed }
            };

            // Passes a delay of 15 instead of the default 1.
            Pointcut("launch", data, 15);
        }

        public void LevelUp(int level)
        {
            var data = new Dictionary<string, object> {
                { "level", level }
            };

            Pointcut("level_up", data);
        }

        public void ItemUsed(string item)
        {
            // The verb becomes the pointcut location and the item name travels in the data.
            ResourceInventoryPointCut(item, "use");
        }

        public void ItemAcquired(string item)
        {
            ResourceInventoryPointCut(item, "acquire");
        }

        public void ItemNotEnough(string item)
        {
            ResourceInventoryPointCut(item, "not_enough_resources");
        }

        public void ItemEmpty(string item)
        {
            ResourceInventoryPointCut(item, "resource_empty");
        }

        void ResourceInventoryPointCut(string item, string pointCutName)
        {
            var data = new Dictionary<string, object> {
                { "item", item }
            };

            Pointcut(pointCutName, data);
        }

        public void Pause()
        {
            // Sends a null data dictionary.
            Pointcut("pause", null);
        }

        public void ItemUnlocked(string item)
        {
            var data = new Dictionary<string, object> {
                { "item", item }
            };

            // Same location and item key as ItemAcquired, so configured actions cannot tell the
            // two apart.
            Pointcut("acquire", data);
        }

        public void MissionFinish(bool success, string missionid)
        {
            var data = new Dictionary<string, object> {
                { "success", success },
                { "mission", missionid }
            };

            Pointcut("finish_mission", data);
        }

        public void MissionStart(string missionid)
        {
            var data = new Dictionary<string, object> {
                { "mission", missionid }
            };

            Pointcut("start_mission", data);
        }

        public void MissionAborted(string missionid)
        {
            var data = new Dictionary<string, object> {
                { "mission", missionid }
            };

            Pointcut("abort_mission", data);
        }

        public void MissionUnlocked(string missionid)
        {
            var data = new Dictionary<string, object> {
                { "mission", missionid }
            };

            Pointcut("unlock_mission", data);
        }

        public void NotEnoughResource(string resource, string item)
        {
            var data = new Dictionary<string, object> {
                { "item", item },
                { "resource", resource }
            };

            // Shares not_enough_resources with ItemNotEnough but adds a resource key.
            Pointcut("not_enough_resources", data);
        }

        public void UnlockAchievement(string id, bool firstTime)
        {
            var data = new Dictionary<string, object> {
                { "trophy", id },
                { "first_time", firstTime }
            };

            Pointcut("unlock_achievement", data);
        }

        public void ResourceEmpty(string resourceType)
        {
            var data = new Dictionary<string, object> {
                { "resource_type", resourceType }
            };

            Pointcut("resource_empty", data);
        }

        public void IapPurchase(string item, int quantity)
        {
            var data = new Dictionary<string, object> {
                { "group", item },
                { "store", "online" },
                { "quantity", quantity }
            };

            // Both purchase calls share one location and differ by store; online carries the item
            // under group, offline under item.
            Pointcut("purchase", data);
        }

        public void OfflinePurchase(string item, int quantity)
        {
            var data = new Dictionary<string, object> {
                { "item", item },
                { "store", "offline" },
                { "quantity", quantity }
            };

            Pointcut("purchase", data);
        }

        public void EnterSection(string section)
        {
            var data = new Dictionary<string, object> {
                { "section", section }
            };

            // Enter and exit share the section key; only the location differs.
            Pointcut("enter_section", data);
        }

        public void ExitSection(string section)
        {
            var data = new Dictionary<string, object> {
                { "section", section }
            };

            Pointcut("exit_section", data);
        }

        #endregion
    }
}
