/*
 * Manages the lifetime of the native object behind a FirebaseOptions wrapper. InitSelf stores the
 * handle, and INativeReference.Self returns it or throws once it has been cleared. Dispose raises
 * Disposing, destroys the native object through FirebaseOptions_Destruct when autoDestroy is set,
 * and suppresses the finalizer. The finalizer only prints a warning.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;

using Ixtarex.Engine;

namespace Ixtarex.Firebase.App
{
	public partial class FirebaseOptions : IDisposable, INativeReference
	{
		#region IDisposable implementation
		[Templates.TemplateIgnore]
		private IntPtr self;
		protected event Action Disposing;

		[Templates.TemplateIgnore]
		IntPtr INativeReference.Self
		{
			get
			{
				if (self == IntPtr.Zero)
					throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				return self;
			}
		}

		[DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FirebaseOptions_Destruct(IntPtr self);

		private bool disposed = false;

		~FirebaseOptions()
		{
			System.Console.WriteLine("WARNING: Object of type FirebaseOptions was not disposed");
		}

		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			// With autoDestroy false the handle is treated as borrowed, so the finalizer is
			// suppressed at once and CloseHandle will not destroy it.
			if (!autoDestroy)
				GC.SuppressFinalize(this);
		}

		private bool autoDestroy = true;
		private void CloseHandle()
		{
			if (self != IntPtr.Zero && autoDestroy)
			{
				FirebaseOptions_Destruct(self);
				self = IntPtr.Zero;
			}
		}

		#region IDisposable implementation
		void IDisposable.Dispose()
		{
			{
				Dispose2(true);
				GC.SuppressFinalize(this);
			}
		}
		#endregion

		public void Dispose() => ((IDisposable)this).Dispose();

		protected virtual void Dispose2(bool disposing)
		{
			// Repeated Dispose calls do nothing after the first.
			if (!disposed)
			{
				if (disposing)
					Disposing?.Invoke();
				CloseHandle();
				disposed = true;
			}
		}
		#endregion
	}
}
