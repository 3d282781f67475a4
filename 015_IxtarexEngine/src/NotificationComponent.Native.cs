using System;
using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.Engine.Notifications;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
#if __IOS__
using MonoTouch;
#endif
#if __MacOS__
using MonoMac;
#endif
#if __ANDROID__
using System.Runtime.InteropServices;
#endif
namespace Ixtarex.Engine {
	public partial class NotificationComponent : System.IDisposable, INativeReference, Ixtarex.Aspects.IFastAccess {
		public delegate void DeviceTokenReceivedFunc( int instance_ID, string deviceToken );
		public delegate void NotificationReceivedFunc( int instance_ID, System.IntPtr notification );
		public delegate void AlertWasDismissedFunc( int instance_ID, int tag );
		public delegate void OnStartListeningDelegate( NotificationComponent notificationComponent );
		[DllImport("nativeengine", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
		static private extern void NotificationComponent_Destruct( System.IntPtr self );
		[DllImport("nativeengine", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
		static private extern global::System.IntPtr NotificationComponent_Construct( int instance_ID, DeviceTokenReceivedFunc deviceTokenReceived, NotificationReceivedFunc notificationReceived, AlertWasDismissedFunc alertWasDismissedFunc );
		static private DeviceTokenReceivedFunc DeviceTokenReceivedDelegate = new DeviceTokenReceivedFunc( DispatchDeviceTokenReceived );
		static private NotificationReceivedFunc NotificationReceivedDelegate = new NotificationReceivedFunc( DispatchNotificationReceived );
		static private AlertWasDismissedFunc AlertWasDismissedDelegate = new AlertWasDismissedFunc( DispatchAlertWasDismissed );
		static private Dictionary<int, NotificationComponent> instances = new Dictionary<int, NotificationComponent>();
		static private int currentId = 0;
		private int selfId;
		private void AssignId() {
			selfId = ++currentId;
			instances.Add( selfId, this );
		}
		private void UnassignId() {
			instances.Remove( selfId );
		}
		[global::Ixtarex.Templates.TemplateIgnoreAttribute(true)]
		private global::System.IntPtr self;
		private bool disposed;
		[System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int GetNotificationFastToken(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level) {
			if (__FastAccessMap == null) {
				__FastAccessMap = new global::System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, Int32>(24)
				{
					[new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NotificationComponent", "OnStartListening")] = 1,
					[new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NotificationComponent", "DeviceTokenReceived")] = 2,
					[new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NotificationComponent", "NotificationReceived")] = 3,
					[new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NotificationComponent", "AlertWasDismissed")] = 4,
					[new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NotificationComponent", "selfId")] = 5,
					[new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NotificationComponent", "ConnectionGate")] = 6,
					[new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NotificationComponent", "Invoker")] = 7,
					[new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NotificationComponent", "self")] = 8,
					[new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NotificationComponent", "Disposing")] = 9,
					[new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NotificationComponent", "autoDestroy")] = 10,
					[new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NotificationComponent", "disposed")] = 11,
					[new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NotificationComponent", "LaunchedNotifications")] = 12,
					[new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NotificationComponent", "System")] = 13,
					[new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NotificationComponent", "DeviceToken")] = 14,
					[new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NotificationComponent", "IsEndPointRegistered")] = 15,
					[new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NotificationComponent", "DefaultLink")] = 16,
					[new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NotificationComponent", "TransportType")] = 17,
					[new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NotificationComponent", "Badges")] = 18,
					[new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NotificationComponent", "Scheduler")] = 19,
					[new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NotificationComponent", "ReadyToSchedule")] = 20,
					[new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NotificationComponent", "BadgeCount")] = 21,
					[new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NotificationComponent", "SoundName")] = 22,
					[new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NotificationComponent", "Verbose")] = 23,
					[new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NotificationComponent", "Ixtarex.Engine.INativeReference.Self")] = 24
				};
			}
			int value = default(Int32);
			if (__FastAccessMap.TryGetValue(fastTokenKey, out value))
			{
				value |= level << 24;
			}
			else
			{
				value = Ixtarex.Engine.Component.GetFastTokenAtLevel(fastTokenKey, level + 1);
			}

			return value;
		}

		void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, System.Object value)
		{
			if(level != 0)
			{ base.SetFastValueAtLevel(token, level - 1, value); }
			else
			{
				switch(token) {
					case 12:
					{break;}
					case 13:
					{break;}
					case 16:
					{break;}
					case 17:
					{break;}
					case 21:
					{break;}
					case 24:
					{break;}
					case 1: {
						OnStartListening = (global::Ixtarex.Engine.NotificationComponent.OnStartListeningDelegate)value;
						break;
					}
					case 2: {
						DeviceTokenReceived = (global::System.EventHandler<System.String>)value;
						break;
					}
					case 3: {
						NotificationReceived = (global::System.EventHandler<global::Ixtarex.Engine.Notifications.Notification>)value;
						break;
					}
					case 4: {
						AlertWasDismissed = (global::System.EventHandler<System.Int32>)value;
						break;
					}
					case 5: {
						selfId = (global::System.Int32)value;
						break;
					}
					case 6: {
						ConnectionGate = (global::Ixtarex.Util.ExecutionGate)value;
						break;
					}
					case 7: {
						Invoker = (global::Ixtarex.Engine.MainThreadInvoker)value;
						break;
					}
					case 8: {
						self = (global::System.IntPtr)value;
						break;
					}
					case 9: {
						Disposing = (global::System.Action)value;
						break;
					}
					case 10: {
						autoDestroy = (global::System.Boolean)value;
						break;
					}
					case 11: {
						disposed = (global::System.Boolean)value;
						break;
					}
					case 14: {
						DeviceToken = (global::System.String)value;
						break;
					}
					case 15: {
						IsEndPointRegistered = (global::System.Boolean)value;
						break;
					}
					case 18: {
						Badges = (global::Ixtarex.Engine.Notifications.BadgeManager)value;
						break;
					}
					case 19: {
						Scheduler = (global::Ixtarex.Engine.Notifications.IScheduler)value;
						break;
					}
					case 20: {
						ReadyToSchedule = (global::System.Boolean)value;
						break;
					}
					case 22: {
						SoundName = (global::System.String)value;
						break;
					}
					case 23: {
						Verbose = (global::System.Boolean)value;
						break;
					}
					default:
						throw new global::Ixtarex.Aspects.FastAccessException(token);
				}
			}
		}
		private static Dictionary<global::Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

		[global::Ixtarex.Templates.TemplateIgnoreAttribute(true)]
		global::System.IntPtr INativeReference.Self {
			get {
				if( self == global::System.IntPtr.Zero ) {
					throw new System.ObjectDisposedException("Object " + this.GetType().Name + " is disposed.");
				}
				return self;
			}
		}

		protected event System.Action Disposing;
		protected void InitSelf( global::System.IntPtr _self, bool autoDestroy = true) {
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
				global::System.GC.SuppressFinalize(this);
		}
		private void CloseHandle() {
			if (self != global::System.IntPtr.Zero && autoDestroy) {
				NotificationComponent_Destruct( self );
				self = global::System.IntPtr.Zero;
			}
		}
		void System.IDisposable.Dispose() {
			Dispose2( true );
			global::System.GC.SuppressFinalize( this );
		}
		public void Dispose() {
			((System.IDisposable)this).Dispose();
		}
		protected virtual void Dispose2( bool disposing ) {
            if( !disposed ) {
                if( disposing ) {
                    Disposing?.Invoke();
                }
				CloseHandle();
				this.disposed = true;
			}
		}
		~NotificationComponent() {
			global::System.Console.WriteLine("WARNING: Object of type NotificationComponent was not disposed");
		}
		protected virtual void ConstructNative( int instance_ID, DeviceTokenReceivedFunc deviceTokenReceived, NotificationReceivedFunc notificationReceived, AlertWasDismissedFunc alertWasDismissedFunc ) {
			InitSelf( NotificationComponent_Construct( instance_ID, deviceTokenReceived, notificationReceived, alertWasDismissedFunc ), true );
		}
		[MonoTouch.MonoPInvokeCallback( typeof( DeviceTokenReceivedFunc ) )]
		static private void DispatchDeviceTokenReceived( int id, string deviceToken ) {
			NotificationComponent instance;
			if( instances.TryGetValue( id, out instance ) ) {
				instance.OnDeviceTokenReceived( deviceToken );
			}
		}
		[MonoTouch.MonoPInvokeCallback( typeof( NotificationReceivedFunc ) )]
		static private void DispatchNotificationReceived( int id, System.IntPtr notif ) {
			NotificationComponent instance;
			if( instances.TryGetValue( id, out instance ) ) {
				instance.OnNotificationReceived( new Notification( MarshalledNotification.FromUnmanagedPtr( notif ), instance.System.Context ) );
			}
		}
		[MonoTouch.MonoPInvokeCallback( typeof( AlertWasDismissedFunc ) )]
		static private void DispatchAlertWasDismissed( int id, int tag ) {
			NotificationComponent instance;
			if( instances.TryGetValue( id, out instance ) ) {
				instance.OnAlertWasDismissed( tag );
			}
		}
	}
}
