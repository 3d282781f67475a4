/*
 * Wraps a native bitmap object from the nativeengine library. The constructor creates the native
 * instance through ConstructNative, and each public method passes the stored pointer, read through
 * the checked Self property, to a Cdecl export. Strings are run through UTF8StringMarshaler before
 * the call, and small structs such as colors and UV corners are passed as pointers to the method's
 * own argument copies. Lifetime is explicit: Dispose raises Disposing, then destroys the native
 * object and zeroes the pointer, after which Self throws ObjectDisposedException. The finalizer
 * only prints a warning and frees nothing.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	public class NativeBitmapData : IDisposable, INativeReference
	{
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeBitmapData_Destruct(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr NativeBitmapData_Construct();

		/// <summary>
		/// U1 marshals the bool as a single byte, and so does every U1 parameter or return value
		/// below.
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeBitmapData_Init(IntPtr self, int width, int height, [MarshalAs(UnmanagedType.U1)] bool transparent);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeBitmapData_Init0(IntPtr self, int width, int height, [MarshalAs(UnmanagedType.U1)] bool transparent, BitmapDataWrapMode wrapMode);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool NativeBitmapData_InitFromFile(IntPtr self, string path);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool NativeBitmapData_InitFromTexture(IntPtr self, IntPtr glitchTexture);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr NativeBitmapData_GetPath(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int NativeBitmapData_GetWidth(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int NativeBitmapData_GetHeight(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr NativeBitmapData_GetTextureHandle(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr NativeBitmapData_GetBitmapInfoHandle(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeBitmapData_BeginBufferedRender(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeBitmapData_EndBufferedRender(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeBitmapData_RenderList(IntPtr self, IntPtr renderHandler);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeBitmapData_Render(IntPtr self, IntPtr renderHandler, RenderNativeData data);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeBitmapData_RenderAlphaMask(IntPtr self, IntPtr renderHandler, RenderNativeData data, RenderNativeData maskData, IntPtr maskBitmapData);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeBitmapData_Clear(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeBitmapData_FillRect(IntPtr self, float x, float y, float w, float h, IntPtr color);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeBitmapData_SetRegion(IntPtr self, IntPtr uvMin, IntPtr uvMax);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeBitmapData_SetDisplaySize(IntPtr self, int width, int height);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr NativeBitmapData_GetRenderHandlerBuffered(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeBitmapData_Save(IntPtr self, string filename);

		/// <summary>
		/// Raw native pointer, where zero means it was never set or has already been destroyed.
		/// Code reads it through Self, which checks for zero; only GetNativeSelf reads it directly.
		/// </summary>
		[TemplateIgnore(true)]
		private IntPtr self;

		/// <summary>
		/// Set once Dispose2 has run, so a repeated Dispose neither raises Disposing again nor
		/// destroys the object twice.
		/// </summary>
		private bool disposed;

		[TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get
			{
				// Zero here means construction never stored a pointer or CloseHandle already ran.
				// Each wrapper then fails with ObjectDisposedException instead of handing a null
				// pointer to native code.
				if (this.self == IntPtr.Zero)
				{
					throw new ObjectDisposedException("Object " + base.GetType().Name + " is disposed.");
				}
				return this.self;
			}
		}

		protected event Action Disposing;

		public NativeBitmapData()
		{
			this.ConstructNative();
		}

		/// <summary>
		/// Stores the native pointer and whether this wrapper owns it. With autoDestroy false, the
		/// finalizer is suppressed and CloseHandle leaves the pointer alone. The pointer therefore
		/// stays non-zero after Dispose, and Self keeps returning it.
		/// </summary>
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			this.self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
			{
				GC.SuppressFinalize(this);
			}
		}

		private void CloseHandle()
		{
			// Only owned pointers are destroyed. Zeroing afterwards makes a second call a no-op
			// and makes Self throw from then on.
			if (this.self != IntPtr.Zero && this.autoDestroy)
			{
				NativeBitmapData.NativeBitmapData_Destruct(this.self);
				this.self = IntPtr.Zero;
			}
		}

		void IDisposable.Dispose()
		{
			this.Dispose2(true);
			GC.SuppressFinalize(this);
		}

		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}

		protected virtual void Dispose2(bool disposing)
		{
			// Disposing runs only on the explicit Dispose path, where disposing is true. It runs
			// before CloseHandle, so handlers still see a live native object.
			if (!this.disposed)
			{
				if (disposing)
				{
					// Copying the delegate first keeps the null check and the call on the same
					// handler list.
					Action handler = this.Disposing;
					if (handler != null)
					{
						handler();
					}
				}
				this.CloseHandle();
				this.disposed = true;
			}
		}

		/// <summary>
		/// Does not call Dispose2 or CloseHandle, so an undisposed instance keeps its native object
		/// and leaves only this console line.
		/// </summary>
		~NativeBitmapData()
		{
			Console.WriteLine("WARNING: Object of type NativeBitmapData was not disposed");
		}

		/// <summary>
		/// Called from the base constructor, so an override runs before the derived constructor
		/// body. Unless it calls InitSelf, self stays zero and Self throws on first use.
		/// </summary>
		protected virtual void ConstructNative()
		{
			this.InitSelf(NativeBitmapData.NativeBitmapData_Construct(), true);
		}

		public void Init(int width, int height, [MarshalAs(UnmanagedType.U1)] bool transparent)
		{
			NativeBitmapData.NativeBitmapData_Init(((INativeReference)this).Self, width, height, transparent);
		}

		/// <summary>
		/// Same as the public Init, but also forwards a BitmapDataWrapMode to a separate native
		/// export.
		/// </summary>
		internal void Init(int width, int height, [MarshalAs(UnmanagedType.U1)] bool transparent, BitmapDataWrapMode wrapMode)
		{
			NativeBitmapData.NativeBitmapData_Init0(((INativeReference)this).Self, width, height, transparent, wrapMode);
		}

		public bool InitFromFile(string path)
		{
			IntPtr self = ((INativeReference)this).Self;
			// The path is converted by UTF8StringMarshaler. When that gives a non-zero pointer,
			// the string actually passed is re-read from it with PtrToStringAnsi; otherwise the
			// original string is passed. The marshaled buffer is released after the native call
			// returns.
			IntPtr intPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(path);
			path = ((intPtr == IntPtr.Zero) ? path : Marshal.PtrToStringAnsi(intPtr));
			bool result = NativeBitmapData.NativeBitmapData_InitFromFile(self, path);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(intPtr);
			return result;
		}

		public bool InitFromTexture(IntPtr glitchTexture)
		{
			return NativeBitmapData.NativeBitmapData_InitFromTexture(((INativeReference)this).Self, glitchTexture);
		}

		public string GetPath()
		{
			IntPtr self = ((INativeReference)this).Self;
			// The native string is converted through the marshaler, and the returned pointer is
			// not freed here.
			return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(NativeBitmapData.NativeBitmapData_GetPath(self));
		}

		public int GetWidth()
		{
			return NativeBitmapData.NativeBitmapData_GetWidth(((INativeReference)this).Self);
		}

		public int GetHeight()
		{
			return NativeBitmapData.NativeBitmapData_GetHeight(((INativeReference)this).Self);
		}

		public IntPtr GetTextureHandle()
		{
			return NativeBitmapData.NativeBitmapData_GetTextureHandle(((INativeReference)this).Self);
		}

		public IntPtr GetBitmapInfoHandle()
		{
			return NativeBitmapData.NativeBitmapData_GetBitmapInfoHandle(((INativeReference)this).Self);
		}

		public void BeginBufferedRender()
		{
			NativeBitmapData.NativeBitmapData_BeginBufferedRender(((INativeReference)this).Self);
		}

		public void EndBufferedRender()
		{
			NativeBitmapData.NativeBitmapData_EndBufferedRender(((INativeReference)this).Self);
		}

		public void RenderList(IntPtr renderHandler)
		{
			NativeBitmapData.NativeBitmapData_RenderList(((INativeReference)this).Self, renderHandler);
		}

		public void Render(IntPtr renderHandler, RenderNativeData data)
		{
			NativeBitmapData.NativeBitmapData_Render(((INativeReference)this).Self, renderHandler, data);
		}

		public void RenderAlphaMask(IntPtr renderHandler, RenderNativeData data, RenderNativeData maskData, IntPtr maskBitmapData)
		{
			NativeBitmapData.NativeBitmapData_RenderAlphaMask(((INativeReference)this).Self, renderHandler, data, maskData, maskBitmapData);
		}

		public void Clear()
		{
			NativeBitmapData.NativeBitmapData_Clear(((INativeReference)this).Self);
		}

		public unsafe void FillRect(float x, float y, float w, float h, Color32 color)
		{
			// &color is the address of this call's own copy of the argument, so the pointer is
			// valid only until the native call returns.
			NativeBitmapData.NativeBitmapData_FillRect(((INativeReference)this).Self, x, y, w, h, (IntPtr)((void*)(&color)));
		}

		public unsafe void SetRegion(Vector2 uvMin, Vector2 uvMax)
		{
			// Both pointers refer to the by-value parameter copies and are valid only for the
			// duration of this call.
			NativeBitmapData.NativeBitmapData_SetRegion(((INativeReference)this).Self, (IntPtr)((void*)(&uvMin)), (IntPtr)((void*)(&uvMax)));
		}

		public void SetDisplaySize(int width, int height)
		{
			NativeBitmapData.NativeBitmapData_SetDisplaySize(((INativeReference)this).Self, width, height);
		}

		public IntPtr GetRenderHandlerBuffered()
		{
			return NativeBitmapData.NativeBitmapData_GetRenderHandlerBuffered(((INativeReference)this).Self);
		}

		public void Save(string filename)
		{
			IntPtr self = ((INativeReference)this).Self;
			// Uses the same string conversion and cleanup sequence as InitFromFile.
			IntPtr intPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(filename);
			filename = ((intPtr == IntPtr.Zero) ? filename : Marshal.PtrToStringAnsi(intPtr));
			NativeBitmapData.NativeBitmapData_Save(self, filename);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(intPtr);
		}

		public IntPtr GetNativeSelf()
		{
			// Returns the field without the zero check. Unlike Self, it yields IntPtr.Zero after
			// disposal instead of throwing.
			return this.self;
		}

		/// <summary>
		/// Field initializers run before any constructor body, so the value InitSelf sets from
		/// ConstructNative is not overwritten.
		/// </summary>
		private bool autoDestroy = true;
	}
}
