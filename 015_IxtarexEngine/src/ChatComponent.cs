/*
 * Holds a user's chat room connection on the server and mirrors its state and events to clients.
 * On the server, OnStart may start a connection and listens for social profile changes.
 * ConnectToChatRoomServer then gets the nickname and language, subscribes to a public channel or a
 * private room, and listens for messages. OnConstantUpdate restarts the connection whenever the
 * state is Error. Each Remote method forwards the call when the request should be invoked
 * remotely, and otherwise runs its Server variant locally. Property setters go through NotifySet,
 * so OnPropertyChanged requests synchronization while the component is Active.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.Templates;
using Ixtarex.Util;
using EngineOnline.Engine;

namespace Ixtarex.Engine
{
	[Component ("Online Platform/Social/Chat", true)]
	public class ChatComponent : UserComponentBase
	{
		public delegate void ChatRoomJoinedHandler(ChatComponent sender, ChatRoom chatRoom, ChatOperationResult result);
		public delegate void ChatMessageReceivedHandler(ChatComponent sender, ChatMessage message, bool usernameChanged);

		public event EventHandler ChatConnectionError;
		public event EventHandler ChatConnectionSuccess;

		public event ChatRoomJoinedHandler ChatRoomJoined;
		public event ChatMessageReceivedHandler ChatMessageReceived;

		/// <summary>
		/// Language used when subscribing. It is read from the standard profile only while empty,
		/// and ChangeLanguageServer overwrites it, so the chosen language survives restarts.
		/// </summary>
		private string languageServer;
		/// <summary>
		/// Sender identity for outgoing messages, built from the session credential and social
		/// profile name. It is null until the first connect attempt, so profile updates before then
		/// are ignored.
		/// </summary>
		protected ChatUser chatSenderServer;

		/// <summary>
		/// Looked up from World on every access rather than cached.
		/// </summary>
		private TrackingManager TrackingManager => World.GetApplicationSystem<TrackingManager>();

		[TemplateIgnore(false)]
		[SyncReliable(false, -1, SyncAttribute.DirtyAttributeMode.NotifySet)]
		public bool IsPublicRoom
		{
			get { return isPublicRoom; }
			protected set { NotifySet(ref isPublicRoom, value, "IsPublicRoom"); } // public bool
		}

		[TemplateIgnore(false)]
		public string ChatRoomNameServer
		{
			get { return chatRoomNameServer; }
			protected set { NotifySet(ref chatRoomNameServer, value, "ChatRoomNameServer"); } // string
		}

		[TemplateIgnore(true)]
		public ChatRoomState ChatRoomState
		{
			get { return chatRoomStateServer; }
			// Only the Connected transition in ConnectToChatRoomServer goes through this setter.
			// Every other transition writes chatRoomStateServer directly and so bypasses
			// NotifySet.
			private set { NotifySet(ref chatRoomStateServer, value, "ChatRoomState"); } // ChatRoomState
		}

		[TemplateIgnore(false)]
		public bool AutomaticSelfStart
		{
			get { return automaticSelfStart; }
			protected set { NotifySet(ref automaticSelfStart, value, "AutomaticSelfStart"); } // bool
		}

		[TemplateIgnore(true)]
		[SyncReliable(false, -1, SyncAttribute.DirtyAttributeMode.StreamCompare)]
		public ChatRoom ChatRoom
		{
			get { return chatRoom; }
			private set { NotifySet(ref chatRoom, value, "ChatRoom"); } // ChatRoom
		}

		[TemplateIgnore(true)]
		[SyncReliable(false, -1, SyncAttribute.DirtyAttributeMode.Manual)]
		public ChatUsersManager Users
		{
			get { return users; }
			// The PropertyChanged handler moves from the old manager to the new one, so only the
			// current manager marks Users dirty. Marking is explicit because Users uses the Manual
			// dirty mode.
			private set { var oldUsers = users; if (NotifySet(ref users, value, "Users")) { if (oldUsers != null) { oldUsers.PropertyChanged -= Users_PropertyChanged; } if (users != null) { users.PropertyChanged += Users_PropertyChanged; } World.GetSynchronization().SetComponentPropertyDirty(this, "Users"); } }
		}

		private void Users_PropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Any change inside the manager marks the whole Users property dirty, since Manual
			// mode does no comparison of its own.
			World.GetSynchronization().SetComponentPropertyDirty(this, "Users");
		}

		bool isPublicRoom;
		string chatRoomNameServer;
		ChatRoomState chatRoomStateServer;
		bool automaticSelfStart;
		ChatRoom chatRoom;
		ChatUsersManager users;

		/// <summary>
		/// StartServer runs every connect through this shared task.
		/// </summary>
		SharedTask connectToChatRoomTask = new SharedTask (false);

		public override void OnStart ()
		{
			base.OnStart ();

			if (World.IsServer == true)
			{
				// Auto-start needs both a session and the AutomaticSelfStart flag.
				if (Session != null && AutomaticSelfStart)
				{
					StartServer (World.LevelCancellationToken).FireAndForget ();
				}

				var social = World.GetSocial();
				// GetSocial may return null, hence the null-conditional lookup.
				var socialProfileComponent = social?.GetUserComponent<SocialProfileComponent>(FedId);
				if (socialProfileComponent != null)
				{
					socialProfileComponent.SocialProfileUpdated += ChatComponentServer_SocialProfileUpdated;
				}
			}
			else if(World.IsServer == false)
			{
				// On clients, a language change is forwarded to the server through ChangeLanguage.
				World.GetLocalization().LanguageChangedAsync += Localization_LanguageChanged;

				ChatConnectionSuccess += ChatComponent_ChatConnectionSuccess;
				ChatConnectionError += ChatComponent_ChatConnectionError;
			}
		}

		void ChatComponent_ChatConnectionSuccess (object sender, EventArgs e)
		{
			TrackingManager.TrackOnlineConnectivity(ConnectivityType.CHAT, ConnectivityStatus.SUCCESS, string.Empty);
		}

		void ChatComponent_ChatConnectionError (object sender, EventArgs e)
		{
			TrackingManager.TrackOnlineConnectivity(ConnectivityType.CHAT, ConnectivityStatus.FAIL, "Connection Error");
		}

		public override void OnConstantUpdate ()
		{
			base.OnConstantUpdate ();

			// Fires a restart on every update while the state is Error. RestartServer calls
			// StopServer first, which sets Off so that StartServer actually reconnects.
			if (World.IsServer == true && chatRoomStateServer == ChatRoomState.Error)
			{
				RestartServer (World.LevelCancellationToken).FireAndForget ();
			}
		}

		protected override void OnCreate ()
		{
			base.OnCreate ();

			// Set through the field, so the PropertyChanged handler is attached to this first
			// manager here.
			users = new ChatUsersManager ();
			users.PropertyChanged += Users_PropertyChanged;
		}

		public override void OnStop ()
		{
			base.OnStop ();

			// Server side
			if (World.IsServer == true)
			{
				// Stops listening before the profile handler is detached.
				StopServer ();

				if (Session != null && World.GetSocial() != null && IsInitialized)
				{
					var socialProfileComponent = World.GetSocial().GetUserComponent<SocialProfileComponent>(FedId);
					if (socialProfileComponent != null)
					{
						socialProfileComponent.SocialProfileUpdated -= ChatComponentServer_SocialProfileUpdated;
					}
				}
			}
				// Client side
			else if(World.IsServer == false)
			{
				World.GetLocalization().LanguageChangedAsync -= Localization_LanguageChanged;

				ChatConnectionSuccess -= ChatComponent_ChatConnectionSuccess;
				ChatConnectionError -= ChatComponent_ChatConnectionError;
			}
		}

		protected override void OnPropertyChanged (string propertyName)
		{
			base.OnPropertyChanged (propertyName);

			if (Active)
			{
				// Inactive components change properties without requesting synchronization.
				World.GetSynchronization().RequestSynchronization();
			}
		}

		Task Localization_LanguageChanged (Culture to)
		{
			// The reconnect is not awaited, so the language event completes at once.
			ChangeLanguage(CancellationToken, to.Language.LanguageCode).FireAndForget ();
			return Task.CompletedTask;
		}

		#region MEHTODS

		[Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server, true)]
		public async Task<ChatOperationResult> SendMessage(CancellationToken ct, string message, CustomProperties customParams = null)
		{
			// When ShouldInvoke is true, the call and its arguments go to the remote side, with a
			// null customParams replaced by an empty set. Otherwise the message is trimmed and
			// sent locally; for example, "  hi " is sent as "hi".
			var request = this.RemoteRequest();
			if (request.ShouldInvoke)
			{
				return (ChatOperationResult) (await request.InvokeAsync (ct, message, customParams ?? new CustomProperties()));
			}

			var result = await SendMessageServer (ct, message.Trim(), customParams);
			ct.ThrowIfCancellationRequested ();
			return result;
		}

		[Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server, true)]
		public async Task<ChatOperationResult> ChangeLanguage(CancellationToken ct, string language)
		{
			// Non-public rooms refuse before any forwarding happens, using the synced IsPublicRoom
			// value.
			if (!IsPublicRoom)
				return ChatOperationResult.IgnoringLanguageChanges;

			var request = this.RemoteRequest();
			if (request.ShouldInvoke)
			{
				return (ChatOperationResult) (await request.InvokeAsync (ct, language));
			}

			var result = await ChangeLanguageServer (ct, language);
			ct.ThrowIfCancellationRequested ();
			return result;
		}

		[Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server, true)]
		private async Task<ChatOperationResult> RepairConnection(CancellationToken ct)
		{
			// Repair proceeds only from Disconnected, the state ConnectToChatRoomServer sets when
			// cancelled after a room was obtained.
			if (chatRoomStateServer != ChatRoomState.Disconnected)
				return ChatOperationResult.Failed;

			var request = this.RemoteRequest();
			if (request.ShouldInvoke)
			{
				return (ChatOperationResult) (await request.InvokeAsync (ct));
			}

			var result = await RepairConnectionServer (ct);
			ct.ThrowIfCancellationRequested ();
			return result;
		}
		#endregion

		#region SERVER CALLS

		public virtual async Task StartServer(CancellationToken ct)
		{
			// Only the Off state triggers a connect. Calls in Connected, Disconnected or Error do
			// nothing, which is why RestartServer stops first.
			if (chatRoomStateServer == ChatRoomState.Off)
			{
				await connectToChatRoomTask.RunTask (() => ConnectToChatRoomServer (Session, ct));
				ct.ThrowIfCancellationRequested ();
			}
		}

		public void StopServer()
		{
			if (ChatRoom != null)
			{
				// ChatRoom itself is kept, so the next connect can merge it through
				// MergeRoomsFromDisconnection.
				ChatRoom.StopListening ();
				ChatRoom.ChatMessageReceived -= ServerSideChatRoom_ChatMessageReceived;
			}

			chatRoomStateServer = ChatRoomState.Off;
		}
		public async Task RestartServer(CancellationToken ct)
		{
			StopServer ();
			await StartServer (ct);
			ct.ThrowIfCancellationRequested();
		}

		protected void KillServer()
		{
			StopServer ();
			// Clearing ChatRoom means the next connect has no old room to merge.
			ChatRoom = null;
		}

		private async Task ConnectToChatRoomServer(Session session, CancellationToken ct)
		{
			try
			{
				// The nickname comes from the social profile name; a null profile result leaves
				// Nickname null.
				var socialProfileResult = await session?.GetService<SocialProfileService>()?.GetSocialProfile(ct, session.Credential);
				ct.ThrowIfCancellationRequested ();

				chatSenderServer = new ChatUser ();
				chatSenderServer.Credential = session.Credential;
				chatSenderServer.Nickname = socialProfileResult?.Name;
				
				// The language is fetched once; later connects reuse the stored or changed value.
				if (string.IsNullOrEmpty(languageServer))
				{
					var standardProfileResult = await session.GetService<StorageService>().GetProfile().GetStandardProfile(ct);
					ct.ThrowIfCancellationRequested ();
					languageServer = standardProfileResult.Language;
				}

				// The previous room is kept so its data can be merged into the new one.
				var oldRoom = ChatRoom;
				// Public rooms subscribe to a channel and private ones to a room. Each subscribe
				// passes a fresh GUID string.
				if (IsPublicRoom)
				{
					ChatRoom = await session.GetService<ChatService>().SubscribeToChannel(ChatRoomNameServer, languageServer, Guid.NewGuid ().ToString (), ct);
					ct.ThrowIfCancellationRequested ();
				}
				else
				{
					ChatRoom = await session.GetService<ChatService>().SubscribeToRoom(ChatRoomNameServer, languageServer, Guid.NewGuid ().ToString (), ct);
					ct.ThrowIfCancellationRequested ();
				}

				// A null room ends the attempt in Off and raises the error event, with no joined
				// event.
				if (ChatRoom == null)
				{
					chatRoomStateServer = ChatRoomState.Off;
					OnChatConnectionError();
					return;
				}
				ChatRoom.MergeRoomsFromDisconnection (oldRoom);

				ChatRoom.Changed += ChatRoom_Changed;
				ChatRoom.ChatMessageReceived += ServerSideChatRoom_ChatMessageReceived;
				ChatRoomState = ChatRoomState.Connected;

				OnChatRoomJoined (ChatOperationResult.Success);

				OnChatConnectionSuccess();

				// The state returned by StartListening becomes the current state. If it is Error,
				// OnConstantUpdate restarts the connection.
				chatRoomStateServer = await ChatRoom.StartListening (ct);
				ct.ThrowIfCancellationRequested();
			}
			catch (OperationCanceledException)
			{
				// Only cancellation is caught here. With a room in hand the state becomes
				// Disconnected, which RepairConnection can act on; without one it becomes Off and
				// the error event is raised.
				if (ChatRoom != null)
					chatRoomStateServer = ChatRoomState.Disconnected;
				else
				{
					chatRoomStateServer = ChatRoomState.Off;
					OnChatConnectionError();
				}
			}
		}

		[Remote(RemoteAttribute.Permission.Server, RemoteAttribute.Permission.Any, true)]
		private void OnChatConnectionError()
		{
			// Raised locally first, then passed through RemoteCall so the other side receives it
			// too.
			if (ChatConnectionError != null)
				ChatConnectionError (this, EventArgs.Empty);

			this.RemoteCall().CheckAndInvoke ();
		}

		[Remote(RemoteAttribute.Permission.Server, RemoteAttribute.Permission.Any, true)]
		private void OnChatConnectionSuccess()
		{
			if (ChatConnectionSuccess != null)
				ChatConnectionSuccess (this, EventArgs.Empty);

			this.RemoteCall().CheckAndInvoke ();
		}	

		public async virtual Task<ChatOperationResult> SendMessageServer(CancellationToken ct, string message, CustomProperties customParams)
		{
			ChatOperationResult result = ChatOperationResult.Failed;
			if (ChatRoom == null)
				return result;

			try
			{
				// Any exception is swallowed. A cancellation detected after the send is caught as
				// well, and result keeps the value already assigned.
				var success = await ChatRoom.SendMessage (chatSenderServer, message, customParams, ct);
				result = success ? ChatOperationResult.Success : ChatOperationResult.Failed;
				ct.ThrowIfCancellationRequested ();
			}
			catch (Exception)
			{
			}

			return result;
		}

		public async virtual Task<ChatOperationResult> SendNotificationServer(CancellationToken ct, string message, CustomProperties customParams)
		{
			var result = ChatOperationResult.Failed;
			if (ChatRoom == null)
				return result;
			try
			{
				if (customParams == null)
					customParams = new CustomProperties ();
				// Tags the message as a notification, replacing any existing "_sub_type" entry in
				// the caller's properties object.
				customParams.AddOrReplace ("_sub_type", "Notification");

				var success = await ChatRoom.SendMessage (chatSenderServer, message, customParams, ct);
				result = success ? ChatOperationResult.Success : ChatOperationResult.Failed;
			}
			catch (Exception)
			{
			}
			return result;
		}

		public async virtual Task<ChatOperationResult> ChangeLanguageServer(CancellationToken ct, string language)
		{
			if (!IsPublicRoom)
				return ChatOperationResult.IgnoringLanguageChanges;

			ChatOperationResult result = ChatOperationResult.Failed;
			if (ChatRoom == null)
				return result;

			try
			{
				// The language is stored before the restart so the reconnect subscribes with it.
				// The restart uses the level token, not ct.
				languageServer = language;
				await RestartServer (World.LevelCancellationToken);
				ct.ThrowIfCancellationRequested ();
				result = ChatOperationResult.Success;
			}
			catch (Exception)
			{
			}

			return result;
		}

		public async virtual Task<ChatOperationResult> RepairConnectionServer(CancellationToken ct)
		{
			// A room that is still listening is not restarted.
			if (ChatRoom?.Listening == true)
			{
				return ChatOperationResult.Failed;
			}

			ChatOperationResult result = ChatOperationResult.Failed;
			try
			{
				await RestartServer (World.LevelCancellationToken);
				ct.ThrowIfCancellationRequested ();
				result = ChatOperationResult.Success;
			}
			catch (Exception)
			{
			}

			return result;
		}

		private void ChatRoom_Changed (ChatRoom sender)
		{
			World.GetSynchronization().RequestSynchronization();
		}

		private void ServerSideChatRoom_ChatMessageReceived(ChatRoom sender, ChatMessage message)
		{
			World.GetSynchronization().RequestSynchronization();

			// Users records the message and reports whether the sender's name changed, which is
			// passed on to listeners.
			var usernameChanged = Users.OnChatMessageReceived (message);

			// Notify client
			OnChatMessageReceived (message, usernameChanged);
		}

		protected void ChatComponentServer_SocialProfileUpdated(SocialProfileComponent sender, SocialProfile socialProfile)
		{
			if (chatSenderServer == null || ChatRoom == null)
				return;
			
			chatSenderServer.Nickname = socialProfile.Name;
			// Rewrites the nickname on stored messages whose sender credential matches the updated
			// profile.
			foreach (var message in ChatRoom.ChatMessages)
			{
				if (message.Sender.Credential == socialProfile.Credential)
					message.Sender.Nickname = socialProfile.Name;
			}
		}

		[Remote(RemoteAttribute.Permission.Server, RemoteAttribute.Permission.Client, true)]
		private void OnChatRoomJoined(ChatOperationResult result)
		{
			// Passed through RemoteCall with the result before the local event fires.
			this.RemoteCall().CheckAndInvoke (result);

			if (ChatRoomJoined != null)
				ChatRoomJoined(this, ChatRoom, result);
		}

		[Remote(RemoteAttribute.Permission.Server, RemoteAttribute.Permission.Client, true)]
		private void OnChatMessageReceived(ChatMessage message, bool usernameChanged)
		{
			this.RemoteCall().CheckAndInvoke (message, usernameChanged);

			// Without a room, the local event is skipped, though the remote call above has already
			// been made.
			if (ChatRoom == null)
				return;

			if (ChatMessageReceived != null)
				ChatMessageReceived(this, message, usernameChanged);
		}

		#endregion
	}
}
