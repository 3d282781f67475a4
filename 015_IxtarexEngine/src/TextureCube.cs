using System;
using System.Collections.Generic;
using Ixtarex.Util;
using System.Collections;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Texture implementation for cube textures.
    /// </summary>
    public class TextureCube : Texture
    {
        internal TextureCube(IntPtr glitchTexture, bool autoRelease)
            : base(glitchTexture, autoRelease)
        {
            
        }

        /// <summary>
        /// Initializes a new texture.
        /// </summary>
        /// <param name="size">The width of the texture at level 0.</param>
        /// <param name="pixelFormat">The texture pixel format</param>
        public TextureCube(int size, PixelFormat pixelFormat = PixelFormat.Empty, bool mipMaps = true)
            : base(PixelFormat.Empty)
        {
            if (pixelFormat == PixelFormat.Empty)
            {
                pixelFormat = PixelFormat.A8R8G8B8;
            }
            // The single size value is used for both width and height, so every face is square.
            var handle = CreateGlitchTextureCube_private(GetNextName(), size, size, ToGlitchFormat(pixelFormat), mipMaps);
            InitHandle(handle, true);
        }

        public TextureCubeFaces Faces { get; private set; }

        public class TextureCubeFaces : IEnumerable<TextureCubeLevels>
        {
            List<TextureCubeLevels> faces;
            internal TextureCubeFaces(TextureCube texture)
            {
                faces = new List<TextureCubeLevels>();
                // Faces are stored in TextureCubeFace order 0..5, and the indexer below relies on
                // that order.
                for (int i = 0; i < 6; i++)
                {
                    faces.Add(new TextureCubeLevels(texture, (TextureCubeFace)i));
                }
            }

            /// <summary>
            /// The face enum value is used directly as the list index.
            /// </summary>
            public TextureCubeLevels this[TextureCubeFace face] { get { return faces[(int)face]; } }

            IEnumerator<TextureCubeLevels> IEnumerable<TextureCubeLevels>.GetEnumerator()
            {
                return faces.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return faces.GetEnumerator();
            }
        }

        public class TextureCubeLevels
        {
            List<TextureSurface> levels;
            internal TextureCubeLevels(TextureCube texture, TextureCubeFace face)
            {
                Face = face;
                levels = new List<TextureSurface>();
                // Each face gets one surface per mip level of the texture.
                var levelCount = texture.LevelCount;
                for (int i = 0; i < levelCount; i++)
                {
                    levels.Add(new TextureSurface(texture, i, face));
                }
            }
            public TextureCubeFace Face { get; private set; }
            public IReadOnlyList<ITextureSurface> Levels { get { return levels; } }
        }

        /// <summary>
        /// Face and level wrappers are created here, so Faces stays unset until the base class has
        /// called this method.
        /// </summary>
        protected override void InitSurfaces()
        {
            Faces = new TextureCubeFaces(this);
        }

        private class TextureSurface : ITextureSurface
        {
            TextureCube texture;
            int level;
            TextureCubeFace face;

            public TextureSurface(TextureCube texture, int level, TextureCubeFace face)
            {
                this.texture = texture;
                this.level = level;
                this.face = face;
            }

            public int Width { get { return GetLevelWidth_private(texture.Handle, level); } }
            public int Height { get { return GetLevelHeight_private(texture.Handle, level); } }
            public int Stride { get { return GetLevelPitch_private(texture.Handle, level); } }
            public PixelFormat Format { get { return texture.Format; } }
            public int SizeInBytes { get { return GetLevelSizeInBytes_private(texture.Handle, level); } }

            public void SetPixels(Array pixels)
            {
                using (var ptr = new PinnedPointer(pixels))
                {
                    // The face is cast straight to the native enum, so the numeric values of the
                    // two enums must line up.
                    SetCubePixels_private(texture.Handle, level, (glitch.video.E_TEXTURE_CUBE_MAP_FACE)face, ptr);
                }
            }

            public void SetPixels(IntPtr pixels)
            {
                SetCubePixels_private(texture.Handle, level, (glitch.video.E_TEXTURE_CUBE_MAP_FACE)face, pixels);
            }

            public void GetPixels(Array pixels)
            {
                using (var ptr = new PinnedPointer(pixels))
                {
                    GetCubePixels_private(texture.Handle, level, (glitch.video.E_TEXTURE_CUBE_MAP_FACE)face, ptr);
                }
            }
        }

        /// <summary>
        /// Implements a cube texture generator with the color specified. This generator will only generate 1 texture.
        /// </summary>
        /// <param name="color">The provided color.</param>
        /// <returns>The generated texture.</returns>
        public static TextureCube FromSolidColor(Color color)
        {
            return (TextureCube)Texture.FromName(MakeName("TextureCube", color, false), () =>
            {
                return FromGenerator(1, v => (Color32)color, PixelFormat.Empty, false);
            });
        }

        /// <summary>
        /// Generates a cube texture using mathematical functions that parameterize a cube.
        /// </summary>
        /// <param name="size">The size of the cube texture.</param>
        /// <param name="generator">The cube way to point coordinates and pixel values.</param>
        /// <param name="pixelFormat">The pixel format for the cube texture.</param>
        /// <param name="mipMaps">Indicates if the texture should have mip maps levels.</param>
        /// <returns>The generated cube texture.</returns>
        public static TextureCube FromGenerator<T>(int size, Func<Vector3, T> generator, PixelFormat pixelFormat = PixelFormat.Empty, bool mipMaps = true) where T : IColor
        {
            if (GameApplication.Instance.IsNullDriver())
            {
                return null;
            }
            var texture = new TextureCube(size, pixelFormat, mipMaps);
            // Point filtering is set before the faces are filled.
            texture.Filter = TextureFilter.Point;
            for (int f = 0; f < 6; f++)
            {
                var face = (TextureCubeFace)f;
                Func<int, int, T> surfaceGenerator = (x, y) =>
                {
                    // Pixel (x, y) maps to (x/size, y/size). The left and top edges map to 0, and
                    // the last texel maps to (size-1)/size rather than to the texel centre.
                    return generator(SurfaceToCubeCoordinate(face, new Vector2(x / (float)size, y / (float)size)));
                };
                texture.Faces[face].Levels[0].GeneratePixels(surfaceGenerator);
            }
            if (mipMaps)
            {
                texture.GenerateMipMaps();
            }
            texture.Bind();
            return texture;
        }

        /// <summary>
        /// Generates a cube texture that maps each direction to its normalized panoramic coordinates.
        /// </summary>
        /// <param name="size">The size of the cube texture.</param>
        /// <returns>The generated cube texture.</returns>
        public static TextureCube GeneratePanoramicTable(int size)
        {
            return FromGenerator(size, v =>
            {
                // atan2 returns values in [-π, π], which are shifted and scaled into [0, 1]. For
                // example, v = (-1, 0, 0) gives atan2(0, 1) = 0, which becomes 0.5.
                var phi = (GameMath.Atan2(v.Z, -v.X).Radians + (float)Math.PI) / (2 * (float)Math.PI);
                // The vertical angle is stored linearly from v.Y: v.Y = 1 gives 0 and v.Y = -1
                // gives 1.
                var inc = 1 - (v.Y * 0.5f + 0.5f);
                return new Color(phi, inc, 0, 0);
            }, PixelFormat.ARGB16F, false);
        }

        /// <summary>
        /// Returns the cube face camera front vector in traditional coordinate system.
        /// </summary>
        /// <param name="face">The face of the cube texture.</param>
        /// <returns>The coordinates vector.</returns>
        public static Vector3 GetCameraFront(TextureCubeFace face)
        {
            switch (face)
            {
                case TextureCubeFace.PositiveX: return new Vector3(1, 0, 0);
                case TextureCubeFace.NegativeX: return new Vector3(-1, 0, 0);
                case TextureCubeFace.PositiveY: return new Vector3(0, 1, 0);
                case TextureCubeFace.NegativeY: return new Vector3(0, -1, 0);
                case TextureCubeFace.PositiveZ: return new Vector3(0, 0, 1);
                case TextureCubeFace.NegativeZ: return new Vector3(0, 0, -1);
            }
            // Any value outside the six defined faces throws.
            throw new InvalidOperationException("Invalid face.");
        }

        /// <summary>
        /// Returns the cube face camera up vector in traditional coordinate system.
        /// </summary>
        /// <param name="face">The face of the cube texture.</param>
        /// <returns>The coordinates vector.</returns>
        public static Vector3 GetCameraUp(TextureCubeFace face)
        {
            switch (face)
            {
                case TextureCubeFace.PositiveX: return new Vector3(0, 1, 0);
                case TextureCubeFace.NegativeX: return new Vector3(0, 1, 0);
                case TextureCubeFace.PositiveY: return new Vector3(0, 0, -1);
                case TextureCubeFace.NegativeY: return new Vector3(0, 0, 1);
                case TextureCubeFace.PositiveZ: return new Vector3(0, 1, 0);
                case TextureCubeFace.NegativeZ: return new Vector3(0, 1, 0);
            }
            throw new InvalidOperationException("Invalid face.");
        }

        /// <summary>
        /// Transform a normalized surface pixel coordinate to a normalized 3D direction coordinate.
        /// </summary>
        /// <param name="face">The face where the coordenate will be converted.</param>
        /// <param name="uv">The normalized UV surface coordiantes.</param>
        public static Vector3 SurfaceToCubeCoordinate(TextureCubeFace face, Vector2 uv)
        {
            var front = GetCameraFront(face);
            var up = GetCameraUp(face);
            // The right vector is front × up, so each face forms its own basis from the two tables
            // above.
            var right = front.Cross(up);
            // Maps [0, 1] to [-1, 1]. For example, 0.5 becomes 0, the face centre.
            uv = uv * 2 - Vector2.One;
            // Up is subtracted, so the direction moves down as v grows. For example, PositiveZ
            // with uv = (0.5, 0.5) gives (0, 0, 1) before normalisation.
            var p = front + uv.X * right - uv.Y * up;
            return p.GetNormalized();
        }
    }
}
