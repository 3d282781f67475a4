/*
 * Collects the relative image paths for the HUD and shared interface elements as static string
 * properties, grouped by folder under newUIAssets: frames, icons, misc and nine_slice. Each
 * property returns its fixed string until some code assigns a new one through the public static
 * setter; after that, every reader sees the new value. The folder is held only in the string, so a
 * property with the same name in another asset class points at a different file.
 */
namespace UserInterface.Assets
{
    /// <summary>
    /// The class has no instance members; access goes through the type name, for example
    /// newUIAssets.home_icon.
    /// </summary>
    public class newUIAssets
    {
        /// <summary>
        /// The empty constructor lets new newUIAssets() compile, but the object holds nothing,
        /// because all paths are static.
        /// </summary>
        public newUIAssets()
        {
        }

        /// <summary>
        /// Paths in this first group live in newUIAssets/frames. The property names keep the file
        /// names exactly, capitalization included, so HUD_button_hold and hud_button_small keep
        /// their different casing in both name and path, and lookups must match it.
        /// </summary>
        public static string bg_circle_notifaction { get; set; } = "newUIAssets/frames/bg_circle_notifaction.png";
        /// <summary>
        /// bg_count here is newUIAssets/frames/bg_count.png, while iap.bg_count is a different file
        /// in iap/hcshop, so the class name must be given to choose between them.
        /// </summary>
        public static string bg_count { get; set; } = "newUIAssets/frames/bg_count.png";
        public static string bottom_production_slot { get; set; } = "newUIAssets/frames/bottom_production_slot.png";
        public static string circle_focus_production { get; set; } = "newUIAssets/frames/circle_focus_production.png";
        public static string circle_production { get; set; } = "newUIAssets/frames/circle_production.png";
        public static string hud_button_big { get; set; } = "newUIAssets/frames/hud_button_big.png";
        public static string HUD_button_hold { get; set; } = "newUIAssets/frames/HUD_button_hold.png";
        public static string HUD_button_hold_small { get; set; } = "newUIAssets/frames/HUD_button_hold_small.png";
        public static string hud_button_small { get; set; } = "newUIAssets/frames/hud_button_small.png";
        public static string hud_button_small_add_friend { get; set; } = "newUIAssets/frames/hud_button_small_add_friend.png";
        public static string hud_button_small_hold { get; set; } = "newUIAssets/frames/hud_button_small_hold.png";
        public static string hud_button_small_remove_friend { get; set; } = "newUIAssets/frames/hud_button_small_remove_friend.png";
        public static string hud_claim_bg { get; set; } = "newUIAssets/frames/hud_claim_bg.png";
        public static string hud_exchange_bg { get; set; } = "newUIAssets/frames/hud_exchange_bg.png";
        public static string hud_notification_bg { get; set; } = "newUIAssets/frames/hud_notification_bg.png";
        public static string production_queue_slot_empty { get; set; } = "newUIAssets/frames/production_queue_slot_empty.png";
        public static string production_slot_empty { get; set; } = "newUIAssets/frames/production_slot_empty.png";
        /// <summary>
        /// The icons group lives in newUIAssets/icons. Several icons come in size variants whose
        /// number is part of both name and path, as in cash_icon_64, cash_icon_128 and
        /// cash_icon_256. The caller picks the property for the size it wants; no property selects
        /// one by size.
        /// </summary>
        public static string addfriend_icon { get; set; } = "newUIAssets/icons/addfriend_icon.png";
        public static string ads_icon { get; set; } = "newUIAssets/icons/ads_icon.png";
        public static string built_icon { get; set; } = "newUIAssets/icons/built_icon.png";
        /// <summary>
        /// cadena_icon exists only in 128 and 64 variants, so there is no 256 form to ask for.
        /// Cash, coin, key and xp, by contrast, each have 64, 128 and 256.
        /// </summary>
        public static string cadena_icon_128 { get; set; } = "newUIAssets/icons/cadena_icon_128.png";
        public static string cadena_icon_64 { get; set; } = "newUIAssets/icons/cadena_icon_64.png";
        public static string car_icon { get; set; } = "newUIAssets/icons/car_icon.png";
        public static string cash_icon_128 { get; set; } = "newUIAssets/icons/cash_icon_128.png";
        public static string cash_icon_256 { get; set; } = "newUIAssets/icons/cash_icon_256.png";
        public static string cash_icon_64 { get; set; } = "newUIAssets/icons/cash_icon_64.png";
        public static string check_icon { get; set; } = "newUIAssets/icons/check_icon.png";
        public static string clans_icon { get; set; } = "newUIAssets/icons/clans_icon.png";
        public static string coin_icon_128 { get; set; } = "newUIAssets/icons/coin_icon_128.png";
        public static string coin_icon_256 { get; set; } = "newUIAssets/icons/coin_icon_256.png";
        public static string coin_icon_64 { get; set; } = "newUIAssets/icons/coin_icon_64.png";
        /// <summary>
        /// The countdown icons mix size suffixes, 32 and 64, with a named variant, queue, so the
        /// suffix alone does not give the size of every member of the set.
        /// </summary>
        public static string countdown_icon_32 { get; set; } = "newUIAssets/icons/countdown_icon_32.png";
        public static string countdown_icon_64 { get; set; } = "newUIAssets/icons/countdown_icon_64.png";
        public static string countdown_icon_queue { get; set; } = "newUIAssets/icons/countdown_icon_queue.png";
        /// <summary>
        /// Some names carry the size with a px unit, such as delete_icon_48px and plus_icon_24px,
        /// while others carry a bare number. The string repeats whichever form the name uses.
        /// </summary>
        public static string delete_icon_48px { get; set; } = "newUIAssets/icons/delete_icon_48px.png";
        public static string dust_icon { get; set; } = "newUIAssets/icons/dust_icon.png";
        public static string exchange_icon_128px { get; set; } = "newUIAssets/icons/exchange_icon_128px.png";
        public static string exclamation_icon { get; set; } = "newUIAssets/icons/exclamation_icon.png";
        public static string exclamation_icon_small { get; set; } = "newUIAssets/icons/exclamation_icon_small.png";
        public static string flag_icon { get; set; } = "newUIAssets/icons/flag_icon.png";
        public static string friends_icon { get; set; } = "newUIAssets/icons/friends_icon.png";
        public static string garage_icon { get; set; } = "newUIAssets/icons/garage_icon.png";
        public static string harbor_icon { get; set; } = "newUIAssets/icons/harbor_icon.png";
        public static string home_icon { get; set; } = "newUIAssets/icons/home_icon.png";
        public static string icon_backbutton { get; set; } = "newUIAssets/icons/icon_backbutton.png";
        public static string inbox_icon_64px { get; set; } = "newUIAssets/icons/inbox_icon_64px.png";
        public static string key_icon_128 { get; set; } = "newUIAssets/icons/key_icon_128.png";
        public static string key_icon_256 { get; set; } = "newUIAssets/icons/key_icon_256.png";
        public static string key_icon_64 { get; set; } = "newUIAssets/icons/key_icon_64.png";
        public static string list_icon { get; set; } = "newUIAssets/icons/list_icon.png";
        public static string next_arrow_icon { get; set; } = "newUIAssets/icons/next_arrow_icon.png";
        public static string page_icon { get; set; } = "newUIAssets/icons/page_icon.png";
        /// <summary>
        /// plus_icon_24px points into newUIAssets/icons and is a different file from iap.plus_icon
        /// and iap.plus, which point into the iap folder.
        /// </summary>
        public static string plus_icon_24px { get; set; } = "newUIAssets/icons/plus_icon_24px.png";
        public static string profil_icon_24px { get; set; } = "newUIAssets/icons/profil_icon_24px.png";
        public static string quest_icon { get; set; } = "newUIAssets/icons/quest_icon.png";
        public static string removefriend_icon { get; set; } = "newUIAssets/icons/removefriend_icon.png";
        public static string road_icon { get; set; } = "newUIAssets/icons/road_icon.png";
        public static string setting_icon_64px { get; set; } = "newUIAssets/icons/setting_icon_64px.png";
        public static string skip_icon { get; set; } = "newUIAssets/icons/skip_icon.png";
        public static string star_icon { get; set; } = "newUIAssets/icons/star_icon.png";
        public static string storage_icon { get; set; } = "newUIAssets/icons/storage_icon.png";
        public static string trade_arrow { get; set; } = "newUIAssets/icons/trade_arrow.png";
        public static string tuto_arrow { get; set; } = "newUIAssets/icons/tuto_arrow.png";
        public static string upgrade_icon { get; set; } = "newUIAssets/icons/upgrade_icon.png";
        public static string upgrade_icon_recipe { get; set; } = "newUIAssets/icons/upgrade_icon_recipe.png";
        public static string xp_icon_128 { get; set; } = "newUIAssets/icons/xp_icon_128.png";
        public static string xp_icon_256 { get; set; } = "newUIAssets/icons/xp_icon_256.png";
        public static string xp_icon_64 { get; set; } = "newUIAssets/icons/xp_icon_64.png";
        /// <summary>
        /// The misc group, in newUIAssets/misc, holds four entries: three arrow images and a
        /// production mask.
        /// </summary>
        public static string arrow_tooltype_icon { get; set; } = "newUIAssets/misc/arrow_tooltype_icon.png";
        public static string bubble_arrow_bottom { get; set; } = "newUIAssets/misc/bubble_arrow_bottom.png";
        public static string bubble_arrow_side { get; set; } = "newUIAssets/misc/bubble_arrow_side.png";
        public static string mask_bg_production_730 { get; set; } = "newUIAssets/misc/mask_bg_production_730.png";
        /// <summary>
        /// The nine_slice group, in newUIAssets/nine_slice, runs to the end of the class. The
        /// folder name in each string is the only place this code marks these entries as a group.
        /// </summary>
        public static string backbutton { get; set; } = "newUIAssets/nine_slice/backbutton.png";
        public static string bg_bar_xp { get; set; } = "newUIAssets/nine_slice/bg_bar_xp.png";
        public static string bg_bubble_text { get; set; } = "newUIAssets/nine_slice/bg_bubble_text.png";
        public static string bg_page_button { get; set; } = "newUIAssets/nine_slice/bg_page_button.png";
        public static string bg_panel_production { get; set; } = "newUIAssets/nine_slice/bg_panel_production.png";
        public static string bg_production { get; set; } = "newUIAssets/nine_slice/bg_production.png";
        public static string bg_production_inprogress { get; set; } = "newUIAssets/nine_slice/bg_production_inprogress.png";
        public static string bg_storage_counter { get; set; } = "newUIAssets/nine_slice/bg_storage_counter.png";
        /// <summary>
        /// The bg_token set has four files, plain, idle, locked and selected. Each property holds
        /// exactly one path, so showing a different token look means reading a different property.
        /// </summary>
        public static string bg_token { get; set; } = "newUIAssets/nine_slice/bg_token.png";
        public static string bg_token_idle { get; set; } = "newUIAssets/nine_slice/bg_token_idle.png";
        public static string bg_token_locked { get; set; } = "newUIAssets/nine_slice/bg_token_locked.png";
        public static string bg_token_selected { get; set; } = "newUIAssets/nine_slice/bg_token_selected.png";
        public static string bg_top_bar { get; set; } = "newUIAssets/nine_slice/bg_top_bar.png";
        /// <summary>
        /// border_16px, border_24rounded_4px and selected_border_24rounded_6px carry their numbers
        /// in the name itself, and the same numbers appear unchanged in the paths.
        /// </summary>
        public static string border_16px { get; set; } = "newUIAssets/nine_slice/border_16px.png";
        public static string border_24rounded_4px { get; set; } = "newUIAssets/nine_slice/border_24rounded_4px.png";
        public static string empty_slot_popup_info { get; set; } = "newUIAssets/nine_slice/empty_slot_popup_info.png";
        public static string green_slot_popup_info { get; set; } = "newUIAssets/nine_slice/green_slot_popup_info.png";
        public static string progress_bar_production_slot { get; set; } = "newUIAssets/nine_slice/progress_bar_production_slot.png";
        public static string red_slot_popup_info { get; set; } = "newUIAssets/nine_slice/red_slot_popup_info.png";
        public static string rim_backbutton { get; set; } = "newUIAssets/nine_slice/rim_backbutton.png";
        public static string rim_button { get; set; } = "newUIAssets/nine_slice/rim_button.png";
        public static string selected_border_24rounded_6px { get; set; } = "newUIAssets/nine_slice/selected_border_24rounded_6px.png";
        public static string square_rounded_16px { get; set; } = "newUIAssets/nine_slice/square_rounded_16px.png";
        public static string square_rounded_24px { get; set; } = "newUIAssets/nine_slice/square_rounded_24px.png";
        public static string square_rounded_8px { get; set; } = "newUIAssets/nine_slice/square_rounded_8px.png";
        public static string storage_bar { get; set; } = "newUIAssets/nine_slice/storage_bar.png";
        public static string top_button { get; set; } = "newUIAssets/nine_slice/top_button.png";
        /// <summary>
        /// xp_bar is the last property. The class holds 100 paths in all: 17 in frames, 51 in
        /// icons, 4 in misc and 28 in nine_slice.
        /// </summary>
        public static string xp_bar { get; set; } = "newUIAssets/nine_slice/xp_bar.png";
    }
}
