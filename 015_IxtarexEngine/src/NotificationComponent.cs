using System.Threading;
using System.Threading.Tasks;
using System;
using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.Engine.Notifications;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using EngineOnline.Engine;

#if __IOS__
using MonoTouch;
#endif

#if __MacOS__
using MonoMac;
#endif

namespace Ixtarex.Engine {
	[Component("Notification")]
	public partial class NotificationComponent : Component {

		public event OnStartListeningDelegate OnStartListening;
		public event EventHandler<string> DeviceTokenReceived;
		public event EventHandler<Notification> NotificationReceived;
		public event EventHandler<int> AlertWasDismissed;

		public IEnumerable<Notification> LaunchedNotifications {
			get {
				return System.LaunchNotifications;
			}
		}
		protected void NotifyNotificationReceived( Notification notif ) {
			NotificationReceived?.Invoke( this, notif );
		}

		protected ExecutionGate ConnectionGate = new ExecutionGate( true );
		protected MainThreadInvoker Invoker = new MainThreadInvoker();

		public NotificationComponent() {
			AssignId();
			ConstructNative( selfId, DeviceTokenReceivedDelegate, NotificationReceivedDelegate, AlertWasDismissedDelegate );
			Badges = new BadgeManager( System );
		}

		bool autoDestroy = true;

		public virtual INotificationSystem System {
			get {
				return NativeNotificationSystem.Instance;
			}
		}

		public string DeviceToken { get; private set; }
		public bool IsEndPointRegistered { get; private set; }

		public ClientLink DefaultLink {
			get {
				return this.World.GetClient().CurrentClientLink;
			}
		}

		public MessagingTransportType TransportType {
			get {
				return GetPushNotificationTransport();
			}
		}

		public BadgeManager Badges { get; protected set; }
		public virtual IScheduler Scheduler { get; protected set; }

		public virtual bool ReadyToSchedule {
			get {
				return Scheduler.ReadyToSchedule;
			}
			protected set {
				Scheduler.ReadyToSchedule = value;
			}
		}

		public virtual bool Verbose { get; set; }

		public override void OnStart() {
			base.OnStart();

			if( Scheduler == null ) {
				Scheduler = new Scheduler<ScheduleConfig>( System ); //Standard scheduler
				ReadyToSchedule = true;
			}

			if( !SceneExtentions.IsServer( this.World ) ) {
				var client = this.World.GetClient();
				ConnectionGate.Locked = !client.IsConnected;

				client.LinkReady += Client_LinkReady;
			}
		}

		protected override void OnDestroy() {
			UnassignId();
			base.OnDestroy();
		}

		public override void OnStop() {
			if( !SceneExtentions.IsServer( this.World ) ) {
				var client = this.World.GetClient();
				ConnectionGate.Locked = false;

				client.LinkReady -= Client_LinkReady;
			}

			base.OnStop();
		}

		public override void OnUpdate() {
			base.OnUpdate();
			InvokeActions();
		}

		void Client_LinkReady( object sender, ClientLink e ) {
			ConnectionGate.Locked = e.IsDisconnected;
		}

		public int BadgeCount {
			get {
				if(!System.Context.IconBadgeAvailable) {
					return Badges.Total;
				} else {
					return System.BadgeNumber;
				}
			}
		}

		public string SoundName {
			get {
				return System.SoundName;
			}
			set {
				System.SoundName = value;
			}
		}


		public async Task RegisterForRemoteNotificationsAsync( CancellationToken ct ) {
			if( !SceneExtentions.IsServer( this.World ) ) {
				await System.RegisterAsync( ct );

				var token = System.DeviceToken;

				if( token != null ) {
					if( DefaultLink == null || DefaultLink.IsDisconnected ) {
						ConnectionGate.Lock();
					}

					await ConnectionGate.CheckPoint.WaitForUnlock( ct );
					ct.ThrowIfCancellationRequested();

					await RegisterEndPoint( token, ct );
				}
			}
		}
		JObject MakeRegisterPNControlMessageObject( string endpoint ) {
			return new JObject {
				{ "action", Connection.RequestName.RegisterPNTransport.ToString() },
				{ "transport", GetPushNotificationTransport().ToString() },
				{ "endpoint", endpoint },
				{ "anonymous", this.World.GetAuthentication().AnonymousCredential.ToString() },
				{ "fedId", this.World.GetAuthentication().FedId.ToString() },
			};
		}

		JObject MakeUnregisterPNControlMessageObject( bool forceIdFromClient = false ) {
			return new JObject {
				{ "action", Connection.RequestName.UnregisterPNTransport.ToString() },
				{ "transport", GetPushNotificationTransport().ToString() },
				{ "anonymous", this.World.GetAuthentication().AnonymousCredential.ToString() },
				{ "fedId", this.World.GetAuthentication().FedId.ToString() },
				{ "forceIdFromClient", forceIdFromClient}
			};
		}

		async Task<bool> RegisterEndPoint( string endpoint, CancellationToken ct ) {
			await UnregisterEndPoint( ct );

			var currentLink = DefaultLink;
			if(currentLink != null && currentLink.IsConnected) {
				return await Invoker.InvokeAndWait( execToken => SendRegisterControlMessage( currentLink, endpoint, execToken ), CancellationToken );
			} else {
				return false;
			}
		}

		async Task<bool> UnregisterEndPoint( CancellationToken ct ) {
			return await UnregisterEndPoint( false, ct );
		}

		async Task<bool> UnregisterEndPoint( bool forceFedIdFromClient, CancellationToken ct ) {

			var currentLink = DefaultLink;
			if(currentLink != null && currentLink.IsConnected) {
				return await Invoker.InvokeAndWait( execToken => SendUnregisterControlMessage( currentLink, forceFedIdFromClient, execToken ), CancellationToken );
			} else {
				return false;
			}
		}


		async Task<bool> SendRegisterControlMessage( ClientLink currentLink,string endpoint, CancellationToken ct ) {
			if(Invoker.InvokeRequired) {
				return false;
			}

			if(currentLink.IsConnected && this.World.GetAuthentication() != null && currentLink.Connection != null) {
				await currentLink.Connection.SendControlMessage(
					Connection.MessageType.Message,
					MakeRegisterPNControlMessageObject(endpoint),
					this.World.LevelCancellationToken
				);

				return true;
			}

			return false;
		}

		async Task<bool> SendUnregisterControlMessage( ClientLink currentLink, bool forceFedIdFromClient, CancellationToken ct ) {
			if(Invoker.InvokeRequired) {
				return false;
			}

			if(currentLink.IsConnected && this.World.GetAuthentication() != null && currentLink.Connection != null) {
				await currentLink.Connection.SendControlMessage(
					Connection.MessageType.Message,
					MakeUnregisterPNControlMessageObject( forceFedIdFromClient ),
					this.World.LevelCancellationToken
				);
				return true;
			}

			return false;
		}

		protected MessagingTransportType GetPushNotificationTransport() {
			switch( GameApplication.Instance.PlatformId ) {
				case PlatformId.Windows8:
					return MessagingTransportType.wns;

				case PlatformId.WindowsPhone8:
					return MessagingTransportType.mpns;

				case PlatformId.Android:
					return MessagingTransportType.gcm;

				default:
					return MessagingTransportType.apns;
			}
		}

		public async Task UnregisterForRemoteNotificationsAsync( CancellationToken ct ) {
			await UnregisterForRemoteNotificationsAsync( false, ct );
		}

		public async Task UnregisterForRemoteNotificationsAsync( bool forceFedIdFromClient, CancellationToken ct ) {
			if( DefaultLink == null || DefaultLink.IsDisconnected ) {
				ConnectionGate.Lock();
			}

			await ConnectionGate.CheckPoint.WaitForUnlock( ct );
			ct.ThrowIfCancellationRequested();

			await UnregisterEndPoint( forceFedIdFromClient, ct );
			ct.ThrowIfCancellationRequested();

			await System.UnregisterAsync( ct );
			ct.ThrowIfCancellationRequested();
		}

		[Obsolete("Use Scheduler instead.")]
		public virtual void ScheduleLocalNotification( NotificationArgs settings, bool cancelPrevious = true ) {
			Action action = new Action( ()=> {
				if( disposed ) {
					return;
				}

				Scheduler.Schedule( settings, cancelPrevious );
			} );

			if( GameApplication.Instance.Context.IsOnExecutingThread ) {
				action();
			} else {
				GameApplication.Instance.Context.Post( x=> {
					action();
				}, null );
			}
		}

		public virtual void CancelLocalNotification( string key ) {
			Scheduler.Cancel( key, true );
		}
	}
}
