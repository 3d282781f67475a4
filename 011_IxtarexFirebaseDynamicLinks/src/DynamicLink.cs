using Ixtarex.Firebase;
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;

namespace Ixtarex.Firebase.DynamicLinks
{
	/// <summary>
	/// Wraps a native dynamic link copy; the wrapper owns it and destroys it on Dispose, so each
	/// instance must be disposed exactly once.
	/// </summary>
	public class DynamicLink : IDisposable, INativeReference
	{
	#region DLL native functions declaration
		// destructor
		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLink_Destruct(IntPtr self);

		// constructor
		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr DynamicLink_Construct(IntPtr nativeDynamicLink);

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr DynamicLink_GetNativeInstance(IntPtr self);

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr DynamicLink_GetUriString(IntPtr self);
	#endregion

		bool autoDestroy = true;

		public DynamicLink(IntPtr nativeDynamicLink)
		{
			ConstructNative(nativeDynamicLink);
		}

		public Uri Uri
		{
			get
			{
				// A null string gives a null Uri; a non-null string that is not an absolute URI
				// makes the Uri constructor throw. The string is read twice, so there are two
				// native calls.
				return (GetUriString() != null) ? new Uri(GetUriString()) : null;
			}
		}

		#region DISPOSABLE pattern to handle <delete > native memory

		/// <summary>
		/// Public entry that forwards to the explicit interface method, so both paths share one
		/// disposed flag.
		/// </summary>
		public void Dispose() => ((IDisposable)this).Dispose();

		/// <summary>
		/// Delegates executed at Dispose,allowing caller to perform pre-destruction actions.
		/// </summary>
		protected event Action Disposing;

		/// <summary>
		/// Set up C# Handle for native instance and determines ownership over native instance
		/// </summary>
		/// <param name="_self">C# Handle to newly-created native instance</param>
		/// <param name="autoDestroy">Flag to determine if destruction of native instance is automated (invoked from by GC or Dispose)</param>
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			// A handle that is not owned has nothing to free, so the finalizer is not needed.
			if (!autoDestroy)
				GC.SuppressFinalize(this);

		}

		/// <summary>
		/// Kill reference to native instance 
		/// </summary>
		private void CloseHandle()
		{
			// The handle is only zeroed when it is owned, so later Self calls throw only for owned
			// handles.
			if (self != IntPtr.Zero && autoDestroy)
			{
				DynamicLink_Destruct(self);
				self = IntPtr.Zero;
			}
		}
		#region IDisposable support.

		/// <summary>
		/// Dispose explicit implementation (The Microsoft suggested way to implement Dispose pattern)
		/// </summary>
		void IDisposable.Dispose()
		{
			// Dispose2 runs before SuppressFinalize, so a throwing Disposing handler leaves the
			// finalizer registered.
			Dispose2(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Dispose(bool disposing) executes in two distinct scenarios.
		/// If disposing equals true, the method has been called directly
		/// or indirectly by a user's code. Managed and unmanaged resources
		/// can be disposed.
		/// If disposing equals false, the method has been called by the
		/// runtime from inside the finalizer and you should not reference
		/// other objects. Only unmanaged resources can be disposed.
		/// </summary>
		/// <param name="disposing">flag to determine unmanaged resources cleanup only</param>
		protected virtual void Dispose2(bool disposing)
		{
			// The disposed flag makes repeated Dispose calls no-ops, so the native destructor runs
			// at most once.
			if (!disposed)
			{
				if (disposing)
					Disposing?.Invoke(); // fire the event only if this method is called by user's code.
				CloseHandle();  // release /clean your native resources.
				disposed = true;
			}
		}

		#endregion
		[Templates.TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			// A zero handle means disposed or never constructed, and every native call goes
			// through this check.
			get { if (self == IntPtr.Zero) { throw new ObjectDisposedException("Object " + this.GetType().Name + " is disposed."); } return self; }
		}

		#endregion

		/// <summary>
		/// Finalizer
		/// </summary>
		~DynamicLink()
		{
			// The finalizer only logs and never frees the native object, so an undisposed wrapper
			// leaks its native memory.
			Console.WriteLine("WARNING: Object of type DynamicLink was not disposed");
		}

		bool disposed;
		[Templates.TemplateIgnore(true)]
		IntPtr self;
		protected virtual void ConstructNative(IntPtr nativeDynamicLink)
		{
			InitSelf(DynamicLink_Construct(nativeDynamicLink), true);
		}
		public string GetUriString()
		{
			// A null native pointer is expected to give a null string, which Uri turns into a null
			// Uri.
			return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(DynamicLink_GetUriString(((INativeReference)this).Self));
		}
		/// <summary>
		/// This returns the native-side instance pointer, not the wrapper handle, and it throws
		/// once the wrapper is disposed.
		/// </summary>
		public IntPtr NativeInstance { get { return DynamicLink_GetNativeInstance((((INativeReference)this).Self)); } }
	}
}
