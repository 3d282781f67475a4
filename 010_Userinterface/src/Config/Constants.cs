/*
 * Holds UI-wide identifiers: currency and item IDs, font names, menu keys, and enums for fonts,
 * style sheets, menu colors and text filters. The `const` strings are inlined into callers at
 * compile time. The static `=>` properties are evaluated on every access, so IDs such as
 * `CURRENCYID_HARD` always reflect the current `ID` of the token type they read. Nothing here
 * holds mutable state.
 */
using static Game.Data.Token;
namespace UserInterface.Config
{
    public class Constants
    {
        public const string HELMET = "performanceparts_ev_sc_helmet_1";
        public const string TICKET = "currencies_ev_sc_ticket_0";
        /// <summary>
        /// Expression-bodied properties, not consts, because `HCToken.ID` and the other token IDs
        /// are not compile-time constants; each read goes through to the token type.
        /// </summary>
        public static string CURRENCYID_HARD => HCToken.ID;
        public static string CURRENCYID_SOFT => SCToken.ID;
        public const string CURRENCYID_PLAYER_XP = "playerxp_xp";
        public const string CURRENCYID_RACE_XP = "currencies_racexp";
        public const string CURRENCYID_TROPHY = "currencies_trophy";
        public static string CURRENCYID_KEYS => KeyToken.ID;
        /// <summary>
        /// These three are string literals exposed as properties rather than consts, so unlike the
        /// consts above they are not baked into calling assemblies.
        /// </summary>
        public static string CURRENCYID_FUEL => "currencies_event_faceoff_fuel";
        public static string CURRENCYID_SE_SCORE => "eventscore_event_faceoff_score";
        public static string CURRENCYID_SE_BPMURCIELAGO => "currencies_bpcurrency_lambo_murcielago";
        public static string TOKEN_UNLOCK_DAILYQUEST_FEATURE => "unlock_dailyquest_feature_01";
        public static string CURRENCYID_BOAT_POINTS => "score_boatorder";
        public static string BLUEPRINT_TOKENS => BlueprintToken.ID;
        public static string BLUEPRINT_CURRENCY => BPCToken.ID;

        /// <summary>
        /// Font names are passed as `FontName` strings to text formats and text fields, as
        /// `TextColors` and `DisplayTextToTexture` do.
        /// </summary>
        public const string MONTSERRAT_REG = "Montserrat-Regular";
        public const string MONTSERRAT_SEMI = "Montserrat-SemiBold";
        public const string MONTSERRAT_BOLD = "Montserrat-Bold";
        public const string MONTSERRAT_EXTRA = "Montserrat-ExtraBold";
        public const string MONTSERRAT_BLACK = "Montserrat-Black";
        public const string OSWALD_REG = "OswaldRegular";
        public const string OSWALD_MED = "OswaldMedium";
        public const string OSWALD_BOLD = "OswaldBold";
        public const string RIFT_MEDIUM = "rift_medium";
        public const string RIFT_DEMI = "rift_demi";
        public const string HIND_SEMIBOLD = "hind_semibold";
        /// <summary>
        /// `MULTILANG_REG` and `RAJDHANI_SEMIBOLD` hold the same string but are separate constants,
        /// so changing one leaves the other as it is.
        /// </summary>
        public const string MULTILANG_REG = "rajdhani_semibold";
        public const string RAJDHANI_SEMIBOLD = "rajdhani_semibold";
        public const string RALEWAY_SEMIBOLD = "Raleway_SemiBoldItalic";
        public const string SAIRA_BOLD_ITALIC = "SairaExtraCondensed-BoldItalic";
        public const string SAIRA_SEMI_BOLD_ITALIC = "SairaExtraCondensed-SemiBoldItalic";
        public const string NOTO_SC_BOLD = "NotoSansCJKsc-Bold";
        public const string NOTO_TC_BOLD = "NotoSansCJKtc-Bold";
        public const string NOTO_JP_BOLD = "NotoSansCJKjp-Bold";
        public const string NOTO_KR_BOLD = "NotoSansCJKkr-Bold";
        public const string NOTO_CONDENSED = "NotoSans-Condensed";

        /// <summary>
        /// Menu keys are plain identifier strings; most share the `menu_` prefix, but the orders,
        /// storage and event-manager keys do not.
        /// </summary>
        public const string MENU_CREW_COMPETITION = "menu_crew_competition";
        public const string MENU_CREW_MAIL = "menu_crew_mail";
        public const string MENU_EVENTS = "menu_events";
        public const string MENU_MAGAZINE = "menu_magazine";
        public const string MENU_PLAYER_MAIL = "menu_player_mail";
        public const string MENU_RACE_CREW = "menu_race_crew";
        public const string MENU_TRADING = "menu_trading";
        public const string SPECIAL_SHOWROOM = "menu_showroom";
        public const string MENU_RACING = "menu_racing";
        public const string MENU_BODYSHOP = "menu_bodyshop_building";
        public const string MENU_RACING_TRIAL = "menu_racing_trial";
        public const string MENU_BLUEPRINT_SHOP = "menu_blueprint_shop";
        public const string MENU_EVENT_FACEOFF_SHOP = "menu_event_faceoff_shop";
        public const string MENU_RACING_CAREER = "menu_racing_career";
        public const string MENU_CAR_CENTER = "menu_car_center";
        public const string MENU_COLLECTIONS = "menu_collections";
        public const string MENU_VIDEO_ADS = "menu_video_ads";
        public const string MENU_ACHIEVEMENT = "menu_achievement";
        public const string MENU_FRIENDS = "menu_friends";
        public const string MENU_CLANS = "menu_clans";
        public const string MENU_ORDERS = "atomic_orders";
        public const string MENU_BOAT_ORDERS = "timedmodular_boat_orders";
        public const string STORAGE_RAWMATERIAL_STORAGE = "storage_rawmaterial_storage";
        public const string STORAGE_PRODUCTS_STORAGE = "storage_products_storage";
        public const string MENU_LEAGUE = "menu_league";
        public const string MENU_GOALS = "menu_goals";
        public const string MENU_EVENT = "menu_event";
        public const string MENU_EVENT_MANAGER = "event_manager";
        public const string MENU_CALENDAR = "menu_calendar";
        public const string MENU_TROPHY_LEADERBOARD = "menu_trophy_leaderboard";
        public const string MENU_EVENT_BILLBOARD1 = "menu_event_billboard1";
        public const string MENU_EVENT_BILLBOARD2 = "menu_event_billboard2";
        public const string MENU_EVENT_BILLBOARD3 = "menu_event_billboard3";
        public const string MENU_UNLOCK_CAR_CENTER = "menu_unlock_car_center";
        public const string MENU_TYCOON_NAME = "menu_tycoon_name";
        public const string MENU_TYCOON_BRANDLOGO = "menu_tycoon_brand_logo";
        public const string MENU_LOGIN_BONUS = "menu_login_bonus";

        /// <summary>
        /// Member names are lowercase identifiers; only `rajdhani_semibold` matches a constant
        /// value above by spelling.
        /// </summary>
        public enum GreaseFont {
            rajdhani_semibold, 
            raleway_semibold, 
            saira_semibold, 
            saira_bold
        }

        /// <summary>
        /// Apart from `none`, each member shares its name with a `TextColors` style-sheet factory:
        /// `timer` with `GetTimerStyleSheet`, `carBundle` with `GetCarBundleStyleSheet`,
        /// `raceTutoSlide` with `GetRaceTutoSlideStyleSheet`, and `requirements` with
        /// `GetRequirementsStyleSheet`.
        /// </summary>
        public enum IAPStyleSheet {
            none,
            timer,
            carBundle,
            raceTutoSlide,
            requirements,
        }

        /// <summary>
        /// Values are 0xRRGGBB integers that repeat the same-named `uint` constants in
        /// `TextColors`, except that `MenuNavy` has no member here. The underlying type is the
        /// default `int`, so a cast is needed where a `uint` color is expected.
        /// </summary>
        public enum MenuColors {
            Black = 0x000000,
            BasicBeige = 0xD5CCB2,
            BasicBlack = 0x3A3532,
            BasicBlue = 0x8892C8,
            BasicGreen = 0x00FF00,
            BasicRed = 0xFF0000,
            BasicPurple = 0x9698F4,
            BasicWhite = 0xEAECF6,
            Silver = 0xC0C0C0,
            LightGrey = 0xD3D3D3,
            BasicYellow = 0xFFDD76,
            TutorialHighligth = 0xFFFEC2,
            /// <summary>
            /// `TutorialHighligth` and `MenuLightYellow` share the value 0xFFFEC2. C# allows
            /// duplicate enum values, so converting that number back to a name may give either one.
            /// </summary>
            MenuYellow = 0xFBFC84,
            MenuLightYellow = 0xFFFEC2,
            MenuCyan = 0x00F8F8,
            MenuGrey = 0x555555,
            MenuGreenButtonText = 0x2D3141,
            MenuDarkGrey = 0x34424E,
            MenuMediumGrey = 0x7E7E7F,
            MenuLightGrey = 0xC7C7C7,
            MenuLightBlue = 0x89E3F3,
            MenuPowderBlue = 0xB8F1FF,
            MenuRaceGreen = 0xBBFF02,
            MenuBluePurple = 0x5665A6,
            MenuPurple = 0xBA5CFF,
            MenuLightGreen = 0xCFFEAE,
            MenuGreen = 0x00FF7E,
            MenuDarkGreen = 0x006638,
            MenuTeal = 0x0096B8,
            MenuRed = 0xFC5775,
            MenuWhite = 0xD9E9F6,
            MenuInactiveGrey = 0x4D5154,
        }

        /// <summary>
        /// Members mirror the `Filter[]` fields in `TextColors` by name, except lowercase `none`
        /// versus the `None` field. `DarkRedShadow` and `DarkBlueShadow` have no member here.
        /// </summary>
        public enum TextFilters
        {
            none,
            BasicShadow,
            LightBlueShadow,
            LightRedShadow,
            YellowShadow,
            LightYellowShadow,
            BlueShadow,
            RedShadow,
            LightGreenShadow,
            GreenShadow,
            BlackShadow,
            BlackShadowRace
        }
    }
}
