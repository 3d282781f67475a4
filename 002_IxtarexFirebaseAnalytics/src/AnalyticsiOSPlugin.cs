/*
 * Forwards iOS application lifecycle callbacks and log calls to the native Firebase Analytics
 * library. Each override passes its raw native pointers unchanged to the matching static wrapper
 * on AnalyticsiOSPluginNative. One lazily created instance is shared through Instance, and the
 * private constructor keeps callers from making others.
 */
using System;

using Ixtarex.Engine;

namespace Ixtarex.Firebase.Analytics
{
    class AnalyticsiOSPlugin : iOSPlugin
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode runs the factory once, even when several threads first
        /// read Instance together.
        /// </summary>
        private static readonly Lazy<AnalyticsiOSPlugin> instance = 
            new Lazy<AnalyticsiOSPlugin>(() => new AnalyticsiOSPlugin());

        public static AnalyticsiOSPlugin Instance { get { return instance.Value; } }

        private AnalyticsiOSPlugin() { }

        public override void DidFinishLaunchingWithOptions(
            IntPtr application, 
            IntPtr launchOptions)
        {
            AnalyticsiOSPluginNative.didFinishLaunchingWithOptions(application, launchOptions);
        }
        
        public override void ContinueUserActivity(
            IntPtr application, 
            IntPtr userActivity, 
            IntPtr restorationHandler)
        {
            AnalyticsiOSPluginNative.continueUserActivity(application, userActivity, restorationHandler);
        }
        
        public override void ApplicationDidBecomeActive(IntPtr application)
        {
            AnalyticsiOSPluginNative.applicationDidBecomeActive(application);
        }

        public override void Log(string format, IntPtr valist)
        {
             AnalyticsiOSPluginNative.log(format, valist);
        }
    }
}
