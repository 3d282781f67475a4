/*
 * Exposes gamepad input from the native engine library through static calls. Button state comes
 * back as a one-byte bool, and stick positions are written by native code into a Vector2 that the
 * wrapper returns. The instance side only holds an optional native pointer set by InitSelf and
 * released once through Dispose, so the static queries work without any instance.
 */
using System;
using System.Runtime.InteropServices;
namespace Ixtarex.Engine
{
	public class GamepadEvents : IDisposable, INativeReference
	{
		#region Import
		[DllImport("nativeengine", EntryPoint = "GamepadEvents_Destruct", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GamepadEvents_Destruct(IntPtr self);

		[DllImport("nativeengine", EntryPoint = "GamepadEvents_GamepadIsButtonDown", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool GamepadEvents_GamepadIsButtonDown(Int32 button);

		[DllImport("nativeengine", EntryPoint = "GamepadEvents_GetLeftStickValues", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GamepadEvents_GetLeftStickValues(IntPtr ret);

		[DllImport("nativeengine", EntryPoint = "GamepadEvents_GetRightStickValues", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GamepadEvents_GetRightStickValues(IntPtr ret);

		#endregion
		#region Fields

		[Ixtarex.Templates.TemplateIgnore(true)]		// GamepadEvents* 
		private IntPtr self;

		private bool disposed = false;

		IntPtr INativeReference.Self
		{
			[Ixtarex.Templates.TemplateIgnore(true)]
			get
			{
				// A zero pointer means either InitSelf never ran or CloseHandle has already
				// released it; both cases report as disposed.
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
			// With autoDestroy false the native object is owned elsewhere, so the finalizer
			// warning is suppressed and CloseHandle will leave the pointer untouched.
			if (!autoDestroy)
				GC.SuppressFinalize(this);
		}
		#endregion
		#region Destructors

		private void CloseHandle()
		{
			if (self != IntPtr.Zero && autoDestroy)
			{
				GamepadEvents_Destruct(self);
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
		~GamepadEvents()
		{
			System.Console.WriteLine("WARNING: Object of type GamepadEvents was not disposed");
		}

		#endregion

		#region Static functions
		public static bool GamepadIsButtonDown(Int32 button)
		{
			return GamepadEvents_GamepadIsButtonDown(button);
		}

		public static unsafe Vector2 GetLeftStickValues()
		{
			Vector2 ret = default(Vector2);
			// Native code writes the stick values straight into this stack local through its
			// address; a local struct is not moved by the garbage collector, so the pointer stays
			// valid for the whole call.
			GamepadEvents_GetLeftStickValues(new IntPtr(&ret));
			return ret;
		}

		public static unsafe Vector2 GetRightStickValues()
		{
			Vector2 ret = default(Vector2);
			GamepadEvents_GetRightStickValues(new IntPtr(&ret));
			return ret;
		}

		#endregion
		private bool autoDestroy = true;

	}
}
