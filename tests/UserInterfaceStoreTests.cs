using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Game;
using Newtonsoft.Json.Linq;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Menus.Store;
using UserInterface.Popups.IAPBundlePopup.Component;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The store screen (010_Userinterface/src/Menus/Store) over the game's store
    /// (GameIapStoreComponent) in the booted game: the offers the offline store hands the store from
    /// the CRM, and the screen pushed on the base level's menu stack as the HUD and the shop redirects
    /// push it. The native engine is its stand-in, so nothing is drawn.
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
        public void AStoreScreenListsItsOffers() => BootedGame.Play(game =>
        {
            // The store the game data puts on the player's CRM object, with the offers the offline store
            // hands it when the CRM's data arrive.
            var store = game.World.GetCRM().GetUserComponent<GameCrmComponent>().GameObject.GetComponent<GameIapStoreComponent>();
            typeof(GameIapStoreComponent).GetMethod("UpdateOfflineItems", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(store, new object[] { new OfflineStoreData(JObject.Parse(Offers)) });

            game.Menus.Push(typeof(RootManager).Assembly.GetType("UserInterface.Menus.Store.StoreMenu"));

            // Each offer is a bundle view on the IAP layer, cheapest first, with its goods and its price.
            var listed = game.Root.LayerIAP.EnumerateAllChildren<StorageBundleView>().ToList();
            Assert.Equal(new[] { ("X5", "10"), ("X20", "25") }, listed.Select(view => (
                ((TextBase)view.GetChildByName("GlobalQuantity")).Text,
                ((TextBase)((IAPButton)view.GetChildByName("purchaseButton")).Button.additionalContent.GetChildByName("Label")).Text)));
            return Task.CompletedTask;
        });
    }
}
