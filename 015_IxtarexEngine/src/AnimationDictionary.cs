using System;
using System.Runtime.InteropServices;
using Ixtarex.Templates;

namespace Ixtarex.Engine {
/// <summary>
/// Wrapper around a clip dictionary.
/// </summary>
public class AnimationDictionary : IDisposable, INativeReference {

    /// <summary>
    /// Set by InitSelf in the constructor; CloseHandle destroys the native object through it
    /// and then clears it.
    /// </summary>
    [TemplateIgnore(true)]
    private IntPtr self;
    private bool disposed;
    private bool autoDestroy = true;

    #region Interface to the C++ side

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void AnimationDictionary_Destruct(IntPtr self);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr AnimationDictionary_Create_private(IntPtr animationSet);
    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void AnimationDictionary_AddClip_private(IntPtr animationDictionary,
        [MarshalAs(UnmanagedType.LPStr)]string clipName, int databaseID, int clipID);

    #endregion

    /// <summary>
    /// The native dictionary is created against the set's handle, so the set must outlive this
    /// dictionary.
    /// </summary>
    public AnimationDictionary(AnimationSet animationSet) {
        handle = Create_private(animationSet.Handle);
        InitSelf(handle);
    }

    public void AddClip(string clipName, int databaseID, int clipID) {
        AddClip_private(handle, clipName, databaseID, clipID);
    }

    /// <summary>
    /// Gets the handle to the object. This is only intended for platform-level
    /// interop calls. Application code usually does not have to call this.
    /// </summary>
    /// <value>The handle.</value>
    public IntPtr Handle { get { return handle; } }
    /// <summary>
    /// The handle actually used for native calls; Dispose releases the native object but does not clear it.
    /// </summary>
    IntPtr handle;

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
            AnimationDictionary_Destruct(self);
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

    /// <summary>
    /// Releases the native dictionary through CloseHandle, which acts on self.
    /// </summary>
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
    /// Only logs; no native cleanup happens here.
    /// </summary>
    ~AnimationDictionary() {
        Console.WriteLine("WARNING: Object of type AnimationDictionary was not disposed");
    }

    protected static IntPtr Create_private(IntPtr animationSet) {
        return AnimationDictionary_Create_private(animationSet);
    }

    protected static void AddClip_private(IntPtr animationDictionary, string clipName, int databaseID, int clipID) {
        // Converts the name to UTF-8 bytes, then reads them back as an ANSI string for the LPStr
        // parameter, so non-ASCII names reach the native side as their UTF-8 byte sequence only
        // where the ANSI code page keeps those bytes.
        IntPtr nativeName = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(clipName);
        // If the conversion yields no pointer, the original managed string is passed unchanged.
        clipName = nativeName == IntPtr.Zero ? clipName : Marshal.PtrToStringAnsi(nativeName);
        AnimationDictionary_AddClip_private(animationDictionary, clipName, databaseID, clipID);
        // The native buffer is freed only after the native call returns, because the call still
        // reads from the converted string.
        UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeName);
    }
}
}
