/*
 * Holds one static string property per image in the edit_mode asset folder, each initialised to
 * "edit_mode/<name>.png" no later than the first access to the class. Several property names
 * repeat ones on Hud, such as btn_dark, icon_back, icon_road and the ground images; the edit_mode
 * copies are separate statics with their own folder prefix, so reassigning one leaves the Hud
 * value alone. Values can be replaced through the public setters and the change is global; nothing
 * here loads or checks a file.
 */
using System.Linq;

using System.Diagnostics.CodeAnalysis;

namespace UserInterface.Assets
{
	/// <summary>
	/// Class that contains an entry to each asset from assets folder.
	/// </summary>
	public class edit_mode
	{
		#pragma warning disable 1591

		static public string bg_bottom_mode
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/bg_bottom_mode.png";
		static public string bg_prize
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/bg_prize.png";
		static public string bg_title_mode
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/bg_title_mode.png";
		/// <summary>
		/// Same property name as Hud.btn_dark, different folder and file; callers choose by which
		/// class they read from.
		/// </summary>
		static public string btn_dark
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/btn_dark.png";
		/// <summary>
		/// btn_green, btn_red, btn_white and btn_white_small below are separate files; colour is
		/// picked by property, not computed here.
		/// </summary>
		static public string btn_green
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/btn_green.png";
		static public string btn_help_editmode
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/btn_help_editmode.png";
		static public string btn_red
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/btn_red.png";
		static public string btn_white
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/btn_white.png";
		static public string btn_white_small
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/btn_white_small.png";
		/// <summary>
		/// Not the same value as Hud.icon_back or common.btn_back; each points into its own folder.
		/// </summary>
		static public string icon_back
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/icon_back.png";
		/// <summary>
		/// icon_cancel and icon_confirm are a pair of separate files.
		/// </summary>
		static public string icon_cancel
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/icon_cancel.png";
		static public string icon_confirm
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/icon_confirm.png";
		static public string icon_deco
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/icon_deco.png";
		static public string icon_junctions
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/icon_junctions.png";
		/// <summary>
		/// Hud.icon_road names a file with the same name in the Hud folder; the two properties are
		/// independent.
		/// </summary>
		static public string icon_road
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/icon_road.png";
		static public string icon_rotate
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/icon_rotate.png";
		static public string icon_store
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/icon_store.png";
		static public string icon_straight
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/icon_straight.png";
		static public string icon_turns
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/icon_turns.png";
		static public string icon_unload
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/icon_unload.png";
		/// <summary>
		/// img_1finger and img_2fingers differ in the plural of the second name, in the property
		/// and the file alike.
		/// </summary>
		static public string img_1finger
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/img_1finger.png";
		static public string img_2fingers
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/img_2fingers.png";
		/// <summary>
		/// img_delete_road, img_grass, img_ground_categories, img_road, img_sand and img_snow
		/// mirror the Hud properties of the same names but with the edit_mode prefix;
		/// img_road_dirt, img_road_mines, img_track, img_void and img_water have no Hud
		/// counterpart.
		/// </summary>
		static public string img_delete_road
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/img_delete_road.png";
		static public string img_grass
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/img_grass.png";
		static public string img_ground_categories
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/img_ground_categories.png";
		static public string img_road
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/img_road.png";
		static public string img_road_dirt
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/img_road_dirt.png";
		static public string img_road_mines
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/img_road_mines.png";
		static public string img_sand
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/img_sand.png";
		static public string img_selection
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/img_selection.png";
		static public string img_skew_bottom_mode
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/img_skew_bottom_mode.png";
		static public string img_snow
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/img_snow.png";
		static public string img_track
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/img_track.png";
		static public string img_void
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/img_void.png";
		static public string img_water
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "edit_mode/img_water.png";
	}
}
