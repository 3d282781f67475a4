/*
 * Handles the game-specific side of client connections on the server. When a connection is added
 * it registers a handshake handler. That handler can delete the stored profile, makes sure a
 * profile exists, sends the CRM config back in the reply, and records a reconnection level. It
 * then loads the profile, caches it in playersProfiles by FedId, can reload the player's level,
 * and can mark the player as a developer by IP address. When a connection closes, Disconnected is
 * raised, and unless shutdown is under way the teardown runs asynchronously: a standalone save, a
 * session close bounded by a timeout, then the base handling. The component also adds
 * connected-user fields to every ELK log entry, and its static log-level toggles are forwarded
 * through a remote call.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using System.Net;
using Ixtarex.Util;
using Ixtarex.Engine;
using Ixtarex.Aspects;
using EngineOnline.OnlinePlatform;
using EngineOnline.Engine;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Attributes;
using Game.Components;
using Game.Components.PlayerProfile;
using Game.Components.Scene;
using Newtonsoft.Json.Linq;

using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Logs;

namespace Game.Online
{
    [Component("Online/Server Component", false)]
    [FastAccess]
    public unsafe class GameServerComponent : ServerComponent
    {
        /// <summary>
        /// Failures are written by name (via ToString) into the handshake reply under the
        /// "HanshakeError" key, so renaming a member changes the string the client receives.
        /// </summary>
        public enum HanshakeError
        {
            ProfileCreationError,
            LoadProfileError,
            LoadLevelError,
            TrialVersionOver,
            TrialVersionSubscribtionsClosed,
            LoadPlayerLevelError
        }

        /// <summary>
        /// Carries the Session of the connection being reported; Handshake raises it with Connected
        /// and OnConnectionClosed raises it with Disconnected.
        /// </summary>
        public class ConnectionEventArgs : RoutedEventArgs
        {
            public readonly Session Session;

            public ConnectionEventArgs(Session session)
            {
                this.Session = session;
            }
        }


        /// <summary>
        /// Each toggle's setter stores the flag and then calls UpdateLogLevel for its level, which
        /// forwards the change through _UpdateLogLevel unless the client is in Replay mode; the
        /// getter only reads the backing field.
        /// </summary>
        [Debug("DebugLog")]
        public static bool SERVER_FATAL { get { return _server_fatal; } set { _server_fatal = value; UpdateLogLevel(LogLevel.Fatal, value); } }

        [Debug("DebugLog")]
        public static bool SERVER_ERROR { get { return _server_error; } set { _server_error = value; UpdateLogLevel(LogLevel.Error, value); } }

        [Debug("DebugLog")]
        public static bool SERVER_WARNING { get { return _server_warning; } set { _server_warning = value; UpdateLogLevel(LogLevel.Warning, value); } }

        [Debug("DebugLog")]
        public static bool SERVER_INFO { get { return _server_info; } set { _server_info = value; UpdateLogLevel(LogLevel.Info, value); } }

        [Debug("DebugLog")]
        public static bool SERVER_DEBUG { get { return _server_debug; } set { _server_debug = value; UpdateLogLevel(LogLevel.Debug, value); } }

        [Debug("DebugLog")]
        public static bool SERVER_SERVER { get { return _server_server; } set { _server_server = value; UpdateLogLevel(LogLevel.Server, value); } }

        /// <summary>
        /// Every level starts enabled; writing these fields directly skips the forwarding that the
        /// properties perform.
        /// </summary>
        private static bool _server_fatal = true;
        private static bool _server_error = true;
        private static bool _server_warning = true;
        private static bool _server_info = true;
        private static bool _server_debug = true;
        private static bool _server_server = true;


        public bool EnableRegionFilter { get; set; }
        public List<string> RegionsAllowed { get; set; }
        public bool EnableAgeBlock { get; set; }
        public List<string> AgeBlockRegions { get; set; }

        /// <summary>
        /// Passed unchanged into the AsyncTimeout that CloseSession uses to cancel
        /// Session.CloseAsync, so its unit is whatever AsyncTimeout takes.
        /// </summary>
        public int CloseSessionTimeoutSec { get; set; } = 15000;

        /// <summary>
        /// Raised from Handshake once the profile is known to exist but before it is loaded.
        /// </summary>
        public static readonly RoutedEvent<ConnectionEventArgs> Connected = new RoutedEvent<ConnectionEventArgs>(RoutingStrategy.Direct);
        
        /// <summary>
        /// Raised first in OnConnectionClosed, before any save or session close, so handlers still
        /// receive the session.
        /// </summary>
        public static readonly RoutedEvent<ConnectionEventArgs> Disconnected = new RoutedEvent<ConnectionEventArgs>(RoutingStrategy.Direct);

        // Save players profiles and GameObjects
        private Dictionary<Credential, GameObject> playersProfiles = new Dictionary<Credential, GameObject>();

        /// <summary>
        /// Assigned in OnCreate only when the component is Enabled; otherwise it stays null.
        /// </summary>
        public CRMServerSettingsComponent CrmSettings = null;

        //***Geolocalization***
        private Geolocalization geolocalization = new Geolocalization();

        /// <summary>
        /// Uses the indexer, so asking for a credential that Handshake has not stored throws
        /// KeyNotFoundException; entries are only added in Handshake.
        /// </summary>
        public GameObject GetProfile(Credential credential) => playersProfiles[credential];

        /// <summary>
        /// Looks up by the connection's FedId, the same key Handshake uses when it stores the
        /// profile.
        /// </summary>
        public GameObject GetProfile(Connection connection) => GetProfile(connection.FedId);

        #region Constructor

        public GameServerComponent() { }

        #endregion
        
        #region override callbacks (connection related)



        /// <summary>
        /// Register events we need for the connection
        /// </summary>
        /// <param name="connection">incoming connection</param>
        protected override void OnConnectionAdded(Connection connection)
        {
            // The base handling runs before the handshake handler is attached.
            base.OnConnectionAdded(connection);

            connection.RegisterControlMessageDelegate(Connection.RequestName.Handshake, Handshake);
            // The ServerError post-processor is removed again at the end of OnConnectionClosed.
            connection.RegisterControlMessagePostProcessorDelegate(Connection.RequestName.ServerError, ServerErrorPostProcess);
        }

        /// <summary>
        /// Called when the connection was closed
        /// </summary>
        /// <param name="connection">connection closed</param>
        protected override void OnConnectionClosed(Connection connection)
        {
            // Fires whether or not the asynchronous teardown runs below.
            World.RaiseEvent(Disconnected, new ConnectionEventArgs(connection.Session));
            
            connection.UnRegisterControlMessageDelegate(Connection.RequestName.Handshake, Handshake);

           // make sure we dont do teardown (network calls) if this is a shutdown
           if (!CancellationToken.IsCancellationRequested)
            {
                // fire and forget, but we still do async teardown
                OnConnectionClosedAsync(connection, CancellationToken).FireAndForgetTask();
            }
            // tearing down immediately without network calls
            else
            {
                // At shutdown only a synchronous Close is done: there is no profile save, no
                // CloseSession and no editor world disposal.
                connection?.Session?.Close();
            }

            // Removed right away, while OnConnectionClosedAsync may still be running.
            connection.UnRegisterControlMessagePostProcessorDelegate(Connection.RequestName.ServerError, ServerErrorPostProcess);
        }

        /// <summary>
        /// Asynchronous teardown for a connection
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        private async Task OnConnectionClosedAsync(Connection connection, CancellationToken ct)
        {
            // The profile is saved only in standalone runs, and only locally, with
            // forceSaveToCloud false; AutoSave is switched off before this last save.
            if (MainLoop.IsStandalone)
            {
                var profile = World.GetPlayerProfile(connection.FedId);
                if (profile != null)
                {
                    profile.AutoSave = false;

                    await profile.SaveProfile(forceSaveToCloud: false, ct: ct);
                    // A cancelled token throws here, so CloseSession and base.OnConnectionClosed
                    // are both skipped.
                    ct.ThrowIfCancellationRequested();
                }

                ct.ThrowIfCancellationRequested();
            }

            // close session
            await CloseSession(connection, ct);
            // The base close handling runs only after the session close has finished without
            // cancellation.
            ct.ThrowIfCancellationRequested();

            // fallback to finish base handling
            base.OnConnectionClosed(connection);
        }

        /// <summary>
        /// Accepts every ServerError message without inspecting it, by returning a completed true.
        /// </summary>
        private Task<bool> ServerErrorPostProcess(Connection connection, JObject message, CancellationToken ct)
        {
            return Task.FromResult(true);
        }

        #endregion 

        #region Control message handlers

        /// <summary>
        /// destroy all profile related data after a close session
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        private async Task<bool> CloseSession(Connection connection, CancellationToken ct)
        {
            // The linked source is cancelled either by the caller's token or by the timeout,
            // whichever comes first.
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                cts.CancelAfter(new AsyncTimeout(CloseSessionTimeoutSec));

                // With no connection or no session there is nothing to close, and the method goes
                // straight to the editor check.
                if (connection?.Session != null)
                {
                    await connection.Session.CloseAsync(cts.Token);
                    cts.Token.ThrowIfCancellationRequested();
                }
            }
            
            // In the editor, once no clients remain connected, the World is removed from the
            // application and disposed after the session close.
            if (ConnectedClientCount == 0 && MainLoop.IsEditor)
            {
                Ixtarex.Engine.GameApplication.Instance.Worlds.Remove(World);
                World.Dispose();
            }

            // Reaching this line always yields true; failures surface as exceptions from the
            // awaits above.
            return true;
        }


        /// <summary>
        /// Reads "dlc_ab_test" from the handshake request and hands it to the static
        /// GameDlcComponent.SetABTest before any profile work starts.
        /// </summary>
        private void _SetDlcAbTest(JObject request)
        {
            var dlc_ab_test = request["dlc_ab_test"].Value<string>();

            GameDlcComponent.SetABTest(dlc_ab_test);
        }

        /// <summary>
        /// handshake callback used after connection was accepted, used to check player profile
        /// </summary>
        /// <param name="connection">initial player connection</param>
        /// <param name="request">initial player request</param>
        /// <param name="reply">player reply</param>
        /// <returns></returns>
        private async Task<bool> Handshake(Connection connection, JObject request, JObject reply, CancellationToken ct)
        {
            // Push and Pop calls bracket each handshake phase for the loading tracker; the early
            // error returns leave their open scopes unpopped.
            GameApplication.sLoadingTracker.PushScope("HandshakePreProfileLoad");
            
            _SetDlcAbTest(request);

            // check if the client wants to reset the profile
            var resetProfile = false;
            
            // "ResetProfile" is optional; when it is absent the profile is kept.
            if (request.TryGetValue("ResetProfile", out JToken paramToken))
            {
                resetProfile = paramToken.Value<bool>();
            }
            
            if (resetProfile)
            {
                // a reset profile has be specified loop to delete the profile
                var storageService = connection.Session.GetService<StorageService>();
                // Deleting first means EnsureProfileCreated below creates a fresh profile for this
                // session.
                await storageService.DeleteProfile(ct);

                // reset game client state
                AppPreferences.SavePreferences();
            }

            GameApplication.sLoadingTracker.PushScope("HandshakeEnsureProfileCreated");
            // ensure the profile exists: if it does not, it is created.
            var result = await (World.GetProfileManager() as ProfileManagerComponent).EnsureProfileCreated(connection.Session, ct);

            // Only ProfileError stops the handshake here; every other result is passed on to
            // LoadPlayerProfile.
            if (result == ProfileManagerComponent.EnsureProfileCreatedResult.ProfileError)
            {
                reply.Add("HanshakeError", HanshakeError.ProfileCreationError.ToString());
                return false;
            }

            GameApplication.sLoadingTracker.PopScope("HandshakeEnsureProfileCreated");
            
            World.RaiseEvent(Connected, new ConnectionEventArgs(connection.Session));
            
            GameApplication.sLoadingTracker.PushScope("HandshakeWaitCrm");
            // Ensure CRM is created, then get Crm Config
            var crmManager = World.GetCRM() as GameCrmManager;
            // Creates or reuses the CRM object for this session, then sends its config JSON string
            // to the client as "crmData".
            var crmGO = await crmManager.TryCreateCrmAsync(connection.Session, ct);
            var crmComponent = crmGO.GetComponent<GameCrmComponent>();
            var crmConfig = await crmComponent.CrmConfigAsync(ct);
            reply.Add("crmData", crmConfig.JsonConfigStr);
            GameApplication.sLoadingTracker.PopScope("HandshakeWaitCrm");

            // Fallback if we are reconnecting to the server, keep the current client level
            if (request.TryGetValue("CurrentLevelPath", out JToken currentClientLevel))
            {
                // Create Reconnection level
                var lInfo = new SynchronizationComponent.LevelInfo(currentClientLevel.ToString());

                // "CurrentLevelPathId" is used only when "CurrentLevelPath" is also present;
                // otherwise the level info keeps no Id.
                if (request.TryGetValue("CurrentLevelPathId", out currentClientLevel))
                    lInfo.Id = currentClientLevel.ToString();

                (World.GetSynchronization() as GameSynchronizationComponent).ClientReconnectionLevel = lInfo;
            }

            GameApplication.sLoadingTracker.PopScope("HandshakePreProfileLoad");

            GameApplication.sLoadingTracker.PushScope("HandshakeProfileLoad");
            var profileManager = World.GetProfileManager() as ProfileManagerComponent;
            var goProfile = await profileManager?.LoadPlayerProfile(connection.Session, result, ct);
            GameApplication.sLoadingTracker.PopScope("HandshakeProfileLoad");

            GameApplication.sLoadingTracker.PushScope("HandshakePostProfileLoad");
            // A null profile is reported as LoadProfileError and stops the handshake before
            // synchronization is paused.
            if (goProfile == null)
            {
                reply.Add("HanshakeError", HanshakeError.LoadProfileError.ToString());
                return false;
            }

            // pause the SyncronizationComponent in order to not update ghosts or remotes while still loading
            World.GetSynchronization().IsSynchronizationPaused = true;
             
            // Save profile game object
            playersProfiles[connection.FedId] = goProfile;

            var playerProfile = goProfile.GetComponent<PlayerProfileComponent>();
            // AutoSave is switched off on the loaded profile.
            playerProfile.AutoSave = false;

            // The player's level is reloaded only when "ReconnectToServer" is true and
            // "IsTycoonLevel" is present and false. A tycoon level or a missing flag skips both
            // loads.
            if (request.TryGetValue("ReconnectToServer", out paramToken))
            {
                var isReconnection = paramToken.Value<bool>();

                if (isReconnection)
                {
                    if (request.TryGetValue("IsTycoonLevel", out paramToken))
                    {
                        var isTycoonLevel = paramToken.Value<bool>();

                        if (!isTycoonLevel)
                        {
                            try
                            {
                                // Uses default(CancellationToken), so this load ignores the
                                // handshake token ct.
                                await World.LoadLevelFromTemplate(playerProfile.LevelProfileSection.GetTemplate(), default(CancellationToken));
                            }
                            catch (Exception e)
                            {
                                reply.Add("HanshakeError", HanshakeError.LoadPlayerLevelError.ToString());
                                // The full exception text is sent back to the client together with
                                // the error name.
                                reply.Add("Exception", e.ToString());
                                return false;
                            }

                            if (request.TryGetValue("CurrentLevelPath", out paramToken))
                            {
                                var levelPath = paramToken.Value<string>();

                                if (!string.IsNullOrEmpty(levelPath))
                                {
                                    try
                                    {
                                        // The arguments are set on World before LoadLevelFromFile,
                                        // so this file load runs with FastLoad,
                                        // IgnoreExtendedNodes and DisableUntemplatedNodes.
                                        World.CustomLevelArguments = new CustomLevelArguments { FastLoad = true, IgnoreExtendedNodes = true, DisableUntemplatedNodes = true };
                                        await World.LoadLevelFromFile(levelPath, default(CancellationToken));
                                    }
                                    catch (Exception e)
                                    {
                                        reply.Add("HanshakeError", HanshakeError.LoadLevelError.ToString());
                                        reply.Add("Exception", e.ToString());
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            
            //  Get player Ip address
            var ip = ((connection.ControlChannel.Socket as ITcpSocket)?.RemoteEndPoint as IPEndPoint)?.Address;

            {
                // Set player as Developer if in Lab.
                if (!playerProfile.IsDeveloper && !playerProfile.IsDeveloperNoIPTest) // not override if developer was already set !!!
                {
                    // ip is null when the control socket is not an ITcpSocket or its endpoint is
                    // not an IPEndPoint. The check runs only when neither developer flag is set,
                    // so a flag that is already true is never overwritten.
                    playerProfile.IsDeveloper = await geolocalization.IsInIxtarexEdgeList(ip, ct);
                    ct.ThrowIfCancellationRequested();
                }
            }

            GameApplication.sLoadingTracker.PopScope("HandshakePostProfileLoad");

            // goProfile was checked for null above, so this always returns true.
            return goProfile != null;
        }

        #endregion
        
        #region System callbacks

        protected override void OnCreate()
        {
            base.OnCreate();

            // Only the first EngineElkLogger gets the handler, and only on a server World.
            var logger = Ixtarex.Log.Settings.Loggers.OfType<EngineElkLogger>().FirstOrDefault();

            if ((World?.IsServer ?? false) && logger != null)
            {
                logger.OnElkLogEntry += AddConnectedUserInfoToElkLog;
            }

            if (Enabled)
            {
                // Reuses an existing CRMServerSettingsComponent, or adds one to the GameObject.
                CrmSettings = GetComponent<CRMServerSettingsComponent>() ?? GameObject.AddComponent<CRMServerSettingsComponent>();
            }

            // Applies only to server runs where no LogCategoryFilter argument was given.
            if (GameApplication.Instance.Args.Server && string.IsNullOrEmpty(GameApplication.Instance.Args.LogCategoryFilter))
            {
                UpdateLogLevel();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Unsubscribes from every EngineElkLogger, which also covers the one subscribed in
            // OnCreate.
            Ixtarex.Log.Settings.Loggers
                .OfType<EngineElkLogger>().ForEach(e => e.OnElkLogEntry -= AddConnectedUserInfoToElkLog);
        }

        /// <summary>
        /// Caches the last non-empty values so that entries logged after every client has left
        /// still carry them; with connections "A" and "B", "A, B" is written and then reused once
        /// both disconnect.
        /// </summary>
        string _logFedId;
        string _logDataCenter;
        private void AddConnectedUserInfoToElkLog(JObject entry)
        {
            var fedIds = string.Join(", ", Connections.Select(c => c.FedId));
            // A connection without a session or federation adds an empty name, so two such
            // connections join to ", ", which is non-empty and so replaces the cached value.
            var datacenters = string.Join(", ", Connections.Select(c=> c.Session?.Federation?.DatacenterName ?? string.Empty));

            if (!string.IsNullOrEmpty(fedIds))
            {
                entry["user_fed_id"] = _logFedId = fedIds;
            }
            else
            {
                entry["user_fed_id"] = _logFedId ?? string.Empty;
            }

            if (!string.IsNullOrEmpty(datacenters))
            {
                entry["user_dc"] = _logDataCenter = datacenters;
            }
            else
            {
                entry["user_dc"] = _logDataCenter ?? string.Empty;
            }

            // Falls back to 0 when no GameApplication instance exists, and the value is then
            // formatted with ToDebug.
            float runTime = GameApplication.Instance?.ApplicationTime.Milliseconds ?? 0f;
            entry["user_run_time"] = TimeSpan.FromMilliseconds(runTime).ToDebug();
        }

        private static void UpdateLogLevel(LogLevel level, bool value)
        {
            // Nothing is forwarded while the client is in Replay mode.
            if (GameDll.World.GetClient().CurrentClientMode != ClientComponent.ClientMode.Replay)
            {
                // The as-cast means the next line throws if the World's server is not a
                // GameServerComponent.
                var server = GameDll.World.GetServer() as GameServerComponent;
                server._UpdateLogLevel(level, value);
            }
        }

        [RemoteClientServer]
        private void _UpdateLogLevel(LogLevel level, bool value)
        {
            // Marked [RemoteClientServer]; the body sends level and value through RemoteCall and
            // CheckAndInvoke, with this method as the target.
            this.RemoteCall(true, _UpdateLogLevel).CheckAndInvoke(level, value);
        }

        private static void UpdateLogLevel()
        {
        }

        #endregion

        #region Game error Manager Events

        public void OnValidationFailedEvent(object sender, GameError args)
        {
        }

        public void OnFederationRequestFailedEvent(object sender, FederationRequestFailedEventArgs args)
        {
        }


        #endregion
    }
}
