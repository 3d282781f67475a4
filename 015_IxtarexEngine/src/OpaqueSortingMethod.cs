/*
 * Picks the opaque draw order; Unknown is -1, outside the 0 to 2 range of the others.
 */
namespace Ixtarex.Engine
{
    public enum OpaqueSortingMethod
    {
        MaterialOnly,
        FrontToBackDistanceFirst,
        FrontToBackMaterialFirst,
        Unknown = -1
    }
}
