/*
 * Collects gameplay analytics and sends them through the DeltaDNA base class this component
 * extends. Initialization waits for an online session to open. Default events and a snapshot of
 * inventory and placed buildings wait until the player level has loaded. A pending race-completion
 * event waits for either a matching leaderboard score or an active event without leaderboards.
 * Finder usages, token collections and visitor gifts are tallied in three keyed tables; OnUpdate
 * writes changed tables to local files every 25 seconds and, once five minutes have passed, sends
 * them as batched events and deletes the files. The fast-access region maps each field to a
 * numeric token so it can be read or written generically.
 */
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Game.Utils.Extensions;
using System.Collections.Generic;
using EngineOnline.OnlinePlatform;
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.PlayerProfile;
using Game.Data.Extensions;
using Game.Utils;
using Game.Utils.TokenTables;
using Credential = EngineOnline.OnlinePlatform.Credential;
using System.Text;
using Newtonsoft.Json;
using GameExt = Game.Utils.Extensions.GameExt;
using Ixtarex.Aspects;

namespace Game
{
    [Component("Game.GameDDNAComponent", false)]
    public class GameDDNAComponent : DDNA, IFastAccess
    {
        #region [FastAccess]
        [FastAccess]
        private bool eventRegistered = false;
        [FastAccess]
        private bool deltaInitialized = false;
        [FastAccess]
        private bool defaultEventsSent = false;
        /// <summary>
        /// Unique ID of the active event while it is in progress, and empty otherwise; kept current
        /// by the OnStart callback and EventManager_OnStageChanged.
        /// </summary>
        [FastAccess]
        public string SemID = string.Empty;
        [FastAccess]
        private EventManagerComponent _eventManager;
        [FastAccess]
        private PlayerProfileComponent _playerProfile;
        /// <summary>
        /// Race-completion event held back until leaderboard data or a no-leaderboard active event
        /// lets it be completed; it is recorded at most once and then set to null.
        /// </summary>
        [FastAccess]
        private GameEvent racingCompletedEvent;
        /// <summary>
        /// Token collections keyed by token ID, with amounts summed per token, waiting to be sent
        /// as one batched transaction event.
        /// </summary>
        [FastAccess]
        public Dictionary<string, Game.Utils.FileStore.Item> GlobalTransactionTokenTable = new Dictionary<string, Game.Utils.FileStore.Item>();
        /// <summary>
        /// Finder usages keyed as "&lt;id&gt;-&lt;location&gt;", each holding a running count of
        /// uses.
        /// </summary>
        [FastAccess]
        public Dictionary<string, Game.Utils.FileStore.Item> FinderUsageTable = new Dictionary<string, Game.Utils.FileStore.Item>();
        /// <summary>
        /// Visitor gifts keyed by token ID, with amounts summed across gifts.
        /// </summary>
        [FastAccess]
        public Dictionary<string, Game.Utils.FileStore.Item> VisitorGift = new Dictionary<string, Game.Utils.FileStore.Item>();
        /// <summary>
        /// Time of the last batch send; batches go out only once five minutes have passed since
        /// this value.
        /// </summary>
        [FastAccess]
        private DateTime _lastSentEvent;
        /// <summary>
        /// Time of the last save pass; starts at the default DateTime, so the first update after
        /// creation runs a save pass at once.
        /// </summary>
        [FastAccess]
        private DateTime _lastSavedEvent;
        /// <summary>
        /// Each Add call raises these counters by one; when a counter differs from its _last*
        /// partner, the table has changes not yet written to its file.
        /// </summary>
        [FastAccess]
        private int _modifiedFinderUsageCount = 0;
        [FastAccess]
        private int _modifiedGlobalTransCount = 0;
        /// <summary>
        /// Plays the same role as the counters for VisitorGift, but as a flag, because gifts are
        /// merged in whole tables.
        /// </summary>
        [FastAccess]
        private bool _hasNewVisitorGift = false;
        [FastAccess]
        private int _lastFinderUsageCount = 0;
        [FastAccess]
        private int _lastGlobalTransCount = 0;
        /// <summary>
        /// Full paths of the three local files, built in SendDefaultEvents from the save directory;
        /// they stay null until that method runs.
        /// </summary>
        [FastAccess]
        private string _finderUsageEvt;
        [FastAccess]
        private string _globalTransactionEvt;
        [FastAccess]
        private string _visitorGiftsTransactionEvt;
        public Action<string, float, string, int> OnPurchasedCompleted;
        #endregion
        [Ixtarex.Engine.UI.Diagnostics.Debug("DELTADNA")]
        public static Boolean EnableIAPTrackingForDeveloper { get; set; } = false;
        
        protected override void OnCreate()
        {
            base.OnCreate();

            // Event timestamps come from the server clock, not the device clock, so they match the
            // ServerTime values used for the send and save timers.
            SetTimestampFunc(() => ServerTime.Now);

            // Starting the timer here means the first batch send can happen no sooner than five
            // minutes after creation.
            _lastSentEvent = ServerTime.Now;
            EnableIAPTrackingForDeveloper = false;
        }
        /// <summary>
        /// Generate GO profile value (short version for deltaDNA) 
        /// </summary>
        public string GOProfileValueShort()
        {
            const string version = "v0--";
            // Every profile name is written into the same builder, which is cleared before each
            // read so no name carries over into the next one.
            var go = this.World.GetApplicationSystem<GameOptionManager>();
            StringBuilder sb = new StringBuilder(64, 4096);
            sb.Clear();
            atlas.GameOptions.GetLoadedProfileName(sb, "GPU");
            // With the GPU, CPU and MEM names g, c and m, the result is "v0--PROFILE_GPU:g ||
            // PROFILE_CPU:c || PROFILE_MEM:m".
            var perfProfile = version + "PROFILE_GPU:" + sb.ToString()+" || ";
            sb.Clear();
            atlas.GameOptions.GetLoadedProfileName(sb, "CPU");
            var perfProfileCPU = "PROFILE_CPU:" + sb.ToString() + " || ";
            sb.Clear();
            atlas.GameOptions.GetLoadedProfileName(sb, "MEM");
            var perfProfileMEM = "PROFILE_MEM:" + sb.ToString();
            sb.Clear();

            return perfProfile + perfProfileCPU + perfProfileMEM;
        }

        public override void OnStart()
        {
                // The callback runs when the event manager is available. Removing the handler
                // before adding it keeps repeated loads from subscribing twice.
                EventManagerComponent.SafeLoader.OnLoad(this, (eventManager) =>
                {
                    eventManager.OnStageChanged -= EventManager_OnStageChanged;
                    _eventManager = eventManager;
                    eventManager.OnStageChanged += EventManager_OnStageChanged;

                    // A race result registered before the manager loaded is completed here with
                    // placeholder leaderboard values when the active event has no leaderboards,
                    // because no score submission will arrive for it.
                    if (racingCompletedEvent != null && _eventManager != null && _eventManager.ActiveEvent != null && _eventManager.ActiveEvent.LeaderboardsEnabled == false)
                    {
                        racingCompletedEvent.AddParam("leaderboardId", "None");
                        racingCompletedEvent.AddParam("leaderboardScore", -1);
                        racingCompletedEvent.AddParam("leaderboardRank", -1);
                        Singleton<DDNA>.Instance?.RecordEvent(racingCompletedEvent);
                        racingCompletedEvent = null;
                    }

                    if(_eventManager.ActiveEvent != null)
                    {
                        this.SemID = _eventManager.ActiveEvent.UniqueID;
                    }
                });


            // Analytics setup depends on the session outcome: success runs InitDeltaDNA and
            // failure initializes under a fixed user ID.
            var service = EngineOnline.Engine.AuthenticationExtensions.GetAuthentication(World) as Game.Online.GameAuthenticationComponent;
            service.OpenSessionSucceded += AuthenticationComponent_OpenSessionSucceded;
            service.OpenSessionFailed += AuthenticationComponent_OpenSessionFailed;

            // Each player level load sends the default events, which go out only once, and then a
            // fresh inventory snapshot.
            GameExt.GetGameClient(this.World).PlayerLevelLoaded += this.GameClient_PlayerLevelLoaded;
        }

        public override void OnStop()
        {
            // Removes the handlers that OnStart added before the base class stops.
            var service = EngineOnline.Engine.AuthenticationExtensions.GetAuthentication(World) as Game.Online.GameAuthenticationComponent;
            service.OpenSessionSucceded -= AuthenticationComponent_OpenSessionSucceded;
            service.OpenSessionFailed -= AuthenticationComponent_OpenSessionFailed;

            GameExt.GetGameClient(this.World).PlayerLevelLoaded -= this.GameClient_PlayerLevelLoaded;

            base.OnStop();
        }

        #region scene loader

        private void GameClient_PlayerLevelLoaded(object sender, EventArgs e)
        {
            // Order matters: SendDefaultEvents stores the player profile that SendCurrentInventory
            // attaches as player progress.
            SendDefaultEvents();
            SendCurrentInventory();
        }

        #endregion

        #region DDNA_Default_Events

        private void AuthenticationComponent_OpenSessionSucceded(EngineOnline.Engine.AuthenticationComponent sender, Session session)
        {
            InitDeltaDNA();
        }

        private void InitDeltaDNA()
        {
            // The federated ID of the current session is preferred; if there is no session, the
            // user ID the base class already holds is used.
            var userID = EngineOnline.Engine.AuthenticationExtensions.GetAuthentication(World).Session?.FedId.FormattedCredential ?? this.UserID;

            // Runs once. Without a usable ID it returns early, so a later session success can
            // still initialize.
            if (deltaInitialized || String.IsNullOrEmpty(userID))
                return;

            // An empty stored user ID is treated as a first run, so the unit-system preference is
            // set before Init.
            if (String.IsNullOrEmpty(UserID))
                OnNewUser();

            // The game-started and client-device events are not sent at Init; SendDefaultEvents
            // triggers the default events later, once profile data is available. The new-player
            // event is still sent on first run.
            Settings.OnInitSendGameStartedEvent = false;
            Settings.OnInitSendClientDeviceEvent = false;
            Settings.OnFirstRunSendNewPlayerEvent = true;

            Init(userID);
            deltaInitialized = true;
        }

        private void SendDefaultEvents()
        {
            // Waits for the player profile. Without it the method returns and runs again on the
            // next level load, until defaultEventsSent is set.
            var playerProfile = ProfileComponentsExtension.GetPlayerProfile(this.World);

            if (defaultEventsSent || playerProfile == null)
                return;

            _playerProfile = playerProfile;
            IsDeveloperIP = _playerProfile.IsDeveloper;

            // These values are added before TriggerDefaultEvents so that the default events carry
            // them.
            InitialParameters.Add(new KeyValuePair<string, object>("userLevel", _playerProfile.Level));
            InitialParameters.Add(new KeyValuePair<string, object>("userXP", _playerProfile.XP));
            InitialParameters.Add(new KeyValuePair<string, object>("userName", _playerProfile.EmpireName ?? "UNKNOWN"));
            InitialParameters.Add(new KeyValuePair<string, object>("idfa", PlatformInfo.Idfa ?? string.Empty)); 

            if (Game.Components.Settings.GameOptionComponent.PerformanceOptionRead)
                InitialParameters.Add(new KeyValuePair<string, object>("perfOptionRead", Game.Components.Settings.GameOptionComponent.PerformanceOptionRead));


            // Device-info events carry the GPU/CPU/MEM profile string built by
            // GOProfileValueShort.
            DeviceInfosParameters.Add(new KeyValuePair<string, object>("perfProfile", GOProfileValueShort()));

            ServerVersion = "TODO";

            TriggerDefaultEvents(willSendGameStartedEvent: false, willSendClientDeviceEvent: false, willSendInitSaltEvent: true, firstrunEventTriggered: true);


            //Finder usage deltadna event definition
            _finderUsageEvt = System.IO.Path.Combine(TalrolinStream.SavePath, "FinderUsageEvt.data");
            //transaction deltaDNA event definition
            _globalTransactionEvt = System.IO.Path.Combine(TalrolinStream.SavePath, "GlobalTransactionEvt.data");
            //visitor gifts deltaDNA event definition
            _visitorGiftsTransactionEvt = System.IO.Path.Combine(TalrolinStream.SavePath, "VisitorGiftsTransactionEvt.data");

            // Each table is replaced by what its file holds, so anything left unsent by an earlier
            // run is picked up again. Entries added to the in-memory tables before this point are
            // not kept.
            GlobalTransactionTokenTable = Game.Utils.FileStore.Read(_globalTransactionEvt);
            FinderUsageTable = Game.Utils.FileStore.Read(_finderUsageEvt);
            VisitorGift = Game.Utils.FileStore.Read(_visitorGiftsTransactionEvt);


            defaultEventsSent = true;
        }

        private void SendCurrentInventory()
        {
            // Builds a single transaction listing everything the player owns as received products,
            // with nothing spent.
            var evt = new GameEvent("transaction");

            evt.AddTransaction("production", "inventoryStatus", "Inventory");
            evt.AddPlayerProgress(_playerProfile);

            var pReceived = new Product();

            var inventory = GameExt.GetInventory(this.World);
            if (inventory != null)
            {
                foreach (var pair in inventory.GetTokens())
                {
                    pReceived.AddItem(pair.Key, "InventoryToken", pair.Value);
                }
            }

            var buildings = GameExt.GetMap(this.World)?.GetBuildings(true);
            if (buildings != null)
            {
                // Each building adds its own item with amount 1, so several buildings with the
                // same ID are each added separately.
                foreach (var building in buildings)
                {
                    pReceived.AddItem(building.BuildingID, "BuildingOnMap", 1);
                }
            }

            evt.AddParam("productsReceived", pReceived);
            evt.AddParam("productsSpent", new Product());

            Singleton<DDNA>.Instance?.RecordEvent(evt);
        }

        private void AuthenticationComponent_OpenSessionFailed(object sender, Exception e)
        {
            // deltaInitialized is not set here, so a later successful session still runs
            // InitDeltaDNA.
            Init("InvalidUser");
        }

        private void OnNewUser()
        {
            // The country comes from the authentication device info and defaults to "US" when the
            // world, authentication, device info or country is missing.
            string imperial = (this.World != null ? EngineOnline.Engine.AuthenticationExtensions.GetAuthentication(this.World)?.DeviceInfos?.Country : null) ?? "US";
            // Only "US" and "UK" select imperial units; for example, "FR" selects metric.
            bool imperialSystem = imperial == "US" || imperial == "UK";

            // The choice is written to the saved settings and persisted at once; if the settings
            // component is absent, nothing changes.
            Game.Components.Settings.GreaseSettingsComponent greaseSettings = GameApplication.Instance.Settings.GetComponent<Game.Components.Settings.GreaseSettingsComponent>();
            if (greaseSettings != null)
            {
                greaseSettings.SavedSettings.IsImperialSystem = imperialSystem;

                greaseSettings.SaveToFile();
            }
        }

        #endregion

        #region DDNA_Event_Events

        private void World_LoadedScene(object sender, World.LoadingEventArgs e)
        {
        }

        private void OnSubmitScoreCompleted(string leaderboardId, EngineOnline.OnlinePlatform.Leaderboard.LeaderboardEntry entry)
        {
            // Only leaderboards whose ID contains "ev_speedcontrol" complete the pending race
            // event. Other submissions, or a null entry, leave it pending.
            if (entry != null && racingCompletedEvent != null && leaderboardId.Contains("ev_speedcontrol"))
            {
                racingCompletedEvent.AddParam("leaderboardId", leaderboardId);
                int val = -1;
                int rank = -1;
                // The entry carries score and rank as strings, and they are parsed to integers
                // before being attached.
                Int32.TryParse(entry.Score, out val);
                Int32.TryParse(entry.Rank, out rank);
                racingCompletedEvent.AddParam("leaderboardScore", val);
                racingCompletedEvent.AddParam("leaderboardRank", rank);

                Singleton<DDNA>.Instance?.RecordEvent(racingCompletedEvent);
                racingCompletedEvent = null;
            }
        }
        #endregion

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Removes the stage handler added in OnStart so the event manager does not keep
            // calling this destroyed component.
            if (_eventManager != null)
            {
                _eventManager.OnStageChanged -= EventManager_OnStageChanged;
            }
            _eventManager = null;

            World.LoadedScene -= World_LoadedScene;
        }

        private void EventManager_OnStageChanged(object sender, EventArgs e)
        {
            if (_eventManager != null)
            {
                // InProgress takes the active event's ID, and Completed or None clear it; any
                // other state leaves SemID as it was.
                if (_eventManager.State == EventComponent.EEventState.InProgress)
                {
                    SemID = _eventManager.ActiveEvent.UniqueID;
                }
                else if (_eventManager.State == EventComponent.EEventState.Completed || _eventManager.State == EventComponent.EEventState.None)
                {
                    SemID = string.Empty;
                }
            }
        }

        ///<summary>
        ///DDNA event
        ///</summary>
        public void RegisterRaceCompletedEvent(GameEvent RacingCompletedEvent)
        {
            // Stores the event without recording it. OnStart's loader callback or
            // OnSubmitScoreCompleted later adds the leaderboard fields and sends it.
            racingCompletedEvent = RacingCompletedEvent;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // _lastSentEvent moves only when a batch is actually sent. After five minutes, an
            // empty table is therefore checked on every update and sent on the first update where
            // it has data.
            if (ServerTime.Now > _lastSentEvent + TimeSpan.FromMinutes(5))
            {
                //if not empty
                if (GlobalTransactionTokenTable.Any() && _playerProfile != null)
                {
                    var e = new GameEvent("transaction");
                    e.AddTransaction("production", "tokencollectBatch", "buildings");
                    e.AddPlayerProgress(_playerProfile);

                    var pReceive = new Product();
                    foreach (var pair in GlobalTransactionTokenTable)
                    {
                        // Entries missing a name or type are left out of the event but are still
                        // cleared with the table below.
                        if (!String.IsNullOrEmpty(pair.Value?.ItemName) && !String.IsNullOrEmpty(pair.Value?.ItemType))
                        {
                            pReceive.AddItem(pair.Value.ItemName, pair.Value.ItemType, pair.Value.itemAmount);
                        }
                    }
                    e.AddParam("productsReceived", pReceive);
                    e.AddParam("productsSpent", new Product());
                    RecordEvent(e);
                    // The table is swapped for a new one and its file deleted, so sent entries are
                    // neither sent again nor reloaded in a later run.
                    GlobalTransactionTokenTable = new Dictionary<string, Game.Utils.FileStore.Item>();
                    _lastSentEvent = ServerTime.Now;

                    if (File.Exists(_globalTransactionEvt))
                        File.Delete(_globalTransactionEvt); // dump file
                }

                //if not empty
                if (FinderUsageTable.Any())
                {
                    //Record rewardReceived
                    var evt = new GameEvent("finderUsage");
                    evt.AddPlayerProgress(_playerProfile);

                    // Finder usage is reported as a reward whose products are the per-ID,
                    // per-location counts.
                    var reward = new Params();
                    reward.AddParam("rewardName", "finderUsage");
                    var productsRewardReceived = new Product();

                    foreach (var pair in FinderUsageTable)
                    {
                        if (!String.IsNullOrEmpty(pair.Value?.ItemName) && !String.IsNullOrEmpty(pair.Value?.ItemType))
                        {
                            productsRewardReceived.AddItem(pair.Value.ItemName, pair.Value.ItemType, pair.Value.itemAmount);
                        }
                    }

                    reward.AddParam("rewardProducts", productsRewardReceived.AsDictionary());
                    evt.AddParam("reward", reward);
                    RecordEvent(evt);
                    FinderUsageTable = new Dictionary<string, Game.Utils.FileStore.Item>();
                    _lastSentEvent = ServerTime.Now;

                    if (File.Exists(_finderUsageEvt))
                        File.Delete(_finderUsageEvt); // dump file
                }

                //if not empty
                if (VisitorGift.Any())
                {
                    // Gift items are turned back into tokens by name, so the event's products are
                    // built from a token table, not from items added one by one.
                    var gift = new BaseTokenTable();
                    foreach (var pair in VisitorGift)
                    {
                        if (!String.IsNullOrEmpty(pair.Value?.ItemName) && !String.IsNullOrEmpty(pair.Value?.ItemType))
                        {
                            gift.Add(pair.Value.ItemName.ToToken(), pair.Value.itemAmount);
                        }
                    }

                    new GameEvent("transaction")
                        .AddPlayerProgress(_playerProfile)
                        .AddParam("transactionName", "VisitorGift")
                        .AddParam("transactionType", "GIFT")
                        .AddParam("productsSpent", new Product())
                        .AddProduct("productsReceived", gift)
                        .Record();

                    // Clearing the table and the flag together keeps the save pass from writing an
                    // empty or stale gift file.
                    VisitorGift.Clear();
                    _hasNewVisitorGift = false;
                    _lastSentEvent = ServerTime.Now;

                    if (File.Exists(_visitorGiftsTransactionEvt))
                        File.Delete(_visitorGiftsTransactionEvt); // dump files
                }
            }

            //triger save to file each 25 seconds and if there are changes
            if (ServerTime.Now > _lastSavedEvent + TimeSpan.FromSeconds(25))
            {
                try {
                    var time = ServerTime.Now;

                    // A table is written only when it has changed since the last save and still
                    // holds entries. Its file is removed when the table is sent.
                    if (_lastFinderUsageCount != _modifiedFinderUsageCount && FinderUsageTable.Any())
                    {
                        Game.Utils.FileStore.Write(FinderUsageTable, _finderUsageEvt);//save all list in a local file
                        _lastFinderUsageCount = _modifiedFinderUsageCount;
                    }

                    if (_lastGlobalTransCount != _modifiedGlobalTransCount && GlobalTransactionTokenTable.Any())
                    {
                        Game.Utils.FileStore.Write(GlobalTransactionTokenTable, _globalTransactionEvt);//save all list in a local file
                        _lastGlobalTransCount = _modifiedGlobalTransCount;
                    }

                    if (_hasNewVisitorGift && VisitorGift.Any())
                    {
                        Game.Utils.FileStore.Write(VisitorGift, _visitorGiftsTransactionEvt);//save all list in a local file
                        _hasNewVisitorGift = false;
                    }
                }
                catch (Exception) {
                    _lastFinderUsageCount = _modifiedFinderUsageCount;
                    _lastGlobalTransCount = _modifiedGlobalTransCount;
                    _hasNewVisitorGift = false;
                }

                // Updated even when nothing was written, so the check runs at most once every 25
                // seconds.
                _lastSavedEvent = ServerTime.Now;
            }
        }

        [Ixtarex.Util.Verb]
        public void testEngage()
        {
            // Requests an engagement for "testDecisionPoint". When the response builds an image
            // message, the message downloads its resources and is shown once they arrive.
            Engagement engagement = new Engagement("testDecisionPoint")
                                       .AddParam("transactionLocation", "");

            Singleton<DDNA>.Instance.RequestEngagement(engagement, response =>
            {
                ImageMessage imageMessage = ImageMessage.Create(response);

                if (imageMessage != null) 
                {
                    imageMessage.OnDidReceiveResources += () =>
                    {
                        imageMessage.Show();
                    };

                    imageMessage.FetchResources();
                }
                else 
                {

                }
            },
            exception =>
            {
            });
        }

        /// <summary>
        /// Counts one use per call under the key "&lt;id&gt;-&lt;location&gt;". A null or empty
        /// location is stored as "empty". For example, ("a1", null) twice gives the key "a1-empty"
        /// with amount 2. Calls with an empty ID are ignored.
        /// </summary>
        public void AddFinderUsage(string achievementID, string location)
        {
            if (!String.IsNullOrEmpty(achievementID))
            {
                location = String.IsNullOrEmpty(location) ? "empty" : location;

                if (!FinderUsageTable.ContainsKey(achievementID + "-" + location))
                {
                    FinderUsageTable.Add(achievementID + "-" + location, new Game.Utils.FileStore.Item(1, achievementID, location));
                }
                else
                {
                    FinderUsageTable[achievementID + "-" + location].itemAmount += 1;
                }

                _modifiedFinderUsageCount += 1;
            }
        }
        /// <summary>
        /// Works like the string overload, but the token's ID is the key prefix; calls with a null
        /// token or empty ID are ignored.
        /// </summary>
        public void AddFinderUsage(Game.Data.Token token, string location)
        {
            if (token != null && !String.IsNullOrEmpty(token.ID))
            {
                location = String.IsNullOrEmpty(location) ? "empty" : location;

                if (!FinderUsageTable.ContainsKey(token.ID + "-" + location))
                {
                    FinderUsageTable.Add(token.ID + "-" + location, new Game.Utils.FileStore.Item(1, token.ID, location));
                }
                else
                {
                    FinderUsageTable[token.ID + "-" + location].itemAmount += 1;
                }

                _modifiedFinderUsageCount += 1;
            }
        }

        /// <summary>
        /// Sums amounts per token ID. For example, adding 5 and then 3 of the same token gives
        /// itemAmount 8, and the change counter rises by 2, once per call.
        /// </summary>
        public void AddTokenInGlobalTransactionTokenTable(Game.Data.Token token, Int32 amount)
        {
            if (token != null && !String.IsNullOrEmpty(token.ID))
            {
                if (!GlobalTransactionTokenTable.ContainsKey(token.ID))
                {
                    GlobalTransactionTokenTable.Add(token.ID, new Game.Utils.FileStore.Item(amount, token.ID, token.Type.Name()));
                }
                else
                {
                    GlobalTransactionTokenTable[token.ID].itemAmount += amount;
                }

                _modifiedGlobalTransCount += 1;
            }
        }

        /// <summary>
        /// Merges each entry with a token ID into the table by summing amounts. The flag is set
        /// even when the gift added nothing, which only causes a save check.
        /// </summary>
        public void AddVisitorGift(Game.Utils.TokenTables.ITokenTable gift)
        {
            foreach (var entry in gift.AsEnumerable())
            {
                if (entry != null && !String.IsNullOrEmpty(entry.Token?.ID))
                {
                    if (VisitorGift.ContainsKey(entry.Token.ID))
                    {
                        VisitorGift[entry.Token.ID].itemAmount += entry.Amount;
                    }
                    else
                    {
                        VisitorGift.Add(entry.Token.ID, new Game.Utils.FileStore.Item(entry.Amount, entry.Token.ID, entry.Token.Type.Name()));
                    }
                }
            }

            _hasNewVisitorGift = true;
        }

        #region FAST ACCESS

        /// <summary>
        /// Built on first use and then shared by all instances. Keys name the assembly-qualified
        /// type and the field, and values are the field tokens 1 to 21 used by the switches below.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// The method is synchronized, so the lazy map build cannot run twice at the same time. An
        /// unknown key gives token 0, and the level is packed into bits 24 and up; for example,
        /// SemID at level 2 gives 4 | (2 &lt;&lt; 24) = 33554436.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetFastAccessToken(FastTokenKey fastTokenKey, int level) {

			if (__FastAccessMap == null)
				__FastAccessMap = new Dictionary<FastTokenKey, int> {

            {new FastTokenKey("[Game.dll]Game.GameDDNAComponent", "eventRegistered"), 1},
            {new FastTokenKey("[Game.dll]Game.GameDDNAComponent", "deltaInitialized"), 2},
            {new FastTokenKey("[Game.dll]Game.GameDDNAComponent", "defaultEventsSent"), 3},
            {new FastTokenKey("[Game.dll]Game.GameDDNAComponent", "SemID"), 4},
            {new FastTokenKey("[Game.dll]Game.GameDDNAComponent", "_eventManager"), 5},
            {new FastTokenKey("[Game.dll]Game.GameDDNAComponent", "_playerProfile"), 6},
            {new FastTokenKey("[Game.dll]Game.GameDDNAComponent", "racingCompletedEvent"), 7},
            {new FastTokenKey("[Game.dll]Game.GameDDNAComponent", "GlobalTransactionTokenTable"), 8},
            {new FastTokenKey("[Game.dll]Game.GameDDNAComponent", "FinderUsageTable"), 9},
            {new FastTokenKey("[Game.dll]Game.GameDDNAComponent", "VisitorGift"), 10},
            {new FastTokenKey("[Game.dll]Game.GameDDNAComponent", "_lastSentEvent"), 11},
            {new FastTokenKey("[Game.dll]Game.GameDDNAComponent", "_lastSavedEvent"), 12},
            {new FastTokenKey("[Game.dll]Game.GameDDNAComponent", "_modifiedFinderUsageCount"), 13},
            {new FastTokenKey("[Game.dll]Game.GameDDNAComponent", "_modifiedGlobalTransCount"), 14},
            {new FastTokenKey("[Game.dll]Game.GameDDNAComponent", "_hasNewVisitorGift"), 15},
            {new FastTokenKey("[Game.dll]Game.GameDDNAComponent", "_lastFinderUsageCount"), 16},
            {new FastTokenKey("[Game.dll]Game.GameDDNAComponent", "_lastGlobalTransCount"), 17},
            {new FastTokenKey("[Game.dll]Game.GameDDNAComponent", "_finderUsageEvt"), 18},
            {new FastTokenKey("[Game.dll]Game.GameDDNAComponent", "_globalTransactionEvt"), 19},
            {new FastTokenKey("[Game.dll]Game.GameDDNAComponent", "_visitorGiftsTransactionEvt"), 20},
            {new FastTokenKey("[Game.dll]Game.GameDDNAComponent", "OnPurchasedCompleted"), 21},
            };

            __FastAccessMap.TryGetValue(fastTokenKey, out int token);

			token |= level << 24;
            return token;
        }

        void IFastAccess.SetFastValue(int token, int level, object value) {

			// Only level 0 is handled, and other levels are ignored without error. Each case casts
			// the value to the field's type, and any token outside 1 to 21 throws
			// FastAccessException.
			if (level != 0) return;
			
			switch (token)
			{
                case 1:
                    eventRegistered = (bool)value;
                    break;

                case 2:
                    deltaInitialized = (bool)value;
                    break;

                case 3:
                    defaultEventsSent = (bool)value;
                    break;

                case 4:
                    SemID = (string)value;
                    break;

                case 5:
                    _eventManager = (EventManagerComponent)value;
                    break;

                case 6:
                    _playerProfile = (PlayerProfileComponent)value;
                    break;

                case 7:
                    racingCompletedEvent = (GameEvent)value;
                    break;

                case 8:
                    GlobalTransactionTokenTable = (Dictionary<string, Game.Utils.FileStore.Item>)value;
                    break;

                case 9:
                    FinderUsageTable = (Dictionary<string, Game.Utils.FileStore.Item>)value;
                    break;

                case 10:
                    VisitorGift = (Dictionary<string, Game.Utils.FileStore.Item>)value;
                    break;

                case 11:
                    _lastSentEvent = (DateTime)value;
                    break;

                case 12:
                    _lastSavedEvent = (DateTime)value;
                    break;

                case 13:
                    _modifiedFinderUsageCount = (int)value;
                    break;

                case 14:
                    _modifiedGlobalTransCount = (int)value;
                    break;

                case 15:
                    _hasNewVisitorGift = (bool)value;
                    break;

                case 16:
                    _lastFinderUsageCount = (int)value;
                    break;

                case 17:
                    _lastGlobalTransCount = (int)value;
                    break;

                case 18:
                    _finderUsageEvt = (string)value;
                    break;

                case 19:
                    _globalTransactionEvt = (string)value;
                    break;

                case 20:
                    _visitorGiftsTransactionEvt = (string)value;
                    break;

                case 21:
                    OnPurchasedCompleted = (Action<string, float, string, int>)value;
                    break;

                default:
                    throw new FastAccessException(token);
			}
        }

        object IFastAccess.GetFastValue(int token, int level) {

			object value = null;
			// Any level other than 0 returns null. Value-type fields are returned boxed, and any
			// token outside 1 to 21 throws FastAccessException.
			if (level != 0) return value;
			
			switch (token)
			{
                case 1:
                    value = eventRegistered;
					break;
					
                case 2:
                    value = deltaInitialized;
					break;
					
                case 3:
                    value = defaultEventsSent;
					break;
					
                case 4:
                    value = SemID;
					break;
					
                case 5:
                    value = _eventManager;
					break;
					
                case 6:
                    value = _playerProfile;
					break;
					
                case 7:
                    value = racingCompletedEvent;
					break;
					
                case 8:
                    value = GlobalTransactionTokenTable;
					break;
					
                case 9:
                    value = FinderUsageTable;
					break;
					
                case 10:
                    value = VisitorGift;
					break;
					
                case 11:
                    value = _lastSentEvent;
					break;
					
                case 12:
                    value = _lastSavedEvent;
					break;
					
                case 13:
                    value = _modifiedFinderUsageCount;
					break;
					
                case 14:
                    value = _modifiedGlobalTransCount;
					break;
					
                case 15:
                    value = _hasNewVisitorGift;
					break;
					
                case 16:
                    value = _lastFinderUsageCount;
					break;
					
                case 17:
                    value = _lastGlobalTransCount;
					break;
					
                case 18:
                    value = _finderUsageEvt;
					break;
					
                case 19:
                    value = _globalTransactionEvt;
					break;
					
                case 20:
                    value = _visitorGiftsTransactionEvt;
					break;
					
                case 21:
                    value = OnPurchasedCompleted;
					break;
					
                default:
                    throw new FastAccessException(token);
			}
			return value;
        }

        #endregion
    }
}
