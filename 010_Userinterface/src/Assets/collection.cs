/*
 * Holds one static string property per image in the collection asset folder and its class
 * subfolder, each initialised to a relative path such as "collection/bg_blueprint.png" no later
 * than the first access to the class. Any code may replace a value through the public setter, and
 * because the storage is static the change holds for the whole process. The class only hands out
 * strings; it does not check that a file exists, so a renamed or moved image shows up only where
 * the path is used.
 */
using System.Linq;

using System.Diagnostics.CodeAnalysis;

namespace UserInterface.Assets
{
	/// <summary>
	/// Class that contains an entry to each asset from assets folder.
	/// </summary>
	public class collection
	{
		#pragma warning disable 1591

		/// <summary>
		/// Paths in this first block sit directly in the collection folder; from class_A_01 onward
		/// they go one level deeper.
		/// </summary>
		static public string bg_blueprint
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/bg_blueprint.png";
		static public string bg_car_black_white
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/bg_car_black_white.png";
		static public string bg_research
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/bg_research.png";
		static public string bg_special_event_collection
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/bg_special_event_collection.png";
		static public string bg_unlocked
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/bg_unlocked.png";
		/// <summary>
		/// Blueprint images come as four rarities, common, rare, epic and legendary, each in three
		/// sizes: no suffix, _medium and _small, twelve properties in all, declared in mixed order
		/// rather than grouped by rarity or size.
		/// </summary>
		static public string blueprint_common
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/blueprint_common.png";
		static public string blueprint_common_medium
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/blueprint_common_medium.png";
		static public string blueprint_epic_medium
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/blueprint_epic_medium.png";
		static public string blueprint_legendary_medium
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/blueprint_legendary_medium.png";
		static public string blueprint_rare_medium
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/blueprint_rare_medium.png";
		static public string blueprint_common_small
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/blueprint_common_small.png";
		static public string blueprint_epic
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/blueprint_epic.png";
		static public string blueprint_epic_small
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/blueprint_epic_small.png";
		static public string blueprint_legendary
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/blueprint_legendary.png";
		static public string blueprint_legendary_small
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/blueprint_legendary_small.png";
		static public string blueprint_rare
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/blueprint_rare.png";
		static public string blueprint_rare_small
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/blueprint_rare_small.png";
		static public string btn_customization
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/btn_customization.png";
		static public string btn_icon_customization
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/btn_icon_customization.png";
		/// <summary>
		/// Separate from common.btn_upgrade, which names a file in the common folder; reassigning
		/// either leaves the other alone.
		/// </summary>
		static public string btn_upgrade
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/btn_upgrade.png";
		static public string img_box_green
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/img_box_green.png";
		static public string mfx_bg_collection
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/mfx_bg_collection.png";
		/// <summary>
		/// tinted_part, tinted_part_blue and tinted_part_yellow are three distinct files, not one
		/// image with a tint applied in code here.
		/// </summary>
		static public string tinted_part
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/tinted_part.png";
		static public string tinted_part_blue
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/tinted_part_blue.png";
		static public string tinted_part_yellow
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/tinted_part_yellow.png";
		static public string title_part
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/title_part.png";
		/// <summary>
		/// From here the paths point into the collection/class subfolder while the property stays
		/// on this class, so the subfolder exists only in the string. Letters A, B, C, D, R and S
		/// each have an _01 and an _02 image, twelve properties in all.
		/// </summary>
		static public string class_A_01
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/class/class_A_01.png";
		static public string class_A_02
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/class/class_A_02.png";
		static public string class_B_01
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/class/class_B_01.png";
		static public string class_B_02
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/class/class_B_02.png";
		static public string class_C_01
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/class/class_C_01.png";
		static public string class_C_02
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/class/class_C_02.png";
		static public string class_D_01
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/class/class_D_01.png";
		static public string class_D_02
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/class/class_D_02.png";
		static public string class_R_01
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/class/class_R_01.png";
		static public string class_R_02
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/class/class_R_02.png";
		static public string class_S_01
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/class/class_S_01.png";
		static public string class_S_02
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "collection/class/class_S_02.png";
	}
}
