using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Base of the plug-ins that take the iOS app delegate's events (the Firebase plug-ins and the game's
	/// social plug-in); each event does nothing unless a plug-in overrides it.
	/// </summary>
	public abstract class iOSPlugin
	{
		public virtual void DidFinishLaunchingWithOptions(IntPtr application, IntPtr launchOptions) { }

		public virtual void ContinueUserActivity(IntPtr application, IntPtr userActivity, IntPtr restorationHandler) { }

		public virtual void DidRegisterForRemoteNotificationsWithDeviceToken(IntPtr application, IntPtr deviceToken) { }

		public virtual void ApplicationDidBecomeActive(IntPtr application) { }

		public virtual void OpenURL(IntPtr application, string url, string sourceApplication, IntPtr annotation) { }

		public virtual void Log(string format, IntPtr valist) { }
	}
}
