/*
 * Gives native code three managed callbacks for Java interop: attaching an environment pointer,
 * detaching it, and looking up a class by name, all delegated to Ixtarex.Engine.JNIUtils. The
 * lazily created singleton passes static delegates for these to the native constructor. The
 * resulting handle follows the same ownership and disposal rules as the other native wrappers.
 */
using Ixtarex.Engine;
using MonoTouch;
using System.Runtime.InteropServices;
using System;

namespace Ixtarex.Firebase.DynamicLinks {
  public class JNIWrapper : System.IDisposable, INativeReference {
    /// <summary>
    /// The bool result crosses back to native code as a single byte.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool OnAttachEnv(IntPtr env);
    public delegate void OnDetachEnv();
    public delegate IntPtr OnGetClass(string className);

    [DllImport(NativeFirebaseDynamicLinks.DllName, CallingConvention = CallingConvention.Cdecl)]
    private static extern void JNIWrapper_Destruct(IntPtr self);

    [DllImport(NativeFirebaseDynamicLinks.DllName, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr JNIWrapper_Construct(
      OnAttachEnv onAttachEnvCallback, 
      OnDetachEnv onDetachEnvCallback, 
      OnGetClass onGetClassCallback
    );

    [Ixtarex.Templates.TemplateIgnoreAttribute(true)]
    IntPtr INativeReference.Self {get {
      if (self == System.IntPtr.Zero) {
        throw new System.ObjectDisposedException("Object " + GetType().Name + " is disposed.");
      }
      return self;
    }}


    protected event System.Action Disposing;

    private bool autoDestroy = true;
    protected void InitSelf(IntPtr _self, bool autoDestroy = true) {
      self = _self;
      this.autoDestroy = autoDestroy;
      if (!autoDestroy) {
        System.GC.SuppressFinalize(this);
      }
    }

    private void CloseHandle() {
      if (self != System.IntPtr.Zero && autoDestroy) {
        JNIWrapper_Destruct(self);
        self = System.IntPtr.Zero;
      }
    }

    void System.IDisposable.Dispose() {
      Dispose2(true);
      System.GC.SuppressFinalize(this);
    }
    public void Dispose() {
      ((System.IDisposable)this).Dispose();
    }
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

    ~JNIWrapper() {
      System.Console.WriteLine("WARNING: Object of type JNIWrapper was not disposed");
    }

    /// <summary>
    /// The three delegates must stay reachable as long as native code can call them; the ones
    /// passed by the constructor live in static fields.
    /// </summary>
    protected virtual void ConstructNative(OnAttachEnv onAttachEnvCallback, OnDetachEnv onDetachEnvCallback, OnGetClass onGetClassCallback) {
      InitSelf(JNIWrapper_Construct(onAttachEnvCallback, onDetachEnvCallback, onGetClassCallback));
    }

    [Ixtarex.Templates.TemplateIgnoreAttribute(true)]
    private IntPtr self;
    private bool disposed;

    public static JNIWrapper Instance {
      get {
        return instance.Value;
      }
    }

    /// <summary>
    /// Static fields initialize in textual order, so this Lazy exists before the delegates below,
    /// but it runs the constructor only on the first Instance read, after all three delegates are
    /// set.
    /// </summary>
    private static readonly Lazy<JNIWrapper> instance = new Lazy<JNIWrapper>(() => new JNIWrapper());

    private JNIWrapper(
    ) {
      ConstructNative(OnAttachEnvDelegate, OnDetachEnvDelegate, OnGetClassDelegate);
    }

    static OnAttachEnv OnAttachEnvDelegate = new OnAttachEnv(AttachEnv);
    static OnDetachEnv OnDetachEnvDelegate = new OnDetachEnv(DetachEnv);
    static OnGetClass OnGetClassDelegate = new OnGetClass(GetClass);

    /// <summary>
    /// Static and marked MonoPInvokeCallback so native code can call it with no managed target
    /// object.
    /// </summary>
    [MonoPInvokeCallback(typeof(OnAttachEnv))]
    private static bool AttachEnv(IntPtr env) {
      return Ixtarex.Engine.JNIUtils.AttachEnv(env);
    }

    [MonoPInvokeCallback(typeof(OnDetachEnv))]
    private static void DetachEnv() {
      Ixtarex.Engine.JNIUtils.DetachEnv();
    }

    [MonoPInvokeCallback(typeof(OnGetClass))]
    private static IntPtr GetClass(string className) {
      return Ixtarex.Engine.JNIUtils.GetClass(className);
    }



  }
}
