/*
 * Turns purchases at one shop building type into task progress. ShopTaskInfo listens to the static
 * item-purchased event while active. It passes on items whose owner building ID matches
 * BuildingID, unless the task is complete; its hint is the first map shop with that ID.
 * ShopBuyTaskInfo counts purchases, while ShopSpendTaskInfo adds up the amounts paid.
 */
using System;
using System.Linq;
using Game.Components.Gameplay.Buildings;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Extensions;
using Game.Utils;
using Ixtarex.Util;

namespace Game.Progression {
	[Serializable]
	public abstract class ShopTaskInfo : BuildingTaskInfo {
        protected override void OnActivate() {
            base.OnActivate();
            ShopComponent.OnItemPurchased += _OnItemPurchased;
        }

        protected override void OnDeactivate() {
            ShopComponent.OnItemPurchased -= _OnItemPurchased;
            base.OnDeactivate();
        }
        
        protected override BuildingComponent CalcHint() => Owner.Context.Map.GetBuildings().FirstOrDefault(b => b is ShopComponent && b.Data.Id == BuildingID);

        void _OnItemPurchased(ShopComponent.IItem item) {
            // A null item or owner makes the comparison false, so such purchases are skipped.
            if (!IsCompleted && item?.Owner?.Data.Id == BuildingID)
                ItemPurchased(item);
        }
        
        protected virtual void ItemPurchased(ShopComponent.IItem item) {}
	}

    [Serializable]
    public class ShopBuyTaskInfo : ShopTaskInfo, IDailyTask
    {
        private int counter = 0;

        [SerializeIgnore]
        public int Counter { get => counter; set => counter = value; }

        public override int CurrentAmount => counter;
        public override int TotalAmount => Data.ParamAmount;
        public override string Message => GetLabelID("task.shop_buy").LocString(Building?.Name, TotalAmount);
        
        protected override void ItemPurchased(ShopComponent.IItem item) {
            if (++counter < TotalAmount) {
                Progress();
            } else {
                counter = TotalAmount;
                Complete();
            }
        }
    }

    [Serializable]
    public class ShopSpendTaskInfo : ShopTaskInfo {
        public int counter = 0;

        public override int CurrentAmount => counter;
        public override int TotalAmount => Data.ParamAmount;
        public override string Message => GetLabelID("task.shop_spend").LocString(Building?.Name, TotalAmount, Token?.Name);

        public Token Token => Data.ParamID2.ToToken();

        /// <summary>
        /// A concrete Item reports its cost through GetPreviousCost, any other IItem through
        /// CostTable.
        /// </summary>
        private int _GetCost(ShopComponent.IItem item) {

            Utils.TokenTables.ITokenTable table = null;
            if (item is ShopComponent.Item shopItem)
	            table = shopItem.GetPreviousCost();
            else
	            table = item.CostTable;
            // With Token set only its entries are summed; with no Token every entry counts, so
            // costs of 50 and 5 in two tokens add 55.
            return table.Where(e => Token == null || e.Token == Token).Sum(e => e.Amount);
        }
        protected override void ItemPurchased(ShopComponent.IItem item) {
            // Unlike the buy counter, this total is not capped, so it can exceed TotalAmount.
            counter += _GetCost(item);
            if (counter >= TotalAmount) {
                Complete();
            } else {
                Progress();
            }
        }
    }
}
