/*
 * Keeps one player's CRM configuration and turns game events into pointcuts. It fetches the
 * configuration from the session's CRM service, and uses a bundled preconfiguration JSON when the
 * request fails or is cancelled. Assigning CrmConfig is the central step: it re-applies database
 * changers, raises CrmDataSet, replaces the action list and pushes the JSON onward. Queued
 * triggers count down in TryTriggerPendingPointcuts, then are matched against actions, rolled
 * against frequency, filtered by per-action and fatigue-group limits kept in the user's stored CRM
 * data, and reduced to one winner per priority group. Refreshes share one TaskCompletionSource, so
 * overlapping requests collapse into one.
 */
using EngineOnline.OnlinePlatform;
using Ixtarex.Engine;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Aspects;

namespace EngineOnline.Engine
{
    // Let it running even in headless mode.
    [Component("Online Platform/Business/CRM", false), KeepInHeadlessMode(true)]
    public class CRMComponent : CrmBaseComponent, IPointCut, IFastAccess
    {
        /// <summary>
        /// Source of the frequency roll in PointCutTriggered, constructed with seed 0.
        /// </summary>
        private FastRandom random = new FastRandom(0);
        
        /// <summary>
        /// Resolved in InitAsync only after the first config refresh; until then crmData is null,
        /// and the limit methods and Launch read through it.
        /// </summary>
        private ICrmStandardDataProvider provider = null;
        /// <summary>
        /// Starts empty so IsPopupValid and VerifyPointCutAction match nothing before the first
        /// config; replaced by CrmConfig.PointCutActions each time a new non-null config is set.
        /// </summary>
        private List<PointCutAction> pointCutActions;
        /// <summary>
        /// Triggers waiting for their Delay counter to reach zero before they are checked.
        /// </summary>
        private List<PointCutTrigger> delayedPointcuts;
        
        /// <summary>
        /// Linked source of the one UpdateLanguage call now waiting on an in-flight refresh; a
        /// newer call cancels and disposes it, so only the latest language change goes on to
        /// refresh.
        /// </summary>
        private CancellationTokenSource queuedCts = null;
        /// <summary>
        /// Shared result of the refresh in progress; callers that arrive while it is incomplete
        /// await this task instead of issuing another request.
        /// </summary>
        private TaskCompletionSource<EngineOnline.OnlinePlatform.StandardCrm.Data> refreshTcs;

        /// <summary>
        /// Payload of CrmDataSet; OldData is null when Init replays an already loaded config.
        /// </summary>
        public class CrmDataSetArgs
        {
            public EngineOnline.OnlinePlatform.StandardCrm.Data OldData { get; }
            public EngineOnline.OnlinePlatform.StandardCrm.Data NewData { get; }

            public CrmDataSetArgs(EngineOnline.OnlinePlatform.StandardCrm.Data oldData, EngineOnline.OnlinePlatform.StandardCrm.Data newData)
            {
                OldData = oldData;
                NewData = newData;
            }
        }

        /// <summary>
        /// UTC time the last refresh finished, whether it used the server config or the fallback;
        /// set through NotifySet so a change notification is raised.
        /// </summary>
        public DateTime ConfigTimestamp { get => configTimestamp; protected set => NotifySet(ref configTimestamp, value); }
        private DateTime configTimestamp;

        /// <summary>
        /// Raw JSON view of the config. Setting null clears the config; setting a different string
        /// parses a new Data and goes through the CrmConfig setter; setting the current string does
        /// nothing, so there is no reparse and no event.
        /// </summary>
        protected string CrmJsonString
        {
            get
            {
                return CrmConfig?.JsonConfigStr;
            }

            set
            {
                if (value == null)
                {
                    CrmConfig = null;
                }
                else if (value != CrmJsonString)
                {
                    CrmConfig = new EngineOnline.OnlinePlatform.StandardCrm.Data(value);
                }
            }
        }

        /// <summary>
        /// Returns the current config at once when one is set; otherwise it waits for the next
        /// CrmDataSet event. Cancellation completes the source as cancelled, so the await throws
        /// OperationCanceledException, and the handler is removed in finally either way.
        /// </summary>
        public async Task<EngineOnline.OnlinePlatform.StandardCrm.Data> CrmConfigAsync(CancellationToken ct)
        {
            if (CrmConfig == null)
            {
                var tcs = new TaskCompletionSource<EngineOnline.OnlinePlatform.StandardCrm.Data>();

                // The registration is disposed on exit, so cancelling later cannot reach a source
                // that has already completed.
                using(ct.Register(() => tcs.TrySetCanceled()))
                {
                    var func = new EventHandler<CrmDataSetArgs>((sender, args) => tcs.TrySetResult(args.NewData));
                    CrmDataSet += func;
                    try
                    {
                        await tcs.Task;
                        ct.ThrowIfCancellationRequested();
                    }
                    finally
                    {
                        CrmDataSet -= func;
                    }
                }
            }

            // Reads the field after the wait, not args.NewData, so a later assignment made before
            // this line runs is what is returned.
            return CrmConfig;
        }

        private EngineOnline.OnlinePlatform.StandardCrm.Data crmConfig;

        /// <summary>
        /// Assigning a changed non-null value refreshes database changers, raises CrmDataSet and
        /// only then swaps pointCutActions, so CrmDataSet handlers still see the previous action
        /// list. Assigning null raises nothing and leaves the old action list in place.
        /// </summary>
        public StandardCrm.Data CrmConfig
        {
            get
            {
                return crmConfig;
            }

            protected set
            {
                // Captured before NotifySet overwrites the field, so CrmDataSetArgs can carry both
                // the old and the new value.
                var oldValue = CrmConfig;
                if (NotifySet(ref crmConfig, value, "CrmConfig"))
                {
                    if (CrmConfig != null)
                    {
                        RefreshDatabases();
                        CrmDataSet?.Invoke(this, new CrmDataSetArgs(oldValue, CrmConfig));
                        pointCutActions = CrmConfig.PointCutActions;
                    }
                }

                // Sits outside the change check, so every non-null assignment, including the same
                // instance again, raises CrmRefreshAttempted and pushes the JSON.
                if (CrmConfig != null)
                {
                    NotifyCrmRefreshAttempted();
                    atlas.CRM.PushCrmConfig(crmConfig.JsonConfigStr);
                }
            }
        }

        /// <summary>
        /// Per-user stored CRM data (limit timestamps, first-launch flag) taken from the provider;
        /// null while the provider is unset.
        /// </summary>
        private CrmStandardData crmData
        {
            get => provider?.CrmStandardData;
        }

        public event EventHandler CrmExpired;
        public event EventHandler<StandardCrm.Data> CrmRefreshAttempted;
        public event EventHandler<CrmDataSetArgs> CrmDataSet;
        public event EventHandler<PointCutTrigger> PointcutBeforeItIsChecked;
        public event EventHandler<PointcutActionTriggeredArgs> PointcutActionTriggered;

        /// <summary>
        /// Reads Expiry directly, so it needs a non-null config, unlike InternalExpiryDate.
        /// </summary>
        public DateTime ExpiryDate => CrmConfig.Expiry;

        /// <summary>
        /// An unset expiry (MinValue) or no config maps to MaxValue, so in those cases the config
        /// never counts as expired.
        /// </summary>
        private DateTime InternalExpiryDate
        {
            get
            {
                if (CrmConfig != null && (CrmConfig.Expiry != DateTime.MinValue))
                {
                    return CrmConfig.Expiry;
                }
                return DateTime.MaxValue;
            }
        }

        /// <summary>
        /// False while there is no config. For example, with Expiry at 10:00 and UtcNow at 10:01
        /// this is true.
        /// </summary>
        public bool ConfigExpired => (CrmConfig != null && InternalExpiryDate < DateTime.UtcNow);

        private void NotifyCrmRefreshAttempted()
        {
            CrmRefreshAttempted?.Invoke(this, CrmConfig);
        }

        /// <summary>
        /// Null when there is no session.
        /// </summary>
        public string GetDataCenter()
        {
            return Session?.Federation.DatacenterName;
        }

        /// <summary>
        /// Only the local player's component feeds GlueSystem. If a config was loaded before Init,
        /// it is replayed once with null old data so GlueSystem still receives it.
        /// </summary>
        protected override void Init()
        {
            base.Init();

            if (base.BelongsToLocalPlayer)
            {
                CrmDataSet += CRMComponent_OnCRMDataSet;

                if (CrmConfig != null)
                {
                    CRMComponent_OnCRMDataSet(this, new CrmDataSetArgs(null, CrmConfig));
                }
            }
        }

        /// <summary>
        /// Order matters: the config is fetched first, then the provider that crmData reads, then
        /// base init, and the launch pointcut fires last because Launch needs crmData. Cancellation
        /// at any step silently skips the remaining steps; other exceptions, such as the one
        /// RefreshCrmConfig throws for a null session, propagate.
        /// </summary>
        protected override async Task InitAsync(CancellationToken ct)
        {
            try
            {
                await RefreshCrmConfig(ct);
                ct.ThrowIfCancellationRequested();

                provider = await World.GetProfileManager().GetUserComponentAsync<ICrmStandardDataProvider>(FedId, ct);
                ct.ThrowIfCancellationRequested();

                await base.InitAsync(ct);

                // The "crm.launched" flag in the temporary cache stops a second launch pointcut
                // while the flag remains, even if the component is created again; returning to the
                // foreground uses World_EnterForeground instead.
                var tmpCache = World.GetGlobalComponent<TemporaryCacheComponent>();
                if (!tmpCache.GetData("crm.launched", false))
                {
                    tmpCache.SetData("crm.launched", true);
                    Launch();
                }
            }
            catch (OperationCanceledException)
            {
                // ignore it...
            }
        }

        /// <summary>
        /// Reads the bundled JSON in one Read call, with the length cast to int. A missing or
        /// zero-length file gives an empty object.
        /// </summary>
        protected Newtonsoft.Json.Linq.JObject LoadPreconfiguration()
        {
            if (TalrolinStream.Exists(CRM_PRECONFIGURATION_FILE))
            {
                using (AssetStream assetFilestream = AssetStream.OpenRead(CRM_PRECONFIGURATION_FILE))
                {
                    if (assetFilestream.Length > 0)
                    {
                        byte[] result = new byte[assetFilestream.Length];
                        assetFilestream.Read(result, 0, (int)assetFilestream.Length);

                        var json = Encoding.UTF8.GetString(result);
                        return Json.LoadObject(json);
                    }
                }
            }
            return Json.LoadObject("{}");
        }

        /// <summary>
        /// Throws without a session. A new request starts only when there is no source or the
        /// previous one has completed; otherwise the caller awaits the in-flight one. An online
        /// request error or cancellation falls back to the preconfiguration. In finally the source
        /// receives whatever CrmConfig holds, which may still be the old config, so waiters get a
        /// value even when the initiating call throws.
        /// </summary>
        public async Task<EngineOnline.OnlinePlatform.StandardCrm.Data> RefreshCrmConfig(CancellationToken ct)
        {
            if (Session == null)
                throw new InvalidOperationException("RefreshCrmConfig should never be called with a null session");

            // Initialize a task completion if it was not already set
            if (refreshTcs == null || refreshTcs.Task.IsCompleted)
            {
                refreshTcs = new TaskCompletionSource<EngineOnline.OnlinePlatform.StandardCrm.Data>();

                try
                {
                    try
                    {
                        var crmService = Session.GetService<CrmService>();
                        var crm = crmService.GetCRM();
                        var standardCrm = await crm.GetStandardConfiguration(true, ct);
                        ct.ThrowIfCancellationRequested();
                        CrmConfig = standardCrm.GetReader();
                    }
                    catch (Exception ex) when (ex is IOnlineRequestException || ex is OperationCanceledException)
                    {
                        var preconfiguration = LoadPreconfiguration();
                        // When the fallback comes from cancellation the token is already
                        // cancelled, so the profile lookup is skipped and the whole "iap" object
                        // is kept.
                        if (preconfiguration["iap"] != null && !ct.IsCancellationRequested)
                        {
                            var storageService = Session.GetService<StorageService>();
                            var profile = await storageService.GetProfile().GetStandardProfile(ct);
                            ct.ThrowIfCancellationRequested();

                            // Narrows a per-language map to the profile's language; for example
                            // {"iap":{"en":{...},"fr":{...}}} with Language "fr" becomes
                            // {"iap":{...the fr object...}}.
                            preconfiguration["iap"] = preconfiguration["iap"][profile.Language];
                        }
                        // The fallback still goes through the CrmConfig setter, so the same events
                        // fire as for a server config.
                        CrmConfig = new StandardCrm.Data(preconfiguration.ToString());
                    }
                }
                finally
                {
                    refreshTcs.TrySetResult(CrmConfig);
                    ConfigTimestamp = DateTime.UtcNow;
                }
            }

            // The initiating call awaits the same task, which is already complete at this point.
            return await refreshTcs.Task;
        }

        /// <summary>
        /// Does nothing while the config is expired, so queued triggers keep waiting. Each pass
        /// decrements the triggers it visits; a trigger whose Delay reaches zero is checked and
        /// removed from the queue. Pointcut queues launch with 15 and most other events with 1, so
        /// launch waits through more passes.
        /// </summary>
        protected void TryTriggerPendingPointcuts()
        {
            if (!ConfigExpired && delayedPointcuts.Count > 0)
            {
                for (int i = 0; i < delayedPointcuts.Count; ++i)
                {
                    PointCutTrigger pointCutTrigger = delayedPointcuts[i];
                    if (--pointCutTrigger.Delay == 0)
                    {
                        CheckPointcut(delayedPointcuts[i]);
                        delayedPointcuts.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Raises CrmExpired, then starts a refresh without awaiting it; repeated calls while that
        /// refresh runs join the same shared source.
        /// </summary>
        private void OnCrmExpired()
        {
            CrmExpired?.Invoke(this, new EventArgs());

            MoreAsync.FireAndForgetTask(RefreshCrmConfig(this.CancellationToken));
        }

        /// <summary>
        /// Hooks resume, language changes and database loads, and registers with the world CRM;
        /// OnDestroy undoes each of these.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();
            World.AppResumed += World_EnterForeground;
            World.GetLocalization().LanguageChanged += Localization_LanguageChanged;

            if (World.GetCRM() != null)
            {
                World.GetCRM()?.OnCRMCreated(this);
            }

            StartDatabase();
        }

        /// <summary>
        /// Derives the two ad flags from action types. For example, actions of types "popup" and
        /// "show_ad_button" give full screen true and banner false. The raw JSON string is passed
        /// along with the flags.
        /// </summary>
        private void CRMComponent_OnCRMDataSet(object sender, CrmDataSetArgs e)
        {
            bool showAdBanner = e.NewData.PointCutActions.Any(x => x.Type == "show_ad_banner");
            bool showAdFullScreen = e.NewData.PointCutActions.Any(x => x.Type == "show_ad" || x.Type == "show_ad_button");
            World.GetApplicationSystem<GlueSystem>().SetCRMConfig_internal(CrmJsonString, showAdFullScreen, showAdBanner);
        }

        protected override void OnDestroy()
        {
            if (World.GetCRM() != null)
            {
                World.GetCRM()?.OnCRMUnloaded(this);
            }

            World.AppResumed -= World_EnterForeground;
            CrmDataSet -= CRMComponent_OnCRMDataSet;
            // Checked for null before unsubscribing.
            LocalizationComponent localization = World.GetLocalization();
            if (localization != null)
            {
                localization.LanguageChanged -= Localization_LanguageChanged;
            }

            StopDatabase();
            base.OnDestroy();
        }

        /// <summary>
        /// Runs the profile update and refresh without awaiting them, so the event handler returns
        /// at once.
        /// </summary>
        private void Localization_LanguageChanged(Culture? from, Culture to)
        {
            MoreAsync.FireAndForgetTask(UpdateLanguage(to.CultureCode));
        }

        /// <summary>
        /// Saves the language to the profile before refreshing, so the fallback's "iap" lookup
        /// reads the new language. Cancellation is rethrown; every other exception is swallowed.
        /// </summary>
        private async Task UpdateLanguage(string lang)
        {
            try
            {
                var ct = this.CancellationToken;
                var storageService = Session.GetService<StorageService>();
                var profile = await storageService.GetProfile().GetStandardProfile(ct);
                profile.Language = lang;
                await profile.Save(ct);
                // Calling RefreshCrmConfig while a request is in flight would only join that
                // request, made before the language changed, so this first waits for it to finish
                // and then starts a fresh one.
                if (refreshTcs?.Task.IsCompleted == false)
                {
                    // Manage our current cancellation requests
                    using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct))
                    {
                        try
                        {
                            if (queuedCts != null)
                            {
                                // Cancels the previous waiter; its await throws
                                // OperationCanceledException and it never issues its own refresh.
                                MoreAsync.CancelAndDispose(ref queuedCts);
                            }
                            queuedCts = cts;

                            // Wait for current request to finish
                            await refreshTcs.Task.WithCancellation(true, cts.Token);
                            cts.Token.ThrowIfCancellationRequested();
                        }
                        finally
                        {
                            // Cleared only if still ours, since a newer call may already have
                            // replaced it.
                            if (queuedCts == cts)
                            {
                                queuedCts = null;
                            }
                        }
                    }
                }
                await RefreshCrmConfig(ct);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
                // Ignore it.
            }
        }

        /// <summary>
        /// Reports a resumed launch with first_time false; crmData.FirstLaunch is not touched.
        /// </summary>
        private void World_EnterForeground()
        {
            Launch(false, true);
        }

        /// <summary>
        /// The purchase-failure subscription is paired with OnStop, which removes it.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            IapStoreComponent iapStoreComponent = this.GetComponent<IapStoreComponent>();
            if (iapStoreComponent != null)
            {
                iapStoreComponent.PurchaseFailed += Iap_PurchaseFailed;
            }
        }

        public override void OnStop()
        {
            base.OnStop();
            IapStoreComponent iapStoreComponent = this.GetComponent<IapStoreComponent>();
            if (iapStoreComponent != null)
            {
                iapStoreComponent.PurchaseFailed -= Iap_PurchaseFailed;
            }
        }

        /// <summary>
        /// Only an Unknown result triggers a refresh; it uses the level's cancellation token, so it
        /// is tied to the level's lifetime rather than the component's.
        /// </summary>
        private void Iap_PurchaseFailed(object sender, IapStoreComponent.PurchaseFailedArgs e)
        {
            if (e.Result == IapStoreComponent.PurchaseResult.Unknown)
            {
                MoreAsync.FireAndForgetTask(RefreshCrmConfig(this.World.LevelCancellationToken));
            }
        }

        /// <summary>
        /// With no config the expiry is MaxValue, so this never fires. A session is required
        /// because RefreshCrmConfig throws without one. While expired, it calls OnCrmExpired on
        /// every update until a new config moves the expiry, and the refreshes it starts join one
        /// in-flight request.
        /// </summary>
        public override void OnConstantUpdate()
        {
            base.OnConstantUpdate();
            var expiry = InternalExpiryDate;
            if ((Session != null) && DateTime.UtcNow >= expiry)
            {
                OnCrmExpired();
            }
        }

        /// <summary>
        /// The null assignment goes through the setter, which raises no CRM events for null.
        /// </summary>
        public CRMComponent()
        {
            pointCutActions = new List<PointCutAction>();
            delayedPointcuts = new List<PointCutTrigger>();
            CrmConfig = null;
        }

        /// <summary>
        /// True when the current action list has a "popup" action with this PopupId.
        /// </summary>
        public bool IsPopupValid(string popupId)
        {
            var popupPointcut = pointCutActions.Find(X => X.Type == "popup" && X.PopupId == popupId);
            if (popupPointcut == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Pointcuts with a null Value are ignored. Actions with priority -1 are all kept; the
        /// others are grouped by PriorityGroup and the lowest Priority in each group wins. For
        /// example, A(group g, 2), B(g, 1) and C(-1) give B then C. Handlers may clear Handled, and
        /// only actions still handled afterwards record limit timestamps.
        /// </summary>
        private void VerifyPointCutAction(PointCutData pointCut)
        {
            var pointCutValue = pointCut.Value;
            if (pointCutValue == null)
            {
                return;
            }

            List<TriggeredAction> triggeredActions = new List<TriggeredAction>();
            foreach (var pointCutAction in pointCutActions)
            {
                TriggeredAction triggeredAction;
                // Because of the short-circuit, limits are checked only for matching actions, and
                // the frequency roll is drawn before the limits are checked.
                if (PointCutTriggered(pointCutAction, pointCut, out triggeredAction) && TimeLimitsSatisfied(pointCutAction))
                {
                    triggeredActions.Add(triggeredAction);
                }
            }

            var individualActions = triggeredActions.Where(x => x.Action.Priority == -1);
            var groupActions = triggeredActions.Where(x => x.Action.Priority != -1);
            // OrderBy is stable, so on equal Priority the action earlier in pointCutActions wins;
            // group winners come first, in order of first appearance, followed by the individual
            // actions.
            var bestActions = groupActions.GroupBy(x => x.Action.PriorityGroup).SelectMany(group => @group.OrderBy(item => item.Action.Priority).Take(1)).Concat(individualActions).ToList();

            if (bestActions.Count > 0)
            {
                if (AllowPointcuts)
                {
                    // The same list instance is passed to handlers and read back below, so Handled
                    // changes made by handlers take effect.
                    RaisePointcutActionTriggered(new PointcutActionTriggeredArgs(bestActions, pointCut));
                    foreach (var action in bestActions)
                    {
                        if (action.Handled)
                        {
                            AddTimeLimit(action.Action);
                        }
                    }
                }
            }
        }

        private void RaisePointcutActionTriggered(PointcutActionTriggeredArgs args)
        {
            PointcutActionTriggered?.Invoke(this, args);
        }

        internal void RaisePointcutBeforeItIsChecked(PointCutTrigger args)
        {
            PointcutBeforeItIsChecked?.Invoke(this, args);
        }

        /// <summary>
        /// Records which action matched and the index of its matching condition; Condition reads
        /// Action.Conditions at that index.
        /// </summary>
        public class TriggeredAction
        {
            public bool Handled { get; set; }
            public int ConditionIndex { get; private set; }
            public PointCutAction Action { get; private set; }
            public PointCutActionConditions Condition => Action.Conditions[ConditionIndex];
            public TriggeredAction()
            {
            }

            public TriggeredAction(PointCutAction action, int conditionIndex)
            {
                // Handled starts true, so limits are recorded unless a handler opts out.
                Handled = true;
                Action = action;
                ConditionIndex = conditionIndex;
            }
        }


        public class PointcutActionTriggeredArgs
        {
            public List<TriggeredAction> Actions { get; private set; }
            public PointCutData Pointcut { get; private set; }

            public PointcutActionTriggeredArgs()
            {
            }

            public PointcutActionTriggeredArgs(List<TriggeredAction> actions, PointCutData pointcut)
            {
                Actions = actions;
                Pointcut = pointcut;
            }
        }

        /// <summary>
        /// All criteria must pass; an empty list passes.
        /// </summary>
        private bool AllConditionsMet(PointCutActionConditions condition, Newtonsoft.Json.Linq.JObject locationValue)
        {
            foreach (var condCriteria in condition.Conditions)
            {
                if (!condCriteria.Evaluate(locationValue))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The first condition whose Name equals the pointcut Location, and whose criteria all pass
        /// or are empty, decides; later conditions are ignored. A match then passes only the
        /// frequency roll: Frequency 0 never fires, and with 0.25 a draw of 0.2 fires while 0.3
        /// does not. triggeredAction can be set even when false is returned.
        /// </summary>
        private bool PointCutTriggered(PointCutAction pointCutAction, PointCutData pointcut, out TriggeredAction triggeredAction)
        {
            bool foundConditionMet = false;
            triggeredAction = null;

            if (pointCutAction.Conditions.Count > 0)
            {
                for (int i = 0; i < pointCutAction.Conditions.Count; i++)
                {
                    var condition = pointCutAction.Conditions[i];

                    if (condition.Name != pointcut.Location)
                        continue;

                    if (condition.Conditions.Count > 0)
                    {
                        if (AllConditionsMet(condition, pointcut.Value))
                        {
                            foundConditionMet = true;
                        }
                    }
                    else
                    {
                        foundConditionMet = true;
                    }

                    if (foundConditionMet)
                    {
                        triggeredAction = new TriggeredAction(pointCutAction, i);
                        break;
                    }
                }
            }

            if (foundConditionMet)
            {
                if (pointCutAction.Frequency == 0)
                    return false;

                double rand = random.NextDouble();
                return rand <= pointCutAction.Frequency;
            }

            return false;
        }

        /// <summary>
        /// Expired stamps are purged first. The check passes with no limits, no record or no
        /// stamps; otherwise every limit needs the live stamp count below its Max, so the smallest
        /// Max applies. For example, with Max 3, two live stamps pass and three fail.
        /// </summary>
        private bool TimeLimitsSatisfied(string limitId, IEnumerable<PointCutLimit> limits)
        {
            DeleteExpiredLimits();
            if (!limits.Any() || !crmData.CRMLimits.ContainsKey(limitId) || crmData.CRMLimits[limitId].TimeStamps.Count == 0)
            {
                return true;
            }

            List<DateTime> limitTimeStamps = crmData.CRMLimits[limitId].TimeStamps;

            foreach (PointCutLimit limit in limits)
            {
                if (!(limitTimeStamps.Count < limit.Max))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks the action's own limits, then its fatigue group's limits. A group name missing
        /// from the config is not checked. Needs a non-null CrmConfig.
        /// </summary>
        private bool TimeLimitsSatisfied(PointCutAction pointCutAction)
        {
            if (!TimeLimitsSatisfied(pointCutAction.Id, pointCutAction.Limits))
            {
                return false;
            }
            
            if (!string.IsNullOrEmpty(pointCutAction.FatigueGroup))
            {
                if (CrmConfig.FatigueGroups.TryGetValue(pointCutAction.FatigueGroup, out var fatigueTypeLimits))
                {
                    return TimeLimitsSatisfied(pointCutAction.FatigueGroup, fatigueTypeLimits);
                }
            }

            return true;
        }

        /// <summary>
        /// Stamps hold expiry times (now plus interval), so removing those at or before now drops
        /// windows that have passed; every record is purged, not only the one being checked.
        /// </summary>
        private void DeleteExpiredLimits()
        {
            foreach (var item in crmData.CRMLimits.Values)
            {
               item.TimeStamps.RemoveAll(x => x <= DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Nothing is recorded without limits. The stamp is now plus the largest interval; for
        /// example, intervals of 1h and 24h give now+24h, and a zero interval gives a stamp that
        /// the next purge removes.
        /// </summary>
        private void AddTimeLimit(string limitId, IEnumerable<PointCutLimit> limits)
        {
            if (limits == null || !limits.Any())
            {
                return;
            }

            CRMLimit limit = null;
            if (!crmData.CRMLimits.TryGetValue(limitId, out limit))
            {
                crmData.CRMLimits[limitId] = limit = new CRMLimit();
            }

            TimeSpan interval;
            interval = default(TimeSpan);

            foreach (PointCutLimit pointCutLimit in limits)
            {
                interval = TimeSpan.FromSeconds(Math.Max(interval.TotalSeconds, pointCutLimit.Interval.TotalSeconds));
            }

            limit.TimeStamps.Add(DateTime.UtcNow + interval);
        }

        /// <summary>
        /// Action ids and fatigue group names are keys in the same CRMLimits dictionary, mirroring
        /// the checks in TimeLimitsSatisfied.
        /// </summary>
        private void AddTimeLimit(PointCutAction pointCutAction)
        {
            AddTimeLimit(pointCutAction.Id, pointCutAction.Limits);
            if (!string.IsNullOrEmpty(pointCutAction.FatigueGroup))
            {
                if (CrmConfig.FatigueGroups.TryGetValue(pointCutAction.FatigueGroup, out var fatigueTypeLimits))
                {
                    AddTimeLimit(pointCutAction.FatigueGroup, fatigueTypeLimits);
                }
            }
        }

        /// <summary>
        /// The delay has already been used up, so only the pointcut data is checked.
        /// </summary>
        private void CheckPointcut(PointCutTrigger pointcutTrigger)
        {
            VerifyPointCutAction(pointcutTrigger.PointCut);
        }

        /// <summary>
        /// The table is chosen by the database file name without extension, for example
        /// "Data/items.db" gives "items". No game parameters or an empty "_OverrideTables" gives an
        /// empty object; a map with no object for this table gives null.
        /// </summary>
        private static Newtonsoft.Json.Linq.JObject GetChangerJson(Newtonsoft.Json.Linq.JObject gameParams, string dbPath)
        {
            if (gameParams != null)
            {
                var overrideTables = gameParams["_OverrideTables"]; 
                if (overrideTables?.HasValues == true)
                {
                    var tableName = System.IO.Path.GetFileNameWithoutExtension(dbPath);
                    return overrideTables[tableName] as Newtonsoft.Json.Linq.JObject;
                }
            }

            return new Newtonsoft.Json.Linq.JObject();
        }

        public static CRMDatabaseChanger GetChanger(Newtonsoft.Json.Linq.JObject gameParams, string dbPath)
        {
            return new CRMDatabaseChanger(GetChangerJson(gameParams, dbPath));
        }

        /// <summary>
        /// Databases are kept per user, keyed by FedId.
        /// </summary>
        public Database GetDatabase(string dbPath)
        {
            return PerUserDatabase.GetDatabase(dbPath, FedId);
        }

        private const string CRM_PRECONFIGURATION_FILE = "Config/crmpreconfiguration.json";

        /// <summary>
        /// Paired with StopDatabase in OnDestroy, so the handler is removed when the component is
        /// destroyed.
        /// </summary>
        private void StartDatabase()
        {
            PerUserDatabase.DatabaseLoaded += PerUserDatabase_DatabaseLoaded;
        }

        private void StopDatabase()
        {
            PerUserDatabase.DatabaseLoaded -= PerUserDatabase_DatabaseLoaded;
        }

        /// <summary>
        /// Databases already loaded get a changer for the new config here; ones loaded later get it
        /// in PerUserDatabase_DatabaseLoaded.
        /// </summary>
        private void RefreshDatabases()
        {
            foreach (var db in PerUserDatabase.GetDatabases(FedId))
            {
                db.Value.Changer = GetChanger(CrmConfig?.RawGameParameters, db.Key);
            }
        }

        private void PerUserDatabase_DatabaseLoaded(PerUserDatabase.DatabaseLoadedArgs args)
        {
            args.Database.Changer = GetChanger(CrmConfig?.RawGameParameters, args.Database.File);
        }

        /// <summary>
        /// Overriding this to false still matches actions and draws frequency rolls, but raises
        /// nothing and records no limits.
        /// </summary>
        protected virtual bool AllowPointcuts => true;

        /// <summary>
        /// Ignored until the component is initialized with a valid FedId; the trigger goes to the
        /// world CRM, if there is one, with a default delay of 1.
        /// </summary>
        public void Pointcut(string pointcut, Dictionary<string, object> data, uint delay = 1)
        {
            if (IsInitialized && FedId.IsValid)
            {
                this.World.GetCRM()?.Pointcut(new PointCutTrigger(pointcut, data, delay), FedId);
            }
        }

        /// <summary>
        /// Only queues the trigger; it is checked later in TryTriggerPendingPointcuts.
        /// </summary>
        public void TriggerPointCut(PointCutTrigger pointCutTrigger)
        {
            delayedPointcuts.Add(pointCutTrigger);
        }

        /// <summary>
        /// Does nothing without crmData. FirstLaunch is cleared after the pointcut is sent, so
        /// first_time is true only until the stored data records a launch.
        /// </summary>
        protected void Launch()
        {
            if(crmData != null)
            {
                this.Launch(crmData.FirstLaunch, false);
                crmData.FirstLaunch = false;
            }
        }

        private void Launch(bool firstLaunch, bool resumed = false)
        {
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                ["first_time"] = firstLaunch,
                ["resumed"] = resumed
            };
            // A delay of 15 passes, compared with 1 for the other events.
            Pointcut("launch", data, 15u);
        }

        public void LevelUp(int level)
        {
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                ["level"] = level
            };
            Pointcut("level_up", data, 1u);
        }

        public void ItemUsed(string item)
        {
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

        private void ResourceInventoryPointCut(string item, string pointCutName)
        {
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                ["item"] = item
            };
            Pointcut(pointCutName, data, 1u);
        }

        /// <summary>
        /// Sent with no data.
        /// </summary>
        public void Pause()
        {
            Pointcut("pause", null, 1u);
        }

        /// <summary>
        /// Uses the location "acquire", the same as ItemAcquired.
        /// </summary>
        public void ItemUnlocked(string item)
        {
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                ["item"] = item
            };
            Pointcut("acquire", data, 1u);
        }

        public void MissionFinish(bool success, string missionid)
        {
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                ["success"] = success,
                ["mission"] = missionid
            };
            Pointcut("finish_mission", data, 1u);
        }

        public void MissionStart(string missionid)
        {
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                ["mission"] = missionid
            };
            Pointcut("start_mission", data, 1u);
        }

        public void MissionAborted(string missionid)
        {
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                ["mission"] = missionid
            };
            Pointcut("abort_mission", data, 1u);
        }

        public void MissionUnlocked(string missionid)
        {
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                ["mission"] = missionid
            };
            Pointcut("unlock_mission", data, 1u);
        }

        /// <summary>
        /// Shares the location with ItemNotEnough but adds a "resource" entry.
        /// </summary>
        public void NotEnoughResource(string resource, string item)
        {
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                ["item"] = item,
                ["resource"] = resource
            };
            Pointcut("not_enough_resources", data, 1u);
        }

        public void UnlockAchievement(string id, bool firstTime)
        {
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                ["trophy"] = id,
                ["first_time"] = firstTime
            };
            Pointcut("unlock_achievement", data, 1u);
        }

        /// <summary>
        /// Shares the location with ItemEmpty but uses the key "resource_type" instead of "item".
        /// </summary>
        public void ResourceEmpty(string resourceType)
        {
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                ["resource_type"] = resourceType
            };
            Pointcut("resource_empty", data, 1u);
        }

        /// <summary>
        /// The online store reports the item under "group", while OfflinePurchase uses "item";
        /// "store" tells the two apart.
        /// </summary>
        public void IapPurchase(string item, int quantity)
        {
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                ["group"] = item,
                ["store"] = "online",
                ["quantity"] = quantity
            };
            Pointcut("purchase", data, 1u);
        }

        public void OfflinePurchase(string item, int quantity)
        {
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                ["item"] = item,
                ["store"] = "offline",
                ["quantity"] = quantity
            };
            Pointcut("purchase", data, 1u);
        }

        public void EnterSection(string section)
        {
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                ["section"] = section
            };
            Pointcut("enter_section", data, 1u);
        }

        public void ExitSection(string section)
        {
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                ["section"] = section
            };
            Pointcut("exit_section", data, 1u);
        }

        public void ClosePopup(string popupId)
        {
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                ["popup_id"] = popupId
            };
            Pointcut("close_popup", data, 1u);
        }
        #region IFastAccess

		/// <summary>
		/// Level 0 addresses this class and other levels go to the base with the level reduced by
		/// one. Tokens 17–21 are computed read-only values, so writes to them are ignored. Tokens
		/// 1–13 write fields directly, skipping NotifySet and setter side effects; tokens 14–16 go
		/// through the property setters with their events. A value of the wrong type throws on the
		/// cast.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, Object value) 
        {
            if (level != 0) { base.SetFastValueAtLevel(token, level - 1, value); return; }
			switch (token) 
            {
				case 17: break;
				case 18: break;
				case 19: break;
				case 20: break;
				case 21: break;

				case 1: this.pointCutActions = (List<PointCutAction>)value; break;
				case 2: this.delayedPointcuts = (List<PointCutTrigger>)value; break;
				case 3: this.refreshTcs = (TaskCompletionSource<EngineOnline.OnlinePlatform.StandardCrm.Data>)value; break;
				case 4: this.random = (FastRandom)value; break;
				case 5: this.configTimestamp = (DateTime)value; break;
				case 6: this.crmConfig = (EngineOnline.OnlinePlatform.StandardCrm.Data)value; break;
				case 7: this.provider = (ICrmStandardDataProvider)value; break;
				case 8: this.CrmExpired = (EventHandler)value; break;
				case 9: this.CrmRefreshAttempted = (EventHandler<EngineOnline.OnlinePlatform.StandardCrm.Data>)value; break;
				case 10: this.CrmDataSet = (EventHandler<CrmDataSetArgs>)value; break;
				case 11: this.PointcutBeforeItIsChecked = (EventHandler<PointCutTrigger>)value; break;
				case 12: this.PointcutActionTriggered = (EventHandler<PointcutActionTriggeredArgs>)value; break;
				case 13: this.queuedCts = (CancellationTokenSource)value; break;
				case 14: this.ConfigTimestamp = (DateTime)value; break;
				case 15: this.CrmJsonString = (String)value; break;
				case 16: this.CrmConfig = (EngineOnline.OnlinePlatform.StandardCrm.Data)value; break;
				default: throw new FastAccessException(token); 
			}
		}

		/// <summary>
		/// Same token numbering as SetFastValue; tokens 17–21 return computed values, and
		/// ExpiryDate needs a config.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level) {
            if (level != 0) return base.GetFastValueAtLevel(token, level - 1);
			switch (token) 
            {
				case 1: return this.pointCutActions;
				case 2: return this.delayedPointcuts;
				case 3: return this.refreshTcs;
				case 4: return this.random;
				case 5: return this.configTimestamp;
				case 6: return this.crmConfig;
				case 7: return this.provider;
				case 8: return this.CrmExpired;
				case 9: return this.CrmRefreshAttempted;
				case 10: return this.CrmDataSet;
				case 11: return this.PointcutBeforeItIsChecked;
				case 12: return this.PointcutActionTriggered;
				case 13: return this.queuedCts;
				case 14: return this.ConfigTimestamp;
				case 15: return this.CrmJsonString;
				case 16: return this.CrmConfig;
				case 17: return this.crmData;
				case 18: return this.ExpiryDate;
				case 19: return this.InternalExpiryDate;
				case 20: return this.ConfigExpired;
				case 21: return this.AllowPointcuts;
				default: throw new FastAccessException(token); 
			}
		}

        /// <summary>
        /// Lazily built map from type and member name to token.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

		/// <summary>
		/// Synchronized so the lazy build runs under a lock. Names not in the map go to
		/// CrmBaseComponent.rd with the level plus one. A found token carries the level from bit 24
		/// up; for example, token 6 at level 2 gives 6 | (2 &lt;&lt; 24) = 33554438.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected new static int GetCRMComponentFastToken(FastTokenKey fastTokenKey, int level) {
			// Holds 21 entries whose tokens 1–21 match the cases in GetFastValue.
			if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(21) { { new FastTokenKey("[EngineOnline.dll]EngineOnline.Engine.CRMComponent", "pointCutActions"), 1 }, { new FastTokenKey("[EngineOnline.dll]EngineOnline.Engine.CRMComponent", "delayedPointcuts"), 2 }, { new FastTokenKey("[EngineOnline.dll]EngineOnline.Engine.CRMComponent", "refreshTcs"), 3 }, { new FastTokenKey("[EngineOnline.dll]EngineOnline.Engine.CRMComponent", "random"), 4 }, { new FastTokenKey("[EngineOnline.dll]EngineOnline.Engine.CRMComponent", "configTimestamp"), 5 }, { new FastTokenKey("[EngineOnline.dll]EngineOnline.Engine.CRMComponent", "crmConfig"), 6 }, { new FastTokenKey("[EngineOnline.dll]EngineOnline.Engine.CRMComponent", "provider"), 7 }, { new FastTokenKey("[EngineOnline.dll]EngineOnline.Engine.CRMComponent", "CrmExpired"), 8 }, { new FastTokenKey("[EngineOnline.dll]EngineOnline.Engine.CRMComponent", "CrmRefreshAttempted"), 9 }, { new FastTokenKey("[EngineOnline.dll]EngineOnline.Engine.CRMComponent", "CrmDataSet"), 10 }, { new FastTokenKey("[EngineOnline.dll]EngineOnline.Engine.CRMComponent", "PointcutBeforeItIsChecked"), 11 }, { new FastTokenKey("[EngineOnline.dll]EngineOnline.Engine.CRMComponent", "PointcutActionTriggered"), 12 }, { new FastTokenKey("[EngineOnline.dll]EngineOnline.Engine.CRMComponent", "queuedCts"), 13 }, { new FastTokenKey("[EngineOnline.dll]EngineOnline.Engine.CRMComponent", "ConfigTimestamp"), 14 }, { new FastTokenKey("[EngineOnline.dll]EngineOnline.Engine.CRMComponent", "CrmJsonString"), 15 }, { new FastTokenKey("[EngineOnline.dll]EngineOnline.Engine.CRMComponent", "CrmConfig"), 16 }, { new FastTokenKey("[EngineOnline.dll]EngineOnline.Engine.CRMComponent", "crmData"), 17 }, { new FastTokenKey("[EngineOnline.dll]EngineOnline.Engine.CRMComponent", "ExpiryDate"), 18 }, { new FastTokenKey("[EngineOnline.dll]EngineOnline.Engine.CRMComponent", "InternalExpiryDate"), 19 }, { new FastTokenKey("[EngineOnline.dll]EngineOnline.Engine.CRMComponent", "ConfigExpired"), 20 }, { new FastTokenKey("[EngineOnline.dll]EngineOnline.Engine.CRMComponent", "AllowPointcuts"), 21 } };
			int token;
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out token)) token = CrmBaseComponent.rd(fastTokenKey, level + 1);
			else token |= level << 24;
			return token;
		}

		#endregion
    }
}
