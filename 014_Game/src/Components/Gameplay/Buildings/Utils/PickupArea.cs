using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Components.Gameplay.Buildings.Utils
{
#if _GAME_
    public class PickupArea : GameComponent, IFastAccess
    {
        public float maxSizeX = 1.0f;
        public float maxSizeZ = 1.0f;
        public float minSizeX = 1.0f;
        public float minSizeZ = 1.0f;
        public float elevation = 0f;

        public PickupArea()
        {
        }
    }
#endif
}
