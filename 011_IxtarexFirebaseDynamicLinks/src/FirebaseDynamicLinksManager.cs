/*
 * Bridges native dynamic-link delivery into a managed event. The lazily created singleton builds
 * its native counterpart in its constructor and registers a static callback. When native code
 * calls back with a pending link, the callback wraps the pointer in PendingDynamicLinkData and
 * raises OnNewDynamicLink on Instance. Init must run before OpenURL, because it creates the
 * FirebaseDynamicLinks object from the app that FirebaseAppManager initializes.
 */
using Ixtarex.Engine;
using Ixtarex.Firebase.App;
using System;
using System.Runtime.InteropServices;
using MonoTouch;


namespace Ixtarex.Firebase.DynamicLinks {
  public class FirebaseDynamicLinksManager : System.IDisposable, INativeReference {
    public delegate void OnHandleDynamicLink(System.IntPtr dynLinkData);


    public delegate void OnNewDynamicLinkDelegate(PendingDynamicLinkData pendingDynamicLinkData);

    public static FirebaseDynamicLinksManager Instance {
      get {
        return instance.Value;
      }
    }

    public event OnNewDynamicLinkDelegate OnNewDynamicLink;

    private static readonly Lazy<FirebaseDynamicLinksManager> instance = new Lazy<FirebaseDynamicLinksManager>(() => new FirebaseDynamicLinksManager());


    /// <summary>
    /// Null until Init runs; DynamicLinksInstance returns it as is.
    /// </summary>
    private FirebaseDynamicLinks firebaseDynamicLinks = null;
    public FirebaseDynamicLinks DynamicLinksInstance {
      get {
        return firebaseDynamicLinks;
      }
    }

    [Ixtarex.Templates.TemplateIgnoreAttribute(true)]
    private IntPtr self;
    private bool disposed;

    [DllImport(NativeFirebaseDynamicLinks.DllName, CallingConvention = CallingConvention.Cdecl)]
    private static extern void FirebaseDynamicLinksManager_Destruct(IntPtr self);

    [DllImport(NativeFirebaseDynamicLinks.DllName, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr FirebaseDynamicLinksManager_Construct(
    );

    [DllImport(NativeFirebaseDynamicLinks.DllName, CallingConvention = CallingConvention.Cdecl)]
    private static extern void FirebaseDynamicLinksManager_SetHandleDynamicLinkCallback(
        IntPtr self, 
        OnHandleDynamicLink callback
    );

    [DllImport(NativeFirebaseDynamicLinks.DllName, CallingConvention = CallingConvention.Cdecl)]
    private static extern void FirebaseDynamicLinksManager_ForwardPendingDynamicLinks(
        IntPtr self, 
        [MarshalAs(UnmanagedType.U1)] bool forceForwarding
    );

    [DllImport(NativeFirebaseDynamicLinks.DllName, CallingConvention = CallingConvention.Cdecl)]
    private static extern void FirebaseDynamicLinksManager_DeletePendingDynamicLink(
        IntPtr pendingDynamicLink
    );

    /// <summary>
    /// Order matters: SetHandleDynamicLinkCallback reads Self, which throws while the handle is
    /// zero, so the native object must exist first.
    /// </summary>
    private FirebaseDynamicLinksManager(
    ) {
      ConstructNative();
      SetHandleDynamicLinkCallback(OnHandleDynamicLinkDelegate);
    }

    public void Init() {
      // Calls after the first successful one do nothing; FirebaseAppManager is initialized first
      // because its AppInstance feeds the FirebaseDynamicLinks constructor.
      if (firebaseDynamicLinks == null) {
        FirebaseAppManager.Instance.Init();
        firebaseDynamicLinks = new FirebaseDynamicLinks(FirebaseAppManager.Instance.AppInstance);
      }
    }

    /// <summary>
    /// Held in a static field so the delegate handed to native code stays reachable and is not
    /// collected while native code may still call it.
    /// </summary>
    static OnHandleDynamicLink OnHandleDynamicLinkDelegate = new OnHandleDynamicLink(HandleDynamicLink);

    /// <summary>
    /// Static and marked MonoPInvokeCallback so ahead-of-time compiled builds can give native code
    /// a callable entry point; it reaches the manager through Instance.
    /// </summary>
    [MonoPInvokeCallback(typeof(OnHandleDynamicLink))]
    private static void HandleDynamicLink(IntPtr pendingDynamicLink) {
      PendingDynamicLinkData pendingDynamicLinkData = new PendingDynamicLinkData(pendingDynamicLink);
      // Copying the event to a local means an unsubscribe between the null check and the call
      // cannot leave a null handler; with no subscribers the wrapped data is just dropped.
      var handler = Instance.OnNewDynamicLink;
      if (handler != null) {
        handler(pendingDynamicLinkData);
      }
    }

    /// <summary>
    /// A null url returns false without reaching native code; otherwise url must be absolute, since
    /// AbsoluteUri throws InvalidOperationException for a relative Uri, and Init must have run or
    /// DynamicLinksInstance is null.
    /// </summary>
    public bool OpenURL(System.Uri url) {
      if (url == null) {
        return false;
      }
      return DynamicLinksInstance.OpenURLNative(url.AbsoluteUri);
    }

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
        FirebaseDynamicLinksManager_Destruct(self);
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

    ~FirebaseDynamicLinksManager() {
      System.Console.WriteLine("WARNING: Object of type FirebaseDynamicLinksManager was not disposed");
    }

    protected virtual void ConstructNative() {
      InitSelf(FirebaseDynamicLinksManager_Construct());
    }

    public void SetHandleDynamicLinkCallback(OnHandleDynamicLink callback) {
      FirebaseDynamicLinksManager_SetHandleDynamicLinkCallback(((INativeReference)this).Self, callback);
    }
    /// <summary>
    /// U1 marshals the bool as a single byte instead of the default four-byte BOOL.
    /// </summary>
    public void ForwardPendingDynamicLinks([MarshalAs(UnmanagedType.U1)] bool forceForwarding) {
      FirebaseDynamicLinksManager_ForwardPendingDynamicLinks(((INativeReference)this).Self, forceForwarding);
    }
    /// <summary>
    /// Static: it takes the pending link pointer directly and needs no manager handle.
    /// </summary>
    public static void DeletePendingDynamicLink(IntPtr pendingDynamicLink) {
      FirebaseDynamicLinksManager_DeletePendingDynamicLink(pendingDynamicLink);
    }
  }
}
