/*
 * Wraps a native animation culler object whose lifetime follows this component. The constructor
 * creates the native object. OnStart hands it the owning game object's native pointer and OnStop
 * detaches it, both only while the static AnimationCullerEnabled flag is set. Disposal first
 * raises the Disposing event, whose handler stops the culler and unsubscribes from the
 * application's data-changed event. Only then does it destroy the native object and zero the
 * pointer. Every native call reads the Self getter, so any call after disposal throws
 * ObjectDisposedException instead of passing a zero pointer.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Aspects;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Engine {
[Component("Animation/AnimationCullerComponent", false), KeepInHeadlessMode(false)]
public partial class AnimationCullerComponent : Component, IDisposable, INativeReference, IFastAccess {
    /// <summary>
    /// Read at each start and at each stop rather than once, so toggling it between the two makes
    /// only one of the native start and stop calls happen.
    /// </summary>
    public static bool AnimationCullerEnabled;
    public static bool AnimationCullerLowEndDevice;

    [TemplateIgnore(true)]
    private IntPtr self;
    private bool disposed;
    private bool autoDestroy = true;

    #region Interface to the C++ side

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void AnimationCullerComponent_Destruct(IntPtr self);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr AnimationCullerComponent_Construct();

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void AnimationCullerComponent_Start_private(IntPtr self, IntPtr gameObjectOwner);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void AnimationCullerComponent_Stop_private(IntPtr self);

    #endregion

    public AnimationCullerComponent() {
        // Must run before anything reads Self; until InitSelf stores the pointer, the getter
        // throws.
        ConstructNative();
        GameApplication.Instance.DataChanged += Game_DataChanged;
        Disposing += AnimatorComponent_Disposing;
    }

    /// <summary>
    /// Raised from Dispose2 before CloseHandle, so the native object still exists when OnStop calls
    /// into it.
    /// </summary>
    public void AnimatorComponent_Disposing()
    {
        OnStop();
        GameApplication.Instance.DataChanged -= Game_DataChanged;
    }

    public override void OnStart() {
        base.OnStart();
        if (AnimationCullerEnabled) {
            Start_private(((INativeReference)GameObject).Self);
        }
    }

    public override void OnStop() {
        base.OnStop();
        if (AnimationCullerEnabled) {
            Stop_private();
        }
    }

    void Game_DataChanged(object sender, GameApplication.DataChangedEventArgs e)
    {
    }

    [TemplateIgnore(true)]
    IntPtr INativeReference.Self {
        get {
            if (self == IntPtr.Zero) {
                throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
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

    private void CloseHandle() {
        if (self != IntPtr.Zero && autoDestroy) {
            AnimationCullerComponent_Destruct(self);
            self = IntPtr.Zero;
        }
    }

    /// <summary>
    /// Finalization is suppressed once disposal has run, so the finalizer's warning only appears
    /// for instances that were never disposed.
    /// </summary>
    void IDisposable.Dispose() {
        Dispose2(true);
        GC.SuppressFinalize(this);
    }

    public void Dispose() {
        ((IDisposable)this).Dispose();
    }

    protected virtual void Dispose2(bool disposing) {
        // The disposed flag turns a second Dispose into a no-op, so the handlers and the native
        // destructor run at most once.
        if (!disposed) {
            if (disposing) {
                Action handler = Disposing;
                if (handler != null) {
                    handler();
                }
            }
            CloseHandle();
            disposed = true;
        }
    }

    ~AnimationCullerComponent() {
        Console.WriteLine("WARNING: Object of type AnimationCullerComponent was not disposed");
    }

    protected virtual void ConstructNative() {
        InitSelf(AnimationCullerComponent_Construct(), true);
    }

    protected void Start_private(IntPtr gameObjectOwner) {
        AnimationCullerComponent_Start_private(((INativeReference)this).Self, gameObjectOwner);
    }

    protected void Stop_private() {
        AnimationCullerComponent_Stop_private(((INativeReference)this).Self);
    }
}
}
