/*
 * Bridges a native notification component to the managed notification pipeline. Each instance
 * takes an integer id, registers itself in a static id-to-instance map, and passes that id,
 * together with three static callback delegates, to the native constructor. Native code calls back
 * with the id, and the static dispatchers look up the instance and forward the device token, a
 * wrapped notification or an alert tag to its virtual hooks. OnDestroy removes the id so that
 * later callbacks for it are dropped, while Dispose destructs the owned native object.
 * SetFastValue and GetNativeNotificationFastToken map member names to integer tokens for direct
 * field writes.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using MonoTouch;
using System.Runtime.InteropServices;
using Ixtarex.Collections;
using Ixtarex.Engine.Notifications;

namespace Ixtarex.Engine
{
	[Component("Notification", false)]
	public class NativeNotificationComponent : BaseNotificationComponent, IDisposable, INativeReference, Ixtarex.Aspects.IFastAccess
	{
		public delegate void DeviceTokenReceivedFunc (int instance_ID, String deviceToken);
		public delegate void NotificationReceivedFunc (int instance_ID, IntPtr notification);
		public delegate void AlertWasDismissedFunc (int instance_ID, int tag);

		/// <summary>
		/// Lets the static callbacks, which receive only an id, reach the right instance.
		/// </summary>
		private static Dictionary<int, NativeNotificationComponent> instances = new Dictionary<int, NativeNotificationComponent>();
		/// <summary>
		/// Pre-incremented, so the first id is 1 and removed ids are not handed out again.
		/// </summary>
		private static int currentId = 0;
		private int selfId;

		[DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern void NativeNotificationComponent_Destruct(IntPtr self);
		[DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern IntPtr NativeNotificationComponent_Construct (int instance_ID, DeviceTokenReceivedFunc deviceTokenReceived, NotificationReceivedFunc notificationReceived, AlertWasDismissedFunc alertWasDismissedFunc);

		/// <summary>
		/// Held in static fields so the delegates stay referenced for as long as native code may
		/// call them.
		/// </summary>
		static DeviceTokenReceivedFunc DeviceTokenReceivedDelegate = new DeviceTokenReceivedFunc (DispatchDeviceTokenReceived);
		static NotificationReceivedFunc NotificationReceivedDelegate = new NotificationReceivedFunc (DispatchNotificationReceived);
		static AlertWasDismissedFunc AlertWasDismissedDelegate = new AlertWasDismissedFunc (DispatchAlertWasDismissed);

		/// <summary>
		/// Unregisters before base teardown; native callbacks that arrive afterwards find no entry
		/// and return without effect.
		/// </summary>
		protected override void OnDestroy()
		{
			UnassignId();

			base.OnDestroy();
		}

		private void AssignId()
		{
			selfId = ++currentId;
			instances.Add(selfId, this);
		}

		private void UnassignId()
		{
			instances.Remove(selfId);
		}

		/// <summary>
		/// The id must be registered before the native side is built, because every callback
		/// carries it.
		/// </summary>
		public NativeNotificationComponent ()
		{
			AssignId();

			ConstructNative(selfId, DeviceTokenReceivedDelegate, NotificationReceivedDelegate, AlertWasDismissedDelegate);
		}

		public override INotificationSystem System
		{
			get
			{
				return NativeNotificationSystem.Instance;
			}
		}

		public bool Disposed { get { return disposed; } }

		/// <summary>
		/// Reverse P/Invoke target and therefore static; callbacks with unknown ids are ignored.
		/// </summary>
		[MonoTouch.MonoPInvokeCallback (typeof (NativeNotificationComponent.DeviceTokenReceivedFunc))]
		private static void DispatchDeviceTokenReceived (int id, String deviceToken)
		{
			NativeNotificationComponent component;
			if (instances.TryGetValue(id, out component))
			{
				// The token is stored before the hook runs, so overrides already see it in
				// DeviceToken.
				component.DeviceToken = deviceToken;
				component.OnDeviceTokenReceived(deviceToken);
			}
		}

		[MonoTouch.MonoPInvokeCallback (typeof (NativeNotificationComponent.NotificationReceivedFunc))]
		private static void DispatchNotificationReceived(int id, IntPtr notif)
		{
			NativeNotificationComponent component;
			if (instances.TryGetValue(id, out component))
			{
				// FromUnmanagedPtr does not own the pointer, so disposing this wrapper leaves the
				// native notification alive.
				var notifObj = new Notification(MarshalledNotification.FromUnmanagedPtr(notif), component.System.Context);
				// The subclass hook runs first, then the base-class notification.
				component.OnNotificationReceived(notifObj);
				component.NotifyNotificationReceived(notifObj);
			}
		}

		[MonoTouch.MonoPInvokeCallback (typeof (NativeNotificationComponent.AlertWasDismissedFunc))]
		private static void DispatchAlertWasDismissed (int id, int tag)
		{
			NativeNotificationComponent component;
			if (instances.TryGetValue(id, out component))
			{
				component.OnAlertWasDismissed(tag);
			}
		}

		protected virtual void OnDeviceTokenReceived (String deviceToken)
		{
			if (Verbose) { }
		}

		protected virtual void OnNotificationReceived (Notification notification)
		{
			if (Verbose) { }
		}

		[Ixtarex.Templates.TemplateIgnore]
		IntPtr INativeReference.Self
		{
			get
			{
				if (self == IntPtr.Zero)
					throw new ObjectDisposedException("Object " + this.GetType().Name + " is disposed.");
				return self;
			}
		}

		[Ixtarex.Templates.TemplateIgnore] IntPtr self;

		private bool autoDestroy = true;

		bool disposed;
		protected event Action Disposing;

		protected void InitSelf (IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
				GC.SuppressFinalize (this);
		}
	
		private void CloseHandle ()
		{
			if (self != IntPtr.Zero && autoDestroy) {
				NativeNotificationComponent_Destruct(self);
				self = IntPtr.Zero;
			}
		}
	
		void IDisposable.Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}

        public void Dispose ()
        {
            ((System.IDisposable)this).Dispose();
        }
	
		/// <summary>
		/// Same once-only disposal as MarshalledNotification; ConstructNative binds the handle as
		/// owned, so CloseHandle destructs it.
		/// </summary>
		protected virtual void Dispose (bool disposing)
		{
			if (!disposed) {
				if (disposing) {
					var evt = Disposing;
					if (evt != null)
						evt ();
				}
						
				CloseHandle ();
						
				disposed = true;
			}
		}
		
		~NativeNotificationComponent ()
		{
			Console.WriteLine ("WARNING: Object of type NativeNotificationComponent was not disposed");
		}

		protected virtual void ConstructNative(int instance_ID, DeviceTokenReceivedFunc deviceTokenReceived, NotificationReceivedFunc notificationReceived, AlertWasDismissedFunc alertWasDismissedFunc)
		{
			InitSelf( NativeNotificationComponent_Construct(instance_ID, deviceTokenReceived, notificationReceived, alertWasDismissedFunc), true );
		}

void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
{
// Nonzero levels belong to base classes, so the level is decremented and the call is forwarded.
if (level != 0) {
	SetFastValueAtLevel(token, level - 1, value);
    return;
}
switch (token) {
	// Tokens 6 to 8 are the read-only System, Disposed and Self members; writes to them are
	// ignored.
	case 6: 
				return;
	case 7: 
				return;
	case 8: 
				return;
	case 1: 
				// Unboxing casts throw InvalidCastException if value holds a different boxed type.
				selfId = (System.Int32)value;
				return;
	case 2: 
				self = (System.IntPtr)value;
				return;
	case 3: 
				Disposing = (System.Action)value;
				return;
	case 4: 
				autoDestroy = (System.Boolean)value;
				return;
	case 5: 
				disposed = (System.Boolean)value;
				return;
	default: 
				throw new Ixtarex.Aspects.FastAccessException(token);
			}
}

		static Dictionary<FastTokenKey, int> __FastAccessMap;
		/// <summary>
		/// Synchronized on a static method locks on the type, so the map is built once even across
		/// threads.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		static protected int GetNativeNotificationFastToken(FastTokenKey fastTokenKey, int level)
		{
			if(__FastAccessMap == null)
			{
				__FastAccessMap = new Dictionary<FastTokenKey, int>(8){
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NativeNotificationComponent", "selfId"), 1},
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NativeNotificationComponent", "self"), 2},
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NativeNotificationComponent", "Disposing"), 3},
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NativeNotificationComponent", "autoDestroy"), 4},
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NativeNotificationComponent", "disposed"), 5},
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NativeNotificationComponent", "System"), 6},
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NativeNotificationComponent", "Disposed"), 7},
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NativeNotificationComponent", "Ixtarex.Engine.INativeReference.Self"), 8},
				};
			};

			int token;
			// Names not found are looked up in BaseNotificationComponent one level up; found
			// tokens carry the level in the top byte. For example, "self" at level 1 gives 2 | 1
			// << 24 = 16777218.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
				token = Ixtarex.Engine.BaseNotificationComponent.GetFastTokenAtLevel(fastTokenKey, level + 1);
			else
				token |= level << 24;

			return token;
		}

	}
}
