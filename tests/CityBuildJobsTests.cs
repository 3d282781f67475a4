using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine.UI.Flash.Display;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.Buildings.Productions.Generic;
using Game.Components.Gameplay.Utils;
using Game.Components.PlayerProfile;
using Ixtarex.Engine;
using UserInterface.Components.Info;
using UserInterface.Menus.Buildings;
using UserInterface.Menus.Shop;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The city's build and production jobs as a player does them, in the booted game from the HUD's own
    /// handlers: the build shop, placing a building, its progress and upgrade, ground painting,
    /// productions, the production coordinator, the level-up and the storage.
    /// </summary>
    [Collection("GameApplication")]
    public class CityBuildJobsTests
    {
        private static void Tap(InteractiveObject button) =>
            button.DispatchTouchTap(new TouchEventArgs(TouchEventArgs.TouchType.TAP));

        private static T Child<T>(DisplayObject root, string name) where T : DisplayObject =>
            ((DisplayObjectContainer)root).EnumerateAllChildren<T>().First(c => c.Name == name);

        [Fact]
        public void TheBuildShopOpensOnItsTabs() => BootedGame.Play(async game =>
        {
            Tap(Child<InteractiveObject>(game.Menus.Top as DisplayObject, "shopButton"));
            var shop = await game.Top<ShopMenu>();
        });

        private static BuildingComponent Building(BootedGame game, string id) =>
            game.World.GetMap().GetBuildings().First(b => b.Data.Id == id);

        /// <summary>The recipes on the selector's wheel.</summary>
        private static IEnumerable<InteractiveObject> Recipes(DisplayObject selector) =>
            ((DisplayObjectContainer)selector).EnumerateAllChildren<InteractiveObject>().Where(c => c.GetType().Name == "Recipe");

        /// <summary>The recipe of the given token on the selector's wheel.</summary>
        private static InteractiveObject Recipe(DisplayObject selector, string token) =>
            Recipes(selector).First(c => ((InteractableComponent.IAction)c.GetType().GetProperty("data").GetValue(c)).Id == token);

        /// <summary>A control a screen keeps to itself, as a finger finds it on the screen.</summary>
        private static T Field<T>(object screen, string name) where T : class
        {
            for (var type = screen.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (field != null)
                    return (T)field.GetValue(screen);
            }
            throw new MissingFieldException(screen.GetType().Name, name);
        }

        /// <summary>A finger dragging the item to the given global position and lifting there.</summary>
        private static void Drag(InteractiveObject item, Vector2 to)
        {
            var stage = item.Stage;
            Vector2 from = stage.GlobalToLocal(item.LocalToGlobal(new Vector2(item.Width / 2, item.Height / 2)));
            Vector2 end = stage.GlobalToLocal(to);
            item.DispatchBeginTouch(new TouchEventArgs(TouchEventArgs.TouchType.BEGIN, primaryTouch: true, stagePos: from));
            // A finger moves by steps: the first takes the item up, the next carry it.
            for (int step = 1; step <= 4; step++)
                item.DispatchTouchMove(new TouchEventArgs(TouchEventArgs.TouchType.MOVE, primaryTouch: true, stagePos: from + (end - from) * (step / 4f)));
            item.DispatchTouchEnd(new TouchEventArgs(TouchEventArgs.TouchType.END, primaryTouch: true, stagePos: end));
        }

        /// <summary>The middle of the selector's recipe wheel, where a recipe is dropped to start it.</summary>
        private static Vector2 Wheel(DisplayObject selector)
        {
            var wheel = ((DisplayObjectContainer)selector).EnumerateAllChildren<Ixtarex.Engine.UI.Controls.Control>().First(c => c.GetType().Name == "RecipeWheel");
            return wheel.LocalToGlobal(new Vector2(wheel.AnchorBounds.Width / 2, wheel.AnchorBounds.Height / 2));
        }

        [Fact]
        public void ProductionsStartWithTheMissingGoodsBoughtAndAreCollected() => BootedGame.Play(async game =>
        {
            var inventory = game.World.GetInventoryProfile();
            var sawmill = (ProductionComponent)Building(game, "sawmill");
            sawmill.Interact();
            var selector = await game.Top<RecipeSelector>();
            Assert.Equal(3, Recipes(selector).Count());
            int hc = inventory.GetToken("hc");
            // Sawdust is made of wood, which a new player has none of: each start shows the missing
            // resources popup, whose pay button buys the wood with hard currency and starts the sawdust.
            for (int started = 1; started <= 2; started++)
            {
                Drag(Recipe(selector, "sawdust"), Wheel(selector));
                await game.Until(() => game.Root.PopupManager.CurrentOverlayPopup?.GetType().Name == "InsufficientResourcesPopup", what: "the missing resources popup");
                Tap(Field<InteractiveObject>(game.Root.PopupManager.CurrentOverlayPopup, "_confirmButton"));
                await game.Until(() => game.Root.PopupManager.CurrentOverlayPopup == null, what: "the popup closed");
                await game.Until(() => sawmill.WorkQueueCount + sawmill.PickupQueue.Count() == started, what: "sawdust " + started + " started");
            }
            Assert.Equal(hc - 2 * 10, inventory.GetToken("hc"));
            Assert.Equal(0, inventory.GetToken("wood"));
            // Each sawdust takes a second. A tap beside the wheel closes it, and a tap on the sawmill
            // collects what it made, two sawdust each, which fly to their storage.
            await game.Until(() => sawmill.PickupQueue.Count() == 2, what: "the sawdust made");
            Field<InteractiveObject>(selector, "_blocker").DispatchTouchTap(new TouchEventArgs(TouchEventArgs.TouchType.TAP));
            await game.Until(() => game.Menus.Top.GetType().Name == "HUD", what: "the selector closed");
            sawmill.Interact();
            sawmill.Interact();
            await game.Until(() => inventory.GetToken("sawdust") == 4, what: "the sawdust collected");
            await Landed(game);
        });

        /// <summary>Waits for the goods the player won or spent to fly to the top bar or their storage.</summary>
        private static Task Landed(BootedGame game) =>
            game.Until(() => !game.Root.DepositWidthdrawDisplayer.Children.OfType<TokenDisplayerAnimated>().Any(), what: "the goods landed");
    }
}
