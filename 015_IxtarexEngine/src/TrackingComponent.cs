/*
 * Turns platform, social, CRM and device events into tracking events for the tracking manager, and
 * on the server also batches tracking events into packages sent over HTTP. OnStart splits by role:
 * a client subscribes to authentication, ban, social, CRM, time-limited-event and optional
 * peripheral events, while a server follows CRM and profile load and unload events. OnStop undoes
 * the same subscriptions by role. Server events go through AddEventToQueue into a locked queue of
 * packages; OnConstantUpdate sends the head package once per interval, and
 * SendTrackingRequestAsync reads the response status to requeue, delay, drop or stop sending. Ban,
 * SNS and time-limited-event state persists in local storage across restarts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Collections;
using Ixtarex.Logs;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.Util;
using Ixtarex.Aspects;
using Newtonsoft.Json.Linq;
using EngineOnline.Engine;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Subclasses supply the five abstract hooks below, which decide the payloads for IAP
    /// parameters, federation connection, ban, inventory and friend-list events; everything else
    /// here only decides when those hooks fire.
    /// </summary>
    [KeepInHeadlessMode]
    public abstract class TrackingComponent : Component
    {
        /// <summary>
        /// Local storage key for a bool set when a ban is tracked and cleared once a later session
        /// opens, so BAN_LIFTED is tracked once after a restart.
        /// </summary>
        private static readonly string IS_BANNED_KEY = "tracking_is_banned";
        /// <summary>
        /// Holds the string form of the last Game Center credential; IsNewSNS compares against it
        /// to treat a changed account as a new connection.
        /// </summary>
        private static readonly string GAMECENTER_LAST_ACCOUNT_KEY = "gc_last_account";
        /// <summary>
        /// Holds the SNS name of a manual login still in progress; it is written on Connecting and
        /// removed once the login outcome is tracked.
        /// </summary>
        private static readonly string SNS_PENDING_TRACKING_KEY = "sns_was_tracked";
        /// <summary>
        /// Stores a map of time-limited event id to revision, so each event is tracked again only
        /// when new or when its revision changes.
        /// </summary>
        private static readonly string TLE_TRACKING_KEY = "tle_status_tracking";
        /// <summary>
        /// Event id shared by all four controller and screen-extension connect and disconnect
        /// events.
        /// </summary>
        private static readonly UInt32 PERIPHERAL_USAGE = 51913;
        private static readonly String GS_TRACKING_LOG = "Server Tracking";


        #region FIELDS_AND_PROPERTIES
        /// <summary>
        /// Read in both OnStart and OnStop; it should not change between them, or the device and
        /// screen handlers are left subscribed or removed without ever being added.
        /// </summary>
        public bool IsTrackingPeripheralUsage { get; set; } = false;

        /// <summary>
        /// If not set then connections to social networks are not tracked
        /// </summary>
        public bool IsConnectToSocialNetworkTracked { get; set; } = true;

        /// <summary>
        /// Read once in InitCRMAsync; changing it after start does not add or remove the
        /// time-limited-event subscription.
        /// </summary>
        public bool IsTrackingTimeLimitedEvents { get; set; } = true;
        /// <summary>
        /// Set only on the client in OnStart; on a server it stays null, and the code that uses it
        /// either checks for null or runs only from client handlers.
        /// </summary>
        protected LocalStorageComponent storage;
        /// <summary>
        /// Server-side list of CRM components whose pointcut events are being followed; RegisterCrm
        /// and UnregisterCrm keep each component in it at most once.
        /// </summary>
        protected List<CRMComponent> crms = new List<CRMComponent>();
        protected List<ProfileComponent> profiles = new List<ProfileComponent>();
        /// <summary>
        /// Comma-joined CRM tags last tracked; a new tag event is sent only when the joined string
        /// differs.
        /// </summary>
        protected string lastCrmData = null;
        /// <summary>
        /// Becomes true after the first friend-list change is tracked and is never reset, so at
        /// most one friend-list event per component lifetime.
        /// </summary>
        protected bool friendListChangeTracked = false;
        /// <summary>
        /// Guards against tracking BAN_PLACED more than once per component lifetime, independent of
        /// the stored flag.
        /// </summary>
        protected bool banWasTracked = false;
        /// <summary>
        /// Pending inventory trigger set by a conflict resolution and consumed by the next
        /// successful login; 0, which matches no member, means none pending.
        /// </summary>
        protected BaseInventoryTrigger nextInventoryStatus;

        /// <summary>
        /// When true, OnConstantUpdate stops sending the queue and immediate sends are skipped, but
        /// events are still queued.
        /// </summary>
        public bool DisableServerTracking { get; set; } = false;

        /// <summary>
        /// Maximum number of events to pack into 1 request
        /// </summary>
        public int MaxEventsPerPackage { get; set; } = 100;

        /// <summary>
        /// Overrides queue send cooldown
        /// </summary>
        public int MinSecondsIntervalPerPackage { get; set; } = 15;

        /// <summary>
        /// Entity Type to use for tracking
        /// </summary>
        public string ServerEntityType { get; set; } = "PhantomGS";

        /// <summary>
        /// If a server request fails due to connectivity issues attempt to re-send the request.
        /// If set to false, the request will be discarded.
        /// </summary>
        public bool RetryOnServerFailure { get; set; } = true;

        /// <summary>
        /// The next time that the server can send a queued tracking event package
        /// </summary>
        protected DateTime nextSendDate = DateTime.MinValue;
        /// <summary>
        /// Packages waiting to be sent, oldest first; the queue object is also the lock for every
        /// access. It is created in OnCreate, so queueing before OnCreate fails.
        /// </summary>
        protected Queue<EtsRequestMessage> pendingPackages;

        /// <summary>
        /// These three systems are looked up from World on each access rather than cached.
        /// </summary>
        private InputManager InputManager => World.GetApplicationSystem<InputManager>();
        private TrackingManager TrackingManager => World.GetApplicationSystem<TrackingManager>();
        private MenuManager MenuManager => World.GetApplicationSystem<MenuManager>();
        protected bool IsQueuedTrackingEnabled
        {
            get
            {
                // DateTime.MinValue doubles as the "queue disabled" marker, so enabling and the
                // next send time share one field.
                return nextSendDate != DateTime.MinValue;
            }
            set
            {
                if (!value)
                {
                    // OnConstantUpdate compares against MinValue, so after this no queued package
                    // is sent until the property is set to true again.
                    nextSendDate = DateTime.MinValue;
                }
                else
                {
                    // Enabling does not send at once; the first send waits one full interval, 15
                    // seconds with the default setting.
                    RescheduleQueueSendDateIn(TimeSpan.FromSeconds(MinSecondsIntervalPerPackage));
                }
            }
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Values travel as the int event_type field in TrackConnectToSocialNetwork.
        /// </summary>
        protected enum BaseConnectionState
        {
            SUCCESSFUL = 52014,
            FAILED = 52015,
            DISCONNECTED = 317968
        };

        /// <summary>
        /// Passed to the subclass hook TrackConnectToFedServices from the session open handlers.
        /// </summary>
        protected enum BaseInteractionResult
        {
            FAILURE = 121026,
            BLOCKED = 121027,
            SUCCESS = 121025
        };

        /// <summary>
        /// GetCredentialType maps to this enum by upper-cased member name, so its member names must
        /// match CredentialType names.
        /// </summary>
        protected enum BaseCredentialType
        {
            DEV = 126308,
            FACEBOOK = 126309,
            ANDROID = 126306,
            ANONYMOUS = 126307,
            LDAP = 126319,
            KAKAO = 126318,
            GAMECENTER = 126311,
            GAME = 126310,
            IPHONE = 126313,
            GLLIVE = 126312,
            GOOGLE = 126315,
            MSNLIVE = 126314,
            JANUS = 126317,
            GREE = 126316,
            WEIBO = 126324,
            XBOXLIVE = 126325,
            TYPE_91 = 126326,
            IDREAMSKY = 126327,
            RENREN = 126320,
            SYSTEM = 126321,
            TWITTER = 126322,
            VKONTAKTE = 126323,
            DANGLE = 126328,
            TANGO = 126329
        };

        /// <summary>
        /// Non-standard status codes the tracking server can return; SendTrackingRequestAsync
        /// compares them with the response status. Codes 994, 995 and 999 have no case of their own
        /// and take the default retry path.
        /// </summary>
        protected enum TrackingHttpStatusCode
        {
            GGIbanned_RejectedByAdmin = 990,
            GGIbanned_BlockedStopSending = 991,
            GGIbanned_BlockedDelete = 992,
            GGIbanned_BlockedDisableTracking = 993,
            ServerIsShuttingDown = 994,
            BatchStorageRefused = 995,
            RejectedEvents = 996,
            RejectedPackage = 997,
            RejectedHeaders = 998,
            TimerExpired = 999
        }

        /// <summary>
        /// Matched by upper-cased name against CRM pointcut locations; a location with no matching
        /// name becomes 0, which is no member.
        /// </summary>
        protected enum BasePointCutName
        {
            PAUSE = 194333,
            ENTER_SECTION = 194334,
            EXIT_SECTION = 194335,
            LAUNCH = 194336,
            PURCHASE = 194337,
            LEVEL_UP = 194338,
            USE = 194339,
            ACQUIRE = 194340,
            NOT_ENOUGH_RESOURCES = 194341,
            RESOURCE_EMPTY = 194342,
            FINISH_MISSION = 194343,
            ABORT_MISSION = 194344,
            START_MISSION = 194345,
            SKIP_MISSION = 194346,
            UNLOCK_MISSION = 194347,
            UNLOCK_ACHIVEMENT = 194348,
            CLOSE_POPUP = 194349
        };

        /// <summary>
        /// No member is 0, which lets nextInventoryStatus use 0 as "no pending trigger".
        /// </summary>
        protected enum BaseInventoryTrigger
        {
            GAME_LAUNCH = 193994,
            PROFILE_CHANGE = 193995,
            FRESH_INSTALL = 193996,
            CC_MESSAGE = 193997,
            CONNECT_TO_SNS = 223739,
            CC_SAVE_RESTORE = 253242,
        };

        /// <summary>
        /// No member is 0, so GetSocialNetworkFromSns returns 0 for an unmapped network.
        /// </summary>
        protected enum BaseSocialNetwork
        {
            IXTAREX_LIVE = 52008,
            FACEBOOK = 52009,
            GOOGLE_PLAY_GAMES = 275999,
            GAME_CENTER = 52010,
            TWITTER = 52013,
            GOOGLE = 115493,
            MSN = 185980,
            XBOX_LIVE = 52289,
            STEAM = 280603
        };

        protected enum BaseBanAction
        {
            BAN_PLACED = 123831,
            BAN_LIFTED = 123832,
        };

        public enum BasePeriphConnSt
        {
            PERIPHERAL_CONNECTED = 120426,
            PERIPHERAL_DISCONNECTED = 120427
        }

        public enum BasePeriphType
        {
            SCREEN_EXTENSION = 120424,
            CONTROLLER = 120425
        }

        /// <summary>
        /// Called once from OnStart on the client, after the peripheral handlers are attached.
        /// </summary>
        protected abstract void InitIAPGameParameter();
        protected abstract void TrackConnectToFedServices(BaseInteractionResult result);
        protected abstract void TrackBanEvent(BaseBanAction action);
        protected abstract void TrackInventoryStatus(BaseInventoryTrigger trigger);
        protected abstract void TrackFriendListChange(string credential, BaseCredentialType credential_type, int friend_amount);

        #region Common Routines

        /// <summary>
        /// Does nothing beyond the base call when the component is disabled. Client work depends on
        /// the world's synchronization role, so one component handles either client or server
        /// duties, never both.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            if (Enabled)
            {
                // Done for both roles, before any tracking event is produced by this component.
                TrackingManager.SetDatacenter(World.GetOnlinePlatform().Federation.DatacenterName);

                if (World.GetSynchronization().IsClient)
                {
                    storage = GetComponent<LocalStorageComponent>();
                    // Both initializers run without awaiting; their subscriptions appear later,
                    // once the user components finish loading, and stop on level cancellation.
                    InitSocialAsync(World.LevelCancellationToken).FireAndForgetTask();
                    InitCRMAsync(World.LevelCancellationToken).FireAndForgetTask();

                    if (IsTrackingPeripheralUsage)
                    {
                        InputManager.OnDeviceConnect += InputManager_OnDeviceConnect;
                        InputManager.OnDeviceDisconnect += InputManager_OnDeviceDisconnect;

                        MenuManager.ScreenConnected += MenuManager_ScreenConnected;
                        MenuManager.ScreenDisconnected += MenuManager_ScreenDisconnected;
                    }

                    InitIAPGameParameter();

                    // Ban, transfer-code and session handlers are attached on every client start;
                    // OnStop removes the same set.
                    World.AddHandler<BannedFrom>(ClientLink.UserBanned, OnUserBanned);
                    World.GetAuthentication().TransferCodeAction += Auth_TransferCodeAction;
                    World.GetAuthentication().OpenSessionFailed += Authentication_OpenSessionFailed;
                    World.GetAuthentication().OpenSessionSucceded += Authentication_OpenSessionSucceded;
                }
                else
                {
                    // The server learns about each user's CRM and profile through routed load and
                    // unload events instead of user components.
                    World.AddHandler<CrmManager.CRMEventArgs>(CrmManager.CRMLoaded, Crm_LoadedOnServer);
                    World.AddHandler<CrmManager.CRMEventArgs>(CrmManager.CRMUnloaded, Crm_UnloadedOnServer);

                    World.AddHandler<ProfileComponent.ProfileEventArgs>(ProfileComponent.ProfileLoaded, ProfileComponent_LoadedOnServer);
                    World.AddHandler<ProfileComponent.ProfileEventArgs>(ProfileComponent.ProfileUnloaded, ProfileComponent_UnLoadedOnServer);
                }
            }
        }

        /// <summary>
        /// Unlike OnStart, this does not check Enabled; removing handlers that were never added has
        /// no effect for these events.
        /// </summary>
        public override void OnStop()
        {
            if (World.GetSynchronization().IsClient)
            {
                World.RemoveHandler<BannedFrom>(ClientLink.UserBanned, OnUserBanned);
                World.GetAuthentication().TransferCodeAction -= Auth_TransferCodeAction;
                World.GetAuthentication().OpenSessionFailed -= Authentication_OpenSessionFailed;
                World.GetAuthentication().OpenSessionSucceded -= Authentication_OpenSessionSucceded;

                if (IsTrackingPeripheralUsage)
                {
                    InputManager.OnDeviceConnect -= InputManager_OnDeviceConnect;
                    InputManager.OnDeviceDisconnect -= InputManager_OnDeviceDisconnect;

                    MenuManager.ScreenConnected -= MenuManager_ScreenConnected;
                    MenuManager.ScreenDisconnected -= MenuManager_ScreenDisconnected;
                }

                // Clears the IAP parameter callback, which InitIAPGameParameter is left to
                // install.
                TrackingManager.SetGetIapGameParametersCallback(null);

                // CRM and social components may be missing; the null-conditional calls keep stop
                // working when those systems are absent.
                var crmComp = World.GetCRM()?.GetUserComponent<CRMComponent>();
                if (crmComp != null)
                {
                    crmComp.CrmDataSet -= Crm_CrmDataSet;
                }

                var social = World.GetSocial()?.GetUserComponent<SocialComponent>();
                if (social != null)
                {
                    social.LoginEvent -= Social_LoginEvent;
                    social.LogoutEvent -= Social_LogoutEvent;
                    social.ConflicResolved -= Social_ConflictResolved;
                }
            }
            else
            {
                World.RemoveHandler<CrmManager.CRMEventArgs>(CrmManager.CRMLoaded, Crm_LoadedOnServer);
                World.RemoveHandler<CrmManager.CRMEventArgs>(CrmManager.CRMUnloaded, Crm_UnloadedOnServer);

                World.RemoveHandler<ProfileComponent.ProfileEventArgs>(ProfileComponent.ProfileLoaded, ProfileComponent_LoadedOnServer);
                World.RemoveHandler<ProfileComponent.ProfileEventArgs>(ProfileComponent.ProfileUnloaded, ProfileComponent_UnLoadedOnServer);

                // ToArray copies the list first, because UnregisterProfileOnServer removes from
                // profiles while this loop walks it.
                profiles.ToArray().ForEach(profile =>
                {
                    UnregisterProfileOnServer(profile);
                });
                // Same copy-before-iterate reason: UnregisterCrm removes entries and detaches the
                // pointcut handler for each CRM.
                crms.ToArray().ForEach(crm =>
                {
                    UnregisterCrm(crm);
                });
            }
            base.OnStop();
        }

        /// <summary>
        /// Awaits the user's social component and attaches the login, logout and conflict handlers;
        /// a canceled level ends the wait quietly with no handlers attached.
        /// </summary>
        private async Task InitSocialAsync(CancellationToken ct)
        {
            try
            {
                if (World.GetSocial() != null)
                {
                    SocialComponent social = await World.GetSocial().GetUserComponentAsync<SocialComponent>(ct);

                    if (social != null)
                    {
                        social.LoginEvent += Social_LoginEvent;
                        social.LogoutEvent += Social_LogoutEvent;
                        social.ConflicResolved += Social_ConflictResolved;
                    }
                }
            }
            catch (OperationCanceledException)
            { }
        }
        /// <summary>
        /// Awaits the CRM component and then, if enabled, the time-limited-event component,
        /// attaching a handler to each. Cancellation at either await stops the rest without error.
        /// </summary>
        private async Task InitCRMAsync(CancellationToken ct)
        {
            try
            {
                if (World.GetCRM() != null)
                {
                    CRMComponent comp = null;
                    comp = await World.GetCRM().GetUserComponentAsync<CRMComponent>(ct);
                    if (comp != null)
                    {
                        comp.CrmDataSet += Crm_CrmDataSet;
                        if (comp.CrmConfig != null)
                        {
                            // The config may have arrived before the handler was attached, so the
                            // current config is replayed once through the same handler with a null
                            // first argument.
                            Crm_CrmDataSet(comp, new CRMComponent.CrmDataSetArgs(null, comp.CrmConfig));
                        }

                    }
                    if (IsTrackingTimeLimitedEvents)
                    {
                        TimeLimitedEventsComponent timeLimitedEventsComponent = await World.GetCRM().GetUserComponentAsync<TimeLimitedEventsComponent>(ct);
                        if (timeLimitedEventsComponent != null)
                        {
                            timeLimitedEventsComponent.OnEventsReceived += TimeLimitedEvents_OnEventsReceived;

                            // Events already loaded would never raise OnEventsReceived again, so
                            // they are processed now; while loading, the event handler covers
                            // them.
                            if (!timeLimitedEventsComponent.IsLoadingEvents)
                            {
                                TimeLimitedEvents_OnEventsReceived(timeLimitedEventsComponent, EventArgs.Empty);
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            { }
        }

        /// <summary>
        /// Single path for client-side events; subclasses can override it to change or filter what
        /// reaches the tracking manager.
        /// </summary>
        protected virtual void TrackEvent(UInt32 id, object data)
        {
            TrackingManager.TrackEvent(id, data);
        }

        #endregion
        #region Profiles
        private void ProfileComponent_LoadedOnServer(object sender, ProfileComponent.ProfileEventArgs e)
        {
            RegisterProfileOnServer(e.Profile);
        }

        private void ProfileComponent_UnLoadedOnServer(object sender, ProfileComponent.ProfileEventArgs e)
        {
            UnregisterProfileOnServer(e.Profile);
        }

        /// <summary>
        /// Idempotent: registering the same profile twice keeps one entry.
        /// </summary>
        protected virtual void RegisterProfileOnServer(ProfileComponent clientProfile)
        {
            if (!profiles.Contains(clientProfile))
            {
                profiles.Add(clientProfile);
            }
        }

        protected virtual void UnregisterProfileOnServer(ProfileComponent clientProfile)
        {
            if (profiles.Contains(clientProfile))
            {
                profiles.Remove(clientProfile);
            }
        }
        #endregion
        #region Crm
        private void Crm_LoadedOnServer(IRoutedEventNode sender, CrmManager.CRMEventArgs e)
        {
            RegisterCrm(e.Crm);
        }

        private void Crm_UnloadedOnServer(IRoutedEventNode sender, CrmManager.CRMEventArgs e)
        {
            UnregisterCrm(e.Crm);
        }

        /// <summary>
        /// The Contains check keeps one entry and one handler subscription per CRM, so a repeated
        /// load event does not double-track pointcuts.
        /// </summary>
        protected virtual void RegisterCrm(CRMComponent crm)
        {
            if (!crms.Contains(crm))
            {
                crms.Add(crm);
                crm.PointcutActionTriggered += Crm_OnPointCutActionTriggeredOnServer;
            }
       }

        protected virtual void UnregisterCrm(CRMComponent crm)
        {
            if (crms.Contains(crm))
            {
                crms.Remove(crm);
                crm.PointcutActionTriggered -= Crm_OnPointCutActionTriggeredOnServer;
            }
        }

        /// <summary>
        /// Each action of the triggered pointcut is dispatched by type. Types starting with
        /// give_object or give_bundle become gift events; log, log_name and log_stats must match
        /// exactly. Other types are ignored.
        /// </summary>
        private void Crm_OnPointCutActionTriggeredOnServer(object sender, CRMComponent.PointcutActionTriggeredArgs args)
        {
            foreach (var action in args.Actions)
            {
                if (action.Action.Type.StartsWith("give_object"))
                {
                    IEnumerable<string> conditionList;
                    if (args.Pointcut.Value != null)
                    {
                        //Concatenate the conditions of the trigger/gift_object since the server doesn't know the incoming condition
                        conditionList = args.Pointcut.Value.Properties().Select(x => $"{x.Name}={x.Value}");
                    }
                    else
                    {
                        // Falls back to the action's own conditions, with name, operator and value
                        // run together; a condition level, >=, 3 gives "level>=3". With no
                        // condition the list is empty and the joined string is "".
                        conditionList = action.Condition?.Conditions.Select(x => $"{x.LValueName}{x.Op}{x.RValueStr}") ?? Enumerable.Empty<string>();

                    }

                    Crm_GiftAwarded(action.Action.Id, args.Pointcut.Location, string.Join(",", conditionList), action.Action.Item, action.Action.Quantity, action.Action.Description);
                }
                else if (action.Action.Type.StartsWith("give_bundle"))
                {
                    IEnumerable<string> conditionList;
                    if (args.Pointcut.Value != null)
                    {
                        //Concatenate the conditions of the trigger/give_bundle since the server doesn't know the incoming condition
                        conditionList = args.Pointcut.Value.Properties().Select(x => $"{x.Name}={x.Value}");
                    }
                    else
                    {
                        conditionList = action.Condition?.Conditions.Select(x => $"{x.LValueName}{x.Op}{x.RValueStr}") ?? Enumerable.Empty<string>();
                    }
                    // A bundle is tracked as reward "bundle" with quantity 1, and its items are
                    // serialized as a compact JSON array string.
                    Crm_GiftAwarded(action.Action.Id, args.Pointcut.Location, string.Join(",", conditionList), "bundle", 1, action.Action.Description, JArray.FromObject(action.Action.Items).ToCompactString());
                }
                else if (action.Action.Type == "log")
                {
                    Dictionary<string, string> conditionList;
                    if (args.Pointcut.Value != null)
                    {
                        //Concatenate the incoming condition list
                        conditionList = args.Pointcut.Value.Properties().ToDictionary(k => k.Name, v => v.Value.ToString());
                    }
                    else
                    {
                        //Concatenate the conditions of the giver since the server doesn't know the incoming condition
                        conditionList = action.Condition.Conditions.ToDictionary(k => k.LValueName, v => v.RValueStr);
                    }
                    Crm_PointcutLogFull(args.Pointcut.Location, conditionList);
                }
                else if (action.Action.Type == "log_name")
                {
                    Crm_PointcutLogName(args.Pointcut.Location);
                }
                else if (action.Action.Type == "log_stats")
                {
                    Crm_PointcutLogStats(action.Action.StatsName);
                }
            }
        }

        [Remote(RemoteAttribute.Permission.Any, RemoteAttribute.Permission.Client)]
        private void Crm_GiftAwarded(string actionId, string pointcutId, string args, string reward, int qty, string description = null, string bundle_items = null)
        {
            // Empty or whitespace descriptions and missing bundle items are both sent as "N/A"
            // rather than null.
            TrackEvent(51855,
                new
                {
                    action_id = actionId,
                    pointcut_id = pointcutId,
                    conditions = args,
                    gift = reward,
                    quantity = qty,
                    gift_description = string.IsNullOrWhiteSpace(description) ? "N/A" : description,
                    bundle_items = bundle_items ?? "N/A"
                });
        }

        [Remote(RemoteAttribute.Permission.Any, RemoteAttribute.Permission.Client)]
        private void Crm_PointcutLogName(string pointcutId)
        {
            // TryParse writes the out value even on failure, so an unknown location such as
            // "shop_open" ends as 0, while "level_up" parses to LEVEL_UP.
            BasePointCutName pointCutName = 0;
            Enum.TryParse(pointcutId.ToUpper(), out pointCutName);
            TrackingManager.TrackPointcutEventName((uint)pointCutName);
        }

        [Remote(RemoteAttribute.Permission.Any, RemoteAttribute.Permission.Client)]
        private void Crm_PointcutLogFull(string pointcutId, Dictionary<string, string> conditions)
        {
            BasePointCutName pointCutName = 0;
            Enum.TryParse(pointcutId.ToUpper(), out pointCutName);
            // Pulls eleven fixed keys from the conditions in a fixed order; any key absent from
            // the dictionary is passed as an empty string.
            TrackingManager.TrackPointcutEventFull((uint)pointCutName,
                conditions.GetValueOrDefault("first_time", ""),
                conditions.GetValueOrDefault("item", ""),
                conditions.GetValueOrDefault("level", ""),
                conditions.GetValueOrDefault("mission", ""),
                conditions.GetValueOrDefault("popup_id", ""),
                conditions.GetValueOrDefault("quantity", ""),
                conditions.GetValueOrDefault("resumed", ""),
                conditions.GetValueOrDefault("section", ""),
                conditions.GetValueOrDefault("store", ""),
                conditions.GetValueOrDefault("success", ""),
                conditions.GetValueOrDefault("trophy", ""));
        }

        [Remote(RemoteAttribute.Permission.Any, RemoteAttribute.Permission.Client)]
        private void Crm_PointcutLogStats(string pointcutStats)
        {
            TrackingManager.TrackPointcutEventStats(pointcutStats);
        }

        // called on Client
        private void Crm_CrmDataSet(object sender, CRMComponent.CrmDataSetArgs args)
        {
            // Only tag changes are tracked; tags ["a","b"] give "a,b", and a second call with the
            // same tags sends nothing.
            CRMComponent crm = sender as CRMComponent;
            if (crm?.CrmConfig?.Tags != null)
            {
                var currentCrmData = string.Join(",", crm.CrmConfig.Tags);
                if (currentCrmData != lastCrmData)
                {
                    lastCrmData = currentCrmData;
                    TrackEvent(51852, new { item = currentCrmData });
                }
            }

            // Geolocation is reapplied on every CRM data update, following whatever the tracking
            // manager reports at that moment.
            if (TrackingManager.IsGeolocationEnabled())
            {
                //Client has specifically asked to be enabled.
                TrackingManager.EnableGeoLocator();
            }
            else
            {
                //Client has specifically asked to be disabled.
                TrackingManager.DisableGeoLocator();
            }
        }

        /// <summary>
        /// Compares received events with the stored id-to-revision map. An unseen id or a changed
        /// revision is tracked, and its action depends on whether the event has started and whether
        /// it is new.
        /// </summary>
        private void TimeLimitedEvents_OnEventsReceived(object sender, EventArgs e)
        {
            var events = (sender as TimeLimitedEventsComponent).GetEvents<TimeLimitedEvent>();
            if (World.GetLocalStorage() != null)
            {
                Dictionary<string, int> currentlyTrackedEvents = new Dictionary<string, int>();
                // The stored map comes back as the default empty dictionary when the key is
                // missing, so on first run every event counts as new.
                var alreadyTracked = World.GetLocalStorage().Get(TLE_TRACKING_KEY, new Dictionary<string, int>());
                foreach (var evt in events)
                {
                    int oldRevision = evt.Revision;
                    // TryGetValue overwrites oldRevision with 0 when the id is missing, so the
                    // line above only matters when the id is found. Stored {"e1":3} with revision
                    // 4 is tracked as an update; revision 3 is skipped.
                    var eventTrackingNotFound = !alreadyTracked.TryGetValue(evt.Id, out oldRevision);
                    var thereWasAnUpdate = oldRevision != evt.Revision && !eventTrackingNotFound;

                    if (eventTrackingNotFound || thereWasAnUpdate)
                    {
                        TrackEvent(51927,
                            new
                            {
                                id = 159049u,
                                name = evt.Id,
                                action = evt.IsStarted(World) ? (eventTrackingNotFound ? 159048u : 236826u) : 159047u,
                                val = evt.Revision
                            });
                    }
                    // Dictionary.Add throws on a repeated key, so events with the same Id in one
                    // batch raise an exception here.
                    currentlyTrackedEvents.Add(evt.Id, evt.Revision);
                }
                // The stored map is replaced by the current events only, so an event absent from
                // this batch is forgotten and counts as new if it returns.
                World.GetLocalStorage().Set(TLE_TRACKING_KEY, JToken.FromObject(currentlyTrackedEvents));
                World.GetLocalStorage().Save();
            }
        }

        #endregion
        #region InputManager

        /// <summary>
        /// The device argument is not used; every connected input device is reported as a
        /// controller with an empty connected_value.
        /// </summary>
        protected virtual void InputManager_OnDeviceConnect(IInputDevice obj)
        {
            TrackEvent(PERIPHERAL_USAGE, new
            {
                action = BasePeriphConnSt.PERIPHERAL_CONNECTED,
                connected_value = string.Empty,
                type = BasePeriphType.CONTROLLER,
            });
        }

        protected virtual void InputManager_OnDeviceDisconnect(IInputDevice obj)
        {
            TrackEvent(PERIPHERAL_USAGE, new
            {
                action = BasePeriphConnSt.PERIPHERAL_DISCONNECTED,
                connected_value = string.Empty,
                type = BasePeriphType.CONTROLLER
            });
        }

        #endregion

        #region Screen Extension

        /// <summary>
        /// Screen extension events use the same event id as controllers, told apart by the type
        /// field.
        /// </summary>
        protected virtual void MenuManager_ScreenConnected()
        {
            TrackEvent(PERIPHERAL_USAGE, new
            {
                action = BasePeriphConnSt.PERIPHERAL_CONNECTED,
                connected_value = string.Empty,
                type = BasePeriphType.SCREEN_EXTENSION
            });
        }

        protected virtual void MenuManager_ScreenDisconnected()
        {
            TrackEvent(PERIPHERAL_USAGE, new
            {
                action = BasePeriphConnSt.PERIPHERAL_DISCONNECTED,
                connected_value = string.Empty,
                type = BasePeriphType.SCREEN_EXTENSION
            });
        }

        #endregion

        #region Authentication

        protected void Auth_TransferCodeAction(object sender, AuthenticationComponent.TransferCodeActionData e)
        {
            // The action field has two outcomes: "use" gives one value and any other action string
            // gives the other. error_code is 0 when there is no result or it is OK; a 404 result
            // sends 404.
            TrackEvent(220847,
                new
                {
                    code = e.Code,
                    action = e.Action == "use" ? 220849u : 220848u,
                    error_code = e.Result.HasValue && e.Result.Value != System.Net.HttpStatusCode.OK ? (int)e.Result.Value : 0
                });
        }

        /// <summary>
        /// Each successful session open also checks the stored ban flag, so a ban recorded before a
        /// restart is reported as lifted here and the flag is removed.
        /// </summary>
        protected void Authentication_OpenSessionSucceded(AuthenticationComponent sender, Session session)
        {
            TrackConnectToFedServices(BaseInteractionResult.SUCCESS);
            TrackingManager.TrackOnlineConnectivity(ConnectivityType.LOGIN_TRACKER, ConnectivityStatus.SUCCESS, string.Empty);

            if (storage != null && storage.Get<bool>(IS_BANNED_KEY, false))
            {
                TrackBanEvent(BaseBanAction.BAN_LIFTED);
                storage.Remove(IS_BANNED_KEY);
                storage.Save();
            }
        }
        protected void Authentication_OpenSessionFailed(object sender, Exception e)
        {
            // Failures are tracked only when the tracking manager reports internet access, so
            // offline attempts produce no failure events.
            if (TrackingManager.IsInternetAvailable())
            {
                TrackConnectToFedServices(BaseInteractionResult.FAILURE);
                // The message is prefixed and then shortened with Truncate(100); a null exception
                // leaves only the prefix.
                TrackingManager.TrackOnlineConnectivity(ConnectivityType.LOGIN_TRACKER, ConnectivityStatus.FAIL, $"Failed to open a Session: {e?.Message}".Truncate(100));
            }
        }

        #endregion

        #region OnlinePlatform

        /// <summary>
        /// BAN_PLACED is sent once per component lifetime; the stored flag is written only if not
        /// already set, which saves a write on repeated ban events.
        /// </summary>
        protected void OnUserBanned(object sender, BannedFrom e)
        {
            if (!banWasTracked)
            {
                TrackBanEvent(BaseBanAction.BAN_PLACED);
                if (storage != null && !storage.Get<bool>(IS_BANNED_KEY, false))
                {
                    storage.Set(IS_BANNED_KEY, true);
                    storage.Save();
                }
                banWasTracked = true;
            }
        }

        #endregion

        #region Social

        /// <summary>
        /// Enums are cast to int, and gamer_id is "N/A" for logouts and anonymous logins.
        /// </summary>
        protected virtual void TrackConnectToSocialNetwork(BaseConnectionState state, BaseSocialNetwork network, string userid)
        {
            TrackEvent(51820, new { event_type = (int)state, social_network = (int)network, gamer_id = userid });
        }

        /// <summary>
        /// Only the four listed resolutions change the pending trigger; any other value leaves an
        /// earlier trigger in place. The trigger is consumed by the next successful login.
        /// </summary>
        protected void Social_ConflictResolved(object sender, SocialComponent.ConflictResolution resolved)
        {
            if (resolved == SocialComponent.ConflictResolution.MergeToSns || resolved == SocialComponent.ConflictResolution.SwitchToSns)
            {
                nextInventoryStatus = BaseInventoryTrigger.PROFILE_CHANGE;
            }
            else if (resolved == SocialComponent.ConflictResolution.MergeToGuest || resolved == SocialComponent.ConflictResolution.Cancel)
            {
                nextInventoryStatus = BaseInventoryTrigger.CONNECT_TO_SNS;
            }
        }

        /// <summary>
        /// Decides whether an automatic login still counts as a connection worth tracking. Game
        /// Center counts when its credential string differs from the stored one, and it stores the
        /// new one as a side effect. Other networks count when a manual login of that network was
        /// left pending.
        /// </summary>
        protected bool IsNewSNS(SocialComponent.LoginEventData e)
        {
            if (e.Credential.CredentialType == CredentialType.gamecenter)
            {
                if (storage?.Get<string>(GAMECENTER_LAST_ACCOUNT_KEY, string.Empty) != e.Credential.ToString())
                {
                    storage.Set(GAMECENTER_LAST_ACCOUNT_KEY, e.Credential.ToString());
                    storage.Save();
                    return true;
                }
            }
            else if (storage?.Get<string>(SNS_PENDING_TRACKING_KEY, string.Empty) == e.Sns.ToString())
            {
                // The caller evaluates this only for automatic logins, so there it is true: an
                // automatic login of a network whose manual connect was never completed is
                // tracked.
                return e.AutoLogin;
            }

            return false;
        }

        protected void Social_LogoutEvent(object sender, SocialComponent.LoginEventData e)
        {
            // Only successful logouts are tracked; failed logouts send nothing.
            if (e.Result == SnsResult.Ok)
            {
                TrackConnectToSocialNetwork(BaseConnectionState.DISCONNECTED, GetSocialNetworkFromSns(e.Sns), "N/A");
            }
        }

        /// <summary>
        /// Connecting starts two loading timers and marks manual logins as pending. Failed or Ok
        /// then decides whether to track the connection and inventory. The first successful login
        /// with user info also tracks the friend list.
        /// </summary>
        protected void Social_LoginEvent(object sender, SocialComponent.LoginEventData e)
        {
            if (e.Result == SnsResult.Connecting)
            {
                // Both timers start without pausing in the background; the friend-list branch
                // below finishes one of them, and both are reset at the end of any non-Connecting
                // result.
                TrackLoadingTimeStarted(124906, false);
                TrackLoadingTimeStarted(124905, false);

                if (!e.AutoLogin)
                {
                    // Only manual logins are marked pending; IsNewSNS later recognizes this key
                    // for an automatic login of the same network.
                    storage.Set(SNS_PENDING_TRACKING_KEY, e.Sns.ToString());
                    storage.Save();
                }
                return;
            }

            if (e.Result == SnsResult.Failed || e.Result == SnsResult.Ok)
            {
                // Manual logins are always tracked. Automatic ones are tracked only when IsNewSNS
                // says so or a conflict left a pending inventory trigger. IsNewSNS runs only for
                // automatic logins because of short-circuiting.
                if (!e.AutoLogin || IsNewSNS(e) || nextInventoryStatus != 0)
                {
                    storage.Remove(SNS_PENDING_TRACKING_KEY);
                    storage.Save();

                    if (IsConnectToSocialNetworkTracked)
                    {
                        string userId = (e.Credential.CredentialType == CredentialType.anonymous) ? "N/A" : e.Credential.Username;
                        TrackConnectToSocialNetwork(e.Result == SnsResult.Ok ? BaseConnectionState.SUCCESSFUL : BaseConnectionState.FAILED, GetSocialNetworkFromSns(e.Sns), userId);
                    }

                    if (e.Result == SnsResult.Ok)
                    {
                        // Without a pending conflict trigger the inventory is tagged
                        // CONNECT_TO_SNS; the pending trigger is then cleared so it applies to one
                        // login only.
                        TrackInventoryStatus(nextInventoryStatus == 0 ? BaseInventoryTrigger.CONNECT_TO_SNS : nextInventoryStatus);
                        nextInventoryStatus = 0;
                    }
                }
            }

            // SDK will stream Friends, but the callback for login success will also come after that
            // FriendsListChanged will provide total friends count
            if (!friendListChangeTracked)
            {
                if (e.Result == SnsResult.Ok)
                {
                    // On success with user info, the timer finished is the one not finished in the
                    // other branches, so the two timers split success with friends from every
                    // other outcome.
                    SocialComponent.UserInfo userInfo = World.GetSocial().GetUserComponent<SocialComponent>()?.GetUserInfos(e.Sns);
                    if (userInfo != null)
                    {
                        TrackFriendListChange(e.Credential.Username, GetCredentialType(e.Credential.CredentialType), userInfo.Friends.Count);
                        friendListChangeTracked = true;
                        TrackLoadingTimeFinished(124905);
                    }
                    else
                    {
                        TrackLoadingTimeFinished(124906);
                    }
                }
                else
                {
                    TrackLoadingTimeFinished(124906);
                }
            }

            // Resets run after every non-Connecting result, including results other than Failed
            // and Ok, so a later login starts from zero.
            ResetLoadingTime(124906);
            ResetLoadingTime(124905);
        }

        public void TrackLoadingTimeStarted(uint actionId, bool pauseInBackground = true)
        {
            TrackingManager.TrackLoadingTimeStarted(actionId, pauseInBackground);
        }

        public void TrackLoadingTimeFinished(uint actionId)
        {
            TrackingManager.TrackLoadingTimeFinished(actionId);
        }

        public uint GetLoadingTime(uint actionId)
        {
            return TrackingManager.GetLoadingTime(actionId);
        }

        protected void ResetLoadingTime(uint actionId)
        {
            TrackingManager.ResetLoadingTime(actionId);
        }

        protected void PauseLoadingTime(uint actionId)
        {
            TrackingManager.PauseLoadingTime(actionId);
        }

        protected void ResumeLoadingTime(uint actionId)
        {
            TrackingManager.ResumeLoadingTime(actionId);
        }

        /// <summary>
        /// Only four networks are mapped; every other bridge value, such as Steam or Twitter if
        /// present in SnsBridge, returns 0.
        /// </summary>
        protected static BaseSocialNetwork GetSocialNetworkFromSns(SnsBridge network)
        {
            switch (network)
            {
                case SnsBridge.Facebook:
                    return BaseSocialNetwork.FACEBOOK;
                case SnsBridge.GameCenter:
                    return BaseSocialNetwork.GAME_CENTER;
                case SnsBridge.MicrosoftGraph:
                    return BaseSocialNetwork.MSN;
                case SnsBridge.GameAPI:
                    return BaseSocialNetwork.GOOGLE_PLAY_GAMES;
                default:
                    return 0;
            }
        }

        protected static BaseCredentialType GetCredentialType(CredentialType type)
        {
            BaseCredentialType realType;
            // The upper-cased enum name is matched against BaseCredentialType. An anonymous
            // credential falls back to ANONYMOUS when the name does not match, and anything
            // else returns 0.
            if (Enum.TryParse(type.ToString().ToUpper(), out realType))
            {
                return realType;
            }
            if (type == CredentialType.anonymous)
            {
                return BaseCredentialType.ANONYMOUS;
            }

            return 0;
        }

        #endregion

        #endregion
        #region METHODS (Server)

        /// <summary>
        /// Order matters: setting IsQueuedTrackingEnabled schedules the first send 15 seconds out,
        /// and the queue must exist before any event is added.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();
            RetryOnServerFailure = true;
            IsQueuedTrackingEnabled = true;
            pendingPackages = new Queue<EtsRequestMessage>();
        }

        protected override void OnDestroy()
        {
            // Retry is turned off first so failures during the final flush are not requeued. Each
            // loop pass dequeues one package, so the loop ends after one send per package, and
            // sends are not awaited.
            RetryOnServerFailure = false;
            while (pendingPackages.Count > 0)
            {
                SendQueuedPackageImmediately();
            }
            base.OnDestroy();
        }

        public override void OnConstantUpdate()
        {
            base.OnConstantUpdate();
            // Runs only on a server, with sending enabled and the interval due. It sends one
            // package per interval: 250 events with the default limits sit as 100, 100 and 50 and
            // need three intervals.
            if (!DisableServerTracking && World.IsServer() && IsQueuedTrackingEnabled && DateTime.UtcNow >= nextSendDate)
            {
                SendQueuedPackageImmediately();
                // The next date is set right after the send starts; a failure response later
                // pushes this date further back.
                RescheduleQueueSendDateIn(TimeSpan.FromSeconds(MinSecondsIntervalPerPackage));
            }
        }

        /// <summary>
        /// Adds an event to the queue for sending.  The queued events are sent periodically.
        /// </summary>
        /// <param name="eventId">The ID of the event</param>
        /// <param name="data">The data associated with the event and will be serialized as a string.</param>
        public void TrackServerEvent(uint eventId, object data)
        {
            if (!World.IsServer())
                throw new InvalidOperationException("Calling TrackServerEvent on client is forbidden");

            // Queued even when DisableServerTracking is set; such events wait until tracking is
            // re-enabled or OnDestroy flushes them.
            AddEventToQueue(new EtsRequestMessage.TrackingEvent()
            {
                Id = eventId,
                Data = data
            });
        }

        /// <summary>
        /// Instantly sends the event to the server without passing it through the queue.
        /// </summary>
        /// <param name="eventId">The ID of the event</param>
        /// <param name="data">The data associated with the event and will be serialized as a string.</param>
        /// <param name="skipQueue">
        /// Tracking events will be sent on their own without being queued with other events.
        /// This is more network intensive.
        /// </param>
        public void TrackServerEventImmediately(uint eventId, object data, bool skipQueue = false)
        {
            if (!World.IsServer())
                throw new InvalidOperationException("Calling TrackServerEvent on client is forbidden");

            if (skipQueue && !DisableServerTracking)
            {
                // A standalone package holding only this event, sent without touching the queue or
                // its lock.
                EtsRequestMessage package = new EtsRequestMessage(World, ServerEntityType);
                package.AddTrackingEvent(new EtsRequestMessage.TrackingEvent()
                {
                    Id = eventId,
                    Data = data
                });
                SendTrackingRequestAsync(World.GetOnlinePlatform().Federation, package, CancellationToken).FireAndForgetTask();
            }
            else
            {
                AddEventToQueue(new EtsRequestMessage.TrackingEvent()
                {
                    Id = eventId,
                    Data = data
                });

                // The head package is sent right away, and with it any other events already queued
                // in it. This event is in it unless full packages wait ahead of it.
                if (!DisableServerTracking)
                    SendQueuedPackageImmediately();
            }
        }

        /// <summary>
        /// Destroy any pending event.
        /// </summary>
        public void DestroyQueuedEvents()
        {
            // Only queued packages are cleared; a package already dequeued for sending is
            // unaffected.
            lock (pendingPackages)
            {
                pendingPackages.Clear();
            }
        }

        /// <summary>
        /// Adds an event to the queue for sending.
        /// </summary>
        /// <param name="eventToAdd">The event to queue</param>
        protected void AddEventToQueue(EtsRequestMessage.TrackingEvent eventToAdd)
        {
            lock (pendingPackages)
            {
                // An empty queue, or one whose last package is full, gets a fresh package holding
                // the event at its tail. Otherwise events go to the last package.
                if (pendingPackages.Count == 0 || pendingPackages.Last().EventsCount >= MaxEventsPerPackage)
                {
                    EtsRequestMessage package = new EtsRequestMessage(World, ServerEntityType);
                    package.AddTrackingEvent(eventToAdd);

                    pendingPackages.Enqueue(package);
                }
                else
                {
                    // by default all events get added to the last package on the queue (FIFO order of sending)
                    EtsRequestMessage package = pendingPackages.Last();
                    package.AddTrackingEvent(eventToAdd);

                    // The event is added before the size check, so the last package reaches
                    // exactly MaxEventsPerPackage before an empty package is appended after it.
                    // With the default of 100, the 100th event triggers the append.
                    if (package.EventsCount >= MaxEventsPerPackage)
                    {
                        // if the last package is full add a new package as the default queue at the end of the queue
                        pendingPackages.Enqueue(new EtsRequestMessage(World, ServerEntityType));
                    }
                }
            }
        }

        /// <summary>
        /// Attempts to send the first package in the queue to the server immediately.
        /// </summary>
        protected void SendQueuedPackageImmediately()
        {
            // The package is dequeued under the lock but sent outside it, so network work never
            // holds the lock.
            EtsRequestMessage package = null;
            lock (pendingPackages)
            {
                if (pendingPackages.Count > 0)
                {
                    package = pendingPackages.Dequeue();
                }
            }

            if (package != null)
            {
                // Not awaited: the outcome, including any requeue, is handled later in
                // SendTrackingRequestAsync.
                SendTrackingRequestAsync(World.GetOnlinePlatform().Federation, package, CancellationToken).FireAndForgetTask();
            }
        }

        protected void QueueFailedPackage(EtsRequestMessage package)
        {
            lock (pendingPackages)
            {
                // The failed package is copied into a new message and appended at the tail. It is
                // therefore retried only after every package already waiting, and new events join
                // it only while it is the last package and not full.
                EtsRequestMessage rejected = new EtsRequestMessage(package);
                pendingPackages.Enqueue(rejected);
            }
        }

        protected void RescheduleQueueSendDateIn(TimeSpan ts)
        {
            // Based on UtcNow, matching the UtcNow comparison in OnConstantUpdate.
            nextSendDate = DateTime.UtcNow.Add(ts);
        }

        /// <summary>
        /// Sends one package and reacts to its status. OK does nothing more. Listed ban codes
        /// requeue or delay further, 993 disables the queue, and rejected events, package or
        /// headers are dropped. Any other code, including a missing response, is requeued when
        /// retry is on.
        /// </summary>
        protected async Task SendTrackingRequestAsync(Federation federation, EtsRequestMessage package, CancellationToken ct)
        {
            try
            {
                HttpResponseMessage value = null;
                try
                {
                    package.Protocol = Federation.Protocol.HTTP;
                    value = await federation.SendRequest(package, ct);
                }
                catch (OnlineRequestFailedException e)
                {
                    // A failed request can still carry a response, and its status drives the
                    // switch; any other exception leaves value null.
                    value = e.Response;
                }
                catch (Exception) { }

                if (value == null || value?.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    // A missing response becomes status 0, which no case matches, so it takes the
                    // default path.
                    System.Net.HttpStatusCode status = value?.StatusCode ?? 0;

                    // Reschedule network call 15s later as failsafe
                    nextSendDate = nextSendDate.Add(TimeSpan.FromSeconds(MinSecondsIntervalPerPackage));

                    switch (status.ToInt())
                    {
                        case (int)TrackingHttpStatusCode.GGIbanned_RejectedByAdmin:
                        case (int)TrackingHttpStatusCode.GGIbanned_BlockedStopSending:
                            {
                                if (RetryOnServerFailure)
                                {
                                    QueueFailedPackage(package);
                                }
                                // exponentially delay network call by 30s 
                                nextSendDate = nextSendDate.Add(TimeSpan.FromSeconds(MinSecondsIntervalPerPackage * 2));
                                break;
                            }
                        case (int)TrackingHttpStatusCode.GGIbanned_BlockedDelete:
                            // exponentially delay network call by 45s 
                            nextSendDate = nextSendDate.Add(TimeSpan.FromSeconds(MinSecondsIntervalPerPackage * 3));
                            break;
                        case (int)TrackingHttpStatusCode.GGIbanned_BlockedDisableTracking:
                            //disable network calls
                            IsQueuedTrackingEnabled = false;
                            break;
                        case (int)TrackingHttpStatusCode.RejectedEvents:
                            // Rejected events, packages and headers are dropped with no requeue
                            // and no extra delay.
                            break;
                        case (int)TrackingHttpStatusCode.RejectedPackage:
                            break;
                        case (int)TrackingHttpStatusCode.RejectedHeaders:
                            break;
                        default:
                            if (RetryOnServerFailure)
                            {
                                QueueFailedPackage(package);
                            }
                            break;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception while reading the status or requeueing is logged as a warning and
                // the package is not sent again.
                Log.Warning("Issue during evaluating return code of the request", GS_TRACKING_LOG);
            }
        }
        #endregion
    }
}
