/*
 * Lets code fetch the PortalClientComponent from a world's components with one extension call.
 */
using Ixtarex.Engine;

namespace Game.Online
{
    public static class WorldPortalExtension
    {
        public static PortalClientComponent GetPortal(this World world)
        {
            return world.WorldComponents.GetComponent<PortalClientComponent>();
        }
    }
}
