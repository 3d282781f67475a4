/*
 * Wraps a native Crashlytics stack frame and exposes its class name, method name, file name and
 * line as properties. Each access reads or writes through P/Invoke, so nothing is cached on the
 * managed side. The native pointer lives in self, is set by InitSelf and is reached only through
 * the INativeReference.Self getter, which throws once the pointer is zero. Dispose runs the
 * Disposing handlers and then destroys the native frame when this object owns it; the finalizer
 * only prints a warning.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Ixtarex.Firebase.Crashlytics
{
	public class CrashlyticsStackFrame : IDisposable, INativeReference

	{
		[DllImport(NativeFirebaseCrashlytics.DllName, CallingConvention = CallingConvention.Cdecl)]
		private static extern void CrashlyticsStackFrame_Destruct(IntPtr self);

		[DllImport(NativeFirebaseCrashlytics.DllName, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr CrashlyticsStackFrame_GetClassName(IntPtr self);

		[DllImport(NativeFirebaseCrashlytics.DllName, CallingConvention = CallingConvention.Cdecl)]
		private static extern void CrashlyticsStackFrame_SetClassName(IntPtr self, string value);

		[DllImport(NativeFirebaseCrashlytics.DllName, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr CrashlyticsStackFrame_GetMethodName(IntPtr self);

		[DllImport(NativeFirebaseCrashlytics.DllName, CallingConvention = CallingConvention.Cdecl)]
		private static extern void CrashlyticsStackFrame_SetMethodName(IntPtr self, string value);

		[DllImport(NativeFirebaseCrashlytics.DllName, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr CrashlyticsStackFrame_GetFileName(IntPtr self);

		[DllImport(NativeFirebaseCrashlytics.DllName, CallingConvention = CallingConvention.Cdecl)]
		private static extern void CrashlyticsStackFrame_SetFileName(IntPtr self, string value);

		[DllImport(NativeFirebaseCrashlytics.DllName, CallingConvention = CallingConvention.Cdecl)]
		private static extern int CrashlyticsStackFrame_GetLine(IntPtr self);

		[DllImport(NativeFirebaseCrashlytics.DllName, CallingConvention = CallingConvention.Cdecl)]
		private static extern void CrashlyticsStackFrame_SetLine(IntPtr self, int value);


		// ---- Begin INativeReference API ---- //

		[TemplateIgnore(true)]
		private IntPtr self;

		/// <summary>
		/// Every property goes through this getter, so any access before InitSelf, or after an
		/// owned frame has been destroyed, throws ObjectDisposedException instead of passing a zero
		/// pointer to native code.
		/// </summary>
		[TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get { if (self == IntPtr.Zero) { throw new ObjectDisposedException("Object " + GetType().Name + " is disposed."); } return self; }
		}


		// ---- End INativeReference API ---- //

		private bool disposed = false;
		/// <summary>
		/// When this is false the native frame is not owned: CloseHandle leaves it alive and does
		/// not clear self, so Self keeps returning it after Dispose.
		/// </summary>
		private bool autoDestroy = true;

		// Dispose delegate
		protected event Action Disposing;

		/// <summary>
		/// Suppressing finalization for frames that are not owned also silences the not-disposed
		/// warning, because this object has nothing to release.
		/// </summary>
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			// Set self
			self = _self;
			this.autoDestroy = autoDestroy;
			
			// Suppress unmanaged resource cleanup
			if (!autoDestroy)
			{
				GC.SuppressFinalize(this);
			}
		}

		private void CloseHandle()
		{
			if (self != IntPtr.Zero && autoDestroy)
			{
				CrashlyticsStackFrame_Destruct(self);
				self = IntPtr.Zero;
			}
		}

		void IDisposable.Dispose()
		{	
			// Clean managed resources
			Dispose(true);

			// Suppress unmanaged resource cleanup
			GC.SuppressFinalize(this);
		}

		public void Dispose()
		{	
			((IDisposable)this).Dispose();
		}

		/// <summary>
		/// The disposed flag turns repeated calls into no-ops, so the Disposing handlers fire at
		/// most once; with false they are skipped, but CloseHandle still runs.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// Clean only once
			if (!disposed)
			{
				if (disposing)
				{
					// Call dispose delegate
					var handler = Disposing;
					if (handler != null)
						handler();
				}

				// Clean unmanaged resources
				CloseHandle();

				// mark disposed
				disposed = true;
			}
		}

		/// <summary>
		/// Only reports the leak; it does not call Dispose, so an owned native frame that is never
		/// disposed is not destroyed.
		/// </summary>
		~CrashlyticsStackFrame()
		{
			Console.WriteLine("WARNING: Object of type CrashlyticsStackFrame was not disposed");
		}

		public string ClassName
		{
			get 
			{ 
				var __arg0 = ((INativeReference)this).Self;

				string __ret = null;
				var __string_to_free = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(__ret);
				__ret = __string_to_free == IntPtr.Zero ? __ret : Marshal.PtrToStringAnsi(__string_to_free);
				// The returned string comes from here, where the UTF-8 marshaler converts the
				// pointer that the native getter returns.
				__ret = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(CrashlyticsStackFrame_GetClassName(__arg0));
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(__string_to_free);
				return __ret;
			}
			set
			{
				var __arg0 = ((INativeReference)this).Self;
				// The value is encoded into a native UTF-8 buffer, read back from that buffer as
				// an ANSI string and passed on; the buffer is freed only after the native setter
				// returns, and if encoding gives a zero pointer the original value is passed
				// unchanged.
				var __string_to_free = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
				value = __string_to_free == IntPtr.Zero ? value : Marshal.PtrToStringAnsi(__string_to_free);
				CrashlyticsStackFrame_SetClassName(__arg0, value);
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(__string_to_free);
			}
		}

		public string MethodName
		{
			get 
			{ 
				var __arg0 = ((INativeReference)this).Self;

				string __ret = null;
				var __string_to_free = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(__ret);
				__ret = __string_to_free == IntPtr.Zero ? __ret : Marshal.PtrToStringAnsi(__string_to_free);
				__ret = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(CrashlyticsStackFrame_GetMethodName(__arg0));
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(__string_to_free);
				return __ret;
			}
			set
			{
				var __arg0 = ((INativeReference)this).Self;
				var __string_to_free = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
				value = __string_to_free == IntPtr.Zero ? value : Marshal.PtrToStringAnsi(__string_to_free);
				CrashlyticsStackFrame_SetMethodName(__arg0, value);
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(__string_to_free);
			}
		}

		public string FileName
		{
			get 
			{ 
				var __arg0 = ((INativeReference)this).Self;

				string __ret = null;
				var __string_to_free = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(__ret);
				__ret = __string_to_free == IntPtr.Zero ? __ret : Marshal.PtrToStringAnsi(__string_to_free);
				__ret = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(CrashlyticsStackFrame_GetFileName(__arg0));
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(__string_to_free);
				return __ret;
			}
			set
			{
				var __arg0 = ((INativeReference)this).Self;
				var __string_to_free = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
				value = __string_to_free == IntPtr.Zero ? value : Marshal.PtrToStringAnsi(__string_to_free);
				CrashlyticsStackFrame_SetFileName(__arg0, value);
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(__string_to_free);
			}
		}

		/// <summary>
		/// Line is a plain int, so it crosses to native code without marshaler buffers, but it
		/// still goes through Self and throws once the frame is disposed.
		/// </summary>
		public int Line
		{
			get 
			{ 
				return CrashlyticsStackFrame_GetLine(((INativeReference)this).Self);
			}
			set
			{
				CrashlyticsStackFrame_SetLine(((INativeReference)this).Self, value);
			}
		}
	}
}
