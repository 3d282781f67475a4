/*
 * Gives managed access to values held by the native engine. Five static methods each call a
 * parameterless nativeengine function and copy the returned ANSI string with
 * Marshal.PtrToStringAnsi, so they need no instance or pointer. The instance part keeps the same
 * pointer lifetime as the other wrappers: Self throws once the pointer is zero, InitSelf binds it,
 * and Dispose raises Disposing and then destroys the native object when autoDestroy is set.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	public class OnlineID : IDisposable, INativeReference
	{
		[DllImport("nativeengine", EntryPoint = "OnlineID_Destruct", CallingConvention = CallingConvention.Cdecl)]
		private static extern void OnlineID_Destruct(IntPtr _self);

		#region IDisposable Support

		[TemplateIgnore(true)]
		IntPtr INativeReference.Self 
		{ 
			get 
			{ 
				// A zero pointer, never bound or already destroyed, raises
				// ObjectDisposedException.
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
			// Skipping the finalizer for objects that are not owned avoids its not-disposed
			// warning.
			if(!autoDestroy)
				GC.SuppressFinalize(this);
		}

		private void CloseHandle()
		{
			if(self != IntPtr.Zero && autoDestroy)
			{
				OnlineID_Destruct(self);
				// Zeroing the pointer makes a second CloseHandle do nothing.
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
			// Repeated Dispose calls are ignored once the flag is set.
			if (!disposed)
			{
				if (disposing)
				{
					var action = Disposing;
					if (action != null)
						action();
				}
				
				CloseHandle();
				disposed = true;
			}
		}
		
		/// <summary>
		/// Only logs and never releases the native object.
		/// </summary>
		~OnlineID()
		{
			Console.WriteLine("WARNING: Object of type OnlineID was not disposed");
		}
		
		/// <summary>
		/// Leaves self at zero; apart from disposal, no member of this class uses the pointer.
		/// </summary>
		public OnlineID()
		{
			
		}
		#endregion

	
		[DllImport("nativeengine", EntryPoint = "OnlineID_GetAnonymousUsername", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr OnlineID_GetAnonymousUsername();

	
		public static System.String GetAnonymousUsername()
		{
			// A zero pointer from native comes back as null rather than an empty string.
			return Marshal.PtrToStringAnsi(OnlineID_GetAnonymousUsername());
		}

		[DllImport("nativeengine", EntryPoint = "OnlineID_GetAnonymousPassword", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr OnlineID_GetAnonymousPassword();

	
		public static System.String GetAnonymousPassword()
		{
			return Marshal.PtrToStringAnsi(OnlineID_GetAnonymousPassword());
		}

		[DllImport("nativeengine", EntryPoint = "OnlineID_GetAnonymousCredentialType", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr OnlineID_GetAnonymousCredentialType();

	
		public static System.String GetAnonymousCredentialType()
		{
			return Marshal.PtrToStringAnsi(OnlineID_GetAnonymousCredentialType());
		}

		[DllImport("nativeengine", EntryPoint = "OnlineID_GetDeviceInfo", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr OnlineID_GetDeviceInfo();

	
		public static System.String GetDeviceInfo()
		{
			return Marshal.PtrToStringAnsi(OnlineID_GetDeviceInfo());
		}

		[DllImport("nativeengine", EntryPoint = "OnlineID_GetGDID", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr OnlineID_GetGDID();

	
		public static System.String GetGDID()
		{
			// Same pattern as the other getters: each call asks native again, and nothing is
			// cached on the managed side.
			return Marshal.PtrToStringAnsi(OnlineID_GetGDID());
		}

	}
}
