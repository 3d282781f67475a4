/*
 * Wraps a native manager of per-file databases and their cache as an engine system. The
 * constructor creates the native object and takes ownership of its handle. Every public method
 * reads Self first, marshals file names through UTF8StringMarshaler where it needs to, and calls
 * the matching native entry point. While the system exists, it listens to the application's
 * DataChanged event and releases the database for each changed file path. OnDestroy should run
 * before Dispose: a DataChanged event raised after disposal would reach ReleaseDatabase and throw
 * ObjectDisposedException.
 */
using System;
namespace Ixtarex.Engine{
	[DependsOn(typeof(GraphicsSystem))]
	[DependsOn(typeof(PerformanceOptionSystem))]
	[DependsOf(typeof(TemplateSystem))]
public class ColladaManager:ISystem, INativeReference, IDisposable
					{
					#region Constructors
					/// <summary>
					/// Set once Dispose2 has run, so further Dispose calls are ignored.
					/// </summary>
					private bool disposed=false;
					/// <summary>
					/// Creates the native object at once, so the manager can be used as soon as it
					/// is constructed.
					/// </summary>
					[Ixtarex.Util.PreserveAttribute]
					public ColladaManager()
					{
					ConstructNative();
					}
					/// <summary>
					/// Virtual so a subclass can create its native object another way; the override
					/// must still call InitSelf, or every later call through Self throws
					/// ObjectDisposedException.
					/// </summary>
					protected virtual void ConstructNative()
					{
					InitSelf(ColladaManager_Construct(), true);
					}
					/// <summary>
					/// Returns a new native object; InitSelf marks it as owned, so it is later
					/// passed to ColladaManager_Destruct.
					/// </summary>
					[System.Runtime.InteropServices.DllImportAttribute("nativeengine", EntryPoint = "ColladaManager_Construct", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
					static extern IntPtr ColladaManager_Construct();
					#endregion
					#region Destructors
					[System.Runtime.InteropServices.DllImportAttribute("nativeengine", EntryPoint = "ColladaManager_Destruct", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
					static extern void ColladaManager_Destruct(IntPtr self);
					#endregion
					#region Static
					#endregion
					#region Functions
					/// <summary>
					/// The overloads map to numbered native names: GetDatabase with or without a
					/// factory pointer, ReleaseDatabase with or without forceRemoveFromCache, and
					/// ReleaseAllDatabases with or without clearAllDatabase. Bool arguments and the
					/// IsCacheActivated result are marshaled as one byte (I1).
					/// </summary>
					[System.Runtime.InteropServices.DllImportAttribute("nativeengine", EntryPoint = "ColladaManager_GetDatabase", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
					static extern IntPtr ColladaManager_GetDatabase(IntPtr self, string fileName, IntPtr factory);
					[System.Runtime.InteropServices.DllImportAttribute("nativeengine", EntryPoint = "ColladaManager_GetDatabase0", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
					static extern IntPtr ColladaManager_GetDatabase0(IntPtr self, string fileName);
					[System.Runtime.InteropServices.DllImportAttribute("nativeengine", EntryPoint = "ColladaManager_ReleaseDatabase", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
					static extern void ColladaManager_ReleaseDatabase(IntPtr self, string fileName);
					[System.Runtime.InteropServices.DllImportAttribute("nativeengine", EntryPoint = "ColladaManager_ReleaseDatabase0", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
					static extern void ColladaManager_ReleaseDatabase0(IntPtr self, string fileName, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I1)] bool forceRemoveFromCache);
					[System.Runtime.InteropServices.DllImportAttribute("nativeengine", EntryPoint = "ColladaManager_ReleaseAllDatabases", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
					static extern void ColladaManager_ReleaseAllDatabases(IntPtr self);
					[System.Runtime.InteropServices.DllImportAttribute("nativeengine", EntryPoint = "ColladaManager_ReleaseAllDatabases0", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
					static extern void ColladaManager_ReleaseAllDatabases0(IntPtr self, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I1)] bool clearAllDatabase);
					[System.Runtime.InteropServices.DllImportAttribute("nativeengine", EntryPoint = "ColladaManager_KeepInCache", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
					static extern void ColladaManager_KeepInCache(IntPtr self, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I1)] bool keep);
					[System.Runtime.InteropServices.DllImportAttribute("nativeengine", EntryPoint = "ColladaManager_IsCacheActivated", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
					[return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I1)]
					static extern bool ColladaManager_IsCacheActivated(IntPtr self);

					/// <summary>
					/// The handler stays subscribed for the system's lifetime; OnDestroy removes
					/// the same delegate.
					/// </summary>
					void ISystem.OnCreate()
					{
					GameApplication.Instance.DataChanged += FileSystem_DataChanged;
					}
					void ISystem.OnDestroy()
					{
					GameApplication.Instance.DataChanged -= FileSystem_DataChanged;
					}
					/// <summary>
					/// No per-frame work.
					/// </summary>
					void ISystem.OnUpdate(double dt)
					{
					}
					/// <summary>
					/// Releases the database for the changed file through the one-argument
					/// ReleaseDatabase, without a forceRemoveFromCache flag.
					/// </summary>
					private void FileSystem_DataChanged(object sender, GameApplication.DataChangedEventArgs e)
					{
					ReleaseDatabase(e.FilePath);
					}

					/// <summary>
					/// Looks up the database for fileName and passes factory straight to native
					/// code; the result is a raw native pointer that this wrapper neither tracks
					/// nor frees. Self is read first, so a disposed manager throws before any
					/// buffer is allocated.
					/// </summary>
					public IntPtr GetDatabase(string fileName, IntPtr factory)
					{
					IntPtr selfPtr = ((INativeReference)this).Self;
					// The file name is encoded to UTF-8 and read back with PtrToStringAnsi when
					// the pointer is non-zero; that string goes to native code, and the buffer is
					// released after the call.
					IntPtr fileNamePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(fileName);
					if (fileNamePtr != IntPtr.Zero)
					{
					fileName = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(fileNamePtr);
					}
					IntPtr database = ColladaManager_GetDatabase(selfPtr, fileName, factory);
					UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(fileNamePtr);
					return database;
					}
					/// <summary>
					/// Same lookup, through the native entry point that takes no factory argument.
					/// </summary>
					public IntPtr GetDatabase(string fileName)
					{
					IntPtr selfPtr = ((INativeReference)this).Self;
					IntPtr fileNamePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(fileName);
					if (fileNamePtr != IntPtr.Zero)
					{
					fileName = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(fileNamePtr);
					}
					IntPtr database = ColladaManager_GetDatabase0(selfPtr, fileName);
					UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(fileNamePtr);
					return database;
					}
					/// <summary>
					/// DataChanged uses this overload, which maps to the native entry point without
					/// a cache flag.
					/// </summary>
					public void ReleaseDatabase(string fileName)
					{
					IntPtr selfPtr = ((INativeReference)this).Self;
					IntPtr fileNamePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(fileName);
					if (fileNamePtr != IntPtr.Zero)
					{
					fileName = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(fileNamePtr);
					}
					ColladaManager_ReleaseDatabase(selfPtr, fileName);
					UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(fileNamePtr);
					}
					/// <summary>
					/// Same release, with forceRemoveFromCache passed on as a one-byte bool.
					/// </summary>
					public void ReleaseDatabase(string fileName, bool forceRemoveFromCache)
					{
					IntPtr selfPtr = ((INativeReference)this).Self;
					IntPtr fileNamePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(fileName);
					if (fileNamePtr != IntPtr.Zero)
					{
					fileName = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(fileNamePtr);
					}
					ColladaManager_ReleaseDatabase0(selfPtr, fileName, forceRemoveFromCache);
					UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(fileNamePtr);
					}
					/// <summary>
					/// No strings to marshal here, so the handle goes straight to the native call;
					/// a disposed manager throws from Self.
					/// </summary>
					public void ReleaseAllDatabases()
					{
					ColladaManager_ReleaseAllDatabases(((INativeReference)this).Self);
					}
					public void ReleaseAllDatabases(bool clearAllDatabase)
					{
					ColladaManager_ReleaseAllDatabases0(((INativeReference)this).Self, clearAllDatabase);
					}
					public void KeepInCache(bool keep)
					{
					ColladaManager_KeepInCache(((INativeReference)this).Self, keep);
					}
					/// <summary>
					/// The one-byte native result is read back as a managed bool.
					/// </summary>
					public bool IsCacheActivated()
					{
					return ColladaManager_IsCacheActivated(((INativeReference)this).Self);
					}
					#endregion
					#region Properties
					#endregion
					#region Events/Delegates
					#endregion
					#region Fields
					/// <summary>
					/// Native handle; zero means not yet set or already released.
					/// </summary>
					[Ixtarex.Templates.TemplateIgnoreAttribute( true )]
					private IntPtr self = IntPtr.Zero;
					[Ixtarex.Templates.TemplateIgnoreAttribute( true )]
					IntPtr INativeReference.Self
					{
					// A zero handle is reported as disposed, so every method that reads Self
					// throws ObjectDisposedException after CloseHandle.
					get
					{
						if (this.self == IntPtr.Zero)
						{
					throw new ObjectDisposedException("Object "+GetType().Name+" is disposed.");
						}
						return self;
					}
					}
					/// <summary>
					/// Raised only on an explicit Dispose and before CloseHandle, while the handle
					/// is still valid.
					/// </summary>
					protected event Action Disposing;
					/// <summary>
					/// The constructor passes true, so this manager owns its handle; with false the
					/// handle would never be destructed and the finalizer would be suppressed.
					/// </summary>
					protected void InitSelf(IntPtr _self, bool autoDestroy=true)
					{
					self=_self;
					this.autoDestroy=autoDestroy;
					if (!this.autoDestroy)
					{
					GC.SuppressFinalize(this);
					}
					}
					/// <summary>
					/// Destructs only a non-zero, owned handle, then zeros self so that later calls
					/// fail through Self.
					/// </summary>
					private void CloseHandle()
					{
					        if(this.self != IntPtr.Zero && this.autoDestroy == true)
					        {
					    ColladaManager_Destruct(self);
					    this.self = IntPtr.Zero;
					    }
					}
					/// <summary>
					/// Runs the cleanup once and suppresses the finalizer, so no warning is printed
					/// after a proper Dispose.
					/// </summary>
					void IDisposable.Dispose()
					{
					Dispose2(disposing : true);
					GC.SuppressFinalize(this);
					}
					public void Dispose()
					{
					((IDisposable)this).Dispose();
					}
					/// <summary>
					/// Guarded by the disposed flag; the Disposing event fires only when disposing
					/// is true, while CloseHandle runs in both cases.
					/// </summary>
					protected virtual void Dispose2(bool disposing)
					{
					if (!this.disposed)
					{
					if (disposing)
					{
					Action action = this.Disposing;
					if (action != null)
					{
					action();
					}
					}
					    CloseHandle();
					disposed = true;
					}
					}
					/// <summary>
					/// Only logs; it calls neither Dispose2 nor CloseHandle, so the native object
					/// of a manager that was never disposed is not destructed here.
					/// </summary>
					~ColladaManager()
					{
					// Do not re-create Dispose clean-up code here.
					// Finalizer. Dispose() must be called manually!
					System.Console.WriteLine("WARNING: Object of type ColladaManager was not disposed");
					}
					/// <summary>
					/// Ownership defaults to true until InitSelf states otherwise.
					/// </summary>
					private bool autoDestroy = true;
					#endregion
}
}
