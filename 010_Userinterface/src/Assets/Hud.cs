/*
 * Holds one static string property per image in the Hud asset folder, each initialised to a
 * relative path of the form "Hud/<name>.png" no later than the first access to the class. Each
 * public setter lets any code replace a path, and because the storage is static, every later
 * reader in the process then sees the new value. Nothing here loads or checks an image, and null
 * or empty values are stored like any other.
 */
using System.Linq;

using System.Diagnostics.CodeAnalysis;

namespace UserInterface.Assets
{
	/// <summary>
	/// Class that contains an entry to each asset from assets folder.
	/// </summary>
	public class Hud
	{
		#pragma warning disable 1591

		/// <summary>
		/// Every path here is relative, uses forward slashes and starts with the folder name, with
		/// no leading slash; callers receive the string as is, and the file is not opened or
		/// checked here.
		/// </summary>
		static public string promo_mark
        {
            get;
			// The coverage exclusion is on the setter alone, so a test that only reads the
			// property still counts the getter as covered; each property in the class repeats this
			// pattern.
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/promo_mark.png";
		static public string hud_discount_icon
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/hud_discount_icon.png";
		static public string hud_promo_icon
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/hud_promo_icon.png";
		static public string add_hardcurrency
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/add_hardcurrency.png";
		static public string add_softcurrency
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/add_softcurrency.png";
		static public string bg_currency
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/bg_currency.png";
		static public string bg_currency_keys
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/bg_currency_keys.png";
		static public string bg_cut_grey
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/bg_cut_grey.png";
		static public string bg_dark
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/bg_dark.png";
		static public string bg_friends
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/bg_friends.png";
		static public string bg_grid
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/bg_grid.png";
		static public string bg_lvl
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/bg_lvl.png";
		static public string bg_shop
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/bg_shop.png";
		static public string btn_bright
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/btn_bright.png";
		static public string btn_dark
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/btn_dark.png";
		/// <summary>
		/// The capital letters are part of the path; on a case-sensitive file system the string
		/// must match the file name exactly.
		/// </summary>
		static public string Edit_Arrow
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/Edit_Arrow.png";
		static public string icn_friends
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/icn_friends.png";
		static public string icn_home
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/icn_home.png";
		static public string icn_lvl
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/icn_lvl.png";
		static public string icn_shop
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/icn_shop.png";
		static public string icon_back
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/icon_back.png";
		/// <summary>
		/// A separate property from currencies.icon_coin, pointing into the Hud folder instead;
		/// reassigning one leaves the other unchanged, and the same holds for icon_gem below and
		/// currencies.icon_gem.
		/// </summary>
		static public string icon_coin
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/icon_coin.png";
		static public string icon_gem
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/icon_gem.png";
		static public string icon_plus
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/icon_plus.png";
		/// <summary>
		/// edit_mode has its own icon_road, img_road, img_grass, img_sand, img_snow,
		/// img_ground_categories and img_delete_road with the same file names under its own folder;
		/// the Hud copies are independent values.
		/// </summary>
		static public string icon_road
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/icon_road.png";
		static public string img_delete_road
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/img_delete_road.png";
		static public string img_gauge
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/img_gauge.png";
		static public string img_grass
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/img_grass.png";
		static public string img_ground_categories
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/img_ground_categories.png";
		static public string img_road
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/img_road.png";
		static public string img_sand
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/img_sand.png";
		static public string img_snow
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/img_snow.png";
		static public string lvl_progressionbar
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/lvl_progressionbar.png";
		static public string icon_productioncenter
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "Hud/icon_productioncenter.png";
	}
}
