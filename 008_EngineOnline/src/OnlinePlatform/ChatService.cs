using EngineOnline.OnlinePlatform;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EngineOnline.OnlinePlatform
{
    public class ChatService : Service
    {
        /// <summary>
        /// Subscribe to a channel to read and send messages via the channel.
        /// </summary>
        /// <param name="channel">Channel name</param>
        /// <param name="language">Any valid ISO 3166-1 alpha-2 country codes (see <see href="https://en.wikipedia.org/wiki/ISO_3166-1_alpha-2"></see>)</param>
        /// <param name="reconnectKey">If reconnecting after a disconnect, use it to determine if you can access the old chat room, to avoid having to fetch all old messages</param>
        public async Task<ChatRoom> SubscribeToChannel(string channel, string language, string reconnectKey = null, CancellationToken ct = default)
        {
            using (var request = ChatApi.SubscribeToChannel(this.Session, channel, language, reconnectKey))
            {
                JObject chatRoomData;
                JsonResponse response;
                // Any failure, including cancellation, is swallowed and returned as null, so
                // callers cannot tell a failure from a cancellation.
                try
                {
                    response = await this.Session.JsonRequest(request, ct);
                    chatRoomData = response.Token as JObject;
                } catch (Exception)
                {
                    return null;
                }
                
                // Uses the response Date so the room's time reference comes from the server clock
                // rather than the device clock.
                return new ChatRoom(this.Session, response.Date, chatRoomData, ChannelType.Channel, channel, language);
            }
        }

        public async Task<ChatRoom> SubscribeToRoom(string room, string language, string reconnectKey = null, CancellationToken ct = default)
        {
            using (var request = ChatApi.SubscribeToRoom(this.Session, room, language, reconnectKey))
            {
                JObject chatRoomData;
                JsonResponse response;
                // Same rule as for channels: every exception becomes a null return.
                try
                {
                    response = await this.Session.JsonRequest(request, ct);
                    chatRoomData = response.Token as JObject;
                }
                catch (Exception)
                {
                    return null;
                }

                return new ChatRoom(this.Session, response.Date, chatRoomData, ChannelType.Room, room, language);
            }
        }

        /// <summary>
        /// Lists the chat room names along with the member count
        /// </summary>
        public async Task ListRooms(CancellationToken ct)
        {
            using (var request = ChatApi.ListRooms(this.Session))
            {
                // The parsed result is discarded; only the request's side effect and any failure
                // reach the caller.
                var response = await this.Session.JsonRequest(request, ct);
                var chatRoomsNames = response.Token as JObject;
            }
        }

        /// <summary>
        /// Lists the chat channel names along with the member count
        /// </summary>
        public async Task ListChannels(CancellationToken ct)
        {
            using (var request = ChatApi.ListChannels(this.Session))
            {
                var response = await this.Session.JsonRequest(request, ct);
                var chatChannelNames = response.Token as JObject;
            }
        }
    }
}
