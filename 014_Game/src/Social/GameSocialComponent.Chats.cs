/*
 * Manages the local player's chat rooms: joining rooms through the session's chat service, leaving
 * them, and sending text, emote, structured data and event messages. Joined rooms are kept in
 * _chatsInfo.rooms keyed by name, and every send path first checks that the target room belongs to
 * this component. Joins are serialized by _joinChatMtx. The public join goes through a remote step
 * that subscribes without entering, then joins again with the caller's listen flag once that step
 * succeeds. All sends end in _SendChat, which applies a timeout and maps each outcome to a
 * SocialRequestStatus.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using EngineOnline.OnlinePlatform;
using Game.Components.PlayerProfile;
using Ixtarex.Util;
using static Ixtarex.Util.MoreLinq;
using static Game.Utils.LocStringExtensions;
using static Game.Utils.Extensions.GameExt;
using static Ixtarex.Util.MoreAsync;
using Newtonsoft.Json.Linq;
using EngineOnline.Engine;
using Game.Utils;
using Ixtarex.Aspects;
using System.Threading;

namespace Game.Social
{
    partial class GameSocialComponent
    {
        /// <summary>
        /// Resolved from the session on every access rather than stored.
        /// </summary>
        private EngineOnline.OnlinePlatform.ChatService _ChatSvc => Session.GetService<EngineOnline.OnlinePlatform.ChatService>();

        /// <summary>
        /// Builds the sender identity from the player profile on first use and caches it in
        /// _chatPlayer. Later calls return that same object while the field is non-null, so profile
        /// name or logo changes made afterwards are not picked up here.
        /// </summary>
        ChatUser _GetCurrentChatUser()
        {
            if(_chatPlayer == null)
            {
                var profile = World.GetProfileComponent<PlayerProfileComponent>(FedId);
                _chatPlayer = new ChatUser
                {
                    Credential = FedId,
                    Nickname = profile.EmpireName,
                    AvatarUrl = profile.EmpireLogo.AsString()
                };
            }

            return _chatPlayer;
        }

        void _CloseAllChats()
        {
            // Each room is disposed before the map is cleared, since after Clear the component
            // holds no reference to them.
            _chatsInfo.rooms.Values.ForEach(c => c.Dispose());
            _chatsInfo.rooms.Clear();
        }

        internal ChatInfo GetChatRoom(string roomName)
            => _chatsInfo.FindRoom(roomName);

        internal bool TryGetChatRoom(string roomName, out ChatInfo chatInfo)
            => _chatsInfo.TryFindRoom(roomName, out chatInfo);

        async Task<ChatInfo> _JoinChatRoomTask(CancellationToken ct, string roomName, bool? startListening = null)
        {
            // Only one join runs at a time. Without this, two concurrent joins of the same new
            // room could both miss the lookup and both subscribe, and the second Add would throw
            // on the duplicate key. Cancellation is checked again after the wait, and a cancelled
            // join returns null.
            await _joinChatMtx.WaitAsync(ct);
            try
            {
                if(!ct.IsCancellationRequested)
                    return await __JoinChatRoomTask(ct, roomName, startListening);
            }
            finally {
                _joinChatMtx.Release();
            }

            return null;
        }

        async Task<ChatInfo> __JoinChatRoomTask(CancellationToken ct, string roomName, bool? startListening = null)
        {
            // Blank or whitespace names return null without contacting the chat service.
            if(string.IsNullOrWhiteSpace(roomName))
                return null;

            // An existing entry is reused as is, so joining a known room again never subscribes a
            // second time and only decides whether to enter it.
            if(!_chatsInfo.rooms.TryGetValue(roomName, out var chatInfo))
            {
                var chatRoom = await _ChatSvc.SubscribeToRoom(roomName, null, null, ct);
                if(chatRoom == null)
                    // A room subscription should always return a valid room object.
                    return null;

                chatInfo = new ChatInfo(chatRoom, this);
                _chatsInfo.rooms.Add(roomName, chatInfo);
            }

            // We must handle subscriptions stuff one step before actually entering the room.
            startListening = startListening ?? true;
            // A null flag means listen, so direct callers that omit it enter the room. The remote
            // join path passes false first to subscribe without entering.
            if(startListening.Value)
                chatInfo.Enter();

            return chatInfo;
        }

        async Task<SocialRequestResponse> _JoinChatRoom(string roomName, bool startListening)
        {
            // The first lambda subscribes without entering and reports Success or Error. The
            // second runs with the response and, only on success, joins again with the caller's
            // flag; that join reuses the stored room and enters it if requested.
            return await this.Remote(nameof(_JoinChatRoom)).Prep<SocialRequestResponse>(new object[] { roomName, startListening })
                .Exec2(async () => {
                    var chatInfo = await _JoinChatRoomTask(World.CancellationToken, roomName, false);
                    return new SocialRequestResponse { SubStatus = chatInfo == null ? SocialRequestStatus.Error : SocialRequestStatus.Success };
                },
                async r => {
                    if(r.IsSuccessful)
                        await _JoinChatRoomTask(World.CancellationToken, roomName, startListening);
                });
        }

        public void JoinChatRoom(string roomName, bool enterRoom)
            => _JoinChatRoom(roomName, enterRoom).FireAndForgetTask();

        public async Task<ChatInfo> JoinChatRoomAsync(string roomName, bool enterRoom)
        {
            // After a successful join the room is read back from _chatsInfo by name; a failed
            // response yields null.
            var response = await _JoinChatRoom(roomName, enterRoom);
            if(response.IsSuccessful)
                return GetChatRoom(roomName);
            return null;
        }

        bool _LeaveChatRoomTask(ChatInfo chatInfo)
        {
            // Returns false when the name matched no room. Otherwise the room is exited but stays
            // in _chatsInfo.rooms, so a later join reuses it.
            if(chatInfo == null)
                return false;

            chatInfo.Exit();
            return true;
        }

        bool LeaveChatRoom(string roomName)
        {
            var chatInfo = _chatsInfo.FindRoom(roomName);
            var r = _LeaveChatRoomTask(chatInfo);
            return r;
        }

        async Task<SocialRequestStatus> _SendChat(ChatInfo chatInfo, ChatUser user, string message, CustomProperties props)
        {
            using(var cts = CancellationTokenSource.CreateLinkedTokenSource(World.CancellationToken))
            {
                // The linked source cancels when either the world token fires or MESSAGE_TIMEOUT
                // elapses, and both cases land in the NoConnections branch below.
                cts.CancelAfter(MESSAGE_TIMEOUT);
                try
                {
                    var result = await chatInfo.Chat.SendMessage(
                        user,
                        message,
                        props,
                        cts.Token);
                    // A false reply from the service maps to Error; only true maps to Success.
                    return result ? SocialRequestStatus.Success : SocialRequestStatus.Error;
                }
                catch(Exception e) when(e is OnlineRequestFailedException || e is OperationCanceledException)
                {
                    return SocialRequestStatus.NoConnections;
                }
                catch
                {
                    // Any other exception is reported as Error rather than passed on to the
                    // caller.
                    return SocialRequestStatus.Error;
                }
            }
        }

        public Task<SocialRequestStatus> SendChatText(ChatInfo chatInfo, string message)
        {
            // Rooms not owned by this component are rejected with Error, and accepted text is
            // tagged with the Message metadata type. Unlike the name-based overload, this one does
            // not reject blank text.
            if(_chatsInfo.IsOurs(chatInfo))
            {
                var u = _GetCurrentChatUser();
                var props = new CustomProperties();
                ChatMessageMetaData.SaveTo(ChatMessageMetaData.EType.Message, props);
                return _SendChat(chatInfo, u, message, props);
            }
            else
                return Task.FromResult(SocialRequestStatus.Error);
        }

        public Task<SocialRequestStatus> SendChatText(string roomName, string message)
        {
            // Blank messages and unknown room names both return Error without sending.
            if(!string.IsNullOrWhiteSpace(message) && TryGetChatRoom(roomName, out var chatInfo))
                return SendChatText(chatInfo, message);
            else
                return Task.FromResult(SocialRequestStatus.Error);
        }

        public Task<SocialRequestStatus> SendChatEmote(ChatInfo chatInfo, string stringID)
        {
            if(stringID != null && _chatsInfo.IsOurs(chatInfo))
            {
                var u = _GetCurrentChatUser();
                // The emote id is localized with the sender's nickname as argument. An id that
                // localizes to blank text is not sent, and the call returns Error.
                var message = stringID.LocString(u.Nickname);
                if(!string.IsNullOrWhiteSpace(message))
                {
                    var props = new CustomProperties();
                    ChatMessageMetaData.SaveTo(ChatMessageMetaData.EType.Emote, props);
                    // The raw id is stored under _emote_id alongside the localized text.
                    props.AddIfNotExists("_emote_id", stringID);
                    return _SendChat(chatInfo, u, message, props);
                }
            }

            return Task.FromResult(SocialRequestStatus.Error);
        }

        public Task<SocialRequestStatus> SendChatEmote(string roomName, string stringID)
        {
            if(TryGetChatRoom(roomName, out var chatInfo))
                return SendChatEmote(chatInfo, stringID);
            else
                return Task.FromResult(SocialRequestStatus.Error);
        }

        public Task<SocialRequestStatus> SendChatData<T>(ChatInfo chatInfo, T data)
        {
            if(data != null && _chatsInfo.IsOurs(chatInfo))
            {
                var u = _GetCurrentChatUser();
                var props = new CustomProperties();
                // The payload is serialized to JSON, and its runtime type name (not T) goes into
                // _data_type, so a value passed as object or a base type records its actual class.
                // The message body itself is the fixed text "data".
                JObject jo = JObject.FromObject(data);
                ChatMessageMetaData.SaveTo(ChatMessageMetaData.EType.Data, props);
                props.AddIfNotExists("_data_type", data.GetType().FullName);
                props.AddIfNotExists("_json_data", jo.ToCompactString());
                return _SendChat(chatInfo, u, "data", props);
            }

            return Task.FromResult(SocialRequestStatus.Error);
        }

        public Task<SocialRequestStatus> SendChatData<T>(string roomName, T data)
        {
            if(TryGetChatRoom(roomName, out var chatInfo))
                return SendChatData(chatInfo, data);
            else
                return Task.FromResult(SocialRequestStatus.Error);
        }

        public Task<SocialRequestStatus> SendChatEvent(ChatInfo chatInfo, string stringID, params string[] args)
        {
            // Events are sent as a ChatEventData payload through the data path, so they carry the
            // Data metadata type and the ChatEventData type name.
            var data = new ChatEventData
            {
                stringID = stringID,
                arguments = args.ToList()
            };

            return SendChatData(chatInfo, data);
        }

        public Task<SocialRequestStatus> SendChatEvent(string roomName, string stringID, params string[] args)
        {
            var data = new ChatEventData
            {
                stringID = stringID,
                arguments = args.ToList()
            };

            return SendChatData(roomName, data);
        }
    }
}
