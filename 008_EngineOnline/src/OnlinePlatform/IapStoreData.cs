/*
 * Builds an in-app store catalogue from a configuration token: each entry of the prices array
 * becomes an IapStoreItem, and an optional promotion object becomes store-wide IapPromoData.
 * Callers can list all items, list only the non-hidden ones, or look one up by name.
 */
using Newtonsoft.Json.Linq;
using Ixtarex.Util;

namespace EngineOnline.OnlinePlatform
{
	using System.Collections.Generic;
	using System.Linq;

	public class IapStoreData
	{
		protected List<IapStoreItem> mItems = new List<IapStoreItem>();

		public IReadOnlyList<IapStoreItem> Items => mItems;

		public IEnumerable<IapStoreItem> AvailableItems => mItems.Where(x => !x.Hidden);

		public IapPromoData PromoData { get; private set; }

		public IapStoreData(Newtonsoft.Json.Linq.JToken iapStoreConfiguration)
		{
			var prices = iapStoreConfiguration["prices"] as JArray;
			if (prices != null)
			{
				foreach (var item in prices)
					mItems.Add(new IapStoreItem((JObject)item));
			}

			var promotion = iapStoreConfiguration["promotion"];
			if (promotion != null)
			{
				var endDate = promotion.SafeGetString("end_date", "").FromISO8601();
				var description = promotion.SafeGetString("description", "");
				PromoData = new IapPromoData(endDate, description);
			}
		}

	    /// <summary>
	    /// Returns the first item whose Name matches exactly; with no match, item keeps whatever
	    /// value the caller passed in.
	    /// </summary>
	    public bool Find(ref IapStoreItem item, string name)
        {
            foreach (var it in mItems)
            {
                if (it.Name == name)
                {
                    item = it;
                    return true;
                }
            }
            return false;
        }
	}
}
