using System.Threading;
using Ixtarex.Util;
using Ixtarex.Engine.Notifications;
using Newtonsoft.Json.Linq;
using Ixtarex.Aspects;

#if __IOS__
using MonoTouch;
#endif

#if __MacOS__
using MonoMac;
#endif

namespace Ixtarex.Engine {
	public partial class NotificationComponent {

		protected virtual void OnDeviceTokenReceived( string deviceToken ) {
			bool firstToken = DeviceToken == null && deviceToken != null;
			DeviceToken = deviceToken;

			if( firstToken ) {
				OnStartListening?.Invoke( this );
			}

			DeviceTokenReceived?.Invoke( this, deviceToken );
		}

		protected virtual void OnNotificationReceived( Notification notification ) {
			NotificationReceived?.Invoke( this, notification );
		}

		protected virtual void OnAlertWasDismissed( int tag ) {
			AlertWasDismissed?.Invoke( this, tag );
		}

		private void InvokeActions() {
			if( Invoker.CanExecuteInvokes ) {
				Invoker.ExecuteInvokes( CancellationToken );
			}
		}
	}
}
