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
    }
}
