/*
 * Owns one native object for as long as the managed instance is undisposed: the public constructor
 * creates it right away, and Dispose destroys it. Each new instance gets its own native object, so
 * the type fits a using block. Disposal follows the same rules as the other wrappers: Disposing
 * handlers run only on explicit disposal, a second Dispose does nothing, and an undisposed
 * instance only logs a warning when finalized.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;


namespace Ixtarex.Firebase.DynamicLinks {
  public class PendingDynamicLinksLock : System.IDisposable, INativeReference {
    [Ixtarex.Templates.TemplateIgnoreAttribute(true)]
    private IntPtr self;
    private bool disposed;

    [DllImport(NativeFirebaseDynamicLinks.DllName, CallingConvention = CallingConvention.Cdecl)]
    private static extern void PendingDynamicLinksLock_Destruct(IntPtr self);
    /// <summary>
    /// ConstructNative is virtual, so a derived class can change how the native object is created.
    /// </summary>
    public PendingDynamicLinksLock(
    ) {
      ConstructNative();
    }

    [DllImport(NativeFirebaseDynamicLinks.DllName, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr PendingDynamicLinksLock_Construct(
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
    /// <summary>
    /// ConstructNative keeps the default autoDestroy of true, so this object's native counterpart
    /// is destroyed on Dispose.
    /// </summary>
    protected void InitSelf(IntPtr _self, bool autoDestroy = true) {
      self = _self;
      this.autoDestroy = autoDestroy;
      if (!autoDestroy) {
        System.GC.SuppressFinalize(this);
      }
    }

    private void CloseHandle() {
      if (self != System.IntPtr.Zero && autoDestroy) {
        PendingDynamicLinksLock_Destruct(self);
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

    ~PendingDynamicLinksLock() {
      System.Console.WriteLine("WARNING: Object of type PendingDynamicLinksLock was not disposed");
    }

    protected virtual void ConstructNative() {
      InitSelf(PendingDynamicLinksLock_Construct());
    }

  }
}
