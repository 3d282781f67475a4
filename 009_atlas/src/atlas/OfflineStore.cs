/*
 * Wraps two native NativeAtlas offline store calls in public static pass-through methods. It also
 * defines serializable classes that Json.NET fills from a JSON string: an items array whose
 * entries hold prices and bundle entries.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace atlas {
public class OfflineStore
{
	[DllImport ("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ATLAS_ComputeAndGetOfflineStoreDataSize();
	[DllImport ("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ATLAS_GetOfflineStoreData([MarshalAs(UnmanagedType.LPStr)] StringBuilder data, uint size);

	public static int ComputeAndGetOfflineStoreDataSize() { return ATLAS_ComputeAndGetOfflineStoreDataSize(); }

	public static int GetOfflineStoreData([MarshalAs(UnmanagedType.LPStr)] StringBuilder data, uint size) { return ATLAS_GetOfflineStoreData(data, size);}

	[Serializable]
	public class OfflineItemsData
	{
		public OfflineItem[] items;

		/// <summary>
		/// Json.NET matches JSON keys to these public fields by name, so keys such as _id or
		/// replaced_amount fill the fields of the same name, and absent keys leave null or 0.
		/// </summary>
		public static OfflineItemsData CreateFromJSON(string json) {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<OfflineItemsData>(json);
        }	
	}

	[Serializable]
	public class OfflineItem
	{
		public string name;
		public OfflinePrice[] prices;
		public string _id;
		public int amount;
		public int replaced_amount;
		public OfflineBundleItem[] bundle;
	}

	[Serializable]
	public class OfflinePrice
	{
		public string currency;
		public int price;
		public int replaced_price;
	}

	[Serializable]
	public class OfflineBundleItem
	{
		public string item;
		public int replaced_quantity;
		public int quantity;
	}
}
}
