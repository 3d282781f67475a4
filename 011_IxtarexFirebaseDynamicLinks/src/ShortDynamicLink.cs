using Ixtarex.Firebase;
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;

namespace Ixtarex.Firebase.DynamicLinks
{
	/// <summary>
	/// Wraps a native shortened-link result: the short link, its preview link and its warnings
	/// text, all read from the native side on each access.
	/// </summary>
	public class ShortDynamicLink : IDisposable, INativeReference
	{
	#region DLL native functions declaration
		// destructor
		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ShortDynamicLink_Destruct(IntPtr self);

		// constructor
		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr ShortDynamicLink_Construct(IntPtr nativeShortDynamicLink);

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr ShortDynamicLink_GetNativeInstance(IntPtr self);

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr ShortDynamicLink_GetPreviewLinkString(IntPtr self);

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr ShortDynamicLink_GetShortLinkString(IntPtr self);

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr ShortDynamicLink_GetWarnings(IntPtr self);
	#endregion

		bool autoDestroy = true;

		public ShortDynamicLink(IntPtr nativeShortDynamicLink)
		{
			ConstructNative(nativeShortDynamicLink);
		}

		public Uri PreviewLink
		{
			get
			{
				// Each access makes two native reads and allocates a new Uri. A null preview gives
				// null, and an invalid string throws UriFormatException.
				return (GetPreviewLinkString() != null) ? new Uri(GetPreviewLinkString()) : null;
			}
		}

		public Uri ShortLink
		{
			get
			{
				// Same rule as PreviewLink: null gives null, and a malformed address throws rather
				// than returning null.
				return (GetShortLinkString() != null) ? new Uri(GetShortLinkString()) : null;
			}
		}

		public string Warnings
		{
			get
			{
				// This is raw text from the native side, and it is not split into separate
				// warnings.
				return GetWarnings();
			}
		}

		#region DISPOSABLE pattern to handle <delete > native memory

		/// <summary>
		/// Dispose goes through the explicit interface method, so the shared disposed guard stops a
		/// second destruct.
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
			if (!autoDestroy)
				GC.SuppressFinalize(this);

		}

		/// <summary>
		/// Kill reference to native instance 
		/// </summary>
		private void CloseHandle()
		{
			// The native destructor runs only for owned, live handles, and zeroing the handle
			// makes later accessors throw ObjectDisposedException.
			if (self != IntPtr.Zero && autoDestroy)
			{
				ShortDynamicLink_Destruct(self);
				self = IntPtr.Zero;
			}
		}
		#region IDisposable support.

		/// <summary>
		/// Dispose explicit implementation (The Microsoft suggested way to implement Dispose pattern)
		/// </summary>
		void IDisposable.Dispose()
		{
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
			// Disposing handlers run only on explicit disposal; the handle is still valid while
			// they run, because CloseHandle comes after them.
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
			// Every getter below depends on this check, so reading after Dispose throws instead of
			// passing a freed pointer.
			get { if (self == IntPtr.Zero) { throw new ObjectDisposedException("Object " + this.GetType().Name + " is disposed."); } return self; }
		}

		#endregion

		/// <summary>
		/// Finalizer
		/// </summary>
		~ShortDynamicLink()
		{
			// The finalizer only logs and does not call Dispose2, so the native object leaks if
			// Dispose is skipped.
			Console.WriteLine("WARNING: Object of type ShortDynamicLink was not disposed");
		}

		bool disposed;
		[Templates.TemplateIgnore(true)]
		IntPtr self;
		protected virtual void ConstructNative(IntPtr nativeShortDynamicLink)
		{
			InitSelf(ShortDynamicLink_Construct(nativeShortDynamicLink), true);
		}
		public string GetPreviewLinkString()
		{
			return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(ShortDynamicLink_GetPreviewLinkString(((INativeReference)this).Self));
		}
		public string GetShortLinkString()
		{
			return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(ShortDynamicLink_GetShortLinkString(((INativeReference)this).Self));
		}
		public string GetWarnings()
		{
			// A null result means no warnings were given; callers must check for null.
			return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(ShortDynamicLink_GetWarnings(((INativeReference)this).Self));
		}
		public IntPtr NativeInstance { get { return ShortDynamicLink_GetNativeInstance((((INativeReference)this).Self)); } }
	}
}
