using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Game;
using Game.Components.PlayerProfile;
using Game.Components.Scene;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Newtonsoft.Json.Linq;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Menus.Store;
using UserInterface.Popups.IAPBundlePopup.Component;
using Xunit;
using static Tests.GameSetUp;
using static Tests.UserInterfaceSetUp;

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
            using (var server = NewServer())
            {
                var world = await LevelPlaying(StartApplication(server, "player-store", headless: false));
                await StartPlayer(world);

                // The store, with the offers the offline store hands it when the CRM's data arrive.
                var store = world.WorldComponents.AddGameObject(name: "Crm").AddComponent<GameIapStoreComponent>();
                typeof(GameIapStoreComponent).GetMethod("UpdateOfflineItems", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(store, new object[] { new OfflineStoreData(JObject.Parse(Offers)) });

                var root = await OpenRoot<RootManager>(world);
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
