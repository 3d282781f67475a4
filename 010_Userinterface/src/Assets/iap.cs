/*
 * Holds the relative image paths for the in-app purchase screens as static string properties, each
 * set to a path under the iap folder or its bg and hcshop subfolders. Callers read a property by
 * class and name to get the path; nothing here loads or checks the file. Every property is static
 * with a public setter, so the values form one process-wide table that any code can overwrite, and
 * a change is seen by every later reader.
 */
namespace UserInterface.Assets
{
    /// <summary>
    /// There is no instance state: all members are static, so the class only groups the paths under
    /// one name, reached as iap.name without creating an object.
    /// </summary>
    public class iap
    {
        /// <summary>
        /// The empty public constructor lets new iap() compile, but the object it makes carries
        /// nothing, since every path lives on the type itself.
        /// </summary>
        public iap()
        {
        }

        /// <summary>
        /// Each path is relative, uses forward slashes, has no leading slash and ends in .png. The
        /// property name repeats the file name without the extension, so renaming one side means
        /// editing the other by hand to keep them matched. The static initializers assign these
        /// values before any property of the class is first read.
        /// </summary>
        public static string alpha_rewards { get; set; } = "iap/alpha_rewards.png";
        public static string bann_IAP { get; set; } = "iap/bann_IAP.png";
        public static string bg_bundle { get; set; } = "iap/bg_bundle.png";
        public static string bg_notif_iap { get; set; } = "iap/bg_notif_iap.png";
        public static string bg_notif_iap_timer { get; set; } = "iap/bg_notif_iap_timer.png";
        public static string bg_promo { get; set; } = "iap/bg_promo.png";
        public static string bg_rare { get; set; } = "iap/bg_rare.png";
        public static string bg_slot { get; set; } = "iap/bg_slot.png";
        public static string bg_store_mini { get; set; } = "iap/bg_store_mini.png";
        public static string bg_token_bundle { get; set; } = "iap/bg_token_bundle.png";
        public static string big_stripe { get; set; } = "iap/big_stripe.png";
        public static string border_frame { get; set; } = "iap/border_frame.png";
        public static string bottom_bg { get; set; } = "iap/bottom_bg.png";
        public static string button { get; set; } = "iap/button.png";
        /// <summary>
        /// The Cash images come in pairs, a full size and a _small variant for each of six shapes:
        /// bag, box, case, chest, mountain and pile. The two members of a pair differ only by that
        /// suffix, in both name and path.
        /// </summary>
        public static string Cash_bag { get; set; } = "iap/Cash_bag.png";
        public static string Cash_bag_small { get; set; } = "iap/Cash_bag_small.png";
        public static string Cash_box { get; set; } = "iap/Cash_box.png";
        public static string Cash_box_small { get; set; } = "iap/Cash_box_small.png";
        public static string Cash_case { get; set; } = "iap/Cash_case.png";
        public static string Cash_case_small { get; set; } = "iap/Cash_case_small.png";
        public static string Cash_chest { get; set; } = "iap/Cash_chest.png";
        public static string Cash_chest_small { get; set; } = "iap/Cash_chest_small.png";
        public static string Cash_mountain { get; set; } = "iap/Cash_mountain.png";
        public static string Cash_mountain_small { get; set; } = "iap/Cash_mountain_small.png";
        public static string Cash_pile { get; set; } = "iap/Cash_pile.png";
        public static string Cash_pile_small { get; set; } = "iap/Cash_pile_small.png";
        public static string close_icon { get; set; } = "iap/close_icon.png";
        /// <summary>
        /// The Credit images follow the same six shapes and the same full and _small pairing as the
        /// Cash set above, so adding a shape to one set and not the other leaves the two sets
        /// uneven.
        /// </summary>
        public static string Credit_bag { get; set; } = "iap/Credit_bag.png";
        public static string Credit_bag_small { get; set; } = "iap/Credit_bag_small.png";
        public static string Credit_box { get; set; } = "iap/Credit_box.png";
        public static string Credit_box_small { get; set; } = "iap/Credit_box_small.png";
        public static string Credit_case { get; set; } = "iap/Credit_case.png";
        public static string Credit_case_small { get; set; } = "iap/Credit_case_small.png";
        public static string Credit_chest { get; set; } = "iap/Credit_chest.png";
        public static string Credit_chest_small { get; set; } = "iap/Credit_chest_small.png";
        public static string Credit_mountain { get; set; } = "iap/Credit_mountain.png";
        public static string Credit_mountain_small { get; set; } = "iap/Credit_mountain_small.png";
        public static string Credit_pile { get; set; } = "iap/Credit_pile.png";
        public static string Credit_pile_small { get; set; } = "iap/Credit_pile_small.png";
        public static string data_box_large { get; set; } = "iap/data_box_large.png";
        public static string data_box_medium { get; set; } = "iap/data_box_medium.png";
        public static string discount_tag_bg { get; set; } = "iap/discount_tag_bg.png";
        public static string frame { get; set; } = "iap/frame.png";
        public static string hud_iap_notif_bg { get; set; } = "iap/hud_iap_notif_bg.png";
        public static string iap_button { get; set; } = "iap/iap_button.png";
        public static string icn_star_empty { get; set; } = "iap/icn_star_empty.png";
        public static string icn_star_full { get; set; } = "iap/icn_star_full.png";
        public static string icon_cost_text { get; set; } = "iap/icon_cost_text.png";
        public static string info_button { get; set; } = "iap/info_button.png";
        public static string info_button_border { get; set; } = "iap/info_button_border.png";
        public static string list_box_bg { get; set; } = "iap/list_box_bg.png";
        public static string more_frame { get; set; } = "iap/more_frame.png";
        public static string offer_box { get; set; } = "iap/offer_box.png";
        public static string offer_close_button { get; set; } = "iap/offer_close_button.png";
        public static string offer_title_bar { get; set; } = "iap/offer_title_bar.png";
        public static string off_frame { get; set; } = "iap/off_frame.png";
        public static string pin_icon { get; set; } = "iap/pin_icon.png";
        public static string pin_mail { get; set; } = "iap/pin_mail.png";
        public static string plus { get; set; } = "iap/plus.png";
        public static string plus_icon { get; set; } = "iap/plus_icon.png";
        /// <summary>
        /// Popup_shop and popup_shop are two separate properties pointing at two separate files.
        /// This file name contains a hyphen, which a C# identifier cannot hold, so the property
        /// name uses an underscore in its place. The capital P is what keeps the two property names
        /// apart, since C# names are case sensitive.
        /// </summary>
        public static string Popup_shop { get; set; } = "iap/Popup-shop.png";
        public static string popup_shop { get; set; } = "iap/popup_shop.png";
        public static string premium_pass_bg { get; set; } = "iap/premium_pass_bg.png";
        public static string premium_pass_bg_notif { get; set; } = "iap/premium_pass_bg_notif.png";
        public static string premium_pass_calendar_fg { get; set; } = "iap/premium_pass_calendar_fg.png";
        public static string premium_pass_darken_fg { get; set; } = "iap/premium_pass_darken_fg.png";
        public static string premium_pass_day_counter { get; set; } = "iap/premium_pass_day_counter.png";
        /// <summary>
        /// The three premium pass item images are numbered 1 to 3 in both name and path, and there
        /// is no property for a fourth.
        /// </summary>
        public static string premium_pass_item1 { get; set; } = "iap/premium_pass_item1.png";
        public static string premium_pass_item2 { get; set; } = "iap/premium_pass_item2.png";
        public static string premium_pass_item3 { get; set; } = "iap/premium_pass_item3.png";
        public static string premium_pass_stroke { get; set; } = "iap/premium_pass_stroke.png";
        /// <summary>
        /// The property name matches its file name character for character, so a search for this
        /// image must use the same spelling.
        /// </summary>
        public static string rewad_inbox_icon { get; set; } = "iap/rewad_inbox_icon.png";
        public static string round { get; set; } = "iap/round.png";
        public static string side_info_bg { get; set; } = "iap/side_info_bg.png";
        public static string small_stripe { get; set; } = "iap/small_stripe.png";
        public static string special_offer_bg { get; set; } = "iap/special_offer_bg.png";
        public static string star_yellow { get; set; } = "iap/star_yellow.png";
        public static string stroke_discount { get; set; } = "iap/stroke_discount.png";
        public static string stroke_promo { get; set; } = "iap/stroke_promo.png";
        public static string stroke_thin { get; set; } = "iap/stroke_thin.png";
        /// <summary>
        /// From here the paths sit in the iap/bg subfolder, but the property names carry no folder
        /// prefix. The folder shows only in the string, so moving a file into or out of bg means
        /// editing the string alone.
        /// </summary>
        public static string bg_clearing { get; set; } = "iap/bg/bg_clearing.png";
        public static string bg_expansion { get; set; } = "iap/bg/bg_expansion.png";
        public static string bg_key { get; set; } = "iap/bg/bg_key.png";
        public static string bg_storage { get; set; } = "iap/bg/bg_storage.png";
        public static string black { get; set; } = "iap/bg/black.png";
        public static string christmas { get; set; } = "iap/bg/christmas.png";
        /// <summary>
        /// common resolves to iap/bg/common.png, while common_bg further down points into
        /// iap/hcshop, so the two similar names lead to different folders.
        /// </summary>
        public static string common { get; set; } = "iap/bg/common.png";
        public static string cube_blue { get; set; } = "iap/bg/cube_blue.png";
        public static string cube_gold { get; set; } = "iap/bg/cube_gold.png";
        public static string cube_green { get; set; } = "iap/bg/cube_green.png";
        public static string cube_purple { get; set; } = "iap/bg/cube_purple.png";
        public static string cube_silver { get; set; } = "iap/bg/cube_silver.png";
        public static string epic { get; set; } = "iap/bg/epic.png";
        public static string expansion { get; set; } = "iap/bg/expansion.png";
        public static string fancy_blue { get; set; } = "iap/bg/fancy_blue.png";
        public static string fancy_grey { get; set; } = "iap/bg/fancy_grey.png";
        public static string fancy_purple { get; set; } = "iap/bg/fancy_purple.png";
        public static string fancy_yellow { get; set; } = "iap/bg/fancy_yellow.png";
        public static string golden { get; set; } = "iap/bg/golden.png";
        public static string green { get; set; } = "iap/bg/green.png";
        public static string halloween { get; set; } = "iap/bg/halloween.png";
        public static string legendary { get; set; } = "iap/bg/legendary.png";
        public static string racing_bg { get; set; } = "iap/bg/racing_bg.png";
        public static string shiny { get; set; } = "iap/bg/shiny.png";
        public static string showroom { get; set; } = "iap/bg/showroom.png";
        public static string starter { get; set; } = "iap/bg/starter.png";
        public static string storage_bg { get; set; } = "iap/bg/storage_bg.png";
        /// <summary>
        /// The last group sits in iap/hcshop. bg_count here gives iap/hcshop/bg_count.png, while
        /// newUIAssets.bg_count gives newUIAssets/frames/bg_count.png. Because both exist as
        /// separate static properties, code must name the class to pick the right file.
        /// </summary>
        public static string bg_count { get; set; } = "iap/hcshop/bg_count.png";
        public static string blue_bg { get; set; } = "iap/hcshop/blue_bg.png";
        public static string common_bg { get; set; } = "iap/hcshop/common_bg.png";
        public static string four_pixel_sixteen_rounded_border { get; set; } = "iap/hcshop/four_pixel_sixteen_rounded_border.png";
        public static string gold_bg { get; set; } = "iap/hcshop/gold_bg.png";
        public static string grey_bg { get; set; } = "iap/hcshop/grey_bg.png";
        public static string promo_tag_bg { get; set; } = "iap/hcshop/promo_tag_bg.png";
        public static string purple_bg { get; set; } = "iap/hcshop/purple_bg.png";
        public static string slanted_box { get; set; } = "iap/hcshop/slanted_box.png";
    }
}
