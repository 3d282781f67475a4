using GameData = Game.Utils.GameData<Game.Data.Economy.Shop>;

namespace Game.Data.Economy.Extensions
{
    /// <summary>
    /// Some extensions to make the access easier.
    /// </summary>
    public static class ShopExtensions
    {
        /// <summary>
        /// Looks up the shop row with this key.
        /// </summary>
        public static GameData ToShopData(this string self) => Shops.Table.GetByKey(self);
        /// <summary>
        /// Returns null when no shop row has this key.
        /// </summary>
        public static Shop ToShop(this string self) => self.ToShopData()?.Data;
    }
}
