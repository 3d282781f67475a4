/*
 * Runs the game's server side. On creation it starts the native server when the arguments ask for
 * it. Native callbacks then feed incoming connections and room data back through static delegates
 * to the ServerManager found via GameApplication. Each joining client is given a world: slotInfos
 * binds slot ids to worlds, and roomInfos caches Room objects by id, which AddRoomInfo prefers
 * over asking the world's server. Slot bindings are dropped when a world is removed or the server
 * stops. The native object is built in the constructor, and every native call goes through Self,
 * which throws once the pointer is zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Templates;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using EngineOnline.Engine;

namespace Ixtarex.Engine
{
	public class ServerManager : ISystem, IDisposable, INativeReference
	{
		/// <summary>
		/// Binds one slot id to the world serving it, plus the room id the slot joined with.
		/// Entries are only added, read or removed, never edited in place.
		/// </summary>
		protected struct SlotInfo
		{
			public SlotInfo(string slot, World world, string roomId = null)
			{
				Slot = slot;
				World = world;
				RoomId = roomId;
			}

			public string Slot { get; set; }
			public World World { get; set; }
			public string RoomId { get; set; }
		}

		/// <summary>
		/// Used as the local port when args.Port is null.
		/// </summary>
		public const int DefaultLocalPort = 51737;

		public event EventHandler ServerStarted;
		public event EventHandler ServerStopped;

		public int Port { get; protected set; }

		public bool GenerateSlot { get; set; }
		
		/// <summary>
		/// Asks native code on each read; the result is not cached.
		/// </summary>
		public bool LocalServer => IsLocalServer();

		protected List<SlotInfo> slotInfos = new List<SlotInfo>();
		/// <summary>
		/// Filled from native room messages and keyed by Room.Id; a later message with the same id
		/// replaces the earlier entry.
		/// </summary>
		Dictionary<string, Room> roomInfos = new Dictionary<string, Room>();
		
		[DllImport("nativeengine", EntryPoint = "ServerManager_Destruct", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ServerManager_Destruct(IntPtr _self);

		[DllImport("nativeengine", EntryPoint = "ServerManager_Construct", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr ServerManager_Construct();

		[DllImport("nativeengine", EntryPoint = "ServerManager_Update_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ServerManager_Update_private(IntPtr _self, float dt);

		[DllImport("nativeengine", EntryPoint = "ServerManager_StartServer_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern int ServerManager_StartServer_private(IntPtr _self, string path, OnAnubisMessageReceivedFunction onAnubisMessageReceived, OnConnectionClosedFunction onConnectionClosed, int localPort, [MarshalAs(UnmanagedType.U1)] bool tunneling);

		[DllImport("nativeengine", EntryPoint = "ServerManager_Shutdown_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ServerManager_Shutdown_private(IntPtr _self);
		
		[DllImport("nativeengine", EntryPoint = "ServerManager_IsLocalServer", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool ServerManager_IsLocalServer(IntPtr _self);

		/// <summary>
		/// Set by InitSelf; when false, CloseHandle leaves the native object alone.
		/// </summary>
		bool autoDestroy = true;

		public delegate void OnAnubisMessageReceivedFunction(string clientData, int socket);
		public delegate void OnConnectionClosedFunction();

		/// <summary>
		/// Held in static fields so the delegates handed to native code stay reachable for as long
		/// as native code may call them.
		/// </summary>
		static OnConnectionClosedFunction OnConnectionClosedDelegate = _OnConnectionClosed;
		static OnAnubisMessageReceivedFunction OnAnubidMessageReceivedDelegate = _OnAnubisMessageReceived;

		private bool disposed = false;

		#region Constructor/Destructor

		/// <summary>
		/// Builds the native object at once, so Self is valid straight after construction.
		/// </summary>
		[Preserve]
		public ServerManager()
		{
			ConstructNative();
		}

		#endregion

		#region Native System
		
		/// <summary>
		/// The WorldRemoved subscription keeps slotInfos in step with the world list. GenerateSlot
		/// is set only in server mode, and only after StartServer returns, even if the start
		/// failed.
		/// </summary>
		void ISystem.OnCreate()
		{
			GameApplication.Instance.WorldRemoved += Instance_WorldRemoved;

			GameApplication.Arguments args = GameApplication.Instance.Args;
			if (args.Server)
			{
				StartServer();
				GenerateSlot = args.SimulateAnubisSlots;
			}
		}

		void ISystem.OnUpdate(double dt)
		{
			// Narrows the host's double time step to the float that the native update takes.
			Update_private((float)dt);
		}
		
		void ISystem.OnDestroy()
		{
			// Removes the handler added in OnCreate, so removed worlds no longer reach this
			// instance.
			GameApplication.Instance.WorldRemoved -= Instance_WorldRemoved;
		}
		
		#endregion

		#region Connection Handling

		/// <summary>
		/// Static because native code calls it; it forwards to whichever ServerManager the
		/// application holds as a system.
		/// </summary>
		[MonoTouch.MonoPInvokeCallback(typeof(OnConnectionClosedFunction))]
		private static void _OnConnectionClosed()
		{
			GameApplication.Instance.GetSystem<ServerManager>().OnConnectionClosed();
		}

		/// <summary>
		/// Releases the native server and stops the main loop. Unlike StopServer, it neither clears
		/// slot or room data nor raises ServerStopped.
		/// </summary>
		protected void OnConnectionClosed()
		{
			Shutdown_private();
			MainLoop.Stop();
		}
		
		#endregion

		#region Client Connection Handling

		[MonoTouch.MonoPInvokeCallback(typeof(OnAnubisMessageReceivedFunction))]
		private static void _OnAnubisMessageReceived(string message, int socket)
		{
			GameApplication.Instance.GetSystem<ServerManager>().OnAnubisMessageReceived(message, socket);
		}

		/// <summary>
		/// On a local server the message text is not read, and the socket goes through the
		/// handshake in OnClientConnectedAsync without being awaited. Otherwise the message is
		/// JSON: a slot key marks a client join and anything else is room data, while a parse
		/// failure drops the message silently.
		/// </summary>
		protected void OnAnubisMessageReceived(string message, int socket)
		{
			if (LocalServer)
			{
				OnClientConnectedAsync(socket).FireAndForgetTask();
			}
			else
			{
				try
				{
					var data = Json.LoadObject(message);
					if (data["slot"] != null)
					{
						OnClientConnected(data, socket);
					}
					else
					{
						OnRoomInfo(data);
					}
				}
				catch (Exception) { }
			}
		}

		/// <summary>
		/// Wraps the raw socket number from native code in a TcpNativeSocket, so the virtual
		/// overload works with ITcpSocket.
		/// </summary>
		private void OnClientConnected(JObject clientData, int socket)
		{
			OnClientConnected(clientData, new TcpNativeSocket(socket));
		}

		/// <summary>
		/// Starts the join without awaiting it; AddClientAsync swallows its own exceptions, so
		/// nothing reaches the caller.
		/// </summary>
		protected virtual void OnClientConnected(JObject clientData, ITcpSocket socket)
		{
			AddClientAsync(new ClientConnectionData(clientData), socket, CancellationToken.None)
				.FireAndForgetTask();
		}

		/// <summary>
		/// Waits for the client handshake, builds clientData from the handshake's credential and
		/// fed_id, and hands on the AnubisServerSocket itself as the client's socket. Failures and
		/// cancellation are dropped, and the socket is left as it is.
		/// </summary>
		protected virtual async Task OnClientConnectedAsync(int socket)
		{
			try
			{
				var anubisSocket = new AnubisServerSocket(new TcpNativeSocket(socket));
				await anubisSocket.WaitForClientConnection(CancellationToken.None);
				
				var clientData = new JObject();
				clientData["credential"] = anubisSocket.Credential.ToString();
				clientData["fed_id"] = anubisSocket.FedId;
				OnClientConnected(clientData, anubisSocket);
			}
			catch (OperationCanceledException) { }
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Room data that Room cannot be built from is ignored.
		/// </summary>
		protected virtual void OnRoomInfo(JObject roomInfo)
		{
			try
			{
				var r = new Room(roomInfo);
				roomInfos[r.Id] = r;
			}
			catch
			{
			}
		}

		public async Task AddClientAsync(ClientConnectionData data, ITcpSocket socket, CancellationToken ct)
		{
			try
			{
				// The linked source cancels when either the caller's token fires or the socket
				// raises Disconnected, so a client dropping mid-join stops the pending world work.
				using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct))
				{
					EventHandler disconnected = (sender, e) => { cts.Cancel(); };
					socket.Disconnected += disconnected;

					try
					{
						await _AddClientAsync(data, socket, cts.Token);
					}
					finally
					{
						// Unhooked in finally, so the socket no longer holds a handler pointing at
						// a disposed token source.
						socket.Disconnected -= disconnected;
					}
				}
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Picks the world for a client: an existing slot reuses its world; an empty slot (with
		/// slot generation off) shares the first world, creating one if there are none; a new slot
		/// takes the first world not bound to any slot, else a new world. Room info is applied
		/// before InitWorld runs, so the room is already set.
		/// </summary>
		public async Task _AddClientAsync(ClientConnectionData data, ITcpSocket socket, CancellationToken ct)
		{
			// Timing starts only in the branches that may create or initialise a world; the first
			// branch leaves watch null.
			System.Diagnostics.Stopwatch watch = null;
			try
			{
				// Example: a client with no slot while GenerateSlot is on gets a fresh GUID, so it
				// falls to the last branch and gets a world not bound to any slot.
				if (string.IsNullOrEmpty(data.Slot) && GenerateSlot)
				{
					data.Slot = Guid.NewGuid().ToString();
				}

				World world = null;
				// string.Equals treats two nulls as equal. After a null-slot client has been bound
				// through AddSlotInfo, the next null-slot client matches here and reuses that
				// world without another InitWorld.
				if (slotInfos.Any(r => string.Equals(r.Slot, data.Slot)))
				{
					world = slotInfos.First(r => string.Equals(r.Slot, data.Slot)).World;
					await AddRoomInfo(data, world, ct);
				}
				else if (string.IsNullOrEmpty(data.Slot))
				{
					watch = System.Diagnostics.Stopwatch.StartNew();
					if (GameApplication.Instance.Worlds.Any())
					{
						world = GameApplication.Instance.Worlds.First();
					}
					else
					{
						world = new World(true, true, true, "SceneComponents.tx", false);
						GameApplication.Instance.Worlds.Add(world);
					}

					await AddRoomInfo(data, world, ct);
					await AddSlotInfo(data, world, ct);
				}
				else
				{
					watch = System.Diagnostics.Stopwatch.StartNew();
					// Example: with worlds A and B where A is bound to a slot, Except leaves B and
					// B is picked; if both are bound, a new world is made.
					world = GameApplication.Instance.Worlds
						.Except(slotInfos.Select(x => x.World))
						.FirstOrDefault();

					if (world == null)
					{
						world = new World(true, true, true, "SceneComponents.tx", false);
						GameApplication.Instance.Worlds.Add(world);
					}

					// The slot is bound before any await so a concurrent join cannot take this world.
					slotInfos.Add(new SlotInfo(data.Slot, world, data.RoomId));
					try
					{
						await AddRoomInfo(data, world, ct);
					}
					catch
					{
						// Undoes the early binding when the room lookup fails, so a later join can
						// pick this world.
						slotInfos.RemoveAll(r => r.Slot == data.Slot && r.World == world);
						throw;
					}
					// Runs only for a slot's first client, after the room has been set.
					await world.GetServer().InitWorld(ct);
				}
				
				// Every branch ends here: the world's client side is turned off and its server
				// side turned on before the client is handed over.
				var client = world.GetClient();
				var server = world.GetServer();
				client.Enabled = false;
				server.Enabled = true;

				server.AddClient(data.FedId, data.Credential, socket);

				if (watch != null)
				{
					watch.Stop();
					var elapsedTime = watch.ElapsedMilliseconds;
				}
			}
			catch (OperationCanceledException) { }
			catch (Exception)
			{
				// The client was not added, so its socket is closed rather than left open.
				socket.Close();
			}
		}

		/// <summary>
		/// Without a RoomId nothing changes. Otherwise a room cached by OnRoomInfo is preferred
		/// over FindRoom, and the result is refreshed. server.Room is set even when no room was
		/// found, which leaves it null.
		/// </summary>
		public async Task AddRoomInfo(ClientConnectionData data, World world, CancellationToken ct)
		{
			if (!string.IsNullOrEmpty(data.RoomId))
			{
				Room room = null;
				if (roomInfos.ContainsKey(data.RoomId))
				{
					room = roomInfos[data.RoomId];
				}

				var server = world.GetServer();
				if (room == null)
				{
					room = await server.FindRoom(server.ServerType, data.RoomId, ct);
				}

				if (room != null)
				{
					room = await server.RefreshRoom(room, ct);
				}

				server.Room = room;
			}
		}

		/// <summary>
		/// Binds the slot and initialises the world only the first time that slot value is seen; a
		/// repeat just returns.
		/// </summary>
		public async Task AddSlotInfo(ClientConnectionData data, World world, CancellationToken ct)
		{
			var server = world.GetServer();
			if (!slotInfos.Any(x => x.Slot == data.Slot))
			{
				slotInfos.Add(new SlotInfo(data.Slot, world, data.RoomId));
				await server.InitWorld(ct);
			}
		}

		/// <summary>
		/// Room entries are dropped while enumerating slotInfos, and the slot entries only after
		/// the loop, because removing from a list during its own enumeration throws.
		/// </summary>
		public virtual void RemoveSlotInfo(World world)
		{
			foreach (var w in slotInfos.Where(r => r.World == world && r.RoomId != null))
			{
				roomInfos.Remove(w.RoomId);
			}

			slotInfos.RemoveAll(r => r.World == world);
		}

		/// <summary>
		/// Adds nothing when the world already has a slot or the slot id is already bound, so this
		/// call never creates a second binding for either.
		/// </summary>
		public void RegisterSlotInfo(string slotId, World world)
		{
			if (!slotInfos.Any(x => x.World == world || string.Equals(x.Slot, slotId)))
			{
				slotInfos.Add(new SlotInfo(slotId, world, null));
			}
		}
		#endregion

		public virtual void StartServer()
		{
			var args = GameApplication.Instance.Args;
			// Native returns the port it listens on, and a value of zero or less is treated as
			// failure. The tunneling flag is marshalled as one byte.
			Port = StartServer_private(args.UnixDomainSocketPath, OnAnubidMessageReceivedDelegate, OnConnectionClosedDelegate, args.Port ?? DefaultLocalPort, args.Tunneling);

			Type type = Type.GetType("Mono.Runtime");
			if (type != null)
			{
				var displayName = type.GetMethod("GetDisplayName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			}

			// A failed start goes through StopServer, which raises ServerStopped and stops the
			// monitor even though ServerStarted was never raised.
			if(Port <= 0)
			{
				StopServer();
				return;
			}

			// Raised with a null sender and null arguments.
			ServerStarted?.Invoke(null, null);

			PerformanceMonitor.Start();
		}

		private void Instance_WorldRemoved(object sender, ItemEventArgs<World> e)
		{
			RemoveSlotInfo(e.Item);
		}

		/// <summary>
		/// Clears slots and cached rooms before the native shutdown, so no world keeps its slot
		/// binding into a later start.
		/// </summary>
		public virtual void StopServer()
		{
			slotInfos.Clear();
			roomInfos.Clear();
			Shutdown_private();

			ServerStopped?.Invoke(null, null);

			PerformanceMonitor.Stop();
		}

		#region IDisposable Support

		[TemplateIgnore(true)]
		IntPtr INativeReference.Self 
		{ 
			get 
			{ 
				// A zero pointer means the native server is gone, so any further native call
				// raises ObjectDisposedException.
				if(self == IntPtr.Zero) 
				{ 
						throw new ObjectDisposedException("Object " + GetType().Name + " is disposed."); 
				} 
				return self; 
			} 
		}
	
		[TemplateIgnore(true)]
		private IntPtr self;

		protected event Action Disposing;

		/// <summary>
		/// ConstructNative calls this with autoDestroy true, so Dispose destroys the native server.
		/// </summary>
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if(!autoDestroy)
				GC.SuppressFinalize(this);
		}

		private void CloseHandle()
		{
			if(self != IntPtr.Zero && autoDestroy)
			{
				ServerManager_Destruct(self);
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
			((IDisposable)this).Dispose();
		}


		/// <summary>
		/// Disposing handlers run before the native object is destroyed, so they can still use
		/// Self.
		/// </summary>
		protected virtual void Dispose2(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					var action = Disposing;
					if (action != null)
						action();
				}
				
				CloseHandle();
				disposed = true;
			}
		}
		
		/// <summary>
		/// Only logs and never releases the native server.
		/// </summary>
		~ServerManager()
		{
			Console.WriteLine("WARNING: Object of type ServerManager was not disposed");
		}
		
		/// <summary>
		/// Virtual and called from the constructor, so an override runs before a derived
		/// constructor's body.
		/// </summary>
		protected virtual void ConstructNative()
		{
			InitSelf(ServerManager_Construct(), true);
		}
		#endregion

	
		protected void Update_private(float dt)
		{
			ServerManager_Update_private(((INativeReference)this).Self, dt);
		}

	
		/// <summary>
		/// StartServer passes the static delegate fields here, which keeps the callbacks valid for
		/// native code.
		/// </summary>
		protected int StartServer_private(string path, OnAnubisMessageReceivedFunction onAnubisMessageReceived, OnConnectionClosedFunction onConnectionClosed, int localPort, [MarshalAs(UnmanagedType.U1)] bool tunneling)
		{
			return ServerManager_StartServer_private(((INativeReference)this).Self, path, onAnubisMessageReceived, onConnectionClosed, localPort, tunneling);
		}

	
		protected void Shutdown_private()
		{
			ServerManager_Shutdown_private(((INativeReference)this).Self);
		}

	
		public bool IsLocalServer()
		{
			return ServerManager_IsLocalServer(((INativeReference)this).Self);
		}

	}
}
