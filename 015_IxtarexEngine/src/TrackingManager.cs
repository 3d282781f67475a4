/*
 * Exposes a native tracking object to the engine's system loop and to game code. The constructor
 * creates the native object. OnCreate initializes it and hooks app focus loss and gain to native
 * suspend and resume, OnUpdate forwards each frame's delta, and OnDestroy tears it down and
 * unhooks the events. Every public call goes through the Self getter, so any call after disposal
 * throws ObjectDisposedException. String arguments pass through the marshaler, which allocates a
 * native buffer. The resulting string is passed to native code, and the buffer is released only
 * after the call returns.
 */
using System;
using System.Runtime.InteropServices;
using Newtonsoft.Json;


namespace Ixtarex.Engine
{
	[DependsOn(typeof(GlueSystem))]
	[DependsOn(typeof(FileSystemManager))]
	public class TrackingManager : ISystem, IDisposable, INativeReference
	{
		/// <summary>
		/// Native code calls this to get parameters for a purchase; it receives a bundle flag and a
		/// JSON string and returns a native pointer.
		/// </summary>
		public delegate IntPtr GetIapGameParametersFunction([MarshalAs(UnmanagedType.U1)] bool isBundle, string boughtJson);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TrackingManager_Destruct(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr TrackingManager_Construct();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TrackingManager_Initialize_private(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TrackingManager_Destroy_private(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TrackingManager_Update_private(IntPtr self, float dt);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TrackingManager_Suspend_private(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TrackingManager_Resume_private(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TrackingManager_SetGetIapGameParametersCallback(IntPtr self, TrackingManager.GetIapGameParametersFunction callback);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TrackingManager_DisableGeoLocator(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TrackingManager_EnableGeoLocator(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool TrackingManager_IsGeolocationEnabled(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TrackingManager_SetDatacenter(IntPtr self, string dc);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool TrackingManager_IsInternetAvailable(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TrackingManager_TrackUserDemographicsInfo(IntPtr self, int age, int gender);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TrackingManager_TrackOnlineConnectivity(IntPtr self, ConnectivityType type, ConnectivityStatus status, string details);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TrackingManager_TrackLoadingTimeStarted(IntPtr self, uint id, [MarshalAs(UnmanagedType.U1)] bool pauseInBackground);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TrackingManager_TrackLoadingTimeFinished(IntPtr self, uint id);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TrackingManager_ResetLoadingTime(IntPtr self, uint actionId);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TrackingManager_PauseLoadingTime(IntPtr self, uint actionId);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TrackingManager_ResumeLoadingTime(IntPtr self, uint actionId);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern uint TrackingManager_GetLoadingTime(IntPtr self, uint actionId);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TrackingManager_TrackPointcutEventStats(IntPtr self, string stats);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TrackingManager_TrackPointcutEventFull(IntPtr self, uint pointcut, string first_time, string item, string level, string mission, string popup_id, string quantity, string resumed, string section, string store, string success, string trophy);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TrackingManager_TrackPointcutEventName(IntPtr self, uint pointcut);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TrackingManager_TrackEvent_private(IntPtr self, uint eventName, string dataJson);

		/// <summary>
		/// Set by InitSelf; when true, CloseHandle destroys the native object.
		/// </summary>
		bool autoDestroy = true;

		[Ixtarex.Util.Preserve]
		public TrackingManager()
		{
			// The native object exists from construction, before OnCreate, so wrapper calls work
			// as soon as the instance exists.
			ConstructNative();
		}

		void ISystem.OnCreate()
		{
			Initialize_private();

			// Focus loss suspends native tracking and focus regain resumes it; these handlers go
			// through Self, so they throw if the instance is disposed while still subscribed.
			GameApplication.Instance.AppFocusLost += Suspend_private;
            GameApplication.Instance.AppFocusGained += Resume_private;
		}

		void ISystem.OnUpdate(double dt)
		{
			Update_private((float)dt);
		}

		void ISystem.OnDestroy()
		{
			// Native teardown happens before the focus handlers are removed, so a focus event
			// arriving in between still calls into the native object.
			Destroy_private();

			GameApplication.Instance.AppFocusLost -= Suspend_private;
			GameApplication.Instance.AppFocusGained -= Resume_private;
		}

		public void TrackEvent(uint eventId, object data)
		{
            // A null payload is dropped silently: nothing reaches native code.
            if (data == null)
            {
                return;
            }
            
			// Json.NET serializes the payload; for example, new { level = 3 } becomes {"level":3}
			// before it is passed to TrackEvent_private.
			TrackEvent_private(eventId, JsonConvert.SerializeObject(data));
		}
		// disposable implementation
		private bool disposed;

		[Ixtarex.Templates.TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get
			{
				// Every wrapper call reads this getter, so it acts as the single guard against use
				// after CloseHandle has zeroed the pointer.
				if (self == IntPtr.Zero) throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				return self;
			}
		}

		protected event Action Disposing;

		/// <summary>
		/// With autoDestroy false the finalizer is suppressed and CloseHandle will not destroy the
		/// native object.
		/// </summary>
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
				GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only an owned, non-zero pointer is destructed; zeroing it afterwards makes later Self
		/// reads throw and repeated calls harmless.
		/// </summary>
		private void CloseHandle()
		{
			if (self != IntPtr.Zero && autoDestroy)
			{
				TrackingManager_Destruct(self);
				self = IntPtr.Zero;
			}
		}

		void IDisposable.Dispose()
		{
			Dispose2(true);
			GC.SuppressFinalize(this);
		}

		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}

		/// <summary>
		/// The disposed flag makes this idempotent; Disposing subscribers run only for explicit
		/// disposal, before the native object is destroyed.
		/// </summary>
		protected virtual void Dispose2(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					if (Disposing != null)
					{
						Disposing();
					}
				}

				CloseHandle();
				disposed = true;
			}
		}

		/// <summary>
		/// The finalizer only prints a warning and does not free the native object, so Dispose must
		/// be called to release it.
		/// </summary>
		~TrackingManager()
		{
			Console.WriteLine("WARNING: Object of type TrackingManager was not disposed");
		}

		/// <summary>
		/// Virtual so a subclass can create its native object differently; this version owns what
		/// it constructs, because autoDestroy defaults to true.
		/// </summary>
		protected virtual void ConstructNative()
		{
			InitSelf(TrackingManager_Construct());
		}

		[Ixtarex.Templates.TemplateIgnore(true)] private IntPtr self = IntPtr.Zero;

		protected void Initialize_private()
		{
			TrackingManager_Initialize_private(((INativeReference)this).Self);
		}

		protected void Destroy_private()
		{
			TrackingManager_Destroy_private(((INativeReference)this).Self);
		}

		protected void Update_private(float dt)
		{
			TrackingManager_Update_private(((INativeReference)this).Self, dt);
		}

		protected void Suspend_private()
		{
			TrackingManager_Suspend_private(((INativeReference)this).Self);
		}

		protected void Resume_private()
		{
			TrackingManager_Resume_private(((INativeReference)this).Self);
		}

		/// <summary>
		/// Holds the last callback passed in; setting a new one replaces this reference.
		/// </summary>
		private TrackingManager.GetIapGameParametersFunction iapGameParametersCallback;

		/// <summary>
		/// The delegate is handed to native code and a reference is kept here, so the GC cannot
		/// collect it while this instance is alive and native code still holds the pointer.
		/// </summary>
		public void SetGetIapGameParametersCallback(TrackingManager.GetIapGameParametersFunction callback)
		{
			iapGameParametersCallback = callback;
			TrackingManager_SetGetIapGameParametersCallback(((INativeReference)this).Self, callback);
		}

		public void DisableGeoLocator()
		{
			TrackingManager_DisableGeoLocator(((INativeReference)this).Self);
		}

		public void EnableGeoLocator()
		{
			TrackingManager_EnableGeoLocator(((INativeReference)this).Self);
		}

		/// <summary>
		/// Reports the native geolocation state, which DisableGeoLocator and EnableGeoLocator
		/// change.
		/// </summary>
		public bool IsGeolocationEnabled()
		{
			return TrackingManager_IsGeolocationEnabled(((INativeReference)this).Self);
		}

		public void SetDatacenter(string dc)
		{
			// Self is read first, so a disposed instance throws before any native buffer is
			// allocated.
			IntPtr r_self = ((INativeReference)this).Self;
			IntPtr dc_ptr;
			// The marshaler converts dc into a native buffer. If it returns a non-zero pointer,
			// that buffer is read back with Marshal.PtrToStringAnsi and the result replaces dc. If
			// it returns zero, dc is kept unchanged.
			dc = (dc_ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(dc)) == IntPtr.Zero ? dc : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(dc_ptr);
			TrackingManager_SetDatacenter(r_self, dc);
			// The buffer is released only after the native call has returned, so native code can
			// read it for the whole call.
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(dc_ptr);
		}

		public bool IsInternetAvailable()
		{
			return TrackingManager_IsInternetAvailable(((INativeReference)this).Self);
		}

		public void TrackUserDemographicsInfo(int age, int gender)
		{
			TrackingManager_TrackUserDemographicsInfo(((INativeReference)this).Self, age, gender);
		}

		public void TrackOnlineConnectivity(ConnectivityType type, ConnectivityStatus status, string details)
		{
			IntPtr r_self = ((INativeReference)this).Self;
			IntPtr details_ptr;
			// Same pattern as SetDatacenter: details is converted through a native buffer, read
			// back, and the buffer is freed after the native call.
			details = (details_ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(details)) == IntPtr.Zero ? details : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(details_ptr);
			TrackingManager_TrackOnlineConnectivity(r_self, type, status, details);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(details_ptr);
		}

		/// <summary>
		/// pauseInBackground is passed to native code as a one-byte boolean, following the U1
		/// marshaling on the import.
		/// </summary>
		public void TrackLoadingTimeStarted(uint id, bool pauseInBackground)
		{
			TrackingManager_TrackLoadingTimeStarted(((INativeReference)this).Self, id, pauseInBackground);
		}

		public void TrackLoadingTimeFinished(uint id)
		{
			TrackingManager_TrackLoadingTimeFinished(((INativeReference)this).Self, id);
		}

		public void ResetLoadingTime(uint actionId)
		{
			TrackingManager_ResetLoadingTime(((INativeReference)this).Self, actionId);
		}

		public void PauseLoadingTime(uint actionId)
		{
			TrackingManager_PauseLoadingTime(((INativeReference)this).Self, actionId);
		}

		public void ResumeLoadingTime(uint actionId)
		{
			TrackingManager_ResumeLoadingTime(((INativeReference)this).Self, actionId);
		}

		/// <summary>
		/// Returns the native value for this action id as an unsigned integer; reset, pause and
		/// resume act on the same id.
		/// </summary>
		public uint GetLoadingTime(uint actionId)
		{
			return TrackingManager_GetLoadingTime(((INativeReference)this).Self, actionId);
		}

		public void TrackPointcutEventStats(string stats)
		{
			IntPtr r_self = ((INativeReference)this).Self;
			IntPtr stats_ptr;
			// stats follows the same convert, read back and free-after-call sequence as the other
			// string arguments.
			stats = (stats_ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(stats)) == IntPtr.Zero ? stats : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(stats_ptr);
			TrackingManager_TrackPointcutEventStats(r_self, stats);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(stats_ptr);
		}

		public void TrackPointcutEventFull(uint pointcut, string first_time, string item, string level, string mission, string popup_id, string quantity, string resumed, string section, string store, string success, string trophy)
		{
			IntPtr r_self = ((INativeReference)this).Self;
			IntPtr first_time_ptr;
			// Each of the eleven string arguments gets its own native buffer in the same way, and
			// each pointer is kept in its own local so it can be freed later.
			first_time = (first_time_ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(first_time)) == IntPtr.Zero ? first_time : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(first_time_ptr);
			IntPtr item_ptr;
			item = (item_ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(item)) == IntPtr.Zero ? item : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(item_ptr);
			IntPtr level_ptr;
			level = (level_ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(level)) == IntPtr.Zero ? level : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(level_ptr);
			IntPtr mission_ptr;
			mission = (mission_ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(mission)) == IntPtr.Zero ? mission : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(mission_ptr);
			IntPtr popup_id_ptr;
			popup_id = (popup_id_ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(popup_id)) == IntPtr.Zero ? popup_id : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(popup_id_ptr);
			IntPtr quantity_ptr;
			quantity = (quantity_ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(quantity)) == IntPtr.Zero ? quantity : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(quantity_ptr);
			IntPtr resumed_ptr;
			resumed = (resumed_ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(resumed)) == IntPtr.Zero ? resumed : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(resumed_ptr);
			IntPtr section_ptr;
			section = (section_ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(section)) == IntPtr.Zero ? section : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(section_ptr);
			IntPtr store_ptr;
			store = (store_ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(store)) == IntPtr.Zero ? store : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(store_ptr);
			IntPtr success_ptr;
			success = (success_ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(success)) == IntPtr.Zero ? success : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(success_ptr);
			IntPtr trophy_ptr;
			trophy = (trophy_ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(trophy)) == IntPtr.Zero ? trophy : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(trophy_ptr);
			// All eleven buffers are still allocated here, so every string argument stays readable
			// by native code for the duration of this call.
			TrackingManager_TrackPointcutEventFull(r_self, pointcut, first_time, item, level, mission, popup_id, quantity, resumed, section, store, success, trophy);
			// Buffers are released one by one after the call; an exception thrown by the native
			// call would skip these releases.
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(first_time_ptr);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(item_ptr);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(level_ptr);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(mission_ptr);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(popup_id_ptr);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(quantity_ptr);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(resumed_ptr);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(section_ptr);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(store_ptr);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(success_ptr);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(trophy_ptr);
		}

		public void TrackPointcutEventName(uint pointcut)
		{
			TrackingManager_TrackPointcutEventName(((INativeReference)this).Self, pointcut);
		}

		/// <summary>
		/// This is the path used by TrackEvent. The event id and JSON text go to native code, with
		/// the JSON passed through a temporary native buffer.
		/// </summary>
		protected void TrackEvent_private(uint eventName, string dataJson)
		{
			IntPtr r_self = ((INativeReference)this).Self;
			IntPtr dataJson_ptr;
			dataJson = (dataJson_ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(dataJson)) == IntPtr.Zero ? dataJson : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(dataJson_ptr);
			TrackingManager_TrackEvent_private(r_self, eventName, dataJson);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(dataJson_ptr);
		}
	}
}
