/*
 * Manages one client's online session: membership in a main room and a team room through two lobby
 * clients, plus the game Connection reached through a controller socket. Owner runs the async
 * connect and room-search flows, while this class holds the Lobby/Room and TeamLobby/TeamRoom
 * pairs, the Connection and a snapshot of Settings. A usual order is CreateRoom or JoinRoom to
 * obtain a Room, then ConnectToServer to log into that room's controller and build the Connection,
 * then Handshake to open channels and raise Connected. Update must be called repeatedly to pump
 * every live component. When the connection reports Closed, Stop detaches it and copies the saved
 * settings back.
 */
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using EngineOnline.OnlinePlatform.Lobby;
using Ixtarex;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using static EngineOnline.OnlinePlatform.Lobby.LobbyApi;

namespace EngineOnline.Engine
{
	[FastAccess]
	public class ClientLink : IFastAccess
	{
		/// <summary>
		/// Payload for the SettingsRestored and UpgradeRequired routed events, carrying the link
		/// that raised them.
		/// </summary>
		public class EventArgs : RoutedEventArgs
		{
			public ClientLink		ClientLink;
			
			public					EventArgs(ClientLink clientLink) { ClientLink = clientLink; }
		}
		
		/// <summary>
		/// Shared by all links: RestoreSettings raises SettingsRestored through the owner's World,
		/// and Handshake raises UserBanned with the ban details from the exception.
		/// </summary>
		public static RoutedEvent<EventArgs>		SettingsRestored = new RoutedEvent<EventArgs>();
		public static RoutedEvent<BannedFrom> 		UserBanned 		 = new RoutedEvent<BannedFrom>();
		public static RoutedEvent<EventArgs>		UpgradeRequired  = new RoutedEvent<EventArgs>();

		/// <summary>
		/// Snapshot of Settings taken by SaveSettings, which both constructors call; Stop copies it
		/// back, so changes made to Settings during a session are discarded.
		/// </summary>
		[Browsable(true)]
		private ClientSettings		SavedSettings = new ClientSettings();

		[Browsable(true)]
		public ClientSettings		Settings { get; set; } = new ClientSettings();

		[Browsable(false)]
		public List<Room>			AvailableRooms { get; set; } = null;

		[Browsable(false)]
		public List<Room>			AvailableTeamRooms { get; set; } = null;

		[Browsable(false)]
		[TemplateIgnore(true)]
		public Connection			Connection { get; set; } = null;

		[Browsable(false)]
		[TemplateIgnore(true)]
		public ClientComponent		Owner { get; internal set; } = null;

		public bool					Ephemeral { get; set; } = false;

		public bool					Exclusive { get; set; } = true;

		[Browsable(true)]
		[TemplateIgnore(true)]
		public bool					IsReady { get; set; } = false;
		/// <summary>
		/// Set only inside ConnectToServer and cleared in its finally block, so Update pumps it
		/// only while that call is running.
		/// </summary>
		public AnubisClientSocket	ControllerSocket = null;

		/// <summary>
		/// Both lobbies are created fresh by the create and join methods and nulled by CloseLobby
		/// or CloseTeamLobby; the update, leave, delete and info methods dereference them, so one
		/// of those calls must come first.
		/// </summary>
		public Lobby				Lobby = null;
		public Lobby				TeamLobby = null;

		public event EventHandler<Connection.DataReceivedEventArgs> DataReceived;
		public event EventHandler<Exception>	ConnectionFailed;
		public event EventHandler				Connected;
		public event EventHandler<string>		Disconnected;

		/// <summary>
		/// Property initializers run before this body, so the snapshot holds the default Settings.
		/// </summary>
		public 					ClientLink()
		{
			SaveSettings();
		}

		public					ClientLink(ClientComponent owner, string id)
		{
			Owner = owner;
			Id = id;
			SaveSettings();
		}

		[Browsable(true)]
		public string				Id { get; set; }

		[Browsable(true)]
		[TemplateIgnore(true)]
		public Room 				Room { get; set; }
		/// <summary>
		/// Looks up this user's entry in the current room by matching its FedId against
		/// Settings.RoomUser; the result is null when there is no Room or no member matches.
		/// </summary>
		public RoomUser				RoomUser => Room?.Members.FirstOrDefault(x => x.FedId == Settings.RoomUser?.FedId);

		[Browsable(true)]
		[TemplateIgnore(true)]
		public Room 				TeamRoom { get; set; }
		public RoomUser				TeamRoomUser => TeamRoom?.Members.FirstOrDefault(x => x.FedId == Settings.TeamRoomUser?.FedId);

		/// <summary>
		/// True only when the room has an owner whose FedId equals the authenticated user's FedId.
		/// </summary>
		[Browsable(true)]
		[TemplateIgnore(true)]
		public bool					IsRoomOwner => Room?.Owner != null && 
													   Room?.Owner?.FedId == Authentication.FedId;

		[Browsable(true)]
		[TemplateIgnore(true)]
		public bool					IsTeamRoomOwner => TeamRoom?.Owner != null && 
														   TeamRoom?.Owner?.FedId == Authentication.FedId;

		/// <summary>
		/// Builds a new list on each read, and returns null until AvailableRooms has been filled.
		/// </summary>
		[Browsable(true)]
		public List<RoomInfo>		AvailableRoomInfos => AvailableRooms?.Select(x => new RoomInfo(x.Id, x.LobbyHost, x.LobbyPort)).ToList();

		[Browsable(true)]
		public List<RoomInfo>		AvailableTeamRoomInfos => AvailableTeamRooms?.Select(x => new RoomInfo(x.Id, x.LobbyHost, x.LobbyPort)).ToList();

		/// <summary>
		/// Builds a new context on each access; LogContext adds the connection's context when a
		/// Connection exists.
		/// </summary>
		public LogContext			LocalLogContext => new LogContext("ClientLink", new { Id = Id, ServerType = Settings.ServerType, RoomId = Room?.Id });
		public LogContext			LogContext => LocalLogContext.Add(Connection?.LogContext);

		[Verb]
		[EnabledIf("IsDisconnected")]
		public void Connect()
		{
			// Returns at once; the connect flow runs on Owner without awaiting and cannot be
			// cancelled.
			MoreAsync.FireAndForgetTask(Owner.Connect(this, CancellationToken.None));
		}
		
		public void SaveSettings()
		{
			SavedSettings.CopyFrom(Settings);
		}

		public void RestoreSettings()
		{
			Settings.CopyFrom(SavedSettings);	
			// Settings are copied back before the event, so handlers see the restored values; no
			// event is raised when there is no Owner or World.
			Owner?.World?.RaiseEvent<EventArgs>(SettingsRestored, new EventArgs(this));
		}
		
		public void Update()
		{
			// Each component is pumped only if it currently exists, in the order connection,
			// lobby, team lobby, controller socket.
			Connection?.Update();
			Lobby?.Update();
			TeamLobby?.Update();
			ControllerSocket?.Update();
		}

		[Verb]
		[EnabledIf("IsConnected")]
		public void Disconnect()
		{
			Owner.Disconnect(this);
		}
		
		[Verb]
		[EnabledIf("IsDisconnected")]
		public void FindRooms()
		{
			MoreAsync.FireAndForgetTask(Owner.FindRooms(this, CancellationToken.None));
		}

		/// <summary>
		/// With no Connection this is false, which makes IsDisconnected true and enables the
		/// Connect and FindRooms verbs.
		/// </summary>
		[Browsable(true)]
		public bool		IsConnected => Connection?.IsConnected ?? false;

		[Browsable(false)]
		public bool		IsDisconnected => !IsConnected;

		/// <summary>
		/// Timing values fall back to 0 when there is no connection.
		/// </summary>
		[Browsable(true)]
		public Int64	RTT => Connection?.RTT ?? 0;

		public int		ActionPhaseRTT => Connection?.ActionPhaseRTT ?? 0;

		public int		PingRetryCount => Connection?.PingRetryCount ?? 0;
		public int		PingMaxRetries => Settings.PingMaxRetries;

		[Browsable(true)]
		public Int64	LastServerTimeDelta => Connection?.LastServerTimeDelta ?? 0;
		
		[Browsable(true)]
		public string	ServerTime => Connection?.ServerTime.ToString() ?? "";
		
		[Browsable(true)]
		public string	CurrentTime => Connection?.CurrentTime.ToString();

		[Browsable(true)]
		public int 		SimulateCheatDeltaTime
		{
			get
			{
				return Connection?.SimulateCheatDeltaTimeSeconds ?? 0;
			}
			set
			{
				Connection.SimulateCheatDeltaTimeSeconds = value;
			}
		}
		
		[Browsable(true)]
		public bool		AllowReconnect => Settings.AllowReconnect;

		private AuthenticationComponent	Authentication => Owner.Authentication;

		private void				Connection_DataReceived(object sender, Engine.Connection.DataReceivedEventArgs e)
		{
			DataReceived?.Invoke(this, e);
		}
		
		private void				Connection_StateChanged(object connection, Connection.ConnectionState oldState, Connection.ConnectionState newState)
		{
			// Closed is the only state that matters here: it triggers Stop, which detaches these
			// handlers and nulls Connection.
			if (newState == Connection.ConnectionState.Closed)
			{
				Stop();
			}
		}
		
		private void				Connection_ConnectionFailed(object sender, Exception e)
		{
			ConnectionFailed?.Invoke(this, e);
		}
		
		public async Task			ConnectToServer(CancellationToken ct)
		{
			try
			{
				// Needs Room to be set by CreateRoom, JoinRoom or LaunchGame, because it supplies
				// the controller host, port and room id; cancellation is checked after each
				// awaited step.
				ControllerSocket = new AnubisClientSocket(Authentication.Session);
				await ControllerSocket.Login(Room.ControllerHost, Room.ControllerPort, Settings.RoomUser, ct);
				ct.ThrowIfCancellationRequested();
				await ControllerSocket.SendAnubisRequest(LobbyApi.ConnectGame(Room.Id), ct);
				ct.ThrowIfCancellationRequested();

				// Runs only after the controller login and the game-connect request have both
				// succeeded, so the Connection receives a logged-in socket.
				CreateConnection();
			}
			finally
			{
				// Cleared on success and on failure alike; on success the socket has already been
				// passed to the Connection.
				ControllerSocket = null;
			}
		}

		protected void			CreateConnection()
		{
			// A closed Connection is reopened on the new socket and keeps its existing handlers;
			// otherwise a new Connection is built and the three handlers are attached.
			if (Connection != null && Connection.State == Connection.ConnectionState.Closed)
			{
				Connection.Open(ControllerSocket);
			}
			else
			{
				Connection = new Connection(Owner, ControllerSocket, Authentication, Authentication.Session.Credential, Authentication.FedId, Settings.ServerType, Settings, Owner);
				Connection.Session = Authentication.Session;

				Connection.StateChanged	+= Connection_StateChanged;
				Connection.DataReceived += Connection_DataReceived;
				Connection.ConnectionFailed += Connection_ConnectionFailed;
			}

			// Pinging starts in both branches, using the delay, retry limit and slow-frame
			// threshold from Settings.
			Connection.StartPing(Settings.PingRecurringDelay, Settings.PingMaxRetries, Settings.PingSlowFrameThresholdMilliseconds);
		}

		public async Task			Handshake(CancellationToken ct, JObject connParams = null)
		{
			try
			{
				// Expects a Connection created by ConnectToServer. The reliable channel opens
				// before the unreliable one, each only when enabled in Settings, and Connected is
				// raised with null arguments only after all of these steps succeed.
				await Connection.DoHandshaking(connParams, ct);
				ct.ThrowIfCancellationRequested();
				if (Settings.EnableReliableChannel)
				{
					await Connection.OpenChannel(TransportProtocol.Reliable, ct);
					ct.ThrowIfCancellationRequested();
				}
				if (Settings.EnableUnreliableChannel)
				{
					await Connection.OpenChannel(TransportProtocol.Unreliable, ct);
					ct.ThrowIfCancellationRequested();
				}
				Connected?.Invoke(this, null);
			}
			catch (UserBannedException e)
			{
				// A ban is reported as an event and is not rethrown, so the caller sees normal
				// completion even though Connected was never raised.
				Owner.World.RaiseEvent<BannedFrom>(UserBanned, e.BanInfo);
			}
			catch (Exception e)
			{
				// Only a true result from ProcessHandshakeException stops the exception; otherwise
				// a bare throw rethrows it with its stack trace intact.
				if (!ProcessHandshakeException(e, Id))
					throw;
			}
		}
		
		private bool				ProcessHandshakeException(Exception e, string Id)
		{
			return false;
		}
		
		/// <summary>
		/// IsReady is cleared first. The handlers are removed before Close, so if Close raises
		/// StateChanged, Stop is not entered again. Disconnected is raised only when a connection
		/// existed, but the settings are restored in every case.
		/// </summary>
		public void				Stop()
		{
			IsReady = false;

			if (Connection != null)
			{
				Connection.DataReceived			-= Connection_DataReceived;
				Connection.ConnectionFailed		-= Connection_ConnectionFailed;
				Connection.StateChanged			-= Connection_StateChanged;
				Connection.Close();
				Connection						= null;
				Disconnected?.Invoke(this, "Connection closed");
			}
			
			RestoreSettings();
		}
		
		public int				Send(ArraySegment<byte> segment, TransportProtocol transportProtocol)
		{
			// Returns -1 without sending when not connected; otherwise it returns the Connection's
			// own result.
			return IsConnected ? Connection.Send(segment, transportProtocol) : -1;
		}
		
		public  int				Send(List<ArraySegment<byte>> segments, TransportProtocol transportProtocol)
		{
			return IsConnected ? Connection.Send(segments, transportProtocol) : -1;
		}
		
		public async Task		ToggleUnreliableChannel(bool needUnreliableChannel, CancellationToken ct)
		{
			if (Connection != null)
				await Connection.ToggleUnreliableChannel(needUnreliableChannel, ct);
		}
		
		public async Task		CreateRoom(CancellationToken ct, System.Collections.Generic.IEnumerable<string> reservationCodes = null)
		{
			// Replaces any current Lobby with a new one on the session. Unlike JoinRoom, its login
			// passes no host or port; the room is created from ServerType and RoomInfo in
			// Settings.
			Lobby = new Lobby(Authentication.Session);
			await Lobby.Login(Settings.RoomUser, ct);
			Room = await Lobby.CreateRoom(Settings.ServerType, Settings.RoomInfo, ct, reservationCodes);
		}
		
		public async Task		CreateTeamRoom(CancellationToken ct, System.Collections.Generic.IEnumerable<string> reservationCodes = null)
		{
			TeamLobby = new Lobby(Authentication.Session);
			await TeamLobby.Login(Settings.TeamRoomUser, ct);
			TeamRoom = await TeamLobby.CreateRoom(Settings.ServerType, Settings.TeamRoomInfo, ct, reservationCodes);
		}
		
		public async Task		LaunchGame(CancellationToken ct)
		{
			// Stores the room returned by the lobby, so later reads see the launched state.
			Room = await Lobby.LaunchGame(Room, ct);
		}
		
		public async Task		JoinRoom(CancellationToken ct, string reservationCode = null)
		{
			Lobby = new Lobby(Authentication.Session);
			await Lobby.Login(Settings.LobbyHost, Settings.LobbyPort, Settings.RoomUser, ct);
			ct.ThrowIfCancellationRequested();
			Room = await Lobby.JoinRoom(Settings.RoomId, ct, reservationCode);
		}
		
		public async Task		JoinTeamRoom(CancellationToken ct)
		{
			TeamLobby = new Lobby(Authentication.Session);
			await TeamLobby.Login(Settings.TeamLobbyHost, Settings.TeamLobbyPort, Settings.TeamRoomUser, ct);
			ct.ThrowIfCancellationRequested();
			TeamRoom = await TeamLobby.JoinRoom(Settings.TeamRoomId, ct, null);
		}
		
		public async Task		UpdateRoom(Dictionary<string, dynamic> updateRoomInfo = null, CancellationToken ct = default)
		{
			// Each update replaces Room with the lobby's returned copy, so RoomUser and
			// IsRoomOwner reflect the new state.
			Room = await Lobby.UpdateRoom(Room, updateRoomInfo, ct);
		}
		
		public async Task		UpdateRoom(JObject updateRoomInfo, CancellationToken ct = default)
		{
			Room = await Lobby.UpdateRoom(Room, updateRoomInfo, ct);
		}
		
		public async Task		UpdateTeamRoom(Dictionary<string, dynamic> updateRoomInfo = null, CancellationToken ct = default)
		{
			// Same pattern for the team room: TeamRoom is replaced by the lobby's returned copy.
			TeamRoom = await TeamLobby.UpdateRoom(TeamRoom, updateRoomInfo, ct);
		}
		
		public async Task		UpdateTeamRoom(JObject updateRoomInfo, CancellationToken ct = default)
		{
			TeamRoom = await TeamLobby.UpdateRoom(TeamRoom, updateRoomInfo, ct);
		}

		public async Task		UpdateUser(Credential credential, Dictionary<string, dynamic> updateRoomUserInfo = null, CancellationToken ct = default)
		{
			Room = await Lobby.UpdateUser(Room, credential, updateRoomUserInfo, ct);
		}
		
		public async Task		UpdateUser(Credential credential, JObject updateRoomUserInfo, CancellationToken ct = default)
		{
			Room = await Lobby.UpdateUser(Room, credential, updateRoomUserInfo, ct);
		}
		
		public async Task		UpdateUser(RoomUser user, CancellationToken ct)
		{
			Room = await Lobby.UpdateUser(Room, user, ct);
		}
		
		public async Task		UpdateTeamRoomUser(Credential credential, Dictionary<string, dynamic> updateRoomUserInfo = null, CancellationToken ct = default)
		{
			TeamRoom = await TeamLobby.UpdateUser(TeamRoom, credential, updateRoomUserInfo, ct);
		}
		
		public async Task		UpdateTeamRoomUser(Credential credential, JObject updateRoomUserInfo, CancellationToken ct = default)
		{
			TeamRoom = await TeamLobby.UpdateUser(TeamRoom, credential, updateRoomUserInfo, ct);
		}
		
		public async Task		UpdateTeamRoomUser(Credential credential, RoomUser user, CancellationToken ct)
		{
			// The lobby call takes only the room and the user, and its result replaces TeamRoom.
			TeamRoom = await TeamLobby.UpdateUser(TeamRoom, user, ct);
		}
		
		public void				CloseLobby()
		{
			// Room is cleared before the lobby is closed; Lobby must be non-null here.
			Room = null;
			Lobby.Close();
			Lobby = null;
		}
		
		public void				CloseTeamLobby()
		{
			TeamRoom = null;
			TeamLobby.Close();
			TeamLobby = null;
		}
		
		public async Task		LeaveRoom(CancellationToken ct)
		{
			// If cancellation is requested after the leave request completes, CloseLobby is
			// skipped and Lobby and Room stay set.
			await Lobby.LeaveRoom(Room, ct);
			ct.ThrowIfCancellationRequested();
			CloseLobby();
		}

		public async Task		LeaveTeamRoom(CancellationToken ct)
		{
			await TeamLobby.LeaveRoom(TeamRoom, ct);
			ct.ThrowIfCancellationRequested();
			CloseTeamLobby();
		}
		
		public async Task		DeleteRoom(CancellationToken ct)
		{
			// Same order as LeaveRoom: the server delete comes first, then the local state is
			// cleared, unless cancellation is requested in between.
			await Lobby.DeleteRoom(Room, ct);
			ct.ThrowIfCancellationRequested();
			CloseLobby();
		}

		public async Task		DeleteTeamRoom(CancellationToken ct)
		{
			await TeamLobby.DeleteRoom(TeamRoom, ct);
			ct.ThrowIfCancellationRequested();
			CloseTeamLobby();
		}
		
		public async Task		GetRoomInfo(CancellationToken ct)
		{
			// Refreshes Room from the lobby so the derived properties read current data.
			Room = await Lobby.GetRoomInfo(Room, ct);
		}
		
		public async Task		GetTeamRoomInfo(CancellationToken ct)
		{
			TeamRoom = await TeamLobby.GetRoomInfo(TeamRoom, ct);
		}

		// No fast tokens are declared for this type, so every member resolves to token 0 and is
		// reached through reflection; a token addressed to it is an error.
		void IFastAccess.SetFastValue(int token, int level, object value) => throw new FastAccessException(token);
		object IFastAccess.GetFastValue(int token, int level) => throw new FastAccessException(token);
	}
}
