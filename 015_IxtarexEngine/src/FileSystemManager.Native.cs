/*
 * Binds the native file system manager through P/Invoke. It holds a handle to the native object,
 * two callbacks the native side raises when files open or close, and calls that set up root and
 * data paths, report search paths and list packaged files. Every instance call reads the handle
 * through INativeReference.Self, which throws ObjectDisposedException while the handle is zero, so
 * ConstructNative must run before anything else. Input strings pass through UTF8StringMarshaler
 * into native buffers that are freed after the call. Dispose releases the native object once, and
 * the finalizer only logs.
 */
using System;
using Ixtarex.Templates;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
public partial class FileSystemManager: INativeReference, IDisposable
{
    /// <summary>
    /// The enum is int-backed so it can cross the native boundary as the mode argument of the
    /// opened-file callback.
    /// </summary>
    public enum OpenMode: int
    {
        Read = 0,
        Write = 1,
    }

    [DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern void FileSystemManager_Destruct (IntPtr self);
    public delegate void FileClosedFunc (String filepath);
    public delegate void FileOpenedFunc (String filepath, Ixtarex.Engine.FileSystemManager.OpenMode openMode);

    [DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern IntPtr FileSystemManager_Construct ();
    [DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern void FileSystemManager_SetCallback (IntPtr self, FileSystemManager.FileOpenedFunc fileOpened);
    [DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern void FileSystemManager_SetCallback0 (IntPtr self, FileSystemManager.FileClosedFunc fileClosed);
    [DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern IntPtr FileSystemManager_GetSearchPaths_private (IntPtr self);
    [DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern void FileSystemManager_Init_private (IntPtr self, string rootPath, string dataPath);
    [DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern void FileSystemManager_AddDataPath_private (IntPtr self, string dataPath, [MarshalAs(UnmanagedType.U1)] bool front);
    [DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern void FileSystemManager_RemoveDataPath_private (IntPtr self, string dataPath);
    [DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern void FileSystemManager_SetUseObfuscatedFileSystem (IntPtr self, [MarshalAs(UnmanagedType.U1)] bool useObfuscated);
    [DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern IntPtr FileSystemManager_GetAndroidDataFolderPath ();
    [DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern IntPtr FileSystemManager_ListApkFiles_private (IntPtr self, string rootpath);

    /// <summary>
    /// Zero means the native object was never constructed or has already been released.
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
    /// Raised only from an explicit Dispose, before the native object is destroyed, and never from
    /// the finalizer.
    /// </summary>
    protected event Action Disposing;

    private bool disposed = false;
    /// <summary>
    /// When false, the native object is not owned here: CloseHandle leaves it alone and
    /// finalization is suppressed.
    /// </summary>
    private bool autoDestroy = true;
    protected void InitSelf(IntPtr _self, bool autoDestroy = true)  {
        this.self = _self;
        this.autoDestroy = autoDestroy;
        if (!autoDestroy) {
            System.GC.SuppressFinalize(this);
        }
    }

    
    /// <summary>
    /// Destroys only an owned, live handle and then zeroes it, so a second call does nothing.
    /// </summary>
    private void CloseHandle() {
        if (self != IntPtr.Zero && autoDestroy) {
            FileSystemManager_Destruct(self);
            self = IntPtr.Zero;
        }
    }
    /// <summary>
    /// SuppressFinalize after the release stops the not-disposed warning for this object.
    /// </summary>
    void IDisposable.Dispose() {
        Dispose2(true);
        System.GC.SuppressFinalize(this);
    }
    public void Dispose() {
        ((IDisposable)this).Dispose();
    }
    /// <summary>
    /// The disposed flag makes repeated calls harmless, and subclasses can override this to release
    /// their own state.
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
    /// Only writes a warning and does not call Dispose2 or CloseHandle.
    /// </summary>
    ~FileSystemManager() {
        System.Console.WriteLine("WARNING: Object of type FileSystemManager was not disposed");
    }

    /// <summary>
    /// Virtual so a subclass can build the native object differently, but it must still call
    /// InitSelf or every later call throws in Self.
    /// </summary>
    protected virtual void ConstructNative () {
        this.InitSelf(FileSystemManager_Construct());
    }
    // The registered delegates are kept here so they stay alive while native code holds them.
    [TemplateIgnore(true)] private FileOpenedFunc fileOpenedKeepAlive_;
    [TemplateIgnore(true)] private FileClosedFunc fileClosedKeepAlive_;
    public void SetCallback (Ixtarex.Engine.FileSystemManager.FileOpenedFunc fileOpened) {
        // The native call runs first, so a disposed manager throws before the delegate is stored.
        FileSystemManager_SetCallback(((INativeReference)this).Self, fileOpened);
        fileOpenedKeepAlive_ = fileOpened;
    }
    public void SetCallback (Ixtarex.Engine.FileSystemManager.FileClosedFunc fileClosed) {
        FileSystemManager_SetCallback0(((INativeReference)this).Self, fileClosed);
        fileClosedKeepAlive_ = fileClosed;
    }

    protected string GetSearchPaths_private () {
        var self = ((INativeReference)this).Self;
        var searchPathsPtr = FileSystemManager_GetSearchPaths_private(self);
        // The returned pointer is converted to a managed string by the same marshaler that is used
        // for inputs.
        return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(searchPathsPtr);
    }
    protected void Init_private (string rootPath, string dataPath) {
        var self = ((INativeReference)this).Self;
        // Each path is written into a UTF-8 native buffer and read back with PtrToStringAnsi, and
        // if the marshaler gives a zero pointer the original string is used.
        var rootPathPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(rootPath);
        rootPath = rootPathPtr == IntPtr.Zero ? rootPath : Marshal.PtrToStringAnsi(rootPathPtr);
        var dataPathPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(dataPath);
        dataPath = dataPathPtr == IntPtr.Zero ? dataPath : Marshal.PtrToStringAnsi(dataPathPtr);
        FileSystemManager_Init_private(self, rootPath, dataPath);
        // One buffer per marshalled string is freed, and only after the native call has returned.
        UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(rootPathPtr);
        UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(dataPathPtr);
    }
    protected void AddDataPath_private (string dataPath, [MarshalAs(UnmanagedType.U1)] bool front) {
        var self = ((INativeReference)this).Self;
        var dataPathPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(dataPath);
        dataPath = dataPathPtr == IntPtr.Zero ? dataPath : Marshal.PtrToStringAnsi(dataPathPtr);
        FileSystemManager_AddDataPath_private(self, dataPath, front);
        UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(dataPathPtr);
    }
    protected void RemoveDataPath_private (string dataPath) {
        var self = ((INativeReference)this).Self;
        var dataPathPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(dataPath);
        dataPath = dataPathPtr == IntPtr.Zero ? dataPath : Marshal.PtrToStringAnsi(dataPathPtr);
        FileSystemManager_RemoveDataPath_private(self, dataPath);
        UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(dataPathPtr);
    }
    public void SetUseObfuscatedFileSystem ([MarshalAs(UnmanagedType.U1)] bool useObfuscated) {
        FileSystemManager_SetUseObfuscatedFileSystem(((INativeReference)this).Self, useObfuscated);
    }
    /// <summary>
    /// Static and needs no instance, so FindRootPath can call it before any manager exists.
    /// </summary>
    public static String GetAndroidDataFolderPath () {
        var folderPathPtr = FileSystemManager_GetAndroidDataFolderPath();
        return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(folderPathPtr);
    }
    /// <summary>
    /// Returns the raw native block unchanged, and the caller reads it and frees it.
    /// </summary>
    protected IntPtr ListApkFiles_private (string rootpath) {
        var self = ((INativeReference)this).Self;
        var rootpathPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(rootpath);
        rootpath = rootpathPtr == IntPtr.Zero ? rootpath : Marshal.PtrToStringAnsi(rootpathPtr);
        var fileList = FileSystemManager_ListApkFiles_private(self, rootpath);
        // Only the marshalled input buffer is freed here, and the returned block is left to the
        // caller.
        UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(rootpathPtr);
        return fileList;
    }
}
} // namespace Ixtarex.Engine
