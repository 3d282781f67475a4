using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EngineOnline;
using EngineOnline.Engine;
using Game.Components.CRM;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.PlayerProfile;
using Game.Data;
using Ixtarex.Engine;
using Stubs;
using Xunit;
using static Tests.GameSetUp;
using RacingConfig = Game.Components.Gameplay.MiniGames.racing.RacingProgression.RacingConfig;
using StartRaceResult = Game.Components.Gameplay.MiniGames.racing.RacingProgression.StartRaceResult;
using RaceTrophy = Game.Components.Gameplay.MiniGames.racing.RacingProgression.RaceProg.RaceTrophy;

namespace Tests
{
    /// <summary>
    /// The game's races (014_Game/src/Components/Gameplay/MiniGames/racing) over the race tables of
    /// Data/Design/Racing.xlsm: a race launched from the player's racing progression, run by the race
    /// level's RaceManager, and its result paid into the profile. The player is logged in through the
    /// online platform's server stand-in and its profile object stands where the profile manager puts it.
    /// </summary>
    [Collection("GameApplication")]
    public class GameRacingTests
    {
        /// <summary>
        /// A logged-in player whose profile holds an inventory, the starter car and the racing
        /// progression, as the profile manager restores them.
        /// </summary>
        private static async Task<RacingProgression> StartRacer(OnlinePlatformServer server, string user)
        {
            // A headless world keeps no RaceManager ([KeepInHeadlessMode(false)]): the race runs in a
            // rendering world, over the renderer's stand-in.
            var world = StartApplication(server, user, headless: false);
            // The game's code resumes on the game's thread, between the world's frames.
            SynchronizationContext.SetSynchronizationContext(GameApplication.Instance.Context);
            // The components the game definition gives the world and its settings, where they are not loaded.
            T Add<T>(GameObject to) where T : Component => to.GetComponent<T>() ?? to.AddComponent<T>();
            Add<OnlinePlatformComponent>(world.WorldComponents);
            var profile = await OpenProfile(world, Add<AuthenticationComponent>(world.WorldComponents));
            if (GameApplication.Instance.Settings.GetComponent<Game.Components.Settings.GreaseSettingsComponent>() == null)
            {
                GameApplication.Instance.Settings.AddComponent("Game.Components.Util.GameDebugAppPreferenceComponent");
                GameApplication.Instance.Settings.AddComponent<Game.Components.Settings.GreaseSettingsComponent>();
            }
            Add<LocalizationComponent>(world.WorldComponents);
            Add<MessagingManager>(world.WorldComponents);
            Add<Game.Online.GameClientComponent>(world.WorldComponents);
            Add<GameTleDataComponent>(world.WorldComponents);
            Add<Game.Components.Graphics._3D.OfflineStaticBatchingManager>(world.WorldComponents);
            profile.AddComponent<InventoryComponent>();
            profile.AddComponent<PlayerProfileComponent>();
            var cars = profile.AddComponent<PlayerProgressionComponent>();
            cars.__CarInfos = new Dictionary<string, PlayerProgressionComponent.CarInfo>
            {
                ["car_starter"] = new PlayerProgressionComponent.CarInfo { dataId = "car_starter", rank = 1 },
            };
            return profile.AddComponent<RacingProgression>();
        }

        private static RacingConfig Career(int raceIndex) => new RacingConfig
        {
            chapterId = "Chapter_Series1",
            raceIndex = raceIndex,
            carId = "car_starter",
            racingMode = RacingProgression.RacingMode.Faceoff,
        };

        [Fact]
        public void ARaceLaunchedFromTheCareerRunsToItsFinishAndPaysItsTrophies() => OnGameThread(async () =>
        {
            using (var server = NewServer())
            {
                var racing = await StartRacer(server, "player-racer");
                // The test too goes on on the game's thread: the context StartRacer set ends with it.
                SynchronizationContext.SetSynchronizationContext(GameApplication.Instance.Context);
                var world = racing.World;
                await Give(racing.Inventory, Token.KeyToken, 2);
                // The player lets the car drive itself, as the race menu's auto-drive switch does.
                racing.SetAutpilot(true);

                var config = Career(0);
                Assert.Equal(StartRaceResult.Success, await racing.LaunchRaceAsync(config));
                Assert.Same(config, racing.__CurrentRacingConfig);

                // LoadRace opens the track's race level. Its RaceManager sets the race up from the
                // progression's config (the track, the cars, a run of the reference car); the HUD
                // starts the race once it is ready.
                RaceManager raceManager = null;
                for (int wait = 0; wait < 3000 && !(raceManager?.IsReady ?? false); wait++)
                {
                    await Task.Delay(10);
                    raceManager = world.EnumerateActiveComponents<RaceManager>().FirstOrDefault();
                }
                Assert.True(raceManager.IsReady);
                var lapTimes = new List<float>();
                raceManager.GetPlayerCarController().OnLapCompleted += (car, lap) => lapTimes.Add(lap.TimeInMilliseconds);
                raceManager.StartRace();
                for (int frame = 0; frame < 5000 && !raceManager.RaceFinished; frame++)
                {
                    await Task.Delay(1);
                    world.Update(0.02);
                }

                // The auto-driven car beats its opponent (the same model, driven to the race's target
                // time): first place is worth every podium trophy.
                Assert.True(raceManager.RaceFinished);
                Assert.Equal(RacingConfig.RaceState.Finish, config.raceState);
                Assert.Equal(1, config.position);
                Assert.True(config.raceTime > 0);
                Assert.Equal(RaceTrophy.All, config.raceTrophies);
                // Each completed lap tells its own time.
                Assert.NotEmpty(lapTimes);
                Assert.All(lapTimes, time => Assert.True(time > 0));

                // The end of race collects: the entry key is spent, the completion and each trophy
                // pay their share of the race's reward row (100 credits and 10 XP, gold twice).
                Assert.True(racing.CollectRaceReward());
                Assert.Equal(RacingConfig.RaceState.Claimed, config.raceState);
                Assert.Equal((1, 500, 50), (racing.Inventory.GetToken(Token.KeyToken), racing.Inventory.GetToken(Token.SCToken), racing.Inventory.GetToken(Token.PrimaryXPToken)));
                var progress = racing.GetRaceProgression(racing.GetRaceChapter("Chapter_Series1")).GetRaceProgress(0);
                Assert.True(progress.HasTrophy(RaceTrophy.All));
                Assert.Equal(config.raceTime, progress.bestTime);
                Assert.Equal(0, racing.LastRaceWasLost);
            }
        });

        [Fact]
        public void TheTracksAsyncVerbRebuildsItsSplineBetweenTheWorldsFrames() => OnGameThread(() =>
        {
            GameApplication.Destroy();
            GameApplication.Create(new GameApplication.Arguments { Headless = true });
            SynchronizationContext.SetSynchronizationContext(GameApplication.Instance.Context);
            var world = GameApplication.Instance.World;
            var track = world.Root.AddGameObject(name: "track").AddComponent<BezierSolution.SplineCreatorComponent>();
            track.SplineIsAutoGenerated = true;
            track.AutoGeneratedSplineLength = 100;
            Assert.True(track.GenerateSpline(true));
            var spline = track.Spline;
            track.GenerateSplineAsync();
            // While the game's thread goes on with the track, its spline stays as it is; the world's
            // next frame builds the new one.
            Thread.Sleep(500);
            Assert.Same(spline, track.Spline);
            Assert.True(track.SplineIsBuilt);
            world.Update(0.02);
            Assert.NotSame(spline, track.Spline);
            Assert.True(track.SplineIsBuilt);
            return Task.CompletedTask;
        });

        [Fact]
        public void ARaceIsRefusedWithoutAnEntryKeyOrToACarThePlayerHasNot() => OnGameThread(async () =>
        {
            using (var server = NewServer())
            {
                var racing = await StartRacer(server, "player-refused");

                // The entry key is checked first, then the car: the player has no tuner; there is no
                // third race.
                Assert.Equal(StartRaceResult.MissingEnergy, await racing.LaunchRaceAsync(Career(0)));
                await Give(racing.Inventory, Token.KeyToken, 1);
                var tuner = Career(1);
                tuner.carId = "car_tuner";
                Assert.Equal(StartRaceResult.InvalidRace, await racing.LaunchRaceAsync(tuner));
                Assert.Equal(StartRaceResult.InvalidRace, await racing.LaunchRaceAsync(Career(2)));

                // Nothing is started and nothing is charged.
                Assert.Null(racing.__CurrentRacingConfig);
                Assert.False(racing.HasARaceResult());
                Assert.Equal(1, racing.Inventory.GetToken(Token.KeyToken));
            }
        });

        [Fact]
        public void PayingARaceWithTheLastKeysTellsThatTheRaceIsPaid() => OnGameThread(async () =>
        {
            using (var server = NewServer())
            {
                var racing = await StartRacer(server, "player-payer");
                SynchronizationContext.SetSynchronizationContext(GameApplication.Instance.Context);
                var chapter = racing.GetRaceChapter("Chapter_Series1");
                await Give(racing.Inventory, Token.KeyToken, chapter.RaceList[0].EntryCost);

                // The trials menu pays the open race with the player's keys and refreshes its view
                // when the race is told paid, though no key is left for another payment.
                RaceChapter paid = null;
                racing.OnRacePaid += (prog, raceChapter) => paid = raceChapter;
                racing.PayForRace("Chapter_Series1", 0);
                for (int wait = 0; wait < 300 && paid == null; wait++)
                    await Task.Delay(10);

                Assert.Same(chapter, paid);
                Assert.Equal(0, racing.Inventory.GetToken(Token.KeyToken));
            }
        });
    }
}
