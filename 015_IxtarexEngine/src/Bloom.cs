/*
 * Builds a chain of progressively smaller, blurred copies of the bright parts of a texture for
 * bloom. Update first rebuilds render targets and kernels when the source size or settings have
 * changed. It then thresholds and clamps the source into a downscaled bright-pass target. For each
 * pass it downsamples the previous result, blurs it horizontally into a second target and blurs it
 * vertically back. GetBloomTextures exposes the finished target of every pass for a later
 * composite. Kernel sigma grows by SigmaScale per pass, and TailLoss reports the largest Loss
 * among the kernels. GetKernelPreview runs the same chain on a small dot image to sample the
 * combined blur profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
	public class Bloom
	{
        /// <summary>
        /// Created on first use by GetKernelPreview and kept for later calls: a 256x256 source with
        /// a 2x2 white dot at 128..129, the target it is composed into, and the compose material.
        /// </summary>
        private Texture2D previewSource;
        private RenderTarget previewTarget;
        private Material previewComposeMaterial;
        private float tailLoss;
        /// <summary>
        /// Upper bound for Passes; GetKernelPreview also zeroes the bloomWeight parameters up to
        /// this index.
        /// </summary>
        public const int MaxPasses = 5;

        private Material brightPassMaterial;
		private Material downscaleMaterial;
		private BlurMaterial blurHMaterial;
		private BlurMaterial blurVMaterial;
		private RenderTarget brightPassTarget;
		/// <summary>
		/// One target pair per pass. Pass i downsamples into list 0, blurs horizontally into list 1
		/// and vertically back into list 0, so list 0 holds each finished pass.
		/// </summary>
		private List<RenderTarget> bloomBlurTargets0;
		private List<RenderTarget> bloomBlurTargets1;
		/// <summary>
		/// One kernel per pass; it needs at least Passes entries before Update indexes it.
		/// </summary>
		private LinearGaussianKernel[] kernels;

	    private int passes = 3;
        public float Intensity
        {
            get;
            set;
        } = 1;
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
	    public float TailLoss => this.tailLoss;

        public bool Enabled
        {
            get;
            set;
        } = true;

        private float sigma = 3, sigmaScale = 1;
	    private BloomSampling sampling = BloomSampling.DualLinear5;

	    /// <summary>
	    /// Fixed halving between successive blur passes, separate from BrightPassDownscaleFactor.
	    /// </summary>
	    private int downscaleFactor = 2;

		/// <summary>
		/// Settings the current render targets were built for. They start at zero and Passes is at
		/// least 1, so the first Update always allocates.
		/// </summary>
		private int previousSourceWidth;
		private int previousSourceHeight;
		private int previousBrightPassDownscaleFactor;
		private bool previousPreScaleDown;
		private int previousPasses;

		public float Sigma
		{
			get
			{
				return this.sigma;
			}
			set
			{
				// Kernels are rebuilt only on an actual change, and the array is sized to the
				// current Passes.
				if (this.sigma != value)
				{
					this.sigma = value;

					this.UpdateKernels();
				}
			}
		}

		public float SigmaScale
		{
			get
			{
				return this.sigmaScale;
			}
			set
			{
				if (this.sigmaScale != value)
				{
					this.sigmaScale = value;

					this.UpdateKernels();
				}
			}
		}

		public int Passes
		{
			get
			{
				return this.passes;
			}
			set
			{
				// Clamped to 1..MaxPasses, so 0 becomes 1 and 8 becomes 5. Kernels are not rebuilt
				// here; UpdateRenderTargets rebuilds them once it sees Passes differ from the
				// value the targets were made for.
				this.passes = GameMath.Clamp(value, 1, Bloom.MaxPasses);
			}
		}

		public int BrightPassDownscaleFactor
		{
			get;
            set;
        } = 2;
        public bool PreScaleDown
        {
            get;
            set;
        } = true;
		public BloomSampling Sampling
		{
			get
			{
				return this.sampling;
			}
			set
			{
				// Unlike Sigma, this rebuilds the kernels even when the value is unchanged.
				this.sampling = value;
				this.UpdateKernels();
			}
		}

		public Bloom()
		{
			previousSourceWidth = 0;
			previousSourceHeight = 0;
			this.UpdateMaterials();
			this.UpdateKernels();
		}

		protected void UpdateMaterials()
		{
			// Existing materials are disposed and unsubscribed first, so reloading after
			// DataChanged does not stack a second handler on a live material.
			this.ReleaseMaterials();
			this.downscaleMaterial = Material.FromFile("PostProcess/Downscale.bdae", "Downscale");
			this.brightPassMaterial = Material.FromFile("PostProcess/Bloom.bdae", "BrightPass");
			this.blurHMaterial = new BlurMaterial(BlurAxis.Horizontal);
			this.blurVMaterial = new BlurMaterial(BlurAxis.Vertical);
            this.downscaleMaterial.DataChanged += this.material_DataChanged;
			this.brightPassMaterial.DataChanged += this.material_DataChanged;
		}

		/// <summary>
		/// Reloads all four materials whenever either file-based material reports new data. Kernel
		/// parameters are applied again on every Update, so the new blur materials need no extra
		/// setup.
		/// </summary>
		private void material_DataChanged()
		{
			this.UpdateMaterials();
		}

		public bool ValidMaterials
		{
			get
			{
				return this.downscaleMaterial != null
					&& this.brightPassMaterial != null
					&& this.blurHMaterial != null
					&& this.blurVMaterial != null;
			}
		}

		public void Update(Texture source)
		{
			// Must run first: it allocates the targets and, when Passes changed, resizes the
			// kernel array that the loop below indexes.
			this.UpdateRenderTargets(source);

			// bright pass
			this.CorrectUv(this.brightPassMaterial, source, this.brightPassTarget.ColorTexture, true);
			this.brightPassMaterial.GetParameter("bloomThreshold").SetValue(this.Threshold);   
			this.brightPassMaterial.GetParameter("bloomClamp").SetValue(this.Clamp);
			this.brightPassTarget.BlitTexture(source, brightPassMaterial);

			// Each pass reads the previous pass's finished output, starting from the bright-pass
			// result.
			RenderTarget input = this.brightPassTarget;

			for (int i = 0; i < this.Passes; i++)
			{
				var kernel = this.kernels[i];

				this.blurHMaterial.ApplyKernelParameters(kernel);
				this.blurVMaterial.ApplyKernelParameters(kernel);

				// downsample
				this.CorrectUv(this.downscaleMaterial, input.ColorTexture, this.bloomBlurTargets0[i].ColorTexture, true);

				// Blitting into the smaller target with the linear filtering set in
				// UpdateRenderTargets averages texels while shrinking; CorrectUv keeps texel
				// centres aligned.
				this.bloomBlurTargets0[i].BlitTexture(input.ColorTexture, this.downscaleMaterial);

				// horizontal blur
				this.blurHMaterial.CorrectUv(this.bloomBlurTargets0[i].ColorTexture, this.bloomBlurTargets1[i].ColorTexture, true);

				this.bloomBlurTargets1[i].BlitTexture(this.bloomBlurTargets0[i].ColorTexture, this.blurHMaterial.Material);

				// vertical blur
				this.blurVMaterial.CorrectUv(this.bloomBlurTargets1[i].ColorTexture, this.bloomBlurTargets0[i].ColorTexture, true);

				this.bloomBlurTargets0[i].BlitTexture(this.bloomBlurTargets1[i].ColorTexture, this.blurVMaterial.Material);

				// The vertically blurred result in list 0 feeds the next, smaller pass.
				input = this.bloomBlurTargets0[i];
			}

		}

        /// <summary>
        /// Returns a 256-value horizontal cross-section of the combined bloom response to a point.
        /// The 2x2 dot is blurred by the normal chain, each pass texture is weighted 1/count in the
        /// Preview material, and the red channel of row 128 is read back. Because Update runs on
        /// the 256x256 source, the next Update with a real source sees a size change and rebuilds
        /// all targets.
        /// </summary>
        public float[] GetKernelPreview()
        {
            if (previewTarget == null)
            {
                previewTarget = new RenderTarget(256,256, PixelFormat.R32Float, DepthFormat.None, RenderTargetOptions.CanRead);
            }

            if (previewSource == null)
            {
                previewSource = Texture2D.FromGenerator<Color>(256, 256,
                    (x, y) => x >= 128 && x <= 129 && y >= 128 && y <= 129 ? new Color(1, 1, 1, 1) : Color.Black,
                    PixelFormat.R32Float, true, Texture.BindFlag.None);
            }

            if(previewComposeMaterial == null)
            {
                previewComposeMaterial = Material.FromFile("PostProcess/Bloom.bdae", "Preview");
                previewComposeMaterial.GetParameter("uvScale").SetValue(1f);
                previewComposeMaterial.GetParameter("uvOffset").SetValue(0f);
            }

            Update(previewSource);

            int i = 0;
            List<Texture> bloomTextures = GetBloomTextures().ToList();
            foreach (var texture in bloomTextures)
            {
                previewComposeMaterial.GetParameter("bloom" + i).SetValue(texture);
                // Equal weights: 3 passes give 1/3 each. The loop below zeroes the unused slots so
                // that textures left from an earlier call with more passes add nothing.
                previewComposeMaterial.GetParameter("bloomWeight" + i).SetValue(1f / bloomTextures.Count);
                i++;
            }

            for(;i < Bloom.MaxPasses; i++)
            {
                previewComposeMaterial.GetParameter("bloomWeight" + i).SetValue(0f);
            }

            previewTarget.BlitTexture((Texture)previewSource, previewComposeMaterial);

            Color[] pixels = ReadPixels(previewTarget);

            float[] result = new float[previewTarget.Width];

            for (int x = 0; x < previewTarget.Width; x++)
            {
                // Row 128 passes through the dot, and R carries the single float channel.
                result[x] = pixels[128 * previewTarget.Width + x].R;
            }
                        

            return result;
        }

		/// <summary>
		/// Reads the colour attachment back in its own pixel format and turns each SizeInBytes
		/// chunk into one Color. A 256x256 R32Float target, at 4 bytes per pixel, yields 65536
		/// pixels.
		/// </summary>
		private Color[] ReadPixels(RenderTarget target)
		{
			var format = target.GetPixelFormat(RenderTarget.AttachmentType.Color, 0);
			var bytes = target.ReadPixels(RenderTarget.AttachmentType.Color, 0, format, RenderTarget.FlipOp.Auto);
			var size = format.SizeInBytes();
			var pixels = new Color[bytes.Length / size];

			for (int i = 0; i < pixels.Length; i++)
			{
				pixels[i] = Color.FromBytes(format, bytes, i * size);
			}

			return pixels;
		}

		/// <summary>
		/// Builds one kernel per pass with sigma = Sigma * SigmaScale^i, so Sigma 1 and SigmaScale
		/// 1.3 give 1, 1.3 and 1.69 over three passes. DualLinearAuto lets the kernel size follow
		/// from a 0.06 loss target, while the other modes fix the size.
		/// </summary>
		private void UpdateKernels()
		{
			if (this.kernels == null || this.kernels.Length != this.Passes)
			{
				this.kernels = new LinearGaussianKernel[this.Passes];
			}

			this.tailLoss = 0;

			for (int i = 0; i < this.Passes; i++)
			{
				LinearGaussianKernel kernel;

				if (this.Sampling == BloomSampling.DualLinearAuto)
				{
					kernel = LinearGaussianKernel.FromSigmaLoss(
						this.Sigma * GameMath.Pow(this.SigmaScale, i),
						0.06f);
				}
				else
				{
					// Fixed sizes per mode: DualLinear5 uses 5, DualLinear7 uses 13, and any other
					// value uses 9.
					int size = this.Sampling == BloomSampling.DualLinear5 ? 5
						: this.Sampling == BloomSampling.DualLinear7 ? 13
						: 9;

					kernel = LinearGaussianKernel.FromSigmaSize(
						this.Sigma * GameMath.Pow(this.SigmaScale, i),
						size);
				}

				// TailLoss ends up as the largest Loss of any kernel.
				if (kernel.Loss > this.tailLoss)
				{
					this.tailLoss = kernel.Loss;
				}

				this.kernels[i] = kernel;
			}

			this.tailLoss = this.kernels?.Max(k => k.Loss) ?? 0;

		}

		/// <summary>
		/// Rebuilds targets only when the source size, bright-pass factor, PreScaleDown or Passes
		/// differ from the stored values, releasing the old targets first. The bright-pass target
		/// is the source size divided by BrightPassDownscaleFactor with integer division, so the
		/// factor must be at least 1. Each pass then halves: 1920x1080 with factor 2 gives 960x540.
		/// With PreScaleDown and 3 passes the blur targets are 480x270, 240x135 and 120x67; without
		/// it they are 960x540, 480x270 and 240x135. Sizes never drop below 1.
		/// </summary>
		private void UpdateRenderTargets(Texture source)
		{
			bool sourceResize = source.Width != this.previousSourceWidth || source.Height != this.previousSourceHeight;
			bool downscaleChanged = this.BrightPassDownscaleFactor != this.previousBrightPassDownscaleFactor
				|| this.PreScaleDown != this.previousPreScaleDown;
			bool passesChanged = this.Passes != this.previousPasses;

			if (sourceResize || downscaleChanged || passesChanged)
			{
				this.UpdateKernels();

				this.previousBrightPassDownscaleFactor = this.BrightPassDownscaleFactor;
				this.previousSourceWidth = source.Width;
				this.previousSourceHeight = source.Height;
				this.previousPasses = this.Passes;
				this.previousPreScaleDown = this.PreScaleDown;

				this.ReleaseTargets();

				var format = source.Format;

				this.brightPassTarget = new RenderTarget(
					source.Width / this.BrightPassDownscaleFactor,
					source.Height / this.BrightPassDownscaleFactor,
					format);

				int width = brightPassTarget.Width, height = brightPassTarget.Height;
				this.bloomBlurTargets0 = new List<RenderTarget>();
				this.bloomBlurTargets1 = new List<RenderTarget>();

				width = brightPassTarget.Width;
				height = brightPassTarget.Height;
				for (int i = 0; i < this.Passes; i++)
				{
					RenderTarget renderTarget = null;
					
					// Halving before allocation makes pass 0 already half the bright-pass size;
					// the branch below halves after allocation instead.
					if (PreScaleDown)
					{

						width /= this.downscaleFactor;
						height /= this.downscaleFactor;

						if (width < 1)
							width = 1;

						if (height < 1)
							height = 1;

					}

					renderTarget = new RenderTarget(width, height, format);
					renderTarget.ColorTexture.Filter = TextureFilter.LinearMipNone;

					this.bloomBlurTargets0.Add(renderTarget);
					renderTarget = new RenderTarget(width, height, format);
					renderTarget.ColorTexture.Filter = TextureFilter.LinearMipNone;
					this.bloomBlurTargets1.Add(renderTarget);

					if (!PreScaleDown)
					{
						width /= this.downscaleFactor;
						height /= this.downscaleFactor;

						if (width < 1)
							width = 1;

						if (height < 1)
							height = 1;
					}
				}

				// Linear filtering on every input lets each blit average neighbouring texels while
				// downsampling. This also changes the filter of the caller's source texture.
				source.Filter = TextureFilter.LinearMipNone;
				this.brightPassTarget.ColorTexture.Filter = TextureFilter.LinearMipNone;
			}
		}

		public IEnumerable<Texture> GetBloomTextures()
		{
			return this.bloomBlurTargets0.Select(t => t.ColorTexture);
		}

		/// <summary>
		/// Sets uvScale and uvOffset for a blit from source to target. With integralScale, sampling
		/// is limited to the largest whole multiple of the target size inside the source. A source
		/// 1921 wide into 960 gives ratio 2 and scale 1920/1921, while 1920 into 960 gives scale 1.
		/// The offset is half a source texel minus half a target texel on each axis.
		/// </summary>
		private void CorrectUv(Material material, Texture source, Texture target, bool integralScale)
		{
			var scale = Vector2.One;

			if (integralScale)
			{
				// the exact ratio between both surfaces, integral values.
				float xRatio = GameMath.Floor((float)source.Width / target.Width);
				float yRatio = GameMath.Floor((float)source.Height / target.Height);

				scale = new Vector2(
					(target.Width * xRatio) / source.Width,
					(target.Height * yRatio) / source.Height);
			}

			var offset = new Vector2(
				-0.5f / target.Width + 0.5f / source.Width,
				-0.5f / target.Height + 0.5f / source.Height);

			material.GetParameter("uvScale").SetValue(scale);
			material.GetParameter("uvOffset").SetValue(offset);
		}

		private void ReleaseMaterials()
		{
			if (this.downscaleMaterial != null)
			{
				this.downscaleMaterial.DataChanged -= this.material_DataChanged;
                this.downscaleMaterial.Dispose();
                this.downscaleMaterial = null;
			}

			if (this.brightPassMaterial != null)
			{
				this.brightPassMaterial.DataChanged -= this.material_DataChanged;
                this.brightPassMaterial.Dispose();
				this.brightPassMaterial = null;
			}

			this.blurHMaterial?.Dispose();
            this.blurHMaterial = null;
            this.blurVMaterial?.Dispose();
            this.blurVMaterial = null;
		}

		private void ReleaseTargets()
		{
			this.brightPassTarget?.Dispose();
			this.brightPassTarget = null;

			if (this.bloomBlurTargets0 != null)
			{
				foreach (var t in this.bloomBlurTargets0)
				{
					t.Dispose();
				}

				this.bloomBlurTargets0 = null;
			}

			if (this.bloomBlurTargets1 != null)
			{
				foreach (var t in bloomBlurTargets1)
				{
					t.Dispose();
				}
				this.bloomBlurTargets1 = null;
			}
		}

		/// <summary>
		/// Runs the release of targets and materials on the render context and waits for it to
		/// finish (Send).
		/// </summary>
		public virtual void Dispose()
		{
            GameApplication.Instance.RenderContext.Run(() =>
            {
                this.ReleaseTargets();
                this.ReleaseMaterials();
            }, SynchronizationContextRunOption.Send);
		}
    }
}
