/*
 * Routes iOS application lifecycle events into native dynamic-links code. DynamicLinksiOSPlugin is
 * a lazily created singleton whose overrides of the iOSPlugin hooks each pass their arguments
 * unchanged to a static method of DynamicLinksiOSPluginNative, which in turn calls the matching
 * exported C function. The native class also carries the handle-ownership and disposal scaffolding
 * used by the other wrappers here. The static forwarders never touch that handle, so no instance
 * is needed to forward an event.
 */
using Ixtarex.Engine;
using System.Runtime.InteropServices;
using System;

namespace Ixtarex.Firebase.DynamicLinks {
  public class DynamicLinksiOSPlugin : iOSPlugin {
    /// <summary>
    /// Created on first read by the Lazy below; the Lazy's default mode is thread-safe, so
    /// concurrent first reads still get a single instance.
    /// </summary>
    public static DynamicLinksiOSPlugin Instance {
      get {
        return instance.Value;
      }
    }

    private static readonly Lazy<DynamicLinksiOSPlugin> instance = new Lazy<DynamicLinksiOSPlugin>(() => new DynamicLinksiOSPlugin());

    /// <summary>
    /// Private so the only instance is the one reached through Instance.
    /// </summary>
    private DynamicLinksiOSPlugin() {
    }

    /// <summary>
    /// The pointers are passed through as opaque native references; nothing here reads or owns
    /// them.
    /// </summary>
    public override void DidFinishLaunchingWithOptions(System.IntPtr application, System.IntPtr launchOptions) {
      DynamicLinksiOSPluginNative.didFinishLaunchingWithOptions(application, launchOptions);
    }

    public override void ContinueUserActivity(System.IntPtr application, System.IntPtr userActivity, System.IntPtr restorationHandler) {
      DynamicLinksiOSPluginNative.continueUserActivity(application, userActivity, restorationHandler);
    }

    public override void DidRegisterForRemoteNotificationsWithDeviceToken(System.IntPtr application, System.IntPtr deviceToken) {
      DynamicLinksiOSPluginNative.didRegisterForRemoteNotificationsWithDeviceToken(application, deviceToken);
    }

    public override void ApplicationDidBecomeActive(System.IntPtr application) {
      DynamicLinksiOSPluginNative.applicationDidBecomeActive(application);
    }

    /// <summary>
    /// The strings reach native code as UTF-8 through the custom marshaler declared on the matching
    /// DllImport.
    /// </summary>
    public override void OpenURL(System.IntPtr application, string url, string sourceApplication, System.IntPtr annotation) {
      DynamicLinksiOSPluginNative.openURL(application, url, sourceApplication, annotation);
    }

    public override void Log(string format, System.IntPtr valist) {
      DynamicLinksiOSPluginNative.log(format, valist);
    }






  }

  public class DynamicLinksiOSPluginNative : System.IDisposable, INativeReference {
    /// <summary>
    /// Native object pointer; zero means not yet set or already released, and Self throws in that
    /// state.
    /// </summary>
    [Ixtarex.Templates.TemplateIgnoreAttribute(true)]
    private IntPtr self;
    /// <summary>
    /// Set once by Dispose2 so any later Dispose call does nothing.
    /// </summary>
    private bool disposed;

    [DllImport(NativeFirebaseDynamicLinks.DllName, CallingConvention = CallingConvention.Cdecl)]
    private static extern void DynamicLinksiOSPluginNative_Destruct(IntPtr self);
    [DllImport(NativeFirebaseDynamicLinks.DllName, CallingConvention = CallingConvention.Cdecl)] private static extern void DynamicLinksiOSPluginNative_didFinishLaunchingWithOptions(IntPtr application, IntPtr launchOptions);
    [DllImport(NativeFirebaseDynamicLinks.DllName, CallingConvention = CallingConvention.Cdecl)] private static extern void DynamicLinksiOSPluginNative_continueUserActivity(IntPtr application, IntPtr userActivity, IntPtr restorationHandler);
    [DllImport(NativeFirebaseDynamicLinks.DllName, CallingConvention = CallingConvention.Cdecl)] private static extern void DynamicLinksiOSPluginNative_didRegisterForRemoteNotificationsWithDeviceToken(IntPtr application, IntPtr deviceToken);
    [DllImport(NativeFirebaseDynamicLinks.DllName, CallingConvention = CallingConvention.Cdecl)] private static extern void DynamicLinksiOSPluginNative_applicationDidBecomeActive(IntPtr application);
    /// <summary>
    /// Both strings are converted by Ixtarex.Engine.UTF8StringMarshaler, which receives the cookie
    /// exactly as written.
    /// </summary>
    [DllImport(NativeFirebaseDynamicLinks.DllName, CallingConvention = CallingConvention.Cdecl)] private static extern void DynamicLinksiOSPluginNative_openURL(IntPtr application, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Ixtarex.Engine.UTF8StringMarshaler", MarshalCookie = "empty")] string url, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Ixtarex.Engine.UTF8StringMarshaler", MarshalCookie = "empty")] string sourceApplication, IntPtr annotation);
    [DllImport(NativeFirebaseDynamicLinks.DllName, CallingConvention = CallingConvention.Cdecl)] private static extern void DynamicLinksiOSPluginNative_log([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Ixtarex.Engine.UTF8StringMarshaler", MarshalCookie = "empty")] string format, IntPtr valist);

    /// <summary>
    /// Every caller that needs the native pointer goes through here and gets
    /// ObjectDisposedException once CloseHandle has zeroed it.
    /// </summary>
    [Ixtarex.Templates.TemplateIgnoreAttribute(true)]
    IntPtr INativeReference.Self {get {
      if (self == System.IntPtr.Zero) {
        throw new System.ObjectDisposedException("Object " + GetType().Name + " is disposed.");
      }
      return self;
    }}



    protected event System.Action Disposing;

    private bool autoDestroy = true;
    /// <summary>
    /// With autoDestroy false the object does not own the pointer, so CloseHandle leaves the native
    /// object alive and the finalizer is suppressed.
    /// </summary>
    protected void InitSelf(IntPtr _self, bool autoDestroy = true) {
      self = _self;
      this.autoDestroy = autoDestroy;
      if (!autoDestroy) {
        System.GC.SuppressFinalize(this);
      }
    }

    private void CloseHandle() {
      // Zeroing after Destruct makes a second call a no-op and makes Self throw instead of handing
      // out a freed pointer.
      if (self != System.IntPtr.Zero && autoDestroy) {
        DynamicLinksiOSPluginNative_Destruct(self);
        self = System.IntPtr.Zero;
      }
    }

    /// <summary>
    /// After Dispose2(true), finalization is suppressed, so the finalizer's warning only appears
    /// for objects that were never disposed.
    /// </summary>
    void System.IDisposable.Dispose() {
      Dispose2(true);
      System.GC.SuppressFinalize(this);
    }
    public void Dispose() {
      ((System.IDisposable)this).Dispose();
    }
    /// <summary>
    /// Disposing handlers run only on an explicit dispose (disposing true); the native handle is
    /// released either way, and the disposed flag limits all of it to one run.
    /// </summary>
    protected virtual void Dispose2(bool disposing) {
      if (!this.disposed) {
        if (disposing) {
          var handler = Disposing;
          if (handler != null) {
            handler();
          }
        }
        // Release unmanaged resources.
        CloseHandle();
        disposed = true;
      }
    }

    /// <summary>
    /// Only writes a warning; releasing the native handle is left to Dispose.
    /// </summary>
    ~DynamicLinksiOSPluginNative() {
      System.Console.WriteLine("WARNING: Object of type DynamicLinksiOSPluginNative was not disposed");
    }

    public DynamicLinksiOSPluginNative(
    ) {
    }
    /// <summary>
    /// These static forwarders need no instance and never use self.
    /// </summary>
    public static void didFinishLaunchingWithOptions(System.IntPtr application, System.IntPtr launchOptions) {
      DynamicLinksiOSPluginNative_didFinishLaunchingWithOptions(application, launchOptions);
    }
    public static void continueUserActivity(System.IntPtr application, System.IntPtr userActivity, System.IntPtr restorationHandler) {
      DynamicLinksiOSPluginNative_continueUserActivity(application, userActivity, restorationHandler);
    }
    public static void didRegisterForRemoteNotificationsWithDeviceToken(System.IntPtr application, System.IntPtr deviceToken) {
      DynamicLinksiOSPluginNative_didRegisterForRemoteNotificationsWithDeviceToken(application, deviceToken);
    }
    public static void applicationDidBecomeActive(System.IntPtr application) {
      DynamicLinksiOSPluginNative_applicationDidBecomeActive(application);
    }
    public static void openURL(System.IntPtr application, string url, string sourceApplication, System.IntPtr annotation) {
      DynamicLinksiOSPluginNative_openURL(application, url, sourceApplication, annotation);
    }
    public static void log(string format, System.IntPtr valist) {
      DynamicLinksiOSPluginNative_log(format, valist);
    }
  }
}
