/*
 * Converts colors between texture surfaces and fills surfaces from generator functions. Each
 * method copies a surface's pixels into a managed byte buffer, walks it row by row using the
 * surface stride so that any row padding is skipped, and reads or writes one pixel at a time with
 * Color.FromBytes or ToBytes in the surface format. Finally it hands the whole buffer to
 * SetPixels.
 */
using System;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Implements utility methods for <see cref="Texture"/> subclasses.
    /// </summary>
    public static class TextureExtensions
    {
        [Obsolete("Deprecated. Are you really using that with no render targets around? You can use RenderTarget.ReadPixels with another output pixel format.")]
        public unsafe static void ConvertTo(this ITextureSurface sourceSurface, ITextureSurface targetSurface, Func<Color, Color> func = null)
        {
            // Both surfaces must have the same width and height; no scaling is done.
            if (sourceSurface.Height != targetSurface.Height || sourceSurface.Width != targetSurface.Width)
            {
                throw new InvalidOperationException("Surface are not the same size.");
            }

            var sourceFormat = sourceSurface.Format;
            var targetFormat = targetSurface.Format;

            int height = sourceSurface.Height,
                width = sourceSurface.Width;

            // Despite their names, these hold the byte size of one pixel in each format, and they
            // are used as the step between pixels.
            int sourceComponentCount = sourceFormat.SizeInBytes(),
                targetComponentCount = targetFormat.SizeInBytes();

            int sourceStride = sourceSurface.Stride,
                targetStride = targetSurface.Stride;

            // Each buffer is sized by its own surface's SizeInBytes, so a row padding that differs
            // between source and target is handled by its own stride.
            var data = new byte[sourceSurface.SizeInBytes];
            var targetData = new byte[targetSurface.SizeInBytes];
            // A zero-size surface makes &data[0] throw IndexOutOfRangeException.
            fixed (byte* sourcePointer = &data[0], targetPointer = &targetData[0])
            {
                sourceSurface.GetPixels(data);

                for (int y = 0; y < height; y++)
                {
                    // Each row starts at y times the stride, not at y times width times pixel
                    // size.
                    byte* sourcePixel = sourcePointer + y * sourceStride;
                    byte* targetPixel = targetPointer + y * targetStride;

                    for (int x = 0; x < width; x++)
                    {
                        var color = Color.FromBytes(sourceFormat, sourcePixel);
                        if (func != null) {
                            // When func is null, the color is converted without being changed.
                            color = func(color);
                        }
                        color.ToBytes(targetFormat, targetPixel);

                        sourcePixel += sourceComponentCount;
                        targetPixel += targetComponentCount;
                    }
                }

                // The target buffer is still pinned here, so the raw address passed to SetPixels
                // is valid.
                targetSurface.SetPixels((IntPtr)targetPointer);
            }
        }

        /// <summary>
        /// Fills the surface with generator(x, y) for every pixel, in the surface's format.
        /// </summary>
        public unsafe static void GeneratePixels<T>(this ITextureSurface surface, Func<int, int, T> generator) where T : IColor
        {
            var format = surface.Format;
            int pixelSize = format.SizeInBytes();
            // All surface properties are read once up front, and the loop uses these local copies.
            int width = surface.Width, height = surface.Height, stride = surface.Stride;
            var data = new byte[surface.SizeInBytes];
            fixed (byte* pointer = data)
            {
                for (int y = 0; y < height; y++)
                {
                    // Rows start at y*stride. If the stride is larger than width*pixelSize, the
                    // trailing bytes stay zero. Example: width 3 with a 4-byte pixel uses 12
                    // bytes, and a stride of 16 leaves 4 bytes zero.
                    byte* pixel = pointer + y * stride;
                    for (int x = 0; x < width; x++, pixel += pixelSize)
                        generator(x, y).ToColor().ToBytes(format, pixel);
                }
            }
            // The buffer is uploaded after the loop, once every pixel has been written.
            surface.SetPixels(data);
        }

        /// <summary>
        /// Fills the surface with generator(x, y, z) for every pixel, in the surface's format.
        /// </summary>
        public unsafe static void GeneratePixels<T>(this ITextureSurface3D surface, Func<int, int, int, T> generator) where T : IColor
        {
            var format = surface.Format;
            int pixelSize = format.SizeInBytes();
            int width = surface.Width, height = surface.Height, depth = surface.Depth;
            int stride = surface.Stride, sliceStride = surface.SliceStride;
            var data = new byte[surface.SizeInBytes];
            fixed (byte* pointer = data)
            {
                for (int z = 0; z < depth; z++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        // Each pixel row starts at z*sliceStride + y*stride, so padding between
                        // rows and between slices stays zero.
                        byte* pixel = pointer + z * sliceStride + y * stride;
                        for (int x = 0; x < width; x++, pixel += pixelSize)
                            generator(x, y, z).ToColor().ToBytes(format, pixel);
                    }
                }
            }
            // The SetPixels(Array) overload pins the buffer again for the native copy.
            surface.SetPixels(data);
        }
    }
}
