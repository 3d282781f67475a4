/*
 * Subscribes the session to chat rooms or channels and asks the server to list rooms and channels.
 * Each method builds a request through ChatApi, sends it with Session.JsonRequest and disposes it
 * when done. The subscribe methods wrap the returned JSON object and server date in a ChatRoom
 * tagged Channel or Room, and return null on any failure.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Ixtarex.Logs;

namespace Ixtarex.OnlinePlatform {

public class ChatService : Service
{
	/// <summary>
	/// Subscribes the room.
	/// </summary>
	/// <param name="channel">Channel to subscribe.</param>
	/// <param name="language">Language.</param>
	/// <param name="ct">Ct.</param>
	public async Task<ChatRoom> SubscribeToChannel(string channel, string language, string reconnectKey = null, CancellationToken ct = default(CancellationToken))
	{
		ChatRoom chatRoom = null;

		// reconnectKey may be null and is passed through unchanged; the using block disposes the
		// request after the ChatRoom is built or the error is logged.
		using(var request = ChatApi.SubscribeToChannel(Session, channel, language, reconnectKey))
		{
			JObject jObject = null;
			JsonResponse jsonResponse = null;

			try
			{
				jsonResponse = await Session.JsonRequest(request, ct);
				// If the response token is not a JSON object, jObject stays null and is still
				// handed to ChatRoom below.
				jObject = jsonResponse.Token as JObject;
			}
			catch(System.Exception e)
			{
				// Any exception from sending or reading is logged with the arguments and
				// swallowed, so callers must treat a null result as failure.
				Log.Error("ChatService.SubscribeToChannel(room:" + channel + ", language:" + language + ", reconnectKey:" + reconnectKey, "ChatService", exception: e);
				return null;
			}

			chatRoom = new ChatRoom(Session, jsonResponse.Date, jObject, ChannelType.Channel, channel, language);
		}

		return chatRoom;
	}

	/// <summary>
	/// Subscribes the room.
	/// </summary>
	/// <param name="room">Room to subscribe.</param>
	/// <param name="language">Language you want to subscribe.</param>
	/// <param name="ct">Ct.</param>
	public async Task<ChatRoom> SubscribeToRoom(string room, string language, string reconnectKey = null, CancellationToken ct = default(CancellationToken))
	{
		ChatRoom chatRoom = null;

		using(var request = ChatApi.SubscribeToRoom(Session, room, language, reconnectKey))
		{
			JObject jObject = null;
			JsonResponse jsonResponse = null;

			try
			{
				jsonResponse = await Session.JsonRequest(request, ct);
				jObject = jsonResponse.Token as JObject;
			}
			catch(System.Exception e)
			{
				Log.Error("ChatService.SubscribeToRoom(room:" + room + ", language:" + language + ", reconnectKey:" + reconnectKey, "ChatService", exception: e);
				return null;
			}

			// Same flow as SubscribeToChannel, but the result is tagged ChannelType.Room and
			// carries the room name.
			chatRoom = new ChatRoom(Session, jsonResponse.Date, jObject, ChannelType.Room, room, language);
		}

		return chatRoom;
	}

	/// <summary>
	/// List of all rooms
	/// </summary>
	/// <param name="ct">Ct.</param>
	public async Task ListRooms(CancellationToken ct)
	{
		using(var request  = ChatApi.ListRooms(Session))
		{
			// Unlike the subscribe methods, errors here are not caught and reach the caller.
			await Session.JsonRequest(request, ct);
		}
	}

	/// <summary>
	/// List of all channels
	/// </summary>
	/// <param name="ct">Ct.</param>
	public async Task ListChannels(CancellationToken ct)
	{
		using(var request  = ChatApi.ListChannels(Session))
		{
			await Session.JsonRequest(request, ct);
		}
	}

}

}
