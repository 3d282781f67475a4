/*
 * Holds one static property per image in the currencies asset folder, each starting as
 * "currencies/<name>.png" and replaceable through a public setter for the whole process.
 */
using System.Linq;

using System.Diagnostics.CodeAnalysis;

namespace UserInterface.Assets
{
	/// <summary>
	/// Class that contains an entry to each asset from assets folder.
	/// </summary>
	public class currencies
	{
		#pragma warning disable 1591

		static public string boat_points
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "currencies/boat_points.png";
		/// <summary>
		/// Separate from Hud.icon_coin, and icon_gem below from Hud.icon_gem; they point into
		/// different folders, and reassigning one leaves the other unchanged.
		/// </summary>
		static public string icon_coin
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "currencies/icon_coin.png";
		static public string icon_gem
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "currencies/icon_gem.png";
		/// <summary>
		/// icon_race and race name two different files.
		/// </summary>
		static public string icon_race
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "currencies/icon_race.png";
		static public string icon_trophy
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "currencies/icon_trophy.png";
		static public string race
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "currencies/race.png";
		static public string xp
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "currencies/xp.png";
	}
}
