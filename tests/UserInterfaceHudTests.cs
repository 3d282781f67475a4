using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using EngineOnline;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.PlayerProfile;
using Game.Components.Scene;
using Game.Data;
using Game.Utils.TokenTables;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Stubs;
using UserInterface;
using UserInterface.Menus.HUD.Controls;
using Xunit;
using OperationContext = Game.Components.PlayerProfile.InventoryComponent.OperationContext;

namespace Tests
{
    /// <summary>
    /// The user interface's HUD (010_Userinterface/src/Menus/HUD) as the program builds it: the
    /// scene's SWF component creates the main screen's root (RootAction), which pushes the HUD first.
    /// The player is logged in through the online platform's server stand-in and its profile object
    /// stands where the profile manager puts it.
    /// </summary>
    [Collection("GameApplication")]
    public class UserInterfaceHudTests
    {
        private static void LoadGameData()
        {
            var folder = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "Data", "Grease.game")))
                folder = Path.GetDirectoryName(folder);
            var data = Path.Combine(folder, "Data");
            Func<string, Stream> previous = Database.FileOpenRead;
            Func<string, Stream> design = name => name.StartsWith("Design/") ? File.OpenRead(Path.Combine(data, name)) : previous(name);
            Database.FileOpenRead = design;
            typeof(GameDataComponent).GetMethod("LoadAll", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            Interlocked.CompareExchange(ref Database.FileOpenRead, previous, design);
        }

        private static CancellationToken Timeout => new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token;

        private static void OnGameThread(Func<Task> test)
        {
            var previous = SynchronizationContext.Current;
            try
            {
                Task run = test();
                GameSynchronizationContext.Join(run);
                run.GetAwaiter().GetResult();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
                GameApplication.Destroy();
            }
        }

        [Fact]
        public void TheHudBuiltOverAPlayerProfileShowsItsCurrencies() => OnGameThread(async () =>
        {
            using (var server = new OnlinePlatformServer("1234:56789:1.0.0:android:googleplay"))
            {
                GameApplication.Destroy();
                // The menus' engine of an earlier application is not this one's.
                typeof(FlashEngine).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                GameApplication.Create(new GameApplication.Arguments
                {
                    Headless = false,
                    ClientId = server.ClientId,
                    EnvironmentSwitcherUrl = server.EnvironmentSwitcherUrl,
                    Credential = new Credential(CredentialType.anonymous, "player-hud").ToString(),
                    Password = "secret",
                    DeviceId = "device-1",
                });
                SynchronizationContext.SetSynchronizationContext(GameApplication.Instance.Context);
                LoadGameData();
                var world = GameApplication.Instance.World;
                T Add<T>(GameObject to) where T : Component => to.GetComponent<T>() ?? to.AddComponent<T>();
                Add<OnlinePlatformComponent>(world.WorldComponents);
                var auth = Add<AuthenticationComponent>(world.WorldComponents);
                Add<GameInputManagerComponent>(world.WorldComponents);
                Add<SocialManager>(world.WorldComponents);
                Add<Game.GameCrmManager>(world.WorldComponents);
                Assert.True(await auth.OpenAnonymousSession(Timeout));
                var profile = world.WorldComponents.AddGameObject(name: "Meta").AddGameObject(name: "Profiles").AddGameObject(name: auth.FedId);
                var inventory = profile.AddComponent<InventoryComponent>();
                profile.AddComponent<PlayerProfileComponent>();
                profile.AddComponent<PlayerProgressionComponent>();
                // The settings the game definition gives the application.
                GameApplication.Instance.Settings.AddComponent("Game.Components.Util.GameDebugAppPreferenceComponent");
                GameApplication.Instance.Settings.AddComponent<Game.Components.Settings.GreaseSettingsComponent>();
                GameApplication.Instance.Settings.AddComponent<GameSettingsComponent>();
                foreach (var (token, amount) in new[] { (Token.SCToken, 1500), (Token.HCToken, 25) })
                    Assert.True((await inventory.DepositAsync(new OperationContext(new BaseTokenTable(token, amount), OperationContext.EReason.BUG_FIX))).IsSuccess);

                // The scene's menus: an SWF component whose root is the main screen's root manager.
                var swf = world.Root.AddGameObject(name: "Menus").AddComponent<SWFComponent>();
                swf.RootClassName = typeof(RootAction).FullName;
                RootAction root = null;
                for (int frame = 0; frame < 100 && root?.MenuStack?.Top == null; frame++)
                {
                    world.Update(0.02);
                    await Task.Delay(1);
                    root = swf.Stage?.Children.OfType<RootAction>().FirstOrDefault();
                }

                // The HUD is the first menu; its top bar shows the profile's coins and gems.
                Assert.Equal("UserInterface.Menus.HUD.HUD", root.MenuStack.Top.GetType().FullName);
                var topBar = root.LayerFreemiumBar.Children.OfType<TopBar>().Single();
                Assert.Equal((1500, 25), (topBar.CoinBox.CurrencyValue, topBar.CashBox.CurrencyValue));
                Assert.Equal("1,500", topBar.CoinBox.txt_count.Text);

                // Coins spent show at once.
                Assert.True((await inventory.WithdrawAsync(new OperationContext(new BaseTokenTable(Token.SCToken, 500), OperationContext.EReason.BUG_FIX))).IsSuccess);
                Assert.Equal(1000, topBar.CoinBox.CurrencyValue);
            }
        });
    }
}
