/*
 * Record with name and description keys; Name and Desc return their localized strings through
 * LocString.
 */
using Game.Utils;

namespace Game.Data.Generic
{
	public class NamedData : BaseData
	{
		public string NameID { get; set; } = string.Empty;
		public string DescriptionID { get; set; } = string.Empty;

		public string Name      => NameID.LocString();
		public string Desc  => DescriptionID.LocString();
	}
}
