/*
 * Exposes native file-system calls as static methods: OpenFile returns a raw file handle,
 * CloseFile takes one back, and Exists checks a path. Filenames pass through UTF8StringMarshaler
 * first. The class also carries the shared disposal pattern, but its constructor allocates
 * nothing, so an instance holds no native object unless InitSelf is called.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	public class NativeFileSystem : IDisposable, INativeReference
	{
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeFileSystem_Destruct(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr NativeFileSystem_OpenFile(string filename, int openMode);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeFileSystem_CloseFile(IntPtr file);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool NativeFileSystem_Exists(string filename);

		[TemplateIgnore(true)]
		private IntPtr self;

		private bool disposed;

		[TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get
			{
				// Because nothing in this class sets self, this throws unless InitSelf has stored
				// a pointer.
				if (this.self == IntPtr.Zero)
				{
					throw new ObjectDisposedException("Object " + base.GetType().Name + " is disposed.");
				}
				return this.self;
			}
		}

		protected event Action Disposing;

		public NativeFileSystem()
		{
		}

		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			this.self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
			{
				GC.SuppressFinalize(this);
			}
		}

		private void CloseHandle()
		{
			if (this.self != IntPtr.Zero && this.autoDestroy)
			{
				NativeFileSystem.NativeFileSystem_Destruct(this.self);
				this.self = IntPtr.Zero;
			}
		}

		void IDisposable.Dispose()
		{
			this.Dispose2(true);
			GC.SuppressFinalize(this);
		}

		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}

		protected virtual void Dispose2(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					Action handler = this.Disposing;
					if (handler != null)
					{
						handler();
					}
				}
				this.CloseHandle();
				this.disposed = true;
			}
		}

		~NativeFileSystem()
		{
			Console.WriteLine("WARNING: Object of type NativeFileSystem was not disposed");
		}

		public static IntPtr OpenFile(string filename, int openMode)
		{
			// A non-zero marshaled pointer is re-read as ANSI, and a zero one leaves filename as
			// given. The buffer is freed after the native call.
			IntPtr intPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(filename);
			filename = ((intPtr == IntPtr.Zero) ? filename : Marshal.PtrToStringAnsi(intPtr));
			// The handle is returned as is, IntPtr.Zero included. Nothing here checks it or ties
			// it to any instance's disposal, so the caller has to hand it to CloseFile.
			IntPtr result = NativeFileSystem.NativeFileSystem_OpenFile(filename, openMode);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(intPtr);
			return result;
		}

		public static void CloseFile(IntPtr file)
		{
			// Works on the handle argument alone, independent of any instance's self.
			NativeFileSystem.NativeFileSystem_CloseFile(file);
		}

		public static bool Exists(string filename)
		{
			// Same conversion as OpenFile; the one-byte native result becomes the returned bool.
			IntPtr intPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(filename);
			filename = ((intPtr == IntPtr.Zero) ? filename : Marshal.PtrToStringAnsi(intPtr));
			bool result = NativeFileSystem.NativeFileSystem_Exists(filename);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(intPtr);
			return result;
		}

		private bool autoDestroy = true;
	}
}
