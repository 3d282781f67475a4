/*
 * Accepts game clients on a dedicated server and places each one into a World. Native code reports
 * new sockets, messages and connection closure through static callbacks. A new socket is
 * handshaked, turned into ClientConnectionData and handed to AddClientAsync, which picks a world
 * by slot, attaches room data and then registers the client with that world's server component.
 * slotInfos binds slots to worlds and roomInfos caches Room objects by id; both are trimmed when a
 * world's slots are removed, and roomInfos is cleared on stop.
 */
using EngineOnline.OnlinePlatform;
using Ixtarex;
using Ixtarex.Engine;
using Ixtarex.Util;
using MonoTouch;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace EngineOnline.Engine
{
    [DependsOn(typeof(ComponentAssemblies))]
    public class ServerManager : Ixtarex.Engine.ServerManager
    {
        /// <summary>
        /// Cache of rooms keyed by Room.Id, filled by OnRoomInfo and read by AddRoomInfo before
        /// falling back to a server lookup.
        /// </summary>
        Dictionary<string, Room> roomInfos = new Dictionary<string, Room>();
        /// <summary>
        /// Static fields keep these delegate instances referenced for the type's lifetime, so they
        /// stay valid after being handed to native code in StartServer.
        /// </summary>
        static OnConnectionClosedFunction OnConnectionClosedDelegate = _OnConnectionClosed;
        static OnAnubisMessageReceivedFunction OnAnubidMessageReceivedDelegate = _OnAnubisMessageReceived;



        protected override void OnClientConnected(JObject clientData, ITcpSocket socket)
        {
            // Not awaited, so AddClientAsync has to handle every failure itself, which it does by
            // swallowing exceptions.
            MoreAsync.FireAndForgetTask(AddClientAsync(new ClientConnectionData(clientData), socket, CancellationToken.None));
        }

        protected override async Task OnClientConnectedAsync(int socket)
        {
            try
            {
                // The int is a native socket handle; the client handshake is awaited with no
                // cancellation before its credential and fed id are packed into the JObject shape
                // that OnClientConnected receives.
                var anubisSocket = new AnubisServerSocket(new TcpNativeSocket(socket));
                await anubisSocket.WaitForClientConnection(CancellationToken.None);

                JObject messageObject = new JObject();
                messageObject["credential"] = anubisSocket.Credential.ToString();
                messageObject["fed_id"] = anubisSocket.FedId;

                OnClientConnected(messageObject, anubisSocket);

            }
            catch (OperationCanceledException)
            {
                // task failed, connection canceled
            }
            catch(Exception)
            {
                // task failed, unknown reason
            }
        }

        protected override void OnRoomInfo(JObject roomInfo)
        {
            try
            {
                // A later room info with the same id replaces the cached one; if parsing throws,
                // the cache is left unchanged.
                var room = new Room(roomInfo);
                roomInfos[room.Id] = room;
            }
            catch (Exception)
            {

            }
        }

        [MonoPInvokeCallback(typeof(OnConnectionClosedFunction))]
        static void _OnConnectionClosed()
        {
            // Resolves the registered ServerManager system and forwards the native notification to
            // its instance handler.
            GameApplication.Instance.GetSystem<ServerManager>().OnConnectionClosed();
        }

        public override void StartServer()
        {
            var arguments = Ixtarex.Engine.GameApplication.Instance.Args;
            // Falls back to port 51737 when no port argument is given; the return value is the
            // opened port, and zero or less means opening failed.
            Port = StartServer_private(arguments.UnixDomainSocketPath, OnAnubidMessageReceivedDelegate, OnConnectionClosedDelegate, arguments.Port ?? 51737, arguments.Tunneling);

            var monoRuntimeType = Type.GetType("Mono.Runtime");
            if (monoRuntimeType != null)
            {
                var displayName = monoRuntimeType.GetMethod("GetDisplayName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
                if (displayName != null)
                {
                }
            }
            // On failure StopServer also clears roomInfos, so nothing stays half started.
            if (Port <= 0)
            {
                // Problem opening socket, re close server to make inactive
                StopServer();
            }
            else
            {
                base.StartServer();
            }
        }

        [MonoPInvokeCallback(typeof(OnAnubisMessageReceivedFunction))]
        static void _OnAnubisMessageReceived(string message, int socket)
        {
            GameApplication.Instance.GetSystem<ServerManager>().OnAnubisMessageReceived(message, socket);
        }

        public async Task AddClientAsync(ClientConnectionData data, ITcpSocket socket, CancellationToken ct)
        {
            try
            {
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct))
                {
                    // A socket drop cancels the linked token, aborting an add that is still
                    // awaiting room lookup or world setup.
                    EventHandler disconnected = (sender, e) => cts.Cancel();

                    socket.Disconnected += disconnected;

                    try
                    {
                        await _AddClientAsync(data, socket, cts.Token);
                    }
                    finally
                    {
                        // Unsubscribing runs before the using block disposes cts, so a later
                        // Disconnected event can never call Cancel on a disposed source.
                        socket.Disconnected -= disconnected;
                    }
                }
            }
            catch(Exception)
            {
            }
        }

        public async Task _AddClientAsync(ClientConnectionData data, ITcpSocket socket, CancellationToken ct)
        {
            // This is unimportant; serves only for debugging
            Stopwatch watch = null;

            try
            {
                // With GenerateSlot set, an empty slot gets a fresh GUID and therefore always
                // takes the third branch, getting a world of its own.
                if (String.IsNullOrEmpty(data.Slot) && GenerateSlot)
                {
                    data.Slot = Guid.NewGuid().ToString();
                }

                World world;

                if(slotInfos.Any(r => String.Equals(r.Slot, data.Slot))) // Are we trying to join an already created world?
                {
                    // Add player to the map already created
                    world = slotInfos.First(r => String.Equals(r.Slot, data.Slot)).World;
                    await AddRoomInfo(data, world, ct);
                }
                else if (String.IsNullOrEmpty(data.Slot))// use the first world or make a new one
                {
                    watch = Stopwatch.StartNew();
                    // Reached only when the slot is empty and GenerateSlot is off: every such
                    // client shares the first existing world.
                    world = GameApplication.Instance.Worlds.Any()
                        ? GameApplication.Instance.Worlds.First()
                        : NewWorld();
                    await AddRoomInfo(data, world, ct);
                    await AddSlotInfo(data, world, ct);
                }
                else // it's not empty and the slot map doesn't exist
                {
                    watch = Stopwatch.StartNew();

                    // Prefers a world not yet bound to any slot, creating one only if every world
                    // is taken.
                    world = GameApplication.Instance.Worlds.Except(slotInfos.Select(x => x.World)).FirstOrDefault() 
                        ?? NewWorld();

                    await AddRoomInfo(data, world, ct);
                    await AddSlotInfo(data, world, ct);
                }

                World NewWorld()
                {
                    var newWorld = new World(true, true, true, null, false);
                    GameApplication.Instance.Worlds.Add(newWorld);
                    return newWorld;
                }

                // configure the world settings 
                world.GetClient_Atlas().Enabled = false;
                // The client side is disabled and the server side enabled before the client is
                // added, so the world runs in server mode for it.
                world.GetServer_Atlas().Enabled = true;

                world.GetServer_Atlas().AddClient(data.FedId, data.Credential, socket);

                if(watch != null)
                {
                    watch.Stop();
                    var elapsedMs = watch.ElapsedMilliseconds;
                }
            }
            catch (OperationCanceledException)
            {
                // task failed, connection canceled
            }
            catch (Exception)
            {
                // task failed, unknown reason: the client was not added, so its socket is closed
                socket.Close();
            }
        }

        public async Task AddRoomInfo(ClientConnectionData data, World world, CancellationToken ct)
        {
            if (!String.IsNullOrEmpty(data.RoomId))
            {
                Room room = null;
                if (roomInfos.ContainsKey(data.RoomId))
                {
                    room = roomInfos[data.RoomId];
                }

                if (room == null)
                {
                    // On a cache miss the room is searched for by the server's own ServerType; a
                    // room found either way is refreshed, but the refreshed copy is not written
                    // back to roomInfos.
                    room = await world.GetServer_Atlas().FindRoom(world.GetServer_Atlas().ServerType, data.RoomId, ct);
                }
                
                if (room != null)
                {
                    room = await world.GetServer_Atlas().RefreshRoom(room, ct);
                }
                // Assigned even when no room was found, which leaves the world's Room null.
                world.GetServer_Atlas().Room = room;
            }
        }

        public async Task AddSlotInfo(ClientConnectionData data, World world, CancellationToken ct)
        {
            // Only the first client for a slot registers it and runs InitWorld; later clients for
            // the same slot skip initialization.
            if (!slotInfos.Any(x => x.Slot == data.Slot))
            {
                slotInfos.Add(new SlotInfo(data.Slot, world, data.RoomId));

                await world.GetServer_Atlas().InitWorld(ct);
            }
        }

        public override void RemoveSlotInfo(World world)
        {
            // The query is lazy, so it must be enumerated before RemoveAll below; otherwise the
            // matching entries would already be gone and no room would be dropped.
            var roomInfosToRemove = slotInfos.Where(r => r.World == world && r.RoomId != null);
            foreach (var s in roomInfosToRemove)
            {
                roomInfos.Remove(s.RoomId);
            }
            slotInfos.RemoveAll(r => r.World == world);
        }

        public void RegisterSlotInfo(string slotId, World world)
        {
            // Skips registration if either the world or the slot id is already bound; unlike
            // AddSlotInfo it records no room id and does not initialize the world.
            if (!slotInfos.Any(x => x.World == world || String.Equals(x.Slot, slotId)))
            {
                slotInfos.Add(new SlotInfo(slotId, world));
            }
        }

        private void Instance_WorldRemoved(object sender, ItemEventArgs<World> e)
        {
            RemoveSlotInfo(e.Item);
        }

        public override void StopServer()
        {
            roomInfos.Clear();
            base.StopServer();
        }
    }
}
