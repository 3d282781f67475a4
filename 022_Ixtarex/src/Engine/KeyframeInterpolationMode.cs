/*
 * Keyframe interpolation modes, saved by name; reading also accepts an ordinal.
 */
namespace Ixtarex.Engine
{
    public enum KeyframeInterpolationMode
    {
        Constant,
        Linear,
        AutomaticTangents,
        FreeTangents,
        BrokenTangents
    }
}
