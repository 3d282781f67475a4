/*
 * Keeps one chat channel's state and streams its events. The constructor takes the command and
 * listen URLs from a server JObject. StartListening opens a long-lived response on the listen URL
 * and reads it one line at a time. Each JSON line is routed by its "type" to update room info,
 * store a message, or end listening with a disconnect state. Send, report and moderation calls
 * build requests through ChatApi against CommandUrl and send them through the Session.
 * StopListening cancels the source that StartListening links into its own token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using System.IO;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Ixtarex.Util;
using Ixtarex.Collections;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// Rooms come from two places. The session-data constructor builds them for real use.
    /// ToObject&lt;ChatRoom&gt; builds them from room_info lines through the parameterless
    /// constructor, and those objects only carry their JSON-mapped values until MergeRooms copies
    /// them.
    /// </summary>
    public class ChatRoom
    {
        public delegate void ChangedHandler(ChatRoom sender);
        public delegate void ChatMessageReceivedDelegate(ChatRoom sender, ChatMessage message);

        // Sub Types
        public const string SubType = "_sub_type";
        public const string SubTypeMessage = "Message";
        public const string SubTypeNotification = "Notification";

        /// <summary>
        /// Shared by all rooms and bumped only by the session-data constructor. Rooms made by the
        /// parameterless constructor keep InstanceId 0.
        /// </summary>
        private static int IdCounter = 0;

        private int InstanceId;

        public string LogCategory => $"ChatRoom{InstanceId}";
        /// <summary>
        /// With InstanceId 3 and ChannelName "general" this gives "ChatRoom3_general". With a null
        /// or empty name it falls back to "ChatRoom3".
        /// </summary>
        public string LogChannel => !string.IsNullOrEmpty(ChannelName) ? $"{LogCategory}_{ChannelName}" : LogCategory;

        /// <summary>
        /// SendMessage passes each outgoing text through Truncate with this limit before recording
        /// and sending it.
        /// </summary>
        public const int MaxCharactersInMessage = 256;
        /// <summary>
        /// ParseMessage removes the first entry in sort order whenever an add pushes the count
        /// above 100. MergeRoomsFromDisconnection adds without this trim.
        /// </summary>
        public const int MaxMessages = 100;

        [SerializeIgnore]
        public Session Session { get; private set; }

        [JsonProperty(PropertyName = "cmd_url")]
        [SerializeIgnore]
        public string CommandUrl { get; private set; }

        /// <summary>
        /// Deserialization of room_info maps only "listen_url". The constructor also accepts
        /// "https_listen_url" and prefers it.
        /// </summary>
        [JsonProperty(PropertyName = "listen_url")]
        [SerializeIgnore]
        public string ListenUrl { get; private set; }

        [SerializeIgnore]
        [JsonProperty(PropertyName = "send_quota")]
        public int MaxSendQuotaPerPeriod { get; internal set; } = 0; // The maximum number of messages that can be sent during the time defined by SendQuotaPeriodInSeconds

        /// <summary>
        /// The frequency in seconds the room rerefreshes the #MaxSendQuotaPerPeriod
        /// </summary>
        [JsonProperty(PropertyName = "quota_period")]
        [SerializeIgnore]
        public int SendQuotaPeriodInSeconds { get; internal set; } = 0;

        /// <summary>
        /// MergeRooms copies this unconditionally, so a room_info line without "reconnect_key"
        /// resets it to null.
        /// </summary>
        [SerializeIgnore]
        [JsonProperty(PropertyName = "reconnect_key")]
        public String ReconnectKey { get; internal set; } = null;

        [SerializeIgnore]
        public ChannelType ChannelType { get; internal set; }

        /// <summary>
        /// Overwritten by every room_info merge, so a line without "num_members" sets it to 0.
        /// </summary>
        [JsonProperty(PropertyName = "num_members")]
        public int CurrentNumberOfMembers { get; protected set; } = 0;

        [JsonProperty(PropertyName = "motd")]
        public string MessageOfTheDay { get; protected set; }
        public string Language { get; protected set; }
        public string ChannelName { get; protected set; }
        /// <summary>
        /// Messages sent before this time are flagged historical in ParseMessage.
        /// MergeRoomsFromDisconnection replaces it with the old room's value.
        /// </summary>
        public DateTimeOffset ConnectedAt { get; set; }

        public event ChatMessageReceivedDelegate ChatMessageReceived;
        public event ChangedHandler Changed;
        public IEnumerable<ChatMessage> ChatMessages { get { return chatMessages.AsEnumerable(); } }

        /// <summary>
        /// True only from the moment the listen response stream is open until StartListening exits
        /// by any path.
        /// </summary>
        [SerializeIgnore]
        public bool Listening { get; private set; } = false;
        /// <summary>
        /// StopListening hands this field by ref to MoreAsync.CancelAndRenew. Each StartListening
        /// links to whatever source the field holds when it begins.
        /// </summary>
        private CancellationTokenSource listeningCancellationSource = new CancellationTokenSource();

        /// <summary>
        /// Kept in the set's sort order. ParseMessage evicts First() from it, and ReportUser sends
        /// the whole set.
        /// </summary>
        protected Ixtarex.Collections.SortedSet<ChatMessage> chatMessages = new Ixtarex.Collections.SortedSet<ChatMessage>();

        internal ChatRoom() { }

        internal ChatRoom(Session session, DateTimeOffset connectedAt, JObject data,
                        ChannelType channelType, string channelName,
                        string language)
        {
            // Increments the shared counter before assigning it, so the first room built this way
            // gets 1.
            this.InstanceId = ChatRoom.IdCounter = ChatRoom.IdCounter + 1;
            Session = session;
            ConnectedAt = connectedAt;
            ChannelType = channelType;
            ChannelName = channelName;
            Language = language;

            JToken jToken;
            if (data.TryGetValue("cmd_url", out jToken)) { CommandUrl = (string)jToken; }
            // The https listen URL wins when both keys are present.
            if (data.TryGetValue("https_listen_url", out jToken)) { ListenUrl = (string)jToken; }
            else if (data.TryGetValue("listen_url", out jToken)) { ListenUrl = (string)jToken; }
        }

        /// <summary>
        /// Listen for new messages and room info.
        /// </summary>
        /// <param name="ct"> abort waiting. </param>
        public async Task<ChatRoomState> StartListening(CancellationToken ct)
        {
            Log.Info($"{LogChannel}.StartListening", LogCategory);
            ChatRoomState roomState = ChatRoomState.Idle;
            // The linked source is cancelled by either the caller's token or StopListening, and it
            // is disposed when listening ends.
            using (CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(listeningCancellationSource.Token, ct))
            {
                try
                {
                    // Listen returns null only when cancelled. The throw turns that into the
                    // OperationCanceledException path below, with roomState still Idle.
                    using (var response = await Listen(cts.Token) ?? throw new OperationCanceledException(cts.Token))
                    using (var contentStream = await response.Content.ReadAsStreamAsync(ct))
                    using (var reader = new StreamReader(contentStream))
                    {
                        Listening = true;
                        roomState = ChatRoomState.Listening;
                        // Each Read consumes one line. Any state other than Listening, such as a
                        // disconnect state or Idle on cancellation, ends the loop and is returned.
                        while (!cts.IsCancellationRequested && roomState == ChatRoomState.Listening)
                        {
                            roomState = await Read(reader, cts.Token);
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation during reading turns Listening into Idle. A state that Read
                    // already set is kept.
                    if(roomState == ChatRoomState.Listening)
                    {
                        roomState = ChatRoomState.Idle;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"{LogChannel}.StartListening", LogCategory, null, ex);
                    // Any other failure maps to DisconnectedReplacedConnection. This includes a
                    // JSON-free parse error and the plain Exception that Read throws when the
                    // stream ends uncancelled.
                    roomState = ChatRoomState.DisconnectedReplacedConnection;
                }
                finally
                {
                    // Runs on every exit, so Listening never stays true after this method returns.
                    Listening = false;
                }
            }
            return roomState;
        }

        /// <summary>
        /// End StartListening
        /// </summary>
        public void StopListening()
        {
            Log.Info($"{LogChannel}.StopListening", LogCategory);
            MoreAsync.CancelAndRenew(ref listeningCancellationSource);
        }

        /// <summary>
        /// Send a chat message to other members.
        /// </summary>
        /// <returns> false if the message could not be sent (request canceled). </returns>
        public async Task<bool> SendMessage(ChatUser sender, string message, CustomProperties customParams, CancellationToken ct)
        {
            if (customParams == null)
            {
                // A fresh container gives AddIfNotExists a target when the caller passes none.
                customParams = new CustomProperties();
            }

            message = message.Truncate(MaxCharactersInMessage);
            // Stores the truncated text, and only if the caller has not already set this property.
            customParams.AddIfNotExists(ChatMessage.OriginalMessageJsonPropertyName, message);

            using (var request = ChatApi.SendMessage(Session, CommandUrl, sender, message, customParams))
            {
                await Session.Federation.SendRequest(request, ct);
                // False is returned only when the token is cancelled by the time SendRequest
                // completes. Exceptions from SendRequest propagate to the caller.
                if (ct.IsCancellationRequested)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Report a chat message as inappropriate.
        /// </summary>
        public async Task ReportUser(ChatUser sender, ChatUser reported, ReportType reportType, string reportDescription, CancellationToken ct)
        {
            // The report carries the channel's type, name and language plus the full stored
            // message set, giving the reported user's context.
            using (var request = ChatApi.ReportUser(Session
                , sender
                , reported
                , Session.Federation.ClientId
                , Language
                , ChannelType
                , ChannelName
                , reportType
                , reportDescription
                , chatMessages
            ))
            {
                await Session.Federation.SendRequest(request, ct);
                if (ct.IsCancellationRequested)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Request for list of users in the room.
        /// </summary>
        public async Task ListUsers(int offset = 0, int limit = 100, CancellationToken ct = default(CancellationToken))
        {
            // The default token exists only so the parameter can follow the optional ones. The
            // assert flags callers that omit it.
            Log.Assert(ct != default(CancellationToken));
            using (var request = ChatApi.ListUsers(Session, CommandUrl, offset, limit))
            {
                JToken data = (await Session.JsonRequest(request, ct)).Token;
                if (ct.IsCancellationRequested)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Kick the specified user out of the chatroom
        /// </summary>
        public async Task KickUser(Credential userToKick, string reason, int? durationInSeconds = 86400, CancellationToken ct = default(CancellationToken))
        {
            // Same token assertion as ListUsers.
            Log.Assert(ct != default(CancellationToken));
            using (var request = ChatApi.KickUser(Session, CommandUrl, userToKick, reason, durationInSeconds))
            {
                JToken data = (await Session.JsonRequest(request, ct)).Token;

                if (ct.IsCancellationRequested)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Remove a specific user from the kicked users list associated with this room.
        /// </summary>
        public async Task UnkickUser(Credential userToUnkick, CancellationToken ct)
        {
            using (var request = ChatApi.UnkickUser(Session, CommandUrl, userToUnkick))
            {
                JToken data = (await Session.JsonRequest(request, ct)).Token;
                if (ct.IsCancellationRequested)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Mute the specified user from the specified channel
        /// </summary> 
        public async Task MuteUser(Credential userToMute, string reason, int? durationInSeconds = 86400, CancellationToken ct = default(CancellationToken))
        {
            Log.Assert(ct != default(CancellationToken));
            using (var request = ChatApi.MuteUser(Session, CommandUrl, userToMute, reason, durationInSeconds))
            {
                JToken data = (await Session.JsonRequest(request, ct)).Token;
                if (ct.IsCancellationRequested)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Unmute a user from the channel
        /// </summary> 
        public async Task UnmuteUser(Credential userToUnmute, CancellationToken ct)
        {
            using (var request = ChatApi.UnmuteUser(Session, CommandUrl, userToUnmute))
            {
                JToken data = (await Session.JsonRequest(request, ct)).Token;
                if (ct.IsCancellationRequested)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// some old chat messages may be relevant after a network disconnection
        /// </summary>
        public void MergeRoomsFromDisconnection(ChatRoom oldRoom)
        {
            if (oldRoom == null)
            {
                return;
            }
            // Taking the old connection time keeps messages that arrived before the original
            // connect flagged as historical when they are replayed on the new stream.
            ConnectedAt = oldRoom.ConnectedAt;
            foreach (var message in oldRoom.ChatMessages)
            {
                // Added without the MaxMessages trim. Whether entries already present are
                // duplicated depends on the set's Add.
                chatMessages.Add(message);
            }
        }

        #region private

        private async Task<HttpResponseMessage> Listen(CancellationToken ct)
        {
            using (var request = ChatApi.Listen(Session, ListenUrl))
            {
                request.Timeout = (AsyncTimeout)(-1); // infinite time out. Cancellation is handled by ct
                // ResponseHeadersRead returns once the headers arrive, so the body can be read as
                // an open-ended stream.
                var response = await Session.Federation.SendRequest(request, HttpCompletionOption.ResponseHeadersRead, ct);
                if (ct.IsCancellationRequested)
                {
                    // Null is returned only on cancellation. StartListening turns null into a
                    // cancellation, which ends listening there as Idle.
                    return null;
                }
                // Only the request is disposed here. The response belongs to StartListening, which
                // disposes it when listening ends.
                return response;
            }
        }

        /// <summary>
        /// Handles exactly one line per call. Blank or whitespace lines keep the Listening state. A
        /// null line under cancellation also returns Listening, leaving the loop to stop on its own
        /// check.
        /// </summary>
        private async Task<ChatRoomState> Read(StreamReader reader, CancellationToken ct)
        {
            ChatRoomState roomState = ChatRoomState.Listening;
            try
            {
                string line = await reader.ReadLineAsync(ct);
                if (!string.IsNullOrWhiteSpace(line))
                {
                    // Parsing runs synchronously, so events raised from it fire on the reading
                    // task.
                    roomState = ParseLine(line, ct);
                }
                else if (line == null && !ct.IsCancellationRequested)
                {
                    // This is not supposed to happen. Stream closed.
                    throw new Exception();
                }
            }
            catch (OperationCanceledException) { roomState = ChatRoomState.Idle; }
            return roomState;
        }

        /// <summary>
        /// An unknown or missing "type" leaves the state Listening and the line is ignored. For
        /// example, {"type":"ping"} changes nothing.
        /// </summary>
        private ChatRoomState ParseLine(string line, CancellationToken ct)
        {
            Log.Debug($"{LogChannel}.ParseLine(line:{line})", LogCategory);
            ChatRoomState roomState = ChatRoomState.Listening;

            try
            {
                JObject lineObject = JObject.Parse(line);
                string lineType = (string)lineObject["type"];
                if (lineType == "room_info")
                {
                    ParseRoomInfo(lineObject);
                
                }
                else if (lineType == "message")
                {
                    ParseMessage(lineObject);
                }
                else if (lineType == "disconnect")
                {
                    roomState = ParseDisconnect(lineObject, ct);
                }
            }
            catch (JsonReaderException e)
            {
                // Malformed JSON is logged and skipped, and listening continues. Other exception
                // types still reach StartListening.
                Log.Error($"{LogChannel}.{MoreReflection.GetCaller(nameof(ParseLine))}{{line:{line}}}", LogCategory, null, e);
            }
            return roomState;
        }

        private void ParseRoomInfo(JObject roomInfo)
        {
            // The parsed room only carries the values mapped by JsonProperty. MergeRooms decides
            // which of them replace the live ones.
            ChatRoom room = roomInfo.ToObject<ChatRoom>();
            MergeRooms(room);
        }

        private void ParseMessage(JObject message)
        {
            ChatMessage chatMessage = message.ToObject<ChatMessage>();

            // A message counts as a duplicate if it matches a stored message by Id.
            // Duplicates are dropped without raising any events.
            ChatMessage chatMessageWithSameId = ChatMessages.FirstOrDefault(x => x.Id == chatMessage.Id);
            if (chatMessageWithSameId == null)
            {
                // For example, with ConnectedAt at 12:00, a message sent at 11:59 is historical
                // and one sent at 12:01 is not.
                chatMessage.IsHistorical = chatMessage.DateSent < ConnectedAt;
                chatMessages.Add(chatMessage);
                if (chatMessages.Count > MaxMessages)
                {
                    // When the 101st message is added, the count is 101, which is above 100, so
                    // the first entry in sort order is dropped and 100 remain.
                    chatMessages.Remove(chatMessages.First());
                }
                ParseMessageSubType(chatMessage);
                // Events fire after the store is updated, so handlers already see the new message
                // in ChatMessages.
                ChatMessageReceived?.Invoke(this, chatMessage);
                Changed?.Invoke(this);
            }
        }

        private void ParseMessageSubType(ChatMessage chatMessage)
        {
            // A message without the "_sub_type" property is treated as SubTypeMessage.
            string subType = chatMessage.CustomProperties.Get(SubType, SubTypeMessage);
            switch (subType)
            {
                case SubTypeNotification:
                    break;
                case SubTypeMessage:
                    break;
            }
        }

        private ChatRoomState ParseDisconnect(JObject disconnect, CancellationToken ct)
        {
            JToken disconnectReasonJToken;
            string reason = "";
            if (disconnect.TryGetValue("reason", out disconnectReasonJToken))
            {
                reason = (string)disconnectReasonJToken;
            }
            Log.Warning($"{LogChannel}.ParseDisconnect{{reason:{reason}}}", LogCategory);

            // Matching is exact and case-sensitive. "Idle room" gives DisconnectedIdleRoom, while
            // a missing reason, which stays "", gives DisconnectedReplacedConnection.
            if (reason == "Idle channel" || reason == "Idle room")
            {
                return ChatRoomState.DisconnectedIdleRoom;
            }
            return ChatRoomState.DisconnectedReplacedConnection;
        }

        private void MergeRooms(ChatRoom room)
        {
            if(room == null) { return; }
            // The URLs are replaced only when the update carries them. Every other field is
            // overwritten even when absent from the JSON, and Changed fires once at the end.
            CommandUrl = room.CommandUrl ?? CommandUrl;
            ListenUrl = room.ListenUrl ?? ListenUrl;
            CurrentNumberOfMembers = room.CurrentNumberOfMembers;
            MaxSendQuotaPerPeriod = room.MaxSendQuotaPerPeriod;
            SendQuotaPeriodInSeconds = room.SendQuotaPeriodInSeconds;
            ReconnectKey = room.ReconnectKey;
            MessageOfTheDay = room.MessageOfTheDay;

            Changed?.Invoke(this);
        }

        #endregion
    }
}
