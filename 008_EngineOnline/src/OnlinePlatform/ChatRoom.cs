/*
 * Keeps a client-side chat room tied to a server push stream. StartListening opens a long-lived
 * HTTP response and reads it one JSON line at a time, dispatching room_info, message and
 * disconnect records; the command methods send one-off requests through the Session. Received
 * messages go into a sorted, bounded set and raise ChatMessageReceived and Changed. A room_info
 * record is deserialized into a separate ChatRoom whose fields MergeRooms copies into this one.
 * StopListening acts through listeningCancellationSource, which is linked into the token of the
 * running loop, and MergeRoomsFromDisconnection carries history and the connection time over to a
 * replacement room.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

using Ixtarex.Collections;
using Ixtarex.Logs;

using Ixtarex.Util;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace EngineOnline.OnlinePlatform
{
    public class ChatRoom
    {
        /// <summary>
        /// Custom-property key read by ParseMessageSubType, which falls back to SubTypeMessage when
        /// a message does not carry it.
        /// </summary>
        public const string SubType = "_sub_type";
        public const string SubTypeMessage = "Message";
        public const string SubTypeNotification = "Notification";

        public delegate bool ExceptionHandler(Exception e);
        public delegate void ChatMessageReceivedDelegate(ChatRoom sender, ChatMessage message);
        public delegate void ChangedHandler(ChatRoom sender);

        /// <summary>
        /// Shared by all instances and bumped only by the full constructor, so rooms are numbered
        /// 1, 2, 3 in creation order; the number only feeds the log names below.
        /// </summary>
        private static int IdCounter = 0;
        private int InstanceId;
        public const int MaxCharactersInMessage = 120;
        public const int MaxMessages = 100;

        public string LogCategory { get { return string.Format("ChatRoom{0}", InstanceId); } }
        /// <summary>
        /// Example: the third room created has LogCategory "ChatRoom3", and with ChannelName
        /// "general" LogChannel is "ChatRoom3_general"; a null or empty channel name gives just
        /// "ChatRoom3".
        /// </summary>
        public string LogChannel { get { return String.IsNullOrEmpty(ChannelName) ? LogCategory : LogCategory + "_" + ChannelName; } }

        [SerializeIgnore]
        public Session Session { get; private set; }
        [SerializeIgnore][JsonProperty(PropertyName = "cmd_url")]
        public string CommandUrl { get; private set; }
        [SerializeIgnore][JsonProperty(PropertyName = "listen_url")]
        public string ListenUrl { get; private set; }
        [SerializeIgnore][JsonProperty(PropertyName = "send_quota")]
        public int MaxSendQuotaPerPeriod { get; internal set; }
        [JsonProperty(PropertyName = "quota_period")][SerializeIgnore]
        public int SendQuotaPeriodInSeconds { get; internal set; }
        [JsonProperty(PropertyName = "reconnect_key")][SerializeIgnore]
        public string ReconnectKey { get; internal set; }
        [SerializeIgnore]
        public ChannelType ChannelType { get; internal set; }
        [JsonProperty(PropertyName = "num_members")]
        public int CurrentNumberOfMembers { get; protected set; }
        [JsonProperty(PropertyName = "motd")]
        public string MessageOfTheDay { get; protected set; }
        public string Language { get; protected set; }
        public string ChannelName { get; protected set; }
        /// <summary>
        /// Cutoff used by ParseMessage: messages sent before it are flagged IsHistorical.
        /// </summary>
        public DateTimeOffset ConnectedAt { get; set; }
        [SerializeIgnore]
        public bool Listening { get; private set; }

        public event ChatMessageReceivedDelegate ChatMessageReceived;
        public event ChangedHandler Changed;

        /// <summary>
        /// Enumerates the live set in comparer order, so callers see the messages already sorted.
        /// </summary>
        public IEnumerable<ChatMessage> ChatMessages { get { return chatMessages.AsEnumerable(); } }

        private CancellationTokenSource listeningCancellationSource = new CancellationTokenSource();
        // Messages sent at the same instant are ordered by id, so the set keeps each of them.
        protected System.Collections.Generic.SortedSet<ChatMessage> chatMessages = new System.Collections.Generic.SortedSet<ChatMessage>(Comparer<ChatMessage>.Create((a, b) => a.CompareTo(b) != 0 ? a.CompareTo(b) : string.CompareOrdinal(a.Id, b.Id)));

        /// <summary>
        /// Leaves InstanceId at 0 and Session null; a room built this way carries only parsed JSON
        /// fields, which is all MergeRooms reads from the room_info copy.
        /// </summary>
        internal ChatRoom() { }

        internal ChatRoom(Session session, DateTimeOffset connectedAt, JObject data, ChannelType channelType, string channelName, string language)
        {
            InstanceId = ++IdCounter;
            Session = session;
            ConnectedAt = connectedAt;
            ChannelType = channelType;
            ChannelName = channelName;
            Language = language;
            JToken token;
            if (data.TryGetValue("cmd_url", out token))
            {
                CommandUrl = (string)token;
            }
            // https_listen_url takes precedence over listen_url when both are present; if neither
            // is present, ListenUrl stays null.
            if (data.TryGetValue("https_listen_url", out token))
            {
                ListenUrl = (string)token;
            }
            else if (data.TryGetValue("listen_url", out token))
            {
                ListenUrl = (string)token;
            }
        }

        /// <summary>
        /// Runs until cancellation, a disconnect record, a dropped socket or an exception, and
        /// returns the last state Read produced; Idle means the listen request was cancelled before
        /// its headers arrived.
        /// </summary>
        public async Task<ChatRoomState> StartListening(CancellationToken ct, ExceptionHandler h = null)
        {
            // Either the caller's token or StopListening cancels the request, the stream and every
            // read through this linked token.
            using (CancellationTokenSource cancelListen = CancellationTokenSource.CreateLinkedTokenSource(ct, listeningCancellationSource.Token))
            using (HttpResponseMessage listenStream = await Listen(cancelListen.Token))
            {
            if (listenStream == null) return ChatRoomState.Idle;
            using (Stream stream = await listenStream.GetBinaryStreamSocket(cancelListen.Token))
            using (StreamReader reader = new StreamReader(stream))
            {
                // Stays Listening if the loop never runs, for example when cancellation arrives
                // right after the stream opens.
                ChatRoomState state = ChatRoomState.Listening;
                Exception exceptionExpiredToken = null;
                Exception exceptionExpiredAuthToken = null;
                try
                {
                    while (!cancelListen.IsCancellationRequested)
                    {
                        state = await Read(reader, cancelListen.Token);
                        // Both server-side disconnect kinds end the loop and are handed back so
                        // the caller can decide whether to reconnect.
                        if (state == ChatRoomState.DisconnectedReplacedConnection ||
                            state == ChatRoomState.DisconnectedIdleRoom)
                        {
                            break;
                        }
                    }
                }
                catch (IOException e) when (e.InnerException is SocketException inner && inner.SocketErrorCode == SocketError.ConnectionAborted)
                {
                    // Socket was aborted due to network connectivity loss.
                    h?.Invoke(e);
                }
                catch (ExpiredTokenException ete)
                {
                    // Only one of the two token exceptions can be caught per run, so at most one
                    // of these is set.
                    exceptionExpiredToken = ete;
                }
                catch (ExpiredAuthTokenException eate)
                {
                    exceptionExpiredAuthToken = eate;
                }
                // Rethrown after the try, still inside the using blocks, so the reader, stream and
                // response are disposed as the exception leaves. Any other exception, such as the
                // end-of-stream one from Read, leaves uncaught as well.
                if (exceptionExpiredAuthToken != null) throw exceptionExpiredAuthToken;
                if (exceptionExpiredToken != null) throw exceptionExpiredToken;
                return state;
            }
            }
        }

        public void StopListening()
        {
            // Cancels the token that is linked into any running StartListening loop.
            MoreAsync.CancelAndRenew(ref listeningCancellationSource);
        }

        /// <summary>
        /// Returns false if ct was cancelled by the time the send finished, and true otherwise.
        /// </summary>
        public async Task<bool> SendMessage(ChatUser sender, string message, CustomProperties customParams, CancellationToken ct)
        {
            customParams = customParams ?? new CustomProperties();
            // Shortened by Truncate to the MaxCharactersInMessage limit of 120 before it is stored
            // or sent.
            message = message.Truncate(MaxCharactersInMessage);
            // Writes into the caller's CustomProperties object when one is passed, and keeps any
            // value the caller already set under that key.
            customParams.AddIfNotExists(ChatMessage.OriginalMessageJsonPropertyName, message);
            using (FedRequestMessage request = ChatApi.SendMessage(Session, CommandUrl, sender, message, customParams))
            {
                await Session.Federation.SendRequest(request, ct);
                return !ct.IsCancellationRequested;
            }
        }

        public async Task ReportUser(ChatUser sender, ChatUser reported, ReportType reportType, string reportDescription, CancellationToken ct)
        {
            // The report includes the room's current message set, up to MaxMessages entries, as
            // context.
            using (FedRequestMessage request = ChatApi.ReportUser(Session, sender, reported, Session.Federation.ClientId, Language, ChannelType, ChannelName, reportType, reportDescription, chatMessages))
            {
                await Session.Federation.SendRequest(request, ct);
            }
        }

        public async Task ListUsers(int offset = 0, int limit = 100, CancellationToken ct = default)
        {
            using (FedRequestMessage request = ChatApi.ListUsers(Session, CommandUrl, offset, limit))
            {
                JsonResponse response = await Session.JsonRequest(request, ct);
                JObject jData = response.Token as JObject;
            }
        }

        /// <summary>
        /// The default duration of 86400 seconds is 24 hours; passing null sends no duration.
        /// </summary>
        public async Task KickUser(Credential userToKick, string reason, int? durationInSeconds = 86400, CancellationToken ct = default)
        {
            using (FedRequestMessage request = ChatApi.KickUser(Session, CommandUrl, userToKick, reason, durationInSeconds))
            {
                JsonResponse response = await Session.JsonRequest(request, ct);
                JObject jData = response.Token as JObject;
            }
        }

        public async Task UnkickUser(Credential userToUnkick, CancellationToken ct)
        {
            using (FedRequestMessage request = ChatApi.UnkickUser(Session, CommandUrl, userToUnkick))
            {
                JsonResponse response = await Session.JsonRequest(request, ct);
                JObject jData = response.Token as JObject;
            }
        }

        public async Task MuteUser(Credential userToMute, string reason, int? durationInSeconds = 86400, CancellationToken ct = default)
        {
            using (FedRequestMessage request = ChatApi.MuteUser(Session, CommandUrl, userToMute, reason, durationInSeconds))
            {
                JsonResponse response = await Session.JsonRequest(request, ct);
                JObject jData = response.Token as JObject;
            }
        }

        public async Task UnmuteUser(Credential userToUnmute, CancellationToken ct)
        {
            using (FedRequestMessage request = ChatApi.UnmuteUser(Session, CommandUrl, userToUnmute))
            {
                JsonResponse response = await Session.JsonRequest(request, ct);
                JObject jData = response.Token as JObject;
            }
        }


        /// <summary>
        /// Carries the old room's history and connection time over to a replacement room, so only
        /// messages sent before the first connection count as historical.
        /// </summary>
        public void MergeRoomsFromDisconnection(ChatRoom oldRoom)
        {
            if (oldRoom == null)
                return;

            ConnectedAt = oldRoom.ConnectedAt;
            foreach (ChatMessage message in oldRoom.ChatMessages)
            {
                // Messages that equal one already held under the set's comparer are not added
                // again. No MaxMessages trimming happens here, so the set can exceed 100 until
                // ParseMessage trims it, one message per call.
                chatMessages.Add(message);
            }
        }

        private async Task<HttpResponseMessage> Listen(CancellationToken ct)
        {
            using (FedRequestMessage request = ChatApi.Listen(Session, ListenUrl))
            {
                request.Timeout = -1;    // no timeout for listening
                // ResponseHeadersRead returns as soon as the headers arrive, which lets the body
                // be read as an open stream.
                HttpResponseMessage response = await Session.Federation.SendRequest(request, HttpCompletionOption.ResponseHeadersRead, ct);
                // On cancellation the caller gets null and returns Idle.
                return ct.IsCancellationRequested ? null : response;
            }
        }

        private async Task<ChatRoomState> Read(StreamReader reader, CancellationToken ct)
        {
            ChatRoomState state = ChatRoomState.Listening;
            try
            {
                // ReadLineAsync is not given ct, so a pending read ends only when the stream
                // itself is closed or fails.
                string line = await reader.ReadLineAsync();
                if (!string.IsNullOrWhiteSpace(line))
                {
                    // Blank or whitespace-only lines are skipped and keep the state at Listening.
                    state = ParseLine(line, ct);
                }
                else if (line == null && !ct.IsCancellationRequested)
                {
                    throw new Exception();
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation of the read maps to Idle, not to an exception.
                state = ChatRoomState.Idle;
            }
            return state;
        }

        private ChatRoomState ParseLine(string line, CancellationToken ct)
        {
            ChatRoomState result = ChatRoomState.Listening;
            try
            {
                JObject serverMessage = JObject.Parse(line);
                // A missing "type" gives null, which matches no branch, so the line is ignored
                // like any unknown type.
                string messageType = (string)serverMessage["type"];
                if (messageType == "room_info")
                {
                    ParseRoomInfo(serverMessage);
                }
                else if (messageType == "message")
                {
                    ParseMessage(serverMessage);
                }
                else if (messageType == "disconnect")
                {
                    result = ParseDisconnect(serverMessage, ct);
                }
            }
            catch (JsonReaderException) { }
            return result;
        }

        private void ParseRoomInfo(JObject roomInfo)
        {
            ChatRoom room = roomInfo.ToObject<ChatRoom>();
            // The temporary room is used only as a carrier for the parsed fields that MergeRooms
            // copies.
            MergeRooms(room);
        }

        private void ParseMessage(JObject message)
        {
            ChatMessage chatMessage = message.ToObject<ChatMessage>();
            // A message is dropped when its id matches one already held.
            if (!ChatMessages.Any(x => x.Id == chatMessage.Id))
            {
                // Example: with ConnectedAt at 10:00, a message sent at 09:58 (backlog sent on
                // connect) is historical, and one sent at 10:01 is not.
                chatMessage.IsHistorical = chatMessage.DateSent < ConnectedAt;
                chatMessages.Add(chatMessage);
                // Brings the set back to 100 by dropping the element that sorts first. If the new
                // message itself sorts first, it is the one removed, but the events below still
                // fire with it.
                if (chatMessages.Count > MaxMessages) chatMessages.Remove(chatMessages.First());
                ParseMessageSubType(chatMessage);
                ChatMessageReceived?.Invoke(this, chatMessage);
                Changed?.Invoke(this);
            }
        }

        private void ParseMessageSubType(ChatMessage chatMessage)
        {
            string chatMessageSubType = chatMessage.CustomProperties.Get(SubType, SubTypeMessage);
            switch (chatMessageSubType)
            {
                case SubTypeNotification:
                    break;
                case SubTypeMessage:
                    break;
            }
        }

        private ChatRoomState ParseDisconnect(JObject disconnect, CancellationToken ct)
        {
            JToken token;
            string reason = "";
            if (disconnect.TryGetValue("reason", out token))
                reason = (string)token;
            // Only these two exact reason strings count as an idle room; any other reason,
            // including a missing one (empty string), is treated as a replaced connection.
            if (reason == "Idle channel" || reason == "Idle room")
                return ChatRoomState.DisconnectedIdleRoom;
            else
                return ChatRoomState.DisconnectedReplacedConnection;
        }

        private void MergeRooms(ChatRoom room)
        {
            if (room == null)
                return;

            // The URLs are replaced only when room_info supplies them. The fields below are copied
            // unconditionally, so a missing "motd" clears MessageOfTheDay and a missing
            // "num_members" sets the count to 0.
            CommandUrl = room.CommandUrl ?? CommandUrl;
            ListenUrl = room.ListenUrl ?? ListenUrl;
            CurrentNumberOfMembers = room.CurrentNumberOfMembers;
            MaxSendQuotaPerPeriod = room.MaxSendQuotaPerPeriod;
            SendQuotaPeriodInSeconds = room.SendQuotaPeriodInSeconds;
            ReconnectKey = room.ReconnectKey;
            MessageOfTheDay = room.MessageOfTheDay;
            Changed?.Invoke(this);
        }
    }
}
