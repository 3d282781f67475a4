/*
 * Gathers the image paths for the tle/ folder into public static string properties, each set at
 * startup to a relative path of the form tle/name.png. Every property is static, so callers read
 * them through the class name, and the empty constructor yields an object that holds nothing of
 * its own. The setters are public, so one assignment changes the value every later reader in the
 * process sees. Nothing checks a new value, so a null or a path to a missing file is stored as
 * given. The initializers are in place before any property is first read.
 */
namespace UserInterface.Assets
{
    public class tle
    {
        /// <summary>
        /// Sets no state; C# does not allow static members to be reached through an instance, so
        /// paths are read as tle.bg_event, never as new tle().bg_event.
        /// </summary>
        public tle()
        {
        }
		
		/// <summary>
		/// The file name repeats the folder name, so the full value reads tle/tle_building.png;
		/// tle_token further down follows the same pattern.
		/// </summary>
		public static string tle_building { get; set; } = "tle/tle_building.png";
		/// <summary>
		/// The reversed variant has its own property, so it names a second file under tle/ beside
		/// the first.
		/// </summary>
		public static string arrow_button_details { get; set; } = "tle/arrow_button_details.png";
		public static string arrow_button_details_reversed { get; set; } = "tle/arrow_button_details_reversed.png";
		public static string bg_calendar { get; set; } = "tle/bg_calendar.png";
		/// <summary>
		/// bg_competition1 to bg_competition3 are told apart only by a digit suffix, and there is
		/// no lookup by number, so code holding a number picks the property itself, e.g. 2 reads
		/// bg_competition2 and gets tle/bg_competition2.png.
		/// </summary>
		public static string bg_competition1 { get; set; } = "tle/bg_competition1.png";
		public static string bg_competition2 { get; set; } = "tle/bg_competition2.png";
		public static string bg_competition3 { get; set; } = "tle/bg_competition3.png";
		/// <summary>
		/// The cup backgrounds come in three rank colours, bronze, gold and silver, the same three
		/// words used by bg_title_race_, icon_medal_ and icon_race_ below.
		/// </summary>
		public static string bg_cupbronze { get; set; } = "tle/bg_cupbronze.png";
		public static string bg_cupgold { get; set; } = "tle/bg_cupgold.png";
		public static string bg_cupsilver { get; set; } = "tle/bg_cupsilver.png";
		public static string bg_event { get; set; } = "tle/bg_event.png";
		/// <summary>
		/// Of the five bg_race_ entries, four carry a colour and one carries shop, so code that
		/// walks them as colours must leave that one out.
		/// </summary>
		public static string bg_race_blue { get; set; } = "tle/bg_race_blue.png";
		public static string bg_race_grey { get; set; } = "tle/bg_race_grey.png";
		public static string bg_race_red { get; set; } = "tle/bg_race_red.png";
		public static string bg_race_shop { get; set; } = "tle/bg_race_shop.png";
		public static string bg_race_yellow { get; set; } = "tle/bg_race_yellow.png";
		public static string bg_reward { get; set; } = "tle/bg_reward.png";
		public static string bg_rewards { get; set; } = "tle/bg_rewards.png";
		/// <summary>
		/// Seven bg_skew entries differ by size and gradient: the plain form has big, full, medium
		/// and small variants, while the gradient form has only a big variant besides its base.
		/// </summary>
		public static string bg_skew { get; set; } = "tle/bg_skew.png";
		public static string bg_skew_big { get; set; } = "tle/bg_skew_big.png";
		public static string bg_skew_full { get; set; } = "tle/bg_skew_full.png";
		public static string bg_skew_gradient { get; set; } = "tle/bg_skew_gradient.png";
		public static string bg_skew_gradient_big { get; set; } = "tle/bg_skew_gradient_big.png";
		public static string bg_skew_medium { get; set; } = "tle/bg_skew_medium.png";
		public static string bg_skew_small { get; set; } = "tle/bg_skew_small.png";
		/// <summary>
		/// Eight leaderboard slot paths: a base, a player variant, and gold, silver and bronze each
		/// in a filled and an _outline form, e.g. gold gives tle/bg_slot_leaderboard_gold.png and
		/// tle/bg_slot_leaderboard_gold_outline.png.
		/// </summary>
		public static string bg_slot_leaderboard { get; set; } = "tle/bg_slot_leaderboard.png";
		public static string bg_slot_leaderboard_bronze { get; set; } = "tle/bg_slot_leaderboard_bronze.png";
		public static string bg_slot_leaderboard_bronze_outline { get; set; } = "tle/bg_slot_leaderboard_bronze_outline.png";
		public static string bg_slot_leaderboard_gold { get; set; } = "tle/bg_slot_leaderboard_gold.png";
		public static string bg_slot_leaderboard_gold_outline { get; set; } = "tle/bg_slot_leaderboard_gold_outline.png";
		public static string bg_slot_leaderboard_player { get; set; } = "tle/bg_slot_leaderboard_player.png";
		public static string bg_slot_leaderboard_silver { get; set; } = "tle/bg_slot_leaderboard_silver.png";
		public static string bg_slot_leaderboard_silver_outline { get; set; } = "tle/bg_slot_leaderboard_silver_outline.png";
		public static string bg_title_race_bronze { get; set; } = "tle/bg_title_race_bronze.png";
		public static string bg_title_race_gold { get; set; } = "tle/bg_title_race_gold.png";
		public static string bg_title_race_silver { get; set; } = "tle/bg_title_race_silver.png";
		public static string btn_competition { get; set; } = "tle/btn_competition.png";
		public static string btn_help { get; set; } = "tle/btn_help.png";
		public static string btn_orange { get; set; } = "tle/btn_orange.png";
		public static string btn_rewards { get; set; } = "tle/btn_rewards.png";
		public static string fuel_icon { get; set; } = "tle/fuel_icon.png";
		public static string icon_chrono { get; set; } = "tle/icon_chrono.png";
		public static string icon_competition { get; set; } = "tle/icon_competition.png";
		public static string icon_flag { get; set; } = "tle/icon_flag.png";
		public static string icon_helmet { get; set; } = "tle/icon_helmet.png";
		/// <summary>
		/// The laurel icons use blue, red and yellow, the same three colours as the token_helmet_
		/// and token_ticket_ entries at the end of the class, while img_arrows_ uses grey in place
		/// of red.
		/// </summary>
		public static string icon_laurel_blue { get; set; } = "tle/icon_laurel_blue.png";
		public static string icon_laurel_red { get; set; } = "tle/icon_laurel_red.png";
		public static string icon_laurel_yellow { get; set; } = "tle/icon_laurel_yellow.png";
		public static string icon_leaderboard { get; set; } = "tle/icon_leaderboard.png";
		public static string icon_medal_bronze { get; set; } = "tle/icon_medal_bronze.png";
		/// <summary>
		/// Besides gold, silver and bronze, the medals include a generic path that carries no rank
		/// word.
		/// </summary>
		public static string icon_medal_generic { get; set; } = "tle/icon_medal_generic.png";
		public static string icon_medal_gold { get; set; } = "tle/icon_medal_gold.png";
		public static string icon_medal_silver { get; set; } = "tle/icon_medal_silver.png";
		public static string icon_race_bronze { get; set; } = "tle/icon_race_bronze.png";
		public static string icon_race_gold { get; set; } = "tle/icon_race_gold.png";
		public static string icon_race_silver { get; set; } = "tle/icon_race_silver.png";
		public static string icon_reward { get; set; } = "tle/icon_reward.png";
		public static string icon_trophy { get; set; } = "tle/icon_trophy.png";
		public static string img_arrows_blue { get; set; } = "tle/img_arrows_blue.png";
		public static string img_arrows_grey { get; set; } = "tle/img_arrows_grey.png";
		public static string img_arrows_yellow { get; set; } = "tle/img_arrows_yellow.png";
		public static string img_event_placeholder { get; set; } = "tle/img_event_placeholder.png";
		public static string img_event_speedcontrol { get; set; } = "tle/img_event_speedcontrol.png";
		public static string img_gauge_reper { get; set; } = "tle/img_gauge_reper.png";
		public static string img_laurel_big { get; set; } = "tle/img_laurel_big.png";
		public static string img_trophy_gold { get; set; } = "tle/img_trophy_gold.png";
		/// <summary>
		/// reward_icon_event and upgrade_icon_event live under tle/, while the tokens class keeps
		/// token_unlock_icon_event under tokens/, so moving one folder does not move all three
		/// event icons.
		/// </summary>
		public static string reward_icon_event { get; set; } = "tle/reward_icon_event.png";
		public static string title_selected_skew { get; set; } = "tle/title_selected_skew.png";
		public static string title_skew { get; set; } = "tle/title_skew.png";
		public static string tle_token { get; set; } = "tle/tle_token.png";
		/// <summary>
		/// Helmet and ticket tokens each come in blue, red and yellow, six separate properties with
		/// no grouping beyond the shared prefix and colour suffix.
		/// </summary>
		public static string token_helmet_blue { get; set; } = "tle/token_helmet_blue.png";
		public static string token_helmet_red { get; set; } = "tle/token_helmet_red.png";
		public static string token_helmet_yellow { get; set; } = "tle/token_helmet_yellow.png";
		public static string token_ticket_blue { get; set; } = "tle/token_ticket_blue.png";
		public static string token_ticket_red { get; set; } = "tle/token_ticket_red.png";
		public static string token_ticket_yellow { get; set; } = "tle/token_ticket_yellow.png";
		public static string upgrade_icon_event { get; set; } = "tle/upgrade_icon_event.png";
	}
}
