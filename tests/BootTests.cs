using System;
using System.IO;
using System.Linq;
using System.Threading;
using EngineOnline.Engine;
using Game.Components;
using Game.Components.PlayerProfile;
using Game.Components.Scene;
using Game.Components.Settings;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using UserInterface;
using Xunit;
using static Tests.GameSetUp;

namespace Tests
{
    /// <summary>
    /// The engine's boot as the program runs it: MainLoop.Start hands the arguments to the native engine,
    /// which calls back OnStarted (GameApplication.Create), runs the frames until the loop ends, then
    /// OnEnded (GameApplication.Destroy). The game data is the repository's Data folder: the game's settings
    /// (Grease.game), its world components (WorldComponents.tx) and the first level's settings and menus (New.level).
    /// The online platform is the server stand-in.
    /// </summary>
    [Collection("GameApplication")]
    public class BootTests
    {
        [Fact]
        public void TheEngineBootsTheGameRunsItsFramesAndDestroysItWhenTheLoopEnds()
        {
            var testContext = SynchronizationContext.Current;
            // An application another test left behind would be taken for the booted one.
            GameApplication.Destroy();
            using var server = NewServer();
            using var portal = new Stubs.PortalServer(server);
            GameApplication booted = null;
            string path = null, game = null, level = null;
            int frames = 0;
            GreaseSettingsComponent settings = null;
            World[] gameWorlds = null;
            RootLoading root = null;
            object prompts = null, loadingScreen = null, prompt = null, hudPrompt = null;
            Type gate = typeof(RootLoading).Assembly.GetType("UserInterface.Menus.Legal.AgeGateMenu"), top = null;
            Type hud = typeof(RootLoading).Assembly.GetType("UserInterface.Menus.HUD.HUD");
            bool profileAnswered = false, gateShown = false, progressionReady = false;
            int savedAge = 0;
            PlayerProfileComponent profile = null;
            string[] missing = null, buildings = null, placed = null;
            // A first launch: no age and no local profile (of the server's datacenter) saved by an earlier boot
            // (the engine stand-in saves in $TMPDIR/nativeengine/Save).
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "nativeengine", "Save"));
            File.Delete(Path.Combine(Path.GetTempPath(), "nativeengine", "Save", "game_settings.json"));
            File.Delete(Path.Combine(Path.GetTempPath(), "nativeengine", "Save", "Profile_" + server.Datacenter));
            // The host's side: once the frames run, a work item on the game's own context waits there for
            // the client to ask the player's age, answers it, waits for the player's base level to play with
            // its HUD on top, then reads the application and ends the loop.
            var host = new Thread(() =>
            {
                var deadline = DateTime.UtcNow.AddSeconds(60);
                while ((GameApplication.Instance?.FrameCounter ?? 0) < 1 && DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(10);
                }
                booted = GameApplication.Instance;
                void EndOnceTheLevelPlays()
                {
                    var stage = booted.World.LevelComponents?.GetComponent<SWFComponent>()?.Stage;
                    var ui = stage?.Children.OfType<RootLoading>().FirstOrDefault();
                    // On the gate, the player types an age and touches its accept button.
                    if (!gateShown && ui?.MenuStack?.Top?.GetType() == gate)
                    {
                        gateShown = true;
                        root = ui;
                        loadingScreen = ui.MenuStack.GetMenuByType<UserInterface.Menus.Main.Main>();
                        prompts = booted.World.GetGameClient().PromptHandler;
                        prompt = ui.PromptManager.CurrentPrompt?.data.title;
                        profileAnswered = EngineOnline.EngineOnlineDll.UserProFileInitialized;
                        // The game portal is the portal server stand-in's, on this machine.
                        booted.World.WorldComponents.GetComponent<Game.Online.PortalClientComponent>().Endpoint = portal.Endpoint;
                        ui.MenuStack.Top.EnumerateAllChildren<UserInterface.Controls.TextBase>().First(field => field.Name == "userAge").Text = "25";
                        ui.MenuStack.Top.EnumerateAllChildren<UserInterface.Widgets.FancyButton>().First(button => button.Label?.Text == "menu.ACCEPT_BUTTON".LocString())
                            .DispatchTouchEnd(new Ixtarex.Engine.UI.Flash.Display.TouchEventArgs(Ixtarex.Engine.UI.Flash.Display.TouchEventArgs.TouchType.END));
                    }
                    var action = stage?.Children.OfType<RootAction>().FirstOrDefault();
                    if (level == null && gateShown && booted.World.PlayMode == PlayMode.Playing && action?.MenuStack?.Top?.GetType() == hud
                        && GameDataComponent.SafeLoader.GetInst(booted.World) != null && booted.World.GetGameClient().IsPlayerLevelLoaded
                        // The player's time-limited events, asked of the online platform once the session is open, have come.
                        && Game.Components.CRM.GameTleComponent.SafeLoader.Client != null)
                    {
                        top = action.MenuStack.Top.GetType();
                        hudPrompt = root.PromptManager.CurrentPrompt?.data.title;
                        settings = booted.Settings.GetComponent<GreaseSettingsComponent>();
                        savedAge = settings.SavedSettings.UserAge;
                        profile = booted.World.GetPlayerProfile();
                        var world = booted.World;
                        var player = world.GetProfileGameObject();
                        var progression = player.GetComponent<PlayerProgressionComponent>();
                        progressionReady = progression != null && PlayerProgressionComponent.SafeLoader.Client == progression;
                        // What the screens read, each where the code looks for it: the online managers' user
                        // objects, world and level components, named level objects and the player's profile.
                        missing = new (string, object)[]
                        {
                            ("social", world.GetSocial().GetUserComponent<Game.Social.GameSocialComponent>()),
                            ("social requests", world.GetSocial().GetUserComponent<EngineOnline.Engine.SocialRequestComponent>()),
                            ("CRM", world.GetCRM().GetUserComponent<Game.GameCrmComponent>()),
                            ("store", world.GetCRM().GetUserComponent<Game.GameCrmComponent>()?.GameObject.GetComponent<Game.GameIapStoreComponent>()),
                            ("ads", Game.GameAdsComponent.SafeLoader.Client),
                            ("messaging", world.GetGlobalComponent<Game.GameMessagingManager>()),
                            ("notifications", world.GetMessaging().GetUserComponent<Game.GameNotificationRegistrarComponent>()),
                            ("analytics", Ixtarex.DeltaDNA.Singleton<Ixtarex.DeltaDNA.DDNA>.Instance as Game.GameDDNAComponent),
                            ("newspaper", world.GetGlobalComponent<Game.Components.Market.NewspaperManager>()),
                            ("tutorial", world.GetGlobalComponent<Game.Tutorial.TutorialComponent>()),
                            ("tutorial utils", world.Root.FindComponent(Game.Tutorial.TutorialComponent.UtilsPath)),
                            ("cinematics", world.EnumerateActiveComponents<Game.Components.Gameplay.Animations.CinematicManager>().FirstOrDefault()),
                            ("event manager", Game.Components.Gameplay.Buildings.Events.EventManagerComponent.SafeLoader.Client),
                            ("layout", world.GetLayoutManagement()),
                            ("map", world.GetMap()),
                            ("racing", player.GetComponent<Game.Components.Gameplay.MiniGames.racing.RacingProgression>()),
                            ("inbox", player.GetComponent<InboxComponent>()),
                            ("tutorial profile", player.GetComponent<Game.Tutorial.SyncTutorialComponent>()),
                            ("clan competition", player.GetComponent<Game.Components.Social.ClanCompetitionComponent>()),
                            ("calendar", player.GetComponent<GameRewardCalendarComponent>()),
                            ("market", player.GetComponent<Game.Components.Market.MarketComponent>()),
                        }.Where(c => c.Item2 == null).Select(c => c.Item1).ToArray();
                        buildings = world.GetMap()?.GetBuildings().Select(b => b.BuildingID).ToArray();
                        placed = world.Root.GetChildByName("Buildings")?.FindComponents<Game.Components.Gameplay.Buildings.Generic.BuildingComponent>(GameExt.FindDirection.Leaf).Select(b => b.GameObject.Name).ToArray();
                        gameWorlds = new[]
                        {
                            booted.World,
                            GameDllComponent.SafeLoader.GetInst(booted.World)?.World,
                            GameDataComponent.SafeLoader.GetInst(booted.World)?.World,
                            booted.World.WorldComponents.GetComponent<Game.Online.GameClientComponent>()?.World,
                        };
                        path = booted.Args.Path;
                        game = booted.Defs.GameName;
                        level = booted.World.CurrentLevelPath;
                        frames = booted.FrameCounter;
                        MainLoop.End();
                    }
                }
                booted?.Context.Post(_ =>
                {
                    booted.World.PlayModeChanged += (sender, e) => EndOnceTheLevelPlays();
                    EndOnceTheLevelPlays();
                }, null);
                while (booted != null && level == null && DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(10);
                    booted.Context.Post(_ => EndOnceTheLevelPlays(), null);
                }
                MainLoop.End();
            });
            host.Start();

            int result;
            try
            {
                // The online platform's switcher is the server stand-in's, on this machine.
                result = MainLoop.Start(MainLoop.ModeType.NativeHostsDotNet, new[] { MainLoop.Executable, "-EnvironmentSwitcherUrl", server.EnvironmentSwitcherUrl });
            }
            finally
            {
                // The application made the game's context this thread's own.
                SynchronizationContext.SetSynchronizationContext(testContext);
            }
            host.Join();

            Assert.Equal(0, result);
            Assert.NotNull(booted);
            Assert.Equal(MainLoop.Executable, path);
            Assert.Equal("Grease", game);
            Assert.Equal("Scenes/templates/actionphase_tycoon.level", level);
            Assert.True(frames >= 1);
            // The game's parts the start creates: its settings, the level's settings component (GameDll) and
            // its world components, among them the client and the game data, which has loaded the workbooks.
            Assert.NotNull(settings);
            Assert.All(gameWorlds, world => Assert.Same(gameWorlds[0], world));
            // The first level's menus: its SWF component creates the loading root, which shows the loading
            // screen and is the game's client's prompt handler. The client's steps pass over the server
            // (no prompt) up to the age gate: once the online libraries call back that the user profile is
            // ready, a profile without birthdate on a first launch has the gate shown over the loading screen.
            Assert.NotNull(loadingScreen);
            Assert.Same(root, prompts);
            Assert.Null(prompt);
            Assert.True(profileAnswered);
            // The age typed and accepted is saved; the client opens the session and loads the new player's
            // profile from the portal, whose level section names the player's base level; that level loads,
            // and its menus' root (RootAction) pushes the HUD; once the client reports the level loaded, the HUD
            // has found the level's main camera and no prompt is up.
            Assert.Equal(25, savedAge);
            Assert.True(profile.LevelProfileSection.IsValid());
            Assert.Equal(hud, top);
            Assert.Null(hudPrompt);
            // The game data makes what the screens read; the player's progression is ready once the map
            // has loaded, and the base level's buildings (the event's main one under the event manager) stand on the map, each named by its id.
            Assert.True(progressionReady);
            Assert.Empty(missing);
            Assert.Contains("sawmill", buildings);
            Assert.Equal(placed.OrderBy(id => id), buildings.OrderBy(id => id));
            // Ended and destroyed, the game's components let go of what they held.
            Assert.Null(GameDllComponent.SafeLoader.Client);
            Assert.Null(GameDataComponent.SafeLoader.Client);
            Assert.Null(GameApplication.Instance);
            Assert.False(MainLoop.IsStarted());
        }

        [Fact]
        public void AMissingDataFileIsReportedByItsName()
        {
            var testContext = SynchronizationContext.Current;
            GameApplication.Destroy();
            try
            {
                // The level named on the command line is checked before the world loads it.
                var level = Assert.Throws<FileNotFoundException>(() =>
                    GameApplication.Create(new GameApplication.Arguments { Headless = true, Level = "Levels/Missing.level" }));
                Assert.Equal("Levels/Missing.level", level.Message);

                // A file of the data folder is found by its path there; a missing one is reported by that
                // path, and a missing optional one reads as nothing.
                Assert.True(TalrolinStream.Exists("Config/Assemblies.mjson"));
                var config = Assert.Throws<FileNotFoundException>(() => AssetStream.ReadAllText("Config/Missing.json"));
                Assert.Equal("Config/Missing.json", config.Message);
                Assert.Null(FileUtils.LoadJsonFromFile("Config/Missing.json"));
            }
            finally
            {
                GameApplication.Destroy();
                SynchronizationContext.SetSynchronizationContext(testContext);
            }
        }
    }
}
