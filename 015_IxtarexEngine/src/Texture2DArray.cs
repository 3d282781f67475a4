using System;
using System.Linq;
using System.Collections.Generic;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Texture implementation for 2D array textures.
    /// </summary>
    public class Texture2DArray : Texture
    {
        internal Texture2DArray(IntPtr glitchTexture, bool autoRelease)
            : base(glitchTexture, autoRelease)
        {

        }

        /// <summary>
        /// Creates a new 2D array texture with the specified template.
        /// </summary>
        /// <param name="name">The name of the base texture. It can be null and in this case a random name will be used instead.</param>
        /// <param name="sliceCount">
        ///     The number of slices that the 2D array texture will have.
        /// </param>
        /// <param name="sliceTemplate">
        ///     The template for the slices that will be used in this 2D array.
        /// </param>
        public Texture2DArray(string name, int sliceCount, Texture2D sliceTemplate, bool bind = true)
            : base(PixelFormat.Empty)
        {
            // Only the template's size, pixel format and mip map flag are used. Its pixels are not
            // loaded into any slice.
            var handle = CreateGlitchTextureArray_private(name, sliceTemplate.Width, sliceTemplate.Height, sliceCount, GetPixelFormat_private(sliceTemplate.Handle), GetHasMipmaps_private(sliceTemplate.Handle), bind);
            InitHandle(handle, true);
        }

        /// <summary>
        /// Initializes a new texture.
        /// </summary>
        /// <param name="width">The width of the texture at level 0.</param>
        /// <param name="height">The height of the texture at level 0.</param>
        /// <param name="pixelFormat">The texture pixel format</param>
        public Texture2DArray(int width, int height, int sliceCount, PixelFormat pixelFormat = PixelFormat.Empty, bool mipMaps = true)
            : base(PixelFormat.Empty)
        {
            if (pixelFormat == PixelFormat.Empty)
            {
                pixelFormat = PixelFormat.A8R8G8B8;
            }
            // Unlike the template constructor, this one creates the array with bind set to false.
            var handle = CreateGlitchTextureArray_private(GetNextName(), width, height, sliceCount, ToGlitchFormat(pixelFormat), mipMaps, false);
            InitHandle(handle, true);
        }

        /// <summary>
        /// sliceGenerators is enumerated twice, once by Count() and once by the loop, so it must
        /// yield the same items in the same order each time.
        /// </summary>
        public static Texture FromGenerator<T>(int width, int height, IEnumerable<Func<int, int, T>> sliceGenerators, PixelFormat pixelFormat = PixelFormat.Empty, bool mipMaps = true) where T : IColor
        {
            if (GameApplication.Instance.IsNullDriver())
            {
                return null;
            }
            var texture = new Texture2DArray(width, height, sliceGenerators.Count(), pixelFormat, mipMaps);
            int slice = 0;
            foreach (var generator in sliceGenerators)
            {
                // Each slice is generated as a standalone 2D texture with KeepClientData set, and
                // its pixels are then copied into slice index slice.
                var sliceTexture = Texture2D.FromGenerator(width, height, generator, pixelFormat, mipMaps, BindFlag.KeepClientData);
                texture.LoadSubTexture(sliceTexture, slice++);
                // The temporary slice texture is disposed once its pixels have been copied into
                // the array.
                sliceTexture?.Dispose();
            }

            return texture;
        }

        /// <summary>
        /// Creates a new color-generated 2D array texture.
        /// </summary>
        /// <param name="color">The color of all 2D textures in the 2D array.</param>
        /// <returns>The new 2D array texture instance.</returns>
        public static Texture2DArray FromSolidColor(Color color, PixelFormat pixelFormat = PixelFormat.Empty)
        {
            Texture2DArray createdTexture;
            var handle = HandleFromSolidColor(color, out createdTexture, pixelFormat);
            return createdTexture ?? (handle != IntPtr.Zero ? (Texture2DArray)Texture2DArray.FromHandle(handle, true) : null);
        }

        internal static IntPtr HandleFromSolidColor(Color color, out Texture2DArray createdTexture, PixelFormat pixelFormat = PixelFormat.Empty)
        {
            if (pixelFormat == PixelFormat.Empty)
            {
                pixelFormat = PixelFormat.A8R8G8B8;
            }

            Texture createdBase;
            var handle = HandleFromName(MakeName("Texture2DArray", color, IsSRGB(pixelFormat)), out createdBase, () =>
            {
                // Produces a single 4x4 slice filled with the colour.
                return FromGenerator<Color32>(4, 4, Enumerable.Repeat<Func<int, int, Color32>>((x, y) => (Color32)color, 1), pixelFormat, false);
            });
            createdTexture = createdBase != null ? (Texture2DArray)createdBase : null;
            return handle;
        }

        /// <summary>
        /// Loads a new 2D texture into the slice index of the 2D array texture.
        /// </summary>
        /// <param name="filename">The filename of the texture.</param>
        /// <param name="slice">The slice index.</param>
        /// <returns>True if the texture is succesfully loaded, false if an error occurs.</returns>
        public bool LoadSubTexture(string filename, int slice)
        {
            // Returns false when the file cannot be loaded into that slice.
            return LoadGlitchSubTexture_private(Handle, filename, slice);
        }

        /// <summary>
        /// Loads a new 2D texture stored as <see cref="Texture"/> class
        /// into the slice index of the 2D array texture.
        /// </summary>
        /// <param name="texture">The texture instance.</param>
        /// <param name="slice">The slice index.</param>
        public void LoadSubTexture(Texture texture, int slice)
        {
            LoadGlitchSubTexture_private(Handle, texture.Handle, slice);
        }

        [Obsolete]
        public static bool IsSupported { get { return Enabled; } }

        /// <summary>
        /// Queries the native layer on each read. The result is not cached.
        /// </summary>
        public static bool Enabled
        {
            get  {
                return IsTexture2DArraySupported_private();
            }
        }
    }
}
