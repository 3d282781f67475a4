/*
 * Editor-facing bloom settings that drive one Bloom instance per rendered view. UpdateBloom looks
 * up or creates the Bloom for the view's ViewId, copies every setting onto it, runs it on the
 * source colour texture and publishes its TailLoss. GetBloomTextures returns that view's pass
 * results for compositing. Destroying the component disposes every per-view Bloom.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	[KeepInHeadlessMode(false)]
	[Component("Graphics/Post Process/Bloom", false)]
	public class BloomComponent : Component
	{
        public static bool Enable { get; set; } = true;
        /// <summary>
        /// When the static Enable is false, each component created afterwards starts disabled.
        /// </summary>
        protected override void OnCreate()
        {
            if(!Enable)
            {
                Enabled = false;
            }
        }
        protected override void OnDestroy()
		{
			foreach (var data in blooms)
			{
				data.Value.Dispose();
			}

			blooms.Clear();
		}

		public void UpdateBloom(RenderTarget source, RenderInfo renderInfo)
		{
			var bloom = this.GetBloom(renderInfo); 

			this.FillBloom(bloom);

			bloom.Update(source.ColorTexture);

			this.TailLoss = bloom.TailLoss;
		}

		/// <summary>
		/// Passes is set last. Sigma, SigmaScale and Sampling rebuild kernels sized to the old pass
		/// count, and the following Update rebuilds them again once it sees Passes changed. These
		/// values overwrite Bloom's own defaults on every update.
		/// </summary>
		public void FillBloom(Bloom bloom)
		{
			bloom.Threshold = this.Threshold;
			bloom.Sigma = this.Sigma;
			bloom.BrightPassDownscaleFactor = this.BrightPassDownscaleFactor;
			bloom.SigmaScale = this.SigmaScale;
			bloom.Sampling = this.Sampling;
			bloom.Clamp = this.Clamp;
			bloom.PreScaleDown = this.PreScaleDown;
			bloom.Passes = this.Passes;
		}

		public IEnumerable<Texture> GetBloomTextures(RenderInfo renderInfo)
		{
			return this.GetBloom(renderInfo).GetBloomTextures();
		}

		public Bloom GetBloom(RenderInfo renderInfo)
		{
			Bloom bloom;

			// Keyed by view, so each view keeps targets sized for its own source.
			if (!this.blooms.TryGetValue(renderInfo.ViewId, out bloom))
			{
				this.blooms[renderInfo.ViewId] = bloom = new Bloom();
			}

			return bloom;
		}

		[TemplateIgnore(true)]
		public bool Advanced
		{
			get;
			set;
		}
        public float Intensity
        {
            get;
            set;
        } = 0.5f;
        public float Threshold
        {
            get;
            set;
        } = 0.2f;
        public float Clamp
        {
            get;
            set;
        } = 15000;
		[Browsable(true), VisibleIf(nameof(Advanced))]
		public float TailLoss
		{
			get;
			private set;
		}
		[VisibleIf(nameof(Advanced))]
        public int BrightPassDownscaleFactor
        {
            get;
            set;
        } = 2;
        [VisibleIf(nameof(Advanced))]
        public bool PreScaleDown
        {
            get;
            set;
        } = true;
        [VisibleIf(nameof(Advanced))]
        public int Passes
        {
            get;
            set;
        } = 3;
        [VisibleIf(nameof(Advanced))]
        public float Sigma
        {
            get;
            set;
        } = 1;
        [VisibleIf(nameof(Advanced))]
        public float SigmaScale
        {
            get;
            set;
        } = 1.3f;

        [VisibleIf(nameof(Advanced))]
        public BloomSampling Sampling
        {
            get;
            set;
        } = BloomSampling.DualLinearAuto;

		/// <summary>
		/// IntPtr keys are compared with a dedicated comparer; entries are disposed and cleared in
		/// OnDestroy.
		/// </summary>
		private Dictionary<IntPtr, Bloom> blooms = new Dictionary<IntPtr, Bloom>(MoreRuntime.IntPtrEqualityComparer);
	}
}
