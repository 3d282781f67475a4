/*
 * Turns one JSON price entry into typed store fields plus lists of categories, bundle contents and
 * billing methods. The constructor keeps the JObject and parses it at once, so Json stays
 * available for keys that are not copied into properties.
 */
using Newtonsoft.Json.Linq;
using Ixtarex.Util;

namespace EngineOnline.OnlinePlatform
{
	using System;
	using System.Collections.Generic;

	public class IapStoreItem
	{
		public JObject Json { get; protected set; }

		public string						Id { get; protected set; }
		public string						EntryId { get; protected set; }
		public string						Name { get; protected set; }
		public string						Description { get; protected set; }
		public int?							CID { get; protected set; }
		public int?							SKU { get; protected set; }
		public string						Tier { get; protected set; }
		public bool							Hidden { get; protected set; }
		public string						Icon { get; protected set; }
		public int							Quantity { get; protected set; }
		public string						ItemType { get; protected set; }

		public List<IapCategory>			Categories { get; protected set; } = new List<IapCategory>();
		public List<IapBundleItem>			BundleItems { get; protected set; } = new List<IapBundleItem>();
		public List<IapBillingMethod>		BillingMethods { get; protected set; } = new List<IapBillingMethod>();

		public IapPromoData PromoData { get; private set; }

		public IapStoreItem(Newtonsoft.Json.Linq.JObject obj)
		{
			Json = obj;
			Parse();
		}

		private void Parse()
		{
			// Missing quantity and item keys are written into the same JObject the caller passed,
			// so later readers of Json or of the caller's object see quantity 1 and item
			// bundleable.
			if (Json["quantity"] == null)
				Json.Add("quantity", 1);

			if (Json["item"] == null)
				Json.Add("item", "bundleable");

			Id = (string)Json["_id"] ?? "";
			EntryId = (string)Json["entry_id"] ?? "";
			Name = (string)Json["name"] ?? "";
			Description = (string)Json["description"] ?? "";
			// cid and sku stay null when absent, whereas the string fields fall back to empty
			// strings.
			CID = (int?)Json["cid"];
			SKU = (int?)Json["sku"];
			Tier = (string)Json["tier"] ?? "";
			// The hidden key has no fallback here: an entry without it fails the explicit bool
			// conversion, and the constructor throws.
			Hidden = (bool)Json["hidden"];
			Icon = (string)Json["icon"] ?? "";
			Quantity = (int)Json["quantity"];
			ItemType = (string)Json["item"] ?? "";

			var categories = Json["category"] as JArray;
			var bundles = Json["bundle"] as JArray;
			var billingMethods = Json["billing_methods"] as JArray;

			var promotion = Json["promotion"];
			if (promotion != null)
			{
				var endDate = promotion.SafeGetString("end_date", "").FromISO8601();
				PromoData = new IapPromoData(endDate, String.Empty);
			}

			// Each optional array is skipped when missing, which leaves its list empty rather than
			// null.
			if (categories != null)
			{
				foreach (var category in categories)
					Categories.Add(new IapCategory(category));
			}

			if (bundles != null)
			{
				foreach (var bundle in bundles)
					BundleItems.Add(new IapBundleItem(bundle as JObject));
			}

			if (billingMethods != null)
			{
				foreach (var bm in billingMethods)
					BillingMethods.Add(new IapBillingMethod(bm as JObject));
			}
		}
	}
}
