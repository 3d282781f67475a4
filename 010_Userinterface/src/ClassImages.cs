/*
 * Holds the relative file paths of user interface images as static string properties, grouped into
 * one class per image folder, so callers can write Assets.settings.bg_on instead of repeating the
 * literal "settings/bg_on.png". Each class name matches the first folder of its paths, and most
 * property names are the file name without ".png", with characters an identifier cannot hold
 * turned into underscores. The properties share no state: each holds its own string, set by its
 * initializer before the class's properties are first read. Every setter is public, so any code
 * can swap a path at run time, and every later read of that property returns the new value.
 */
namespace UserInterface
{
    namespace Assets
    {
        /// <summary>
        /// A single path in the "production_center/" folder. The classes here are not static, so
        /// they can be instantiated, but an instance has nothing of its own to read; callers go
        /// through the class name.
        /// </summary>
        public class production_center
        {
            /// <summary>
            /// Each entry is an auto-property with an initializer, not a const, so the value is
            /// read at run time rather than baked into callers, and a public set means later code
            /// can point it at another file without rebuilding the code that reads it.
            /// </summary>
            static public string bg_selected { get; set; } = "production_center/bg_selected.png";

        }
        /// <summary>
        /// Paths under "settings/". Several entries come as pairs of one image and its variant, and
        /// the code that draws a control picks one member of the pair by its own state.
        /// </summary>
        public class settings
        {
            /// <summary>
            /// The "_selected" entry and the plain entry below it are two separate files; nothing
            /// here links them, so renaming one file means updating only its own string.
            /// </summary>
            static public string bg_language_choice_selected { get; set; } = "settings/bg_language_choice_selected.png";
            static public string bg_language_choice { get; set; } = "settings/bg_language_choice.png";
            static public string bg_language_setting { get; set; } = "settings/bg_language_setting.png";
            /// <summary>
            /// A distinct file whose name differs from the previous entry only by a trailing digit,
            /// so the property name keeps the digit as it stands.
            /// </summary>
            static public string bg_language_setting2 { get; set; } = "settings/bg_language_setting2.png";
            /// <summary>
            /// An on/off pair: bg_on and bg_off hold two different files, and a caller showing a
            /// toggle must choose between them itself.
            /// </summary>
            static public string bg_on { get; set; } = "settings/bg_on.png";
            static public string bg_off { get; set; } = "settings/bg_off.png";
            static public string bg_btn { get; set; } = "settings/bg_btn.png";
            static public string facebook_icon { get; set; } = "settings/facebook_icon.png";
            static public string button { get; set; } = "settings/button.png";
            /// <summary>
            /// Three separate images, the bar, its back and its button, each reached through its
            /// own property rather than one combined image.
            /// </summary>
            static public string slidebar { get; set; } = "settings/slidebar.png";
            static public string slidebar_back { get; set; } = "settings/slidebar_back.png";
            static public string slidebar_button { get; set; } = "settings/slidebar_button.png";
            /// <summary>
            /// Another two-state pair, tickbox and tickbox_off, where the plain name is the
            /// counterpart of the "_off" file.
            /// </summary>
            static public string tickbox { get; set; } = "settings/tickbox.png";
            static public string tickbox_off { get; set; } = "settings/tickbox_off.png";

        }
        /// <summary>
        /// Paths under "showroom/", one per file, each named after its file.
        /// </summary>
        public class showroom
        {
            static public string camera { get; set; } = "showroom/camera.png";
            static public string list { get; set; } = "showroom/list.png";
            static public string next { get; set; } = "showroom/next.png";
            static public string previous { get; set; } = "showroom/previous.png";
            static public string skip { get; set; } = "showroom/skip.png";

        }
        /// <summary>
        /// Paths under "specializations/". Prefixes in the file names, such as "btn_", "icn_",
        /// "img_" and "mfx_", carry through to the property names unchanged, so they sort together
        /// when listed.
        /// </summary>
        public class specializations
        {
            static public string background_main { get; set; } = "specializations/background_main.png";
            static public string background_top { get; set; } = "specializations/background_top.png";
            static public string background_top_shadow { get; set; } = "specializations/background_top_shadow.png";
            static public string bg_research_shadow { get; set; } = "specializations/bg_research_shadow.png";
            static public string bg_toast { get; set; } = "specializations/bg_toast.png";
            /// <summary>
            /// Regular and "_small" sizes of the same button colour are separate files, so a caller
            /// needing the other size reads the other property.
            /// </summary>
            static public string btn_green { get; set; } = "specializations/btn_green.png";
            static public string btn_green_small { get; set; } = "specializations/btn_green_small.png";
            static public string btn_grey { get; set; } = "specializations/btn_grey.png";
            static public string btn_grey_small { get; set; } = "specializations/btn_grey_small.png";
            static public string details_gradient { get; set; } = "specializations/details_gradient.png";
            static public string grid_texture { get; set; } = "specializations/grid_texture.png";
            static public string icn_arrow_toast { get; set; } = "specializations/icn_arrow_toast.png";
            static public string icn_completed { get; set; } = "specializations/icn_completed.png";
            static public string img_filter_completed { get; set; } = "specializations/img_filter_completed.png";
            /// <summary>
            /// The file name holds spaces and a hyphen, which an identifier cannot, so each becomes
            /// an underscore: "img_placeholder - Copie" turns into img_placeholder___Copie with
            /// three underscores, while the string keeps the real name with its spaces.
            /// </summary>
            static public string img_placeholder___Copie { get; set; } = "specializations/img_placeholder - Copie.png";
            /// <summary>
            /// A numbered series from 1 to 4 kept as four separate properties, not an array, so
            /// code that picks one by number must map the number to the property itself.
            /// </summary>
            static public string img_project_car_1 { get; set; } = "specializations/img_project_car_1.png";
            static public string img_project_car_2 { get; set; } = "specializations/img_project_car_2.png";
            static public string img_project_car_3 { get; set; } = "specializations/img_project_car_3.png";
            static public string img_project_car_4 { get; set; } = "specializations/img_project_car_4.png";
            /// <summary>
            /// The "mfx_" files below are listed one per property, with no grouping beyond the
            /// shared prefix in their names.
            /// </summary>
            static public string mfx_checkmark_completion { get; set; } = "specializations/mfx_checkmark_completion.png";
            static public string mfx_circle_completion { get; set; } = "specializations/mfx_circle_completion.png";
            static public string mfx_glow_completion { get; set; } = "specializations/mfx_glow_completion.png";
            static public string mfx_half_circle_completion { get; set; } = "specializations/mfx_half_circle_completion.png";
            static public string mfx_lensflare_Circle_green { get; set; } = "specializations/mfx_lensflare_Circle_green.png";
            static public string mfx_lensflare_green { get; set; } = "specializations/mfx_lensflare_green.png";
            static public string pictureslot_gradient_top { get; set; } = "specializations/pictureslot_gradient_top.png";
            static public string separator_horizontal { get; set; } = "specializations/separator_horizontal.png";
            static public string separator_vertical { get; set; } = "specializations/separator_vertical.png";
            /// <summary>
            /// A completed/incomplete pair of square images, each its own property.
            /// </summary>
            static public string square_completed { get; set; } = "specializations/square_completed.png";
            static public string square_incomplete { get; set; } = "specializations/square_incomplete.png";
            static public string top_bar_gradient { get; set; } = "specializations/top_bar_gradient.png";
            static public string whitebar { get; set; } = "specializations/whitebar.png";

        }
        /// <summary>
        /// Paths under "speed_control/", including a deeper "speed_control/minimaps/" folder at the
        /// end of the class; the class name still matches the first folder of every path here.
        /// </summary>
        public class speed_control
        {
            /// <summary>
            /// The same property name bg_info also exists in garage, but with a path in another
            /// folder, so the class qualifier decides which file is meant.
            /// </summary>
            static public string bg_info { get; set; } = "speed_control/bg_info.png";
            /// <summary>
            /// Mixed-case file names such as "ButtonThin.png" are kept exactly in the strings, and
            /// the property names copy that case, unlike the lowercase names elsewhere.
            /// </summary>
            static public string ButtonThin { get; set; } = "speed_control/ButtonThin.png";
            static public string CheapVignette { get; set; } = "speed_control/CheapVignette.png";
            static public string close_button { get; set; } = "speed_control/close_button.png";
            static public string flagTarget_bg { get; set; } = "speed_control/flagTarget_bg.png";
            static public string flag_icon { get; set; } = "speed_control/flag_icon.png";
            static public string LapCounter { get; set; } = "speed_control/LapCounter.png";
            static public string lap_bg { get; set; } = "speed_control/lap_bg.png";
            static public string minimap_point { get; set; } = "speed_control/minimap_point.png";
            static public string pause_button { get; set; } = "speed_control/pause_button.png";
            static public string position_bg { get; set; } = "speed_control/position_bg.png";
            static public string progress_bg { get; set; } = "speed_control/progress_bg.png";
            static public string RpmCircleSpdmt2 { get; set; } = "speed_control/RpmCircleSpdmt2.png";
            static public string Rpmmeter { get; set; } = "speed_control/Rpmmeter.png";
            static public string Rpmmeter_Needle { get; set; } = "speed_control/Rpmmeter_Needle.png";
            static public string Speedometer { get; set; } = "speed_control/Speedometer.png";
            static public string SpeedometerCircle { get; set; } = "speed_control/SpeedometerCircle.png";
            static public string SpeedometerCircle2 { get; set; } = "speed_control/SpeedometerCircle2.png";
            /// <summary>
            /// Speedometer_2 and Speedometer_2_Needle are separate files, as are Rpmmeter and
            /// Rpmmeter_Needle, so a dial and its needle are loaded through two properties.
            /// </summary>
            static public string Speedometer_2 { get; set; } = "speed_control/Speedometer_2.png";
            static public string Speedometer_2_Needle { get; set; } = "speed_control/Speedometer_2_Needle.png";
            static public string speed_bg { get; set; } = "speed_control/speed_bg.png";
            static public string speed_control_billboards { get; set; } = "speed_control/speed_control_billboards.png";
            static public string speed_control_helmet_shop { get; set; } = "speed_control/speed_control_helmet_shop.png";
            static public string speed_control_race { get; set; } = "speed_control/speed_control_race.png";
            static public string SquareItems { get; set; } = "speed_control/SquareItems.png";
            static public string targetTime_bg { get; set; } = "speed_control/targetTime_bg.png";
            static public string totalTime_bg { get; set; } = "speed_control/totalTime_bg.png";
            static public string vignette { get; set; } = "speed_control/vignette.png";
            static public string WarningSigns { get; set; } = "speed_control/WarningSigns.png";
            /// <summary>
            /// Four separate files whose names differ only in their number, listed here with 100
            /// first and 25, 50 and 75 after it; source order has no effect, since each is reached
            /// by name.
            /// </summary>
            static public string warning_100 { get; set; } = "speed_control/warning_100.png";
            static public string warning_25 { get; set; } = "speed_control/warning_25.png";
            static public string warning_50 { get; set; } = "speed_control/warning_50.png";
            static public string warning_75 { get; set; } = "speed_control/warning_75.png";
            /// <summary>
            /// The minimap file names hold hyphens, which become underscores in the property names:
            /// "Easy_Long_1_0-96_0-48.png" gives Easy_Long_1_0_96_0_48. Since both hyphen and
            /// underscore map to underscore, the property name alone does not show where the file
            /// had a hyphen; the string does.
            /// </summary>
            static public string Easy_Long_1_0_96_0_48 { get; set; } = "speed_control/minimaps/Easy_Long_1_0-96_0-48.png";
            static public string Easy_Medium_1_0_32_0_70 { get; set; } = "speed_control/minimaps/Easy_Medium_1_0-32_0-70.png";
            static public string Easy_Medium_2_0_52_0_27 { get; set; } = "speed_control/minimaps/Easy_Medium_2_0-52_0-27.png";
            static public string Easy_Medium_3_0_54_0_67 { get; set; } = "speed_control/minimaps/Easy_Medium_3_0-54_0-67.png";
            static public string Easy_Short_1_0_74_0_63 { get; set; } = "speed_control/minimaps/Easy_Short_1_0-74_0-63.png";
            static public string Hard_Long_1_0_73_0_60 { get; set; } = "speed_control/minimaps/Hard_Long_1_0-73_0-60.png";
            static public string Hard_Short_1_0_55_0_67 { get; set; } = "speed_control/minimaps/Hard_Short_1_0-55_0-67.png";
            static public string Medium_Long_1_0_68_0_67 { get; set; } = "speed_control/minimaps/Medium_Long_1_0-68_0-67.png";
            static public string Medium_Medium_1_0_49_0_34 { get; set; } = "speed_control/minimaps/Medium_Medium_1_0-49_0-34.png";
            static public string Medium_Short_1_0_69_0_48 { get; set; } = "speed_control/minimaps/Medium_Short_1_0-69_0-48.png";
        }
        /// <summary>
        /// Paths under "traffic_interaction/". Several files come in a plain and a "_good" form,
        /// each with its own property.
        /// </summary>
        public class traffic_interaction
        {
            static public string gradient_mask { get; set; } = "traffic_interaction/gradient_mask.png";
            /// <summary>
            /// icn_garage and icn_garage_good are two files; the same plain/"_good" pairing repeats
            /// for icn_trade and notification_bubble below.
            /// </summary>
            static public string icn_garage { get; set; } = "traffic_interaction/icn_garage.png";
            static public string icn_garage_good { get; set; } = "traffic_interaction/icn_garage_good.png";
            static public string icn_hint { get; set; } = "traffic_interaction/icn_hint.png";
            static public string icn_reward { get; set; } = "traffic_interaction/icn_reward.png";
            static public string icn_trade { get; set; } = "traffic_interaction/icn_trade.png";
            static public string icn_trade_good { get; set; } = "traffic_interaction/icn_trade_good.png";
            static public string notification_bubble { get; set; } = "traffic_interaction/notification_bubble.png";
            static public string notification_bubble_good { get; set; } = "traffic_interaction/notification_bubble_good.png";
            static public string requirement_bg { get; set; } = "traffic_interaction/requirement_bg.png";

        }
        /// <summary>
        /// Paths under "trials/". The spelling "gradiant" in the two background names matches the
        /// file names, and changing one without the other would break the lookup.
        /// </summary>
        public class trials
        {
            static public string background_bottomgradiant { get; set; } = "trials/background_bottomgradiant.png";
            static public string background_topgradiant { get; set; } = "trials/background_topgradiant.png";
            static public string glow_reward { get; set; } = "trials/glow_reward.png";
            static public string glow_reward_square { get; set; } = "trials/glow_reward_square.png";
            static public string background_popupreward { get; set; } = "trials/background_popupreward.png";
            static public string footer_bg { get; set; } = "trials/footer_bg.png";
        }
        /// <summary>
        /// Paths under "tutorial/", except arrow, which points into another folder tree.
        /// </summary>
        public class tutorial
        {
            static public string avatar_henry { get; set; } = "tutorial/avatar_henry.png";
            /// <summary>
            /// Unlike the other entries, the property name here is not the file name: arrow reads
            /// "newUIAssets/icons/tuto_arrow.png", outside the "tutorial/" folder, so moving the
            /// tutorial folder does not move this image.
            /// </summary>
            static public string arrow { get; set; } = "newUIAssets/icons/tuto_arrow.png";
            /// <summary>
            /// The all-uppercase names are files apart from the "menuchar_" and "profiletoken_"
            /// files with the same word in lowercase; each of the three forms has its own property
            /// and path.
            /// </summary>
            static public string ELI { get; set; } = "tutorial/ELI.png";
            static public string GIORGETTO { get; set; } = "tutorial/GIORGETTO.png";
            static public string HENRY { get; set; } = "tutorial/HENRY.png";
            static public string MEHDI { get; set; } = "tutorial/MEHDI.png";
            /// <summary>
            /// A "menuchar_" name may have more than one variant, as with a plain file and its
            /// "_vacation" form, and a "full" suffix elsewhere marks a further separate file.
            /// </summary>
            static public string menuchar_earl { get; set; } = "tutorial/menuchar_earl.png";
            static public string menuchar_earl_vacation { get; set; } = "tutorial/menuchar_earl_vacation.png";
            static public string menuchar_eli { get; set; } = "tutorial/menuchar_eli.png";
            static public string menuchar_giorgetto { get; set; } = "tutorial/menuchar_giorgetto.png";
            static public string menuchar_gwen { get; set; } = "tutorial/menuchar_gwen.png";
            static public string menuchar_gwenfull { get; set; } = "tutorial/menuchar_gwenfull.png";
            static public string menuchar_henry { get; set; } = "tutorial/menuchar_henry.png";
            static public string menuchar_mehdi { get; set; } = "tutorial/menuchar_mehdi.png";
            static public string menuchar_nikki { get; set; } = "tutorial/menuchar_nikki.png";
            static public string menuchar_pauline { get; set; } = "tutorial/menuchar_pauline.png";
            static public string menuchar_soichiro { get; set; } = "tutorial/menuchar_soichiro.png";
            static public string NIKKI { get; set; } = "tutorial/NIKKI.png";
            static public string PAULINE { get; set; } = "tutorial/PAULINE.png";
            static public string pointe { get; set; } = "tutorial/pointe.png";
            static public string profiletoken_earl { get; set; } = "tutorial/profiletoken_earl.png";
            static public string profiletoken_gwen { get; set; } = "tutorial/profiletoken_gwen.png";
            static public string profiletoken_henry { get; set; } = "tutorial/profiletoken_henry.png";
            static public string SOICHIRO { get; set; } = "tutorial/SOICHIRO.png";
            static public string todo_button { get; set; } = "tutorial/todo_button.png";
            static public string todo_checkbox { get; set; } = "tutorial/todo_checkbox.png";
            static public string todo_reward { get; set; } = "tutorial/todo_reward.png";
            static public string ZOE { get; set; } = "tutorial/ZOE.png";
        }
        /// <summary>
        /// Paths under "unlock_popup/", mostly "_background" and "_foreground" images, each its own
        /// file.
        /// </summary>
        public class unlock_popup
        {
            static public string achievements_background { get; set; } = "unlock_popup/achievements_background.png";
            static public string boat_orders_background { get; set; } = "unlock_popup/boat_orders_background.png";
            static public string circle3D { get; set; } = "unlock_popup/circle3D.png";
            static public string crew_competition_background { get; set; } = "unlock_popup/crew_competition_background.png";
            /// <summary>
            /// A foreground image listed apart from the backgrounds; nothing here pairs it with any
            /// one background.
            /// </summary>
            static public string empty_foreground { get; set; } = "unlock_popup/empty_foreground.png";
            static public string events_background { get; set; } = "unlock_popup/events_background.png";
            static public string icon_lockglow { get; set; } = "unlock_popup/icon_lockglow.png";
            static public string magazine_background { get; set; } = "unlock_popup/magazine_background.png";
            static public string race_background { get; set; } = "unlock_popup/race_background.png";
            static public string race_foreground { get; set; } = "unlock_popup/race_foreground.png";
            static public string race_plaque { get; set; } = "unlock_popup/race_plaque.png";
            /// <summary>
            /// slider_fill and slider_glow are two separate images read through their own
            /// properties.
            /// </summary>
            static public string slider_fill { get; set; } = "unlock_popup/slider_fill.png";
            static public string slider_glow { get; set; } = "unlock_popup/slider_glow.png";
            static public string trading_background { get; set; } = "unlock_popup/trading_background.png";
            static public string truck_orders_background { get; set; } = "unlock_popup/truck_orders_background.png";
        }
        /// <summary>
        /// Paths under "levelup/", one file per property.
        /// </summary>
        public class levelup
        {
            static public string img_level_big { get; set; } = "levelup/img_level_big.png";
            static public string mfx_glow_level { get; set; } = "levelup/mfx_glow_level.png";
            static public string mfx_glow_levelup { get; set; } = "levelup/mfx_glow_levelup.png";
            static public string mfx_glow_slot { get; set; } = "levelup/mfx_glow_slot.png";
            static public string mfx_lensflare_purple { get; set; } = "levelup/mfx_lensflare_purple.png";
            static public string mfx_ray_blue { get; set; } = "levelup/mfx_ray_blue.png";

        }
        /// <summary>
        /// Paths under "garage/". These include bg_info, which shares its name with
        /// speed_control.bg_info but points to this folder's file.
        /// </summary>
        public class garage
        {
            /// <summary>
            /// The "bg_cars_" entries are separate files, one per name suffix; the combined
            /// "not_selected_ready" form sits at the end of the class, which does not change how it
            /// is read.
            /// </summary>
            static public string bg_cars_locked { get; set; } = "garage/bg_cars_locked.png";
            static public string bg_cars_not_selected { get; set; } = "garage/bg_cars_not_selected.png";
            static public string bg_cars_ready { get; set; } = "garage/bg_cars_ready.png";
            static public string bg_cars_selected { get; set; } = "garage/bg_cars_selected.png";
            static public string bg_info { get; set; } = "garage/bg_info.png";
            static public string bg_popupinfo { get; set; } = "garage/bg_popupinfo.png";
            static public string bg_requirement { get; set; } = "garage/bg_requirement.png";
            static public string btn_cancel_request { get; set; } = "garage/btn_cancel_request.png";
            static public string btn_info { get; set; } = "garage/btn_info.png";
            static public string btn_service { get; set; } = "garage/btn_service.png";
            static public string closed_bubble { get; set; } = "garage/closed_bubble.png";
            static public string emote_completed { get; set; } = "garage/emote_completed.png";
            static public string emote_cool { get; set; } = "garage/emote_cool.png";
            static public string emote_frustrated { get; set; } = "garage/emote_frustrated.png";
            /// <summary>
            /// The "emote_f_" files sit beside the "emote_" files of the same name, as separate
            /// images with their own properties.
            /// </summary>
            static public string emote_f_frustrated { get; set; } = "garage/emote_f_frustrated.png";
            static public string emote_f_happy { get; set; } = "garage/emote_f_happy.png";
            static public string emote_happy { get; set; } = "garage/emote_happy.png";
            static public string emote_needservicing { get; set; } = "garage/emote_needservicing.png";
            static public string emote_rejected { get; set; } = "garage/emote_rejected.png";
            static public string Garage_Info { get; set; } = "garage/Garage_Info.png";
            static public string Garage_requirements { get; set; } = "garage/Garage_requirements.png";
            static public string gradient_in_progress { get; set; } = "garage/gradient_in_progress.png";
            static public string icn_cancel_request { get; set; } = "garage/icn_cancel_request.png";
            static public string icn_checkmark_selected { get; set; } = "garage/icn_checkmark_selected.png";
            static public string icn_home { get; set; } = "garage/icn_home.png";
            static public string icon_accelerate_skip { get; set; } = "garage/icon_accelerate_skip.png";
            /// <summary>
            /// The "orders_customer_" series keeps one property per file, each named with the
            /// file's suffix, so adding a new file means adding a new property here by hand.
            /// </summary>
            static public string orders_customer_ashley { get; set; } = "garage/orders_customer_ashley.png";
            static public string orders_customer_chris { get; set; } = "garage/orders_customer_chris.png";
            static public string orders_customer_dave { get; set; } = "garage/orders_customer_dave.png";
            static public string orders_customer_donald { get; set; } = "garage/orders_customer_donald.png";
            static public string orders_customer_eustace { get; set; } = "garage/orders_customer_eustace.png";
            static public string orders_customer_gilbert { get; set; } = "garage/orders_customer_gilbert.png";
            static public string orders_customer_gordon { get; set; } = "garage/orders_customer_gordon.png";
            static public string orders_customer_john { get; set; } = "garage/orders_customer_john.png";
            static public string orders_customer_kim { get; set; } = "garage/orders_customer_kim.png";
            static public string orders_customer_lamar { get; set; } = "garage/orders_customer_lamar.png";
            static public string orders_customer_shiro { get; set; } = "garage/orders_customer_shiro.png";
            static public string orders_customer_tony { get; set; } = "garage/orders_customer_tony.png";
            static public string orders_customer_tutorial { get; set; } = "garage/orders_customer_tutorial.png";
            static public string orders_customer_tyrone { get; set; } = "garage/orders_customer_tyrone.png";
            /// <summary>
            /// Listed after the customer series, apart from the other "bg_cars_" entries, yet it is
            /// a path like any other in the class and is read only by name.
            /// </summary>
            static public string bg_cars_not_selected_ready { get; set; } = "garage/bg_cars_not_selected_ready.png";
        }
        /// <summary>
        /// Paths under "market/". Slot backgrounds come in several separate forms, such as sold and
        /// sold_locked, each with its own file.
        /// </summary>
        public class market
        {
            static public string bg_edit_right { get; set; } = "market/bg_edit_right.png";
            static public string bg_footer_friend { get; set; } = "market/bg_footer_friend.png";
            static public string bg_footer_player { get; set; } = "market/bg_footer_player.png";
            static public string bg_market { get; set; } = "market/bg_market.png";
            /// <summary>
            /// A second market background file beside bg_market, held in its own property; callers
            /// choose between them by name.
            /// </summary>
            static public string bg_market_test { get; set; } = "market/bg_market_test.png";
            static public string bg_slot_basic { get; set; } = "market/bg_slot_basic.png";
            static public string bg_slot_create { get; set; } = "market/bg_slot_create.png";
            static public string bg_slot_facebook { get; set; } = "market/bg_slot_facebook.png";
            static public string bg_slot_locked { get; set; } = "market/bg_slot_locked.png";
            /// <summary>
            /// bg_slot_sold and bg_slot_sold_locked are two files, and the caller must pick the one
            /// that fits the slot's state.
            /// </summary>
            static public string bg_slot_sold { get; set; } = "market/bg_slot_sold.png";
            static public string bg_slot_sold_locked { get; set; } = "market/bg_slot_sold_locked.png";
            static public string bg_token_selected { get; set; } = "market/bg_token_selected.png";
            static public string icon_add { get; set; } = "market/icon_add.png";
            static public string icon_advertized { get; set; } = "market/icon_advertized.png";
            static public string icon_advertized_missing { get; set; } = "market/icon_advertized_missing.png";
            static public string icon_create { get; set; } = "market/icon_create.png";
            static public string icon_market { get; set; } = "market/icon_market.png";
            static public string img_arrow_slider { get; set; } = "market/img_arrow_slider.png";
            static public string img_facebook_friends { get; set; } = "market/img_facebook_friends.png";

        }
        /// <summary>
        /// Paths under "magazine/". The button files have "_visited" variants kept as separate
        /// properties.
        /// </summary>
        public class magazine
        {
            static public string bg_cover_back_magazine { get; set; } = "magazine/bg_cover_back_magazine.png";
            static public string bg_cover_magazine { get; set; } = "magazine/bg_cover_magazine.png";
            static public string bg_page_magazine { get; set; } = "magazine/bg_page_magazine.png";
            static public string bg_page_magazine_left { get; set; } = "magazine/bg_page_magazine_left.png";
            static public string bg_page_magazine_right { get; set; } = "magazine/bg_page_magazine_right.png";
            static public string bg_slot_magazine { get; set; } = "magazine/bg_slot_magazine.png";
            static public string bg_slot_offer { get; set; } = "magazine/bg_slot_offer.png";
            static public string bg_slot_offer2 { get; set; } = "magazine/bg_slot_offer2.png";
            static public string btn_close_magazine { get; set; } = "magazine/btn_close_magazine.png";
            static public string btn_magazine { get; set; } = "magazine/btn_magazine.png";
            /// <summary>
            /// The single and "_double" buttons each have a plain and a "_visited" file, four
            /// properties in all, so a caller chooses both the size and the visited state.
            /// </summary>
            static public string btn_magazine_double { get; set; } = "magazine/btn_magazine_double.png";
            static public string btn_magazine_double_visited { get; set; } = "magazine/btn_magazine_double_visited.png";
            static public string btn_magazine_visited { get; set; } = "magazine/btn_magazine_visited.png";
            static public string icon_magazine { get; set; } = "magazine/icon_magazine.png";
            static public string img_bar_code { get; set; } = "magazine/img_bar_code.png";
            static public string img_cover_corner_magazine { get; set; } = "magazine/img_cover_corner_magazine.png";
            static public string img_cover_magazine { get; set; } = "magazine/img_cover_magazine.png";
            static public string img_fade_magazine { get; set; } = "magazine/img_fade_magazine.png";
            /// <summary>
            /// The three "img_red_" files are separate images, each reached through its own
            /// property.
            /// </summary>
            static public string img_red_band { get; set; } = "magazine/img_red_band.png";
            static public string img_red_line { get; set; } = "magazine/img_red_line.png";
            static public string img_red_offer { get; set; } = "magazine/img_red_offer.png";

        }
    }
}
