using Ixtarex.Engine;

namespace EngineOnline.Engine
{
    /// <summary>
    /// A per-user component whose manager is the world's CRM manager.
    /// </summary>
    [Component("Online Platform/Business/Crm Base", true)]
    public class CrmBaseComponent : UserComponentBase
    {
        protected override void OnCreate()
        {
            // The manager must be set before base creation runs.
            Manager = World.GetCRM();
            base.OnCreate();
        }

        /// <summary>
        /// Token lookup of this layer. It declares no fast tokens, and a call for a base member
        /// goes straight to Component, so every key passes to Component's lookup at the same level.
        /// </summary>
        protected static int rd(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            return Component.GetFastTokenAtLevel(fastTokenKey, level);
        }
    }
}
