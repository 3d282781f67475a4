/*
 * Offline store component that, whenever new CRM data arrives, lets the base class handle it first
 * and then passes the resulting Data to the global IAP store component so that store's offline
 * items are updated.
 */
using Ixtarex.Engine;
using Game.Components.CRM;
using Ixtarex.Aspects;
using EngineOnline.Engine;
using static EngineOnline.OnlinePlatform.StandardCrm;

namespace Game
{
    [Component("Game Offline Store", false)]
    [KeepInHeadlessMode(true)]
    class GameOfflineStoreComponent : OfflineStoreBase
    {
        public GameCRMAssetsComponent AssetManager
        {
            get
            {
                return GetComponent<GameCRMAssetsComponent>();
            }
        }

        public override void BuyItem(string item, int quantity)
        {
        }

        protected override void OnNewCrmData(object sender, EngineOnline.OnlinePlatform.StandardCrm.Data crm)
        {
            base.OnNewCrmData(sender, crm);

            GameIapStoreComponent iapComponent = (GameIapStoreComponent)World.GetGlobalComponent<IapStoreComponent>();
            // If no IAP store component is registered, nothing is passed on.
            if(iapComponent != null)
                iapComponent.UpdateOfflineItems(Data);
        }

    }
}
