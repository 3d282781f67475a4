/*
 * Builds sorted lists of bundle store entries from either offline store items or online item data,
 * reusing entries from a previous list when one has the same identifier. A reused entry keeps its
 * instance and only gets fresh CRM data. A new entry takes its promo-seen flag from the player
 * profile. Both factories sort the result by menu priority, highest first, then by price, cheapest
 * first. A null or empty input yields an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using static EngineOnline.Engine.IapStoreComponent.StoreData;
using EngineOnline.OnlinePlatform;
using Game.Components.PlayerProfile;
using Ixtarex.Util;

namespace Game.Components.CRM
{
    public class GameBundleItemData : GameItemData
    {
        /// <summary>
        /// Offline items are matched to previous entries by their Name, which is compared against
        /// each entry's Id; the same Name is checked against the profile's seen-promo set.
        /// </summary>
        public static List<GameBundleItemData> FromOfflineItemDataList(IReadOnlyList<OfflineStoreItem> items, GameCRMAssetsComponent assetManager, PlayerProfileComponent profile, List<GameBundleItemData> prevList = null)
        {
            var dataList = new List<GameBundleItemData>();
            if (items != null ? items.Count > 0 : false)
            {
                foreach (var item in items)
                {
                    // Each item scans the whole previous list, and if that list holds duplicate
                    // Ids the first match is reused.
                    var prev = prevList != null ? prevList.Where(git => git.Id == item.Name).FirstOrDefault() : null;
                    if (prev != null)
                    {
                        prev.CRMData = new CRMStoreItemData(item, profile);
                        dataList.Add(prev);
                    }
                    else
                    {
                        // With no profile or no seen set, the promo counts as not seen.
                        dataList.Add(new GameBundleItemData(item, assetManager, profile, profile?.IAPPromoPackSeen?.Contains(item.Name) ?? false));
                    }
                }

                var comparer = Ixtarex.Util.MoreLinq.CreateComparer<GameBundleItemData>((x, y) =>
                {
                    if (x.MenuPriority() != y.MenuPriority())
                    {
                        // Subtracting x from y puts the higher priority first: priorities 3 and 1
                        // give -2, so the priority-3 entry sorts earlier.
                        return y.MenuPriority() - x.MenuPriority();
                    }
                    else
                    {
                        // The price difference is truncated to int, so prices less than one unit
                        // apart, such as 1.99 and 2.49, compare as equal, and List.Sort is not
                        // stable, so their relative order is not fixed.
                        return (int)(x.Pricing.Price - y.Pricing.Price);
                    }
                });

                dataList.Sort(comparer);
            }
            return dataList;
        }

        /// <summary>
        /// Works like the offline factory but matches previous entries and the seen-promo set by
        /// item Id.
        /// </summary>
        public static List<GameBundleItemData> FromItemDataList(List<ItemData> items, GameCRMAssetsComponent assetManager, PlayerProfileComponent profile, List<GameBundleItemData> prevList = null)
        {
            var dataList = new List<GameBundleItemData>();
            if (items?.Count > 0)
            {
                foreach (var item in items)
                {
                    var prev = prevList != null ? prevList.Where(git => git.Id == item.Id).FirstOrDefault() : null;
                    if (prev != null)
                    {
                        prev.CRMData = new CRMStoreItemData(item, profile);
                        dataList.Add(prev);
                    }
                    else
                    {
                        dataList.Add(new GameBundleItemData(item, assetManager, profile, profile?.IAPPromoPackSeen?.Contains(item.Id) ?? false));
                    }
                }

                var comparer = Ixtarex.Util.MoreLinq.CreateComparer<GameBundleItemData>((x, y) =>
                {
                    if (x.MenuPriority() != y.MenuPriority())
                    {
                        return y.MenuPriority() - x.MenuPriority();
                    }
                    else
                    {
                        return (int)(x.Pricing.Price - y.Pricing.Price);
                    }
                });

                dataList.Sort(comparer);
            }
            return dataList;
        }


        public GameBundleItemData(ItemData me, GameCRMAssetsComponent assetManager, PlayerProfileComponent profile, bool wasPromoSeen) : base(me, assetManager, profile, wasPromoSeen)
        {

        }

        public GameBundleItemData(OfflineStoreItem me, GameCRMAssetsComponent assetManager, PlayerProfileComponent profile, bool wasPromoSeen) : base(me, assetManager,  profile, wasPromoSeen)
        {

        }
    }
}
