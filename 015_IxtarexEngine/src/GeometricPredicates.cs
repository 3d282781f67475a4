/*
 * Exposes four static tests that take Vector2 or Vector3 points, pass their addresses to the
 * native engine and return its double result, alongside the shared native-handle lifetime code.
 * The static constructor runs the native Init before any static member is used. Instances hold a
 * native pointer set through InitSelf, Dispose releases it once through CloseHandle, and the Self
 * property refuses access after that.
 */
namespace Ixtarex.Engine
{
using System;
using System.Runtime.InteropServices;
using Ixtarex.Templates;
public class GeometricPredicates : System.IDisposable , INativeReference
{

	[TemplateIgnore(true)]
	private System.IntPtr self;
	private bool disposed = false;
	[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
	private static extern void GeometricPredicates_Destruct(System.IntPtr self);

	[TemplateIgnore(true)]
	System.IntPtr INativeReference.Self
	{ 
		get
		{
			// A zero pointer means the handle was released by CloseHandle or never set, so native
			// calls routed through Self fail with ObjectDisposedException instead of receiving a
			// null pointer.
			if (self == System.IntPtr.Zero)
			{
				throw new System.ObjectDisposedException("Object " + GetType().Name + " is disposed.");
			}

			return self;
		}
	}

	protected event System.Action Disposing;

	/// <summary>
	/// With autoDestroy false the native object is owned elsewhere: finalization is suppressed, so
	/// no warning prints, and CloseHandle neither destroys it nor zeroes self, which leaves Self
	/// usable after Dispose.
	/// </summary>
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
			GeometricPredicates_Destruct(self);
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
	/// The disposed flag makes repeat calls no-ops. Disposing is raised only when disposing is
	/// true, and it is raised from a local copy so an unsubscribe between the check and the call
	/// cannot null it.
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
	/// Only prints a warning; the native object is released only through Dispose, which suppresses
	/// this finalizer.
	/// </summary>
	~GeometricPredicates()
	{
		System.Console.WriteLine("WARNING: Object of type GeometricPredicates was not disposed");
	}


	private bool autoDestroy = true;
	[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
	private static extern void GeometricPredicates_Init();

	public static void Init()
	{
		GeometricPredicates_Init();
	}

	[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
	private static extern double GeometricPredicates_Orient2D(System.IntPtr pa, System.IntPtr pb, System.IntPtr pc);

	public static double Orient2D(Ixtarex.Engine.Vector2 pa, Ixtarex.Engine.Vector2 pb, Ixtarex.Engine.Vector2 pc)
	{
		unsafe
		{
		// The parameters are by-value copies in this frame, so their addresses are valid only
		// while the native call runs and must not be kept by the native side.
		var paPtr = (System.IntPtr)(&pa);
		var pbPtr = (System.IntPtr)(&pb);
		var pcPtr = (System.IntPtr)(&pc);
		return GeometricPredicates_Orient2D(paPtr, pbPtr, pcPtr);
		}
	}
	[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
	private static extern double GeometricPredicates_Orient3D(System.IntPtr pa, System.IntPtr pb, System.IntPtr pc, System.IntPtr pd);

	public static double Orient3D(Ixtarex.Engine.Vector3 pa, Ixtarex.Engine.Vector3 pb, Ixtarex.Engine.Vector3 pc, Ixtarex.Engine.Vector3 pd)
	{
		unsafe
		{
		var paPtr = (System.IntPtr)(&pa);
		var pbPtr = (System.IntPtr)(&pb);
		var pcPtr = (System.IntPtr)(&pc);
		var pdPtr = (System.IntPtr)(&pd);
		return GeometricPredicates_Orient3D(paPtr, pbPtr, pcPtr, pdPtr);
		}
	}
	[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
	private static extern double GeometricPredicates_InCircle(System.IntPtr pa, System.IntPtr pb, System.IntPtr pc, System.IntPtr pd);

	public static double InCircle(Ixtarex.Engine.Vector2 pa, Ixtarex.Engine.Vector2 pb, Ixtarex.Engine.Vector2 pc, Ixtarex.Engine.Vector2 pd)
	{
		unsafe
		{
		var paPtr = (System.IntPtr)(&pa);
		var pbPtr = (System.IntPtr)(&pb);
		var pcPtr = (System.IntPtr)(&pc);
		var pdPtr = (System.IntPtr)(&pd);
		return GeometricPredicates_InCircle(paPtr, pbPtr, pcPtr, pdPtr);
		}
	}
	[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
	private static extern double GeometricPredicates_InSphere(System.IntPtr pa, System.IntPtr pb, System.IntPtr pc, System.IntPtr pd, System.IntPtr pe);

	public static double InSphere(Ixtarex.Engine.Vector3 pa, Ixtarex.Engine.Vector3 pb, Ixtarex.Engine.Vector3 pc, Ixtarex.Engine.Vector3 pd, Ixtarex.Engine.Vector3 pe)
	{
		unsafe
		{
		var paPtr = (System.IntPtr)(&pa);
		var pbPtr = (System.IntPtr)(&pb);
		var pcPtr = (System.IntPtr)(&pc);
		var pdPtr = (System.IntPtr)(&pd);
		var pePtr = (System.IntPtr)(&pe);
		return GeometricPredicates_InSphere(paPtr, pbPtr, pcPtr, pdPtr, pePtr);
		}
	}
	/// <summary>
	/// The runtime runs this once, before the first static call, so native Init always precedes the
	/// first predicate.
	/// </summary>
	static GeometricPredicates()
	{
		GeometricPredicates.Init();
	}
}
}
