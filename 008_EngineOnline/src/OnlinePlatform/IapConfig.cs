/*
 * Typed wrappers over in-app-purchase JSON. Bundle items and billing methods copy their fields out
 * of a JObject on construction and derive a bonus relative to the replaced value, while promo data
 * and categories only hold what they are given. When the derived bonus fields are absent from the
 * JObject, they are written back into it, so construction changes the passed object.
 */
using EngineOnline.OnlinePlatform;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using System;



namespace EngineOnline.OnlinePlatform
{
    public class IapPromoData
    {
        public DateTime EndTime { get; private set; }
        public string Description { get; private set; }

        public IapPromoData(DateTime endTime, string description)
        {
            this.EndTime = endTime;
            this.Description = description;
        }
    }
    public class IapCategory
    {
        public JToken Json { get; protected set; }

        public IapCategory(JToken token)
        {
            this.Json = token;
        }
    }
    public class IapBundleItem
    {
        public JObject Json { get; protected set; }

        public string Item { get; private set; }
        public int Quantity { get; private set; }
        public int? ReplacedQuantity { get; private set; }
        public int BonusQuantity { get; private set; }
        public float BonusQuantityPercentage { get; private set; }

        public IapBundleItem(JObject obj)
        {
            Json = obj;
            Parse();
        }

        /// <summary>
        /// A missing item becomes an empty string, while a missing quantity makes the int cast
        /// throw.
        /// </summary>
        void Parse()
        {
            Item = (string)Json["item"] ?? "";
            Quantity = (int)Json["quantity"];
            ReplacedQuantity = (int?)Json["replaced_quantity"];
            // The bonus is measured against replaced_quantity. For example, quantity 120 with
            // replaced_quantity 100 gives BonusQuantity 20 and BonusQuantityPercentage 0.2.
            // Without replaced_quantity both stay 0.
            if (ReplacedQuantity != null)
            {
                BonusQuantity = Quantity - (int)ReplacedQuantity;
                double percentage = (double)BonusQuantity / (int)ReplacedQuantity;
                BonusQuantityPercentage = (float)percentage;
            }
            // Values already in the JSON are kept even if they differ from the computed
            // properties. Otherwise the computed values, possibly 0, are added.
            if (Json["bonus_quantity"] == null)
                Json.Add("bonus_quantity", BonusQuantity);
            if (Json["bonus_quantity_percentage"] == null)
                Json.Add("bonus_quantity_percentage", BonusQuantityPercentage);
        }
    }
    public class IapBillingMethod
    {
        public JObject Json { get; protected set; }

        public string Name { get; private set; }
        public string Type { get; private set; }
        public string ContentId { get; private set; }
        public string ReplacedContentId { get; private set; }
        public float Price { get; private set; }
        public float? ReplacedPrice { get; private set; }
        public string DisplayPrice { get; private set; }
        public string ReplacedDisplayPrice { get; private set; }
        public string Currency { get; private set; }
        public string CurrencySymbol { get; private set; }
        public float Multiplier { get; private set; }

        public float BonusPrice { get; private set; }
        public float BonusPricePercentage { get; private set; }
        public IapBillingMethod(JObject obj)
        {
            Json = obj;
            Parse();
        }

        /// <summary>
        /// String fields default to an empty string and multiplier defaults to 1.0, but a missing
        /// price makes the float cast throw.
        /// </summary>
        void Parse()
        {
            Name = (string)Json["name"] ?? "";
            Type = (string)Json["type"] ?? "";
            ContentId = (string)Json["content_id"] ?? "";
            ReplacedContentId = (string)Json["replaced_content_id"] ?? "";
            Price = (float)Json["price"];
            ReplacedPrice = (float?)Json["replaced_price"];
            DisplayPrice = (string)Json["display_price"] ?? "";
            ReplacedDisplayPrice = (string)Json["replaced_display_price"] ?? "";
            Currency = (string)Json["currency"] ?? "";
            CurrencySymbol = (string)Json["currency_symbol"] ?? "";
            Multiplier = (float?)Json["multiplier"] ?? 1.0f;

            // BonusPrice is price minus replaced_price, so a lower price gives a negative bonus.
            // For example, price 4.0 with replaced_price 5.0 gives -1.0 and a percentage of -0.2.
            if (ReplacedPrice != null)
            {
                BonusPrice = Price - (float)ReplacedPrice;
                double percentage = (double)BonusPrice / (float)ReplacedPrice;
                BonusPricePercentage = (float)percentage;
            }

            // The same write-back rule as for bundle items applies: existing bonus_price values
            // win over the computed ones.
            if (Json["bonus_price"] == null)
                Json.Add("bonus_price", BonusPrice);
            if (Json["bonus_price_percentage"] == null)
                Json.Add("bonus_price_percentage", BonusPricePercentage);
        }
    }
}
