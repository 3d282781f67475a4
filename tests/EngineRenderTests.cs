using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using Ixtarex.Engine;
using Ixtarex.Templates;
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
			public void SetPixels(Array pixels) => Buffer.BlockCopy(pixels, 0, Data, 0, Data.Length);
			public void SetPixels(IntPtr pixels) => Marshal.Copy(pixels, Data, 0, Data.Length);
			public void GetPixels(Array pixels) => Buffer.BlockCopy(Data, 0, pixels, 0, Data.Length);
		}

		[Fact]
		public void ColorRoundTripsThroughBytesInEachPixelFormat()
		{
			var color = new Color(0.5f, 0.25f, 0.125f, 1);
			foreach (var format in Formats)
			{
				var bytes = new byte[format.SizeInBytes()];
				unsafe
				{
					fixed (byte* p = bytes)
						color.ToBytes(format, p);
				}
				var back = Color.FromBytes(format, bytes, 0);
				// Channels a format lacks read as 0, alpha as 1.
				int channels = format == PixelFormat.R16F || format == PixelFormat.R32F ? 1
					: format == PixelFormat.RG16F || format == PixelFormat.RG32F ? 2 : 3;
				var expected = new Color(color.R, channels > 1 ? color.G : 0, channels > 2 ? color.B : 0, 1);
				Assert.True(Math.Abs(expected.R - back.R) < 0.003f && Math.Abs(expected.G - back.G) < 0.003f
					&& Math.Abs(expected.B - back.B) < 0.003f && Math.Abs(expected.A - back.A) < 0.003f, $"{format}: {back}");
			}
		}

		[Fact]
		public void PixelFormatNamesOfOneLayoutShareItsBytes()
		{
			// A packed 32-bit ARGB word lies in memory as B, G, R, A.
			Assert.Equal(PixelFormat.BGRA8, PixelFormat.A8R8G8B8);
			Assert.Equal(PixelFormat.RGBA8, PixelFormat.R8G8B8A8_UNorm);
			Assert.Equal(PixelFormat.B10f_G11f_R11f, PixelFormat.R11G11B10F);
			Assert.Equal(PixelFormat.RGBA16F, (PixelFormat)Enum.Parse(typeof(PixelFormat), "rgba16f", true));
			Assert.Equal(PixelFormat.None, PixelFormat.Empty);

			var bytes = new byte[4];
			unsafe
			{
				fixed (byte* p = bytes)
					new Color32(10, 20, 30, 40).ToColor().ToBytes(PixelFormat.A8R8G8B8, p);
			}
			Assert.Equal(new byte[] { 30, 20, 10, 40 }, bytes);
		}

		[Fact]
		public void PixelFormatsWithoutLayoutHaveNoSizeAndPixelsMustFit()
		{
			Assert.Throws<NotSupportedException>(() => PixelFormat.None.SizeInBytes());
			Assert.Throws<NotSupportedException>(() => PixelFormat.Unknown.SizeInBytes());
			Assert.Equal(16, PixelFormat.RGBA32F.SizeInBytes());
			Assert.Equal(6, PixelFormat.RGB16F.SizeInBytes());
			Assert.Throws<ArgumentOutOfRangeException>(() => Color.FromBytes(PixelFormat.RGBA8, new byte[6], 3));
		}

		[Fact]
		public void RendererFormatsMapBothWays()
		{
			foreach (var format in Formats)
				Assert.Equal(format, Texture.FromGlitchFormat(Texture.ToGlitchFormat(format)));
			Assert.Equal(glitch.video.E_PIXEL_FORMAT.EPF_UNKNOWN, Texture.ToGlitchFormat(PixelFormat.Unknown));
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
#pragma warning restore CS0618
			Assert.Equal(new byte[] { 0, 0, 128, 0, 255, 0, 255, 0, 0, 255, 255, 128 }, target.Data);

			Assert.Throws<InvalidOperationException>(() => new MemorySurface(2, 1, 8, PixelFormat.RGBA8).ConvertTo(target));
		}

		[Fact]
		public void GeneratorFillsEachPixelOfTheSurface()
		{
			var surface = new MemorySurface(2, 2, 8, PixelFormat.R32F);
			surface.GeneratePixels((x, y) => new Color(x + 10 * y, 0, 0, 1));
			var values = new float[4];
			Buffer.BlockCopy(surface.Data, 0, values, 0, 16);
			Assert.Equal(new float[] { 0, 1, 10, 11 }, values);
		}

		[Fact]
		public void RenderLayerExpressionsEvaluateWithLayerNames()
		{
			// The post-process chain orders its processes by these values.
			MathExpression.GetNamedConstantValueDelegate layers = SceneNodeUserData.GetRenderLayerValue;
			Assert.True(MathExpression.ParseAndEvaluate("PostProcess + 1", layers, out float v));
			Assert.Equal(9001, v);
			Assert.True(MathExpression.ParseAndEvaluate(" menu - 2 * (3 - 1.5) ", layers, out v));
			Assert.Equal(9997, v);
			Assert.True(MathExpression.ParseAndEvaluate("-Depth / 4", layers, out v));
			Assert.Equal(-16, v);

			Assert.False(MathExpression.ParseAndEvaluate("Sky + 1", layers, out v));
			Assert.Equal(0, v);
			Assert.False(MathExpression.ParseAndEvaluate("PostProcess +", layers, out v));
			Assert.False(MathExpression.ParseAndEvaluate("1 2", layers, out v));
			Assert.False(MathExpression.ParseAndEvaluate("(1", layers, out v));
		}

		[Fact]
		public void BlurKernelWeightsSumToOneAndGrowWithSigma()
		{
			var kernel = LinearGaussianKernel.FromSigmaSize(1.5f, 9);
			Assert.Equal(1, kernel.Weights.Sum(), 4);
			Assert.Equal(kernel.Offsets.First(), -kernel.Offsets.Last(), 4);
			Assert.InRange(kernel.Loss, 0, 0.05f);

			Assert.Equal(5, LinearGaussianKernel.FromSigmaLoss(0.5f, 0.01f).KernelSize);
			Assert.Equal(13, LinearGaussianKernel.FromSigmaLoss(4, 0.01f).KernelSize);
			Assert.Throws<ArgumentException>(() => LinearGaussianKernel.FromSigmaSize(1, 0));
		}

		[Fact]
		public void BarycentricsRebuildThePointInsideATetrahedron()
		{
			Vector3 p0 = new Vector3(0, 0, 0), p1 = new Vector3(4, 0, 0), p2 = new Vector3(0, 3, 0), p3 = new Vector3(1, 1, 5);
			var m = Tetrahedron.ComputeBarycentricsMatrix(p0, p1, p2, p3);
			var point = new Vector3(1, 1, 1);
			var d = point - p3;
			float x = m.Col0.Dot(d), y = m.Col1.Dot(d), z = m.Col2.Dot(d), w = 1 - x - y - z;
			Assert.True((p0 * x + p1 * y + p2 * z + p3 * w).Distance(point) < 1e-4f);
			Assert.True(x > 0 && y > 0 && z > 0 && w > 0);

			// The corners of the enclosing tetrahedron lie three radii from the sphere's center.
			var t = Tetrahedron.FromInscribedSphere(new Vector3(1, 2, 3), 2);
			foreach (var corner in new[] { t.P0, t.P1, t.P2, t.P3 })
				Assert.Equal(6, corner.Distance(new Vector3(1, 2, 3)), 3);
		}

		[Fact]
		public void TechniqueMapModulesMergeByMapName()
		{
			var a = TechniqueMapModule.FromString("<techniquemaps><map name='Shadow'><t id='1'/></map><map name='Trivial'/></techniquemaps>");
			var b = TechniqueMapModule.FromString("<techniquemaps><map name='Shadow'><t id='2'/></map></techniquemaps>");
			var merged = new TechniqueMapModule();
			merged.MergeWith(a);
			merged.MergeWith(b);

			Assert.Equal(new[] { "Shadow", "Trivial" }, merged.Maps.Keys.OrderBy(k => k));
			var reread = TechniqueMapModule.FromString(merged.ToString());
			Assert.Equal("2", reread.Maps["Shadow"].Element("t").Attribute("id").Value);
			// The merge copies the maps: the sources stay as they were.
			Assert.Equal("1", a.Maps["Shadow"].Element("t").Attribute("id").Value);

			Assert.Throws<ArgumentNullException>(() => TechniqueMapModule.FromString("<techniquemaps><map/></techniquemaps>"));
			Assert.Throws<XmlException>(() => TechniqueMapModule.FromString("techniquemaps"));
		}

		[Fact]
		public void CullingGridListsVolumesInEveryCellTheyCover()
		{
			var grid = new CullingGrid(4);
			var box = new PvsManager.ObjectInfo(PvsManager.VisibleSetObjectType.Dynamic, new Vector3(3, 0, -1), new Vector3(9, 5, 1), 0);
			grid.Add(box);

			// X 3..9 covers cells 0 to 2, Z -1..1 covers cells -1 and 0.
			foreach (var x in new[] { 0, 1, 2 })
				foreach (var z in new[] { -1, 0 })
					Assert.Same(box, grid.GetValues(new CullingGrid.Key { X = x, Y = z }).Single());
			Assert.Null(grid.GetValues(new CullingGrid.Key { X = 3, Y = 0 }));
			Assert.Equal(-1, new CullingGrid.Key(new Vector2(-0.5f, 7.9f), 4).X);
			Assert.Equal(1, new CullingGrid.Key(new Vector2(-0.5f, 7.9f), 4).Y);
		}

		struct TestVertex
		{
			[VertexPosition] public Vector3 Position;
			[VertexColor(0)] public Color32 Color;
			public float Unmarked;
			[VertexTexture(1)] public Vector2 UV;
		}

		[Fact]
		public unsafe void VertexStructDescribesItsMarkedFields()
		{
			var d = VertexDescriptor.FromType(typeof(TestVertex)).GlitchDescriptor;
			Assert.Equal(28u, d.VertexSize);
			Assert.Equal(3u, d.FieldCount);
			Assert.Equal(1u, d.TextureCount);
			Assert.Equal((1u << (int)VertexAttributes.Position) | (1u << (int)VertexAttributes.Color0) | (1u << (int)VertexAttributes.Texture1), d.Attributes);
			Assert.Equal(new uint[] { 0, 12, 20 }, new[] { d.FieldOffsets[0], d.FieldOffsets[1], d.FieldOffsets[2] });
			Assert.Equal(new uint[] { 3, 4, 2 }, new[] { d.FieldArraySizes[0], d.FieldArraySizes[1], d.FieldArraySizes[2] });
			Assert.Equal((uint)TypeCode.Byte, d.FieldTypes[1]);
			Assert.Equal(2u, d.FieldAttributesReverseMap[(int)VertexAttributes.Texture1]);

			Assert.Throws<Exception>(() => new VertexTextureAttribute(16));
			Assert.Throws<Exception>(() => new VertexColorAttribute(2));
		}

		[Fact]
		public void SceneRootTemplatesAreRecognisedThroughTheirBases()
		{
			var root = new TObject();
			root.SetAnnotation("ColladaUID", "$default");
			var derived = new TObject { DeclaredBase = root };
			var node = new TObject();
			node.SetAnnotation("ColladaUID", "node_3");

			Assert.True(ColladaDatabase.IsColladaRoot(root));
			Assert.True(ColladaDatabase.IsColladaRoot(derived));
			Assert.False(ColladaDatabase.IsColladaRoot(node));
			Assert.False(ColladaDatabase.IsColladaRoot(new TObject()));
		}
	}
}
