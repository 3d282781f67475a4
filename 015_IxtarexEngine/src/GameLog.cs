/*
 * Registers development loggers with Debug.Settings at startup and removes them at shutdown. Both
 * helpers are marked Conditional("ENABLE_LOGGER"), so without that symbol their calls are compiled
 * out and AddLoggers and RemoveLoggers do nothing. The console logger is skipped on iOS, tvOS and
 * Nx, and the device logger is skipped on Android.
 */
using System.Diagnostics;
using Debug = Ixtarex.Log;

namespace Ixtarex.Engine
{
	static class GameLog
	{
		private static Logs.ConsoleLogger consoleLogger;
		private static DeviceLogger deviceLogger;
		private static SyslogLogger syslogLogger;
		private static EngineElkLogger elkLogger;

		public static void AddLoggers()
		{
			AddDevelopmentLoggers();
		}

		public static void RemoveLoggers()
		{
			RemoveDevelopmentLoggers();
		}

		// Console is disabled on iOS/tvOS because resolving the symbolink names takes a lot of time
		// and BugSplat has a limitation and only accepts log files < 1mb
		[Conditional("ENABLE_LOGGER")]
		private static void AddDevelopmentLoggers()
		{
			if (PlatformInfo.CurrentPlatform != PlatformInfo.PlatformType.iOS && PlatformInfo.CurrentPlatform != PlatformInfo.PlatformType.tvOS && PlatformInfo.CurrentPlatform != PlatformInfo.PlatformType.Nx)
			{
				consoleLogger = new Logs.ConsoleLogger();
				Debug.Settings.AddLogger(consoleLogger);
			}
			if (PlatformInfo.CurrentPlatform != PlatformInfo.PlatformType.Android)
			{
				deviceLogger = new DeviceLogger();
				Debug.Settings.AddLogger(deviceLogger);
			}
			// The ELK logger is added on every platform; it receives the syslogLogger field, and
			// its Syslog call does nothing while that is null.
			elkLogger = new EngineElkLogger(syslogLogger);
			Debug.Settings.AddLogger(elkLogger);
		}

		[Conditional("ENABLE_LOGGER")]
		private static void RemoveDevelopmentLoggers()
		{
			Debug.Settings.RemoveLogger(consoleLogger);
			Debug.Settings.RemoveLogger(deviceLogger);
			if (syslogLogger != null)
			{
				Debug.Settings.RemoveLogger(syslogLogger);
			}
			if (elkLogger != null)
			{
				Debug.Settings.RemoveLogger(elkLogger);
			}
		}
	}
}
