/*
 * Models an offline store catalogue read from a configuration token. OfflineStoreData walks the
 * prices array and builds one OfflineStoreItem per entry; each item builds its billing methods,
 * which in turn build their current and replaced prices and their purchase counters, and group
 * entries also build bundle contents. Promotions exist at two levels: a store-wide end date with a
 * description, and a per-item end date. Items are found by name and priced per currency by
 * scanning their billing methods.
 */
using Newtonsoft.Json.Linq;
using Ixtarex.Util;

namespace EngineOnline.OnlinePlatform
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class OfflinePromoData
	{
		// Functions

		public OfflinePromoData(DateTime endTime, string description)
		{
			EndTime = endTime;
			Description = description;
		}

		// Properties

		public DateTime EndTime { get; private set; }
		public string Description { get; private set; }
	}

	public class OfflineStoreItemPrice
	{
		// Functions

		public OfflineStoreItemPrice(JObject jsonPrice)
		{
			Currency = jsonPrice.SafeGetString("currency", "");
			// price falls back to 0.0 when absent, so a missing price and a zero price read the
			// same.
			Price = jsonPrice.SafeGet("price", 0.0);
		}

		// Properties

		public string Currency { get; private set; }
		public double Price { get; private set; }
	}

	public class OfflineStoreBillingMethod
	{
		// Fields

		private List<OfflineStoreItemPrice> itemPrices = new List<OfflineStoreItemPrice>();
		private List<OfflineStoreItemPrice> replacedPrices = new List<OfflineStoreItemPrice>();

		// Functions

		public OfflineStoreBillingMethod(JObject jsonBillingMethod)
		{
			Name = jsonBillingMethod.SafeGetString("name", "");
			Type = jsonBillingMethod.SafeGetString("type", "");
			Remaining = null;
			PurchasedCount = null;

			// Both price and replaced_price must be present as arrays of objects; a missing key
			// hands foreach a null and the constructor throws.
			foreach (JObject priceJsonObj in jsonBillingMethod["price"])
			{
				itemPrices.Add(new OfflineStoreItemPrice(priceJsonObj));
			}

			foreach (JObject priceJsonObj in jsonBillingMethod["replaced_price"])
			{
				replacedPrices.Add(new OfflineStoreItemPrice(priceJsonObj));
			}

			// Remaining and PurchasedCount stay null unless purchases_info is present, which lets
			// callers tell a method with no purchase data from one reporting zero remaining.
			if (jsonBillingMethod.ContainsKey("purchases_info"))
			{
				var purchaseInfo = jsonBillingMethod.GetValue("purchases_info");
				if (purchaseInfo != null)
				{
					Remaining = purchaseInfo.SafeGetInt("remaining", 0);
					PurchasedCount = purchaseInfo.SafeGetInt("purchased", 0);
					LimitRuleId = purchaseInfo.SafeGetString("limit_rules_id", "");
				}
			}
		}

		// Properties

		public string Name { get; private set; }
		public string Type { get; private set; }
		public int? Remaining { get; }
		public int? PurchasedCount { get; }
		public string LimitRuleId { get; }

		public IReadOnlyList<OfflineStoreItemPrice> ItemPrices => itemPrices;
		public IReadOnlyList<OfflineStoreItemPrice> ReplacedPrices => replacedPrices;
	}

	public class OfflineStoreBundleitem
	{
		// Functions

		public OfflineStoreBundleitem(JObject jsonBundleItem)
		{
			Item = jsonBundleItem.SafeGetString("item", "");
			Quantity = jsonBundleItem.SafeGetInt("quantity", 0);
			// ReplacedQuantity is null unless the entry has replaced_quantity, and HasPromo is
			// true exactly when it is set.
			ReplacedQuantity = jsonBundleItem.SafeGet<int?>("replaced_quantity", null);
		}

		// Properties

		public string Item { get; private set; }
		public int Quantity { get; private set; }
		public int? ReplacedQuantity { get; private set; }
		public bool HasPromo => ReplacedQuantity != null;
	}

	public class OfflineStoreItem
	{
		// Fields

		private List<string> categories;
		private List<OfflineStoreBillingMethod> billingMethods;
		private List<OfflineStoreBundleitem> bundleItems;

		// Functions

		public OfflineStoreItem(JObject jsonOfflineItem)
		{
			categories = new List<string>();
			billingMethods = new List<OfflineStoreBillingMethod>();
			bundleItems = new List<OfflineStoreBundleitem>();

			Name = jsonOfflineItem.SafeGetString("item", "");
			Quantity = jsonOfflineItem.SafeGetInt("quantity", 0);
			Hidden = jsonOfflineItem.SafeGetBool("hidden", false);

			// PromoEndDate is set only when a promotion object exists; otherwise it stays null.
			var promotionString = jsonOfflineItem["promotion"];
			if (promotionString != null)
			{
				PromoEndDate = promotionString.SafeGetDateTime("end_date", JTokenExtentions.DateTimeFormat.ISO8601);
			}
			else
			{
				PromoEndDate = null;
			}

			categories.Clear();
			billingMethods.Clear();
			bundleItems.Clear();

			ReplacedQuantity = jsonOfflineItem.SafeGet<int?>("replaced_quantity", null);
			var jsonCategories = jsonOfflineItem.SafeGetArray<string>("category", null);
			if (jsonCategories != null)
			{
				// Each category string may hold several space-separated names, so ["sale new",
				// "gems"] becomes sale, new and gems.
				categories = jsonCategories.SelectMany(x => x.Split(' ')).ToList();
			}

			// billing_methods is required; without it foreach receives null and construction
			// throws.
			foreach (JObject bmJsonObject in jsonOfflineItem["billing_methods"])
			{
				billingMethods.Add(new OfflineStoreBillingMethod(bmJsonObject));
			}

			var groupName = jsonOfflineItem.SafeGetString("group", "");
			// A non-empty group turns the entry into a bundle: the group name replaces the item
			// name, quantity is forced to 1, and the bundle array, required in this case, fills
			// BundleItems, which makes IsBundle true.
			if (groupName != "")
			{
				Name = groupName;
				Quantity = 1;

				foreach (JObject bundleItem in jsonOfflineItem["bundle"])
				{
					bundleItems.Add(new OfflineStoreBundleitem(bundleItem));
				}
			}

			// Purchase counters come from the first billing method only; with no billing methods
			// all three stay null.
			Remaining = billingMethods.FirstOrDefault()?.Remaining;
			PurchasedCount = billingMethods.FirstOrDefault()?.PurchasedCount;
			LimitRuleId = billingMethods.FirstOrDefault()?.LimitRuleId;
		}

		/// <summary>
		/// Billing methods are searched in order and the first price in the requested currency
		/// wins; null means no method lists that currency. With methods priced USD 1.99 and then
		/// USD 2.99, GetPrice("USD") returns 1.99.
		/// </summary>
		public double? GetPrice(string currency)
		{
			foreach (var bm in billingMethods)
			{
				var jsonPrice = bm.ItemPrices.FirstOrDefault(x => x.Currency == currency);
				if (jsonPrice != null)
					return jsonPrice.Price;
			}
			return null;
		}

		public double? GetReplacedPrice(string currency)
		{
			foreach (var bm in billingMethods)
			{
				var jsonPrice = bm.ReplacedPrices.FirstOrDefault(x => x.Currency == currency);
				if (jsonPrice != null)
					return jsonPrice.Price;
			}
			return null;
		}

        // Properties

        public string Name { get; private set; }
		public int Quantity { get; private set; }
		public int? ReplacedQuantity { get; private set; }
		public bool HasPromo => ReplacedQuantity != null;
		public bool IsBundle => bundleItems.Count > 0;
		public bool Hidden { get; private set; } = false;

		public DateTime? PromoEndDate { get; }
		public IReadOnlyList<string> Categories => categories;
		public IReadOnlyList<OfflineStoreBillingMethod> BillingMethods => billingMethods;
		public IReadOnlyList<OfflineStoreBundleitem> BundleItems => bundleItems;
		public int? Remaining { get; }
		public int? PurchasedCount { get; }
		public string LimitRuleId { get; }
	}

	public class OfflineStoreData
	{
		private List<OfflineStoreItem> items;

		// Functions

		public OfflineStoreData(Newtonsoft.Json.Linq.JToken OfflineStoreConfiguration)
		{
			items = new List<OfflineStoreItem>();

			// prices must be present; each entry is cast to JObject and becomes one item, kept in
			// source order.
			foreach (JObject itemJsonObj in OfflineStoreConfiguration["prices"])
			{
				items.Add(new OfflineStoreItem(itemJsonObj));
			}

			var promotion = OfflineStoreConfiguration["promotion"];
			if (promotion != null)
			{
				var endDate = promotion.SafeGetString("end_date", "").FromISO8601();
				var description = promotion.SafeGetString("description", "");
				PromoData = new OfflinePromoData(endDate, description);
			}
		}

		/// <summary>
		/// Exact-name search in source order; the first match is returned through item, and a miss
		/// leaves item unchanged. Group entries match on their group name.
		/// </summary>
		public bool Find(ref OfflineStoreItem item, string name)
		{
			foreach (OfflineStoreItem it in items)
			{
				if (it.Name == name)
				{
					item = it;
					return true;
				}
			}
			return false;
		}

		// Properties

		public IReadOnlyList<OfflineStoreItem> Items => items;
		public OfflinePromoData PromoData { get; private set; }
	}
}
