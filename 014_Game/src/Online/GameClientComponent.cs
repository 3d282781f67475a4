
/*
 * Runs the client's online startup and its level loading. OnStart launches ConnectAsync once, and
 * ConnectAsync runs a fixed chain of steps through TaskProcessor.ExecuteUntilSuccess: a server
 * status check, online platform initialization, an age gate, an anonymous session, and then
 * loading the local player's tycoon. Tycoon and race loads both raise LoadRequested and hold a
 * one-slot semaphore around the level load. A tycoon load completes a TaskCompletionSource that
 * other code can await through WaitForPlayerLevelLoadedAsync. Outside code must supply
 * PromptHandler before any startup prompt can show, and static events hand upgrade, maintenance
 * and visit decisions to listeners, which call back to resume startup.
 */
namespace Game.Online
{
    using Ixtarex.Aspects;
    using Ixtarex.Logs;
    using Ixtarex.Engine.UI.Diagnostics;
    using System;
    using Ixtarex.Engine;
    using Newtonsoft.Json.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using EngineOnline;
    using EngineOnline.OnlinePlatform;
    using Game.Prompt;
    using System.IO;
    using Game.Components.PlayerProfile;
    using Game.Components.Scene;
    using EngineOnline.Engine;
    using Game.Utils;
    using Game.Utils.Extensions;
    using Ixtarex.Util;
    using Ixtarex.Rpc.Core;
    using Portal.Common;
    using Ixtarex.Sequences;
    using static EngineOnline.OnlinePlatform.Configuration;

    [Component("Online/Client Component", false)]
    [Scriptable]
    public class GameClientComponent : ClientComponent, IFastAccess
    {
        /// <summary>
        /// Set to true only in OnLevelLoaded, after the first successful tycoon load, and never
        /// reset here. GetCustomLevelArguments gates fast loading on it, and OnLoadRequested
        /// reports every load before it as the initial load.
        /// </summary>
        public bool InitialLoadCompleted { get; private set; } = false;
        public bool AllowLaunchOffline { get => false; }

        /// <summary>
        /// Raised through OnVisitPlayer by LoadTycoonLevelAsync just before the level loads.
        /// VisitPlayer is true when the credential being loaded differs from the local one.
        /// </summary>
        public class VisitPlayerArgs : EventArgs
        {
            public bool VisitPlayer { get; }
            public VisitPlayerArgs(bool visit)
            {
                VisitPlayer = visit;
            }
        }

        [Debug("Profiling")]
        public static bool FAST_LOAD { get; set; } = true;

        public delegate void ConnectedToServerDelegate(object sender, EventArgs args);

        /// <summary>
        /// Listeners get a callback for the player's answer plus a flag. In ShowOptionalUpdate and
        /// ShowMaintenanceNotice the callback resumes startup; in the mandatory and blocking
        /// variants it never does.
        /// </summary>
        public delegate void OnUpgradeDelegate(Action<bool> response, bool isMandatory);
        public delegate void OnMaintenanceDelegate(Action<bool> response, bool isBlocking);
        public delegate void VisitPlayerDelegate(object sender, VisitPlayerArgs args);

        public static event OnUpgradeDelegate OnUpgrade;
        public static event OnMaintenanceDelegate OnMaintenance;
        public static event VisitPlayerDelegate OnVisitPlayer;
        /// <summary>
        /// Raised by OnLoadRequested before every race and tycoon load, after scheduled updates are
        /// cancelled.
        /// </summary>
        public static event EventHandler<LoadRequestArgs> LoadRequested;
        /// <summary>
        /// Raised from OnCreate, so only handlers attached before creation see it.
        /// </summary>
        public event EventHandler<EventArgs> DisplayNotEnoughSpaceError;
        /// <summary>
        /// Raised by ShowAgeGate when no age is known; startup then waits until
        /// LegalManagerComponent.OnAgeSet reports an age above zero.
        /// </summary>
        public event EventHandler OnPreConnectUpdate;

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this reads as (loaded credential differs from
        /// local AND a tycoon has been loaded) OR the NPC gym is the current level. Before any
        /// tycoon load, only VisitAI can make it true. Credentials are compared by their string
        /// form.
        /// </summary>
        public bool VisitedPlayer => (string)LocalPlayerFedId != (string)CurrentPlayerFedId && _currentPlayer.HasValue || VisitAI;
        /// <summary>
        /// Assigned only in the non-AI branch of LoadTycoonLevelAsync, so loading the AI friend
        /// leaves the previous player in place.
        /// </summary>
        private Credential? _currentPlayer;
        private Credential? _localPlayer;
        private IPromptHandler promptHandler;
        /// <summary>
        /// Lazily cached from the authentication FedId.
        /// </summary>
        public Credential? LocalPlayerFedId
        {
            get
            {
                // Refetches while nothing is cached or the cached credential has the default
                // CredentialType, so an empty credential read before login is replaced on a later
                // read.
                if (!_localPlayer.HasValue || _localPlayer.Value.CredentialType == default(CredentialType))
                {
                    _localPlayer = base.World.GetAuthentication().FedId;
                }

                return _localPlayer;
            }
        }

        public Credential? CurrentPlayerFedId
        {
            get
            {
                // Falls back to the local player until a tycoon load sets _currentPlayer.
                Credential? c = _currentPlayer;
                return c.HasValue ? c.GetValueOrDefault() : LocalPlayerFedId;
            }
        }

        public event EventHandler PlayerLevelLoaded;
        public bool VisitAI => base.World.CurrentLevelPath == "Scenes/gyms/proto_actionphase/gym_proto_actionphase_npc.level";
        /// <summary>
        /// True both for the tycoon template and for the NPC gym used when visiting the AI friend.
        /// </summary>
        public bool IsTycoon => base.World.CurrentLevelPath == "Scenes/templates/actionphase_tycoon.level" || base.World.CurrentLevelPath == "Scenes/gyms/proto_actionphase/gym_proto_actionphase_npc.level";
        /// <summary>
        /// Replaced from the profile's MatchersProfileSection on every non-AI tycoon load. It is
        /// null until the first such load, and an AI load leaves the old value in place.
        /// </summary>
        public JObject CurrentMatchers = null;

        /// <summary>
        /// Replaced at the start of every LoadTycoonAsyncTask after the previous instance is
        /// cancelled. Waiters on an older load therefore see cancellation instead of hanging.
        /// </summary>
        private TaskCompletionSource<bool> _playerLevelLoaded = new TaskCompletionSource<bool>();
        /// <summary>
        /// True only when the latest load's task finished with a result; a cancelled or pending
        /// task reads as false.
        /// </summary>
        public bool IsPlayerLevelLoaded => _playerLevelLoaded?.Task?.Status == TaskStatus.RanToCompletion;

        /// <summary>
        /// Captures the task current at call time. If a new tycoon load starts afterwards, the
        /// returned task ends cancelled.
        /// </summary>
        public Task WaitForPlayerLevelLoadedAsync(CancellationToken ct) => _playerLevelLoaded.Task.WithCancellation(ct);

        /// <summary>
        /// A new context is built on each read, so it carries the current values of the three
        /// flags.
        /// </summary>
        public override Ixtarex.LogContext LocalLogContext => new Ixtarex.LogContext("GameClientComponent", new { InitialLoadCompleted, VisitAI, IsTycoon });

        public bool IgnoreConnectionError = false;
        /// <summary>
        /// Set in OnCreate from the disk space check: true stops the rest of creation.
        /// </summary>
        public bool NotEnoughSpaceError = false;

        /// <summary>
        /// Backing values for the debug log toggles below. Each setter stores its value and then
        /// passes it, with the matching LogLevel, to UpdateLogLevel.
        /// </summary>
        private static bool _client_fatal = true;
        private static bool _client_error = true;
        private static bool _client_warning = true;
        private static bool _client_info = true;
        private static bool _client_debug = true;
        private static bool _client_server = true;

        [Debug("DebugLog")]
        public static bool CLIENT_FATAL
        {
            get => _client_fatal;
            set
            {
                _client_fatal = value;
                UpdateLogLevel(LogLevel.Fatal, value);
            }
        }
        [Debug("DebugLog")]
        public static bool CLIENT_ERROR
        {
            get => _client_error;
            set
            {
                _client_error = value;
                UpdateLogLevel(LogLevel.Error, value);
            }
        }
        [Debug("DebugLog")]
        public static bool CLIENT_WARNING
        {
            get => _client_warning;
            set
            {
                _client_warning = value;
                UpdateLogLevel(LogLevel.Warning, value);
            }
        }
        [Debug("DebugLog")]
        public static bool CLIENT_INFO
        {
            get => _client_info;
            set
            {
                _client_info = value;
                UpdateLogLevel(LogLevel.Info, value);
            }
        }
        [Debug("DebugLog")]
        public static bool CLIENT_DEBUG
        {
            get => _client_debug;
            set
            {
                _client_debug = value;
                UpdateLogLevel(LogLevel.Debug, value);
            }
        }
        [Debug("DebugLog")]
        public static bool CLIENT_SERVER
        {
            get => _client_server;
            set
            {
                _client_server = value;
                UpdateLogLevel(LogLevel.Server, value);
            }
        }

        /// <summary>
        /// Makes OnStart start ConnectAsync only the first time it runs.
        /// </summary>
        private bool shouldConnect = true;
        /// <summary>
        /// Created unstarted, so IsCompleted stays false until something starts and finishes it.
        /// OnLoadRequested swaps in a fresh unstarted task only once the current one has completed.
        /// </summary>
        public Task LoadLevelAndSyncTask = new Task(() => { });
        /// <summary>
        /// Initial count 1, so only one profile-section holder at a time. SemaphoreSlim is given no
        /// maximum, so an unmatched Release would let two callers in at once.
        /// </summary>
        private SemaphoreSlim profileSectionSem = new SemaphoreSlim(1);
        private bool initialConnection = true;

        /// <summary>
        /// Debug commands that forward to the shared GameApplication.sLoadingTracker.
        /// </summary>
        [Debug("Debug")]
        public static void PrintLog() => GameApplication.sLoadingTracker.PrintLog();

        [Debug("Debug")]
        public static void PrintScopes() => GameApplication.sLoadingTracker.PrintScopes();

        [Debug("Debug")]
        public static void ClearLog() => GameApplication.sLoadingTracker.ClearLog();

        [Debug("Debug")]
        public static void ClearScopes() => GameApplication.sLoadingTracker.ClearScopes();

        public class SessionEventArgs : EventArgs
        {
            public Session session;
        }

        #region GameComponent

        /// <summary>
        /// Debug preferences are applied to the arguments and Crashlytics is initialized before
        /// base.OnCreate runs.
        /// </summary>
        protected override void OnCreate()
        {
            Components.Util.GameDebugAppPreferenceComponent appComp = GameApplication.Instance.Settings.GetComponent<Components.Util.GameDebugAppPreferenceComponent>();
            appComp.ApplySettingsToArgs();
            Ixtarex.Firebase.Crashlytics.FirebaseCrashlyticsManager.Instance.Init();

            base.OnCreate();

            // When available space is under this threshold, creation stops early: no lifecycle
            // handlers are attached and no language detection runs.
            if (PlatformInfo.GetDiskSpaceInfo().Available < 5000000)
            {
                DisplayNotEnoughSpaceError?.Invoke(this, new EventArgs());
                NotEnoughSpaceError = true;
                return;
            }

            NotEnoughSpaceError = false;

            base.World.AppResumed += World_AppResumed;
            base.World.AppMinimized += World_AppMinimized;
            base.World.AppFocusGained += World_AppFocusGained;
            base.World.AppFocusLost += World_AppFocusLost;

            UpdateLogLevel();

            // The device language is applied only when localization reports that a language choice
            // is still needed.
            if (this.World.GetLocalization().LanguagePromptNeeded)
            {
                DetectDeviceLanguage();
            }
        }

        /// <summary>
        /// Shows the ban prompt over and over until the token is cancelled. Every pass ends by
        /// opening customer care with ban type 0, whatever button was pressed. Any exception,
        /// including the cancellation thrown by the prompt, is swallowed, and the loop condition
        /// then ends the method.
        /// </summary>
        private async Task ShowBanMessage(BannedFrom e, CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    // The message is localized again on each pass, so a language change between
                    // passes takes effect.
                    string message = e.GetLocalizedMessage(this.World.GetLocalization().Language.LanguageCode);

                    await PromptHandler.ShowPromptAsync(new Game.Prompt.Prompt(new Button("settings.GENERAL_COMMUNITY_CUSTOMERCARE", ResultValue.PromptResult.Accept, Button.ButtonType.Green), null, "", "", message, false, ResultValue.PromptResult.Cancel), ct);

                    this.World.GetGlobalComponent<BrowserComponent>()?.ShowCustomerCareWithBANType(0);
                }
                catch
                {
                }
            }
        }

        public override void OnStart()
        {
            base.OnStart();

            if (shouldConnect)
            {
                // Not awaited. ConnectAsync handles its own retries through ExecuteUntilSuccess,
                // and the component token ends it when the component is torn down.
                ConnectAsync(CancellationToken).FireAndForgetTask();
                shouldConnect = false;
            }
        }

        /// <summary>
        /// Detaches the same four lifecycle handlers that OnCreate attached. The alert handler is
        /// removed only when the messaging AlertsComponent can still be found.
        /// </summary>
        protected override void OnDestroy()
        {
            base.World.AppResumed -= World_AppResumed;
            base.World.AppMinimized -= World_AppMinimized;
            base.World.AppFocusGained -= World_AppFocusGained;
            base.World.AppFocusLost -= World_AppFocusLost;

            AlertsComponent alert = World.GetMessaging().GetUserComponent<AlertsComponent>();
            if (alert != null)
            {
                alert.NewAlert -= this.Alert_NewAlert;
            }

            base.OnDestroy();
        }

        #endregion

        private static void UpdateLogLevel(LogLevel level, bool value)
        {
        }

        private static void UpdateLogLevel()
        {
        }

        /// <summary>
        /// Callers must pair this with LeaveProfileSection in a finally block, as both level
        /// loaders do, or later loads wait forever.
        /// </summary>
        public Task EnterProfileSectionAsync(CancellationToken ct) => profileSectionSem.WaitAsync(ct);
        public void LeaveProfileSection() => profileSectionSem.Release();

        /// <summary>
        /// A failed session throws its exception so ExecuteUntilSuccess can retry. A ban first
        /// blocks inside ShowBanMessage until the token is cancelled, so the rethrow comes only
        /// after that.
        /// </summary>
        private async Task OpenSession(CancellationToken ct)
        {
            ResultWithException result = await World.GetAuthentication().OpenAnonymousSession(ct);
            if (!result)
            {
                //Session Failed
                if (result.Exception is UserBannedException banException)
                { //Check Ban
                    await ShowBanMessage(banException.BanInfo, ct);
                }
                throw result.Exception;
            }

            // The NewAlert handler is attached only after a session is open, because the alerts
            // component belongs to the signed-in user.
            AlertsComponent alert = await World.GetMessaging().GetUserComponentAsync<AlertsComponent>(ct);

            alert.NewAlert += this.Alert_NewAlert;
        }

        /// <summary>
        /// Alerts other than the Connection type are ignored.
        /// </summary>
        private void Alert_NewAlert(object sender, Alert alert)
        {
            if (alert.Type == AlertType.Connection)
            {
                this.ShowMultipleConnectionMessage(alert, CancellationToken).FireAndForgetTask();
            }
        }

        /// <summary>
        /// Profile saving is turned off before the prompt appears and is not turned back on here.
        /// Choosing Close kills the app.
        /// </summary>
        private async Task ShowMultipleConnectionMessage(Alert alert, CancellationToken ct)
        {
            var promptParams = new PromptParams(World.GetGameClient().PromptHandler, "menu.MULTIPLE_CONNECTION_TITLE", null, "menu.MULTIPLE_CONNECTION_DESC");
            var promptData = new Game.Prompt.Prompt(
                        new[] { Button.Close() },
                        null, promptParams.Title, promptParams.SubTitle, promptParams.Message,
                        false,
                        ResultValue.PromptResult.Cancel,
                        false);
            var profile = World.GetPlayerProfile();
            profile.DisableSave();

            ResultValue result = await PromptHandler.ShowPromptAsync(promptData, ct);
            if (result.Result == Game.Prompt.ResultValue.PromptResult.Close)
            {
                this.World.KillApp();
            }
        }

        /// <summary>
        /// Runs the startup steps in order, each retried by ExecuteUntilSuccess. Error prompts need
        /// PromptHandler, so a null handler is waited for first.
        /// </summary>
        private async Task ConnectAsync(CancellationToken cancellationToken)
        {
            if (this.PromptHandler == null)
            {
                var tcs = new TaskCompletionSource<IPromptHandler>();
                // A local function is used so the same delegate can be removed in the finally
                // block. The wait ends on the first PromptHandler change, which NotifySet reports.
                void eventHandler(Component sender, string propertyName)
                {
                    if (propertyName == nameof(PromptHandler))
                    {
                        tcs.TrySetResult(this.PromptHandler);
                    }
                }
                try
                {
                    this.PropertyChanged += eventHandler;
                    await tcs.Task.WithCancellation(cancellationToken);
                }
                finally
                {
                    this.PropertyChanged -= eventHandler;
                }
            }
            // One prompt configuration is shared by every startup step.
            var promptParams = PromptParams.UnexpectedError(this.PromptHandler, false);

            // The order matters: the age gate runs before the session opens, and the session must
            // exist before LoadTycoonAsync reads the authentication FedId.
            await TaskProcessor.ExecuteUntilSuccess(
                this.ShowEveStatus,
                promptParams, cancellationToken);

            await TaskProcessor.ExecuteUntilSuccess(
                async ct => await this.World.GetOnlinePlatform().InitializeAsync(ct),
                promptParams, cancellationToken);

            await TaskProcessor.ExecuteUntilSuccess(
                this.ShowAgeGate,
                promptParams, cancellationToken);

            await TaskProcessor.ExecuteUntilSuccess(
                OpenSession,
                promptParams, cancellationToken);

            // The lambda ignores its own token and passes the outer one. FedId is read on each
            // attempt. LoadTycoonAsync also runs its own prompt-and-retry loop for RPC failures.
            await TaskProcessor.ExecuteUntilSuccess(
                async ct => await LoadTycoonAsync(World.GetAuthentication().FedId, true, cancellationToken),
                promptParams, cancellationToken);
        }

        /// <summary>
        /// Maps the server's config status to a UI flow, then waits on eveStatusTaskSource. For the
        /// notice and optional cases the source completes when the listener calls back. For the
        /// blocking and mandatory cases nothing here completes it, so startup stops at the final
        /// await. Exceptions other than UpgradeRequiredException propagate to ExecuteUntilSuccess.
        /// </summary>
        private async Task ShowEveStatus(CancellationToken ct)
        {
            TaskCompletionSource<bool> eveStatusTaskSource = new TaskCompletionSource<bool>();

            // Defaults to None, so an unrecognised status lets startup continue.
            ConfigStatus status = ConfigStatus.None;
            try
            {
                // Uses the world token rather than the step's ct.
                status = await World.GetOnlinePlatform().Federation.GetEveStatus(World.CancellationToken);
            }
            catch (UpgradeRequiredException)
            {
                status = ConfigStatus.UpgradeRequired;
            }

            switch (status)
            {
                case ConfigStatus.Maintenance:
                case ConfigStatus.MaintenanceNotice:
                    ShowMaintenanceNotice(eveStatusTaskSource);
                    break;

                case ConfigStatus.MaintenanceBlock:
                    await ShowMaintenanceBlock(ct, eveStatusTaskSource);
                    break;

                case ConfigStatus.Optional:
                case ConfigStatus.OptionalWithWifi:
                    ShowOptionalUpdate(eveStatusTaskSource);
                    break;

                case ConfigStatus.Required:
                case ConfigStatus.UpgradeRequiredWithWifi:
                case ConfigStatus.UpgradeRequired:
                    await ShowMandatoryUpdate(ct, eveStatusTaskSource);
                    break;

                case ConfigStatus.None:
                default:
                    eveStatusTaskSource.TrySetResult(true);
                    break;
            }

            await eveStatusTaskSource.Task;
        }

        /// <summary>
        /// Returns at once in the editor or when settings already hold a non-zero age. Otherwise it
        /// takes the age from the online profile's birthdate, or waits for the legal manager to
        /// receive one.
        /// </summary>
        private async Task ShowAgeGate(CancellationToken ct)
        {
            if (MainLoop.IsEditor) { return; }

            Components.Settings.GreaseSettingsComponent settings = Ixtarex.Engine.GameApplication.Instance.Settings.GetComponent<Components.Settings.GreaseSettingsComponent>();
            int userAge = settings?.SavedSettings?.UserAge ?? 0;
            if (userAge != 0) { return; }

            // Waits for the profile-initialized event if it has not fired yet. The handler is
            // removed in finally, whether the wait completes or fails.
            if (!EngineOnline.EngineOnlineDll.UserProFileInitialized)
            {
                var tcs = new TaskCompletionSource<bool>();

                void onUserProFileInitializedEvent(object sender, EventArgs e)
                {
                    tcs.TrySetResult(true);
                }

                try
                {
                    EngineOnlineDll.UserProFileInitializedEvent += onUserProFileInitializedEvent;
                    await tcs.Task;
                }
                finally
                {
                    EngineOnlineDll.UserProFileInitializedEvent -= onUserProFileInitializedEvent;
                }
            }

            if (EngineOnlineDll.UserProFileInitialized)
            {
                // Newlines and double quotes are trimmed off the raw field; an empty or "null"
                // result leaves age at 0.
                var birthdateFromSeshat = EngineOnlineDll.GetProfileField("birthdate").Trim(new[] { '\n', '"' });
                int age = 0;
                if (!"".Equals(birthdateFromSeshat) && !"null".Equals(birthdateFromSeshat))
                {
                    // ParseExact throws FormatException for any other format, which fails this
                    // step and lets ExecuteUntilSuccess handle it.
                    var birthdate = DateTime.ParseExact(birthdateFromSeshat, "yyyy-MM-dd HH:mm:ss'Z'", System.Globalization.CultureInfo.InvariantCulture);
                    // Age is whole elapsed days divided by 365 with integer division: 7300 days
                    // gives 20, and anything under 365 days gives 0, which is handled as an
                    // unknown age.
                    age = (int)(DateTime.Now - birthdate).Days / 365;
                }

                if (age == 0)
                {
                    var tcs = new TaskCompletionSource<bool>();
                    void onSetUserAgeEvent(object sender, Components.Legal.LegalManagerComponent.AgeSetEventArgs e)
                    {
                        if (e.Age > 0)
                            tcs.TrySetResult(true);
                    }

                    var legalManager = this.World.GetGlobalComponent<Components.Legal.LegalManagerComponent>();
                    // When there is no legal manager, or it already holds an age, nothing is
                    // waited for and nothing is saved.
                    if (legalManager != null && legalManager.UserAge <= 0)
                    {
                        try
                        {
                            legalManager.OnAgeSet += onSetUserAgeEvent;
                            OnPreConnectUpdate?.Invoke(this, null);
                            await tcs.Task;
                        }
                        finally
                        {
                            legalManager.OnAgeSet -= onSetUserAgeEvent;
                        }
                    }
                }
                else
                {
                    // The age is saved with the device country, or "US" when none is available.
                    // SetUserAge keeps the legal manager in step with the saved settings.
                    string countryCode = this.World?.GetAuthentication()?.DeviceInfos?.Country ?? "US";

                    settings.SavedSettings.FirstLaunchCountryCode = countryCode;
                    settings.SavedSettings.UserAge = age;
                    settings.SaveToFile();

                    var legalManager = this.World?.GetGlobalComponent<Components.Legal.LegalManagerComponent>();
                    legalManager?.SetUserAge(age);
                }
            }
        }

        /// <summary>
        /// Any answer completes the source. An answer of true also opens the update page first.
        /// </summary>
        private void ShowOptionalUpdate(TaskCompletionSource<bool> source)
        {
            OnUpgrade?.Invoke(new Action<bool>((bool result) =>
            {
                if (result)
                    World.GetBrowser().ShowGameUpdate();
                // The guard makes repeated callbacks harmless, because SetResult throws if the
                // task has already completed.
                if (!source.Task.IsCompleted && !source.Task.IsCanceled && !source.Task.IsFaulted)
                    source.SetResult(true);
            }), false);
        }

        /// <summary>
        /// Every callback opens the update page, and the source is left untouched. The method
        /// returns after a one-second delay.
        /// </summary>
        private async Task ShowMandatoryUpdate(CancellationToken ct, TaskCompletionSource<bool> source)
        {
            OnUpgrade?.Invoke(new Action<bool>((bool result) =>
            {
                World.GetBrowser().ShowGameUpdate();
            }), true);

            await Task.Delay(1000);
        }

        /// <summary>
        /// Any answer from the listener resumes startup.
        /// </summary>
        private void ShowMaintenanceNotice(TaskCompletionSource<bool> source)
        {
            OnMaintenance?.Invoke(new Action<bool>((bool result) =>
            {
                if (!source.Task.IsCompleted && !source.Task.IsCanceled && !source.Task.IsFaulted)
                    source.SetResult(true);
            }), false);
        }

        /// <summary>
        /// The callback does nothing, so the maintenance block never resumes startup.
        /// </summary>
        private async Task ShowMaintenanceBlock(CancellationToken ct, TaskCompletionSource<bool> source)
        {
            OnMaintenance?.Invoke(new Action<bool>((bool result) =>
            {
            }), true);

            await Task.Delay(1000);
        }

        public IPromptHandler PromptHandler
        {
            get => promptHandler;
            // NotifySet raises PropertyChanged under this name, which is the change ConnectAsync
            // waits for.
            private set => this.NotifySet(ref promptHandler, value, nameof(PromptHandler));
        }

        public void SetPromptHandler(IPromptHandler promptHandler) => PromptHandler = promptHandler;

        /// <summary>
        /// Refuses the NPC gym template, which only LoadTycoonLevelAsync may load. It saves the
        /// session player's profile, raises LoadRequested as a non-tycoon load, and loads the file
        /// inside the profile section.
        /// </summary>
        private async Task LoadRaceLevelAsync(LevelArguments levelArgs, CustomLevelArguments customLevelArguments, CancellationToken ct)
        {
            if (levelArgs.TemplateFile == "Scenes/gyms/proto_actionphase/gym_proto_actionphase_npc.level")
            {
                throw new InvalidOperationException($"Trying to load tycoon level using LoadRaceLevelAsync is forbidden. LevelArguments : {levelArgs}");
            }

            EngineOnline.OnlinePlatform.Credential credential = World.GetAuthentication().Session.FedId;
            World.GetPlayerProfile(credential).Save();

            // VisitAI and VisitedPlayer are read before the load, so they describe the level being
            // left.
            OnLoadRequested(VisitAI, VisitedPlayer, isTycoon: false);

            World.CustomLevelArguments = customLevelArguments;
            await EnterProfileSectionAsync(ct);
            try
            {
                await World.LoadLevelFromFile(levelArgs.TemplateFile);
            }
            finally
            {
                LeaveProfileSection();
            }
        }

        /// <summary>
        /// Loads either the AI friend's NPC gym or a player's tycoon from their profile template.
        /// The profile section is held for the whole load and released even when the AI branch
        /// returns early.
        /// </summary>
        private async Task LoadTycoonLevelAsync(Credential credential, CustomLevelArguments loadLevelArgs, bool saveProfile, CancellationToken ct)
        {
            GameApplication.sLoadingTracker.AddLog(DateTime.UtcNow, "LoadLevelFromProfileRequest START");

            var profileManager = World.GetProfileManager() as ProfileManagerComponent;

            // Saves only when leaving the local player's own tycoon, so a visited player's profile
            // is never written from here.
            if (saveProfile && IsTycoon && !VisitedPlayer)
            {
                World.GetPlayerProfile()?.Save();
            }

            // isTycoon reflects the level being left, so a tycoon load started from a race reports
            // IsRace as true.
            OnLoadRequested(VisitAI, VisitedPlayer, this.IsTycoon);
            // Needs a known local credential: .Value throws when LocalPlayerFedId is null. Shared
            // profiles other than the local one are unloaded before the new load.
            profileManager.UnloadAllSharedPlayerProfiles(this.LocalPlayerFedId.Value);
            await EnterProfileSectionAsync(ct);
            try
            {
                World.CustomLevelArguments = loadLevelArgs;

                if ((string)credential == "none:AI_FRIEND")
                {
                    // The early return skips the root UI class assignment and the END log line
                    // below.
                    OnVisitPlayer?.Invoke(this, new VisitPlayerArgs((string)credential != (string)World.GetAuthentication().FedId));
                    LevelArguments levelArgs = LevelArguments.FromFile("Scenes/gyms/proto_actionphase/gym_proto_actionphase_npc.level");
                    await World.LoadLevelFromFile(levelArgs.TemplateFile);
                    return;
                }
                else
                {
                    this._currentPlayer = credential;
                    var session = World.GetAuthentication().Session;
                    var playerProfile = World.GetPlayerProfile(credential);
                    // Compared as strings, like every credential check in this class.
                    var isLocalPlayer = (string)credential == (string)session?.FedId;
                    if (playerProfile == null)
                    {
                        GameObject goProfile;
                        if (!isLocalPlayer)
                        {
                            // Another player's profile is fetched as a shared profile.
                            goProfile = await profileManager?.LoadSharedPlayerProfile(session, credential, ct);
                        }
                        else
                        {
                            try
                            {
                                // The own profile is retried once after an RpcException. A second
                                // failure propagates to LoadTycoonAsync, which prompts the player.
                                goProfile = await profileManager.LoadProfileAsync(ct);
                            }
                            catch (RpcException)
                            {
                                goProfile = await profileManager.LoadProfileAsync(ct);
                            }

                            // After the local profile loads, its CRM config is refreshed when a
                            // CRM component exists for this credential.
                            CRMComponent crm = World.GetCRM()?.GetUserComponent<CRMComponent>(credential);
                            if (crm != null)
                            {
                                await crm.RefreshCrmConfig(ct);
                            }
                        }
                        playerProfile = goProfile?.GetComponent<PlayerProfileComponent>();
                    }

                    OnVisitPlayer?.Invoke(this, new VisitPlayerArgs(!isLocalPlayer));
                    CurrentMatchers = playerProfile.MatchersProfileSection;
                    await World.LoadLevelFromTemplate(playerProfile.LevelProfileSection.GetTemplate());
                }
            }
            finally
            {
                LeaveProfileSection();
            }

            // The root UI class is set after the tycoon level has loaded.
            Ixtarex.Engine.SWFComponent SWFComponent = World.GetSWFComponent();
            if (SWFComponent != null)
            {
                //root_ui_class
                SWFComponent.RootClassName = "UserInterface.RootAction";
            }

            GameApplication.sLoadingTracker.AddLog(DateTime.UtcNow, "LoadLevelFromProfileRequest END");
        }

        /// <summary>
        /// All three flags share one value. With FAST_LOAD on, the first load gets false and every
        /// later load gets true.
        /// </summary>
        private CustomLevelArguments GetCustomLevelArguments()
        {
            bool fastLoad = FAST_LOAD && InitialLoadCompleted;

            return new CustomLevelArguments
            {
                FastLoad = fastLoad,
                IgnoreExtendedNodes = fastLoad,
                DisableUntemplatedNodes = fastLoad
            };
        }

        /// <summary>
        /// Failures do not propagate: cancellation and other exceptions both go to
        /// OnConnectionError, each with its own message.
        /// </summary>
        public async Task LoadRaceAsync(LevelArguments levelArgs, CancellationToken ct)
        {
            try
            {
                await LoadRaceLevelAsync(levelArgs, GetCustomLevelArguments(), ct);
            }
            catch (OperationCanceledException oce)
            {
                this.OnConnectionError(oce, "Server LoadLevelTransactionRequest timeout");
            }
            catch (Exception e)
            {
                this.OnConnectionError(e, "Server LoadLevelTransactionRequest failed");
            }
        }

        /// <summary>
        /// Loads the player's tycoon and begins the process of getting it from the server
        /// </summary>
        public void LoadTycoon(Credential credential, bool saveProfile = true)
        {
            // Not awaited: errors are handled by LoadTycoonAsync's retry prompts.
            LoadTycoonAsync(credential, saveProfile, World.CancellationToken).FireAndForgetTask();
        }

        /// <summary>
        /// Repeats the load until it succeeds. RpcException and IOnlineRequestException show a
        /// retry prompt, and any other exception propagates.
        /// </summary>
        public async Task LoadTycoonAsync(Credential credential, bool saveProfile, CancellationToken ct)
        {
            // Worked out once from the first credential, so the prompt texts stay friend-specific
            // even after a Cancel switches to the local player.
            bool visit = (string)credential != (string)this.LocalPlayerFedId;
            IPromptHandler handler = World.GetGameClient().PromptHandler;
            string failMessage = visit ? "menu.OFFLINE_FAIL_TO_GET_FRIEND_DESC" : "menu.ERROR_UNEXPECTED_DESC";
            string failSubtitle = visit ? "menu.OFFLINE_FAIL_TO_GET_FRIEND_SUBTITLE" : "menu.ERROR_UNEXPECTED_SUBTITLE";
            var promptParams = new PromptParams(
                                    handler,
                                    visit ? "menu.OFFLINE_FAIL_TO_GET_FRIEND_TITLE" : "menu.ERROR_UNEXPECTED_TITLE",
                                    failSubtitle,
                                    failMessage, visit);

            bool done = false;
            do
            {
                try
                {
                    await LoadTycoonAsyncTask(credential, saveProfile, ct);
                    done = true;
                }
                catch (Exception e) when (e is RpcException || e is IOnlineRequestException)
                {
                    //uh-oh, it's like we cannot connect to the server at all - let the player retry or keep loading
                    var promptData = new Game.Prompt.Prompt(TaskProcessor.GetButtonList(promptParams.CanCancel),
                      e,
                      promptParams.Title, promptParams.SubTitle, promptParams.Message);
                    ResultValue result = await promptParams.Handler.ShowPromptAsync(promptData, ct);
                    // Cancel redirects the next attempt to the local player's own tycoon; any
                    // other answer retries the same credential.
                    if (result.Result == ResultValue.PromptResult.Cancel)
                    {
                        credential = this.LocalPlayerFedId.Value;
                    }
                }
            }
            while (!done);

            _playerLevelLoaded.TrySetCanceled();
        }

        /// <summary>
        /// Cancels the previous load signal so its waiters are released, then creates a fresh one.
        /// If this attempt fails, the new signal stays pending until the next attempt cancels it.
        /// </summary>
        private async Task LoadTycoonAsyncTask(Credential credential, bool saveProfile, CancellationToken ct)
        {
            _playerLevelLoaded?.TrySetCanceled();
            _playerLevelLoaded = new TaskCompletionSource<bool>();

            // Game data must be loaded before the level is built.
            await GameDataComponent.SafeLoader.GetInstAsync(this, ct);

            await LoadTycoonLevelAsync(credential, GetCustomLevelArguments(), saveProfile, ct);

            //wait a frame to ensure all callbacks are done
            await World.WaitNextFrame(ct);

            OnLevelLoaded();
        }

        /// <summary>
        /// The flag is set before the signal completes and the event is raised, so code resumed by
        /// either one sees InitialLoadCompleted as true.
        /// </summary>
        protected void OnLevelLoaded()
        {
            InitialLoadCompleted = true;
            _playerLevelLoaded.TrySetResult(true);
            PlayerLevelLoaded?.Invoke(this, null);
        }

        /// <summary>
        /// Reports the outcome through the callback instead of throwing, and invokes it exactly
        /// once. Success is recorded before DeleteLocalSave, so a deletion failure turns the status
        /// into Failure.
        /// </summary>
        private async Task ResetProfileTask(CancellationToken ct, Credential credential, System.Action<RequestResponse> callback)
        {
            RequestResponse response = new RequestResponse();
            try
            {
                // Car washer data is reset before the server call, so it stays reset even when the
                // server request fails.
                World?.GetCarWasherAT()?.ResetAtCarWasherData();
                ResetProfileResponse result = await World.GetPortal().Profile.ResetProfileAsync(new ResetProfileRequest(), ct);
                response.Status = RequestResponse.RequestStatus.Success;
                DeleteLocalSave();
            }
            catch (OperationCanceledException)
            {
                response.SetTimeout();
            }
            catch (Exception)
            {
                response.Status = RequestResponse.RequestStatus.Failure;
            }
            callback?.Invoke(response);
        }

        public Task ResetProfile(CancellationToken ct) => ResetProfile(true, ct);
        /// <summary>
        /// An RpcException is swallowed: the local save is kept and the app keeps running. Other
        /// exceptions propagate to the caller.
        /// </summary>
        public async Task ResetProfile(bool killApp, CancellationToken ct)
        {
            try
            {
                World?.GetCarWasherAT()?.ResetAtCarWasherData();
                ResetProfileResponse result = await World.GetPortal().Profile.ResetProfileAsync(new ResetProfileRequest(), ct);
                DeleteLocalSave();
                if (killApp)
                {
                    this.World.KillApp();
                }
            }
            catch (RpcException)
            {
            }
        }

        public void DeleteLocalSave()
        {
            // The path is the profile manager's LocalProfilePath under the stream's SavePath. A
            // missing file is ignored.
            string savePath = System.IO.Path.Combine(TalrolinStream.SavePath, (World.GetProfileManager() as ProfileManagerComponent).LocalProfilePath);
            if (File.Exists(savePath))
            {
                File.Delete(savePath);
            }
        }

        /// <summary>
        /// Stamped with ServerTime by the lifecycle handlers below. A value of default means the
        /// event has not happened, and DebugTimestampToString renders that as an empty string.
        /// </summary>
        public DateTime appResumeTimestamp = default;
        public DateTime appMinimizedTimestamp = default;
        public DateTime appFocusGainedTimestamp = default;
        public DateTime appFocusLostTimestamp = default;

        public string DebugTimestampToString(DateTime timestamp) => timestamp == default ? "" : timestamp.ToISO8601();

        private void World_AppResumed()
        {
            // A resume also forces a CRM refresh on the current player profile, if there is one.
            GameDll.World.GetPlayerProfile()?.ForceRefreshCRM();
            appResumeTimestamp = ServerTime.Now;
        }
        private void World_AppMinimized()
        {
            appMinimizedTimestamp = ServerTime.Now;
        }
        private void World_AppFocusGained()
        {
            appFocusGainedTimestamp = ServerTime.Now;
        }
        private void World_AppFocusLost()
        {
            appFocusLostTimestamp = ServerTime.Now;
        }

        public class LoadRequestArgs : EventArgs
        {
            public bool VisitPlayer { get; }
            public bool VisitAI { get; }
            public bool IsTycoon { get; }
            /// <summary>
            /// Simply the inverse of IsTycoon, so it follows the isTycoon value the caller passed.
            /// </summary>
            public bool IsRace => !IsTycoon;
            public bool IsInitialLoad { get; }

            public LoadRequestArgs(bool visitAI, bool visitPlayer, bool isTycoon, bool isInitialLoad)
            {
                VisitPlayer = visitPlayer;
                VisitAI = visitAI;
                IsTycoon = isTycoon;
                IsInitialLoad = isInitialLoad;
            }
        }

        protected void OnLoadRequested(bool visitAI, bool visitPlayer, bool isTycoon)
        {
            // Scheduled updates are cancelled before listeners hear about the load.
            Scheduler.CancelAllUpdates();
            if (LoadLevelAndSyncTask.IsCompleted)
            {
                LoadLevelAndSyncTask = new Task(() => { });
            }
            // IsInitialLoad is true until the first tycoon load has finished.
            LoadRequested?.Invoke(this, new LoadRequestArgs(visitAI, visitPlayer, isTycoon, !InitialLoadCompleted));
        }

        public void InitializeOnlineLibs(int userAge, string gender)
        {
            EngineOnlineDll.InitializeOnlineLibs(userAge, gender);
        }

        /// <summary>
        /// Keeps only the first two characters of the device region: "en_US" becomes "en", and
        /// values of two characters or fewer are used as they are. An unsupported code falls back
        /// to the formatter's default language.
        /// </summary>
        private void DetectDeviceLanguage()
        {
            string deviceLanguage = PlatformInfo.DeviceRegion;
            if (deviceLanguage.Length > 2)
            {
                deviceLanguage = deviceLanguage.Substring(0, 2);
            }

            bool isLanguageSupported = this.World.GetLocalizationFormatter().IsLanguageSupported(LanguageInfo.FindLanguage(deviceLanguage));
            if (isLanguageSupported)
            {
                this.World.GetLocalization().SetLanguage(deviceLanguage);
            }
            else
            {
                string defaultLanguageCode = this.World.GetLocalizationFormatter().DefaultLanguage.LanguageCode;
                this.World.GetLocalization().SetLanguage(defaultLanguageCode);
            }
        }
    }
}
