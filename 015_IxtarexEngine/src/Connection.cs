/*
 * Manages one peer link built from a TCP control socket plus optional data channels carried over
 * an EnetSocket, and serves both client and server roles depending on World.IsServer. The control
 * socket carries JSON messages: outgoing requests get an "action" and a GUID "token", and replies
 * are matched back to the waiting SendControlRequest by that token through the
 * ControlMessageReceived event. Incoming requests are dispatched by action, in a chosen
 * synchronization context, to built-in handlers or to delegates registered per request name. A
 * connection is opened on construction in Handshaking state, becomes Opened after a successful
 * handshake in either direction, and needs Update called each frame to pump its sockets. An
 * optional background ping keeps RTT, server clock offset and liveness current, and Close or
 * CloseAsync tear down channels, sockets, alerts and the shared cancellation token in a fixed
 * order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Ixtarex.Util;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;

namespace Ixtarex.Engine {

    /// <summary>
    /// A connection between the local player and a server.
    /// The connection is a stream that is broken down into packets used for sending data between players and servers.
    ///
    /// The connection can be connected through enet, and also can be used with Control Socket, to sent data
    /// </summary>
    public class Connection {
        
        /// <summary>
        /// Gets whether the connection has connected to its peer.
        /// </summary>
        public bool IsConnected => State == ConnectionState.Opened;

        /// <summary>
        /// Gets whether the connection has started connecting to its peer.
        /// </summary>
        public bool IsConnecting => State == ConnectionState.Handshaking;

        /// <summary>
        /// Set by the constructor, and on the server side replaced by the handshake's credential
        /// only when the current one is null or invalid.
        /// </summary>
        [Browsable (true)] public Credential Credential {
            get;
            private set;
        }

        /// <summary>
        /// Session that is the main identifier for users
        /// </summary>
        [Browsable (false)] public Session Session {
            get;
            set;
        }

        /// <summary>
        /// Federation ID of the user used to identify it accross games
        /// </summary>
        [Browsable (true)] public Credential FedId {
            get;
            set;
        }

        [Browsable (true)] public string ServerType {
            get;
            set;
        }

        /// <summary>
        /// Set to true by Pause and false by Resume before their requests are sent, so it changes
        /// even when the request then fails.
        /// </summary>
        public bool Paused {
            get;
            private set;
        }

        /// <summary>
        /// Gets the local end point of the connected control socket: an IP address and a port, whether over IPv4 or IPv6.
        /// </summary>
        [Browsable (false)] public EndPoint LocalEndPoint => (ControlChannel.Socket as ITcpSocket).LocalEndPoint;

        /// <summary>
        /// Gets the remote end point of the connected control socket: an IP address and a port, whether over IPv4 or IPv6.
        /// </summary>
        [Browsable (false)] public EndPoint RemoteEndPoint => (ControlChannel.Socket as ITcpSocket).RemoteEndPoint;

        /// <summary>
        /// Ticks of CurrentTime, so it includes any SimulateCheatDeltaTimeSeconds offset; sent as
        /// "timestamp" in every control message and compared with the peer's timestamp in
        /// UpdateRTT.
        /// </summary>
        public long Timestamp => CurrentTime.Ticks;

        /// <summary>
        /// Average of the positive samples in the RTT ring buffer, rounded to a whole millisecond;
        /// for example samples 80, 90, -1 give 85. Returns 0 before the first reply has created the
        /// buffer.
        /// </summary>
        public long RTT {
            get {
                if (RTTSamples == null)
                    return 0;
                // Only positive samples count, so unfilled slots (-1) are ignored. If the buffer
                // exists but every sample is 0 or less, the average is 0.
                return Convert.ToInt64 (RTTSamples.Where (x => x > 0).DefaultIfEmpty ().Average (), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Instant round-trip time reported by the UdpSocket of the newest unreliable channel; 0
        /// when there is no such channel or its socket is not a UdpSocket.
        /// </summary>
        public int ActionPhaseRTT {
            get {
                if (!HasChannel (TransportProtocol.Unreliable))
                    return 0;
                var socket = GetChannel (TransportProtocol.Unreliable, false).Socket as UdpSocket;
                return socket?.RoundTripTime ?? 0;
            }
        }

        /// <summary>
        /// Same lookup as ActionPhaseRTT but reads the socket's averaged round-trip time instead of
        /// the latest one.
        /// </summary>
        public int AvgActionPhaseRTT {
            get {
                if (!HasChannel (TransportProtocol.Unreliable))
                    return 0;
                var socket = GetChannel (TransportProtocol.Unreliable, false).Socket as UdpSocket;
                return socket?.AvgRoundTripTime ?? 0;
            }
        }

        /// <summary>
        /// 0 means it is receiving packets from its peer. The larger the number the higher the chance that it has disconnected.
        /// </summary>
        public int PingRetryCount {
            get;
            set;
        }

        /// <summary>
        /// Tick offset from local CurrentTime to the estimated server clock, written by UpdateRTT
        /// after each control reply on the client.
        /// </summary>
        public long LastServerTimeDelta {
            get;
            set;
        }

        /// <summary>
        /// Estimated server clock: local time shifted by the last measured offset; stays equal to
        /// CurrentTime until a reply has set LastServerTimeDelta.
        /// </summary>
        public DateTime ServerTime => CurrentTime.AddTicks (LastServerTimeDelta);

        /// <summary>
        /// UTC now shifted by SimulateCheatDeltaTimeSeconds, letting a skewed local clock be
        /// simulated; every timestamp and ServerTime in this class derive from it.
        /// </summary>
        public DateTime CurrentTime => DateTime.UtcNow.AddSeconds (SimulateCheatDeltaTimeSeconds);

        public int SimulateCheatDeltaTimeSeconds {
            get;
            set;
        }

        /// <summary>
        /// Maps lower-cased request names to the synchronization context their incoming handlers
        /// run in; only "ping" is preset, to the application context.
        /// </summary>
        Dictionary<string, RequestContext> contexts = new Dictionary<string, RequestContext> () {
            { "ping", RequestContext.Application }
        };

        public void SetExecutionContext (RequestName requestName, RequestContext context) {
            SetExecutionContext (requestName.ToString (), context);
        }

        /// <summary>
        /// Keys are lower-cased so lookups ignore case, unlike the delegate dictionaries, which use
        /// names as given.
        /// </summary>
        public void SetExecutionContext (string requestName, RequestContext context) {
            contexts[requestName.ToLowerInvariant ()] = context;
        }

        public RequestContext GetExecutionContext (RequestName requestName) {
            return GetExecutionContext (requestName.ToString ());
        }

        /// <summary>
        /// Unlisted request names fall back to RequestContext.World.
        /// </summary>
        public RequestContext GetExecutionContext (string requestName) {
            if (!contexts.TryGetValue (requestName.ToLowerInvariant (), out var context)) {
                context = RequestContext.World;
            }
            return context;
        }

        /// <summary>
        /// Used as the control request timeout on the server, as the channel fallback window on the
        /// server, and as the cap for flushing the send buffer on close.
        /// </summary>
        int DefaultTimeout = 4000;

        int GetControlRequestTimeout (RequestName requestName) {
            return GetControlRequestTimeout (requestName.ToString ());
        }

        /// <summary>
        /// On the client a per-request entry from Settings wins, clamped at 0, else the settings
        /// default; on the server it is always DefaultTimeout. The custom list is matched by exact
        /// name, so it must use the enum's spelling, e.g. "Ping".
        /// </summary>
        int GetControlRequestTimeout (string requestName) {
            if (!World.IsServer()) {
                if (Settings.CustomControlRequestTimeout.Exists (x => x.RequestName == requestName)) {
                    var timeout = Settings.CustomControlRequestTimeout.Find (x => x.RequestName == requestName).Timeout;
                    return Math.Max (0, timeout);
                }

                return Settings.DefaultControlRequestTimeout;
            }

            return DefaultTimeout;
        }

        /// <summary>
        /// Milliseconds GetChannel keeps substituting the reliable channel for a missing unreliable
        /// one before giving up.
        /// </summary>
        public int ChannelFallbackTimeout {
            get {
                if (World.IsServer()) {
                    return DefaultTimeout;
                } else {
                    return Settings.ChannelFallbackTimeout;
                }
            }
        }

        /// <summary>
        /// Only set by the constructor overload that takes ClientSettings; the client paths that
        /// read it (timeouts, RTT sample count, fallback timeout) depend on that overload having
        /// been used.
        /// </summary>
        [Browsable (false)] ClientSettings Settings {
            get;
            set;
        }

        public event EventHandler<DataReceivedEventArgs> DataReceived;
        public event Action<object, ConnectionState, ConnectionState> StateChanged;
        /// <summary>
        /// Raised for every incoming control message that is not a request, which includes replies;
        /// each pending SendControlRequest subscribes here to catch its own reply by token.
        /// </summary>
        public event EventHandler<JObject> ControlMessageReceived;
        public event EventHandler<Exception> ConnectionFailed;

		/// <summary>
		/// Builds a fresh log context on each read, so it reflects the current state and identity
		/// values at log time.
		/// </summary>
		public LogContext LocalLogContext => new LogContext("Connection", new {
            FedId,
            Credential,
            ServerType,
            ConnectionState = State.ToString(),
        });

        public LogContext LogContext => LocalLogContext.Add(Session?.LogContext);
    	
        /// <summary>
        /// Extends the connection and session context with the request and, when given, its reply.
        /// </summary>
        LogContext RequestLogContext(JObject request, JObject reply = null) {
            return LogContext.Add(new LogContext("Request", request)).Add(new LogContext("Reply", reply));
        }
    	
        /// <summary>
        /// Sends data through the specified protocol
        /// </summary>
        /// <param name="segment">Data to send.</param>
        /// <param name="transportProtocol">Transport protocol with which to send the data.</param>
        /// <returns>Number of bytes sent.</returns>
        public int Send (ArraySegment<byte> segment, TransportProtocol transportProtocol) {
            // Resolving the channel may fall back to the reliable channel or throw, as described
            // on GetChannel.
            return Send (segment, GetChannel (transportProtocol));
        }

        /// <summary>
        /// Sends data through the specified protocol
        /// </summary>
        /// <param name="segments">Data to send</param>
        /// <param name="transportProtocol">Transport protocol with which to send the data.</param>
        /// <returns>Number of bytes sent.</returns>
        public int Send (List<ArraySegment<byte>> segments, TransportProtocol transportProtocol) {
            return Send (segments, GetChannel (transportProtocol));
        }

        /// <summary>
        /// Sends data through the specified channel
        /// </summary>
        /// <param name="segment"></param>
        /// <param name="channel"></param>
        /// <returns></returns>
        public int Send (ArraySegment<byte> segment, IChannel channel) {
            return channel.Send (segment);
        }

        /// <summary>
        /// Sends data through the specified channel
        /// </summary>
        /// <param name="segment"></param>
        /// <param name="channel"></param>
        /// <returns></returns>
        public int Send (List<ArraySegment<byte>> segments, IChannel channel) {
            return channel.Send (segments);
        }

        /// <summary>
        /// Gets the last channel of the passed protocol
        /// </summary>
        /// <param name="transportProtocol">Transport protocol with which to send the data.</param>
        public IChannel GetChannel (TransportProtocol transportProtocol, bool fallbackOnReliableChannel = true) {
            // FindLast picks the most recently added channel of that protocol, so a newer channel
            // takes precedence over an older one.
            var channel = Channels.FindLast (x => x.TransportProtocol == transportProtocol);
            if (channel == null) {
                // Only unreliable requests with fallback enabled get a temporary substitute; a
                // missing reliable channel throws at once.
                if ((transportProtocol == TransportProtocol.Unreliable) && fallbackOnReliableChannel) {
                    // The fallback window starts on the first failed lookup and is kept across
                    // calls until a channel appears or the window expires.
                    if (ChannelFallbackStartTime == default (DateTime)) {
                        ChannelFallbackStartTime = ServerTime;
                    }

					// Example with a 4000 ms window: a missing unreliable channel first seen at
					// t=0 resolves to the reliable channel at t=1500, but at t=4200 the start time
					// is cleared and the call throws; the next call opens a new window.
					if ((ServerTime - ChannelFallbackStartTime).TotalMilliseconds < ChannelFallbackTimeout) {
						return GetChannel (TransportProtocol.Reliable);
					} else {
						ChannelFallbackStartTime = default (DateTime);
					}
                }
            } else {
                // Finding the channel again clears the window so a later loss gets a full fallback
                // period.
                if (ChannelFallbackStartTime != default (DateTime)) {
                    ChannelFallbackStartTime = default (DateTime);
                }
            }

            // Reached when no channel exists and no fallback applied; the exception returned by
            // the helper is thrown.
            if (channel == null) {
                throw MoreReflection.SocketNotSupportedExtension ();
            }

            return channel;
        }

        /// <summary>
        /// Indicates wether the connection has a channel of the given protocol
        /// </summary>
        public bool HasChannel (TransportProtocol transportProtocol) {
			var channel = Channels.FindLast (x => x.TransportProtocol == transportProtocol);
			if (channel == null) {
				return false;
			} else {
				return true;
			}
        }

        /// <summary>
        /// Sockets owns every socket to close (control and UDP); Channels holds the channel
        /// wrappers whose events this class handles. Both are cleared by CloseSockets.
        /// </summary>
        List<ISocket> Sockets = new List<ISocket> ();
        List<IChannel> Channels = new List<IChannel> ();
        /// <summary>
        /// ENet peer id of the server on the client side; -1 means StartEnetSocket has not
        /// succeeded yet, so OpenChannel must first ask the server for its port.
        /// </summary>
        int enetPeerID = -1;

        /// <summary>
        /// Must be called every frame to drive all sockets; it also feeds the slow-frame detector
        /// that the ping task relies on.
        /// </summary>
        public void Update () {
            // Iterates over a copy because a socket update can fire events that close the
            // connection and empty the list.
            foreach (var socket in Sockets.ToArray ()) {
                try {
                    socket.Update ();
                } catch (Exception e) {
                    if (!ProcessUpdateException (socket, e))
                        throw;
                }
            }


            // Frame gaps only matter while pinging, since slowFrame is read solely by the ping
            // task.
            if (PingCancellationTokenSource != null) {
                CheckSlowFrame ();
            }
        }

        /// <summary>
        /// Gap between frames that counts as a slow frame; 1000 ms until StartPing sets it from its
        /// threshold argument.
        /// </summary>
        TimeSpan highDeltaTime = TimeSpan.FromMilliseconds (1000);

        /// <summary>
        /// Flags a slow frame when more than highDeltaTime passed since the previous call; the
        /// first call after StartPing only records the time.
        /// </summary>
        void CheckSlowFrame () {
            if (lastUpdateTime != default (DateTime))
	            if(DateTime.UtcNow - lastUpdateTime > highDeltaTime)
	                slowFrame = true;
            lastUpdateTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Returns true when the exception was handled and Update should continue, false when it
        /// should be rethrown.
        /// </summary>
        private bool ProcessUpdateException (ISocket socket, Exception e) {
            // Errors while closing or closed are ignored, since sockets are being torn down
            // anyway.
            if (State == ConnectionState.Closed || State == ConnectionState.Closing)
                return true;
            if (e is IControlRequestException || e is SocketException) {
                // A control or socket failure on the control socket is rethrown because the
                // connection cannot work without it.
                if (socket == ControlChannel.Socket) {
                    return false;
                }
                else {
                    // Such a failure on a data socket only closes that socket, leaving the
                    // connection and other channels running.
                    socket.Close ();
                    return true;
                }
            }
            return false;
        } 

        public const uint MaxEnetConnections = 20;
        /// <summary>
        /// Reserved id for the control channel; generated ids count up from 0 and so differ from it
        /// until the counter wraps.
        /// </summary>
        public const uint ControlChannelId = uint.MaxValue;

        /// <summary>
        /// One ENet channel per PacketType value, used when connecting to the server's ENet host.
        /// </summary>
        public static uint DefaultChannelCount {
            get {
                return (uint)Enum.GetValues (typeof (EnetSocket.PacketType)).Length;
            }
        }

        public IChannel ControlChannel {
            get;
            private set;
        }

        /// <summary>
        /// Next channel id to hand out on the server side; post-increment means the first id is 0.
        /// </summary>
        private uint ChannelIdGenerator;

        /// <summary>
        /// Per-request lists: handlers run for incoming requests, and post-processors run on
        /// outgoing messages before encoding.
        /// </summary>
        Dictionary<string, List<ControlMessageDelegate>> ControlMessagesDelegates = new Dictionary<string, List<ControlMessageDelegate>> ();
        Dictionary<string, List<ControlMessagePostProcessDelegate>> ControlMessagePostProcessDelegates = new Dictionary<string, List<ControlMessagePostProcessDelegate>> ();

        public uint GenerateChannelId () {
            return ChannelIdGenerator++;
        }

        /// <summary>
        /// A handler returning false stops later handlers and makes the request's result false; it
        /// may fill the reply object in place.
        /// </summary>
        public delegate Task<bool> ControlMessageDelegate (Connection connection, JObject args, JObject reply, CancellationToken ct);
        public delegate Task<bool> ControlMessagePostProcessDelegate (Connection connection, JObject args, CancellationToken ct);

        /// <summary>
        /// Sent as "messageType"; only Request is dispatched to handlers, Message and Reply are
        /// raised on ControlMessageReceived.
        /// </summary>
        public enum MessageType {
            Message,
            Request,
            Reply
        }

        /// <summary>
        /// Names sent as "action"; incoming actions that parse to one of these, case-insensitively,
        /// use the enum's spelling as delegate key.
        /// </summary>
        public enum RequestName {
            Handshake,
            StartEnetSocket,
            OpenChannel,
            CloseChannel,
            PauseServer,
            ResumeServer,
            CloseConnection,
            Ping,
            ServerError,
            SetAgeAndGender,
            RegisterPNTransport,
            UnregisterPNTransport,
            Automatch,
            CustomRequest
        }

        private IEnetSocketOwner Owner;
        private EnetSocket EnetSocket {
            get {
                return Owner.EnetSocket;
            }
        }

        /// <summary>
        /// Null when no AuthenticationComponent was given; many paths call World methods directly
        /// and so need it.
        /// </summary>
        private World World {
            get {
                return Authentication?.World;
            }
        }

        private AuthenticationComponent Authentication;
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Token of the current open session of the connection; default (never cancelled) when the
        /// connection is closed.
        /// </summary>
        public CancellationToken CancellationToken {
            get {
                return cancellationTokenSource?.Token ?? default (CancellationToken);
            }
        }

        private ConnectionState state;

        /// <summary>
        /// The default value is Closing, so a new Connection starts in Closing until Open sets
        /// Handshaking.
        /// </summary>
        public enum ConnectionState {
            Closing,
            Closed,
            Handshaking,
            Opened
        }

        public ConnectionState State {
            get {
                return state;
            }
            // Raises StateChanged only on a real change, passing old and new state, so setting the
            // same state twice is silent.
            protected set {
                if (state != value) {
                    var oldState = state;
                    state = value;
                    StateChanged?.Invoke (this, oldState, state);
                }
            }
        }

        /// <summary>
        /// Opens on the control socket immediately, so the object is in Handshaking state when the
        /// constructor returns and the handshake must follow.
        /// </summary>
        public Connection (IEnetSocketOwner owner, ISocket controlSocket, AuthenticationComponent authentication, Credential credential, Credential fedId, string serverType, IControlMessagePostProcessor postProcessor = null) {
            Authentication = authentication;
            Credential = credential;
            FedId = fedId;
            Owner = owner;
            ServerType = serverType;

            // Open's initial Close is a no-op here because the default state is already Closing.
            Open (controlSocket);
            enetPeerID = -1;

            this.postProcessor = postProcessor;
        }

        /// <summary>
        /// Settings is assigned after the chained constructor has already opened the connection, so
        /// Open must not read Settings.
        /// </summary>
        public Connection (IEnetSocketOwner owner, ISocket controlSocket, AuthenticationComponent authentication, Credential credential, Credential fedId, string serverType, ClientSettings settings, IControlMessagePostProcessor postProcessor = null):
 this (owner, controlSocket, authentication, credential, fedId, serverType, postProcessor) { Settings = settings; }

        /// <summary>
        /// Loops until cancelled, sending one ping per delay interval and counting consecutive
        /// failures; it does nothing in the editor.
        /// </summary>
        private async Task PingTask (int delay, int maxRetries, CancellationToken ct) {
            if (!MainLoop.IsEditor) {
                try {
                    PingRetryCount = 0;
                    // The interval is never shorter than the ping request timeout, so one ping
                    // ends before the next starts.
                    delay = Math.Max (delay, GetControlRequestTimeout (RequestName.Ping));
                    while (!ct.IsCancellationRequested) {
                        // Pings pause while loading or handshaking; the loop still sleeps each
                        // interval.
                        if (World.PlayMode != PlayMode.Loading && State != ConnectionState.Handshaking) {
                            if (World.TotalTime.Milliseconds > delay) {
                                // Reset before each ping so CheckSlowFrame calls from Update
                                // during the ping can mark it as overlapping a stalled frame.
                                slowFrame = false;
                                var ret = await DoPing (PingRetryCount, maxRetries, ct);
                                if (ct.IsCancellationRequested)
                                    break;
                                // A successful ping clears the failure count and keeps the
                                // watchdog's network timer alive.
                                if (ret) {
                                    PingRetryCount = 0;
                                    GameApplication.Instance.GetSystem<Watchdog> ().NetworkTimer.KeepAlive ();
                                } else {
                                    // Checks the frame gap once more, so a failure that coincided
                                    // with a stalled frame is not counted.
                                    CheckSlowFrame ();
                                    if (World.PlayMode != PlayMode.Loading && State != ConnectionState.Handshaking) {
                                        // Example with maxRetries 3: failures raise the count to
                                        // 1, 2, 3, and the fourth consecutive counted failure
                                        // throws the ping's exception.
                                        if (World.TotalTime.Milliseconds > delay && slowFrame == false) {
                                            if (PingRetryCount < maxRetries) {
                                                PingRetryCount++;
                                            } else {
                                                // A server whose KeepAliveIgnoreTimeout is set never
                                                // gives up on the peer here.
                                                if (!World.IsServer () || !World.GetServer ().KeepAliveIgnoreTimeout) {
                                                    throw ret.Exception;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        await Task.Delay (delay);
                    }
                } catch (OperationCanceledException) {
                } catch (Exception e) {
                    // On the server, a failed ping closes the connection and reports the error to
                    // the client.
                    if (World.IsServer ()) {

                        CloseOnError (e);
                        return;
                    }
                    // On the client the failure is only reported to subscribers; the connection is
                    // left for them to handle.
                    ConnectionFailed?.Invoke (this, e);
                }
            }
        }

        /// <summary>
        /// Starts only one ping loop at a time; a second call is ignored until StopPing disposes
        /// the token source.
        /// </summary>
        public void StartPing (int delay, int maxRetries, int slowFrameThreshold) {
            if (PingCancellationTokenSource == null) {
                lastUpdateTime = default (DateTime);
                highDeltaTime = TimeSpan.FromMilliseconds (slowFrameThreshold);
                slowFrame = false;
                PingCancellationTokenSource = new CancellationTokenSource ();
                using (GameApplication.Instance.Context.Scope()) {
                    // Runs inside the application context scope and is not awaited; errors are
                    // handled inside PingTask.
                    PingTask (delay, maxRetries, PingCancellationTokenSource.Token).FireAndForgetTask ();
                }
            }
        }

        /// <summary>
        /// Cancelling the token ends PingTask at its next check and lets StartPing run again.
        /// </summary>
        public void StopPing () {
            if (PingCancellationTokenSource != null) {
                MoreAsync.CancelAndDispose (ref PingCancellationTokenSource);
            }
        }

        /// <summary>
        /// Single ping with no retry counting; returns false without sending when the connection is
        /// not open, is closing, or runs in the editor.
        /// </summary>
        public async Task<ResultWithException> PingOnce (CancellationToken ct) {
            if (cancellationTokenSource != null && State != ConnectionState.Closed && State != ConnectionState.Closing && !MainLoop.IsEditor) {
                // Linking to the connection token makes the ping end if the connection closes
                // while waiting.
                using (CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource (cancellationTokenSource.Token, ct)) {
                    return await DoPing (0, 0, cts.Token);
                }
            } else
                return false;
        }

        AlertListener alertListener;

        /// <summary>
        /// Listens for connection alerts on the session, so another login of the same user closes
        /// this connection; any previous listener is removed first.
        /// </summary>
        void StartAlerts () {
            StopAlerts ();
            if (Session != null) {
                alertListener = Session.GetService<AlertService> ().GetAlert ();
                alertListener.AlertReceived += AlertListener_AlertReceived;
                alertListener.StartListening (new List<AlertType>{ AlertType.Connection });
            }
        }

        /// <summary>
        /// Stopping is not awaited; the handler is detached and the listener disposed right away.
        /// </summary>
        void StopAlerts () {
            if (alertListener != null) {
                alertListener.StopListening (CancellationToken.None).FireAndForgetTask ();
                alertListener.AlertReceived -= AlertListener_AlertReceived;
                alertListener.Dispose ();
                alertListener = null;
            }
        }

        /// <summary>
        /// Finalizer closes the connection if it was not closed before collection.
        /// </summary>
        ~Connection () {
            Close ();
        }

        /// <summary>
        /// Opens the connection on the given control socket.
        /// </summary>
        public void Open (ISocket controlSocket) {
            // Resets any previous session so the connection can be reopened on a new control
            // socket.
            Close ();

            // A new token source per open; all requests and handlers of this session link to it
            // and end when Close cancels it.
            cancellationTokenSource = new CancellationTokenSource ();

            Sockets.Add (controlSocket);
            // Only TCP control sockets deliver control messages and disconnection events; other
            // socket types are kept but not listened to.
            if (controlSocket is ITcpSocket) {
                (controlSocket as ITcpSocket).ControlMessageReceived += Connection_ControlMessageReceived;
                (controlSocket as ITcpSocket).Disconnected += ControlSocketDisconnected;
                (controlSocket as ITcpSocket).DisconnectionDetected += ControlSocketDisconnectionDetected;
            }

            // The control channel is also in Channels, so RemoveChannel can tell it apart and
            // close the whole connection.
            ControlChannel = new Channel (ControlChannelId, controlSocket, this);
            AddChannel (ControlChannel);
            State = ConnectionState.Handshaking;
        }

        /// <summary>
        /// Close the connection.
        /// </summary>
        public void Close () {
            // Synchronous teardown with no message to the peer; safe to call repeatedly since
            // Closing and Closed are skipped.
            if (State != ConnectionState.Closing && State != ConnectionState.Closed) {
                State = ConnectionState.Closing;

                StopPing ();
                // Sockets are closed before alerts stop and before the token is cancelled.
                CloseSockets ();
                StopAlerts ();

                if (cancellationTokenSource != null) {
                    MoreAsync.CancelAndDispose (ref cancellationTokenSource);
                }

                State = ConnectionState.Closed;
            }
        }

        /// <summary>
        /// Close with an empty CloseConnection request body.
        /// </summary>
        public Task CloseAsync (CancellationToken ct, Exception exception = null) {
            return CloseAsync (new JObject (), ct, exception);
        }

        /// <summary>
        /// Close the connection.
        /// </summary>
        public async Task CloseAsync (JObject request, CancellationToken ct, Exception exception = null) {
            // Graceful close: on the client it tells the server first, on the server it may send
            // the error, then it flushes and closes sockets.
            if (State != ConnectionState.Closing && State != ConnectionState.Closed) {
                State = ConnectionState.Closing;

                StopPing ();

                // The client asks the server to close and waits for its reply, but errors never
                // stop the local teardown below.
                if(!World.IsServer()){
                    try {
                        using (CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(ct)) {
                            // Cancels the pending request if the state turns Closed while waiting
                            // for the reply.
                            void handler (object x, ConnectionState y, ConnectionState newState) {
                                if (newState == ConnectionState.Closed) { 
                                    cts.Cancel ();
                                }
                            }

                            StateChanged += handler;

                            try {
                                await SendControlRequest (RequestName.CloseConnection, request, (innerReply, innerCt) => {
                                        return Task.FromResult (true);
                                    }, cts.Token);
                            } catch (Exception e) {
                                // Control and socket failures are expected when the peer is
                                // already gone; other errors are rethrown and then swallowed by
                                // the outer catch.
                                if (!(e is IControlRequestException || e is SocketException)) {
                                    throw;
                                }
                            } finally {
                                StateChanged -= handler;
                            }
                        }
                    } catch {}
                } else if(exception != null){
                    // The server sends the closing reason as a ServerError message without waiting
                    // for it before flushing the socket.
                    SendException(exception, World.CancellationToken).FireAndForgetTask();
                }

                try {
                    // A cancelled caller token skips the flush wait and closes sockets at once.
                    if(!ct.IsCancellationRequested){
                        await CloseSocketsAsync (ct);
                    }else{
                        CloseSockets ();
                    }
                } catch {
                }

                if (cancellationTokenSource != null) {
                    MoreAsync.CancelAndDispose (ref cancellationTokenSource);
                }

                State = ConnectionState.Closed;
            }
        }

        /// <summary>
        /// The control channel's handlers are detached and the reference cleared first, so the loop
        /// below removes it like any other channel instead of recursing into Close.
        /// </summary>
        void CloseSockets () {
            if (ControlChannel != null) {
                if (ControlChannel.Socket != null) {
                    (ControlChannel.Socket as ITcpSocket).ControlMessageReceived -= Connection_ControlMessageReceived;
                    (ControlChannel.Socket as ITcpSocket).Disconnected -= ControlSocketDisconnected;
                    (ControlChannel.Socket as ITcpSocket).DisconnectionDetected -= ControlSocketDisconnectionDetected;
                }
                ControlChannel = null;
            }

            // Removes channels from the front until empty, which also unsubscribes their events.
            while (Channels.Count > 0) {
                RemoveChannel (Channels[0]);
            }
            // Each socket leaves the list before being closed, so re-entrant calls do not close it
            // twice.
            while (Sockets.Count > 0) {
                var socket = Sockets[0];
                Sockets.Remove (socket);
                socket.Close ();
            }
        }

        /// <summary>
        /// Waits for queued control bytes to be sent before closing, so a final message such as a
        /// ServerError can still reach the peer.
        /// </summary>
        async Task CloseSocketsAsync (CancellationToken ct) {
            if (ControlChannel != null && (ControlChannel.Socket as ITcpSocket)?.BytesToSend > 0 && ControlChannel.Socket?.IsConnected == true && cancellationTokenSource != null) {
                var tcs = new TaskCompletionSource<bool> ();
                using (CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource (ct, cancellationTokenSource.Token)) {
                    using (CancellationTokenRegistration ctr = cts.Token.Register (() => { tcs.TrySetCanceled (); })) {
                        // Waits at most DefaultTimeout, 4000 ms, or until either token is
                        // cancelled.
                        cts.CancelAfter (new AsyncTimeout (DefaultTimeout));

                        // Completes the wait when the TCP socket reports its send buffer empty,
                        // unless the wait was already cancelled.
                        EventHandler handler = (object s, EventArgs e) => {
                            if (!tcs.Task.IsCanceled) {
                                tcs.SetResult (true);
                            }
                        };
                        (ControlChannel.Socket as ITcpSocket).SendBufferEmpty += handler;
                        try {
                            await tcs.Task;
                        } catch (SocketException) {
                        } catch (OperationCanceledException) {
                        } finally {
                            (ControlChannel.Socket as ITcpSocket).SendBufferEmpty -= handler;
                        }
                    }
                }
            }
            CloseSockets ();
        }

        public void RegisterControlMessageDelegate (RequestName request, ControlMessageDelegate controlMessageDelegate) {
            RegisterControlMessageDelegate (request.ToString (), controlMessageDelegate);
        }

        /// <summary>
        /// Several delegates may share a request name; they run in registration order. Keys are
        /// case-sensitive.
        /// </summary>
        public void RegisterControlMessageDelegate (string request, ControlMessageDelegate controlMessageDelegate) {
            if (!ControlMessagesDelegates.ContainsKey (request)) {
                ControlMessagesDelegates[request] = new List<ControlMessageDelegate> ();
            }
            ControlMessagesDelegates[request].Add (controlMessageDelegate);
        }

        public void UnRegisterControlMessageDelegate (RequestName request, ControlMessageDelegate controlMessageDelegate) {
            UnRegisterControlMessageDelegate (request.ToString (), controlMessageDelegate);
        }

        public void UnRegisterControlMessageDelegate (string request, ControlMessageDelegate controlMessageDelegate) {
            if (ControlMessagesDelegates.ContainsKey (request)) {
                ControlMessagesDelegates[request].Remove (controlMessageDelegate);
            }
        }

        public void RegisterControlMessagePostProcessorDelegate (RequestName request, ControlMessagePostProcessDelegate controlMessageDelegate) {
            RegisterControlMessagePostProcessorDelegate (request.ToString (), controlMessageDelegate);
        }

        public void RegisterControlMessagePostProcessorDelegate (string request, ControlMessagePostProcessDelegate controlMessageDelegate) {
            if (!ControlMessagePostProcessDelegates.ContainsKey (request)) {
                ControlMessagePostProcessDelegates[request] = new List<ControlMessagePostProcessDelegate> ();
            }
            ControlMessagePostProcessDelegates[request].Add (controlMessageDelegate);
        }

        public void UnRegisterControlMessagePostProcessorDelegate (RequestName request, ControlMessagePostProcessDelegate controlMessageDelegate) {
            UnRegisterControlMessagePostProcessorDelegate (request.ToString (), controlMessageDelegate);
        }

        public void UnRegisterControlMessagePostProcessorDelegate (string request, ControlMessagePostProcessDelegate controlMessageDelegate) {
            if (ControlMessagePostProcessDelegates.ContainsKey (request)) {
                ControlMessagePostProcessDelegates[request].Remove (controlMessageDelegate);
            }
        }

        /// <summary>
        /// Runs the delegates for a request in order and returns true when none are registered;
        /// returns false on the first false result or when cancellation arrives after a delegate.
        /// </summary>
        async Task<bool> ExecuteControlMessageDelegate (string request, Connection connection, JObject obj, JObject reply, CancellationToken ct) {
            if (ControlMessagesDelegates.ContainsKey (request)) {
                using (CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource (ct, cancellationTokenSource.Token)) {
                    foreach (var d in ControlMessagesDelegates[request]) {
                        // A delegate's true only lets the loop continue when no cancellation has
                        // been requested meanwhile.
                        if (await d (connection, obj, reply, cts.Token)) {
                            if (!cts.Token.IsCancellationRequested)
                                continue;
                        }
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        public Task Close(CancellationToken ct) {
            // Sends CloseConnection only; the local connection is not closed here, unlike
            // CloseAsync.
            return Close(new JObject(), ct);
        }
        /// <summary>
        /// Closes the connection.
        /// </summary>
        /// <param name="request">Request.</param>
        /// <param name="ct"></param>
        public async Task Close (JObject request, CancellationToken ct) {
            // No reply handler, so success only means the server answered with result true.
            await SendControlRequest (RequestName.CloseConnection, request, null, ct);
        }

        /// <summary>
        /// Pauses the connection.
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        public Task Pause (CancellationToken ct) {
            return Pause (new JObject (), ct);
        }
        /// <summary>
        /// Pauses the connection.
        /// </summary>
        /// <param name="request">Request.</param>
        /// <param name="ct"></param>
        public async Task Pause (JObject request, CancellationToken ct) {
            // The flag is set before the request, so a failed request still leaves the connection
            // marked paused.
            Paused = true;
            await SendControlRequest (RequestName.PauseServer, request, null, ct);
        }

        /// <summary>
        /// Resumes the connection.
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        public Task Resume (CancellationToken ct) {
            return Resume (new JObject (), ct);
        }
        /// <summary>
        /// Resumes the connection.
        /// </summary>
        /// <param name="request">Request.</param>
        /// <param name="ct"></param>
        public async Task Resume (JObject request, CancellationToken ct) {
            Paused = false;
            await SendControlRequest (RequestName.ResumeServer, request, null, ct);
        }

        /// <summary>
        /// Automatch with a team room id
        /// </summary>
        /// <param name="teamRoomId"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        public Task<Room> Automatch (string teamRoomId, CancellationToken ct) { return Automatch (JObject.FromObject (new { teamRoomId }), ct); }
        /// <summary>
        /// Automatch 
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        public Task<Room> Automatch (CancellationToken ct) { return Automatch (new JObject (), ct); }
        /// <summary>
        /// Automatch with a request
        /// </summary>
        /// <param name="request">Request.</param>
        /// <param name="ct"></param>
        public async Task<Room> Automatch (JObject request, CancellationToken ct) {
            Room newRoom = null;
            try {
                // The room is built from the reply's "room" field; the method returns null only if
                // the request returned without a reply, for example a timeout during loading.
                await SendControlRequest (RequestName.Automatch, request, (reply, innerCt) => {
                        newRoom = new Room (reply["room"]);
                        return Task.FromResult (true);
                    }, ct);
            } catch (Exception e) {
                if (!ProcessAutomatchException (e))
                    throw;
            }
            return newRoom;
        }

        /// <summary>
        /// Returning false makes every automatch error propagate to the caller.
        /// </summary>
        bool ProcessAutomatchException (Exception e) {
            return false;
        }

        /// <summary>
        /// Opens or closes a new unreliable channel
        /// </summary>
        /// <param name="needUnreliableChannel"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        public async Task ToggleUnreliableChannel (bool needUnreliableChannel, CancellationToken ct) {
            // Opens an unreliable channel when one is needed and missing, or closes the newest one
            // when it is not needed and present; otherwise nothing is sent.
            var hasUnreliableChannel = HasChannel (TransportProtocol.Unreliable);
            if (needUnreliableChannel && !hasUnreliableChannel) {
                await OpenChannel (TransportProtocol.Unreliable, ct);
            } else if (!needUnreliableChannel & hasUnreliableChannel) {
                var channel = GetChannel (TransportProtocol.Unreliable, false);
                await CloseChannel (channel, ct);
            }
        }

        /// <summary>
        /// Do a handschake
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        public Task DoHandshaking (CancellationToken ct) {
            return DoHandshaking (new JObject (), ct);
        }
        /// <summary>
        /// Do a handshake with a request
        /// </summary>
        /// <param name="request"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        public async Task DoHandshaking (JObject request, CancellationToken ct) {
            // Adds the session's credential, device id, client id and the world's language code to
            // the request, overwriting any caller values under those keys; Session and World must
            // be set.
            request = request ?? new JObject ();
            request["credential"] = Session.Credential.ToString ();
            request["deviceId"] = Session.DeviceId;
            request["clientId"] = Session.ClientId;
            request["language"] = this.World.GetLocalization().Language.LanguageCode;
            try {
                await SendControlRequest (RequestName.Handshake, request, (reply, innerCt) => {
                        // "ServerClientId" is required in the reply, while "ServerDlcSlot" may be
                        // missing and then stays null.
                        ServerClientId = reply["ServerClientId"].ToString ();
                        ServerDlcSlot = reply["ServerDlcSlot"]?.ToString ();
                        return Task.FromResult (true);
                    }, ct);
            } catch (Exception e) {
                if (!ProcessHandshakeException (e))
                    throw;
            }
            // Opened is only reached when the request succeeded, since every handshake error is
            // rethrown after logging.
            State = ConnectionState.Opened;
        }

        /// <summary>
        /// Logs control and socket failures as errors and cancellation as info, then returns false
        /// so the caller rethrows.
        /// </summary>
        bool ProcessHandshakeException (Exception e) {
            Log.ErrorWhen (e is IControlRequestException || e is SocketException, $"Handshake failed. {ServerType}, {FedId}, {Credential}, in state {State.ToString()}", LogContext);
            Log.InfoWhen (e is OperationCanceledException, $"Handshaking cancelled {ServerType}, {FedId}, {Credential}, in state {State.ToString()}", LogContext);
            return false;
        }

        /// <summary>
        /// Open a new channel
        /// </summary>
        /// <param name="type">Type.</param>
        /// <param name="ct"></param>
        public async Task<IChannel> OpenChannel (TransportProtocol type, CancellationToken ct) {
            // Client side: ensures the shared EnetSocket exists and runs before asking the server
            // for channels.
            if (EnetSocket == null) {
                Owner.CreateEnetSocket ();
            }
            Owner.StartEnetSocket ();

            // The server's ENet port is fetched and connected to only once per connection; later
            // channels reuse enetPeerID.
            if (enetPeerID < 0) {
                var request = new JObject ();

                try {
                    await SendControlRequest (RequestName.StartEnetSocket, request, async (reply, innerCt) => {
                            if (innerCt.IsCancellationRequested)
                                return false;
                            // Connects to the control socket's remote IP at the port from the
                            // reply, using DefaultChannelCount ENet channels.
                            enetPeerID = await EnetSocket.ConnectAsync (RemoteEndPoint.GetIp (), int.Parse (reply["port"].ToString (), CultureInfo.InvariantCulture), DefaultChannelCount, innerCt);
                            if (enetPeerID == -1)
                                return false;
                            return true;
                        }, ct);
                } catch (Exception e) {
                    if (!ProcessStartEnetSocketException (e, type))
                        throw;
                }
            }

            var openChannelRequest = new JObject ();
            // The protocol travels as its integer value in string form, parsed back with int.Parse
            // by the server.
            openChannelRequest["type"] = ((int)type).ToString ();
            uint channelId = 0;
            Guid socketId = Guid.Empty;

            try {
                await SendControlRequest (RequestName.OpenChannel, openChannelRequest, (reply, innerCt) => {
                        channelId = reply["channelId"].ToObject<uint> ();
                        socketId = new Guid (reply["socketId"].ToString ());
                        return Task.FromResult (true);
                    }, ct);
            } catch (Exception e) {
                if (!ProcessOpenChannelException (e, type))
                    throw;
            }

            // The UDP socket is bound to the server-assigned channel id and socket id so the
            // server can match it to the channel it created.
            UdpSocket socket = new UdpSocket (EnetSocket, type, channelId, enetPeerID, socketId);
            socket.SendIdentificationMessage ();
            Sockets.Add (socket);

            IChannel newChannel = new Channel (channelId, socket, this);
            AddChannel (newChannel);
            return newChannel;
        }

        /// <summary>
        /// Returning false rethrows every StartEnetSocket failure from OpenChannel.
        /// </summary>
        bool ProcessStartEnetSocketException (Exception e, TransportProtocol type) {
            return false;
        }

        bool ProcessOpenChannelException (Exception e, TransportProtocol type) {
            return false;
        }

        /// <summary>
        /// Closes a channel
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        public Task CloseChannel (IChannel channel, CancellationToken ct) {
            return CloseChannel (channel, new JObject (), ct);
        }
        /// <summary>
        /// Closes a channel
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="request"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        public async Task CloseChannel (IChannel channel, JObject request, CancellationToken ct) {
            // Tells the server which channel id to drop; the local channel is removed only after
            // the request succeeds, since failures are rethrown.
            request = request ?? new JObject ();
            request["channelId"] = channel.Id;

            try {
                await SendControlRequest (RequestName.CloseChannel, request, null, ct);
            } catch (Exception e) {
                if (!ProcessCloseChannelException (e, channel.Id))
                    throw;
            }

            RemoveChannel (channel);
        }

        bool ProcessCloseChannelException (Exception e, uint channelId) {
            return false;
        }

        /// <summary>
        /// Single ping; errors that escape DoPing, such as cancellation, close the connection and
        /// are returned as the result.
        /// </summary>
        public async Task<ResultWithException> CheckLifesign (CancellationToken ct) {
            try {
                return await DoPing (0, 0, ct);
            } catch (Exception e) {
                CloseOnError (e);
                return e;
            }
        }

        /// <summary>
        /// Control and socket failures are returned as a failed result; cancellation and other
        /// errors are thrown to the caller.
        /// </summary>
        private async Task<ResultWithException> DoPing (int pingRetryCount, int maxRetries, CancellationToken ct) {
            try {
                var request = new JObject ();
                request["retryCount"] = pingRetryCount;
                request["maxRetries"] = maxRetries;
                request["datetime"] = DateTime.UtcNow.ToString ("yyyy-MM-ddThh:mm:ss.fff");
                await SendControlRequest (RequestName.Ping, request, null, ct);
            } catch (Exception e) {
                // Counts and limits are included so the server sees how close the client is to
                // giving up.
                if (e is IControlRequestException || e is SocketException)
                    return e;
                throw;
            }
            return true;
        }

        /// <summary>
        /// Subscribes to the channel's events; RemoveChannel must detach the same handlers.
        /// </summary>
        private void AddChannel (IChannel channel) {
            Channels.Add (channel);
            channel.DataReceived += channel_DataReceived;
            channel.Disconnected += Channel_Disconnected;
        }

        void Channel_Disconnected (object sender, EventArgs e) {
        }

        /// <summary>
        /// Removing the control channel closes the whole connection; other channels are detached
        /// only if still listed, so duplicates are harmless.
        /// </summary>
        private void RemoveChannel (IChannel channel) {
            if (channel == ControlChannel) {
                Close ();
            } else {
                if (Channels.Contains (channel)) {
                    channel.DataReceived -= channel_DataReceived;
                    channel.Disconnected -= Channel_Disconnected;
                    Channels.Remove (channel);
                }
            }
        }

        /// <summary>
        /// Raised by the TCP control socket on disconnect; closes at once without messaging the
        /// peer.
        /// </summary>
        void ControlSocketDisconnected (object sender, EventArgs e) {
            Close ();
        }

        Task disconnectionDetectedPingTask;
        /// <summary>
        /// Probes a suspected disconnect with a ping; only one probe runs at a time, and only a
        /// timeout closes the connection.
        /// </summary>
        void ControlSocketDisconnectionDetected(object sender, EventArgs eventArgs) {
            if(disconnectionDetectedPingTask?.IsCompleted ?? true){
                Func<Task> ping = async ()=>{
                    try{
                        await SendControlRequest(RequestName.Ping, null, null, World.LevelCancellationToken);
                    }catch(ControlRequestTimeoutException){
                        Close();
                    }
                };
                disconnectionDetectedPingTask = ping();
            }
        }

        private void channel_DataReceived (object sender, ItemEventArgs<ArraySegment<byte>> e) {
            // Data arriving while closing is dropped so subscribers never see traffic for a dead
            // connection.
            if (State == ConnectionState.Closed || State == ConnectionState.Closing)
                return;
            try {
                DataReceived?.Invoke (this, new DataReceivedEventArgs (sender as IChannel, e.Item));
            } catch (Exception exception) {
                if (!ProcessDataReceivedException (exception))
                    throw;
            }
        }

        bool ProcessDataReceivedException (Exception exception) {
            return false;
        }

        /// <summary>
        /// Fire-and-forget variant using the connection's own token; ignored once closing has
        /// begun.
        /// </summary>
        public void CloseOnError (Exception e) {
            if (State != ConnectionState.Closed && State != ConnectionState.Closing) {
                _CloseOnError (e, cancellationTokenSource.Token).FireAndForgetTask ();
            }
        }

        public async Task CloseOnError (Exception e, CancellationToken ct) {
            if (State != ConnectionState.Closed && State != ConnectionState.Closing) {
                await _CloseOnError (e, ct);
            }
        }

        private async Task _CloseOnError (Exception e, CancellationToken ct)
        {
            // A broken socket gets an immediate close, since a graceful close would have to send
            // over it; other errors take CloseAsync, which can report them.
            if (e is SocketException || e.InnerException is SocketException) {
                Close ();
            } else {
                await CloseAsync (ct, e);
            }
        }

        /// <summary>
        /// Builds a ServerError message describing the exception, with extra fields for bans,
        /// required upgrades and version conflicts.
        /// </summary>
        private async Task SendException (Exception exception, CancellationToken ct, bool showErrorToClient = false, bool fatalError = false) {
            var obj = new JObject ();
            obj["action"] = RequestName.ServerError.ToString ();
            obj["stackTrace"] = exception.ToString ();
            obj["message"] = exception.Message;
            obj["title"] = exception.GetType().Name;
            obj["showErrorToClient"] = showErrorToClient;
            obj["fatalError"] = fatalError;
            obj["exceptionType"] = exception.GetType ().GetShortAssemblyQualifiedName ();
            // Sent as an array holding the single ban entry.
            if (exception is UserBannedException ban) {

                var BannedForm = new List<BannedFrom>();
                BannedForm.Add(ban.BanInfo);
                obj["BannedFroms"] = JArray.FromObject(BannedForm);
            }
            else if (exception is UpgradeRequiredException) {
                obj["UpgradeRequired"] = true;
            }
            else if(exception is ClientGameVersionIsGreaterThanServerGameVersionException){
                // For a client newer than the server, the stack trace is blanked and title and
                // message become localization keys.
                obj["stackTrace"] = "";
                obj["title"] = "tech.ReqUpgradeTitle";
                obj["message"] = "tech.UgradeDeviceConflict";
            }

            try {
                // Sent as a plain message, so no reply is awaited; control failures are ignored
                // because the peer may already be gone.
                await SendControlMessage (MessageType.Message, obj, ct);
            } catch (Exception e) {
                if (!(e is IControlRequestException))
                    throw;
            }
        }

        /// <summary>
        /// Entry point for every control message from the TCP socket; any exception, including
        /// malformed JSON or a missing field, is swallowed so one bad message cannot break the
        /// socket's loop.
        /// </summary>
        private void Connection_ControlMessageReceived (object sender, ItemEventArgs<ArraySegment<byte>> eventArgs) {
            try {
                CancellationToken ct = cancellationTokenSource.Token;
                ITcpSocket socket = sender as ITcpSocket;
                // Decodes the received byte range as UTF-8 JSON.
                JObject jsonMessage = Json.LoadObject (new string (Encoding.UTF8.GetChars (eventArgs.Item.Array, eventArgs.Item.Offset, eventArgs.Item.Count)));
                // "messageType" is parsed case-insensitively; only requests are handled here,
                // everything else goes to ControlMessageReceived.
                if ((MessageType)Enum.Parse (typeof (MessageType), jsonMessage["messageType"].ToString (), true) == MessageType.Request) {
                    string messageAction = jsonMessage["action"].ToString ();

                    var requestExecutionContext = GetExecutionContext (messageAction);

                    GameSynchronizationContext context = null;
                    // Chooses where the handler runs; a RequestContext.Any request gets no
                    // context, so the using block over null leaves the current one unchanged.
                    if (requestExecutionContext == RequestContext.Application) {
                        context = GameApplication.Instance.Context;
                    }
                    else  if (requestExecutionContext == RequestContext.World) {
                        context = World.Context;
                    }

                    using (context?.Scope()) {
                       // Not awaited, so slow handlers do not block reading further control
                       // messages; their errors are caught inside ProcessRequest.
                       ProcessRequest (messageAction, socket, jsonMessage, ct).FireAndForgetTask ();
                    }
                }
                else {
                    ControlMessageReceived?.Invoke (this, jsonMessage);
                }
            } catch (OperationCanceledException) {
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Routes five request names to built-in handlers and all other known or unknown names to
        /// the registered delegates; every exception ends here.
        /// </summary>
        private async Task ProcessRequest (string requestName, ITcpSocket socket, JObject jsonMessage, CancellationToken ct) {
            try {
                RequestName name = RequestName.CustomRequest;
                // Case-insensitive parse, so "ping" and "Ping" both map to RequestName.Ping.
                if (Enum.TryParse (requestName, true, out name)) {
                    switch (name) {
                        case RequestName.Handshake:
                            await ProcessHandshake (name, socket, jsonMessage, ct);
                            break;
                        case RequestName.StartEnetSocket:
                            await ProcessStartEnetSocket (name, socket, jsonMessage, ct);
                            break;
                        case RequestName.OpenChannel:
                            await ProcessOpenChannel (name, socket, jsonMessage, ct);
                            break;
                        case RequestName.CloseChannel:
                            await ProcessCloseChannel (name, socket, jsonMessage, ct);
                            break;
                        case RequestName.CloseConnection:
                            await ProcessCloseConnection (name, socket, jsonMessage, ct);
                            break;
                        default:
                            // Enum names such as Ping or PauseServer are looked up by the enum's
                            // own spelling.
                            await ProcessCustomRequest (name.ToString (), socket, jsonMessage, ct);
                            break;
                    }
                } else {
                    // Unknown actions use the raw action string as delegate key.
                    await ProcessCustomRequest (jsonMessage["action"].ToString (), socket, jsonMessage, ct);
                }
            } catch (OperationCanceledException) {
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Filled from the handshake reply on the client side.
        /// </summary>
        public string ServerClientId;
        public string ServerDlcSlot;

        /// <summary>
        /// Server side: runs delegates, then starts the ENet host if it does not run yet and
        /// replies with its port.
        /// </summary>
        private async Task<bool> ProcessStartEnetSocket (RequestName requestName, ITcpSocket sender, JObject jsonMessage, CancellationToken ct) {
            bool result = false;
            JObject jsonReply = new JObject ();
            try {
                //…executed directly on "Connection.ControlMessageReceived" callback
                result = await ExecuteControlMessageDelegate (requestName.ToString (), this, jsonMessage, jsonReply, ct);
                ct.ThrowIfCancellationRequested ();
            } catch (OperationCanceledException) {
            } catch (Exception) {
                throw;
            }

            // The reply's result comes from starting the ENet server, not from the delegates'
            // return value.
            if (EnetSocket == null) {
                Owner.CreateEnetSocket ();
                result = EnetSocket.StartServer (MaxEnetConnections, connectionData: 0);
            } else {
                // Port 0 is treated as not started yet, so the server is started on the existing
                // socket.
                if (EnetSocket.Port == 0) {
                    result = EnetSocket.StartServer (MaxEnetConnections, connectionData: 0);
                } else {
                    result = true;
                }
            }

            // The port is only sent on success; the client reads it from the reply to connect.
            if (result) {
                jsonReply["port"] = EnetSocket.Port;
            }

            await SendControlReply (jsonMessage, jsonReply, result, ct);
            return result;
        }

        /// <summary>
        /// Server side: creates a channel on request, replies with its ids, then waits for the
        /// client's UDP socket to connect before registering it.
        /// </summary>
        private async Task<bool> ProcessOpenChannel (RequestName requestName, ITcpSocket sender, JObject jsonMessage, CancellationToken ct) {
            if (EnetSocket == null) {
                throw new ControlRequestFailedException ($"OpenChannel failed: EnetSocket not started. {ServerType}, {FedId}, {Credential}, in state {State.ToString()}", null, jsonMessage, null);
            }
            IChannel channel = null;
            JObject jsonReply = new JObject ();
            try {
                //…executed directly on "Connection.ControlMessageReceived" callback
                if (await ExecuteControlMessageDelegate (requestName.ToString (), this, jsonMessage, jsonReply, ct)) {
                    var type = (TransportProtocol)int.Parse (jsonMessage["type"].ToString (), CultureInfo.InvariantCulture);
                    // Channels are only created when this side's EnetSocket is the server;
                    // otherwise the reply reports failure.
                    if (EnetSocket.IsServer) {
                        channel = DoOpenChannel (type);
                        jsonReply["channelId"] = channel.Id;
                        jsonReply["socketId"] = (channel.Socket as UdpSocket).SocketId.ToString ();
                    }
                }
                if (ct.IsCancellationRequested)
                    return false;
            } catch (OperationCanceledException) {
            } catch (Exception) {
                throw;
            }
            // The reply is sent before waiting for the connection, because the client needs
            // channelId and socketId to connect.
            await SendControlReply (jsonMessage, jsonReply, channel != null, ct);
            if (ct.IsCancellationRequested)
                return false;
            if (channel != null) {
                // Waits, without a timeout, for the socket's Connected event or cancellation of
                // ct.
                if (!channel.Socket.IsConnected) {
                    var tcs = new TaskCompletionSource<bool> ();
                    using (CancellationTokenRegistration ctr = ct.Register (() => { tcs.TrySetCanceled (); })) {
                        var onSocketConnected = new EventHandler ((s, e) => {
                            if (!tcs.Task.IsCanceled) {
                                tcs.SetResult (true);
                            }
                        });
                        channel.Socket.Connected += onSocketConnected;
                        try {
                            await tcs.Task;
                        } finally {
                            channel.Socket.Connected -= onSocketConnected;
                        }
                    }
                    if (ct.IsCancellationRequested)
                        return false;
                    if (!tcs.Task.IsCompleted) {
                        channel = null;
                    }
                }
                // Only a connected socket joins Sockets and Channels, so data never flows through
                // a channel the client has not reached.
                if (channel.Socket.IsConnected) {
                    Sockets.Add (channel.Socket);
                    AddChannel (channel);
                }
            }
            return channel != null;
        }

        /// <summary>
        /// The server picks the channel id and a fresh socket id; the client builds its matching
        /// UdpSocket from both.
        /// </summary>
        private IChannel DoOpenChannel (TransportProtocol type) {
            var channelId = GenerateChannelId ();
            UdpSocket socket = new UdpSocket (EnetSocket, type, channelId, socketId: Guid.NewGuid ());
            return new Channel (channelId, socket, this);
        }

        /// <summary>
        /// Server side: drops the channel with the requested id once the delegates approve.
        /// </summary>
        private async Task<bool> ProcessCloseChannel (RequestName requestName, ITcpSocket sender, JObject jsonMessage, CancellationToken ct) {
            bool result = false;
            JObject jsonReply = new JObject ();
            try {
                //…executed directly on "Connection.ControlMessageReceived" callback
                if (await ExecuteControlMessageDelegate (requestName.ToString (), this, jsonMessage, jsonReply, ct)) {
                    int channelId = jsonMessage["channelId"].ToObject<int> ();
                    // The id is read as int and compared with the channel's id; an id with no
                    // channel is not an error.
                    var channel = Channels.Find (x => x.Id == channelId);
                    if (channel != null) {
                        RemoveChannel (channel);
                    }
                    // Result is true after delegate approval whether or not a channel was found.
                    result = true;
                }
                if (ct.IsCancellationRequested)
                    return false;
            } catch (OperationCanceledException) {
            } catch (Exception) {
                throw;
            }

            await SendControlReply (jsonMessage, jsonReply, result, ct);
            return result;
        }

        /// <summary>
        /// Runs delegates and always replies success; the connection itself is not closed here.
        /// </summary>
        private async Task<bool> ProcessCloseConnection (RequestName requestName, ITcpSocket sender, JObject jsonMessage, CancellationToken ct) {
            JObject jsonReply = new JObject ();
            try {
                //…executed directly on "Connection.ControlMessageReceived" callback
                await ExecuteControlMessageDelegate (requestName.ToString (), this, jsonMessage, jsonReply, ct);
            } catch (OperationCanceledException) {
            } catch (Exception) {
                throw;
            }
            await SendControlReply (jsonMessage, true, ct);
            return true;
        }

        /// <summary>
        /// Profile field names: the ".result" field is read and the base field is deleted.
        /// </summary>
        static string InstallVerified = "install_verified_status";
        static string InstallVerifiedResult = InstallVerified + ".result";
        /// <summary>
        /// Reads the install check result from the user's profile and clears the check field; only
        /// when PerformIapCheck is set does a failed check throw.
        /// </summary>
        private async Task ValidateInstall(CancellationToken ct) {
            using (CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(ct, cancellationTokenSource.Token)) {
                var valid = true;
                try {
                    try {
                        // Only the exact string "1" counts as verified.
                        valid = (await Session.GetService<StorageService>().GetProfileField(InstallVerifiedResult, cts.Token)) == "1";
                    } catch (OnlineRequestFailedException ex) when (
                        ex.Response.StatusCode == HttpStatusCode.Forbidden || 
                        ex.Response.StatusCode == HttpStatusCode.NotFound
                    ) {
                        // Forbidden or not found counts as unverified instead of an error.
                        valid = false;
                    }
                } finally {
                    try {
                        // The field is deleted whether or not reading succeeded; forbidden or not
                        // found is ignored.
                        await Session.GetService<StorageService>().DeleteProfileField(InstallVerified, cts.Token);
                    } catch (OnlineRequestFailedException ex) when (
                        ex.Response.StatusCode == HttpStatusCode.Forbidden ||
                        ex.Response.StatusCode == HttpStatusCode.NotFound
                    ) { }
                }
                
                if (!valid) {
                    var message = "Failed to authenticate the installation. Likely a hack attempt.";
                    if (GameApplication.Instance.Args.PerformIapCheck)
                        throw new InvalidInstallationException(message);
                    
                }
            }
        }
        
        /// <summary>
        /// Server side of the handshake: opens a session for the credential, checks bans and
        /// install, runs delegates, replies with server ids, then sets Opened or throws.
        /// </summary>
        private async Task<bool> ProcessHandshake (RequestName requestName, ITcpSocket sender, JObject request, CancellationToken ct) {
            bool result = false;
            var credential = new Credential (request["credential"].ToString ());
            var deviceId = request.SafeGetString ("deviceId");
            var clientId = request.SafeGetString ("clientId");

            // An existing valid credential is kept; the request's credential is only used when
            // none is set.
            if ((string)Credential == null || !Credential.IsValid) {
                Credential = credential;
            }

            try {
                using (CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource (ct, cancellationTokenSource.Token)) {
                    // Linked to the connection token, so closing the connection aborts session
                    // opening.
                    Session = await Authentication.OpenSessionForUser (Credential, deviceId, clientId, Authentication.InitialScopesServer, cts.Token);

                    var fullyBanned = Session?.IsFullyBanned;

                    if (GameApplication.Instance.Args.PerformIapCheck) {
                        await ValidateInstall(cts.Token);
                    }

                    StartAlerts ();

                    var reply = new JObject ();
                    // Delegates only run for a non-null, not fully banned session, so for others
                    // the reply carries result false.
                    if (Session != null && !Session.IsFullyBanned) {
                        //…executed directly on "Connection.ControlMessageReceived" callback
                        result = await ExecuteControlMessageDelegate (requestName.ToString (), this, request, reply, cts.Token);
                    }
                    // The server's ids are included whatever the result.
                    reply["ServerClientId"] = GameApplication.Instance.ClientId;
                    reply["ServerDlcSlot"] = GameApplication.Instance.DlcSlot;
                    await SendControlReply (request, reply, result, cts.Token);
                }
            } catch (OperationCanceledException) {
            } catch (UserBannedException uex) {
                // A banned user receives the ban details; result stays false and the method throws
                // below.
                SendException (uex, ct).FireAndForgetTask ();
            } catch (ClientGameVersionIsGreaterThanServerGameVersionException geException) {
                SendException (geException, ct, true, true).FireAndForgetTask ();
            } catch (Exception) {
                throw;
            }

            // Any path that leaves result false, including cancellation, ends in
            // ControlRequestFailedException, which ProcessRequest swallows.
            if (result) {
                State = ConnectionState.Opened;
            } else {
                throw new ControlRequestFailedException ($"Handshake failed. {ServerType}, {FedId}, {Credential}, in state {State.ToString()}", null, request, null);
            }

            return result;
        }

        /// <summary>
        /// A connection alert means the same user connected elsewhere, so this connection is closed
        /// with that reason.
        /// </summary>
        void AlertListener_AlertReceived (object sender, Alert e) {
            if ((string)e.Type == (string)AlertType.Connection) {
                CloseOnError (new MultipleConnectionException ($"Multiple connection detected for user {FedId}"));
            }
        }

        /// <summary>
        /// Fallback for requests without a built-in handler: delegates decide the result, and a
        /// request without delegates gets result true.
        /// </summary>
        private async Task<bool> ProcessCustomRequest (string request, ITcpSocket sender, JObject jsonMessage, CancellationToken ct) {
            var reply = new JObject ();
            var replyResult = await ExecuteControlMessageDelegate (request, this, jsonMessage, reply, ct);
            await SendControlReply (jsonMessage, reply, replyResult, ct);
            return true;
        }

        /// <summary>
        /// Low-level send of one JSON message on the control socket; returns the socket's send
        /// count, or 0 when the connection is closed or has no control socket.
        /// </summary>
        public async Task<int> SendControlMessage (MessageType messageType, JObject message, CancellationToken ct) {
            ct.ThrowIfCancellationRequested ();
            // A closed connection has no token source, so nothing is sent.
            if (cancellationTokenSource == null) {
                return 0;
            }

            if (message == null)
                message = new JObject ();
            // Adds messageType, local timestamp and process id to every message, overwriting keys
            // with those names.
            message["messageType"] = messageType.ToString ();
            message["timestamp"] = Timestamp;
            using (Process curProcess = Process.GetCurrentProcess ()) {
                message["pid"] = curProcess.Id;
            }

            using (CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource (ct, cancellationTokenSource.Token)) {

                List<ControlMessagePostProcessDelegate> delList;
                // The message must carry an "action" field; post-processors for that action run in
                // order and may edit it before encoding.
                if (ControlMessagePostProcessDelegates.TryGetValue (message["action"].ToString (), out delList)) {
                    foreach (var del in delList) {
                        await del (this, message, cts.Token);
                        cts.Token.ThrowIfCancellationRequested ();
                    }
                }
            }

            // The returned task is not awaited, so encoding continues as soon as the call returns.
            postProcessor?.PostProcessControlMessage(this, new ControlMessageData(message), ct);

            byte[] data = Encoding.UTF8.GetBytes (Json.ToCompactString (message));

            // Checked after post-processing, as the connection may have closed meanwhile.
            if (ControlChannel == null || ControlChannel.Socket == null)
                return 0;

            try {
                // Socket failures are wrapped so callers only need to catch
                // ControlRequestFailedException.
                return (ControlChannel.Socket as ITcpSocket).SendControlMessage (data);
            } catch (SocketException e) {
                throw new ControlRequestFailedException ($"SendControlMessage {Json.ToCompactString(message)} socket failed {ServerType}, {FedId}, {Credential}, in state {State.ToString()}", null, message, e);
            }
        }

        /// <summary>
        /// Wraps an outgoing message for the post-processor; Action requires an "action" field.
        /// </summary>
        public class ControlMessageData {
            public JObject Data {
                get;
                set;
            }

            public string Action {
                get {
                    return Data["action"].ToString ();
                }
            }

            public ControlMessageData (JObject data) {
                Data = data;
            }

            public static explicit operator JObject (ControlMessageData data) {
                return data.Data;
            }
        }

        /// <summary>
        /// Payload delivered by a channel, with the channel it came on.
        /// </summary>
        public class DataReceivedEventArgs : EventArgs {
            public DataReceivedEventArgs (IChannel channel, ArraySegment<byte> data) {
                Channel = channel;
                Data = data;
            }

            public IChannel Channel {
                get;
                private set;
            }

            public ArraySegment<byte> Data {
                get;
                private set;
            }
        }

        /// <summary>
        /// Called with the reply only when its "result" is true.
        /// </summary>
        public delegate Task<bool> ReplyHandler (JObject reply, CancellationToken ct);


        /// <summary>
        /// Any leaves the request handler in whatever context receives the message.
        /// </summary>
        public enum RequestContext { Application, World, Any }


        public Task SendControlRequest (RequestName requestName, JObject request = null, ReplyHandler replyHandler = null, CancellationToken ct = default (CancellationToken), TimeSpan timeout = default (TimeSpan)) {
            return SendControlRequest(requestName.ToString(), request, replyHandler, ct, timeout);
        }

        /// <summary>
        /// Sends a request, waits for the reply with the same token, and runs replyHandler on
        /// success; throws on failure, timeout or cancellation.
        /// </summary>
        public async Task SendControlRequest (string requestName, JObject request = null, ReplyHandler replyHandler = null, CancellationToken ct = default (CancellationToken), TimeSpan timeout = default (TimeSpan)) {
            ct.ThrowIfCancellationRequested ();
            // A closed connection returns at once without sending or throwing.
            if (cancellationTokenSource == null) {
                return;
            }
            var connectionToken = cancellationTokenSource.Token;
            if (request == null)
                request = new JObject ();
            // Overwrites "action" and "token" in the given request object.
            request["action"] = requestName.ToString ();
            Guid token = Guid.NewGuid ();
            request["token"] = token.ToString ();

            Stopwatch chronometer = Stopwatch.StartNew ();
            var tcs = new TaskCompletionSource<JObject> ();
            // An explicit timeout overrides the configured one; a result of 0 means waiting
            // without a time limit.
            int timeoutMS = GetControlRequestTimeout (requestName);
            if (timeout != default (TimeSpan)) {
                timeoutMS = Convert.ToInt32 (timeout.TotalMilliseconds, CultureInfo.InvariantCulture);
            }

            using (CancellationTokenSource mergedCts = CancellationTokenSource.CreateLinkedTokenSource (ct, connectionToken)) {
                // CancelAfter on the merged source makes a timeout look like cancellation; the
                // catch below tells the cases apart.
                if (timeoutMS > 0) {
                    mergedCts.CancelAfter (new AsyncTimeout (timeoutMS));
                }

                if (!mergedCts.IsCancellationRequested) {
                    CancellationToken tokenLocal = mergedCts.Token;
                    // Cancellation of any linked token ends the wait for the reply.
                    using (CancellationTokenRegistration ctr = tokenLocal.Register (() => { tcs.TrySetCanceled (); })) {
                        var messageReceivedHandler = new EventHandler<JObject> ((sender, _reply) => {
                                if (!tcs.Task.IsCanceled) {
                                    // Only a reply whose "token" matches this request completes
                                    // the wait; other replies are left to their own handlers.
                                    if (_reply.SafeGetString ("token", "") == token.ToString ()) {
                                        tcs.SetResult (_reply);
                                    }
                                }
                            });
                        ControlMessageReceived += messageReceivedHandler;
                        JObject reply;
                        try {
                            await SendControlMessage (MessageType.Request, request, mergedCts.Token);
                            mergedCts.Token.ThrowIfCancellationRequested ();
                            reply = await tcs.Task;
                            mergedCts.Token.ThrowIfCancellationRequested ();
                        } catch (OperationCanceledException) {
                            // Caller cancellation and connection closing rethrow as cancellation;
                            // otherwise it was the timeout.
                            if (ct.IsCancellationRequested)
                                throw;
                            if (connectionToken.IsCancellationRequested)
                                throw;
                            // A timeout during loading returns as if successful, skipping reply
                            // handling; outside loading it throws.
                            if (World.PlayMode != PlayMode.Loading) {
                                throw new ControlRequestTimeoutException ($"ControlRequest {Json.ToCompactString (request)} timeout after {timeoutMS} ms, elapsed {chronometer.ElapsedMilliseconds} ms. {ServerType}, {FedId}, {Credential}, in state {State.ToString()}", null, request, null);
                            }
                            return; 
                        } catch (SocketException e) {
                            throw new ControlRequestFailedException ($"ControlRequest {Json.ToCompactString (request)} socket failed. {ServerType}, {FedId}, {Credential}, in state {State.ToString()}", null, request, e);
                        } finally {
                            ControlMessageReceived -= messageReceivedHandler;
                        }
                        chronometer.Stop ();

                        // Reply processing uses the merged token, so the timeout still bounds the
                        // reply handler.
                        await processReply (request, reply, replyHandler, chronometer.ElapsedMilliseconds, mergedCts.Token);
                    }
                }
            }
        }

        /// <summary>
        /// A reply without "result" true throws ControlRequestFailedException; RTT is recorded for
        /// every reply first.
        /// </summary>
        private async Task<bool> processReply (JObject request, JObject reply, ReplyHandler replyHandler, long milliseconds, CancellationToken ct) {
            bool result = false;
            result = reply["result"].ToObject<bool> ();

            UpdateRTT (request, reply, milliseconds);

            if (result) {
                if (replyHandler != null) {
                    await replyHandler (reply, ct);
                    ct.ThrowIfCancellationRequested ();
                }
            } else {
                throw new ControlRequestFailedException ($"ControlRequest {Json.ToCompactString (request)} failed. {ServerType}, {FedId}, {Credential}, in state {State.ToString()}", null, request, null);
            }

            return result;
        }

        /// <summary>
        /// Client-only: stores the request's round trip in the ring buffer and updates the server
        /// clock offset.
        /// </summary>
        private void UpdateRTT (JObject request, JObject reply, long milliseconds) {
            if (World.IsServer ())
                return;
            var time = milliseconds;
            if (RTTSamples == null) {
                // Created on the first reply with all slots -1, which RTT ignores until real
                // samples fill them.
                RTTSamples = Enumerable.Repeat (-1L, Settings.RTTSampleCount).ToArray ();
            }
            // The sample is stored before RTT is read below, so the new round trip is already part
            // of the average.
            RTTSamples[rttSampleIndex] = time;
            // Offset is server timestamp minus local timestamp plus half the average RTT; for
            // example a server 2000 ms ahead with RTT 80 gives 2040 ms.
            var serverNow = new TimeSpan (reply["timestamp"].ToObject<long> () - Timestamp) + new TimeSpan (0, 0, 0, 0, Convert.ToInt32 (RTT / 2, CultureInfo.InvariantCulture));
            LastServerTimeDelta = serverNow.Ticks;
            rttSampleIndex++;
            // Wraps the index, so with 3 samples the slots fill 0, 1, 2, 0 and the oldest is
            // overwritten.
            rttSampleIndex %= Settings.RTTSampleCount;
        }

        private async Task<int> SendControlReply (JObject request, bool result, CancellationToken ct) {
            var reply = new JObject ();
            return await SendControlReply (request, reply, result, ct);
        }

        /// <summary>
        /// Copies "action" and "token" from the request so the peer can match the reply, then sets
        /// "result".
        /// </summary>
        private async Task<int> SendControlReply (JObject request, JObject reply, bool result, CancellationToken ct) {
            reply["action"] = request["action"];
            reply["token"] = request["token"];
            reply["result"] = result;
            return await SendControlMessage (MessageType.Reply, reply, ct);
        }

        /// <summary>
        /// Ring buffer of round-trip times in ms and the next slot to write; null until the first
        /// reply on the client.
        /// </summary>
        int rttSampleIndex;
        long[] RTTSamples;

        bool slowFrame;

        DateTime lastUpdateTime;

        /// <summary>
        /// Start of the current unreliable-to-reliable fallback window; default means no window is
        /// open.
        /// </summary>
        DateTime ChannelFallbackStartTime;

        /// <summary>
        /// Non-null while the ping loop runs; StartPing and StopPing use it to allow only one loop.
        /// </summary>
        CancellationTokenSource PingCancellationTokenSource;
        IControlMessagePostProcessor postProcessor;
		
		/// <summary>
		/// Optional hook called for every outgoing control message after the per-action delegates.
		/// </summary>
		public interface IControlMessagePostProcessor {
			Task PostProcessControlMessage(Connection connection, ControlMessageData request, CancellationToken ct);
		}
    }

}
