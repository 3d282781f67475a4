/*
 * Exposes native file operations as static methods that take the file handle as an argument, and
 * carries the same disposal pattern as the other native wrappers. The constructor creates no
 * native object, so self stays zero until InitSelf is called. Until then Self throws and Dispose
 * destroys nothing.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	public class NativeFile : IDisposable, INativeReference
	{
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeFile_Destruct(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int NativeFile_Read(IntPtr file, IntPtr outBuffer, uint readSize);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int NativeFile_Write(IntPtr file, IntPtr inBuffer, uint writeSize);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int NativeFile_Seek(IntPtr file, int offset, int seekMode);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int NativeFile_Tell(IntPtr file);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int NativeFile_GetSize(IntPtr file);

		[TemplateIgnore(true)]
		private IntPtr self;

		/// <summary>
		/// Guards Dispose2 so that the Disposing event and CloseHandle run at most once.
		/// </summary>
		private bool disposed;

		[TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get
			{
				if (this.self == IntPtr.Zero)
				{
					throw new ObjectDisposedException("Object " + base.GetType().Name + " is disposed.");
				}
				return this.self;
			}
		}

		protected event Action Disposing;

		public NativeFile()
		{
		}

		/// <summary>
		/// With autoDestroy false, the finalizer warning is suppressed and CloseHandle never
		/// destroys the pointer.
		/// </summary>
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
				NativeFile.NativeFile_Destruct(this.self);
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

		/// <summary>
		/// Disposing is raised only from the explicit Dispose path, before CloseHandle runs.
		/// </summary>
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

		/// <summary>
		/// Only prints a warning; no native object is released here.
		/// </summary>
		~NativeFile()
		{
			Console.WriteLine("WARNING: Object of type NativeFile was not disposed");
		}

		/// <summary>
		/// Static, so it uses only the handle passed in and never touches self. It needs no
		/// instance and is unaffected by disposal. The native return value comes back unchanged.
		/// </summary>
		public static int Read(IntPtr file, IntPtr outBuffer, uint readSize)
		{
			return NativeFile.NativeFile_Read(file, outBuffer, readSize);
		}

		public static int Write(IntPtr file, IntPtr inBuffer, uint writeSize)
		{
			return NativeFile.NativeFile_Write(file, inBuffer, writeSize);
		}

		/// <summary>
		/// offset and seekMode are forwarded without any range or value checks.
		/// </summary>
		public static int Seek(IntPtr file, int offset, int seekMode)
		{
			return NativeFile.NativeFile_Seek(file, offset, seekMode);
		}

		public static int Tell(IntPtr file)
		{
			return NativeFile.NativeFile_Tell(file);
		}

		public static int GetSize(IntPtr file)
		{
			return NativeFile.NativeFile_GetSize(file);
		}

		/// <summary>
		/// Initialized before the constructor body runs; only InitSelf changes it.
		/// </summary>
		private bool autoDestroy = true;
	}
}
