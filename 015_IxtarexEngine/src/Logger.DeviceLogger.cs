/*
 * Sends log text to a native device log and plugs that into the Ixtarex.Logs logger interface. Log
 * is static and marshals each string through UTF8StringMarshaler before the native call, so
 * EntryAdded works on any instance regardless of its native pointer. Instance disposal follows the
 * shared pattern of an optional pointer freed once.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Logs;
namespace Ixtarex.Engine
{
	public class DeviceLogger : IDisposable, INativeReference, Ixtarex.Logs.ILogger
	{
		#region Import
		[DllImport("nativeengine", EntryPoint = "DeviceLogger_Destruct", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DeviceLogger_Destruct(IntPtr self);

		[DllImport("nativeengine", EntryPoint = "DeviceLogger_Log", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DeviceLogger_Log(string log);

		#endregion
		#region Fields

		[Ixtarex.Templates.TemplateIgnore(true)]		// DeviceLogger* this-- Pointer to native data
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
				DeviceLogger_Destruct(self);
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
		~DeviceLogger()
		{
			System.Console.WriteLine("WARNING: Object of type DeviceLogger was not disposed");
		}

		#endregion

		#region Static functions
		public static void Log(string log)
		{
			IntPtr __log_bk = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(log);
			// If the marshaller returns a pointer, the string is read back from that buffer with
			// the ANSI reader; a zero pointer leaves the original string in place.
			log = __log_bk == IntPtr.Zero ? log : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(__log_bk);
			DeviceLogger_Log(log);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(__log_bk);
		}

		#endregion
		private bool autoDestroy = true;

		#region Child class
		public void EntryAdded(LogEntry entry)
		{
			// Trace entries are dropped; every other level becomes one line with time, level and
			// message.
			if(entry.Level != LogLevel.Trace)
			{
				Log($@"[{entry.Time}] {entry.Level}: {entry.Message}");
				// An attached exception is written by a second, separate Log call, so it appears
				// as its own device log entry after the header line.
				if(entry.Exception != null)
				{
					Log($@"{entry.Exception}");
				}
			}
		}

		#endregion
	}
}
