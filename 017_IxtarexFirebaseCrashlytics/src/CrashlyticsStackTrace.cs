/*
 * Wraps two objects from the NativeFirebaseCrashlytics library, each held through a native handle
 * in the private field self. A CrashlyticsStackTrace is built with a capacity and filled through
 * SetEntry, and it exposes Count and Ptr. NativeRef passes Ptr to a new CrashlyticsStackTraceRef,
 * which constructs a second native object from that pointer. Both classes share one lifetime
 * pattern: InitSelf stores the handle, Dispose runs any Disposing handlers and then destructs the
 * native object once, and the Self accessor throws ObjectDisposedException once the handle has
 * been cleared.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Templates;

namespace Ixtarex.Firebase.Crashlytics
{

/// <summary>
/// Holds a native object built from a raw pointer and lets callers read or replace that pointer
/// through NativePtr.
/// </summary>
public class CrashlyticsStackTraceRef : IDisposable, Ixtarex.Engine.INativeReference {

	/// <summary>
	/// Zero means no native object is held, either not yet set or already destructed by
	/// CloseHandle.
	/// </summary>
	[TemplateIgnore(true)]
	private IntPtr self;

	[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
	private static extern void CrashlyticsStackTraceRef_Destruct(IntPtr self);

	/// <summary>
	/// Every native call in this class reads the handle here, so using a disposed wrapper throws
	/// instead of passing a zero pointer to native code.
	/// </summary>
	[TemplateIgnore(true)]
	IntPtr Ixtarex.Engine.INativeReference.Self {
		get {
			if (self == IntPtr.Zero) {
				throw new System.ObjectDisposedException ("Object " + this.GetType().Name + " is disposed.");
			}
			return self;
		}
	}

	private bool disposed;
	protected event System.Action Disposing;
	private bool autoDestroy = true;

	/// <summary>
	/// With autoDestroy false the wrapper never destructs the handle in CloseHandle, and the
	/// finalizer is suppressed so no warning is printed.
	/// </summary>
	protected void InitSelf(IntPtr _self, bool autoDestroy = true)
	{
		self = _self;
		this.autoDestroy = autoDestroy;
		if (!autoDestroy) {
			System.GC.SuppressFinalize (this);
		}
	}

	private void CloseHandle() {
		// don't self delete if IntPtr is marshaled as member of a parent object
		// when the parent object is deleted, it also deletes the IntPtr member
		if (self != IntPtr.Zero && autoDestroy) {
			CrashlyticsStackTraceRef_Destruct (self);
			self = IntPtr.Zero;
		}
	}

	/// <summary>
	/// Suppressing finalization after an explicit dispose keeps the finalizer's not-disposed
	/// warning from firing.
	/// </summary>
	void IDisposable.Dispose ()
	{
		Dispose2(true);
		System.GC.SuppressFinalize (this);
	}

	public void Dispose() {
		((IDisposable)this).Dispose ();
	}

	/// <summary>
	/// The disposed flag makes a second Dispose a no-op. Disposing handlers run only when disposing
	/// is true, while CloseHandle runs in either case.
	/// </summary>
	protected virtual void Dispose2(bool disposing)
	{
		if (!disposed) {
			if (disposing) {
				if (Disposing != null) {
					Disposing();
				}
			}
			CloseHandle ();
			disposed = true;
		}
	}

	/// <summary>
	/// The finalizer only prints a warning and does not call Dispose2, so the native object of a
	/// wrapper that is never disposed is not destructed here.
	/// </summary>
	~CrashlyticsStackTraceRef() {
		System.Console.WriteLine("WARNING: Object of type CrashlyticsStackTraceRef was not disposed");
	}

	[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
	private static extern IntPtr CrashlyticsStackTraceRef_Construct(IntPtr ptr);

	/// <summary>
	/// The native constructor receives ptr unchanged, and the returned handle is stored with
	/// autoDestroy left true.
	/// </summary>
	public CrashlyticsStackTraceRef(IntPtr ptr) {
		ConstructNative (ptr);
	}

	[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
	private static extern IntPtr CrashlyticsStackTraceRef_GetNativePtr(IntPtr self);
	[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
	private static extern void CrashlyticsStackTraceRef_SetNativePtr(IntPtr self, IntPtr ptr);

	protected virtual void ConstructNative(IntPtr ptr)
	{
		IntPtr _self = CrashlyticsStackTraceRef_Construct(ptr);
		InitSelf(_self);
	}

	/// <summary>
	/// Both accessors go through Self, so they throw once the wrapper is disposed.
	/// </summary>
	public IntPtr NativePtr {
		get {
			return CrashlyticsStackTraceRef_GetNativePtr (((Ixtarex.Engine.INativeReference)this).Self);
		}
		set {
			CrashlyticsStackTraceRef_SetNativePtr (((Ixtarex.Engine.INativeReference)this).Self, value);
		}
	}

}

/// <summary>
/// Owns a native stack trace sized by the capacity given to the constructor, with entries written
/// by index.
/// </summary>
public class CrashlyticsStackTrace : IDisposable, Ixtarex.Engine.INativeReference {

	[TemplateIgnore(true)]
	private IntPtr self;

	[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
	private static extern void CrashlyticsStackTrace_Destruct(IntPtr self);

	[TemplateIgnore(true)]
	IntPtr Ixtarex.Engine.INativeReference.Self {
		get {
			if (self == IntPtr.Zero) {
				throw new System.ObjectDisposedException ("Object " + this.GetType().Name + " is disposed.");
			}
			return self;
		}
	}

	private bool disposed;
	protected event System.Action Disposing;
	private bool autoDestroy = true;

	protected void InitSelf(IntPtr _self, bool autoDestroy = true)
	{
		self = _self;
		this.autoDestroy = autoDestroy;
		if (!autoDestroy) {
			System.GC.SuppressFinalize (this);
		}
	}

	private void CloseHandle() {
		// don't self delete if IntPtr is marshaled as member of a parent object
		// when the parent object is deleted, it also deletes the IntPtr member
		if (self != IntPtr.Zero && autoDestroy) {
			CrashlyticsStackTrace_Destruct (self);
			self = IntPtr.Zero;
		}
	}

	void IDisposable.Dispose ()
	{
		Dispose2(true);
		System.GC.SuppressFinalize (this);
	}

	public void Dispose() {
		((IDisposable)this).Dispose ();
	}

	protected virtual void Dispose2(bool disposing)
	{
		if (!disposed) {
			if (disposing) {
				if (Disposing != null) {
					Disposing();
				}
			}
			CloseHandle ();
			disposed = true;
		}
	}

	~CrashlyticsStackTrace() {
		System.Console.WriteLine("WARNING: Object of type CrashlyticsStackTrace was not disposed");
	}

	[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
	private static extern IntPtr CrashlyticsStackTrace_Construct(int capacity);

	public CrashlyticsStackTrace(int capacity) {
		ConstructNative (capacity);
	}

	[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
	private static extern void CrashlyticsStackTrace_SetEntry(IntPtr self, int index, string klass, string method, string file, int line);
	[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
	private static extern int CrashlyticsStackTrace_GetCount(IntPtr self);
	[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
	private static extern IntPtr CrashlyticsStackTrace_GetPtr(IntPtr self);

	/// <summary>
	/// Each read calls Ptr and builds a new CrashlyticsStackTraceRef that owns its own native
	/// handle, so the caller must dispose every instance it gets.
	/// </summary>
	public CrashlyticsStackTraceRef NativeRef {
		get {
			return new CrashlyticsStackTraceRef(Ptr);
		}
	}

	protected virtual void ConstructNative(int capacity)
	{
		IntPtr _self = CrashlyticsStackTrace_Construct(capacity);
		InitSelf(_self);
	}

	/// <summary>
	/// Each string is marshaled to a native buffer through UTF8StringMarshaler. When that returns a
	/// non-zero pointer, the managed string is replaced by the buffer read back with
	/// PtrToStringAnsi, and the resulting strings are passed to the native setter.
	/// </summary>
	public void SetEntry(int index, string klass, string method, string file, int line) {
		IntPtr _self = ((Ixtarex.Engine.INativeReference)this).Self;
		IntPtr nativeKlass = Ixtarex.Engine.UTF8StringMarshaler.GetInstance ("empty").MarshalManagedToNative (klass);
		if (nativeKlass != IntPtr.Zero) {
			klass = Marshal.PtrToStringAnsi (nativeKlass);
		}
		IntPtr nativeMethod = Ixtarex.Engine.UTF8StringMarshaler.GetInstance ("empty").MarshalManagedToNative (method);
		if (nativeMethod != IntPtr.Zero) {
			method = Marshal.PtrToStringAnsi (nativeMethod);
		}
		IntPtr nativeFile = Ixtarex.Engine.UTF8StringMarshaler.GetInstance ("empty").MarshalManagedToNative (file);
		if (nativeFile != IntPtr.Zero) {
			file = Marshal.PtrToStringAnsi (nativeFile);
		}
		// The three native buffers stay allocated until this call returns and are freed only
		// afterwards.
		CrashlyticsStackTrace_SetEntry (_self, index, klass, method, file, line);
		Ixtarex.Engine.UTF8StringMarshaler.GetInstance ("empty").CleanUpNativeData (nativeKlass);
		Ixtarex.Engine.UTF8StringMarshaler.GetInstance ("empty").CleanUpNativeData (nativeMethod);
		Ixtarex.Engine.UTF8StringMarshaler.GetInstance ("empty").CleanUpNativeData (nativeFile);
	}

	/// <summary>
	/// The count is read from the native object on each access rather than stored in managed code.
	/// </summary>
	public int Count {
		get {
			return CrashlyticsStackTrace_GetCount (((Ixtarex.Engine.INativeReference)this).Self);
		}
	}

	public IntPtr Ptr {
		get {
			return CrashlyticsStackTrace_GetPtr (((Ixtarex.Engine.INativeReference)this).Self);
		}
	}

}
}
