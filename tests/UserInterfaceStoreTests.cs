using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Game;
using Game.Components.PlayerProfile;
using Game.Components.Scene;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Newtonsoft.Json.Linq;
using Stubs;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Menus.Store;
using UserInterface.Popups.IAPBundlePopup.Component;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The store screen (010_Userinterface/src/Menus/Store) over the game's store
    /// (GameIapStoreComponent): a logged-in player, the offers the offline store hands the store from
    /// the CRM, and the screen pushed on the UI root's menu stack as the HUD and the shop redirects
    /// push it. The root stands on a stage of the world's SWF component; the native engine is its
    /// stand-in, so nothing is drawn.
    /// </summary>
    [Collection("GameApplication")]
    public class UserInterfaceStoreTests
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
            Task run = test();
            GameSynchronizationContext.Join(run);
            run.GetAwaiter().GetResult();
        }

        /// <summary>
        /// The world's stage, as the SWF component creates it for the world (its native display
        /// context is not needed here).
        /// </summary>
        private static Stage CreateStage(World world)
        {
            var swf = (SWFComponent)RuntimeHelpers.GetUninitializedObject(typeof(SWFComponent));
            GC.SuppressFinalize(swf);
            typeof(Component).GetProperty("GameObject").SetValue(swf, world.WorldComponents);
            var stage = (Stage)Activator.CreateInstance(typeof(Stage), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { swf }, null);
            typeof(SWFComponent).GetField("stage", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(swf, stage);
            stage.Resize(2048, 1536);
            return stage;
        }

        // Two storage bundles of the offline store, paid in hard currency; the dearer one is listed first.
        private const string Offers = @"{ ""prices"": [
            { ""item"": ""builder"", ""group"": ""builder_pack"", ""category"": [""#Bundle""],
              ""billing_methods"": [ { ""type"": ""offline"", ""price"": [ { ""currency"": ""hc"", ""price"": 25 } ], ""replaced_price"": [] } ],
              ""bundle"": [ { ""item"": ""sc"", ""quantity"": 200 }, { ""item"": ""wood"", ""quantity"": 20 } ] },
            { ""item"": ""starter"", ""group"": ""starter_pack"", ""category"": [""#Bundle""],
              ""billing_methods"": [ { ""type"": ""offline"", ""price"": [ { ""currency"": ""hc"", ""price"": 10 } ], ""replaced_price"": [] } ],
              ""bundle"": [ { ""item"": ""sc"", ""quantity"": 50 }, { ""item"": ""wood"", ""quantity"": 5 } ] } ] }";

        [Fact]
        public void AStoreScreenListsItsOffers() => OnGameThread(async () =>
        {
            using (var server = new OnlinePlatformServer("1234:56789:1.0.0:android:googleplay"))
            {
                GameApplication.Destroy();
                GameApplication.Create(new GameApplication.Arguments
                {
                    Headless = true,
                    ClientId = server.ClientId,
                    EnvironmentSwitcherUrl = server.EnvironmentSwitcherUrl,
                    Credential = new Credential(CredentialType.anonymous, "player-store").ToString(),
                    Password = "secret",
                    DeviceId = "device-1",
                });
                LoadGameData();
                var world = GameApplication.Instance.World;
                var auth = world.GetAuthentication();
                Assert.True(await auth.OpenAnonymousSession(Timeout));
                var profile = world.WorldComponents.AddGameObject(name: "Meta").AddGameObject(name: "Profiles").AddGameObject(name: auth.FedId);
                profile.AddComponent<InventoryComponent>();
                profile.AddComponent<PlayerProfileComponent>();

                // The store, with the offers the offline store hands it when the CRM's data arrive.
                var store = world.WorldComponents.AddGameObject(name: "Crm").AddComponent<GameIapStoreComponent>();
                typeof(GameIapStoreComponent).GetMethod("UpdateOfflineItems", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(store, new object[] { new OfflineStoreData(JObject.Parse(Offers)) });

                var root = new RootManager();
                CreateStage(world).AddChild(root);
                root.MenuStack.Push(typeof(RootManager).Assembly.GetType("UserInterface.Menus.Store.StoreMenu"));

                // Each offer is a bundle view on the IAP layer, cheapest first, with its goods and its price.
                var listed = root.LayerIAP.EnumerateAllChildren<StorageBundleView>().ToList();
                Assert.Equal(new[] { ("X5", "10"), ("X20", "25") }, listed.Select(view => (
                    ((TextBase)view.GetChildByName("GlobalQuantity")).Text,
                    ((TextBase)((IAPButton)view.GetChildByName("purchaseButton")).Button.additionalContent.GetChildByName("Label")).Text)));
            }
        });
    }
}
