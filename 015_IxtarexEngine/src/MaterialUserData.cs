/*
 * Wraps a native material user-data object reached through P/Invoke calls into nativeengine,
 * exposing its Get pointer and the SortByMaterial flag. The autoDestroy flag set in InitSelf
 * decides ownership. An instance made through ConstructNative owns its native object, and Dispose
 * destroys it. An instance made through FromHandle only refers to an existing object and never
 * destroys it. Every instance call reads the handle through INativeReference.Self, which throws
 * ObjectDisposedException once the handle is zero.
 */
using Ixtarex.Templates;
using Ixtarex.Util;
using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	public class MaterialUserData : IDisposable, INativeReference
	{
		[TemplateIgnore(true)]
		private IntPtr self;
		private bool disposed;
		private bool autoDestroy = true;

		#region draw call optimizations

		#region platform dependent
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MaterialUserData_Destruct(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr MaterialUserData_Construct();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr MaterialUserData_Get(IntPtr self);


		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool MaterialUserData_GetSortByMaterial(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void MaterialUserData_SetSortByMaterial(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool sortByMaterial);

		#endregion
		#endregion

		/// <summary>
		/// The private constructor passes autoDestroy false, so disposing this wrapper never calls
		/// MaterialUserData_Destruct, and finalization is suppressed at once.
		/// </summary>
		public static MaterialUserData FromHandle(IntPtr handle)
		{
			return new MaterialUserData(handle);
		}

		/// <summary>
		/// Subclasses can override this; the default creates a new native object owned by this
		/// wrapper.
		/// </summary>
		protected virtual void ConstructNative()
		{
			InitSelf(MaterialUserData_Construct());
		}

		public IntPtr Get()
		{
			return MaterialUserData_Get(((INativeReference)this).Self);
		}
		public bool SortByMaterial { get { return MaterialUserData_GetSortByMaterial(((INativeReference)this).Self); } set { MaterialUserData_SetSortByMaterial(((INativeReference)this).Self, value); } }

		private MaterialUserData(IntPtr self)
		{
			InitSelf(self, false);
		}

		[TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get
			{
				if (self == IntPtr.Zero)
					throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				return self;
			}
		}

		protected event Action Disposing;

		/// <summary>
		/// With autoDestroy false there is nothing for this wrapper to release, so the finalizer is
		/// switched off here rather than in Dispose.
		/// </summary>
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
				GC.SuppressFinalize(this);
		}

		private void CloseHandle()
		{
			if (self != IntPtr.Zero && autoDestroy)
			{
				MaterialUserData_Destruct(self);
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

		/// <summary>
		/// The disposed flag turns repeated calls into no-ops. Disposing fires before CloseHandle,
		/// so handlers can still reach Self.
		/// </summary>
		protected virtual void Dispose2(bool disposing)
		{
			if (disposed)
				return;
			if (disposing)
				Disposing?.Invoke();
			CloseHandle();
			disposed = true;
		}

		/// <summary>
		/// This only logs; the native object is released only through Dispose.
		/// </summary>
		~MaterialUserData()
		{
			Console.WriteLine("WARNING: Object of type MaterialUserData was not disposed");
		}
	}
}
