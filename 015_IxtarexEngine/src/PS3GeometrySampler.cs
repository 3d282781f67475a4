/*
 * Wraps a native geometry sampler for managed code. InitSelf stores a handle, and
 * INativeReference.Self exposes it. Dispose or IDisposable.Dispose runs Dispose2 once, which
 * raises Disposing and then destructs the native object only if this wrapper owns it. The static
 * helpers take an explicit sampler pointer, not the stored handle. They read or set its vertex
 * attribute and mesh directly in the native library.
 */
namespace Ixtarex.Engine
{
  using System;
  using Ixtarex.Templates;
  using System.Runtime.InteropServices;

  public class PS3GeometrySampler : PS3Sampler, IDisposable, INativeReference
  {
    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void PS3GeometrySampler_Destruct(System.IntPtr self);
    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern global::glitch.video.E_VERTEX_ATTRIBUTE PS3GeometrySampler_GetVertexAttribute_private(System.IntPtr sampler);
    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void PS3GeometrySampler_SetVertexAttribute_private(System.IntPtr sampler, global::glitch.video.E_VERTEX_ATTRIBUTE attr);
    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern System.IntPtr PS3GeometrySampler_GetMesh_private(System.IntPtr sampler);
    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void PS3GeometrySampler_SetMesh_private(System.IntPtr sampler, System.IntPtr mesh);

    public PS3GeometrySampler()
      : base()
    {
    }

    public override bool Equals(object obj)
    {
      // Any two PS3GeometrySampler instances compare equal because only the type is checked, while
      // GetHashCode still returns the base hash.
      if (!(obj is PS3GeometrySampler)) return false;
      return true;
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    /// <summary>
    /// False when the native object belongs elsewhere; CloseHandle then leaves it alive and keeps
    /// self set.
    /// </summary>
    private bool autoDestroy = true;
    [TemplateIgnore(true)]
    System.IntPtr INativeReference.Self
    {
      get
      {
        // Self is zero both before InitSelf and after an owned handle is destructed, so both cases
        // throw.
        if (self == System.IntPtr.Zero)
          throw new ObjectDisposedException("Object " + this.GetType().Name + " is disposed.");

        return self;
      }
    }



    protected event System.Action Disposing;
    protected void InitSelf(System.IntPtr _self, bool autoDestroy = true)
    {
      self = _self;
      this.autoDestroy = autoDestroy;
      // An unowned handle is taken off the finalization queue, so its finalizer warning is never
      // printed.
      if (!autoDestroy)
        GC.SuppressFinalize(this);
    }

    private void CloseHandle()
    {
      if (self != System.IntPtr.Zero)
      {
        if (autoDestroy)
        {
          PS3GeometrySampler_Destruct(self);
          // Clearing self makes a later CloseHandle do nothing and makes Self throw.
          self = IntPtr.Zero;
        }
      }
    }

    void System.IDisposable.Dispose()
    {
      Dispose2(true);
      GC.SuppressFinalize(this);
    }

    public void Dispose()
    {
      ((System.IDisposable)(this)).Dispose();
    }

    [TemplateIgnore(true)]
    private System.IntPtr self = System.IntPtr.Zero;

    bool disposed = false;
    /// <summary>
    /// The disposed flag makes repeated calls do nothing. Disposing subscribers are notified only
    /// when disposing is true, but the handle is closed in either case.
    /// </summary>
    protected virtual void Dispose2(bool disposing)
    {
      if (!disposed)
      {
        if (disposing)
        {
          if (Disposing != null)
            Disposing();
        }

        CloseHandle();

        disposed = true;
      }
    }

    ~PS3GeometrySampler()
    {
      // This only logs; the native object is not destructed on this path.
      System.Console.WriteLine("WARNING: Object of type PS3GeometrySampler was not disposed");
    }

    protected static global::glitch.video.E_VERTEX_ATTRIBUTE GetVertexAttribute_private(System.IntPtr sampler)
    {
      return PS3GeometrySampler_GetVertexAttribute_private(sampler);
    }

    protected static void SetVertexAttribute_private(System.IntPtr sampler, global::glitch.video.E_VERTEX_ATTRIBUTE attr)
    {
      PS3GeometrySampler_SetVertexAttribute_private(sampler, attr);
    }

    /// <summary>
    /// Returns the raw mesh pointer without wrapping it in a managed object.
    /// </summary>
    protected static System.IntPtr GetMesh_private(System.IntPtr sampler)
    {
      return PS3GeometrySampler_GetMesh_private(sampler);
    }

    protected static void SetMesh_private(System.IntPtr sampler, System.IntPtr mesh)
    {
      PS3GeometrySampler_SetMesh_private(sampler, mesh);
    }
  }
}
