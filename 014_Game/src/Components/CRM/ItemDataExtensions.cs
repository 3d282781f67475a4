/*
 * Classifies store items by bundle contents and category tags. SC and HC packs hold exactly one
 * item of that currency and carry the icon tag, and premium items carry the VIP tag. Bundles are
 * items with several entries or that are not a currency pack, provided they are not premium.
 */
using static EngineOnline.Engine.IapStoreComponent.StoreData;
using EngineOnline.OnlinePlatform;

namespace Game.Components.CRM
{
    public static class ItemDataExtensions
    {
        public static bool IsSCPack(this ItemData data)
        {
            return data.BundleItems.Count == 1 && data.BundleItems[0].Item == GameItemData.SCName && CRMStoreItemData.HasTag(data.Categories, GameItemData.TAG_ICON);
        }

        public static bool IsHCPack(this ItemData data)
        {
            return data.BundleItems.Count == 1 && data.BundleItems[0].Item == GameItemData.HCName && CRMStoreItemData.HasTag(data.Categories, GameItemData.TAG_ICON);
        }

        public static bool IsBundle(this ItemData data)
        {
            // A single SC item without the icon tag still counts as a bundle.
            return (data.BundleItems.Count > 1 || (!IsSCPack(data) && !IsHCPack(data))) && !IsPremium(data);
        }

        public static bool IsPremium(this ItemData data)
        {
            return CRMStoreItemData.HasTag(data.Categories, GameItemData.TAG_VIP);
        }

        public static bool IsHCShopItem(this OfflineStoreItem data)
        {
            return CRMStoreItemData.HasTag(data.Categories, GameItemData.TAG_HC_SHOP);
        }
    }
}
