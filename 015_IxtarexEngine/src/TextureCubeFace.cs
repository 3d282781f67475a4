/*
 * Names the six cube map faces, numbered 0 to 5 from PositiveX to NegativeZ.
 */
namespace Ixtarex.Engine
{
    public enum TextureCubeFace
    {
        PositiveX,
        NegativeX,
        PositiveY,
        NegativeY,
        PositiveZ,
        NegativeZ
    }
}
