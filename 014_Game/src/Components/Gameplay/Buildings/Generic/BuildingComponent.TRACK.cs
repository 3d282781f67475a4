/*
 * Overridable tracking hooks for upgrades and stage skips: by default both report auto-tracking to
 * the inventory withdrawal, and the per-event hooks do nothing.
 */
using Game.Components.PlayerProfile;
using Ixtarex.Engine;

namespace Game.Components.Gameplay.Buildings.Generic
{
    public partial class BuildingComponent
    {

        #region Upgrade

        protected virtual bool TRACK_IsUpgradeAutoTracked(UpgradeInfo upgrade) => true;
        protected virtual void TRACK_Upgrade(UpgradeInfo upgrade, InventoryComponent.OperationContext opContext)
        {
        }
        #endregion

        #region Stage

        protected virtual bool TRACK_IsStageSkipAutoTracked => true;
        protected virtual void TRACK_StageSkip(InventoryComponent.OperationContext opContext)
        {
        }
        #endregion
    }
}
