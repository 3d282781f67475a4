/*
 * Adds a World extension that returns its global TrackingComponent.
 */
namespace Ixtarex.Engine
{
    public static class TrackingExtensions
    {
        public static TrackingComponent GetTracking(this World world)
        {
            return world.GetGlobalComponent<TrackingComponent>();
        }
    }
}
