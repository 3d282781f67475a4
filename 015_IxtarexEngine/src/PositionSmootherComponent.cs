/*
 * Wraps a native position smoother. The constructor creates the native object, and each start and
 * post-update forwards to it with the game object's native handle, the world's frame and constant
 * delta times in seconds, and the SmoothRotation flag. Dispose raises Disposing, then destroys the
 * native object once and clears the handle, after which Self throws ObjectDisposedException.
 */
using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	[Component("Animation/Position Smoother")]
	public class PositionSmootherComponent : Component, IDisposable, INativeReference
	{
		#region COMPONENT API
		/// <summary>
		/// Passed to the native update on every post-update, so a change takes effect on the next
		/// frame.
		/// </summary>
		public bool SmoothRotation { get; set; } = false;
		#endregion

		#region CONSTRUCTOR & DESTRUCTOR
		public PositionSmootherComponent()
		{
			ConstructNative();
		}
		#endregion

		#region ENGINE CALLBACKS
		public override void OnStart()
		{
			base.OnStart();
			OnStart(((INativeReference)GameObject).Self);
		}

		public override void OnPostUpdate()
		{
			base.OnPostUpdate();
			OnPostUpdate(((INativeReference)GameObject).Self, World.DeltaTime.Seconds, World.ConstantDeltaTime.Seconds, SmoothRotation);
		}
		#endregion

		#region NATIVE CONNECTION
		[Ixtarex.Templates.TemplateIgnore]
		IntPtr INativeReference.Self
		{
			get
			{
				// A zero handle means the native object was destroyed or never set, so every
				// native call made through Self fails here.
				if (self == IntPtr.Zero) throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				return self;
			}
		}

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void PositionSmootherComponent_Destruct(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr PositionSmootherComponent_Construct();
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void PositionSmootherComponent_OnStart(IntPtr self, IntPtr gameObject);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void PositionSmootherComponent_OnPostUpdate(IntPtr self, IntPtr gameObject, float deltaTime, float constantDeltaTime, [MarshalAs(UnmanagedType.U1)]bool smoothRotation);

		private bool disposed = false;
		[Ixtarex.Templates.TemplateIgnore]
		private IntPtr self;
		protected event Action Disposing;

		private bool autoDestroy = true;

		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			// An object that does not own its native handle gets no finalizer warning, so
			// finalization is turned off.
			if (!autoDestroy)
				GC.SuppressFinalize(this);
		}
		private void CloseHandle()
		{
			// With autoDestroy false, the native object is left alone and self keeps its value.
			if (self != IntPtr.Zero && autoDestroy)
			{
				PositionSmootherComponent_Destruct(self);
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
			// The flag keeps a second Dispose from raising Disposing again or destroying the
			// native object twice.
			if (!this.disposed)
			{
				if (disposing)
				{
					Disposing?.Invoke();
				}
				CloseHandle();
				this.disposed = true;
			}
		}

		/// <summary>
		/// Runs only when neither Dispose nor InitSelf suppressed finalization, and it only writes
		/// a console warning.
		/// </summary>
		~PositionSmootherComponent()
		{
			System.Console.WriteLine("WARNING: Object of type PositionSmootherComponent was not disposed");
        }

		protected virtual void ConstructNative()
		{
			InitSelf(PositionSmootherComponent_Construct());

		}

		public void OnStart(IntPtr gameObject)
		{
			PositionSmootherComponent_OnStart(((INativeReference)this).Self, gameObject);
		}

		public void OnPostUpdate(IntPtr gameObject, float deltaTime, float constantDeltaTime, [MarshalAs(UnmanagedType.U1)]bool smoothRotation)
		{
			PositionSmootherComponent_OnPostUpdate(((INativeReference)this).Self, gameObject, deltaTime, constantDeltaTime, smoothRotation);
		}

		#endregion
	}
}
