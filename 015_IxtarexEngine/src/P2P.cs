/*
 * Finds and advertises rooms on the local network over UDP broadcast. P2P runs two background
 * receive loops, one per event, started by the first subscriber and cancelled when the last one
 * leaves. A client broadcasts the probe text to a fixed port. A hosting P2PServerComponent hears
 * it and replies to the sender with a room description, which the client loop parses into a Room.
 * P2PClientComponent then keeps those rooms as P2PRoom entries that can connect to their host.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.Util;
using EngineOnline.Engine;

namespace Ixtarex.Engine
{
    public static class P2P
    {
        static P2P()
        {
            DiscoverTime = DateTime.Now;
        }

        /// <summary>
        /// Time of the last Discover call; one static value shared by every P2PClientComponent, so
        /// a broadcast from any of them resets the interval for all.
        /// </summary>
        public static DateTime DiscoverTime { get; private set; }

        /// <summary>
        /// The start check runs before the handler is added and the stop check after it is removed,
        /// so only the first subscriber opens the listener on the fixed port and only the last one
        /// cancels it.
        /// </summary>
        public static event Action<UdpClient, IPEndPoint> OnDiscovering
        {
            add
            {
                AddingDiscoveringEvent();
                _OnDiscovering += value;
            }
            remove
            {
                _OnDiscovering -= value;
                DiscoveringEventRemoved();
            }
        }

        public static event Action<Room> OnRoomDiscovered
        {
            add
            {
                AddingDiscoveredEvent();
                _OnRoomDiscovered += value;
            }
            remove
            {
                _OnRoomDiscovered -= value;

                DiscoveredEventRemoved();                
            }
        }

        /// <summary>
        /// Adding a handler straight to this field skips the start logic, so no receive loop is
        /// opened; only OnRoomDiscovered starts it.
        /// </summary>
        public static event Action<Room> _OnRoomDiscovered;
        static event Action<UdpClient, IPEndPoint> _OnDiscovering;
 
        static CancellationTokenSource discoveringCancellationSource;
        static CancellationTokenSource discoveredCancellationSource;


        static public void Discover()
        {
            // Broadcasts from the room-discovered loop's socket so replies return to that loop;
            // with no OnRoomDiscovered subscriber that socket is null and nothing is sent, yet
            // DiscoverTime still advances.
            discoveredSocket?.Send(discoveringMessage, discoveringMessage.Length,
                                   new IPEndPoint(IPAddress.Broadcast, port));

            DiscoverTime = DateTime.Now;
        }

        static private void AddingDiscoveringEvent()
        {

            if ((_OnDiscovering?.GetInvocationList()?.Length ?? 0) == 0)
            {
                discoveringCancellationSource = new CancellationTokenSource();
                using (GameApplication.Instance.Context.Scope())
                {
                    // Calling the async method runs it synchronously up to its first await, so its
                    // socket exists before this add accessor returns.
                    MoreAsync.FireAndForgetTask(UpdateAsyncDiscovering(discoveringCancellationSource.Token)); 
                }
            }
        }

        static private void AddingDiscoveredEvent()
        {
            if ((_OnRoomDiscovered?.GetInvocationList()?.Length ?? 0) == 0)
            {
                discoveredCancellationSource = new CancellationTokenSource();
                using (GameApplication.Instance.Context.Scope())
                {
                    MoreAsync.FireAndForgetTask(UpdateAsyncDiscovered(discoveredCancellationSource.Token)); 
                }
            }
        }

        static private void DiscoveringEventRemoved()
        {
            if ((_OnDiscovering?.GetInvocationList()?.Length ?? 0) == 0)
            {
                discoveringCancellationSource?.Cancel();
            }
        }

        static private void DiscoveredEventRemoved()
        {
            if ((_OnRoomDiscovered?.GetInvocationList()?.Length ?? 0) == 0)
            {
                discoveredCancellationSource?.Cancel();
            }
        }

        static async Task UpdateAsyncDiscovering(CancellationToken ct)
        {
            try
            {
                // Binds the fixed discovery port; if that fails, for example because another
                // process holds it, the outer catch ends the task silently and no probes are
                // heard.
                discoveringSocket = new UdpClient(port);
                try
                {
                    discoveringSocket.EnableBroadcast = true;
                    while (!ct.IsCancellationRequested)
                    {
                        try
                        {
                            var result = await discoveringSocket.ReceiveAsync(ct);
                            if (result.Buffer != null && result.Buffer.Length > 0)
                            {
                                try
                                {
                                    // Only a payload exactly equal to the probe text, compared
                                    // case-sensitively, reaches handlers; the receiving socket is
                                    // passed along so replies leave from this port. A throwing
                                    // handler costs only this datagram.
                                    if (String.Compare(Encoding.UTF8.GetString(result.Buffer),
                                                       DiscoverString) == 0)
                                                       _OnDiscovering?.Invoke(discoveringSocket, result.RemoteEndPoint);
                                }
                                catch (Exception)
                                {
                                    continue;
                                }
                            }
                        }
                        catch (OperationCanceledException)
                        {
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Cancelling ends the pending ReceiveAsync; the loop then exits and the socket
                    // is closed here.
                    discoveringSocket.Close();
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {

            }
        }

        static async Task UpdateAsyncDiscovered(CancellationToken ct)
        {
            try
            {
                // Port 0 lets the OS pick a free port; storing it in discoveredSocket makes
                // Discover send from it, so hosts answer to this loop.
                var socket = new UdpClient(0);
                discoveredSocket = socket;
                try
                {
                    discoveredSocket.EnableBroadcast = true;
                    while (!ct.IsCancellationRequested)
                    {
                        try
                        {
                            var result = await socket.ReceiveAsync(ct);
                            if (result.Buffer != null && result.Buffer.Length > 0)
                            {
                                try
                                {
                                    var request = Encoding.UTF8.GetString(result.Buffer);
                                    // Any text other than the probe is taken as a room
                                    // description; text that Json.LoadObject or Room cannot read
                                    // is dropped by the catch below.
                                    if (String.Compare(request, DiscoverString) != 0)
                                        _OnRoomDiscovered?.Invoke(new Room(Json.LoadObject(request)));
                                }
                                catch (Exception)
                                {
                                    continue;
                                }

                            }
                        }
                        catch (OperationCanceledException)
                        {

                        }
                    }
                }
                catch (Exception)
                {

                }
                finally
                {
                    socket.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        static int port = 50034;
        const string DiscoverString = "Discovering";
        static byte[] discoveringMessage = Encoding.UTF8.GetBytes(DiscoverString);
        public static UdpClient discoveringSocket;
        public static UdpClient discoveredSocket;
    }

    /// <summary>
    /// Browses for rooms: fills Rooms from OnRoomDiscovered replies, rebroadcasts the probe on a
    /// timer and, with AutoRefresh, drops rooms that stopped answering.
    /// </summary>
    [Component("Network/P2P/P2PClient")]
    public class P2PClientComponent : Component
    {
        public override void OnEditorUpdate()
        {
            base.OnEditorUpdate();

            Update();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            Update();
        }

        byte[] discoveringMessage => Encoding.UTF8.GetBytes("Discovering");

        /// <summary>
        /// With the default 1000 ms, if DiscoverTime is 12:00:00.000 a frame at 12:00:01.200 sees
        /// 1200 &gt; 1000 and broadcasts again. With AutoRefresh and 30 s expiry, a room last
        /// refreshed at 12:00:00 goes on the first frame after 12:00:30.
        /// </summary>
        void Update()
        {
            try
            {
                //discover rooms
                if ((DateTime.Now - P2P.DiscoverTime).TotalMilliseconds >
                    DiscoveringRefreshTimeMS)
                {
                    P2P.Discover();
                }


                //remove old rooms
                if (AutoRefresh)
                {
                    Rooms.RemoveAll(room => room.LastRefreshTime.AddSeconds(RoomExpiracySec) < DateTime.Now);
                }
            }
            catch (Exception)
            {

            }
        }


        public override void OnActivate()
        {
            base.OnActivate();

            //start discovering rooms
            P2P.OnRoomDiscovered += P2P_OnRoomDiscovered;
            // Subscribing before Refresh matters: the subscription creates the reply socket, so
            // this first broadcast has a socket to leave from.
            Refresh();
        }

        void P2P_OnRoomDiscovered(Room room)
        {
            // Rooms are keyed by ControllerHost alone; a reply from a known host only renews its
            // timestamp, even if its port or members changed.
            var roomExist = Rooms.FirstOrDefault(x => x.Room.ControllerHost == room.ControllerHost);
            if (roomExist != null)
            {
                roomExist.LastRefreshTime = DateTime.Now;
                return;
            }

            Rooms.Add(new P2PRoom(room, this.World));
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();

            //stop discovering rooms
            P2P.OnRoomDiscovered -= P2P_OnRoomDiscovered;
        }

        [Verb]
        public void Refresh()
        {
            using (World.Context.Scope())
            {
                // Clearing first means only hosts that answer this new probe reappear.
                Rooms.Clear();
                P2P.Discover();
            }
        }

        public bool AutoRefresh { get; set; }

        [Browsable(true)]
        public System.Collections.Generic.List<P2PRoom> Rooms { get; private set; } = new System.Collections.Generic.List<P2PRoom>();

        public int RoomExpiracySec { get; set; } = 30;
        int DiscoveringRefreshTimeMS { get; set; } = 1000;
    }

    public class P2PRoom
    {
        public P2PRoom(Room room, World world)
        {
            Room = room;
            LastRefreshTime = DateTime.Now;
            this.world = world;
        }

        [Browsable(true)]
        public string Host => Room.Name;

        [Browsable(true)]
        public int Players => Room.Members.Count;

        [Verb]
        public void Connect()
        {
            // Connects as a remote client to the host and port the room advertised, with both
            // reliable and unreliable channels on.
            var link = new ClientLink(world.GetClient(), Room.Name);

            link.Settings.ServerIp = Room.ControllerHost;
            link.Settings.ServerPort = Room.ControllerPort;
            link.Settings.ClientMode = ClientComponent.ClientMode.Remote;
            link.Settings.EnableReliableChannel = true;
            link.Settings.EnableUnreliableChannel = true;
            link.Room = Room;
            world.GetClient().ConnectLink(link);
        }

        internal Room Room { get; set; }

        internal DateTime LastRefreshTime { get; set; }

        World world;
    }

    /// <summary>
    /// Hosting side: while active it answers each discovery probe with a description of the local
    /// server, and StartServer brings up an embedded one.
    /// </summary>
    [Component("Network/P2P/P2PServer")]
    public class P2PServerComponent : Component
    {
        public IPAddress localAdress;


        public IPAddress LocalAdress => localAdress ?? (localAdress = GetLocalAdress());

        ServerManager ServerManager => this.World.GetApplicationSystem<ServerManager>();

        IPAddress GetLocalAdress()
        {
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP))
            {
                // Connecting a datagram socket sends no packet; it only makes the OS choose the
                // local interface it would route through, whose address LocalEndPoint then
                // reports.
                socket.Connect("10.0.2.4", 65530);
                var endPoint = socket.LocalEndPoint as IPEndPoint;
                return endPoint.Address;
            }
        }

        void P2P_OnDiscovering(UdpClient socket, IPEndPoint remoteEndPoint)
        {
            // The reply port comes from the embedded server's listening endpoint, else from
            // ServerManager when it runs a local server; with neither, -1 leaves the probe
            // unanswered.
            var port = -1;
            if (this.World.GetServer().EmbeddedServer != null)
            {
                port = (this.World.GetServer().EmbeddedServer.LocalEndpoint as IPEndPoint).Port;
            }
            else
            if (ServerManager.LocalServer)
            {
                port = ServerManager.Port;
            }

            if (port != -1)
            {
                var machineName = Environment.MachineName;
                // The room name uses the same "P2P:" plus machine name that StartServer gives its
                // link.
                Room room = new Room(LocalAdress.ToString(), port, "P2P:" + machineName, machineName);

                // Adds one member per current connection, from a snapshot copy so joins or leaves
                // during the loop do not disturb it.
                foreach (var connection in this.World.GetServer().Connections.ToArray())
                {
                    room.AddMember(new RoomUser(connection.Credential));
                }

                room["Level"] = this.World.CurrentLevelPath;

                var buffer = Encoding.UTF8.GetBytes(room.ToString());
                // Sent from the discovery socket straight back to the endpoint the probe came
                // from; the send is not awaited.
                socket.SendAsync(buffer, buffer.Length, remoteEndPoint);
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();

            P2P.OnDiscovering += P2P_OnDiscovering;
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();

            P2P.OnDiscovering -= P2P_OnDiscovering;
        }

        [Verb]
        public void StartServer()
        {
            using (World.Context.Scope())
            {
                if (!this.World.IsServer())
                {
                    var link = new ClientLink(World.GetClient(), "P2P:" + Environment.MachineName);
                    link.Settings.ClientMode = ClientComponent.ClientMode.Embedded;
                    // An embedded client that loads the current level with P2P allowed; the port
                    // its server ends up on is read from its LocalEndpoint when answering probes.
                    link.Settings.LoadFromCurrentLevel = true;
                    link.Settings.AllowP2P = true;
                    link.Settings.EnableReliableChannel = true;
                    link.Settings.EnableUnreliableChannel = true;
                    link.Settings.ServerPort = 0;
                    World.GetClient()
                         .ConnectLink(link);
                }
            }
        }
    }
}
