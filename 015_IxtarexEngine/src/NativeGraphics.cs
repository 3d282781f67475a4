/*
 * Wraps a native vector-drawing object whose methods mirror a fill and line API: beginFill,
 * beginBitmapFill, beginGradientFill, endFill, lineStyle, moveTo, lineTo and clear. Rendering and
 * hit-testing are delegated to native code. The constructor builds the native object via
 * ConstructNative, and each method passes the pointer obtained from Self, so after Dispose every
 * call throws ObjectDisposedException. Colors are passed as pointers to the argument copy, while
 * gradient data and matrices arrive as caller-supplied pointers.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	public class NativeGraphics : IDisposable, INativeReference
	{
		/// <summary>
		/// Passed to native code as its underlying int: Linear is 0 and Radial is 1.
		/// </summary>
		public enum GradientType
		{
			Linear,
			Radial
		}

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeGraphics_Destruct(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr NativeGraphics_Construct();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeGraphics_Render(IntPtr self, IntPtr renderHandler, RenderNativeData data);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeGraphics_beginFill(IntPtr self, IntPtr color);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeGraphics_beginBitmapFill(IntPtr self, IntPtr bitmapInfo, IntPtr matrix4, [MarshalAs(UnmanagedType.U1)] bool repeat);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeGraphics_beginGradientFill(IntPtr self, NativeGraphics.GradientType type, IntPtr colors, IntPtr ratios, int colorCount, IntPtr matrix4);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeGraphics_endFill(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeGraphics_lineStyle(IntPtr self, IntPtr color, float thickness);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeGraphics_moveTo(IntPtr self, float x, float y);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeGraphics_lineTo(IntPtr self, float x, float y);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeGraphics_clear(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeGraphics_enableAntiAliasing(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool enable);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool NativeGraphics_isEnabledAntiAliasing(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool NativeGraphics_hitTest(IntPtr self, float x, float y);

		/// <summary>
		/// Owned native pointer, zeroed by CloseHandle once the object is destroyed.
		/// </summary>
		[TemplateIgnore(true)]
		private IntPtr self;

		private bool disposed;

		[TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get
			{
				if (this.self == IntPtr.Zero)
				{
					throw new ObjectDisposedException("Object " + base.GetType().Name + " is disposed.");
				}
				return this.self;
			}
		}

		protected event Action Disposing;

		/// <summary>
		/// Creates the native object immediately, so a new instance can be drawn into without
		/// further setup.
		/// </summary>
		public NativeGraphics()
		{
			this.ConstructNative();
		}

		/// <summary>
		/// With autoDestroy false, the wrapper never destroys the pointer and skips the finalizer
		/// warning.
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
			if (this.self != IntPtr.Zero && this.autoDestroy)
			{
				NativeGraphics.NativeGraphics_Destruct(this.self);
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

		/// <summary>
		/// Disposing fires only from Dispose, before the native object is destroyed; the disposed
		/// flag turns later calls into no-ops.
		/// </summary>
		protected virtual void Dispose2(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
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
		/// Only warns; the native graphics object stays allocated if Dispose was skipped.
		/// </summary>
		~NativeGraphics()
		{
			Console.WriteLine("WARNING: Object of type NativeGraphics was not disposed");
		}

		protected virtual void ConstructNative()
		{
			this.InitSelf(NativeGraphics.NativeGraphics_Construct(), true);
		}

		public void Render(IntPtr renderHandler, RenderNativeData data)
		{
			NativeGraphics.NativeGraphics_Render(((INativeReference)this).Self, renderHandler, data);
		}

		public unsafe void beginFill(Color32 color)
		{
			// Passes the address of the by-value color copy, which is valid only while this call
			// runs.
			NativeGraphics.NativeGraphics_beginFill(((INativeReference)this).Self, (IntPtr)((void*)(&color)));
		}

		public void beginBitmapFill(IntPtr bitmapInfo, IntPtr matrix4, [MarshalAs(UnmanagedType.U1)] bool repeat)
		{
			// bitmapInfo and matrix4 are forwarded unchecked, and repeat is marshaled as one byte.
			NativeGraphics.NativeGraphics_beginBitmapFill(((INativeReference)this).Self, bitmapInfo, matrix4, repeat);
		}

		public void beginGradientFill(NativeGraphics.GradientType type, IntPtr colors, IntPtr ratios, int colorCount, IntPtr matrix4)
		{
			// colors, ratios and matrix4 are raw pointers owned by the caller. colorCount is
			// forwarded as given, with no check against those buffers.
			NativeGraphics.NativeGraphics_beginGradientFill(((INativeReference)this).Self, type, colors, ratios, colorCount, matrix4);
		}

		public void endFill()
		{
			NativeGraphics.NativeGraphics_endFill(((INativeReference)this).Self);
		}

		public unsafe void lineStyle(Color32 color, float thickness)
		{
			// The color pointer refers to this call's argument copy; thickness is forwarded
			// unchanged.
			NativeGraphics.NativeGraphics_lineStyle(((INativeReference)this).Self, (IntPtr)((void*)(&color)), thickness);
		}

		public void moveTo(float x, float y)
		{
			NativeGraphics.NativeGraphics_moveTo(((INativeReference)this).Self, x, y);
		}

		public void lineTo(float x, float y)
		{
			NativeGraphics.NativeGraphics_lineTo(((INativeReference)this).Self, x, y);
		}

		public void clear()
		{
			NativeGraphics.NativeGraphics_clear(((INativeReference)this).Self);
		}

		public void enableAntiAliasing([MarshalAs(UnmanagedType.U1)] bool enable)
		{
			// The flag is marshaled as one byte; isEnabledAntiAliasing reads the state back from
			// the native side.
			NativeGraphics.NativeGraphics_enableAntiAliasing(((INativeReference)this).Self, enable);
		}

		public bool isEnabledAntiAliasing()
		{
			return NativeGraphics.NativeGraphics_isEnabledAntiAliasing(((INativeReference)this).Self);
		}

		public bool hitTest(float x, float y)
		{
			// Coordinates are forwarded as given, and the one-byte native result becomes the
			// returned bool.
			return NativeGraphics.NativeGraphics_hitTest(((INativeReference)this).Self, x, y);
		}

		/// <summary>
		/// Initialized before the constructor body, so the InitSelf call in ConstructNative decides
		/// the final value.
		/// </summary>
		private bool autoDestroy = true;
	}
}
