/*
 * Binds static managed entry points to native iOS application callbacks in
 * NativeFirebaseCrashlytics. Handle arguments pass through unchanged. Each string argument goes
 * through a UTF-8 marshaler and is read back with PtrToStringAnsi when a buffer is returned. It is
 * then handed to the native call, and the buffer is released afterwards. The instance members
 * follow the same handle pattern as the other wrappers: Self guards a zero handle, InitSelf sets
 * ownership, and disposal destructs an owned handle at most once.
 */
using Ixtarex.Engine;
using Ixtarex.Templates;
using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Firebase.Crashlytics {
public class CrashlyticsiOSPluginNative : IDisposable, INativeReference {
  /// <summary>
  /// Zero until InitSelf stores a handle; none of the static methods read it.
  /// </summary>
  [TemplateIgnore(true)]
  private IntPtr self;

  [DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
  private static extern void CrashlyticsiOSPluginNative_Destruct(IntPtr self);
  [DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
  private static extern void CrashlyticsiOSPluginNative_didFinishLaunchingWithOptions(System.IntPtr application, System.IntPtr launchOptions);
  [DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
  private static extern void CrashlyticsiOSPluginNative_continueUserActivity(System.IntPtr application, System.IntPtr userActivity, System.IntPtr restorationHandler);
  [DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
  private static extern void CrashlyticsiOSPluginNative_didRegisterForRemoteNotificationsWithDeviceToken(System.IntPtr application, System.IntPtr deviceToken);
  [DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
  private static extern void CrashlyticsiOSPluginNative_applicationDidBecomeActive(System.IntPtr application);
  [DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
  private static extern void CrashlyticsiOSPluginNative_openURL(System.IntPtr application, System.String url, System.String sourceApplication, System.IntPtr annotation);
  [DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
  private static extern void CrashlyticsiOSPluginNative_log(System.String format, System.IntPtr valist);

  [TemplateIgnore(true)]
  IntPtr INativeReference.Self
  {
    get
    {
      if (self == IntPtr.Zero)
      {
        throw new ObjectDisposedException(
          "Object " + GetType().Name +
          " is disposed.");
      }
      return self; 
    }
  }

  protected event Action Disposing;
  /// <summary>
  /// With autoDestroy false, CloseHandle skips the destruct call and finalization is suppressed.
  /// </summary>
  protected void InitSelf(IntPtr _self, bool autoDestroy = true) {
    self = _self;
    this.autoDestroy = autoDestroy;

    if (!autoDestroy) {
      GC.SuppressFinalize(this);
    }
  }

  private bool autoDestroy = true;

  private void CloseHandle() {
    // Destructs only an owned, non-zero handle, then zeroes it so later Self reads throw.
    if (self != IntPtr.Zero && autoDestroy) {
      CrashlyticsiOSPluginNative_Destruct(self); self = IntPtr.Zero; } }

  private bool disposed = false;

  void IDisposable.Dispose()
  {
    Dispose2(true);
    GC.SuppressFinalize(this);
  }
  public void Dispose()
  {
    ((IDisposable)this).Dispose();
  }

  protected virtual void Dispose2(bool disposing) {
    // The guard makes repeated disposal a no-op.
    if (disposed) return;
    if (disposing) {
      var dispEvent = Disposing;
      if (dispEvent != null)
        dispEvent(); }
    CloseHandle();

    disposed = true;
  }

  ~CrashlyticsiOSPluginNative()
  {
    // Runs when the object is finalized without disposal, and it only writes this line.
    Console.WriteLine("WARNING: Object of type CrashlyticsiOSPluginNative was not disposed");
  }

  /// <summary>
  /// Forwards the raw launch handles to native with no conversion.
  /// </summary>
  public static void didFinishLaunchingWithOptions( 
    System.IntPtr application, 
    System.IntPtr launchOptions
  ) { 
    CrashlyticsiOSPluginNative_didFinishLaunchingWithOptions( 
      application, 
      launchOptions
    );
  }

  public static void continueUserActivity( 
    System.IntPtr application, 
    System.IntPtr userActivity, 
    System.IntPtr restorationHandler
  ) { 
    CrashlyticsiOSPluginNative_continueUserActivity( 
      application, 
      userActivity, 
      restorationHandler
    );
  }

  public static void didRegisterForRemoteNotificationsWithDeviceToken( 
    System.IntPtr application, 
    System.IntPtr deviceToken
  ) { 
    CrashlyticsiOSPluginNative_didRegisterForRemoteNotificationsWithDeviceToken( 
      application, 
      deviceToken
    );
  }

  public static void applicationDidBecomeActive( 
    System.IntPtr application
  ) { 
    CrashlyticsiOSPluginNative_applicationDidBecomeActive( 
      application
    );
  }

  public static void openURL( 
    System.IntPtr application, 
    System.String url, 
    System.String sourceApplication, 
    System.IntPtr annotation
  ) { 
    // Converts url through the marshaler. When a buffer comes back, url is replaced by that buffer
    // read with PtrToStringAnsi; a zero pointer leaves the original string in place.
    var __urlMarshaler = UTF8StringMarshaler.GetInstance("empty");
    IntPtr _url = __urlMarshaler.MarshalManagedToNative(url);
    url = _url == IntPtr.Zero ? url : Marshal.PtrToStringAnsi(_url);

    var __sourceApplicationMarshaler = UTF8StringMarshaler.GetInstance("empty");
    IntPtr _sourceApplication = __sourceApplicationMarshaler.MarshalManagedToNative(sourceApplication);
    sourceApplication = _sourceApplication == IntPtr.Zero ? sourceApplication : Marshal.PtrToStringAnsi(_sourceApplication);

    // The extern takes System.String, so the runtime applies its own default string marshaling to
    // the values prepared above.
    CrashlyticsiOSPluginNative_openURL( 
      application, 
      url, 
      sourceApplication, 
      annotation
    );
    // Each buffer is released by the marshaler that created it, after the native call has
    // returned.
    __urlMarshaler.CleanUpNativeData(_url);
__sourceApplicationMarshaler.CleanUpNativeData(_sourceApplication);
  }

  /// <summary>
  /// format is prepared like openURL's strings; valist is an opaque native argument-list pointer
  /// passed through unchanged.
  /// </summary>
  public static void log( 
    System.String format, 
    System.IntPtr valist
  ) { 
    var __formatMarshaler = UTF8StringMarshaler.GetInstance("empty");
    IntPtr _format = __formatMarshaler.MarshalManagedToNative(format);
    format = _format == IntPtr.Zero ? format : Marshal.PtrToStringAnsi(_format);

    CrashlyticsiOSPluginNative_log( 
      format, 
      valist
    );
    __formatMarshaler.CleanUpNativeData(_format);
  }
}
}
