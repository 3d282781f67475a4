/*
 * Turns a list of animation tracks into sampled data for a native sampler. OnCurveChanged does the
 * sampling whenever the track list is replaced, a subscribed track's curve is reassigned, the
 * discretization step changes or a non-init Bind happens. It evaluates every curve at evenly
 * spaced times and hands the times and values to native in one call. The AnimationCurves setter
 * keeps Changed subscriptions on the current list's tracks only. Ownership of the separate self
 * handle follows InitSelf and Dispose, and the finalizer only logs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Util;
using System.Runtime.InteropServices;
using Ixtarex.Logs;
using Ixtarex.Collections;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	public class PS3AnimationSampler : PS3Sampler, IDisposable, INativeReference
	{
		[TemplateIgnore(true)]
		private IntPtr self;
		private bool disposed;
		private bool autoDestroy = true;

		/// <summary>
		/// The list starts empty with no subscriptions; OnCurveChanged returns early until tracks
		/// exist.
		/// </summary>
		public PS3AnimationSampler()
		{
			m_curves = new List<PS3AnimationTrack>();
		}

		[AllowNull(false), List(false, false, true)]
		public List<PS3AnimationTrack> AnimationCurves
		{
			get { return m_curves; }
			// Old tracks are unsubscribed before the swap so they stop triggering resampling. The
			// new list must not be null, since the foreach over it would throw
			// NullReferenceException.
			set
			{
				foreach (var track in m_curves)
					track.Changed -= OnCurveChanged;
				m_curves = value;
				foreach (var track in m_curves)
					track.Changed += OnCurveChanged;
				OnCurveChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// On a later bind the tracks are sampled and pushed to the native sampler; on init there
		/// is nothing to read back, as native holds only the samples.
		/// </summary>
		public override void Bind(IntPtr glitchSampler, bool init)
		{
			base.Bind(glitchSampler, init);
			if (!init)
				OnCurveChanged(this, EventArgs.Empty);
		}

		public override bool Equals(object obj)
		{
			var other = obj as PS3AnimationSampler;
			if (other == null)
				return false;
			return true;
		}
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#region native
		#region platform dependent
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PS3AnimationSampler_Destruct(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PS3AnimationSampler_GetValues_private(IntPtr sampler);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PS3AnimationSampler_GetTimes_private(IntPtr sampler);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int PS3AnimationSampler_GetTimeCount_private(IntPtr sampler);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int PS3AnimationSampler_GetValueStride_private(IntPtr sampler);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PS3AnimationSampler_SetTimesAndValues_private(IntPtr sampler, IntPtr times, IntPtr values, int count);

		/// <summary>
		/// These pass-throughs take the native sampler handle as an argument instead of using this
		/// instance's handle.
		/// </summary>
		protected static IntPtr GetValues_private(IntPtr sampler)
		{
			return PS3AnimationSampler_GetValues_private(sampler);
		}

		protected static IntPtr GetTimes_private(IntPtr sampler)
		{
			return PS3AnimationSampler_GetTimes_private(sampler);
		}

		protected static int GetTimeCount_private(IntPtr sampler)
		{
			return PS3AnimationSampler_GetTimeCount_private(sampler);
		}

		protected static int GetValueStride_private(IntPtr sampler)
		{
			return PS3AnimationSampler_GetValueStride_private(sampler);
		}

		protected static void SetTimesAndValues_private(IntPtr sampler, IntPtr times, IntPtr values, int count)
		{
			PS3AnimationSampler_SetTimesAndValues_private(sampler, times, values, count);
		}

		#endregion
		#endregion

		/// <summary>
		/// Without a handle nothing is pushed. The data is rebuilt on the next non-init Bind or the
		/// next change.
		/// </summary>
		void OnCurveChanged(object o, EventArgs e)
		{
			if (Handle == (IntPtr)0)
				return;
			if (m_curves.Count == 0)
				return;
			List<float> deltas = new List<float>();
			List<float> values = new List<float>();

			// The sampled span is the union of all tracks' argument ranges, so every curve is
			// evaluated at every time, including outside its own range.
			float minDelta = float.MaxValue, maxDelta = float.MinValue;
			foreach (var a in m_curves)
			{
				Range<float> dec = a.Curve.ArgumentRange;
				minDelta = Math.Min(minDelta, dec.Min);
				maxDelta = Math.Max(maxDelta, dec.Max);
			}
			// Example: ranges [0,1] and [0.5,2] with step 0.5 give (2-0)/0.5+1 = 5 samples at
			// times 0, 0.5, 1, 1.5 and 2. The cast truncates, so a span that is not a whole number
			// of steps stops short of maxDelta.
			int iteration = (int)((maxDelta - minDelta) / m_discretizationStep) + 1;
			float i = minDelta;
			for (int j = 0; j < iteration; ++j)
			{
				deltas.Add(i);
				// Values are interleaved time-major. With two tracks the layout is t0c0, t0c1,
				// t1c0, t1c1, so values holds (time count × track count) floats.
				foreach (var k in m_curves)
				{
					float val = k.Curve.Evaluate(i);
					values.Add(val);
				}
				i += m_discretizationStep;
			}
			float[] arrayDeltas = deltas.ToArray();
			float[] arrayValues = values.ToArray();
			// The arrays are pinned so the GC cannot move them while native reads the raw
			// pointers. Both handles are freed in finally even if the native call throws.
			var deltasHandle = GCHandle.Alloc(arrayDeltas, GCHandleType.Pinned);
			var valuesHandle = GCHandle.Alloc(arrayValues, GCHandleType.Pinned);
			try
			{
				var deltasPtr = deltasHandle.AddrOfPinnedObject();
				var valuesPtr = valuesHandle.AddrOfPinnedObject();
				// The count is the number of time samples, not the length of the values array.
				PS3AnimationSampler_SetTimesAndValues_private(Handle, deltasPtr, valuesPtr, deltas.Count);
			}
			finally
			{
				valuesHandle.Free();
				deltasHandle.Free();
			}
		}

		/// <summary>
		/// Setting the step resamples immediately; a smaller step yields proportionally more
		/// samples.
		/// </summary>
		public float DiscretizationStep
		{
			get { return m_discretizationStep; }
			set
			{
				m_discretizationStep = value;
				OnCurveChanged(this, EventArgs.Empty);
			}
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
		/// autoDestroy false marks self as owned elsewhere and suppresses finalization.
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
				PS3AnimationSampler_Destruct(self);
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
		/// Repeated calls do nothing. Disposing handlers run before the native object is
		/// destructed.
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

		~PS3AnimationSampler()
		{
			Console.WriteLine("WARNING: Object of type PS3AnimationSampler was not disposed");
		}

		private List<PS3AnimationTrack> m_curves;

		/// <summary>
		/// The default step is 0.1, giving ten samples per unit of curve argument plus one.
		/// </summary>
		private float m_discretizationStep = 0.1F;

	}
}
