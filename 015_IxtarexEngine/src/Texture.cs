/*
 * Wraps a native engine texture in a managed object. Static factories load a texture from a file,
 * look one up by name or wrap a raw pointer, and FromHandle picks the Texture2D, Texture2DArray,
 * Texture3D or TextureCube class from the native texture type. Each instance holds two native
 * pointers. Handle is passed to every native texture call and is released by the Disposing event;
 * self is destroyed by CloseHandle through Texture_Destruct. Strings go to native code through a
 * UTF-8 buffer that is freed after each call. Filter, WrapMode and Compare translate between the
 * engine's enums or packed ints and the managed TextureFilter, TextureWrap and CompareFunction
 * types.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
    public class Texture : IDisposable, INativeReference
    {
        /// <summary>
        /// Created only when the texture is wrapped with autoRelease. Texture_Disposing releases it
        /// first, and that handler is subscribed under the same condition, so it is never reached
        /// while this field is null.
        /// </summary>
        private ResourceHandle resourceHandle;
        /// <summary>
        /// Counter shared by every Texture for GetNextName; it starts at zero and only grows.
        /// </summary>
        private static int noNameId;

        /// <summary>
        /// Native object pointer set by InitSelf and destroyed by CloseHandle. It is separate from
        /// Handle, and INativeReference.Self throws while it is zero, including before InitSelf has
        /// ever run.
        /// </summary>
        [TemplateIgnore(true)]
        private IntPtr self;

        /// <summary>
        /// Guards Dispose2 so its work runs once; later calls from Dispose or a subclass do
        /// nothing.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Every extern below is a Cdecl entry point of the nativeengine library. Parameters and
        /// returns marked U1 are marshaled as a single-byte boolean.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Texture_Destruct(IntPtr self);

        /// <summary>
        /// The Create entry points return the new native texture pointer. The protected static
        /// wrappers further down first convert the name through UTF-8 and then hand the pointer
        /// back unchanged.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Texture_CreateGlitchTexture_private(
            string name,
            int width,
            int height,
            glitch.video.E_PIXEL_FORMAT format,
            [MarshalAs(UnmanagedType.U1)] bool mipMaps,
            [MarshalAs(UnmanagedType.U1)] bool onlyClientLevel0);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Texture_CreateGlitchTextureArray_private(
            string name,
            int width,
            int height,
            int sliceCount,
            glitch.video.E_PIXEL_FORMAT format,
            [MarshalAs(UnmanagedType.U1)] bool mipmaps,
            [MarshalAs(UnmanagedType.U1)] bool bind);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Texture_CreateGlitchTexture3D_private(
            string name,
            int width,
            int height,
            int depth,
            glitch.video.E_PIXEL_FORMAT format,
            [MarshalAs(UnmanagedType.U1)] bool mipMaps);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Texture_CreateGlitchTextureCube_private(
            string name,
            int width,
            int height,
            glitch.video.E_PIXEL_FORMAT format,
            [MarshalAs(UnmanagedType.U1)] bool mipMaps);

        /// <summary>
        /// Two load entry points: this one takes only the file name and options, and the next one
        /// also takes a name. HandleFromFile always goes through the three-argument wrapper, even
        /// when its name is null.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Texture_LoadGlitchTexture_private(
            string fileName, CreateOptions options);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Texture_LoadGlitchTexture_private0(
            string fileName,
            string name,
            CreateOptions options);

        /// <summary>
        /// HandleFromName treats a zero return as no texture with that name and then falls back to
        /// its create callback.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Texture_GetGlitchTexture_private(
            string name);

        /// <summary>
        /// Two ways to fill one slice: from another native texture pointer, or from a file name in
        /// the next entry point, which also returns a one-byte bool.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Texture_LoadGlitchSubTexture_private(IntPtr texture, IntPtr subTexture, int slice);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool Texture_LoadGlitchSubTexture_private0(IntPtr texture,
            string fileName, int slice);

        /// <summary>
        /// Returns a native string pointer that GetDebugName_private converts with
        /// UTF8StringMarshaler.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Texture_GetDebugName_private(IntPtr texture);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Texture_SetDebugName_private(IntPtr texture,
            string value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Texture_GetName_private(IntPtr texture);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Texture_SetName_private(IntPtr texture,
            string name);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Texture_GetWidth_private(IntPtr texture);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Texture_GetSizeInBytes_private(IntPtr texture);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Texture_GetHeight_private(IntPtr texture);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Texture_GetDepth_private(IntPtr texture);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern glitch.video.E_PIXEL_FORMAT Texture_GetPixelFormat_private(IntPtr texture);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern glitch.video.E_TEXTURE_TYPE Texture_GetTextureType_private(IntPtr texture);

        /// <summary>
        /// The level queries take a level index straight from the caller; the managed side does no
        /// range check before the native call.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Texture_GetLevelWidth_private(IntPtr texture, int level);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Texture_GetLevelHeight_private(IntPtr texture, int level);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Texture_GetLevelDepth_private(IntPtr texture, int level);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Texture_GetLevelCount_private(IntPtr texture);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Texture_GetLevelPitch_private(IntPtr texture, int level);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Texture_GetLevelSlicePitch_private(IntPtr texture, int level);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Texture_GetLevelSizeInBytes_private(IntPtr texture, int level);

        /// <summary>
        /// SetPixels and GetPixels move one level's data through a raw pointer. Nothing here checks
        /// the size of the buffer behind data; GetLevelSizeInBytes_private reports how large that
        /// level is.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Texture_SetPixels_private(IntPtr texture, int level, IntPtr data);

        /// <summary>
        /// Cube variants address one face of a level.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Texture_SetCubePixels_private(IntPtr texture, int level,
            glitch.video.E_TEXTURE_CUBE_MAP_FACE face, IntPtr data);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Texture_GetPixels_private(IntPtr texture, int level, IntPtr data);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Texture_GetCubePixels_private(IntPtr texture, int level,
            glitch.video.E_TEXTURE_CUBE_MAP_FACE face, IntPtr data);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Texture_GenerateMipMaps_private(IntPtr texture);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Texture_Release_private(IntPtr texture);

        /// <summary>
        /// Separate min and mag setters exist, but the Filter property only reads through the
        /// separate getters and writes through the combined Texture_SetTextureFilter_private, which
        /// also sets anisotropy.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Texture_SetMagFilter_private(IntPtr texture,
            glitch.video.E_TEXTURE_FILTER_TYPE filterType);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern glitch.video.E_TEXTURE_FILTER_TYPE Texture_GetMagFilter_private(IntPtr texture);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Texture_SetMinFilter_private(IntPtr texture,
            glitch.video.E_TEXTURE_FILTER_TYPE filterType);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern glitch.video.E_TEXTURE_FILTER_TYPE Texture_GetMinFilter_private(IntPtr texture);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Texture_SetAnisotropy_private(IntPtr texture, float value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern float Texture_GetAnisotropy_private(IntPtr texture);

        /// <summary>
        /// Argument order is mag filter, then min filter, then anisotropy; the Filter setter
        /// depends on this order.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Texture_SetTextureFilter_private(IntPtr texture,
            glitch.video.E_TEXTURE_FILTER_TYPE magFilterType, glitch.video.E_TEXTURE_FILTER_TYPE minFilterType,
            float anisotropy);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Texture_SetWrapMode_private(IntPtr texture, glitch.video.E_TEXTURE_CLAMP r,
            glitch.video.E_TEXTURE_CLAMP s, glitch.video.E_TEXTURE_CLAMP t);

        /// <summary>
        /// Returns all three clamp modes packed into one int: R in bits 0 to 7, S in bits 8 to 15
        /// and T in bits 16 to 23, as the WrapMode getter unpacks them.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Texture_GetWrapMode_private(IntPtr texture);

        /// <summary>
        /// Returns the compare function as a plain int; the Compare getter casts it straight to
        /// CompareFunction.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Texture_GetCompareMode_private(IntPtr texture);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool Texture_GetCompareRToTexture_private(IntPtr texture);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Texture_SetCompare_private(IntPtr texture,
            [MarshalAs(UnmanagedType.U1)] bool compareRToTexture, glitch.video.E_COMPARE_FUNC compareMode);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Texture_Bind_private(IntPtr texture, BindFlag flags);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Texture_SetWrapModeR_private(IntPtr texture, glitch.video.E_TEXTURE_CLAMP value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern glitch.video.E_TEXTURE_CLAMP Texture_GetWrapModeR_private(IntPtr texture);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Texture_SetWrapModeS_private(IntPtr texture, glitch.video.E_TEXTURE_CLAMP value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern glitch.video.E_TEXTURE_CLAMP Texture_GetWrapModeS_private(IntPtr texture);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Texture_SetWrapModeT_private(IntPtr texture, glitch.video.E_TEXTURE_CLAMP value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern glitch.video.E_TEXTURE_CLAMP Texture_GetWrapModeT_private(IntPtr texture);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Texture_Save_private(IntPtr texture,
            string fileName);

        /// <summary>
        /// Static and keyed only by file name, so it reaches no particular instance; OnDataChanged
        /// wraps it.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Texture_OnDataChanged(
            string fileName);

        /// <summary>
        /// These take a pixel format rather than a texture, so HasAlpha and IsSRGB need no instance
        /// or handle.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool Texture_HasAlpha_private(glitch.video.E_PIXEL_FORMAT pf);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool Texture_IsSRGB_private(glitch.video.E_PIXEL_FORMAT pf);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool Texture_GetHasMipmaps_private(IntPtr texture);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool Texture_GetIsBound_private(IntPtr texture);

        /// <summary>
        /// Global value read by the Filter setter each time Anisotropic is assigned.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern float Texture_GetDefaultAnisotropy();

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Texture_SetDefaultAnisotropy(float value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool Texture_IsTexture2DArraySupported_private();


        /// <summary>
        /// Wraps an existing native texture pointer. FromHandle calls it for any type other than
        /// 2D, 2D array, 3D and cube, and also for a zero pointer.
        /// </summary>
        protected Texture(IntPtr glitchTexture, bool autoRelease)
        {
            InitHandle(glitchTexture, autoRelease);
        }


        /// <summary>
        /// Passed unchanged to the native bind call; KeepClientData is the only non-zero flag.
        /// </summary>
        public enum BindFlag
        {
            None = 0,
            KeepClientData = 1
        }


        /// <summary>
        /// Bit flags passed unchanged to the native load. The values are powers of two, so they
        /// combine with |. Default and DEFAULT both equal 1, the same value as CreateMipmaps, which
        /// is also the default options value of FromFile.
        /// </summary>
        public enum CreateOptions
        {
            None = 0,
            CreateMipmaps = 1,
            SRGB = 2,
            DontBind = 4,
            DontWaitForBind = 8,
            /// <summary>
            /// Flags only the renderer reads: a texture the CPU never writes again, a texture
            /// loaded as an array, and no sRGB whatever the file says.
            /// </summary>
            Texture2D_ReadOnly = 16,
            ArrayTexture = 32,
            FORCE_NO_SRGB = 64,
            Default = 1,
            DEFAULT = Default
        }


        /// <summary>
        /// Sets Handle first and then picks ownership. With autoRelease, the Disposing event will
        /// release both the native texture and a new ResourceHandle. Without it, the finalizer is
        /// suppressed, so no undisposed warning is printed and nothing here releases the pointer.
        /// InitSurfaces runs after Handle is set, so overrides can already query the native
        /// texture.
        /// </summary>
        protected void InitHandle(IntPtr glitchTexture, bool autoRelease)
        {
            Handle = glitchTexture;

            if (autoRelease)
                Disposing += Texture_Disposing;
            else
                GC.SuppressFinalize(this);

            InitSurfaces();

            if (autoRelease)
                resourceHandle = ResourceHandle.Create("Texture");
        }


        /// <summary>
        /// Handler for Disposing, added only when autoRelease was true. It releases the
        /// ResourceHandle first, then the native texture, and zeroes Handle so the native release
        /// happens at most once even if the handler fires again.
        /// </summary>
        private void Texture_Disposing()
        {
            resourceHandle.Release();
            if (Handle != System.IntPtr.Zero)
            {
                Release_private(Handle);
                Handle = System.IntPtr.Zero;
            }
        }


        /// <summary>
        /// Releases a bare native pointer without wrapping it in a Texture. A zero pointer is
        /// ignored, and no instance state changes.
        /// </summary>
        internal static void ReleaseTextureHandle(System.IntPtr handle)
        {
            if (handle != IntPtr.Zero)
                Release_private(handle);
        }


        /// <summary>
        /// Read by CloseHandle: when false, self is never passed to Texture_Destruct. InitSelf sets
        /// it, and it stays true by default.
        /// </summary>
        private bool autoDestroy = true;


        /// <summary>
        /// Leaves Handle at zero and registers no Disposing handler, so the instance owns no native
        /// texture unless InitHandle(IntPtr, bool) is called later.
        /// </summary>
        protected Texture(PixelFormat pixelFormat = PixelFormat.None)
        {
            if (pixelFormat == PixelFormat.None)
                pixelFormat = PixelFormat.RGBA8;
        }


        /// <summary>
        /// Empty in this class; a subclass may override it.
        /// </summary>
        protected virtual void InitHandle()
        {
        }


        /// <summary>
        /// Called from InitHandle(IntPtr, bool) right after Handle is set and before the
        /// ResourceHandle exists; the base version does nothing.
        /// </summary>
        protected virtual void InitSurfaces()
        {
        }


        /// <summary>
        /// The post-increment hands out the current value: the first call returns NoName.0 and
        /// leaves noNameId at 1, and the next call returns NoName.1.
        /// </summary>
        protected string GetNextName()
        {
            return $"NoName.{noNameId++}";
        }


        /// <summary>
        /// Joins the type's short Name, a colon, the Color32 form of the color and an optional
        /// _SRGB suffix. For a Texture2D with isSRGB true, the result is Texture2D, a colon, the
        /// color text, then _SRGB. Equal inputs give equal strings.
        /// </summary>
        public static string MakeName(Type type, Color color, bool isSRGB = false)
        {
            return type.Name + ":" + (Color32) color + (isSRGB ? "_SRGB" : "");
        }


        /// <summary>
        /// Same format, but with the type name given as a string, so MakeName(typeof(X), c) and
        /// MakeName("X", c) return the same text.
        /// </summary>
        public static string MakeName(string typeName, Color color, bool isSRGB = false)
        {
            return typeName + ":" + (Color32) color + (isSRGB ? "_SRGB" : "");
        }


        /// <summary>
        /// Returns the loaded native pointer and leaves createdTexture null on every path. Under
        /// the null driver it returns zero before checking the file.
        /// </summary>
        internal static IntPtr HandleFromFile(string fileName, out Texture createdTexture,
            CreateOptions options = CreateOptions.CreateMipmaps, string name = null)
        {
            createdTexture = null;

            if (GameApplication.Instance.IsNullDriver())
                return IntPtr.Zero;

            // The file is checked through TalrolinStream before the native load. A missing file throws
            // FileNotFoundException, and a native load failure throws GraphicsException, never a
            // zero handle.
            if (!TalrolinStream.Exists(fileName))
                throw new FileNotFoundException(fileName);

            // The named native entry point receives the call even when name is null.
            var handle = LoadGlitchTexture_private(fileName, name, options);
            if (handle == IntPtr.Zero)
                throw new GraphicsException($"Could not load texture '{fileName}'");

            return handle;
        }


        /// <summary>
        /// Looks up an existing native texture by name first. Only when that gives zero and create
        /// is supplied does it build a new managed texture, give it the name and return its Handle,
        /// with the object itself coming back through createdTexture. With no match and no create,
        /// the result is zero.
        /// </summary>
        internal static IntPtr HandleFromName(string name, out Texture createdTexture, Func<Texture> create = null)
        {
            createdTexture = null;

            if (GameApplication.Instance.IsNullDriver())
                return IntPtr.Zero;

            var handle = GetGlitchTexture_private(name);

            if (handle != IntPtr.Zero)
                return handle;

            if (create != null)
            {
                createdTexture = create();
                // The Name setter throws NullReferenceException for a null or empty value that
                // differs from the texture's current name, so name must be non-empty here unless
                // create already returns a texture with that exact name.
                createdTexture.Name = name;
                handle = createdTexture.Handle;
            }

            return handle;
        }


        /// <summary>
        /// Under the null driver this returns null. A missing file or a failed load throws from
        /// HandleFromFile. Otherwise the result is wrapped with autoRelease true, so disposing it
        /// releases the native texture.
        /// </summary>
        public static Texture FromFile(string fileName, CreateOptions options = CreateOptions.CreateMipmaps)
        {
            var handle = HandleFromFile(fileName, out var createdTexture, options);
            return createdTexture ?? (handle != IntPtr.Zero ? Texture.FromHandle(handle, true) : null);
        }


        /// <summary>
        /// Same as the overload above, but the native load receives the given name.
        /// </summary>
        public static Texture FromFile(string fileName, string name, CreateOptions options = CreateOptions.CreateMipmaps)
        {
            var handle = HandleFromFile(fileName, out var createdTexture, options, name);
            return createdTexture ?? (handle != IntPtr.Zero ? Texture.FromHandle(handle, true) : null);
        }


        /// <summary>
        /// Returns the texture built by create when that ran; otherwise wraps the found handle with
        /// autoRelease true. The result is null when neither exists, or under the null driver.
        /// </summary>
        public static Texture FromName(string name, Func<Texture> create = null)
        {
            var handle = HandleFromName(name, out var createdTexture, create);
            return createdTexture ?? (handle != IntPtr.Zero ? Texture.FromHandle(handle, true) : null);
        }


        /// <summary>
        /// Picks the managed class from the native texture type. A zero pointer is treated as
        /// ETT_UNKNOWN and gives a plain Texture whose Handle is zero. Under the null driver this
        /// returns null even for a non-zero pointer.
        /// </summary>
        public static Texture FromHandle(IntPtr glitchTexture, bool autoRelease)
        {
            if (GameApplication.Instance.IsNullDriver())
                return null;

            var surfaceType = glitchTexture != IntPtr.Zero
                ? Texture_GetTextureType_private(glitchTexture)
                : glitch.video.E_TEXTURE_TYPE.ETT_UNKNOWN;
            switch (surfaceType)
            {
                case glitch.video.E_TEXTURE_TYPE.ETT_2D:
                    return new Texture2D(glitchTexture, autoRelease);
                case glitch.video.E_TEXTURE_TYPE.ETT_2D_ARRAY:
                    return new Texture2DArray(glitchTexture, autoRelease);
                case glitch.video.E_TEXTURE_TYPE.ETT_3D:
                    return new Texture3D(glitchTexture, autoRelease);
                case glitch.video.E_TEXTURE_TYPE.ETT_CUBE_MAP:
                    return new TextureCube(glitchTexture, autoRelease);
                default:
                    return new Texture(glitchTexture, autoRelease);
            }
        }


        /// <summary>
        /// Binds with the given flags; the parameterless Bind below passes BindFlag.None.
        /// </summary>
        public void Bind(BindFlag flags)
        {
            Bind_private(Handle, flags);
        }


        public void Bind()
        {
            Bind(BindFlag.None);
        }


        /// <summary>
        /// Writes the native texture to fileName, with the name converted in Save_private. Nothing
        /// is returned to report the outcome.
        /// </summary>
        public void Save(string fileName)
        {
            Save_private(Handle, fileName);
        }


        /// <summary>
        /// Returns the native name, so it matches the source file only while the texture keeps the
        /// name it was loaded under; a later Name change alters this too.
        /// </summary>
        public string SourceFileName
        {
            get
            {
                return Name;
            }
        }


        /// <summary>
        /// Asks native code to build the mip chain for the current contents; HasMipmaps and
        /// LevelCount read the result back from native code.
        /// </summary>
        public void GenerateMipMaps()
        {
            GenerateMipMaps_private(Handle);
        }


        /// <summary>
        /// Each property below queries native code on every read; nothing is cached on the managed
        /// side.
        /// </summary>
        public int LevelCount => GetLevelCount_private(Handle);


        public int Width => GetWidth_private(Handle);


        public int Height => GetHeight_private(Handle);


        public int Size => GetSizeInBytes_private(Handle);


        /// <summary>
        /// An engine format with no case in FromGlitchFormat comes back as PixelFormat.Unknown.
        /// </summary>
        public PixelFormat Format => FromGlitchFormat(GetPixelFormat_private(Handle));


        /// <summary>
        /// The getter converts the native UTF-8 name. The setter first compares the value with the
        /// current name and does nothing when they are equal. A different value that is null or
        /// empty throws NullReferenceException before any native call.
        /// </summary>
        public string Name
        {
            get => GetName_private(Handle);
            set
            {
                var name = GetName_private(Handle);
                if (value != name)
                {
                    if (String.IsNullOrEmpty(value))
                        throw new NullReferenceException();
                    SetName_private(Handle, value);
                }
            }
        }


        public bool HasMipmaps => GetHasMipmaps_private(Handle);


        public bool IsBound => GetIsBound_private(Handle);


        /// <summary>
        /// Maps each listed engine format to one PixelFormat; any other engine format, including
        /// EPF_UNKNOWN, gives PixelFormat.Unknown.
        /// </summary>
        public static PixelFormat FromGlitchFormat(glitch.video.E_PIXEL_FORMAT glitchFormat)
        {
            switch (glitchFormat)
            {
                case glitch.video.E_PIXEL_FORMAT.EPF_RGBA8:
                    return PixelFormat.RGBA8;
                case glitch.video.E_PIXEL_FORMAT.EPF_RGBA8_SRGB:
                    return PixelFormat.SRGB8_Alpha8;
                case glitch.video.E_PIXEL_FORMAT.EPF_RGB8:
                    return PixelFormat.RGB8;
                case glitch.video.E_PIXEL_FORMAT.EPF_BGRA8:
                    return PixelFormat.BGRA8;
                case glitch.video.E_PIXEL_FORMAT.EPF_BGRX8:
                    return PixelFormat.BGRX8;
                case glitch.video.E_PIXEL_FORMAT.EPF_BGR8:
                    return PixelFormat.BGR8;
                case glitch.video.E_PIXEL_FORMAT.EPF_R16F:
                    return PixelFormat.R16F;
                case glitch.video.E_PIXEL_FORMAT.EPF_RG16F:
                    return PixelFormat.RG16F;
                case glitch.video.E_PIXEL_FORMAT.EPF_RGB16F:
                    return PixelFormat.RGB16F;
                case glitch.video.E_PIXEL_FORMAT.EPF_RGBA16F:
                    return PixelFormat.RGBA16F;
                case glitch.video.E_PIXEL_FORMAT.EPF_R32F:
                    return PixelFormat.R32F;
                case glitch.video.E_PIXEL_FORMAT.EPF_RG32F:
                    return PixelFormat.RG32F;
                case glitch.video.E_PIXEL_FORMAT.EPF_RGB32F:
                    return PixelFormat.RGB32F;
                case glitch.video.E_PIXEL_FORMAT.EPF_RGBA32F:
                    return PixelFormat.RGBA32F;
                case glitch.video.E_PIXEL_FORMAT.EPF_A2_BGR10:
                    return PixelFormat.A2_BGR10;
                case glitch.video.E_PIXEL_FORMAT.EPF_B10F_G11F_R11F:
                    return PixelFormat.B10f_G11f_R11f;
                case glitch.video.E_PIXEL_FORMAT.EPF_E5_BGR9:
                    return PixelFormat.E5_BGR9;
                case glitch.video.E_PIXEL_FORMAT.EPF_DEPTH24:
                    return PixelFormat.DEPTH24;
                default:
                    return PixelFormat.Unknown;
            }
        }


        /// <summary>
        /// Inverse of FromGlitchFormat, with Unknown mapped to EPF_UNKNOWN. A value with no case,
        /// such as PixelFormat.None, throws InvalidOperationException.
        /// </summary>
        public static glitch.video.E_PIXEL_FORMAT ToGlitchFormat(PixelFormat format)
        {
            switch (format)
            {
                case PixelFormat.RGBA8:
                    return glitch.video.E_PIXEL_FORMAT.EPF_RGBA8;
                case PixelFormat.SRGB8_Alpha8:
                    return glitch.video.E_PIXEL_FORMAT.EPF_RGBA8_SRGB;
                case PixelFormat.RGB8:
                    return glitch.video.E_PIXEL_FORMAT.EPF_RGB8;
                case PixelFormat.BGRA8:
                    return glitch.video.E_PIXEL_FORMAT.EPF_BGRA8;
                case PixelFormat.BGRX8:
                    return glitch.video.E_PIXEL_FORMAT.EPF_BGRX8;
                case PixelFormat.BGR8:
                    return glitch.video.E_PIXEL_FORMAT.EPF_BGR8;
                case PixelFormat.R16F:
                    return glitch.video.E_PIXEL_FORMAT.EPF_R16F;
                case PixelFormat.RG16F:
                    return glitch.video.E_PIXEL_FORMAT.EPF_RG16F;
                case PixelFormat.RGB16F:
                    return glitch.video.E_PIXEL_FORMAT.EPF_RGB16F;
                case PixelFormat.RGBA16F:
                    return glitch.video.E_PIXEL_FORMAT.EPF_RGBA16F;
                case PixelFormat.R32F:
                    return glitch.video.E_PIXEL_FORMAT.EPF_R32F;
                case PixelFormat.RG32F:
                    return glitch.video.E_PIXEL_FORMAT.EPF_RG32F;
                case PixelFormat.RGB32F:
                    return glitch.video.E_PIXEL_FORMAT.EPF_RGB32F;
                case PixelFormat.RGBA32F:
                    return glitch.video.E_PIXEL_FORMAT.EPF_RGBA32F;
                case PixelFormat.Unknown:
                    return glitch.video.E_PIXEL_FORMAT.EPF_UNKNOWN;
                case PixelFormat.A2_BGR10:
                    return glitch.video.E_PIXEL_FORMAT.EPF_A2_BGR10;
                case PixelFormat.B10f_G11f_R11f:
                    return glitch.video.E_PIXEL_FORMAT.EPF_B10F_G11F_R11F;
                case PixelFormat.E5_BGR9:
                    return glitch.video.E_PIXEL_FORMAT.EPF_E5_BGR9;
                case PixelFormat.DEPTH24:
                    return glitch.video.E_PIXEL_FORMAT.EPF_DEPTH24;
                default:
                    throw new InvalidOperationException("Unknown pixel format.");
            }
        }


        /// <summary>
        /// Goes through ToGlitchFormat, so a format with no case there, such as PixelFormat.None,
        /// throws instead of returning false.
        /// </summary>
        public static bool HasAlpha(PixelFormat format)
        {
            return HasAlpha_private(ToGlitchFormat(format));
        }


        /// <summary>
        /// Same path as HasAlpha: ToGlitchFormat, then the native check, so PixelFormat.None throws
        /// here too.
        /// </summary>
        public static bool IsSRGB(PixelFormat format)
        {
            return IsSRGB_private(ToGlitchFormat(format));
        }


        /// <summary>
        /// Pointer passed to every native texture call. It is set by InitHandle and zeroed by
        /// Texture_Disposing.
        /// </summary>
        public IntPtr Handle { get; protected set; }

        /// <summary>
        /// Item1 is the compare-R-to-texture flag and Item2 the compare function. The setter
        /// narrows Item2 through byte before casting, so only its low eight bits reach native code.
        /// </summary>
        public ValueTuple<bool, CompareFunction> Compare
        {
            get => new ValueTuple<bool, CompareFunction>(GetCompareRToTexture_private(Handle),
                (CompareFunction) GetCompareMode_private(Handle));
            set
            {
                SetCompare_private(Handle, value.Item1,
                    (glitch.video.E_COMPARE_FUNC) ((byte) value.Item2));
            }
        }


        public TextureFilter Filter
        {
            // Rebuilds managed flags from the native min and mag filters. Linear min counts LINEAR
            // and both LINEAR_MIPMAP variants; linear mip blending counts both MIPMAP_LINEAR
            // variants; and no mipmaps counts plain LINEAR or NEAREST min.
            get
            {
                var isMagFilterLinear =
                    GetMagFilter_private(Handle) == glitch.video.E_TEXTURE_FILTER_TYPE.ETFT_LINEAR;
                var minFilter = GetMinFilter_private(Handle);
                var isMinFilterLinear =
                    minFilter == glitch.video.E_TEXTURE_FILTER_TYPE.ETFT_LINEAR_MIPMAP_LINEAR ||
                    minFilter == glitch.video.E_TEXTURE_FILTER_TYPE.ETFT_LINEAR_MIPMAP_NEAREST ||
                    minFilter == glitch.video.E_TEXTURE_FILTER_TYPE.ETFT_LINEAR;
                var isMipMapNotNone =
                    minFilter == glitch.video.E_TEXTURE_FILTER_TYPE.ETFT_LINEAR_MIPMAP_LINEAR ||
                    minFilter == glitch.video.E_TEXTURE_FILTER_TYPE.ETFT_NEAREST_MIPMAP_LINEAR;
                var isMinFilterNotNone = minFilter == glitch.video.E_TEXTURE_FILTER_TYPE.ETFT_LINEAR ||
                                         minFilter == glitch.video.E_TEXTURE_FILTER_TYPE.ETFT_NEAREST;

                // Each test ORs one flag onto Point. For example, mag LINEAR with min
                // LINEAR_MIPMAP_LINEAR sets the first three flags. Min NEAREST with mag NEAREST
                // gives Point | PointMipNone. Min NEAREST_MIPMAP_NEAREST with mag NEAREST stays
                // Point.
                var filter = TextureFilter.Point;
                if (isMinFilterLinear)
                    filter |= TextureFilter.MinLinearMagPointMipPoint;
                if (isMagFilterLinear)
                    filter |= TextureFilter.MinPointMagLinearMipPoint;
                if (isMipMapNotNone)
                    filter |= TextureFilter.PointMipLinear;
                if (isMinFilterNotNone)
                    filter |= TextureFilter.PointMipNone;

                // Anisotropic is reported only when the combined flags equal Linear exactly and
                // the native anisotropy is above 1. The bit path of the setter writes 1, so only
                // an Anisotropic assignment with DefaultAnisotropy above 1 reads back this way.
                if (filter == TextureFilter.Linear && GetAnisotropy_private(Handle) > 1)
                    filter = TextureFilter.Anisotropic;

                return filter;
            }
            set
            {
                // Only the exact value Anisotropic takes this path. It sets linear magnification,
                // LINEAR_MIPMAP_LINEAR minification and the current DefaultAnisotropy. Anisotropic
                // combined with other flags falls through to the bit tests.
                if (value == TextureFilter.Anisotropic)
                {
                    SetTextureFilter_private(Handle, glitch.video.E_TEXTURE_FILTER_TYPE.ETFT_LINEAR,
                        glitch.video.E_TEXTURE_FILTER_TYPE.ETFT_LINEAR_MIPMAP_LINEAR, DefaultAnisotropy);
                    return;
                }

                var isMinFilterLinear = (value & TextureFilter.MinLinearMagPointMipPoint) != 0;
                var isMagFilterLinear = (value & TextureFilter.MinPointMagLinearMipPoint) != 0;
                var isMipMapLinear = (value & TextureFilter.PointMipLinear) != 0;
                var isMipMapNone = (value & TextureFilter.PointMipNone) != 0;

                // The mag-linear bit picks the first argument, which SetTextureFilter_private
                // takes as the mag filter; the min-linear and mip bits pick the second, the min
                // filter. PointMipLinear wins over PointMipNone when both are set. Example:
                // MinLinearMagPointMipPoint | PointMipLinear gives NEAREST, then
                // LINEAR_MIPMAP_LINEAR, with anisotropy 1.
                var glitchMinFilter = isMagFilterLinear
                    ? glitch.video.E_TEXTURE_FILTER_TYPE.ETFT_LINEAR
                    : glitch.video.E_TEXTURE_FILTER_TYPE.ETFT_NEAREST;
                var glitchMagFilter = isMinFilterLinear
                    ? isMipMapLinear
                        ? glitch.video.E_TEXTURE_FILTER_TYPE.ETFT_LINEAR_MIPMAP_LINEAR
                        : isMipMapNone
                            ? glitch.video.E_TEXTURE_FILTER_TYPE.ETFT_LINEAR
                            : glitch.video.E_TEXTURE_FILTER_TYPE.ETFT_LINEAR_MIPMAP_NEAREST
                    : isMipMapLinear
                        ? glitch.video.E_TEXTURE_FILTER_TYPE.ETFT_NEAREST_MIPMAP_LINEAR
                        : isMipMapNone
                            ? glitch.video.E_TEXTURE_FILTER_TYPE.ETFT_NEAREST
                            : glitch.video.E_TEXTURE_FILTER_TYPE.ETFT_NEAREST_MIPMAP_NEAREST;
                SetTextureFilter_private(Handle, glitchMinFilter, glitchMagFilter, 1f);
            }
        }


        public TextureWrap WrapMode
        {
            get
            {
                // Unpacks one byte per axis: a native value of 0x020100 gives R 0, S 1 and T 2.
                var value = GetWrapMode_private(Handle);
                return new TextureWrap((TextureWrap.Modes) (value & 255), (TextureWrap.Modes) (value >> 8 & 255),
                    (TextureWrap.Modes) (value >> 16 & 255));
            }
            set
            {
                // Each mode is cast through byte, matching the one-byte fields the getter unpacks;
                // any bits above the low eight are dropped.
                SetWrapMode_private(Handle, (glitch.video.E_TEXTURE_CLAMP) ((byte) value.R),
                    (glitch.video.E_TEXTURE_CLAMP) ((byte) value.S), (glitch.video.E_TEXTURE_CLAMP) ((byte) value.T));
            }
        }


        /// <summary>
        /// Hidden behind the interface and skipped by templates. It throws ObjectDisposedException
        /// when self is zero, which covers both a destroyed object and one on which InitSelf never
        /// ran.
        /// </summary>
        [TemplateIgnore(true)] IntPtr INativeReference.Self
        {
            get
            {
                if (self == IntPtr.Zero)
                    throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                return self;
            }
        }


        /// <summary>
        /// Raised by Dispose2 only when disposing is true. InitHandle adds Texture_Disposing to it
        /// when autoRelease is set.
        /// </summary>
        protected event Action Disposing;


        /// <summary>
        /// Stores the pointer returned by INativeReference.Self and whether CloseHandle may destroy
        /// it. With autoDestroy false, the finalizer is suppressed so no warning appears.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Destroys self only when it is set and owned, then zeroes it, so Self throws
        /// ObjectDisposedException afterwards and a second call does nothing.
        /// </summary>
        private void CloseHandle()
        {
            if (self != IntPtr.Zero && autoDestroy)
            {
                Texture_Destruct(self);
                self = IntPtr.Zero;
            }
        }


        /// <summary>
        /// Runs Dispose2 with disposing true and suppresses the finalizer, so a disposed texture
        /// never prints the warning.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose2(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Public entry point that forwards to the explicit interface implementation, so both
        /// routes share one path.
        /// </summary>
        public void Dispose() => (this as IDisposable).Dispose();


        /// <summary>
        /// Runs once. It raises Disposing, which releases Handle for auto-released textures, then
        /// destroys self, then marks the object disposed. An override that skips this base call
        /// leaves both pointers alive.
        /// </summary>
        protected virtual void Dispose2(bool disposing)
        {
            if (!disposed)
            {
                if (disposing) Disposing?.Invoke();
                CloseHandle();
                disposed = true;
            }
        }


        /// <summary>
        /// Only prints a warning; it calls neither Dispose2 nor any release, so both pointers stay
        /// as they were. It runs only for textures that were neither disposed nor had finalization
        /// suppressed.
        /// </summary>
        ~Texture()
        {
            Console.WriteLine("WARNING: Object of type Texture was not disposed");
        }


        /// <summary>
        /// Pattern shared by every string wrapper below. The managed string is encoded into a
        /// native UTF-8 buffer and read back with PtrToStringAnsi, and the extern receives that
        /// string. If the marshaler returns zero, the original string goes through unchanged. The
        /// buffer is freed only after the native call returns.
        /// </summary>
        protected static IntPtr CreateGlitchTexture_private(string name, int width, int height,
            glitch.video.E_PIXEL_FORMAT format, [MarshalAs(UnmanagedType.U1)] bool mipMaps,
            [MarshalAs(UnmanagedType.U1)] bool onlyClientLevel0)
        {
            IntPtr namePtr;
            namePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
            if (namePtr != IntPtr.Zero)
            {
                name = Marshal.PtrToStringAnsi(namePtr);
            }

            IntPtr ret = Texture_CreateGlitchTexture_private(name, width, height, format, mipMaps, onlyClientLevel0);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(namePtr);
            return ret;
        }


        /// <summary>
        /// Same UTF-8 handling for the name; sliceCount and the bind flag go to native code
        /// unchanged.
        /// </summary>
        protected static IntPtr CreateGlitchTextureArray_private(string name, int width, int height, int sliceCount,
            glitch.video.E_PIXEL_FORMAT format, [MarshalAs(UnmanagedType.U1)] bool mipmaps,
            [MarshalAs(UnmanagedType.U1)] bool bind)
        {
            IntPtr namePtr;
            namePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
            if (namePtr != IntPtr.Zero)
            {
                name = Marshal.PtrToStringAnsi(namePtr);
            }

            IntPtr ret = Texture_CreateGlitchTextureArray_private(name, width, height, sliceCount, format, mipmaps,
                bind);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(namePtr);
            return ret;
        }


        /// <summary>
        /// Same UTF-8 handling; depth is passed as the third dimension.
        /// </summary>
        protected static IntPtr CreateGlitchTexture3D_private(string name, int width, int height, int depth,
            glitch.video.E_PIXEL_FORMAT format, [MarshalAs(UnmanagedType.U1)] bool mipMaps)
        {
            IntPtr namePtr;
            namePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
            if (namePtr != IntPtr.Zero)
            {
                name = Marshal.PtrToStringAnsi(namePtr);
            }

            IntPtr ret = Texture_CreateGlitchTexture3D_private(name, width, height, depth, format, mipMaps);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(namePtr);
            return ret;
        }


        /// <summary>
        /// Same UTF-8 handling; no face or depth argument is taken here.
        /// </summary>
        protected static IntPtr CreateGlitchTextureCube_private(string name, int width, int height,
            glitch.video.E_PIXEL_FORMAT format, [MarshalAs(UnmanagedType.U1)] bool mipMaps)
        {
            IntPtr namePtr;
            namePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
            if (namePtr != IntPtr.Zero)
            {
                name = Marshal.PtrToStringAnsi(namePtr);
            }

            IntPtr ret = Texture_CreateGlitchTextureCube_private(name, width, height, format, mipMaps);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(namePtr);
            return ret;
        }


        /// <summary>
        /// Converts only the file name, then calls the two-argument native load.
        /// </summary>
        protected static IntPtr LoadGlitchTexture_private(string fileName, CreateOptions options)
        {
            IntPtr fileNamePtr;
            fileNamePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(fileName);
            if (fileNamePtr != IntPtr.Zero)
            {
                fileName = Marshal.PtrToStringAnsi(fileNamePtr);
            }

            IntPtr ret = Texture_LoadGlitchTexture_private(fileName, options);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(fileNamePtr);
            return ret;
        }


        /// <summary>
        /// Converts both strings, each into its own buffer, and frees both buffers after the single
        /// native call.
        /// </summary>
        protected static IntPtr LoadGlitchTexture_private(string fileName, string name, CreateOptions options)
        {
            IntPtr fileNamePtr;
            fileNamePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(fileName);
            if (fileNamePtr != IntPtr.Zero)
            {
                fileName = Marshal.PtrToStringAnsi(fileNamePtr);
            }

            IntPtr namePtr;
            namePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
            if (namePtr != IntPtr.Zero)
            {
                name = Marshal.PtrToStringAnsi(namePtr);
            }

            IntPtr ret = Texture_LoadGlitchTexture_private0(fileName, name, options);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(fileNamePtr);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(namePtr);
            return ret;
        }


        /// <summary>
        /// Converts the name, then returns the native lookup result as is, zero included.
        /// </summary>
        protected static IntPtr GetGlitchTexture_private(string name)
        {
            IntPtr namePtr;
            namePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
            if (namePtr != IntPtr.Zero)
            {
                name = Marshal.PtrToStringAnsi(namePtr);
            }

            IntPtr ret = Texture_GetGlitchTexture_private(name);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(namePtr);
            return ret;
        }


        /// <summary>
        /// Takes two native pointers, so no string conversion is needed.
        /// </summary>
        protected static void LoadGlitchSubTexture_private(IntPtr texture, IntPtr subTexture, int slice)
        {
            Texture_LoadGlitchSubTexture_private(texture, subTexture, slice);
        }


        /// <summary>
        /// Converts the file name, then returns the native bool after the buffer is freed.
        /// </summary>
        protected static bool LoadGlitchSubTexture_private(IntPtr texture, string fileName, int slice)
        {
            IntPtr fileNamePtr;
            fileNamePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(fileName);
            if (fileNamePtr != IntPtr.Zero)
            {
                fileName = Marshal.PtrToStringAnsi(fileNamePtr);
            }

            bool ret = Texture_LoadGlitchSubTexture_private0(texture, fileName, slice);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(fileNamePtr);
            return ret;
        }


        /// <summary>
        /// Converts the returned native pointer with the same UTF-8 marshaler; no cleanup call
        /// follows here.
        /// </summary>
        protected static string GetDebugName_private(IntPtr texture)
        {
            return (string) UTF8StringMarshaler.GetInstance("empty")
                .MarshalNativeToManaged(Texture_GetDebugName_private(texture));
        }


        /// <summary>
        /// Same UTF-8 handling for the new debug name; nothing is returned.
        /// </summary>
        protected static void SetDebugName_private(IntPtr texture, string value)
        {
            IntPtr valuePtr;
            valuePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
            if (valuePtr != IntPtr.Zero)
            {
                value = Marshal.PtrToStringAnsi(valuePtr);
            }

            Texture_SetDebugName_private(texture, value);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(valuePtr);
        }


        /// <summary>
        /// Used by the Name getter and setter and by SourceFileName.
        /// </summary>
        protected static string GetName_private(IntPtr texture)
        {
            return (string) UTF8StringMarshaler.GetInstance("empty")
                .MarshalNativeToManaged(Texture_GetName_private(texture));
        }


        /// <summary>
        /// Used by the Name setter after its equality and empty checks.
        /// </summary>
        protected static void SetName_private(IntPtr texture, string name)
        {
            IntPtr namePtr;
            namePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
            if (namePtr != IntPtr.Zero)
            {
                name = Marshal.PtrToStringAnsi(namePtr);
            }

            Texture_SetName_private(texture, name);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(namePtr);
        }


        /// <summary>
        /// From here on, the integer, enum and pointer wrappers forward their arguments unchanged;
        /// only the wrappers taking strings do extra work.
        /// </summary>
        protected static int GetWidth_private(IntPtr texture)
        {
            return Texture_GetWidth_private(texture);
        }


        protected static int GetSizeInBytes_private(IntPtr texture)
        {
            return Texture_GetSizeInBytes_private(texture);
        }


        protected static int GetHeight_private(IntPtr texture)
        {
            return Texture_GetHeight_private(texture);
        }


        protected static int GetDepth_private(IntPtr texture)
        {
            return Texture_GetDepth_private(texture);
        }


        protected static glitch.video.E_PIXEL_FORMAT GetPixelFormat_private(IntPtr texture)
        {
            return Texture_GetPixelFormat_private(texture);
        }


        protected static glitch.video.E_TEXTURE_TYPE GetTextureType_private(IntPtr texture)
        {
            return Texture_GetTextureType_private(texture);
        }


        protected static int GetLevelWidth_private(IntPtr texture, int level)
        {
            return Texture_GetLevelWidth_private(texture, level);
        }


        protected static int GetLevelHeight_private(IntPtr texture, int level)
        {
            return Texture_GetLevelHeight_private(texture, level);
        }


        protected static int GetLevelDepth_private(IntPtr texture, int level)
        {
            return Texture_GetLevelDepth_private(texture, level);
        }


        protected static int GetLevelCount_private(IntPtr texture)
        {
            return Texture_GetLevelCount_private(texture);
        }


        protected static int GetLevelPitch_private(IntPtr texture, int level)
        {
            return Texture_GetLevelPitch_private(texture, level);
        }


        protected static int GetLevelSlicePitch_private(IntPtr texture, int level)
        {
            return Texture_GetLevelSlicePitch_private(texture, level);
        }


        protected static int GetLevelSizeInBytes_private(IntPtr texture, int level)
        {
            return Texture_GetLevelSizeInBytes_private(texture, level);
        }


        /// <summary>
        /// The layout of the buffer behind data is not described here; GetLevelSizeInBytes_private
        /// reports the byte size of the level.
        /// </summary>
        protected static void SetPixels_private(IntPtr texture, int level, IntPtr data)
        {
            Texture_SetPixels_private(texture, level, data);
        }


        protected static void SetCubePixels_private(IntPtr texture, int level, glitch.video.E_TEXTURE_CUBE_MAP_FACE face,
            IntPtr data)
        {
            Texture_SetCubePixels_private(texture, level, face, data);
        }


        protected static void GetPixels_private(IntPtr texture, int level, IntPtr data)
        {
            Texture_GetPixels_private(texture, level, data);
        }


        protected static void GetCubePixels_private(IntPtr texture, int level, glitch.video.E_TEXTURE_CUBE_MAP_FACE face,
            IntPtr data)
        {
            Texture_GetCubePixels_private(texture, level, face, data);
        }


        protected static void GenerateMipMaps_private(IntPtr texture)
        {
            Texture_GenerateMipMaps_private(texture);
        }


        /// <summary>
        /// Shared by Texture_Disposing and ReleaseTextureHandle.
        /// </summary>
        protected static void Release_private(IntPtr texture)
        {
            Texture_Release_private(texture);
        }


        protected static void SetMagFilter_private(IntPtr texture, glitch.video.E_TEXTURE_FILTER_TYPE filterType)
        {
            Texture_SetMagFilter_private(texture, filterType);
        }


        protected static glitch.video.E_TEXTURE_FILTER_TYPE GetMagFilter_private(IntPtr texture)
        {
            return Texture_GetMagFilter_private(texture);
        }


        protected static void SetMinFilter_private(IntPtr texture, glitch.video.E_TEXTURE_FILTER_TYPE filterType)
        {
            Texture_SetMinFilter_private(texture, filterType);
        }


        protected static glitch.video.E_TEXTURE_FILTER_TYPE GetMinFilter_private(IntPtr texture)
        {
            return Texture_GetMinFilter_private(texture);
        }


        protected static void SetAnisotropy_private(IntPtr texture, float value)
        {
            Texture_SetAnisotropy_private(texture, value);
        }


        protected static float GetAnisotropy_private(IntPtr texture)
        {
            return Texture_GetAnisotropy_private(texture);
        }


        /// <summary>
        /// Filter passes the mag filter first, the min filter second, then 1 or DefaultAnisotropy.
        /// </summary>
        protected static void SetTextureFilter_private(IntPtr texture, glitch.video.E_TEXTURE_FILTER_TYPE magFilterType,
            glitch.video.E_TEXTURE_FILTER_TYPE minFilterType, float anisotropy)
        {
            Texture_SetTextureFilter_private(texture, magFilterType, minFilterType, anisotropy);
        }


        protected static void SetWrapMode_private(IntPtr texture, glitch.video.E_TEXTURE_CLAMP r,
            glitch.video.E_TEXTURE_CLAMP s, glitch.video.E_TEXTURE_CLAMP t)
        {
            Texture_SetWrapMode_private(texture, r, s, t);
        }


        /// <summary>
        /// Read by the WrapMode getter, which unpacks one byte per axis.
        /// </summary>
        protected static int GetWrapMode_private(IntPtr texture)
        {
            return Texture_GetWrapMode_private(texture);
        }


        protected static int GetCompareMode_private(IntPtr texture)
        {
            return Texture_GetCompareMode_private(texture);
        }


        protected static bool GetCompareRToTexture_private(IntPtr texture)
        {
            return Texture_GetCompareRToTexture_private(texture);
        }


        /// <summary>
        /// The Compare setter passes its function value here after narrowing it through byte.
        /// </summary>
        protected static void SetCompare_private(IntPtr texture, [MarshalAs(UnmanagedType.U1)] bool compareRToTexture,
            glitch.video.E_COMPARE_FUNC compareMode)
        {
            Texture_SetCompare_private(texture, compareRToTexture, compareMode);
        }


        protected static void Bind_private(IntPtr texture, BindFlag flags)
        {
            Texture_Bind_private(texture, flags);
        }


        protected static void SetWrapModeR_private(IntPtr texture, glitch.video.E_TEXTURE_CLAMP value)
        {
            Texture_SetWrapModeR_private(texture, value);
        }


        protected static glitch.video.E_TEXTURE_CLAMP GetWrapModeR_private(IntPtr texture)
        {
            return Texture_GetWrapModeR_private(texture);
        }


        protected static void SetWrapModeS_private(IntPtr texture, glitch.video.E_TEXTURE_CLAMP value)
        {
            Texture_SetWrapModeS_private(texture, value);
        }


        protected static glitch.video.E_TEXTURE_CLAMP GetWrapModeS_private(IntPtr texture)
        {
            return Texture_GetWrapModeS_private(texture);
        }


        protected static void SetWrapModeT_private(IntPtr texture, glitch.video.E_TEXTURE_CLAMP value)
        {
            Texture_SetWrapModeT_private(texture, value);
        }


        protected static glitch.video.E_TEXTURE_CLAMP GetWrapModeT_private(IntPtr texture)
        {
            return Texture_GetWrapModeT_private(texture);
        }


        /// <summary>
        /// Converts the file name the same way as the load wrappers and returns nothing to report
        /// the outcome.
        /// </summary>
        protected static void Save_private(IntPtr texture, string fileName)
        {
            IntPtr fileNamePtr;
            fileNamePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(fileName);
            if (fileNamePtr != IntPtr.Zero)
            {
                fileName = Marshal.PtrToStringAnsi(fileNamePtr);
            }

            Texture_Save_private(texture, fileName);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(fileNamePtr);
        }


        /// <summary>
        /// Public and static: converts the file name and passes it to Texture_OnDataChanged, with
        /// no Texture instance or handle involved.
        /// </summary>
        public static void OnDataChanged(string fileName)
        {
            IntPtr fileNamePtr;
            fileNamePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(fileName);
            if (fileNamePtr != IntPtr.Zero)
            {
                fileName = Marshal.PtrToStringAnsi(fileNamePtr);
            }

            Texture_OnDataChanged(fileName);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(fileNamePtr);
        }


        /// <summary>
        /// Used by HasAlpha after ToGlitchFormat, so it only sees formats that have a case there.
        /// </summary>
        protected static bool HasAlpha_private(glitch.video.E_PIXEL_FORMAT pf)
        {
            return Texture_HasAlpha_private(pf);
        }


        /// <summary>
        /// Used by IsSRGB after ToGlitchFormat.
        /// </summary>
        protected static bool IsSRGB_private(glitch.video.E_PIXEL_FORMAT pf)
        {
            return Texture_IsSRGB_private(pf);
        }


        protected static bool GetHasMipmaps_private(IntPtr texture)
        {
            return Texture_GetHasMipmaps_private(texture);
        }


        protected static bool GetIsBound_private(IntPtr texture)
        {
            return Texture_GetIsBound_private(texture);
        }


        /// <summary>
        /// Global native setting, not tied to one texture. The Filter setter reads it at each
        /// Anisotropic assignment, so a later change leaves textures already set untouched.
        /// </summary>
        static public float DefaultAnisotropy
        {
            get => Texture_GetDefaultAnisotropy();
            set => Texture_SetDefaultAnisotropy(value);
        }


        /// <summary>
        /// Native query that takes no texture.
        /// </summary>
        protected static bool IsTexture2DArraySupported_private()
        {
            return Texture_IsTexture2DArraySupported_private();
        }

        /// <summary>
        /// Empty static constructor; static fields keep their defaults, so noNameId starts at zero.
        /// </summary>
        static Texture()
        {
        }
    }
}
