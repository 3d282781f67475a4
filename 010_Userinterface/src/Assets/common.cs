/*
 * Holds one static string property per image in the common asset folder, each initialised to a
 * relative path of the form "common/<name>.png" no later than the first access to the class. Every
 * property has a public setter, so any code can point a name at another file, and because the
 * storage is static that change reaches every reader in the process. Several names here also exist
 * on other asset classes with a different folder prefix; those are independent properties, and
 * changing one does not touch the other. No image is loaded or checked here, and null or empty
 * values are stored unchanged.
 */
using System.Linq;

using System.Diagnostics.CodeAnalysis;

namespace UserInterface.Assets
{
	/// <summary>
	/// Class that contains an entry to each asset from assets folder.
	/// </summary>
	public class common
	{
		#pragma warning disable 1591

		static public string apple_logo_medium
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/apple_logo_medium.png";
		static public string semi_red_bg
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/semi_red_bg.png";
		static public string toggle_on
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/toggle_on.png";
		static public string bg_toggle
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/bg_toggle.png";
		static public string white_slide
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/white_slide.png";
		/// <summary>
		/// The opening brace is on the declaration line for this and the next two properties; they
		/// behave exactly like the rest.
		/// </summary>
		static public string white_button {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/white_button.png";
		/// <summary>
		/// button_blue and bluebutton further down are two different properties naming two
		/// different files.
		/// </summary>
		static public string button_blue {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/button_blue.png";
		static public string border_button {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/border_button.png";
		/// <summary>
		/// logo_loading and tyre_loading, together with spinner further down, are separate files;
		/// nothing in this class animates or pairs them.
		/// </summary>
		static public string logo_loading
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/logo_loading.png";
		static public string tyre_loading
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/tyre_loading.png";
		static public string btn_reward_inbox
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/btn_reward_inbox.png";
		static public string background
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/background.png";
		static public string bg_actorprompt
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/bg_actorprompt.png";
		static public string bg_amount
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/bg_amount.png";
		static public string bg_checkmark
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/bg_checkmark.png";
		/// <summary>
		/// Popup backgrounds come in big, medium, small and side variants, plus
		/// bg_specialevent_popup_medium; each is its own file, and choosing among them is left to
		/// the caller.
		/// </summary>
		static public string bg_popup_big
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/bg_popup_big.png";
		static public string bg_popup_medium
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/bg_popup_medium.png";
		static public string bg_popup_side
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/bg_popup_side.png";
		static public string bg_popup_small
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/bg_popup_small.png";
		/// <summary>
		/// bg_slot_reward and bg_slot_square are two slot backgrounds; square_empty and square_glow
		/// further down are separate files again.
		/// </summary>
		static public string bg_slot_reward
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/bg_slot_reward.png";
		static public string bg_slot_square
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/bg_slot_square.png";
		static public string bg_specialevent_popup_medium
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/bg_specialevent_popup_medium.png";
		static public string bg_tab
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/bg_tab.png";
		static public string bg_title_fade
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/bg_title_fade.png";
		/// <summary>
		/// A different file from button_blue near the top despite the similar name.
		/// </summary>
		static public string bluebutton
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/bluebutton.png";
		static public string bottom_gradient
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/bottom_gradient.png";
		static public string btn_achievement
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/btn_achievement.png";
		static public string btn_back
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/btn_back.png";
		/// <summary>
		/// Separate from chat.button_close and from btn_close_purple just below; each names its own
		/// file.
		/// </summary>
		static public string btn_close
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/btn_close.png";
		static public string btn_close_purple
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/btn_close_purple.png";
		static public string btn_find
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/btn_find.png";
		/// <summary>
		/// The btn_generique family covers a base image and colour or glow variants, all separate
		/// files; btn_small_facebook sits between them in declaration order but is not one of them.
		/// </summary>
		static public string btn_generique
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/btn_generique.png";
		static public string btn_small_facebook
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/btn_small_facebook.png";
		static public string btn_generique_blue
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/btn_generique_blue.png";
		static public string btn_generique_darkgrey
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/btn_generique_darkgrey.png";
		static public string btn_generique_glow
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/btn_generique_glow.png";
		/// <summary>
		/// Combines the glow and blue variants in a single file; no combining of images happens in
		/// code here.
		/// </summary>
		static public string btn_generique_glow_blue
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/btn_generique_glow_blue.png";
		/// <summary>
		/// btn_generique_gray and btn_generique_grey both exist and name two different files, so
		/// the spelling decides which image is used.
		/// </summary>
		static public string btn_generique_gray
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/btn_generique_gray.png";
		static public string btn_generique_green
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/btn_generique_green.png";
		static public string btn_generique_greener
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/btn_generique_greener.png";
		static public string btn_generique_grey
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/btn_generique_grey.png";
		static public string btn_generique_red
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/btn_generique_red.png";
		static public string btn_home
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/btn_home.png";
		static public string btn_info_white
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/btn_info_white.png";
		static public string btn_leaderboard
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/btn_leaderboard.png";
		static public string btn_reward
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/btn_reward.png";
		static public string btn_settings
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/btn_settings.png";
		static public string btn_survey
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/btn_survey.png";
		/// <summary>
		/// Independent of collection.btn_upgrade; both share the property name but point into
		/// different folders.
		/// </summary>
		static public string btn_upgrade
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/btn_upgrade.png";
		static public string btn_write
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/btn_write.png";
		/// <summary>
		/// Left and right arrow buttons are two files rather than one image flipped in code here.
		/// </summary>
		static public string button_left_arrow
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/button_left_arrow.png";
		static public string button_right_arrow
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/button_right_arrow.png";
		static public string checkmark
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/checkmark.png";
		static public string circle
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/circle.png";
		static public string circular_slider
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/circular_slider.png";
		static public string color_wheel
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/color_wheel.png";
		static public string dot
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/dot.png";
		static public string empty_circle
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/empty_circle.png";
		static public string fade_in_mask
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/fade_in_mask.png";
		/// <summary>
		/// Horizontal and vertical gradients are separate files, as are top_gradient and
		/// bottom_gradient further down.
		/// </summary>
		static public string grey_gradient_horizontal
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/grey_gradient_horizontal.png";
		static public string grey_gradient_vertical
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/grey_gradient_vertical.png";
		/// <summary>
		/// Uses the icn_ prefix instead of icon_, in both the property and the file name, so a
		/// search for icon_timer finds nothing.
		/// </summary>
		static public string icn_timer
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/icn_timer.png";
		static public string icon_arrow
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/icon_arrow.png";
		/// <summary>
		/// icon_blueprint and icon_blueprint_red are separate files; the blueprint images on
		/// collection are different properties in another folder.
		/// </summary>
		static public string icon_blueprint
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/icon_blueprint.png";
		static public string icon_blueprint_red
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/icon_blueprint_red.png";
		/// <summary>
		/// friends.icon_careful_facebook is a separate property in the friends folder.
		/// </summary>
		static public string icon_careful
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/icon_careful.png";
		/// <summary>
		/// The capital letter is part of the path and must match the file where the file system is
		/// case-sensitive; friends.icon_facebook is a separate, lower-case property in another
		/// folder.
		/// </summary>
		static public string icon_Facebook
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/icon_Facebook.png";
		/// <summary>
		/// icon_find and icon_find_small are separate files, as is btn_find above; the size is
		/// chosen by which property is read.
		/// </summary>
		static public string icon_find
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/icon_find.png";
		static public string icon_find_small
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/icon_find_small.png";
		/// <summary>
		/// icon_lock, icon_locked_red and icon_unlock are three files; the lock state is picked by
		/// the property read, not by anything in this class.
		/// </summary>
		static public string icon_lock
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/icon_lock.png";
		static public string icon_locked_red
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/icon_locked_red.png";
		/// <summary>
		/// icon_product_storage and icon_storage further down name different files.
		/// </summary>
		static public string icon_product_storage
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/icon_product_storage.png";
		static public string icon_raw_material
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/icon_raw_material.png";
		static public string icon_research
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/icon_research.png";
		static public string icon_speedup
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/icon_speedup.png";
		static public string icon_star_white
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/icon_star_white.png";
		/// <summary>
		/// The _big file is separate from icon_star_white; no scaling is done here.
		/// </summary>
		static public string icon_star_white_big
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/icon_star_white_big.png";
		static public string icon_storage
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/icon_storage.png";
		static public string icon_unlock
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/icon_unlock.png";
		static public string img_finger
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/img_finger.png";
		/// <summary>
		/// Three state images for the same picture, active, light and normal; this class keeps no
		/// current state, so the caller decides which path to use.
		/// </summary>
		static public string img_mouse_keyboard_active
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/img_mouse_keyboard_active.png";
		static public string img_mouse_keyboard_light
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/img_mouse_keyboard_light.png";
		static public string img_mouse_keyboard_normal
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/img_mouse_keyboard_normal.png";
		static public string img_phone
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/img_phone.png";
		/// <summary>
		/// img_skewed, img_skewed_full, img_skewed_small and img_skew_bigpopup are four separate
		/// files; the last one uses "skew" in both its property name and file name, so search for
		/// both spellings when looking for these images.
		/// </summary>
		static public string img_skewed
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/img_skewed.png";
		static public string img_skewed_full
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/img_skewed_full.png";
		static public string img_skewed_small
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/img_skewed_small.png";
		static public string img_skew_bigpopup
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/img_skew_bigpopup.png";
		static public string img_title_band
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/img_title_band.png";
		static public string notification
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/notification.png";
		/// <summary>
		/// notification and notification_new are two files; this class tracks no read or unread
		/// state.
		/// </summary>
		static public string notification_new
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/notification_new.png";
		/// <summary>
		/// panel_bg comes in four forms, plain, _round, _round_shadow and _shadow, each a file of
		/// its own.
		/// </summary>
		static public string panel_bg
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/panel_bg.png";
		static public string panel_bg_round
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/panel_bg_round.png";
		static public string panel_bg_round_shadow
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/panel_bg_round_shadow.png";
		static public string panel_bg_shadow
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/panel_bg_shadow.png";
		static public string popup_footer
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/popup_footer.png";
		/// <summary>
		/// The background image's property and file name both read progression_bar_blueprin_bg, so
		/// a search for progression_bar_blueprint_bg finds neither.
		/// </summary>
		static public string progression_bar_blueprint
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/progression_bar_blueprint.png";
		static public string progression_bar_blueprin_bg
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/progression_bar_blueprin_bg.png";
		static public string radial_gradient
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/radial_gradient.png";
		static public string scrollbar
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/scrollbar.png";
		static public string spinner
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/spinner.png";
		static public string square_empty
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/square_empty.png";
		static public string square_glow
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/square_glow.png";
		/// <summary>
		/// Tab images split into square, top and plain forms with selected and not-selected states,
		/// plus tab_selected_not_slanted near the end of the class; each state is a separate file.
		/// </summary>
		static public string tab_notselected_square
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/tab_notselected_square.png";
		static public string tab_selected
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/tab_selected.png";
		static public string tab_selected_square
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/tab_selected_square.png";
		static public string tab_top_notselected
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/tab_top_notselected.png";
		static public string tab_top_selected
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/tab_top_selected.png";
		static public string tooltip_marker
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/tooltip_marker.png";
		static public string top_gradient
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/top_gradient.png";
		static public string trashcan
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/trashcan.png";
		static public string upgrade_arrow
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/upgrade_arrow.png";
		/// <summary>
		/// Declared apart from the other tab images but behaves the same; its place in the class
		/// has no effect on its value.
		/// </summary>
		static public string tab_selected_not_slanted
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/tab_selected_not_slanted.png";
		/// <summary>
		/// Separate from square_empty above; both exist as their own files.
		/// </summary>
		static public string square_empty_race
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/square_empty_race.png";
		/// <summary>
		/// A separate file from img_title_band declared earlier.
		/// </summary>
		static public string img_title_band_reward
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/img_title_band_reward.png";
		static public string hintbox
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/hintbox.png";
		/// <summary>
		/// Separate from btn_info_white; the two are different files in the same folder.
		/// </summary>
		static public string btn_info_topbar
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "common/btn_info_topbar.png";
	}
}
