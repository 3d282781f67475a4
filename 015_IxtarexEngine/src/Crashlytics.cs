/*
 * Exposes a native crash reporter to managed code through P/Invoke calls into the nativeengine
 * library, as one lazily created object bound to the native instance pointer. Start either marks
 * the object ready at once, when Fabric is already initialized, or subscribes to
 * Fabric.OnInitialized, starts the native side, and becomes ready when that event fires.
 * LogException turns a managed exception's stack trace text into a native stack trace object and
 * records it through a static native entry point. Instance wrappers pass the handle from Self,
 * while static wrappers call the native library with no handle.
 */
namespace Ixtarex.Engine
{
	using System;
	using System.Runtime.InteropServices;
	using System.Text.RegularExpressions;
	using System.Collections.Generic;
	using System.Globalization;
	using Ixtarex.Templates;
	
	public class Crashlytics : IDisposable, INativeReference {
		public delegate void OnStartedDelegate();
		
		/// <summary>
		/// Created on the first read of Instance and reused for every later read.
		/// </summary>
		private static Crashlytics _Instance = null;
		
		/// <summary>
		/// True from the moment Start subscribes to Fabric until Start_Managed runs, so repeated
		/// Start calls in that window return early instead of subscribing and starting the native
		/// side again.
		/// </summary>
		private bool IsWaitingForAPI = false;
		
		#region Singleton
		public static Crashlytics Instance {
			get
			{
				if (_Instance == null)
				{
					_Instance = new Crashlytics();
				}
				return _Instance;
			}
		}
		
		private bool autoDestroy = true;
		
		/// <summary>
		/// Binds to the pointer the native library reports, with autoDestroy false, so this object
		/// never destroys that native instance and its finalizer is suppressed.
		/// </summary>
		private Crashlytics() {
			InitSelf(InstancePtr, false);
		}
		#endregion
		
		#region OnStarted
		[Obsolete("Use Instance.OnReady instead.")]
		public static event OnStartedDelegate OnStarted;
		[Obsolete("Use Instance.IsReady instead.")]
		public static bool Started {
			get {
				return Instance.IsReady;
			}
		}
		
		
		/// <summary>
		/// Raised only from Start_Managed, and Start_Managed runs its body once, so a handler added
		/// after IsReady is true is never called.
		/// </summary>
		public event OnStartedDelegate OnReady;
		public bool IsReady { get; private set; }
		#endregion
		
		[Obsolete("Use Instance.Start")]
		public static void StartAndNotify() {
			Instance.Start();
		}
		public void Start() {
			// Start does nothing when native reporting is unavailable, already ready, or already
			// waiting for Fabric.
			if (!IsAvailable || IsReady || IsWaitingForAPI) {
				return;
			}
			
			if (Fabric.Instance.IsInitialized) {
				// If Fabric initialization succeeded already, crashlytics must have succeeded too, so
				Start_Managed();
			} else {
				// Subscribe to Fabric.OnInitialized and if it succeeds, call Start_Managed too.
				IsWaitingForAPI = true;
				// The handler is attached before Start_Native runs, so an initialization
				// notification raised during that native call still reaches Start_Managed.
				Fabric.Instance.OnInitialized += Fabric_OnInitialized_Native;
				Start_Native();
			}
		}
		/// <summary>
		/// Guarded by IsReady, so a second call, whether from Start or from the Fabric event,
		/// changes nothing and raises no events twice.
		/// </summary>
		private void Start_Managed() {
			if (IsReady) {
				return;
			}
			
			IsWaitingForAPI = false;
			IsReady = true;
			
			#pragma warning disable 0618
			if (OnReady != null) {
				OnReady();
			}
			if (OnStarted != null) {
				OnStarted();
			}
			#pragma warning restore 0618
		}
		
		private void Fabric_OnInitialized_Native() {
			// Unsubscribing first means a later Fabric initialization notification no longer
			// reaches this handler.
			Fabric.Instance.OnInitialized -= Fabric_OnInitialized_Native;
			
			Start_Managed();
		}
		
		public void LogException(Exception e) {
			try {
				Regex stackTraceRegex = new Regex(@"\s*at\s*((\S+)\.(\S+\s?\(.*\)))\s?(<0x\w+\s?\+\s?0x\w+>)?(?:\s\[\S+\])?\sin\s+(.*):\w*\s?(\d+)");
				// An exception that was never thrown has a null StackTrace; Regex.Matches then
				// throws ArgumentNullException, which the catch below turns into a log message.
				MatchCollection matches = stackTraceRegex.Matches(e.StackTrace);
				// When no frame matches, nothing is recorded and nothing is logged.
				if (matches.Count > 0) {
					// Sized to the match count, so the index i fills slots 0 to Count-1 in the
					// order the frames appear.
					CrashlyticsStackTrace nativeStackTrace = new CrashlyticsStackTrace(matches.Count);
					int i = 0;
					List<string> stackTracelines = new List<string>(matches.Count);
					foreach (Match m in matches) {
						string className = m.Groups[2].Value;
						string methodName = m.Groups[3].Value;
						// Match both .cs and .dll paths
						string filePath = m.Groups[5].Value;
						// Group 6 holds only digits, but a digit run too long for Int32 throws
						// OverflowException and ends in the catch, so no trace is recorded.
						int lineNumber = Convert.ToInt32(m.Groups[6].Value, CultureInfo.InvariantCulture);
						
						if (String.IsNullOrEmpty(filePath)
							|| (filePath.StartsWith("<")&&filePath.EndsWith(">"))) {
							// If line number is 0 then we don't know the compiler safelevel, so we have to drop the full file path.
							// If line number is higher than 0 then we concatenate the class name to set a telltale unknown message :
							if (lineNumber == 0) {
								filePath = "";
							} else {
								filePath = className + " in <unknown>";
							}
						}
						
						stackTracelines.Add(m.Value);
						nativeStackTrace.SetEntry(i, className, methodName, filePath, lineNumber);
						
						++i;
					}
					
					// Uses the static native call, not the handle-based LogCustomException; the
					// name is the full type name, such as "System.InvalidOperationException".
					RecordCustomException( e.GetType().ToString(), e.Message, nativeStackTrace.Ptr );
				}
			} catch(System.Exception ex) {
				// LogMessage reads Self, so if the handle were zero this would throw
				// ObjectDisposedException out of the catch block.
				LogMessage("Managed exception could not be parsed. : "+ex.ToString());
			}
		}
		[Obsolete("Use Instance.LogException")]
		public static void LogManagedException(Exception e) {
			Instance.LogException(e);
		}
		
#region Wrapped functions
		/// <summary>
		/// The first group of imports takes the native instance pointer as self; the later group
		/// takes no handle. Every bool crosses as a single byte (U1).
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Crashlytics_Destruct(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr Crashlytics_GetInstancePtr();
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Crashlytics_Native_Start(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Crashlytics_Native_Stop(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool Crashlytics_GetEnabled(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool Crashlytics_GetAvailable(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Crashlytics_SetString(IntPtr self, string str, string key);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Crashlytics_SetObject(IntPtr self, string json, string key);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Crashlytics_SetInt(IntPtr self, Int32 value, string key);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Crashlytics_SetBool(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool value, string key);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Crashlytics_SetFloat(IntPtr self, float value, string key);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Crashlytics_LogCustomException(IntPtr self, string name, string reason, IntPtr CrashlyticsStackTrace_Ptr);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Crashlytics_LogMessage(IntPtr self, string message);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Crashlytics_Start_Native();
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Crashlytics_Stop_Native();
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool Crashlytics_GetIsEnabled();
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool Crashlytics_GetIsAvailable();
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Crashlytics_SetStringValue(string str, string key);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Crashlytics_SetObjectValue(string json, string key);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Crashlytics_SetIntValue(Int32 value, string key);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Crashlytics_SetBoolValue([MarshalAs(UnmanagedType.U1)] bool value, string key);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Crashlytics_SetFloatValue(float value, string key);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Crashlytics_RecordCustomException(string name, string reason, IntPtr CrashlyticsStackTrace_Ptr);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Crashlytics_LogDebugMessage(string message);
#endregion

#region CSBindings wrappers
		/// <summary>
		/// Every instance wrapper fetches Self, which throws ObjectDisposedException when the
		/// stored handle is zero.
		/// </summary>
		public void Native_Start() { Crashlytics_Native_Start(((INativeReference)this).Self); }
		public void Native_Stop() { Crashlytics_Native_Stop(((INativeReference)this).Self); }
		public void SetString(string str, string key) { Crashlytics_SetString(((INativeReference)this).Self, str, key); }
		public void SetObject(string json, string key) { Crashlytics_SetObject(((INativeReference)this).Self, json, key); }
		public void SetInt(Int32 value, string key) { Crashlytics_SetInt(((INativeReference)this).Self, value, key); }
		public void SetBool([MarshalAs(UnmanagedType.U1)] bool value, string key) { Crashlytics_SetBool(((INativeReference)this).Self, value, key); }
		public void SetFloat(float value, string key) { Crashlytics_SetFloat(((INativeReference)this).Self, value, key); }
		public void LogCustomException(string name, string reason, IntPtr CrashlyticsStackTrace_Ptr) { Crashlytics_LogCustomException(((INativeReference)this).Self, name, reason, CrashlyticsStackTrace_Ptr); }
		public void LogMessage(string message) { Crashlytics_LogMessage(((INativeReference)this).Self, message); }
		public static void Start_Native() { Crashlytics_Start_Native(); }
		public static void Stop_Native() { Crashlytics_Stop_Native(); }
		public static void SetStringValue(string str, string key) { Crashlytics_SetStringValue(str, key); }
		public static void SetObjectValue(string json, string key) { Crashlytics_SetObjectValue(json, key); }
		public static void SetIntValue(Int32 value, string key) { Crashlytics_SetIntValue(value, key); }
		public static void SetBoolValue([MarshalAs(UnmanagedType.U1)] bool value, string key) { Crashlytics_SetBoolValue(value, key); }
		public static void SetFloatValue(float value, string key) { Crashlytics_SetFloatValue(value, key); }
		public static void RecordCustomException(string name, string reason, IntPtr CrashlyticsStackTrace_Ptr) { Crashlytics_RecordCustomException(name, reason, CrashlyticsStackTrace_Ptr); }
		public static void LogDebugMessage(string message) { Crashlytics_LogDebugMessage(message); }
		
		/// <summary>
		/// Queried from the native library on every read; the constructor stores the value it
		/// returns.
		/// </summary>
		public static IntPtr InstancePtr { get { return Crashlytics_GetInstancePtr(); } }
		public bool Enabled { get { return Crashlytics_GetEnabled(((INativeReference)this).Self); } }
		public bool Available { get { return Crashlytics_GetAvailable(((INativeReference)this).Self); } }
		public static bool IsEnabled { get { return Crashlytics_GetIsEnabled(); } }
		/// <summary>
		/// Start reads this flag before doing anything else.
		/// </summary>
		public static bool IsAvailable { get { return Crashlytics_GetIsAvailable(); } }
#endregion /* CSBindings wrappers */

#region INativeReference
		[TemplateIgnore(true)] // Dumb fix for method clashes
		IntPtr INativeReference.Self {
			get {
				// throw so that you don't dereference a nil pointer
				if (self == IntPtr.Zero) {
					throw new ObjectDisposedException(String.Format("Object {0} is disposed.", GetType().Name));
				}
				return self;
			}
		}
		
		/// <summary>
		/// Raised only from Dispose, never from the finalizer path.
		/// </summary>
		protected event Action Disposing = null;
	
		/// <summary>
		/// With autoDestroy false, the handle is treated as not owned: CloseHandle leaves it in
		/// place and the finalizer is suppressed right away.
		/// </summary>
		protected void InitSelf(IntPtr _self, bool autoDestroy = true) {
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
				GC.SuppressFinalize(this);
		}
		/// <summary>
		/// With autoDestroy false, self stays nonzero after Dispose, so Self and the instance
		/// wrappers keep working on the shared native instance.
		/// </summary>
		private void CloseHandle() {
			if (self != IntPtr.Zero && autoDestroy) {
				Crashlytics_Destruct(self);
				self = IntPtr.Zero;
			}
		}
		#region IDisposable
		[TemplateIgnore(true)] // Dumb fix for method clashes
		private IntPtr self = IntPtr.Zero;
		private bool disposed = false;
		
		/// <summary>
		/// Finalization is suppressed after a full dispose, so the warning below is not printed.
		/// </summary>
		void IDisposable.Dispose() {
			Dispose2(true);
			GC.SuppressFinalize(this);
		}
		public void Dispose() { ((IDisposable)this).Dispose(); }
		/// <summary>
		/// Dispose the specified disposing.
		/// </summary>
		/// <closure_vars>disposing</closure_vars>
		protected virtual void Dispose2(bool disposing) {
			// The disposed flag makes later Dispose calls do nothing, so Disposing is raised at
			// most once.
			if (!disposed) { // Don't dispose more than once
				if (disposing) { // called via myClass.Dispose(). 
					// Dispose of "managed" resources.
					if (Disposing != null) {
						Disposing();
					}
				}
				// Clean up "unmanaged" resources.
				CloseHandle();
				disposed = true;
			}
		}
		/// <summary>
		/// Only prints a warning and frees nothing; objects created by InitSelf with autoDestroy
		/// false never reach it.
		/// </summary>
		~Crashlytics() {
			Console.WriteLine("WARNING: Object of type Crashlytics was not disposed");
		}
		#endregion /* IDisposable */
#endregion /* INativeReference */
	}
}
