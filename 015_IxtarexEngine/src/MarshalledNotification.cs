/*
 * Wraps a native notification object held by pointer and exposes its type, text, launch flags and
 * user data as properties, each of which calls into the nativeengine library through P/Invoke. The
 * pointer is bound through InitSelf in one of two ways. The pointer constructor and the factories
 * leave the native lifetime to the caller, while ConstructNative takes ownership and destructs the
 * object on Dispose. Every property reads the pointer through INativeReference.Self, so it throws
 * ObjectDisposedException while no pointer is set. Strings cross the boundary as UTF-8 through
 * UTF8StringMarshaler.
 */
using System;
using System.Runtime.InteropServices;
using MonoTouch;

namespace Ixtarex.Engine
{
	public class MarshalledNotification : IDisposable, INativeReference
	{
		#region Public interface
			
		/// <summary>
		/// Leaves self zero, so every property throws ObjectDisposedException until a subclass
		/// calls ConstructNative or InitSelf.
		/// </summary>
		public MarshalledNotification() {}

		/// <summary>
		/// Wraps an existing pointer; with the default autoDestroy of false, finalization is
		/// suppressed and Dispose will not destruct the native object.
		/// </summary>
		public MarshalledNotification (IntPtr nativePtr, bool autoDestroy = false)
		{
			IsNativeProxy = true;
			Init (nativePtr, autoDestroy);
		}

		private void Init (IntPtr nativePtr, bool autoDestroy)
		{
			InitSelf (nativePtr, autoDestroy);
		}

		/// <summary>
		/// Allocates through NewNative but does not take ownership, so the caller must release the
		/// pointer with DestroyNative.
		/// </summary>
		public static MarshalledNotification CreateUnmanagedNotification()
		{
			return new MarshalledNotification(NewNative(), autoDestroy: false);
		}

		/// <summary>
		/// Used by the notification dispatcher to wrap pointers handed in from native code without
		/// owning them.
		/// </summary>
		public static MarshalledNotification FromUnmanagedPtr(IntPtr ptr)
		{
			return new MarshalledNotification(ptr, autoDestroy: false);
		}

		/// <summary>
		/// True for instances built from a pointer; the parameterless constructor leaves it false.
		/// </summary>
		public bool IsNativeProxy { get; private set; }
		public bool IsManaged { get { return !IsNativeProxy; } }

		#endregion

		#region P/Invoke

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern void MarshalledNotification_Destruct(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern IntPtr MarshalledNotification_Construct();
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern IntPtr MarshalledNotification_GetNativePtr(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern NotificationType MarshalledNotification_GetType(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern void MarshalledNotification_SetType(IntPtr self, NotificationType value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern IntPtr MarshalledNotification_GetText(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern void MarshalledNotification_SetText(IntPtr self, string value);

		/// <summary>
		/// U1 marshals the return as a single byte, matching a one-byte native boolean rather than
		/// the four-byte default.
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)] [return : MarshalAs(UnmanagedType.U1)] private static extern bool MarshalledNotification_GetHasText(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)] [return : MarshalAs(UnmanagedType.U1)] private static extern bool MarshalledNotification_GetWasAppLaunchedFromNotification(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern void MarshalledNotification_SetWasAppLaunchedFromNotification(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)] [return : MarshalAs(UnmanagedType.U1)] private static extern bool MarshalledNotification_GetWasInBackground(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern void MarshalledNotification_SetWasInBackground(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern IntPtr MarshalledNotification_GetUserData(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern void MarshalledNotification_SetUserData(IntPtr self, string value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)] [return : MarshalAs(UnmanagedType.U1)] private static extern bool MarshalledNotification_GetHasUserData(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern IntPtr MarshalledNotification_NewNative();
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern void MarshalledNotification_DestroyNative(IntPtr mn);

		#endregion

		#region Native resource management

		/// <summary>
		/// Native handle; zero means unset or destructed, and that is what Self checks before every
		/// native call.
		/// </summary>
		[Ixtarex.Templates.TemplateIgnore] IntPtr self;

		/// <summary>
		/// Decides whether CloseHandle calls MarshalledNotification_Destruct; InitSelf overwrites
		/// it on every call.
		/// </summary>
		bool autoDestroy = true;

		bool disposed;
		protected event Action Disposing;

		[Ixtarex.Templates.TemplateIgnore]
		IntPtr INativeReference.Self
		{
			get
			{
				if (self == IntPtr.Zero)
					throw new ObjectDisposedException("Object " + this.GetType().Name + " is disposed.");
				return self;
			}
		}

		/// <summary>
		/// Can be called again to rebind the handle; passing autoDestroy false also removes the
		/// instance from finalization.
		/// </summary>
		protected void InitSelf (IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
				GC.SuppressFinalize (this);
		}

		/// <summary>
		/// Skips destruction for non-owned pointers, which then stay in self, so a disposed
		/// non-owning proxy still answers property calls.
		/// </summary>
		private void CloseHandle ()
		{
			if (self != IntPtr.Zero && autoDestroy) {
				MarshalledNotification_Destruct(self);
				self = IntPtr.Zero;
			}
		}

		void IDisposable.Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}

		public void Dispose ()
		{
			((IDisposable)this).Dispose();
		}

		/// <summary>
		/// Runs once, because the disposed flag makes later calls no-ops. The Disposing event fires
		/// only on explicit disposal, before the handle is closed.
		/// </summary>
		protected virtual void Dispose (bool disposing)
		{
			if (!disposed) {
				if (disposing) {
					var evt = Disposing;
					if (evt != null)
						evt ();
				}

				CloseHandle ();

				disposed = true;
			}
		}

		/// <summary>
		/// Only logs the warning; native cleanup happens solely through Dispose.
		/// </summary>
		~MarshalledNotification ()
		{
			Console.WriteLine ("WARNING: Object of type MarshalledNotification was not disposed");
		}

		/// <summary>
		/// Creates an owned native object through MarshalledNotification_Construct, separate from
		/// the NewNative and DestroyNative pair.
		/// </summary>
		protected virtual void ConstructNative()
		{
			InitSelf( MarshalledNotification_Construct (), autoDestroy: true);
		}

		#region Static native functions

		public static IntPtr NewNative()
		{
			return MarshalledNotification_NewNative();
		}

		public static void DestroyNative(IntPtr mn)
		{
			MarshalledNotification_DestroyNative(mn);
		}

		#endregion

		#endregion

		#region P/Invoke method wrappers

		/// <summary>
		/// Asks the native side for its own pointer value, which need not equal the handle held in
		/// self.
		/// </summary>
		public IntPtr NativePtr { get { return MarshalledNotification_GetNativePtr (((INativeReference)this).Self); } }

		public NotificationType Type
		{
			get
			{
				return MarshalledNotification_GetType(((INativeReference)this).Self);
			}
			set
			{
				MarshalledNotification_SetType(((INativeReference)this).Self, value);
			}
		}

		public String Text
		{
			get
			{
				IntPtr handle = ((INativeReference)this).Self;
				// Converts the native UTF-8 buffer returned by the getter into a managed string.
				return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(MarshalledNotification_GetText(handle));
			}
			set
			{
				IntPtr handle = ((INativeReference)this).Self;
				var marshaler = UTF8StringMarshaler.GetInstance("empty");
				// Encodes value as a UTF-8 buffer. If that yields no buffer, the original value is
				// passed on; otherwise the buffer is read back with PtrToStringAnsi. The buffer is
				// freed after the native call.
				IntPtr utf8 = marshaler.MarshalManagedToNative(value);
				MarshalledNotification_SetText(handle, utf8 == IntPtr.Zero ? value : Marshal.PtrToStringAnsi(utf8));
				marshaler.CleanUpNativeData(utf8);
			}
		}

		public bool HasText
		{
			get
			{
				return MarshalledNotification_GetHasText(((INativeReference)this).Self);
			}
		}

		public bool WasAppLaunchedFromNotification
		{
			get
			{
				return MarshalledNotification_GetWasAppLaunchedFromNotification(((INativeReference)this).Self);
			}
			set
			{
				MarshalledNotification_SetWasAppLaunchedFromNotification(((INativeReference)this).Self, value);
			}
		}

		public bool WasInBackground
		{
			get
			{
				return MarshalledNotification_GetWasInBackground(((INativeReference)this).Self);
			}
			set
			{
				MarshalledNotification_SetWasInBackground(((INativeReference)this).Self, value);
			}
		}

		public String UserData
		{
			get
			{
				IntPtr handle = ((INativeReference)this).Self;
				// Same UTF-8 conversion as Text, applied to the user-data accessors.
				return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(MarshalledNotification_GetUserData(handle));
			}
			set
			{
				IntPtr handle = ((INativeReference)this).Self;
				var marshaler = UTF8StringMarshaler.GetInstance("empty");
				IntPtr utf8 = marshaler.MarshalManagedToNative(value);
				MarshalledNotification_SetUserData(handle, utf8 == IntPtr.Zero ? value : Marshal.PtrToStringAnsi(utf8));
				marshaler.CleanUpNativeData(utf8);
			}
		}

		public bool HasUserData
		{
			get
			{
				return MarshalledNotification_GetHasUserData(((INativeReference)this).Self);
			}
		}
		
		#endregion
	}
}
