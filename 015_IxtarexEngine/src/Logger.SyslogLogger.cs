/*
 * Formats Ixtarex.Logs entries into prefixed lines and sends them to a native syslog object. The
 * constructor creates that object through ConstructNative and InitSelf, Syslog reads it through
 * Self on each call, and Dispose destroys it once. EntryAdded builds each line from the entry, the
 * running sequence counter and the game application's arguments, truncates the message to
 * MaxLogSize characters and maps the level with ConvertLogLevel.
 */
using System;
using Ixtarex.Logs;
namespace Ixtarex.Engine
{
	public class SyslogLogger : IDisposable, INativeReference, Ixtarex.Logs.ILogger
	{
		#region Fields
		/// <summary>
		/// A length in characters applied by Substring in EntryAdded, not a byte count; only the
		/// message is cut, so the full line can be longer.
		/// </summary>
		public int MaxLogSize { get; set; } = 4048;
		#endregion

		#region Constructor
		public SyslogLogger()
		{
			// Calls a virtual method from the constructor, so an override runs before any subclass
			// constructor body.
			ConstructNative();
		}

		#endregion
		#region Native call
		[System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "SyslogLogger_Destruct", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern void SyslogLogger_Destruct(IntPtr self);

		[System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "SyslogLogger_Construct", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern IntPtr SyslogLogger_Construct();

		[System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "SyslogLogger_Syslog", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern void SyslogLogger_Syslog(IntPtr self, int priority, string log);
		#endregion
		#region Fields

		[Ixtarex.Templates.TemplateIgnore(true)]		// SyslogLogger* this-- Pointer to native data
		private IntPtr self;

		private bool disposed = false;
		/// <summary>
		/// Counts lines sent by this instance; it starts at 0 and prefixes every EntryAdded line.
		/// </summary>
		private int sequence = 0;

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
				SyslogLogger_Destruct(self);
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
		~SyslogLogger()
		{
			System.Console.WriteLine("WARNING: Object of type SyslogLogger was not disposed");
		}

		protected virtual void ConstructNative()
		{
			InitSelf(SyslogLogger_Construct());
		}
		#endregion

		#region Instance functions
		public void Syslog(int priority, string log)
		{
			// Read first, so a disposed logger throws ObjectDisposedException before any native
			// buffer is allocated.
			IntPtr self = ((INativeReference)this).Self;
			IntPtr __log_bk = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(log);
			log = __log_bk == IntPtr.Zero ? log : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(__log_bk);
			SyslogLogger_Syslog(self, priority, log);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(__log_bk);
		}

		#endregion
		private bool autoDestroy = true;

		#region Child class
		/// <summary>
		/// Maps levels to syslog priorities; Fatal returns 1 and any unlisted level falls back
		/// to 7.
		/// </summary>
		public static int ConvertLogLevel(LogLevel level)
		{
			switch (level)
			{
				case LogLevel.Fatal:
					return 1;
				case LogLevel.Error:
					return 2;
				case LogLevel.Warning:
					return 3;
				case LogLevel.Info:
					return 4;
				case LogLevel.Debug:
					return 5;
				// Trace shares 5 with Debug, and TEST shares 1 with Fatal, so those pairs cannot
				// be told apart by priority alone.
				case LogLevel.Trace:
					return 5;
				case LogLevel.TEST:
					return 1;
				default:
					return 7;
			}
		}

		public void EntryAdded(LogEntry entry)
		{
			string exceptionString = "";

			// Both texts can be present; they are appended in this order.
			if (entry.Data is ComponentExceptionInfo)
			{
				exceptionString += $@"StackTrace : {((ComponentExceptionInfo)entry.Data).Exception}";
			}
			if (entry.Exception != null)
			{
				exceptionString += $@"Exception : {entry.Exception}";
			}

			// Example: with MaxLogSize 4048, a 5000-character message keeps its first 4048
			// characters; a null message stays null and prints as empty in the line.
			string logMessage = entry.Message != null && entry.Message.Length > MaxLogSize ? entry.Message.Substring(0, MaxLogSize) : entry.Message;
                    Syslog(ConvertLogLevel(entry.Level), $@"{sequence} [{GameApplication.Instance.Args.Slot}][{GameApplication.Instance.Args.Revision}][{GameApplication.Instance.Args.ServerType}][{entry.Level.ToString()}][{entry.Category}] {logMessage} {exceptionString}");
                    // Incremented only after Syslog returns, so if Syslog throws, the same number
                    // is used again for the next line.
                    sequence++;

        }

		#endregion
	}
}
