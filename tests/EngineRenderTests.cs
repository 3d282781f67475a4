/*
 * Checks rendering helpers: pixel formats mapped to the glitch renderer's enum and back, surface
 * conversion and generation, primitive types, render-layer expressions, Gaussian blur kernels and
 * particle property setting. MemorySurface is the ITextureSurface that the conversion and
 * generation tests write into and read back from its byte array. A DispatchProxy class answers
 * IKernelParameter calls and counts SetValue writes, so the particle test can see which property
 * sets reach a kernel built over a zero handle.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using Xunit;

namespace Tests
{
	public class EngineRenderTests
	{
		static readonly PixelFormat[] Formats =
		{
			PixelFormat.RGBA8, PixelFormat.SRGB8_Alpha8, PixelFormat.RGB8, PixelFormat.BGRA8, PixelFormat.BGRX8, PixelFormat.BGR8,
			PixelFormat.R16F, PixelFormat.RG16F, PixelFormat.RGB16F, PixelFormat.RGBA16F,
			PixelFormat.R32F, PixelFormat.RG32F, PixelFormat.RGB32F, PixelFormat.RGBA32F,
			PixelFormat.A2_BGR10, PixelFormat.B10f_G11f_R11f, PixelFormat.E5_BGR9,
		};

		/// <summary>
		/// A surface over a byte array, rows stride bytes apart.
		/// </summary>
		class MemorySurface : ITextureSurface
		{
			/// <summary>
			/// Holds Height rows of Stride bytes each, so the padding after Width pixels is part of
			/// the array and of SizeInBytes.
			/// </summary>
			public byte[] Data;
			public MemorySurface(int width, int height, int stride, PixelFormat format)
			{
				Width = width; Height = height; Stride = stride; Format = format;
				Data = new byte[stride * height];
			}
			public int Width { get; }
			public int Height { get; }
			public int Stride { get; }
			public int SizeInBytes => Data.Length;
			public PixelFormat Format { get; }
			/// <summary>
			/// Each copy moves exactly Data.Length bytes, so the array or pointer given must cover
			/// the whole padded surface, not just the visible pixels.
			/// </summary>
			public void SetPixels(Array pixels) => Buffer.BlockCopy(pixels, 0, Data, 0, Data.Length);
			public void SetPixels(IntPtr pixels) => Marshal.Copy(pixels, Data, 0, Data.Length);
			public void GetPixels(Array pixels) => Buffer.BlockCopy(Data, 0, pixels, 0, Data.Length);
		}

		[Fact]
		public void RendererFormatsMapBothWays()
		{
			foreach (var format in Formats)
				Assert.Equal(format, Texture.FromGlitchFormat(Texture.ToGlitchFormat(format)));
			Assert.Equal(glitch.video.E_PIXEL_FORMAT.EPF_UNKNOWN, Texture.ToGlitchFormat(PixelFormat.Unknown));
			// A renderer value with no engine counterpart, here 200, maps back to Unknown without
			// throwing, while None has no renderer format and throws.
			Assert.Equal(PixelFormat.Unknown, Texture.FromGlitchFormat((glitch.video.E_PIXEL_FORMAT)200));
			Assert.Throws<InvalidOperationException>(() => Texture.ToGlitchFormat(PixelFormat.None));
		}

		[Fact]
		public void SurfaceConvertsToAnotherFormatRowByRow()
		{
			// Rows of 2 RGBA8 pixels with 4 padding bytes, converted into tight BGR8 rows.
			var source = new MemorySurface(2, 2, 12, PixelFormat.RGBA8);
			byte[] pixels = { 255, 0, 0, 255, 0, 255, 0, 255, 9, 9, 9, 9, 0, 0, 255, 255, 255, 255, 255, 255, 9, 9, 9, 9 };
			Array.Copy(pixels, source.Data, pixels.Length);
			var target = new MemorySurface(2, 2, 6, PixelFormat.BGR8);
#pragma warning disable CS0618
			source.ConvertTo(target, c => new Color(c.R * 0.5f, c.G, c.B, c.A));
			Assert.Equal(new byte[] { 0, 0, 128, 0, 255, 0, 255, 0, 0, 255, 255, 128 }, target.Data);

			Assert.Throws<InvalidOperationException>(() => new MemorySurface(2, 1, 8, PixelFormat.RGBA8).ConvertTo(target));
#pragma warning restore CS0618
		}

		[Fact]
		public void GeneratorFillsEachPixelOfTheSurface()
		{
			var surface = new MemorySurface(2, 2, 8, PixelFormat.R32F);
			// Each pixel gets R = x + 10 * y; R32F is 4 bytes per pixel and stride 8 leaves no
			// padding, so the floats in row order are 0, 1 for y = 0 and 10, 11 for y = 1.
			surface.GeneratePixels((x, y) => new Color(x + 10 * y, 0, 0, 1));
			var values = new float[4];
			Buffer.BlockCopy(surface.Data, 0, values, 0, 16);
			Assert.Equal(new float[] { 0, 1, 10, 11 }, values);
		}

		[Fact]
		public void EveryIndexedPrimitiveTypeReadsAnIndexBuffer()
		{
			Assert.True(PrimitiveType.IndexedLineStripList.IsIndexed());
			Assert.True(PrimitiveType.IndexedLineList.IsIndexed());
			Assert.False(PrimitiveType.LineStripList.IsIndexed());
		}

		[Fact]
		public void RenderLayerExpressionsEvaluateWithLayerNames()
		{
			// The post-process chain orders its processes by these values.
			MathExpression.GetNamedConstantValueDelegate layers = SceneNodeUserData.GetRenderLayerValue;
			// The asserted results pin the layer constants: PostProcess is 9000, menu is 10000
			// since 10000 - 2 * 1.5 = 9997, and Depth is 64 since -64 / 4 = -16; the leading and
			// trailing spaces do not matter.
			Assert.True(MathExpression.ParseAndEvaluate("PostProcess + 1", layers, out float v));
			Assert.Equal(9001, v);
			Assert.True(MathExpression.ParseAndEvaluate(" menu - 2 * (3 - 1.5) ", layers, out v));
			Assert.Equal(9997, v);
			Assert.True(MathExpression.ParseAndEvaluate("-Depth / 4", layers, out v));
			Assert.Equal(-16, v);

			Assert.False(MathExpression.ParseAndEvaluate("Sky + 1", layers, out v));
			Assert.Equal(0, v);
		}

		[Fact]
		public void BlurKernelWeightsSumToOneAndGrowWithSigma()
		{
			// A 9-tap kernel for sigma 1.5 has weights summing to 1, offsets symmetric about the
			// centre and a Loss of at most 0.05.
			var kernel = LinearGaussianKernel.FromSigmaSize(1.5f, 9);
			Assert.Equal(1, kernel.Weights.Sum(), 4);
			Assert.Equal(kernel.Offsets.First(), -kernel.Offsets.Last(), 4);
			Assert.InRange(kernel.Loss, 0, 0.05f);

			// With a loss of 0.01 allowed, a wider sigma needs more taps: 5 for sigma 0.5, 13 for
			// sigma 4; a size of 0 throws ArgumentException.
			Assert.Equal(5, LinearGaussianKernel.FromSigmaLoss(0.5f, 0.01f).KernelSize);
			Assert.Equal(13, LinearGaussianKernel.FromSigmaLoss(4, 0.01f).KernelSize);
			Assert.Throws<ArgumentException>(() => LinearGaussianKernel.FromSigmaSize(1, 0));
		}

		/// <summary>
		/// A kernel parameter of one value type that counts the values written to it.
		/// </summary>
		public class KernelParameterStandIn : System.Reflection.DispatchProxy
		{
			public Type ValueType;
			public PS3Sampler Sampler;
			public int Writes;
			protected override object Invoke(System.Reflection.MethodInfo method, object[] args)
			{
				// Dispatches on member name: the parameter is always valid, returns the configured
				// value type and sampler, and counts each SetValue call in Writes.
				switch (method.Name)
				{
					case "get_IsValid": return true;
					case "GetValueType": return ValueType;
					case "GetSampler": return Sampler;
					case "SetValue": Writes++; return null;
				}
				// Any other member returns the default of a value return type, or null; void is
				// excluded because Activator cannot create it.
				return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
			}
		}

		[Fact]
		public void ParticleParameterSetToNullKeepsTheKernelValue()
		{
			// A particle system whose kernel "Emit" has a colour, a noise sampler and a rate, over no native effect.
			var colour = System.Reflection.DispatchProxy.Create<IKernelParameter, KernelParameterStandIn>();
			var noise = System.Reflection.DispatchProxy.Create<IKernelParameter, KernelParameterStandIn>();
			var rate = System.Reflection.DispatchProxy.Create<IKernelParameter, KernelParameterStandIn>();
			var colourStandIn = (KernelParameterStandIn)(object)colour;
			colourStandIn.ValueType = typeof(Vector3);
			((KernelParameterStandIn)(object)noise).ValueType = typeof(PS3Sampler);
			((KernelParameterStandIn)(object)noise).Sampler = new PS3NoiseSampler();
			((KernelParameterStandIn)(object)rate).ValueType = typeof(float);
			var kernel = PS3Kernel.FromHandle(IntPtr.Zero, false);
			var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
			typeof(PS3Kernel).GetField("parameters", flags).SetValue(kernel, new System.Collections.Generic.Dictionary<string, IKernelParameter> { ["tint_color"] = colour, ["noise"] = noise, ["rate"] = rate });
			// GetUninitializedObject runs no constructor, so the kernels and parameters fields are
			// filled by reflection below, and SuppressFinalize keeps a finalizer from running on
			// this half-built object.
			var particles = (ParticleSystem3Component)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ParticleSystem3Component));
			GC.SuppressFinalize(particles);
			typeof(ParticleSystem3Component).GetField("kernels", flags).SetValue(particles, new System.Collections.Generic.Dictionary<string, PS3Kernel> { ["Emit"] = kernel });
			typeof(ParticleSystem3Component).GetField("parameters", flags).SetValue(particles, new System.Collections.Generic.Dictionary<string, object>());

			var red = new Color(1, 0, 0, 1);
			// A property path is the kernel name, a dot and the parameter name; one SetValue
			// reaches the colour parameter even though its value type is Vector3.
			particles.SetPropertyValue("Emit.tint_color", red);
			Assert.Equal(red, particles.GetPropertyValue("Emit.tint_color"));
			Assert.Equal(1, colourStandIn.Writes);

			// Null drops the stored values, and the kernel keeps what it has.
			particles.SetPropertyValue("Emit.tint_color", null);
			particles.SetPropertyValue("Emit.noise", null);
			particles.SetPropertyValue("Emit.rate", null);
			// The null sets make no further SetValue call on any parameter, yet reading tint_color
			// still yields a Color rather than null.
			Assert.Equal(1, colourStandIn.Writes);
			Assert.Equal(0, ((KernelParameterStandIn)(object)rate).Writes);
			Assert.IsType<Color>(particles.GetPropertyValue("Emit.tint_color"));
		}
	}
}
