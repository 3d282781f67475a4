/*
 * Holds the relative paths of the login bonus calendar images as static, publicly settable string
 * properties under the login_bonuses folder; reading a property returns its path, and nothing is
 * loaded here.
 */
namespace UserInterface.Assets
{
    public class login_bonuses
    {
        public login_bonuses()
        {
        }

        /// <summary>
        /// The three calendar_day backgrounds differ only by the state word in the name, plain,
        /// claimed or current, and all share the same folder.
        /// </summary>
        public static string calendar_day_bg { get; set; } = "login_bonuses/calendar_day_bg.png";
        public static string calendar_day_claimed_bg { get; set; } = "login_bonuses/calendar_day_claimed_bg.png";
        public static string calendar_day_current_bg { get; set; } = "login_bonuses/calendar_day_current_bg.png";
        public static string calenday_green { get; set; } = "login_bonuses/calenday_green.png";
        public static string calenday_holiday_img_01 { get; set; } = "login_bonuses/calenday_holiday_img_01.png";
        public static string calenday_monthly_img_01 { get; set; } = "login_bonuses/calenday_monthly_img_01.png";
        public static string calenday_reward_glow_epic { get; set; } = "login_bonuses/calenday_reward_glow_epic.png";
        public static string colo_test { get; set; } = "login_bonuses/colo_test.png";
        public static string highlight_calendar { get; set; } = "login_bonuses/highlight_calendar.png";
        public static string higlight_token { get; set; } = "login_bonuses/higlight_token.png";
    }
}
