using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.DeltaDNA;
using Ixtarex.Sequences;
using Ixtarex.Util;
using Game.Components.Map;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Extensions;
using Game.Scripting;
using Game.Utils;
using Game.UI;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Game.Components.Gameplay.Buildings.Generic;

namespace Game.Components.Gameplay.Buildings
{
#if _GAME_
    [Component("Buildings/", false), Scriptable]
    public class DecorationComponent : BuildingComponent, IFastAccess
    {
        public DecorationComponent() : this(Game.Data.Building.EType.Decoration)
        {
        }

        protected DecorationComponent(Game.Data.Building.EType type) : base(type)
        {
        }
    }
#endif
}
