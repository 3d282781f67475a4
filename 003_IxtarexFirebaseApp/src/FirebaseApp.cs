/*
 * Manages the lifetime of the native object behind a FirebaseApp wrapper. InitSelf stores the
 * native handle, and INativeReference.Self hands it to every native call or throws once it has
 * been cleared. Dispose raises Disposing, destroys the native object through FirebaseApp_Destruct
 * when autoDestroy is set, and suppresses the finalizer. The finalizer only prints a warning and
 * never frees the native object.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;

using Ixtarex.Engine;

namespace Ixtarex.Firebase.App
{
	public partial class FirebaseApp : IDisposable, INativeReference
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
		private static extern void FirebaseApp_Destruct(IntPtr self);

		private bool disposed = false;

		/// <summary>
		/// Runs only for instances that were neither disposed nor created with autoDestroy false.
		/// </summary>
		~FirebaseApp()
		{
			System.Console.WriteLine("WARNING: Object of type FirebaseApp was not disposed");
		}

		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
				GC.SuppressFinalize(this);
		}

		private bool autoDestroy = true;
		private void CloseHandle()
		{
			// A handle made with autoDestroy false is never destroyed here, and self stays
			// non-zero after Dispose.
			if (self != IntPtr.Zero && autoDestroy)
			{
				FirebaseApp_Destruct(self);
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

		/// <summary>
		/// The disposed flag makes repeated Dispose calls do nothing after the first.
		/// </summary>
		protected virtual void Dispose2(bool disposing)
		{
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
