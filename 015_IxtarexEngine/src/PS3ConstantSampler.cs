/*
 * Keeps one Vector4 in step between managed code and a native sampler. On an init Bind the value
 * is read from native. On a later Bind the cached value is written back. The Value setter writes
 * through only when the value changes and a handle exists. Equality and hashing look only at the
 * value. The self handle's lifetime follows InitSelf and Dispose.
 */
using Ixtarex.Templates;
using Ixtarex.Util;
using System;
using System.Runtime.InteropServices;
namespace Ixtarex.Engine
{
	public class PS3ConstantSampler : PS3Sampler, IDisposable, INativeReference
	{
		private Vector4 _Value;

		[TemplateIgnore(true)]
		private IntPtr self;
		private bool disposed;
		private bool autoDestroy = true;

		/// <summary>
		/// base.Bind runs first, so Handle is current before it is read. Values assigned while no
		/// handle existed are therefore delivered on the next non-init bind.
		/// </summary>
		public override void Bind(IntPtr glitchSampler, bool init)
		{
			base.Bind(glitchSampler, init);
			if (init)
			{
				_Value = GetValue_private(Handle);
			}
			else
			{
				SetValue_private(Handle, _Value);
			}
		}

		public override bool Equals(object obj)
		{
			var other = obj as PS3ConstantSampler;
			if (other == null)
				return false;
			// Two samplers holding the same Vector4 compare equal whatever their handles;
			// GetHashCode matches this.
			return _Value.Equals(other._Value);
		}
		public override int GetHashCode()
		{
			return _Value.GetHashCode();
		}
		public Vector4 Value
		{
			get { return _Value; }
			set
			{
				// With Handle zero the value is only cached until the next non-init Bind. Equal
				// values skip the native call.
				if (value != _Value && Handle != (IntPtr)0)
				{
					SetValue_private(Handle, value);
				}
				_Value = value;
			}
		}

		#region native
		#region platform dependent
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PS3ConstantSampler_Destruct(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern Vector4 PS3ConstantSampler_GetValue_private(IntPtr sampler);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PS3ConstantSampler_SetValue_private(IntPtr sampler, Vector4 value);

		protected static Vector4 GetValue_private(IntPtr sampler)
		{
			return PS3ConstantSampler_GetValue_private(sampler);
		}

		protected static void SetValue_private(IntPtr sampler, Vector4 value)
		{
			PS3ConstantSampler_SetValue_private(sampler, value);
		}

		#endregion
		#endregion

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
		/// autoDestroy false leaves destruction to the owner and disables finalization.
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
				PS3ConstantSampler_Destruct(self);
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
		/// The disposed flag makes Dispose idempotent. Handlers run before CloseHandle clears self.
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
		/// Logging only; without Dispose the native object stays alive.
		/// </summary>
		~PS3ConstantSampler()
		{
			Console.WriteLine("WARNING: Object of type PS3ConstantSampler was not disposed");
		}
	}
}
