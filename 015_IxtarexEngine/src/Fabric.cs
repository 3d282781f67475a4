/*
 * Wraps a native analytics instance as one lazily created object bound to the native instance
 * pointer, without owning it. On construction, it registers a static callback with the native
 * side. When the native side reports that it has initialized, that callback raises OnInitialized
 * on Instance, which Crashlytics.Start subscribes to. The logging methods forward level and
 * custom-event keys, scores, and optional JSON attribute strings through Self.
 */
namespace Ixtarex.Engine
{
	using System;
	using System.Runtime.InteropServices;
	using MonoTouch;
	using Ixtarex.Templates;
	
	public class Fabric : IDisposable, INativeReference {
		/// <summary>
		/// Created on the first read of Instance and reused afterwards.
		/// </summary>
		private static Fabric _Instance = null;
		
		#region Singleton
		public static Fabric Instance {
			get
			{
				if (_Instance == null)
				{
					_Instance = new Fabric();
				}
				return _Instance;
			}
		}
		
		private bool autoDestroy = true;
		
		private Fabric() {
			// autoDestroy false leaves the native instance alive when this object is disposed and
			// suppresses its finalizer.
			InitSelf(InstancePtr, false);
			
			// Registration happens once per managed object, so only this object's callback is
			// connected to the native notification.
			SetFabricInitializedCallback(FabricInitializedManagedFunc);
		}
		#endregion
		
		/// <summary>
		/// Kept in a static field so the delegate stays reachable for the garbage collector while
		/// native code holds a pointer to it; a delegate that was only passed inline could be
		/// collected.
		/// </summary>
		private static FabricInitializedFunc FabricInitializedManagedFunc = new FabricInitializedFunc(OnFabricInitialized_Native);
		/// <summary>
		/// The attribute marks this static method as a target native code may call back, which
		/// ahead-of-time compiled Mono builds require.
		/// </summary>
		[MonoPInvokeCallback(typeof(FabricInitializedFunc))]
		protected static void OnFabricInitialized_Native() {
			// A notification with no subscribers is ignored, and handlers added later are not
			// called for it.
			if (Instance.OnInitialized != null) {
				Instance.OnInitialized();
			}
		}
		
		/// <summary>
		/// The signature of the native callback, which takes no arguments and returns nothing.
		/// </summary>
		public delegate void FabricInitializedFunc();
		public event OnInitializedDelegate OnInitialized;
		public delegate void OnInitializedDelegate();
		
		#region Wrapped functions
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Fabric_Destruct(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr Fabric_GetInstancePtr();
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Fabric_LogLevelStart(IntPtr self, string key);
		/// <summary>
		/// The overloads ending in 0 take an extra jsonCustomAttributes string, passed through
		/// unchanged.
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Fabric_LogLevelStart0(IntPtr self, string key, string jsonCustomAttributes);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Fabric_LogLevelEnd(IntPtr self, string key, float score, [MarshalAs(UnmanagedType.U1)] bool success);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Fabric_LogLevelEnd0(IntPtr self, string key, float score, [MarshalAs(UnmanagedType.U1)] bool success, string jsonCustomAttributes);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Fabric_LogCustomEvent(IntPtr self, string key);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Fabric_LogCustomEvent0(IntPtr self, string key, string jsonCustomAttributes);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Fabric_SetFabricInitializedCallback(IntPtr self, FabricInitializedFunc callback);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool Fabric_GetIsInitialized(IntPtr self);
		#endregion
		
		#region CSBindings wrappers
		/// <summary>
		/// Each wrapper reads Self first, so a call throws ObjectDisposedException when the handle
		/// is zero.
		/// </summary>
		public void LogLevelStart(string key) { Fabric_LogLevelStart(((INativeReference)this).Self, key); }
		public void LogLevelStart(string key, string jsonCustomAttributes) { Fabric_LogLevelStart0(((INativeReference)this).Self, key, jsonCustomAttributes); }
		public void LogLevelEnd(string key, float score, [MarshalAs(UnmanagedType.U1)] bool success) { Fabric_LogLevelEnd(((INativeReference)this).Self, key, score, success); }
		public void LogLevelEnd(string key, float score, [MarshalAs(UnmanagedType.U1)] bool success, string jsonCustomAttributes) { Fabric_LogLevelEnd0(((INativeReference)this).Self, key, score, success, jsonCustomAttributes); }
		public void LogCustomEvent(string key) { Fabric_LogCustomEvent(((INativeReference)this).Self, key); }
		public void LogCustomEvent(string key, string jsonCustomAttributes) { Fabric_LogCustomEvent0(((INativeReference)this).Self, key, jsonCustomAttributes); }
		public void SetFabricInitializedCallback(FabricInitializedFunc callback) { Fabric_SetFabricInitializedCallback(((INativeReference)this).Self, callback); }
		
		public static IntPtr InstancePtr { get { return Fabric_GetInstancePtr(); } }
		/// <summary>
		/// Read fresh from the native side on each access; Crashlytics.Start uses it to decide
		/// whether to wait for OnInitialized.
		/// </summary>
		public bool IsInitialized { get { return Fabric_GetIsInitialized(((INativeReference)this).Self); } }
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
		
		protected event Action Disposing = null;
	
		/// <summary>
		/// A false autoDestroy marks the handle as not owned: CloseHandle skips Fabric_Destruct and
		/// the finalizer is suppressed at once.
		/// </summary>
		protected void InitSelf(IntPtr _self, bool autoDestroy = true) {
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
				GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Destroys and clears the handle only when this object owns it; otherwise self stays set,
		/// so Self keeps working after Dispose.
		/// </summary>
		private void CloseHandle() {
			if (self != IntPtr.Zero && autoDestroy) {
				Fabric_Destruct(self);
				self = IntPtr.Zero;
			}
		}
		#region IDisposable
		[TemplateIgnore(true)] // Dumb fix for method clashes
		private IntPtr self = IntPtr.Zero;
		private bool disposed = false;
		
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
			// The disposed flag makes repeated Dispose calls harmless, so Disposing is raised at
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
		/// Only prints a warning and frees nothing; it is suppressed for the instance created by
		/// the constructor.
		/// </summary>
		~Fabric() {
			Console.WriteLine("WARNING: Object of type Fabric was not disposed");
		}
		#endregion /* IDisposable */
		#endregion /* INativeReference */
	}
}
