using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using EngineOnline;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Game.Components.PlayerProfile;
using Game.Components.Scene;
using Game.Data;
using Game.Utils.TokenTables;
using Ixtarex.Engine;
using Stubs;
using UserInterface;
using Xunit;
using OperationContext = Game.Components.PlayerProfile.InventoryComponent.OperationContext;

namespace Tests
{
    /// <summary>
    /// The popup the user interface (010_Userinterface) shows when the player's inventory cannot pay a
    /// spend: the main screen's root (RootAction) stands on the stage of the UI component and hooks
    /// the inventory's withdrawal prompt, as it does in the game.
    /// </summary>
    [Collection("GameApplication")]
    public class UserInterfacePopupTests
    {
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

        /// <summary>
        /// The application's world with a logged-in player and its inventory, and the scene's menus:
        /// an SWF component whose root is the main screen's root manager, up with its HUD.
        /// </summary>
        private static async Task<(InventoryComponent, RootAction)> StartPlayerUI(OnlinePlatformServer server, string user)
        {
            GameApplication.Destroy();
            GameApplication.Create(new GameApplication.Arguments
            {
                Headless = false,
                ClientId = server.ClientId,
                EnvironmentSwitcherUrl = server.EnvironmentSwitcherUrl,
                Credential = new Credential(CredentialType.anonymous, user).ToString(),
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

            var swf = world.Root.AddGameObject(name: "Menus").AddComponent<SWFComponent>();
            swf.RootClassName = typeof(RootAction).FullName;
            RootAction root = null;
            for (int frame = 0; frame < 100 && root?.MenuStack?.Top == null; frame++)
            {
                world.Update(0.02);
                await Task.Delay(1);
                root = swf.Stage?.Children.OfType<RootAction>().FirstOrDefault();
            }
            Assert.NotNull(root?.MenuStack?.Top);
            // The loaded profile announces its inventory (its start does, once the profile manager
            // has loaded it); the UI hooks the inventory's withdrawal prompt then.
            InventoryComponent.SafeLoader.RaiseLoad(inventory);
            return (inventory, root);
        }

        [Fact]
        public void ASpendThePlayerCannotPayShowsTheMissingResourcesPopupAndBackingOutRefusesIt() => OnGameThread(async () =>
        {
            using (var server = new OnlinePlatformServer("1234:56789:1.0.0:android:googleplay"))
            {
                var (inventory, root) = await StartPlayerUI(server, "player-short");
                Assert.True((await inventory.DepositAsync(new OperationContext(new BaseTokenTable(Token.HCToken, 10), OperationContext.EReason.BUG_FIX))).IsSuccess);

                // 30 gems asked, 10 held: the popup is the overlay on the IAP layer and the spend
                // waits for the player.
                var spend = inventory.WithdrawAsync(new OperationContext(new BaseTokenTable(Token.HCToken, 30), OperationContext.EReason.Shop));
                var popup = root.PopupManager.CurrentOverlayPopup;
                Assert.Equal("InsufficientResourcesPopup", popup?.GetType().Name);
                Assert.Same(root.LayerIAP, popup.Parent);
                Assert.False(spend.IsCompleted);

                // Backing out cancels the spend: refused, nothing taken.
                popup.OnBackKeyPress();
                Assert.False((await spend).IsSuccess);
                Assert.Equal(10, inventory.GetToken(Token.HCToken));
            }
        });
    }
}
