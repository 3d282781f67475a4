/*
 * Forwards one engine-wide flag, SkipColladaRootNodeChildren, to the native library through a
 * static property, with the bool marshalled as a single byte on both read and write. The rest of
 * the class is the shared wrapper pattern: an optional native pointer set by InitSelf, a Self
 * accessor that throws once it is zero, and Dispose routed through Dispose2 so cleanup happens
 * once.
 */
using System;
namespace Ixtarex.Engine
{
	public class IrrFactory : IDisposable, INativeReference
	{
		#region Import
		[System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "IrrFactory_Destruct", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern void IrrFactory_Destruct(IntPtr self);

		[System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "IrrFactory_GetSkipColladaRootNodeChildren", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		private static extern bool IrrFactory_GetSkipColladaRootNodeChildren();

		[System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "IrrFactory_SetSkipColladaRootNodeChildren", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern void IrrFactory_SetSkipColladaRootNodeChildren([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool value);

		#endregion
		#region Fields

		[Ixtarex.Templates.TemplateIgnore(true)]		// IrrFactory * - native of this
		private IntPtr self;

		private bool disposed = false;

		IntPtr INativeReference.Self
		{
			[Ixtarex.Templates.TemplateIgnore(true)]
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
			// Both conditions must hold: a zero pointer has nothing to destroy, and a pointer
			// given with autoDestroy false is not owned by this wrapper, so it survives disposal.
			if (self != IntPtr.Zero && autoDestroy)
			{
				IrrFactory_Destruct(self);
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
			if (!disposed)
			{
				if (disposing)
				{
					// Handlers run before CloseHandle, so they can still read Self while the
					// native object exists.
					Disposing();
				}

				CloseHandle();

				disposed = true;
			}
		}

		// use C# destructor syntax for finalization code.
		~IrrFactory()
		{
			System.Console.WriteLine("WARNING: Object of type IrrFactory was not disposed");
		}

		#endregion

		#region Static properties
		/// <summary>
		/// Static, so it touches no instance pointer; each get and set is a direct native call with
		/// no caching on this side.
		/// </summary>
		public static bool SkipColladaRootNodeChildren
		{
			get
			{ 
				return IrrFactory_GetSkipColladaRootNodeChildren();
			}
			set
			{ 
				IrrFactory_SetSkipColladaRootNodeChildren(value);
			}
		}

		#endregion
		private bool autoDestroy = true;

	}
}
