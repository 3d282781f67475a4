/*
 * Builds FedRequestMessage objects for group chat: subscribing to channels and rooms, listening,
 * sending public and private messages, invitations, abuse reports and moderator actions such as
 * listing, kicking and muting members. Nothing is sent here; each method only sets the URL, HTTP
 * method and parameters, then returns the request to the caller. Subscribe and list calls name the
 * GroupChat service with a relative path. Listen, send, invite, kick and mute take a
 * caller-supplied URL and append a member or action suffix to it. ReportUser serialises the
 * message history through the private ToJson extension at the end of the class.
 */
using System.Collections.Generic;
using System.Net.Http;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static Ixtarex.Logs.Log;
using static Ixtarex.OnlinePlatform.RequestValueExtensions;


namespace Ixtarex.OnlinePlatform
{
    public static class ChatApi
    {
        /// <summary>
        /// The channel name goes straight into the path, so "lobby" yields
        /// chat/channels/lobby/subscribe. Language is always set through the initializer, while the
        /// reconnect key goes through TryAdd rather than the indexer.
        /// </summary>
        public static FedRequestMessage SubscribeToChannel(Session session, string channel, string language, string reconnectKey)
        {
            var commandUrl = $"chat/channels/{channel}/subscribe";
            var request = new FedRequestMessage(OnlineService.GroupChat, commandUrl, session, "chat")
            {
                Method = HttpMethod.Post,
                Parameters =
                {
                    ["language"] = language
                }
            };
            request.Parameters.TryAdd("reconnect_key", reconnectKey);
            return request;
        }

        /// <summary>
        /// Mirrors SubscribeToChannel except for the rooms path segment, giving
        /// chat/rooms/{room}/subscribe with the same language and reconnect_key parameters.
        /// </summary>
        public static FedRequestMessage SubscribeToRoom(Session session, string room, string language, string reconnectKey)
        {
            var commandUrl = $"chat/rooms/{room}/subscribe";
            var request = new FedRequestMessage(OnlineService.GroupChat, commandUrl, session, "chat")
            {
                Method = HttpMethod.Post,
                Parameters =
                {
                    ["language"] = language
                }
            };
            request.Parameters.TryAdd("reconnect_key", reconnectKey);
            return request;
        }

        /// <summary>
        /// Uses the constructor that takes the full listenUrl with no OnlineService, so the caller
        /// supplies the complete address; the request is a plain GET with no parameters.
        /// </summary>
        public static FedRequestMessage Listen(Session session, string listenUrl) =>
            new FedRequestMessage(listenUrl, session, "chat") {Method = HttpMethod.Get};

        /// <summary>
        /// commandUrl is used as given, and the sender is sent in its ToString form under "user".
        /// Custom parameters are merged in after msg and user.
        /// </summary>
        public static FedRequestMessage SendMessage(Session session, string commandUrl, ChatUser sender, string message,
            Dictionary<string, object> customParams)
        {
            var request = new FedRequestMessage(commandUrl, session, "chat")
            {
                Method = HttpMethod.Post,
                Parameters =
                {
                    ["msg"] = message,
                    ["user"] = sender.ToString()
                }
            };
            request.Parameters.AddCustomFields<object>(customParams, true, null);
            return request;
        }

        /// <summary>
        /// Targets one member by appending /members/ and the URL-encoded recipient to commandUrl,
        /// giving {commandUrl}/members/{encoded credential}. The body parameters match SendMessage.
        /// </summary>
        public static FedRequestMessage SendPrivateMessage(Session session, string commandUrl, ChatUser sender,
            string message, Credential recipient, Dictionary<string, object> customParams)
        {
            var recipientEncoded = recipient.ToUrlEncodedString();
            var request = new FedRequestMessage(commandUrl + "/members/" + recipientEncoded, session, "chat")
            {
                Method = HttpMethod.Post,
                Parameters =
                {
                    ["msg"] = message,
                    ["user"] = sender.ToString()
                }
            };
            request.Parameters.AddCustomFields<object>(customParams, true, null);
            return request;
        }

        /// <summary>
        /// Posts to {commandUrl}/invite with the recipient Credential object itself as the
        /// parameter value, not its string or URL-encoded form.
        /// </summary>
        public static FedRequestMessage SendInvitation(Session session, string commandUrl, Credential recipient)
        {
            var inviteUrl = commandUrl + "/invite";
            return new FedRequestMessage(inviteUrl, session, "chat")
            {
                Method = HttpMethod.Post,
                Parameters =
                {
                    ["recipient"] = recipient
                }
            };
        }

        /// <summary>
        /// Builds an abuse report against a fixed absolute endpoint rather than a relative path.
        /// Both credentials are cast to string, and the two enums are sent as their integer values
        /// in text, so a ReportType whose underlying value is 3 becomes "3". The history is
        /// flattened to a compact JSON array by ToJson, which tags every entry with channelName.
        /// </summary>
        public static FedRequestMessage ReportUser(Session session, ChatUser sender, ChatUser reported, string clientId,
            string language, ChannelType channelType,
            string channelName, ReportType reportType, string reportDescription,
            Ixtarex.Collections.SortedSet<ChatMessage> history)
        {
            var commandUrl = "https://cmt.reports.example:443/api/index.php";

            return new FedRequestMessage(OnlineService.GroupChat, commandUrl, session, "chat")
            {
                Method = HttpMethod.Post,
                Parameters =
                {
                    ["client_id"] = clientId,
                    ["language"] = language,
                    ["complainer_credential"] = (string) sender.Credential,
                    ["complainer_nickname"] = sender.Nickname,
                    ["reported_user_credential"] = (string) reported.Credential,
                    ["reported_user_nickname"] = reported.Nickname,
                    ["channel_type"] = ((int) channelType).ToString(),
                    ["channel_name"] = channelName,
                    ["report_type"] = ((int) reportType).ToString(),
                    ["report_description"] = reportDescription,
                    ["chat_log"] = history.ToJson(channelName).ToCompactString()
                }
            };
        }

        /// <summary>
        /// Paged member listing built with "chat_admin" as the fourth argument; with the defaults,
        /// the parameters are offset "0" and limit "100".
        /// </summary>
        public static FedRequestMessage ListUsers(Session session, string commandUrl, int offset = 0,
            int limit = 100)
        {
            return new FedRequestMessage(commandUrl + "/members", session, "chat_admin")
            {
                Method = HttpMethod.Get,
                Parameters =
                {
                    ["offset"] = offset.ToString(),
                    ["limit"] = limit.ToString()
                }
            };
        }

        /// <summary>
        /// The default duration is 24 * 3600 = 86400 seconds, one day, and it is sent under "limit"
        /// alongside the reason. Passing null for the duration hands null to TryAdd instead of a
        /// number.
        /// </summary>
        public static FedRequestMessage KickUser(Session session, string commandUrl, Credential userToKick, string reason,
            int? durationInSeconds = 24 * 3600)
        {
            var encodedUser = userToKick.ToUrlEncodedString();
            var kickUrl = commandUrl + "/members/" + encodedUser + "/kick";
            var request = new FedRequestMessage(kickUrl, session, "chat_admin")
            {
                Method = HttpMethod.Post
            };
            request.Parameters.TryAdd("reason", reason);
            request.Parameters.TryAdd("limit", durationInSeconds);
            return request;
        }

        /// <summary>
        /// Counterpart of KickUser on the same member path, ending in /unkick and carrying no
        /// parameters.
        /// </summary>
        public static FedRequestMessage UnkickUser(Session session, string commandUrl, Credential userToUnkick)
        {
            var encodedUser = userToUnkick.ToUrlEncodedString();
            var unkickUrl = commandUrl + "/members/" + encodedUser + "/unkick";
            return new FedRequestMessage(unkickUrl, session, "chat_admin")
            {
                Method = HttpMethod.Post
            };
        }

        /// <summary>
        /// Same path shape and parameters as KickUser, but with a /mute suffix; the default limit
        /// is again 86400 seconds.
        /// </summary>
        public static FedRequestMessage MuteUser(Session session, string commandUrl, Credential userToMute,
            string reason, int? durationInSeconds = 24 * 3600)
        {
            var encodedUser = userToMute.ToUrlEncodedString();
            var muteUrl = commandUrl + "/members/" + encodedUser + "/mute";
            var request = new FedRequestMessage(muteUrl, session, "chat_admin")
            {
                Method = HttpMethod.Post
            };
            request.Parameters.TryAdd("reason", reason);
            request.Parameters.TryAdd("limit", durationInSeconds);
            return request;
        }

        public static FedRequestMessage UnmuteUser(Session session, string commandUrl, Credential userToUnmute)
        {
            var encodedUser = userToUnmute.ToUrlEncodedString();
            var unmuteUrl = commandUrl + "/members/" + encodedUser + "/unmute";
            return new FedRequestMessage(unmuteUrl, session, "chat_admin")
            {
                Method = HttpMethod.Post
            };
        }

        /// <summary>
        /// Admin listing of rooms on the GroupChat service; ListChannels differs only in the path.
        /// </summary>
        public static FedRequestMessage ListRooms(Session session)
        {
            var commandUrl = "chat/rooms";
            return new FedRequestMessage(OnlineService.GroupChat, commandUrl, session, "chat_admin")
            {
                Method = HttpMethod.Get
            };
        }

        public static FedRequestMessage ListChannels(Session session)
        {
            var commandUrl = "chat/channels";
            return new FedRequestMessage(OnlineService.GroupChat, commandUrl, session, "chat_admin")
            {
                Method = HttpMethod.Get
            };
        }

        /// <summary>
        /// Turns each message into an object with channel, message, nickname, credential, timestamp
        /// and messageId, in the order the cast set enumerates them. A message with a null Sender
        /// gets null nickname and credential instead of throwing. An empty history yields an empty
        /// array.
        /// </summary>
        private static JArray ToJson(this Ixtarex.Collections.SortedSet<ChatMessage> history, string channelName)
        {
            var messageLog = new JArray();
            foreach (var message in (SortedSet<ChatMessage>) history)
            {
                messageLog.Add(new JObject
                {
                    new JProperty("channel", channelName),
                    new JProperty("message", message.Message),
                    new JProperty("nickname", message.Sender?.Nickname),
                    new JProperty("credential", message.Sender?.Credential.ToString()),
                    new JProperty("timestamp", message.DateSent),
                    new JProperty("messageId", message.Id)
                });
            }

            return messageLog;
        }
    }
}
