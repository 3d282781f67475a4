using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.Math;
using Ixtarex.Templates;
using Ixtarex.Util;
using Game.Components.Gameplay.Buildings.Utils;
using Game.Components.Map;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Extensions;
using Game.Data.SemEvents;
using Game.Data.TypedEvents;
using Game.Debugging;
using Game.UI;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Components.PlayerProfile.Levels;
using Ixtarex.Sequences;
using Game.Components.Graphics.VFX;
using Game.Components.Graphics._2D;
using Game.Utils.TokenTables;
using Game.Components.Util;
using Game.Components.Graphics;
using Game.Components.CRM;
using Ixtarex.Engine.EditorIntegration;
using TriggerMetric.Objectives;

using ProdTokenTable = System.Threading.Tasks.Task<Game.Utils.DictionaryList<Game.Data.Token, int>>;
using System.Threading.Tasks;

namespace Game.Components.Gameplay.Buildings.Generic
{
    public partial class BuildingComponent : InteractableComponent, IBubbleAnchor, IFastAccess
    {
        #region Utils
        #endregion
    }
}
