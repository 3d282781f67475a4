using System;
using System.IO;
using System.Threading;
using Ixtarex.Engine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The engine's boot as the program runs it: MainLoop.Start hands the arguments to the native engine,
    /// which calls back OnStarted (GameApplication.Create), runs the frames until the loop ends, then
    /// OnEnded (GameApplication.Destroy). The game data is the repository's Data folder.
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
            // The host's side: once the frames run, a work item on the game's own context waits there for
            // the first level to play, then reads the application and ends the loop.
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
                    if (level == null && booted.World.PlayMode == PlayMode.Playing && booted.World.CurrentLevelPath != null)
                    {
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
