/*
 * Builds a one-dimensional Gaussian blur kernel and loads it into a blur material. In the kernel,
 * each sample beside the centre stands for two neighbouring texels and sits at an offset shifted
 * toward the heavier one. LinearGaussianKernel integrates NormalGaussian over each sample's
 * interval with Simpson's rule and records the raw sum's shortfall from 1 as Loss. It then
 * normalizes the weights. BlurMaterial loads the material for one axis and caches its weight,
 * offset and UV parameters, rebuilding them on every data change. ApplyKernelParameters and
 * CorrectUv write into those cached parameters.
 */
using System;
using System.Collections.Generic;

namespace Ixtarex.Engine
{
	public class LinearGaussianKernel
	{
		/// <summary>
		/// Tries sizes 5, 9 and 13 in turn and keeps the first whose Loss is within maxLoss; if
		/// none is, the size 13 kernel is returned anyway.
		/// </summary>
		public static LinearGaussianKernel FromSigmaLoss(float sigma, float maxLoss)
		{
			var kernel = new LinearGaussianKernel(5, sigma);
			if (kernel.Loss > maxLoss)
				kernel = new LinearGaussianKernel(9, sigma);
			if (kernel.Loss > maxLoss)
				kernel = new LinearGaussianKernel(13, sigma);
			return kernel;
		}

		public static LinearGaussianKernel FromSigmaSize(float sigma, int kernelSize)
		{
			return new LinearGaussianKernel(kernelSize, sigma);
		}

		protected LinearGaussianKernel(int size, float sigma)
		{
			if (size == 0)
				throw new ArgumentException("Kernel size can't be zero");
			KernelSize = size;
			Sigma = sigma;
			Weights = new List<float>();
			Offsets = new List<float>();

			bool isEven = (size & 1) == 0;
			int samplingSubdivisions = 4;
			float weightSum = 0;
			// Each sample beside the centre covers two texels, so odd size 5 gives half = 3
			// samples and the loop runs i = -1..1.
			int half = size / 2 + (isEven ? 0 : 1);
			SampleCount = half;
			for (int i = -half / 2; i <= half / 2; ++i)
			{
				float center = i * 2;
				// Trace for size 5: i = 0 covers [-0.5, 0.5] with offset 0; i = 1 has centre 1.5
				// and covers [0.5, 2.5], texels 1 and 2; i = -1 mirrors it over [-2.5, -0.5].
				if (!isEven)
					center -= Math.Sign(i) * 0.5f;
				float xmin = center - 1;
				float xmax = center + 1;
				if ((!isEven) && i == 0)
				{
					xmin = -0.5f;
					xmax = 0.5f;
				}
				float w1 = Numerics.SimpsonRule(x => Numerics.NormalGaussian(x, sigma), xmin, center, samplingSubdivisions);
				float w2 = Numerics.SimpsonRule(x => Numerics.NormalGaussian(x, sigma), center, xmax, samplingSubdivisions);
				var weight = w1 + w2;
				weightSum += weight;

				Weights.Add(weight);
				float offset;
				if (isEven)
				{
					offset = 2 * i + w2 / weight;
				}
				else
				{
					// The offset lies between the pair's two texel centres in proportion to their
					// weights: for i = 1 it is 1 plus the share of [1.5, 2.5] in the pair's
					// weight.
					if (i > 0)
						offset = 2 * i - 1 + w2 / weight;
					else if (i < 0)
						offset = 2 * i + w2 / weight;
					else
						offset = 0;
				}
				Offsets.Add(offset);
			}
			// Loss is taken from the raw integral sum before the weights are divided by it, so the
			// stored weights add up to 1.
			Loss = 1 - weightSum;
			for (int i = 0; i < Weights.Count; ++i)
				Weights[i] /= weightSum;
		}

		public int KernelSize { get; private set; }
		public int SampleCount { get; private set; }
		public float Sigma { get; private set; }
		public List<float> Weights { get; private set; }
		public List<float> Offsets { get; private set; }
		public float Loss { get; private set; }
	}

	public class BlurMaterial : IDisposable
	{
		public Material Material { get; private set; }
		public BlurAxis Axis { get; private set; }

		/// <summary>
		/// Sized for at most seven samples: the centre plus three positive-side weights, and the
		/// centre plus three offsets on each side.
		/// </summary>
		private IMaterialParameter[] weightParams;
		private IMaterialParameter[] offsetParams;
		
		private IMaterialParameter uvScaleParam;
		private IMaterialParameter uvOffsetParam;

		public void Dispose()
		{
			Material?.Dispose();
			Material = null;
		}

		public bool Valid
		{
			get { return Material != null; }
		}

		void ReleaseMaterial()
		{
			if (Material != null)
			{
				Material.DataChanged -= material_DataChanged;
				Material.Dispose();
				Material = null;
			}
		}

		void UpdateMaterial()
		{
			ReleaseMaterial();

			Material = Material.FromFile(@"PostProcess/Blur.bdae", Axis.ToString() + 5);
			// Resetting to -1 forces the next ApplyKernelParameters to set a technique on the
			// newly loaded material.
			lastKernelSampleCount = -1;

			weightParams = new IMaterialParameter[4];
			for (int i = 0; i < 4; ++i)
			{
				weightParams[i] = Material.GetParameter(string.Format("Weight{0}", i));
			}

			offsetParams = new IMaterialParameter[7];
			for (int i = 0; i < 7; ++i)
			{
				offsetParams[i] = Material.GetParameter(string.Format("Offset{0}", i));
			}

			uvScaleParam = Material.GetParameter("uvScale");
			uvOffsetParam = Material.GetParameter("uvOffset");

			Material.DataChanged += material_DataChanged;
		}

		int lastKernelSampleCount = -1;

		public BlurMaterial(BlurAxis axis)
		{
			Axis = axis;

			UpdateMaterial();
		}

		void material_DataChanged()
		{
			UpdateMaterial();
		}

		public void ApplyKernelParameters(LinearGaussianKernel kernel)
		{
			// The technique is named by axis and sample count and is set only when the count
			// changes.
			if (lastKernelSampleCount != kernel.SampleCount)
				Material.CurrentTechnique = string.Format("{0}{1}", Axis, kernel.SampleCount);
			lastKernelSampleCount = kernel.SampleCount;
			int half = kernel.SampleCount / 2;
			float w = kernel.Weights[half];
			float o = kernel.Offsets[half];
			weightParams[0].SetValue(w);
			offsetParams[0].SetValue(o);
			// Trace for SampleCount 5: Weight0 and Offset0 take index 2. At i = 1, Weight1 =
			// Weights[3], Offset1 = Offsets[3] and Offset2 = Offsets[1]. At i = 2, Weight2 and
			// Offset3 take index 4 and Offset4 takes index 0. Negative-side weights are not
			// written.
			for (int i = 1; i <= half; ++i)
			{
				w = kernel.Weights[half + i];
				weightParams[i].SetValue(w);
				o = kernel.Offsets[half + i];
				offsetParams[i * 2 - 1].SetValue(o);
				o = kernel.Offsets[half - i];
				offsetParams[i * 2].SetValue(o);
			}
		}

		public void CorrectUv(Texture source, Texture target, bool integralScale)
		{
			var scale = Vector2.One;

			if (integralScale)
			{
				// Example: a source 1000 wide and a target 300 wide give floor(3.33) = 3, so the x
				// scale is 300 * 3 / 1000 = 0.9. Only the part of the source that is a whole
				// multiple of the target is read.
				float sampleScaleX = GameMath.Floor((float)source.Width / (float)target.Width);
				float sampleScaleY = GameMath.Floor((float)source.Height / (float)target.Height);
				scale = new Vector2(target.Width * sampleScaleX / source.Width, target.Height * sampleScaleY / source.Height);
			}
			// Shifts from a target texel centre to a source texel centre.
			var offset = new Vector2(
				-0.5f / target.Width + 0.5f / source.Width,
				-0.5f / target.Height + 0.5f / source.Height);

			uvScaleParam.SetValue(scale);
			uvOffsetParam.SetValue(offset);

		}
	}
}
