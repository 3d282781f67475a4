using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Ixtarex.Util;
using Game.Components.Map;
using Game.Components.PlayerProfile;
using Game.Components.Gameplay.Utils;
using Game.Data.Extensions;
using Game.Scripting;
using Game.UI;
using Game.Utils;
using Game.Utils.Extensions;

namespace Game.Components.Gameplay.Buildings
{
#if _GAME_
    using Game.Components.Gameplay.Buildings.Generic;
    using Game.Utils.TokenTables;
    using Game.Data;

    [Component("Buildings/", false), Scriptable]
    public class ObstructionComponent : BuildingComponent, IFastAccess
    {
        public override bool AreAlienActionsIgnored => true;
        public override bool CenterCamOnInteraction => false;

        public bool IsBeingRemoved { get; set; }

        public ObstructionComponent() : this(Game.Data.Building.EType.Obstruction)
        {
        }

        protected ObstructionComponent(Data.Building.EType type) : base(type)
        {
            CanSave = false;
        }

        private Token _GetRemovalToken()
        {
            return Data.GetCostTable(World).FirstOrDefault()?.Token;
        }
        
        protected override void DoInteraction()
        {
            if (IsOperational)
            {
                RaiseInteraction(EInteractionType.DraggableActionList);
            }
            else
            {
                base.DoInteraction();
            }
        }

        public override IEnumerable<IAction> GetActions(int categoryId = -1)
        {
            if (_GetRemovalToken() is Token removalToken)
            {
                yield return new TokenAction(
                                            this, 
                                            removalToken, 
                                            Inventory,
                                            1
                                            );
            }
        }

        protected override Task HandleActionAsync(IAction action, int index)
        {
            if (action is TokenAction a && ReferenceEquals(a.Token, _GetRemovalToken()))
            {
                Map.PayAndRemoveObstruction(this).FireAndForgetTask();
                a.IsHandled = true;
                return Task.CompletedTask;
            }

            return base.HandleActionAsync(action, index);
        }

        internal static void TRACK_Removed(PlayerProfileComponent player, InventoryComponent.OperationContext costCtx, InventoryComponent.OperationContext rewardCtx, string dataId, MapComponent.Position pos)
        {
            new GameEvent("transaction").AddPlayerProgress(player)
                  .AddTransaction("purchase", "obstruction_cleaning", costCtx.TrackLocation)
                  .AddProduct("productsSpent", costCtx.Tokens)
                  .AddProduct("productsReceived", rewardCtx.Tokens)
                  .AddParam("mapLocation", pos.ToString())
                  .Record();
        }
    }
#endif

}
