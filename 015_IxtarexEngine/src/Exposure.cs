/*
 * Computes auto-exposure on the GPU in a chain of blits. Each Update samples the source image into
 * a 1024-wide row, bins those samples into a 64-wide histogram row, and writes this frame's
 * exposure to a 1-pixel result by mixing the histogram-derived value with the previous frame's
 * exposure. When canRead is true, a separate luminance pass reduces the histogram first and the
 * values can be read back on the CPU; otherwise the mix material reads the histogram directly. Two
 * exposure targets swap roles every Update. Metered values are read back lazily, at most once per
 * Update.
 */
using System;
using System.Linq;

namespace Ixtarex.Engine
{
    public class Exposure : IDisposable
    {
        const int samplesCount = 1024;
        const int binCount = 64;

        /// <summary>
        /// These half-lives, the exposure limits and the frame's delta time reach only the mix
        /// material, as seconds or plain floats, and are re-sent on every Update, so changes apply
        /// on the next frame.
        /// </summary>
        public Time LightenHalfLife { get; set; } = Time.FromSeconds(0.5f);
        public Time DarkenHalfLife { get; set; } = Time.FromSeconds(0.5f);
        public float MinExposure { get; set; } = -1000.0f;
        public float MaxExposure { get; set; } = +1000.0f;
        public float DarkIgnore { get; set; } = 0.80f;
        public float LightIgnore { get; set; } = 0.02f;
        /// <summary>
        /// This range is sent to the histogram pass and to whichever material applies the dark and
        /// light ignore fractions.
        /// </summary>
        public float HistogramMinValue { get; set; } = -16.0f;
        public float HistogramMaxValue { get; set; } = +16.0f;

        /// <summary>
        /// Set by each Update and cleared after one GPU readback, so several metered-property reads
        /// in the same frame share a single read.
        /// </summary>
        bool dirty = true;
        /// <summary>
        /// True only until the first Update, which seeds the previous-exposure target before any
        /// mix reads it.
        /// </summary>
        bool reset = true;
        bool canRead;
        float meteredValue = 0.0f;
        float meteredDark = 0.0f;
        float meteredLight = 0.0f;
        float currentValue = 0.0f;

        RenderTarget histogramTarget = null;
        RenderTarget sampleTarget = null;
        RenderTarget luminanceTarget = null;
        RenderTarget lastExposureTarget = null;
        RenderTarget exposureTarget = null;
        Texture vanDerCorputTexture = null;
        Material sampleMaterial = null;
        Material histogramMaterial = null;
        Material luminanceMaterial = null;
        Material mixMaterial = null;
        Material resetMaterial = null;

        public Exposure(bool canRead)
        {
            this.canRead = canRead;
            Init();
        }

        /// <summary>
        /// Releases any existing resources first, so calling this again replaces the targets and
        /// materials instead of leaking them. canRead decides both the read option on every target
        /// and whether the luminance pass exists.
        /// </summary>
        void Init()
        {
            ReleaseResources();
            var opts = canRead ? RenderTargetOptions.CanRead : RenderTargetOptions.None;

            sampleTarget = new RenderTarget(samplesCount, 32, PixelFormat.RGBAFloat, DepthFormat.None, opts);
            sampleTarget.ColorTexture.Filter = TextureFilter.Point;

            histogramTarget = new RenderTarget(binCount, 32, PixelFormat.RGBAFloat, DepthFormat.None, opts);
            histogramTarget.ColorTexture.Filter = TextureFilter.Point;

            if (canRead)
            {
                luminanceTarget = new RenderTarget(32, 32, PixelFormat.RGBFloat, DepthFormat.None, opts);
                luminanceTarget.ColorTexture.Filter = TextureFilter.Point;
            }

            lastExposureTarget = new RenderTarget(32, 32, PixelFormat.RGBHalf, DepthFormat.None, opts);
            lastExposureTarget.ColorTexture.Filter = TextureFilter.Point;

            exposureTarget = new RenderTarget(32, 32, PixelFormat.RGBHalf, DepthFormat.None, opts);
            exposureTarget.ColorTexture.Filter = TextureFilter.Point;

            vanDerCorputTexture = Texture2D.GenerateVanDerCorput(10);

            sampleMaterial = Material.FromFile("PostProcess/Exposure.bdae", "Sample");
            sampleMaterial.GetParameter("vanDerCorput").SetValue(vanDerCorputTexture);
            histogramMaterial = Material.FromFile("PostProcess/Exposure.bdae", "Histogram");
            resetMaterial = Material.FromFile("PostProcess/Exposure.bdae", "Reset");

            if (canRead)
            {
                luminanceMaterial = Material.FromFile("PostProcess/Exposure.bdae", "Luminance");
                mixMaterial = Material.FromFile("PostProcess/Exposure.bdae", "Mix");
            }
            else
            {
                // Without a luminance pass this variant takes the histogram directly, which is why
                // Update gives it the ignore and histogram-range parameters.
                mixMaterial = Material.FromFile("PostProcess/Exposure.bdae", "MixLuminance");
            }
        }

        public void Update(RenderTarget source, Time time)
        {
            dirty = true;

            // swap exposure targets
            var tmp = lastExposureTarget;
            lastExposureTarget = exposureTarget;
            exposureTarget = tmp;

            if (reset)
            {
                resetMaterial.GetParameter("resetValue").SetValue(Vector2.Zero);
                lastExposureTarget.BlitTexture(histogramTarget.ColorTexture, resetMaterial);
                reset = false;
            }

            histogramMaterial.GetParameter("histogramMinValue").SetValue(HistogramMinValue);
            histogramMaterial.GetParameter("histogramMaxValue").SetValue(HistogramMaxValue);

            if (canRead)
            {
                luminanceMaterial.GetParameter("darkIgnore").SetValue(DarkIgnore);
                luminanceMaterial.GetParameter("lightIgnore").SetValue(LightIgnore);
                luminanceMaterial.GetParameter("histogramMinValue").SetValue(HistogramMinValue);
                luminanceMaterial.GetParameter("histogramMaxValue").SetValue(HistogramMaxValue);
            }
            else
            {
                mixMaterial.GetParameter("darkIgnore").SetValue(DarkIgnore);
                mixMaterial.GetParameter("lightIgnore").SetValue(LightIgnore);
                mixMaterial.GetParameter("histogramMinValue").SetValue(HistogramMinValue);
                mixMaterial.GetParameter("histogramMaxValue").SetValue(HistogramMaxValue);
            }


            mixMaterial.GetParameter("darkenHalfLife").SetValue(DarkenHalfLife.Seconds);
            mixMaterial.GetParameter("lightenHalfLife").SetValue(LightenHalfLife.Seconds);
            mixMaterial.GetParameter("minExposure").SetValue(MinExposure);
            mixMaterial.GetParameter("maxExposure").SetValue(MaxExposure);
            mixMaterial.GetParameter("deltaTime").SetValue(time.Seconds);

            // With SkipFrame set, sampling and histogramming run on alternate frames: frameCount 0
            // samples only, 1 builds the histogram from those samples, 2 samples again. The mix
            // still runs every frame, using the last histogram built.
            if (!SkipFrame || (frameCount & 1) == 0)
                sampleTarget.BlitTexture(source.ColorTexture, Rect(source.ColorTexture), new RectInt(0, 0, sampleTarget.Width, 1), sampleMaterial);

            if (!SkipFrame || (frameCount & 1) == 1)
                histogramTarget.BlitTexture(sampleTarget.ColorTexture, Rect(sampleTarget.ColorTexture), new RectInt(0, 0, histogramTarget.Width, 1), histogramMaterial);

            if (canRead)
            {
                // Reduces the histogram to one pixel; UpdateLuminanceValues reads R as the metered
                // value and G as the light value.
                luminanceTarget.BlitTexture(histogramTarget.ColorTexture, Rect(histogramTarget.ColorTexture), new RectInt(0, 0, 1, 1), luminanceMaterial);
                exposureTarget.BlitTexture(luminanceTarget.ColorTexture, lastExposureTarget.ColorTexture, Rect(luminanceTarget.ColorTexture), new RectInt(0, 0, 1, 1), mixMaterial);
            }
            else
            {
                exposureTarget.BlitTexture(histogramTarget.ColorTexture, lastExposureTarget.ColorTexture, Rect(histogramTarget.ColorTexture), new RectInt(0, 0, 1, 1), mixMaterial);
            }

            frameCount++;
        }

        RectInt Rect(Texture texture) => new RectInt(0, 0, texture.Width, texture.Height);

        /// <summary>
        /// Splits the raw bytes into one Color per pixel by the format's byte size. For example, a
        /// 64x32 target gives 2048 entries.
        /// </summary>
        Color[] ReadPixels(RenderTarget target)
        {
            var pixelFormat = target.GetPixelFormat(RenderTarget.AttachmentType.Color);
            var colorData = target.ReadPixels(RenderTarget.AttachmentType.Color, 0, pixelFormat);
            var stride = pixelFormat.SizeInBytes();

            var result = new Color[colorData.Length / stride];
            for (int i=0; i< result.Length; i++)
            {
                result[i] = Color.FromBytes(pixelFormat, colorData, i * stride);
            }

            return result;
        }

        public Texture CurrentTexture => exposureTarget.ColorTexture;

        public float MeteredLuminance { get { UpdateLuminanceValues(); return meteredValue; } }
        public float MeteredDark { get { UpdateLuminanceValues(); return meteredDark; } }
        public float MeteredLight { get { UpdateLuminanceValues(); return meteredLight; } }
        public float AppliedLumiance { get { UpdateLuminanceValues(); return currentValue; } }

        /// <summary>
        /// Reads pixel (0,0) of the luminance target and then of the exposure target, reusing the
        /// same byte buffer for the second read.
        /// </summary>
        void UpdateLuminanceValues()
        {
            if (dirty)
            {
                var pixelFormat = luminanceTarget.GetPixelFormat(RenderTarget.AttachmentType.Color);
                var colorData = luminanceTarget.ReadPixels(RenderTarget.AttachmentType.Color, 0, pixelFormat);
                var color = Color.FromBytes(pixelFormat, colorData, 0);

                meteredValue = color.R;
                meteredLight = color.G;
                // The dark value is the light value mirrored around the metered value. For
                // example, R 0.5 and G 0.8 give 0.2.
                meteredDark = (color.R * 2.0f) - color.G;

                pixelFormat = exposureTarget.GetPixelFormat(RenderTarget.AttachmentType.Color);
                exposureTarget.ReadPixels(RenderTarget.AttachmentType.Color, colorData, 0, pixelFormat);
                currentValue = Color.FromBytes(pixelFormat, colorData, 0).R;
                dirty = false;
            }
        }

        /// <summary>
        /// Null checks let this run on partly built or already released state; setting each field
        /// to null makes a second call do nothing.
        /// </summary>
        void ReleaseResources()
        {
            histogramTarget?.Dispose();
            histogramTarget = null;

            sampleTarget?.Dispose();
            sampleTarget = null;

            luminanceTarget?.Dispose();
            luminanceTarget = null;

            exposureTarget?.Dispose();
            exposureTarget = null;

            lastExposureTarget?.Dispose();
            lastExposureTarget = null;

            vanDerCorputTexture?.Dispose();
            vanDerCorputTexture = null;

            sampleMaterial?.Dispose();
            sampleMaterial = null;

            histogramMaterial?.Dispose();
            histogramMaterial = null;

            luminanceMaterial?.Dispose();
            luminanceMaterial = null;

            resetMaterial?.Dispose();
            resetMaterial = null;

            mixMaterial?.Dispose();
            mixMaterial = null;

        }

        /// <summary>
        /// Releasing is marshalled to the application's render context with the Send option rather
        /// than done on the calling thread.
        /// </summary>
        public void Dispose()
        {
            GameApplication.Instance.RenderContext.Run(() =>
            {
                ReleaseResources();

            }, SynchronizationContextRunOption.Send);
        }

        /// <summary>
        /// Static, so it applies to every instance, while each instance keeps its own frameCount.
        /// </summary>
        public static bool SkipFrame = false;
        int frameCount = 0;

        /// <summary>
        /// Keeps only the first Width entries, which is one value per histogram bin, and takes the
        /// red channel of each.
        /// </summary>
        public float[] GetHistogramData() => ReadPixels(histogramTarget).Take(histogramTarget.Width).Select(c => c.R).ToArray();
    }
}
