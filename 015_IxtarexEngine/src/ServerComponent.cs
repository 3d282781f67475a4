/*
 * Runs the server side of a networked world: it keeps the list of client connections, advances
 * each one every frame, accepts TCP clients through an optional embedded listener, and disposes
 * the world once it has stayed empty for a grace period. Clients arrive through AddClient or
 * through the embedded listener's handshake. AddConnection wires them in with control-message
 * handlers, data and state events and a keep-alive ping, and RemoveConnection undoes that wiring
 * before raising ConnectionClosed asynchronously. When the last connection leaves, a delayed
 * destroy task starts, and any connection added meanwhile cancels it through a shared cancellation
 * source. Room lookups and updates use short-lived lobby sessions that are pumped while a request
 * is pending.
 */
using System;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Sockets;
using System.Net;
using System.Linq;
using System.Diagnostics;
using Anubis = Ixtarex.Online.Utils.Anubis;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.OnlinePlatform.NetworkSynchronization;
using Ixtarex.Util;
using Ixtarex.Aspects;

namespace Ixtarex.Engine
{
    [Component("Network/Server", false)]
    public class ServerComponent : Component, IEnetSocketOwner, Connection.IControlMessagePostProcessor, IFastAccess
    {
        #region Variables

        /// <summary>
        /// Resolved from the World on every access rather than cached, so each use sees whichever
        /// ServerManager the world holds at that moment.
        /// </summary>
        private ServerManager ServerManager
        {
            get { return World.GetApplicationSystem<ServerManager>(); }
        }

        public event System.EventHandler<Connection.DataReceivedEventArgs> DataReceived;
        public event System.EventHandler<Connection> ConnectionOpened;
        public event System.EventHandler<Connection> ConnectionClosed;
        public event System.EventHandler<Connection> ClosingConnection;
        public event System.EventHandler<Connection> PausingServer;
        public event System.EventHandler<Connection> ResumingServer;

        private EnetSocket enetSocket;
        public EnetSocket EnetSocket
        {
            get { return enetSocket; }
            // The SocketDisposing subscription moves from the old socket to the new one only when
            // NotifySet reports a change, so assigning the same socket twice does not subscribe
            // the handler twice.
            set
            {
                EnetSocket oldValue = enetSocket;
                bool changed = NotifySet(ref enetSocket, value, "EnetSocket");
                if (changed)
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

        /// <summary>
        /// Clearing the property when the socket disposes itself also unhooks this handler through
        /// the setter, and UpdateNetwork then skips the socket because of its null-conditional
        /// call.
        /// </summary>
        private void EnetSocket_SocketDisposing()
        {
            EnetSocket = null;
        }

        public Connections Connections = new Connections();
        /// <summary>
        /// Counts every listed connection whatever its state, whereas ConnectedClientCount reads
        /// Connections.OpenedConnectionCount.
        /// </summary>
        public bool IsConnected
        {
            get { return Connections.Count > 0; }
        }

        public bool IsPaused
        {
            get;
            private set;
        }

        /// <summary>
        /// Fixed at 10; OnEmptyConnections turns it into a TimeSpan for the delayed world
        /// destruction.
        /// </summary>
        public int EmptyConnectionsGracePeriodInSeconds
        {
            get { return 10; }
        }

        /// <summary>
        /// Non-null only while DestroyEmptyWorldAfterDelay is waiting; AddConnection cancels it so
        /// that a new client keeps the world alive.
        /// </summary>
        private CancellationTokenSource destroyEmptyWorldCancellationTokenSource;

        protected TcpListener embeddedServer;
        protected List<ISocket> pendingSockets = new List<ISocket>();

        public TcpListener EmbeddedServer
        {
            get { return embeddedServer; }
        }
        public int ConnectedClientCount
        {
            get { return Connections.OpenedConnectionCount; }
        }

        private string serverType;
        public string ServerType
        {
            get { return serverType; }
            set
            {
                NotifySet(ref serverType, value, "ServerType");
            }
        }

        private bool simulateDisconnectionState;
        private DateTime SimulateDisconnectionStartTime;
        /// <summary>
        /// Turning the simulation on records the UTC start time, and UpdateNetwork compares the
        /// elapsed time with SimulateDisconnectionTimeout in milliseconds. With the default of
        /// 10000, network updates stop and resume by themselves on the first frame more than 10 s
        /// later.
        /// </summary>
        public bool SimulateDisconnectionState
        {
            get { return simulateDisconnectionState; }
            set
            {
                simulateDisconnectionState = value;
                SimulateDisconnectionStartTime = value ? DateTime.UtcNow : default(DateTime);
            }
        }

        public int SimulateDisconnectionTimeout { get; set; } = 10000;

        public int KeepAliveRecurrentDelayMilliseconds { get; set; } = 4000;
        public int KeepAliveRecurrentDelayMillisecondsEditor { get; set; } = 2 * 60 * 1000;
        /// <summary>
        /// Chooses 120000 ms in the editor and 4000 ms otherwise. AddConnection reads it only when
        /// starting a connection's ping, so a later change affects only connections added
        /// afterwards.
        /// </summary>
        public int KeepAliveRecurrentDelay { get { return MainLoop.IsEditor ? KeepAliveRecurrentDelayMillisecondsEditor : KeepAliveRecurrentDelayMilliseconds; } }

        /// <summary>
        /// Has no initializer, so it is 0 unless set before connections are added.
        /// </summary>
        public int KeepAliveMaxRetries;
        public int KeepAliveSlowFrameThresholdMilliseconds = 4000;

        public int NetworkUpdateIntervalDuringLoadingMS { get; set; } = 1000;

        public bool KeepAliveIgnoreTimeout { get; set; } = true;

        public int UpdateLobbyDelayMilliseconds { get; set; } = 100;

        private List<Lobby> lobbies = new List<Lobby>();

        /// <summary>
        /// OnEmptyConnections starts DestroyEmptyWorldAfterDelay through RunTask on this shared
        /// task.
        /// </summary>
        private SharedTask destroyEmptyWorldAfterDelayTask = new SharedTask(false);

        protected Ixtarex.Util.Geolocalization Geolocalization { get; private set; }

        #endregion
        #region Creation

        /// <summary>
        /// The Geolocalization file delegates are static, so every constructed ServerComponent
        /// reassigns them for all instances.
        /// </summary>
        public ServerComponent()
        {
            Geolocalization = new Ixtarex.Util.Geolocalization();
            Ixtarex.Util.Geolocalization.FileOpenRead = (string n) => AssetStream.OpenRead(n, true);
            Ixtarex.Util.Geolocalization.FileExists = TalrolinStream.Exists;
        }

        #endregion
        #region ISocketOwner

        public Room Room { get; set; }

        /// <summary>
        /// Goes through the property so the new socket's SocketDisposing event gets hooked.
        /// </summary>
        public void CreateEnetSocket()
        {
            EnetSocket = new EnetSocket();
        }

        /// <summary>
        /// Close runs before Dispose. The property is cleared last, which also unhooks the
        /// disposing handler through its setter.
        /// </summary>
        public void DestroyEnetSocket()
        {
            if (EnetSocket != null)
            {
                EnetSocket.Close();

                EnetSocket.Dispose();
                EnetSocket = null;
            }
        }

        public void StartEnetSocket()
        {
        }

        #endregion

        #region Events

        /// <summary>
        /// OnDeactivate undoes this subscription, so world exceptions are handled only while the
        /// component is active.
        /// </summary>
        public override void OnActivate()
        {
            World.ExceptionOccured += World_ExceptionOccured;
            base.OnActivate();
        }

        public override void OnDeactivate()
        {
            World.ExceptionOccured -= World_ExceptionOccured;
            base.OnDeactivate();
        }

        protected override void OnCreate()
        {
            base.OnCreate();

            // A null IsServer counts as not being a server, so the component stays disabled.
            Enabled = World.IsServer.HasValue && World.IsServer.Value;
            UpdateOnLoad = true;

            ServerType = GameApplication.Instance.Args.ServerType;
            // When P2P is allowed, this enables the first P2PServerComponent found among the
            // root's components.
            if (GameApplication.Instance.Args.AllowP2P)
                (World.Root.AllComponents.OfType<P2PServerComponent>().FirstOrDefault()).Enabled = true;
        }

        /// <summary>
        /// While enabled, each connection is closed with the world's exception and the exception is
        /// marked as handled through Cancel. A snapshot is iterated because closing may remove
        /// entries. When disabled, Cancel is left untouched.
        /// </summary>
        private void World_ExceptionOccured(object sender, World.ExceptionOccuredArgs e)
        {
            if (Enabled)
            {
                foreach (var connection in Connections.ToArray())
                {
                    OnConnectionError(connection, e.Exception);
                }
                e.Cancel = true;
            }
        }

        #endregion
        #region Helper functions

        /// <summary>
        /// The lobby is opened on the current authentication session and tracked so that
        /// UpdateLobbies pumps it until PopLobby removes it.
        /// </summary>
        private Lobby PushLobby()
        {
            Lobby lobby = new Lobby(World.GetAuthentication().Session);
            lobbies.Add(lobby);
            return lobby;
        }

        /// <summary>
        /// Removes, closes and clears the caller's variable through ref, so a second call on the
        /// same variable does nothing.
        /// </summary>
        private void PopLobby(ref Lobby lobby)
        {
            if (lobby != null)
            {
                lobbies.Remove(lobby);
                lobby.Close();
                lobby = null;
            }
        }

        /// <summary>
        /// A snapshot is iterated so lobbies pushed or popped during an update do not disturb the
        /// loop. Exceptions are swallowed per lobby, so one failing lobby does not stop the others.
        /// </summary>
        private void UpdateLobbies()
        {
            if (lobbies.Count > 0)
            {
                foreach (Lobby lobby in lobbies.ToArray())
                {
                    if (lobby != null)
                    {
                        try
                        {
                            lobby.Update();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pumps lobbies every lobbyUpdateDelay milliseconds until ct is cancelled. A cancellation
        /// during the delay ends the task through the OperationCanceledException raised by
        /// Task.Delay.
        /// </summary>
        protected async Task UpdateLobbiesAsync(int lobbyUpdateDelay, CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                UpdateLobbies();
                await Task.Delay(lobbyUpdateDelay, ct);
            }
        }

        #endregion
        #region World updates

        public override void OnUpdate()
        {
            base.OnUpdate();

            UpdateNetwork();
        }

        /// <summary>
        /// Each frame runs in this order: connections, the Enet socket, accepting a pending
        /// embedded client, then lobbies. Only SocketException and IControlRequestException close
        /// the offending connection. Any other exception is rethrown with its stack and ends the
        /// rest of this update.
        /// </summary>
        public void UpdateNetwork()
        {
            if (!SimulateDisconnectionState)
            {
                foreach (var connection in Connections.ToArray())
                {
                    try
                    {
                        connection.Update();
                    }
                    catch (Exception e)
                    {
                        if (!(e is SocketException || e is IControlRequestException))
                        {
                            throw;
                        }
                        OnConnectionError(connection, e);
                    }
                }

                EnetSocket?.Update();

                // Pending guards the accept, so AcceptSocket finds a client already queued; the
                // handshake after it goes on without blocking the frame.
                if (embeddedServer?.Pending() ?? false)
                {
                    EmbeddedServerAcceptClient(CancellationToken).FireAndForgetTask();
                }

                UpdateLobbies();
            }
            else if ((DateTime.UtcNow - SimulateDisconnectionStartTime).TotalMilliseconds > SimulateDisconnectionTimeout)
            {
                SimulateDisconnectionState = false;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The first entry is removed each time; RemoveConnection takes it out of the list
            // before anything else.
            while (Connections.Count > 0)
            {
                RemoveConnection(Connections[0]);
            }

            // The listener is stopped after every connection has been removed, then the Enet
            // socket is closed and disposed.
            embeddedServer?.Stop();
            embeddedServer = null;

            DestroyEnetSocket();
        }

        #endregion
        #region Data

        /// <summary>
        /// Returns the connection's send result. A SocketException closes the connection with that
        /// error and yields 0, while other exceptions propagate.
        /// </summary>
        public int Send(ArraySegment<byte> segment, TransportProtocol transportProtocol, Connection connection)
        {
            int result = 0;
            try
            {
                result = connection.Send(segment, transportProtocol);
            }
            catch (SocketException e)
            {
                OnConnectionError(connection, e);
            }
            return result;
        }

        /// <summary>
        /// Same as the connection overload, but sends through the channel and reports errors
        /// against the channel's connection.
        /// </summary>
        public int Send(ArraySegment<byte> segment, IChannel channel)
        {
            int result = 0;
            try
            {
                result = channel.Send(segment);
            }
            catch (SocketException e)
            {
                OnConnectionError(channel.Connection, e);
            }
            return result;
        }

        #endregion
        #region Connections management

        /// <summary>
        /// Subclasses can override this to react differently; the default only closes the
        /// connection with the error.
        /// </summary>
        public virtual void OnConnectionError(Connection connection, Exception e)
        {
            connection.CloseOnError(e);
        }

        public event System.EventHandler<Connection> ConnectionAdded;
        protected virtual void OnConnectionAdded(Connection connection)
        {
            ConnectionAdded?.Invoke(this, connection);
        }

        protected virtual void OnReconnection(Connection connection)
        {
        }

        protected virtual bool IsNewClientAccepted(Credential fedId)
        {
            return true;
        }

        /// <summary>
        /// Keeps at most one connection per fedId: an accepted client replaces its earlier
        /// connection, which is removed first. A rejected client leaves the list unchanged, and if
        /// that list is empty the empty-world timer starts, so a world visited only by rejected
        /// clients is still disposed.
        /// </summary>
        public void AddClient(Credential fedId, Credential credential, ITcpSocket socket)
        {
            Connection oldConnection = Connections.ByFedId(fedId);
            
            if (IsNewClientAccepted(fedId))
            {
                if (oldConnection != null)
                {
                    RemoveConnection(oldConnection);
                }
                AddConnection(new Connection(this, socket, World.GetAuthentication(), credential, fedId, ServerType, this));
            }
            else if (Connections.Empty())
            {
                OnEmptyConnections();
            }
        }

        protected virtual void OnEmptyConnections()
        {
            // The delayed destroy is started inside a scope of the application's synchronization
            // context and runs through the shared task.
            using (GameSynchronizationContext.ContextScope scope = GameApplication.Instance.Context.Scope())
            {
                destroyEmptyWorldAfterDelayTask.RunTask(() => DestroyEmptyWorldAfterDelay(TimeSpan.FromSeconds(EmptyConnectionsGracePeriodInSeconds), CancellationToken)).FireAndForgetTask();
            }
        }

        /// <summary>
        /// If the last client leaves at time T, the world is removed from the ServerManager slots
        /// and the application's worlds and then disposed at T+10 s. A connection added before then
        /// cancels the linked source, Task.Delay throws, and the world survives. The flag check
        /// also catches a cancel that lands just as the delay completes.
        /// </summary>
        private async Task DestroyEmptyWorldAfterDelay(TimeSpan delay, CancellationToken ct)
        {
            try
            {
                using (destroyEmptyWorldCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(ct))
                {
                    await Task.Delay(delay, destroyEmptyWorldCancellationTokenSource.Token);
                    if (destroyEmptyWorldCancellationTokenSource?.IsCancellationRequested == false)
                    {
                        ServerManager.RemoveSlotInfo(World);
                        GameApplication.Instance.Worlds.Remove(World);
                        World.Dispose();
                    }
                }
            }
            finally
            {
                destroyEmptyWorldCancellationTokenSource = null;
            }
        }

        /// <summary>
        /// Handlers and events are attached before the connection joins the list, so no message or
        /// state change is missed. The keep-alive ping starts afterwards, and any pending
        /// empty-world destruction is cancelled last.
        /// </summary>
        protected void AddConnection(Connection connection)
        {
            connection.RegisterControlMessageDelegate(Connection.RequestName.PauseServer, PauseServer);
            connection.RegisterControlMessageDelegate(Connection.RequestName.ResumeServer, ResumeServer);
            connection.RegisterControlMessageDelegate(Connection.RequestName.CloseConnection, CloseConnection);
            connection.RegisterControlMessageDelegate(Connection.RequestName.Automatch, Automatch);

            connection.DataReceived += Connection_DataReceived;
            connection.StateChanged += Connection_StateChanged;

            Connections.Add(connection);

            OnConnectionAdded(connection);

            connection.StartPing(KeepAliveRecurrentDelay, KeepAliveMaxRetries, KeepAliveSlowFrameThresholdMilliseconds);

            destroyEmptyWorldCancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// The connection leaves the list before Close, which raises StateChanged while this
        /// component is still subscribed. Connection_StateChanged skips the connection because the
        /// Contains check then fails.
        /// </summary>
        protected void RemoveConnection(Connection connection)
        {
            // The removal sequence is: leave the list, close, detach events and control handlers,
            // then finish asynchronously with the world's cancellation token.
            Connections.Remove(connection);
            connection.Close();
            
            connection.DataReceived -= Connection_DataReceived;
            connection.StateChanged -= Connection_StateChanged;

            connection.UnRegisterControlMessageDelegate(Connection.RequestName.PauseServer, PauseServer);
            connection.UnRegisterControlMessageDelegate(Connection.RequestName.ResumeServer, ResumeServer);
            connection.UnRegisterControlMessageDelegate(Connection.RequestName.CloseConnection, CloseConnection);
            connection.UnRegisterControlMessageDelegate(Connection.RequestName.Automatch, Automatch);

            RemoveConnectionAsync(connection, World.CancellationToken).FireAndForgetTask();
        }
        /// <summary>
        /// By default nothing extra is awaited; subclasses override this to do asynchronous work
        /// before ConnectionClosed is raised.
        /// </summary>
        protected virtual Task CloseConnectionAsync(Connection connection, CancellationToken ct)
        {
            return Task.FromResult(null as object);
        }

        /// <summary>
        /// Removes the connection again, awaits the close hook, raises ConnectionClosed and then
        /// starts the empty-world timer if no connection remains.
        /// </summary>
        async Task RemoveConnectionAsync(Connection connection, CancellationToken ct)
        {
            Connections.Remove(connection);

            await CloseConnectionAsync(connection, ct);

            OnConnectionClosed(connection);
            if (Connections.Empty())
            {
                OnEmptyConnections();
            }
        }

        protected virtual Task<bool> DoPauseServer(Connection connection, Newtonsoft.Json.Linq.JObject args, Newtonsoft.Json.Linq.JObject reply, CancellationToken ct)
        {
            OnPausingConnection(connection);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Only the first pause request while running sets IsPaused and calls DoPauseServer, which
        /// raises PausingServer. Repeated pause requests reply true without raising anything.
        /// </summary>
        private Task<bool> PauseServer(Connection connection, Newtonsoft.Json.Linq.JObject args, Newtonsoft.Json.Linq.JObject reply, CancellationToken ct)
        {
            if (!IsPaused)
            {
                IsPaused = true;
                return DoPauseServer(connection, args, reply, ct);
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Raises ResumingServer and clears IsPaused on every request, even when the server was not
        /// paused.
        /// </summary>
        protected virtual Task<bool> ResumeServer(Connection connection, Newtonsoft.Json.Linq.JObject args, Newtonsoft.Json.Linq.JObject reply, CancellationToken ct)
        {
            OnResumingConnection(connection);
            IsPaused = false;
            return Task.FromResult(true);
        }

        protected virtual Task<bool> CloseConnection(Connection connection, Newtonsoft.Json.Linq.JObject args, Newtonsoft.Json.Linq.JObject reply, CancellationToken ct)
        {
            OnClosingConnection(connection);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Reads teamRoomId from the request, which is null when absent, runs automatch for the
        /// connection's session and writes the result into reply under "room". Any failure or
        /// cancellation returns false and leaves reply without a room.
        /// </summary>
        protected virtual async Task<bool> Automatch(Connection connection, Newtonsoft.Json.Linq.JObject args, Newtonsoft.Json.Linq.JObject reply, CancellationToken ct)
        {
            try
            {
                string roomId = args["teamRoomId"]?.ToObject<string>() as string;
                var resultRoom = await World.GetMatchmaking().DoAutomatch(connection.Session, roomId, ct);
                ct.ThrowIfCancellationRequested();
                reply["room"] = resultRoom.ToJObject();
                return true;
            }
            catch (OperationCanceledException)
            {
                // operation canceled with ct - no problem here
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Built from the listener's actual bound port, so the slot id matches the socket even when
        /// the OS picked the port.
        /// </summary>
        private string EmbeddedSlotId
        {
            get { return createEmbededSlotID(embeddedServer); }
        }
        /// <summary>
        /// Listens on the given port with the given backlog and registers the world under the slot
        /// id. With port 7777 the slot is "EmbeddedServer_7777"; with port 0 the OS picks the port
        /// and the id uses that port. On failure the listener is stopped and cleared before the
        /// exception is rethrown.
        /// </summary>
        public void StartEmbeddedServer(int port, int backlog)
        {
            try
            {
                embeddedServer = new TcpListener(port);
                embeddedServer.Start(backlog);
                ServerManager.RegisterSlotInfo(EmbeddedSlotId, World);
            }
            catch (Exception ex)
            {
                embeddedServer?.Stop();
                embeddedServer = null;

                throw ex;
            }
        }

        /// <summary>
        /// Accepts the queued socket, wraps it for the server-side handshake and waits for the
        /// client's credentials. It then hands a ClientConnectionData with the slot, credential and
        /// a UserId fedId to ServerManager.AddClientAsync. A cancelled token stops it before
        /// registration.
        /// </summary>
        protected async Task EmbeddedServerAcceptClient(CancellationToken ct)
        {
            var socket = embeddedServer.AcceptSocket();
            Anubis.AnubisServerSocket anubisSocket = new Anubis.AnubisServerSocket(new TcpSocket(socket));
            await anubisSocket.WaitForClientConnection(ct);

            if (ct.IsCancellationRequested)
                return;

            var data = new ClientConnectionData()
            {
                Slot = EmbeddedSlotId,
                Credential = (Credential)anubisSocket.Credential.ToString(),
                FedId = new Credential(CredentialType.UserId, anubisSocket.FedId)
        };
            await ServerManager.AddClientAsync(data, anubisSocket, ct);
        }

        #region Events

        protected virtual void OnConnectionOpened(Connection connection)
        {
            ConnectionOpened?.Invoke(this, connection);
        }
        protected virtual void OnConnectionClosed(Connection connection)
        {
            ConnectionClosed?.Invoke(this, connection);
        }

        protected virtual void OnResumingConnection(Connection connection)
        {
            ResumingServer?.Invoke(this, connection);
        }

        protected virtual void OnClosingConnection(Connection connection)
        {
            ClosingConnection?.Invoke(this, connection);
        }
        protected virtual void OnPausingConnection(Connection connection)
        {
            PausingServer?.Invoke(this, connection);
        }

        /// <summary>
        /// A Closed state removes the connection only while it is still listed, so removals already
        /// in progress are not repeated. An Opened state raises ConnectionOpened.
        /// </summary>
        private void Connection_StateChanged(object connectionObj, Connection.ConnectionState previousState, Connection.ConnectionState newState)
        {
            Connection connection = connectionObj as Connection;

            if (newState == Connection.ConnectionState.Closed && Connections.Contains(connection))
            {
                RemoveConnection(connection);
            }

            if (newState == Connection.ConnectionState.Opened)
            {
                OnConnectionOpened(connection);
            }
        }

        /// <summary>
        /// Re-raises each connection's data with this component as the sender, so subscribers need
        /// only one subscription.
        /// </summary>
        private void Connection_DataReceived(object sender, Connection.DataReceivedEventArgs e)
        {
            DataReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Reads the bound port, which is the way to learn the port when the listener was started
        /// on port 0.
        /// </summary>
        public int GetEmbededServerPort()
        {
            return (EmbeddedServer.LocalEndpoint as IPEndPoint).Port;
        }

        public static string createEmbededSlotID(System.Net.Sockets.TcpListener embeddedServer)
        {
            return string.Format("EmbeddedServer_{0}", (embeddedServer.LocalEndpoint as IPEndPoint).Port);
        }

        #endregion

        #region ServerNetworkManager methods

        public LevelArguments LevelToLoad { get; set; } = null;

        /// <summary>
        /// Uses a preset LevelToLoad if there is one, or asks GetStartLevelArguments for one
        /// otherwise. The field is cleared only after a successful load, so after a failure, which
        /// is swallowed here, a retry reuses the same arguments.
        /// </summary>
        public virtual async Task InitWorld(CancellationToken ct)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();

            try
            {
                // configure to load level

                if (LevelToLoad == null)
                {
                    // obtain level arguments

                    LevelToLoad = await GetStartLevelArguments(ct);
                    ct.ThrowIfCancellationRequested();
                }

                // load level asset and create default world objects

                await World.LoadLevel(LevelToLoad, ct);

                LevelToLoad = null;
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Find a room
        /// </summary>
        /// <returns>a task with the server side room</returns>
        public virtual async Task<Room> FindRoom(string serverType, string roomId, CancellationToken ct)
        {
            // A null or empty roomId returns null without contacting any service. Otherwise a game
            // server session is opened if none exists, and at most one room whose id matches
            // exactly is requested. Any error yields null, as does a room that is not valid.
            Room roomResult = null;

            if (!string.IsNullOrEmpty(roomId))
            {
                Stopwatch stopwatch = Stopwatch.StartNew();

                try
                {
                    // ensure session exists

                    if (World.GetAuthentication().Session == null)
                    {
                        // open new session
                        await World.GetAuthentication().OpenGameServerSession(ct);
                        ct.ThrowIfCancellationRequested();
                    }

                    // join server room

                    var roomFilters = new Dictionary<string, object>()
                    {
                        { "id", new RoomFilter(roomId, RoomFilter.OperatorEnum.EXACT) }
                    };
                    var rooms = await World.GetAuthentication().Session.GetService<MatchmakerService>().FindRooms(serverType, roomFilters, 1, ct);
                    ct.ThrowIfCancellationRequested();

                    roomResult = rooms?.FirstOrDefault();
                }
                catch (OperationCanceledException)
                {
                    // operation canceled with ct - no problem here
                }
                catch (Exception)
                {
                }
                finally
                {
                }

                // ensure room exists

                if (roomResult == null)
                {
                    return null;
                }

                // ensure room is valid
                if (!roomResult.IsValid)
                {
                    return null;
                }
            }

            return roomResult;
        }

        /// <summary>
        /// Refresh the existing room
        /// </summary>
        /// <returns>a task with the give room, refreshed</returns>
        public virtual async Task<Room> RefreshRoom(Room room, CancellationToken ct)
        {
            // ensure room exists
            if (room != null && room.IsValid)
            {
                // A null or invalid room is returned as given. Otherwise lobbies are pumped every
                // UpdateLobbyDelayMilliseconds, by default 100, while GetRoomInfo waits, and the
                // pump is cancelled afterwards. If opening the session fails, the original room is
                // kept and checked for validity.
                Stopwatch stopwatch = Stopwatch.StartNew();

                try
                {
                    // ensure session exists

                    if (World.GetAuthentication().Session == null)
                    {
                        // open new session
                        await World.GetAuthentication().OpenGameServerSession(ct);
                        ct.ThrowIfCancellationRequested();
                    }

                    // update room info

                    using (CancellationTokenSource lobbyUpdateCancelTokenSource = CancellationTokenSource.CreateLinkedTokenSource(ct))
                    {
                        this.UpdateLobbiesAsync(UpdateLobbyDelayMilliseconds, lobbyUpdateCancelTokenSource.Token).FireAndForgetTask();

                        room = await GetRoomInfo(room, ct); ;
                        ct.ThrowIfCancellationRequested();

                        lobbyUpdateCancelTokenSource.Cancel();
                    }
                }
                catch (OperationCanceledException)
                {
                    // operation canceled with ct - no problem here
                }
                catch (Exception)
                {
                }
                finally
                {
                }

                // ensure room exists
                if (room == null)
                {
                    return null;
                }

                // ensure room is valid
                if (!room.IsValid)
                {
                    return null;
                }
            }

            return room;
        }

        /// <summary>
        /// A temporary lobby is pushed so the pump keeps it alive, logged in to the room's lobby
        /// host and port and asked for the room's info. It is always popped in finally. Failures
        /// and invalid input return null.
        /// </summary>
        protected virtual async Task<Room> GetRoomInfo(Room room, CancellationToken ct)
        {
            // ensure room exists
            if (room != null && room.IsValid)
            {
                Stopwatch stopwatch = Stopwatch.StartNew();

                Lobby lobby = PushLobby();
                try
                {
                    // connect to lobby server
                    await lobby.Login(room.LobbyHost, room.LobbyPort, new RoomUser(World.GetAuthentication().Session), ct);
                    ct.ThrowIfCancellationRequested();

                    return await lobby.GetRoomInfo(room.Id, ct);
                }
                catch (OperationCanceledException)
                {
                    // operation canceled with ct - no problem here
                }
                catch (Exception)
                {
                }
                finally
                {
                    PopLobby(ref lobby);
                }
            }

            return null;
        }

        /// <summary>
        /// Works on the current Room. The lobby update itself runs with CancellationToken.None and
        /// ct is checked only afterwards, so a cancellation arriving mid-call still lets the update
        /// finish but skips nothing else. Errors leave Room unchanged.
        /// </summary>
        protected virtual async Task UpdateRoom(Dictionary<string, object> roomInfo, CancellationToken ct)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();

            Lobby lobby = PushLobby();
            try
            {
                // connect to lobby server
                await lobby.Login(Room.LobbyHost, Room.LobbyPort, new RoomUser(World.GetAuthentication().Session), ct);
                ct.ThrowIfCancellationRequested();

                // update room info
                Room = await lobby.UpdateRoom(Room, roomInfo, CancellationToken.None);
                ct.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
                // operation canceled with ct - no problem here
            }
            catch (Exception)
            {
            }
            finally
            {
                PopLobby(ref lobby);
            }
        }

        /// <summary>
        /// A level path in the application arguments loads that file; otherwise the level at index
        /// 0 is used. The result is produced synchronously and wrapped in a completed task.
        /// </summary>
        protected virtual async Task<LevelArguments> GetStartLevelArguments(CancellationToken ct)
        {
            LevelArguments levelArguments = null;

            // level name given ?
            if (!string.IsNullOrEmpty(GameApplication.Instance.Args.Level))
            {
                levelArguments = LevelArguments.FromFile(GameApplication.Instance.Args.Level);
            }
            else
            {
                // else default to first index
                levelArguments = LevelArguments.FromIndex(0);
            }
            return  await Task.FromResult(levelArguments);
        }

        #endregion
        #region Connection.IControlMessagePostProcessor

        /// <summary>
        /// The default post-processing does nothing and completes immediately; subclasses override
        /// it to act on each control message.
        /// </summary>
        public virtual Task PostProcessControlMessage(Connection connection, Connection.ControlMessageData request, CancellationToken ct)
        {
            return Task.FromResult(true);
        }

        #endregion
    }
}
