/*
 * Wraps a native hierarchical animation culler that is created in the constructor and bound to the
 * owning game object on activation. OnActivate and OnDeactivate do nothing at all, base calls
 * included, unless the static AnimationHierarchicalCullerEnabled flag is set. When the flag is
 * set, the native side is attached or detached only while the game object exists and is not
 * destroyed. OnDestroy detaches before the base handling, without checking the flag. Disposal runs
 * the Disposing handlers, then CloseHandle destroys the native object once and zeroes the pointer,
 * after which Self throws.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Aspects;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Engine {
[Component("Animation/AnimationHierarchicalCullerComponent", false), KeepInHeadlessMode(false)]
public partial class AnimationHierarchicalCullerComponent : Component, IDisposable, INativeReference, IFastAccess {
    public static bool AnimationHierarchicalCullerEnabled = false;

    [TemplateIgnore(true)]
    private IntPtr self;
    private bool disposed;
    private bool autoDestroy = true;

    #region Interface to the C++ side

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void AnimationHierarchicalCullerComponent_Destruct(IntPtr self);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr AnimationHierarchicalCullerComponent_Construct();

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void AnimationHierarchicalCullerComponent_Activate_private(IntPtr self, IntPtr gameObjectOwner);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void AnimationHierarchicalCullerComponent_Deactivate_private(IntPtr self);

    #endregion

    public AnimationHierarchicalCullerComponent() {
        ConstructNative();
    }

    /// <summary>
    /// Detaches before the base class handles destruction, independent of the enabled flag and of
    /// the owner's state.
    /// </summary>
    protected override void OnDestroy() {
        Deactivate_private();
        base.OnDestroy();
    }

    public override void OnActivate() {
        if (AnimationHierarchicalCullerEnabled)
        {
            base.OnActivate();
            // Skips the native attach when there is no owner or when either the owner or this
            // component is already destroyed, so a late activation never reaches native code.
            if (GameObject != null && !GameObject.Destroyed && !Destroyed)
            {
                Activate_private(((INativeReference)GameObject).Self);
            }
        }
    }

    public override void OnDeactivate() {
        if (AnimationHierarchicalCullerEnabled)
        {
            // Only the owner is checked here, whereas activation also checks this component's own
            // Destroyed state.
            if (GameObject != null && !GameObject.Destroyed)
            {
                Deactivate_private();
            }

            base.OnDeactivate();
        }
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

    /// <summary>
    /// Only a native object registered with autoDestroy is destroyed here. Zeroing self afterwards
    /// makes any later native call through Self throw ObjectDisposedException.
    /// </summary>
    private void CloseHandle() {
        if (self != IntPtr.Zero && autoDestroy) {
            AnimationHierarchicalCullerComponent_Destruct(self);
            self = IntPtr.Zero;
        }
    }

    void IDisposable.Dispose() {
        Dispose2(true);
        GC.SuppressFinalize(this);
    }

    public void Dispose() {
        ((IDisposable)this).Dispose();
    }

    protected virtual void Dispose2(bool disposing) {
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

    /// <summary>
    /// Only writes a warning; the native object is released through Dispose, which also suppresses
    /// this finalizer.
    /// </summary>
    ~AnimationHierarchicalCullerComponent() {
        Console.WriteLine("WARNING: Object of type AnimationHierarchicalCullerComponent was not disposed");
    }

    protected virtual void ConstructNative() {
        InitSelf(AnimationHierarchicalCullerComponent_Construct(), true);
    }

    protected void Activate_private(IntPtr gameObjectOwner) {
        AnimationHierarchicalCullerComponent_Activate_private(((INativeReference)this).Self, gameObjectOwner);
    }

    protected void Deactivate_private() {
        AnimationHierarchicalCullerComponent_Deactivate_private(((INativeReference)this).Self);
    }
}
}
