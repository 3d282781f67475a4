/*
 * Wraps a native memory stream behind a managed handle. The constructor creates the native object
 * from a size, a buffer pointer and a deleteWhenDestroyed flag, and each property and method
 * forwards to one native function using that handle. Positions, lengths and counts are 32-bit
 * ints, and Read and Write work on unmanaged memory given as an IntPtr plus offset and count.
 * Lifetime follows the same handle pattern as FileSystemManager: Self throws once disposed,
 * Dispose destroys the owned native object once, and the finalizer only logs.
 */
using System;
using Ixtarex.Templates;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
internal class TalrolinMemoryStream_private: INativeReference, IDisposable
{
    [DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern void TalrolinMemoryStream_private_Destruct (IntPtr self);

    [DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern IntPtr TalrolinMemoryStream_private_Construct ([MarshalAs(UnmanagedType.U1)] bool deleteWhenDestroyed, uint size, IntPtr buffer);
    [DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.U1)] private static extern bool TalrolinMemoryStream_private_GetIsOpen (IntPtr self);
    [DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.U1)] private static extern bool TalrolinMemoryStream_private_GetCanRead (IntPtr self);
    [DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.U1)] private static extern bool TalrolinMemoryStream_private_GetCanSeek (IntPtr self);
    [DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.U1)] private static extern bool TalrolinMemoryStream_private_GetCanWrite (IntPtr self);
    [DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern int TalrolinMemoryStream_private_GetLength (IntPtr self);
    [DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern int TalrolinMemoryStream_private_GetPosition (IntPtr self);
    [DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern void TalrolinMemoryStream_private_SetLength (IntPtr self, int length);
    [DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern void TalrolinMemoryStream_private_SetPosition (IntPtr self, int pos);
    [DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern void TalrolinMemoryStream_private_Flush (IntPtr self);
    [DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern int TalrolinMemoryStream_private_Seek (IntPtr self, int pos, int seekOrigin);
    [DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern int TalrolinMemoryStream_private_Read (IntPtr self, IntPtr buffer, int offset, int count);
    [DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern void TalrolinMemoryStream_private_Write (IntPtr self, IntPtr buffer, int offset, int count);
    [DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern IntPtr TalrolinMemoryStream_private_GetInternalStreamHandle (IntPtr self);

    /// <summary>
    /// deleteWhenDestroyed, size and buffer go to the native constructor unchanged, and the
    /// resulting handle is owned, so Dispose destroys it.
    /// </summary>
    public TalrolinMemoryStream_private ([MarshalAs(UnmanagedType.U1)] bool deleteWhenDestroyed, uint size, IntPtr buffer) {
        ConstructNative(deleteWhenDestroyed, size, buffer);
    }

    /// <summary>
    /// Zero before construction and after release.
    /// </summary>
    [TemplateIgnore(true)] private IntPtr self;
    [TemplateIgnore(true)]
    IntPtr INativeReference.Self {
        get {
            if (self == IntPtr.Zero) {
                throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
            }
            return self;
        }
    }
    /// <summary>
    /// Fires on an explicit Dispose only, while the handle is still valid.
    /// </summary>
    protected event Action Disposing;

    private bool disposed = false;
    private bool autoDestroy = true;
    /// <summary>
    /// With autoDestroy false the native stream is not owned here, so it is never destroyed and no
    /// finalizer runs.
    /// </summary>
    protected void InitSelf(IntPtr _self, bool autoDestroy = true)  {
        this.self = _self;
        this.autoDestroy = autoDestroy;
        if (!autoDestroy) {
            System.GC.SuppressFinalize(this);
        }
    }

    
    /// <summary>
    /// Zeroing the handle after destruction makes later calls fail in Self with
    /// ObjectDisposedException instead of reaching native code.
    /// </summary>
    private void CloseHandle() {
        if (self != IntPtr.Zero && autoDestroy) {
            TalrolinMemoryStream_private_Destruct(self);
            self = IntPtr.Zero;
        }
    }
    void IDisposable.Dispose() {
        Dispose2(true);
        System.GC.SuppressFinalize(this);
    }
    public void Dispose() {
        ((IDisposable)this).Dispose();
    }
    /// <summary>
    /// disposed guards against a second release, and Disposing handlers run before CloseHandle.
    /// </summary>
    protected virtual void Dispose2(bool disposing) {
        if (!disposed) {
            if (disposing) {
                Action del = this.Disposing;
                if (del != null) del();
            }
            CloseHandle();
            disposed = true;
        }
    }
    /// <summary>
    /// Writes a warning only and does not touch the native object.
    /// </summary>
    ~TalrolinMemoryStream_private() {
        System.Console.WriteLine("WARNING: Object of type TalrolinMemoryStream_private was not disposed");
    }

    protected virtual void ConstructNative ([MarshalAs(UnmanagedType.U1)] bool deleteWhenDestroyed, uint size, IntPtr buffer) {
        this.InitSelf(TalrolinMemoryStream_private_Construct(deleteWhenDestroyed, size, buffer));
    }
    /// <summary>
    /// Each property queries the native stream on every read, and nothing is cached on the managed
    /// side.
    /// </summary>
    public bool IsOpen { get {
        return TalrolinMemoryStream_private_GetIsOpen(((INativeReference)this).Self);
    }}
    public bool CanRead { get {
        return TalrolinMemoryStream_private_GetCanRead(((INativeReference)this).Self);
    }}
    public bool CanSeek { get {
        return TalrolinMemoryStream_private_GetCanSeek(((INativeReference)this).Self);
    }}
    public bool CanWrite { get {
        return TalrolinMemoryStream_private_GetCanWrite(((INativeReference)this).Self);
    }}
    public int Length { get {
        return TalrolinMemoryStream_private_GetLength(((INativeReference)this).Self);
    }}
    /// <summary>
    /// The setter forwards the value with no managed range check.
    /// </summary>
    public int Position { get {
        return TalrolinMemoryStream_private_GetPosition(((INativeReference)this).Self);
    } set {
        TalrolinMemoryStream_private_SetPosition(((INativeReference)this).Self, value);
    }}
    public void SetLength (int length) {
        TalrolinMemoryStream_private_SetLength(((INativeReference)this).Self, length);
    }
    public void Flush () {
        TalrolinMemoryStream_private_Flush(((INativeReference)this).Self);
    }
    /// <summary>
    /// seekOrigin is passed through as a plain int, and the native result comes back as an int.
    /// </summary>
    public int Seek (int pos, int seekOrigin) {
        return TalrolinMemoryStream_private_Seek(((INativeReference)this).Self, pos, seekOrigin);
    }
    /// <summary>
    /// buffer must cover offset + count bytes, for example 48 bytes for offset 16 and count 32, and
    /// the return value is the native read count.
    /// </summary>
    public int Read (IntPtr buffer, int offset, int count) {
        return TalrolinMemoryStream_private_Read(((INativeReference)this).Self, buffer, offset, count);
    }
    /// <summary>
    /// Same buffer rule as Read, with offset + count bytes taken from buffer, and nothing is
    /// returned.
    /// </summary>
    public void Write (IntPtr buffer, int offset, int count) {
        TalrolinMemoryStream_private_Write(((INativeReference)this).Self, buffer, offset, count);
    }
    /// <summary>
    /// Returns the inner stream's native handle as a raw pointer, with no managed wrapper or
    /// lifetime tracking around it.
    /// </summary>
    public IntPtr GetInternalStreamHandle () {
        return TalrolinMemoryStream_private_GetInternalStreamHandle(((INativeReference)this).Self);
    }
}
} // namespace Ixtarex.Engine
