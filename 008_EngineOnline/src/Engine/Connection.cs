/*
 * Keeps one client–server link made of a TCP control socket plus optional UDP-style channels over
 * an ENet socket, and runs a JSON request/reply protocol on the control socket. Open installs the
 * control channel and sets the state to Handshaking. DoHandshaking on the client, or
 * ProcessHandshake on the server, moves it to Opened. Close or CloseAsync tears everything down.
 * Outgoing requests go through SendControlRequest: it tags each one with a unique token, sends it
 * with SendControlMessage, and waits for a ControlMessageReceived reply carrying the same token.
 * Incoming requests are parsed in Connection_ControlMessageReceived and routed through
 * ProcessRequest to built-in handlers or registered delegates, which answer with SendControlReply.
 * A ping loop and a ring of round-trip samples track liveness and server time offset.
 */
using EngineOnline.OnlinePlatform;
using Ixtarex;
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace EngineOnline.Engine
{
	public partial class Connection
	{
		/// <summary>
		/// Connection limit passed to EnetSocket.StartServer when the server side starts its ENet
		/// socket in ProcessStartEnetSocket.
		/// </summary>
		public const uint MaxEnetConnections = 20;
		/// <summary>
		/// The control channel always uses uint.MaxValue as its ID. Data channel IDs come from
		/// GenerateChannelId starting at 0, or from the server's reply, so in practice they stay
		/// far below this value.
		/// </summary>
		public const uint ControlChannelId = uint.MaxValue;

		/// <summary>
		/// Optional hook that SendControlMessage calls for every outgoing control message, after
		/// the per-action post-process delegates.
		/// </summary>
		private IControlMessagePostProcessor postProcessor;
		/// <summary>
		/// Starts as Closing because that is the enum's first member. For this reason the Close
		/// call inside the first Open does nothing.
		/// </summary>
		private ConnectionState state;
		/// <summary>
		/// At most one listener exists at a time. StartAlerts always stops the previous one before
		/// creating a new one.
		/// </summary>
		private AlertListener alertListener;

		// determine if control request are executed on the UnityApplication thread or <see cref="World"/> thread
		// map requests to a specific execution context, <see cref="SetExecutionContext"/> to change.
		private Dictionary<string, RequestContext> contexts = new Dictionary<string, RequestContext>
		{
			{ RequestName.Ping.ToString().ToLowerInvariant(), RequestContext.Application }
		};
		/// <summary>
		/// Request names are stored lower-cased, so the enum overload and the string overload share
		/// entries regardless of case.
		/// </summary>
		public void SetExecutionContext(RequestName requestName, RequestContext context)
		{
			SetExecutionContext(requestName.ToString(), context);
		}
		public void SetExecutionContext(string requestName, RequestContext context)
		{
			contexts[requestName.ToLowerInvariant()] = context;
		}
		public RequestContext GetExecutionContext(RequestName requestName)
		{
			return GetExecutionContext(requestName.ToString());
		}
		/// <summary>
		/// Any request name without an explicit entry runs on the World context. Only Ping is
		/// preset to Application.
		/// </summary>
		public RequestContext GetExecutionContext(string requestName)
		{
			RequestContext result;
			if (!contexts.TryGetValue(requestName.ToLowerInvariant(), out result))
			{
				result = RequestContext.World;
			}
			return result;
		}

		/// <summary>
		/// Post-incremented, so the first generated ID is 0, then 1, and so on. It is used only for
		/// channels the server side creates in DoOpenChannel.
		/// </summary>
		private uint ChannelIdGenerator = 0;
		public uint GenerateChannelId()
		{
			return ChannelIdGenerator++;
		}

		/// <summary>
		/// One ENet channel per value of EnetSocket.PacketType. OpenChannel passes this count to
		/// ConnectAsync.
		/// </summary>
		public static uint DefaultChannelCount { get { return (uint)Enum.GetValues(typeof(EnetSocket.PacketType)).Length; } }

		private EnetSocket EnetSocket { get { return Owner.EnetSocket; } }

		/// <summary>
		/// Null when no authentication component is set. Members that call World methods then
		/// throw.
		/// </summary>
		private World World { get { return Authentication?.World; } }

		/// <summary>
		/// Returns an uncancellable default token once the connection's token source has been
		/// cleared by Close or CloseAsync.
		/// </summary>
		public CancellationToken CancellationToken { get { return cancellationTokenSource?.Token ?? default(CancellationToken); } }

		public ConnectionState State
		{
			// The setter raises StateChanged only when the value actually changes, passing the old
			// and new state.
			get
			{
				return state;
			}
			protected set
			{
				if (state != value)
				{
					ConnectionState oldState = state;
					state = value;
					StateChanged?.Invoke(this, oldState, state);
				}
			}
		}

		public bool IsConnected { get { return State == ConnectionState.Opened; } }

		public bool IsConnecting { get { return State == ConnectionState.Handshaking; } }

		public bool AllowReconnect { get; private set; }

		[Browsable(true)]
		public Credential Credential { get; private set; }

		[Browsable(false)]
		public Session Session { get; set; }

		[Browsable(true)]
		public Credential FedId { get; set; }

		[Browsable(true)]
		public string ServerType { get; set; }

		public bool Paused { get; private set; }

		/// <summary>
		/// Valid only while ControlChannel exists and wraps an ITcpSocket. After CloseSockets sets
		/// ControlChannel to null, reading this throws.
		/// </summary>
		[Browsable(false)]
		public EndPoint LocalEndPoint { get { return (ControlChannel.Socket as ITcpSocket).LocalEndPoint; } }

		[Browsable(false)]
		public EndPoint RemoteEndPoint { get { return (ControlChannel.Socket as ITcpSocket).RemoteEndPoint; } }

		public long Timestamp { get { return CurrentTime.Ticks; } }

		/// <summary>
		/// Averages only positive samples, which skips the -1 placeholders UpdateRTT fills the ring
		/// with. For example, samples [120, 80, -1, -1] give 100. With no sample array, or no
		/// positive sample, the result is 0.
		/// </summary>
		public long RTT
		{
			get
			{
				return RTTSamples != null ? Convert.ToInt64(RTTSamples.Where(x => x > 0).DefaultIfEmpty(0).Average(), System.Globalization.CultureInfo.InvariantCulture) : 0;
			}
		}

		/// <summary>
		/// Latest round trip measured by the newest unreliable channel's UdpSocket. It is 0 when
		/// there is no such channel or its socket is not a UdpSocket.
		/// </summary>
		public int ActionPhaseRTT
		{
			get
			{
				if (!HasChannel(TransportProtocol.Unreliable))
				{
					return 0;
				}
				UdpSocket socket = GetChannel(TransportProtocol.Unreliable, false).Socket as UdpSocket;
				return socket != null ? socket.RoundTripTime : 0;
			}
		}

		public int AvgActionPhaseRTT
		{
			get
			{
				if (!HasChannel(TransportProtocol.Unreliable))
				{
					return 0;
				}
				UdpSocket socket = GetChannel(TransportProtocol.Unreliable, false).Socket as UdpSocket;
				return socket != null ? socket.AvgRoundTripTime : 0;
			}
		}

		/// <summary>
		/// Local time shifted by the offset UpdateRTT last computed from a reply's timestamp,
		/// giving an estimate of the peer's clock.
		/// </summary>
		public DateTime ServerTime { get { return CurrentTime.AddTicks(LastServerTimeDelta); } }

		/// <summary>
		/// SimulateCheatDeltaTimeSeconds shifts every local timestamp, including those sent in
		/// control messages and those used for fallback timing.
		/// </summary>
		public DateTime CurrentTime { get { return DateTime.UtcNow.AddSeconds(SimulateCheatDeltaTimeSeconds); } }

		private int GetControlRequestTimeout(RequestName requestName)
		{
			return GetControlRequestTimeout(requestName.ToString());
		}

		/// <summary>
		/// When World.IsServer_Atlas() is false, a per-request entry in Settings wins, clamped to
		/// at least 0. Otherwise the settings default applies. Both paths need Settings, which only
		/// the second constructor assigns. When World.IsServer_Atlas() is true, the fixed
		/// DefaultTimeout of 4000 ms is used. A result of 0 means SendControlRequest sets no
		/// timeout at all.
		/// </summary>
		private int GetControlRequestTimeout(string requestName)
		{
			if (!World.IsServer_Atlas())
			{
				if (Settings.CustomControlRequestTimeout.Exists(x => x.RequestName == requestName))
				{
					int timeout = Settings.CustomControlRequestTimeout.Find(x => x.RequestName == requestName).Timeout;
					return Math.Max(0, timeout);
				}
				return Settings.DefaultControlRequestTimeout;
			}
			return DefaultTimeout;
		}

		/// <summary>
		/// How long GetChannel may substitute the reliable channel for a missing unreliable one. It
		/// follows the same settings-versus-DefaultTimeout split as request timeouts.
		/// </summary>
		public int ChannelFallbackTimeout { get { return !World.IsServer_Atlas() ? Settings.ChannelFallbackTimeout : DefaultTimeout; } }

		[Browsable(false)]
		private ClientSettings Settings { get; set; }

		public enum ConnectionState
		{
			Closing,
			Closed,
			Handshaking,
			Opened
		}

		/// <summary>
		/// Runs on every reply to a request of the registered name, before the caller's own
		/// ReplyHandler.
		/// </summary>
		public delegate Task<bool> ControlMessageReplyHandler(Connection connection, JObject reply, CancellationToken ct);

		/// <summary>
		/// Handles an incoming request. It reads args, may write fields into reply, and returns
		/// false to stop later delegates and make the reply report failure.
		/// </summary>
		public delegate Task<bool> ControlMessageDelegate(Connection connection, JObject args, JObject reply, CancellationToken ct);

		/// <summary>
		/// Runs on an outgoing message of the registered action just before it is serialized, so it
		/// can modify the JSON in place.
		/// </summary>
		public delegate Task<bool> ControlMessagePostProcessDelegate(Connection connection, JObject args, CancellationToken ct);

		public interface IControlMessagePostProcessor
		{
			Task PostProcessControlMessage(Connection connection, ControlMessageData request, CancellationToken ct);
		}

		public class ControlMessageData
		{
			public Newtonsoft.Json.Linq.JObject Data { get; set; }
			/// <summary>
			/// Throws if the wrapped JSON has no "action" key.
			/// </summary>
			public string Action { get { return Data["action"].ToString(); } }
			public ControlMessageData(Newtonsoft.Json.Linq.JObject data)
			{
				Data = data;
			}
			public static explicit operator Newtonsoft.Json.Linq.JObject(ControlMessageData data)
			{
				return data.Data;
			}
		}

		public delegate Task<bool> ReplyHandler(JObject reply, CancellationToken ct);

		public class DataReceivedEventArgs : EventArgs
		{
			public DataReceivedEventArgs(IChannel channel, ArraySegment<byte> data)
			{
				this.Channel = channel;
				this.Data = data;
			}

			public IChannel Channel { get; private set; }
			public ArraySegment<byte> Data { get; private set; }
		}

		public event EventHandler<DataReceivedEventArgs> DataReceived;
		public event Action<object, ConnectionState, ConnectionState> StateChanged;
		public event EventHandler<JObject> ControlMessageReceived;

		public event EventHandler<Exception> ConnectionFailed;

		public enum MessageType
		{
			Message,
			Request,
			Reply
		}

		public enum RequestContext
		{
			Application,
			World,
			Any
		}

		public enum RequestName
		{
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

		/// <summary>
		/// Profile field that ValidateInstall deletes. The ".result" sub-field holds the value it
		/// reads.
		/// </summary>
		private static string InstallVerified = "install_verified_status";
		private static string InstallVerifiedResult = InstallVerified + ".result";

		/// <summary>
		/// Reads the install check result from the user's profile and deletes the field; a result
		/// other than "1" fails the handshake when PerformIapCheck is set.
		/// </summary>
		private async Task ValidateInstall(CancellationToken ct)
		{
			// Linking with the connection token makes the profile calls stop when the connection
			// closes, as well as when the caller cancels.
			using (CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(ct, cancellationTokenSource.Token))
			{
				var valid = true;
				try
				{
					try
					{
						// Only the exact string "1" counts as valid. Forbidden or NotFound from
						// the storage service also count as invalid. Other failures propagate.
						valid = (await Session.GetService<StorageService>().GetProfileField(InstallVerifiedResult, cts.Token)) == "1";
					}
					catch (OnlineRequestFailedException ex) when (ex.Response.StatusCode == HttpStatusCode.Forbidden || ex.Response.StatusCode == HttpStatusCode.NotFound)
					{
						valid = false;
					}
				}
				finally
				{
					try
					{
						// Runs in finally so the field is removed even if the read failed.
						// Forbidden and NotFound on delete are ignored.
						await Session.GetService<StorageService>().DeleteProfileField(InstallVerified, cts.Token);
					}
					catch (OnlineRequestFailedException ex) when (ex.Response.StatusCode == HttpStatusCode.Forbidden || ex.Response.StatusCode == HttpStatusCode.NotFound)
					{
					}
				}

				if (!valid)
				{
					var message = "Failed to authenticate the installation. Likely a hack attempt.";
					// An invalid result is tolerated unless the application argument
					// PerformIapCheck is on.
					if (GameApplication.Instance.Args.PerformIapCheck)
						throw new InvalidInstallationException(message);
				}
			}
		}

		public int Send(ArraySegment<byte> segment, TransportProtocol transportProtocol)
		{
			// Uses GetChannel with fallback enabled, so unreliable data may go over the reliable
			// channel for a while when no unreliable channel exists.
			return Send(segment, GetChannel(transportProtocol, true));
		}

		public int Send(List<ArraySegment<byte>> segments, TransportProtocol transportProtocol)
		{
			return Send(segments, GetChannel(transportProtocol, true));
		}

		public int Send(ArraySegment<byte> segment, IChannel channel)
		{
			return channel.Send(segment);
		}

		public int Send(List<ArraySegment<byte>> segments, IChannel channel)
		{
			return channel.Send(segments);
		}

		/// <summary>
		/// FindLast picks the most recently added channel of the protocol. If an unreliable channel
		/// is missing and fallback is allowed, the first call records ServerTime. Later calls
		/// return the reliable channel until ChannelFallbackTimeout has elapsed since then. After
		/// that the timer is reset and the call throws. For example, with a 4000 ms timeout, a call
		/// 1500 ms after the first returns the reliable channel, while one at 4200 ms resets the
		/// timer and throws. Any call that finds the requested channel clears the timer.
		/// </summary>
		public IChannel GetChannel(TransportProtocol transportProtocol, bool fallbackOnReliableChannel = true)
		{
			IChannel channel = Channels.FindLast(x => x.TransportProtocol == transportProtocol);
			if (channel == null)
			{
				if (transportProtocol == TransportProtocol.Unreliable && fallbackOnReliableChannel)
				{
					if (ChannelFallbackStartTime == default(DateTime))
					{
						ChannelFallbackStartTime = ServerTime;
					}
					if ((ServerTime - ChannelFallbackStartTime).TotalMilliseconds < ChannelFallbackTimeout)
					{
						// The recursive call asks for Reliable, so it either returns that channel
						// or throws. It never falls back again.
						return GetChannel(TransportProtocol.Reliable, true);
					}
					ChannelFallbackStartTime = default(DateTime);
				}
			}
			else if (ChannelFallbackStartTime != default(DateTime))
			{
				ChannelFallbackStartTime = default(DateTime);
			}
			if (channel == null)
			{
				// Reached when no channel of the protocol exists and no fallback applied. The
				// caller gets the exception built by MoreReflection.SocketNotSupportedExtension.
				throw MoreReflection.SocketNotSupportedExtension();
			}
			return channel;
		}

		public bool HasChannel(TransportProtocol transportProtocol)
		{
			return Channels.FindLast(x => x.TransportProtocol == transportProtocol) != null;
		}

		/// <summary>
		/// Iterates a snapshot because a socket's Update can raise events that close the connection
		/// and empty the Sockets list during the loop.
		/// </summary>
		public void Update()
		{
			foreach (ISocket socket in Sockets.ToArray())
			{
				try
				{
					socket.Update();
				}
				catch (Exception e)
				{
					if (!ProcessUpdateException(socket, e)) throw;
				}
			}
			// A non-null ping source means the ping loop is running, and only then are frame gaps
			// tracked for slow-frame detection.
			if (PingCancellationTokenSource != null)
			{
				CheckSlowFrame();
			}
		}

		/// <summary>
		/// Flags a slow frame when the gap since the previous call exceeds highDeltaTime. For
		/// example, with a 1000 ms threshold, calls at 0 ms and 1500 ms set slowFrame. The first
		/// call after StartPing only records the time.
		/// </summary>
		private void CheckSlowFrame()
		{
			if (lastUpdateTime != default(DateTime))
			{
				TimeSpan deltaTime = DateTime.UtcNow - lastUpdateTime;
				if (deltaTime > highDeltaTime)
				{
					slowFrame = true;
				}
			}
			lastUpdateTime = DateTime.UtcNow;
		}

		/// <summary>
		/// Returns true to swallow the exception. Errors while Closing or Closed are dropped.
		/// Control-request or socket errors on a data socket close just that socket. The same
		/// errors on the control socket, and any other exception, are rethrown from Update.
		/// </summary>
		private bool ProcessUpdateException(ISocket socket, Exception e)
		{
			if (State == ConnectionState.Closed || State == ConnectionState.Closing)
			{
				return true;
			}
			if (e is IControlRequestException || e is SocketException)
			{
				if (socket == ControlChannel.Socket)
				{
					return false;
				}
				socket.Close();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Used when World.IsServer_Atlas() is true for request and fallback timeouts, and by
		/// CloseSocketsAsync as the flush wait limit.
		/// </summary>
		private int DefaultTimeout = 4000;
		private bool SendControlRequestOnApplicationContext = false;
		/// <summary>
		/// Passed to ConfigureAwait when awaiting the reply, so by default the continuation after a
		/// reply does not return to the captured context.
		/// </summary>
		private bool SendControlRequestContinueOnCapturedContext = false;
		private TimeSpan SendControlRequestSlowDuration = TimeSpan.FromSeconds(1);
		/// <summary>
		/// Sockets owns every socket that CloseSockets will close. Channels holds the channel
		/// wrappers whose events are subscribed. The server adds to both only once a socket is
		/// connected.
		/// </summary>
		private List<ISocket> Sockets = new List<ISocket>();
		private List<IChannel> Channels = new List<IChannel>();
		public IChannel ControlChannel { get; private set; } = null;
		private IEnetSocketOwner Owner = null;
		/// <summary>
		/// The ENet peer the client obtained from ConnectAsync. Any negative value makes
		/// OpenChannel request and connect a new ENet link first.
		/// </summary>
		private int enetPeerID = -1;
		private AuthenticationComponent Authentication = null;
		private CancellationTokenSource cancellationTokenSource = null;
		public string ServerClientId = null;
		public string ServerDlcSlot = null;
		public int PingRetryCount { get; set; } = 0;
		public long LastServerTimeDelta { get; set; } = 0;
		public int SimulateCheatDeltaTimeSeconds { get; set; } = 0;
		private int rttSampleIndex = 0;
		/// <summary>
		/// Ring buffer of request round-trip times in ms, created lazily by UpdateRTT with
		/// Settings.RTTSampleCount entries of -1.
		/// </summary>
		private long[] RTTSamples = null;
		private bool slowFrame = false;
		private TimeSpan highDeltaTime = TimeSpan.FromMilliseconds(1000);
		private DateTime lastUpdateTime = default(DateTime);
		/// <summary>
		/// default(DateTime) means no fallback period is in progress.
		/// </summary>
		private DateTime ChannelFallbackStartTime = default(DateTime);
		private CancellationTokenSource PingCancellationTokenSource = null;

		/// <summary>
		/// Opens right away on the given control socket, so the connection is Handshaking when the
		/// constructor returns. Settings stays null with this overload.
		/// </summary>
		public Connection(IEnetSocketOwner owner, ISocket controlSocket, AuthenticationComponent authentication, Credential credential, Credential fedId, string serverType, IControlMessagePostProcessor postProcessor = null)
		{
			Authentication = authentication;
			Credential = credential;
			FedId = fedId;
			Owner = owner;
			ServerType = serverType;
			Open(controlSocket);
			enetPeerID = -1;
			this.postProcessor = postProcessor;
		}

		public Connection(IEnetSocketOwner owner, ISocket controlSocket, AuthenticationComponent authentication, Credential credential, Credential fedId, string serverType, ClientSettings settings, IControlMessagePostProcessor postProcessor = null)
			: this(owner, controlSocket, authentication, credential, fedId, serverType, postProcessor)
		{
			Settings = settings;
		}

		/// <summary>
		/// Returns at once in the editor. Each pass pings only when the world is not paused and the
		/// state is not Handshaking. The delay is at least the ping request timeout. After a
		/// failure, CheckSlowFrame runs and the conditions are checked again. A slow frame is not
		/// counted against the retry limit. Retries are sent back to back without the delay, and
		/// the wait resumes once a ping succeeds.
		/// </summary>
		private async Task PingTask(int delay, int maxRetries, CancellationToken ct)
		{
			if (MainLoop.IsEditor)
			{
				return;
			}
			try
			{
				PingRetryCount = 0;
				delay = Math.Max(delay, GetControlRequestTimeout(RequestName.Ping));
				while (!ct.IsCancellationRequested)
				{
					if (World.PlayMode != PlayMode.PlayingPaused && State != ConnectionState.Handshaking
						&& World.TotalTime.Milliseconds > delay)
					{
						// Cleared before each ping so only a gap seen during this ping can excuse
						// its failure.
						slowFrame = false;
						var result = await DoPing(PingRetryCount, maxRetries, ct);
						if (ct.IsCancellationRequested)
						{
							break;
						}
						if (result)
						{
							PingRetryCount = 0;
							GameApplication.Instance.GetSystem<Watchdog>().NetworkTimer.KeepAlive();
						}
						else
						{
							CheckSlowFrame();
							if (World.PlayMode != PlayMode.PlayingPaused && State != ConnectionState.Handshaking && World.TotalTime.Milliseconds > delay && !slowFrame)
							{
								// With maxRetries 3, failures raise the count to 1, 2 and 3. The
								// fourth consecutive counted failure throws the ping's exception.
								if (PingRetryCount < maxRetries)
								{
									PingRetryCount++;
								}
								else
								{
									// Rethrowing the stored exception ends the loop through the
									// general catch below.
									if (!World.IsServer_Atlas() || !World.GetServer_Atlas().KeepAliveIgnoreTimeout) // do not close Cloud Matches on client ping timeout
									{
										throw result.Exception;
									}
								}
							}
						}
					}
					if (PingRetryCount == 0) await Task.Delay(delay);
				}

			}
			catch (OperationCanceledException)
			{
				// transport socket cancellation: do nothing
			}
			catch (Exception e)
			{
				// On the World.IsServer_Atlas() side a ping failure closes the connection.
				// Elsewhere listeners of ConnectionFailed decide what to do.
				if (World.IsServer_Atlas())
				{
					CloseOnError(e);
				}
				else
				{
					ConnectionFailed?.Invoke(this, e);
				}
			}
		}

		/// <summary>
		/// Does nothing while a ping loop is already running. The slow-frame state is reset so a
		/// gap from before the start is not counted.
		/// </summary>
		public void StartPing(int delay, int maxRetries, int slowFrameThreshold)
		{
			if (PingCancellationTokenSource == null)
			{
				lastUpdateTime = default(DateTime);
				highDeltaTime = TimeSpan.FromMilliseconds(slowFrameThreshold);
				slowFrame = false;
				PingCancellationTokenSource = new CancellationTokenSource();
				// Started inside the application context's scope so the loop is tied to that
				// context rather than whatever context the caller is on.
				using (GameApplication.Instance.Context.Scope())
				{
					var pingTask = PingTask(delay, maxRetries, PingCancellationTokenSource.Token);
					MoreAsync.FireAndForgetTask(pingTask);
				}
			}
		}

		public void StopPing()
		{
			if (PingCancellationTokenSource != null)
			{
				MoreAsync.CancelAndDispose(ref PingCancellationTokenSource);
			}
		}

		/// <summary>
		/// Single ping with no retry counting. It returns a false result without sending when the
		/// connection is closing, closed, lacks a token source, or runs in the editor.
		/// </summary>
		public async Task<ResultWithException> PingOnce(CancellationToken ct)
		{
			if (cancellationTokenSource != null && State != ConnectionState.Closed && State != ConnectionState.Closing && !MainLoop.IsEditor)
			{
				using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationTokenSource.Token, ct))
				{
					return await DoPing(0, 0, cts.Token);
				}
			}
			else
			{
				return false;
			}
		}

		private void StartAlerts()
		{
			StopAlerts();
			if (Session != null)
			{
				// Listens only for Connection alerts, which AlertListener_AlertReceived turns into
				// a MultipleConnectionException close.
				alertListener = Session.GetService<AlertService>().GetAlert();
				alertListener.AlertReceived += AlertListener_AlertReceived;
				alertListener.StartListening(new List<AlertType> { AlertType.Connection });
			}
		}

		private void StopAlerts()
		{
			if (alertListener != null)
			{
				// Stopping is not awaited. The handler is detached and the listener disposed
				// immediately after.
				MoreAsync.FireAndForgetTask(alertListener.StopListening(CancellationToken.None));
				alertListener.AlertReceived -= AlertListener_AlertReceived;
				alertListener.Dispose();
				alertListener = null;
			}
		}

		~Connection()
		{
			Close();
		}

		/// <summary>
		/// Resets any previous sockets and channels first, then gives the connection a fresh
		/// cancellation source that all later requests link to. Only ITcpSocket control sockets get
		/// control-message and disconnect handlers. The control channel is added like a data
		/// channel so it receives DataReceived too.
		/// </summary>
		public void Open(ISocket controlSocket)
		{
			Close();
			cancellationTokenSource = new CancellationTokenSource();
			Sockets.Add(controlSocket);
			if (controlSocket is ITcpSocket)
			{
				(controlSocket as ITcpSocket).ControlMessageReceived += Connection_ControlMessageReceived;
				(controlSocket as ITcpSocket).Disconnected += ControlSocketDisconnected;
				(controlSocket as ITcpSocket).DisconnectionDetected += ControlSocketDisconnectionDetected;
			}
			ControlChannel = new Channel(ControlChannelId, controlSocket, this);
			AddChannel(ControlChannel);
			State = ConnectionState.Handshaking;
		}

		/// <summary>
		/// Setting Closing first makes re-entrant calls, such as RemoveChannel on the control
		/// channel or a disconnect event, return immediately. The token is cancelled last, which
		/// aborts pending requests, ping work and delegates linked to it. No close request is sent
		/// to the peer.
		/// </summary>
		public void Close()
		{
			if (State != ConnectionState.Closing && State != ConnectionState.Closed)
			{
				State = ConnectionState.Closing;
				StopPing();
				CloseSockets();
				StopAlerts();
				if (cancellationTokenSource != null)
				{
					MoreAsync.CancelAndDispose(ref cancellationTokenSource);
				}
				State = ConnectionState.Closed;
			}
		}

		public Task CloseAsync(CancellationToken ct, Exception exception = null)
		{
			return CloseAsync(new JObject(), ct, exception);
		}

		/// <summary>
		/// Graceful variant. On the client side, meaning World.IsServer_Atlas() is false, it sends
		/// CloseConnection and waits for the reply before closing the sockets. On the
		/// World.IsServer_Atlas() side it reports the given exception to the peer without waiting.
		/// It then flushes pending control data unless ct is cancelled. All errors in both steps
		/// are swallowed, so the state always ends as Closed.
		/// </summary>
		public async Task CloseAsync(JObject request, CancellationToken ct, Exception exception = null)
		{
			if (State != ConnectionState.Closing && State != ConnectionState.Closed)
			{
				State = ConnectionState.Closing;
				StopPing();
				if (!World.IsServer_Atlas())	// close client initially
				{
					try
					{
						using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct))
						{
							// Cancels the close request's wait if the connection reaches Closed
							// while the reply is pending.
							Action<object, ConnectionState, ConnectionState> handler = (x, y, newState) =>
							{
								if (newState == ConnectionState.Closed)
								{
									cts.Cancel();
								}
							};

							StateChanged += handler;
							try
							{
								await SendControlRequest(RequestName.CloseConnection, request, (reply, innerCt) => Task.FromResult(true), cts.Token);
							}
							catch (Exception e)
							{
								// Control-request and socket failures are expected when the peer
								// is already gone. Any other exception escapes to the outer empty
								// catch.
								if (!(e is IControlRequestException) && !(e is SocketException)) throw;
							}
							finally
							{
								StateChanged -= handler;
							}
						}
					}
					catch { }
				}
				else
				{
					if (exception != null)
					{
						MoreAsync.FireAndForgetTask(SendException(exception, World.CancellationToken));
					}
				}
				try
				{
					if (!ct.IsCancellationRequested)
					{
						await CloseSocketsAsync(ct);
					}
					else
					{
						CloseSockets();
					}
				}
				catch { }

				if (cancellationTokenSource != null)
				{
					MoreAsync.CancelAndDispose(ref cancellationTokenSource);
				}
				State = ConnectionState.Closed;
			}
		}

		/// <summary>
		/// ControlChannel is cleared before the channel loop, so RemoveChannel treats the control
		/// channel as an ordinary channel instead of calling Close again. Each pass removes
		/// Channels[0] from the list, which ends the loop. Sockets are closed after their channels
		/// are detached.
		/// </summary>
		private void CloseSockets()
		{
			if (ControlChannel != null)
			{
				if (ControlChannel.Socket != null)
				{
					(ControlChannel.Socket as ITcpSocket).ControlMessageReceived -= Connection_ControlMessageReceived;
					(ControlChannel.Socket as ITcpSocket).Disconnected -= ControlSocketDisconnected;
					(ControlChannel.Socket as ITcpSocket).DisconnectionDetected -= ControlSocketDisconnectionDetected;
				}
				ControlChannel = null;
			}

			while (Channels.Count != 0)
			{
				RemoveChannel(Channels[0]);
			}

			while (Sockets.Count != 0)
			{
				ISocket socket = Sockets[0];
				Sockets.Remove(socket);
				socket.Close();
			}
		}

		/// <summary>
		/// Waits for the control socket's SendBufferEmpty event only when bytes are still queued
		/// and the socket is connected. The wait is limited to DefaultTimeout and ends early on
		/// cancellation or a socket error. The sockets are closed in every case.
		/// </summary>
		private async Task CloseSocketsAsync(CancellationToken ct)
		{
			if ((ControlChannel?.Socket as ITcpSocket)?.BytesToSend > 0)
			{
				if (ControlChannel != null && ControlChannel.Socket != null && ControlChannel.Socket.IsConnected && cancellationTokenSource != null)
				{
					TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
					using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, cancellationTokenSource.Token))
					using (var ctr = cts.Token.Register(() => tcs.TrySetCanceled()))
					{
						cts.CancelAfter((TimeSpan)new AsyncTimeout(DefaultTimeout));
						// The handler ignores the event after cancellation, because SetResult on
						// an already cancelled task would throw.
						var handler = new EventHandler((s, e) => { if (!tcs.Task.IsCanceled) tcs.SetResult(true); });
						(ControlChannel.Socket as ITcpSocket).SendBufferEmpty += handler;
						try
						{
							await tcs.Task;
						}
						catch (SocketException)
						{
						}
						catch (OperationCanceledException)
						{
						}
						finally
						{
							(ControlChannel.Socket as ITcpSocket).SendBufferEmpty -= handler;
						}
					}
				}
			}
			CloseSockets();
		}

		/// <summary>
		/// Keys are matched exactly and case-sensitively, unlike the lower-cased execution-context
		/// map. A delegate registered twice runs twice. Unregister removes one occurrence.
		/// </summary>
		private Dictionary<string, List<ControlMessageDelegate>> ControlMessagesDelegates = new Dictionary<string, List<ControlMessageDelegate>>();

		public void RegisterControlMessageDelegate(RequestName request, ControlMessageDelegate controlMessageDelegate)
		{
			RegisterControlMessageDelegate(request.ToString(), controlMessageDelegate);
		}

		public void RegisterControlMessageDelegate(string request, ControlMessageDelegate controlMessageDelegate)
		{
			if (!ControlMessagesDelegates.ContainsKey(request))
			{
				ControlMessagesDelegates[request] = new List<ControlMessageDelegate>();
			}
			ControlMessagesDelegates[request].Add(controlMessageDelegate);
		}

		public void UnRegisterControlMessageDelegate(RequestName request, ControlMessageDelegate controlMessageDelegate)
		{
			UnRegisterControlMessageDelegate(request.ToString(), controlMessageDelegate);
		}

		public void UnRegisterControlMessageDelegate(string request, ControlMessageDelegate controlMessageDelegate)
		{
			if (ControlMessagesDelegates.ContainsKey(request))
			{
				ControlMessagesDelegates[request].Remove(controlMessageDelegate);
			}
		}

		private Dictionary<string, List<ControlMessagePostProcessDelegate>> ControlMessagePostProcessDelegates = new Dictionary<string, List<ControlMessagePostProcessDelegate>>();

		public void RegisterControlMessagePostProcessorDelegate(RequestName request, ControlMessagePostProcessDelegate controlMessageDelegate)
		{
			RegisterControlMessagePostProcessorDelegate(request.ToString(), controlMessageDelegate);
		}

		public void RegisterControlMessagePostProcessorDelegate(string request, ControlMessagePostProcessDelegate controlMessageDelegate)
		{
			if (!ControlMessagePostProcessDelegates.ContainsKey(request))
			{
				ControlMessagePostProcessDelegates[request] = new List<ControlMessagePostProcessDelegate>();
			}
			ControlMessagePostProcessDelegates[request].Add(controlMessageDelegate);
		}

		public void UnRegisterControlMessagePostProcessorDelegate(RequestName request, ControlMessagePostProcessDelegate controlMessageDelegate)
		{
			UnRegisterControlMessagePostProcessorDelegate(request.ToString(), controlMessageDelegate);
		}

		public void UnRegisterControlMessagePostProcessorDelegate(string request, ControlMessagePostProcessDelegate controlMessageDelegate)
		{
			if (ControlMessagePostProcessDelegates.ContainsKey(request))
			{
				ControlMessagePostProcessDelegates[request].Remove(controlMessageDelegate);
			}
		}

		/// <summary>
		/// Awaits the delegates one by one in registration order. It returns false at the first
		/// false result or cancellation, and true when none is registered. The connection's token
		/// source must still exist because it is linked here.
		/// </summary>
		private async Task<bool> ExecuteControlMessageDelegate(string request, Connection connection, JObject obj, JObject reply, CancellationToken ct)
		{
			if (ControlMessagesDelegates.ContainsKey(request))
			{
				using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, cancellationTokenSource.Token))
				foreach (var messageDelegate in ControlMessagesDelegates[request])
				{
					if (!await messageDelegate(connection, obj, reply, cts.Token) || cts.Token.IsCancellationRequested)
					{
						return false;
					}
				}
			}
			return true;
		}

		private Dictionary<string, List<ControlMessageReplyHandler>> ControlMessagesReplyHandlers = new Dictionary<string, List<ControlMessageReplyHandler>>();

		public void RegisterControlMessageReplyHandler(RequestName request, ControlMessageReplyHandler replyHandler)
		{
			RegisterControlMessageReplyHandler(request.ToString(), replyHandler);
		}
		public void RegisterControlMessageReplyHandler(string request, ControlMessageReplyHandler replyHandler)
		{
			if (!ControlMessagesReplyHandlers.ContainsKey(request))
			{
				ControlMessagesReplyHandlers[request] = new List<ControlMessageReplyHandler>();
			}
			ControlMessagesReplyHandlers[request].Add(replyHandler);
		}
		public void UnRegisterControlMessageReplyHandler(RequestName request, ControlMessageReplyHandler replyHandler)
		{
			UnRegisterControlMessageReplyHandler(request.ToString(), replyHandler);
		}
		public void UnRegisterControlMessageReplyHandler(string request, ControlMessageReplyHandler replhyHandler)
		{
			if (ControlMessagesReplyHandlers.ContainsKey(request))
			{
				ControlMessagesReplyHandlers[request].Remove(replhyHandler);
			}
		}

		/// <summary>
		/// Same order and stop rules as ExecuteControlMessageDelegate, applied to reply handlers
		/// for a request name.
		/// </summary>
		private async Task<bool> ExecuteControlMessageReplyHandlers(string request, JObject reply, CancellationToken ct)
		{
			if (ControlMessagesReplyHandlers.ContainsKey(request))
			{
				using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, cancellationTokenSource.Token))
				foreach (var replyHandler in ControlMessagesReplyHandlers[request])
				{
					if (!await replyHandler(this, reply, cts.Token) || cts.Token.IsCancellationRequested)
					{
						return false;
					}
				}
			}
			return true;
		}

		public Task Close(CancellationToken ct)
		{
			return Close(new JObject(), ct);
		}

		/// <summary>
		/// Only asks the peer to close. Local sockets and state are left as they are, unlike
		/// Close() and CloseAsync.
		/// </summary>
		public async Task Close(JObject request, CancellationToken ct)
		{
			await SendControlRequest(RequestName.CloseConnection, request, null, ct);
		}

		public Task Pause(CancellationToken ct)
		{
			return Pause(new JObject(), ct);
		}

		/// <summary>
		/// The flag is set before sending, so it stays true even if the request fails.
		/// </summary>
		public async Task Pause(JObject request, CancellationToken ct)
		{
			Paused = true;
			await SendControlRequest(RequestName.PauseServer, request, null, ct);
		}

		public Task Resume(CancellationToken ct)
		{
			return Resume(new JObject(), ct);
		}

		public async Task Resume(JObject request, CancellationToken ct)
		{
			Paused = false;
			await SendControlRequest(RequestName.ResumeServer, request, null, ct);
		}

		public Task<Room> Automatch(string teamRoomId, CancellationToken ct)
		{
			return Automatch(JObject.FromObject(new { teamRoomId }), ct);
		}

		public Task<Room> Automatch(CancellationToken ct)
		{
			return Automatch(new JObject(), ct);
		}

		/// <summary>
		/// Reads "room" from a successful reply. ProcessAutomatchException returns false, so every
		/// exception is rethrown after the catch.
		/// </summary>
		public async Task<Room> Automatch(JObject request, CancellationToken ct)
		{
			Room room = null;
			try
			{
				await SendControlRequest(RequestName.Automatch, request, (reply, innerCt) =>
				{
					room = new Room(reply["room"]);
					return Task.FromResult(true);
				}, ct);
			}
			catch (Exception e)
			{
				if (!ProcessAutomatchException(e)) throw;
			}
			return room;
		}

		private bool ProcessAutomatchException(Exception e)
		{
			return false;
		}

		/// <summary>
		/// Opens the unreliable channel when it is needed and missing, and closes it when it exists
		/// and is no longer needed. Otherwise it does nothing.
		/// </summary>
		public async Task ToggleUnreliableChannel(bool needUnreliableChannel, CancellationToken ct)
		{
			var hasUnreliableChannel = HasChannel(TransportProtocol.Unreliable);
			if (needUnreliableChannel && !hasUnreliableChannel)
			{
				await OpenChannel(TransportProtocol.Unreliable, ct);
			}
			else if (!needUnreliableChannel && hasUnreliableChannel)
			{
				var channel = GetChannel(TransportProtocol.Unreliable, false);
				await CloseChannel(channel, ct);
			}
		}

		public Task DoHandshaking(CancellationToken ct)
		{
			return DoHandshaking(new JObject(), ct);
		}

		/// <summary>
		/// Requires Session, World and Settings. The credential, device and client IDs and the
		/// language are added to the caller's fields. State becomes Opened only if the request
		/// succeeds, since ProcessHandshakeException logs and returns false, so every failure is
		/// rethrown.
		/// </summary>
		public async Task DoHandshaking(JObject request, CancellationToken ct)
		{
			request = request ?? new JObject();
			request["credential"] = Session.Credential.ToString();
			request["deviceId"] = Session.DeviceId;
			request["clientId"] = Session.ClientId;
			request["language"] = World.GetLocalization().Language.LanguageCode;
			request["allowReconnect"] = Settings.AllowReconnect;

			try
			{
				await SendControlRequest(RequestName.Handshake, request, (reply, innerCt) =>
				{
					// "ServerClientId" must be present in the reply. "ServerDlcSlot" may be
					// missing and then stays null.
					ServerClientId = reply["ServerClientId"].ToString();
					ServerDlcSlot = reply["ServerDlcSlot"]?.ToString();
					return Task.FromResult(true);
				}, ct);
			}
			catch (Exception e)
			{
				if (!ProcessHandshakeException(e)) throw;
			}

			State = ConnectionState.Opened;
		}

		private bool ProcessHandshakeException(Exception e)
		{
			Ixtarex.Log.ErrorWhen(e is IControlRequestException || e is SocketException, "Handshake failed. " + ServerType + ", " + FedId + ", " + Credential + ", in state " + State, this.LogContext);
			Ixtarex.Log.InfoWhen(e is OperationCanceledException, $"Handshaking cancelled {ServerType}, {FedId}, {Credential}, in state {State}", this.LogContext);
			return false;
		}

		/// <summary>
		/// Client side of channel setup. It makes sure the local ENet socket exists and is started.
		/// If no ENet peer is connected yet, it asks the server for its ENet port and connects to
		/// the control socket's remote IP on that port. It then requests a channel of the given
		/// type and wraps the returned channel and socket IDs in a UdpSocket.
		/// </summary>
		public async Task<IChannel> OpenChannel(TransportProtocol type, CancellationToken ct)
		{
			if (EnetSocket == null)
			{
				Owner.CreateEnetSocket();
			}
			Owner.StartEnetSocket();

			if (enetPeerID < 0)
			{
				var json = new JObject();
				try
				{
					await SendControlRequest(RequestName.StartEnetSocket, json, async (reply, innerCt) =>
					{
						if (innerCt.IsCancellationRequested)
						{
							return false;
						}
						// A peer ID of -1 leaves enetPeerID negative, so the next OpenChannel asks
						// for the port and connects again.
						enetPeerID = await EnetSocket.ConnectAsync(RemoteEndPoint.GetIp(), int.Parse(reply["port"].ToString(), System.Globalization.CultureInfo.InvariantCulture), DefaultChannelCount, innerCt);
						if (enetPeerID == -1) return false;
						return true;
					}, ct);
				}
				catch (Exception e)
				{
					if (!ProcessStartEnetSocketException(e, type)) throw;
				}
			}

			IChannel channel = null;

			{
				var json = new JObject();
				// The protocol travels as its integer value in string form. ProcessOpenChannel
				// parses it back with int.Parse.
				json["type"] = type.ToInt().ToString();
				uint channelId = 0U;
				Guid socketId = Guid.Empty;

				try
				{
					await SendControlRequest(RequestName.OpenChannel, json, (reply, innerCt) =>
					{
						channelId = reply["channelId"].ToObject<uint>();
						socketId = new Guid(reply["socketId"].ToString());
						return Task.FromResult(true);
					}, ct);
				}
				catch (Exception e)
				{
					if (!ProcessOpenChannelException(e, type)) throw;
				}

				UdpSocket socket = new UdpSocket(EnetSocket, type, channelId, enetPeerID, socketId);
				// The socket announces itself to the peer over ENet. The server side's
				// ProcessOpenChannel waits for the matching socket to become connected before it
				// registers the channel.
				socket.SendIdentificationMessage();
				Sockets.Add(socket);
				channel = new Channel(channelId, socket, this);
			}

			AddChannel(channel);
			return channel;
		}

		private bool ProcessStartEnetSocketException(Exception e, TransportProtocol type)
		{
			return false;
		}

		private bool ProcessOpenChannelException(Exception e, TransportProtocol type)
		{
			return false;
		}

		public Task CloseChannel(IChannel channel, CancellationToken ct)
		{
			return CloseChannel(channel, new JObject(), ct);
		}

		/// <summary>
		/// The channel is removed locally only when the request succeeds, because
		/// ProcessCloseChannelException returns false and rethrows.
		/// </summary>
		public async Task CloseChannel(IChannel channel, JObject request, CancellationToken ct)
		{
			request = request ?? new JObject();
			request["channelId"] = channel.Id;
			try
			{
				await SendControlRequest(RequestName.CloseChannel, request, null, ct);
			}
			catch (Exception e)
			{
				if (!ProcessCloseChannelException(e, channel.Id)) throw;
			}
			RemoveChannel(channel);
		}

		private bool ProcessCloseChannelException(Exception e, uint channelId)
		{
			return false;
		}

		/// <summary>
		/// Unlike PingOnce, any exception other than the ones DoPing returns closes the connection
		/// before being returned as the result.
		/// </summary>
		public async Task<ResultWithException> CheckLifesign(CancellationToken ct)
		{
			try
			{
				return await DoPing(0, 0, ct);
			}
			catch (Exception e)
			{
				CloseOnError(e);
				return e;
			}
		}

		/// <summary>
		/// Control-request and socket errors become a failed result carrying the exception, and
		/// success becomes true. Other exceptions, including cancellation, propagate.
		/// </summary>
		private async Task<ResultWithException> DoPing(int pingRetryCount, int maxRetries, CancellationToken ct)
		{
			try
			{
				JObject request = new JObject();
				request["retryCount"] = pingRetryCount;
				request["maxRetries"] = maxRetries;
				request["datetime"] = System.DateTime.UtcNow.ToString("yyyy-MM-ddThh:mm:ss.fff");
				await SendControlRequest(RequestName.Ping, request, null, ct);
			}
			catch (Exception e)
			{
				if (e is IControlRequestException || e is SocketException)
				{
					return e;
				}
				throw;
			}
			return true;
		}

		private void AddChannel(IChannel channel)
		{
			Channels.Add(channel);
			channel.DataReceived += channel_DataReceived;
			channel.Disconnected += Channel_Disconnected;
		}

		private void Channel_Disconnected(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Removing the control channel closes the whole connection. Removing a channel not in the
		/// list does nothing.
		/// </summary>
		private void RemoveChannel(IChannel channel)
		{
			if (channel == ControlChannel)
			{
				Close();
			}
			else if (Channels.Contains(channel))
			{
				channel.DataReceived -= channel_DataReceived;
				channel.Disconnected -= Channel_Disconnected;
				Channels.Remove(channel);
			}
		}

		private void ControlSocketDisconnected(object sender, EventArgs e)
		{
			Close();
		}

		Task disconnectionDetectedPingTask;

		/// <summary>
		/// Probes the link with one ping and closes only if that ping times out. A new probe starts
		/// only after the previous one has completed, so repeated detections while one is running
		/// are ignored.
		/// </summary>
		private void ControlSocketDisconnectionDetected(object sender, EventArgs eventArgs)
		{
			// possibility of many request "in parallel", protect queup disconnection detection
			if (disconnectionDetectedPingTask?.IsCompleted ?? true)
			{
				disconnectionDetectedPingTask = new Func<Task>(
					async () =>
					{
						try
						{
							await SendControlRequest(RequestName.Ping, null, null, World.LevelCancellationToken);
						}
						catch (ControlRequestTimeoutException)
						{
							Close();
						}
					}
				)();
			}
		}

		/// <summary>
		/// Data that arrives during or after closing is dropped. Otherwise the raw segment is
		/// forwarded with the channel it came from.
		/// </summary>
		private void channel_DataReceived(object sender, ItemEventArgs<ArraySegment<byte>> e)
		{
			if (State == ConnectionState.Closed || state == ConnectionState.Closing)
			{
				return;
			}

			try
			{
				DataReceived?.Invoke(this, new DataReceivedEventArgs(sender as IChannel, e.Item));
			}
			catch (Exception exception)
			{
				if (!ProcessDataReceivedException(exception)) throw;
			}
		}

		private bool ProcessDataReceivedException(Exception exception)
		{
			return false;
		}

		/// <summary>
		/// Runs the close in the background on the connection's own token. It does nothing if
		/// closing has already begun.
		/// </summary>
		public void CloseOnError(Exception e)
		{
			if (State != ConnectionState.Closed && state != ConnectionState.Closing)
			{
				MoreAsync.FireAndForgetTask(_CloseOnError(e, cancellationTokenSource.Token));
			}
		}

		public async Task CloseOnError(Exception e, CancellationToken ct)
		{
			if (State != ConnectionState.Closed && state != ConnectionState.Closing)
			{
				await _CloseOnError(e, ct);
			}
		}

		/// <summary>
		/// A socket error, direct or as the inner exception, closes right away because nothing can
		/// be sent. Other errors go through CloseAsync, which on the World.IsServer_Atlas() side
		/// reports the exception to the peer.
		/// </summary>
		private async Task _CloseOnError(Exception e, CancellationToken ct)
		{
			if (e is SocketException || e.InnerException is SocketException)
			{
				Close();
			}
			else
			{
				await CloseAsync(ct, e);
			}
		}

		/// <summary>
		/// Walking the InnerException chain onto a stack makes popping yield the innermost
		/// exception first. Each label is the count left after popping. For example, an exception A
		/// wrapping B logs B as "Exception 1" and A as "Exception 0".
		/// </summary>
		private async Task SendException(Exception exception, CancellationToken ct, bool showErrorToClient = false, bool fatalError = false)
		{
			Stack<Exception> exceptions = new Stack<Exception>();
			StringBuilder stacks = new StringBuilder();
			for (Exception e = exception; e != null; e = e.InnerException)
			{
				exceptions.Push(e);
			}

			while (exceptions.Count > 0)
			{
				Exception e = exceptions.Pop();
				stacks.AppendLine("Exception " + exceptions.Count + " : " + e.GetType().FullName);
				Log.Fatal("Exception " + exceptions.Count + " : " + e.GetType().FullName, LogContext);

				stacks.AppendLine(e.StackTrace);
				Log.Fatal(e.StackTrace, LogContext);
			}

			JObject message = new JObject();
			message["action"] = RequestName.ServerError.ToString();
			message["stackTrace"] = exception.ToString();
			message["allStacks"] = stacks.ToString();
			message["message"] = exception.Message;
			message["title"] = exception.GetType().Name;
			message["showErrorToClient"] = showErrorToClient;
			message["fatalError"] = fatalError;
			message["exceptionType"] = exception.GetType().GetShortAssemblyQualifiedName();

			// Known exception types add fields or replace the title and message with localization
			// keys the receiving side can display.
			if (exception is UserBannedException)
			{
				List<BannedFrom> bannedFroms = new List<BannedFrom>();
								
				bannedFroms.Add(((UserBannedException)exception).BanInfo);

				message["BannedFroms"] = JArray.FromObject(bannedFroms);
			}	
			else if (exception is UpgradeRequiredException)
			{
				message["UpgradeRequired"] = true;				
			}
			else if (exception is ClientGameVersionIsGreaterThanServerGameVersionException)
			{
				// The stack trace is blanked for this type only.
				message["stackTrace"] = "";				
				message["title"] = "tech.ReqUpgradeTitle";
				message["message"] = "tech.UgradeDeviceConflict";
			}
			else if (exception is MultipleConnectionException)
			{
				message["title"] = "menu.MULTIPLE_CONNECTION_TITLE";
				message["message"] = "menu.MULTIPLE_CONNECTION_DESC";
			}

			try
			{
				await SendControlMessage(MessageType.Message, message, ct);
			}
			catch (Exception e)
			{
				// Send failures of the control-request kind are dropped. Other exceptions
				// propagate to the caller, which here usually fires and forgets.
				if (!(e is IControlRequestException)) throw;
			}
		}

		/// <summary>
		/// Each payload is one UTF-8 JSON object whose "messageType" is parsed case-insensitively.
		/// Requests are dispatched in the background. Replies and plain messages raise
		/// ControlMessageReceived, where pending SendControlRequest calls match them by token.
		/// Every exception here is swallowed, so a malformed message is simply dropped.
		/// </summary>
		private void Connection_ControlMessageReceived(object sender, ItemEventArgs<ArraySegment<byte>> eventArgs)
		{
			try
			{
				var cancellationToken = cancellationTokenSource.Token;
				var socket = sender as ITcpSocket;
				string chars = new string(Encoding.UTF8.GetChars(eventArgs.Item.Array, eventArgs.Item.Offset, eventArgs.Item.Count));
				JObject jsonMessage = Json.LoadObject(chars);
				MessageType messageType = (MessageType)Enum.Parse(typeof(MessageType), jsonMessage["messageType"].ToString(), true);
				if (messageType == MessageType.Request)
				{
					string action = jsonMessage["action"].ToString();
					var context = GetExecutionContext(action);
					GameSynchronizationContext unityContext = null;
					if (context == RequestContext.Application)
					{
						unityContext = GameApplication.Instance.Context;
					}
					else if (context == RequestContext.World)
					{
						unityContext = World.Context;
					}
					// An Application or World context scopes the dispatch to that context. Any
					// creates no scope and keeps the current one.
					using (unityContext?.Scope())
					{
						MoreAsync.FireAndForgetTask(ProcessRequest(action, socket, jsonMessage, cancellationToken));
					}
				}
				else
				{
					ControlMessageReceived?.Invoke(this, jsonMessage);
				}
			}
			catch (OperationCanceledException)
			{
				// socket is closing: do nothing
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Action names are parsed case-insensitively. Handshake, StartEnetSocket, OpenChannel,
		/// CloseChannel and CloseConnection have built-in handlers. Other enum names, such as Ping
		/// or PauseServer, reach ProcessCustomRequest under the enum's spelling so delegates
		/// registered by enum value match. Names outside the enum use the raw action string. All
		/// failures are swallowed, so a throwing handler sends no reply and the requester times
		/// out.
		/// </summary>
		private async Task ProcessRequest(string requestName, ITcpSocket socket, JObject jsonMessage, CancellationToken ct)
		{
			try
			{
				RequestName request = RequestName.CustomRequest;
				if (Enum.TryParse(requestName, true, out request))
				{
					switch (request)
					{
						case RequestName.Handshake:
							await ProcessHandshake(request, socket, jsonMessage, ct);
							break;
						case RequestName.StartEnetSocket:
							await ProcessStartEnetSocket(request, socket, jsonMessage, ct);
							break;
						case RequestName.OpenChannel:
							await ProcessOpenChannel(request, socket, jsonMessage, ct);
							break;
						case RequestName.CloseChannel:
							await ProcessCloseChannel(request, socket, jsonMessage, ct);
							break;
						case RequestName.CloseConnection:
							await ProcessCloseConnection(request, socket, jsonMessage, ct);
							break;
						default:
							await ProcessCustomRequest(request.ToString(), socket, jsonMessage, ct);
							break;
					}
				}
				else
				{
					await ProcessCustomRequest(jsonMessage["action"].ToString(), socket, jsonMessage, ct);
				}
			}
			catch (OperationCanceledException)
			{
				// transport socket closing: do nothing
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Server side of ENet setup. Registered delegates run first, but the reply result depends
		/// only on whether the ENet server is running. It starts one with up to MaxEnetConnections
		/// peers when none exists or its port is still 0. The port is added to the reply only on
		/// success.
		/// </summary>
		private async Task<bool> ProcessStartEnetSocket(RequestName requestName, ITcpSocket sender, JObject jsonMessage, CancellationToken ct)
		{
			bool result = false;
			var jsonReply = new JObject();
			try
			{
				result = await ExecuteControlMessageDelegate(requestName.ToString(), this, jsonMessage, jsonReply, ct);
				ct.ThrowIfCancellationRequested();
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception)
			{
				throw;
			}
			if (EnetSocket == null)
			{
				Owner.CreateEnetSocket();
				result = EnetSocket.StartServer(MaxEnetConnections, 0, 0);
			}
			else if (EnetSocket.Port == 0)
			{
				result = EnetSocket.StartServer(MaxEnetConnections, 0, 0);
			}
			else
			{
				result = true;
			}
			if (result)
			{
				jsonReply["port"] = EnetSocket.Port;
			}
			await SendControlReply(jsonMessage, jsonReply, result, ct);
			return result;
		}

		/// <summary>
		/// Server side of channel setup. It creates a channel with a generated ID and a new socket
		/// GUID when the delegates agree and the ENet socket is a server, then replies with both
		/// IDs. Only after the reply does it wait for the socket to connect. The socket and channel
		/// are registered only once connected, so a cancelled wait returns false without adding
		/// anything.
		/// </summary>
		private async Task<bool> ProcessOpenChannel(RequestName requestName, ITcpSocket sender, JObject jsonMessage, CancellationToken ct)
		{
			if (EnetSocket == null)
			{
				throw new ControlRequestFailedException("OpenChannel failed: EnetSocket not started. " + ServerType + ", " + FedId + ", " + Credential + ", in state " + State, null, jsonMessage, null);
			}

			IChannel channel = null;

			var jsonReply = new JObject();
			try
			{
				if (await ExecuteControlMessageDelegate(requestName.ToString(), this, jsonMessage, jsonReply, ct))
				{
					var type = (TransportProtocol)int.Parse(jsonMessage["type"].ToString(), System.Globalization.CultureInfo.InvariantCulture);
					if (EnetSocket.IsServer)
					{
						channel = DoOpenChannel(type);
						jsonReply["channelId"] = channel.Id;
						jsonReply["socketId"] = (channel.Socket as UdpSocket).SocketId.ToString();
					}
				}
				if (ct.IsCancellationRequested) return false;
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception)
			{
				throw;
			}
			await SendControlReply(jsonMessage, jsonReply, channel != null, ct);
			if (ct.IsCancellationRequested) return false;
			if (channel != null)
			{
				if (!channel.Socket.IsConnected)
				{
					TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
					var handler = new EventHandler((s, e) => { if (!tcs.Task.IsCanceled) tcs.SetResult(true); });
					using (ct.Register(() => tcs.TrySetCanceled()))
					{
						channel.Socket.Connected += handler;
						try
						{
							await tcs.Task;
						}
						finally
						{
							channel.Socket.Connected -= handler;
						}
					}
					if (ct.IsCancellationRequested) return false;
					if (!tcs.Task.IsCompleted)
					{
						channel = null;
					}
				}
				if (channel.Socket.IsConnected)
				{
					Sockets.Add(channel.Socket);
					AddChannel(channel);
				}
			}
			return channel != null;
		}

		private IChannel DoOpenChannel(TransportProtocol type)
		{
			uint channelId = GenerateChannelId();
			UdpSocket socket = new UdpSocket(EnetSocket, type, channelId, -1, Guid.NewGuid());			
			return new Channel(channelId, socket, this);
		}

		/// <summary>
		/// Replies success even when no channel has the given ID, as long as the delegates agree.
		/// </summary>
		private async Task<bool> ProcessCloseChannel(RequestName requestName, ITcpSocket sender, JObject jsonMessage, CancellationToken ct)
		{
			bool result = false;
			var jsonReply = new JObject();
			try
			{
				if (await ExecuteControlMessageDelegate(requestName.ToString(), this, jsonMessage, jsonReply, ct))
				{
					int channelId = jsonMessage["channelId"].ToObject<int>();
					IChannel channel = Channels.Find(x => x.Id == channelId);
					if (channel != null)
					{
						RemoveChannel(channel);
					}
					result = true;
				}
				if (ct.IsCancellationRequested) return false;
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception)
			{
				throw;
			}
			await SendControlReply(jsonMessage, jsonReply, result, ct);
			return result;
		}

		/// <summary>
		/// Always replies true, whatever the delegates return. Closing the local side is left to
		/// the delegates or to the peer's socket shutdown.
		/// </summary>
		private async Task<bool> ProcessCloseConnection(RequestName requestName, ITcpSocket sender, JObject jsonMessage, CancellationToken ct)
		{
			var jsonReply = new JObject();
			try
			{
				await ExecuteControlMessageDelegate(requestName.ToString(), this, jsonMessage, jsonReply, ct);
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception)
			{
				throw;
			}
			await SendControlReply(jsonMessage, true, ct); // no need to wait reply on server
			return true;
		}

		/// <summary>
		/// Server side of the handshake. It adopts the client's credential only when this
		/// connection has none valid, and opens a session if none is open. It runs the install
		/// check when enabled and starts connection alerts. Delegates run only for a session that
		/// is not fully banned. Ban and version errors are reported to the client as ServerError
		/// messages. Any path that leaves result false, including cancellation, ends by throwing
		/// ControlRequestFailedException. Success sets the state to Opened.
		/// </summary>
		private async Task<bool> ProcessHandshake(RequestName requestName, ITcpSocket sender, JObject request, CancellationToken ct)
		{
			Ixtarex.Engine.GameApplication.sLoadingTracker.PushScope("ProcessHandshake", false);
			bool result = false;
			Credential credential = new Credential(request["credential"].ToString());
			string deviceId = request.SafeGetString("deviceId", null);
			string clientId = request.SafeGetString("clientId", null);
			AllowReconnect = request.SafeGetBool("allowReconnect", false);

			if (Credential == null || !Credential.IsValid)
			{
				Credential = credential;
			}

			try
			{
				using (CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(ct, cancellationTokenSource.Token))
				{
					if (Session == null || !Session.IsOpen)
					{
						this.Session = await Authentication.OpenSessionForUser(Credential, deviceId, clientId, Authentication.InitialScopesServer, cts.Token);
					}

					if (GameApplication.Instance.Args.PerformIapCheck)
					{
						await this.ValidateInstall(cts.Token);
					}
					StartAlerts();

					var jsonReply = new JObject();
					if (Session != null && !Session.IsFullyBanned)
					{
						result = await ExecuteControlMessageDelegate(requestName.ToString(), this, request, jsonReply, cts.Token);
					}
					// The server's IDs are always included so the client's DoHandshaking can read
					// "ServerClientId".
					jsonReply["ServerClientId"] = GameApplication.Instance.ClientId;
					jsonReply["ServerDlcSlot"] = GameApplication.Instance.DlcSlot;
					await this.SendControlReply(request, jsonReply, result, cts.Token);
				}
			}
			catch (OperationCanceledException)
			{
			}
			catch (UserBannedException e)
			{
				Ixtarex.Util.MoreAsync.FireAndForgetTask(SendException(e, ct));
			}
			catch (ClientGameVersionIsGreaterThanServerGameVersionException e)
			{
				// Sent with showErrorToClient and fatalError set, unlike the ban case.
				Ixtarex.Util.MoreAsync.FireAndForgetTask(SendException(e, ct, true, true));
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				// Balances the loading-tracker scope pushed at the start, on every exit path.
				Ixtarex.Engine.GameApplication.sLoadingTracker.PopScope("ProcessHandshake");
			}
			if (result)
			{
				State = ConnectionState.Opened;
			}
			else
			{
				throw new ControlRequestFailedException("Handshake failed. " + ServerType + ", " + FedId + ", " + Credential + ", in state " + State, null, request, null);
			}
			return result;
		}

		private void AlertListener_AlertReceived(object sender, Alert e)
		{
			if (e.Type == AlertType.Connection)
			{
				CloseOnError(new MultipleConnectionException(string.Format("Multiple connection detected for user {0}", FedId), null));
			}
		}

		/// <summary>
		/// Replies with the combined delegate result, which is true when no delegate is registered
		/// for the name.
		/// </summary>
		private async Task<bool> ProcessCustomRequest(string request, ITcpSocket sender, JObject jsonMessage, CancellationToken ct)
		{
			var reply = new JObject();
			bool result = await ExecuteControlMessageDelegate(request, this, jsonMessage, reply, ct);
			await SendControlReply(jsonMessage, reply, result, ct);
			return true;
		}

		/// <summary>
		/// Returns 0 without sending once the connection's token source is gone or the control
		/// channel is missing. The message is stamped with its type, the current tick timestamp and
		/// the process ID. It must carry an "action" key, which selects the post-process delegates.
		/// The IControlMessagePostProcessor hook's task is started but not awaited. The bytes are
		/// compact UTF-8 JSON, and socket errors are rethrown as ControlRequestFailedException.
		/// </summary>
		public async Task<int> SendControlMessage(MessageType messageType, JObject message, CancellationToken ct)
		{
			ct.ThrowIfCancellationRequested();
			if (cancellationTokenSource == null) return 0;
			if (message == null)
			{
				message = new JObject();
			}
			message["messageType"] = messageType.ToString();
			message["timestamp"] = Timestamp;
			using (System.Diagnostics.Process p = System.Diagnostics.Process.GetCurrentProcess())
			{
				message["pid"] = p.Id;
			}
			using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, cancellationTokenSource.Token))
			{
				List<ControlMessagePostProcessDelegate> postProcessors;
				if (ControlMessagePostProcessDelegates.TryGetValue(message["action"].ToString(), out postProcessors))
				{
					foreach (var postProcessor in postProcessors)
					{
						await postProcessor(this, message, cts.Token);
						cts.Token.ThrowIfCancellationRequested();
					}
				}
				this.postProcessor?.PostProcessControlMessage(this, new ControlMessageData(message), ct);
				byte[] data = System.Text.Encoding.UTF8.GetBytes(Json.ToCompactString(message));
				if (ControlChannel == null || ControlChannel.Socket == null) return 0;
				try
				{
					return (ControlChannel.Socket as ITcpSocket).SendControlMessage(data);
				}
				catch (SocketException e)
				{
					throw new ControlRequestFailedException("SendControlMessage " + Json.ToCompactString(message) + " socket failed " + ServerType + ", " + FedId + ", " + Credential + ", in state " + State, null, message, e);
				}
			}
		}

		public Task SendControlRequest(RequestName requestName, JObject request = null, ReplyHandler replyHandler = null, CancellationToken ct = default(CancellationToken), TimeSpan timeout = default(TimeSpan))
		{
			return SendControlRequest(requestName.ToString(), request, replyHandler, ct, timeout);
		}

		/// <summary>
		/// The request gets "action" and a fresh GUID "token", and the reply handler matches on
		/// that token. The timeout comes from GetControlRequestTimeout unless a non-zero timeout is
		/// passed. For example, a 4000 ms setting with no reply raises
		/// ControlRequestTimeoutException after 4 s. Caller or connection cancellation rethrows
		/// OperationCanceledException. A timeout while the world is paused returns quietly without
		/// running the reply handler.
		/// </summary>
		public async Task SendControlRequest(string requestName, JObject request = null, ReplyHandler replyHandler = null, CancellationToken ct = default(CancellationToken), TimeSpan timeout = default(TimeSpan))
		{
			ct.ThrowIfCancellationRequested();
			// Fails immediately once the connection has been closed, because its token source is
			// cleared then.
			if (cancellationTokenSource == null) throw new ControlRequestFailedException("ControlRequest " + Json.ToCompactString(request) + " socket failed. " + ServerType + ", " + FedId + ", " + Credential + ", in state " + State, null, request, null);
			var connectionToken = cancellationTokenSource.Token;
			if (request == null)
			{
				request = new JObject();
			}
			request["action"] = requestName.ToString();
			var token = Guid.NewGuid();
			request["token"] = token.ToString();
			var chronometer = System.Diagnostics.Stopwatch.StartNew();
			TaskCompletionSource<JObject> tcs = new TaskCompletionSource<JObject>();
			int timeoutMS = GetControlRequestTimeout(requestName);
			if (timeout != default(TimeSpan))
			{
				timeoutMS = Convert.ToInt32(timeout.TotalMilliseconds, System.Globalization.CultureInfo.InvariantCulture);
			}
			using (var mergedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, connectionToken))
			{
				// A timeout of 0 or less adds no deadline, so only cancellation ends the wait.
				if (timeoutMS > 0) mergedCts.CancelAfter((TimeSpan)new AsyncTimeout(timeoutMS));
				// If the merged token is already cancelled, nothing is sent and the method returns
				// normally.
				if (!mergedCts.IsCancellationRequested)
				using (var ctr = mergedCts.Token.Register(() => tcs.TrySetCanceled()))
				{
					// Replies for other requests arrive on the same event and are ignored because
					// their token differs.
					EventHandler<JObject> handler = (sender, _reply) =>
						{
							if (!tcs.Task.IsCanceled)
							{
								if (_reply.SafeGetString("token", "") == token.ToString())
								{
									tcs.SetResult(_reply);
								}
							}
						};
						ControlMessageReceived += handler;
						JObject reply;
						try
						{
							if (SendControlRequestOnApplicationContext)
							{
								using (GameApplication.Instance.Context.Scope())
								{
									reply = await _SendControlRequest(request, tcs.Task, chronometer, mergedCts.Token);
								}
							}
							else
							{
								reply = await _SendControlRequest(request, tcs.Task, chronometer, mergedCts.Token);
							}
						}
						catch (OperationCanceledException)
						{
							if (ct.IsCancellationRequested) throw;
							if (connectionToken.IsCancellationRequested) throw;
							if (World.PlayMode != PlayMode.PlayingPaused)
							{
								throw new ControlRequestTimeoutException("ControlRequest " + Json.ToCompactString(request) + " timeout after " + timeoutMS + " ms," +
									" elapsed " + chronometer.ElapsedMilliseconds + " ms. " + ServerType + ", " + FedId + ", " + Credential + ", in state " + State, null, request, null);
							}
							return;
						}
						catch (SocketException e)
						{
							throw new ControlRequestFailedException("ControlRequest " + Json.ToCompactString(request) + " socket failed. " + ServerType + ", " + FedId + ", " + Credential + ", in state " + State, null, request, e);
						}
						finally
						{
							// Detaching in finally keeps timed-out requests from leaving handlers
							// on the event.
							ControlMessageReceived -= handler;
						}
						chronometer.Stop();
						await processReply(request, reply, replyHandler, chronometer.ElapsedMilliseconds, mergedCts.Token);
				}
			}
		}

		/// <summary>
		/// The reply task is created before sending, so a reply that arrives before this await is
		/// still caught.
		/// </summary>
		private async Task<JObject> _SendControlRequest(JObject request, Task<JObject> receivingTask, System.Diagnostics.Stopwatch chronometer, CancellationToken ct)
		{
			await SendControlMessage(MessageType.Request, request, ct);
			ct.ThrowIfCancellationRequested();
			JObject reply = await receivingTask.ConfigureAwait(SendControlRequestContinueOnCapturedContext);
			ct.ThrowIfCancellationRequested();
			return reply;
		}

		/// <summary>
		/// Reply handlers registered for the action run on every reply, failed ones included. The
		/// reply must carry a boolean "result". The RTT sample is recorded before the result is
		/// checked. The caller's handler runs only on success. A false result throws
		/// ControlRequestFailedException with the reply attached.
		/// </summary>
		private async Task<bool> processReply(JObject request, JObject reply, ReplyHandler replyHandler, long milliseconds, CancellationToken ct)
		{
			
			await ExecuteControlMessageReplyHandlers(request["action"].ToObject<string>(), reply, ct);
			ct.ThrowIfCancellationRequested();

			bool result = false;
			result = reply["result"].ToObject<bool>();

			UpdateRTT(request, reply, milliseconds);

			if (result)
			{
				if (replyHandler != null)
				{
					await replyHandler(reply, ct);
					ct.ThrowIfCancellationRequested();
				}
			}
			else
			{
				throw new ControlRequestFailedException("ControlRequest " + Json.ToCompactString(request) + " failed. " + ServerType + ", " + FedId + ", " + Credential + ", in state " + State, reply, request, null);
			}
			return result;
		}

		/// <summary>
		/// Skipped when World.IsServer_Atlas() is true. The sample goes into the ring at
		/// rttSampleIndex, which wraps with modulo. For example, with 4 samples, index 3 wraps to
		/// 0. The server offset is the reply's tick timestamp minus the local timestamp, plus half
		/// the averaged RTT. The average already includes the new sample.
		/// </summary>
		private void UpdateRTT(JObject request, JObject reply, long milliseconds)
		{
			if (World.IsServer_Atlas()) return;
			long rtt = milliseconds;
			if (RTTSamples == null)
			{
				RTTSamples = Enumerable.Repeat((long)-1, Settings.RTTSampleCount).ToArray();
			}
			RTTSamples[rttSampleIndex] = rtt;
			TimeSpan serverTimeDelta = new TimeSpan(reply["timestamp"].ToObject<long>() - Timestamp) + new TimeSpan(0, 0, 0, 0, Convert.ToInt32(RTT / 2, System.Globalization.CultureInfo.InvariantCulture));
			LastServerTimeDelta = serverTimeDelta.Ticks;
			rttSampleIndex++;
			rttSampleIndex %= Settings.RTTSampleCount;
		}

		private async Task<int> SendControlReply(JObject request, bool result, CancellationToken ct)
		{
			JObject reply = new JObject();
			return await SendControlReply(request, reply, result, ct);
		}

		/// <summary>
		/// Copying action and token from the request lets the requester's token handler match this
		/// reply.
		/// </summary>
		private async Task<int> SendControlReply(JObject request, JObject reply, bool result, CancellationToken ct)
		{
			reply["action"] = request["action"];
			reply["token"] = request["token"];
			reply["result"] = result;
			return await SendControlMessage(MessageType.Reply, reply, ct);
		}


		public Ixtarex.LogContext LocalLogContext
		{
			get
			{
				return new Ixtarex.LogContext("Connection", new { FedId, Credential, ServerType, State = State.ToString() });
			}
		}

		/// <summary>
		/// Adds the session's context, when there is one, to this connection's identity fields.
		/// </summary>
		public Ixtarex.LogContext LogContext
		{
			get
			{
				return LocalLogContext.Add(Session?.LogContext);
			}
		}

		private Ixtarex.LogContext RequestLogContext(JObject request, JObject reply = null)
		{
			return LogContext.Add(new Ixtarex.LogContext("Request", request)).Add(new Ixtarex.LogContext("Reply", reply));
		}
	}
}
