/*
 * Holds one native object for its managed lifetime. The constructor stores the pointer returned by
 * the native Construct call, and by default Dispose destroys it once and zeroes the field. Any
 * later access through Self then throws ObjectDisposedException.
 */
namespace Ixtarex.Engine
{
using System;
using System.Runtime.InteropServices;
using Ixtarex.Templates;
/// <summary>
/// Owns a native scope object; the public constructor creates it through ConstructNative.
/// </summary>
public class TalrolinMirrorThreadScope : System.IDisposable , INativeReference
{

	[TemplateIgnore(true)]
	private System.IntPtr self;
	private bool disposed = false;
	[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
	private static extern void TalrolinMirrorThreadScope_Destruct(System.IntPtr self);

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
			TalrolinMirrorThreadScope_Destruct(self);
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

	/// <summary>
	/// Repeat calls do nothing once disposed is set; the Disposing event fires only on explicit
	/// disposal, before the native destroy.
	/// </summary>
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

	/// <summary>
	/// Skipped once Dispose, or InitSelf with autoDestroy false, suppresses it; otherwise it only
	/// logs and leaves the native object in place.
	/// </summary>
	~TalrolinMirrorThreadScope()
	{
		System.Console.WriteLine("WARNING: Object of type TalrolinMirrorThreadScope was not disposed");
	}



	[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
	private static extern System.IntPtr TalrolinMirrorThreadScope_Construct();
	private bool autoDestroy = true;
	/// <summary>
	/// Overrides run from the base constructor, before the derived constructor body, and must call
	/// InitSelf or Self will throw.
	/// </summary>
	protected virtual void ConstructNative()
	{
		InitSelf(TalrolinMirrorThreadScope_Construct(), true);
	}
	public TalrolinMirrorThreadScope()
	{
		ConstructNative();
	}
}
}
