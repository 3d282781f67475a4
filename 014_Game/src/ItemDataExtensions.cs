/*
 * Treats a gift item name that begins with "Reset" as a reset marker with a real item name after
 * it.
 */
using static EngineOnline.OnlinePlatform.Messaging.GiftData;

namespace Game
{
    public static class ItemDataExtensions
    {
        public static string RealItemName(this Gift gift)
        {
            // Substring(5) strips "Reset", so "ResetSword" gives "Sword".
            return gift.RealItemIsReset() ? gift.Item.Substring(5) : gift.Item;
        }
        public static bool RealItemIsReset(this Gift gift)
        {
            return gift.Item.StartsWith("Reset");
        }
    }
}
