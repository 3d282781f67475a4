/*
 * Defines a lazily created singleton that overrides the engine's iOSPlugin callbacks and forwards
 * each one, with its arguments unchanged, to the matching AppiOSPluginNative function.
 */
using System;


using Ixtarex.Engine;


namespace Ixtarex.Firebase.App
{
    public class AppiOSPlugin : iOSPlugin
    {
        private AppiOSPlugin() {}

        public static AppiOSPlugin Instance => instance.Value;

        /// <summary>
        /// FirebaseAppManager.Init runs before the native launch handler, so the default
        /// FirebaseApp exists by the time that handler runs.
        /// </summary>
        public override void DidFinishLaunchingWithOptions(IntPtr application, IntPtr launchOptions) { 
            FirebaseAppManager.Instance.Init();
            AppiOSPluginNative.didFinishLaunchingWithOptions(application, launchOptions); 
        }

        public override void ContinueUserActivity(IntPtr application, IntPtr userActivity, IntPtr restorationHandler) { AppiOSPluginNative.continueUserActivity(application, userActivity, restorationHandler); }

        public override void DidRegisterForRemoteNotificationsWithDeviceToken(IntPtr application, IntPtr deviceToken) { AppiOSPluginNative.didRegisterForRemoteNotificationsWithDeviceToken(application, deviceToken); }

        public override void ApplicationDidBecomeActive(IntPtr application) { AppiOSPluginNative.applicationDidBecomeActive(application); }

        public override void OpenURL(IntPtr application, String url, String sourceApplication, IntPtr annotation) { AppiOSPluginNative.openURL(application, url, sourceApplication, annotation); }

        public override void Log(string format, IntPtr valist) { AppiOSPluginNative.log(format, valist); }

        /// <summary>
        /// Lazy builds the single instance on its first read of Instance, because the constructor
        /// is private.
        /// </summary>
        private static readonly Lazy<AppiOSPlugin> instance = new Lazy<AppiOSPlugin>(() => new AppiOSPlugin());
    }
}
