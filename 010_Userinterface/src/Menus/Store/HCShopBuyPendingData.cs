
/*
 * Holds one pending store purchase's slot, item ID, quantity and float price in public fields that
 * stay writable.
 */
namespace UserInterface.Menus.Store
{
    internal class HCShopBuyPendingData
    {
        public HCShopBuyPendingData(int slotNumber, string itemID, int itemQuantity, float itemPrice)
        {
            slot = slotNumber;
            quantity = itemQuantity;
            price = itemPrice;
            // The this. prefix is needed because the itemID parameter hides the field of the same
            // name.
            this.itemID = itemID;
        } 
        
        public int slot;
        public int quantity;
        public float price;
        public string itemID;
    }
}
