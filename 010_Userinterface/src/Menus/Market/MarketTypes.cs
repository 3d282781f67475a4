/*
 * Shared market types: a slot records its lock state, its offer and an unlock cost. Two delegates
 * carry advertise and remove events, and StorageType separates raw materials from products.
 */
namespace UserInterface.Menus.Market
{
    public delegate void AdvertiseOfferDelegate(object sender, AdvertiseOfferEventArgs args);

    public struct MarketSlot
    {
        public MarketSlotState state;
        public UserInterface.Bridges.Market.Offer offer;
        public int costToUnlock;
    }

    /// <summary>
    /// Unlocked is 0, so a default MarketSlot counts as unlocked.
    /// </summary>
    public enum MarketSlotState
    {
        Unlocked,
        FbLocked,
        GemLocked,
    }

    public delegate void RemoveOfferDelegate(object sender, RemoveOfferEventArgs args);

    public enum StorageType
    {
        RawMaterials,
        Products,
    }
}
