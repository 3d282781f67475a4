using Ixtarex.Engine;
using Ixtarex.Sequences;
using Game.Components.Gameplay.Buildings.Orders.Generic;
using System.Threading.Tasks;

namespace Game.Tutorial
{
    /// <summary>
    /// Scriptable, so tutorial sequences refer to these by name; renaming or removing a member
    /// breaks any sequence that uses it.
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
    }

    /// <summary>
    /// The lifecycle of a tracked tutorial block, from Initialized through Started and Pending to
    /// Finished.
    /// </summary>
    public enum ProgressionState
    {
        Initialized,
        Started,
        Pending,
        Finished
    }

    /// <summary>
    /// The UI actions that tutorial sequences drive: popups, highlights, menu locks and video.
    /// </summary>
    public interface ITutorialUtils
    {
        void Notify(string message, int timeout, GameObject target);

        /// <summary>
        /// The returned source completes when the player closes the popup.
        /// </summary>
        TaskCompletionSource<bool> PopUp(string title, string message);

        TaskCompletionSource<bool> CharPrompt(string title, string message, string imageId, string char3d, bool hasFollowup);
        /// <summary>
        /// The aspect ratio defaults to 16:9, which is about 1.78.
        /// </summary>
        TaskCompletionSource<bool> TutorialVideoPopup(string title, string filename, float VDOAspect = 16.0F / 9.0F);

        TaskCompletionSource<bool> SpeedControlHowToPopupShow(string title, string message, string imageId);

        /// <summary>
        /// The bubble is anchored to the given object and shifted by the offset.
        /// </summary>
        TaskCompletionSource<bool> ActorBubble(string message, string template, GameObject position, Vector3 offset);

        TaskCompletionSource<bool> PlayVideo(string filename);

        void Highlight(GameObject target, bool enable);

        /// <summary>
        /// The filter selects which instance of the control type is meant, for example one item in
        /// a list.
        /// </summary>
        void Highlight(MenusTypes control, string filter, bool enable);

        void ToggleMenu(MenusTypes menu, GameObject target);
        bool IsMenuOpen(MenusTypes menu);
        bool IsHudInFocus();

        /// <summary>
        /// Each LockMenu call should be matched by an UnlockMenu call so the menu is not left
        /// unusable.
        /// </summary>
        void LockMenu(MenusTypes menu);

        void UnlockMenu(MenusTypes menu);

        /// <summary>
        /// Returns false when there is no current order; the out values should then be ignored.
        /// </summary>
        bool GetCurrentOrder(out int currentSlotIndex, out OrderComponent.EOrderState currentOrderState, out OrderComponent.IOrder currentOrder);

        /// <summary>
        /// Tries to bring the chosen control into view, for example by scrolling, so it can be
        /// highlighted.
        /// </summary>
        void TryMakeVisible(MenusTypes control, string filter);
    }
}
