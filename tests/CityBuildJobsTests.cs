using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Game.Data.Extensions;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine.UI.Flash.Display;
using Game.Components.Gameplay.Buildings;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.Buildings.Productions.Generic;
using Game.Components.Gameplay.Utils;
using Game.Components.PlayerProfile;
using Ixtarex.Engine;
using UserInterface.Components.Info;
using UserInterface.Controls;
using UserInterface.Menus.Buildings;
using UserInterface.Widgets;
using UserInterface.Menus.GroundPainting;
using UserInterface.Menus.GroundPainting.Components;
using UserInterface.Menus.ProductionCoodinator;
using UserInterface.Menus.Shop;
using UserInterface.Widgets.FlatGrey;
using Game.Data;
using Game.Extensions;
using UserInterface.Utilities;
using Xunit;
using System.Runtime.InteropServices;
using Game.Components.Graphics.MenuRoom;
using Game.Components.Gameplay.Animations;
using UserInterface.Menus;
using UserInterface.Menus.PlayerProfile;
using UserInterface.Popups.LevelUp;
using static Tests.GameSetUp;
using static Tests.BootedGame;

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


        [Fact]
        public void TheBuildShopListsItsTabsAndPlacesABuilding() => BootedGame.Play(async game =>
        {
            var inventory = game.World.GetInventoryProfile();
            Tap(Child<InteractiveObject>(game.Menus.Top as DisplayObject, "shopButton"));
            var shop = await game.Top<ShopMenu>();
            var tabs = Field<List<ShopTabButton>>(shop, "_tabsButtonList");
            Assert.Equal(new[] { "production_units", "assembly_units", "storage_units" }, tabs.Select(t => t.Data.FriendlyMenuType));
            // The production units: the sawmill already stands on the map, and one is all there may be,
            // so its card takes no purchase; the woodcutter is for sale.
            var cards = shop.EnumerateAllChildren<ShopBigItem>().Where(i => i.Visible && i.DataReport.building != null).ToList();
            Assert.Equal(new[] { "sawmill", "woodcutter" }, cards.Select(i => i.DataReport.building.Id));
            Assert.Equal(ShopUtils.ShopItemReport.State.MaxReached, cards[0].DataReport.state);
            Tap(cards[0]);
            await game.Frames(0.2);
            Assert.Same(shop, game.Menus.Top);
            // The storages' tab lists the two storages.
            Tap(tabs[2]);
            await game.Frames(0.2);
            Assert.Equal(new[] { "storage_rawmaterial_storage", "storage_products_storage" },
                shop.EnumerateAllChildren<ShopBigItem>().Where(i => i.Visible && i.DataReport.building != null).Select(i => i.DataReport.building.Id));
            // The woodcutter's card places it on the map, and the edit bar confirms it and pays for it.
            Tap(tabs[0]);
            await game.Frames(0.2);
            var woodcutter = shop.EnumerateAllChildren<ShopBigItem>().First(i => i.Visible && i.DataReport.building?.Id == "woodcutter");
            Assert.Equal(ShopUtils.ShopItemReport.State.CanBuy, woodcutter.DataReport.state);
            Tap(woodcutter);
            await game.Until(() => game.Menus.Top.GetType().Name == "EditBuildingMenu", what: "the edit bar");
            var edit = game.Menus.Top;
            var preview = game.World.GetLayoutManagement().SelectedObject;
            var free = preview.WorldPosition;
            // Dragged onto the sawmill, the woodcutter cannot be confirmed there.
            preview.WorldPosition = Building(game, "sawmill").GameObject.WorldPosition;
            Tap(Field<InteractiveObject>(edit, "_okButton"));
            await game.Frames(0.2);
            Assert.Same(edit, game.Menus.Top);
            Assert.Equal(500, inventory.GetToken("sc"));
            // Back on its free spot it is confirmed, paid for and stands on the map.
            preview.WorldPosition = free;
            Tap(Field<InteractiveObject>(edit, "_okButton"));
            await game.Until(() => game.World.GetMap().GetBuildings().Any(b => b.Data.Id == "woodcutter"), what: "the woodcutter placed");
            Assert.Equal(400, inventory.GetToken("sc"));
            Assert.Equal("HUD", game.Menus.Top.GetType().Name);
            await Landed(game);
            // The player quits from the HUD's quit question: the phone's host sends the game to the background,
            // where it saves (five seconds after its last save), then ends it.
            await game.Frames(5);
            await game.BackKey();
            Tap(Child<FancyButton>(game.Root.PopupManager.CurrentPopup, "WarningQuitGamePopupQuitBtn"));
            Assert.True(await Task.Run(() => System.Threading.SpinWait.SpinUntil(() => !MainLoop.IsStarted(), 20000)).ConfigureAwait(false));
        }, async game =>
        {
            // The player's next boot: the woodcutter stands on the map again, and is not paid for again.
            await game.Until(() => game.World.GetMap().GetBuildings().Any(b => b.Data.Id == "woodcutter"), what: "the woodcutter loaded");
            await game.Frames(0.5);
            Assert.Equal(400, game.World.GetInventoryProfile().GetToken("sc"));
        });

        // The phone's host sends the game to the background and brings it back; the notifications the game has
        // scheduled with the phone, one line each: "type due message" (the engine stand-in's host side).
        [DllImport("nativeengine")]
        private static extern void NativeEngineStandIn_Background();

        [DllImport("nativeengine")]
        private static extern void NativeEngineStandIn_Foreground();

        [DllImport("nativeengine")]
        private static extern IntPtr NativeEngineStandIn_ScheduledNotifications();

        /// <summary>The notifications scheduled with the phone, by their type and the time they are due.</summary>
        private static List<(string Type, DateTimeOffset Due)> Scheduled() =>
            Marshal.PtrToStringUTF8(NativeEngineStandIn_ScheduledNotifications()).Split('\n', StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Split(' ')).Select(f => (f[0], DateTimeOffset.FromUnixTimeSeconds(long.Parse(f[1])))).OrderBy(n => n.Item2).ToList();

        private static BuildingComponent Building(BootedGame game, string id) =>
            game.World.GetMap().GetBuildings().First(b => b.Data.Id == id);

        /// <summary>The recipes on the selector's wheel.</summary>
        private static IEnumerable<InteractiveObject> Recipes(DisplayObject selector) =>
            ((DisplayObjectContainer)selector).EnumerateAllChildren<InteractiveObject>().Where(c => c.GetType().Name == "Recipe");

        /// <summary>The recipe of the given token on the selector's wheel.</summary>
        private static InteractiveObject Recipe(DisplayObject selector, string token) =>
            Recipes(selector).First(c => ((InteractableComponent.IAction)c.GetType().GetProperty("data").GetValue(c)).Id == token);

        /// <summary>A control a screen keeps to itself (a field or property), as a finger finds it on the screen.</summary>
        private static T Field<T>(object screen, string name) where T : class
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            for (var type = screen.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, flags);
                if (field != null)
                    return (T)field.GetValue(screen);
                var property = type.GetProperty(name, flags);
                if (property != null)
                    return (T)property.GetValue(screen);
            }
            throw new MissingMemberException(screen.GetType().Name, name);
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

        /// <summary>Where the ground point is on the screen, as the city's camera shows it.</summary>
        private static Vector2 OnScreen(BootedGame game, Vector3 ground) =>
            game.World.MainCamera.WorldToScreen(ground, new Vector2(RenderTarget.ScreenRenderTarget.Width, RenderTarget.ScreenRenderTarget.Height));

        /// <summary>Where the building stands on the screen: the middle of its ground.</summary>
        private static Vector2 OnScreen(BootedGame game, BuildingComponent building) => OnScreen(game, building.MapArea.GetCenteredPositionVec());

        /// <summary>A finger laid on the city at the screen point and lifted there a moment later.</summary>
        private static async Task Press(BootedGame game, Vector2 finger)
        {
            game.Root.Stage.DispatchBeginTouch(new TouchEventArgs(TouchEventArgs.TouchType.BEGIN, primaryTouch: true, stagePos: finger));
            await game.Frames(0.1);
            game.Root.Stage.DispatchTouchEnd(new TouchEventArgs(TouchEventArgs.TouchType.END, primaryTouch: true, stagePos: finger));
            await game.Until(() => !game.World.GetLayoutManagement().Touch.IsPressed, 5, "the finger lifted");
        }

        /// <summary>Fingers laid on the city together, moved by steps from where they lie to where they are lifted.</summary>
        private static async Task Fingers(BootedGame game, params (Vector2 From, Vector2 To)[] fingers)
        {
            var stage = game.Root.Stage;
            for (int i = 0; i < fingers.Length; i++)
                stage.DispatchBeginTouch(new TouchEventArgs(TouchEventArgs.TouchType.BEGIN, touchID: i, primaryTouch: i == 0, stagePos: fingers[i].From));
            await game.Frames(0.1);
            for (int step = 1; step <= 4; step++)
            {
                for (int i = 0; i < fingers.Length; i++)
                    stage.DispatchTouchMove(new TouchEventArgs(TouchEventArgs.TouchType.MOVE, touchID: i, primaryTouch: i == 0, stagePos: fingers[i].From + (fingers[i].To - fingers[i].From) * (step / 4f)));
                await game.Frames(0.05);
            }
            for (int i = fingers.Length - 1; i >= 0; i--)
                stage.DispatchTouchEnd(new TouchEventArgs(TouchEventArgs.TouchType.END, touchID: i, primaryTouch: i == 0, stagePos: fingers[i].To));
            await game.Until(() => !game.World.GetLayoutManagement().Touch.IsPressed, 5, "the fingers lifted");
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
            // A tap where the sawmill stands in the city opens its recipes.
            await Press(game, OnScreen(game, sawmill));
            var selector = await game.Top<RecipeSelector>();
            Assert.Equal(3, Recipes(selector).Count());
            int hc = inventory.GetToken("hc");
            // Sawdust is made of wood, which a new player has none of: each start shows the missing
            // resources popup, whose pay button buys the wood with hard currency and starts the sawdust.
            for (int started = 1; started <= 2; started++)
            {
                Drag(Recipe(selector, "sawdust"), Wheel(selector));
                await game.Until(() => game.Root.PopupManager.CurrentOverlayPopup?.GetType().Name == "InsufficientResourcesPopup", what: "the missing resources popup");
                await game.Frames(0.5);
                Tap(Field<InteractiveObject>(game.Root.PopupManager.CurrentOverlayPopup, "_confirmButton"));
                await game.Until(() => game.Root.PopupManager.CurrentOverlayPopup == null, what: "the popup closed");
                await game.Until(() => sawmill.WorkQueueCount + sawmill.PickupQueue.Count() == started, what: "sawdust " + started + " started");
            }
            Assert.Equal(hc - 2 * 10, inventory.GetToken("hc"));
            Assert.Equal(0, inventory.GetToken("wood"));
            // Each sawdust takes a second. A tap beside the wheel closes it, and a tap on the sawmill
            // collects what it has made, two sawdust each, which fly to their storage.
            Field<InteractiveObject>(selector, "_blocker").DispatchTouchTap(new TouchEventArgs(TouchEventArgs.TouchType.TAP));
            await game.Until(() => game.Menus.Top.GetType().Name == "HUD", what: "the selector closed");
            for (int collected = 1; collected <= 2; collected++)
            {
                await game.Until(() => sawmill.PickupQueue.Any(), what: "sawdust " + collected + " made");
                sawmill.Interact();
                await game.Until(() => inventory.GetToken("sawdust") == 2 * collected, what: "sawdust " + collected + " collected");
            }
            await Landed(game);
        });

        /// <summary>Waits for the goods the player won or spent to fly to the top bar or their storage.</summary>
        private static Task Landed(BootedGame game) =>
            game.Until(() => !game.Root.DepositWidthdrawDisplayer.Children.OfType<TokenDisplayerAnimated>().Any(), what: "the goods landed");

        [Fact]
        public void AStorageListsItsGoodsAndIsUpgradedOnceTheyAreThere() => BootedGame.Play(async game =>
        {
            var inventory = game.World.GetInventoryProfile();
            await Give(inventory, "wood".ToToken(), 5);
            await Give(inventory, "plank".ToToken(), 3);
            await Give(inventory, "sawdust".ToToken(), 4);
            await Landed(game);
            var storage = (StorageComponent)Building(game, "storage_products_storage");
            // A tap where the storage stands in the city opens its goods.
            await Press(game, OnScreen(game, storage));
            var menu = await game.Top<MenuBase>();
            Assert.Equal("InventoryMenu", menu.GetType().Name);
            // The products storage holds the plank and the sawdust, not the wood.
            Assert.Equal(new[] { ("plank", 3), ("sawdust", 4) }, storage.StoredTokens.Select(t => (t.Token.Id, t.Amount)));
            Assert.Equal(50, storage.TokenCapacity);
            // Its upgrade takes five planks: with three the upgrade panel shows what is missing and offers no confirm.
            var upgrade = Child<FancyButton>(menu, "upgradeButton");
            Tap(upgrade);
            var panel = Field<DisplayObject>(menu, "_upgradeStoragePanel");
            var confirm = Field<FancyButton>(panel, "confirmUpgradeButton");
            await game.Until(() => panel.Visible, what: "the upgrade panel");
            Assert.False(confirm.interactable);
            Tap(Field<UserInterface.Widgets.FlatGrey.TopBarWindow>(panel, "window").closeButton);
            await game.Until(() => !panel.Visible && upgrade.interactable, what: "the upgrade cancelled");
            Assert.Equal(0, storage.StageIndex);
            // With two more planks it goes through: the storage holds a hundred.
            await Give(inventory, "plank".ToToken(), 2);
            Tap(upgrade);
            await game.Until(() => panel.Visible && confirm.interactable, what: "the upgrade's confirm");
            Tap(confirm);
            await game.Until(() => storage.TokenCapacity == 100, what: "the storage upgraded");
            Assert.Equal(0, inventory.GetToken("plank"));
            await Landed(game);
        });

        [Fact]
        public void TheProductionCoordinatorListsWhatThePlayerCanMake() => BootedGame.Play(async game =>
        {
            Tap(Child<InteractiveObject>(game.Menus.Top as DisplayObject, "prodButton"));
            var menu = await game.Top<ProductionCoordinatorMenu>();
            List<string> Listed() => Field<List<Token>>(menu, "_tokenListData").Select(t => t.Id).ToList();
            // Of the goods, a new player makes wood and sawdust; the plank waits for level 2. The currencies,
            // levels and scores are no goods.
            Assert.Contains("wood", Listed());
            Assert.Contains("sawdust", Listed());
            Assert.DoesNotContain("plank", Listed());
            Assert.Empty(Listed().Intersect(new[] { "level", "xp", "ceo_level", "ceo_xp", "ceo_score", "sc", "hc", "bpc", "key", "currencies_event_faceoff_fuel", "event_racing_score", "competition_score" }));
            // The materials, the parts and the tools (a storage tool).
            var tabs = Field<List<ShopTabButton>>(menu, "_tabButtonList");
            foreach (var (tab, goods) in new[] { (1, new[] { "wood" }), (2, new[] { "sawdust" }), (3, new[] { "tool_storage_1c" }) })
            {
                Tap(tabs[tab]);
                Assert.True(tabs[tab].Selected);
                Assert.Equal(goods, Listed());
            }
            Tap(Field<TopBarWindow>(menu, "_footerWindow").closeButton);
            await game.Until(() => game.Menus.Top.GetType().Name == "HUD", what: "the coordinator closed");
            // At level 2 the plank is listed; the daily quests' unlock, a level's token, is no good.
            await Give(game.World.GetInventoryProfile(), "xp".ToToken(), 100);
            await game.Until(() => game.Root.PopupManager.CurrentPopup?.GetType().Name == "PopupLevelUp", what: "the level-up popup");
            await game.Frames(1);
            Tap(Field<InteractiveObject>(Field<object>(game.Root.PopupManager.CurrentPopup, "_levelUpUnlockBox"), "ContinueButton"));
            await game.Until(() => game.Root.PopupManager.CurrentPopup == null, what: "the level-up popup closed");
            Tap(Child<InteractiveObject>(game.Menus.Top as DisplayObject, "prodButton"));
            menu = await game.Top<ProductionCoordinatorMenu>();
            Assert.Contains("plank", Listed());
            Assert.DoesNotContain("unlock_dailyquest_feature_01", Listed());
        });

        [Fact]
        public void ALevelUpShowsItsPopup() => BootedGame.Play(async game =>
        {
            var profile = game.World.GetPlayerProfile();
            Assert.Equal(1, profile.Level);
            // Short of level 2's threshold the player stays at level 1, with no popup.
            await Give(game.World.GetInventoryProfile(), "xp".ToToken(), 50);
            await game.Frames(0.5);
            Assert.Equal(1, profile.Level);
            Assert.Null(game.Root.PopupManager.CurrentPopup);
            // Past level 2's threshold, then level 3's, the player reaches each level; its popup shows the
            // level's unlocks once its animation is over, and closes by its Continue, then by its X.
            bool Shown(DisplayObject view) { for (; view != null; view = view.Parent) if (!view.Visible) return false; return true; }
            foreach (var (xp, level, unlocks, close) in new[] { (100, 2, new[] { "menu_login_bonus", "plank", "unlock_dailyquest_feature_01", "hc", "sc" }, "ContinueButton"), (200, 3, new[] { "hc" }, "CloseButton") })
            {
                await Give(game.World.GetInventoryProfile(), "xp".ToToken(), xp);
                await game.Until(() => game.Root.PopupManager.CurrentPopup?.GetType().Name == "PopupLevelUp", what: "the level-up popup");
                Assert.Equal(level, profile.Level);
                var box = Field<LevelUpUnlockBox>(game.Root.PopupManager.CurrentPopup, "_levelUpUnlockBox");
                await game.Until(() => Shown(box) && box.MouseChildren, 10, "the unlocks");
                Assert.Equal(unlocks, box.EnumerateAllChildren<LevelunlockItem>().Where(Shown).Select(i => Field<PlayerProfileComponent.ILevelUpInfo>(i, "_data").ID));
                Tap(Field<InteractiveObject>(box, close));
                await game.Until(() => game.Root.PopupManager.CurrentPopup == null, what: "the level-up popup closed");
            }
            await Landed(game);
        });


        [Fact]
        public void GroundPaintingPicksTheGroundsAndRoadsToPaint() => BootedGame.Play(async game =>
        {
            var layout = game.World.GetLayoutManagement();
            Tap(Child<InteractiveObject>(game.Menus.Top as DisplayObject, "editButton"));
            await game.Until(() => game.Menus.Top.GetType().Name == "GroundPaintingMenu", what: "the ground painting menu");
            var menu = game.Menus.Top;
            // The grounds, the roads and the tracks.
            var layers = Field<Ixtarex.Engine.UI.Controls.ContainerControl>(Field<object>(menu, "_layers"), "_container").Children.OfType<InteractiveObject>().ToList();
            Assert.Equal(3, layers.Count);
            // The grounds: grass is picked first, sand when its button is tapped; a finger pressed on the ground
            // and moved over it paints each tile it passes, and the painting is confirmed. Then grass over
            // them, cancelled: the sand is back.
            var canvas = game.World.GetGround().CurrentProfile.Canvasses.Single();
            int Painted(string id) => canvas.CachedTiles.Count(t => t.Layer0.ID == id);
            Tap(layers[0]);
            var tiles = Field<object>(menu, "_tiles");
            var buttons = Field<List<PaintButton>>(tiles, "_buttons");
            Assert.Equal(2, buttons.Count);
            Assert.Equal("ground_grass", layout.SelectedPaint.ID);
            Tap(buttons[1]);
            Assert.Equal("ground_sand", layout.SelectedPaint.ID);
            await Stroke(game, () => Painted("ground_sand"));
            Tap(Field<InteractiveObject>(tiles, "_okButton"));
            Assert.Null(layout.SelectedPaint);
            int sand = Painted("ground_sand");
            Tap(layers[0]);
            await Stroke(game, () => Painted("ground_grass"));
            Tap(Field<InteractiveObject>(tiles, "_cancelButton"));
            Assert.Null(layout.SelectedPaint);
            Assert.Equal((sand, 0), (Painted("ground_sand"), Painted("ground_grass")));
            // The roads: an erase button beside them; a tap beside the buttons changes nothing, a tap on the
            // erase button picks it, which paints nothing.
            Tap(layers[1]);
            Assert.Equal("road_asphalt", layout.SelectedPaint.ID);
            Tap(Field<InteractiveObject>(tiles, "_container"));
            Assert.Equal("road_asphalt", layout.SelectedPaint.ID);
            Tap(Field<InteractiveObject>(tiles, "_deleteButton"));
            Assert.Null(layout.SelectedPaint);
            Assert.Equal(1, layout.RemoveLayerId);
            Tap(Field<InteractiveObject>(tiles, "_cancelButton"));
            Assert.Equal(-1, layout.RemoveLayerId);
        });

        /// <summary>
        /// A finger pressed on the city, moved across it by steps over frames and lifted, as the stage hands
        /// touches to the game: each step onto another tile paints one more.
        /// </summary>
        private static async Task Stroke(BootedGame game, Func<int> painted)
        {
            var (from, to) = (new Vector2(500, 300), new Vector2(1300, 300));
            game.Root.Stage.DispatchBeginTouch(new TouchEventArgs(TouchEventArgs.TouchType.BEGIN, primaryTouch: true, stagePos: from));
            await game.Until(() => painted() > 0, 5, "the tile under the finger painted");
            for (int step = 1; step <= 8; step++)
            {
                int before = painted();
                game.Root.Stage.DispatchTouchMove(new TouchEventArgs(TouchEventArgs.TouchType.MOVE, primaryTouch: true, stagePos: from + (to - from) * (step / 8f)));
                await game.Until(() => painted() > before, 5, "the next tile painted");
            }
            game.Root.Stage.DispatchTouchEnd(new TouchEventArgs(TouchEventArgs.TouchType.END, primaryTouch: true, stagePos: to));
            await game.Until(() => !game.World.GetLayoutManagement().Touch.IsPressed, 5, "the finger lifted");
        }

        [Fact]
        public void TheAssemblyPlantBuildsACarInItsProductionRoom() => BootedGame.Play(async game =>
        {
            var inventory = game.World.GetInventoryProfile();
            var plant = (ProductionComponent)Building(game, "assembly_plant");
            var cutscenes = new List<string>();
            var cinematics = game.World.EnumerateActiveComponents<CinematicManager>().First();
            cinematics.CinematicStart += (s, e) => cutscenes.Add(e.CinematicName);
            // Whether the first lift-in ended by itself, or was cut short by the car being done.
            CinematicManager.CinematicManagerState? liftIn = null;
            cinematics.CinematicStop += (s, e) => liftIn ??= e.CinematicName == "carProductionStart" ? e.CinematicManagerState : null;
            // A tap on the assembly plant opens its recipes over its production room, which waits for a car.
            plant.Interact();
            var selector = await game.Top<RecipeSelector3d>();
            var room = (MenuRoomComponent)game.World.Root.FindComponent("/MenuRoom:CarProductionRoom");
            await game.Until(() => room.Isvisible, what: "the production room");
            Assert.Equal(new[] { "car_starter" }, Recipes(selector).Select(r => ((InteractableComponent.IAction)r.GetType().GetProperty("data").GetValue(r)).Id));
            // A tap beside the wheel hides the car's pad and leaves the recipes open.
            Field<InteractiveObject>(selector, "_blocker").DispatchTouchTap(new TouchEventArgs(TouchEventArgs.TouchType.TAP));
            await game.Frames(0.2);
            Assert.Same(selector, game.Menus.Top);
            // The starter car is built for 50 coins, twice.
            Drag(Recipe(selector, "car_starter"), Wheel(selector));
            await game.Until(() => plant.WorkQueueCount + plant.PickupQueue.Count() == 1, what: "the car started");
            Assert.Equal(450, inventory.GetToken("sc"));
            Drag(Recipe(selector, "car_starter"), Wheel(selector));
            await game.Until(() => plant.WorkQueueCount + plant.PickupQueue.Count() == 2, what: "the second car queued");
            Assert.Equal(400, inventory.GetToken("sc"));
            // The first car (a second's work) is lifted in, built in the loop and brought down; done before its lift-in
            // ends, it is brought down at once. The second, built by then or while the first comes down, is brought down
            // after it.
            await game.Until(() => liftIn != null, what: "the first lift-in ended");
            var firstCar = liftIn == CinematicManager.CinematicManagerState.Stop
                ? new[] { "carProductionWaiting", "carProductionStart", "carProductionLoop", "carProductionStop" }
                : new[] { "carProductionWaiting", "carProductionStart", "carProductionStop" };
            await game.Until(() => cutscenes.Skip(firstCar.Length).Contains("carProductionStop"), what: "the second car brought down");
            Assert.Equal(firstCar, cutscenes.Take(firstCar.Length));
            Assert.Equal(2, plant.PickupQueue.Count());
            // The game closes over the room while the second car is brought down.
        });

        [Fact]
        public void TheGameClosesAsTheAssemblyPlantsRecipesOpen() => BootedGame.Play(async game =>
        {
            // The recipes come on top before their room has loaded and played a cutscene; the game closes there.
            ((ProductionComponent)Building(game, "assembly_plant")).Interact();
            await game.Top<RecipeSelector3d>();
        });

        [Fact]
        public void ATapBesideTheAssemblyPlantsWheelWhileItsRoomLoadsLeavesTheRecipesOpen() => BootedGame.Play(async game =>
        {
            var plant = (ProductionComponent)Building(game, "assembly_plant");
            var room = (MenuRoomComponent)game.World.Root.FindComponent("/MenuRoom:CarProductionRoom");
            // The recipes come on top before their room (and the car's pad in it) has loaded; a tap beside the
            // wheel then has no pad to hide and leaves the recipes open over the room, which still loads.
            plant.Interact();
            var selector = await game.Top<RecipeSelector3d>();
            Field<InteractiveObject>(selector, "_blocker").DispatchTouchTap(new TouchEventArgs(TouchEventArgs.TouchType.TAP));
            await game.Until(() => room.Isvisible, what: "the production room");
            Assert.Same(selector, game.Menus.Top);
        });

        [Fact]
        public void TheAssemblyPlantsRecipesClosedWhileItsRoomLoadsReleaseTheRoomsWaits() => BootedGame.Play(async game =>
        {
            var room = (MenuRoomComponent)game.World.Root.FindComponent("/MenuRoom:CarProductionRoom");
            // The recipes come on top while their room still waits for its objects, and are closed there: the
            // room is hidden, and no wait of its load is left blocking.
            ((ProductionComponent)Building(game, "assembly_plant")).Interact();
            await game.Top<RecipeSelector3d>();
            var waits = Field<List<MenuRoomComponent.WaitingEvent>>(room, "_loadingEvent").ToList();
            Assert.True(room.IsLoading);
            game.Menus.Pop();
            await game.Until(() => !room.IsLoading, what: "the room hidden");
            Assert.All(waits, wait => Assert.True(wait.manualResetEvent.WaitOne(0)));
        });

        [Fact]
        public void ProductionsRunningWhenTheGameGoesToTheBackgroundAreNotifiedAtTheirEnds() => BootedGame.Play(async game =>
        {
            // With nothing running, the game goes to the background and schedules nothing.
            NativeEngineStandIn_Background();
            Assert.Empty(Scheduled());
            NativeEngineStandIn_Foreground();
            // Wood at the sawmill (a minute's work), then a car at the assembly plant (a second's).
            var sawmill = (ProductionComponent)Building(game, "sawmill");
            sawmill.Interact();
            var selector = await game.Top<RecipeSelector>();
            Drag(Recipe(selector, "wood"), Wheel(selector));
            await game.Until(() => sawmill.WorkQueueCount == 1, what: "the wood started");
            Field<InteractiveObject>(selector, "_blocker").DispatchTouchTap(new TouchEventArgs(TouchEventArgs.TouchType.TAP));
            await game.Until(() => game.Menus.Top.GetType().Name == "HUD", what: "the selector closed");
            var plant = (ProductionComponent)Building(game, "assembly_plant");
            plant.Interact();
            selector = await game.Top<RecipeSelector3d>();
            var room = (MenuRoomComponent)game.World.Root.FindComponent("/MenuRoom:CarProductionRoom");
            await game.Until(() => room.Isvisible, what: "the production room");
            Drag(Recipe(selector, "car_starter"), Wheel(selector));
            await game.Until(() => plant.WorkQueueCount == 1, what: "the car started");
            // In the background, the phone is to tell the player when the first ends and when both have.
            var ends = new[] { plant, sawmill }.Select(building => DateTimeOffset.UtcNow + building.GetTotalWorkTimeLeft()).ToList();
            NativeEngineStandIn_Background();
            var scheduled = Scheduled();
            Assert.Equal(new[] { "production_complete", "all_production_complete" }, scheduled.Select(n => n.Type));
            Assert.All(scheduled.Zip(ends), n => Assert.InRange((n.First.Due - n.Second).TotalSeconds, -2, 1));
            // Back in the game, they are cancelled.
            NativeEngineStandIn_Foreground();
            Assert.Empty(Scheduled());
        });

        [Fact]
        public void ADragPansTheCityAndAPinchZoomsIt() => BootedGame.Play(async game =>
        {
            var camera = game.World.MainCamera;
            // A finger dragged over the ground carries the city with it: the ground it was laid on stays
            // under it; lifted, the city stays still.
            var finger = new Vector2(1400, 540);
            var ground = finger.ToIsometricPos();
            await Fingers(game, (finger, finger + new Vector2(-200, -100)));
            Assert.True((ground - (finger + new Vector2(-200, -100)).ToIsometricPos()).Length < 0.01f);
            var still = camera.GameObject.WorldPosition;
            await game.Frames(0.3);
            Assert.Equal(still, camera.GameObject.WorldPosition);
            // A drag far past the city's east edge stops there: the screen's right edge shows the city's last ground.
            await Fingers(game, (new Vector2(1800, 700), new Vector2(100, 700)));
            Assert.Equal(40, new Vector2(RenderTarget.ScreenRenderTarget.Width, 700).ToIsometricPos().X, 3);
            // Two fingers spread three times as far apart bring the city three times as near, and it stays so.
            Assert.Equal(10f, camera.Magnification);
            await Fingers(game, (new Vector2(1300, 540), new Vector2(1100, 540)), (new Vector2(1500, 540), new Vector2(1700, 540)));
            Assert.Equal(10 / 3f, camera.Magnification, 3);
            (still, var magnification) = (camera.GameObject.WorldPosition, camera.Magnification);
            await game.Frames(0.3);
            Assert.Equal((still, magnification), (camera.GameObject.WorldPosition, camera.Magnification));
            // A tap on empty ground opens nothing.
            await Press(game, OnScreen(game, new Vector3(30, 0, 0)));
            await game.Frames(0.5);
            Assert.Equal("HUD", game.Menus.Top.GetType().Name);
            Assert.Null(game.World.GetLayoutManagement().SelectedObject);
        });

        [DllImport("nativeengine")]
        private static extern void NativeEngineStandIn_KeyEvent(Keyboard.Key key, [MarshalAs(UnmanagedType.U1)] bool isDown);

        [Fact]
        public void TheLeftArrowDrivesTheCamerasLeftPan() => BootedGame.Play(async game =>
        {
            var camera = game.World.MainCamera.GameObject.GetComponent<Game.Components.Gameplay.IsoCameraBehavior>();
            // The left arrow held drives the camera's left pan, not its right one.
            NativeEngineStandIn_KeyEvent(Keyboard.Key.Left, true);
            await game.Frames(0.2);
            Assert.True(camera.Key_Left.IsPressed);
            Assert.False(camera.Key_Right.IsPressed);
            NativeEngineStandIn_KeyEvent(Keyboard.Key.Left, false);
            await game.Frames(0.2);
            Assert.False(camera.Key_Left.IsPressed);
        });

        [Fact]
        public void ALongPressTakesABuildingIntoEditModeWhereItIsMoved() => BootedGame.Play(async game =>
        {
            var layout = game.World.GetLayoutManagement();
            var sawmill = Building(game, "sawmill");
            var stage = game.Root.Stage;
            var finger = OnScreen(game, sawmill);
            var stands = sawmill.GameObject.WorldPosition;
            // A finger held where the sawmill stands: held for half a second, it takes the sawmill into
            // edit mode, with its edit bar; the sawmill stays under the finger.
            stage.DispatchBeginTouch(new TouchEventArgs(TouchEventArgs.TouchType.BEGIN, primaryTouch: true, stagePos: finger));
            await game.Until(() => game.Menus.Top.GetType().Name == "EditBuildingMenu", what: "the edit bar");
            Assert.Same(sawmill.GameObject, layout.SelectedObject);
            await game.Frames(0.2);
            Assert.Equal(stands, sawmill.GameObject.WorldPosition);
            stage.DispatchTouchEnd(new TouchEventArgs(TouchEventArgs.TouchType.END, primaryTouch: true, stagePos: finger));
            await game.Until(() => !layout.Touch.IsPressed, what: "the finger lifted");
            var edit = game.Menus.Top;
            // Dragged to a free spot and confirmed, the sawmill stands there.
            var spot = new Vector3(0, 0, 24);
            sawmill.GameObject.WorldPosition = spot;
            Tap(Field<InteractiveObject>(edit, "_okButton"));
            await game.Until(() => game.Menus.Top.GetType().Name == "HUD", what: "the edit bar closed");
            await game.Until(() => layout.EditorCurrentState == Game.Components.Gameplay.LayoutManagement.EditorState.NOTHING, what: "the edit mode left");
            Assert.Equal(spot, sawmill.Position);
            await game.Frames(0.3);
            Assert.Equal("HUD", game.Menus.Top.GetType().Name);
        });

        [Fact]
        public void ASawmillsQueueIsUpgradedOnceItsCostIsThere() => BootedGame.Play(async game =>
        {
            var inventory = game.World.GetInventoryProfile();
            var sawmill = (ProductionComponent)Building(game, "sawmill");
            Assert.Equal(2, sawmill.WorkQueueCapacity);
            sawmill.Interact();
            var selector = await game.Top<RecipeSelector>();
            // The queue's last slot is locked, with the price of one more slot: three planks.
            InteractiveObject Lock() => ((DisplayObjectContainer)selector).EnumerateAllChildren<InteractiveObject>()
                .First(c => c.GetType().Name == "QueuedSlot" && ((UserInterface.Widgets.FancyButton)c).interactable);
            // Without the planks the missing goods are offered, declined, and the queue stays.
            Tap(Lock());
            await game.Until(() => game.Root.PopupManager.CurrentOverlayPopup?.GetType().Name == "InsufficientResourcesPopup", what: "the missing goods");
            await game.Frames(0.5);
            Tap(Child<UserInterface.Widgets.FancyButton>(game.Root.PopupManager.CurrentOverlayPopup, "CloseButton"));
            await game.Until(() => game.Root.PopupManager.CurrentOverlayPopup == null, what: "the popup closed");
            Assert.Equal(2, sawmill.WorkQueueCapacity);
            // With them the slot is bought, for the planks.
            await Give(inventory, "plank".ToToken(), 3);
            await Landed(game);
            Tap(Lock());
            await game.Until(() => sawmill.WorkQueueCapacity == 3, what: "the queue upgraded");
            Assert.Equal(0, inventory.GetToken("plank"));
        });

        [Fact]
        public void GroundPaintingsTracksTabListsTheTrackPieces() => BootedGame.Play(async game =>
        {
            Tap(Child<InteractiveObject>(game.Menus.Top as DisplayObject, "editButton"));
            await game.Until(() => game.Menus.Top.GetType().Name == "GroundPaintingMenu", what: "the ground painting menu");
            var menu = game.Menus.Top;
            var layers = Field<Ixtarex.Engine.UI.Controls.ContainerControl>(Field<object>(menu, "_layers"), "_container").Children.OfType<InteractiveObject>().ToList();
            // The tracks: their tab lists the road pieces, each with its price.
            Tap(layers[2]);
            var tracks = Field<DisplayObject>(menu, "_raceTracks");
            var list = Field<DisplayObject>(tracks, "_trackList");
            var tabs = Field<List<RaceTrackTabButton>>(list, "_buttonList");
            Assert.Equal(new[] { "track_roads" }, tabs.Select(t => t.Filter));
            Assert.True(tabs[0].Selected);
            await game.Frames(0.2);
            var pieces = ((DisplayObjectContainer)list).EnumerateAllChildren<RaceTrackPieceView>().Where(p => p.Data.building != null).ToList();
            Assert.Equal(new[] { "track_road_straight" }, pieces.Select(p => p.Data.building.Id));
            Assert.Equal(10, pieces[0].Data.cost.Amount);
            // A piece pulled up out of the list is placed on the map through the edit bar, and paid for.
            var inventory = game.World.GetInventoryProfile();
            Drag(pieces[0], pieces[0].LocalToGlobal(new Vector2(0, -300)));
            await game.Until(() => game.Menus.Top.GetType().Name == "EditBuildingMenu", what: "the edit bar");
            var edit = game.Menus.Top;
            game.World.GetLayoutManagement().SelectedObject.WorldPosition = new Vector3(0, 0, 24);
            Tap(Field<InteractiveObject>(edit, "_okButton"));
            await game.Until(() => game.World.GetMap().GetBuildings().Any(b => b.Data.Id == "track_road_straight"), what: "the track piece placed");
            Assert.Equal(490, inventory.GetToken("sc"));
            Assert.Same(menu, game.Menus.Top);
            await Landed(game);
            // One piece is all there may be: another one pulled up is refused, and the tracks' panel stays.
            await game.Until(() => Field<DisplayObject>(menu, "_container").Visible, what: "the panel back");
            var again = ((DisplayObjectContainer)list).EnumerateAllChildren<RaceTrackPieceView>().First(p => p.Data.building?.Id == "track_road_straight");
            Assert.Equal(ShopUtils.ShopItemReport.State.MaxReached, again.Data.state);
            Drag(again, again.LocalToGlobal(new Vector2(0, -300)));
            await game.Frames(0.3);
            Assert.Same(menu, game.Menus.Top);
            Assert.True(Field<DisplayObject>(menu, "_container").Visible);
            Assert.Equal((1, 490), (game.World.GetMap().GetBuildings().Count(b => b.Data.Id == "track_road_straight"), inventory.GetToken("sc")));
            // Backed out of the tracks and the layers, the menu closes.
            Tap(Field<InteractiveObject>(tracks, "_backButton"));
            Tap(Field<InteractiveObject>(Field<object>(menu, "_layers"), "_backButton"));
            await game.Until(() => game.Menus.Top.GetType().Name == "HUD", what: "the menu closed");
            // Back on the HUD, a moment later, the build shop's woodcutter still opens its edit bar.
            await game.Frames(0.3);
            Tap(Child<InteractiveObject>(game.Menus.Top as DisplayObject, "shopButton"));
            var shop = await game.Top<ShopMenu>();
            Tap(shop.EnumerateAllChildren<ShopBigItem>().First(i => i.Visible && i.DataReport.building?.Id == "woodcutter"));
            await game.Until(() => game.Menus.Top.GetType().Name == "EditBuildingMenu", what: "the edit bar");
        });

        [Fact]
        public void ABuildingUnderConstructionIsFinishedForItsSkipCost() => BootedGame.Play(async game =>
        {
            var inventory = game.World.GetInventoryProfile();
            // A woodcutter bought from the build shop takes a minute to build.
            Tap(Child<InteractiveObject>(game.Menus.Top as DisplayObject, "shopButton"));
            var shop = await game.Top<ShopMenu>();
            Tap(shop.EnumerateAllChildren<ShopBigItem>().First(i => i.Visible && i.DataReport.building?.Id == "woodcutter"));
            await game.Until(() => game.Menus.Top.GetType().Name == "EditBuildingMenu", what: "the edit bar");
            game.World.GetLayoutManagement().SelectedObject.WorldPosition = new Vector3(0, 0, 24);
            Tap(Field<InteractiveObject>(game.Menus.Top, "_okButton"));
            await game.Until(() => game.World.GetMap().GetBuildings().Any(b => b.Data.Id == "woodcutter"), what: "the woodcutter placed");
            var woodcutter = Building(game, "woodcutter");
            Assert.False(woodcutter.IsOperational);
            // A tap on it asks to finish it for gems, about thirty for the minute left; with twenty,
            // the payment is refused and the woodcutter goes on building.
            Assert.Equal(20, inventory.GetToken("hc"));
            async Task PayTheSkip()
            {
                woodcutter.Interact();
                await game.Until(() => game.Root.PopupManager.CurrentOverlayPopup?.GetType().Name == "InsufficientResourcesPopup", what: "the skip's price");
                await game.Frames(0.5);
                Tap(Field<InteractiveObject>(game.Root.PopupManager.CurrentOverlayPopup, "_confirmButton"));
                await game.Until(() => game.Root.PopupManager.CurrentOverlayPopup == null, what: "the skip's price closed");
            }
            await PayTheSkip();
            await game.Frames(0.5);
            Assert.False(woodcutter.IsOperational);
            Assert.Equal(20, inventory.GetToken("hc"));
            // With twenty more it is paid and the woodcutter works.
            await Give(inventory, "hc".ToToken(), 20);
            await Landed(game);
            await PayTheSkip();
            await game.Until(() => woodcutter.IsOperational, what: "the woodcutter built");
            Assert.InRange(inventory.GetToken("hc"), 10, 20);
            await Landed(game);
        });

        [Fact]
        public void AnAdTakesHalfOfTheTimeLeftOffABuildingUnderConstruction() => BootedGame.Play(async game =>
        {
            Tap(Child<InteractiveObject>(game.Menus.Top as DisplayObject, "shopButton"));
            var shop = await game.Top<ShopMenu>();
            Tap(shop.EnumerateAllChildren<ShopBigItem>().First(i => i.Visible && i.DataReport.building?.Id == "woodcutter"));
            await game.Until(() => game.Menus.Top.GetType().Name == "EditBuildingMenu", what: "the edit bar");
            game.World.GetLayoutManagement().SelectedObject.WorldPosition = new Vector3(0, 0, 24);
            Tap(Field<InteractiveObject>(game.Menus.Top, "_okButton"));
            await game.Until(() => game.World.GetMap().GetBuildings().Any(b => b.Data.Id == "woodcutter"), what: "the woodcutter placed");
            var woodcutter = Building(game, "woodcutter");
            var left = woodcutter.StageTimeLeft.TotalSeconds;
            // The ad's reduction (GameAdsComponent) takes half of the minute left; the end time it
            // hands to the building's progress is the construction's new end.
            var end = woodcutter.ReducedOrderTimer(50);
            Assert.InRange(woodcutter.StageTimeLeft.TotalSeconds, left / 2 - 2, left / 2 + 2);
            Assert.Equal(woodcutter.StageEndTime, end);
            await Landed(game);
        });
    }
}
