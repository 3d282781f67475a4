/*
 * Extends the shop with one extra item that sells the blueprint token of the car featured by the
 * running racing event. Event manager state changes create, keep or clear that item, and Items
 * lists it before the regular stock. A purchase of that item takes its own path, which charges its
 * cost and deposits one blueprint token, while other purchases go to the base shop.
 */
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Game.Components.Gameplay.Buildings.Events;
using Game.Components.PlayerProfile;
using Game.Online;

using Game.Utils;
using Game.Utils.Extensions;
using Game.Data.Cars.Extensions;

using Game.Attributes;
using System.ComponentModel;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using Game.Data.SemEvents;

namespace Game.Components.Gameplay.Buildings
{
    public class BlueprintShopComponent : ShopComponent
    {
        /// <summary>
        /// Set and cleared only by OnEventStateChange; null while no qualifying racing event is
        /// running.
        /// </summary>
        [TemplateOverride(true)]
        [Browsable(false)]
        public Item SpecialEventItem { get; set; } = null;

        public override IEnumerable<IItem> Items
        {
            get
            {
                // The owner is set again before listing, then the item is passed through
                // YieldIfNonNull and placed ahead of the base items.
                SpecialEventItem?.SetOwner(this);
                return SpecialEventItem.YieldIfNonNull().Concat(base.Items);
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();
            EventManagerComponent.SafeLoader.OnLoad(this, (eMgr) =>
            {
                // Runs the handler once with the current active event so the item matches an event
                // already running before activation; the subscription is removed before being
                // added so repeated activations leave a single handler.
                OnEventStateChange(eMgr, eMgr.ActiveEvent, EventComponent.EEventState.None);
                eMgr.OnStateChanged -= OnEventStateChange;
                eMgr.OnStateChanged += OnEventStateChange;
            });
        }

        public override void OnDeactivate()
        {
            EventManagerComponent.SafeLoader.CancelOnLoad(this, (evMgr) =>
            {
                evMgr.OnStateChanged -= OnEventStateChange;
            });
        }

        private void OnEventStateChange(EventManagerComponent mgr, EventComponent ev, EventComponent.EEventState oldState)
        {
            // Qualifies only a RacingEventComponent whose event is a RacingEvent with a car that
            // has a blueprint token, while the event is in progress or cooling off; any other
            // event or state clears the item.
            if (ev is RacingEventComponent is_following_event && is_following_event.Event is RacingEvent && is_following_event.Event?.CarIdReal?.ToCar()?.BlueprintToken != null
                && (ev.IsInProgress || ev.IsInCooloff))
            {
                Data.Token expected_token = (is_following_event.Event.CarIdReal.ToCar().BlueprintToken);
                // When the same token is already offered, the existing item and its remaining
                // amount are kept and no update is raised.
                if (SpecialEventItem?.tokenId == expected_token.Id)
                {
                    SpecialEventItem.SetOwner(this);//keep it in sync
                    return;
                }

                // A new item is built for a first or different token, replacing any previous one.
                SpecialEventItem = new Item(this, -1);
                SpecialEventItem.ResetToken(is_following_event.Event.CarIdReal.ToCar().BlueprintToken, 999);
            }
            else
            {
                SpecialEventItem = null;
            }
            // Also raised with null when the item is cleared.
            RaiseItemUpdated(SpecialEventItem);
        }

        public override Task PurchaseItem(IItem item)
        {
            if (item == SpecialEventItem)
            {
                return _PurchaseSEItem();
            }//special handling
            else
            {
                return base.PurchaseItem(item);
            }
        }

        protected async Task<RequestResponse> _PurchaseSEItem()
        {
            SpecialEventItem?.SetOwner(this);
            // Rejects a missing item, a missing inventory or an item not in the Available state
            // before touching the inventory.
            if (SpecialEventItem == null || Inventory == null
                || SpecialEventItem.State != EItemState.Available)
            {
                return RespondError(new GameError());
            }

            Game.Utils.TokenTables.BaseTokenTable giftTable = new Game.Utils.TokenTables.BaseTokenTable(SpecialEventItem.Token, 1);
            InventoryComponent.OperationContext depositCtx = new InventoryComponent.OperationContext(giftTable, InventoryComponent.OperationContext.EReason.Shop, InventoryComponent.OperationContext.EInteraction.OnlyIfError, 0, false, null, false, null, false, "", GameObject);
            
            // Room for the token is checked before the cost is withdrawn, so a player without room
            // is refused before being charged.
            if (Inventory.CanDeposit(giftTable, true, depositCtx) == false)
            {
                return RespondError(new GameError());
            }

            Game.Utils.TokenTables.ITokenTable itemCost = SpecialEventItem.CostTable;
            InventoryComponent.OperationContext opContext = new InventoryComponent.OperationContext(itemCost, InventoryComponent.OperationContext.EReason.Shop, InventoryComponent.OperationContext.EInteraction.OnlyIfError, 0, false, null, false, null, true, "", GameObject);
            // The withdrawal is awaited and must succeed before the token is deposited, the item's
            // amount is decremented and the purchase events are raised.
            if ((await Inventory.WithdrawAsync(opContext)).IsSuccess == false)
            {
                return RespondError();
            }

            Inventory.Deposit(depositCtx);
            SpecialEventItem.amount--;
            RaiseItemPurchase(SpecialEventItem);
            RaiseItemUpdated(SpecialEventItem);
            _TRACK_Purchase(SpecialEventItem, itemCost);

            return new RequestResponse();

        }





    }
}
