using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Game.Components.Gameplay.Buildings.Utils;
using Game.Components.Map;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Extensions;
using Game.Data.SemEvents;
using Game.UI;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Sequences;
using Game.Components.Graphics.VFX;
using Game.Components.Graphics._2D;
using Game.Utils.TokenTables;
using Game.Components.Util;
using Game.Components.Graphics;
using Game.Components.CRM;

using Game.Components.Gameplay.Utils;
using System.Threading.Tasks;

namespace Game.Components.Gameplay.Buildings.Generic
{
    public partial class BuildingComponent : InteractableComponent, IBubbleAnchor, IFastAccess
    {
        #region Utils
        #endregion
    }
}
