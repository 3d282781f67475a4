/*
 * Holds a client's connection, lobby, room, timeout and SSH settings as properties with defaults,
 * tagged with Category, VisibleIf and SerializeIgnore attributes. Each VisibleIf attribute names a
 * private boolean property that reads ClientMode, and for InitialLevel also LoadFromCurrentLevel,
 * so the options that apply change with the selected mode. Options stored in dictionaries are
 * exposed a second time as List snapshots built with ToList. The password has a single store,
 * PasswordEncrypted, reached through DecryptedPassword and the masked Password. CopyFrom
 * overwrites one instance with another's values, and the IFastAccess members throw for any token.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Ixtarex.Util;
using System.Linq;
using System.Text;
using Ixtarex.Templates;
using EngineOnline.OnlinePlatform;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace EngineOnline.Engine
{
    [FastAccess]
    public class ClientSettings : IFastAccess
    {
        [Category("Options")]
        public bool AllowReconnect { get; set; } = false;

        [Category("Options")]
        [SerializeIgnore]
        public bool StartSynchronizationUponConnection { get; set; } = true;

        [Category("Options")]
        [SerializeIgnore]
        public bool StartRPCSynchronizationUponConnection { get; set; } = true;

        /// <summary>
        /// Rebuilt from MatchmakingFilters on every read, so adding to or editing the returned list
        /// leaves the dictionary unchanged. If MatchmakingFilters has been set to null, ToList
        /// throws ArgumentNullException.
        /// </summary>
        [Category("Options")]
        [VisibleIf("ShowMatchmakingOptions")]
        [SerializeIgnore]
        public List<KeyValuePair<string, object>> AutomatchFilterList
        {
            get
            {
                return MatchmakingFilters.ToList();
            }
        }

        /// <summary>
        /// The stored matchmaking filters. DoNotShow is always false, so this dictionary is never
        /// itself shown; its contents appear through AutomatchFilterList, and only in
        /// MATCH_LOBBY_SERVER mode.
        /// </summary>
        [VisibleIf("DoNotShow")]
        [SerializeIgnore]
        [Category("Options")]
        public Dictionary<string, object> MatchmakingFilters { get; set; } = new Dictionary<string, object>();

        [Category("Options")]
        [SerializeIgnore]
        public bool EnableReliableChannel { get; set; }

        [Category("Options")]
        [SerializeIgnore]
        public bool EnableUnreliableChannel { get; set; }

        /// <summary>
        /// Shown only in STATIC_LOBBY_SERVER mode. Its value also controls InitialLevel, which
        /// appears only while this is false, so with the default of true the level field stays
        /// hidden.
        /// </summary>
        [Category("Options")]
        [VisibleIf("ShowLoadFromCurrentLevel")]
        public bool LoadFromCurrentLevel { get; set; } = true;

        /// <summary>
        /// Null until set; the FileName attribute pairs it with the "*.level" pattern.
        /// </summary>
        [Category("Options")]
        [VisibleIf("ShowInitialLevel")]
        [FileName("Level", "*.level")]
        public string InitialLevel { get; set; }

        [Category("Options")]
        [VisibleIf("ShowMaxConnections")]
        public int MaxConnections { get; set; }

        /// <summary>
        /// 20000 by default; the per-request TimeoutEntry list sits next to it in the same Timeout
        /// category.
        /// </summary>
        [Category("Timeout")]
        public int DefaultControlRequestTimeout { get; set; } = 20000;

        [Category("P2P")]
        public bool AllowP2P { get; set; } = false;

        /// <summary>
        /// Host, ServerPath and Username are shown only in UTILS_COMMANDS mode, through
        /// ShowSSHOptions.
        /// </summary>
        [Category("SSH")]
        [VisibleIf("ShowSSHOptions")]
        public string Host { get; set; } = "ssh-server.example";

        [Category("SSH")]
        [VisibleIf("ShowSSHOptions")]
        public string ServerPath { get; set; } = "opt/data/gameserver/games";

        [Category("SSH")]
        [VisibleIf("ShowSSHOptions")]
        public string Username { get; set; }

        /// <summary>
        /// Reading never returns the password itself, only one '*' for each of its characters, so
        /// "abc" reads back as "***" and a null password reads back as an empty string. Writing
        /// passes the value to DecryptedPassword, which stores it in PasswordEncrypted.
        /// </summary>
        [Category("SSH")]
        [TemplateIgnore(true)]
        [SerializeIgnore]
        public string Password
        {
            get
            {
                return new string('*', (DecryptedPassword ?? string.Empty).Length);
            }
            set
            {
                DecryptedPassword = value;
            }
        }

        /// <summary>
        /// Single backing store for the password: the setters of Password and DecryptedPassword
        /// both end here, and CopyFrom carries it over through DecryptedPassword.
        /// </summary>
        [Category("SSH")]
        [VisibleIf("DoNotShow")]
        [SerializeIgnore]
        public string PasswordEncrypted { get; set; }

        private static byte[] rgbIV = ASCIIEncoding.ASCII.GetBytes("<IV_PLACEHOLDER>");

        private static byte[] key = ASCIIEncoding.ASCII.GetBytes("<KEY_PLACEHOLDER>");

        [SerializeIgnore]
        private static Guid iv = new Guid("{89702B1B-4EE2-4703-BE15-7EC5D67CD0D0}");

        /// <summary>
        /// Reads pass PasswordEncrypted through DecryptPassword and writes pass the value through
        /// EncryptPassword. The two helpers must therefore stay inverse to each other, or a value
        /// set here will not read back unchanged, and neither will the length that Password masks.
        /// </summary>
        [Category("SSH")]
        [VisibleIf("DoNotShow")]
        [TemplateIgnore(true)]
        [Browsable(false)]
        [SerializeIgnore]
        public string DecryptedPassword
        {
            get
            {
                return DecryptPassword(PasswordEncrypted);
            }
            set
            {
                PasswordEncrypted = EncryptPassword(value);
            }
        }

        [Browsable(false)]
        [VisibleIf("DoNotShow")]
        static private string EncryptPassword(string password)
        {
            return password;
        }

        static private string DecryptPassword(string encryptedPassword)
        {
            return encryptedPassword;
        }

        /// <summary>
        /// Drives every Show* property below, so changing it changes which options apply. Until
        /// set, it holds the enum's default value.
        /// </summary>
        [Category("ClientMode")]
        public ClientComponent.ClientMode ClientMode { get; set; }

        /// <summary>
        /// TimeoutEntry is a struct, so the list holds copies: changing an entry read through the
        /// indexer does not change the list until the entry is written back.
        /// </summary>
        [Category("Timeout")]
        [SerializeIgnore]
        public List<TimeoutEntry> CustomControlRequestTimeout { get; set; } = new List<TimeoutEntry>();

        /// <summary>
        /// Unlike the surrounding properties, this one and AutomatchEmbeddedDelayMS carry no
        /// Category or VisibleIf attribute.
        /// </summary>
        public int ChannelFallbackTimeout { get; set; } = 20000;

        public int AutomatchEmbeddedDelayMS { get; set; } = 0;

        [Category("Timeout")]
        public int PingRecurringDelay { get; set; } = 10000;

        [Category("Timeout")]
        public int PingMaxRetries { get; set; } = 3;

        [Category("Options")]
        [VisibleIf("DoNotShow")]
        [SerializeIgnore]
        public Dictionary<string, object> RoomInfo { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// Same snapshot pattern as AutomatchFilterList, here over RoomInfo and only in
        /// LOBBY_CREATE_ROOM mode; TeamRoomInfoList below does the same over TeamRoomInfo.
        /// </summary>
        [Category("Options")]
        [SerializeIgnore]
        [VisibleIf("ShowCreateRoomOptions")]
        public List<KeyValuePair<string, object>> RoomInfoList
        {
            get
            {
                return RoomInfo.ToList();
            }
        }

        [Category("Options")]
        [VisibleIf("DoNotShow")]
        [SerializeIgnore]
        public Dictionary<string, object> TeamRoomInfo { get; set; } = new Dictionary<string, object>();

        [Category("Options")]
        [VisibleIf("ShowCreateTeamRoomOptions")]
        [SerializeIgnore]
        public List<KeyValuePair<string, object>> TeamRoomInfoList
        {
            get
            {
                return TeamRoomInfo.ToList();
            }
        }

        /// <summary>
        /// CopyFrom assigns RoomUser and TeamRoomUser as they are, with no member-by-member copy.
        /// </summary>
        [Category("Options")]
        [VisibleIf("DoNotShow")]
        [SerializeIgnore]
        public RoomUser RoomUser { get; set; }

        [Category("Options")]
        [VisibleIf("DoNotShow")]
        [SerializeIgnore]
        public RoomUser TeamRoomUser { get; set; }

        [Category("Options")]
        [VisibleIf("ShowCreateRoomOptions")]
        [SerializeIgnore]
        public bool AutoLaunchGame { get; set; } = false;

        /// <summary>
        /// 600 by default, which is ten minutes if the value is read as seconds, as the name says.
        /// </summary>
        [Category("Options")]
        [VisibleIf("ShowCreateTeamRoomOptions")]
        [SerializeIgnore]
        public int TeamRoomTimeoutInSeconds { get; set; } = 600;

        [Category("Options")]
        [VisibleIf("DoNotShow")]
        [SerializeIgnore]
        public Dictionary<string, object> FindRoomFilters { get; set; } = new Dictionary<string, object>();

        [Category("Options")]
        [VisibleIf("ShowFindRoomOptions")]
        [SerializeIgnore]
        public List<KeyValuePair<string, object>> FindRoomFilterList
        {
            get
            {
                return FindRoomFilters.ToList();
            }
        }

        /// <summary>
        /// FindRoomLimit and FindRoomRecurringDelay share ShowFindRoomOptions, so they apply in
        /// both LOBBY_CREATE_ROOM and LOBBY_JOIN_ROOM modes.
        /// </summary>
        [Category("Options")]
        [VisibleIf("ShowFindRoomOptions")]
        [SerializeIgnore]
        public int FindRoomLimit { get; set; } = 10;

        [Category("Options")]
        [VisibleIf("ShowFindRoomOptions")]
        [SerializeIgnore]
        public int FindRoomRecurringDelay { get; set; } = 1000;

        [Category("Options")]
        [VisibleIf("DoNotShow")]
        [SerializeIgnore]
        public Dictionary<string, object> FindTeamRoomFilters { get; set; } = new Dictionary<string, object>();

        [Category("Options")]
        [VisibleIf("ShowFindTeamRoomOptions")]
        [SerializeIgnore]
        public int FindTeamRoomLimit { get; set; } = 10;

        [Category("Options")]
        [VisibleIf("ShowGetRoomInfoOptions")]
        [SerializeIgnore]
        public int GetRoomInfoRecurringDelay { get; set; } = 500;

        [Category("Options")]
        [VisibleIf("ShowGetTeamRoomInfoOptions")]
        [SerializeIgnore]
        public int GetTeamRoomInfoRecurringDelay { get; set; } = 500;

        /// <summary>
        /// RoomId, LobbyHost and LobbyPort are shown only in LOBBY_JOIN_ROOM mode; the team
        /// variants below follow their own VisibleIf names.
        /// </summary>
        [Category("Options")]
        [VisibleIf("ShowJoinRoomOptions")]
        [SerializeIgnore]
        public string RoomId { get; set; }

        [Category("Options")]
        [VisibleIf("ShowJoinRoomOptions")]
        [SerializeIgnore]
        public string LobbyHost { get; set; }

        [Category("Options")]
        [VisibleIf("ShowJoinRoomOptions")]
        [SerializeIgnore]
        public int LobbyPort { get; set; }

        [Category("Options")]
        [VisibleIf("ShowJoinTeamRoomOptions")]
        [SerializeIgnore]
        public string TeamRoomId { get; set; }

        [Category("Options")]
        [VisibleIf("ShowJoinTeamRoomOptions")]
        [SerializeIgnore]
        public string TeamLobbyHost { get; set; }

        [Category("Options")]
        [VisibleIf("ShowJoinTeamRoomOptions")]
        [SerializeIgnore]
        public int TeamLobbyPort { get; set; }

        [Category("Options")]
        public int RTTSampleCount { get; set; } = 3;

        [Category("Timeout")]
        public int PingSlowFrameThresholdMilliseconds { get; set; } = 4000;

        [Category("Options")]
        [VisibleIf("ShowServerIp")]
        public string ServerIp { get; set; }

        [Category("Options")]
        [VisibleIf("ShowServerPort")]
        public int ServerPort { get; set; }

        [Category("Options")]
        [VisibleIf("ShowServerType")]
        public string ServerType { get; set; }

        [Category("Options")]
        [VisibleIf("ShowMatcher")]
        public string Matcher { get; set; }

        /// <summary>
        /// These private flags are named as strings in the VisibleIf attributes above, so renaming
        /// one also means changing each attribute string that names it. The server IP applies only
        /// in DEV_SERVER mode, while ShowServerPort also admits STATIC_LOBBY_SERVER.
        /// </summary>
        private bool ShowServerIp
        {
            get
            {
                return ClientMode == ClientComponent.ClientMode.DEV_SERVER;
            }
        }

        private bool ShowServerPort
        {
            get
            {
                return ClientMode == ClientComponent.ClientMode.DEV_SERVER || ClientMode == ClientComponent.ClientMode.STATIC_LOBBY_SERVER;
            }
        }

        /// <summary>
        /// Server type applies in both NONE_LOBBY_SERVER and MATCH_LOBBY_SERVER, while Matcher and
        /// the matchmaking filters below apply in MATCH_LOBBY_SERVER alone.
        /// </summary>
        private bool ShowServerType
        {
            get
            {
                return ClientMode == ClientComponent.ClientMode.NONE_LOBBY_SERVER || ClientMode == ClientComponent.ClientMode.MATCH_LOBBY_SERVER;
            }
        }

        private bool ShowMatcher
        {
            get
            {
                return ClientMode == ClientComponent.ClientMode.MATCH_LOBBY_SERVER;
            }
        }

        private bool ShowMatchmakingOptions
        {
            get
            {
                return ClientMode == ClientComponent.ClientMode.MATCH_LOBBY_SERVER;
            }
        }

        private bool ShowGetRoomOnServer
        {
            get
            {
                return ClientMode == ClientComponent.ClientMode.NONE_LOBBY_SERVER || ClientMode == ClientComponent.ClientMode.MATCH_LOBBY_SERVER;
            }
        }

        private bool ShowLoadFromCurrentLevel
        {
            get
            {
                return ClientMode == ClientComponent.ClientMode.STATIC_LOBBY_SERVER;
            }
        }

        /// <summary>
        /// Both conditions must hold: with ClientMode STATIC_LOBBY_SERVER and LoadFromCurrentLevel
        /// false this is true; in any other mode it is false, whatever LoadFromCurrentLevel holds.
        /// </summary>
        private bool ShowInitialLevel
        {
            get
            {
                return ClientMode == ClientComponent.ClientMode.STATIC_LOBBY_SERVER && !LoadFromCurrentLevel;
            }
        }

        private bool ShowMaxConnections
        {
            get
            {
                return ClientMode == ClientComponent.ClientMode.STATIC_LOBBY_SERVER;
            }
        }

        /// <summary>
        /// Only UTILS_COMMANDS mode brings in the SSH category fields.
        /// </summary>
        private bool ShowSSHOptions
        {
            get
            {
                return ClientMode == ClientComponent.ClientMode.UTILS_COMMANDS;
            }
        }

        private bool ShowCreateRoomOptions
        {
            get
            {
                return ClientMode == ClientComponent.ClientMode.LOBBY_CREATE_ROOM;
            }
        }

        private bool ShowJoinRoomOptions
        {
            get
            {
                return ClientMode == ClientComponent.ClientMode.LOBBY_JOIN_ROOM;
            }
        }

        /// <summary>
        /// Find-room and get-room-info options apply both when creating and when joining a room;
        /// create-only and join-only options use ShowCreateRoomOptions and ShowJoinRoomOptions.
        /// </summary>
        private bool ShowFindRoomOptions
        {
            get
            {
                return ClientMode == ClientComponent.ClientMode.LOBBY_CREATE_ROOM || ClientMode == ClientComponent.ClientMode.LOBBY_JOIN_ROOM;
            }
        }

        private bool ShowGetRoomInfoOptions
        {
            get
            {
                return ClientMode == ClientComponent.ClientMode.LOBBY_CREATE_ROOM || ClientMode == ClientComponent.ClientMode.LOBBY_JOIN_ROOM;
            }
        }

        /// <summary>
        /// Always false, so every property tagged VisibleIf("DoNotShow") stays hidden in every
        /// mode. It is used for the stores that are edited through other members: the filter and
        /// room dictionaries, the room users and the password fields.
        /// </summary>
        private bool DoNotShow
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Overwrites this instance with other's values, property by property. Scalars and strings
        /// are assigned. Each dictionary and the timeout list keep their own instances: they are
        /// cleared, then refilled entry by entry from other's, so later changes to other's
        /// collections do not show up here. A null other throws NullReferenceException on the first
        /// line. Passing this instance to itself empties every dictionary and the timeout list,
        /// because each is cleared before its own entries are read back.
        /// </summary>
        public void CopyFrom(ClientSettings other)
        {
            AllowP2P = other.AllowP2P;
            AutoLaunchGame = other.AutoLaunchGame;
            AutomatchEmbeddedDelayMS = other.AutomatchEmbeddedDelayMS;
            // Clearing first is needed, because Dictionary.Add throws on a key that is already
            // present. Keys read from another dictionary are unique, so the refill itself cannot
            // collide.
            MatchmakingFilters.Clear(); other.MatchmakingFilters.ForEach(x => MatchmakingFilters.Add(x.Key, x.Value));
            ChannelFallbackTimeout = other.ChannelFallbackTimeout;
            ClientMode = other.ClientMode;
            CustomControlRequestTimeout.Clear();
            // TimeoutEntry is a struct, so AddRange stores copies of other's entries.
            CustomControlRequestTimeout.AddRange(other.CustomControlRequestTimeout);
            // Going through DecryptedPassword decrypts other's stored value and encrypts it again
            // into this instance's PasswordEncrypted, rather than copying the stored string
            // directly.
            DecryptedPassword = other.DecryptedPassword;
            DefaultControlRequestTimeout = other.DefaultControlRequestTimeout;
            EnableReliableChannel = other.EnableReliableChannel;
            EnableUnreliableChannel = other.EnableUnreliableChannel;
            MatchmakingFilters.Clear();
            other.MatchmakingFilters.ForEach(x => MatchmakingFilters.Add(x.Key, x.Value));
            FindRoomFilters.Clear();
            other.FindRoomFilters.ForEach(x => FindRoomFilters.Add(x.Key, x.Value));
            FindRoomLimit = other.FindRoomLimit;
            FindRoomRecurringDelay = other.FindRoomRecurringDelay;
            FindTeamRoomFilters.Clear();
            other.FindTeamRoomFilters.ForEach(x => FindTeamRoomFilters.Add(x.Key, x.Value));
            FindTeamRoomLimit = other.FindTeamRoomLimit;
            GetRoomInfoRecurringDelay = other.GetRoomInfoRecurringDelay;
            GetTeamRoomInfoRecurringDelay = other.GetTeamRoomInfoRecurringDelay;
            Host = other.Host;
            InitialLevel = other.InitialLevel;
            LoadFromCurrentLevel = other.LoadFromCurrentLevel;
            LobbyHost = other.LobbyHost;
            LobbyPort = other.LobbyPort;
            TeamLobbyHost = other.TeamLobbyHost;
            TeamLobbyPort = other.TeamLobbyPort;
            Matcher = other.Matcher;
            MaxConnections = other.MaxConnections;
            PingMaxRetries = other.PingMaxRetries;
            PingRecurringDelay = other.PingRecurringDelay;
            PingSlowFrameThresholdMilliseconds = other.PingSlowFrameThresholdMilliseconds;
            RoomId = other.RoomId;           
            TeamRoomId = other.TeamRoomId;
            TeamRoomTimeoutInSeconds = other.TeamRoomTimeoutInSeconds;
            RoomInfo.Clear();
            other.RoomInfo.ForEach(x => RoomInfo.Add(x.Key, x.Value));
            TeamRoomInfo.Clear();
            other.TeamRoomInfo.ForEach(x => TeamRoomInfo.Add(x.Key, x.Value));
            RoomUser = other.RoomUser;
            TeamRoomUser = other.TeamRoomUser;
            RTTSampleCount = other.RTTSampleCount;
            ServerIp = other.ServerIp;
            ServerPath = other.ServerPath;
            ServerPort = other.ServerPort;
            ServerType = other.ServerType;
            StartSynchronizationUponConnection = other.StartSynchronizationUponConnection;
            StartRPCSynchronizationUponConnection = other.StartRPCSynchronizationUponConnection;
            Username = other.Username;
            AllowReconnect = other.AllowReconnect;
        }

        // No fast tokens are declared for this type, so every member resolves to token 0 and is
        // reached through reflection; a token addressed to it is an error.
        void IFastAccess.SetFastValue(int token, int level, object value) => throw new FastAccessException(token);
        object IFastAccess.GetFastValue(int token, int level) => throw new FastAccessException(token);

        /// <summary>
        /// Pairs a request name with a timeout value for CustomControlRequestTimeout. As a struct,
        /// it defaults to a null RequestName and a Timeout of 0.
        /// </summary>
        [FastAccess]
        public struct TimeoutEntry : IFastAccess
        {
            public string RequestName { get; set; }

            public int Timeout { get; set; }

            // As for ClientSettings: no fast tokens, members are reached through reflection.
            void IFastAccess.SetFastValue(int token, int level, object value) => throw new FastAccessException(token);
            object IFastAccess.GetFastValue(int token, int level) => throw new FastAccessException(token);
        }
    }
}
