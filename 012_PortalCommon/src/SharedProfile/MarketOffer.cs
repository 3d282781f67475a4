/*
 * Groups string constants naming market offer fields, so all code using them shares one spelling
 * of each key.
 */
namespace Portal.Common.SharedProfile
{
    public static class MarketOffer
    {
        /// <summary>
        /// Being const, these values are copied into calling assemblies at compile time, so
        /// changing one needs those callers rebuilt.
        /// </summary>
        public const string OfferGUIDKey = "id";
        public const string TokenIdKey = "tokenId";
        public const string QuantityKey = "quantity";
        public const string PriceKey = "price";
        public const string SoldKey = "sold";
        public const string CreateTimestamp = "create";
        public const string NeedsHelpKey = "help";
        public const string BuyerFedId = "fedId";
        public const string DisplayName = "name";
        public const string Level = "level";
        public const string Avatar = "avatar";
        public const string AdvertiseTimeStamp = "ad";
        public const string TokenLevelKey = "tokenLevel";
        public const string CompatibilityString = "compa";
    }
}
