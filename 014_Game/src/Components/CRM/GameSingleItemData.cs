/*
 * Builds the list of single-item store packs, reusing previous entries by Id. It gives each pack a
 * bonus relative to the worst-value pack and a flag telling whether any pack in the list has a
 * promo, and it marks one pack as best value. Entries without items are dropped before those flags
 * are set. The list is then sorted by menu priority, highest first, then by the quantity of the
 * first item, smallest first.
 */
using System.Collections.Generic;
using System.Linq;
using static EngineOnline.Engine.IapStoreComponent.StoreData;
using EngineOnline.OnlinePlatform;
using Game.Components.PlayerProfile;
using Game.Data.Extensions;
using Ixtarex.Util;

namespace Game.Components.CRM
{
    public class GameSingleItemData : GameItemData
    {
        public static List<GameSingleItemData> FromItemDataList(List<ItemData> items, GameCRMAssetsComponent assetManager, PlayerProfileComponent profile, List<GameSingleItemData> prevList = null)
        {
            var dataList = new List<GameSingleItemData>();
            if (items?.Count > 0)
            {
                // The worst pack gives the least first-bundle-item quantity per current price, so
                // every input item needs at least one bundle item. It is picked from all inputs,
                // before empty entries are filtered out.
                var worst = items.OrderBy(i => i.BundleItems[0].Quantity / i.Pricing.Current.Price).First();
                foreach (var item in items)
                {
                    var prev = prevList != null ? prevList.Where(git => git.Id == item.Id).FirstOrDefault() : null;
                    if (prev != null)
                    {
                        prev.CRMData = new CRMStoreItemData(item, profile);
                        // A reused entry gets its bonus recomputed because the worst pack is
                        // chosen afresh from the current input.
                        prev.SetBonusBaseOnWorstPack(worst);
                        dataList.Add(prev);
                    }
                    else
                    {
                        dataList.Add(new GameSingleItemData(item, assetManager, profile, profile?.IAPPromoPackSeen?.Contains(item.Id) ?? false, worst));
                    }
                }
                dataList = dataList.Where(i => i.Items.Count > 0).ToList();

                var hasAnyPromo = dataList.Any(p => p.HasPromo());
                dataList.ForEach(p => p.HasAnyPromoInList = hasAnyPromo);

                if (dataList.Count > 0)
                {
                    // The lowest price per unit of the first item gets the mark; OrderBy is
                    // stable, so on a tie the earlier entry in the list wins.
                    dataList.OrderBy(i => i.Pricing.Price / i.Items[0].Quantity).First().IsBestValue = true;
                }


                var comparer = Ixtarex.Util.MoreLinq.CreateComparer<GameSingleItemData>((x, y) =>
                {
                    if (x.MenuPriority() != y.MenuPriority())
                    {
                        return y.MenuPriority() - x.MenuPriority();
                    }
                    else
                    {
                        return x.Items[0].Quantity - y.Items[0].Quantity;
                    }
                });

                dataList.Sort(comparer);
            }
            return dataList;
        }

        public float BonusValue = 0f;

        public bool HasAnyPromoInList = false;
        public bool IsBestValue = false;

        public GameSingleItemData(ItemData me, GameCRMAssetsComponent assetManager, PlayerProfileComponent profile, bool wasPromoSeen, ItemData worst) : base(me, assetManager, profile, wasPromoSeen)
        {
            SetBonusBaseOnWorstPack(worst);
        }

        public void SetBonusBaseOnWorstPack(ItemData worst)
        {
            // Gives the percentage of extra quantity over what the worst pack's rate would buy at
            // this price. With a worst pack of 100 units for 1.00 and this pack at 600 units for
            // 5.00, the worst rate gives 500, so 100*600/500 - 100 = 20. The worst pack itself
            // scores 0.
            BonusValue = ((100f * CRMData.ItemData.BundleItems[0].Quantity) / ((worst.BundleItems[0].Quantity * Pricing.Price) / worst.Pricing.Current.Price)) - 100f;
        }
    }
}
