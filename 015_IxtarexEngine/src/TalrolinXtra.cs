/*
 * Managed owner of a native extra-data object created from a file path: FromFile builds it through
 * ConstructNative, the wrappers read typed properties, set string or bool properties and save, and
 * Dispose destroys the native object. Every wrapper first reads Self, which throws
 * ObjectDisposedException once the handle is zero, then converts each string argument through the
 * UTF-8 marshaler, calls the native function and frees the marshaled buffers. Disposal runs the
 * Disposing event before the handle is closed, and the disposed flag makes repeated Dispose calls
 * no-ops.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Owns one native extra-data handle that, unlike TalrolinXtraData, can also set properties and save
	/// them; the handle is released on Dispose, not by the finalizer.
	/// </summary>
	public class TalrolinXtra : IDisposable, INativeReference
	{
	
		/// <summary>
		/// Wrappers read the handle here, not from the field, so a zero handle throws
		/// ObjectDisposedException before any marshaling or native call.
		/// </summary>
		[TemplateIgnore(true)]
		IntPtr INativeReference.Self { get { if(self == IntPtr.Zero) throw new ObjectDisposedException("Object " + GetType().Name + " is disposed."); return self; } }
		
		[TemplateIgnore(true)]
		private IntPtr self;
		private bool disposed;
		/// <summary>
		/// Raised only on explicit disposal and before the native object is destroyed, so handlers
		/// can still use the handle.
		/// </summary>
		protected event Action Disposing;
		
		/* Construct, Destruct *///{
		
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TalrolinXtra_Destruct(IntPtr self);
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr TalrolinXtra_Construct(string path);
	
//}


		/* Additional *///{
	
	
	
		protected void InitSelf (IntPtr _self, bool autoDestroy = true) 
		{
			// When autoDestroy is false the handle is not owned: the finalizer is suppressed at
			// once and CloseHandle leaves the native object alive.
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
			{
				GC.SuppressFinalize(this);
			}
		}



		private void CloseHandle(){
			// The zero check plus resetting self makes destruction run at most once per handle.
			if (self != IntPtr.Zero && autoDestroy)
			{
				TalrolinXtra_Destruct(self);
				self = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Both Dispose entry points arrive here, so the finalizer is suppressed whichever one is
		/// used.
		/// </summary>
		void IDisposable.Dispose ()
		{
			Dispose2 (true);
			GC.SuppressFinalize(this);
		}

		public void Dispose() 
		{
			((IDisposable)this).Dispose();
		}

		protected virtual void Dispose2 (bool disposing)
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



		~TalrolinXtra()
		{
			// This only logs. It runs only for objects that were neither disposed nor initialized
			// with autoDestroy false, since both of those paths suppress finalization.
			Console.WriteLine("WARNING: Object of type TalrolinXtra was not disposed");
		}

		private bool autoDestroy = true;
		protected virtual void ConstructNative (string path) {
			// The path is marshaled to a UTF-8 native buffer and read back into the managed string
			// passed to the constructor; when the marshaler returns no buffer, the original string
			// is used. The buffer is freed after the native call.
			IntPtr pathMarshaled = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(path);
			path = pathMarshaled == IntPtr.Zero ? path : Marshal.PtrToStringAnsi(pathMarshaled);
			// A handle from a constructor call is always owned, so Dispose will destroy it.
			InitSelf( TalrolinXtra_Construct(path), true);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(pathMarshaled);

		}
		
		
			
		
		/// <summary>
		/// The constructor is private, so FromFile is the only way to obtain an instance.
		/// </summary>
		private TalrolinXtra(string path) {
			ConstructNative(path);
		}
		
		public static TalrolinXtra FromFile(string path) 
		{
			return new TalrolinXtra(path);
		}			
//}


 
	
		/* C++ methods *///{
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return:MarshalAs (UnmanagedType.U1)]
		private static extern bool TalrolinXtra_GetPropertyAsBool(IntPtr self, string name);
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int TalrolinXtra_GetPropertyAsInt(IntPtr self, string name);
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern float TalrolinXtra_GetPropertyAsFloat(IntPtr self, string name);
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr TalrolinXtra_GetPropertyAsNativeString(IntPtr self, string name);
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TalrolinXtra_SetProperty(IntPtr self, string name, string value, string context);
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TalrolinXtra_SetProperty0(IntPtr self, string name, [MarshalAs (UnmanagedType.U1)]bool value, string context);
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TalrolinXtra_Save(IntPtr self);
		

//}



		/* Wrappers for native methods *///{

		public bool GetPropertyAsBool(string name) 
		{
			// Self is read before any marshaling, so a disposed object throws without allocating a
			// native buffer.
			var self__ = ((INativeReference)this).Self;
			IntPtr nameMarshaled = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
			name = nameMarshaled == IntPtr.Zero ? name : Marshal.PtrToStringAnsi(nameMarshaled);
			var result = TalrolinXtra_GetPropertyAsBool(self__, name);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nameMarshaled);
			return result;
		}
		

		public int GetPropertyAsInt(string name) 
		{
			var self__ = ((INativeReference)this).Self;
			IntPtr nameMarshaled = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
			name = nameMarshaled == IntPtr.Zero ? name : Marshal.PtrToStringAnsi(nameMarshaled);
			var result = TalrolinXtra_GetPropertyAsInt(self__, name);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nameMarshaled);
			return result;
		}
		

		public float GetPropertyAsFloat(string name) 
		{
			var self__ = ((INativeReference)this).Self;
			IntPtr nameMarshaled = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
			name = nameMarshaled == IntPtr.Zero ? name : Marshal.PtrToStringAnsi(nameMarshaled);
			var result = TalrolinXtra_GetPropertyAsFloat(self__, name);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nameMarshaled);
			return result;
		}
		

		/// <summary>
		/// The returned pointer is handed back unconverted; this method neither copies nor frees
		/// what it points to.
		/// </summary>
		public System.IntPtr GetPropertyAsNativeString(string name) 
		{
			var self__ = ((INativeReference)this).Self;
			IntPtr nameMarshaled = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
			name = nameMarshaled == IntPtr.Zero ? name : Marshal.PtrToStringAnsi(nameMarshaled);
			var result = TalrolinXtra_GetPropertyAsNativeString(self__, name);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nameMarshaled);
			return result;
		}
		

		/// <summary>
		/// The three strings are marshaled in order, and all three buffers are freed only after the
		/// native call returns.
		/// </summary>
		public void SetProperty(string name, string value, string context) 
		{
			var self__ = ((INativeReference)this).Self;
			IntPtr nameMarshaled = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
			name = nameMarshaled == IntPtr.Zero ? name : Marshal.PtrToStringAnsi(nameMarshaled);
			IntPtr valueMarshaled = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
			value = valueMarshaled == IntPtr.Zero ? value : Marshal.PtrToStringAnsi(valueMarshaled);
			IntPtr contextMarshaled = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(context);
			context = contextMarshaled == IntPtr.Zero ? context : Marshal.PtrToStringAnsi(contextMarshaled);
			TalrolinXtra_SetProperty(self__, name, value, context);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nameMarshaled);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(valueMarshaled);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(contextMarshaled);
		}
		

		/// <summary>
		/// The extern declaration passes the bool as a single byte (U1); only name and context need
		/// string marshaling.
		/// </summary>
		public void SetProperty(string name, [MarshalAs (UnmanagedType.U1)]bool value, string context) 
		{
			var self__ = ((INativeReference)this).Self;
			IntPtr nameMarshaled = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
			name = nameMarshaled == IntPtr.Zero ? name : Marshal.PtrToStringAnsi(nameMarshaled);
			IntPtr contextMarshaled = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(context);
			context = contextMarshaled == IntPtr.Zero ? context : Marshal.PtrToStringAnsi(contextMarshaled);
			TalrolinXtra_SetProperty0(self__, name, value, context);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nameMarshaled);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(contextMarshaled);
		}
		

		/// <summary>
		/// Save only needs the handle, so there is no string marshaling, but it still throws once
		/// disposed.
		/// </summary>
		public void Save() 
		{
			var self__ = ((INativeReference)this).Self;
			TalrolinXtra_Save(self__);
		}
		


//}






	}
}
