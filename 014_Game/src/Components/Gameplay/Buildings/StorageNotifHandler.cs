/*
 * Shows and hides a storage building's info bubble depending on whether the player's inventory can
 * pay the cost to advance the storage to its next stage. At post-start it takes the sibling
 * StorageComponent. Once the global inventory has loaded, it subscribes to token changes,
 * withdrawal prompts, stage changes and the static interaction event, and OnStop removes those
 * handlers. A token change can switch NotifType to New and show the bubble. A stage change that
 * makes the cost unaffordable clears the bubble, and so does a withdrawal prompt that follows
 * opening the storage menu. Every NotifType write is marked dirty for sync.
 */
using Ixtarex;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Newtonsoft.Json;
using Game.Components.Gameplay.Buildings;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.Utils;
using Game.Components.Market;
using Game.Components.PlayerProfile;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using System;
using System.Linq;

namespace Game.Components.Gameplay.Buildings
{
    [Aspect.Id(0xbc5f41f9), Shared]
    internal class StorageNotifHandler : GameComponent, INotificationHandler
    {
        [FileName("NotificationPath", "*.tx;*.bdae")]
        public string NotifPathNew { get; set; }

        [FileName("NotificationPath", "*.tx;*.bdae")]
        public string NotifPathComplete { get; set; }

        /// <summary>
        /// Undefined means no bubble is showing, and New means the bubble shown from NotifPathNew
        /// is up.
        /// </summary>
        private NotificationType _notifType = NotificationType.Undefined;
        public NotificationType NotifType
        {
            get { return _notifType; }
            set { _notifType = value; SetSyncDirty(nameof(NotifType), true); }
        }

        private StorageComponent _storageComponent;
        private InventoryComponent _inventoryComponent;
        /// <summary>
        /// Holds the storage capacity at the moment the bubble was last shown, and -1 means no
        /// capacity is recorded. Only a stage change that clears the notification resets it to -1.
        /// </summary>
        private int _lastTokenCapacityShown = -1;

        /// <summary>
        /// Setup notification
        /// </summary>
        public void SetupNotification()
        {
            _storageComponent = GameObject.GetComponent<StorageComponent>();

            // Handlers are attached inside the load callback so that _inventoryComponent is
            // assigned before any of them can run. The inventory is fetched from the world rather
            // than from the callback argument. If the building has no StorageComponent, nothing is
            // subscribed.
            InventoryComponent.SafeLoader.OnLoad(this, (InventoryComponent inv) =>
            {
                _inventoryComponent = World.GetGlobalComponent<InventoryComponent>();
                if (_storageComponent != null)
                {
                    _inventoryComponent.OnTokenChanged += StorageNotifHandler_OnTokenChanged;
                    _inventoryComponent.OnWithdrawalPrompt += _inventoryComponent_OnWithdrawalPrompt;
                    // Subscrive to the stage completed event
                    _storageComponent.OnStageChanged += _storageComponent_OnStageChanged;
                    // Subscribe to the menu open event
                    InteractableComponent.OnInteraction += OnMenuOpened;
                }
            });
        }

        /// <summary>
        /// The bubble is cleared only when the most recent interaction opened the raw-material
        /// storage menu while the notification was New.
        /// </summary>
        private void _inventoryComponent_OnWithdrawalPrompt(InventoryComponent.IResolver resolver)
        {
            if (menuOpened)
            {
                _storageComponent?.HideInfoBubble();
                NotifType = NotificationType.Undefined;
            }
        }

        /// <summary>
        /// OnMenuOpened sets this. Any other interaction resets it to false, so only the latest
        /// interaction counts.
        /// </summary>
        private bool menuOpened = false;
        private void OnMenuOpened(InteractableComponent sender, InteractableComponent.Args args)
        {
            if (args.Type == InteractableComponent.EInteractionType.CustomMenu && args.MenuID == "storage_rawmaterial_storage" && NotifType == NotificationType.New)
            {
                menuOpened = true;
                return;
            }
            menuOpened = false;
        }

        /// <summary>
        /// Callback when stage completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _storageComponent_OnStageChanged(object sender, EventArgs e)
        {
            // For example, if the new stage costs more than the inventory holds, CanWithdraw
            // returns false. The bubble is then hidden and the capacity record reset, so any later
            // affordable token change can show it again.
            if (_inventoryComponent != null && NotifType == NotificationType.New && !_inventoryComponent.CanWithdraw(_storageComponent.GetCostToAdvanceStage(), false))
            {
                NotifType = NotificationType.Undefined;
                _lastTokenCapacityShown = -1;
                _storageComponent?.HideInfoBubble();
            }           
        }

        /// <summary>
        /// A script-callable verb that forwards to giveTokenToUpdateServer.
        /// </summary>
        [Verb]
        public void giveTokenToUpdate()
        {
            giveTokenToUpdateServer();
        }

        public void giveTokenToUpdateServer()
        {
            // Each token and amount of the current stage-advance cost is copied into a fresh table
            // and deposited with the CHEAT reason. This needs _storageComponent, which is set only
            // after OnPostStart has run.
            BaseTokenTable addTT = new BaseTokenTable();
            Data.Token token;

            InventoryComponent.OperationContext addContext = new InventoryComponent.OperationContext(addTT, InventoryComponent.OperationContext.EReason.CHEAT, InventoryComponent.OperationContext.EInteraction.OnlyIfError);
            ITokenTable costTable = _storageComponent.GetCostToAdvanceStage();
            for (int i = 0; i < costTable.Count; i++)
            {
                token = costTable[i].Token;
                addTT.Add(token, costTable[i].Amount);
            }
            Inventory.Deposit(addContext);

            BaseTokenTable takeTT = new BaseTokenTable();
            InventoryComponent.OperationContext takeContext = new InventoryComponent.OperationContext(takeTT, InventoryComponent.OperationContext.EReason.CHEAT, InventoryComponent.OperationContext.EInteraction.OnlyIfError);
            ITokenTable costTableTake = _storageComponent.GetCostToAdvanceStage();
            for (int i = 0; i < costTableTake.Count; i++)
            {
                token = costTableTake[i].Token;
                addTT.Add(token, costTableTake[i].Amount);
            }
            Inventory.Deposit(takeContext);
        }

        /// <summary>
        /// The handler ignores which token changed and by how much, so any inventory change
        /// re-checks the condition. For example, suppose capacity 100 was shown and a withdrawal
        /// prompt then cleared the bubble. That path leaves _lastTokenCapacityShown at 100, so no
        /// bubble appears again until the capacity changes or a stage change resets the record.
        /// </summary>
        private void StorageNotifHandler_OnTokenChanged(Data.Token token, int oldQuantity, int newQuantity, InventoryComponent.OperationContext.EReason reason)
        {
            if (NotifType == NotificationType.Undefined //We are not showing the notification
                && (_lastTokenCapacityShown != _storageComponent.TokenCapacity // we don't know the last token capacity or it was different from the current value
                || _lastTokenCapacityShown == -1) // or it's a fresh start
                && _inventoryComponent.CanWithdraw(_storageComponent.GetCostToAdvanceStage(), false)) // and we can pay the cost to advance
            {
                //Show notification
                _lastTokenCapacityShown = _storageComponent.TokenCapacity;
                NotifType = NotificationType.New;
                _storageComponent.ShowInfoBubble(NotifPathNew);
            }
        }

        /// <summary>
        /// Unsubscribe all the events and actions
        /// </summary>
        public void UnSetupNotification()
        {
            // Handlers were attached only when both components were found, so the same condition
            // guards their removal.
            if (_inventoryComponent != null && _storageComponent != null)
            {
                _inventoryComponent.OnTokenChanged -= StorageNotifHandler_OnTokenChanged;
                _storageComponent.OnStageChanged -= _storageComponent_OnStageChanged;
                InteractableComponent.OnInteraction -= OnMenuOpened;
                _inventoryComponent.OnWithdrawalPrompt -= _inventoryComponent_OnWithdrawalPrompt;
            }
        }

        public override void OnPostStart()
        {
            SetupNotification();
        }

        public override void OnStop()
        {
            UnSetupNotification();
        }
    }	
}
