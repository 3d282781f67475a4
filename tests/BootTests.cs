using System;
using System.IO;
using System.Threading;
using Game.Components;
using Game.Components.Scene;
using Game.Components.Settings;
using Ixtarex.Engine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The engine's boot as the program runs it: MainLoop.Start hands the arguments to the native engine,
    /// which calls back OnStarted (GameApplication.Create), runs the frames until the loop ends, then
    /// OnEnded (GameApplication.Destroy). The game data is the repository's Data folder: the game's settings
    /// (Grease.game), its world components (WorldComponents.tx) and the first level's settings (New.level).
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
            GameApplication booted = null;
            string path = null, game = null, level = null;
            int frames = 0;
            GreaseSettingsComponent settings = null;
            World[] gameWorlds = null;
            // The host's side: once the frames run, a work item on the game's own context waits there for
            // the first level to play and for the game's data to load, then reads the application and ends the loop.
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
                    if (level == null && booted.World.PlayMode == PlayMode.Playing && booted.World.CurrentLevelPath != null
                        && GameDataComponent.SafeLoader.GetInst(booted.World) != null)
                    {
                        settings = booted.Settings.GetComponent<GreaseSettingsComponent>();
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
                result = MainLoop.Start(MainLoop.ModeType.NativeHostsDotNet, new[] { MainLoop.Executable });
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
            Assert.Equal("Levels/New.level", level);
            Assert.True(frames >= 1);
            // The game's parts the start creates: its settings, the level's settings component (GameDll) and
            // its world components, among them the client and the game data, which has loaded the workbooks.
            Assert.NotNull(settings);
            Assert.All(gameWorlds, world => Assert.Same(gameWorlds[0], world));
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
