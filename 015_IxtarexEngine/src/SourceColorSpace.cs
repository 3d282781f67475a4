namespace Ixtarex.Engine
{
    /// <summary>
    /// Color space a material or a texture is using.
    /// </summary>
    public enum SourceColorSpace
    {
        /// <summary>
        /// Source materials/textures are in linear color space.
        /// </summary>
        Linear,

        /// <summary>
        /// Source materials/textures are in gamma color space.
        /// </summary>
        Gamma,
    }
}
