/*
 * Wraps a native image sampler and keeps a managed copy of its image path. Bind first runs the
 * base binding. With init it then reads the path from the native side; without it, it pushes the
 * cached path back. The Path setter updates the cache and writes through at once. Strings cross
 * the boundary through UTF8StringMarshaler. Handle ownership and disposal use the InitSelf,
 * Dispose2 and CloseHandle pattern, where only an owned handle is destructed.
 */
namespace Ixtarex.Engine
{
  using System;
  using Ixtarex.Templates;
  using System.Runtime.InteropServices;

  public class PS3ImageSampler : PS3Sampler, IDisposable, INativeReference
  {
    /// <summary>
    /// The cached path stays null until Bind with init true or the Path setter assigns it.
    /// </summary>
    private string m_imagePath;

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void PS3ImageSampler_Destruct(System.IntPtr self);
    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern System.IntPtr PS3ImageSampler_GetImagePath_private(System.IntPtr sampler);
    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool PS3ImageSampler_SetImagePath_private(System.IntPtr sampler, System.String path);

    public PS3ImageSampler()
      : base()
    {
    }

    public override void Bind(System.IntPtr glitchSampler, bool init)
    {
      // The base binding runs first, and the path transfer below then goes through Handle.
      base.Bind(glitchSampler, init);
      
      if (init)
      {
        m_imagePath = GetImagePath_private(Handle);
      }
      else
      {
        // Without init, the cached path is written to the native sampler, even when it is null,
        // and the native result is ignored.
        SetImagePath_private(Handle, m_imagePath);
      }

    }

    public override bool Equals(object obj)
    {
      // Any two PS3ImageSampler instances compare equal because only the type is checked.
      if (!(obj is PS3ImageSampler)) return false;
      return true;
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    public string Path
    {
      get
      {
        return m_imagePath;
      }
      set
      {
        m_imagePath = value;
        // The native result is discarded, so a path the native side rejects still stays cached and
        // is returned by the getter.
        SetImagePath_private(Handle, m_imagePath);
      }
    }

    private bool autoDestroy = true;
    [TemplateIgnore(true)]
    System.IntPtr INativeReference.Self
    {
      get
      {
        // Self is zero before InitSelf and after an owned handle is destructed, so both cases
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
      // An unowned handle skips finalization, so its warning is never printed.
      if (!autoDestroy)
        GC.SuppressFinalize(this);
    }

    private void CloseHandle()
    {
      if (self != System.IntPtr.Zero)
      {
        if (autoDestroy)
        {
          PS3ImageSampler_Destruct(self);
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
    /// This runs once; Disposing fires only for explicit disposal, and the handle is closed either
    /// way.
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

    ~PS3ImageSampler()
    {
      // This only logs; the native object is not destructed here.
      System.Console.WriteLine("WARNING: Object of type PS3ImageSampler was not disposed");
    }

    protected static System.String GetImagePath_private(System.IntPtr sampler)
    {
      return (System.String)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PS3ImageSampler_GetImagePath_private(sampler));
    }

    protected static bool SetImagePath_private(System.IntPtr sampler, System.String path)
    {
      System.IntPtr pathPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(path);
      // When the buffer exists, its bytes are read back with PtrToStringAnsi, and that string is
      // what the native call receives. A zero pointer keeps the original string.
      path = pathPtr == System.IntPtr.Zero ? path : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(pathPtr);
      bool result = PS3ImageSampler_SetImagePath_private(sampler, path);
      // The temporary buffer is released after the call; the string already passed was copied out
      // of it.
      UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(pathPtr);
      return result;
    }
  }
}
