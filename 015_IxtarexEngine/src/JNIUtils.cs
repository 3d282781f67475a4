/*
 * Gives managed code access to the engine's JNI helpers: fetching the VM pointer, attaching and
 * detaching an environment, and looking up a class by name. All are static pass-throughs to the
 * native library. GetClass also converts the class name through UTF8StringMarshaler and frees the
 * temporary native buffer after the call. The instance part is the common pattern of an optional
 * native pointer released once through Dispose.
 */
using System;
using System.Runtime.InteropServices;
namespace Ixtarex.Engine
{
	public class JNIUtils : IDisposable, INativeReference
	{
		#region DLLImports
		[System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "JNIUtils_Destruct", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern void JNIUtils_Destruct(IntPtr self);

		[System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "JNIUtils_GetVM", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern IntPtr JNIUtils_GetVM();

		[System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "JNIUtils_AttachEnv", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		private static extern bool JNIUtils_AttachEnv(IntPtr env);

		[System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "JNIUtils_DetachEnv", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern void JNIUtils_DetachEnv();

		[System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "JNIUtils_GetClass", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern IntPtr JNIUtils_GetClass(string i_class);

		#endregion
		#region Fields

		[Ixtarex.Templates.TemplateIgnore(true)]		// JNIUtils* this-- Pointer to native data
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
			if (self != IntPtr.Zero && autoDestroy)
			{
				JNIUtils_Destruct(self);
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
					Disposing();
				}

				CloseHandle();

				disposed = true;
			}
		}

		// use C# destructor syntax for finalization code.
		~JNIUtils()
		{
			System.Console.WriteLine("WARNING: Object of type JNIUtils was not disposed");
		}

		#endregion

		#region Static functions
		public static IntPtr GetVM()
		{
			return JNIUtils_GetVM();
		}

		/// <summary>
		/// Returns the native one-byte bool as is; the pointer passed in is handed over unchanged.
		/// </summary>
		public static bool AttachEnv(IntPtr env)
		{
			return JNIUtils_AttachEnv(env);
		}

		public static void DetachEnv()
		{
			JNIUtils_DetachEnv();
		}

		public static IntPtr GetClass(string i_class)
		{
			// The name is first encoded into a native buffer; if that yields a pointer, the string
			// is read back from it with the ANSI reader, and that copy is what the native import
			// receives.
			IntPtr classNamePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(i_class);
			// When marshalling returns a zero pointer the original string is passed unchanged, and
			// CleanUpNativeData below is then given the zero pointer.
			i_class = classNamePtr == IntPtr.Zero ? i_class : Marshal.PtrToStringAnsi(classNamePtr);
			IntPtr result = JNIUtils_GetClass(i_class);
			// Releases the buffer from the first marshalling step after the native call has
			// returned its result.
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(classNamePtr);
			return result;
		}

		#endregion
		private bool autoDestroy = true;

	}
}
