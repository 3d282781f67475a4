/*
 * Runs a speed-control event shop building that shows a token-list bubble offering the ticket
 * token of each speed-control entry whose driver recipe the inventory can currently pay for. The
 * bubble is rebuilt when a token completes, when work progresses, or when a speed-control currency
 * changes in the inventory. These handlers are attached only after the inventory component has
 * loaded, and only when the player is not a visitor. OnStop detaches them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.Buildings.Productions.Generic;
using Game.Components.Gameplay.Utils;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.UI;
using Game.Utils;
using Game.Utils.TokenTables;
using Game.Utils.Extensions;
using Ixtarex.Logs;
using Ixtarex.Util;

namespace Game.Components.Gameplay.Buildings.Events
{
    [Component("Buildings/Events/")]
    public class SpeedControlShopComponent : ParallelItemsComponent, IFastAccess
    {
        public SpeedControlShopComponent() : base(Building.EType.Event)
        {
        }

        #region UI    
        private void _UpdateBubble() => UpdateBubble(EBubbleType.TokenList);        
        protected override Bubble CreateBubble(EBubbleType type)
        {
            var bub = base.CreateBubble(type);
            // The ticket list is added only when work can be queued and an inventory exists.
            // Otherwise the base bubble is returned as is, which may be null.
            if (CanQueueWork && Inventory != null)
            {
                var inv = Inventory;
                // An entry qualifies when the inventory can withdraw its driver token's whole
                // recipe. The query is lazy, so Any and Select each evaluate it again.
                var availables = Game.Data.MiniGameEvents.SpeedControls.TokensTable.Where(t => inv.CanWithdraw(t.DriverToken.Recipe.TokenList));
                if (availables.Any())
                {
                    // The base call may return null, so a new bubble is created only once there is
                    // at least one ticket to show.
                    bub = bub ?? new Bubble();
                    bub.AddElements(availables.Select(t => new TokenBubbleElement(t.TicketToken)));
                }
            }
            return bub;
        }

        public override IEnumerable<InteractableComponent.IAction> GetActions(int categoryId = -1)
        {
            // categoryId is ignored, and the actions always come from GetTokenActions(1).
            var actions = GetTokenActions(1);
            return actions;
        }
        #endregion

        #region Event Status

        public override void OnPostStart()
        {
            base.OnPostStart();
            // A visiting player gets no subscriptions, so the bubble is not refreshed by these
            // events.
            if (!VisitedPlayer)
            {
                // Subscription waits until the inventory component has loaded, so invCmp is
                // available when the handlers attach.
                InventoryComponent.SafeLoader.OnLoad(this, invCmp =>
                {
                    OnTokenCompleted += SpeedControlShopComponent_OnTokenCompleted;
                    OnWorkProgress += SpeedControlShopComponent_OnWorkProgress;
                    invCmp.OnTokenChanged += InvCmp_OnTokenChanged;
                    _UpdateBubble();
                });
            }

        }

        public override void OnStop()
        {
            // Inventory may be null here. Removing handlers that were never added is harmless for
            // C# events.
            var invCmp = Inventory;
            OnTokenCompleted -= SpeedControlShopComponent_OnTokenCompleted;
            OnWorkProgress -= SpeedControlShopComponent_OnWorkProgress;
            if (invCmp != null)
            {
                invCmp.OnTokenChanged -= InvCmp_OnTokenChanged;
            }
            base.OnStop();
        }

        private void SpeedControlShopComponent_OnTokenCompleted(ProductionComponent sender, Token token)
        {
            _UpdateBubble();
        }

        private void SpeedControlShopComponent_OnWorkProgress(object sender, EventArgs e)
        {
            _UpdateBubble();
        }

        private void InvCmp_OnTokenChanged(Token token, int oldQuantity, int newQuantity, InventoryComponent.OperationContext.EReason reason)
        {
            // Only currency tokens of the speed-control event trigger a refresh. Every other
            // inventory change is ignored.
            if (token.EventType == Game.Data.MiniGameEvents.EEventType.SpeedControl)
            {
                if (token.Type == Token.EType.Currency)
                {
                    _UpdateBubble();
                }
            }
        }
        #endregion
    }
}
