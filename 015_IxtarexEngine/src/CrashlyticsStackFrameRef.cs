/*
 * Wraps a native stack-frame reference through the pointer held in self. ClassName, MethodName,
 * FileName and Line are read-only here, while NativePtr reads and writes a second raw pointer
 * inside the native object. Every call passes the pointer from INativeReference.Self, which throws
 * ObjectDisposedException when it is zero. InitSelf binds the pointer and its ownership. Dispose
 * raises Disposing and then destroys the native object only if autoDestroy is set.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	public class CrashlyticsStackFrameRef : IDisposable, INativeReference
	{
		[DllImport("nativeengine", EntryPoint = "CrashlyticsStackFrameRef_Destruct", CallingConvention = CallingConvention.Cdecl)]
		private static extern void CrashlyticsStackFrameRef_Destruct(IntPtr _self);

		#region IDisposable Support

		[TemplateIgnore(true)]
		IntPtr INativeReference.Self 
		{ 
			get 
			{ 
				// A zero pointer, whether never bound or already destroyed, makes every property
				// throw ObjectDisposedException.
				if(self == IntPtr.Zero) 
				{ 
						throw new ObjectDisposedException("Object " + GetType().Name + " is disposed."); 
				} 
				return self; 
			} 
		}
	
		[TemplateIgnore(true)]
		private IntPtr self;

		private bool autoDestroy = true;

		protected event Action Disposing;

		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			// Objects that are not owned skip the finalizer, which would otherwise print the
			// not-disposed warning.
			if(!autoDestroy)
				GC.SuppressFinalize(this);
		}

		private void CloseHandle()
		{
			if(self != IntPtr.Zero && autoDestroy)
			{
				CrashlyticsStackFrameRef_Destruct(self);
				// Zeroing the pointer makes a repeat CloseHandle a no-op and makes later property
				// access throw.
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

		private bool disposed = false;

		protected virtual void Dispose2(bool disposing)
		{
			// The flag makes Dispose idempotent. With autoDestroy false, self stays set, so
			// properties keep working after Dispose.
			if (!disposed)
			{
				if (disposing)
				{
					// The local copy keeps the null check and the call on the same delegate.
					var action = Disposing;
					if (action != null)
						action();
				}
				
				CloseHandle();
				disposed = true;
			}
		}
		
		/// <summary>
		/// Only logs; the native object is destroyed solely through Dispose.
		/// </summary>
		~CrashlyticsStackFrameRef()
		{
			Console.WriteLine("WARNING: Object of type CrashlyticsStackFrameRef was not disposed");
		}
		
		/// <summary>
		/// Leaves self at zero; only a derived class calling InitSelf gives an instance a usable
		/// native object.
		/// </summary>
		public CrashlyticsStackFrameRef()
		{
			
		}
		#endregion

	
		[DllImport("nativeengine", EntryPoint = "CrashlyticsStackFrameRef_GetNativePtr", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr CrashlyticsStackFrameRef_GetNativePtr(IntPtr _self);

	
		[DllImport("nativeengine", EntryPoint = "CrashlyticsStackFrameRef_SetNativePtr", CallingConvention = CallingConvention.Cdecl)]
		private static extern void CrashlyticsStackFrameRef_SetNativePtr(IntPtr _self, IntPtr _val);
		
	
		/// <summary>
		/// A raw pointer passed through as is; nothing in this class checks or releases the value
		/// stored here.
		/// </summary>
		public IntPtr NativePtr
		{
			get
			{
				return CrashlyticsStackFrameRef_GetNativePtr(((INativeReference)this).Self);
			}

			set
			{
				CrashlyticsStackFrameRef_SetNativePtr(((INativeReference)this).Self, value);
			}
		}

		[DllImport("nativeengine", EntryPoint = "CrashlyticsStackFrameRef_GetClassName", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr CrashlyticsStackFrameRef_GetClassName(IntPtr _self);

	
		public System.String ClassName
		{
			get
			{
				// Returns a managed copy of the native string, or null when native returns a zero
				// pointer.
				return Marshal.PtrToStringAnsi(CrashlyticsStackFrameRef_GetClassName(((INativeReference)this).Self));
			}
		}

		[DllImport("nativeengine", EntryPoint = "CrashlyticsStackFrameRef_GetMethodName", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr CrashlyticsStackFrameRef_GetMethodName(IntPtr _self);

	
		public System.String MethodName
		{
			get
			{
				return Marshal.PtrToStringAnsi(CrashlyticsStackFrameRef_GetMethodName(((INativeReference)this).Self));
			}
		}

		[DllImport("nativeengine", EntryPoint = "CrashlyticsStackFrameRef_GetFileName", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr CrashlyticsStackFrameRef_GetFileName(IntPtr _self);

	
		public System.String FileName
		{
			get
			{
				return Marshal.PtrToStringAnsi(CrashlyticsStackFrameRef_GetFileName(((INativeReference)this).Self));
			}
		}

		[DllImport("nativeengine", EntryPoint = "CrashlyticsStackFrameRef_GetLine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int CrashlyticsStackFrameRef_GetLine(IntPtr _self);

	
		public int Line
		{
			get
			{
				return CrashlyticsStackFrameRef_GetLine(((INativeReference)this).Self);
			}
		}

	}
}
