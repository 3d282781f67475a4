using System;
using System.Runtime.InteropServices;

using MonoTouch;

namespace Ixtarex.Engine
{
#if UNITY_IPHONE
using System.Runtime.InteropServices.ComTypes;
#endif
    public class iOSPluginHandler : IDisposable, INativeReference
    {
        // These Delegate SHOULD NOT be converted into System actions, because we
        //  need to use MonoPInvokeCallback attribute to specify the callconv
        public delegate void OnDidFinishLaunchingWithOptions(IntPtr application, IntPtr launchOptions);
        public delegate void OnContinueUserActivity(IntPtr application, IntPtr userActivity, IntPtr restorationHandler);
        public delegate void OnDidRegisterForRemoteNotificationsWithDeviceToken(IntPtr application, IntPtr deviceToken);
        public delegate void OnDidReceiveRemoteNotification(IntPtr application, IntPtr userInfo, IntPtr completionHandler);
        public delegate void OnApplicationDidBecomeActive(IntPtr application);
        public delegate void OnOpenURL(IntPtr application, string url, string sourceApplication, IntPtr annotation);
        public delegate void OnLog (string format,IntPtr valist);

        // Destructor
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void iOSPluginHandler_Destruct(IntPtr self);
     
        // Constructor
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr iOSPluginHandler_Construct(OnDidFinishLaunchingWithOptions didFinishLaunchingWithOptionsCallback, OnContinueUserActivity continueUserActivityCallback, OnDidRegisterForRemoteNotificationsWithDeviceToken didRegisterForRemoteNotificationsWithDeviceTokenCallback, OnDidReceiveRemoteNotification didReceiveRemoteNotificationCallback, OnApplicationDidBecomeActive applicationDidBecomeActiveCallback, OnOpenURL openURLCallback, OnLog logCallback);
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr iOSPluginHandler_GetAppDelegate(IntPtr self);

        [Ixtarex.Templates.TemplateIgnore(true)]
        IntPtr INativeReference.Self { get {
            if (self == IntPtr.Zero)
                throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
            return self;
        } }
        protected event System.Action Disposing;
        protected IntPtr self;
        bool autoDestroy = true;

        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy) GC.SuppressFinalize(this);
        }

        void CloseHandle()
        {
            if (self != IntPtr.Zero && autoDestroy)
            {
                iOSPluginHandler_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        bool disposed;

        void IDisposable.Dispose()
        {
            Dispose2(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            (this as IDisposable).Dispose();
        }

        [Ixtarex.Templates.TemplateIgnore(true)]
        protected virtual void Dispose2(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (Disposing != null)
                        Disposing();
                }

                CloseHandle();
                disposed = true;
            }
        }

        ~iOSPluginHandler()
        {
            Console.WriteLine("WARNING: Object of type iOSPluginHandler was not disposed");
        }

        [Ixtarex.Templates.TemplateIgnore(true)]
        protected virtual void ConstructNative(OnDidFinishLaunchingWithOptions didFinishLaunchingWithOptionsCallback, OnContinueUserActivity continueUserActivityCallback, OnDidRegisterForRemoteNotificationsWithDeviceToken didRegisterForRemoteNotificationsWithDeviceTokenCallback, OnDidReceiveRemoteNotification didReceiveRemoteNotificationCallback, OnApplicationDidBecomeActive applicationDidBecomeActiveCallback, OnOpenURL openURLCallback, OnLog logCallback)
        {
            InitSelf(iOSPluginHandler_Construct(didFinishLaunchingWithOptionsCallback, continueUserActivityCallback, didRegisterForRemoteNotificationsWithDeviceTokenCallback, didReceiveRemoteNotificationCallback, applicationDidBecomeActiveCallback, openURLCallback, logCallback));
        }

        public IntPtr GetAppDelegate( )
        {
            return iOSPluginHandler_GetAppDelegate ((this as INativeReference).Self);
        }
    }
}
