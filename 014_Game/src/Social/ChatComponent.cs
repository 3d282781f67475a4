/*
 * Connects a user component to one chat channel or room through the session's chat service, and
 * republishes the room's activity as its own events. Start closes any current room, waits for
 * disconnection to finish and stores the name and type. OpenConnection then registers handlers on
 * the component's own connection events, and ConnectToChatRoom loads the profile and language,
 * subscribes, merges the old room and starts listening. Connection reaches Connected only through
 * the ChatConnectionSuccess handler, and SendMessage refuses to send before then. Incoming
 * messages are split into past and new by comparing them with the room's connect time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EngineOnline;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Game.Social
{
    [Component("Social/Chat Component", false)]
    [Ixtarex.Engine.KeepInHeadlessMode(false)]
    public class ChatComponent : UserComponentBase, Ixtarex.Aspects.IFastAccess
    {
        
        [Ixtarex.Templates.TemplateIgnore(true)]
        public ChatRoom ChatRoom { get; private set; } = null;
        /// <summary>
        /// Replaced with a fresh ChatUser on each open and close, so the credential and nickname
        /// are refilled from the session on every connect.
        /// </summary>
        protected ChatUser User = new ChatUser();

        private ChannelType RoomType = default(ChannelType);
        private string RoomName = String.Empty;
        
        /// <summary>
        /// Cached once found. The profile lookup in ConnectToChatRoom runs only while this is null,
        /// so later reconnects reuse the first language found.
        /// </summary>
        private LanguageInfo Language;

        private enum ChatConnectionState
        {
            Idle,
            Connecting,
            Connected,
            Disconnecting
        }

        /// <summary>
        /// Together with RoomState, this gates OpenConnection: a connection starts only when both
        /// are Idle.
        /// </summary>
        private ChatConnectionState Connection = ChatConnectionState.Idle;
        private ChatRoomState RoomState = ChatRoomState.Idle;

        public event EventHandler ChatConnectionError;
        public event EventHandler ChatConnectionClosed;
        public event EventHandler ChatConnectionSuccess;
        public event EventHandler<ChatEventArgs> ChatRoomJoined;

        public event EventHandler<string> ChatMessageSentEvent;
        public event EventHandler<string> ChatMessageFailedToSendEvent;
        public event EventHandler<ChatEventArgs> ChatPastMessageReceived; // used for past messages
        public event EventHandler<ChatEventArgs> ChatMessageReceived; // used for new message

        public class ChatEventArgs : EventArgs
        {
            public ChatComponent sender;
            public ChatRoom room;
            public ChatMessage message;
            public ChatOperationResult result;

            public ChatEventArgs(ChatComponent s, ChatRoom r, ChatMessage message)
                : this(s, r, message, ChatOperationResult.GameSpecific)
            {
            }

            public ChatEventArgs(ChatComponent s, ChatRoom r, ChatOperationResult res)
                : this(s, r, null, res)
            {
            }

            public ChatEventArgs(ChatComponent s, ChatRoom r, ChatMessage msg, ChatOperationResult res)
            {
                this.sender = s;
                this.room = r;
                this.message = msg;
                this.result = res;
            }
        }

        public static readonly string DEV_ROOM_NAME = "GREASE_DEV_SUD_CHATROOM";
        /// <summary>
        /// base.OnStop runs in the finally block, so it follows the close whether the close
        /// completes or is canceled.
        /// </summary>
        public override async void OnStop()
        {
            try
            {
                await CloseConnection();
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                base.OnStop();
            }
        }


        public async Task OpenConnection(CancellationToken ct)
        {
            // A call made while connecting, connected, disconnecting or listening returns without
            // doing anything.
            bool canStart = RoomState == ChatRoomState.Idle && Connection == ChatConnectionState.Idle;
            if (canStart == false)
            {
                return;
            }

            // The handlers must be attached before connecting, because ConnectToChatRoom raises
            // ChatConnectionSuccess, and its handler is what sets Connected.
            // OnChatConnectionClosed detaches them again.
            RegisterChatConnectionEvents();
            
            this.Connection = ChatConnectionState.Connecting;

            User = new ChatUser();
            await this.ConnectToChatRoom(this.Session, ct);
            // ConnectToChatRoom swallows cancellation itself, so this check is what passes a
            // cancellation on to Start, which then returns false.
            ct.ThrowIfCancellationRequested();
        }

        public async Task CloseConnection()
        {
            if (ChatRoom != null)
            {
                var message = "disconnected";
                // The notice is sent before teardown, while Connection may still be Connected; the
                // text sent is "[SocialNotice]disconnected". If the component is not connected, it
                // yields Failed and raises ChatMessageFailedToSendEvent instead.
                await SendMessage(ChatMessageType.SocialNotice, message);

                User = new ChatUser();
                // Connection goes back to Idle only in OnChatConnectionClosed, either directly or
                // through the error handler. ConnectToChatRoom raises that event once listening
                // ends and finds ChatRoom cleared, and Start waits for it.
                this.Connection = ChatConnectionState.Disconnecting;
                // The room is kept in a local because the handlers are detached through the
                // property before it is cleared. StopListening then runs on the kept reference.
                ChatRoom room = this.ChatRoom;
                DeregisterChatRoomEvents();
                this.ChatRoom = null;
                if (room != null) room.StopListening();
            }
            
        }

        private async Task ConnectToChatRoom(Session session, CancellationToken ct)
        {
            try
            {
                // When the session or the service is absent, the awaited task is null. Awaiting it
                // throws, which ends in the general catch below and raises ChatConnectionError.
                var SProfileServ = session?.GetService<SocialProfileService>();
                SocialProfile socialProfile =
                    await (SProfileServ?.GetSocialProfile(ct, session.Credential));
                ct.ThrowIfCancellationRequested();
                
                User.Credential = session.Credential;
                User.Nickname = socialProfile?.Name;

                // Failures in this lookup are swallowed, and a language that is not found keeps
                // the previous null. In either case the subscription below gets a null language
                // code.
                if (Language == null)
                {
                    try
                    {
                        StorageService storageServ = session.GetService<StorageService>();
                        StandardProfile profile = await storageServ.GetProfile().GetStandardProfile(ct);
                        ct.ThrowIfCancellationRequested();
                        Language = LanguageInfo.FindLanguage(profile.Language, null) ?? Language;
                    }
                    catch (Exception e)
                    {
                    }
                }

                // The old room's handlers are detached, and its reference is kept, so its state
                // can be merged into the new room once the subscription succeeds.
                DeregisterChatRoomEvents();
                ChatRoom oldRoom = this.ChatRoom;

                // A new Guid string is passed on each subscription. Any ChannelType other than
                // Channel or Room leaves ChatRoom null, which is reported as a connection error
                // below.
                switch (RoomType)
                {
                    case ChannelType.Channel:
                        this.ChatRoom = await session.GetService<ChatService>().SubscribeToChannel(RoomName, Language?.LanguageCode, Guid.NewGuid().ToString(), ct);
                        break;
                    case ChannelType.Room:
                        this.ChatRoom = await session.GetService<ChatService>().SubscribeToRoom(RoomName, Language?.LanguageCode, Guid.NewGuid().ToString(), ct);
                        break;
                    default:
                        this.ChatRoom = null;
                        break;
                }

                ct.ThrowIfCancellationRequested();

                // The error handler resets RoomState and Connection to Idle and detaches the
                // handlers, so a later Start can try again.
                if (this.ChatRoom == null)
                {
                    ChatConnectionError?.Invoke(this, EventArgs.Empty);
                    return;
                }
                
                this.ChatRoom.MergeRoomsFromDisconnection(oldRoom);
                
                RegisterChatRoomEvents();
                
                // The order matters: ChatConnectionSuccess switches Connection to Connected before
                // StartListening is awaited, so messages can already be sent while the room starts
                // listening.
                ChatRoomJoined?.Invoke(this, new ChatEventArgs(this, this.ChatRoom, ChatOperationResult.Success));
                
                ChatConnectionSuccess?.Invoke(this, EventArgs.Empty);

                this.RoomState = await this.ChatRoom.StartListening(ct, null);

                // When the listening await completes and CloseConnection has cleared ChatRoom in
                // the meantime, the state returns to Idle and ChatConnectionClosed finishes the
                // teardown.
                if (this.ChatRoom == null)
                {
                    this.RoomState = ChatRoomState.Idle;
                    ChatConnectionClosed?.Invoke(this, EventArgs.Empty);
                }

                ct.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
                // The cancellation is not rethrown. Resetting RoomState and raising
                // ChatConnectionClosed returns both states to Idle and removes the handlers.
                this.RoomState = ChatRoomState.Idle;
                ChatConnectionClosed?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                // Any other failure, including a failed profile fetch or subscription, is reported
                // only through ChatConnectionError.
                ChatConnectionError?.Invoke(this, EventArgs.Empty);
            }
        }

        private void ChatRoom_ChatMessageReceived(ChatRoom sender, ChatMessage message)
        {
            // A message dated before the room's ConnectedAt is treated as history. For example,
            // with ConnectedAt at 10:00 UTC, a message sent at 09:58 UTC goes to
            // ChatPastMessageReceived.
            if (message.DateSent.UtcDateTime < sender.ConnectedAt.UtcDateTime)
            {
                ChatPastMessageReceived?.Invoke(this, new ChatEventArgs(this, this.ChatRoom, message));
            }
            else
            {
                ChatMessageReceived?.Invoke(this, new ChatEventArgs(this, this.ChatRoom, message));
            }
        }

        private void ChatRoom_Changed(ChatRoom sender)
        {
            
            // Only the first change seen while RoomState is Idle announces the connection.
            // Switching to Listening stops later changes from sending the notice again.
            if (RoomState == ChatRoomState.Idle)
            {
                this.RoomState = ChatRoomState.Listening;
                const string message = "connected";
                
                    // The "[SocialNotice]connected" notice is sent without being awaited, so this
                    // event handler does not block.
                    MoreAsync.FireAndForgetTask(SendMessage(ChatMessageType.SocialNotice, message));
                
            }
        }

        public void OnSessionOpened(EngineOnline.Engine.AuthenticationComponent auth, Session session)
        {
            // A null session is ignored and the previous session is kept, while OnSessionClosed
            // always clears it.
            if (session == null) return;
            this.Session = session;
        }

        public void OnSessionClosed(object auth, Exception error)
        {
            this.Session = null;
        }

        public async Task<bool> Start(string roomName, ChannelType type = ChannelType.Channel)
        {
            await CloseConnection();
            // Yields until the teardown started by CloseConnection brings Connection out of
            // Disconnecting, or until the component's token is canceled.
            while (this.Connection == ChatConnectionState.Disconnecting && !CancellationToken.IsCancellationRequested)
            {
                await Task.Yield();
            }
            
            this.RoomName = roomName;
            this.RoomType = type;

            try
            {
                // Returns true whenever no cancellation occurs, even if OpenConnection returned
                // early or a connection error was raised. Those outcomes arrive only through the
                // events.
                await this.OpenConnection(CancellationToken);
            }
            catch (OperationCanceledException)
            {
                this.RoomState = ChatRoomState.Idle;
                return false;
            }

            return true;
        }

        private void OnChatConnectionSuccess(object sender, EventArgs args)
        {
            RegisterChatMessagesEvents();
            Connection = ChatConnectionState.Connected;
        }

        private void OnChatConnectionClosed(object sender, EventArgs args)
        {
            DeregisterChatMessagesEvents();
            DeregisterChatConnectionEvents();
            Connection = ChatConnectionState.Idle;
        }

        private void OnChatConnectionError(object sender, EventArgs args)
        {
            // An error also resets RoomState, which a plain close leaves to its caller, and then
            // runs the same cleanup as a close.
            RoomState = ChatRoomState.Idle;
            OnChatConnectionClosed(sender, args);
        }

        public async Task<ChatOperationResult> SendMessage(ChatMessageType type, string message)
        {
            // The type is prefixed in brackets, so SocialNotice with "hi" sends
            // "[SocialNotice]hi". The events below receive the unprefixed text.
            ChatOperationResult res = await SendMessage(CancellationToken, "[" + type.ToString() + "]" + message);

            // Every result other than Failed is reported as sent.
            if (res == ChatOperationResult.Failed)
            {
                ChatMessageFailedToSendEvent?.Invoke(this, message);
            }
            else
            {
                ChatMessageSentEvent?.Invoke(this, message);
            }

            return res;
        }
        
        public async Task<ChatOperationResult> SendMessage(CancellationToken ct, string message)
        {
            CustomProperties toBeDefined = new CustomProperties();
            ChatOperationResult result = ChatOperationResult.Failed;
            // Returns Failed without calling the room unless Connection is Connected.
            if (Connection != ChatConnectionState.Connected)
            {
                return result;
            }

            try
            {
                // All exceptions are caught here. If cancellation is seen after a successful send,
                // the result is still Success.
                var success = await this.ChatRoom.SendMessage(User, message, toBeDefined, ct);
                
                result = success ? ChatOperationResult.Success : ChatOperationResult.Failed;
                ct.ThrowIfCancellationRequested();
            }
            catch (Exception e)
            {
                // ignored
            }

            return result;
        }

        public void OnSentMessage(object sender, string message)
        {
            
        }

        private void OnFailedToSendMessage(object sender, string message)
        {
            
        }

        public void OnReceivedMessage(object sender, ChatEventArgs args)
        {
            
        }

        private void RegisterChatConnectionEvents()
        {
            ChatConnectionSuccess += OnChatConnectionSuccess;
            ChatConnectionClosed += OnChatConnectionClosed;
            ChatConnectionError += OnChatConnectionError;
        }
        
        private void DeregisterChatConnectionEvents()
        {
            ChatConnectionSuccess -= OnChatConnectionSuccess;
            ChatConnectionClosed -= OnChatConnectionClosed;
            ChatConnectionError -= OnChatConnectionError;
        }

        private void RegisterChatRoomEvents()
        {
            // Both room registration and deregistration do nothing while ChatRoom is null, so
            // handlers must be detached before the property is cleared or replaced.
            if (ChatRoom != null)
            {
                ChatRoom.Changed += ChatRoom_Changed;
                ChatRoom.ChatMessageReceived += ChatRoom_ChatMessageReceived;
            }
        }

        private void DeregisterChatRoomEvents()
        {
            if (ChatRoom != null)
            {
                ChatRoom.Changed -= ChatRoom_Changed; 
                ChatRoom.ChatMessageReceived -= ChatRoom_ChatMessageReceived;
            }
        }

        /// <summary>
        /// Attached when a connection succeeds and detached when it closes or fails.
        /// </summary>
        private void RegisterChatMessagesEvents()
        {
            ChatMessageSentEvent += OnSentMessage;
            ChatMessageFailedToSendEvent += OnFailedToSendMessage;
            ChatMessageReceived += OnReceivedMessage;
        }

        private void DeregisterChatMessagesEvents()
        {
            ChatMessageSentEvent -= OnSentMessage;
            ChatMessageFailedToSendEvent -= OnFailedToSendMessage;
            ChatMessageReceived -= OnReceivedMessage;
        }
        
    }
}
