/*
 * Exposes a native stack-frame record through the pointer held in self. The ClassName, MethodName,
 * FileName and Line properties each pass that pointer to a matching nativeengine getter or setter.
 * Every access goes through INativeReference.Self, which throws ObjectDisposedException once the
 * pointer is zero. The pointer is set only by InitSelf, which only a derived class can call.
 * Dispose raises Disposing and then, through CloseHandle, destroys the native object when
 * autoDestroy is on.
 */
using System;
using Ixtarex.Templates;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{

	public class CrashlyticsStackFrame : IDisposable, INativeReference
	{
		[DllImport("nativeengine", EntryPoint = "CrashlyticsStackFrame_Destruct", CallingConvention = CallingConvention.Cdecl)]
		private static extern void CrashlyticsStackFrame_Destruct(IntPtr _self);

		#region IDisposable Support

		[TemplateIgnore(true)]
		IntPtr INativeReference.Self 
		{ 
			get 
			{ 
				// A zero pointer means either never bound or already released by CloseHandle, and
				// both cases surface as ObjectDisposedException.
				if(self == IntPtr.Zero) 
				{ 
						throw new ObjectDisposedException("Object " + GetType().Name + " is disposed."); 
				} 
				return self; 
			} 
		}
	
		[TemplateIgnore(true)]
		private IntPtr self;

		/// <summary>
		/// When false, the native object is not owned here: CloseHandle never destroys it, and self
		/// keeps its value after Dispose.
		/// </summary>
		private bool autoDestroy = true;

		protected event Action Disposing;

		/// <summary>
		/// Protected, so the public constructor alone leaves self at zero, and every property on
		/// such an instance throws.
		/// </summary>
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
				CrashlyticsStackFrame_Destruct(self);
				// Zeroing the pointer makes a second call skip the destruct and makes later
				// property access throw.
				self = IntPtr.Zero;
			}
		}
		
		void IDisposable.Dispose()
		{
			// Both Dispose entry points end here, and SuppressFinalize stops the not-disposed
			// warning from printing later.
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
			// The flag makes repeated Dispose calls do nothing.
			if (!disposed)
			{
				if (disposing)
				{
					// Copying the event to a local keeps the null check and the call on the same
					// delegate even if a handler is removed in between.
					var action = Disposing;
					if (action != null)
						action();
				}
				
				CloseHandle();
				disposed = true;
			}
		}
		
		/// <summary>
		/// Only prints a warning and never calls CloseHandle, so the native object is destroyed
		/// only through Dispose.
		/// </summary>
		~CrashlyticsStackFrame()
		{
			Console.WriteLine("WARNING: Object of type CrashlyticsStackFrame was not disposed");
		}
		
		public CrashlyticsStackFrame()
		{
			
		}
		#endregion

	
		[DllImport("nativeengine", EntryPoint = "CrashlyticsStackFrame_GetClassName", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr CrashlyticsStackFrame_GetClassName(IntPtr _self);

	
		[DllImport("nativeengine", EntryPoint = "CrashlyticsStackFrame_SetClassName", CallingConvention = CallingConvention.Cdecl)]
		private static extern void CrashlyticsStackFrame_SetClassName(IntPtr _self, string _val);
		
	
		public System.String ClassName
		{
			get
			{
				// PtrToStringAnsi copies the native char string into a managed string and returns
				// null if the native call gives a zero pointer.
				return Marshal.PtrToStringAnsi(CrashlyticsStackFrame_GetClassName(((INativeReference)this).Self));
			}

			set
			{
				// The string is marshalled as a null-terminated ANSI char array for the length of
				// the call.
				CrashlyticsStackFrame_SetClassName(((INativeReference)this).Self, value);
			}
		}

		[DllImport("nativeengine", EntryPoint = "CrashlyticsStackFrame_GetMethodName", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr CrashlyticsStackFrame_GetMethodName(IntPtr _self);

	
		[DllImport("nativeengine", EntryPoint = "CrashlyticsStackFrame_SetMethodName", CallingConvention = CallingConvention.Cdecl)]
		private static extern void CrashlyticsStackFrame_SetMethodName(IntPtr _self, string _val);
		
	
		public System.String MethodName
		{
			get
			{
				return Marshal.PtrToStringAnsi(CrashlyticsStackFrame_GetMethodName(((INativeReference)this).Self));
			}

			set
			{
				CrashlyticsStackFrame_SetMethodName(((INativeReference)this).Self, value);
			}
		}

		[DllImport("nativeengine", EntryPoint = "CrashlyticsStackFrame_GetFileName", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr CrashlyticsStackFrame_GetFileName(IntPtr _self);

	
		[DllImport("nativeengine", EntryPoint = "CrashlyticsStackFrame_SetFileName", CallingConvention = CallingConvention.Cdecl)]
		private static extern void CrashlyticsStackFrame_SetFileName(IntPtr _self, string _val);
		
	
		public System.String FileName
		{
			get
			{
				return Marshal.PtrToStringAnsi(CrashlyticsStackFrame_GetFileName(((INativeReference)this).Self));
			}

			set
			{
				CrashlyticsStackFrame_SetFileName(((INativeReference)this).Self, value);
			}
		}

		[DllImport("nativeengine", EntryPoint = "CrashlyticsStackFrame_GetLine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int CrashlyticsStackFrame_GetLine(IntPtr _self);

		[DllImport("nativeengine", EntryPoint = "CrashlyticsStackFrame_SetLine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void CrashlyticsStackFrame_SetLine(IntPtr _self, int _val);
		
	
		public int Line
		{
			get
			{
				// Returned by value from native, with no string copy involved.
				return CrashlyticsStackFrame_GetLine(((INativeReference)this).Self);
			}

			set
			{
				CrashlyticsStackFrame_SetLine(((INativeReference)this).Self, value);
			}
		}

	}
}
