using Ixtarex.Aspects;
using Game.Data.Cars;

using Cars = Game.Data.Cars.Cars;

namespace Game.Components.Scene
{
    using Data;

    //================================================================================================================

    public partial class GameDataComponent : GameComponent, IFastAccess
    {
    }
}
