/*
 * Deserialization targets for an offline item list: OfflineItemsData.CreateFromJSON hands the JSON
 * to Newtonsoft, which fills the items with their prices and bundle entries by field name.
 */
using System;
using Newtonsoft.Json;

namespace atlas {
    [Serializable]
    public class OfflineItemsData {
        public OfflineItem[] items;

        public static OfflineItemsData CreateFromJSON(string json) {
            return JsonConvert.DeserializeObject<OfflineItemsData>(json);
        }
    }

    [Serializable]
    public class OfflineItem {
        public string name;
        public OfflinePrice[] prices;
        public string _id;
        public int amount;
        public int replaced_amount;
        public OfflineBundleItem[] bundle;
    }

    [Serializable]
    public class OfflinePrice {
        public string currency;
        /// <summary>
        /// Unlike BillingMethod.price, which is a double, prices here are ints.
        /// </summary>
        public int price;
        public int replaced_price;
    }
    
    [Serializable]
    public class OfflineBundleItem {
        public string item;
        public int replaced_quantity;
        public int quantity;
    }
}
