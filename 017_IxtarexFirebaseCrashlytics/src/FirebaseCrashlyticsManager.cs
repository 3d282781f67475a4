/*
 * A lazily created singleton that wires Crashlytics into the engine. Its constructor adds a
 * CrashlyticsLogger to the log settings and subscribes to unhandled exceptions in the current
 * AppDomain. Init starts Crashlytics. On Android, an unhandled managed exception makes it provoke
 * a native crash once Crashlytics reports it is ready.
 */
using Ixtarex.Engine;
using System;

using Ixtarex.Logs;

namespace Ixtarex.Firebase.Crashlytics
{
	public class FirebaseCrashlyticsManager : IDisposable
	{
		private static readonly Lazy<FirebaseCrashlyticsManager> instance = new Lazy<FirebaseCrashlyticsManager>(() => new FirebaseCrashlyticsManager());
		public static FirebaseCrashlyticsManager Instance { get { return instance.Value; }}
		private CrashlyticsLogger logger = new CrashlyticsLogger();
		
		private bool disposed = false;
		private FirebaseCrashlyticsManager()
		{
			Log.Settings.AddLogger(logger);
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(Crashlytics_UnhandledException);
		}
		public void Init()
		{
			Crashlytics.Instance.Start();
		}
		
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// The finalizer calls this with false, and that path skips removing the logger.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if(disposed)
				return;
			
			if(disposing)
			{
				Log.Settings.RemoveLogger(logger);
			}
			
			disposed = true;
		}
		
		~FirebaseCrashlyticsManager()
		{
			Dispose(false);
		}
		
		/// <summary>
		/// Called when application destroy.
		/// </summary>
		public void OnDestroy()
		{
			Log.Settings.RemoveLogger(logger);
		}
		
		/// <summary>
		/// Unhandled Exceptions Reporting.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		public void Crashlytics_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{				
			// On other platforms, and on Android before Crashlytics is ready, the handler returns
			// without doing anything.
			if(PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android)
			{					
				if(!Crashlytics.Instance.IsReady)
					return;
					
				Crashlytics.Instance.VoluntarilyProvokeAFatalNativeCrashFromUnhandled();
			}
		}
	}
}
