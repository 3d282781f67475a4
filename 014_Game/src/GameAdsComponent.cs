/*
 * Runs rewarded ads for the game and turns a finished ad into the reward picked beforehand. A
 * caller sets any needed target (a production building, boat order, garage order, construction or
 * token reward) and calls IncentiveAdPlay with an AdUse. That call locks the HUD, stores the use,
 * enters the matching CRM section and marks a reward pending. When the base component reports the
 * incentive ad finished, GiftRewardOnIncentiveAdFinished grants the reward for CurrentAdUse,
 * clears the target so it applies once, unlocks the HUD and clears the pending flag. Lifecycle
 * overrides send analytics events, and an AdsEvent handler mutes and restores audio around ad
 * playback.
 */
using System;
using System.Linq;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.Buildings.Orders;
using Game.Components.Gameplay.Buildings.Orders.Generic;
using Game.Components.Gameplay.Buildings.Productions.Generic;
using Game.Components.PlayerProfile;
using Game.Components.Settings;
using Game.Data;
using Game.Data.Economy;
using Game.Data.Extensions;
using static Game.Data.Token;
using Game.Utils;
using Game.Utils.TokenTables;
using Ixtarex.Aspects;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using Game.Utils.Extensions;

namespace Game
{
    /// <summary>
    /// Engine ad component extended with game-specific reward routing; registered under the given
    /// component path.
    /// </summary>
    [Component("Game Specific/Online/AdsComponent")]
    public class GameAdsComponent : EngineOnline.Engine.AdsComponent
    {
        /// <summary>
        /// Identifies which reward a rewarded ad grants. IncentiveAdPlay stores it in CurrentAdUse
        /// and the finish callback reads it back. The four ReduceTimer values share the
        /// menu_adskiptime location, and the three key values each grant one key token.
        /// </summary>
        public enum AdUse
        {
            /// <summary>
            /// Maps to no location: availability is Unknown, no CRM section is entered, and
            /// IncentiveAdPlay does not set RewardPending for it.
            /// </summary>
            None,
            AdsTruck,
            ReduceTimerRecipe,
            ReduceTimerBoatOrder,
            ReduceTimerGarageOrderCancelation,
            ReduceTimerBuilding,
            AddKey,
            ResearchCenterRefresh,
            ClearingTool,
            ToolIncreaseStorage,
            ToolExpansionArea,
            ToolIngredients,
            AddKeyRace,
            AddKeyGarage,
            /// <summary>
            /// On completion this value and ExtraRacePoint only unlock the HUD; this component
            /// makes no grant for them.
            /// </summary>
            ExtraBlueprintRace,
            ExtraRacePoint

        }
        
        /// <summary>
        /// Use chosen by the last IncentiveAdPlay or debug_gift. It is not reset after a grant, so
        /// RewardPending is what stops a second finish callback from granting again.
        /// </summary>
        private AdUse _currentAdUse;
        /// <summary>
        /// Snapshot of the user's audio preferences taken before muting for an ad. It is a struct
        /// field, not a property, so its property setters change the stored value in place.
        /// </summary>
        private SoundState _SoundState;

        public AdUse CurrentAdUse
        {
            get => _currentAdUse;
            set => _currentAdUse = value;
        }

        /// <summary>
        /// Set by IncentiveAdPlay and cleared at the end of GiftRewardOnIncentiveAdFinished; a
        /// finish callback with this false grants nothing.
        /// </summary>
        public bool RewardPending
        {
            get => _rewardPending;
            set => _rewardPending = value;
        }

        /// <summary>
        /// Holds whether audio is currently muted for an ad, and the music and sound-effect states
        /// to restore when the ad ends.
        /// </summary>
        private struct SoundState
        {
            public bool WasMuted { get; set; }
            public bool IsSfxEnabled { get; set; }
            public bool IsMusicEnabled { get; set; }
        }
        
        #region UI Locations

        /// <summary>
        /// Each location name is passed to the base availability check and entered as a CRM
        /// section. RaiseAvaillabilityChange matches incoming locations against "enter_section_"
        /// plus the name, so the default here is matched as "enter_section_menu_adstruck".
        /// </summary>
        public string menu_adstruck { get; set; } = "menu_adstruck";
        public string menu_adskiptime { get; set; } = "menu_adskiptime";
        public string menu_adskeys { get; set; } = "menu_adskeys";
        public string menu_adsbprefresh { get; set; } = "menu_adsbprefresh";
        public string menu_cargift { get; set; } = "menu_cargift";
        public string menu_adsclearing { get; set; } = "menu_adsclearing";
        public string menu_adsstorage { get; set; } = "menu_adsstorage";
        public string menu_adsexpansion { get; set; } = "menu_adsexpansion";
        public string menu_adsmissing { get; set; } = "menu_adsmissing";
        public string menu_adskeyrace { get; set; } = "menu_adskeyrace";
        public string menu_adskeygarage { get; set; } = "menu_adskeygarage";
        public string menu_adsbprace { get; set; } = "menu_adsbprace";
        public string menu_adsracepoint { get; set; } = "menu_adsracepoint";
        public string incentivized_location { get; set; } = "enter_section_main_menu";
        
        public string timer_reduction_location { get; set; } = "enter_section_options";
        /// <summary>
        /// Token ID whose ConversionTable supplies the random reward for the truck ad.
        /// </summary>
        private string ads_reward_id { get; set; } = "unlock_ads_generic";
        /// <summary>
        /// Passed, together with a per-use skip time in seconds, to every timer-reduction call
        /// below.
        /// </summary>
        private int TimerReductionPercentage { get; set; } = 30;

        #endregion

        public GameAdsComponent()
        {
        }

        /// <summary>
        /// Removes the handler that OnStart added, so the event no longer calls into a destroyed
        /// component.
        /// </summary>
        protected override void OnDestroy()
        {
            AdsEvent -= AdsSoundManager;
            base.OnDestroy();
        }

        /// <summary>
        /// Shared loader that OnPostStart raises with this instance once startup has finished.
        /// </summary>
        public static SafeLoader<GameAdsComponent> SafeLoader { get; } = new SafeLoader<GameAdsComponent>();

        /// <summary>
        /// Per-use skip times. Rows are looked up by AdUseID strings that match AdUse names, and
        /// each row's TimeSec is the number of seconds to skip.
        /// </summary>
        public Utils.GameDataTableDict<string, Data.Economy.AdsTimerSkip> AdsCompleteTimer => Game.Data.Economy.Ads.AdsCompleteSkipTimer;

        #region Analytics

        /// <summary>
        /// Track an SkipTimer With transaction Event on Delta Dna.
        /// </summary>
        /// <param name="transactionName">to track different event skip</param>
        /// <param name="buildingName">name of the building where the timer is skipped</param>
        /// <param name="objectName">name of the object. it can be empty</param>
        public void Track_SkipTimer(string transactionName, string buildingName, string objectName)
        {
            var playerprofile = World.GetPlayerProfile(FedId); 
            // No currency changes hands, so both product lists are empty. The A/B group falls back
            // to an empty string when there is no CRM component.
            new Ixtarex.DeltaDNA.GameEvent("transaction")
                .AddPlayerProgress(playerprofile)
                .AddParam("productsReceived", new Product())
                .AddParam("productsSpent", new Product())
                .AddParam("transactionType", "ad_skiptimer")
                .AddParam("transactionName", transactionName)
                .AddParam("transactionLocation", buildingName)
                .AddParam("objectName", objectName)
                .AddParam("abGroup", World.GetGameCRM()?.ABGroups ?? "")
                .Record();
        }
        #endregion
        
        #region Atlas

        public atlas.AdsManager.AdsResult result { get; set; }

        #endregion
        
         /// <summary>
         /// Starts unmuted with both music and sound effects marked enabled. It then subscribes the
         /// sound handler; OnDestroy removes that subscription.
         /// </summary>
         public override void OnStart()
        {
            base.OnStart();
            _SoundState.WasMuted = false;
            _SoundState.IsSfxEnabled = true;
            _SoundState.IsMusicEnabled = true;
            AdsEvent += AdsSoundManager;
        }

        /// <summary>
        /// The loader is raised after base post-start, so anything waiting on it receives a fully
        /// started component.
        /// </summary>
        public override void OnPostStart()
        { 
            base.OnPostStart();
            
            SafeLoader.RaiseLoad(this);
        }

        /// <summary>
        /// Maps an AdUse to its location and asks the base component for that location's status.
        /// None, and any value without a case, returns Unknown without querying.
        /// </summary>
        atlas.AdsManager.AvailabilityStatus _availabilityStatus(AdUse adUse)
        {
            switch (adUse)
            {
                case AdUse.AdsTruck:
                    return base.GetAdsAvailabilityStatus(menu_adstruck);
                case AdUse.ReduceTimerRecipe:
                case AdUse.ReduceTimerBoatOrder:
                case AdUse.ReduceTimerGarageOrderCancelation:
                case AdUse.ReduceTimerBuilding:
                    return base.GetAdsAvailabilityStatus(menu_adskiptime);
                case AdUse.AddKey:
                    return base.GetAdsAvailabilityStatus(menu_adskeys);
                case AdUse.ResearchCenterRefresh:
                    return base.GetAdsAvailabilityStatus(menu_adsbprefresh);
                case AdUse.ClearingTool:
                    return base.GetAdsAvailabilityStatus(menu_adsclearing);
                case AdUse.ToolIncreaseStorage:
                    return base.GetAdsAvailabilityStatus(menu_adsstorage);
                case AdUse.ToolExpansionArea:
                    return base.GetAdsAvailabilityStatus(menu_adsexpansion);
                case AdUse.ToolIngredients:
                    return base.GetAdsAvailabilityStatus(menu_adsmissing);
                case AdUse.AddKeyRace:
                    return base.GetAdsAvailabilityStatus(menu_adskeyrace);
                case AdUse.AddKeyGarage:
                    return base.GetAdsAvailabilityStatus(menu_adskeygarage);
                case AdUse.ExtraBlueprintRace:
                    return base.GetAdsAvailabilityStatus(menu_adsbprace);
                case AdUse.ExtraRacePoint:
                    return base.GetAdsAvailabilityStatus(menu_adsracepoint);
                default:
                    return atlas.AdsManager.AvailabilityStatus.Unknown;
            }
        }
        
        public atlas.AdsManager.AvailabilityStatus AvailabilityStatus(AdUse adUse)
        {
            return _availabilityStatus(adUse);
        }
  
        /// <summary>
        /// Bypasses the AdUse mapping and asks the ads manager directly with the raw location
        /// string.
        /// </summary>
        public atlas.AdsManager.AvailabilityStatus AvailabilityStatus(string location)
        {
            return atlas.AdsManager.AdsManagerCheckIncentivizedAvailable(location);
        }
        
        /// <summary>
        /// True only for Available; Unknown and every other status count as not available.
        /// </summary>
        public bool AdAvailable(AdUse adUse)
        {
            var status = _availabilityStatus(adUse);
            return status == atlas.AdsManager.AvailabilityStatus.Available;
        }

        /// <summary>
        /// Mutes audio when an ad pauses music and restores it when music resumes. WasMuted makes
        /// both steps happen once per ad. For example, with music on and effects off, the pause
        /// saves (music true, effects false) and turns both off. A second pause while still muted
        /// changes nothing, and the resume sets music on and effects off.
        /// </summary>
        public  void AdsSoundManager(object sender, AdEvent adsEvent)
        {
            switch (adsEvent)
            {
                case AdEvent.MusikPaused:
                   
                   if (!_SoundState.WasMuted)
                   {
                       // Preferences are read from saved settings before anything is switched off,
                       // so the snapshot holds the user's choice rather than the muted state.
                       _SoundState.IsSfxEnabled =
                           GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>().SavedSettings
                               .IsSFXEnabled;
                       _SoundState.IsMusicEnabled = GameApplication.Instance.Settings
                           .GetComponent<GreaseSettingsComponent>().SavedSettings.IsMusicEnabled;
                       var settings_comp = GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>();
                       GameApplication.Instance.World.GetGlobalComponent<global::Game.Components.Audio.AudioSettings>()
                           .SetMusicEnable(false, false);
                       GameApplication.Instance.World.GetGlobalComponent<global::Game.Components.Audio.AudioSettings>()
                           .SetSFXEnable(false, false);
                       _SoundState.WasMuted = true;
                   }
                   break;
                case AdEvent.MusikResumed:
                  
                    // Only restores when this handler did the muting, so a resume without a prior
                    // pause leaves the audio as it is.
                    if (_SoundState.WasMuted)
                    {
                        GameApplication.Instance.World.GetGlobalComponent<global::Game.Components.Audio.AudioSettings>()
                            .SetMusicEnable(_SoundState.IsMusicEnabled, false);
                        GameApplication.Instance.World.GetGlobalComponent<global::Game.Components.Audio.AudioSettings>()
                            .SetSFXEnable(_SoundState.IsSfxEnabled, false);
                        _SoundState.WasMuted = false;
                    }
                    break;
            }
        }

        public void ChangeCurrentAdsUse(AdUse adUse)
        {
            CurrentAdUse = adUse;
        }

        /// <summary>
        /// The order matters. Fullscreen ads are disabled and HudLock is sent before the use is
        /// recorded, and the HUD stays locked until the finish callback sends HudUnlock. Each case
        /// enters its CRM section only when the location string is non-null and non-empty.
        /// </summary>
        public void IncentiveAdPlay(AdUse type)
        {
            SetCanShowFullscreen(false);
            InvokeAdEvent(AdEvent.HudLock);
            
            ChangeCurrentAdsUse(type);
            switch (type)
            {
                case AdUse.AdsTruck:
                    if (menu_adstruck != null && menu_adstruck.Length > 0)
                    {
                        World.GetGameCRM().EnterSection(menu_adstruck);
                    }

                    break;
                case AdUse.ReduceTimerRecipe:
                case AdUse.ReduceTimerBoatOrder:
                case AdUse.ReduceTimerGarageOrderCancelation:
                case AdUse.ReduceTimerBuilding:
                    if (menu_adskiptime != null && menu_adskiptime.Length > 0)
                    {
                        World.GetGameCRM().EnterSection(menu_adskiptime);
                    }

                    break;
                case AdUse.AddKey:
                    if (menu_adskeys != null && menu_adskeys.Length > 0)
                    {
                        World.GetGameCRM().EnterSection(menu_adskeys);
                    }

                    break;
                case AdUse.ResearchCenterRefresh:
                    if (menu_adsbprefresh != null && menu_adsbprefresh.Length > 0)
                    {
                        World.GetGameCRM().EnterSection(menu_adsbprefresh);
                    }

                    break;
                case AdUse.ClearingTool:
                    if (menu_adsclearing != null && menu_adsclearing.Length > 0)
                    {
                        World.GetGameCRM().EnterSection(menu_adsclearing);
                    }

                    break;
                case AdUse.ToolIncreaseStorage:
                    if (menu_adsstorage != null && menu_adsstorage.Length > 0)
                    {
                        World.GetGameCRM().EnterSection(menu_adsstorage);
                    }

                    break;
                case AdUse.ToolExpansionArea:
                    if (menu_adsexpansion != null && menu_adsexpansion.Length > 0)
                    {
                        World.GetGameCRM().EnterSection(menu_adsexpansion);
                    }

                    break;
                case AdUse.ToolIngredients:
                    if (menu_adsmissing != null && menu_adsmissing.Length > 0)
                    {
                        World.GetGameCRM().EnterSection(menu_adsmissing);
                    }

                    break;
                case AdUse.AddKeyRace:
                    if (menu_adskeyrace != null && menu_adskeyrace.Length > 0)
                    {
                        World.GetGameCRM().EnterSection(menu_adskeyrace);
                    }

                    break;
                case AdUse.AddKeyGarage:
                    if (menu_adskeygarage != null && menu_adskeygarage.Length > 0)
                    {
                        World.GetGameCRM().EnterSection(menu_adskeygarage);
                    }

                    break;
                case AdUse.ExtraBlueprintRace:
                    if (menu_adsbprace != null && menu_adsbprace.Length > 0)
                    {
                        World.GetGameCRM().EnterSection(menu_adsbprace);
                    }

                    break;
                case AdUse.ExtraRacePoint:
                    if (menu_adsracepoint != null && menu_adsracepoint.Length > 0)
                    {
                        World.GetGameCRM().EnterSection(menu_adsracepoint);
                    }

                    break;
            }

            // With None, CurrentAdUse becomes None while RewardPending keeps its previous value.
            if (type != AdUse.None)
                RewardPending = true;
        }

        /// <summary>
        /// Only a client-only Unknown error is forwarded, as UnknownAdError, to
        /// raiseErrorClientOnly. Any other combination raises nothing, and the base method is not
        /// called.
        /// </summary>
        protected override void RaiseError(ErrorType error, bool clientOnly = true)
        {
            if (clientOnly)
            {
                switch (error)
                {
                    case ErrorType.Unknown:
                        raiseErrorClientOnly?.Invoke(this, new UnknownAdError());
                        break;
                }
            }
        }

        /// <summary>
        /// Base handling runs first. The grant then depends on RewardPending, so a finish callback
        /// with no preceding IncentiveAdPlay grants nothing.
        /// </summary>
        protected override void GiftRewardOnIncentiveAdFinished(atlas.AdsManager.AdType adType, atlas.AdsManager.AdProvider adProvider, bool rewardDelivered, string rewardName, string location, string uuid, int campaignID, int creativeID)
        {
            base.GiftRewardOnIncentiveAdFinished(adType, adProvider, rewardDelivered, rewardName, location, uuid, campaignID, creativeID);
            if (!RewardPending)
                return;
            
            // Every listed use sends HudUnlock after its grant, which releases the lock taken in
            // IncentiveAdPlay.
            switch (CurrentAdUse) {
                case AdUse.AdsTruck:
                    AddReward();
                    InvokeAdEvent(AdEvent.HudUnlock);
                    break;
                case AdUse.ReduceTimerRecipe:
                    ReduceProductionTimer();
                    InvokeAdEvent(AdEvent.HudUnlock);
                    break;
                case AdUse.ReduceTimerBoatOrder:
                    ReduceBoatOrderTimer();
                    InvokeAdEvent(AdEvent.HudUnlock);
                    break;
                case AdUse.ReduceTimerGarageOrderCancelation:
                    ReduceGarageOrderCooldownTimer();
                    InvokeAdEvent(AdEvent.HudUnlock);
                    break;
                case AdUse.ReduceTimerBuilding:
                    ReduceConstructionTimer();
                    InvokeAdEvent(AdEvent.HudUnlock);
                    break;
                case AdUse.AddKey:
                case AdUse.AddKeyRace:
                case AdUse.AddKeyGarage:
                    AddReward(KeyToken.Id, 1);
                    InvokeAdEvent(AdEvent.HudUnlock);
                    break;
                case AdUse.ResearchCenterRefresh:
                    RefreshResearchCenter?.Invoke(this, new EventArgs());
                    InvokeAdEvent(AdEvent.HudUnlock);
                    break;
                case AdUse.ClearingTool:
                case AdUse.ToolIncreaseStorage:
                case AdUse.ToolExpansionArea:
                case AdUse.ToolIngredients:
                    AddRewardToken();
                    InvokeAdEvent(AdEvent.HudUnlock);
                    break;
                case AdUse.ExtraBlueprintRace:
                    InvokeAdEvent(AdEvent.HudUnlock);
                    break;
                case AdUse.ExtraRacePoint:
                    InvokeAdEvent(AdEvent.HudUnlock);
                    break;
            }

            // Cleared after the switch even when CurrentAdUse matched no case, so one
            // IncentiveAdPlay yields at most one grant.
            RewardPending = false;
        }

        /// <summary>
        /// Sends an adRequest analytics event. The provider is not known at request time, so it is
        /// sent as "Unknown", and the request time and waterfall index are sent as 0.
        /// </summary>
        protected override void OnAdRequestInternal(atlas.AdsManager.AdType adType, string location)
        {
            base.OnAdRequestInternal(adType, location);
            var playerprofile = World.GetPlayerProfile(FedId); 
            new Ixtarex.DeltaDNA.GameEvent("adRequest")
                .AddPlayerProgress(playerprofile)
                .AddParam("adProvider", "Unknown")
                .AddParam("adSdkVersion", "Unknown")
                .AddParam("adProviderVersion", "Unknown")
                .AddParam("adType", adType.ToString())
                .AddParam("platform", GameApplication.Instance.PlatformId)
                .AddParam("userLevel", playerprofile.Level)
                .AddParam("userXP", playerprofile.XP)
                .AddParam("abGroup", World.GetGameCRM()?.ABGroups ?? "")
                .AddParam("adLocation", location)
                .AddParam("adStatus", "Requested")
                .AddParam("adRequestTimeMs", 0)
                .AddParam("adWaterfallIndex", 0)
                .Record();
            
        }
        
        /// <summary>
        /// Sends an adClosed analytics event with the real provider; the clicked flag comes from
        /// the base component's OnAdsClicked.
        /// </summary>
        protected override void OnAdClosedInternal(atlas.AdsManager.AdType adType, atlas.AdsManager.AdProvider adProvider, string location, string uuid, int campaignID, int creativeID)
        {
            base.OnAdClosedInternal(adType, adProvider, location, uuid, campaignID, creativeID);
            var playerprofile = World.GetPlayerProfile(FedId); 
            new Ixtarex.DeltaDNA.GameEvent("adClosed")
                .AddPlayerProgress(playerprofile)
                .AddParam("adProvider", adProvider.ToString())
                .AddParam("adSdkVersion", "Unknown")
                .AddParam("adProviderVersion", "Unknown")
                .AddParam("adType", adType.ToString())
                .AddParam("platform", GameApplication.Instance.PlatformId)
                .AddParam("userLevel", playerprofile.Level)
                .AddParam("userXP", playerprofile.XP)
                .AddParam("abGroup", World.GetGameCRM()?.ABGroups ?? "")
                .AddParam("adLocation", location)
                .AddParam("adStatus", "AdViewed")
                .AddParam("adLeftApplication", false)
                .AddParam("adEcpm", 0)
                .AddParam("adClicked", OnAdsClicked)
                .Record();
        }
        
        /// <summary>
        /// Sends an adShow analytics event when an ad starts playing, with status AdPlaying.
        /// </summary>
        protected override void OnAdViewInternal(atlas.AdsManager.AdType adType, atlas.AdsManager.AdProvider adProvider, string location, string uuid, int campaignID, int creativeID)
        {
            base.OnAdViewInternal(adType, adProvider, location, uuid, campaignID, creativeID);
            var playerprofile = World.GetPlayerProfile(FedId); 
            new Ixtarex.DeltaDNA.GameEvent("adShow")
                .AddPlayerProgress(playerprofile)
                .AddParam("adProvider", adProvider.ToString())
                .AddParam("adProviderVersion", "Unknown")
                .AddParam("adSdkVersion", "Unknown")
                .AddParam("adType", adType.ToString())
                .AddParam("platform", GameApplication.Instance.PlatformId)
                .AddParam("userLevel", playerprofile.Level)
                .AddParam("userXP", playerprofile.XP)
                .AddParam("abGroup", World.GetGameCRM()?.ABGroups ?? "")
                .AddParam("adLocation", location)
                .AddParam("adStatus", "AdPlaying")
                .Record();
        }
        
        /// <summary>
        /// Target for ReduceTimerRecipe; it must be set before the ad finishes and is cleared after
        /// use.
        /// </summary>
        public ProductionComponent ProductionBuildingForTimerReduction { get; set; }
        void ReduceProductionTimer()
        {
            if(ProductionBuildingForTimerReduction != null)
            {
                // Skip seconds come from the row whose AdUseID is "ReduceTimerBuilding". A missing
                // table or row yields 0 through the null-conditional chain.
                int TimeSkip = AdsCompleteTimer?.FirstOrDefault(t => t.AdUseID == "ReduceTimerBuilding")?.TimeSec ?? 0;
                ProductionBuildingForTimerReduction.ChangeTimerProductionBuilding((TimerReductionPercentage), TimeSkip);
                var TokenID = ProductionBuildingForTimerReduction.WorkToken?.ID ?? "";
                // For parallel production the tracked object is every non-null queued token ID
                // joined with commas, so queue [a, null, b] gives "a,b". Otherwise it is the
                // single work token's ID, or "" when there is none.
                if (ProductionBuildingForTimerReduction.IsParallel)
                    TokenID = string.Join(",", ProductionBuildingForTimerReduction.WorkQueue.Where(x => x != null).Select(x => x.ID));
                Track_SkipTimer("ad_skiptimer_production", ProductionBuildingForTimerReduction.BuildingID, 
                    TokenID);
                // Cleared so a later reward cannot shorten the same production again.
                ProductionBuildingForTimerReduction = null;
            }
        }

        
        /// <summary>
        /// Target for ReduceTimerBoatOrder; it is cleared after one reduction.
        /// </summary>
        public TimedModularComponent BoatOrderBuilding { get; set; }
        void ReduceBoatOrderTimer()
        {
            if(BoatOrderBuilding != null)
            {
                int TimeSkip = AdsCompleteTimer.Where(t => t.AdUseID == "ReduceTimerBoatOrder").FirstOrDefault().TimeSec;
                // The reduced timer is returned as a DateTime and handed to
                // BoatOrderTimerReduction listeners so they can show the new end time.
                var timer =  BoatOrderBuilding.ReducedOrderTimer(TimerReductionPercentage, TimeSkip);
                BoatOrderTimerReduction?.Invoke(this, timer);
                Track_SkipTimer("ad_skiptimer_order",BoatOrderBuilding.BuildingID, "boat_order");
                BoatOrderBuilding = null;
            }
        }
        
        
        /// <summary>
        /// Target for ReduceTimerGarageOrderCancelation. The default struct has ReductionPending
        /// false, so the reduction below is skipped until a caller assigns a pending value.
        /// </summary>
        public GarageOrderInfo GarageOrder { get; set; }
        void ReduceGarageOrderCooldownTimer()
        {
            if (GarageOrder.ReductionPending)
            {
                int TimeSkip = AdsCompleteTimer.Where(t => t.AdUseID == "ReduceTimerGarageOrderCancelation").FirstOrDefault().TimeSec;
                // Index selects which order slot of the order component gets its timer cut.
                GarageOrder.Order.ReduceTimerByPercent(GarageOrder.Index, TimerReductionPercentage, TimeSkip);
                Track_SkipTimer("ad_skiptimer_order",GarageOrder.Order.BuildingID, "garage_order");
                GarageOrderTimeReduction?.Invoke(this, GarageOrder);
                // The property returns a copy of the struct, so its flag cannot be changed in
                // place. A new value with ReductionPending false is stored instead, keeping index
                // and order.
                GarageOrder = new GarageOrderInfo(GarageOrder.Index, GarageOrder.Order,false);
            }
        }
        
        /// <summary>
        /// Identifies one garage order slot for a cooldown reduction. The constructor marks it
        /// pending by default so callers can create a ready target in one step.
        /// </summary>
        public struct GarageOrderInfo
        {
            public bool ReductionPending;
            public int Index;
            public OrderComponent Order;
            
            public GarageOrderInfo(int index, OrderComponent order, bool reductionPending = true)
            {
                ReductionPending = reductionPending;
                Index = index;
                Order = order;
            }
        }

        /// <summary>
        /// Target for ReduceTimerBuilding; it is cleared after one reduction.
        /// </summary>
        public BuildingComponent BuildingReduceConstructionTime { get; set; }
        
        void ReduceConstructionTimer()
        {
            if (BuildingReduceConstructionTime != null)
            {
                int TimeSkip = AdsCompleteTimer.Where(t => t.AdUseID == "ReduceTimerBuilding").FirstOrDefault().TimeSec;
                // The new construction end time goes to BuildingTimerReduction listeners; the
                // building ID is tracked as both location and object name.
                var timer = BuildingReduceConstructionTime.ReducedOrderTimer(TimerReductionPercentage, TimeSkip);
                BuildingTimerReduction?.Invoke(this, timer);
                Track_SkipTimer("ad_skiptimer_building", BuildingReduceConstructionTime.BuildingID, BuildingReduceConstructionTime.BuildingID);
                BuildingReduceConstructionTime = null;
            }
        }

        #region Gift

        #region public
        
        /// <summary>
        /// Grants the reward for adUse at once without playing an ad. It does not lock or unlock
        /// the HUD and neither checks nor changes RewardPending. The truck case uses
        /// Debug_AddReward instead of the random grant.
        /// </summary>
        public void debug_gift(AdUse adUse)
        {
            ChangeCurrentAdsUse(adUse);
            switch (CurrentAdUse) {
            case AdUse.AdsTruck:
                Debug_AddReward();
                break;
            case AdUse.ReduceTimerRecipe:
                ReduceProductionTimer();
                break;
            case AdUse.ReduceTimerBoatOrder:
                ReduceBoatOrderTimer();
                break;
            case AdUse.ReduceTimerGarageOrderCancelation:
                ReduceGarageOrderCooldownTimer();
                break;
            case AdUse.ReduceTimerBuilding:
                ReduceConstructionTimer();
                break;
            case AdUse.AddKey:
            case AdUse.AddKeyRace:
            case AdUse.AddKeyGarage:
                AddReward(KeyToken.Id, 1);
                break;
            case AdUse.ResearchCenterRefresh:
                RefreshResearchCenter?.Invoke(this, new EventArgs());
                break;
            case AdUse.ClearingTool:
            case AdUse.ToolIncreaseStorage:
            case AdUse.ToolExpansionArea:
            case AdUse.ToolIngredients:
                AddRewardToken();
                break;
            case AdUse.ExtraBlueprintRace:
                break;
            case AdUse.ExtraRacePoint:
                break;
            }
        }

        #endregion
        #region private
        
        /// <summary>
        /// Deposits one fixed token, and only when the generic ad reward table is found.
        /// </summary>
        void Debug_AddReward()
        {
            var rewardTable = Tokens.Table.Where(t => t.ID == ads_reward_id).FirstOrDefault().ConversionTable;
            if (rewardTable != null)
            {
                var adReward = rewardTable.SelectRandom(World, World.GetPlayer().Level);
                var reward = "tool_cleaning_2";
                var amount = 1;
                AddReward(reward, amount);
            }
        }
        
        /// <summary>
        /// Truck reward: picks a random entry from the reward table by player level, using level 1
        /// when there is no player. It returns without a grant when the world is missing. A missing
        /// entry gives token ID "none" and amount 1.
        /// </summary>
        void AddReward()
        {
            var rewardTable = Tokens.Table.Where(t => t.ID == ads_reward_id).FirstOrDefault().ConversionTable;
            if (rewardTable != null)
            {
                var world = GameDll.World;
                if (world == null)
                    return;
                var adReward = rewardTable.SelectRandom(world, world.GetPlayer()?.Level ?? 1);
                var reward = adReward?.Token?.ID ?? "none";
                var amount = adReward?.Amount ?? 1;
                AddReward(reward,amount);
            }
        }
        
        /// <summary>
        /// Token and amount granted for the four tool uses; it is reset after each grant.
        /// </summary>
        public TokenRewardInfo TokenReward { get; set; }

        /// <summary>
        /// Token and amount for a tool reward. Quantity defaults to 0, which AddReward treats as
        /// nothing to grant.
        /// </summary>
        public struct TokenRewardInfo
        {
            public string TokenId;
            public int Quantity;
            public TokenRewardInfo(string token, int quantity = 0)
            {
                Quantity = quantity;
                TokenId = token;
            }
        }
        
        /// <summary>
        /// An unset reward has a null TokenId and grants nothing. After a grant the field is reset
        /// to a default value, so the same reward is not paid twice.
        /// </summary>
        void AddRewardToken()
        {
            if (TokenReward.TokenId == null)
                return;
            var tokenId = TokenReward.TokenId;
            var quantity = TokenReward.Quantity;
            AddReward(tokenId, quantity);
            TokenReward = new TokenRewardInfo();
        }
        public int WatchAdsLevel { get; set; } = 4;
        
        private bool _rewardPending = false;
        
        /// <summary>
        /// A quantity of 0 or an unresolvable token ID does nothing. The sign of the quantity picks
        /// deposit or withdraw, and the quantity is passed to the token table as given. The
        /// operation is tagged with the Ads reason and the incentivized-ads track name.
        /// </summary>
        void AddReward(string tokenId, int quantity)
        {
            var inventory = World.GetInventory();
            if (quantity == 0)
                return;
            var token = tokenId != null ? tokenId.ToToken() : null;
            if(token != null)
            {
                var value = new BaseTokenTable(token, quantity);
                var operation = new InventoryComponent.OperationContext(
                    value,
                    InventoryComponent.OperationContext.EReason.Ads,
                    InventoryComponent.OperationContext.EInteraction.OnlyIfError,
                    trackName: InventoryComponent.OperationContext.TRACK_INCENTIVIZED_ADS
                );
                
                if (quantity > 0)
                    inventory.Deposit(operation);
                else
                    inventory.Withdraw(operation);
            }
        }
        /// <summary>
        /// Events raised by this component. Listeners subscribe to refresh UI for errors, reduced
        /// timers, research center refreshes and availability changes.
        /// </summary>
        public EventHandler<GameError> raiseErrorClientOnly;
        public EventHandler<GameError> raiseError;
        public EventHandler<DateTime> BoatOrderTimerReduction;
        public EventHandler<DateTime> BuildingTimerReduction;
        public EventHandler<GarageOrderInfo> GarageOrderTimeReduction;
        public EventHandler RefreshResearchCenter;
        /// <summary>
        /// The bool is true only when the new status is Available.
        /// </summary>
        public EventHandler<bool> TruckAvailabilityChangeEvent;
        public EventHandler<bool> TimerAvailabilityChangeEvent;
        #endregion
        
        /// <summary>
        /// After base handling, only the truck and skip-time locations, each prefixed with
        /// "enter_section_", raise the matching availability event; all other locations reach base
        /// only.
        /// </summary>
        protected override void RaiseAvaillabilityChange(string location, atlas.AdsManager.AvailabilityStatus status)
        {
            base.RaiseAvaillabilityChange(location, status);
            if (location == "enter_section_" + menu_adstruck)
            {
                TruckAvailabilityChangeEvent?.Invoke(this, status == atlas.AdsManager.AvailabilityStatus.Available);
            }

            else if (location == "enter_section_" + menu_adskiptime)
            {
                TimerAvailabilityChangeEvent?.Invoke(this, status == atlas.AdsManager.AvailabilityStatus.Available);
            }
        }
        /// <summary>
        /// After any HudUnlock this re-checks truck availability and passes it through
        /// RaiseAvaillabilityChange, so truck listeners learn the current status once an ad flow
        /// ends.
        /// </summary>
        protected override void RaiseAdsEvent(AdEvent adEvent)
        {
            base.RaiseAdsEvent(adEvent);
            if (adEvent == AdEvent.HudUnlock)
            {
                RaiseAvaillabilityChange(location: "enter_section_" + menu_adstruck, status: AvailabilityStatus(AdUse.AdsTruck));
            }
        }

        #endregion
    }
}
