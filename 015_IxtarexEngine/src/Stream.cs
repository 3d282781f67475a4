/*
 * Wraps a native engine stream behind System.IO.Stream. TalrolinStream_private holds the native
 * handle and declares the P/Invoke entry points, and the abstract TalrolinStream forwards each
 * Stream member to it, casting 64-bit offsets and lengths to int. The private class also exposes
 * static native services: zip search paths, directory listings, existence checks and the save and
 * cache roots. TalrolinStream wraps these services with its own bookkeeping. Existence results are
 * cached in a shared ConcurrentDictionary that is cleared whenever GameApplication raises
 * DataChanged, and native file-change notifications flow back into GameApplication through
 * FileChanged. Zip search paths are tracked either globally by absolute path or on a per-thread
 * stack that PushZip_protected and PopZip must use in matched, last-in-first-out order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;

namespace Ixtarex.Engine
{
  /// <summary>
  /// Owns one native stream object. It is created in ConstructNative and destroyed only through
  /// Dispose, because the finalizer merely logs a warning.
  /// </summary>
  internal class TalrolinStream_private : IDisposable, INativeReference
  {
    /// <summary>
    /// Passed unchanged to the native constructor as the open mode.
    /// </summary>
    public enum OpenMode
    {
        Read,
        Write,
        WriteCompressed,
        Append
    }

    /// <summary>
    /// Selects the root that a relative path is resolved against; ResolvePath shows the
    /// managed-side mapping for each value.
    /// </summary>
    public enum LocationType
    {
        Asset,
        Save,
        Cache,
        AssetBuiltWin
    }

    /// <summary>
    /// Native object address: IntPtr.Zero before InitSelf, and again after CloseHandle destroys the
    /// object.
    /// </summary>
    [Ixtarex.Templates.TemplateIgnore(true)]
    private IntPtr self;

    /// <summary>
    /// Set once Dispose2 has run, so repeated Dispose calls do nothing.
    /// </summary>
    private bool disposed;

        /// <summary>
        /// Every entry point lives in the nativeengine library and uses the cdecl convention; bool
        /// results and bool arguments are marshalled as a single byte (U1).
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "TalrolinStream_private_Destruct", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TalrolinStream_private_Destruct(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "TalrolinStream_private_Construct", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr TalrolinStream_private_Construct(string relativePath, TalrolinStream_private.LocationType location, TalrolinStream_private.OpenMode mode);

        [DllImport("nativeengine", EntryPoint = "TalrolinStream_private_GetIsOpen", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool TalrolinStream_private_GetIsOpen(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "TalrolinStream_private_GetCanRead", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool TalrolinStream_private_GetCanRead(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "TalrolinStream_private_GetCanSeek", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool TalrolinStream_private_GetCanSeek(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "TalrolinStream_private_GetCanWrite", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool TalrolinStream_private_GetCanWrite(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "TalrolinStream_private_GetLength", CallingConvention = CallingConvention.Cdecl)]
        private static extern int TalrolinStream_private_GetLength(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "TalrolinStream_private_GetPosition", CallingConvention = CallingConvention.Cdecl)]
        private static extern int TalrolinStream_private_GetPosition(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "TalrolinStream_private_SetPosition", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TalrolinStream_private_SetPosition(IntPtr self, int pos);

        /// <summary>
        /// Returns a native UTF-8 string pointer, which GetSavePath converts through
        /// UTF8StringMarshaler.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "TalrolinStream_private_GetSavePath", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr TalrolinStream_private_GetSavePath();

        [DllImport("nativeengine", EntryPoint = "TalrolinStream_private_GetCachePath", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr TalrolinStream_private_GetCachePath();

        [DllImport("nativeengine", EntryPoint = "TalrolinStream_private_Flush", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TalrolinStream_private_Flush(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "TalrolinStream_private_Seek", CallingConvention = CallingConvention.Cdecl)]
        private static extern int TalrolinStream_private_Seek(IntPtr self, int pos, int seekOrigin);

        [DllImport("nativeengine", EntryPoint = "TalrolinStream_private_SetLength", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TalrolinStream_private_SetLength(IntPtr self, int length);

        [DllImport("nativeengine", EntryPoint = "TalrolinStream_private_Read", CallingConvention = CallingConvention.Cdecl)]
        private static extern int TalrolinStream_private_Read(IntPtr self, IntPtr buffer, int offset, int count);

        [DllImport("nativeengine", EntryPoint = "TalrolinStream_private_Write", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TalrolinStream_private_Write(IntPtr self, IntPtr buffer, int offset, int count);

        /// <summary>
        /// Text overload of the native write; the managed Write(string) prepares its argument
        /// before calling it.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "TalrolinStream_private_Write0", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TalrolinStream_private_Write0(IntPtr self, string text);

        [DllImport("nativeengine", EntryPoint = "TalrolinStream_private_AddZipSearchPath", CallingConvention = CallingConvention.Cdecl)]
        private static extern int TalrolinStream_private_AddZipSearchPath(string relativePath, TalrolinStream_private.LocationType location, [MarshalAs(UnmanagedType.U1)] bool threadLocal);

        [DllImport("nativeengine", EntryPoint = "TalrolinStream_private_AddZipSearchPath0", CallingConvention = CallingConvention.Cdecl)]
        private static extern int TalrolinStream_private_AddZipSearchPath0(string absolutePath, [MarshalAs(UnmanagedType.U1)] bool threadLocal);

        [DllImport("nativeengine", EntryPoint = "TalrolinStream_private_RemoveZipSearchPath", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool TalrolinStream_private_RemoveZipSearchPath(int id, [MarshalAs(UnmanagedType.U1)] bool threadLocal);

        /// <summary>
        /// Returns a pointer to a native comma-separated string, or zero; TalrolinStream.ListZipDir
        /// converts it and then destroys it.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "TalrolinStream_private_ListZipDir", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr TalrolinStream_private_ListZipDir(string relativePath, [MarshalAs(UnmanagedType.U1)] bool isRecursive);

        [DllImport("nativeengine", EntryPoint = "TalrolinStream_private_Exists", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool TalrolinStream_private_Exists(string path);

        [DllImport("nativeengine", EntryPoint = "TalrolinStream_private_InvalidateExistenceCache", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TalrolinStream_private_InvalidateExistenceCache();

        /// <summary>
        /// Registers a callback that native code calls with a changed path; the delegate passed
        /// must stay reachable for as long as native code may invoke it.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "TalrolinStream_private_SetFileChangedFunction", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TalrolinStream_private_SetFileChangedFunction(IntPtr self, TalrolinStream_private.FileChangedFunction function);

        /// <summary>
        /// Returns a native UTF-8 string pointer that ListDirAutoMake converts to a managed string.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "TalrolinStream_private_ListDirAutoMake", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr TalrolinStream_private_ListDirAutoMake(string path, string pattern);

        [DllImport("nativeengine", EntryPoint = "TalrolinStream_private_GetInternalStreamHandle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr TalrolinStream_private_GetInternalStreamHandle(IntPtr self);

    /// <summary>
    /// The file-changed callback is registered right after construction so that native change
    /// notifications for this file reach TalrolinStream.FileChanged.
    /// </summary>
    public TalrolinStream_private(string relativePath, TalrolinStream_private.LocationType location, TalrolinStream_private.OpenMode mode)
    {
        // Must run first, because it sets self, which SetFileChangedFunction reads through Self.
        ConstructNative(relativePath, location, mode);
        // The shared static delegate is passed rather than a new one, so every stream registers
        // the same long-lived instance.
        this.SetFileChangedFunction(fileChangedFunction);
    }

    /// <summary>
    /// Throws instead of returning zero, so any native call attempted after disposal fails in
    /// managed code rather than receiving a null pointer.
    /// </summary>
    [Ixtarex.Templates.TemplateIgnore(true)]
    IntPtr INativeReference.Self => self != IntPtr.Zero ? self : throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");

    /// <summary>
    /// Raised from Dispose2 only on explicit disposal, before the native object is destroyed, so
    /// handlers can still use it.
    /// </summary>
    protected event Action Disposing;

    /// <summary>
    /// With autoDestroy false, CloseHandle leaves the native object alone and the not-disposed
    /// finalizer warning is suppressed.
    /// </summary>
    protected void InitSelf(IntPtr _self, bool autoDestroy = true)
    {
        this.self = _self;
        this.autoDestroy = autoDestroy;
        if (!autoDestroy)
            GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Finalization is suppressed only after Dispose2 completes, so the warning still appears for
    /// instances that were never disposed.
    /// </summary>
    void IDisposable.Dispose()
    {
      this.Dispose2(true);
      GC.SuppressFinalize((object) this);
    }

        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

    /// <summary>
    /// The disposing flag only controls whether Disposing is raised; the native handle is closed in
    /// both cases.
    /// </summary>
    protected virtual void Dispose2(bool disposing)
    {
      if (this.disposed)
        return;
      if (disposing)
      {
        Action handler = this.Disposing;
        if (handler != null)
          handler();
      }
      this.CloseHandle();
      this.disposed = true;
    }

    private void CloseHandle()
    {
      // Nothing is destroyed when no object was created or when this instance does not own the
      // pointer (autoDestroy false).
      if (!(this.self != IntPtr.Zero) || !this.autoDestroy)
        return;
      TalrolinStream_private_Destruct(this.self);
      // Clearing self makes a second call a no-op and makes Self throw from then on.
      this.self = IntPtr.Zero;
    }

    /// <summary>
    /// Only writes a warning; the native object is not released here, so each instance has to be
    /// disposed.
    /// </summary>
    ~TalrolinStream_private()
    {
      Console.WriteLine("WARNING: Object of type TalrolinStream_private was not disposed");
    }

    private bool autoDestroy = true;

    protected virtual void ConstructNative(string relativePath, TalrolinStream_private.LocationType location, TalrolinStream_private.OpenMode mode)
    {
        // The path is converted to a native UTF-8 buffer and read back with PtrToStringAnsi, and
        // that string is what the import receives. If the marshaler returns zero, the original
        // string is passed as is. Every string-taking wrapper below follows the same pattern.
        IntPtr relativePath_ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(relativePath);
        relativePath = relativePath_ptr != IntPtr.Zero ? Marshal.PtrToStringAnsi(relativePath_ptr) : relativePath;

        // InitSelf keeps the default autoDestroy of true, so this instance owns the native stream
        // and destroys it.
        InitSelf( TalrolinStream_private_Construct(relativePath, location, mode));

        // The temporary buffer is freed only after the native call has returned.
        UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(relativePath_ptr);

    }

        /// <summary>
        /// Each call queries the native side again; nothing is cached in managed code.
        /// </summary>
        public static string GetSavePath() => (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(TalrolinStream_private_GetSavePath());

        public static string GetCachePath() => (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(TalrolinStream_private_GetCachePath());

        public void Flush() => TalrolinStream_private_Flush(((INativeReference)this).Self);

    public bool IsOpen => TalrolinStream_private_GetIsOpen(((INativeReference)this).Self);

    public bool CanRead => TalrolinStream_private_GetCanRead(((INativeReference)this).Self);

    public bool CanSeek => TalrolinStream_private_GetCanSeek(((INativeReference)this).Self);

    public bool CanWrite => TalrolinStream_private_GetCanWrite(((INativeReference)this).Self);

    /// <summary>
    /// seekOrigin is the numeric value of System.IO.SeekOrigin as cast by TalrolinStream.Seek
    /// (Begin 0, Current 1, End 2); the native result is returned as the new position.
    /// </summary>
    public int Seek(int pos, int seekOrigin) => TalrolinStream_private_Seek(((INativeReference)this).Self, pos, seekOrigin);

    public int Length => TalrolinStream_private_GetLength(((INativeReference)this).Self);

    public void SetLength(int length) => TalrolinStream_private_SetLength(((INativeReference)this).Self, length);

    public int Position
    {
      get
      {
        return TalrolinStream_private_GetPosition(((INativeReference)this).Self);
      }
      set
      {
        TalrolinStream_private_SetPosition(((INativeReference)this).Self, value);
      }
    }

    /// <summary>
    /// buffer is the start of the pinned array and offset is passed separately for the native side
    /// to apply; the return value is the count reported by native code.
    /// </summary>
    public int Read(IntPtr buffer, int offset, int count) => TalrolinStream_private_Read(((INativeReference)this).Self, buffer, offset, count);

    public void Write(IntPtr buffer, int offset, int count) => TalrolinStream_private_Write(((INativeReference)this).Self, buffer, offset, count);

    public void Write(string text)
    {
      // Self is read first, so a disposed stream throws before any buffer is allocated.
      IntPtr self = ((INativeReference) this).Self;
      IntPtr text_ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative((object) text);
      text = text_ptr != IntPtr.Zero ? Marshal.PtrToStringAnsi(text_ptr) : text;
      TalrolinStream_private_Write0(self, text);
      UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(text_ptr);
    }

        /// <summary>
        /// Returns the native search-path id; callers treat zero as failure (see AddZipPath and
        /// PushZip_protected).
        /// </summary>
        public static int AddZipSearchPath(string relativePath, TalrolinStream_private.LocationType location, [MarshalAs(UnmanagedType.U1)] bool threadLocal)
        {
            IntPtr relativePath_ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(relativePath);
            relativePath = relativePath_ptr != IntPtr.Zero ? Marshal.PtrToStringAnsi(relativePath_ptr) : relativePath;

            int _result = TalrolinStream_private_AddZipSearchPath(relativePath, location, threadLocal);

            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(relativePath_ptr);
            return _result;
        }

        /// <summary>
        /// Absolute-path variant that follows the same id convention.
        /// </summary>
        public static int AddZipSearchPath(string absolutePath, [MarshalAs(UnmanagedType.U1)] bool threadLocal)
        {
            IntPtr absolutePath_ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(absolutePath);
            absolutePath = absolutePath_ptr != IntPtr.Zero ? Marshal.PtrToStringAnsi(absolutePath_ptr) : absolutePath;

            int _result = TalrolinStream_private_AddZipSearchPath0(absolutePath, threadLocal);

            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(absolutePath_ptr);
            return _result;
        }

    /// <summary>
    /// TalrolinStream always passes the same threadLocal flag that was used when the id was added.
    /// </summary>
    public static bool RemoveZipSearchPath(int id, [MarshalAs(UnmanagedType.U1)] bool threadLocal) => TalrolinStream_private_RemoveZipSearchPath(id, threadLocal);

        /// <summary>
        /// Returns the raw native list pointer without freeing it; TalrolinStream.ListZipDir
        /// releases it with MoreMarshal.DestroyNativeString.
        /// </summary>
        public static System.IntPtr ListZipDir(string relativePath, bool isRecursive)
        {
            IntPtr relativePath_ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(relativePath);
            relativePath = relativePath_ptr != IntPtr.Zero ? Marshal.PtrToStringAnsi(relativePath_ptr) : relativePath;

            IntPtr _result = TalrolinStream_private_ListZipDir(relativePath, isRecursive );

            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(relativePath_ptr);
            return _result;
        }

        /// <summary>
        /// Uncached native check; TalrolinStream.Exists adds a managed cache on top of it.
        /// </summary>
        public static bool Exists(string path)
        {
            IntPtr path_ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(path);
            path = path_ptr != IntPtr.Zero ? Marshal.PtrToStringAnsi(path_ptr) : path;

            bool _result = TalrolinStream_private_Exists(path);

            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(path_ptr);
            return _result;
        }

        /// <summary>
        /// Clears only the native existence cache; TalrolinStream.InvalidateExistsCache clears the
        /// managed cache as well.
        /// </summary>
        public static void InvalidateExistenceCache() => TalrolinStream_private_InvalidateExistenceCache();

        public delegate void FileChangedFunction(string path);

        /// <summary>
        /// Kept in a static field so the delegate handed to native code stays reachable for the
        /// life of the type; it forwards each notification to TalrolinStream.FileChanged.
        /// </summary>
        private static FileChangedFunction fileChangedFunction = new FileChangedFunction(TalrolinStream.FileChanged);

    public void SetFileChangedFunction(FileChangedFunction function) => TalrolinStream_private_SetFileChangedFunction(((INativeReference)this).Self, function);

    public static string ListDirAutoMake(string path, string pattern)
    {
      IntPtr path_ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative((object) path);
      path = path_ptr != IntPtr.Zero ? Marshal.PtrToStringAnsi(path_ptr) : path;
      IntPtr pattern_ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative((object) pattern);
      pattern = pattern_ptr != IntPtr.Zero ? Marshal.PtrToStringAnsi(pattern_ptr) : pattern;
      // Both input buffers stay allocated until the native result has been copied into a managed
      // string; EnumerateFiles treats that string as a comma-separated list.
      string _result = (string) UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(TalrolinStream_private_ListDirAutoMake(path, pattern));
      UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(path_ptr);
      UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(pattern_ptr);
      return _result;
    }

        public IntPtr GetInternalStreamHandle() => TalrolinStream_private_GetInternalStreamHandle(((INativeReference)this).Self);
}
    
  /// <summary>
  /// Only code inside this assembly can derive from this class, because its sole constructor is
  /// internal.
  /// </summary>
  public abstract class TalrolinStream : Stream
  {
    private TalrolinStream_private nativeStream;

    /// <summary>
    /// Maps a relative path to a cached existence result; both true and false are kept until
    /// invalidated.
    /// </summary>
    private static ConcurrentDictionary<string, bool> existsCache;

    /// <summary>
    /// Per-thread stack of native ids added by PushZip_protected and removed in reverse order by
    /// PopZip.
    /// </summary>
    private static ThreadLocal<Stack<int>> threadLocalZips;

    /// <summary>
    /// Maps an absolute zip path to its native id for search paths added with threadLocal false.
    /// </summary>
    private static ConcurrentDictionary<string, int> globalZips;

    /// <summary>
    /// Runs on first use of TalrolinStream, so GameApplication.Instance must already exist; the
    /// DataChanged subscription keeps the existence caches in step with data changes.
    /// </summary>
    static TalrolinStream()
    {
        existsCache = new ConcurrentDictionary<string, bool>();
        threadLocalZips = new ThreadLocal<Stack<int>>(() => new Stack<int>());
        globalZips = new ConcurrentDictionary<string, int>();
        GameApplication.Instance.DataChanged += new GameApplication.DataChangedDelegate(TalrolinStream.Instance_DataChanged);
    }

    private static void Instance_DataChanged(object sender, GameApplication.DataChangedEventArgs e)
    {
        InvalidateExistsCache();
    }

    internal TalrolinStream(string relativePath, TalrolinStream_private.LocationType location, TalrolinStream_private.OpenMode mode)
    {
        // Creating the wrapper also registers the native file-changed callback for this file.
        nativeStream = new TalrolinStream_private(relativePath, location, mode);
    }

    protected override void Dispose(bool disposing)
    {
      // Base disposal runs first, then the native stream is released; nulling the field makes a
      // second Dispose skip it.
      base.Dispose(disposing);

        if( nativeStream != null )
        {
            nativeStream.Dispose();
            nativeStream = null;
        }
    }

    public bool IsOpen => nativeStream.IsOpen;

    public override bool CanRead => nativeStream.CanRead;

    public override bool CanSeek => nativeStream.CanSeek;

    public override bool CanWrite => nativeStream.CanWrite;

    /// <summary>
    /// offset is cast to int without a check, so only offsets within the int range reach native
    /// code intact; origin is passed as its numeric value.
    /// </summary>
    public override long Seek(long offset, SeekOrigin origin)
    {
      return nativeStream.Seek((int)offset, (int)origin);
    }

    public override long Length => nativeStream.Length;

    /// <summary>
    /// Same unchecked int cast as Seek.
    /// </summary>
    public override void SetLength(long value) => nativeStream.SetLength((int)value);

    public override long Position
    {
      get
      {
        return (long)nativeStream.Position;
      }
      set
      {
        nativeStream.Position = (int)value;
      }
    }

    public override void Flush() => nativeStream.Flush();

    public override int Read(byte[] buffer, int offset, int count)
    {
      // The array is pinned only for the duration of the native call, so the GC cannot move it
      // while native code fills it; the offset is applied natively, not added to the address.
      GCHandle pinned = GCHandle.Alloc((object) buffer, GCHandleType.Pinned);
      IntPtr bufferPtr = pinned.AddrOfPinnedObject();
      int readCount = nativeStream.Read(bufferPtr, offset, count);
      pinned.Free();
      return readCount;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
      // Pinned for the same reason as in Read, while native code copies out of it.
      GCHandle pinned = GCHandle.Alloc((object) buffer, GCHandleType.Pinned);
      IntPtr bufferPtr = pinned.AddrOfPinnedObject();
      nativeStream.Write(bufferPtr, offset, count);
      pinned.Free();
    }

    /// <summary>
    /// No pinning is done here, so the caller must keep the memory at source valid for the duration
    /// of the call.
    /// </summary>
    public void WriteNative(IntPtr source, int offset, int count)
    {
      nativeStream.Write(source, offset, count);
    }
    
    public void Write(string text)
    {
      nativeStream.Write(text);
    }

    public static void InvalidateExistsCache()
    {
      // Both layers are cleared, so the next Exists call reaches native code, which starts from a
      // fresh cache.
      TalrolinStream.existsCache.Clear();
      TalrolinStream_private.InvalidateExistenceCache();
    }

    public static bool InvalidateExistsCache(string relativePath)
    {
      bool stored;
      // Removes only this exact managed key and leaves the native cache alone; returns whether an
      // entry was present.
      return TalrolinStream.existsCache.TryRemove(relativePath, out stored);
    }

    /// <summary>
    /// Keys are compared exactly as given, so paths that differ in case or separators are cached
    /// separately. Concurrent first lookups of the same path may each call native Exists, but only
    /// one result is kept.
    /// </summary>
    public static bool Exists(string relativePath) => TalrolinStream.existsCache.GetOrAdd(relativePath, (Func<string, bool>) (p => TalrolinStream_private.Exists(p)));

    public static string[] ListZipDir(string relativePath, bool isRecursive)
    {
      IntPtr nativeList = TalrolinStream_private.ListZipDir(relativePath, isRecursive);
      if (nativeList != IntPtr.Zero)
      {
        // Example: a native list "a.png,b.png" becomes ["a.png", "b.png"]; the native string is
        // destroyed right after it is copied.
        string managedList = MoreMarshal.NativeStringToString(nativeList);
        MoreMarshal.DestroyNativeString(nativeList);
        return managedList.Split(',');
      }
      // A zero pointer yields an empty array, never null.
      return new string[0];
    }

    public static string ConvertPatternToRegex(string pattern)
    {
      // Example: "*.png" is escaped to "\*\.png" and becomes "^(.*)\.png$", and "a?.txt" becomes
      // "^a(.)\.txt$"; the anchors force a whole-string match.
      return "^" + Regex.Escape(pattern).Replace("\\*", "(.*)").Replace("\\?", "(.)") + "$";
    }

    /// <summary>
    /// Collects matches from the AutoMake listing (when enabled), zip search paths, APK data files
    /// and on-disk data directories, in that order. The list is built eagerly and returned whole.
    /// </summary>
    public static IEnumerable<string> EnumerateFiles(
      string givenPath,
      string searchPattern,
      bool isRecursive = false)
    {
      List<string> files = new List<string>();
      // Trailing slashes and backslashes are removed so the joins below add exactly one separator;
      // for example, "textures/" becomes "textures".
      string trimmedPath = givenPath.TrimEnd("\\/".ToCharArray());
            if ( GameApplication.Instance.GetSystem<AssetBuilder>().AutoMake )
            {
                string list = TalrolinStream_private.ListDirAutoMake(trimmedPath, searchPattern);
                if(!string.IsNullOrEmpty(list))
                {
                    // Entries from this listing are added as returned, without managed pattern
                    // filtering or duplicate checks.
                    files.AddRange(list.Split(new char[]{','}));
                }
            }
            // Each zip entry name is matched against the bare pattern and, if it matches, is
            // prefixed with trimmedPath.
            string[] zipEntries = TalrolinStream.ListZipDir(trimmedPath, isRecursive);
      Regex patternRegex = new Regex(TalrolinStream.ConvertPatternToRegex(searchPattern));
      foreach (string input in zipEntries)
      {
        if (patternRegex.IsMatch(input))
          files.Add(trimmedPath + "/" + input);
      }

            Regex rx = new Regex(TalrolinStream.ConvertPatternToRegex((string.IsNullOrWhiteSpace(trimmedPath) ? "" : trimmedPath + "/") + (isRecursive ? "*/" : "") + searchPattern));
            foreach(string file in GameApplication.Instance.GetSystem<FileSystemManager>().ApkDataFiles)
            {
                if(rx.IsMatch(file))
                    files.Add(file);
            }

      List<string> dataDirs = new List<string>();
      // Each data root is combined with trimmedPath; when AutoMake is on, its output under
      // SavePath is searched as one more root.
      foreach (string dataPath in GameApplication.Instance.GetSystem<FileSystemManager>().DataPaths)
        dataDirs.Add(Path.Combine(dataPath, trimmedPath));
            if(GameApplication.Instance.GetSystem<AssetBuilder>().AutoMake)
            {
                dataDirs.Add(Path.Combine(SavePath, "AutoMake", trimmedPath));
            }
            foreach (string dataDir in dataDirs)
      {
        if (Directory.Exists(dataDir))
        {
          // This is the length of the root prefix before trimmedPath, so the Substring below keeps
          // paths relative to the data root and including trimmedPath. With an empty trimmedPath,
          // the extra 1 skips the separator that follows the root.
          int length = dataDir.Length - trimmedPath.Length;
          if (trimmedPath.Length == 0)
            ++length;
          // Recursion follows isRecursive, and the returned paths are full paths under dataDir.
          foreach (string file in Directory.GetFiles(dataDir, searchPattern, isRecursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
          {
            // Example: with length 8, "C:\data\textures\sub\a.png" yields "textures\sub\a.png",
            // which becomes "textures/sub/a.png".
            string relativePath = file.Substring(length, file.Length - length).TrimStart('\\', '/').Replace('\\', '/');
            // Only this phase checks for duplicates, so a file found under several data roots is
            // listed once; Contains scans everything collected so far.
            if (!files.Contains(relativePath))
              files.Add(relativePath);
          }
        }
      }
      return files;
    }

        public static void PopZip()
    {
      // Removes the search path most recently pushed on this thread; Stack.Pop throws
      // InvalidOperationException if nothing was pushed on this thread.
      TalrolinStream_private.RemoveZipSearchPath(TalrolinStream.threadLocalZips.Value.Pop(), true);
    }

    public static bool AddZipPath (string absolutePath)
		{
			// The id is stored per absolute path, so adding a path that is already present returns
			// the cached result without a second native call. A zero id is cached too, so a failed
			// add keeps returning false until RemoveZipPath drops the entry.
			return globalZips.GetOrAdd (absolutePath, path => TalrolinStream_private.AddZipSearchPath (absolutePath, false)) != 0;
		}

		public static void RemoveZipPath (string absolutePath)
		{
			int listIndex = 0;
			// Only paths recorded by AddZipPath are removed natively; unknown paths are ignored.
			if (globalZips.TryRemove (absolutePath, out listIndex))
				TalrolinStream_private.RemoveZipSearchPath (listIndex, false);
		}
		      
    internal static bool PushZip_protected (string relativePath, TalrolinStream_private.LocationType location)
		{
			// The id is pushed even when it is zero, so each call must be matched by exactly one
			// PopZip on the same thread to keep the stack aligned. Example: push A (id 3), then
			// push B (id 4); the next PopZip removes id 4.
			int _result = 
			TalrolinStream_private.AddZipSearchPath (relativePath, location, true);
			threadLocalZips.Value.Push (_result);
			return _result != 0;
		}  
    
    /// <summary>
    /// MonoPInvokeCallback marks this static method as callable from native code on ahead-of-time
    /// compiled Mono targets; it is reached through the static delegate registered on each native
    /// stream.
    /// </summary>
    [MonoTouch.MonoPInvokeCallback (typeof(TalrolinStream_private.FileChangedFunction))]
    public static void FileChanged(string path)
    {
      GameApplication.Instance.OnDataChanged(path);
    }

    public static string SavePath
        {
      // Queried from native code on every read; the private setter does nothing.
      get { return TalrolinStream_private.GetSavePath(); }
      private set { }
    }

    public static string CachePath
        {
      get { return TalrolinStream_private.GetCachePath(); }
      private set { }
    }

    public IntPtr NativeStreamHandle => nativeStream.GetInternalStreamHandle();

    /// <summary>
    /// Example: ("prefs.cfg", Save) gives Path.Combine(save root, "prefs.cfg"). Asset, and any
    /// value not listed, return the path unchanged, while AssetBuiltWin is rooted at RootPath plus
    /// "Build/win/Data".
    /// </summary>
    internal static string ResolvePath(string relativePath, TalrolinStream_private.LocationType location)
    {
      if (location == TalrolinStream_private.LocationType.Asset)
        return relativePath;
      if (location == TalrolinStream_private.LocationType.Save)
        return Path.Combine(TalrolinStream_private.GetSavePath(), relativePath);
      return location == TalrolinStream_private.LocationType.Cache ? Path.Combine(TalrolinStream_private.GetCachePath(), relativePath) : (location != TalrolinStream_private.LocationType.AssetBuiltWin ? relativePath : Path.Combine(GameApplication.Instance.RootPath, "Build/win/Data", relativePath));
    }
  }
} // namespace Ixtarex.Engine
