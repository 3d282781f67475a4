/*
 * Keeps the engine's network synchronization in step with game level changes, loading progress and
 * client RPC traffic. Sync messages are matched against three level UIDs, and setting NextLevelUID
 * first flushes the base's queued RPCs. IsSyncReady is cleared by scene loads and OnStop and set
 * by OnSynchronizationReady, which also arms a one-shot flag. The next OnUpdate consumes that flag
 * to close the loading scopes and raise OnReachedInGameAndStartsPlaying. OnPostUpdate counts
 * client RPC sends over a rolling two-second window, and OnLevelPathChanged decides when incoming
 * messages are buffered.
 */
namespace Game.Online
{
    using Attributes;
    using Game.Components;
    using Game.Components.PlayerProfile;
    using EngineOnline.Engine;
    using EngineOnline.OnlinePlatform;
    using System;
    using Ixtarex.Engine;
    using Ixtarex.Engine.UI.Diagnostics;
    using Ixtarex.Util;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Game.Utils;
    using Game.Utils.Extensions;

    public class GameSynchronizationComponent : Ixtarex.Engine.SynchronizationComponent
    {
        /// <summary>
        /// Messages match only when all three UIDs agree: LevelUID 5 with a server message UID of 5
        /// and NextLevelUID 6 fails until OnStart copies 6 into LevelUID.
        /// </summary>
        protected override bool HasMatchingLevelUID { get => LevelUID == ServerSynchronizationMessageLevelUID && LevelUID == NextLevelUID; }

        public bool ShouldLoadProfile = false;

        protected int _objectsCount;
        protected int _componentsCount;
        protected int _componentsSkipCount;
        protected int _propertiesCount;
        protected int _dirtyPropertiesCount;
        protected int _nextLevelUID = 0;
        /// <summary>
        /// The setter flushes RPCs queued in the base before storing the new value, so they are
        /// processed under the old UID.
        /// </summary>
        public new int NextLevelUID
        {
            get
            {
                return _nextLevelUID;
            }
            set
            {
                base.ProcessQueuedRPC();
                _nextLevelUID = value;
            }
        }

        /// <summary>
        /// Reports the base buffering flag, which OnLevelPathChanged raises while a level change is
        /// pending.
        /// </summary>
        public bool HasPendingSynchronizationAfterLevelChange => this.ShouldBufferMessage;

        public event System.EventHandler OnReachedInGameAndStartsPlaying;
        public bool LevelSwitchFromSyncEnabled = true;

        public LevelInfo ClientReconnectionLevel;

        /// <summary>
        /// True indicates that a new level has been loaded, but the client is not necessarily connected to a server.
        /// </summary>
        public bool SkipLevelLoad = true;

        public bool ShouldTriggerSynchronizationReady = false;

        [Ixtarex.Engine.UI.Diagnostics.Debug("Profiling")]
        private static bool EnableNetworkTALROLINScope { get; set; }

        [Ixtarex.Engine.UI.Diagnostics.Debug("Profiling")]
        private static bool EnableNetworkVerbose { get; set; }

        bool _logUpdate = false;

        [Ixtarex.Engine.UI.Diagnostics.Debug("Profiling")]
        private static bool ForceSyncEveryFrameRebootNeeded { get; set; }

        public bool LoadLevelWhenSynchronizationReady = true;
        public bool _loadProfile;

        /// <summary>
        /// Resolves the profile of the client's current player; when there is no game client or id,
        /// a null credential is passed to the lookup.
        /// </summary>
        PlayerProfileComponent PlayerProfileComponent => World.GetProfileComponent<PlayerProfileComponent>((EngineOnline.Engine.ClientModeExtension.GetClient_Atlas(World) as GameClientComponent)?.CurrentPlayerFedId ?? (Credential)(string)null);

        GameCrmComponent CRMComponent => World.GetGameCRM();

        [Attributes.RemoteClientServer]
        void SetSession(RemoteSource remoteSource = null)
        {
            if (this.RemoteCall_Atlas(true).CheckAndInvoke())
            {
            }
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            UpdateOnPause = true;

            // Subscribed here and removed in OnDestroy so the world keeps no handler after
            // destruction.
            World.LoadingScene += World_LoadingScene;
        }

        protected override void OnDestroy()
        {
            World.LoadingScene -= World_LoadingScene;
            base.OnDestroy();
        }

        void World_LoadingScene(object sender, World.LoadingEventArgs e)
        {
            // Any scene load invalidates readiness until OnSynchronizationReady runs again.
            IsSyncReady = false;
        }

        public LevelInfo CurrentLevelInfo { get { return LevelPath; } }

        /// <summary>
        /// Server role comes from the ServerType string; on a client both properties are false.
        /// </summary>
        protected bool IsTS => World.IsServer == true && World.GetServer_Atlas().ServerType == "ts";
        protected bool IsGS => World.IsServer == true && World.GetServer_Atlas().ServerType == "gs";

        protected override void OnSynchronizationReady()
        {
            GameApplication.sLoadingTracker.AddLog(DateTime.UtcNow, "OnSynchronizationReady");

            // Consumed by the next OnUpdate, which defers the loading-complete logs and the
            // OnReachedInGameAndStartsPlaying event by one update.
            this._logUpdate = true;
            this.IsSyncReady = true;
            base.OnSynchronizationReady();

            if (!World.IsServer_Atlas() && this._loadProfile)
            {
                this._loadProfile = false;
            }

            // Load completion is flagged on the game client only while it is connected.
            if (IsClient && World.GetClient_Atlas().IsConnected)
            {
                (World.GetClient_Atlas() as GameClientComponent).LoadCompleted = true;
            }
        }

        public bool IsSyncReady
        {
            get;
            private set;
        }

        protected override bool ShouldReset()
        {
            return false;
        }

        public override void OnStart()
        {
            // On a "ts" server the sync test is skipped, and pushes are manual unless the debug
            // flag selects time-based sync; the flag is read only here, so a change applies at the
            // next OnStart.
            if (IsTS)
            {
                IgnoreSynchronizationTest = true;
                Mode = ForceSyncEveryFrameRebootNeeded ? SynchronizationMode.Time : SynchronizationMode.ManualPush;

            }
            // Copying the pending UID before base start lets HasMatchingLevelUID succeed for the
            // new level.
            LevelUID = NextLevelUID;
            base.OnStart();
        }

        public override void OnStop()
        {
            IsSyncReady = false;
            base.OnStop();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // One-shot request: the flag is cleared first and the template load is started without
            // awaiting, so OnUpdate does not block.
            if (ShouldLoadProfile)
            {
                ShouldLoadProfile = false;
                MoreAsync.FireAndForgetTask((Client as GameClientComponent).LoadLevelFromTemplate());
            }

            if (_logUpdate)
            {
                this._logUpdate = false;

                Ixtarex.Engine.GameApplication.sLoadingTracker.PopScope("UpdateAfterSyncReady");
                // DateTime.Now is used here because Process.StartTime is in local time;
                // subtracting it from UtcNow would skew the duration by the UTC offset.
                Ixtarex.Engine.GameApplication.sLoadingTracker.AddScope("FirstLoading", DateTime.Now - Process.GetCurrentProcess().StartTime, true);
                Ixtarex.Engine.GameApplication.sLoadingTracker.AddLog(DateTime.UtcNow, "UpdateAfterSyncReady");

                OnReachedInGameAndStartsPlaying?.Invoke(this, EventArgs.Empty);

            }
        }

        public override void OnConstantUpdate()
        {
            // Debug toggles are copied into the base on every constant update, so changes take
            // effect live.
            base.EnableNetworkProfiling = EnableNetworkTALROLINScope;
            base.Verbose = EnableNetworkVerbose;

            var client = Client as GameClientComponent;
            base.OnConstantUpdate();
        }

        /// <summary>
        /// Runs only the base start, skipping the "ts" setup and the LevelUID copy in OnStart.
        /// </summary>
        public void ReconnectToServer()
        {
            base.OnStart();
        }

        public void OnConnectionError()
        {
            // Drops queued RPCs and pending requests so nothing from the failed connection is sent
            // later.
            queuedRPC.Clear();
            Requests.Clear();
        }

        /// <summary>
        /// Sync is ready but all level data was loaded. This is used for client level reconnection for which we don't want a complete relevel.
        /// </summary>
        public void OnReconnectWithNoLoad()
        {
            // OnLevelPathChanged reads this flag to buffer messages without a full level load.
            ShouldTriggerSynchronizationReady = true;
        }

        /// <summary>
        /// Tick values of recent sends, oldest first, pruned to the last two seconds.
        /// </summary>
        List<long> _RPCTimestamps = new List<long>();
        System.TimeSpan _testPeriod = new System.TimeSpan(0, 0, 0, 2);
        int _maxRPCSend = 20;

        public override void OnPostUpdate()
        {
            // Counts a send only on a client with a ready link and queued RPCs, while messages are
            // not buffered and CheckRPCTimestamp is still set.
            if (IsClient && !ShouldBufferMessage && Client.CurrentClientLink.IsReady && World.PlayMode != PlayMode.PlayerConnectionMode && CheckRPCTimestamp && queuedRPC.Count > 0)
            {
                
                DateTime testDate = ServerTime.Now - _testPeriod;

                // Entries are appended in time order, so pruning from the front can stop at the
                // first one newer than now minus two seconds.
                while (_RPCTimestamps.Count > 0 && _RPCTimestamps[0] < testDate.Ticks)
                {
                    _RPCTimestamps.RemoveAt(0);
                }

                _RPCTimestamps.Add(ServerTime.Now.Ticks);

                // With a limit of 20, the 21st counted pass within two seconds clears
                // CheckRPCTimestamp and calls ProcessQueuedPackets; counting stays off until
                // CheckRPCTimestamp is set again.
                if (_RPCTimestamps.Count > _maxRPCSend)
                {
                    CheckRPCTimestamp = false;
                    ProcessQueuedPackets();
                }
            }

            base.OnPostUpdate();
        }

        protected override void OnLevelPathChanged()
        {
            // In the editor, the first path change buffers messages and clears SkipLevelLoad, so
            // later changes go to the reconnection branch.
            if (SkipLevelLoad && MainLoop.IsEditor)
            {
                ShouldBufferMessage = true;
                SkipLevelLoad = false;
            }
            else if (ShouldTriggerSynchronizationReady)
            {
                ShouldBufferMessage = true;
            }
        }
    }
}
