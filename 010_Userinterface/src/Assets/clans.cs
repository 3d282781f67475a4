using System.Linq;

using System.Diagnostics.CodeAnalysis;

namespace UserInterface.Assets
{
	/// <summary>
	/// Class that contains an entry to each asset from assets folder.
	/// </summary>
	public class clans
	{
		#pragma warning disable 1591

		/// <summary>
		/// Entries here resolve under "clans/". The numbered avatar, badge and crew files are
		/// separate properties. Code that builds a name from a number cannot reach them through
		/// this class.
		/// </summary>
		static public string avatar01
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "clans/avatar01.png";
		static public string avatar02
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "clans/avatar02.png";
		/// <summary>
		/// The badge numbers start at 1 with no padding, while avatar and crew use two digits from
		/// 01. A lookup must follow each pattern exactly.
		/// </summary>
		static public string badge_1
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "clans/badge_1.png";
		static public string badge_2
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "clans/badge_2.png";
		static public string badge_3
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "clans/badge_3.png";
		static public string crew01
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "clans/crew01.png";
		static public string crew02
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "clans/crew02.png";
		static public string icon_clan
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "clans/icon_clan.png";
		/// <summary>
		/// This image is the path to show when no crew image is available, going by its name only.
		/// Nothing here selects it automatically.
		/// </summary>
		static public string icon_crew_placeholder
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "clans/icon_crew_placeholder.png";
		/// <summary>
		/// A constant, not a property like the images above, because it is read as an attribute
		/// argument.
		/// </summary>
		public const string clans_menu = "Menus/UITemplates/menu/clans/clans_menu.ui";
	}
}
