/*
 * Applies a separable Gaussian blur as a two-pass post process: pass 0 blits through a horizontal
 * material and every later pass through a vertical one, each fed a half kernel of weights.
 * Changing Amount or either sigma recomputes both half kernels and pushes them to each material's
 * "filterKernel" parameter. The weights come from integrating the Gaussian over bins with
 * Simpson's rule and normalizing so that the full symmetric kernel sums to one.
 */
#pragma warning disable 1591
namespace Ixtarex.Engine
{
    using System;
    using Ixtarex.Aspects;

    [ComponentAttribute("Graphics/Post Process/Gaussian Blur", false)]
    [KeepInHeadlessModeAttribute(false)]
    public class GaussianBlur : Component, IPostProcess, System.IDisposable
    {
        public GaussianBlur()
        {
            blurHMaterial = Material.FromFile("PostProcess/GaussianBlur.bdae", "BlurHorizontal");
            blurVMaterial = Material.FromFile("PostProcess/GaussianBlur.bdae", "BlurVertical");

            // With FilterKernelSize 15, each array holds 15 / 2 + 1 = 8 weights: the centre tap
            // and one side, with the other side being its mirror.
            blurHFilter = new float[FilterKernelSize / 2 + 1];
            blurVFilter = new float[FilterKernelSize / 2 + 1];
            UpdateFilters();
        }

        private void UpdateFilters()
        {
            // Amount scales the sigma, and the 0.001 floor keeps the x / sigma division in the
            // integrand from dividing by zero when Amount or a sigma is zero or negative.
            ComputeGaussianFilter1D(GameMath.Max(0.001f, SigmaHorizontal * Amount), blurHFilter);
            ComputeGaussianFilter1D(GameMath.Max(0.001f, SigmaVertical * Amount), blurVFilter);

            blurHMaterial.GetParameter("filterKernel").SetValue(blurHFilter);
            blurVMaterial.GetParameter("filterKernel").SetValue(blurVFilter);
        }

        [FastAccess]
        public float Amount
        {
            get { return amount; }
            set
            {
                // Values are clamped to 0..1, and the filters are rebuilt only on a real change;
                // an Amount of 0 also switches the effect off through PostProcessEnabled.
                var newValue = GameMath.Clamp(value, 0.0f, 1.0f);

                if (newValue != amount)
                {
                    amount = newValue;
                    UpdateFilters();
                }
            }
        }

        [FastAccess]
        public float SigmaHorizontal
        {
            get { return sigmaHorizontal; }
            set
            {
                if (value != sigmaHorizontal)
                {
                    sigmaHorizontal = value;
                    UpdateFilters();
                }
            }
        }

        [FastAccess]
        public float SigmaVertical
        {
            get { return sigmaVertical; }
            set
            {
                if (value != sigmaVertical)
                {
                    sigmaVertical = value;
                    UpdateFilters();
                }
            }
        }

        /// <summary>
        /// Material disposal is handed to the render context with the Send option rather than run
        /// directly on the calling thread.
        /// </summary>
        public virtual void Dispose()
           => GameApplication.Instance.RenderContext.Run(() => DisposeMaterial(), SynchronizationContextRunOption.Send);

        public string RenderLayer => "";

        public virtual bool PostProcessEnabled => blurHMaterial != null && blurVMaterial != null && Amount != 0.0f;

        public virtual int PostProcessPassCount => 2;

        public void PostProcess(RenderTarget source, RenderTarget target, RenderInfo renderInfo, int pass)
           => target.BlitTexture(source.ColorTexture, pass == 0 ? blurHMaterial : blurVMaterial, BlitTextureOptions.None);

        public void DisposeMaterial()
        {
            if (blurHMaterial != null)
            {
                blurHMaterial.Dispose();
                blurHMaterial = null;
            }

            if (blurVMaterial != null)
            {
                blurVMaterial.Dispose();
                blurVMaterial = null;
            }
        }

        public override void OnPostUpdate() => base.OnPostUpdate();

        /// <summary>
        /// Composite Simpson rule over n intervals, where n must be even. With n = 4 the loops add
        /// 4f(a+h), 4f(a+3h) and 2f(a+2h) to f(a)+f(b), then scale the sum by h/3.
        /// </summary>
        public static float SimpsonRule(Func<float, float> func, float a, float b, int n)
        {
            float h = (b - a) / n;
            float result = 0;
            result += func(a);
            result += func(b);

            for (int i = 1; i < n; i += 2)
            {
                result += 4 * func(a + i * h);
            }

            for (int i = 2; i < n - 1; i += 2)
            {
                result += 2 * func(a + i * h);
            }

            return (result * (h / 3));
        }

        public static double ComputeAreaUnderGaussianFunc(float sigma, float low, float high)
        {
            // Integrates the unnormalized Gaussian exp(-x²/2σ²); the missing constant factor
            // cancels in the later normalization.
            return SimpsonRule((x) =>
            {
                var t = x / sigma;
                return (float)Math.Exp(-0.5 * t * t);
            }, low, high, 4);
        }

        public static void ComputeGaussianFilter1D(float sigma, float[] outFilter)
        {
            float weight = 0.0f;
            // Bins are sized so that the last edge lands at 3.0. With 8 entries, step = 3 / 14.5,
            // the centre bin spans ±0.5 step and each later bin spans 2 steps, so entry 7 ends at
            // 14.5 steps.
            float step = 3.0f / (0.5f + (outFilter.Length - 1) * 2.0f);

            for (int i = 0; i < outFilter.Length; i++)
            {
                if (i == 0)
                {
                    outFilter[i] = (float)ComputeAreaUnderGaussianFunc(sigma, -0.5f * step, 0.5f * step);
                    weight += outFilter[i];
                }
                else
                {
                    float w = (float)ComputeAreaUnderGaussianFunc(sigma,
                                                                  (0.5f + (i - 1) * 2.0f) * step,
                                                                  (0.5f + (i) * 2.0f) * step
                                                                 );

                    outFilter[i] = w;
                    // Side weights are counted twice because each stands for both mirrored taps,
                    // so after the division below the centre plus twice the sum of the rest equals
                    // 1.
                    weight += (w * 2.0f);
                }
            }

            for (int i = 0; i < outFilter.Length; i++)
            {
                outFilter[i] /= weight;
            }
        }

        public const int FilterKernelSize = 15;

        private float[] blurHFilter;
        private float[] blurVFilter;

        private Material blurHMaterial;
        private Material blurVMaterial;

        private float amount = 1.0f;
        private float sigmaHorizontal = 1.0f;
        private float sigmaVertical = 1.0f;
    }
}
#pragma warning restore 1591
