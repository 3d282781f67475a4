/*
 * Wraps a native notification engine through P/Invoke and maps notification keys to registered
 * master keys. NativeNotificationSystem is a lazily created singleton that holds the native
 * instance pointer. It forwards scheduling, cancelling, badge, pause and registration calls to
 * native code, and turns native callbacks into managed events. RegisterAsync posts the native
 * registration to the application context and waits on DeviceTokenGate, which the device-token
 * callback unlocks once a non-empty token exists. NativeNotificationSystemContext gives
 * notifications read access to badge availability and the key and endpoint formats.
 * NotificationKeySet resolves a query key to a master key by exact or regex match, and caches the
 * hits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using Ixtarex.Util;
using Ixtarex.Templates;
using Ixtarex.Engine.Notifications;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Every wrapper method reads the native handle through INativeReference.Self, so a zero handle
	/// raises ObjectDisposedException instead of reaching native code.
	/// </summary>
	public class NativeNotificationSystem : INotificationSystem, INativeReference, IDisposable
	{
		public delegate void DeviceTokenReceivedFunc( string deviceToken );
		public delegate void NotificationReceivedFunc( System.IntPtr notification );
		public delegate void AlertWasDismissedFunc( int tag );
		
		private static NativeNotificationSystem _Instance = null;
		/// <summary>
		/// The callback delegates live in static fields so they stay reachable for the whole
		/// process. The native side keeps only function pointers to them, which would become
		/// invalid if the delegates were collected.
		/// </summary>
		private static DeviceTokenReceivedFunc DeviceTokenReceivedDelegate = OnDeviceTokenReceivedCallback;
		private static NotificationReceivedFunc NotificationReceivedDelegate = OnNotificationReceivedCallback;
		private static AlertWasDismissedFunc AlertWasDismissedDelegate = AlertWasDismissedCallback;
		
		public IRegistrationValidator RegistrationValidator { get; set; } = DefaultRegistrationValidator.Default;
		
		public static NativeNotificationSystem Instance
		{
			get
			{
				// Created on the first access, including the first native callback, because every
				// callback reads Instance.
				if (_Instance == null) { _Instance = new NativeNotificationSystem(); }
				return _Instance;
			}
		}
		
		/// <summary>
		/// Starts locked. The constructor and the token callback then set it to the opposite of
		/// IsRegistered.
		/// </summary>
		protected ExecutionGate DeviceTokenGate = new ExecutionGate(true);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeNotificationSystem_Destruct(System.IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeNotificationSystem_SetDeviceTokenReceivedCallback( System.IntPtr self, DeviceTokenReceivedFunc callback );

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeNotificationSystem_SetNotificationReceivedCallback( System.IntPtr self, NotificationReceivedFunc callback );

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeNotificationSystem_SetAlertWasDismissedCallback( System.IntPtr self, AlertWasDismissedFunc callback );

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern System.IntPtr NativeNotificationSystem_GetInstancePtr();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern long NativeNotificationSystem_GetLaunchNotificationCount( System.IntPtr self );

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern System.IntPtr NativeNotificationSystem_GetLaunchNotification( System.IntPtr self, long index );

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern NotificationType NativeNotificationSystem_GetLaunchNotificationType( System.IntPtr self, long index );

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern System.IntPtr NativeNotificationSystem_GetLaunchNotificationMessage( System.IntPtr self, long index );

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool NativeNotificationSystem_GetLaunchNotificationWasAppLaunchedFromNotification( System.IntPtr self, long index );

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool NativeNotificationSystem_GetLaunchNotificationWasInBackground( System.IntPtr self, long index );

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern System.IntPtr NativeNotificationSystem_GetLaunchNotificationUserData( System.IntPtr self, long index );

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeNotificationSystem_ClearLaunchNotifications( System.IntPtr self );

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeNotificationSystem_BroadcastNotification( System.IntPtr self, System.IntPtr notification );

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeNotificationSystem_SetNotificationIconBadgeNumber( System.IntPtr self, int iconBadgeNumber );

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern int NativeNotificationSystem_GetNotificationIconBadgeNumber( System.IntPtr self );

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool NativeNotificationSystem_IsNotificationIconBadgeAvailable( System.IntPtr self );

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeNotificationSystem_ScheduleLocalNotification( System.IntPtr self, int delaySeconds, string type, string message, string action, int iconBadgeNumber, string soundFileName, string userData );
		/// <summary>
		/// Scheduling under a key first cancels any pending notification with that key, unless
		/// cancelPrevious is false. The key is what the native side receives as the notification
		/// type.
		/// </summary>
		public void ScheduleLocalNotification(NotificationArgs ns, bool cancelPrevious = true) {
			if(cancelPrevious) {
				CancelLocalNotification(ns.Key);
			}
			// The offset is truncated to whole seconds by the int cast, so 90.7 seconds schedules
			// at 90.
			ScheduleLocalNotification((int)ns.Offset.TotalSeconds, ns.Key, ns.Message, ns.Action, ns.IconBadgeNumber, ns.SoundName, ns.DataAsString);
		}

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeNotificationSystem_CancelAllLocalNotifications( System.IntPtr self );

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeNotificationSystem_CancelLocalNotification( System.IntPtr self, string type );

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeNotificationSystem_RegisterForRemoteNotifications( System.IntPtr self );

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeNotificationSystem_UnregisterForRemoteNotifications( System.IntPtr self );

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeNotificationSystem_Start( System.IntPtr self );

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeNotificationSystem_Pause( System.IntPtr self );

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool NativeNotificationSystem_GetHasNotificationsPending( System.IntPtr self );

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeNotificationSystem_SetDeviceToken( System.IntPtr self, string str );

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern System.IntPtr NativeNotificationSystem_GetDeviceToken( System.IntPtr self );

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool NativeNotificationSystem_GetPaused( System.IntPtr self );

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeNotificationSystem_SetPaused( System.IntPtr self, [MarshalAs(UnmanagedType.U1)] bool value );

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeNotificationSystem_SimulateReceiveNotification( System.IntPtr self, System.IntPtr notification );

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeNotificationSystem_ReceiveNotification( System.IntPtr self, System.IntPtr notification );

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern int NativeNotificationSystem_GetKeyFormat( System.IntPtr self );

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern int NativeNotificationSystem_GetEndpointFormat( System.IntPtr self );

		[TemplateIgnore(true)]
		private System.IntPtr self;
		private bool disposed;
		private bool autoDestroy = true;
		
		string _SoundName;

		/// <summary>
		/// The handle comes from the native singleton and is wrapped with autoDestroy false.
		/// Dispose therefore never destroys the native object, and the finalizer is suppressed. The
		/// gate must be set before the callbacks are installed, because the token callback rewrites
		/// it.
		/// </summary>
		private NativeNotificationSystem() {
			InitSelf( InstancePtr, false );
			
			DeviceTokenGate.Locked = !IsRegistered;
			Context = new NativeNotificationSystemContext(this);

			SetDeviceTokenReceivedCallback(DeviceTokenReceivedDelegate);
			SetNotificationReceivedCallback(NotificationReceivedDelegate);
			SetAlertWasDismissedCallback(AlertWasDismissedDelegate);
		}
		
		[MonoTouch.MonoPInvokeCallback(typeof(DeviceTokenReceivedFunc))]
		private static void OnDeviceTokenReceivedCallback( string deviceToken ) {
			// IsRegistered queries the native token again, so the gate unlocks only if native code
			// now holds a non-empty token. If the token is empty the gate stays locked and pending
			// RegisterAsync calls keep waiting.
			Instance.DeviceTokenGate.Locked = !Instance.IsRegistered;
			Instance.DeviceTokenReceived?.Invoke(Instance, deviceToken);
		}
		
		[MonoTouch.MonoPInvokeCallback(typeof(NotificationReceivedFunc))]
		private static void OnNotificationReceivedCallback( System.IntPtr marshalledNotification ) {
			// Wraps the native pointer passed with the callback and builds the managed
			// Notification with the singleton's context.
			var marshaled = new MarshalledNotification(marshalledNotification, false);
			Instance.NotificationReceived?.Invoke(Instance, new Notification(marshaled, Instance.Context));
		}

		[MonoTouch.MonoPInvokeCallback(typeof(AlertWasDismissedFunc))]
		private static void AlertWasDismissedCallback( int tag ) {
			Instance.AlertWasDismissed?.Invoke(Instance, tag);
		}

		/// <summary>
		/// Copies the managed notification's fields into a freshly created unmanaged notification
		/// and hands its pointer to the native simulate entry point.
		/// </summary>
		public static void SimulateNotificationReceived(Ixtarex.Engine.Notifications.Notification notif) {
			var marshaler = MarshalledNotification.CreateUnmanagedNotification();
			marshaler.Type = notif.Type;
			marshaler.Text = notif.Message;
			marshaler.WasAppLaunchedFromNotification = notif.WasAppLaunchedFromNotification;
			marshaler.WasInBackground = notif.WasInBackground;
			marshaler.UserData = notif.DataAsString;
			Instance.SimulateReceiveNotification(marshaler.NativePtr);
		}
		
		/// <summary>
		/// Lazy iterator. The count is fetched from native code again on every loop test, so
		/// clearing launch notifications during enumeration ends the loop early. Each step builds a
		/// new Notification from the native pointer at that index.
		/// </summary>
		public IEnumerable<Notification> LaunchNotifications {
			get {
				for(long index = 0; index < LaunchNotificationCount; ++index) {
					var marshaler = MarshalledNotification.FromUnmanagedPtr(GetLaunchNotification(index));
					yield return new Notification(marshaler, Context);
				}
			}
		}
		
		public void Register() {
			// A null validator means registration always proceeds. Otherwise ShouldRegister can
			// veto the call.
			if(RegistrationValidator != null && !RegistrationValidator.ShouldRegister(this)) { return; }
			RegisterForRemoteNotifications();
		}
		
		/// <summary>
		/// The validator is checked here and again inside the posted Register. Registration itself
		/// runs on the application's context. The task completes once the device-token gate
		/// unlocks, which may be immediately if a token already existed when the gate was last set.
		/// </summary>
		public async Task RegisterAsync(CancellationToken ct) {
			
			if(RegistrationValidator != null && !RegistrationValidator.ShouldRegister(this)) { return; }
			GameApplication.Instance.Context.Post((x) => Register(), null);

			await DeviceTokenGate.CheckPoint.WaitForUnlock(ct);
		}
		
		public void Unregister() {
			if(RegistrationValidator != null && !RegistrationValidator.ShouldUnregister(this)) { return; }
			UnregisterForRemoteNotifications();
		}
		
		public async Task UnregisterAsync(CancellationToken ct) {
			if(RegistrationValidator != null && !RegistrationValidator.ShouldUnregister(this)) { return; }
			// The task completes after Unregister has run on the posted context, so callers can
			// await the native unregistration.
			var tcs = new TaskCompletionSource<bool>();
			GameApplication.Instance.Context.Post((x) => {
				Unregister();
				tcs.TrySetResult(true);
			}, null);
			await tcs.Task;
		}

		/// <summary>
		/// Empty and null tokens both count as unregistered. Each read goes through the native
		/// DeviceToken getter.
		/// </summary>
		public bool IsRegistered => !string.IsNullOrEmpty(DeviceToken);

		public int BadgeNumber {
			get {
				// Reads as 0 when the platform reports no icon badge support, and writes are
				// ignored then.
				return IsNotificationIconBadgeAvailable() ? GetNotificationIconBadgeNumber() : 0;
			}
			set {
				if(IsNotificationIconBadgeAvailable()) {
					SetNotificationIconBadgeNumber(value);
				}
			}
		}
		
		public string SoundName { 
			get {
				return _SoundName;
			}
			set {
				_SoundName = value; 
			}
		}
		public INotificationSystemContext Context { get; private set; }
		public bool IsPaused => Paused;
		
		public event EventHandler<string> DeviceTokenReceived;
		public event EventHandler<Notification> NotificationReceived;
		public event EventHandler<int> AlertWasDismissed;
		
		[TemplateIgnore(true)]
		System.IntPtr INativeReference.Self {
			get {
				if (self == System.IntPtr.Zero)
				{
					// Raised only when the handle is zero. For the singleton the handle is never
					// zeroed, because CloseHandle acts only when autoDestroy is true.
					throw new System.ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				}
				
				return self;
			}
		}
		
		protected event System.Action Disposing;

		/// <summary>
		/// With autoDestroy false the object's lifetime belongs to native code. Suppressing
		/// finalization also silences the not-disposed warning.
		/// </summary>
		protected void InitSelf( System.IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			
			if (!autoDestroy)
				GC.SuppressFinalize(this);
		}
		
		private void CloseHandle()
		{
			// The handle is zeroed right after the native destruct, so a second call does nothing
			// and later wrapper calls throw ObjectDisposedException.
			if(self != System.IntPtr.Zero && autoDestroy)
			{
				NativeNotificationSystem_Destruct(self);
				self = System.IntPtr.Zero;
			}
		}

		void System.IDisposable.Dispose()
		{
			Dispose2(true);
			GC.SuppressFinalize(this);
		}
		
		public void Dispose() {
			(this as System.IDisposable).Dispose();
		}
		
		/// <summary>
		/// The disposed flag makes repeated calls no-ops. The Disposing event is raised only for
		/// explicit disposal, never from a finalizer path.
		/// </summary>
		protected virtual void Dispose2( bool disposing )
		{
			if (!disposed)
			{
				if (disposing)
				{
					Disposing?.Invoke();
				}
				
				CloseHandle();
				disposed = true;
			}
		}
		
		/// <summary>
		/// Only logs a warning. It does not release the native handle.
		/// </summary>
		~NativeNotificationSystem() {
			System.Console.WriteLine("WARNING: Object of type NativeNotificationSystem was not disposed");
		}
		
		public void SetDeviceTokenReceivedCallback( DeviceTokenReceivedFunc callback )
		{
			// Each setter replaces the native callback for one event kind. The constructor
			// installs the three static callbacks.
			NativeNotificationSystem_SetDeviceTokenReceivedCallback(((INativeReference)(this)).Self, callback);
		}
		
		public void SetNotificationReceivedCallback( NotificationReceivedFunc callback )
		{
			NativeNotificationSystem_SetNotificationReceivedCallback(((INativeReference)(this)).Self, callback);
		}
		
		public void SetAlertWasDismissedCallback( AlertWasDismissedFunc callback )
		{
			NativeNotificationSystem_SetAlertWasDismissedCallback(((INativeReference)(this)).Self, callback);
		}
		
		public static System.IntPtr InstancePtr { get {
			
			return NativeNotificationSystem_GetInstancePtr();
		} }
		
		public long LaunchNotificationCount { get {
			return NativeNotificationSystem_GetLaunchNotificationCount(((INativeReference)(this)).Self);
		} }
		
		public System.IntPtr GetLaunchNotification( long index )
		{
			return NativeNotificationSystem_GetLaunchNotification(((INativeReference)(this)).Self, index);
		}
		
		public NotificationType GetLaunchNotificationType( long index )
		{
			return NativeNotificationSystem_GetLaunchNotificationType(((INativeReference)(this)).Self, index);
		}
		
		public string GetLaunchNotificationMessage( long index )
		{
			// The native message pointer is converted with the UTF-8 marshaler. No buffer is
			// allocated on the managed side here.
			return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(NativeNotificationSystem_GetLaunchNotificationMessage(((INativeReference)(this)).Self, index));
		}
		
		public bool GetLaunchNotificationWasAppLaunchedFromNotification( long index )
		{
			return NativeNotificationSystem_GetLaunchNotificationWasAppLaunchedFromNotification(((INativeReference)(this)).Self, index);
		}
		
		public bool GetLaunchNotificationWasInBackground( long index )
		{
			return NativeNotificationSystem_GetLaunchNotificationWasInBackground(((INativeReference)(this)).Self, index);
		}
		
		public string GetLaunchNotificationUserData( long index )
		{
			return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(NativeNotificationSystem_GetLaunchNotificationUserData(((INativeReference)(this)).Self, index));
		}
		
		public void ClearLaunchNotifications()
		{
			NativeNotificationSystem_ClearLaunchNotifications(((INativeReference)(this)).Self);
		}
		
		public void BroadcastNotification( System.IntPtr notification )
		{
			NativeNotificationSystem_BroadcastNotification(((INativeReference)(this)).Self, notification);
		}
		
		public void SetNotificationIconBadgeNumber( int iconBadgeNumber )
		{
			NativeNotificationSystem_SetNotificationIconBadgeNumber(((INativeReference)(this)).Self, iconBadgeNumber);
		}
		
		public int GetNotificationIconBadgeNumber()
		{
			return NativeNotificationSystem_GetNotificationIconBadgeNumber(((INativeReference)(this)).Self);
		}
		
		public bool IsNotificationIconBadgeAvailable()
		{
			return NativeNotificationSystem_IsNotificationIconBadgeAvailable(((INativeReference)(this)).Self);
		}

		public void ScheduleLocalNotification( int delaySeconds, string type, string message, string action, int iconBadgeNumber, string soundFileName, string userData )
		{
			System.IntPtr self = ((INativeReference)(this)).Self;
			// Each argument is turned into a native buffer by the UTF-8 marshaler and read back
			// with PtrToStringAnsi. The extern receives the resulting managed string, not the
			// buffer. When the marshaler returns a zero pointer, the original value is passed
			// unchanged.
			System.IntPtr typePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(type);
			type = typePtr == System.IntPtr.Zero ? type : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(typePtr);
			System.IntPtr messagePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(message);
			message = messagePtr == System.IntPtr.Zero ? message : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(messagePtr);
			System.IntPtr actionPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(action);
			action = actionPtr == System.IntPtr.Zero ? action : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(actionPtr);
			System.IntPtr soundFileNamePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(soundFileName);
			soundFileName = soundFileNamePtr == System.IntPtr.Zero ? soundFileName : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(soundFileNamePtr);
			System.IntPtr userDataPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(userData);
			userData = userDataPtr == System.IntPtr.Zero ? userData : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(userDataPtr);
			NativeNotificationSystem_ScheduleLocalNotification(self, delaySeconds, type, message, action, iconBadgeNumber, soundFileName, userData);
			// The buffers are freed only after the native call returns, so every managed string
			// above was read while its buffer was still valid.
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(typePtr);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(messagePtr);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(actionPtr);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(soundFileNamePtr);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(userDataPtr);
		}
		
		public void CancelAllLocalNotifications()
		{
			NativeNotificationSystem_CancelAllLocalNotifications(((INativeReference)(this)).Self);
		}
		
		public void CancelLocalNotification( string type )
		{
			System.IntPtr self = ((INativeReference)(this)).Self;
			// Same marshaling round trip as in scheduling, with the buffer freed after the native
			// cancel call.
			System.IntPtr typePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(type);
			type = typePtr == System.IntPtr.Zero ? type : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(typePtr);
			NativeNotificationSystem_CancelLocalNotification(self, type);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(typePtr);
		}
		
		public void RegisterForRemoteNotifications()
		{
			NativeNotificationSystem_RegisterForRemoteNotifications(((INativeReference)(this)).Self);
		}
		
		public void UnregisterForRemoteNotifications()
		{
			NativeNotificationSystem_UnregisterForRemoteNotifications(((INativeReference)(this)).Self);
		}
		
		public void Start()
		{
			NativeNotificationSystem_Start(((INativeReference)(this)).Self);
		}
		
		public void Pause()
		{
			NativeNotificationSystem_Pause(((INativeReference)(this)).Self);
		}
		
		public bool HasNotificationsPending { get {
			return NativeNotificationSystem_GetHasNotificationsPending(((INativeReference)(this)).Self);
		} }
		
		public string DeviceToken { get {
			System.IntPtr self = ((INativeReference)(this)).Self;
			string token = null;
			// The buffer made from the initial null token is not used for the result. The returned
			// value comes from the native token pointer converted by the UTF-8 marshaler, and this
			// buffer is freed afterward.
			System.IntPtr tokenPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(token);
			token = tokenPtr == System.IntPtr.Zero ? token : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(tokenPtr);
			token = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(NativeNotificationSystem_GetDeviceToken(self));
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(tokenPtr);
			return token;
		} 
			set {			
			System.IntPtr self = ((INativeReference)(this)).Self;
			// The setter uses the same round trip as the scheduling arguments: marshal, read back,
			// pass the managed string, then free the buffer.
			System.IntPtr valuePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
			value = valuePtr == System.IntPtr.Zero ? value : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(valuePtr);
			NativeNotificationSystem_SetDeviceToken(self, value);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(valuePtr);
		} }
		
		public bool Paused { get {
			return NativeNotificationSystem_GetPaused(((INativeReference)(this)).Self);
		} 
			set {			
			NativeNotificationSystem_SetPaused(((INativeReference)(this)).Self, value);
		} }
		
		public void SimulateReceiveNotification( System.IntPtr notification )
		{
			NativeNotificationSystem_SimulateReceiveNotification(((INativeReference)(this)).Self, notification);
		}
		
		public void ReceiveNotification( System.IntPtr notification )
		{
			NativeNotificationSystem_ReceiveNotification(((INativeReference)(this)).Self, notification);
		}
		
		public int KeyFormat { get {
			return NativeNotificationSystem_GetKeyFormat(((INativeReference)(this)).Self);
		} }
		
		public int EndpointFormat { get {
			return NativeNotificationSystem_GetEndpointFormat(((INativeReference)(this)).Self);
		} }
	}
	
	/// <summary>
	/// Wrapper for Engine NotificationSystemContext
	/// <see cref="Ixtarex.Engine.Notifications.NotificationSystemContext"/>
	/// </summary>
	internal class NativeNotificationSystemContext : INotificationSystemContext
	{
		private NativeNotificationSystem System;
		public NativeNotificationSystemContext(NativeNotificationSystem system) { System = system; }
		
		public bool IconBadgeAvailable => System.IsNotificationIconBadgeAvailable();
		/// <summary>
		/// The native ints are cast straight to the enums with no range check, so an unknown native
		/// value becomes an unnamed enum value.
		/// </summary>
		public NotificationKeyFormat KeyFormat => (NotificationKeyFormat)System.KeyFormat;
		public NotificationEndpointFormat EndpointFormat => (NotificationEndpointFormat)System.EndpointFormat;
	}
	
	public class NotificationKeySet
	{
		/// <summary>
		/// Maps query keys to the master key they matched. Only successful lookups are stored, and
		/// entries are removed per master key when that key is removed.
		/// </summary>
		private DictionaryQueryCache<string, string> ResultCache = new DictionaryQueryCache<string, string>();
		
		// All key rules that this keyset acts upon
		// Each entry is checked one at a time, so ordering is not guaranteed
		// A RegEx key will not match if it is exactly the same as another string key
		private System.Collections.Generic.Dictionary<string, IEntry> Entries = new System.Collections.Generic.Dictionary<string, IEntry>();
		
		/// <summary>
		/// Throws on a null master key. Dictionary.Add throws ArgumentException if the master key
		/// is already present, whether it was added as a plain or a regex entry. Without a regex
		/// the entry matches by string comparison.
		/// </summary>
		public void Add(string masterKey, string regex = null) {
			
			if(masterKey == null) { throw new System.ArgumentNullException("A KeySet cannot add a null key."); }
			
			lock(Entries) {
				if(regex == null) {
					Entries.Add(masterKey, new StringEntry(masterKey));
				} else {
					Entries.Add(masterKey, new RegexEntry(masterKey, regex));
				}
			}
		}
		
		public void Remove(string masterKey) {
			// Unknown keys are ignored. The cache cleanup runs together with the entry removal
			// under the same lock.
			if(ContainsMasterKey(masterKey)) {
				lock(Entries) {
					Entries.Remove(masterKey);
					ResultCache.RemoveResultKey(masterKey);
				}
			}
		}
		
		public bool ContainsMasterKey(string masterKey) {
			return Entries.ContainsKey(masterKey);
		}
		
		public bool TryFind(string queryKey, out string masterKey) {
			var value = Find(queryKey);
			masterKey = value;
			return value != null;
		}
		
		/// <summary>
		/// Lookup order: an exact master key returns itself, then the cache is tried, then every
		/// entry is scanned under the lock. The first entry whose Compare succeeds wins, and since
		/// dictionary enumeration order is not defined, overlapping patterns may resolve to either
		/// key. A miss returns null and is not cached, so it is scanned again on the next call.
		/// </summary>
		public string Find(string queryKey) {
			
			if(queryKey == null) { throw new System.ArgumentNullException("A KeySet cannot find a null key."); }
			
			if(Entries.ContainsKey(queryKey)) { return queryKey; }
			
			string result = null;
			if(ResultCache.TryGetResult(queryKey, out result)) { return result; }
			
			lock(Entries) {
				var enty = Entries.GetEnumerator();
				while(result == null && enty.MoveNext()) {
					var current = enty.Current.Value;
					if(current.Compare(queryKey)) {
						result = current.Key;
					}
				}
				
				// Cache only results that were found
				if(result != null) {
					ResultCache.Add(queryKey, result);
				}
			}
			return result;
		}
		
		public static string MakeGenericKeyRegex(string key) {
				// For "reward" this yields "(reward)(_[a-zA-Z0-9\-_]+)*", which matches
				// "reward_daily_2". The key is inserted as-is, so characters such as '.' keep
				// their regex meaning.
				return String.Format("({0})(_[a-zA-Z0-9\\-_]+)*", key);
		}
		
		private interface IEntry {
			bool Compare(string value);
			string Key { get; }
		}
		
		private class StringEntry : IEntry {
			public StringEntry(string key) {
				if(key == null) { throw new System.ArgumentNullException("A KeySet string entry cannot have its key set to null."); }
				Key = key;
			}
			/// <summary>
			/// string.Compare with two arguments uses the current culture, and equality means a
			/// result of 0.
			/// </summary>
			public virtual bool Compare(string value) { return string.Compare(Key, value) == 0; }
			public string Key { get; private set; }
		}
		
		private class RegexEntry : IEntry {
			/// <summary>
			/// With no pattern given, the key itself is compiled as the regex.
			/// </summary>
			public RegexEntry(string key, string regex = null) {
				if(key == null) { throw new System.ArgumentNullException("A KeySet string entry cannot have its key set to null."); }
				Key = key;
				
				if(regex == null) {
					regex = key;
				}
				
				Regex = new System.Text.RegularExpressions.Regex(regex);
			}
			
			public virtual bool Compare(string value) {
				if(value == null) { throw new System.ArgumentNullException("A KeySet cannot compare a null key."); }
				// Regex.Match is not anchored, so pattern "abc" also matches "xabcx". Empty
				// matches are rejected: pattern "a*" matches "bbb" with length 0 and yields false.
				var match = Regex.Match(value);
				return match.Success && match.Length > 0;
			}
			
			public string Key { get; private set; }
			public System.Text.RegularExpressions.Regex Regex { get; private set; }
		}
	}
}
