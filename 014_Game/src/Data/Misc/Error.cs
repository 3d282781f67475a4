/*
 * Error definition row keyed by its string ID. It holds title and description keys that are
 * localized on read, two image paths and a floating-text flag.
 */
using Ixtarex.Engine.TableLoader;
using Game.Data.Generic;
using Game.Utils;

namespace Game.Data.Misc
{
	public class Error : BaseData, GenericElement<string>
	{
		public string ID { get; set; } = string.Empty;
		public string TitleID { get; set; } = string.Empty;
		public string DescriptionID { get; set; } = string.Empty;
		public string ImagePath { get; set; } = string.Empty;
		public string SecondaryImagePath { get; set; } = string.Empty;
		public bool IsFloatingText { get; set; }

		public string Id => ID;
		public string Title => LocStringExtensions.LocString(TitleID, false);
		public string Desc => LocStringExtensions.LocString(DescriptionID, false);

		public override string ToString() => "Error : " + Id;

		/// <summary>
		/// Shared instance with every string empty and the flag false.
		/// </summary>
		public static readonly Error Empty = new Error();
	}
}
