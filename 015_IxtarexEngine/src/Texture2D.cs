/*
 * Wraps a native 2D texture handle and adds CPU-side access to its mip levels plus procedural
 * generators. Creating a texture makes the native texture, and InitSurfaces then builds one
 * surface object per mip level; each surface sends size queries and pixel copies straight to the
 * native handle. FromGenerator makes a texture, fills level 0 through the GeneratePixels
 * extension, optionally builds mipmaps and binds it. The solid-color, Van der Corput, split-sum
 * BRDF and color-table generators all build their pixels through it, so they return null under the
 * null driver. The BRDF table is computed on the CPU: GenerateSplitSumBrdf calls IntegrateBRDF for
 * each texel, and IntegrateBRDF draws samples from Hammersley and ImportanceSampleGGX and weights
 * them with G_Smith.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Texture implementation for 2D textures.
    /// </summary>
    public class Texture2D : Texture
    {
        /// <summary>
        /// Wraps a native texture that already exists; autoRelease is passed unchanged to the base
        /// class.
        /// </summary>
        internal Texture2D(IntPtr glitchTexture, bool autoRelease)
            : base(glitchTexture, autoRelease)
        {
            
        }

        /// <summary>
        /// Initializes a new texture.
        /// </summary>
        /// <param name="width">The width of the texture at level 0.</param>
        /// <param name="height">The height of the texture at level 0.</param>
        /// <param name="pixelFormat">The texture pixel format</param>
        public Texture2D(int width, int height, PixelFormat pixelFormat = PixelFormat.Empty, bool mipMaps = true, bool onlyClientLevel0 = false)
            : base(PixelFormat.Empty)
        {
            // An Empty format is replaced by A8R8G8B8 before the native create call, so the native
            // side is never asked for an Empty texture.
            if (pixelFormat == PixelFormat.Empty)
            {
                pixelFormat = PixelFormat.A8R8G8B8;
            }
            // GetNextName gives each texture built here its own name. FromGenerator passes true
            // for onlyClientLevel0.
            var handle = CreateGlitchTexture_private(GetNextName(), width, height, ToGlitchFormat(pixelFormat), mipMaps, onlyClientLevel0);
            InitHandle(handle, true);
        }

        /// <summary>
        /// Stays null until InitSurfaces runs; Levels returns this list.
        /// </summary>
        List<TextureSurface> levels;
        /// <summary>
        /// Builds one surface per mip level, where the list index is the level number. With
        /// LevelCount 4, the list holds surfaces for levels 0 to 3.
        /// </summary>
        protected override void InitSurfaces()
        {
            int levelCount = LevelCount;
            levels = new List<TextureSurface>(levelCount);

            for (int i = 0; i < levelCount; i++ )
            {
                levels.Add(new TextureSurface(this, i));
            }
        }

        /// <summary>
        /// Holds only its owner and a level index. Every property asks the native handle again on
        /// each read, so nothing is cached here.
        /// </summary>
        private class TextureSurface : ITextureSurface
        {
            Texture2D texture;
            int level;

            public TextureSurface(Texture2D texture, int level)
            {
                this.texture = texture;
                this.level = level;
            }

            public int Width { get { return GetLevelWidth_private(texture.Handle, level); } }
            public int Height { get { return GetLevelHeight_private(texture.Handle, level); } }
            public int Stride { get { return GetLevelPitch_private(texture.Handle, level); } }
            public PixelFormat Format { get { return texture.Format; } }
            public int SizeInBytes { get { return GetLevelSizeInBytes_private(texture.Handle, level); } }

            /// <summary>
            /// The array stays pinned for the whole native copy, so the garbage collector cannot
            /// move it while native code reads from its address.
            /// </summary>
            public void SetPixels(Array pixels)
            {
                using (var ptr = new PinnedPointer(pixels))
                {
                    SetPixels_private(texture.Handle, level, ptr);
                }
            }

            /// <summary>
            /// Passes a raw address through as it is; the caller must keep that memory valid for
            /// the duration of the call.
            /// </summary>
            public void SetPixels(IntPtr pixels)
            {
                SetPixels_private(texture.Handle, level, pixels);
            }

            /// <summary>
            /// Same pinning as SetPixels, but native code writes into the array.
            /// </summary>
            public void GetPixels(Array pixels)
            {
                using (var ptr = new PinnedPointer(pixels))
                {
                    GetPixels_private(texture.Handle, level, ptr);
                }
            }
        }

        /// <summary>
        /// Implements a 2D texture generator with the color specified. This generator will only generate 1 texture.
        /// </summary>
        /// <param name="color">The provided color.</param>
        /// <param name="pixelFormat">The pixel format used for the texture.</param>
        /// <returns>The generated texture.</returns>
        public static Texture2D FromSolidColor(Color color, PixelFormat pixelFormat = PixelFormat.Empty)
        {
            Texture2D createdTexture;
            // HandleFromName may either hand back an instance it created or only return a handle.
            var handle = HandleFromSolidColor(color, out createdTexture, pixelFormat);
            // An instance created in this call is returned directly. Otherwise a non-zero handle
            // is wrapped with FromHandle, and a zero handle yields null.
            return createdTexture ?? (handle != IntPtr.Zero ? (Texture2D)Texture.FromHandle(handle, true) : null);
        }

        internal static IntPtr HandleFromSolidColor(Color color, out Texture2D createdTexture, PixelFormat pixelFormat = PixelFormat.Empty)
        {
            if (pixelFormat == PixelFormat.Empty)
            {
                pixelFormat = PixelFormat.A8R8G8B8;
            }

            Texture createdBase;
            // The name combines the type label, the color and whether the format is sRGB, so the
            // same color in sRGB and linear formats gets different names.
            var handle = HandleFromName(MakeName("Texture2D", color, IsSRGB(pixelFormat)), out createdBase, () =>
            {
                // A 4x4 texture without mipmaps, with every texel set to the same color.
                return FromGenerator(4, 4, (x, y) => (Color32)color, pixelFormat, false);
            });
            createdTexture = createdBase != null ? (Texture2D)createdBase : null;
            return handle;
        }

        /// <summary>
        /// Texture2D generator.
        /// </summary>
        /// <param name="width">Texture width.</param>
        /// <param name="height">Texture height.</param>
        /// <param name="generator">The generator function.</param>
        /// <param name="pixelFormat">The pixel format used for the texture.</param>
        /// <param name="mipMaps">Indicates if the texture should have mip maps levels.</param>
        /// <returns>The generated texture.</returns>
        public static Texture2D FromGenerator<T>(int width, int height, Func<int, int, T> generator, PixelFormat pixelFormat, bool mipMaps) where T : IColor
        {
            // Forwards to the full overload with BindFlag.None.
            return FromGenerator<T>(width, height, generator, pixelFormat, mipMaps, BindFlag.None);
        }

        /// <summary>
        /// Texture2D generator.
        /// </summary>
        /// <param name="width">Texture width.</param>
        /// <param name="height">Texture height.</param>
        /// <param name="generator">The generator function.</param>
        /// <param name="pixelFormat">The pixel format used for the texture.</param>
        /// <param name="mipMaps">Indicates if the texture should have mip maps levels.</param>
        /// <returns>The generated texture.</returns>
        public static Texture2D FromGenerator<T>(int width, int height, Func<int, int, T> generator, PixelFormat pixelFormat = PixelFormat.Empty, bool mipMaps = true, BindFlag bindFlags = BindFlag.None) where T : IColor
        {
            // Returns null under the null driver, so every caller must handle a null texture.
            if (GameApplication.Instance.IsNullDriver())
            {
                return null;
            }
            // Passes true for onlyClientLevel0. The public constructor defaults this to false.
            var texture = new Texture2D(width, height, pixelFormat, mipMaps, true);
            // Level 0 must be filled before GenerateMipMaps, because the smaller levels are
            // derived from it.
            texture.Levels[0].GeneratePixels(generator);
            if (mipMaps)
            {
                texture.GenerateMipMaps();
            }
            // Binding happens last, after every level holds its final data.
            texture.Bind(bindFlags);
            return texture;
        }

        public static Texture2D GenerateVanDerCorput(int order)
        {
            // The texture is 1 << order texels wide and one texel high; order 8 gives 256 texels.
            // Each texel stores VanDerCorput(x) in all four float channels.
            var texture = FromGenerator(1 << order, 1, (x, y) =>
            {
                var v = VanDerCorput(x);
                return new Color(v, v, v, v);
            }, PixelFormat.ARGB32F, false);
            // Point filtering keeps neighbouring samples from being blended. The null check covers
            // the null-driver result.
            if (texture != null) texture.Filter = TextureFilter.Point;
            return texture;
        }

        /// <summary>
        /// Reverses the 32 bits of x in five swap steps: halves, then single bits, bit pairs,
        /// nibbles and bytes. It then scales the reversed value to a fraction below 1.
        /// </summary>
        static float VanDerCorput(int x)
        {
            uint bits = (uint)x;
            bits = (bits << 16) | (bits >> 16);
            bits = ((bits & 0x55555555) << 1) | ((bits & 0xAAAAAAAA) >> 1);
            bits = ((bits & 0x33333333) << 2) | ((bits & 0xCCCCCCCC) >> 2);
            bits = ((bits & 0x0F0F0F0F) << 4) | ((bits & 0xF0F0F0F0) >> 4);
            bits = ((bits & 0x00FF00FF) << 8) | ((bits & 0xFF00FF00) >> 8);
            // Worked values: x=1 reverses to 0x80000000, which gives about 0.5. x=2 gives
            // 0x40000000, about 0.25. x=3 gives 0xC0000000, about 0.75.
            return bits * 2.3283064e-10f;
        }

        public static Texture2D GenerateSplitSumBrdf(int size)
        {
            return FromGenerator(size, size, (x, y) =>
            {
                // The x coordinate becomes this value, ranging from 0 up to (size-1)/size.
                float roughness = x / (float)size;
                // Zero is replaced because this value becomes IntegrateBRDF's NoV, and NoV = 0
                // makes the NoH*NoV divisor zero. For size 32, x = 0 gives 0.25/32 = 0.0078125.
                if (roughness == 0)
                {
                    roughness = 0.25f / size;
                }
                // y/size goes in as the Roughness argument and the x-derived value as NoV. The two
                // results go to red and green.
                var value = IntegrateBRDF((float)y / size, roughness);
                return new Color(value.X, value.Y, 0, 1);
            }, PixelFormat.ARGB16F, false);
        }

        private static float G_Smith(float roughness, float NoV, float NoL)
        {
            // Each factor is NoX / (NoX*(1-a) + a) with a = roughness²/2, and the result is their
            // product. When roughness is 0, a is 0 and each factor is 1 for any positive input.
            float a = roughness * roughness / 2.0f;
            float g1 = NoV / (NoV * (1 - a) + a);
            float g2 = NoL / (NoL * (1 - a) + a);
            return g1 * g2;
        }

        private static Vector2 Hammersley(int i, int sampleCount, int order)
        {
            // The first coordinate is evenly spaced (i/sampleCount) and the second is the
            // bit-reversed fraction of i.
            return new Vector2(i / (float)sampleCount, VanDerCorput(i));
        }

        private static Vector2 IntegrateBRDF(float Roughness, float NoV)
        {
            Vector3 V;
            // Builds a unit view vector in the XZ plane whose cosine to N = (0,0,1) equals NoV.
            V.X = GameMath.Sqrt(1.0f - NoV * NoV);
            V.Y = 0;
            V.Z = NoV;
            Vector3 N = new Vector3(0, 0, 1);

            const int NumSamples = 1024;
            // Each sample writes only its own slot, so the parallel loop needs no locking.
            Vector2[] results = new Vector2[NumSamples];
            System.Threading.Tasks.Parallel.For(0, NumSamples, (int i) =>
            {
                Vector2 Xi = Hammersley(i, NumSamples, 10);
                Vector3 H = ImportanceSampleGGX(Xi, Roughness, N);
                // L is V reflected about the sampled half vector H.
                Vector3 L = 2 * V.Dot(H) * H - V;

                float NoL = GameMath.Clamp01(L.Z);
                float NoH = GameMath.Clamp01(H.Z);
                float VoH = GameMath.Clamp01(V.Dot(H));

                // Samples below the horizon contribute zero but still count in the NumSamples
                // divisor.
                if (NoL > 0)
                {
                    float G = G_Smith(Roughness, NoV, NoL) * VoH / (NoH * NoV);
                    // Fc = (1-VoH)^5. X accumulates (1-Fc)·G and Y accumulates Fc·G.
                    float Fc = GameMath.Pow(1 - VoH, 5);
                    results[i].X += (1 - Fc) * G;
                    results[i].Y += Fc * G;
                }
            });
            // Average of the per-sample contributions over all 1024 samples.
            return results.Sum() / NumSamples;
        }

        private static Vector3 ImportanceSampleGGX(Vector2 Xi, float Roughness, Vector3 N)
        {
            // a is Roughness². Phi is spread over the full circle by Xi.X.
            float a = Roughness * Roughness;
            Angle Phi = Angle.FromRadians(2 * (float)Math.PI * Xi.X);
            // Xi.Y = 0 gives CosTheta = 1, so H points along N. With a = 1 the formula reduces to
            // sqrt(1 - Xi.Y).
            float CosTheta = GameMath.Sqrt((1 - Xi.Y) / (1 + (a * a - 1) * Xi.Y));
            float SinTheta = GameMath.Sqrt(1 - CosTheta * CosTheta);
            Vector3 H;
            H.X = SinTheta * GameMath.Cos(Phi);
            H.Y = SinTheta * GameMath.Sin(Phi);
            H.Z = CosTheta;
            // For the N = (0,0,1) that IntegrateBRDF passes, |N.Z| is not below 0.999, so the X
            // axis is used as the helper vector.
            Vector3 upVector = GameMath.Abs(N.Z) < 0.999 ? new Vector3(0, 0, 1) : new Vector3(1, 0, 0);
            var tangentX = upVector.Cross(N);
            var tangentY = N.Cross(tangentX);
            // Moves H from its local frame around the Z axis into the frame built from N.
            return tangentX * H.X + tangentY * H.Y + N * H.Z;
        }

        public static Texture2D GenerateColorTable16x32(Func<Color, Color> correction)
        {
            var table = new byte[] { 0, 8, 16, 24, 33, 41, 49, 57, 66, 74, 82, 90, 99, 107, 115, 123, 132, 140, 148, 156, 165, 173, 181, 189, 198, 206, 214, 222, 231, 239, 247, 255 };
            // The texture is 512x16: 32 blocks, each 16 texels wide. Inside a block R = (x%16)*17
            // runs from 0 to 255 (15*17 = 255), G = y*17 and B comes from table[x/16]. Each color
            // passes through the correction before it is stored.
            var texture = FromGenerator(512, 16, (x, y) =>
            {
                Color32 color = new Color32
                {
                    R = (byte)((x % 16) * 17),
                    G = (byte)(y * 17),
                    B = table[x / 16],
                    A = 255
                };
                return (Color32)correction(color);
            }, PixelFormat.A8R8G8B8, false);
            // The filter is set only when the null driver did not produce a null texture.
            if (texture != null) texture.Filter = TextureFilter.LinearMipNone;
            return texture;
        }

        public static Texture2D GenerateColorTable32(Func<Color, Color> correction)
        {
            var table = new byte[] { 0, 8, 16, 24, 33, 41, 49, 57, 66, 74, 82, 90, 99, 107, 115, 123, 132, 140, 148, 156, 165, 173, 181, 189, 198, 206, 214, 222, 231, 239, 247, 255 };
            // The texture is 1024x32: 32 blocks of 32x32. R, G and B each index the 32-entry
            // table, with x%32, y and x/32 respectively.
            var texture = FromGenerator(1024, 32, (x, y) =>
            {
                Color32 color = new Color32
                {
                    R = table[x % 32],
                    G = table[y],
                    B = table[x / 32],
                    A = 255
                };
                return (Color32)correction(color);
            }, PixelFormat.A8R8G8B8, false);
            if (texture != null) texture.Filter = TextureFilter.LinearMipNone;
            return texture;
        }

        public static Texture2D GenerateColorTable16(Func<Color, Color> correction)
        {
            var table = new byte[] { 0, 17, 34, 51, 68, 85, 102, 119, 136, 153, 170, 187, 204, 221, 238, 255 };
            // The texture is 256x16: 16 blocks of 16x16. x/16 stays within the 16-entry table.
            var texture = FromGenerator(256, 16, (x, y) =>
            {
                Color32 color = new Color32
                {
                    R = (byte)((x % 16) * 17),
                    G = (byte)(y * 17),
                    B = table[x / 16],
                    A = 255
                };
                return (Color32)correction(color);
            }, PixelFormat.A8R8G8B8, false);
            if (texture != null) texture.Filter = TextureFilter.LinearMipNone;
            return texture;
        }

        public IReadOnlyList<ITextureSurface> Levels { get { return levels; } }
    }
}
