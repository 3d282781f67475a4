/*
 * Exposes native memory statistics through static queries: a total allocation figure, several VRAM
 * figures split by kind, and two text reports. Integer results are returned exactly as the native
 * library gives them, while the two reports come back as native string pointers that
 * UTF8StringMarshaler turns into managed strings. The queries read no instance state, so they work
 * without creating or keeping a MemoryMonitor; the instance members only manage an optional native
 * pointer released once through Dispose.
 */
using System;
using System.Runtime.InteropServices;
namespace Ixtarex.Engine
{
	public class MemoryMonitor : IDisposable, INativeReference
	{
		#region Native imports
		[DllImport("nativeengine", EntryPoint = "MemoryMonitor_Destruct", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MemoryMonitor_Destruct(IntPtr self);

		[DllImport("nativeengine", EntryPoint = "MemoryMonitor_GetMemoryTestResult", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr MemoryMonitor_GetMemoryTestResult();

		[DllImport("nativeengine", EntryPoint = "MemoryMonitor_GetTotalMemoryAllocated", CallingConvention = CallingConvention.Cdecl)]
		private static extern Int32 MemoryMonitor_GetTotalMemoryAllocated();

		[DllImport("nativeengine", EntryPoint = "MemoryMonitor_GetTextureVRAMByFile", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr MemoryMonitor_GetTextureVRAMByFile();

		[DllImport("nativeengine", EntryPoint = "MemoryMonitor_GetBufferVRAM", CallingConvention = CallingConvention.Cdecl)]
		private static extern Int32 MemoryMonitor_GetBufferVRAM();

		[DllImport("nativeengine", EntryPoint = "MemoryMonitor_GetTextureVRAM", CallingConvention = CallingConvention.Cdecl)]
		private static extern Int32 MemoryMonitor_GetTextureVRAM();

		[DllImport("nativeengine", EntryPoint = "MemoryMonitor_GetRenderBufferVRAM", CallingConvention = CallingConvention.Cdecl)]
		private static extern Int32 MemoryMonitor_GetRenderBufferVRAM();

		[DllImport("nativeengine", EntryPoint = "MemoryMonitor_GetMSAAVRAM", CallingConvention = CallingConvention.Cdecl)]
		private static extern Int32 MemoryMonitor_GetMSAAVRAM();

		#endregion
		#region Fields

		[Ixtarex.Templates.TemplateIgnore(true)]		// MemoryMonitor* this-- Pointer to native data
		private IntPtr self;

		private bool disposed = false;

		IntPtr INativeReference.Self
		{
			[Ixtarex.Templates.TemplateIgnore(true)]
			get
			{
				if (self == IntPtr.Zero)
					throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				return self;
			}
		}

		#endregion
		#region Constructors
		protected event Action Disposing = delegate {};
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
				GC.SuppressFinalize(this);
		}
		#endregion
		#region Destructors

		private void CloseHandle()
		{
			// Leaves self nonzero when autoDestroy is false, so Self keeps returning the borrowed
			// pointer even after Dispose.
			if (self != IntPtr.Zero && autoDestroy)
			{
				MemoryMonitor_Destruct(self);
				self = IntPtr.Zero;
			}
		}

		void IDisposable.Dispose()
		{
			Dispose2(true);
			GC.SuppressFinalize(this);
		}

		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}

		protected virtual void Dispose2(bool disposing)
		{
			// disposed is set even when CloseHandle skipped the destroy call, so a second Dispose
			// never retries it.
			if (!disposed)
			{
				if (disposing)
				{
					Disposing();
				}

				CloseHandle();

				disposed = true;
			}
		}

		// use C# destructor syntax for finalization code.
		~MemoryMonitor()
		{
			System.Console.WriteLine("WARNING: Object of type MemoryMonitor was not disposed");
		}

		#endregion

		#region Static functions
		/// <summary>
		/// The native pointer is decoded by UTF8StringMarshaler and cast to string; nothing here
		/// frees that pointer afterwards.
		/// </summary>
		public static string GetMemoryTestResult()
		{
			return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(MemoryMonitor_GetMemoryTestResult());
		}

		/// <summary>
		/// The value arrives as a signed 32-bit figure with no unit conversion on this side.
		/// </summary>
		public static Int32 GetTotalMemoryAllocated()
		{
			return MemoryMonitor_GetTotalMemoryAllocated();
		}

		/// <summary>
		/// Same conversion path as GetMemoryTestResult, applied to a different native report.
		/// </summary>
		public static string GetTextureVRAMByFile()
		{
			return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(MemoryMonitor_GetTextureVRAMByFile());
		}

		/// <summary>
		/// The four VRAM queries are independent native reads, so a sum of them is taken at
		/// different moments rather than as one snapshot.
		/// </summary>
		public static Int32 GetBufferVRAM()
		{
			return MemoryMonitor_GetBufferVRAM();
		}

		public static Int32 GetTextureVRAM()
		{
			return MemoryMonitor_GetTextureVRAM();
		}

		public static Int32 GetRenderBufferVRAM()
		{
			return MemoryMonitor_GetRenderBufferVRAM();
		}

		public static Int32 GetMSAAVRAM()
		{
			return MemoryMonitor_GetMSAAVRAM();
		}

		#endregion
		private bool autoDestroy = true;

	}
}
