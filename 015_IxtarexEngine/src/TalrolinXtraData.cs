/*
 * Read-only managed owner of a native extra-data object opened from a path: it offers typed
 * property getters but no setters or save. The handle lifecycle matches TalrolinXtra. FromFile
 * constructs and owns the handle, and each getter checks for disposal through Self, marshals the
 * name through the UTF-8 marshaler and frees that buffer after the call. Dispose raises Disposing,
 * then destroys the native object.
 */
using System;
using System.Runtime.InteropServices;

using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	public class TalrolinXtraData : IDisposable, INativeReference
	{
	
		/// <summary>
		/// Throws ObjectDisposedException when the handle is zero, which is the state CloseHandle
		/// leaves after destroying an owned object.
		/// </summary>
		[TemplateIgnore(true)]
		IntPtr INativeReference.Self { get { if(self == IntPtr.Zero) throw new ObjectDisposedException("Object " + GetType().Name + " is disposed."); return self; } }
		
		
		[TemplateIgnore(true)]
		private IntPtr self;
		
		private bool disposed;
		protected event Action Disposing;
		
		/* Construct, Destruct *///{
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TalrolinXtraData_Destruct(IntPtr self);
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr TalrolinXtraData_Construct(string path);
	
//}


		/* Additional *///{
	

		protected void InitSelf (IntPtr _self, bool autoDestroy = true) 
		{
			// autoDestroy false means the handle belongs to someone else, so no finalizer is
			// needed and CloseHandle will not destroy it.
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
			{
				GC.SuppressFinalize(this);
			}
		}



		private void CloseHandle(){
			if (self != IntPtr.Zero && autoDestroy)
			{
				TalrolinXtraData_Destruct(self);
				self = IntPtr.Zero;
			}
		}

		/// <summary>
		/// The public Dispose forwards here, so both routes suppress the finalizer.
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

		/// <summary>
		/// Once this has run, the disposed flag keeps later calls from raising Disposing again or
		/// re-entering CloseHandle.
		/// </summary>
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



		~TalrolinXtraData()
		{
			// Only a warning; the native object is not released from the finalizer.
			Console.WriteLine("WARNING: Object of type TalrolinXtraData was not disposed");
		}

		private bool autoDestroy = true;
		protected virtual void ConstructNative (string path) {
			// The path goes through the UTF-8 marshaler and back to a managed string for the
			// native call; the original is kept if no buffer comes back.
			IntPtr pathMarshaled = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(path);
			path = pathMarshaled == IntPtr.Zero ? path : Marshal.PtrToStringAnsi(pathMarshaled);
			// Objects built from a path always own their handle.
			InitSelf( TalrolinXtraData_Construct(path), true);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(pathMarshaled);

		}
		
		
			
		
	
		/// <summary>
		/// Private, so FromFile is the single creation point.
		/// </summary>
		private TalrolinXtraData(string path) {
			ConstructNative(path);
		}
		
		public static TalrolinXtraData FromFile(string path) 
		{
			return new TalrolinXtraData(path);
		}			
//}


 
	
		/* C++ methods *///{
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return:MarshalAs (UnmanagedType.U1)]
		private static extern bool TalrolinXtraData_GetPropertyAsBool(IntPtr self, string name);
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int TalrolinXtraData_GetPropertyAsInt(IntPtr self, string name);
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern float TalrolinXtraData_GetPropertyAsFloat(IntPtr self, string name);
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr TalrolinXtraData_GetPropertyAsNativeString(IntPtr self, string name);
		

//}



		/* Wrappers for native methods *///{

		public bool GetPropertyAsBool(string name) 
		{
			// Every getter repeats this sequence of disposal check, name marshaling, native call
			// and buffer cleanup; only the native function and return type differ.
			var self__ = ((INativeReference)this).Self;
			IntPtr nameMarshaled = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
			name = nameMarshaled == IntPtr.Zero ? name : Marshal.PtrToStringAnsi(nameMarshaled);
			var result = TalrolinXtraData_GetPropertyAsBool(self__, name);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nameMarshaled);
			return result;
		}
		

		public int GetPropertyAsInt(string name) 
		{
			var self__ = ((INativeReference)this).Self;
			IntPtr nameMarshaled = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
			name = nameMarshaled == IntPtr.Zero ? name : Marshal.PtrToStringAnsi(nameMarshaled);
			var result = TalrolinXtraData_GetPropertyAsInt(self__, name);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nameMarshaled);
			return result;
		}
		

		public float GetPropertyAsFloat(string name) 
		{
			var self__ = ((INativeReference)this).Self;
			IntPtr nameMarshaled = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
			name = nameMarshaled == IntPtr.Zero ? name : Marshal.PtrToStringAnsi(nameMarshaled);
			var result = TalrolinXtraData_GetPropertyAsFloat(self__, name);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nameMarshaled);
			return result;
		}
		

		/// <summary>
		/// The native pointer result is returned as is, without conversion to a managed string.
		/// </summary>
		public System.IntPtr GetPropertyAsNativeString(string name) 
		{
			var self__ = ((INativeReference)this).Self;
			IntPtr nameMarshaled = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
			name = nameMarshaled == IntPtr.Zero ? name : Marshal.PtrToStringAnsi(nameMarshaled);
			var result = TalrolinXtraData_GetPropertyAsNativeString(self__, name);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nameMarshaled);
			return result;
		}
		


//}






	}
}
