/*
 * Wraps a native ENet-style host in a managed object that can act as a server or as a client,
 * keeping its role and connection progress in State. Native callbacks carry an integer instance id
 * instead of an object reference; static entry points resolve that id through a shared map and
 * forward to the matching instance, which updates State and raises Connected, Disconnected or
 * PacketReceived. Every native call goes through INativeReference.Self, so any call after the
 * handle is released throws ObjectDisposedException. Dispose runs disconnect, shutdown and id
 * removal before destroying the native object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Templates;
using Ixtarex.Util;
using MonoTouch;

namespace Ixtarex.Engine
{
	public class EnetSocket : IDisposable, INativeReference
	{
		/// <summary>
		/// Role and progress of this socket: set by StartServer, StartClient and Connect when the
		/// native call succeeds, advanced by the connect callback, and returned to NotStarted when
		/// a client loses its peer.
		/// </summary>
		public enum StateType
		{
			NotStarted,
			Server,
			ClientInitialized,
			ClientConnecting,
			ClientConnected,
		}

		public enum PacketType
		{
			Reliable,
			Unreliable,
			UnreliableUnsequenced,
		}

		/// <summary>
		/// Well-known peer ids: -1 addresses every peer and 0 is the id a client sees for its
		/// server.
		/// </summary>
		public enum PeerId
		{
			All = -1,
			Server = 0,
		}

		public delegate void OnConnectionFunction(int instance, int peerId);

		public delegate void OnPacketReceivedFunction(int instance, int peerId, uint channelId, IntPtr data, int dataLength, int roundTripTime);

		public delegate void DataReceivedFunction(object sender, int peerId, uint channelId, ArraySegment<byte> data, int roundTripTime);

		/// <summary>
		/// Key of this object in instancesIdMap, passed to native code so callbacks can find their
		/// way back here.
		/// </summary>
		private int instanceId;

		[TemplateIgnore(true)]
		private IntPtr self;

		private bool disposed;

		/// <summary>
		/// When false, CloseHandle leaves the native object alone and finalization is suppressed;
		/// see InitSelf.
		/// </summary>
		private bool autoDestroy = true;

		public StateType State
		{
			get;
			private set;
		}

		public int Port
		{
			get
			{
				return EnetSocket_GetPort(((INativeReference)this).Self);
			}
		}

		public int ConnectedPeers
		{
			get
			{
				return EnetSocket_GetConnectedPeers(((INativeReference)this).Self);
			}
		}

		/// <summary>
		/// True for any non-server state other than NotStarted, since the state compared with 0 is
		/// the enum's first member.
		/// </summary>
		public bool IsClientStarted => !IsServer && State != 0;

		public bool IsClient => State == StateType.ClientInitialized || State == StateType.ClientConnecting || State == StateType.ClientConnected;

		public bool IsServer => State == StateType.Server;

		/// <summary>
		/// A server counts as connected only while it has at least one peer; every other case,
		/// including a server with zero peers, reduces to whether a client has reached
		/// ClientConnected.
		/// </summary>
		public bool IsConnected
		{
			get
			{
				if (!IsServer || ConnectedPeers == 0)
				{
					return State == StateType.ClientConnected;
				}
				return true;
			}
		}

		public event EventHandler<int> Connected;

		public event EventHandler<int> Disconnected;

		public event Action SocketDisposing;

		public event DataReceivedFunction PacketReceived;

		/// <summary>
		/// The id must be assigned before the native object is built, because the native side
		/// receives it and can call back with it. The disposing handler is hooked here so teardown
		/// runs while the native handle still exists.
		/// </summary>
		public EnetSocket()
		{
			instanceId = AssignInstanceId(this);
			ConstructNative(instanceId, OnConnectedDelegate, OnDisconnectedDelegate, OnPacketReceivedDelegate);
			Disposing += new Action(EnetSocket_Disposing);
		}

		/// <summary>
		/// Runs from Dispose2 before CloseHandle. Listeners hear SocketDisposing first, then all
		/// peers are disconnected and the host shut down, and only then is the id removed so
		/// callbacks raised during teardown can still resolve this instance.
		/// </summary>
		private void EnetSocket_Disposing()
		{
			this.SocketDisposing?.Invoke();
			Close();
			Shutdown();
			UnassignInstanceId(instanceId);
		}

		/// <summary>
		/// Asks every peer to disconnect. If the socket still reports itself connected, it waits
		/// for a single Disconnected event; on that path shutdown is left to OnDisconnected, which
		/// shuts down once the peer count reaches zero. Cancelling marks the task canceled, so the
		/// await throws instead of returning false. If the socket is not connected, it shuts down
		/// at once and returns true.
		/// </summary>
		public async Task<bool> CloseAsync(CancellationToken ct)
		{
			Disconnect();
			if (IsConnected)
			{
				TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
				using (ct.Register(delegate
				{
					tcs.TrySetCanceled();
				}))
				{
					EventHandler<int> listener = delegate
					{
						tcs.TrySetResult(result: true);
					};
					Disconnected += listener;
					try
					{
						await tcs.Task;
					}
					finally
					{
						Disconnected -= listener;
					}
					return tcs.Task.Result;
				}
			}
			Shutdown();
			return true;
		}

		public void Close()
		{
			Disconnect();
		}

		public bool StartServer(uint connections, int listenPort, uint channelLimit)
		{
			bool started = StartServer_private(connections, listenPort, channelLimit);
			if (started)
			{
				State = StateType.Server;
			}
			return started;
		}

		public bool StartClient(uint serverCount, uint channelCount)
		{
			bool started = StartClient_private(serverCount, channelCount);
			if (started)
			{
				State = StateType.ClientInitialized;
			}
			return started;
		}

		/// <summary>
		/// Returns the new peer id once the Connected callback reports that same id, or -1 when
		/// Connect fails or the token fires. Cancellation completes the wait with false rather than
		/// throwing, and IsCancellationRequested then picks -1. The handler ignores Connected
		/// events for other peers, so concurrent connects do not complete each other.
		/// </summary>
		public async Task<int> ConnectAsync(string ip, int port, uint channelCount, CancellationToken ct)
		{
			TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
			using (ct.Register(delegate
			{
				tcs.TrySetResult(result: false);
			}))
			{
				int peerId = Connect(ip, port, channelCount);
				if (peerId < 0)
				{
					return -1;
				}
				EventHandler<int> handler = delegate(object sender, int connectedPeerId)
				{
					if (connectedPeerId == peerId)
					{
						tcs.TrySetResult(result: true);
					}
				};
				Connected += handler;
				try
				{
					await tcs.Task;
					if (ct.IsCancellationRequested)
					{
						return -1;
					}
					return peerId;
				}
				finally
				{
					Connected -= handler;
				}
			}
		}

		/// <summary>
		/// A negative id signals failure and leaves State as it was. Any id of 0 or more moves
		/// State to ClientConnecting, which OnConnected later advances.
		/// </summary>
		public int Connect(string ip, int port, uint channelCount)
		{
			int peerId = Connect_private(ip, port, channelCount);
			if (peerId >= 0)
			{
				State = StateType.ClientConnecting;
			}
			return peerId;
		}

		/// <summary>
		/// Static entry point handed to native code; it forwards to the instance registered under
		/// the given id.
		/// </summary>
		[MonoPInvokeCallback(typeof(OnConnectionFunction))]
		private static void OnConnected(int instance, int peerId)
		{
			instancesIdMap[instance].OnConnected(peerId);
		}

		private void OnConnected(int peerId)
		{
			// Each new peer gets its limit, minimum and maximum timeouts set from AsyncTimeout(-1)
			// before listeners are told about it.
			SetTimeoutMinimum(peerId, (int)new AsyncTimeout(-1));
			SetTimeoutMaximum(peerId, (int)new AsyncTimeout(-1));
			SetTimeoutLimit(peerId, (int)new AsyncTimeout(-1));
			// Only a connecting client changes state here, so on a server State stays Server for
			// each new peer.
			if (State == StateType.ClientConnecting)
			{
				State = StateType.ClientConnected;
			}
			this.Connected?.Invoke(this, peerId);
		}

		[MonoPInvokeCallback(typeof(OnConnectionFunction))]
		private static void OnDisconnected(int instance, int peerId)
		{
			instancesIdMap[instance].OnDisconnected(peerId);
		}

		private void OnDisconnected(int peerId)
		{
			// Either client state drops back to NotStarted, while a server keeps its state. When
			// no peers remain, the host is shut down before listeners hear of the disconnect.
			if (State == StateType.ClientConnecting)
			{
				State = StateType.NotStarted;
			}
			else if (State == StateType.ClientConnected)
			{
				State = StateType.NotStarted;
			}
			if (ConnectedPeers == 0)
			{
				Shutdown();
			}
			this.Disconnected?.Invoke(this, peerId);
		}

		/// <summary>
		/// Copies the native bytes into a managed buffer before dispatch, so handlers never read
		/// through the native pointer.
		/// </summary>
		[MonoPInvokeCallback(typeof(OnPacketReceivedFunction))]
		private static void OnPacketReceived(int instance, int peerId, uint channelId, IntPtr data, int dataLength, int roundTripTime)
		{
			// The buffer is reused for the same peer and channel, so a handler that keeps the data
			// past its own call must copy it, because the next packet on that pair overwrites it.
			ArraySegment<byte> packetBuffer = GetPacketBuffer(peerId, channelId, dataLength);
			Marshal.Copy(data, packetBuffer.Array, 0, dataLength);
			instancesIdMap[instance].OnPacketReceived(peerId, channelId, packetBuffer, roundTripTime);
		}

		private void OnPacketReceived(int peerId, uint channelId, ArraySegment<byte> data, int roundTripTime)
		{
			this.PacketReceived?.Invoke(this, peerId, channelId, data, roundTripTime);
		}

		/// <summary>
		/// Pins the caller's array and passes a pointer to the segment's first byte, so no copy is
		/// made. The lock serializes the native send between the two managed overloads; the IntPtr
		/// overload does not take it.
		/// </summary>
		public unsafe bool SendPacket(ArraySegment<byte> segment, int peerId, uint channelId, PacketType type)
		{
			fixed (byte* d = segment.Array)
			{
				lock (this)
				{
					return SendPacket((IntPtr)(d + segment.Offset), segment.Count, peerId, channelId, type);
				}
			}
		}

		/// <summary>
		/// Concatenates the segments into one new array in list order and sends that array as a
		/// single packet. For segments of 3 and 5 bytes, the first is copied at offset 0 and the
		/// second at offset 3.
		/// </summary>
		public unsafe bool SendPacket(List<ArraySegment<byte>> segments, int peerId, uint channelId, PacketType type)
		{
			byte[] packet = new byte[LinqExtensions.AggregateCount(segments)];
			int offset = 0;
			foreach (ArraySegment<byte> segment in segments)
			{
				((ICollection<byte>)segment).CopyTo(packet, offset);
				offset += segment.Count;
			}
			fixed (byte* ptr = packet)
			{
				lock (this)
				{
					return SendPacket((IntPtr)ptr, packet.Length, peerId, channelId, type);
				}
			}
		}

		/// <summary>
		/// Ids only grow and are never reused, even after UnassignInstanceId.
		/// </summary>
		private static int nextInstanceId = 0;

		/// <summary>
		/// Shared by all instances; static callbacks use it to turn a native instance id back into
		/// its socket.
		/// </summary>
		private static Dictionary<int, EnetSocket> instancesIdMap = new Dictionary<int, EnetSocket>();

		/// <summary>
		/// Receive buffers keyed by peer and channel, shared across all instances.
		/// </summary>
		private static Dictionary<long, byte[]> packetBuffers = new Dictionary<long, byte[]>();

		private static int AssignInstanceId(EnetSocket networkComponent)
		{
			int assignedId = nextInstanceId;
			instancesIdMap[assignedId] = networkComponent;
			nextInstanceId++;
			return assignedId;
		}

		private static void UnassignInstanceId(int instanceId)
		{
			instancesIdMap.Remove(instanceId);
		}

		private static ArraySegment<byte> GetPacketBuffer(int peerId, uint channelId, int dataLength)
		{
			// Peer id fills the high 32 bits and channel id the low 32. Peer 2 on channel 5 gives
			// 0x0000000200000005.
			long key = ((long)peerId << 32) | channelId;
			// A stored array is reused when it is long enough, so the segment can be shorter than
			// its array. After a 100-byte packet, a 40-byte one reuses the same array with Count
			// 40, and a later 200-byte packet replaces it with a new array.
			if (!packetBuffers.TryGetValue(key, out var value) || value.Length < dataLength)
			{
				value = new byte[dataLength];
				packetBuffers[key] = value;
			}
			return new ArraySegment<byte>(value, 0, dataLength);
		}

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void EnetSocket_Destruct(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr EnetSocket_Construct(int instance, OnConnectionFunction OnConnected, OnConnectionFunction OnDisconnected, OnPacketReceivedFunction OnPacketReceived);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool EnetSocket_StartServer_private(IntPtr self, uint connections, int listenPort, uint channelLimit);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool EnetSocket_StartClient_private(IntPtr self, uint serverCount, uint channelCount);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int EnetSocket_Connect_private(IntPtr self, string ip, int port, uint channelCount);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool EnetSocket_Disconnect(IntPtr self, int peerId);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool EnetSocket_Shutdown(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool EnetSocket_Disconnect0(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool EnetSocket_SendPacket(IntPtr self, IntPtr data, int dataLength, int peerId, uint channelId, PacketType type);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void EnetSocket_FlushHost(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool EnetSocket_Update(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int EnetSocket_GetPort(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int EnetSocket_GetConnectedPeers(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool EnetSocket_IsPeerConnected(IntPtr self, int peerId);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int EnetSocket_GetTimeoutLimit(IntPtr self, int peerId);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void EnetSocket_SetTimeoutLimit(IntPtr self, int peerId, int timeoutLimit);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int EnetSocket_GetTimeoutMinimum(IntPtr self, int peerId);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void EnetSocket_SetTimeoutMinimum(IntPtr self, int peerId, int timeoutMinimum);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int EnetSocket_GetTimeoutMaximum(IntPtr self, int peerId);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void EnetSocket_SetTimeoutMaximum(IntPtr self, int peerId, int timeoutMaximum);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void EnetSocket_SetPingInterval(IntPtr self, int peerId, int pingInterval);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void EnetSocket_ConfigureThrottle(IntPtr self, int peerId, uint interval, uint acceleration, uint deceleration);

		protected event Action Disposing;

		/// <summary>
		/// Every native wrapper reads the handle through here, so a zero handle turns any later
		/// call into ObjectDisposedException.
		/// </summary>
		[TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get
			{
				if (self == IntPtr.Zero)
				{
					throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				}
				return self;
			}
		}

		/// <summary>
		/// Static fields keep these delegates reachable for as long as the type is loaded, so the
		/// function pointers given to native code stay valid.
		/// </summary>
		private static OnConnectionFunction OnConnectedDelegate = OnConnected;

		private static OnConnectionFunction OnDisconnectedDelegate = OnDisconnected;

		private static OnPacketReceivedFunction OnPacketReceivedDelegate = OnPacketReceived;

		/// <summary>
		/// With autoDestroy false, the object will not destroy the handle itself, and finalization
		/// is suppressed.
		/// </summary>
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
			{
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Zeroing the handle after destruction makes a second call a no-op and makes Self throw
		/// from then on.
		/// </summary>
		private void CloseHandle()
		{
			if (self != IntPtr.Zero && autoDestroy)
			{
				EnetSocket_Destruct(self);
				self = IntPtr.Zero;
			}
		}

		void IDisposable.Dispose()
		{
			Dispose2(true);
			GC.SuppressFinalize(this);
		}

		public void Dispose()
		{
			(this as IDisposable).Dispose();
		}

		/// <summary>
		/// The disposed flag makes repeated calls do nothing. The Disposing event, and with it the
		/// disconnect and shutdown sequence, runs only on the explicit dispose path.
		/// </summary>
		protected virtual void Dispose2(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					this.Disposing?.Invoke();
				}
				CloseHandle();
				disposed = true;
			}
		}

		/// <summary>
		/// Only writes a warning; it does not call Dispose2, so the native object is released only
		/// through Dispose.
		/// </summary>
		~EnetSocket()
		{
			Console.WriteLine("WARNING: Object of type EnetSocket was not disposed");
		}

		protected virtual void ConstructNative(int instance, OnConnectionFunction OnConnected, OnConnectionFunction OnDisconnected, OnPacketReceivedFunction OnPacketReceived)
		{
			InitSelf(EnetSocket_Construct(instance, OnConnected, OnDisconnected, OnPacketReceived));
		}

		protected bool StartServer_private(uint connections, int listenPort, uint channelLimit)
		{
			return EnetSocket_StartServer_private(((INativeReference)this).Self, connections, listenPort, channelLimit);
		}

		protected bool StartClient_private(uint serverCount, uint channelCount)
		{
			return EnetSocket_StartClient_private(((INativeReference)this).Self, serverCount, channelCount);
		}

		protected int Connect_private(string ip, int port, uint channelCount)
		{
			return EnetSocket_Connect_private(((INativeReference)this).Self, ip, port, channelCount);
		}

		/// <summary>
		/// Disconnects one peer by id, while the parameterless overload below disconnects all
		/// peers.
		/// </summary>
		public bool Disconnect(int peerId)
		{
			return EnetSocket_Disconnect(((INativeReference)this).Self, peerId);
		}

		public bool Shutdown()
		{
			return EnetSocket_Shutdown(((INativeReference)this).Self);
		}

		public bool Disconnect()
		{
			return EnetSocket_Disconnect0(((INativeReference)this).Self);
		}

		public bool SendPacket(IntPtr data, int dataLength, int peerId, uint channelId, PacketType type)
		{
			return EnetSocket_SendPacket(((INativeReference)this).Self, data, dataLength, peerId, channelId, type);
		}

		public void FlushHost()
		{
			EnetSocket_FlushHost(((INativeReference)this).Self);
		}

		public bool Update()
		{
			return EnetSocket_Update(((INativeReference)this).Self);
		}

		public bool IsPeerConnected(int peerId)
		{
			return EnetSocket_IsPeerConnected(((INativeReference)this).Self, peerId);
		}

		/// <summary>
		/// The timeout getters and setters pass the peer id straight to native code, with no range
		/// check on the managed side.
		/// </summary>
		public int GetTimeoutLimit(int peerId)
		{
			return EnetSocket_GetTimeoutLimit(((INativeReference)this).Self, peerId);
		}

		public void SetTimeoutLimit(int peerId, int timeoutLimit)
		{
			EnetSocket_SetTimeoutLimit(((INativeReference)this).Self, peerId, timeoutLimit);
		}

		public int GetTimeoutMinimum(int peerId)
		{
			return EnetSocket_GetTimeoutMinimum(((INativeReference)this).Self, peerId);
		}

		public void SetTimeoutMinimum(int peerId, int timeoutMinimum)
		{
			EnetSocket_SetTimeoutMinimum(((INativeReference)this).Self, peerId, timeoutMinimum);
		}

		public int GetTimeoutMaximum(int peerId)
		{
			return EnetSocket_GetTimeoutMaximum(((INativeReference)this).Self, peerId);
		}

		public void SetTimeoutMaximum(int peerId, int timeoutMaximum)
		{
			EnetSocket_SetTimeoutMaximum(((INativeReference)this).Self, peerId, timeoutMaximum);
		}

		public void SetPingInterval(int peerId, int pingInterval)
		{
			EnetSocket_SetPingInterval(((INativeReference)this).Self, peerId, pingInterval);
		}

		/// <summary>
		/// Interval, acceleration and deceleration are passed unchanged to the native throttle for
		/// the given peer.
		/// </summary>
		public void ConfigureThrottle(int peerId, uint interval, uint acceleration, uint deceleration)
		{
			EnetSocket_ConfigureThrottle(((INativeReference)this).Self, peerId, interval, acceleration, deceleration);
		}
	}
}
