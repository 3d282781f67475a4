/*
 * A lazily created singleton that overrides the iOS application callbacks of iOSPlugin. Each
 * override forwards its arguments unchanged to the matching static method of
 * CrashlyticsiOSPluginNative. Native handles stay as IntPtr, and strings are marshaled only at
 * that next layer.
 */
using Ixtarex.Engine;
using System;

namespace Ixtarex.Firebase.Crashlytics
{
	public class CrashlyticsiOSPlugin : iOSPlugin
	{
		/// <summary>
		/// Lazy&lt;T&gt; in its default mode builds the instance once, even when the first reads
		/// happen concurrently.
		/// </summary>
		private static readonly Lazy<CrashlyticsiOSPlugin> instance = new Lazy<CrashlyticsiOSPlugin>(() => new CrashlyticsiOSPlugin());
		public static CrashlyticsiOSPlugin Instance { get { return instance.Value; }}
		
		/// <summary>
		/// Private, so the only instance is the one Lazy creates.
		/// </summary>
		private CrashlyticsiOSPlugin()
		{
		}
	
		public override void DidFinishLaunchingWithOptions(IntPtr application, IntPtr launchOptions)
		{
			CrashlyticsiOSPluginNative.didFinishLaunchingWithOptions(application, launchOptions);
		}

		public override 	void ContinueUserActivity(IntPtr application, IntPtr userActivity, IntPtr restorationHandler)
		{
			CrashlyticsiOSPluginNative.continueUserActivity(application, userActivity, restorationHandler);
		}
		
		public override 	void DidRegisterForRemoteNotificationsWithDeviceToken(IntPtr application, IntPtr deviceToken)
		{
			CrashlyticsiOSPluginNative.didRegisterForRemoteNotificationsWithDeviceToken(application, deviceToken);
		}
		
		public override 	void ApplicationDidBecomeActive(IntPtr application)
		{
			CrashlyticsiOSPluginNative.applicationDidBecomeActive(application);
		}
		
		public override 	void OpenURL(IntPtr application, string url, string sourceApplication, IntPtr annotation)
		{
			CrashlyticsiOSPluginNative.openURL(application, url, sourceApplication, annotation);
		}
		
		/// <summary>
		/// valist is an opaque native argument-list pointer that is passed through as is.
		/// </summary>
		public override 	void Log(string format, IntPtr valist)
		{
			CrashlyticsiOSPluginNative.log(format, valist);
		}
	}
}
