/*
 * Holds one client's online session: lobby and room state, settings with a saved snapshot, and the
 * game Connection with its events. Lobby methods create a Lobby, log in, then create, join,
 * update, leave or delete a Room, with a parallel team lobby and team room, and store each Room
 * the lobby returns. ConnectToServer logs into the room's controller and builds the Connection,
 * and Handshake must come after it because it works on that Connection. Update ticks the
 * connection, lobbies and controller socket. Stop, called directly or when the connection reports
 * Closed, tears down the connection and restores the saved settings.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Ixtarex.Collections;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.OnlinePlatform.Protocol;
using Ixtarex.Templates;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Engine
{
    public class ClientLink
    {
        /// <summary>
        /// Inside ClientLink an unqualified EventArgs means this routed-event payload, not
        /// System.EventArgs.
        /// </summary>
        public class EventArgs : RoutedEventArgs
        {
            public ClientLink ClientLink;
            public EventArgs(ClientLink clientLink)
            {
                ClientLink = clientLink;
            }
        }

        /// <summary>
        /// Raised through the owner's World: SettingsRestored from RestoreSettings and UserBanned
        /// from Handshake.
        /// </summary>
        public static RoutedEvent<EventArgs> SettingsRestored = new RoutedEvent<EventArgs>();
        public static RoutedEvent<BannedFrom> UserBanned = new RoutedEvent<BannedFrom>();
        public static RoutedEvent<EventArgs> UpgradeRequired = new RoutedEvent<EventArgs>();

        /// <summary>
        /// Set only while ConnectToServer runs, and cleared in its finally block, so outside that
        /// call Update skips it.
        /// </summary>
        public AnubisClientSocket ControllerSocket;
        public Lobby Lobby;
        public Lobby TeamLobby;


        [Browsable(true)]
        public ClientSettings Settings { get; set; } = new ClientSettings();
        [Browsable(true)]
        private ClientSettings SavedSettings = new ClientSettings();

        public bool Exclusive { get; set; } = true;

        /// <summary>
        /// Leaves Owner null. Connect, Disconnect, FindRooms and anything reading Authentication go
        /// through Owner, so it must be assigned first.
        /// </summary>
        public ClientLink()
        {
            SaveSettings();
        }

        public ClientLink(ClientComponent owner, string id)
        {
            Owner = owner;
            Id = id;
            // Snapshots the initial settings so that a later Stop returns to them.
            SaveSettings();
        }

        [Browsable(true)]
        public string Id { get; set; }
        [Browsable(true)]
        [TemplateIgnore(true)]
        public Room Room { get; set; }
        /// <summary>
        /// Finds this user in the room by matching FedId with Settings.RoomUser; null when there is
        /// no room or no member matches.
        /// </summary>
        public RoomUser RoomUser { get { return Room?.Members.FirstOrDefault(x => x.FedId == Settings.RoomUser?.FedId); } }

        [Browsable(true)]
        [TemplateIgnore(true)]
        public Room TeamRoom { get; set; }
        public RoomUser TeamRoomUser { get { return TeamRoom?.Members.FirstOrDefault(x => x.FedId == Settings.TeamRoomUser?.FedId); } }
        [Browsable(true)]
        [TemplateIgnore(true)]
        public bool IsRoomOwner { get { return Room != null && Room.Owner != null && Room.Owner.FedId == Authentication.FedId; } }
        [Browsable(true)]
        [TemplateIgnore(true)]
        public bool IsTeamRoomOwner { get { return TeamRoom != null && TeamRoom.Owner != null && TeamRoom.Owner.FedId == Authentication.FedId; } }
        [Browsable(false)]
        public List<Room> AvailableRooms { get; set; }
        [Browsable(true)]
        public List<RoomInfo> AvailableRoomInfos { get { return AvailableRooms?.Select(x => new RoomInfo(x.Id, x.LobbyHost, x.LobbyPort)).ToList(); } }

        [Browsable(false)]
        public List<Room> AvailableTeamRooms { get; set; }
        [Browsable(true)]
        public List<RoomInfo> AvailableTeamRoomInfos { get { return AvailableTeamRooms?.Select(x => new RoomInfo(x.Id, x.LobbyHost, x.LobbyPort)).ToList(); } }

        [Browsable(false)]
        [TemplateIgnore(true)]
        public Connection Connection { get; set; }
        [Browsable(false)]
        [TemplateIgnore(true)]
        public ClientComponent Owner { get; internal set; }

        public bool Ephemeral { get; set; }

        [Verb]
        [EnabledIf("IsDisconnected")]
        public void Connect()
        {
            // Starts Owner.Connect without awaiting it, so this returns at once and the caller
            // does not observe its completion or failure.
            MoreAsync.FireAndForgetTask(Owner.Connect(this, CancellationToken.None));
        }


        public void SaveSettings()
        {
            SavedSettings.CopyFrom(Settings);
        }
        /// <summary>
        /// restore previous settings
        /// </summary>
        public void RestoreSettings()
        {
            Settings.CopyFrom(SavedSettings);
            // The event is raised only when there is an owner with a world, but the settings are
            // copied back either way.
            Owner?.World?.RaiseEvent<ClientLink.EventArgs>(SettingsRestored, new ClientLink.EventArgs(this));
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
            // Uses the same fire-and-forget pattern as Connect.
            MoreAsync.FireAndForgetTask(Owner.FindRooms(this, CancellationToken.None));
        }

        [Browsable(true)]
        public bool IsConnected
        {
            get
            {
                // Requires both a connection and its own connected state. IsDisconnected is the
                // negation and gates the verbs through EnabledIf.
                return (Connection != null && Connection.IsConnected);
            }
        }

        [Browsable(true)]
        [TemplateIgnore(true)]
        public bool IsReady { get; set; }
        [Browsable(false)]
        public bool IsDisconnected { get { return !IsConnected; } }

        [Browsable(true)]
        public long RTT
        {
            get
            {
                // This and the other connection-backed readings fall back to 0 when there is no
                // connection.
                return Connection != null ? Connection.RTT : 0;
            }
        }
        public int ActionPhaseRTT
        {
            get
            {
                return Connection != null ? Connection.ActionPhaseRTT : 0;
            }
        }
        public int PingRetryCount { get { return Connection != null ? Connection.PingRetryCount : 0; } }
        public int PingMaxRetries { get { return Settings.PingMaxRetries; } }

        [Browsable(true)]
        public long LastServerTimeDelta
        {
            get
            {
                return Connection != null ? Connection.LastServerTimeDelta : 0;
            }
        }

        [Browsable(true)]
        public string ServerTime
        {
            get
            {
                // Gives an empty string without a connection, whereas CurrentTime gives null in
                // that case.
                return Connection?.ServerTime.ToString() ?? "";
            }
        }

        [Browsable(true)]
        public string CurrentTime
        {
            get
            {
                return Connection?.CurrentTime.ToString();
            }
        }
        [Browsable(true)]
        public int SimulateCheatDeltaTime
        {
            get
            {
                return Connection != null ? Connection.SimulateCheatDeltaTimeSeconds : 0;
            }
            set
            {
                Connection.SimulateCheatDeltaTimeSeconds = value;
            }
        }

        public event EventHandler<Connection.DataReceivedEventArgs> DataReceived;
        public event EventHandler<Exception> ConnectionFailed;
        public event EventHandler Connected;
        public event EventHandler Disconnected;

        /// <summary>
        /// Ticks the connection, then the lobby, the team lobby and the controller socket, skipping
        /// any that are null.
        /// </summary>
        public void Update()
        {
            Connection?.Update();
            Lobby?.Update();
            TeamLobby?.Update();
            ControllerSocket?.Update();
        }

        /// <summary>
        /// Requires Room (controller host, port and id), Settings.RoomUser and an authenticated
        /// session. Logs in to the room's controller, asks it to connect the game for Room.Id, then
        /// builds the Connection around the controller socket. The field is cleared whether this
        /// succeeds or throws; on success the socket has already been handed to the new Connection.
        /// </summary>
        public async Task ConnectToServer(CancellationToken ct)
        {
            try
            {
                ControllerSocket = new AnubisClientSocket(Authentication.Session);

                await ControllerSocket.Login(Room.ControllerHost, Room.ControllerPort, Settings.RoomUser, ct);
                // Checked after each await, so a cancellation the awaited call did not act on
                // still stops the sequence before the next step.
                ct.ThrowIfCancellationRequested();

                await ControllerSocket.SendAnubisRequest(Lobby.LobbyApi.ConnectGame(Room.Id), ct);
                ct.ThrowIfCancellationRequested();

                CreateConnection();
            }
            finally
            {
                ControllerSocket = null;
            }
        }

        protected void CreateConnection()
        {
            Connection = new Connection(Owner, ControllerSocket, Authentication, Authentication.Session.Credential, Authentication.FedId, Settings.ServerType, Settings, Owner);
            Connection.Session = Authentication.Session;

            // Subscribed before StartPing so that state changes, data and failures raised once
            // pinging begins are forwarded; a Closed state routes to Stop.
            Connection.StateChanged += Connection_StateChanged;
            Connection.DataReceived += Connection_DataReceived;
            Connection.ConnectionFailed += Connection_ConnectionFailed;
            Connection.StartPing(Settings.PingRecurringDelay, Settings.PingMaxRetries, Settings.PingSlowFrameThresholdMilliseconds);
        }

        /// <summary>
        /// Performs the handshake, then opens the reliable and then the unreliable channel as
        /// enabled in Settings. Connected fires only after every enabled step succeeds.
        /// </summary>
        public async Task Handshake(CancellationToken ct)
        {
            try
            {
                await Connection.DoHandshaking(ct);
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
                // A ban is reported as a UserBanned world event carrying the ban details, and the
                // method then returns normally without raising Connected.
                Owner.World.RaiseEvent<BannedFrom>(UserBanned, e.BanInfo);
            }
            catch (Exception e)
            {
                // ProcessHandshakeException returns false for every exception, so any other
                // failure, cancellation included, is rethrown to the caller.
                if (!ProcessHandshakeException(e, Id))
                {
                    throw;
                }
            }
        }
        bool ProcessHandshakeException(Exception e, string Id)
        {
            if (!(e is OperationCanceledException || e is IControlRequestException))
            {
            }
            return false;
        }

        /// <summary>
        /// Handlers are removed before Close, so a Closed state raised by this Close does not
        /// re-enter Stop through Connection_StateChanged. Disconnected is raised only if a
        /// connection existed, while settings are restored on every call.
        /// </summary>
        public void Stop()
        {
            IsReady = false;
            if (Connection != null)
            {
                Connection.DataReceived -= Connection_DataReceived;
                Connection.ConnectionFailed -= Connection_ConnectionFailed;
                Connection.StateChanged -= Connection_StateChanged;
                Connection.Close();
                Connection = null;
                Disconnected?.Invoke(this, null);
            }
            RestoreSettings();
        }

        public int Send(ArraySegment<byte> segment, TransportProtocol transportProtocol)
        {
            if (IsConnected)
            {
                return Connection.Send(segment, transportProtocol);
            }
            // Returns -1 when not connected; otherwise returns the connection's result for the
            // chosen protocol.
            return -1;
        }

        public int Send(List<ArraySegment<byte>> segments, TransportProtocol transportProtocol)
        {
            if (IsConnected)
            {
                return Connection.Send(segments, transportProtocol);
            }
            return -1;
        }

        /// <summary>
        /// Does nothing when there is no connection.
        /// </summary>
        public async Task ToggleUnreliableChannel(bool needUnreliableChannel, CancellationToken ct)
        {
            if (Connection != null)
            {
                await Connection.ToggleUnreliableChannel(needUnreliableChannel, ct);
            }
        }

        /// <summary>
        /// Replaces any current Lobby with a new one on the authenticated session and logs in as
        /// Settings.RoomUser, with no host or port, unlike JoinRoom. It then creates a room from
        /// Settings.ServerType and Settings.RoomInfo, passing any reservation codes through.
        /// </summary>
        public async Task CreateRoom(CancellationToken ct, IEnumerable<string> reservationCodes = null)
        {
            Lobby = new Lobby(Authentication.Session);

            await Lobby.Login(Settings.RoomUser, ct);
            Room = await Lobby.CreateRoom(Settings.ServerType, Settings.RoomInfo, ct, reservationCodes);
        }

        public async Task CreateTeamRoom(CancellationToken ct, IEnumerable<string> reservationCodes = null)
        {
            TeamLobby = new Lobby(Authentication.Session);

            await TeamLobby.Login(Settings.TeamRoomUser, ct);
            TeamRoom = await TeamLobby.CreateRoom(Settings.ServerType, Settings.TeamRoomInfo, ct, reservationCodes);
        }

        public async Task LaunchGame(CancellationToken ct)
        {
            Room = await Lobby.LaunchGame(Room, ct);
        }

        /// <summary>
        /// Logs in at Settings.LobbyHost and LobbyPort, then joins Settings.RoomId; the check
        /// between them skips the join if cancellation arrives during login.
        /// </summary>
        public async Task JoinRoom(CancellationToken ct, string reservationCode = null)
        {
            Lobby = new Lobby(Authentication.Session);

            await Lobby.Login(Settings.LobbyHost, Settings.LobbyPort, Settings.RoomUser, ct);
            ct.ThrowIfCancellationRequested();

            Room = await Lobby.JoinRoom(Settings.RoomId, ct, reservationCode);
        }

        public async Task JoinTeamRoom(CancellationToken ct)
        {
            TeamLobby = new Lobby(Authentication.Session);

            await TeamLobby.Login(Settings.TeamLobbyHost, Settings.TeamLobbyPort, Settings.TeamRoomUser, ct);
            ct.ThrowIfCancellationRequested();

            // Team joins never pass a reservation code.
            TeamRoom = await TeamLobby.JoinRoom(Settings.TeamRoomId, ct, null);
        }

        /// <summary>
        /// These update methods require an open Lobby and a current Room, and each replaces Room
        /// with the room the lobby returns.
        /// </summary>
        public async Task UpdateRoom(Dictionary<string, object> updateRoomInfo = null, CancellationToken ct = default(CancellationToken))
        {
            Room = await Lobby.UpdateRoom(Room, updateRoomInfo, ct);
        }

        public async Task UpdateRoom(JObject updateRoomInfo, CancellationToken ct = default(CancellationToken))
        {
            Room = await Lobby.UpdateRoom(Room, updateRoomInfo, ct);
        }

        public async Task UpdateTeamRoom(Dictionary<string, object> updateRoomInfo = null, CancellationToken ct = default(CancellationToken))
        {
            TeamRoom = await TeamLobby.UpdateRoom(TeamRoom, updateRoomInfo, ct);
        }

        public async Task UpdateTeamRoom(JObject updateRoomInfo, CancellationToken ct = default(CancellationToken))
        {
            TeamRoom = await TeamLobby.UpdateRoom(TeamRoom, updateRoomInfo, ct);
        }

        public async Task UpdateUser(Credential credential, Dictionary<string, object> updateRoomUserInfo = null, CancellationToken ct = default(CancellationToken))
        {
            Room = await Lobby.UpdateUser(Room, credential, updateRoomUserInfo, ct);
        }

        public async Task UpdateUser(Credential credential, JObject updateRoomUserInfo, CancellationToken ct = default(CancellationToken))
        {
            Room = await Lobby.UpdateUser(Room, credential, updateRoomUserInfo, ct);
        }

        public async Task UpdateUser(RoomUser user, CancellationToken ct)
        {
            Room = await Lobby.UpdateUser(Room, user, ct);
        }

        public async Task UpdateTeamRoomUser(Credential credential, Dictionary<string, object> updateRoomUserInfo = null, CancellationToken ct = default(CancellationToken))
        {
            TeamRoom = await TeamLobby.UpdateUser(TeamRoom, credential, updateRoomUserInfo, ct);
        }

        public async Task UpdateTeamRoomUser(Credential credential, JObject updateRoomUserInfo, CancellationToken ct = default(CancellationToken))
        {
            TeamRoom = await TeamLobby.UpdateUser(TeamRoom, credential, updateRoomUserInfo, ct);
        }

        public async Task UpdateTeamRoomUser(Credential credential, RoomUser user, CancellationToken ct)
        {
            TeamRoom = await TeamLobby.UpdateUser(TeamRoom, user, ct);
        }
        /// <summary>
        /// Requires an open Lobby; Room is cleared before the lobby is closed and dropped.
        /// </summary>
        public void CloseLobby()
        {
            Room = null;
            Lobby.Close();
            Lobby = null;
        }

        public void CloseTeamLobby()
        {
            TeamRoom = null;
            TeamLobby.Close();
            TeamLobby = null;
        }

        /// <summary>
        /// If cancellation is requested during the leave request, the check throws before
        /// CloseLobby, so Lobby and Room stay set.
        /// </summary>
        public async Task LeaveRoom(CancellationToken ct)
        {
            await Lobby.LeaveRoom(Room, ct);
            ct.ThrowIfCancellationRequested();
            CloseLobby();
        }

        public async Task LeaveTeamRoom(CancellationToken ct)
        {
            await TeamLobby.LeaveRoom(TeamRoom, ct);
            ct.ThrowIfCancellationRequested();
            CloseTeamLobby();
        }

        public async Task DeleteRoom(CancellationToken ct)
        {
            await Lobby.DeleteRoom(Room, ct);
            ct.ThrowIfCancellationRequested();
            CloseLobby();
        }

        public async Task DeleteTeamRoom(CancellationToken ct)
        {
            await TeamLobby.DeleteRoom(TeamRoom, ct);
            ct.ThrowIfCancellationRequested();
            CloseTeamLobby();
        }

        /// <summary>
        /// Replaces Room with the lobby's current view of it.
        /// </summary>
        public async Task GetRoomInfo(CancellationToken ct)
        {
            Room = await Lobby.GetRoomInfo(Room, ct);
        }

        public async Task GetTeamRoomInfo(CancellationToken ct)
        {
            TeamRoom = await TeamLobby.GetRoomInfo(TeamRoom, ct);
        }


        private void Connection_DataReceived(object sender, Connection.DataReceivedEventArgs e)
        {
            DataReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Only the Closed state triggers cleanup; other transitions are ignored here.
        /// </summary>
        void Connection_StateChanged(object connection, Connection.ConnectionState oldState, Connection.ConnectionState newState)
        {
            if (newState == Connection.ConnectionState.Closed)
            {
                Stop();
            }
        }

        private void Connection_ConnectionFailed(object sender, Exception e)
        {
            ConnectionFailed?.Invoke(this, e);
        }

        /// <summary>
        /// Reads through Owner on every access, so Owner must be set.
        /// </summary>
        private AuthenticationComponent Authentication { get { return Owner.Authentication; } }
    }
}
