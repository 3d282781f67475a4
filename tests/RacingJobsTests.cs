using System;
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
using Game.Utils.Extensions;
using Ixtarex.Engine;
using UserInterface;
using Xunit;
using Game.Utils;
using Ixtarex.Engine.UI.Controls;
using static Tests.GameSetUp;

namespace Tests
{
    [Collection("GameApplication")]
    public class RacingJobsTests
    {
        [Fact]
        public void Scratch()
        {
            var logger = new Ixtarex.Logs.ConsoleLogger();
            Ixtarex.Log.Settings.AddLogger(logger);
            Ixtarex.Log.EnableLogCategory(Ixtarex.Logs.LogLevel.Error);
            Ixtarex.Log.EnableLogCategory(Ixtarex.Logs.LogLevel.Warning);
            Ixtarex.Log.EnableLogCategory(Ixtarex.Logs.LogLevel.Fatal);
            try { OnGameThread(async () =>
            { try {
                using var server = NewServer();
                var world = StartApplication(server, "p1", headless: false);
                SynchronizationContext.SetSynchronizationContext(GameApplication.Instance.Context);
                T Add<T>(GameObject to) where T : Component => to.GetComponent<T>() ?? to.AddComponent<T>();
                Add<OnlinePlatformComponent>(world.WorldComponents);
                var profile = await OpenProfile(world, Add<AuthenticationComponent>(world.WorldComponents));
                if (GameApplication.Instance.Settings.GetComponent<Game.Components.Settings.GreaseSettingsComponent>() == null)
                {
                    GameApplication.Instance.Settings.AddComponent("Game.Components.Util.GameDebugAppPreferenceComponent");
                    GameApplication.Instance.Settings.AddComponent<Game.Components.Settings.GreaseSettingsComponent>();
                    GameApplication.Instance.Settings.AddComponent<GameSettingsComponent>();
                }
                Add<LocalizationComponent>(world.WorldComponents);
                Add<MessagingManager>(world.WorldComponents);
                Add<Game.Online.GameClientComponent>(world.WorldComponents);
                Add<GameTleDataComponent>(world.WorldComponents);
                Add<Game.Components.Graphics._3D.OfflineStaticBatchingManager>(world.WorldComponents);
                profile.AddComponent<InventoryComponent>();
                profile.AddComponent<PlayerProfileComponent>();
                var cars = profile.AddComponent<PlayerProgressionComponent>();
                cars.__CarInfos = new Dictionary<string, PlayerProgressionComponent.CarInfo> { ["car_starter"] = new PlayerProgressionComponent.CarInfo { dataId = "car_starter", rank = 1 } };
                var racing = profile.AddComponent<RacingProgression>();
                SynchronizationContext.SetSynchronizationContext(GameApplication.Instance.Context);
                await Give(racing.Inventory, Token.KeyToken, 2);
                var config = new RacingProgression.RacingConfig { chapterId = "Chapter_Series1", raceIndex = 0, carId = "car_starter", racingMode = RacingProgression.RacingMode.Faceoff };
                Console.WriteLine("launch " + await racing.LaunchRaceAsync(config));
                RootRace root = null;
                for (int i = 0; i < 2000 && root?.MenuStack?.Top == null; i++)
                {
                    await Task.Delay(5); world.Update(0.02);
                    root = world.LevelComponents?.GetComponent<SWFComponent>()?.Stage?.Children.OfType<RootRace>().FirstOrDefault();
                }
                Console.WriteLine("top " + root?.MenuStack?.Top + " level " + world.CurrentLevelPath + " swf " + world.LevelComponents?.GetComponent<SWFComponent>()?.RootClassName + " stage " + string.Join(",", world.LevelComponents?.GetComponent<SWFComponent>()?.Stage?.Children.Select(c => c.GetType().Name) ?? new string[0]));
                object last = null;
                for (int i = 0; i < 6000; i++)
                {
                    await Task.Delay(1); world.Update(0.02);
                    var popup = root?.PopupManager?.CurrentPopup;
                    var rm = world.EnumerateActiveComponents<RaceManager>().FirstOrDefault();
                    string now = popup?.GetType().Name + " phase " + rm?.CurrentPhase + " level " + world.CurrentLevelPath;
                    if (now != (string)last) { Console.WriteLine("at " + i + ": " + now); last = now; }
                    if (popup is UserInterface.Popups.RaceTutorial.RaceSlidesPopup)
                        popup.EnumerateAllChildren<UserInterface.Widgets.FancyButton>().First(b => b.Label?.Text == "menu.CONTINUE".LocString()).DispatchTouchTap(new Ixtarex.Engine.UI.Flash.Display.TouchEventArgs(Ixtarex.Engine.UI.Flash.Display.TouchEventArgs.TouchType.END));
                }
                Console.WriteLine("state " + config.raceState + " finished " + world.EnumerateActiveComponents<RaceManager>().FirstOrDefault()?.RaceFinished);
            } catch (Exception e) { Console.WriteLine("EXC " + e); throw; } }); }
            finally
            {
                Ixtarex.Log.Settings.RemoveLogger(logger);
            }
        }
    }
}
