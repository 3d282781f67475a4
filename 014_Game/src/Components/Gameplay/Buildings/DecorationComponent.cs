using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.Math;
using Ixtarex.DeltaDNA;
using Ixtarex.Sequences;
using Ixtarex.Util;
using Game.Components.InGameNotifications;
using Game.Components.Map;
using Game.Components.Missions;
using Game.Components.Notifications;
using Game.Components.Progression;
using Game.Components.Statistics;
using Game.Components.PlayerProfile;
using Game.Components.Services;
using Game.Data;
using Game.Data.TaskModels;
using Game.Data.Extensions;
using Game.Scripting;
using Game.Services;
using Game.Utils;
using Game.UI;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;

namespace Game.Components.Gameplay.Buildings
{
#if _GAME_
    [Component("Buildings/", false), Scriptable]
    public class DecorationComponent : BuildingComponent, IFastAccess
    {
        public DecorationComponent() : this(Data.Building.EType.Decoration)
        {
        }

        protected DecorationComponent(Data.Building.EType type) : base(type)
        {
        }
    }
#endif
}
