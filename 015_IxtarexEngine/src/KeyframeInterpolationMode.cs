/*
 * Keyframe interpolation modes; CinematicConverter reads them back from templates as ints.
 */
namespace Ixtarex.Engine
{
    public enum KeyframeInterpolationMode
    {
        Constant = 0,
        Linear = 1,
        AutomaticTangents = 2,
        FreeTangents = 3,
        BrokenTangents = 4,
    }
}
