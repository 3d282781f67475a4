using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Components.Gameplay.Buildings.Utils
{
#if _GAME_
    [KeepInHeadlessMode(false)]
    [Component("Buildings/Utils/", false)]
    public class SelectionCameraAnchor : Component, IFastAccess
    {
        public SelectionCameraAnchor()
        {
        }
    }
#endif
}
