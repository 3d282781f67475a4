/*
 * Declares the helpers a tutorial calls to reach the interface: notices, popups, character
 * prompts, videos and actor bubbles, highlighting, toggling and locking menus, checking menu and
 * HUD state, and reading the current order slot. Menus and controls are addressed by MenusTypes,
 * optionally narrowed by a filter string. ProgressionState gives four stage values, and the
 * waiting calls hand back completion sources rather than results.
 */
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Game.Components.Gameplay.Buildings.Orders.Generic;
using System.Threading.Tasks;

namespace Game.Tutorial
{
    /// <summary>
    /// Values after None are implicit, so inserting a member anywhere shifts the number of every
    /// member below it; for example WhatsNew is 107 and ACHIEVEMENT is 108, counting up from None
    /// at 0.
    /// </summary>
    [Scriptable]
    public enum MenusTypes
    {
        None = 0,
        AchievementMenu,
        CompetitionMenu,
        Social,
        Friends,
        VisitFriendButton,
        HomeButton,
        AiFriend,
        TruckOrder,
        TruckOrderItem,
        BoatOrder,
        BoatOrderItem,
        BlueprintShopMenu,
        BlueprintShopOffer,
        BlueprintBuyWindow,
        BlueprintBuyWindowBuyButton,
        OrderItem,
        CarBodyShop,
        CareerRaceDetail,
        CarProject,
        CarProjectDetail,
        CarProjectDetailCloseButton,
        CarProjectRecipeButton,
        CarProjectRankUpPopup,
        CarProjectRankUpPopupRedirection,
        CarProjectUpgradePopup,
        CarProjectUpgradePopupButton,
        CarCenterItem,
        CarProjectItem,
        CarProjectRankUpButton,
        CarProjectPopupRankUpButton,
        CarProjectClaimButton,
        CarProjectTaskItem,
        TrialsClassSelection,
        TrialsClassEntry,
        TrialsCarCampaignSelection,
        TrialsCarCampaignView,
        TrialsRaceSelection,
        ToolTip,
        ToolTipFindButton,
        Clans,
        ClansSidePanel,
        GasPedal,
        Garage,
        GarageServiceButton,
        GarageRecipeItem,
        ClientCard,
        Specialization,
        SpecializationItem,
        SpecializationClaimButtom,
        SpecializationTaskClaimButtom,
        HUD,
        EventMenu,
        EventUpgradeMenu,
        EventProgressiveRewardsMenu,
        EventMenuCompetitionButton,
        EventMenuUpgradeButton,
        EventMenuProgRewardsButton,
        EventMenuSelectTrack,
        TLETrackSelection,
        TLETrackSelectionStartButton,
        FuelDepotMenu,
        FuelProduceButton,
        RaceButton,
        LeaguesButton,
        LeaguesMenu,
        Shop,
        Setting,
        ShopItem,
        ShopItemThumbnail,
        ShopItemDetail,
        RaceMenu,
        RaceCareerMenu,
        RaceCareerCarSelection,
        RaceCareerRaceButtonMenu,
        RaceCareerStartRaceButton,
        RaceCarSelectionStartRaceButton,
        RaceMenuClose,
        BuildingProgressMenu,
        RecipeMenu,
        RecipeMenuClose,
        RecipeToken,
        RecipeProgress,
        RecipeEmpty,
        RecipeProgressSkipButton,
        RecipeMainItem,
        RecipeMainItemSlot,
        RecipesSelectorSkipButton,
        RaceSelectionMenu,
        RaceSelectionMenuButton,
        InventoryMenuUpgradeButton,
        RecipesSelectorAddSlotButton,
        RecipeSkipMainItem,
        ProductionCoordinatorButton,
        ProductionCoordinatorMenu,
        RecipeResult,
        Inventory,
        InventoryItem,
        GroundEditMenu,
        GroundEditButton,
        CollectionMenu,
        Market,
        NewsPaper,
        NameYourEmpire,
        CreateEmpireLogo,
        RacingHUD,
        DailyLogin,
        WhatsNew,
        // The names the user interface reports its menus and elements under.
        ACHIEVEMENT, AchievementsMenu, AiParentMenu3, BLUEPRINT_FOR_CASH_GFX, BLUEPRINT_SHOP,
        /// <summary>
        /// Several names here differ from earlier ones only by case, such as SHOP and Shop or
        /// GARAGE and Garage, so matching a string to a member must be case-sensitive to keep them
        /// apart.
        /// </summary>
        BLUEPRINT_SHOP_MENU, BLUEPRINT_SHOP_OFFERLIST, BLUEPRINT_SHOP_PURCHASE_MENU, BUILD, BUILDING_CRAFT_WINDOW, BUILDING_MENU,
        BUILDING_PRODUCTION_WINDOW, BUILDING_PRODUCTION_WINDOW_BOAT, BUILDING_PROGRESS_WINDOW, BUY, BUY_BLUEPRINT, BUY_BLUEPRINT_CONFIRMATION,
        BUY_FUEL_BAR_BUTTON, BodyShop, BodyShopMenu, CARCENTER, CAREER_MENU, CAREER_MENU_CAR_SELECTION,
        CAREER_MENU_RACE_DETAIL, CAREER_RACE_INFORMATION, CARPREVIEW, CAR_CENTER_BODY_SHOP, CAR_CENTER_LIST, CAR_CENTER_MENU,
        CAR_DETAILS, CAR_RANK_OR_TIERUP, CAR_RANK_UP_WINDOW, CAR_RANK_UP_WINDOW_REDIRECT_BUTTON, CAR_UPGRADE_WINDOW, CLAIM_CAR,
        CLANS_MENU, COLLECTION, CarCenter, CarDetails, CarProjectDetailsView, CarProjectRacingCampaign,
        CarSelectionByClass, CarUpgrade3, CarUpgradePopup, CarUpgradePopup_UpgradeButton, CarUpgradeRecipeItem, ClansMenu,
        ClansPanel, Customization, DAILY_LOGIN, EDIT, EMCParentMenu5,
        EMPIRE_LOGO, EMPIRE_LOGO_MENU, EVENT, ExportMenu, FRIENDS_MENU, FUEL_DEPOT,
        GARAGE, GROUND_EDIT, GarageDetail, GarageMenu, GarageSlots, HOME,
        LEAGUES, LEAGUES_MENU, MARKET_MENU, MENUS_TYPE_PROJECT_CAR_DETAIL_CLOSE_BUTTON, MENU_BUILDING,
        MENU_BUILDING_PROGRESS, MENU_BUILDING_SKIP_BUTTON, MENU_GARAGE_PROJECTS, MENU_MAP,
        MENU_MARKET, MENU_PARTSLIST_VIEW, MENU_POPUPCAREERRACEDETAILS_CONTROLS, MENU_POPUPCAREERRACEDETAILS_VIEW, MENU_QUEUE_EMPTY_SLOT,
        MENU_QUEUE_INTERACTABLE, MENU_QUEUE_SLOT, MENU_RACE, MENU_RACE_CAREER, MENU_SHOP,
        MENU_SHOP_CATEGORY_SLIDE, MENU_SPECIALIZATIONS, MP_GROUND_PAINT_MENU, Map, NAMEEMPIREMENU, NEWSPAPER,
        NEWSPAPERMENU, NEWSPAPERMENU_PRODUCTION_COORDINATOR, PRODUCTION_CARD, PRODUCTION_SELL_ACC, PRODUCTION_SLOT, PRODUCTION_SLOT_ADD,
        PRODUCTION_SLOT_EMPTY, PRODUCTION_SLOT_HEAP, PRODUCTION_SLOT_PROCESSING, PRODUCTION_SLOT_USED, PROGRESSION_REWARD_SCREEN, ProductionCoordinator,
        RACE_MENU, RECIPE_BOX, RECIPE_SELECTOR, RENAMEEMPIRE, RacingChapterSelection,
        RecipeWheel, ResearchCenter, SHOP, SOCIAL, SelectStorageUpgradeButton, SettingsMenu,
        ShopGridItem, ShopMenu, SpecializationItemDurationBoost, SpecializationsPanel, SpecializationsPanelTap,
        TIMELESS_RACING, TIMELESS_RACING_SELECTION, TLEProgressiveRewardsMenu, TLE_PLAY, TLE_UPGRADE, TOOLTIP,
        TRACK_SELECTION, TRIALS_MENU, TRIALS_MENU_CAMPAIGN_SELECTION, TRIALS_MENU_RACE_SELECTION, TRIALS_MENU_RACE_SELECTION_ARROW_BUTTON, TRIALS_RACE_SELECTION,
        TRIAL_CAR_DETAILS_MENU, TR_CP_3, TUTORIAL_SPECIALIZATION_ITEM, TUTORIAL_SPECIALIZATION_SELECTION, TYPE_CAR_PROJECT_CARS, TYPE_CAR_PROJECT_CLAIM_BUTTON,
        TokenDetailButton, TokenToolTip, TruckOrders, TruckOrdersContainer, UPGRADE, UPGRADE_CATALOG,
        UnlockProductionButton, UpgradeCarRankConfirmButton, WHATS_NEW, _Buildings_Overlay_BG__MainSlot, _Buildings_Overlay_ItemIco__MainSlot, _Buildings_Overlay_SkipButton__MainSlot,
        buildingMenu, menu_shop
    }

    /// <summary>
    /// Four stages with implicit values 0 to 3 in declaration order;
    /// IProgress.ProgressionTracking__dbg takes one of them.
    /// </summary>
    public enum ProgressionState
    {
        Initialized,
        Started,
        Pending,
        Finished
    }

    /// <summary>
    /// The six popup, prompt, video and bubble calls return a TaskCompletionSource&lt;bool&gt;;
    /// callers await its Task, and because they hold the source they can also complete it
    /// themselves, so an implementation may find it already set.
    /// </summary>
    public interface ITutorialUtils
    {
        /// <summary>
        /// Returns void, unlike the popup calls, so there is nothing for the caller to await.
        /// </summary>
        void Notify(string message, int timeout, GameObject target);

        TaskCompletionSource<bool> PopUp(string title, string message);

        TaskCompletionSource<bool> CharPrompt(string title, string message, string imageId, string char3d, bool hasFollowup);
        /// <summary>
        /// The default aspect is computed in float as 16 divided by 9, about 1.778; pass another
        /// width-over-height ratio for other videos.
        /// </summary>
        TaskCompletionSource<bool> TutorialVideoPopup(string title, string filename, float VDOAspect = 16.0F / 9.0F);

        TaskCompletionSource<bool> SpeedControlHowToPopupShow(string title, string message, string imageId);

        /// <summary>
        /// Takes both a GameObject and a Vector3 offset to place the bubble, plus a template name.
        /// </summary>
        TaskCompletionSource<bool> ActorBubble(string message, string template, GameObject position, Vector3 offset);

        TaskCompletionSource<bool> PlayVideo(string filename);

        /// <summary>
        /// Two overloads: this one targets a GameObject directly, the next picks a MenusTypes
        /// control narrowed by a filter string; enable turns highlighting on or off.
        /// </summary>
        void Highlight(GameObject target, bool enable);

        void Highlight(MenusTypes control, string filter, bool enable);

        /// <summary>
        /// ToggleMenu returns nothing, so a caller that needs to know which way it went must ask
        /// IsMenuOpen or IsHudInFocus before or after toggling.
        /// </summary>
        void ToggleMenu(MenusTypes menu, GameObject target);
        bool IsMenuOpen(MenusTypes menu);
        bool IsHudInFocus();

        /// <summary>
        /// Paired with UnlockMenu below, which takes the same MenusTypes value.
        /// </summary>
        void LockMenu(MenusTypes menu);

        void UnlockMenu(MenusTypes menu);

        /// <summary>
        /// C# requires all three out values to be assigned on every return path, so a false result
        /// still leaves them set, to values the implementation chooses.
        /// </summary>
        bool GetCurrentOrder(out int currentSlotIndex, out OrderComponent.EOrderState currentOrderState, out OrderComponent.IOrder currentOrder);

        /// <summary>
        /// Same control-plus-filter addressing as the Highlight overload; returns nothing, so
        /// success is not reported to the caller.
        /// </summary>
        void TryMakeVisible(MenusTypes control, string filter);
    }
}
