using Ixtarex.Collections;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using EngineOnline.OnlinePlatform;

namespace EngineOnline.OnlinePlatform
{
	/// <summary>
	/// Represents a user in chat and contains chat-specific information
	/// </summary>
	public class ChatUser : ICustomProperties, INotifyPropertyChanged
	{
        private Credential credential;
		[JsonProperty(PropertyName = "credential")]
		public Credential Credential
		{
			get { return credential; }
			// Raises PropertyChanged only when the new credential differs under the default
			// equality comparer, so assigning an equal value fires no notification.
			set { if (!EqualityComparer<Credential>.Default.Equals(value, credential)) { credential = value; OnPropertyChanged(nameof(Credential)); } }
        }

        private string nickname;
		[JsonProperty(PropertyName = "nickname")]
		public string Nickname
		{
			get { return nickname; }
			// Ordinal string comparison, so a change in letter case alone still counts as a change
			// and raises the event.
			set { if (nickname != value) { nickname = value; OnPropertyChanged(nameof(Nickname)); } }
        }

        private string avatarUrl;
		[JsonProperty(PropertyName = "avatar")]
		public string AvatarUrl
		{
			get { return avatarUrl; }
			set { if (avatarUrl != value) { avatarUrl = value; OnPropertyChanged(nameof(AvatarUrl)); } }
        }

        private CustomProperties customProperties;
        public CustomProperties CustomProperties
		{
			get { return customProperties; }
			// Unhooks the old bag before swapping, so a replaced bag no longer forwards its
			// changes to this user's subscribers.
			protected set { if (value != customProperties) { if (customProperties != null) { customProperties.PropertyChanged -= OnCustomPropertyChanged; }
                                                             // The bag's PropertyChanged is forwarded through
                                                             // this user's current handlers, so subscribers
                                                             // added to the user later are also reached.
                                                             customProperties = value; if (customProperties != null) { customProperties.PropertyChanged += OnCustomPropertyChanged; } } }
		}

		public ChatUser()
		{
			// Runs the protected setter, so the default bag is hooked up the same way as any later
			// replacement.
			this.CustomProperties = new CustomProperties();
		}

		/// <summary>
		/// The null-conditional invoke lets this run with no subscribers.
		/// </summary>
		protected void OnPropertyChanged(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }

		private void OnCustomPropertyChanged(object sender, PropertyChangedEventArgs e) { PropertyChanged?.Invoke(sender, e); }
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Builds the user payload sent with chat messages. The credential is left out, so only the
		/// nickname, the avatar and the custom fields are included.
		/// </summary>
		public JObject ToJson()
		{
			var json = new JObject();

			// The nickname is always written, even when null, so the key is always present.
			json.Add("nickname", Nickname);
			// Empty or null avatars are left out rather than sent as empty values.
			if (!string.IsNullOrEmpty(AvatarUrl))
				json.Add("avatar", AvatarUrl);

			// Custom keys are written with a leading underscore so they cannot clash with
			// "nickname" or "avatar". For example "level" becomes "_level", while "_rank" stays
			// "_rank".
			foreach (var customVar in this.CustomProperties)
			{
				// An ordinal check, so the result does not depend on the current culture. If both
				// "x" and "_x" are present, JObject.Add throws on the duplicate key.
				if (customVar.Key.StartsWith("_", System.StringComparison.Ordinal))
				json.Add(customVar.Key, JToken.FromObject(customVar.Value));
				else json.Add("_"+customVar.Key, JToken.FromObject(customVar.Value));
			}
			return json;
		}

		public override string ToString()
		{
			// Compact JSON, because this string becomes the "user" request parameter when messages
			// are sent.
			return Json.ToCompactString(ToJson());
		}
	}
}

namespace EngineOnline.OnlinePlatform
{
	using Ixtarex.Collections;
	using System.Collections.Generic;
	using System.Net.Http;

	/// <summary>
	/// Provides wrappers for the Group Chat API endpoints
	/// </summary>
	public static class ChatApi
	{
		/// <summary>
		/// Subscribes to chat in the specified channel. <br />
		/// This endpoint will create subscription to chat websocket channel.
		/// </summary>
		/// <param name="session">The session object</param>
		/// <param name="channel">The chat channel to subscribe to</param>
		/// <returns>The request message</returns>
        public static FedRequestMessage SubscribeToChannel(Session session, string channel, string language, string reconnectKey)
		{
			var path = $"chat/channels/{channel}/subscribe";

			var request = new FedRequestMessage(OnlineService.GroupChat, path, session, "chat");
			request.Method = HttpMethod.Post;
			// The indexer always sets "language". TryAdd is used for "reconnect_key" so that it
			// can be left out when not given.
			request.Parameters["language"] = language;
			request.Parameters.TryAdd("reconnect_key", reconnectKey);

			return request;
		}

		/// <summary>
		/// Subscribes to chat in the specified room. <br />
		/// This endpoint will create subscription to chat websocket channel.
		/// </summary>
		/// <param name="session">The session object</param>
		/// <param name="room">The chat room to subscribe to</param>
		/// <returns>The request message</returns>
		public static FedRequestMessage SubscribeToRoom(Session session, string room, string language, string reconnectKey)
		{
			var path = $"chat/rooms/{room}/subscribe";

			var request = new FedRequestMessage(OnlineService.GroupChat, path, session, "chat");
			request.Method = HttpMethod.Post;
			request.Parameters["language"] = language;
			request.Parameters.TryAdd("reconnect_key", reconnectKey);

			return request;
		}

		/// <summary>
		/// Listen to messages being sent to the specified channel or room. <br />
		/// This endpoint will return the websocket url to be used to listen to websocket channel.
		/// It is needed to call SubscribeToChannel or SubscribeToRoom before calling this endpoint.
		/// </summary>
		/// <param name="session">The session object</param>
		/// <param name="listenUrl">The returned url from subscribe call</param>
		/// <returns>The request message</returns>
		public static FedRequestMessage Listen(Session session, string listenUrl)
		{
			// Uses the absolute URL returned by the subscribe call instead of a service path, so
			// SubscribeToChannel or SubscribeToRoom must run first.
			var request = new FedRequestMessage(url: listenUrl, session: session, scope: "chat");
			request.Method = HttpMethod.Get;

			return request;
		}

		/// <summary>
		/// Sends the specified message to the specified channel or room. <br />
		/// This endpoint is used to send the messages to the channel or room.
		/// It is needed to call either SubscribeToChannel or SubscribeToRoom before calling this endpoint.
		/// </summary>
		/// <param name="session">The session object</param>
		/// <param name="commandUrl">The command url returned from subscribe response</param>
		/// <param name="sender">The chat user that sends the message</param>
		/// <param name="message">The message to be sent</param>
		/// <param name="customParams">Optional customized parameters to be appended to the message</param>
		/// <returns>The request message</returns>
		public static FedRequestMessage SendMessage(Session session, string commandUrl, ChatUser sender, string message, Dictionary<string, object> customParams)
		{
			var request = new FedRequestMessage(url: commandUrl, session: session, scope: "chat");
			request.Method = HttpMethod.Post;
			request.Parameters["msg"] = message;
			// The sender goes over the wire as compact JSON from ChatUser.ToJson, so its
			// credential is not part of this field.
			request.Parameters["user"] = sender.ToString();
			request.Parameters.AddCustomFields(customParams, true, null);

			return request;
		}

		/// <summary>
		/// Sends the specified message to the specified user. <br />
		/// This endpoint is used to send direct messages to the user.
		/// It is needed to call either SubscribeToChannel or SubscribeToRoom before calling this endpoint.
		/// </summary>
		/// <param name="session">The session object</param>
		/// <param name="commandUrl">The command url returned from subscribe response</param>
		/// <param name="sender">The chat user that sends the message</param>
		/// <param name="message">The message to be sent</param>
		/// <param name="recipient">The chat user that will receive the message</param>
		/// <param name="customParams">Optional customized parameters to be appended to the message</param>
		/// <returns>The request message</returns>
		public static FedRequestMessage SendPrivateMessage(Session session, string commandUrl, ChatUser sender, string message, Credential recipient, Dictionary<string, object> customParams)
		{
			// The credential is URL-encoded because it becomes a path segment under the command
			// URL.
			var encodedcredential = recipient.ToUrlEncodedString();
			// Example: a commandUrl of ".../cmd" and a recipient encoded as "a%3Ab" give
			// ".../cmd/members/a%3Ab".
			var url = $"{commandUrl}/members/{encodedcredential}";
			var request = new FedRequestMessage(url: url, session: session, scope: "chat");
			request.Method = HttpMethod.Post;
			request.Parameters["msg"] = message;
			request.Parameters["user"] = sender.ToString();
			request.Parameters.AddCustomFields(customParams, true, null);

			return request;
		}

		/// <summary>
		/// Sends the invitation for another player to join the same channel or room. <br />
		/// It is needed to call either SubscribeToChannel or SubscribeToRoom before calling this endpoint. 
		/// </summary>
		/// <param name="session">The session object</param>
		/// <param name="commandUrl">The command url returned from subscribe response</param>
		/// <param name="recipient">The chat user that will receive the invitation</param>
		/// <returns>The request message</returns>
		public static FedRequestMessage SendInvitation(Session session, string commandUrl, Credential recipient)
		{
			var url = $"{commandUrl}/invite";
			var request = new FedRequestMessage(url: url, session: session, scope: "chat");
			request.Method = HttpMethod.Post;
			// The credential object itself is stored here, not its URL-encoded string form.
			request.Parameters["recipient"] = recipient;

			return request;
		}

		/// <summary>
		/// Reports chat player from a chat channel or room. <br />
		/// This endpoint is used to report messages from the chat.
		/// </summary>
        /// <param name="session">The session object</param>
        /// <param name="sender">The user that reports the player</param>
		/// <param name="reported">The user that is reported</param>
        /// <param name="clientId">The game client id</param>
		/// <param name="language">The language (i.e. "en")</param>
        /// <param name="channelType">The channel type</param>
        /// <param name="channelName">The name of the channel</param>
		/// <param name="reportType">The type of the report</param>
		/// <param name="reportDescription">The description of the report</param>
		///<param name="history">The log of the messages</param>
        /// <returns>The request message</returns>
        public static FedRequestMessage ReportUser(Session session, ChatUser sender, ChatUser reported, string clientId, string language, ChannelType channelType, string channelName, ReportType reportType, string reportDescription, System.Collections.Generic.SortedSet<ChatMessage> history)
		{
			// Absolute URL to a separate reporting endpoint, not a path under the GroupChat
			// service.
			var url = "https://cmt.example:443/api/index.php";

            var request = new FedRequestMessage(OnlineService.GroupChat, url, session, "chat");
			request.Method = HttpMethod.Post;
            request.Parameters["client_id"] = clientId;
			request.Parameters["language"] = language;
			// The explicit casts to string mean the credentials are sent in their string form.
			request.Parameters["complainer_credential"] = (string)sender.Credential;
			request.Parameters["complainer_nickname"] = sender.Nickname;
			request.Parameters["reported_user_credential"] = (string)reported.Credential;
			request.Parameters["reported_user_nickname"] = reported.Nickname;
			// The enums are sent as their numeric values, so renumbering ChannelType or ReportType
			// changes what the server receives.
			request.Parameters["channel_type"] = ((int)channelType).ToString();
            request.Parameters["channel_name"] = channelName;
			request.Parameters["report_type"] = ((int)reportType).ToString();
			request.Parameters["report_description"] = reportDescription;
			// The history is sent as one compact JSON array string inside a single form field.
			request.Parameters["chat_log"] = Json.ToCompactString(ToJson(history, channelName));
            return request;
        }

		/// <summary>
		/// Turns the message history into a JSON array, one object per message, in the order of the
		/// underlying sorted set. Every entry is tagged with the same channel name.
		/// </summary>
		private static JArray ToJson(this System.Collections.Generic.SortedSet<ChatMessage> history, string channelName)
		{
			var json = new JArray();
			// Enumerates the set as is, so messages come out in the set's
			// comparer order.
			foreach (var message in history)
			{
				var jsonMessage = new JObject();
				jsonMessage.Add("channel", channelName);
                jsonMessage.Add("message", message.Message);
                // A message with no sender produces null nickname and credential values instead of
                // throwing.
                jsonMessage.Add("nickname", message.Sender?.Nickname);
				// Only Sender is null-guarded here; Credential is not, so a sender without a
				// credential throws.
				jsonMessage.Add("credential", message.Sender?.Credential.ToString());
				jsonMessage.Add("timestamp", message.DateSent);
				jsonMessage.Add("messageId", message.Id);
				json.Add(jsonMessage);
			}
			
			return json;
		}

		/// <summary>
		/// Lists users in the specified channel or room. <br />
		/// It is needed to call SubscribeToChannel or SubscribeToRoom before calling this endpoint. <br />
		/// This endpoint returns list of users that are currently in the channel or room.
		/// </summary>
		/// <param name="session">The session object</param>
		/// <param name="commandUrl">The command url returned from SubscribeToChannel or SubscribeToRoom</param>
		/// <param name="offset">The offset of data</param>
		/// <param name="limit">The limit of data per request</param>
		/// <returns>The request message</returns>
		public static FedRequestMessage ListUsers(Session session, string commandUrl, int offset = 0, int limit = 100)
		{
			var url = $"{commandUrl}/members";
			// Member listing and all of the moderation calls below need the "chat_admin" scope,
			// not "chat".
			var request = new FedRequestMessage(url: url, session: session, scope: "chat_admin");
			request.Method = HttpMethod.Get;
			// Example: the defaults of offset 0 and limit 100 return the first 100 members. The
			// next page is offset 100.
			request.Parameters["offset"] = offset.ToString();
			request.Parameters["limit"] = limit.ToString();

			return request;
		}

		/// <summary>
		/// Kicks user in the specified channel or room for specified duration. <br />
		/// It is needed to call SubscribeToChannel or SubscribeToRoom before calling this endpoint. <br />
		/// This endpoint will disable the posting permission of the user in the specified channel or room for specified duration.
		/// </summary>
		/// <param name="session">The session object</param>
		/// <param name="commandUrl">The command url returned from SubscribeToChannel or SubscribeToRoom</param>
		/// <param name="userToKick">The user to be kicked</param>
		/// <param name="reason">Optional reason for the kick.</param>
		/// <param name="durationInSeconds">Duration of the kick in seconds. Default value is 86400 seconds (1 day)</param>
		/// <returns>The request message</returns>
		public static FedRequestMessage KickUser(Session session, string commandUrl, Credential userToKick, string reason, int? durationInSeconds = 86400)
		{
			var encodedCredential = userToKick.ToUrlEncodedString();
			var url = $"{commandUrl}/members/{encodedCredential}/kick";
			var request = new FedRequestMessage(url: url, session: session, scope: "chat_admin");
			request.Method = HttpMethod.Post;
			request.Parameters.TryAdd("reason", reason);
			// Sent under the name "limit", which carries the duration in seconds. Passing null for
			// the duration or the reason leaves that field out because TryAdd is used.
			request.Parameters.TryAdd("limit", durationInSeconds);

			return request;
		}

		/// <summary>
		/// Unkicks user in the specified channel or room. <br />
		/// It is needed to call SubscribeToChannel or SubscribeToRoom before calling this endpoint. <br />
		/// This endpoint will remove the kick to allow the user to be able to post again.
		/// </summary>
		/// <param name="session">The session object</param>
		/// <param name="commandUrl">The command url returned from SubscribeToChannel or SubscribeToRoom</param>
		/// <param name="userToUnkick">The user to be unkicked</param>
		/// <returns>The request message</returns>
		public static FedRequestMessage UnkickUser(Session session, string commandUrl, Credential userToUnkick)
		{
			var encodedCredential = userToUnkick.ToUrlEncodedString();
			var url = $"{commandUrl}/members/{encodedCredential}/unkick";
			var request = new FedRequestMessage(url: url, session: session, scope: "chat_admin");
			request.Method = HttpMethod.Post;

			return request;
		}

		/// <summary>
		/// Mutes user in the specified channel or room. <br />
		/// It is needed to call SubscribeToChannel or SubscribeToRoom before calling this endpoint. <br />
		/// This endpoint will disable the receiving permission of the user in the specified channel or room for specified duration.
		/// </summary>
		/// <param name="session">The session object</param>
		/// <param name="commandUrl">The command url returned from SubscribeToChannel or SubscribeToRoom</param>
		/// <param name="userToMute">The user to be muted</param>
		/// <param name="reason">Optional reason for the mute.</param>
		/// <param name="durationInSeconds">Duration of the mute in seconds. Default value is 86400 seconds (1 day)</param>
		/// <returns>The request message</returns>
		public static FedRequestMessage MuteUser(Session session, string commandUrl, Credential userToMute, string reason, int? durationInSeconds = 86400)
		{
			var encodedCredential = userToMute.ToUrlEncodedString();
			var url = $"{commandUrl}/members/{encodedCredential}/mute";
			var request = new FedRequestMessage(url: url, session: session, scope: "chat_admin");
			request.Method = HttpMethod.Post;
			request.Parameters.TryAdd("reason", reason);
			// Same as kick: the duration travels as "limit", and null leaves it out.
			request.Parameters.TryAdd("limit", durationInSeconds);

			return request;
		}

		/// <summary>
		/// Unmutes user in the specified channel or room. <br />
		/// It is needed to call SubscribeToChannel or SubscribeToRoom before calling this endpoint. <br />
		/// This endpoint will remove the mute to allow the user to be able to receive messages again.
		/// </summary>
		/// <param name="session">The session object</param>
		/// <param name="commandUrl">The command url returned from SubscribeToChannel or SubscribeToRoom</param>
		/// <param name="userToUnmute">The user to be unmuted</param>
		/// <returns>The request message</returns>
		public static FedRequestMessage UnmuteUser(Session session, string commandUrl, Credential userToUnmute)
		{
			var encodedCredential = userToUnmute.ToUrlEncodedString();
			var url = $"{commandUrl}/members/{encodedCredential}/unmute";
			var request = new FedRequestMessage(url: url, session: session, scope: "chat_admin");
			request.Method = HttpMethod.Post;

			return request;
		}

		/// <summary>
		/// Lists the rooms. <br />
		/// This endpoint returns list of chat rooms that each contains room id, description, status, members count 
		/// and number of users that reached room capacity limit.
		/// </summary>
		/// <param name="session">The session object</param>
		/// <returns>The request message</returns>
		public static FedRequestMessage ListRooms(Session session)
		{
			var path = $"chat/rooms";

			var request = new FedRequestMessage(OnlineService.GroupChat, path, session, "chat_admin");
			request.Method = HttpMethod.Get;

			return request;
		}

		/// <summary>
		/// Lists the channels. <br />
		/// This endpoint returns list of chat channels that each contains channel id, description, status, members count 
		/// and number of users that reached channel capacity limit.
		/// </summary>
		/// <param name="session">The session object</param>
		/// <returns>The request message</returns>
		public static FedRequestMessage ListChannels(Session session)
		{
			var path = $"chat/channels";

			var request = new FedRequestMessage(OnlineService.GroupChat, path, session, "chat_admin");
			request.Method = HttpMethod.Get;

			return request;
		}
	}
}
