/*
 * Exposes the racing screens' image paths as static string properties, one per image, each
 * relative to a "racing" folder and ending in ".png". The values are static, so the whole program
 * shares one copy. The public setters let any code point an image at another file, and every later
 * read then sees the new path. Nothing here loads or checks the files, so a wrong path only shows
 * up where a caller uses it.
 */
namespace UserInterface.Assets
{
    /// <summary>
    /// Holds the relative paths of the racing screen images (race selection, career, pedals, pause).
    /// </summary>
    public class racing
    {
        /// <summary>
        /// The constructor does nothing. Every member is static, so an instance carries no state
        /// and callers read the paths through the type name.
        /// </summary>
        public racing()
        {
        }

        /// <summary>
        /// Every default path is "racing/" plus the property name plus ".png", as in the other asset
        /// classes.
        /// </summary>
        public static string arrow_circle_flag_career { get; set; } = "racing/arrow_circle_flag_career.png";
        /// <summary>
        /// A setter accepts any string, null included, with no check. The new value replaces the
        /// default for every reader until it is set again or the process restarts.
        /// </summary>
        public static string audi { get; set; } = "racing/audi.png";
        public static string auto_icon { get; set; } = "racing/auto_icon.png";
        public static string background_pedal { get; set; } = "racing/background_pedal.png";
        public static string bg_car_class { get; set; } = "racing/bg_car_class.png";
        public static string bg_career_raceinfo { get; set; } = "racing/bg_career_raceinfo.png";
        public static string bg_carselection_extend { get; set; } = "racing/bg_carselection_extend.png";
        public static string bg_carselection_lockedslot { get; set; } = "racing/bg_carselection_lockedslot.png";
        public static string bg_carselection_slot { get; set; } = "racing/bg_carselection_slot.png";
        public static string bg_carselection_small_lockedslot { get; set; } = "racing/bg_carselection_small_lockedslot.png";
        public static string bg_carselection_small_slot { get; set; } = "racing/bg_carselection_small_slot.png";
        public static string bg_chapter_locked { get; set; } = "racing/bg_chapter_locked.png";
        public static string bg_clearedrace { get; set; } = "racing/bg_clearedrace.png";
        public static string bg_currentrace { get; set; } = "racing/bg_currentrace.png";
        public static string bg_nextrace { get; set; } = "racing/bg_nextrace.png";
        public static string bg_race { get; set; } = "racing/bg_race.png";
        public static string big_circle_flag_career { get; set; } = "racing/big_circle_flag_career.png";
        public static string board_bottom { get; set; } = "racing/board_bottom.png";
        public static string board_top { get; set; } = "racing/board_top.png";
        public static string border_button { get; set; } = "racing/border_button.png";
        public static string border_pedal_button { get; set; } = "racing/border_pedal_button.png";
        /// <summary>
        /// Pairs such as button and button_on are separate files. Changing one path leaves the
        /// other as it was.
        /// </summary>
        public static string button { get; set; } = "racing/button.png";
        public static string button_chapter_selector { get; set; } = "racing/button_chapter_selector.png";
        public static string button_on { get; set; } = "racing/button_on.png";
        public static string chapter_locked { get; set; } = "racing/chapter_locked.png";
        public static string chapter_selected { get; set; } = "racing/chapter_selected.png";
        public static string chapter_unlocked { get; set; } = "racing/chapter_unlocked.png";
        /// <summary>
        /// gas_pedal1, gas_pedal2 and gas_pedalA are three distinct files. The suffix is part of
        /// each file name, not an index computed anywhere here.
        /// </summary>
        public static string gas_pedal1 { get; set; } = "racing/gas_pedal1.png";
        public static string gas_pedal2 { get; set; } = "racing/gas_pedal2.png";
        public static string gas_pedalA { get; set; } = "racing/gas_pedalA.png";
        public static string gas_pedal_glow { get; set; } = "racing/gas_pedal_glow.png";
        public static string icn_tickingclock { get; set; } = "racing/icn_tickingclock.png";
        public static string icon_bossrace { get; set; } = "racing/icon_bossrace.png";
        public static string icon_catchup { get; set; } = "racing/icon_catchup.png";
        public static string icon_classicrace { get; set; } = "racing/icon_classicrace.png";
        public static string icon_tutorialrace { get; set; } = "racing/icon_tutorialrace.png";
        public static string img_forest { get; set; } = "racing/img_forest.png";
        public static string mitsubishi_eclipse { get; set; } = "racing/mitsubishi_eclipse.png";
        public static string mitsubishi_lancer_evo { get; set; } = "racing/mitsubishi_lancer_evo.png";
        public static string nissan_skyline_gtr { get; set; } = "racing/nissan_skyline_gtr.png";
        public static string pause_border_button { get; set; } = "racing/pause_border_button.png";
        public static string pause_button { get; set; } = "racing/pause_button.png";
        public static string pause_icon { get; set; } = "racing/pause_icon.png";
        public static string pedal_button { get; set; } = "racing/pedal_button.png";
        public static string pulse_pedal { get; set; } = "racing/pulse_pedal.png";
        /// <summary>
        /// The property and the path share the spelling "pratice". Renaming only the property keeps
        /// loading the same file, while editing only the string makes it point at a file with the
        /// new name.
        /// </summary>
        public static string racing_free_pratice { get; set; } = "racing/racing_free_pratice.png";
        public static string racing_locked { get; set; } = "racing/racing_locked.png";
        public static string racing_selected { get; set; } = "racing/racing_selected.png";
        public static string racing_unlocked { get; set; } = "racing/racing_unlocked.png";
        public static string recommended_pr_box { get; set; } = "racing/recommended_pr_box.png";
        public static string reward_bg_career { get; set; } = "racing/reward_bg_career.png";
        public static string reward_bg_claim_career { get; set; } = "racing/reward_bg_claim_career.png";
        public static string reward_bg_selected_career { get; set; } = "racing/reward_bg_selected_career.png";
        public static string selected_slot { get; set; } = "racing/selected_slot.png";
        public static string separator { get; set; } = "racing/separator.png";
        public static string small_circle_flag_career { get; set; } = "racing/small_circle_flag_career.png";
        /// <summary>
        /// track_01 has the number in both the property name and the file name. No other track path
        /// is derived from it.
        /// </summary>
        public static string track_01 { get; set; } = "racing/track_01.png";
        /// <summary>
        /// trophycollect_off and trophycollect_on are independent paths, so a caller switching
        /// between the two states reads two properties.
        /// </summary>
        public static string trophycollect_off { get; set; } = "racing/trophycollect_off.png";
        public static string trophycollect_on { get; set; } = "racing/trophycollect_on.png";
    }
}
