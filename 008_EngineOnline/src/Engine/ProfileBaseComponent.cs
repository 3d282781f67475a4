/*
 * Abstract profile base that links to the world's profile manager before base creation runs.
 */
using Ixtarex.Engine;

namespace EngineOnline.Engine
{
    [ComponentAttribute("Online Platform/Profile Base", isAbstract:true)]
    public class ProfileBaseComponent : UserComponentBase
    {
        protected override void OnCreate()
        {
            Manager = World.GetProfileManager();
            base.OnCreate();
        }
    }
}
