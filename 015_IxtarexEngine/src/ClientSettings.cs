/*
 * Holds a client's connection settings as public properties that an editor or template system can
 * show, with ClientMode choosing which ones are visible. Each VisibleIf names a private bool
 * property at the end of the class, computed from ClientMode (and for InitialLevel also from
 * LoadFromCurrentLevel). Several dictionary-backed options are also exposed as read-only list
 * snapshots for display. The password is reached through three linked properties, Password,
 * DecryptedPassword and PasswordEncrypted, of which only the last has its own storage. CopyFrom
 * copies one instance into another, rebuilding its collections in place instead of sharing them.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Ixtarex.Util;
using Ixtarex.Templates;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;

namespace Ixtarex.Engine {
	/// <summary>
	/// Has no constructor logic: defaults come from property initialisers, such as
	/// DefaultControlRequestTimeout 20000, FindRoomLimit 10 and TeamRoomTimeoutInSeconds 600, and
	/// the collections start empty.
	/// </summary>
	public class ClientSettings {

		[Category("Options")]
        [SerializeIgnore]
		public bool StartSynchronizationUponConnection { get; set; } = true;

        [Category("Options")]
        [SerializeIgnore]
		public bool StartRPCSynchronizationUponConnection { get; set; } = true;

		/// <summary>
		/// Drives nearly every visibility predicate below; changing it only changes which options
		/// appear, and values of options it hides stay set.
		/// </summary>
		[Category("ClientMode")]
		public ClientComponent.ClientMode ClientMode { get; set; }

		#region ExtendedModeOptions
		/// <summary>
		/// Shown only in Remote mode, while ServerPort is shown in both Remote and Embedded modes.
		/// </summary>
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
		#endregion

		#region MatchmakingOptions
		/// <summary>
		/// Starts as an empty dictionary so CopyFrom and AutomatchFilterList can use it without a
		/// null check; assigning null through the setter would make both throw.
		/// </summary>
		[Category("Options")]
        [SerializeIgnore]
		[VisibleIf("DoNotShow")]
		public Dictionary<string, object> MatchmakingFilters { get; set; } = new Dictionary<string, object> ();

		/// <summary>
		/// Each read builds a new list from MatchmakingFilters, so edits to the returned list never
		/// reach the dictionary; there is no setter.
		/// </summary>
		[Category("Options")]
		[VisibleIf("ShowMatchmakingOptions")]
        [SerializeIgnore]
		public List<KeyValuePair<string, object>> AutomatchFilterList { get => MatchmakingFilters.ToList(); }
		#endregion

		[Category("Options")]
        [SerializeIgnore]
		public bool EnableReliableChannel { get; set; }

		[Category("Options")]
        [SerializeIgnore]
		public bool EnableUnreliableChannel { get; set; }

		[Category("Options")]
		[VisibleIf("ShowInitialLevel")]
		[FileName("Level", "*.level")]
		public string InitialLevel { get; set; }

		[Category("Options")]
		[VisibleIf("ShowMaxConnections")]
		public int MaxConnections { get; set; }

		[Category("P2P")]
		public bool AllowP2P { get; set; }

		[Category("SSH")]
		[VisibleIf("ShowSSHOptions")]
		public string Username { get; set; }

		/// <summary>
		/// Reads back as asterisks matching the stored password's length, so "abc" gives "***" and
		/// an unset password gives an empty string; writes go through DecryptedPassword into
		/// PasswordEncrypted.
		/// </summary>
		[Category("SSH")]
		[TemplateIgnore(true)]
        [SerializeIgnore]
		public string Password { get => new string('*', DecryptedPassword?.Length ?? 0); set => DecryptedPassword = value;}

        /// <summary>
        /// The only storage behind the password properties, and unlike Password and
        /// DecryptedPassword it carries no SerializeIgnore.
        /// </summary>
        [VisibleIf("DoNotShow")]
        [SerializeIgnore]
		[Category("SSH")]
		public string PasswordEncrypted { get; set; }

        const string UnigineSettingsPasswordKey = "<settings-password-key>";
        const string UnigineSettingsPasswordIV = "<settings-password-iv>";

        static byte[] rgbIV = Encoding.ASCII.GetBytes(UnigineSettingsPasswordIV);
        static byte[] key = Encoding.ASCII.GetBytes(UnigineSettingsPasswordKey);

        [SerializeIgnore]
        static Guid iv = new Guid("{89702B1B-4EE2-4703-BE15-7EC5D67CD0D0}");

        /// <summary>
        /// Both accessors route through the two helpers below, so reading or writing here reads or
        /// writes PasswordEncrypted.
        /// </summary>
        [Browsable(false), TemplateIgnore(true)]
		[Category("SSH")]
        [VisibleIf("DoNotShow")]
        [SerializeIgnore]
		public string DecryptedPassword { get => DecryptPassword(PasswordEncrypted); set => PasswordEncrypted = EncryptPassword(value);}
        
        /// <summary>
        /// Returns its argument as given, and DecryptPassword does the same, so DecryptedPassword
        /// and PasswordEncrypted hold identical text; changing one helper without the other would
        /// break the round trip through them.
        /// </summary>
        [Browsable(false), VisibleIf("DoNotShow")]
        static string EncryptPassword(string password)
		{
			return password;
        }
        
        static string DecryptPassword(string encryptedPassword)
		{
			return encryptedPassword;
		}

		[Category("Timeout")]
		public int DefaultControlRequestTimeout { get; set; } = 20000;

        public int AutomatchEmbeddedDelayMS { get; set; }

		[Category("Options")]
		[VisibleIf("DoNotShow")]
        [SerializeIgnore]
		public RoomUser RoomUser { get; set; }

		[Category("Options")]
		[VisibleIf("DoNotShow")]
        [SerializeIgnore]
		public RoomUser TeamRoomUser { get; set; }


		/// <summary>
		/// A fresh snapshot of RoomInfo on each read, like AutomatchFilterList; shown only in
		/// CreateRoom mode.
		/// </summary>
		[VisibleIf("ShowCreateRoomOptions")]
        [SerializeIgnore]
		[Category("Options")]
		public List<KeyValuePair<string, object>> RoomInfoList { get => RoomInfo.ToList(); }

		[Category("Options")]
		[VisibleIf("DoNotShow")]
        [SerializeIgnore]
		public Dictionary<string, object> RoomInfo { get; set; } = new Dictionary<string, object>();

		[Category("Options")]
		[VisibleIf("ShowCreateRoomOptions")]
        [SerializeIgnore]
		public bool AutoLaunchGame { get; set; }

		[VisibleIf("ShowCreateTeamRoomOptions")]
        [SerializeIgnore]
		[Category("Options")]
		public List<KeyValuePair<string, object>> TeamRoomInfoList { get => TeamRoomInfo.ToList(); }

		[Category("Options")]
        [SerializeIgnore]
		[VisibleIf("DoNotShow")]
		public Dictionary<string, object> TeamRoomInfo { get; set; } = new Dictionary<string, object>();

		[Category("Options")]
        [SerializeIgnore]
		[VisibleIf("ShowCreateTeamRoomOptions")]
		public int TeamRoomTimeoutInSeconds { get; set; } = 600;

		[VisibleIf("ShowFindRoomOptions")]
        [SerializeIgnore]
		[Category("Options")]
		public List<KeyValuePair<string, object>> FindRoomFilterList { get => FindRoomFilters.ToList(); }

		[Category("Options")]
        [SerializeIgnore]
		[VisibleIf("DoNotShow")]
		public Dictionary<string, object> FindRoomFilters { get; set; } = new Dictionary<string, object>();

		/// <summary>
		/// FindRoomLimit and FindRoomRecurringDelay are shown in both CreateRoom and JoinRoom
		/// modes.
		/// </summary>
		[VisibleIf("ShowFindRoomOptions")]
        [SerializeIgnore]
		[Category("Options")]
		public int FindRoomLimit { get; set; } = 10;

		[VisibleIf("ShowJoinRoomOptions")]
        [SerializeIgnore]
		[Category("Options")]
		public string RoomId { get; set; }

		[Category("Options")]
		[VisibleIf("ShowJoinRoomOptions")]
        [SerializeIgnore]
		public string LobbyHost { get; set; }

		[VisibleIf("ShowJoinRoomOptions")]
        [SerializeIgnore]
		[Category("Options")]
		public int LobbyPort { get; set; }

		[Category("Options")]
		[VisibleIf("ShowFindRoomOptions")]
        [SerializeIgnore]
		public int FindRoomRecurringDelay { get; set; } = 1000;

		[Category("Options")]
		[VisibleIf("ShowFindTeamRoomOptions")]
        [SerializeIgnore]
		public List<KeyValuePair<string, object>> FindTeamRoomFilterList { get => FindTeamRoomFilters.ToList(); }

		[Category("Options")]
        [SerializeIgnore]
		[VisibleIf("DoNotShow")]
		public Dictionary<string, object> FindTeamRoomFilters { get; set; } = new Dictionary<string, object>();

		[Category("Options")]
		[VisibleIf("ShowFindTeamRoomOptions")]
        [SerializeIgnore]
		public int FindTeamRoomLimit { get; set; } = 10;

		[VisibleIf("ShowGetRoomInfoOptions")]
        [SerializeIgnore]
		[Category("Options")]
		public int GetRoomInfoRecurringDelay { get; set; } = 500;

		[VisibleIf("ShowGetTeamRoomInfoOptions")]
        [SerializeIgnore]
		[Category("Options")]
		public int GetTeamRoomInfoRecurringDelay { get; set; } = 500;

		[Category("Options")]
		[VisibleIf("ShowJoinTeamRoomOptions")]
        [SerializeIgnore]
		public string TeamRoomId { get; set; }

		[Category("Options")]
		[VisibleIf("ShowJoinTeamRoomOptions")]
        [SerializeIgnore]
		public string TeamLobbyHost { get; set; }

		[VisibleIf("ShowJoinTeamRoomOptions")]
        [SerializeIgnore]
		[Category("Options")]
		public int TeamLobbyPort { get; set; }

		/// <summary>
		/// Holds TimeoutEntry values; because TimeoutEntry is a struct, entries are copied by value
		/// whenever they are added to another list.
		/// </summary>
		[Category("Timeout")]
		[SerializeIgnore]
		public List<TimeoutEntry> CustomControlRequestTimeout { get; set; } = new List<TimeoutEntry>();

		public int ChannelFallbackTimeout { get; set; } = 20000;

		[Category("Timeout")]
		public int PingRecurringDelay { get; set; } = 10000;

		[Category("Timeout")]
		public int PingMaxRetries { get; set; } = 3;

		[Category("Timeout")]
		public int PingSlowFrameThresholdMilliseconds { get; set; } = 4000;

		[Category("Options")]
		public int RTTSampleCount { get; set; } = 3;

		[Category("SSH")]
		[VisibleIf("ShowSSHOptions")]
		public string ServerPath { get; set; } = "opt/data/gameserver/games";

		[Category("SSH")]
		[VisibleIf("ShowSSHOptions")]
		public string Host { get; set; } = "gameserver01.example";

		/// <summary>
		/// Copies settings from other. MatchmakingFilters, CustomControlRequestTimeout, FindRoomFilters,
		/// FindTeamRoomFilters, RoomInfo and TeamRoomInfo get their own copies, so a later change to
		/// one instance's collection does not show in the other.
		/// </summary>
		public void CopyFrom (ClientSettings other)
		{
			// A null other throws NullReferenceException here, before any field of this instance
			// has changed.
			AllowP2P = other.AllowP2P;
			AutoLaunchGame = other.AutoLaunchGame;
			AutomatchEmbeddedDelayMS = other.AutomatchEmbeddedDelayMS;

			// Each collection is cleared before refilling because Dictionary.Add throws on a key
			// already present; since the source keys are unique, the refill cannot hit a
			// duplicate. Values are added as they are, so reference-type values end up shared by
			// both instances.
			MatchmakingFilters.Clear();
			other.MatchmakingFilters.ForEach(x => MatchmakingFilters.Add(x.Key, x.Value));

			ChannelFallbackTimeout = other.ChannelFallbackTimeout;
			ClientMode = other.ClientMode;

			CustomControlRequestTimeout.Clear();
			// AddRange copies the TimeoutEntry structs by value, so the two lists stay
			// independent.
			CustomControlRequestTimeout.AddRange(other.CustomControlRequestTimeout);

			// Goes through DecryptedPassword, so the value is read via DecryptPassword and stored
			// via EncryptPassword instead of being assigned to PasswordEncrypted directly.
			DecryptedPassword = other.DecryptedPassword;
			DefaultControlRequestTimeout = other.DefaultControlRequestTimeout;
			EnableReliableChannel = other.EnableReliableChannel;
			EnableUnreliableChannel = other.EnableUnreliableChannel;

			MatchmakingFilters.Clear();
			other.MatchmakingFilters.ForEach(x => MatchmakingFilters.Add(x.Key, x.Value));

			FindRoomFilters.Clear();
			other.FindRoomFilters.ForEach(x => FindRoomFilters.Add(x.Key, x.Value));

			FindTeamRoomFilters.Clear();
			other.FindTeamRoomFilters.ForEach(x => FindTeamRoomFilters.Add(x.Key, x.Value));

			FindRoomLimit = other.FindRoomLimit;
			FindTeamRoomLimit = other.FindTeamRoomLimit;
			FindRoomRecurringDelay = other.FindRoomRecurringDelay;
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

			RoomInfo.Clear();
			other.RoomInfo.ForEach(x => RoomInfo.Add(x.Key, x.Value));

			TeamRoomInfo.Clear();
			other.TeamRoomInfo.ForEach(x => TeamRoomInfo.Add(x.Key, x.Value));

			TeamRoomTimeoutInSeconds = other.TeamRoomTimeoutInSeconds;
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
		}

		/// <summary>
		/// Pairs a request name with its own timeout; a default instance has a null name and a
		/// timeout of 0.
		/// </summary>
		public struct TimeoutEntry
		{
			public string RequestName { get; set; }
			public int Timeout { get; set; }
		}

		/// <summary>
		/// Defaults to true, which hides InitialLevel in Embedded mode; setting it to false makes
		/// ShowInitialLevel true.
		/// </summary>
		[Category("Options")]
        [VisibleIf("ShowLoadFromCurrentLevel")]
		public bool LoadFromCurrentLevel { get; set; } = true;

		/// <summary>
		/// The predicates are referenced by name through strings in VisibleIf attributes, so
		/// renaming one without updating its attribute text breaks the link. Each reads ClientMode
		/// except DoNotShow, and ShowInitialLevel also reads LoadFromCurrentLevel.
		/// </summary>
		bool ShowServerIp { get => ClientMode == ClientComponent.ClientMode.Remote; }
		bool ShowServerPort { get => ClientMode == ClientComponent.ClientMode.Remote || ClientMode == ClientComponent.ClientMode.Embedded; }
		bool ShowServerType { get => ClientMode == ClientComponent.ClientMode.QuickLaunch || ClientMode == ClientComponent.ClientMode.Automatch; }
		bool ShowMatcher { get => ClientMode == ClientComponent.ClientMode.Automatch; }
		bool ShowMatchmakingOptions { get => ClientMode == ClientComponent.ClientMode.Automatch; }
		bool ShowGetRoomOnServer { get => ClientMode == ClientComponent.ClientMode.QuickLaunch || ClientMode == ClientComponent.ClientMode.Automatch; }
		bool ShowLoadFromCurrentLevel { get => ClientMode == ClientComponent.ClientMode.Embedded; }
		/// <summary>
		/// For example, ClientMode Embedded with LoadFromCurrentLevel true gives false, so
		/// InitialLevel stays hidden until LoadFromCurrentLevel is cleared.
		/// </summary>
		bool ShowInitialLevel { get => ClientMode == ClientComponent.ClientMode.Embedded && LoadFromCurrentLevel == false; }
		bool ShowMaxConnections { get => ClientMode == ClientComponent.ClientMode.Embedded; }
		bool ShowSSHOptions { get => ClientMode == ClientComponent.ClientMode.SSH; }
		bool ShowCreateRoomOptions { get => ClientMode == ClientComponent.ClientMode.CreateRoom; }
		bool ShowJoinRoomOptions { get => ClientMode == ClientComponent.ClientMode.JoinRoom; }
		bool ShowFindRoomOptions { get => ClientMode == ClientComponent.ClientMode.CreateRoom || ClientMode == ClientComponent.ClientMode.JoinRoom; }
		bool ShowGetRoomInfoOptions { get => ClientMode == ClientComponent.ClientMode.CreateRoom || ClientMode == ClientComponent.ClientMode.JoinRoom; }
		/// <summary>
		/// Always false, so properties tagged VisibleIf("DoNotShow") are never shown, though they
		/// still hold and copy their values.
		/// </summary>
		bool DoNotShow { get => false; }

	}
}
