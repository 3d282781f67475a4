/*
 * Schedules reminder notifications on the device from a notification table, sends localized push
 * messages to other players, and records an analytics event for each launch that came from a
 * notification. OnStart does the wiring: it subscribes to load requests and records launch events.
 * Once per process it also loads the table, cancels notifications left from the last session, and
 * registers for remote notifications. A background task waits until the player level has loaded,
 * then hooks app minimize to ScheduleLocalNotifications and app resume to
 * CancelLocalNotifications. Due dates and delays are computed from building state, then handed to
 * the scheduler ordered by offset.
 */
using Game.Utils.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Game
{
    using EngineOnline.OnlinePlatform;
    using Ixtarex.Engine.UI.Diagnostics;
    using Utils;
    using Ixtarex.Engine;
    using Ixtarex.Engine.Notifications;
    using Ixtarex.Util;
    using System.Threading;
    using Game.Components;
    using Game.Online;
    using Data;
    using EngineOnline.Engine;
    using Notifications;

    [Component("Game Specific/Notification", false)]
    public class GameNotificationComponent : OnlineNotificationComponent
    {
        /// <summary>
        /// Resolved from the world's global components on every access rather than cached.
        /// </summary>
        GameMessagingManager _messagingManager {
            get {
                return World.GetGlobalComponent<GameMessagingManager>();
            }
        }

        /// <summary>
        /// Falls back to false when the settings, the settings component or its saved settings are
        /// missing, so scheduling stays off until settings exist.
        /// </summary>
        bool _enableNotification
        {
            get
            {
                return Ixtarex.Engine.GameApplication.Instance.Settings?.GetComponent<Components.Settings.GreaseSettingsComponent>()?.SavedSettings?.EnableNotification ?? false;
            }
        }

        /// <summary>
        /// Static, so it is shared by every instance and outlives a stop/start of the component. It
        /// is filled once under the _init guard and serves both as the scheduling templates and as
        /// the ID list for cancelling.
        /// </summary>
        private static List<LocalNotification> _localNotifications = new List<LocalNotification>();

        #region Notifications scheduling

        /// <summary>
        /// Keyed by LocalNotification instance. Both maps are replaced wholesale on each refresh,
        /// and being static they keep the last computed set for any instance.
        /// </summary>
        private static Dictionary<LocalNotification, DateTime> _pendingNotificationsAtDate = new Dictionary<LocalNotification, DateTime>();
        private static Dictionary<LocalNotification, TimeSpan> _pendingNotificationsWithDelay = new Dictionary<LocalNotification, TimeSpan>();

        #endregion

        // Make sure that the Scheduled Notification is assigned only in one place
        private static bool _init = false;

        public void RegisterPushNotificationTransport()
        {
            var auth = World.GetAuthentication();
            // The credential is read now, at call time. The task is not awaited.
            MoreAsync.FireAndForgetTask(RegisterPushNotificationTransportTask(auth.FedId), StackTracer.CurrentFilePath(), StackTracer.CurrentMethodName(), StackTracer.CurrentLineNumber()); // Fire and forget - we do not know what would happen on login
        }

        async Task RegisterPushNotificationTransportTask(Credential credential)
        {
        }

        /// <summary>
        /// The notification wait task starts before the per-process setup, so the minimize and
        /// resume hooks do not depend on the table having loaded.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            _StartNotifications();

            GameClientComponent.LoadRequested += OnLoadRequested;
            OnSynchronizationStarted();
            OnSynchronizationReady();

            // _init is static, so a later OnStart, even on a new instance, skips loading the table
            // and registering for remote notifications.
            if (!_init)
            {
                // Instantiate the LocalNotifications once from the NotificationTable.
                Game.Components.Scene.GameDataComponent.SafeLoader.OnLoad(this, (cmp) =>
                {
                    // This runs in the game-data load callback. Cancelling comes after the list is
                    // filled because, off iOS, CancelLocalNotifications cancels by the IDs in
                    // _localNotifications.
                    foreach (var localNotif in Data.Notifications.LocalNotificationTable)
                    {
                        LocalNotification notif = new LocalNotification(localNotif);
                        _localNotifications.Add(notif);
                    }

                    // Clear the previous session local notifications.
                    CancelLocalNotifications();
                });

                // We need to call this method only once
                MoreAsync.FireAndForgetTask(RegisterForRemoteNotificationsAsync(World.CancellationToken), StackTracer.CurrentFilePath(), StackTracer.CurrentMethodName(), StackTracer.CurrentLineNumber());

                // Set at once rather than inside the callback, so the guard holds even before game
                // data has loaded.
                _init = true;
            }
        }

        bool _isFirstInit = true;
        Task _initTask = null;
        CancellationTokenSource _initCts = null;
        void _StartNotifications()
        {
            // A non-null _initTask means a wait is already running, so repeated starts create no
            // second task until _StopNotifications clears it.
            if (_initTask == null)
            {
                _initCts = new CancellationTokenSource();
                _initTask = InitNotificationsDelegates(_initCts.Token);
                MoreAsync.FireAndForgetTask(_initTask, StackTracer.CurrentFilePath(), StackTracer.CurrentMethodName(), StackTracer.CurrentLineNumber());
            }
        }

        /// <summary>
        /// Cancels the wait and swallows only the cancellation. The fields are cleared after the
        /// await, so a start issued before that point sees a task and does nothing.
        /// </summary>
        async void _StopNotifications()
        {
            if (_initTask != null)
            {
                _initCts.Cancel();

                try
                {
                    await _initTask;
                }
                catch (OperationCanceledException) { }
                _initTask = null;
                _initCts = null;
            }
        }

        async Task InitNotificationsDelegates(CancellationToken ct)
        {
            var clientComponent = World.GetClient() as GameClientComponent;
            await clientComponent.WaitForPlayerLevelLoadedAsync(ct);

            // Handlers are attached only if the level reports loaded after the wait. A minimize
            // before that schedules nothing.
            if (clientComponent.IsPlayerLevelLoaded)
            {
                GameApplication.Instance.AppMinimized += ScheduleLocalNotifications;
                GameApplication.Instance.AppResumed += CancelLocalNotifications;
            }
        }

        void OnSynchronizationStarted()
        {
            // Register for push notifications
            RegisterPushNotificationTransport();
        }

        public override void OnStop()
        {
            _StopNotifications();

            base.OnStop();

            // Unregister CancelLocalNotifications to AppResume
            GameApplication.Instance.AppMinimized -= ScheduleLocalNotifications;
            GameApplication.Instance.AppResumed -= CancelLocalNotifications;

            GameClientComponent.LoadRequested -= OnLoadRequested;
        }

        protected override void OnSystemDeviceTokenReceived(object sender, string token)
        {
            base.OnSystemDeviceTokenReceived(sender, token);
        }

        void OnSynchronizationReady()
        {
            // Track notifications
            int index = 0;

            // index counts every launch notification, not only the recorded ones, so
            // notificationId matches the entry's list position; a third entry is sent with id 2
            // even if the first two were skipped.
            foreach (var notification in System.LaunchNotifications)
            {
                if (notification.WasAppLaunchedFromNotification || notification.WasInBackground)    // On Android if the app was in background -> the user must of clicked on the notification
                {
                    new Ixtarex.DeltaDNA.GameEvent("notificationOpened").AddPlayerProgress(World)
                        .AddParam("notificationId", index)
                        .AddParam("notificationLaunch", true)
                        .AddParam("notificationName", notification.Message)
                        .AddParam("communicationSender", notification.Type.ToString())
                        .Record();
                }

                ++index;
            }
        }

        void OnLoadRequested(object sender, GameClientComponent.LoadRequestArgs args)
        {
            RefreshLocalNotifications(args);
        }

        #region Push notifications

        public void SendPushNotification(Credential targetCredential, Session session, string locTable, string messageKey)
        {
            // Runs in the background, tied to the world's cancellation token.
            MoreAsync.FireAndForgetTask(SendPushNotificationTask(World.CancellationToken, session, targetCredential, locTable, messageKey), StackTracer.CurrentFilePath(), StackTracer.CurrentMethodName(), StackTracer.CurrentLineNumber());
        }

        async Task SendPushNotificationTask(CancellationToken ct, Session session, Credential targetCredential, string locTable, string messageKey)
        {
            // A message is posted only when the profile yields a language and that language's
            // table contains messageKey, with one post per transport in list order. Any exception
            // ends the method, so transports after a failed post are not tried.
            try
            {
                RemotePlayerInfo playerInfo = await GetPlayerInfo(ct, session, targetCredential.FormattedCredential);
                if (playerInfo.language != null)
                {
                    StringTable table = World.GetLocalizationFormatter().GetTable(playerInfo.language, locTable);
                    if (table != null && table.StringMap.ContainsKey(messageKey))
                    {
                        string message = table.StringMap[messageKey];
                        foreach (var transport in playerInfo.availableTransports)
                        {
                            await _messagingManager.PostMessage(targetCredential, ct, message, transport);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Defaults are a null language and an empty list, so callers can iterate transports
        /// without a null check.
        /// </summary>
        class RemotePlayerInfo
        {
            public LanguageInfo language = null;
            public List<MessagingTransportType> availableTransports = new List<MessagingTransportType>() { };
        }

        async Task<RemotePlayerInfo> GetPlayerInfo(CancellationToken ct, Session session, string credential)
        {
            RemotePlayerInfo playerInfo = new RemotePlayerInfo();
            try
            {
                // Requests the language and available_transports profile fields for the
                // credential; only the first element of the returned JSON array is read.
                string jsonStringResult = await session.GetService<StorageService>().GetBatchProfiles(credential, "language,available_transports", ct);
                if (!String.IsNullOrEmpty(jsonStringResult))
                {
                    var resultArray = Newtonsoft.Json.Linq.JArray.Parse(jsonStringResult);
                    if (resultArray != null && resultArray.Count > 0 && resultArray[0].HasValues)
                    {
                        // Language
                        string languageCode = resultArray[0]["language"].ToString();
                        playerInfo.language = LanguageInfo.FindLanguage(languageCode, null);

                        // Available transports
                        var transports = resultArray[0]["available_transports"];
                        if (transports != null)
                        {
                            foreach(var transport in transports)
                            {
                                // Transport names are parsed into the enum ignoring case. An
                                // unknown name throws into the catch below, which returns the info
                                // with the language and any transports already parsed.
                                playerInfo.availableTransports.Add((MessagingTransportType) Enum.Parse(typeof(MessagingTransportType), transport.ToString(), true));
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return playerInfo;
        }
        #endregion Push notifications

        void RefreshLocalNotifications(GameClientComponent.LoadRequestArgs args)
        {
            // Only refresh for the player's own city once its initial load is done
            if (!(args.IsTycoon && !args.VisitPlayer) || !args.IsInitialLoad)
            {
                return;
            }

            //Cache every Building in this World
            List<Components.Gameplay.Buildings.Generic.BuildingComponent> cachedBuildings = World.GetMap().GetBuildings(false).ToList();

            // Fresh maps drop notifications that are no longer due.
            _pendingNotificationsAtDate = new Dictionary<LocalNotification, DateTime>();
            _pendingNotificationsWithDelay = new Dictionary<LocalNotification, TimeSpan>();
            foreach (var localNotif in _localNotifications)
            {
                DateTime idealTime = localNotif.GetNextDate(cachedBuildings);
                // Only future dates are kept. If the same instance is seen again, the earliest
                // date wins.
                if (idealTime > DateTime.UtcNow)
                {
                    if (_pendingNotificationsAtDate.ContainsKey(localNotif))
                    {
                        if (idealTime < _pendingNotificationsAtDate[localNotif])
                        {
                            _pendingNotificationsAtDate[localNotif] = idealTime;
                        }
                    }
                    else
                    {
                        _pendingNotificationsAtDate.Add(localNotif, idealTime);
                    }
                }

                // The delay is evaluated separately, so one notification can appear in both maps.
                TimeSpan delay = localNotif.GetNextDelay(cachedBuildings);
                if (delay > TimeSpan.Zero)
                {
                    if (_pendingNotificationsWithDelay.ContainsKey(localNotif))
                    {
                        if (delay < _pendingNotificationsWithDelay[localNotif])
                        {
                            _pendingNotificationsWithDelay[localNotif] = delay;
                        }
                    }
                    else
                    {
                        _pendingNotificationsWithDelay.Add(localNotif, delay);
                    }
                }
            }
        }

        public void ScheduleLocalNotifications()
        {
            // With the setting off, nothing is refreshed or scheduled.
            if (_enableNotification == false)
            {
                return;
            }

            var client = World.GetGameClient();

            // The refresh rebuilds the pending maps from the current client state, using the same
            // filter as a load request.
            RefreshLocalNotifications(new GameClientComponent.LoadRequestArgs(client.VisitAI, client.VisitedPlayer, client.IsTycoon, client.InitialLoadCompleted));
            ReadyToSchedule = true;

            // Recalculate the shortest remaining time to triggering the notification with ideal time
            MoreLinq.ForEach(_pendingNotificationsAtDate, n => n.Key.Offset = n.Value - DateTime.UtcNow);

            // Recalculate the shortest remaining time to triggering the notification with delay
            MoreLinq.ForEach(_pendingNotificationsWithDelay, n => n.Key.Offset = n.Value);

            // Union the notifications together and Order them by offset
            IOrderedEnumerable<LocalNotification> unionedNotifications = _pendingNotificationsAtDate.Select(d => d.Key).ToList().Union(_pendingNotificationsWithDelay.Select(d => d.Key).ToList()).OrderBy(n => n.Offset);

            // Offsets were set above, date-based first, then delay-based, so a notification in
            // both maps takes its delay: a date 3h away and a 1h delay give Offset 1h. Sorting by
            // offset then orders the badges.
            int notificationNumber = 1;
            foreach (var localNotif in unionedNotifications)
            {
                // Ideal time notifications
                if (_pendingNotificationsAtDate.ContainsKey(localNotif) && _pendingNotificationsAtDate[localNotif] > DateTime.UtcNow)
                {
                    NotificationArgs notification = new NotificationArgs()
                    {
                        Offset = localNotif.Offset,
                        Message = localNotif.data.Message.LocString(),
                        Key = localNotif.data.NotifID,
                        IconBadgeNumber = notificationNumber,
                        Data = new Newtonsoft.Json.Linq.JObject()
                    };
                    // The payload's type field carries the notification ID.
                    notification.Data["type"] = notification.Key;

                    Scheduler.Schedule(notification);

                    // The badge advances only when something is scheduled, so badges run 1, 2, 3
                    // in offset order.
                    notificationNumber++;
                }
                // Notification with Delay
                else if (_pendingNotificationsWithDelay.ContainsKey(localNotif))
                {
                    NotificationArgs notification = new NotificationArgs()
                    {
                        Offset = localNotif.Offset,
                        Message = localNotif.data.Message.LocString(),
                        Key = localNotif.data.NotifID,
                        IconBadgeNumber = notificationNumber,
                        Data = new Newtonsoft.Json.Linq.JObject()
                    };
                    notification.Data["type"] = notification.Key;

                    Scheduler.Schedule(notification);

                    notificationNumber++;
                }
            }
        }

        /// <summary>
        /// Debug entry point that is silently a no-op when there is no world or component.
        /// </summary>
        [Debug("Notifications")]
        public static void TriggerLocalNotificationsNormally()
        {
            GameDll.World?.GetGlobalComponent<GameNotificationComponent>()?.ScheduleLocalNotifications();
        }

        /// <summary>
        /// Schedules every table entry 10 seconds out with badge 1, ignoring building state and the
        /// pending maps; only the setting gates it.
        /// </summary>
        public void CheatScheduleLocalNotificationsNow()
        {
            if (_enableNotification == false)
            {
                return;
            }

            // Schedule the Scheduled notifications
            foreach (var localNotif in _localNotifications)
            {
                NotificationArgs notification = new NotificationArgs()
                {
                    Offset = TimeSpan.FromSeconds(10),
                    Message = localNotif.data.Message.LocString(),
                    Key = localNotif.data.NotifID,
                    IconBadgeNumber = 1,
                    Data = new Newtonsoft.Json.Linq.JObject()
                };
                
                notification.Data["type"] = notification.Key;

                Scheduler.Schedule(notification);
            }
        }

        [Debug("Notifications")]
        public static void TriggerLocalNotificationsNow()
        {
            GameDll.World?.GetGlobalComponent<GameNotificationComponent>()?.CheatScheduleLocalNotificationsNow();
        }

        void CancelLocalNotifications()
        {
            // on iOS => all scheduled and delivered notifications
            if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.iOS)
            {
                Scheduler.CancelAll();
            }
            else
            {
                foreach (var localNotif in _localNotifications)
                {
                    Scheduler.Cancel(localNotif.data.NotifID);
                }
            }

            System.BadgeNumber = 0;
        }
    }
}
