namespace glitch.video
{
    /// <summary>
    /// The renderer's pixel formats that the engine maps to PixelFormat (Texture.FromGlitchFormat
    /// and ToGlitchFormat). Stored as a byte; EPF_UNKNOWN is the sentinel 255.
    /// </summary>
    public enum E_PIXEL_FORMAT : byte
    {
        EPF_RGBA8,
        EPF_RGBA8_SRGB,
        EPF_RGB8,
        EPF_BGRA8,
        EPF_BGRX8,
        EPF_BGR8,
        EPF_R16F,
        EPF_RG16F,
        EPF_RGB16F,
        EPF_RGBA16F,
        EPF_R32F,
        EPF_RG32F,
        EPF_RGB32F,
        EPF_RGBA32F,
        EPF_A2_BGR10,
        EPF_B10F_G11F_R11F,
        EPF_E5_BGR9,
        EPF_DEPTH24,
        EPF_UNKNOWN = 255
    }

    /// <summary>
    /// The value type of a shader parameter, as Material and PS3Kernel map it to managed types.
    /// </summary>
    public enum E_SHADER_PARAMETER_VALUE_TYPE
    {
        ESPVT_INT,
        ESPVT_FLOAT,
        ESPVT_FLOAT_VECTOR_2,
        ESPVT_FLOAT_VECTOR_3,
        ESPVT_FLOAT_VECTOR_4,
        ESPVT_FLOAT_MATRIX_4X4,
        ESPVT_COLOR,
        ESPVT_COLOR_FLOAT,
        ESPVT_TEXTURE_SAMPLER_2D,
        ESPVT_TEXTURE_SAMPLER_2D_ARRAY,
        ESPVT_TEXTURE_SAMPLER_3D,
        ESPVT_TEXTURE_SAMPLER_CUBE
    }

    /// <summary>
    /// Min and mag filters; the MIPMAP variants are min filters only.
    /// </summary>
    public enum E_TEXTURE_FILTER_TYPE
    {
        ETFT_NEAREST,
        ETFT_LINEAR,
        ETFT_NEAREST_MIPMAP_NEAREST,
        ETFT_LINEAR_MIPMAP_NEAREST,
        ETFT_NEAREST_MIPMAP_LINEAR,
        ETFT_LINEAR_MIPMAP_LINEAR
    }

    /// <summary>
    /// The kind of a texture handle, which picks the managed Texture subclass.
    /// </summary>
    public enum E_TEXTURE_TYPE
    {
        ETT_2D,
        ETT_2D_ARRAY,
        ETT_3D,
        ETT_CUBE_MAP,
        ETT_UNKNOWN
    }

    /// <summary>
    /// Wrap mode of one texture coordinate; carries the values of TextureWrap.Modes.
    /// </summary>
    public enum E_TEXTURE_CLAMP : byte
    {
    }

    /// <summary>
    /// A face of a cube texture; carries the values of TextureCubeFace.
    /// </summary>
    public enum E_TEXTURE_CUBE_MAP_FACE
    {
    }

    /// <summary>
    /// Depth compare function of a texture; carries the values of CompareFunction.
    /// </summary>
    public enum E_COMPARE_FUNC : byte
    {
    }

    /// <summary>
    /// A built-in material; carries the values of DefaultMaterialType.
    /// </summary>
    public enum E_MATERIAL_TYPE
    {
    }

    /// <summary>
    /// A vertex attribute of a mesh buffer; carries the values of VertexAttributes.
    /// </summary>
    public enum E_VERTEX_ATTRIBUTE
    {
    }

    /// <summary>
    /// A video driver feature that PostProcessManager.QueryFeature asks about.
    /// </summary>
    public enum E_VIDEO_DRIVER_FEATURE
    {
    }
}
