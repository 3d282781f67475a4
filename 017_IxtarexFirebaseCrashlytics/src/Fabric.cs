/*
 * Presents a process-wide managed singleton over the native instance returned by
 * Fabric_GetInstancePtr. It logs level start and end and custom events, each with an optional JSON
 * attribute string. The constructor wraps that pointer without taking ownership and registers a
 * static callback. When native code invokes that callback, OnFabricInitialized_Native raises
 * OnInitialized on the singleton. Each logging method reads the handle through Self, converts its
 * strings with a UTF-8 marshaler, calls the matching native entry and then releases the marshaler
 * buffers.
 */
using Ixtarex.Engine;
using System;

using System.Runtime.InteropServices;
using MonoTouch;

namespace Ixtarex.Firebase.Crashlytics {
public class Fabric : IDisposable, INativeReference {
    [Templates.TemplateIgnore(true)]
    private IntPtr self;

    [DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
    private static extern void Fabric_Destruct(IntPtr self);
    [DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr Fabric_GetInstancePtr();
    [DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
    private static extern void Fabric_LogLevelStart(IntPtr self, System.String key);
    [DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
    private static extern void Fabric_LogLevelStart0(IntPtr self, System.String key, System.String jsonCustomAttributes);
    [DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
    private static extern void Fabric_LogLevelEnd(IntPtr self, System.String key, System.Single score, [MarshalAs(UnmanagedType.U1)] System.Boolean success);
    [DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
    private static extern void Fabric_LogLevelEnd0(IntPtr self, System.String key, System.Single score, [MarshalAs(UnmanagedType.U1)] System.Boolean success, System.String jsonCustomAttributes);
    [DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
    private static extern void Fabric_LogCustomEvent(IntPtr self, System.String key);
    [DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
    private static extern void Fabric_LogCustomEvent0(IntPtr self, System.String key, System.String jsonCustomAttributes);
    [DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
    private static extern void Fabric_SetFabricInitializedCallback(IntPtr self, FabricInitializedFunc callback);
    [DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern System.Boolean Fabric_GetIsInitialized(IntPtr self);
    /// <summary>
    /// Created on the first read of Instance and never reset by this code.
    /// </summary>
    private static Fabric _Instance = null;
    /// <summary>Fabric singleton.</summary>
    public static Fabric Instance { get {
      if (_Instance == null) {
        _Instance = new Fabric();
      }
      return _Instance;
    } }
    public delegate void FabricInitializedFunc();
    public delegate void OnInitializedDelegate();
    /// <summary>
    /// Kept in a static field so the delegate stays reachable while native code holds its function
    /// pointer. A collected delegate would leave native code calling into freed memory.
    /// </summary>
    private static FabricInitializedFunc FabricInitializedManagedFunc = new FabricInitializedFunc(OnFabricInitialized_Native);

    private Fabric()
    {
      // Passing false makes the wrapper non-owning: Dispose never destructs the native instance or
      // clears self, and finalization is suppressed. If InstancePtr is zero, Self throws
      // ObjectDisposedException on every later call, including the callback registration on the
      // next line.
      InitSelf(InstancePtr, false);
      SetFabricInitializedCallback(FabricInitializedManagedFunc); 
    }
  /// <summary>
  /// The attribute and static signature let the ahead-of-time runtime emit a native entry point for
  /// this method. It reaches the singleton through Instance and does nothing when no handler is
  /// subscribed.
  /// </summary>
  [MonoPInvokeCallback(typeof(FabricInitializedFunc))]
  protected static void OnFabricInitialized_Native() { 
    if (Instance.OnInitialized != null)
    {
      Instance.OnInitialized();
    }
  }
    /// <summary>
    /// Subscribe on Fabric.Instance. Handlers run each time the native side invokes the registered
    /// callback.
    /// </summary>
    public event OnInitializedDelegate OnInitialized;
  [Templates.TemplateIgnore(true)]
  IntPtr INativeReference.Self
  {
    get
    {
      // A zero handle, such as a zero InstancePtr at construction, surfaces here as
      // ObjectDisposedException.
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
  protected void InitSelf(IntPtr _self, bool autoDestroy = true) {
    self = _self;
    this.autoDestroy = autoDestroy;

    if (!autoDestroy) {
      GC.SuppressFinalize(this);
    }
  }

  private bool autoDestroy = true;

  private void CloseHandle() {
    // The singleton is constructed non-owning, so this condition is false for it and the native
    // instance is left alone.
    if (self != IntPtr.Zero && autoDestroy) {
      Fabric_Destruct(self); self = IntPtr.Zero; } }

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
    // Repeated disposal is a no-op.
    if (disposed) return;
    if (disposing) {
      var dispEvent = Disposing;
      if (dispEvent != null)
        dispEvent(); }
    CloseHandle();

    disposed = true;
  }

  ~Fabric()
  {
    // Never printed for the singleton, because its constructor suppresses finalization.
    Console.WriteLine("WARNING: Object of type Fabric was not disposed");
  }

  public void LogLevelStart( 
    System.String key
  ) { 
    // Read first, so a zero handle throws before any marshaler buffer is allocated.
    IntPtr __this = ((INativeReference)this).Self;
    var __keyMarshaler = UTF8StringMarshaler.GetInstance("empty");
    IntPtr _key = __keyMarshaler.MarshalManagedToNative(key);
    // If the marshaler returns a buffer, key is replaced by its contents read with
    // PtrToStringAnsi; otherwise the original key is passed.
    key = _key == IntPtr.Zero ? key : Marshal.PtrToStringAnsi(_key);

    Fabric_LogLevelStart( 
      __this, 
      key
    );
    __keyMarshaler.CleanUpNativeData(_key);
  }

  public void LogLevelStart( 
    System.String key, 
    System.String jsonCustomAttributes
  ) { 
    IntPtr __this = ((INativeReference)this).Self;
    var __keyMarshaler = UTF8StringMarshaler.GetInstance("empty");
    IntPtr _key = __keyMarshaler.MarshalManagedToNative(key);
    key = _key == IntPtr.Zero ? key : Marshal.PtrToStringAnsi(_key);

    var __jsonCustomAttributesMarshaler = UTF8StringMarshaler.GetInstance("empty");
    IntPtr _jsonCustomAttributes = __jsonCustomAttributesMarshaler.MarshalManagedToNative(jsonCustomAttributes);
    jsonCustomAttributes = _jsonCustomAttributes == IntPtr.Zero ? jsonCustomAttributes : Marshal.PtrToStringAnsi(_jsonCustomAttributes);

    // The overloads that take jsonCustomAttributes call the native entries suffixed 0; the others
    // call the unsuffixed entries.
    Fabric_LogLevelStart0( 
      __this, 
      key, 
      jsonCustomAttributes
    );
    __keyMarshaler.CleanUpNativeData(_key);
__jsonCustomAttributesMarshaler.CleanUpNativeData(_jsonCustomAttributes);
  }

  public void LogLevelEnd( 
    System.String key, 
    Single score, 
    [MarshalAs(UnmanagedType.U1)] Boolean success
  ) { 
    IntPtr __this = ((INativeReference)this).Self;
    var __keyMarshaler = UTF8StringMarshaler.GetInstance("empty");
    IntPtr _key = __keyMarshaler.MarshalManagedToNative(key);
    key = _key == IntPtr.Zero ? key : Marshal.PtrToStringAnsi(_key);

    // score goes as a 32-bit float and success as a single byte, matching the U1 marshaling
    // declared on the extern.
    Fabric_LogLevelEnd( 
      __this, 
      key, 
      score, 
      success
    );
    // Released only after the native call returns.
    __keyMarshaler.CleanUpNativeData(_key);
  }

  public void LogLevelEnd( 
    System.String key, 
    Single score, 
    [MarshalAs(UnmanagedType.U1)] Boolean success, 
    System.String jsonCustomAttributes
  ) { 
    IntPtr __this = ((INativeReference)this).Self;
    var __keyMarshaler = UTF8StringMarshaler.GetInstance("empty");
    IntPtr _key = __keyMarshaler.MarshalManagedToNative(key);
    key = _key == IntPtr.Zero ? key : Marshal.PtrToStringAnsi(_key);

    var __jsonCustomAttributesMarshaler = UTF8StringMarshaler.GetInstance("empty");
    IntPtr _jsonCustomAttributes = __jsonCustomAttributesMarshaler.MarshalManagedToNative(jsonCustomAttributes);
    jsonCustomAttributes = _jsonCustomAttributes == IntPtr.Zero ? jsonCustomAttributes : Marshal.PtrToStringAnsi(_jsonCustomAttributes);

    Fabric_LogLevelEnd0( 
      __this, 
      key, 
      score, 
      success, 
      jsonCustomAttributes
    );
    __keyMarshaler.CleanUpNativeData(_key);
__jsonCustomAttributesMarshaler.CleanUpNativeData(_jsonCustomAttributes);
  }

  public void LogCustomEvent( 
    System.String key
  ) { 
    IntPtr __this = ((INativeReference)this).Self;
    var __keyMarshaler = UTF8StringMarshaler.GetInstance("empty");
    IntPtr _key = __keyMarshaler.MarshalManagedToNative(key);
    key = _key == IntPtr.Zero ? key : Marshal.PtrToStringAnsi(_key);

    Fabric_LogCustomEvent( 
      __this, 
      key
    );
    __keyMarshaler.CleanUpNativeData(_key);
  }

  public void LogCustomEvent( 
    System.String key, 
    System.String jsonCustomAttributes
  ) { 
    IntPtr __this = ((INativeReference)this).Self;
    var __keyMarshaler = UTF8StringMarshaler.GetInstance("empty");
    IntPtr _key = __keyMarshaler.MarshalManagedToNative(key);
    key = _key == IntPtr.Zero ? key : Marshal.PtrToStringAnsi(_key);

    var __jsonCustomAttributesMarshaler = UTF8StringMarshaler.GetInstance("empty");
    IntPtr _jsonCustomAttributes = __jsonCustomAttributesMarshaler.MarshalManagedToNative(jsonCustomAttributes);
    jsonCustomAttributes = _jsonCustomAttributes == IntPtr.Zero ? jsonCustomAttributes : Marshal.PtrToStringAnsi(_jsonCustomAttributes);

    Fabric_LogCustomEvent0( 
      __this, 
      key, 
      jsonCustomAttributes
    );
    __keyMarshaler.CleanUpNativeData(_key);
__jsonCustomAttributesMarshaler.CleanUpNativeData(_jsonCustomAttributes);
  }

  /// <summary>
  /// Registers a native callback on the wrapped instance. The caller must keep the delegate
  /// reachable, as the constructor does with its static field.
  /// </summary>
  public void SetFabricInitializedCallback( 
    FabricInitializedFunc callback
  ) { 
    Fabric_SetFabricInitializedCallback( 
      ((INativeReference)this).Self, 
      callback
    );
  }

  /// <summary> Fabric instance.</summary>
  public static IntPtr InstancePtr {
    // Queried from native on every read rather than cached.
    get { return Fabric_GetInstancePtr(); }
  }
  /// <summary> IsInitialized.</summary>
  public bool IsInitialized {
    // Throws ObjectDisposedException when the wrapped handle is zero.
    get { return Fabric_GetIsInitialized(((INativeReference)this).Self); }
  }
}
} // namespace Ixtarex.Firebase.Crashlytics
