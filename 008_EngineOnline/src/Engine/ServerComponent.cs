/*
 * Runs the server side of a networked world: it keeps a list of client connections and updates
 * them each frame, along with an optional socket, an optional embedded TCP listener and any open
 * lobbies. Each connection also gets handlers for pause, resume, close and automatch control
 * requests. Clients enter through AddClient, which may be reached from the server manager or from
 * the embedded listener's accept path. AddConnection wires a connection up and RemoveConnection
 * unwires it. When the last connection leaves, a grace-period task deletes the room and disposes
 * the world, unless a new connection cancels the shared token source first. Each room query,
 * update or delete opens a short-lived lobby that the update loop pumps until it is popped.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Logs;
using EngineOnline.OnlinePlatform;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Ixtarex.Engine.utils;
using System.Collections.Generic;
using System.ComponentModel;
using Component = Ixtarex.Engine.Component;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;


namespace EngineOnline.Engine
{
    /// <summary>
    /// The component only turns itself on when the world reports that it is a server; see OnCreate.
    /// </summary>
    [Component("Network/Server", false)]
    public class ServerComponent : Component, IEnetSocketOwner, Connection.IControlMessagePostProcessor, IFastAccess
    {

        #region //events
        /// <summary>
        /// Re-raised from Connection_DataReceived with this component as sender, so subscribers see
        /// data from every connection through one event.
        /// </summary>
        public event EventHandler<Connection.DataReceivedEventArgs> DataReceived;
        /// <summary>
        /// Raised from Connection_StateChanged whenever a connection reports the Opened state.
        /// Membership in Connections is not checked.
        /// </summary>
        public event EventHandler<Connection> ConnectionOpened;
        /// <summary>
        /// Raised at the end of RemoveConnectionAsync, after CloseConnectionAsync completes, not at
        /// the moment the transport closes.
        /// </summary>
        public event EventHandler<Connection> ConnectionClosed;
        public event EventHandler<Connection> ClosingConnection;
        /// <summary>
        /// Raised by DoPauseServer, which only runs on a transition from not paused.
        /// ResumingServer, by contrast, is raised on every resume request.
        /// </summary>
        public event EventHandler<Connection> PausingServer;
        public event EventHandler<Connection> ResumingServer;
        #endregion //events

        #region //public properties
        public int NetworkUpdateIntervalDuringLoadingMS { get; set; } = 1000;

        public EnetSocket EnetSocket
        {
            get => enetSocket;
            // The SocketDisposing subscription moves from the old socket to the new one only when
            // NotifySet reports a change. A socket that disposes itself therefore clears this
            // property, and a replaced socket can no longer do so.
            set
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
        /// <summary>
        /// Assigning null through the property also unsubscribes this handler from the disposing
        /// socket.
        /// </summary>
        void EnetSocket_SocketDisposing()
        {
            EnetSocket = null;
        }

        /// <summary>
        /// Set by PauseServer and cleared by ResumeServer. UpdateNetwork does not read it, so
        /// connections keep updating while paused.
        /// </summary>
        public bool IsPaused { get; private set; } = false;

        protected Ixtarex.Util.Geolocalization Geolocalization { get; private set; }

        #endregion //public properties

        #region //public attributes
        /// <summary>
        /// Counts every entry in Connections, whatever its state, including closed ones kept for
        /// reconnection. ConnectedClientCount instead asks the collection for its opened count.
        /// </summary>
        public bool IsConnected => Connections.Count != 0;
        /// <summary>
        /// Grace period that OnEmptyConnections passes to DestroyEmptyWorldAfterDelay before the
        /// world is torn down.
        /// </summary>
        public int EmptyConnectionsGracePeriodInSeconds => 10;
        public Connections Connections = new Connections();
        public TcpListener EmbeddedServer => this.embeddedServer;
        public int ConnectedClientCount => Connections.OpenedConnectionCount;
        #endregion //public attributes

        #region // simulate disconnection
        public string ServerType
        {
            get => serverType;
            set => NotifySet(ref serverType, value);
        }

        /// <summary>
        /// Setting true stamps the start time. UpdateNetwork then stops servicing connections,
        /// sockets, the listener and lobbies until SimulateDisconnectionTimeout expires, and then
        /// clears the flag itself. Setting false resets the stamp to default.
        /// </summary>
        public bool SimulateDisconnectionState
        {
            get => simulateDisconnectionState;
            set
            {
                simulateDisconnectionState = value;
                SimulateDisconnectionStartTime = value ? DateTime.UtcNow : default;
            }
        }

        /// <summary>
        /// In milliseconds. With the default of 10000, a simulation set at t=0 ends on the first
        /// UpdateNetwork after t=10 s.
        /// </summary>
        public int SimulateDisconnectionTimeout { get; set; } = 10000;
        #endregion

        #region //private variables
        private EnetSocket enetSocket = null;
        #endregion //private variables

        #region // public data
        //keep alive configuration
        public int KeepAliveRecurrentDelay => Ixtarex.Engine.MainLoop.IsEditor ? KeepAliveRecurrentDelayMillisecondsEditor : KeepAliveRecurrentDelayMilliseconds;
        /// <summary>
        /// The normal and editor delays are chosen by MainLoop.IsEditor. The result is read only in
        /// AddConnection, when StartPing is called, so changes made later do not affect existing
        /// connections.
        /// </summary>
        public int KeepAliveRecurrentDelayMilliseconds { get; set; } = 4000;
        public int KeepAliveRecurrentDelayMillisecondsEditor { get; set; } = 120000;
        /// <summary>
        /// Passed to StartPing together with the slow-frame threshold, for each connection added
        /// through AddConnection.
        /// </summary>
        public int KeepAliveMaxRetries = 0;
        public int KeepAliveSlowFrameThresholdMilliseconds = 4000;
        public bool KeepAliveIgnoreTimeout { get; set; } = true;        
        /// <summary>
        /// Delay between passes of the background lobby loop that RefreshRoom runs while it waits
        /// for GetRoomInfo.
        /// </summary>
        public int UpdateLobbyDelayMilliseconds { get; set; } = 100;
        /// <summary>
        /// Wait between room checks in PollRoomDisconnection while any connection is closed.
        /// </summary>
        public TimeSpan RoomPoolingDelay { get; set; } = TimeSpan.FromSeconds(15);

        /// <summary>
        /// Read by disconnection polling and UpdateRoom, replaced by UpdateRoom, and deleted and
        /// cleared when an empty world is destroyed.
        /// </summary>
        public OnlinePlatform.Room Room { get; set; } = null;

        private CancellationTokenSource destroyEmptyWorldCancellationTokenSource = null; // if someone rejoin a disconnect room, cancel the token to destroy world.
        protected TcpListener embeddedServer;
        protected List<ISocket> pendingSockets = new List<ISocket>();        

        /// <summary>
        /// Lobbies opened by PushLobby stay here, and are pumped by UpdateLobbies, until PopLobby
        /// removes and closes them.
        /// </summary>
        private List<Lobby> lobbies = new List<Lobby>();
        private bool simulateDisconnectionState = false;
        private DateTime SimulateDisconnectionStartTime = default(DateTime);

        SharedTask destroyEmptyWorldAfterDelayTask = new SharedTask(false);
        SharedTask pollForDisconnection = new SharedTask(false);
        /// <summary>
        /// If this is null when InitWorld runs, it is filled from GetStartLevelArguments. It is
        /// cleared only after LoadLevel returns without throwing.
        /// </summary>
        public LevelArguments LevelToLoad { get; set; } = null;
        private string serverType;

        #endregion // public data

        /// <summary>
        /// The file hooks are assigned on the Geolocalization type itself, so each new component
        /// reassigns them for every instance.
        /// </summary>
        public ServerComponent()
        {
            Geolocalization = new Geolocalization();

            // Reads go through AssetStream.OpenRead with true as its second argument, and
            // existence checks go through TalrolinStream.Exists.
            Ixtarex.Util.Geolocalization.FileOpenRead = (string n) => Ixtarex.Engine.AssetStream.OpenRead(n, true);
            Ixtarex.Util.Geolocalization.FileExists = Ixtarex.Engine.TalrolinStream.Exists;
        }

        /// <summary>
        /// Resolved from the world's application systems on each access rather than cached.
        /// </summary>
        private ServerManager ServerManager => World.GetApplicationSystem<ServerManager>();

        /// <summary>
        /// Assigning through the property subscribes to the new socket's SocketDisposing event.
        /// </summary>
        public void CreateEnetSocket()
        {
            EnetSocket = new EnetSocket();
        }
        /// <summary>
        /// Closes, disposes, then clears through the property, which removes the disposing
        /// subscription. It does nothing when no socket exists.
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

        /// <summary>
        /// Paired with OnDeactivate, so world exceptions are only intercepted while the component
        /// is active.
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
            // A world whose IsServer has no value is treated as not a server, and the component
            // stays disabled.
            Enabled = World.IsServer.HasValue && World.IsServer.Value;

            UpdateOnLoad = true;
            ServerType = GameApplication.Instance.Args.ServerType;

        }

        /// <summary>
        /// While enabled, each world exception closes every connection on error and is marked
        /// cancelled. While disabled, the exception is left alone. A copy is iterated because error
        /// handling can change the list.
        /// </summary>
        private void World_ExceptionOccured(object sender, World.ExceptionOccuredArgs e)
        {
            if (Enabled)
            {
                foreach (Connection connection in Connections.ToArray())
                {
                    OnConnectionError(connection, e.Exception);
                }
                e.Cancel = true;
            }
        }

        

        #region Lobby

        /// <summary>
        /// Opens the lobby with the current authentication session and registers it, so
        /// UpdateLobbies pumps it during logins and queries.
        /// </summary>
        private Lobby PushLobby()
        {
            var lobby = new Lobby(World.GetAuthentication_Atlas().Session);
            lobbies.Add(lobby);
            return lobby;

        }
        /// <summary>
        /// Takes the lobby by ref so the caller's variable is nulled after closing. A null lobby is
        /// ignored.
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
        /// Iterates a snapshot because lobbies can be pushed or popped during an update. An
        /// exception from one lobby is swallowed, so the remaining lobbies still update.
        /// </summary>
        private void UpdateLobbies()
        {
            if (lobbies.Count > 0)
            {
                var arr = lobbies.ToArray();
                foreach (var l in arr)
                {
                    if (l != null)
                    {
                        try
                        {
                            l.Update();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Task.Delay with the token throws when cancellation arrives during the wait, so the loop
        /// usually ends through that exception rather than through the while check.
        /// </summary>
        protected async Task UpdateLobbiesAsync(int lobbyUpdateDelay, CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                UpdateLobbies();
                await Task.Delay(lobbyUpdateDelay, ct);
            }
        }
        #endregion //Lobby

        #region //update
        public override void OnUpdate()
        {
            base.OnUpdate();
            UpdateNetwork();
        }

        /// <summary>
        /// Order per call: connections, then the socket, then accepting from the embedded listener,
        /// then lobbies. Only SocketException and IControlRequestException close a connection here;
        /// other exceptions leave the method.
        /// </summary>
        public void UpdateNetwork()
        {
            if (!SimulateDisconnectionState)
            {
                foreach (Connection conn in Connections.ToArray())
                {
                    try
                    {
                        conn.Update();
                    }
                    catch (Exception e) when (e is SocketException || e is IControlRequestException)
                    {
                        OnConnectionError(conn, e);
                    }
                }
                EnetSocket?.Update();

                // One fire-and-forget accept task is started for each update in which the listener
                // reports a pending client.
                if (embeddedServer?.Pending() ?? false)
                {
                    MoreAsync.FireAndForgetTask(EmbeddedServerAcceptClient(CancellationToken));
                }

                UpdateLobbies();
            }
            else
            {
                // While simulating, nothing is serviced. Only the elapsed time since the stamp is
                // checked against the timeout.
                if ((DateTime.UtcNow - SimulateDisconnectionStartTime).TotalMilliseconds > SimulateDisconnectionTimeout)
                {
                    SimulateDisconnectionState = false;
                }
            }
        }
        #endregion //update

        #region destroy
        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Loops on Count rather than enumerating, because RemoveConnection changes the
            // collection. RemoveConnection takes the connection out of the list synchronously.
            while (Connections.Count != 0)
            {
                RemoveConnection(Connections[0]);
            }

            // The listener stops after every connection has been removed, and the socket is
            // destroyed last.
            embeddedServer?.Stop();
            embeddedServer = null;
            DestroyEnetSocket();
        }
        #endregion

        #region send
        /// <summary>
        /// Returns the bytes sent, or 0 after a SocketException, which closes the connection on
        /// error. Other exceptions propagate to the caller.
        /// </summary>
        public int Send(ArraySegment<byte> segment, TransportProtocol transportProtocol, Connection connection)
        {
            int sent = 0;
            try
            {
                sent = connection.Send(segment, transportProtocol);
            }
            catch (SocketException exc)
            {
                OnConnectionError(connection, exc);
            }

            return sent;
        }

        /// <summary>
        /// Same contract as the connection overload, but the error is reported against the
        /// channel's own connection.
        /// </summary>
        public int Send(ArraySegment<byte> segment, IChannel channel)
        {
            int sent = 0;

            try
            {
                sent = channel.Send(segment);
            }
            catch (SocketException exc)
            {
                OnConnectionError(channel.Connection, exc);
            }

            return sent;
        }
        #endregion send

        #region notify
        /// <summary>
        /// Whatever state change CloseOnError produces reaches Connection_StateChanged. That
        /// handler then decides between waiting for a reconnect and removing the connection.
        /// </summary>
        public virtual void OnConnectionError(Connection connection, Exception e)
        {
            connection.CloseOnError(e);
        }

        public event EventHandler<Connection> ConnectionAdded;
        /// <summary>
        /// Called after the connection joins Connections but before its keep-alive ping starts.
        /// </summary>
        protected virtual void OnConnectionAdded(Connection connection)
        {
            ConnectionAdded?.Invoke(this, connection);
        }

        protected virtual void OnReconnection(Connection connection)
        {
        }

        #endregion //notify

        #region connections from ServerManager

        /// <summary>
        /// You can overload this function to refuse a new client.
        /// </summary>
        /// <param name="fedId">The client's federation id.</param>
        protected virtual bool IsNewClientAccepted(Credential fedId) { return true; }

        /// <summary>
        /// Looks up an existing connection by fed id. If the client is accepted, a Closed match is
        /// reopened with the new socket, a match in any other state is removed and replaced, and no
        /// match creates a new connection. If the client is refused and the list is empty, the
        /// empty-world timer starts, so a server that refuses its only client is still torn down.
        /// </summary>
        public void AddClient(Credential fedId, Credential credential, ITcpSocket socket)
        {
            Connection connection = Connections.ByFedId(fedId);

            if (IsNewClientAccepted(fedId))
            {

                if (connection != null)
                {

                    // A Closed connection still in the list was kept for reconnection. Open reuses
                    // the object with its registered delegates and subscriptions, and
                    // AddConnection is not called again.
                    if (connection.State == Connection.ConnectionState.Closed)
                    {
                        connection.Open(socket);
                    }
                    else
                    {
                        RemoveConnection(connection);
                        connection = null;
                    }
                }

                if (connection == null)
                {
                    AddConnection(new Connection(this, socket, World.GetAuthentication_Atlas(), credential, fedId, ServerType, this));
                }
            }
            else
            {
                if (Connections.Empty())
                {
                    OnEmptyConnections();
                }
            }
        }

        /// <summary>
        /// Starts the delayed destroy inside the application's context scope, through the shared
        /// task.
        /// </summary>
        protected virtual void OnEmptyConnections()
        {
            using (GameApplication.Instance.Context.Scope())
            {
                MoreAsync.FireAndForgetTask(destroyEmptyWorldAfterDelayTask
                   .RunTask(() => DestroyEmptyWorldAfterDelay(TimeSpan.FromSeconds(EmptyConnectionsGracePeriodInSeconds), CancellationToken)));
            }
        }

        /// <summary>
        /// The linked token source is stored in the field while the task waits, so AddConnection
        /// can cancel it. Cancelling during the delay throws out of the method and the world
        /// survives. After the delay, the method removes the slot info, deletes the room with
        /// errors ignored, clears Room, then removes and disposes the world.
        /// </summary>
        private async Task DestroyEmptyWorldAfterDelay(TimeSpan delay, CancellationToken ct)
        {
            try
            {
                using (destroyEmptyWorldCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(ct))
                {
                    await Task.Delay(delay, destroyEmptyWorldCancellationTokenSource.Token);
                    // Checked again after the delay, so a Cancel that lands just as the wait
                    // completes still stops the teardown.
                    if (destroyEmptyWorldCancellationTokenSource?.IsCancellationRequested == false)
                    {
                        ServerManager.RemoveSlotInfo(World);

                        try
                        {
                            if (Room != null)
                            {
                                // DeleteRoom gets the outer token, not the linked one. From this
                                // point a new connection no longer stops the deletion.
                                await DeleteRoom(Room, ct);
                            }
                        }
                        catch (Exception) { }
                        finally
                        {
                            Room = null;
                            GameApplication.Instance.Worlds.Remove(World);
                            World.Dispose();
                        }
                    }
                }
            }
            finally
            {
                destroyEmptyWorldCancellationTokenSource = null;
            }
        }

        /// <summary>
        /// Handlers and event subscriptions are attached before the connection joins the list. Any
        /// state change it raises afterwards is therefore handled and found in Connections.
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
            // Only reaches a destroy task that is currently waiting, because the field is null
            // outside DestroyEmptyWorldAfterDelay.
            destroyEmptyWorldCancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// The connection leaves the list before Close, so Connection_StateChanged ignores the
        /// Closed state change from Close. The ConnectionClosed event happens asynchronously.
        /// </summary>
        protected void RemoveConnection(Connection connection)
        {
            Connections.Remove(connection);
            connection.Close();
            connection.DataReceived -= Connection_DataReceived;
            connection.StateChanged -= Connection_StateChanged;

            connection.UnRegisterControlMessageDelegate(Connection.RequestName.PauseServer, PauseServer);
            connection.UnRegisterControlMessageDelegate(Connection.RequestName.ResumeServer, ResumeServer);
            connection.UnRegisterControlMessageDelegate(Connection.RequestName.CloseConnection, CloseConnection);
            connection.UnRegisterControlMessageDelegate(Connection.RequestName.Automatch, Automatch);

            // The asynchronous tail uses the world's cancellation token, not the component's.
            MoreAsync.FireAndForgetTask(RemoveConnectionAsync(connection, World.CancellationToken));
        }

        /// <summary>
        /// The default completes at once. Overrides can do asynchronous cleanup that finishes
        /// before ConnectionClosed is raised.
        /// </summary>
        protected virtual Task CloseConnectionAsync(Connection connection, CancellationToken ct) => Task.FromResult<object>(null);

        /// <summary>
        /// The second Remove has no effect when RemoveConnection already took the connection out.
        /// For example, removing the last of two clients leaves the list empty, so the 10-second
        /// destroy timer starts.
        /// </summary>
        private async Task RemoveConnectionAsync(Connection connection, CancellationToken ct)
        {
            Connections.Remove(connection);
            await CloseConnectionAsync(connection, ct);
            OnConnectionClosed(connection);

            if (Connections.Empty())
            {
                OnEmptyConnections();
            }

        }
        #endregion

        #region control messages
        protected virtual Task<bool> DoPauseServer(Connection connection, JObject args, JObject reply, CancellationToken ct)
        {
            OnPausingConnection(connection);            
            return Task.FromResult<bool>(true);
        }

        /// <summary>
        /// A repeated pause request replies true without calling DoPauseServer or raising
        /// PausingServer again.
        /// </summary>
        private Task<bool> PauseServer(Connection connection, JObject args, JObject reply, CancellationToken ct)
        {
            if (!IsPaused)
            {
                IsPaused = true;
                return DoPauseServer(connection, args, reply, ct);
            }
            return Task.FromResult<bool>(true);
        }

        protected virtual Task<bool> ResumeServer(Connection connection, JObject args, JObject reply, CancellationToken ct)
        {
            OnResumingConnection(connection);
            IsPaused = false;
            return Task.FromResult<bool>(true);
        }

        protected virtual Task<bool> CloseConnection(Connection connection, JObject args, JObject reply, CancellationToken ct)
        {
            OnClosingConnection(connection);            
            return Task.FromResult<bool>(true);
        }

        /// <summary>
        /// The teamRoomId argument is optional and read as a string. The matched room is written
        /// into the reply under "room". Any failure, including cancellation or a null room, returns
        /// false.
        /// </summary>
        protected virtual async Task<bool> Automatch(Connection connection, JObject args, JObject reply, CancellationToken ct)
        {
            try
            {
                var teamRoomId = args["teamRoomId"]?.ToObject<string>();
                var room = await World.GetMatchmaking().DoAutomatch(connection.Session, teamRoomId, ct);
                ct.ThrowIfCancellationRequested();
                reply["room"] = room.ToJObject();
                return true;
            }
            catch (System.OperationCanceledException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region embedded server.
        /// <summary>
        /// Derived from the listener's bound port, so it requires a started listener. For example,
        /// port 7777 gives "EmbeddedServer_7777".
        /// </summary>
        private string EmbeddedSlotId => createEmbededSlotID(embeddedServer);

        public void StartEmbeddedServer(int port, int backlog)
        {
            try
            {
                // With port 0 the operating system picks a port. The slot id and
                // GetEmbededServerPort read the real one from LocalEndpoint after Start.
                embeddedServer = new TcpListener(port);
                embeddedServer.Start(backlog);
                ServerManager.RegisterSlotInfo(EmbeddedSlotId, World);
            }
            catch (Exception e)
            {
                Ixtarex.Log.Fatal("StartEmbeddedServer failed to start, Ususally this is a socket block" +
                    " on port=" + port + " e.Message=" + e.Message + " e.ToString()=" + e.ToString());

                // The listener is stopped and cleared before rethrowing, so UpdateNetwork never
                // polls a half-started listener.
                embeddedServer?.Stop();
                embeddedServer = null;
                throw e;
            }
        }

        /// <summary>
        /// UpdateNetwork only calls this after Pending reports a client, so AcceptSocket has one
        /// waiting. The method waits for the client's handshake and builds the client data from the
        /// socket's credential and fed id. It then hands the data to the server manager. Nothing is
        /// handed over if the token was cancelled during the wait.
        /// </summary>
        protected async Task EmbeddedServerAcceptClient(CancellationToken ct)
        {

            Socket socket = embeddedServer.AcceptSocket();
            AnubisServerSocket anubisSocket = new AnubisServerSocket(new TcpSocket(socket));
            await anubisSocket.WaitForClientConnection(ct);

            if (ct.IsCancellationRequested)
                return;

            var clientData = new ClientConnectionData();
            clientData.Slot = EmbeddedSlotId;
            clientData.Credential = (Credential)anubisSocket.Credential.ToString(); 
            clientData.FedId = new Credential(CredentialType.fed_id, anubisSocket.FedId);
            await this.ServerManager.AddClientAsync(clientData, anubisSocket, ct);
        }
        #endregion

        #region Virtual event resolver 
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
        #endregion

        #region events
        /// <summary>
        /// A Closed state from a connection still in the list either starts room polling, when
        /// reconnection is allowed, or removes the connection. Connections already removed, such as
        /// during RemoveConnection's own Close, are ignored.
        /// </summary>
        private void Connection_StateChanged(object connectionObj, Connection.ConnectionState previousState, Connection.ConnectionState newState)
        {
            var connection = connectionObj as Connection;
            if (newState == Connection.ConnectionState.Closed)
            {
                if (Connections.Contains(connection))
                {
                    if (connection.AllowReconnect)
                    {
                        PollRoomDisconnection();
                    }
                    else
                    {
                        RemoveConnection(connection);
                    }
                }
            }
            if (newState == Connection.ConnectionState.Opened)
            {
                OnConnectionOpened(connection);
            }
        }

        /// <summary>
        /// Runs the polling loop through the shared pollForDisconnection task with the component's
        /// token.
        /// </summary>
        private void PollRoomDisconnection()
        {
            MoreAsync.FireAndForgetTask(pollForDisconnection
                .RunTask(() => PollRoomDisconnection(RoomPoolingDelay, CancellationToken)));
        }

        /// <summary>
        /// Loops while any connection is closed. Each pass fetches the room and removes closed
        /// connections whose fed id is no longer a member, then waits RoomPoolingDelay. If the room
        /// lookup returns null, every closed connection is removed, which ends the loop.
        /// </summary>
        async Task PollRoomDisconnection(TimeSpan pollingDelay, CancellationToken ct)
        {
            while(Connections.Any(x => x.State == Connection.ConnectionState.Closed))
            {
                var room = await GetRoomInfo(Room, ct);
                foreach(var connection in Connections.Where(c => c.State == Connection.ConnectionState.Closed && room?.GetMember(c.FedId) == null).ToList())
                {
                    RemoveConnection(connection);
                }
                await Task.Delay(pollingDelay, ct);
            }
        }

        /// <summary>
        /// Forwards a connection's data with this component as sender.
        /// </summary>
        private void Connection_DataReceived(object sender, Connection.DataReceivedEventArgs e)
        {
            DataReceived?.Invoke(this, e);
        }
        #endregion events

        #region helper functions
        /// <summary>
        /// Only valid while the embedded listener exists and is bound.
        /// </summary>
        public int GetEmbededServerPort()
        {
            return (EmbeddedServer.LocalEndpoint as System.Net.IPEndPoint).Port;
        }

        public static string createEmbededSlotID(TcpListener embeddedServer)
        {
            return string.Format("EmbeddedServer_{0}", ((System.Net.IPEndPoint)embeddedServer.LocalEndpoint).Port);
        }

        #endregion helper functions

        #region environment
        /// <summary>
        /// If cancellation arrives after the arguments are fetched, the method returns without
        /// loading and leaves LevelToLoad set for the next call. Load failures are swallowed, and
        /// LevelToLoad is kept.
        /// </summary>
        public virtual async Task InitWorld(CancellationToken ct)
        {
            var watch = Stopwatch.StartNew();

            try
            {
                if (LevelToLoad is null)
                {
                    LevelToLoad = await GetStartLevelArguments(ct);
                    if (ct.IsCancellationRequested)
                    {
                        return;
                    }
                }
                await World.LoadLevel(LevelToLoad, ct);
                LevelToLoad = null;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// An empty roomId returns null without any network call. Otherwise the method opens a
        /// game-server session if none exists, filters rooms by exact id with a limit of one, and
        /// returns the first room. Errors, no match or an invalid room all return null.
        /// </summary>
        public virtual async Task<Room> FindRoom(string serverType, string roomId, CancellationToken ct)
        {
            Room room = null;
            if (!string.IsNullOrEmpty(roomId))
            {
                var watch = Stopwatch.StartNew();
                try
                {
                    if (World.GetAuthentication_Atlas().Session == null)
                    {
                        await World.GetAuthentication_Atlas().OpenGameServerSession(ct);
                        ct.ThrowIfCancellationRequested();
                    }
                    var findRoomsFilters = new Dictionary<string, object>()
                    {
                        { "id", new RoomFilter(roomId, RoomFilter.OperatorEnum.Equal) }
                    };
                    var rooms = await World.GetAuthentication_Atlas().Session?
                        .GetService<MatchmakerService>()
                        .FindRooms(serverType, findRoomsFilters, 1, ct);
                    ct.ThrowIfCancellationRequested();

                    room = rooms?.FirstOrDefault();
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception)
                {
                }
                if (room == null)
                {
                    return null;
                }
                if (!room.IsValid)
                {
                    return null;
                }
            }
            return room;
        }
        /// <summary>
        /// A null or invalid room is returned as passed. For a valid room, lobbies are pumped in
        /// the background while GetRoomInfo runs, and that loop is cancelled once the info arrives.
        /// A failed or invalid result returns null.
        /// </summary>
        public virtual async Task<Room> RefreshRoom(Room room, CancellationToken ct)
        {
            if (room != null && room.IsValid)
            {
                var watch = Stopwatch.StartNew();
                try
                {
                    if (World.GetAuthentication_Atlas().Session == null)
                    {
                        await World.GetAuthentication_Atlas().OpenGameServerSession(ct);
                        ct.ThrowIfCancellationRequested();
                    }

                    using (var lobbyUpdateCancelTokenSource = CancellationTokenSource.CreateLinkedTokenSource(ct))
                    {

                        MoreAsync.FireAndForgetTask(UpdateLobbiesAsync(UpdateLobbyDelayMilliseconds, lobbyUpdateCancelTokenSource.Token));
                        room = await GetRoomInfo(room, ct);
                        ct.ThrowIfCancellationRequested();
                        lobbyUpdateCancelTokenSource.Cancel();
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception)
                {
                }
                if (room == null)
                {
                    return null;
                }
                if (!room.IsValid)
                {
                    return null;
                }
            }
            return room;
        }

        /// <summary>
        /// Uses a temporary lobby that logs in to the room's lobby host and port, and pops it in
        /// finally on every path. Failure, cancellation or an invalid room gives null.
        /// </summary>
        protected virtual async Task<Room> GetRoomInfo(Room room, CancellationToken ct)
        {
            if (room != null && room.IsValid)
            {
                var watch = Stopwatch.StartNew();
                var lobby = PushLobby();
                try
                {
                    await lobby.Login(room.LobbyHost, room.LobbyPort, new RoomUser(World.GetAuthentication_Atlas().Session), ct);
                    ct.ThrowIfCancellationRequested();
                    return await lobby.GetRoomInfo(room.Id, ct);
                }
                catch (OperationCanceledException)
                {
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
        /// Works on the Room property and replaces it with the lobby's updated room. On any failure
        /// Room keeps its previous value.
        /// </summary>
        protected virtual async Task UpdateRoom(Dictionary<string, object> roomInfo, CancellationToken ct)
        {
            var watch = Stopwatch.StartNew();
            var lobby = PushLobby();
            try
            {
                await lobby.Login(Room.LobbyHost, Room.LobbyPort, new RoomUser(World.GetAuthentication_Atlas().Session), ct);
                ct.ThrowIfCancellationRequested();
                Room = await lobby.UpdateRoom(Room, roomInfo);
                ct.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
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
        /// Unlike the other lobby calls, this does not log in first. Errors and cancellation are
        /// swallowed, and the lobby is still popped.
        /// </summary>
        public virtual async Task DeleteRoom(Room room, CancellationToken ct)
        {
            var watch = Stopwatch.StartNew();
            var lobby = PushLobby();
            try
            {
                await lobby.DeleteRoom(room, ct);
                ct.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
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
        /// Loads the level file named on the command line if one is given, otherwise the level at
        /// index 0.
        /// </summary>
        protected virtual async Task<LevelArguments> GetStartLevelArguments(CancellationToken ct)
        {
            LevelArguments levelToLoad;
            if (!string.IsNullOrEmpty(GameApplication.Instance.Args.Level))
            {
                levelToLoad = LevelArguments.FromFile(GameApplication.Instance.Args.Level);
            }
            else
            {
                levelToLoad = LevelArguments.FromIndex(0);
            }
            return await Task.FromResult(levelToLoad);
        }
        #endregion environment

        /// <summary>
        /// The default post-processing does nothing and completes with true.
        /// </summary>
        public virtual Task PostProcessControlMessage(Connection connection, Connection.ControlMessageData request, CancellationToken ct)
        {
            return Task.FromResult<bool>(true);
        }
    }
}
