/*
 * Hides its game object once a watched storage fills to a set fraction of its capacity, and shows
 * it again below that fraction. On start it hooks a refresh to the inventory's deposit and
 * withdrawal events through a loader callback, then checks once right away. On stop or destroy it
 * unhooks from the inventory profile the world returns, if there is one.
 */
namespace Game.Components.Gameplay.Buildings
{
    using Game.Components.PlayerProfile;
    using Game.Utils;
    using Ixtarex.Engine;
    using Ixtarex.Util;

    [ComponentAttribute("VisualFilters/", false), KeepInHeadlessMode(false)]
    public class VisualDisableOnStorageFullPct : Component
    {
        /// <summary>
        /// This is a fraction of capacity. The default of 1 keeps the object visible until the
        /// storage is completely full.
        /// </summary>
        [RangeAttribute(0f, 1f)]
        public float FullPercentageToDeactivate { get; set; } = 1f;

        [System.ComponentModel.Browsable(true)]
        public StorageComponent StorageToWatch { get; set; }

        protected override void OnDestroy()
        {
            this.StopListener();
            base.OnDestroy();
        }

        public override void OnStart()
        {
            base.OnStart();
            InventoryComponent.SafeLoader.OnLoad(this, new Loader<InventoryComponent>.Handler(delegate (InventoryComponent inv)
            {
                inv.OnDeposit += new InventoryComponent.OperationHandler(this.UpdateVisibility);
                inv.OnWithdrawal += new InventoryComponent.OperationHandler(this.UpdateVisibility);
            }));
            // Sets the starting state without waiting for the first deposit or withdrawal.
            this.UpdateVisibility();
        }

        public override void OnStop()
        {
            this.StopListener();
            base.OnStop();
        }

        private void StopListener()
        {
            InventoryComponent inventoryProfile = base.World.GetInventoryProfile();
            if (inventoryProfile != null)
            {
                // Removal matches the handlers added in OnStart because both delegates wrap the
                // same method on this instance.
                inventoryProfile.OnDeposit -= new InventoryComponent.OperationHandler(this.UpdateVisibility);
                inventoryProfile.OnWithdrawal -= new InventoryComponent.OperationHandler(this.UpdateVisibility);
            }
        }

        /// <summary>
        /// Matches the event signature, and the context is ignored.
        /// </summary>
        public void UpdateVisibility(InventoryComponent.OperationContext context)
        {
            this.UpdateVisibility();
        }

        public void UpdateVisibility()
        {
            // With no storage assigned, visibility is left unchanged.
            if (this.StorageToWatch != null)
            {
                // For example, 30 tokens in a capacity of 40 gives 0.75, so a threshold of 0.75
                // disables the object. At 29 tokens (0.725) it is enabled again.
                float pct = ((float) this.StorageToWatch.TokenCount) / ((float) this.StorageToWatch.TokenCapacity);
                bool reachedThreshold = this.FullPercentageToDeactivate <= pct;
                base.GameObject.Enabled = !reachedThreshold;
            }
        }
    }
}
