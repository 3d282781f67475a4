/*
 * Lets managed code install a callback that the native engine calls for its log output.
 * SetLogFunction hands a Cdecl LogFunction delegate to the native library, which receives level,
 * category and message as ANSI C strings. LogLevel gives the integer values 0 to 4 that arrive as
 * the first argument. The instance members are the same pointer-and-dispose wrapper as the other
 * native classes.
 */
using System;
namespace Ixtarex.Engine
{
	public class Logger : IDisposable, INativeReference
	{
		#region Delegates
		[System.Runtime.InteropServices.UnmanagedFunctionPointerAttribute(System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public delegate void LogFunction(Ixtarex.Engine.Logger.LogLevel logLevel, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string category, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string log);
		#endregion

		#region Native call
		[System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "Logger_Destruct", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern void Logger_Destruct(IntPtr self);

		[System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "Logger_SetLogFunction", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern void Logger_SetLogFunction(Ixtarex.Engine.Logger.LogFunction logFunction);
		#endregion
		#region Fields

		[Ixtarex.Templates.TemplateIgnore(true)]		// Logger* this-- Pointer to native data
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
				Logger_Destruct(self);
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
		~Logger()
		{
			System.Console.WriteLine("WARNING: Object of type Logger was not disposed");
		}

		#endregion

		#region Static functions
		public static void SetLogFunction(Ixtarex.Engine.Logger.LogFunction logFunction)
		{
			// Only the delegate is passed; the caller must keep a reference to it for as long as
			// native code may call it, since the function pointer made from it does not keep the
			// delegate from being collected.
			Logger_SetLogFunction(logFunction);
		}

		#endregion
		private bool autoDestroy = true;
		// Enums
		public enum LogLevel : int
		{
			/// <summary>
			/// Distinct from the Ixtarex.Logs LogLevel used by DeviceLogger and SyslogLogger, which
			/// also has Trace.
			/// </summary>
			Fatal = 0,
			Error = 1,
			Warning = 2,
			Info = 3,
			Debug = 4,
		}
	}
}
