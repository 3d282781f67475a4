using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex;
using Ixtarex.Engine;
using Ixtarex.Logs;
using Ixtarex.Templates;
using Ixtarex.Util;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using System.ComponentModel;
using Component = Ixtarex.Engine.Component;

namespace EngineOnline.Engine
{
    [Component("Network/Client", false)]
    public class ClientComponent : Component, IEnetSocketOwner, Connection.IControlMessagePostProcessor
    {
        #region debug

        /// <summary>
        /// Each read builds a fresh context tagged as client-side; overrides replace the tag for
        /// subclasses.
        /// </summary>
        public virtual LogContext LocalLogContext
        {
            get
            {
                return new LogContext("ClientComponent", new { Client = true });
            }
        }

        /// <summary>
        /// Always delegates to LocalLogContext, so an override there changes this value too.
        /// </summary>
        public LogContext LogContext
        {
            get
            {
                return LocalLogContext;
            }
        }

        #endregion

        public enum ClientMode {Undefined, Offline, Embedded, Remote, Connectionless, Online, DEV_SERVER, STATIC_LOBBY_SERVER, NONE_LOBBY_SERVER, MATCH_LOBBY_SERVER, LOBBY_CREATE_ROOM, LOBBY_JOIN_ROOM, UTILS_COMMANDS}

        #region autoconnect

        [Category("Servers")]
        [Browsable(true)]
        public bool AutoConnect { get; set; }

        [Browsable(false)]
        public bool AutoConnected { get; set; }

        [Category("Servers")]
        [Choice("Server_Names")]
        public string DefaultServerId { get; set; }

        #endregion

        #region component

        [Browsable(true)]
        public AuthenticationComponent Authentication
        {
            get { return World.GetAuthentication(); }
        }

        #endregion

        #region events

        public event EventHandler Connected;

        public event EventHandler<Exception> ConnectionFailed;

        /// <summary>
        /// Raised once a link has connected, handshaken and opened its channels; it is then the
        /// current link.
        /// </summary>
        public event EventHandler<ClientLink> LinkReady;

        /// <summary>
        /// Data that arrived on the current link's connection, on any of its channels.
        /// </summary>
        public event EventHandler<Connection.DataReceivedEventArgs> DataReceived;

        /// <summary>
        /// Raised when the current link loses or closes its connection.
        /// </summary>
        public event EventHandler Disconnected;

        #endregion

        #region mode

        /// <summary>
        /// Always reports Connectionless, whatever AutoConnect or DefaultServerId hold.
        /// </summary>
        public ClientMode CurrentClientMode
        {
            get { return ClientMode.Connectionless; }
        }

        #endregion

        #region links

        private readonly List<ClientLink> links = new List<ClientLink>();

        private EnetSocket enetSocket = null;

        /// <summary>
        /// The link last connected, or being connected; null before the first connection.
        /// </summary>
        [Browsable(false)]
        public ClientLink CurrentClientLink { get; private set; }

        [Browsable(true)]
        public bool IsConnected => CurrentClientLink?.IsConnected ?? false;

        public EnetSocket EnetSocket
        {
            get => enetSocket;
            // A socket that disposes itself is dropped from here.
            private set
            {
                var oldValue = enetSocket;
                if (NotifySet(ref enetSocket, value, nameof(EnetSocket)))
                {
                    if (oldValue != null)
                    {
                        oldValue.SocketDisposing -= EnetSocket_SocketDisposing;
                    }
                    if (enetSocket != null)
                    {
                        enetSocket.SocketDisposing += EnetSocket_SocketDisposing;
                    }
                }
            }
        }

        private void EnetSocket_SocketDisposing()
        {
            EnetSocket = null;
        }

        public void CreateEnetSocket()
        {
            EnetSocket = new EnetSocket();
        }

        public void DestroyEnetSocket()
        {
            if (EnetSocket != null)
            {
                EnetSocket.Close();
                EnetSocket.Dispose();
                EnetSocket = null;
            }
        }

        /// <summary>
        /// A client host talks to one server, with one ENet channel per packet type.
        /// </summary>
        public void StartEnetSocket()
        {
            if (!EnetSocket.IsClientStarted)
            {
                EnetSocket.StartClient(1, Connection.DefaultChannelCount);
            }
        }

        /// <summary>
        /// Starts connecting the link; the outcome comes through LinkReady or ConnectionFailed.
        /// </summary>
        public void ConnectLink(ClientLink link)
        {
            MoreAsync.FireAndForgetTask(Connect(link, CancellationToken));
        }

        /// <summary>
        /// Finds the link's room for its client mode, logs in to the room's controller, then opens
        /// the game connection and handshakes. An exclusive link first disconnects the others. On
        /// failure the link is stopped, the error goes to OnConnectionError and is rethrown.
        /// </summary>
        public async Task Connect(ClientLink link, CancellationToken ct)
        {
            AddLink(link);
            if (link.Exclusive)
            {
                foreach (var other in links.ToArray())
                {
                    if (other != link && other.Connection != null)
                    {
                        Disconnect(other);
                    }
                }
            }
            CurrentClientLink = link;

            try
            {
                await FindRoom(link, ct);
                ct.ThrowIfCancellationRequested();
                if (link.Settings.RoomUser == null)
                {
                    link.Settings.RoomUser = new RoomUser(Authentication.Session);
                }
                await link.ConnectToServer(ct);
                ct.ThrowIfCancellationRequested();
                await link.Handshake(ct);
                ct.ThrowIfCancellationRequested();
            }
            catch (Exception e)
            {
                link.Stop();
                OnConnectionError(e, "Connection of link " + link.Id + " failed");
                throw;
            }

            // A refused handshake (a ban) is reported by the link itself and leaves it closed.
            if (!link.IsConnected)
            {
                link.Stop();
                return;
            }
            link.IsReady = true;
            LinkReady?.Invoke(this, link);
            OnConnected();
        }

        /// <summary>
        /// Gives the link the room its client mode connects to: the one it was given or the
        /// configured server (Remote, DEV_SERVER, STATIC_LOBBY_SERVER), a server started in this
        /// process (Embedded), a room created or joined through the lobby, or one the matchmaker
        /// picks.
        /// </summary>
        private async Task FindRoom(ClientLink link, CancellationToken ct)
        {
            switch (link.Settings.ClientMode)
            {
                case ClientMode.Remote:
                case ClientMode.DEV_SERVER:
                case ClientMode.STATIC_LOBBY_SERVER:
                    if (link.Room == null)
                    {
                        link.Room = new Room(link.Settings.ServerIp, link.Settings.ServerPort, link.Id, link.Id);
                    }
                    break;
                case ClientMode.Embedded:
                    var embeddedRoom = new EmbeddedRoom(link);
                    await embeddedRoom.StartServerScene(World.CurrentLevelPath, ct);
                    link.Room = embeddedRoom;
                    break;
                case ClientMode.LOBBY_CREATE_ROOM:
                    await link.CreateRoom(ct);
                    if (link.Settings.AutoLaunchGame)
                    {
                        await link.LaunchGame(ct);
                    }
                    break;
                case ClientMode.LOBBY_JOIN_ROOM:
                    await link.JoinRoom(ct);
                    break;
                case ClientMode.MATCH_LOBBY_SERVER:
                    link.Room = await World.GetMatchmaking().DoAutomatch(Authentication.Session, link.TeamRoom?.Id, ct);
                    break;
                default:
                    throw new InvalidOperationException("Client mode " + link.Settings.ClientMode + " has no server to connect to.");
            }
        }

        public void Disconnect(ClientLink link)
        {
            link.Stop();
        }

        /// <summary>
        /// Fills the link's AvailableRooms with the rooms of its server type that match its find
        /// filters.
        /// </summary>
        public async Task FindRooms(ClientLink link, CancellationToken ct)
        {
            var session = await Authentication.GetClientSessionAsync(ct);
            ct.ThrowIfCancellationRequested();
            link.AvailableRooms = await session.GetService<MatchmakerService>().FindRooms(link.Settings.ServerType, link.Settings.FindRoomFilters, link.Settings.FindRoomLimit, ct);
        }

        /// <summary>
        /// The current link once it is ready, waiting for the next LinkReady if it is not.
        /// </summary>
        public async Task<ClientLink> GetCurrentClientLinkAsync(CancellationToken ct)
        {
            var tcs = new TaskCompletionSource<ClientLink>(TaskCreationOptions.RunContinuationsAsynchronously);
            EventHandler<ClientLink> ready = (sender, link) => tcs.TrySetResult(link);
            LinkReady += ready;
            try
            {
                // Checked after subscribing, so a link that becomes ready in between is not missed.
                if (CurrentClientLink != null && CurrentClientLink.IsReady)
                {
                    return CurrentClientLink;
                }
                using (ct.Register(() => tcs.TrySetCanceled(ct)))
                {
                    return await tcs.Task;
                }
            }
            finally
            {
                LinkReady -= ready;
            }
        }

        /// <summary>
        /// Sends on the current link; -1 when it is not connected.
        /// </summary>
        public int Send(ArraySegment<byte> segment, TransportProtocol transportProtocol)
        {
            return CurrentClientLink?.Send(segment, transportProtocol) ?? -1;
        }

        /// <summary>
        /// Sends on the given connection, or on the current link when none is given. A socket
        /// failure closes that connection and sends nothing.
        /// </summary>
        public int Send(ArraySegment<byte> segment, TransportProtocol transportProtocol, Connection connection)
        {
            if (connection == null)
            {
                return Send(segment, transportProtocol);
            }
            try
            {
                return connection.Send(segment, transportProtocol);
            }
            catch (SocketException e)
            {
                connection.CloseOnError(e);
                OnConnectionError(e, "Send failed");
            }
            return 0;
        }

        public int Send(ArraySegment<byte> segment, IChannel channel)
        {
            try
            {
                return channel.Send(segment);
            }
            catch (SocketException e)
            {
                channel.Connection.CloseOnError(e);
                OnConnectionError(e, "Send failed");
            }
            return 0;
        }

        public virtual Task PostProcessControlMessage(Connection connection, Connection.ControlMessageData request, CancellationToken ct)
        {
            return Task.FromResult<bool>(true);
        }

        private void AddLink(ClientLink link)
        {
            if (!links.Contains(link))
            {
                link.Owner = this;
                link.DataReceived += Link_DataReceived;
                link.Disconnected += Link_Disconnected;
                link.ConnectionFailed += Link_ConnectionFailed;
                links.Add(link);
            }
        }

        private void Link_DataReceived(object sender, Connection.DataReceivedEventArgs e)
        {
            DataReceived?.Invoke(this, e);
        }

        private void Link_Disconnected(object sender, string reason)
        {
            if (sender == CurrentClientLink)
            {
                Disconnected?.Invoke(this, EventArgs.Empty);
            }
        }

        private void Link_ConnectionFailed(object sender, Exception e)
        {
            OnConnectionError(e, "Connection of link " + (sender as ClientLink)?.Id + " failed");
        }

        #endregion

        #region componentbase

        /// <summary>
        /// The component starts enabled and is updated when loaded, with no setup needed first.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();
            Enabled = true;
            UpdateOnLoad = true;
        }

        /// <summary>
        /// Pumps every link (lobbies, controller socket, connection) and the ENet socket. A socket
        /// or control request failure of a link's connection closes that connection.
        /// </summary>
        public override void OnUpdate()
        {
            base.OnUpdate();
            foreach (var link in links.ToArray())
            {
                try
                {
                    link.Update();
                }
                catch (Exception e) when (e is SocketException || e is IControlRequestException)
                {
                    link.Connection?.CloseOnError(e);
                    OnConnectionError(e, "Connection of link " + link.Id + " failed");
                }
            }
            EnetSocket?.Update();
        }

        protected override void OnDestroy()
        {
            foreach (var link in links.ToArray())
            {
                link.Stop();
            }
            DestroyEnetSocket();
            base.OnDestroy();
        }

        #endregion

        #region service

        /// <summary>
        /// The message and caller details are taken but not passed on; subscribers get only the
        /// exception.
        /// </summary>
        protected virtual void OnConnectionError(Exception e, string message,
            [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            // Copying the delegate first keeps an unsubscribe on another thread from nulling it
            // between the check and the call.
            var handler = ConnectionFailed;
            if (handler != null) handler(this, e);
        }

        protected virtual void OnConnected()
        {
            var handler = Connected;
            // Subscribers receive null event args, not EventArgs.Empty.
            if (handler != null) handler(this, null);
        }
        #endregion
    }
}
