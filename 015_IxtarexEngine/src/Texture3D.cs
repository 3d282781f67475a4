/*
 * Wraps a native 3D texture and gives CPU access to each mip level as a volume surface. After the
 * native texture is created, InitSurfaces builds one surface per level, and that surface forwards
 * size, stride and pixel uploads to the native handle. FromGenerator fills level 0 through the
 * three-coordinate GeneratePixels extension, optionally builds mipmaps, then binds. FromSolidColor
 * looks up or creates a 1x1x1 texture of one color through FromName.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Texture implementation for 3D textures.
    /// </summary>
    public class Texture3D : Texture
    {
        internal Texture3D(IntPtr glitchTexture, bool autoRelease)
            : base(glitchTexture, autoRelease)
        {
            
        }

        /// <summary>
        /// Initializes a new texture.
        /// </summary>
        /// <param name="width">The width of the texture at level 0.</param>
        /// <param name="height">The height of the texture at level 0.</param>
        /// <param name="pixelFormat">The texture pixel format</param>
        public Texture3D(int width, int height, int depth, PixelFormat pixelFormat = PixelFormat.Empty, bool mipMaps = true)
            : base(PixelFormat.Empty)
        {
            // Empty is replaced by A8R8G8B8, the same default the 2D texture uses.
            if (pixelFormat == PixelFormat.Empty)
            {
                pixelFormat = PixelFormat.A8R8G8B8;
            }
            var handle = CreateGlitchTexture3D_private(GetNextName(), width, height, depth, ToGlitchFormat(pixelFormat), mipMaps);
            InitHandle(handle, true);
        }

        List<TextureSurface> levels;
        /// <summary>
        /// Builds one surface per mip level; the list index is the level number.
        /// </summary>
        protected override void InitSurfaces()
        {
            int levelCount = LevelCount;
            levels = new List<TextureSurface>(levelCount);

            for (int i = 0; i < levelCount; i++)
            {
                levels.Add(new TextureSurface(this, i));
            }
        }

        /// <summary>
        /// Keeps only the owner and the level, and queries the native handle on every read.
        /// </summary>
        private class TextureSurface : ITextureSurface3D
        {
            Texture3D texture;
            int level;

            public TextureSurface(Texture3D texture, int level)
            {
                this.texture = texture;
                this.level = level;
            }

            public int Width { get { return GetLevelWidth_private(texture.Handle, level); } }
            public int Height { get { return GetLevelHeight_private(texture.Handle, level); } }
            public int Depth { get { return GetLevelDepth_private(texture.Handle, level); } }
            public int Stride { get { return GetLevelPitch_private(texture.Handle, level); } }
            /// <summary>
            /// Byte distance between two depth slices of this level; the 3D GeneratePixels uses it
            /// to find the start of each slice.
            /// </summary>
            public int SliceStride { get { return GetLevelSlicePitch_private(texture.Handle, level); } }
            public PixelFormat Format { get { return texture.Format; } }
            public int SizeInBytes { get { return GetLevelSizeInBytes_private(texture.Handle, level); } }

            /// <summary>
            /// Pins the array only while native code copies from it.
            /// </summary>
            public void SetPixels(Array pixels)
            {
                using (var ptr = new PinnedPointer(pixels))
                {
                    SetPixels_private(texture.Handle, level, ptr);
                }
            }

            public void SetPixels(IntPtr pixels)
            {
                SetPixels_private(texture.Handle, level, pixels);
            }
        }

        public static Texture3D FromSolidColor(Color color)
        {
            // The name includes the color, so each color has its own entry. The result is cast to
            // Texture3D.
            return (Texture3D)Texture3D.FromName(MakeName("Texture3D", color, false), () =>
            {
                // A single texel with the default format and no mipmaps.
                return FromGenerator(1, 1, 1, (x, y, z) => (Color32)color, PixelFormat.Empty, false);
            });
        }

        public static Texture3D FromGenerator<T>(int width, int height, int depth, Func<int, int, int, T> generator, PixelFormat pixelFormat = PixelFormat.Empty, bool mipMaps = true) where T : IColor
        {
            // Returns null under the null driver, so callers must handle a null texture.
            if (GameApplication.Instance.IsNullDriver())
            {
                return null;
            }
            var texture = new Texture3D(width, height, depth, pixelFormat, mipMaps);
            // Level 0 is filled before mipmap generation, which derives the smaller levels from
            // it.
            texture.Levels[0].GeneratePixels(generator);
            if (mipMaps)
            {
                texture.GenerateMipMaps();
            }
            // Binds with no flags.
            texture.Bind();
            return texture;
        }

        public IReadOnlyList<ITextureSurface3D> Levels { get { return levels; } }
    }
}
