/*
 * Client for the lobby service over an AnubisClientSocket: Login connects, then the room methods
 * send LobbyApi requests and return a freshly fetched Room. A socket stays in tempSocket while
 * logging in and moves to lobbySocket only after login succeeds and ct is not cancelled, so
 * IsLoggedIn and the LobbySocket getter see only completed logins. Update pumps whichever sockets
 * exist, and Close or the finalizer closes both. Each request method rechecks ct after awaiting
 * and throws OperationCanceledException instead of returning a result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.OnlinePlatform.Federation;
using Ixtarex.OnlinePlatform.Lobby;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Engine {
  public class Lobby {
    /// <summary>
    /// Holds the socket during an unfinished login; if Login throws or is cancelled, the socket
    /// stays here until Close.
    /// </summary>
    protected AnubisClientSocket tempSocket;
    protected AnubisClientSocket lobbySocket;

    public Lobby(Session session) {
      this.Session = session;
    }

    ~Lobby() {
      Close();
    }

    /// <summary>
    /// Closes and clears both sockets; calling it again does nothing, since both fields are then
    /// null.
    /// </summary>
    public void Close() {
      if(lobbySocket != null) {
        lobbySocket.Close();
        lobbySocket = null;
      }

      if(tempSocket != null) {
        tempSocket.Close();
        tempSocket = null;
      }
    }

    public bool IsLoggedIn { get { return lobbySocket != null; } }

    public async Task Login(string host, int port, RoomUser roomUser, CancellationToken ct) {
      tempSocket = new AnubisClientSocket(Session);
      await tempSocket.Login(host, port, roomUser, ct);

      ct.ThrowIfCancellationRequested();
      lobbySocket = tempSocket;
      tempSocket = null;
    }

    public async Task Login(RoomUser roomUser, CancellationToken ct) {
      // Asks federation where the Anubis lobby runs; the returned location is parsed as a URI to
      // get the host and port.
      var serviceLocation = await Session.Federation.LocateService(OnlineService.Lobby, Protocol.Anubis, ct);
      ct.ThrowIfCancellationRequested();

      var lobbyUri = new Uri(serviceLocation);
      await Login(lobbyUri.Host, lobbyUri.Port, roomUser, ct);
    }

    public async Task<Room> CreateRoom(string serverType, Dictionary<string, object> roomInfo, CancellationToken ct, IEnumerable<string> reservationCodes = null) {
      // Only room_id is read from the create response; the full Room comes from a second round
      // trip through GetRoomInfo.
      var response = await LobbySocket.SendAnubisRequest(OnlinePlatform.Lobby.LobbyApi.CreateRoom(serverType, roomInfo, reservationCodes), ct);
      ct.ThrowIfCancellationRequested();

      string roomId = response["room_id"].ToString();
      return await GetRoomInfo(roomId, ct);
    }

    public async Task<Room> CreateTeamRoom(string serverType, TimeSpan? timeout, Dictionary<string, object> roomInfo, CancellationToken ct, IEnumerable<string> reservationCodes = null) {
      // Same flow as CreateRoom, with the optional timeout passed on to LobbyApi.CreateTeamRoom.
      var response = await LobbySocket.SendAnubisRequest(OnlinePlatform.Lobby.LobbyApi.CreateTeamRoom(serverType, timeout, roomInfo, reservationCodes), ct);
      ct.ThrowIfCancellationRequested();

      string roomId = response["room_id"].ToString();
      return await GetRoomInfo(roomId, ct);
    }

    public async Task<Room> JoinRoom(string roomId, CancellationToken ct, string reservationCode = null) {
      // The join response is discarded, and the room state is re-read with GetRoomInfo.
      await LobbySocket.SendAnubisRequest(OnlinePlatform.Lobby.LobbyApi.JoinRoom(roomId, reservationCode), ct);
      ct.ThrowIfCancellationRequested();
      return await GetRoomInfo(roomId, ct);
    }

    public async Task<Room> LaunchGame(Room room, CancellationToken ct) {
      // Re-reading the room after launch lets GetRoomInfo add the controller host and port once
      // the lobby reports the game as started.
      await LobbySocket.SendAnubisRequest(OnlinePlatform.Lobby.LobbyApi.LaunchGame(room.Id), ct);
      ct.ThrowIfCancellationRequested();
      return await GetRoomInfo(room, ct);
    }

    public async Task<Room> UpdateRoom(Room room, Dictionary<string, object> updateRoomInfo = null, CancellationToken ct = default(CancellationToken)) {
      await LobbySocket.SendAnubisRequest(OnlinePlatform.Lobby.LobbyApi.UpdateRoom(room.Id, updateRoomInfo), ct);
      ct.ThrowIfCancellationRequested();
      if(room == null) {
        throw new AnubisRequestFailedException("Room in invalid state.");
      }
      // Applies the update to the caller's Room object before refetching, so the passed instance
      // reflects it too; the returned Room is a new object.
      room.Update(updateRoomInfo);
      return await GetRoomInfo(room, ct);
    }

    public async Task<Room> UpdateRoom(Room room, JObject updateRoomInfo, CancellationToken ct = default(CancellationToken)) {
      await LobbySocket.SendAnubisRequest(OnlinePlatform.Lobby.LobbyApi.UpdateRoom(room.Id, updateRoomInfo), ct);
      ct.ThrowIfCancellationRequested();
      if(room == null) {
        throw new AnubisRequestFailedException("Room in invalid state.");
      }
      room.Update(updateRoomInfo);
      return await GetRoomInfo(room, ct);
    }

    public async Task<Room> UpdateUser(Room room, Credential credential, Dictionary<string, object> updateRoomUserInfo = null, CancellationToken ct = default(CancellationToken)) {
      // Unlike UpdateRoom, this does not change the passed room locally; only the refetched Room
      // carries the user change.
      await LobbySocket.SendAnubisRequest(OnlinePlatform.Lobby.LobbyApi.UpdateUser(room.Id, credential, updateRoomUserInfo), ct);
      ct.ThrowIfCancellationRequested();
      if(room == null) {
        throw new AnubisRequestFailedException("Room in invalid state.");
      }
      return await GetRoomInfo(room, ct);
    }

    public async Task<Room> UpdateUser(Room room, Credential credential, JObject updateRoomUserInfo, CancellationToken ct = default(CancellationToken)) {
      await LobbySocket.SendAnubisRequest(OnlinePlatform.Lobby.LobbyApi.UpdateUser(room.Id, credential, updateRoomUserInfo), ct);
      ct.ThrowIfCancellationRequested();

      if(room == null) {
        throw new AnubisRequestFailedException("Room in invalid state.");
      }
      return await GetRoomInfo(room, ct);
    }

    public async Task<Room> UpdateUser(Room room, RoomUser user, CancellationToken ct) {
      await LobbySocket.SendAnubisRequest(OnlinePlatform.Lobby.LobbyApi.UpdateUser(room.Id, user), ct);
      ct.ThrowIfCancellationRequested();
      if(room == null) {
        throw new AnubisRequestFailedException("Room in invalid state.");
      }
      return await GetRoomInfo(room, ct);
    }

    public async Task LeaveRoom(Room room, CancellationToken ct) {
      // Returns nothing, and no room is fetched after leaving.
      await LobbySocket.SendAnubisRequest(OnlinePlatform.Lobby.LobbyApi.LeaveRoom(room.Id), ct);
      ct.ThrowIfCancellationRequested();
    }

    public async Task DeleteRoom(Room room, CancellationToken ct) {
      await LobbySocket.SendAnubisRequest(OnlinePlatform.Lobby.LobbyApi.DeleteRoom(room.Id), ct);
      ct.ThrowIfCancellationRequested();
    }

    /// <summary>
    /// Convenience overload that refetches by the room's Id.
    /// </summary>
    public async Task<Room> GetRoomInfo(Room room, CancellationToken ct) {
      return await GetRoomInfo(room.Id, ct);
    }

    public async Task<Room> GetRoomInfo(string roomId, CancellationToken ct) {
      var response = await LobbySocket.SendAnubisRequest(OnlinePlatform.Lobby.LobbyApi.GetRoomInfo(roomId), ct);
      ct.ThrowIfCancellationRequested();

      // Get controller info for started games
      if(response["room"]["game_started"].ToObject<bool>()) {
        var controllerResponse = await LobbySocket.SendAnubisRequest(OnlinePlatform.Lobby.LobbyApi.GetGameController(roomId), ct);
        ct.ThrowIfCancellationRequested();

        response["room"]["controller_host"] = controllerResponse["controller_host"];
        response["room"]["controller_tcp_port"] = controllerResponse["controller_tcp_port"];
      }

      return new Room(response["room"]);
    }

    /// <summary>
    /// Pumps each existing socket; tempSocket is included so that a login in progress is serviced
    /// too.
    /// </summary>
    public void Update() {
      if(tempSocket != null) {
        tempSocket.Update();
      }
      if(lobbySocket != null) {
        lobbySocket.Update();
      }
    }

    /// <summary>
    /// Guard used by every request method: without a finished Login it throws
    /// AnubisRequestFailedException before any request is sent.
    /// </summary>
    protected AnubisClientSocket LobbySocket {
      get {
        if(!IsLoggedIn) {
          throw new AnubisRequestFailedException("Not logged in lobby or invalid socket.");
        }
        return lobbySocket;
      }
    }

    /// <summary>
    /// Passed to each new socket and used for the federation lookup in Login.
    /// </summary>
    protected Session Session {
      get;
      set;
    }

  }
}
