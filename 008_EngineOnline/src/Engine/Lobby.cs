/*
 * Manages a client's connection to the lobby service and its room operations. Login either
 * connects to a given host and port or first asks the session's federation for the lobby service
 * address. While logging in, the socket is held in tempSocket, and it is moved to lobbySocket only
 * once login finishes without cancellation. Every room call goes through the LobbySocket property,
 * which throws when not logged in, and sends one Anubis request; most calls then fetch the room
 * again with GetRoomInfo, so the returned Room reflects the server's reply. Update and Close act
 * on both sockets.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using EngineOnline.OnlinePlatform;
using EngineOnline.OnlinePlatform.Lobby;
using static EngineOnline.OnlinePlatform.Federation;
using Ixtarex.Templates;
using Newtonsoft.Json.Linq;

namespace EngineOnline.Engine
{
    public class Lobby
    {
        protected Session Session { get; set; } = null;
        /// <summary>
        /// Holds the socket only while a login is in progress; IsLoggedIn looks at lobbySocket, so
        /// it stays false until the login is promoted.
        /// </summary>
        protected AnubisClientSocket tempSocket = null;
        protected AnubisClientSocket lobbySocket = null;

        public Lobby(Session session)
        {
            Session = session;
        }

        ~Lobby()
        {
            Close();
        }

        /// <summary>
        /// Clears both references, so IsLoggedIn turns false and any later room call fails in the
        /// LobbySocket guard.
        /// </summary>
        public void Close()
        {
            lobbySocket?.Close();
            lobbySocket = null;

            tempSocket?.Close();
            tempSocket = null;
        }

        public bool IsLoggedIn => lobbySocket != null;

        public async Task Login(string host, int port, RoomUser roomUser, CancellationToken ct)
        {
            tempSocket = new AnubisClientSocket(Session);
            await tempSocket.Login(host, port, roomUser, ct);

            // Checked after the socket has logged in: if cancellation was requested meanwhile, the
            // socket is not promoted and stays in tempSocket until Close.
            ct.ThrowIfCancellationRequested();

            lobbySocket = tempSocket;
            tempSocket = null;
        }

        public async Task Login(RoomUser roomUser, CancellationToken ct)
        {
            var lobbyService = await Session.Federation.LocateService(OnlineService.Lobby, default(Protocol), ct);
            ct.ThrowIfCancellationRequested();

            // We locate the uri from the federation service
            var lobbyUri = new Uri(lobbyService);

            // The located service string must parse as an absolute Uri; only its Host and Port are
            // used, and a string without a port gives the scheme's default port.
            await Login(lobbyUri.Host, lobbyUri.Port, roomUser, ct);
        }

        // --- Anubis ---
        public async Task<Room> CreateRoom(string serverType, Dictionary<string, object> roomInfo, CancellationToken ct, IEnumerable<string> reservationCodes=null)
        {
            var response = await LobbySocket.SendAnubisRequest(LobbyApi.CreateRoom(serverType, roomInfo, reservationCodes), ct);
            ct.ThrowIfCancellationRequested();

            // Retrieving room Id for createdRoom
            string roomId = response["room_id"].ToString();

            // The created room is fetched again by its room_id, so creating costs two requests and
            // returns server state rather than roomInfo.
            return await GetRoomInfo(roomId, ct);
        }

        public async Task<Room> CreateTeamRoom(string serverType, TimeSpan? timeout, Dictionary<string, object> roomInfo, CancellationToken ct, IEnumerable<string> reservationCodes = null)
        {
            var response = await LobbySocket.SendAnubisRequest(LobbyApi.CreateTeamRoom(serverType, timeout, roomInfo, reservationCodes), ct);
            ct.ThrowIfCancellationRequested();

            // Retrieving room Id for createdRoom
            string roomId = response["room_id"].ToString();

            return await GetRoomInfo(roomId, ct);
        }

        public async Task<Room> JoinRoom(string roomId, CancellationToken ct, string reservationCode=null)
        {
            // The join response is not read; the room is looked up by the id the caller passed.
            await LobbySocket.SendAnubisRequest(LobbyApi.JoinRoom(roomId, reservationCode), ct);

            ct.ThrowIfCancellationRequested();

            // Retrieving room Id for Joining room
            return await GetRoomInfo(roomId, ct);
        }

        public async Task<Room> LaunchGame(Room room, CancellationToken ct)
        {
            await LobbySocket.SendAnubisRequest(LobbyApi.LaunchGame(room.Id), ct);
            ct.ThrowIfCancellationRequested();

            // The refreshed Room is a new object; if the server now reports the game started, it
            // also carries the controller host and TCP port.
            return await GetRoomInfo(room, ct);
        }

        public async Task<Room> UpdateRoom(Room room, Dictionary<string,object> updateRoomInfo=null, CancellationToken ct=default)
        {
            // Retrieving room Id for room
            await LobbySocket.SendAnubisRequest(LobbyApi.UpdateRoom(room.Id, updateRoomInfo), ct);
            ct.ThrowIfCancellationRequested();

            if (room == null) { throw new AnubisRequestFailedException("Room in invalid state."); }
            // The caller's room object is updated with the sent values, but the method returns the
            // separately fetched Room.
            room.Update(updateRoomInfo);
            return await GetRoomInfo(room, ct);
        }

        public async Task<Room> UpdateRoom(Room room, JObject updateRoomInfo, CancellationToken ct=default)
        {
            // Retrieving room Id for room
            await LobbySocket.SendAnubisRequest(LobbyApi.UpdateRoom(room.Id, updateRoomInfo), ct);
            ct.ThrowIfCancellationRequested();

            if (room == null) { throw new AnubisRequestFailedException("Room in invalid state."); }
            room.Update(updateRoomInfo);
            return await GetRoomInfo(room, ct);
        }

        public async Task<Room> UpdateUser(Room room, Credential credential, Dictionary<string, object> updateRoomUserInfo = null, CancellationToken ct = default)
        {
            await LobbySocket.SendAnubisRequest(LobbyApi.UpdateUser(room.Id, credential, updateRoomUserInfo), ct);
            ct.ThrowIfCancellationRequested();

            if (room == null) { throw new AnubisRequestFailedException("Room in invalid state."); }
            return await GetRoomInfo(room, ct);
        }

        public async Task<Room> UpdateUser(Room room, Credential credential, JObject updateRoomUserInfo, CancellationToken ct = default)
        {
            await LobbySocket.SendAnubisRequest(LobbyApi.UpdateUser(room.Id, credential, updateRoomUserInfo), ct);
            ct.ThrowIfCancellationRequested();

            if (room == null) { throw new AnubisRequestFailedException("Room in invalid state."); }
            return await GetRoomInfo(room, ct);
        }

        public async Task<Room> UpdateUser(Room room, RoomUser user, CancellationToken ct)
        {
            // Retrieving room Id for room
            await LobbySocket.SendAnubisRequest(LobbyApi.UpdateUser(room.Id, user), ct);
            ct.ThrowIfCancellationRequested();

            if (room == null) { throw new AnubisRequestFailedException("Room in invalid state."); }
            return await GetRoomInfo(room, ct);
        }

        public async Task LeaveRoom(Room room, CancellationToken ct)
        {
            // Leaving and deleting return nothing and do not refresh, so any Room the caller still
            // holds keeps its old state.
            await LobbySocket.SendAnubisRequest(LobbyApi.LeaveRoom(room.Id), ct);
            ct.ThrowIfCancellationRequested();
        }

        public async Task DeleteRoom(Room room, CancellationToken ct)
        {
            await LobbySocket.SendAnubisRequest(LobbyApi.DeleteRoom(room.Id), ct);
            ct.ThrowIfCancellationRequested();
        }

        public async Task<Room> GetRoomInfo(Room room, CancellationToken ct)
        {
            return await GetRoomInfo(room.Id, ct);
        }

        public async Task<Room> GetRoomInfo(string roomId, CancellationToken ct)
        {
            // Retrieving room info
            var response = await LobbySocket.SendAnubisRequest(LobbyApi.GetRoomInfo(roomId), ct);
            ct.ThrowIfCancellationRequested();

            // retrieving game controller information if game started
            if (response["room"]["game_started"].ToObject<bool>() == true)
            {
                var gameController = await LobbySocket.SendAnubisRequest(LobbyApi.GetGameController(roomId), ct);
                ct.ThrowIfCancellationRequested();
                // Update room information
                response["room"]["controller_host"] = gameController["controller_host"];
                response["room"]["controller_tcp_port"] = gameController["controller_tcp_port"];
            }

            // Initializing
            return new Room(response["room"]);
        }

        public void Update()
        {
            // Calls Update on whichever sockets exist, including one still logging in.
            tempSocket?.Update();
            lobbySocket?.Update();
        }

        protected AnubisClientSocket LobbySocket
        {
            get
            {
                // Every room operation goes through this guard, so calls made before Login
                // completes or after Close throw AnubisRequestFailedException.
                if (IsLoggedIn == false) { throw new AnubisRequestFailedException("Not logged in lobby or invalid socket."); }
                return lobbySocket;
            }
        }
    }
}
