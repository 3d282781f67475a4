/*
 * Builds the text of developer on-screen display panels and provides a few switches that fake
 * advertising events. Most switches are static bool properties tagged with a Debug category. Their
 * setters store the flag and then add or remove a string-returning callback on the
 * OnScreenDisplayHandler of the DebugComponent instance. Each callback queries world components
 * and returns a fresh multi-line string. Build information is read from a JSON file in OnCreate
 * and kept in a static field, which the build-info panel and AddBuildInfoToCrashlytics both read.
 * The IFastAccess members pass lookups through to the base component and move them up one level.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Game.Components.Graphics;

using static Game.Utils.Extensions.GameExt;
using System.Text;
using Ixtarex.Aspects;
using Game.Components.PlayerProfile;
using Game.Components.Gameplay.Emotes;
using System.Linq;
using System.Reflection;
using Game.Online;
using EngineOnline.Engine;
using Game.Components.CRM;
using Game.Data.SemEvents;
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.Settings;
using EngineOnline.OnlinePlatform;
using Game.Social;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using atlas;
using Ixtarex.Atlas;
using Ixtarex.Firebase.Analytics;
using Ixtarex.Firebase.Crashlytics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ixtarex.Firebase;
using Game.Components.Market;
using Game.Components.Scene;
using Ixtarex.DeltaDNA;
using Game.Components.Gameplay;
using Game.Components.Gameplay.Buildings;
using Game.Components.Gameplay.Buildings.Orders;
using static Game.Data.MiniGameEvents.Calendar;
using Game.Data.MiniGameEvents.Extensions;
using Ixtarex.Util;
using Game.Components.Social;
using Game.Data.Social;
using Game.Data;
using Game.Components.Map;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.CustomerCare;
using Game.Components.Graphics.VFX;

namespace Game.Components.DebugUtilities
{
[Ixtarex.Engine.KeepInHeadlessMode(false)]
public class GlobalOnScreenDisplayComponent : Component, IFastAccess
{

    /// <summary>
    /// Holds the most recent text built by GOProfileValue, which clears and rebuilds it on each
    /// call, so other code can read the last snapshot without rebuilding it.
    /// </summary>
    public static string GOProfileStr { get; set; } = "";

    /// <summary>
    /// This relative file name is handed to FileUtils.LoadJsonFromFile in OnCreate and also appears
    /// in the "file not found" line of the build-info panel.
    /// </summary>
    private static string BuildInfoFilename { get; set; } = "buildinfos.json";
    /// <summary>
    /// Shared by all instances because it is static; it stays null until OnCreate runs and also
    /// when the file does not parse to a JSON object.
    /// </summary>
    private static JObject _jsonData;

    /// <summary>
    /// Removes the callback before it may add it again, so setting a switch to true twice
    /// subscribes it only once, and setting it to false unsubscribes it. The flag is stored even
    /// when no DebugComponent exists, and in that case nothing is subscribed.
    /// </summary>
    private static void RegisterOSD(ref bool memberVar, bool isEnable, DebugComponent.OnScreenDisplay callback)
    {
        memberVar = isEnable;
        var debug = DebugComponent.GetInstance();
        if (debug != null)
        {
            debug.OnScreenDisplayHandler -= callback;
            if (memberVar)
            {
                debug.OnScreenDisplayHandler += callback;
            }
        }
    }

    /// <summary>
    /// Same subscribe-after-unsubscribe sequence as RegisterOSD, kept separate for the ads-info
    /// panel.
    /// </summary>
    private static void RegisterAdsInfo(ref bool memberVar, bool isEnable, DebugComponent.OnScreenDisplay callback)
    {
        memberVar = isEnable;
        var debug = DebugComponent.GetInstance();
        if (debug != null)
        {
            debug.OnScreenDisplayHandler -= callback;
            if (memberVar)
            {
                debug.OnScreenDisplayHandler += callback;
            }
        }
    }

    /// <summary>
    /// Does not change the real ad inventory; it raises TruckAvailabilityChangeEvent with the ads
    /// component as sender, so listeners react as if truck ads had become available or unavailable.
    /// Nothing is raised unless the world has an ads building.
    /// </summary>
    private static void ChangeHasAdAvailable(ref bool memberVar, bool isEnable)
    {
        memberVar = isEnable;
        var debug = DebugComponent.GetInstance();
        if (debug != null && debug.World.GetAdsBuilding() != null)
        {
            var ads = debug.World.GetGameAdsComponent();
            ads?.TruckAvailabilityChangeEvent?.Invoke(ads, isEnable);
        }
    }

    /// <summary>
    /// Sets the HUD lock on the ads component and then raises the matching HudLock or HudUnlock
    /// event, so listeners see the same state the component now holds. Like ChangeHasAdAvailable,
    /// it does nothing beyond storing the flag when there is no ads building.
    /// </summary>
    private static void ChangeLockStatus(ref bool memberVar, bool isEnable)
    {
        memberVar = isEnable;
        var debug = DebugComponent.GetInstance();
        if (debug != null && debug.World.GetAdsBuilding() != null)
        {
            var ads = debug.World.GetGameAdsComponent();
            ads?.SetHudIsLocked(isEnable);
            ads?.InvokeAdEvent(isEnable ? EngineOnline.Engine.AdsComponent.AdEvent.HudLock : EngineOnline.Engine.AdsComponent.AdEvent.HudUnlock);
        }
    }

    /// <summary>
    /// Fakes the start or end of an ad by raising MusikPaused or MusikResumed; no ad is actually
    /// played, only the listeners react.
    /// </summary>
    private static void Mute_ads(ref bool memberVar, bool isEnable)
    {
        // The flag is stored even when no DebugComponent exists, so the getter can report true
        // although no event was raised.
        memberVar = isEnable;
        var debug = DebugComponent.GetInstance();
        if (debug != null)
        {
            debug.World.GetGameAdsComponent()?.InvokeAdEvent(isEnable ? EngineOnline.Engine.AdsComponent.AdEvent.MusikPaused : EngineOnline.Engine.AdsComponent.AdEvent.MusikResumed);
        }
    }

    #region Ads
    /// <summary>
    /// The getter returns the stored flag, which records the last value set rather than the real
    /// music state.
    /// </summary>
    [Debug("Ads")]
    public static bool muteAds
    {
        get { return muteMusicTroughAds; }
        set { Mute_ads(ref muteMusicTroughAds, value); }
    }
    private static bool muteMusicTroughAds = false;

    [Debug("Ads")]
    public static bool ChangeAdsAvailability
    {
        get { return HasAdsAvailable; }
        set { ChangeHasAdAvailable(ref HasAdsAvailable, value); }
    }
    private static bool HasAdsAvailable = false;

    [Debug("Ads")]
    public static bool ChangeHudLock
    {
        get { return HudIsLocked; }
        set { ChangeLockStatus(ref HudIsLocked, value); }
    }
    private static bool HudIsLocked = false;

    /// <summary>
    /// Prints one block per ad use, each with the menu location field and the availability status
    /// for that use. The incentivized and timer-reduction entries pass the location value itself to
    /// AvailabilityStatus instead of an AdUse member. When there is no ads component, only a single
    /// explanatory line is returned.
    /// </summary>
    public static string AdsInfoValue()
    {
        StringBuilder str = new StringBuilder();
        GameAdsComponent ads = DebugComponent.GetInstance().World.GetGameAdsComponent();
        if (ads == null)
        {
            str.AppendLine("The AdsComponent does not exist");
            return str.ToString();
        }

        const string separator = "------------------------------------------";
        str.AppendLine("-------------------------------------------");
        str.AppendLine($"Ads Initialized : {ads.isInit}");
        str.AppendLine(separator);
        str.AppendLine("Ads Location : " + ads.menu_adstruck);
        str.AppendLine("Ads in truck availability : " + ads.AvailabilityStatus(GameAdsComponent.AdUse.AdsTruck).ToString());
        str.AppendLine(separator);
        str.AppendLine("Ads Location : " + ads.menu_adskiptime);
        str.AppendLine("Ads for timer reduction : " + ads.AvailabilityStatus(GameAdsComponent.AdUse.ReduceTimerBoatOrder).ToString());
        str.AppendLine(separator);
        str.AppendLine("Ads Location : " + ads.menu_adskeys);
        str.AppendLine("Ads for Key adding : " + ads.AvailabilityStatus(GameAdsComponent.AdUse.AddKey).ToString());
        str.AppendLine(separator);
        str.AppendLine("Ads Location : " + ads.menu_adsbprefresh);
        str.AppendLine("Ads for Research center refresh : " + ads.AvailabilityStatus(GameAdsComponent.AdUse.ResearchCenterRefresh).ToString());
        str.AppendLine(separator);
        str.AppendLine("Ads Location : " + ads.incentivized_location);
        str.AppendLine("Ads for incentivized_location : " + ads.AvailabilityStatus(ads.incentivized_location).ToString());
        str.AppendLine(separator);
        str.AppendLine("Ads Location : " + ads.timer_reduction_location);
        str.AppendLine("Ads for timer_reduction_location : " + ads.AvailabilityStatus(ads.timer_reduction_location).ToString());
        str.AppendLine(separator);
        str.AppendLine("Ads Location : " + ads.menu_adsclearing);
        str.AppendLine("Ads for Research center refresh : " + ads.AvailabilityStatus(GameAdsComponent.AdUse.ClearingTool).ToString());
        str.AppendLine(separator);
        str.AppendLine("Ads Location : " + ads.menu_adsstorage);
        str.AppendLine("Ads for Research center refresh : " + ads.AvailabilityStatus(GameAdsComponent.AdUse.ToolIncreaseStorage).ToString());
        str.AppendLine(separator);
        str.AppendLine("Ads Location : " + ads.menu_adsexpansion);
        str.AppendLine("Ads for Research center refresh : " + ads.AvailabilityStatus(GameAdsComponent.AdUse.ToolExpansionArea).ToString());
        str.AppendLine(separator);
        str.AppendLine("Ads Location : " + ads.menu_adsmissing);
        str.AppendLine("Ads for Research center refresh : " + ads.AvailabilityStatus(GameAdsComponent.AdUse.ToolIngredients).ToString());
        str.AppendLine(separator);
        str.AppendLine("Ads Location : " + ads.menu_adskeyrace);
        str.AppendLine("Ads for Research center refresh : " + ads.AvailabilityStatus(GameAdsComponent.AdUse.AddKeyRace).ToString());
        str.AppendLine(separator);
        str.AppendLine("Ads Location : " + ads.menu_adskeygarage);
        str.AppendLine("Ads for Research center refresh : " + ads.AvailabilityStatus(GameAdsComponent.AdUse.AddKeyGarage).ToString());
        return str.ToString();
    }

    /// <summary>
    /// Reads the result field directly, so a null argument throws a NullReferenceException.
    /// </summary>
    public static string AdsResutToString(GameAdsComponent gameAdsComponent)
    {
        return gameAdsComponent.result.ToString();
    }

    [Debug("Ads")]
    public static bool DisplayAdsInfo
    {
        get => _AdsInfosShow;
        set => RegisterAdsInfo(ref _AdsInfosShow, value, AdsInfoValue);
    }
    private static bool _AdsInfosShow = false;

    [Debug("OSD")]
    public static bool DisplayGameplayInfo
    {
        get => _dbgGameplayInfo;
        set => RegisterOSD(ref _dbgGameplayInfo, value, _GameplayOSDValue);
    }
    private static bool _dbgGameplayInfo = false;
    /// <summary>
    /// Starts from an empty sequence so that, when no scene is loaded or the map is missing, the
    /// loop runs zero times and the panel is blank. Otherwise it lists only buildings that are
    /// TimedModularComponent, one line each with the data id and leaderboard id.
    /// </summary>
    private static string _GameplayOSDValue()
    {
        StringBuilder str = new StringBuilder();
        var disp = DebugComponent.GetInstance();

        var world = disp.World;
        var bldgList = Enumerable.Empty<BuildingComponent>();
        var inventory = world?.GetInventory();

        if (world?.IsSceneLoaded() == true)
        {
            // The null-coalescing fallback keeps the empty sequence when GetMap returns null.
            bldgList = world.GetMap()?.GetBuildings(true) ?? bldgList;
        }

        foreach (var item in bldgList.OfType<TimedModularComponent>())
        {
            str.AppendLine($"'{item.Data.Id}' Leaderboard : {item.LeaderboardID}.");
        }
        return str.ToString();
    }

    [Debug("OSD")]
    public static bool DisplayClanInfo
    {
        get => _dbgClanInfo;
        set => RegisterOSD(ref _dbgClanInfo, value, _ClanOSDValue);
    }
    private static bool _dbgClanInfo = false;
    /// <summary>
    /// Writes nothing for a null component; a component without a clan prints an empty name,
    /// because the null-conditional call yields null.
    /// </summary>
    private static void _ClanOSDWriteInfo(StringBuilder str, GameSocialComponent social, string prefix)
    {
        if (social != null)
        {
            str.AppendLine($"<{prefix}>");
            str.AppendLine($"Player Clan : {social.PlayerClan?.GetDisplayName()}");
        }
    }
    /// <summary>
    /// Searches the world root in the Leaf direction, so a world holding several
    /// GameSocialComponent instances produces one "&lt;client&gt;" block for each.
    /// </summary>
    private static string _ClanOSDValue()
    {
        StringBuilder str = new StringBuilder();
        var disp = DebugComponent.GetInstance();
        var world = disp.World;

        foreach (var item in world.Root.FindComponents<GameSocialComponent>(GameExt.FindDirection.Leaf))
        {
            _ClanOSDWriteInfo(str, item, "client");
        }

        return str.ToString();
    }

    /// <summary>
    /// Build Info
    /// </summary>
    [Debug("OSD")]
    public static bool DisplayBuildInfo
    {
        get { return _dbgOSDBuildInfo; }
        set { RegisterOSD(ref _dbgOSDBuildInfo, value, BuildInfoOSDValue); }
    }
    private static bool _dbgOSDBuildInfo = false;

    /// <summary>
    /// add build infos informations to crashlytics
    /// </summary>
    public static void AddBuildInfoToCrashlytics()
    {
        // Each property of the build-info JSON becomes one Crashlytics string, with the property
        // value as the first argument and the name, or an empty string, as the second. When the
        // JSON was not loaded, a single "false" entry is written under BuildInfoFound.
        if (_jsonData != null && Crashlytics.Instance != null)
        {
            foreach (var property in _jsonData.OfType<JProperty>())
            {
                Crashlytics.Instance.SetString($"{property.Value}", property.Name??"");
            }
        } else {
            Crashlytics.Instance.SetString("false", "BuildInfoFound");
        }
    }

    #region Skill
    [Debug("OSD")]
    public static bool DisplaySkillInfo
    {
        get { return _skillInfo; }
        set { RegisterOSD(ref _skillInfo, value, SkillInfoOSDValue); }
    }
    private static bool _skillInfo = false;
    /// <summary>
    /// Reads the skill component through GameApplication.Instance.World rather than through the
    /// DebugComponent, and returns an empty string when that world has no skill component.
    /// </summary>
    public static string SkillInfoOSDValue()
    {
        StringBuilder str = new StringBuilder();
        Game.Components.Gameplay.MiniGames.racing.SkillComponent skillComp = Ixtarex.Engine.GameApplication.Instance.World.GetSkillComponent();
        if (skillComp != null)
        {
            str.AppendLine($"Skill previous score {skillComp.previousSkillScore}");
            str.AppendLine($"Skill current score {skillComp.skillScore}");

            int endIdxt = skillComp.__ListRace.Count;
            // The latest race is the last element of the list; the Count check keeps an empty list
            // from indexing at -1.
            if (endIdxt > 0)
            {
                str.AppendLine($"Skill latest race score {skillComp.__ListRace[endIdxt - 1].perEventScore}");
            }
        }

        return str.ToString();
    }

    #endregion Skill

    /// <summary>
    /// Sections are added only when their source exists. Build-info pairs come first, or a
    /// not-found line. Client and session details are added only with a client component, DLC
    /// details only when the loader returns an instance and DLC is enabled, alias and Crashlytics
    /// state only for a valid federated id, and DeltaDNA keys only when that singleton exists.
    /// </summary>
    public static string BuildInfoOSDValue()
    {
        StringBuilder ret = new StringBuilder();
        if (_jsonData == null)
        {
            ret.AppendLine("BuildInfo " + BuildInfoFilename + " file not found");
        }
        else
        {
            foreach (var property in _jsonData.OfType<JProperty>())
            {
                ret.AppendLine($"{property.Name} = {property.Value}");
            }
        }

        ret.AppendLine($"IsDevelopment = {PlatformInfo.IsDevelopment()}");

        Ixtarex.Engine.World world = DebugComponent.GetInstance().World;
        var client = world.GetClient();

        if (client != null)
        {
            ret.AppendLine($"Client Mode = {client.CurrentClientMode}");
            ret.AppendLine($"Client ID   = " + GameApplication.Instance.ClientId);
            ret.AppendLine($"Country  = " + world?.GetAuthentication()?.DeviceInfos?.Country);
            ret.AppendLine($"DataCenter   = " + world?.GetClient()?.Session()?.Federation.DatacenterName);
            ret.AppendLine($"Portal Env   = " + world?.GetPortal()?.EnvironmentId);
            ret.AppendLine($"Version   = " + GameApplication.Instance.Version);
            ret.AppendLine($"Revision   = " + GameApplication.Instance.Revision);
        }

        var gdc = GameDlcComponent.SafeLoader.GetInst(world);
        if( gdc != null && GameDlcComponent.ENABLED )
        {
            ret.AppendLine($"DLC Revision : {gdc.Rev}");
            ret.AppendLine("DLC Config   : " + gdc.Save.lastConfigName );
            ret.AppendLine("DLC AB Test  : " + gdc.Save.selectedABTest.name );
        }
        ret.AppendLine($"Data Scope   = {GameDataComponent.VersionScope}");

        // Crashlytics state is inside this block, so it does not appear until the player has a
        // valid federated id.
        var pid = EngineOnline.Engine.AuthenticationExtensions.GetAuthentication(world).FedId;
        if ( pid.IsValid )
        {
            var socialComponent = world.GetSocial().GetUserComponent<GameSocialComponent>(pid);
            if (socialComponent != null)
            {
                ret.AppendLine("Alias = " + socialComponent.CachedAlias);
            }
            ret.AppendLine($"Crashlytics Enabled= {Crashlytics.Instance.Enabled} IsReady={Crashlytics.Instance.IsReady} Available={Crashlytics.Instance.Available}");
        }

        if (DDNA.Instance != null)
        {
            ret.AppendLine($"DDNA config envKey = {DDNA.Instance.Config.environmentKey} (0=dev, 1=live)");
            ret.AppendLine("DDNA active envKey = " + DDNA.Instance.EnvironmentKey);
        }

        return ret.ToString();
    }
    #endregion Ads

    #region HotPatch
    /// <summary>
    /// Loads the build-info file once per component creation; the `as JObject` cast turns any other
    /// JSON shape into null, which the panels then report as a missing file.
    /// </summary>
    protected override void OnCreate() {
        _jsonData = FileUtils.LoadJsonFromFile(BuildInfoFilename) as JObject;
    }


    #region RenderStatus FPS
    /// <summary>
    /// Ring buffer of FPS samples indexed by fps_avg_cnt modulo 512; it starts as all zeros.
    /// </summary>
    static int[] fps_avg = new int[fps_avg_buffer_size];
    const int fps_avg_buffer_size = 512;
    /// <summary>
    /// Counts samples taken so far; only its value modulo the buffer size picks the slot.
    /// </summary>
    static int fps_avg_cnt;

    [Debug("OSD")]
    public static bool DisplayFPS {
        get { return _displayFPS; }
        set { RegisterOSD(ref _displayFPS, value, RenderStatsOSDValue); }
    }
    private static bool _displayFPS = false;

    /// <summary>
    /// Each call records one FPS sample and then averages the whole 512-slot buffer. Slots not yet
    /// written still hold zero, so after 128 calls at 60 FPS the average reads 15; it reaches the
    /// true mean only once 512 samples exist. The remaining lines list the public fields of the
    /// FrameStats object by reflection, followed by total allocated memory.
    /// </summary>
    public static string RenderStatsOSDValue() {
        fps_avg[(fps_avg_cnt % fps_avg_buffer_size)] = GameApplication.Instance.FrameStats.FPS;
        ++fps_avg_cnt;
        float fps_avg_fl = (float)fps_avg.Sum() / fps_avg_buffer_size;

        StringBuilder ret = new StringBuilder();
        // GetFields returns public fields only, so any FrameStats values exposed as properties are
        // not listed.
        foreach(var pi in GameApplication.Instance.FrameStats.GetType().GetFields()) {
            ret.AppendLine($"{pi.Name} = {pi.GetValue(GameApplication.Instance.FrameStats)}");
        }

        ret.AppendLine($"fps avg = {fps_avg_fl}");
        ret.AppendLine($"mem {MemoryMonitor.GetTotalMemoryAllocated()}");
        return ret.ToString();
    }
    #endregion RenderStatus FPS

    #region  FXAA Status

    [Debug("OSD")]
    public static bool ShowFXAAStatus
    {
        get { return _displayFXAA; }
    set { RegisterOSD(ref _displayFXAA, value, DisplayFXAAStatus); }
    }
    private static bool _displayFXAA = false;

    /// <summary>
    /// Reads the static FXAA.Enable value each time the panel is drawn, so the output follows
    /// changes without toggling the panel.
    /// </summary>
    public static string DisplayFXAAStatus()
    {
        StringBuilder str = new StringBuilder();
        str.AppendLine($"Enabled FXAA: {FXAA.Enable}");
        return str.ToString();
    }

    #endregion FXAA Status

    #region Connection
    [Debug("OSD")]
    public static bool DisplayConnection {
        get { return _displayConnection; }
        set { RegisterOSD(ref _displayConnection, value, ConnectionStatsOSDValue); }
    }
    private static bool _displayConnection = false;

    /// <summary>
    /// The client section uses an `as` cast, so a client component of another type prints "No
    /// client component" just as a missing one does.
    /// </summary>
    public static string ConnectionStatsOSDValue() {
        string str = "";
        AuthenticationComponent auth = GameApplication.Instance.World.GetAuthentication();
        if(auth!=null){
            str += "FedID: " + auth.FedId.ToString() + "\n";
        } else {
            str += "No authentication component\n";
        }
        var pcomp = GameApplication.Instance.World.GetClient() as GameClientComponent;
        if (pcomp != null) {
            str += "LinkId: \n";
            str += "ConnectionState:\n";
        } else {
            str += "No client component\n";
        }

        return str;
    }
    #endregion Connection

    #region Market
    [Debug("Market")]
    public static bool DisplayMarket {
        get { return _displayMarket; }
        set { RegisterOSD(ref _displayMarket, value, MarketStatsOSDValue); }
    }
    private static bool _displayMarket = false;

    /// <summary>
    /// Prints nothing unless the federated id is valid and the player has a MarketComponent. The
    /// NPC offer and AI purchase lines show the moment of the next event, computed as the last
    /// timestamp plus the fixed interval, rather than the time remaining. The newspaper line shows
    /// the remaining seconds from NewspaperManager.
    /// </summary>
    public static string MarketStatsOSDValue()
    {
        string str = "";
        var world = DebugComponent.GetInstance().World;
        EngineOnline.OnlinePlatform.Credential fid = EngineOnline.Engine.AuthenticationExtensions.GetAuthentication(world).FedId;

        if (fid.IsValid){
            var marketComp = ProfileComponentsExtension.GetProfileComponent<MarketComponent>(world, fid);
            var npmg = world.GetGlobalComponent<NewspaperManager>();

            if (marketComp != null) {
                str += $"new ads in: {npmg.GetTimeUntilFreeNewspaper()}s\n";
                str += "new H offers in: " + (marketComp.LastNPCMarketRefreshTimestamp + MarketComponent.NCP_MARKET_REFRESH_INTERVAL).ToDebug() + "\n";
                str += "H buys in: " + (marketComp.AILastPurchaseTime + MarketComponent.AI_BUY_OFFER_INTERVAL).ToDebug() + "\n";
            }
        }

        return str;
    }

    #endregion Market

    #region TLE
    [Debug("OSD")]
    public static bool DisplayTimeLimitedEvents {
        get { return _displayTLE; }
        set { RegisterOSD(ref _displayTLE, value, TimeLimitedEventsOSD); }
    }
    private static bool _displayTLE = false;
    /// <summary>
    /// Uses the world of the DebugComponent; TimeLimitedEventsOSDW takes the world as a parameter,
    /// so the same report can be built for a given world.
    /// </summary>
    public static string TimeLimitedEventsOSD() {
        var world = DebugComponent.GetInstance().World;
        return TimeLimitedEventsOSDW(world);
    }
    /// <summary>
    /// Builds up to four sections in order: all time-limited events, boost groups, minigame
    /// calendar events and the active minigame. The last two are independent of the time-limited
    /// event component, so they still appear when that component is null.
    /// </summary>
    public static string TimeLimitedEventsOSDW(Ixtarex.Engine.World world) {
        StringBuilder ret = new StringBuilder();
        ret.AppendLine("TLE:");

        var gtle = world.GetGameTLE();

        if (gtle != null)
        {
            foreach (var e in gtle.GetEvents<EngineOnline.Engine.TimeLimitedEvent>()) {
                // Allow custom debug string
                if (e is DebugEvent debugEvent) ret.Append(debugEvent.PrettyName);

                // "•" marks events the player can join and "[IGNORED]" the rest; s|p|f is
                // IsStarted|IsInProgress|IsFinished, so a running event shows "True|True|False".
                ret.AppendLine(
                    $" {(e.CanParticipate ? "• " : "[IGNORED] ")}{e.Id} ({e.SemName}) •• {e.StartDate.ToDebug(false)} -to- {e.EndDate.ToDebug(false)} •• s|p|f={e.IsStarted(world)}|{e.IsInProgress(world)}|{e.IsFinished(world)}"
                );
            }

            var boosts = gtle.GetEvents<BoostSemEvent>().ToList();
            if ( boosts.Any() )
            {
                ret.AppendLine();
                ret.AppendLine("Boosts :");
                // Groups are numbered from 0 and their sub-events from 0 under each group; ids are
                // shortened to their first eight characters, which needs ids at least that long.
                for(int e=0, n=boosts.Count; e<n; ++e ) {
                    var boostGroup = boosts[e];
                    var boostEvents = boostGroup.SubEvents.ToList();
                    ret.AppendLine($" {e}) {boostGroup.Id.Substring(0,8)} : Avail={boostGroup.CanParticipate}, Active={boostGroup.IsActive(world)}, Num Events={boostEvents.Count}");
                    for(int i=0, n2=boostEvents.Count; i<n2; ++i ) {
                        var boostEvent = boostEvents[i];
                        // Building target names come first, then token target names, joined with
                        // commas on the Targets line.
                        var tokenNames = boostEvent.Data.AllBuildingTargets.Select(b => b.Name).Concat(boostEvent.Data.AllTokenTargets.Select(t => t.Name));
                        ret.AppendLine($"  {i}) {boostEvent.Data.Id} : Boost={boostEvent.Boost} ({boostEvent.Data.Boost}), Type={boostEvent.Data.Type}, Active={boostEvent.IsActive(world)}");

                        ret.AppendLine($"      Targets=" + string.Join(", ", tokenNames));

                        // Only day-specific boosts have start and end dates printed.
                        if (boostEvent.IsDaySpecific) {
                            ret.AppendLine("      Start=" + boostEvent.StartDate.ToDebug(false) + " -> End=" + boostEvent.EndDate.ToDebug(false));
                        }
                    }
                }
            }
        }

        var cal = SemCalendar.Client;
        if (cal.AllEvents.Any())
        {
            ret.AppendLine();
            ret.AppendLine("Minigame :");
            foreach (var evt in cal.AllEvents)
            {
                // The seed is formatted as hexadecimal right-aligned in eight characters, so a
                // seed of 255 prints as "      ff".
                ret.AppendLine($" {evt.Id.Substring(0, 8)} •• Type: {evt.GetType().Name} •• W={evt.UpcomingDuration}, C={evt.ResultsDuration}, S={evt.Seed,8:x}");
                // A star marks the phase the event is in now. The three lines cover consecutive
                // ranges: warm-up start to start, start to end, and end to the removal date.
                ret.AppendLine("   " + (evt.IsWarmingUp()          ? "*" : " ") + "Warm up  : " + evt.GetWarmUpStartDate().ToDebug(false) + " -to- " + evt.StartDate.ToDebug(false));
                ret.AppendLine("   " + (evt.IsRunning()            ? "*" : " ") + "Progress : " + evt.StartDate.ToDebug(false) + " -to- " + evt.EndDate.ToDebug(false));
                ret.AppendLine("   " + (evt.IsCoolingOff()         ? "*" : " ") + "Cool off : " + evt.EndDate.ToDebug(false) + " -to - " + evt.GetRemoveDate().ToDebug(false));
            }
        }

        // Find current in-progress active event
        var eventsMgr = world.GetEventMgr();
        // The null-conditional access leaves out the active-minigame section when there is no
        // event manager or no active event.
        var evt2      = eventsMgr?.ActiveEvent;
        if (evt2 != null)
        {
            ret.AppendLine();
            ret.AppendLine("Minigame (" + evt2.UniqueID.Substring(0, 8) + "):");
            ret.AppendLine($" State: {evt2.State}, Score: {evt2.Score} Comp.: {evt2.CompensationsPending}, Rewards: {evt2.RewardsPending}");
        }

        return ret.ToString();
    }


    #endregion TLE

    #region TrafficEmotes
    [Debug("OSD")]
    public static bool DisplayTrafficEmotes { get => _displayEmotes; set => RegisterOSD(ref _displayEmotes, value, TrafficEmotesOSD); }
    private static bool _displayEmotes = false;
    /// <summary>
    /// Numbers each emote from 0 and adds the broadcaster's game object when there is one. It then
    /// adds optional lines for a valid next-available time, a non-null area, and the listener with
    /// its position and the world position of its bubble anchor.
    /// </summary>
    public static string TrafficEmotesOSD()
    {
        var emoteManager = EmoteManagerComponent.SafeLoader.Client;
        var str = new StringBuilder();
        if (emoteManager != null)
        {
            var emoteList = emoteManager.Emotes.OfType<EmoteManagerComponent.EmoteInfo>().ToList();
            for (int i = 0, n = emoteList.Count; i < n; ++i)
            {
                var emoteInfo   = emoteList[i];
                var listener    = emoteInfo.GetListener();
                var broadcaster = emoteInfo.GetBroadcaster();

                if (broadcaster == null)
                    str.AppendLine($"[{i}] \"{emoteInfo.Data.Id}\"");
                else
                    str.AppendLine($"[{i}] \"{emoteInfo.Data.Id}\" by \"{broadcaster?.GameObject}\"");
                if (emoteInfo.NextAvailTime.IsValid())  str.AppendLine("  Next = " + emoteInfo.NextAvailTime.ToDebug());
                if (emoteInfo.area != null)             str.AppendLine($"  Area = {emoteInfo.area}");
                if (listener != null)                   str.AppendLine($"  Listener = {listener}"
                                                                     + $" @ {listener?.ListenerPosition}"
                                                                     + $", {listener?.EmoteBubbleAnchor.WorldPosition.ToDebug()}"
                                                                     );
            }
        }

        return str.ToString();
    }
    #endregion TrafficEmotes

    #region Friends
    [Debug("OSD")]
    public static bool DisplayFriends { get => _displayFriends; set => RegisterOSD(ref _displayFriends, value, FriendsOSD); }
    private static bool _displayFriends = false;
    /// <summary>
    /// Uses GameDll.World; the social component is looked up only for a valid federated id, and
    /// without one the panel is empty. Each friend prints as display name and federated id.
    /// </summary>
    public static string FriendsOSD()
    {
        var authComp = GameDll.World.GetAuthentication();
        var socialComponent = authComp.FedId.IsValid ? GameDll.World.GetSocial().GetUserComponent<GameSocialComponent>(authComp.FedId) : null;
        var strBuild = new StringBuilder();
        if (socialComponent != null)
        {
            foreach(var f in socialComponent.Friends.friends)
            {
                strBuild.AppendLine(f.info.DisplayName + " : " + f.info.FedId);
            }
        }
        return strBuild.ToString();
    }
    #endregion Friends


    #region Clan Competition
    [Debug("OSD")]
    public static bool DisplayClanCompetition { get => _displayClanCompetition; set => RegisterOSD(ref _displayClanCompetition, value, ClanCompetitionOSD); }
    private static bool _displayClanCompetition = false;

    /// <summary>
    /// Tasks without a valid end time get no suffix. Taken tasks show when they expire and untaken
    /// ones show when they become ready, both taken from the same EndTime.
    /// </summary>
    private static void _PrintClanCompetitionTasks(StringBuilder sstr, System.Collections.Generic.IReadOnlyList<ClanCompetitionComponent.TaskHandle> handles)
    {
        for (int i = 0, n = handles.Count; i < n; ++i)
        {
            var handle = handles[i];
            var task   = handle.Task;

            sstr.Append($"...Task [{i}] = {handle}");
            if (!task.EndTime.IsValid())
                sstr.AppendLine();
            else if (task.IsTaken)
                sstr.AppendLine(" (Expires @ " + task.EndTime.ToDebug() + ")");
            else
                sstr.AppendLine(" (Ready @ " + task.EndTime.ToDebug() + ")");
        }
    }

    /// <summary>
    /// Prints the state and end time, then the board tasks and the active tasks through the same
    /// helper, then this clan's task and progress as done over the league's task count, for example
    /// "3/5". It returns an empty string when the clan competition component is absent.
    /// </summary>
    public static string ClanCompetitionOSD()
    {
        var clanCompComp = ClanCompetitionComponent.SafeLoader.Client;
        if (clanCompComp == null)
            return string.Empty;

        var sstr = new StringBuilder();
        sstr.AppendLine("State : " + (clanCompComp.IsPaused ? "Paused" : "In Progress") + " (" + clanCompComp.EndTime.ToDebug() + ")");

        sstr.AppendLine("Board :");
        _PrintClanCompetitionTasks(sstr, clanCompComp.Tasks);

        sstr.AppendLine("Actives :");
        _PrintClanCompetitionTasks(sstr, clanCompComp.TasksActive);

        sstr.AppendLine($"Our Task  = {clanCompComp.OurTask}");
        sstr.AppendLine($"Task Info = {clanCompComp.OurTaskInfo}");
        sstr.AppendLine($"Progress  = {clanCompComp.OurNumDone}/{clanCompComp.League.NumPlayerTasks}");

        return sstr.ToString();
    }
    #endregion

    #region GO Profile
    [Debug("OSD")]
    public static bool DisplayGOProfile {
        get { return _displayGOProfile; }
        set { RegisterOSD(ref _displayGOProfile, value, GOProfileValue); }
    }
    private static bool _displayGOProfile = false;

    /// <summary>
    /// Clears the static GOProfileStr first and rebuilds it on every call, so GOProfileStr and the
    /// returned string are the same snapshot. Device identity comes first, then the loaded option
    /// profile name per category, then screen metrics before and after override, texture mip
    /// settings and the safe area.
    /// </summary>
    public static string GOProfileValue() {
        GOProfileStr = "";
        Ixtarex.Engine.World world = DebugComponent.GetInstance().World;
        var gameOptionManager = world.GetApplicationSystem<GameOptionManager>();
        
        GOProfileStr += $" (Manufacturer = {AtlasPerformanceProvider.DeviceManufacturer}) \n";
        GOProfileStr += $" (Architecture = {AtlasPerformanceProvider.DeviceArchitecture}) \n";
        GOProfileStr += $" (MicroArchitecture = {AtlasPerformanceProvider.DeviceMicroArchitecture}) \n";
        GOProfileStr += $" (DeviceModel = {AtlasPerformanceProvider.DeviceModel}) \n";
        GOProfileStr += $" (Renderer = {AtlasPerformanceProvider.DeviceGPU}) \n";
        GOProfileStr += $" (IsTablet = {PerformanceOptionApplierComponent.IsTablet()}) \n";
        GOProfileStr += $"\n";

        // Buffer for the profile-name queries, starting at 64 characters with a hard maximum of
        // 4096; StringBuilder throws if an append would go past the maximum.
        StringBuilder profileNameString = new StringBuilder(64, 4096);
        atlas.GameOptions.GetLoadedProfileName(profileNameString, "GPU_RENDERER");
        GOProfileStr += "PROFILE_RENDERER:  " + profileNameString.ToString() + "\n";
        // Cleared between queries so each profile name is read without the previous one in front
        // of it.
        profileNameString.Clear();
        atlas.GameOptions.GetLoadedProfileName(profileNameString, "GPU");
        GOProfileStr += "PROFILE_GPU:  " + profileNameString.ToString() + "\n";
        profileNameString.Clear();
        atlas.GameOptions.GetLoadedProfileName(profileNameString, "CPU");
        GOProfileStr += "PROFILE_CPU:  " + profileNameString.ToString() + "\n";
        profileNameString.Clear();
        atlas.GameOptions.GetLoadedProfileName(profileNameString, "MEM");
        GOProfileStr += "PROFILE_MEM:  " + profileNameString.ToString() + "\n";
        profileNameString.Clear();
        atlas.GameOptions.GetLoadedProfileName(profileNameString, "GPU_BUGS");
        GOProfileStr += "GPU_BUGS:  " + profileNameString.ToString() + "\n";
        GOProfileStr += $"\n";

        GOProfileStr += "ScreenInch:  " + GameOptionComponent.ScreenInch.ToString() + "\n";
        GOProfileStr += $"Native Screen Scale / Density:  {PlatformInfo.NativeScale}\n";

        GOProfileStr += $"\n";
        GOProfileStr += "Original ScreenPixel: " + GameOptionComponent.ScreenPixelOriginal.ToString() + "\n";
        GOProfileStr += $"Original DensityDpi:  {GameOptionComponent.DensityDpiOriginal}\n";
        GOProfileStr += $"Original Density:  {GameOptionComponent.DensityOriginal}\n";
        GOProfileStr += $"Original ScreenScale:  {GameOptionComponent.ScreenScaleOriginal}\n";

        // Only screenPixel is printed; screenInch is built from the same PlatformInfo source but
        // not written out.
        Vector2 screenInch = new Vector2(PlatformInfo.ScreenInchWidth, PlatformInfo.ScreenInchHeight);
        Vector2 screenPixel = new Vector2(PlatformInfo.ScreenPixelWidth, PlatformInfo.ScreenPixelHeight);

        GOProfileStr += $"\n";
        GOProfileStr += "Overriden ScreenPixel:  " + screenPixel.ToString() + "\n";
        GOProfileStr += $"Overriden DensityDpi:  {GameOptionComponent.DensityDpiOverride}\n";
        GOProfileStr += $"Overriden Density:  {PlatformInfo.Density}\n";
        GOProfileStr += $"Overriden ScreenScale:  {PlatformInfo.ScreenScale}\n";

        GOProfileStr += $"\n";
        GOProfileStr += $"SkipMipmapLevelCount / EnableForceBias: {TexturePolicySelector.SkipMipmapLevelCount} / {GameOptionComponent.ForceEnableSpriteMipMapBias}\n";

        var safeArea = PlatformInfo.SafeArea;
        // No trailing newline, so this is the last line of the panel.
        GOProfileStr += $"SafeArea top={safeArea.Top} right={safeArea.Right} bottom={safeArea.Bottom} left={safeArea.Left}";

        return GOProfileStr;

    }
    #endregion GO Profile

    #region VFX
    [Debug("OSD")]
    public static bool DisplayVfxSpawned
    {
        get { return _displayVfxSpawned; }
        // Unlike the other switches, when the world has no VFX manager the flag is left unchanged
        // and nothing is subscribed. The callback is an instance method of the manager present at
        // the time the switch is set.
        set
        {
            VFXManager vfxManager = GameApplication.Instance?.World.GetVfxMgr();
            if (vfxManager != null)
            {
                RegisterOSD(ref _displayVfxSpawned, value, vfxManager.RenderVFXOSDValue);
            }
        }
    }
    private static bool _displayVfxSpawned = false;
    #endregion VFX

    #region Inventory
    [Debug("OSD")]
    public static bool DisplayInventoryInfo { get => s_osdInventory; set => RegisterOSD(ref s_osdInventory, value, _OSD_InventoryInfo); }
    private static bool s_osdInventory = false;
    /// <summary>
    /// Lists the random-loot counters as current over initial, for example "3 / 10", and returns an
    /// empty string when there is no client inventory.
    /// </summary>
    private static string _OSD_InventoryInfo()
    {
        var inventory = InventoryComponent.SafeLoader.Client;
        var str = new StringBuilder();
        if (inventory != null)
        {
            str.AppendLine("[Random Loot Counters]");
            foreach (var info in inventory.DEBUG_GetCounterInfos())
                str.AppendLine($"  {info.id} = {info.currentCounter} / {info.initialCounter}");
        }
        return str.ToString();
    }
    #endregion Inventory

    #region Car Washer
    [Debug("OSD")]
    public static bool DisplayAtCarWasherInfo { get => s_osdAtCarWasher; set => RegisterOSD(ref s_osdAtCarWasher, value, _OSD_AtCarWasherInfo); }
    private static bool s_osdAtCarWasher = false;
    /// <summary>
    /// Prints the release and cheater flags, the sum of the amounts of all local inventory
    /// operations, and one line per detection event as platform-type-event-occurrence-last date.
    /// </summary>
    private static string _OSD_AtCarWasherInfo()
    {
        var debug = DebugComponent.GetInstance();
        var str = new StringBuilder();
        if (debug != null)
        {
            ATCarWasher washer = debug.World.GetCarWasherAT();
            if (washer != null)
            {
                str.AppendLine($"IsReleaseBuild {washer.IsRelease}");
                str.AppendLine($"IsCheater {washer.IsCheater}");
                str.AppendLine($"InvOp amount {washer.InvLocalOperations.Sum(op => op.Amount)}");
                str.AppendLine("[Dectections cheat :]");
                foreach (var atEvent in washer.AtEventsList)
                    str.AppendLine($"{atEvent.PlatformType}-{atEvent.EventType}-{atEvent.Occurency}-{atEvent.LastDate}");
            }
        }
        return str.ToString();
    }
    #endregion Car Washer

    #region Diagnostic
    [Debug("OSD")]
    public static bool DisplayDiagnostic { get => s_osdDiagnostic; set => RegisterOSD(ref s_osdDiagnostic, value, _OSD_DiagnosticInfo); }
    private static bool s_osdDiagnostic = false;
    /// <summary>
    /// Reads the static error count on each refresh.
    /// </summary>
    private static string _OSD_DiagnosticInfo()
    {
        return $"Errors Found {Ixtarex.Engine.Diagnostic.Diagnostic.ErrorFounds}";
    }
    #endregion Diagnostic

#endregion HotPatch

#region Acepatch

    /// <summary>
    /// Created lazily with capacity 0 on the first call to GetFastAccessToken and read there to
    /// find tokens already known at this class's level.
    /// </summary>
    private static Dictionary<FastTokenKey, int> __FastAccessMap;

    /// <summary>
    /// Level 0 would refer to this class, and a value at that level is ignored. Any higher level is
    /// passed to the base component one level lower, so level 2 here becomes level 1 in the base.
    /// </summary>
    void IFastAccess.SetFastValue(int token, int level, object value)
    {
        if (level != 0)
        {
            base.SetFastValueAtLevel(token, level - 1, value);
        }
    }

    /// <summary>
    /// Mirrors SetFastValue: level 0 returns null, and any other level is read from the base
    /// component at level minus one.
    /// </summary>
    object IFastAccess.GetFastValue(int token, int level)
    {
        if (level != 0) { return base.GetFastValueAtLevel(token, level - 1); }
        return null;
    }

    /// <summary>
    /// Synchronized on a static method locks on the type, so concurrent calls cannot both create or
    /// read the shared map at the same time.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    protected static int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
    {
        if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(0);
        if (!__FastAccessMap.TryGetValue(fastTokenKey, out int token))
        {
            // A key not known here is resolved by the base Component one level higher, because
            // this class adds a level between the caller and the base.
            token = Component.GetFastTokenAtLevel(fastTokenKey, level + 1);
        }
        else
        {
            // A known token gets the level packed into bits 24 and up. For example, token 5 at
            // level 2 gives 5 | (2 << 24) = 33554437.
            token = token | (level << 24);
        }
        return(token);
    }
#endregion AcePatch

}
}
