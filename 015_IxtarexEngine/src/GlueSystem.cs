/*
 * Wraps a native engine system that the host drives through ISystem. OnCreate runs native
 * initialisation, OnUpdate forwards each update's time step narrowed to float, and OnDestroy does
 * nothing, which leaves native teardown to Dispose. The constructor allocates the native object at
 * once, and SetCRMConfig_internal passes it a configuration string and two flags. Handle lifetime
 * follows the same Self/InitSelf/Dispose2 pattern, where a zero pointer marks a released object.
 */
namespace Ixtarex.Engine
{
using System;
using System.Runtime.InteropServices;
using Ixtarex.Templates;
using Ixtarex.Util;
[DependsOn(typeof(Ixtarex.Engine.FileSystemManager))]
public class GlueSystem : System.IDisposable , INativeReference, ISystem
{

	[TemplateIgnore(true)]
	private System.IntPtr self;
	private bool disposed = false;
	[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
	private static extern void GlueSystem_Destruct(System.IntPtr self);

	[TemplateIgnore(true)]
	System.IntPtr INativeReference.Self
	{ 
		get
		{
			if (self == System.IntPtr.Zero)
			{
				throw new System.ObjectDisposedException("Object " + GetType().Name + " is disposed.");
			}

			return self;
		}
	}

	protected event System.Action Disposing;

	protected void InitSelf(System.IntPtr _self, bool autoDestroy = true)
	{
		self = _self;
		this.autoDestroy = autoDestroy;
		if(!autoDestroy)
		{
			System.GC.SuppressFinalize(this);
		}
	}

	private void CloseHandle()
	{
		if (self != System.IntPtr.Zero && autoDestroy)
		{
			GlueSystem_Destruct(self);
			self = System.IntPtr.Zero;		
		}
	}

	void System.IDisposable.Dispose() {
		Dispose2(true);
		System.GC.SuppressFinalize(this);
	}
	
	public void Dispose()
	{
		((System.IDisposable)this).Dispose();
	}

	protected virtual void Dispose2(bool disposing)
	{
		if(!disposed)
		{
			if(disposing)
			{
				var handler = Disposing;
				if(handler != null) handler();
			}

			CloseHandle();
			disposed = true;
		}
	}

	~GlueSystem()
	{
		System.Console.WriteLine("WARNING: Object of type GlueSystem was not disposed");
	}



	[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
	private static extern System.IntPtr GlueSystem_Construct();
	private bool autoDestroy = true;
	[Preserve]
	public GlueSystem()
	{
		// Calls a virtual method from the constructor, so an override runs before any derived
		// constructor body and sees derived fields still at their defaults.
		ConstructNative();
	}

	protected virtual void ConstructNative()
	{
		InitSelf(GlueSystem_Construct(), true);
	}
	[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
	private static extern void GlueSystem_Init_private(System.IntPtr self);

	protected void Init_private()
	{
		GlueSystem_Init_private(((INativeReference)(this)).Self);
	}

	[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
	private static extern void GlueSystem_Update_private(System.IntPtr self, float dt);

	protected void Update_private(float dt)
	{
		GlueSystem_Update_private(((INativeReference)(this)).Self, dt);
	}

	void ISystem.OnCreate()
	{
		Init_private();
	}

	void ISystem.OnUpdate(double dt)
	{
		// The cast narrows double to float, so time steps lose precision beyond about seven
		// significant digits.
		Update_private((float)dt);
	}

	void ISystem.OnDestroy()
	{
	}

	[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
	private static extern void GlueSystem_SetCRMConfig_internal(System.IntPtr self, string newCRMConfig, [MarshalAs(UnmanagedType.U1)] bool hasAds, [MarshalAs(UnmanagedType.U1)] bool hasBanners);

	public void SetCRMConfig_internal(string newCRMConfig, [MarshalAs(UnmanagedType.U1)] bool hasAds, [MarshalAs(UnmanagedType.U1)] bool hasBanners)
	{
		// Read first so that a disposed object throws before any native string memory is
		// allocated.
		var selfPtr = ((INativeReference)(this)).Self;
		var nativeConfig = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(newCRMConfig);
		// When the marshaler returns a non-zero pointer, the string is read back from it as ANSI
		// and that copy is what the native call receives; a zero pointer leaves the original
		// string unchanged.
		newCRMConfig = nativeConfig == System.IntPtr.Zero ? newCRMConfig : Marshal.PtrToStringAnsi(nativeConfig);
		GlueSystem_SetCRMConfig_internal(selfPtr, newCRMConfig, hasAds, hasBanners);
		// Frees the buffer from the first marshaling step; it is reached only when the native call
		// returns without throwing.
		UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeConfig);
	}
}
}
