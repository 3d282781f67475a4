/*
 * Names vertex attributes, numbered implicitly from Position = 0. Count is 32, one past
 * InstanceId, and Unknown = 255 stays outside that range.
 */
namespace Ixtarex.Engine
{
    public enum VertexAttributes
    {
        Position,
        /// <summary>
        /// TextureN has the value N + 1, e.g. Texture15 = 16, so Normal follows at 17.
        /// </summary>
        Texture0,
        Texture1,
        Texture2,
        Texture3,
        Texture4,
        Texture5,
        Texture6,
        Texture7,
        Texture8,
        Texture9,
        Texture10,
        Texture11,
        Texture12,
        Texture13,
        Texture14,
        Texture15,
        Normal,
        Color0,
        Color1,
        Tangent0,
        Tangent1,
        Tangent2,
        Tangent3,
        Binormal0,
        Binormal1,
        Binormal2,
        Binormal3,
        SkinWeights,
        SkinIndices,
        Custom,
        InstanceId,
        Count,
        Unknown = 255
    }
}
