/*
 * Wraps a native image factory. GetInstance returns the raw native pointer from the engine
 * library, and the instance members only manage an IntPtr handed in through InitSelf. Disposal is
 * guarded by a flag, so the Disposing event and the native destructor run at most once.
 */
using System;
namespace Ixtarex.Engine
{
	public class IImageFactoryImpl : IDisposable, INativeReference
	{
		#region DLLImports
		[System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "IImageFactoryImpl_Destruct", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern void IImageFactoryImpl_Destruct(IntPtr self);

		[System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "IImageFactoryImpl_GetInstance", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern IntPtr IImageFactoryImpl_GetInstance();

		#endregion
		#region Fields

		[Ixtarex.Templates.TemplateIgnore(true)]		// IImageFactoryImpl* this-- Pointer to native data
		private IntPtr self;

		private bool disposed = false;

		[Ixtarex.Templates.TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get
			{
				if (self == IntPtr.Zero)
					throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				return self;
			}
		}

		#endregion
		#region Constructors
		protected event Action Disposing = delegate {};
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
				GC.SuppressFinalize(this);
		}
		#endregion
		#region Destructors

		private void CloseHandle()
		{
			if (self != IntPtr.Zero && autoDestroy)
			{
				IImageFactoryImpl_Destruct(self);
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

		protected virtual void Dispose2(bool disposing)
		{
			// Repeat calls do nothing; the Disposing event fires only on the explicit path, never
			// when disposing is false.
			if (!disposed)
			{
				if (disposing)
				{
					Disposing();
				}

				CloseHandle();

				disposed = true;
			}
		}

		// use C# destructor syntax for finalization code.
		~IImageFactoryImpl()
		{
			// The finalizer only writes this warning and does not call Dispose2, so releasing the
			// native object depends on Dispose being called.
			System.Console.WriteLine("WARNING: Object of type IImageFactoryImpl was not disposed");
		}

		#endregion

		#region Static functions
		/// <summary>
		/// Returns the native pointer as is; the caller decides whether to wrap it, and nothing
		/// here frees it.
		/// </summary>
		public static IntPtr GetInstance()
		{
			return IImageFactoryImpl_GetInstance();
		}

		#endregion
		private bool autoDestroy = true;

	}
}
