using System;
using System.Linq;
using System.Threading.Tasks;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.PlayerProfile;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine.UI.Flash.Display;
using Xunit;
using static Tests.BootedGame;

namespace Tests
{
    /// <summary>
    /// The city's order and menu jobs as a player does them, in the booted game from the HUD's own handlers:
    /// a tap on a building of the base level (its interaction, which raises the menu id of its design row to
    /// the HUD) or a HUD button. The order board, garage and boat orders, the fuel depot, the blueprint shop,
    /// the market, the newspaper, daily quests, achievements, the login bonus, the empire's name and logo.
    /// </summary>
    [Collection("GameApplication")]
    public class CityOrdersJobsTests
    {


        /// <summary>The base level's building of the design row, tapped: what the layout's menu mode does.</summary>
        private static T TapBuilding<T>(BootedGame game, string id) where T : BuildingComponent
        {
            var building = game.World.GetMap().GetBuildings().OfType<T>().First(b => b.BuildingID == id);
            building.Interact();
            return building;
        }

        /// <summary>The menu on top once it is of the named type (the city's menus are internal to the game).</summary>
        private static async Task<Ixtarex.Engine.UI.Controls.Menu> Top(BootedGame game, string type, double seconds = 20)
        {
            await game.Until(() => game.Menus.Top?.GetType().Name == type, seconds, type + " on top, not " + game.Menus.Top?.GetType().Name);
            return game.Menus.Top;
        }

        /// <summary>The texts floated over the base level's root since the job began.</summary>
        private static string[] FloatingTexts(BootedGame game) =>
            game.Root.FloatingText.EnumerateAllChildren<UserInterface.Components.Info.AnimatedFloatingText>().Select(t => t.TF_Label.Text).ToArray();

        private static InventoryComponent Inventory(BootedGame game) => game.World.GetInventory();

        /// <summary>
        /// Plays the job in the booted game; whatever it leaves open above the HUD is closed and the gains' flights
        /// land before the game ends, as a player leaves the screens before quitting. The garage's, the harbour's,
        /// daily quests' and achievements' jobs play with BootedGame.Play: the game closes over their screens and their flights.
        /// </summary>
        private static void Play(Func<BootedGame, Task> job) => BootedGame.Play(async game =>
        {
            try
            {
                await job(game);
            }
            finally
            {
                game.Menus.PopAllAbove(game.Menus.Top?.GetType().Assembly.GetType("UserInterface.Menus.HUD.HUD"));
                // The gains' flights to the top bar land first.
                var flights = (System.Collections.IList)typeof(UserInterface.Components.Info.DepositWidthdrawDisplayer).GetField("_depositStack", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(game.Root.DepositWidthdrawDisplayer);
                await game.Until(() => flights.Count == 0, 15, "the gains landed");
            }
        });

        private const Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent.EOrderState Ready =
            Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent.EOrderState.Ready;

        /// <summary>The goods of a recipe put in the player's inventory, as the productions would.</summary>
        internal static void Stock(BootedGame game, Game.Utils.TokenTables.ITokenTable recipe)
        {
            foreach (var entry in recipe)
                Inventory(game).SimpleDeposit(entry.Token.ID, entry.Amount, InventoryComponent.OperationContext.EReason.Production);
        }

        /// <summary>The missing-resources popup over the screen, closed without buying.</summary>
        private static async Task DeclineMissingResources(BootedGame game)
        {
            await game.Until(() => game.Root.PopupManager.CurrentOverlayPopup?.GetType().Name == "InsufficientResourcesPopup", 5, "the missing-resources popup");
            Tap(Child<UserInterface.Widgets.FancyButton>(game.Root.PopupManager.CurrentOverlayPopup, "CloseButton"));
            await game.Until(() => game.Root.PopupManager.CurrentOverlayPopup == null, 5, "the popup closed");
        }

        /// <summary>The button of the screen that reads the localised label.</summary>
        private static UserInterface.Widgets.FancyButton Button(DisplayObject root, string label) =>
            ((DisplayObjectContainer)root).EnumerateAllChildren<UserInterface.Widgets.FancyButton>().First(b => b.Label?.Text == label.LocString());

        /// <summary>Types into the screen's text input field (the game's own input control).</summary>
        private static void Type(DisplayObject root, string text)
        {
            var field = ((DisplayObjectContainer)root).EnumerateAllChildren<DisplayObject>().First(c => c.GetType().Name == "TextInputField");
            field.GetType().GetProperty("text").SetValue(field, text);
        }

        private static PlayerProfileComponent Profile(BootedGame game) => game.World.GetPlayerProfile();

        [Fact]
        public void TheOrderBoardSendsOutTruckOrders() => Play(async game =>
        {
            var board = game.World.GetMap().GetBuildings().OfType<Game.Components.Gameplay.Buildings.Orders.AtomicComponent>().First(b => b.BuildingID == "atomic_orders");
            await game.Until(() => board.Orders.Count(o => o.State == Ready) == 2, 10, "the board's two orders");
            // At level 2 the first order sent, of level 1, is followed by one of level 2, which is sent next.
            await LevelUp(game);
            for (int sent = 0; sent < 2; sent++)
            {
                await game.Until(() => board.Orders.Count(o => o.State == Ready) == 2, 10, "the board's two orders");
                TapBuilding<BuildingComponent>(game, "atomic_orders");
                var menu = await Top(game, "TruckOrderMenu");
                var order = board.Orders.First(o => o.State == Ready);
                Assert.Equal(sent + 1, ((Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent.Order)order).Level);
                Tap(((DisplayObjectContainer)menu).EnumerateAllChildren<InteractiveObject>().Where(c => c.GetType().Name == "TruckOrder").ElementAt(board.Orders.ToList().IndexOf(order)));
                var send = Child<InteractiveObject>(menu, "buttonRepair");
                // Sent out without the goods: the missing goods are offered, declined, and the order stays.
                Tap(send);
                await DeclineMissingResources(game);
                Assert.Equal(Ready, order.State);
                var goods = order.Recipe.Select(r => r.Token).ToList();
                Stock(game, order.Recipe);
                int coins = Inventory(game).GetToken("sc"), pay = order.Rewards.First(r => r.Token.ID == "sc").Amount, dust = Inventory(game).GetToken("bpc");
                Tap(send);
                await game.Until(() => game.Menus.Top?.GetType().Name == "HUD", 10, "the order sent and its menu closed");
                // Its coins, and its row's 5 research points (the blueprint shop's currency).
                Assert.Equal((coins + pay, dust + 5), (Inventory(game).GetToken("sc"), Inventory(game).GetToken("bpc")));
                Assert.All(goods, token => Assert.Equal(0, Inventory(game).GetToken(token)));
            }
            // The orders sent complete the day's order quest, claimed from the HUD for its row's 2 gems.
            Tap(Child<InteractiveObject>(game.Menus.Top, "dailyQuestButton"));
            var quests = await Top(game, "DailyQuestMenu");
            var quest = ((DisplayObjectContainer)quests).EnumerateAllChildren<UserInterface.Menus.DailyQuest.Component.DailyQuestEntry>().First(q => q.Data?.Data.ID == "dq_orders");
            int gems = Inventory(game).GetToken("hc");
            Tap(quest.Button);
            await game.Until(() => Inventory(game).GetToken("hc") == gems + 2, 5, "the order quest's reward");
        });

        [Fact]
        public void TheEmpireIsNamedAndAnEmptyNameRefused() => Play(async game =>
        {
            const string name = "Speedtown";
            TapBuilding<BuildingComponent>(game, "tycoon_name");
            var menu = await Top(game, "NameYourEmpireMenu");
            // An empty name is refused before it is checked.
            Type(menu, "");
            Tap(Button(menu, "menu.CONFIRM"));
            await game.Until(() => game.Root.PromptManager.CurrentPrompt != null, 5, "the refusal");
            Assert.Equal("menu.ERROR_EMPIRE_NAME_EMPTY_TITLE".LocString(), game.Root.PromptManager.CurrentPrompt.data.title);
            Assert.NotEqual(name, Profile(game).EmpireName);
            game.Root.PromptManager.ClosePrompt();
            Type(menu, name);
            Tap(Button(menu, "menu.CONFIRM"));
            await game.Until(() => game.Menus.Top?.GetType().Name == "HUD", 10, "the name checked and set");
            Assert.Equal(name, Profile(game).EmpireName);
        });

        [Fact]
        public void TheEmpireLogoIsComposedAndSet() => Play(async game =>
        {
            TapBuilding<BuildingComponent>(game, "tycoon_brand_logo");
            var menu = await Top(game, "CreateEmpireLogoMenu");
            var before = Profile(game).EmpireLogo;
            var arrows = ((DisplayObjectContainer)menu).EnumerateAllChildren<InteractiveObject>().Where(c => c.Name == "ImageSelectorRightButton").ToList();
            // The next background, then the next two icons.
            Tap(arrows[0]);
            Tap(arrows[1]);
            Tap(arrows[1]);
            // A random logo never paints its icon in the background's colour.
            var preview = ((DisplayObjectContainer)menu).EnumerateAllChildren<UserInterface.Menus.EmpireBrand.EmpireLogo>().First();
            for (int i = 0; i < 10; i++)
            {
                Tap(Button(menu, "menu.Random"));
                Assert.NotEqual(preview.LogoData.ColorIdBG, preview.LogoData.ColorIdIcon);
            }
            var chosen = new PlayerProfileComponent.EmpireLogoData(preview.LogoData);
            Tap(Button(menu, "menu.CONFIRM"));
            await game.Until(() => game.Menus.Top?.GetType().Name == "HUD", 10, "the logo set");
            Assert.True(chosen == Profile(game).EmpireLogo);
        });

        [Fact]
        public void AchievementsAreClaimedOnceCompleted() => BootedGame.Play(async game =>
        {
            TapBuilding<BuildingComponent>(game, "achievements_hall");
            var menu = await Top(game, "AchievementsMenu");
            UserInterface.Menus.Achievements.AchievementView Wood() => ((DisplayObjectContainer)menu).EnumerateAllChildren<UserInterface.Menus.Achievements.AchievementView>().First(v => v.Data?.Data.ID == "ach_wood");
            await game.Until(() => ((DisplayObjectContainer)menu).EnumerateAllChildren<UserInterface.Menus.Achievements.AchievementView>().Count(v => v.Data != null) == 2, 5, "the two achievements");
            int coins = Inventory(game).GetToken("sc");
            // Not yet completed: the tap claims nothing.
            Tap(Wood());
            Assert.Equal(coins, Inventory(game).GetToken("sc"));
            foreach (var (wood, pay) in new[] { (10, 100), (50, 250) })
            {
                Inventory(game).SimpleDeposit("wood", wood, InventoryComponent.OperationContext.EReason.Production);
                await game.Until(() => Wood().CurrentTask.IsCompleted, 5, "the wood task completed");
                coins = Inventory(game).GetToken("sc");
                Tap(Wood());
                await game.Until(() => Inventory(game).GetToken("sc") == coins + pay, 5, "the reward claimed");
                await game.Until(() => menu.MouseEnabled, 5, "the claim's animation over");
            }
        });

        [Fact]
        public void AnAchievementGroupTakesTouchesOnceShownUnlocked() => BootedGame.Play(async game =>
        {
            TapBuilding<BuildingComponent>(game, "achievements_hall");
            var menu = await Top(game, "AchievementsMenu");
            await game.Until(() => ((DisplayObjectContainer)menu).EnumerateAllChildren<UserInterface.Menus.Achievements.AchievementView>().Count(v => v.Data != null) == 2, 5, "the two achievements");
            // The new player's group is drawn locked and its unlock animated; then its tiles take the player's touches.
            var group = ((DisplayObjectContainer)menu).EnumerateAllChildren<UserInterface.Menus.Achievements.AchievementGroupView>()
                .First(g => g.EnumerateAllChildren<UserInterface.Menus.Achievements.AchievementView>().Any(v => v.Data?.Data.ID == "ach_wood"));
            await game.Until(() => group.MouseEnabled, 5, "the group taking touches");
        });

        /// <summary>The player's next level (its XP), the level-up's unlocks shown and closed.</summary>
        private static async Task LevelUp(BootedGame game)
        {
            Inventory(game).SimpleDeposit("xp", 100, InventoryComponent.OperationContext.EReason.Production);
            await game.Until(() => game.Root.PopupManager.CurrentPopup?.GetType().Name == "PopupLevelUp", 5, "the level-up");
            var levelUp = game.Root.PopupManager.CurrentPopup;
            object unlocks = null;
            await game.Until(() => (unlocks = levelUp.GetType().GetField("_levelUpUnlockBox", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(levelUp)) != null, 10, "the level-up's unlocks");
            Tap((InteractiveObject)unlocks.GetType().GetProperty("ContinueButton").GetValue(unlocks));
            await game.Until(() => game.Root.PopupManager.CurrentPopup == null, 5, "the level-up closed");
        }

        [Fact]
        public void DailyQuestsAreClaimedFromTheHud() => BootedGame.Play(async game =>
        {
            // The daily quests open at level 2: the HUD shows their button from then on.
            var button = Child<InteractiveObject>(game.Menus.Top, "dailyQuestButton");
            Assert.False(button.Visible);
            await LevelUp(game);
            Assert.True(button.Visible);
            Tap(button);
            var menu = await Top(game, "DailyQuestMenu");
            UserInterface.Menus.DailyQuest.Component.DailyQuestEntry Quest(string id) =>
                ((DisplayObjectContainer)menu).EnumerateAllChildren<UserInterface.Menus.DailyQuest.Component.DailyQuestEntry>().First(q => q.Data?.Data.ID == id);
            await game.Until(() => ((DisplayObjectContainer)menu).EnumerateAllChildren<UserInterface.Menus.DailyQuest.Component.DailyQuestEntry>().Count(q => q.Visible && q.Data != null) == 3, 5, "the three quests");
            // The day's login is done; the orders are not: tapping them claims nothing.
            int coins = Inventory(game).GetToken("sc"), gems = Inventory(game).GetToken("hc");
            Tap(Quest("dq_orders").Button);
            Assert.Equal(gems, Inventory(game).GetToken("hc"));
            Assert.False(Quest("dq_orders").Data.Task.IsClaimed);
            // The coins of their rows: 50 for the login, 100 for the wood.
            const int login = 50, wood = 100;
            Tap(Quest("dq_login").Button);
            await game.Until(() => Inventory(game).GetToken("sc") == coins + login, 5, "the login quest's reward");
            Inventory(game).SimpleDeposit("wood", 5, InventoryComponent.OperationContext.EReason.Production);
            await game.Until(() => Quest("dq_collect_wood").Data.Task.IsCompleted, 5, "the wood quest completed");
            Tap(Quest("dq_collect_wood").Button);
            await game.Until(() => Inventory(game).GetToken("sc") == coins + login + wood, 5, "the wood quest's reward");
            Assert.True(Quest("dq_login").Data.Task.IsClaimed && Quest("dq_collect_wood").Data.Task.IsClaimed);
        });

        [Fact]
        public void TheLoginBonusIsClaimedOnEachCalendar() => Play(async game =>
        {
            // Before its level the building is locked, and says so.
            TapBuilding<BuildingComponent>(game, "menu_login_bonus");
            Assert.Contains("menu.BUILDING_LOCKED_TITLE".LocString().ToLocalUpper(), FloatingTexts(game));
            Assert.Equal("HUD", game.Menus.Top.GetType().Name);
            await LevelUp(game);

            TapBuilding<BuildingComponent>(game, "menu_login_bonus");
            var menu = await Top(game, "LoginBonusMenu");
            var calendars = Profile(game).GetComponent<GameRewardCalendarComponent>();
            Assert.Equal(new[] { "calendar_login", "calendar_builder" }, calendars.PlayerCalendars.Select(c => c.CalendarID));
            InteractiveObject Day(int day) => ((DisplayObjectContainer)menu).EnumerateAllChildren<InteractiveObject>().First(d =>
                d.GetType().Name == "CalendarItemView" && d.GetType().GetField("_data", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(d) is object data
                && (int)data.GetType().GetField("DayNumber").GetValue(data) == day);
            var claim = Child<UserInterface.Widgets.FancyButton>(Child<DisplayObject>(menu, "LeftPanel"), "ClaimButton");
            // Tomorrow's reward is not today's: its tap claims nothing.
            int coins = Inventory(game).GetToken("sc"), wood = Inventory(game).GetToken("wood");
            Tap(Day(1));
            Assert.Equal(0, calendars.PlayerCalendars[0].Day);
            // Today's reward on the first calendar (its row's 100 coins), then on the second, which the menu turns to.
            Tap(claim);
            await game.Until(() => calendars.PlayerCalendars[0].Day == 1, 5, "the first calendar's day claimed");
            await game.Until(() => Inventory(game).GetToken("sc") != coins, 5, "the coins paid");
            Assert.Equal(coins + 100, Inventory(game).GetToken("sc"));
            claim = Child<UserInterface.Widgets.FancyButton>(Child<DisplayObject>(menu, "LeftPanel"), "ClaimButton");
            await game.Until(() => (claim = Child<UserInterface.Widgets.FancyButton>(Child<DisplayObject>(menu, "LeftPanel"), "ClaimButton")).interactable, 10, "the second calendar shown");
            Tap(claim);
            await game.Until(() => calendars.PlayerCalendars[1].Day == 1 && Inventory(game).GetToken("wood") == wood + 5, 5, "the second calendar's day claimed");
        });

        [Fact]
        public void TheFuelDepotMakesFuelFromItsRecipes() => Play(async game =>
        {
            var depot = game.World.GetMap().GetBuildings().OfType<Game.Components.Gameplay.Buildings.Orders.FuelDepotComponent>().First();
            await game.Until(() => depot.Orders.Count(o => o.State == Ready) == 3, 10, "the depot's three recipes");
            TapBuilding<BuildingComponent>(game, "atomic_event_faceoff_shop");
            var menu = await Top(game, "FuelDepotMenu");
            var boxes = ((DisplayObjectContainer)menu).EnumerateAllChildren<UserInterface.Menus.FuelDepot.FuelRecipeBox>().ToList();
            Assert.Equal(3, boxes.Count);
            const string fuel = "currencies_event_faceoff_fuel";
            for (int made = 0; made < 2; made++)
            {
                var order = depot.Orders.First(o => o.State == Ready);
                var start = Child<UserInterface.Widgets.FancyButton>(boxes[depot.Orders.ToList().IndexOf(order)], "StartButton");
                // Started without the goods: the missing goods are offered, declined, and the recipe waits.
                Tap(start);
                await DeclineMissingResources(game);
                Assert.Equal(Ready, order.State);
                int tank = Inventory(game).GetToken(fuel), gain = order.Rewards.First(r => r.Token.ID == fuel).Amount;
                Stock(game, order.Recipe);
                Tap(start);
                await game.Until(() => Inventory(game).GetToken(fuel) == tank + gain, 10, "the fuel made");
            }
        });

        [Fact]
        public void TheBlueprintShopSellsBlueprints() => Play(async game =>
        {
            TapBuilding<BuildingComponent>(game, "menu_blueprint_shop");
            var menu = await Top(game, "BlueprintShopMenu");
            var offers = ((DisplayObjectContainer)menu).EnumerateAllChildren<UserInterface.Menus.BlueprintShop.BlueprintOffer>().ToList();
            Assert.Equal(new[] { "bp_car_starter", "bp_car_tuner" }, offers.Take(2).Select(o => o.Data?.Token?.ID).OrderBy(t => t));
            Assert.Equal(Game.Components.Gameplay.Buildings.ShopComponent.EItemState.Locked, offers[2].Data.State);
            var buy = Child<InteractiveObject>(menu, "_buyButton");
            DisplayObject window = buy;
            while (window.GetType().Name != "BlueprintBuyWindow") window = window.Parent;
            // The third slot is locked until its level: its tap opens nothing.
            Tap(offers[2]);
            Assert.False(window.Visible);
            // The starter car's blueprints (its next rank) and the tuner's (its unlock), each bought with the research points
            // the order board's two orders pay, sent with their goods.
            var board = game.World.GetMap().GetBuildings().OfType<Game.Components.Gameplay.Buildings.Orders.AtomicComponent>().First(b => b.BuildingID == "atomic_orders");
            foreach (var id in new[] { "bp_car_starter", "bp_car_tuner" })
            {
                await game.Until(() => board.Orders.Count(o => o.State == Ready) == 2, 10, "the board's two orders");
                foreach (var order in board.Orders.ToList())
                {
                    Stock(game, order.Recipe);
                    board.FulfillOrder(order);
                }
                await game.Until(() => Inventory(game).GetToken("bpc") == 10, 5, "the orders' research points");
                var offer = offers.First(o => o.Data.Token.ID == id);
                int stock = offer.Data.Amount;
                Tap(offer);
                Assert.True(window.Visible);
                Tap(buy);
                await game.Until(() => Inventory(game).GetToken(id) == 1, 5, "the blueprint bought");
                Assert.Equal((stock - 1, 0), (offer.Data.Amount, Inventory(game).GetToken("bpc")));
                await game.Frames(0.5);
            }
        });

        [Fact]
        public void TheGarageServicesItsClientsCars() => BootedGame.Play(async game =>
        {
            var garage = game.World.GetMap().GetBuildings().OfType<Game.Components.Gameplay.Buildings.Orders.GarageComponent>().First();
            await game.Until(() => garage.Orders.Count(o => o.State == Ready) == 2, 10, "the garage's two clients");
            for (int serviced = 0; serviced < 2; serviced++)
            {
                TapBuilding<BuildingComponent>(game, "atomic_part_orders");
                var menu = await Top(game, "GarageMenu");
                var order = garage.Orders.First(o => o.State == Ready);
                Tap(Child<InteractiveObject>(menu, "item_" + garage.Orders.ToList().IndexOf(order)));
                var service = Child<InteractiveObject>(menu, "buttonRepair");
                // Serviced without the parts: the missing parts are offered, declined, and the client waits.
                Tap(service);
                await DeclineMissingResources(game);
                Assert.Equal(Ready, order.State);
                var parts = order.Recipe.Select(r => r.Token).ToList();
                Stock(game, order.Recipe);
                int coins = Inventory(game).GetToken("sc"), pay = order.Rewards.First(r => r.Token.ID == "sc").Amount, keys = Inventory(game).GetToken("key");
                Tap(service);
                await game.Until(() => Inventory(game).GetToken("sc") == coins + pay, 10, "the service paid");
                // With its row's key, the ticket of a career or trials race.
                Assert.Equal(keys + 1, Inventory(game).GetToken("key"));
                Assert.All(parts, token => Assert.Equal(0, Inventory(game).GetToken(token)));
            }
        });

        [Fact]
        public void TheHarbourLoadsABoatBoxByBox() => BootedGame.Play(async game =>
        {
            var harbour = game.World.GetMap().GetBuildings().OfType<Game.Components.Gameplay.Buildings.Orders.TimedModularComponent>().First(b => b.BuildingID == "timedmodular_boat_orders");
            await game.Until(() => harbour.Orders.FirstOrDefault()?.State == Ready, 10, "the boat in");
            var order = harbour.Orders.First();
            Assert.True(order.Entries.Count() >= 2);
            TapBuilding<BuildingComponent>(game, "timedmodular_boat_orders");
            var menu = await Top(game, "BoatOrderMenu");
            // Each box tapped in the boat's list, then filled from the box's card.
            InteractiveObject Box(Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent.IOrderEntry entry) =>
                ((DisplayObjectContainer)menu).EnumerateAllChildren<InteractiveObject>().First(c => c.GetType().Name == "BoatOrderEntry" && c.GetType().GetProperty("entry").GetValue(c) == entry);
            var fill = Button(menu, "menu.FILL_BOX");
            var first = order.Entries.First();
            // A box filled without its goods: the missing goods are offered, declined, and the box stays empty.
            Tap(Box(first));
            Tap(fill);
            await DeclineMissingResources(game);
            Assert.NotEqual(Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent.EEntryState.Fulfilled, first.State);
            foreach (var entry in order.Entries.ToList())
            {
                Inventory(game).SimpleDeposit(entry.Token.ID, entry.Amount, InventoryComponent.OperationContext.EReason.Production);
                int coins = Inventory(game).GetToken("sc"), pay = entry.Rewards.Where(r => r.Token.ID == "sc").Sum(r => r.Amount);
                Tap(Box(entry));
                Tap(fill);
                await game.Until(() => entry.State == Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent.EEntryState.Fulfilled, 5, "the box filled");
                await game.Until(() => Inventory(game).GetToken("sc") == coins + pay, 5, "the box paid");
                Assert.Equal(0, Inventory(game).GetToken(entry.Token.ID));
            }
            // The boat full waits for its departure: the screen counts down to the next ship.
            Assert.Equal(Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent.EOrderState.Fulfilled, order.State);
            Assert.Contains(((DisplayObjectContainer)menu).EnumerateAllChildren<Ixtarex.Engine.UI.Flash.Text.Textfield>(), t => t.Text == "menu.NEXT_SHIP_IN".LocString() && t.Parent.Visible);
        });

        [Fact]
        public void TheMarketPutsGoodsOnSale() => Play(async game =>
        {
            var trading = TapBuilding<BuildingComponent>(game, "menu_trading");
            var menu = await Top(game, "MarketMenu");
            var slots = ((DisplayObjectContainer)menu).EnumerateAllChildren<Ixtarex.Engine.UI.Controls.ScrollingList>().First(l => l.GetDisplayedItems().Any(i => i.GetType().Name == "MarketSlotView"));
            UserInterface.Menus.Market.MarketSlot Slot(int index) => (UserInterface.Menus.Market.MarketSlot)slots.GetItemByDataIndex(index).GetType().GetProperty("data").GetValue(slots.GetItemByDataIndex(index));
            // A stall opened with nothing to sell in the product storage: the deal screen says the storage is empty, and is left.
            Tap((InteractiveObject)slots.GetItemByDataIndex(0));
            var empty = await Top(game, "OfferMenu");
            Assert.True(Child<DisplayObject>(empty, "_label").Parent.Visible);
            Tap(Child<UserInterface.Widgets.FancyButton>(empty, "CloseButton"));
            await Top(game, "MarketMenu");
            Assert.Null(Slot(0).offer);
            Inventory(game).SimpleDeposit("sawdust", 6, InventoryComponent.OperationContext.EReason.Production);
            // Each empty stall opens the deal screen on the product storage; the goods picked are put on sale there.
            for (int stall = 0; stall < 2; stall++)
            {
                int owned = Inventory(game).GetToken("sawdust");
                Tap((InteractiveObject)slots.GetItemByDataIndex(stall));
                var deal = await Top(game, "OfferMenu");
                Tap(((DisplayObjectContainer)deal).EnumerateAllChildren<UserInterface.Menus.Offer.OfferTokenThumbnail>().First(t => t.Data.token.ID == "sawdust"));
                Tap(Child<UserInterface.Widgets.FancyButton>(deal, "CreateOfferButton"));
                await Top(game, "MarketMenu");
                await game.Until(() => Slot(stall).offer != null, 5, "the offer in its stall");
                var offer = Slot(stall).offer;
                Assert.Equal(("sawdust", owned - offer.Quantity, false), (offer.TokenId, Inventory(game).GetToken("sawdust"), offer.Sold));
            }
            // Closed, the market sends its stalls' operations to the portal with a save; confirmed there, they leave
            // its queue, and the market read again from the player's shared profile holds both offers.
            var market = Profile(game).GetComponent<Game.Components.Market.MarketComponent>();
            Tap((InteractiveObject)menu.GetType().GetField("closeButton", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(menu));
            await Top(game, "HUD");
            await game.Until(() => market.OperationQueue.Count == 0, 10, "the operations confirmed");
            await Profile(game).SharedProfileSection.ReloadSharedProfileSection(game.World.CancellationToken);
            Assert.Equal(new[] { "sawdust", "sawdust" }, new[] { "0", "1" }.Select(slot => market.Market[slot]?["tokenId"]?.ToString()));
            // On sale long enough (the game's cheat ages the offers), one is bought by a computer player through the
            // portal; collected from its stall, it pays its price.
            market.CHEAT_NPCBuyOffer();
            await game.Until(() => new[] { "0", "1" }.Any(slot => (bool?)market.Market[slot]?["sold"] == true), 10, "an offer sold");
            int sold = new[] { 0, 1 }.First(slot => (bool)market.Market[slot.ToString()]["sold"]), price = (int)market.Market[sold.ToString()]["price"], coins = Inventory(game).GetToken("sc");
            // The sale waiting to be collected puts the soft-currency (market) bubble on the market building's bubble anchor.
            bool Bubbled() => game.Root.LayerBackground.EnumerateAllChildren<Game.Components.Gameplay.Buildings.NotificationBubble>().Any(b => b.anchor == trading.BubbleAnchor
                && b.GetType().GetField("bubbleType", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(b).ToString() == "Market");
            Assert.True(Bubbled());
            TapBuilding<BuildingComponent>(game, "menu_trading");
            menu = await Top(game, "MarketMenu");
            slots = ((DisplayObjectContainer)menu).EnumerateAllChildren<Ixtarex.Engine.UI.Controls.ScrollingList>().First(l => l.GetDisplayedItems().Any(i => i.GetType().Name == "MarketSlotView"));
            Tap((InteractiveObject)slots.GetItemByDataIndex(sold));
            await game.Until(() => Inventory(game).GetToken("sc") == coins + price, 5, "the sale collected");
            Assert.Null(Slot(sold).offer);
        });

        [Fact]
        public void TheNewspaperShowsTheDaysOffers() => BootedGame.Play(async game =>
        {
            var paper = game.World.GetGlobalComponent<Game.Components.Market.NewspaperManager>();
            bool Shown(DisplayObject view) { for (; view != null; view = view.Parent) if (!view.Visible) return false; return true; }
            // The offers on the magazine's open pages, each with its seller.
            string[] Ads(DisplayObject menu) => ((DisplayObjectContainer)menu).EnumerateAllChildren<DisplayObject>()
                .Where(c => c.GetType().Name == "NewspaperAdView" && Shown(c))
                .Select(c => c.GetType().GetProperty("data").GetValue(c) as UserInterface.Bridges.Market.AdVO)
                .Where(ad => ad != null).Select(ad => ad.TokenId + "@" + ad.FedId).ToArray();
            TapBuilding<BuildingComponent>(game, "menu_magazine");
            var menu = await Top(game, "NewspaperMenu");
            await game.Until(() => Ads(menu).Length >= 2, 10, "the day's offers on the open pages");
            // The computer players' market fills the edition (no other empire advertises on the stand-in's storage).
            Assert.Equal(paper.Newspaper.Select(ad => ad["tokenId"] + "@" + ad["fed_id"]).Take(Ads(menu).Length).OrderBy(a => a), Ads(menu).OrderBy(a => a));
            Assert.All(Ads(menu), ad => Assert.EndsWith("@none:AI_FRIEND", ad));
            var edition = paper.LastFreeNewspaperTimestamp;
            // Opened again before its next edition: the edition kept shows again and no new one is drawn.
            Tap(((DisplayObjectContainer)menu).EnumerateAllChildren<UserInterface.Widgets.FancyButton>().Single(Shown));
            await Top(game, "HUD");
            TapBuilding<BuildingComponent>(game, "menu_magazine");
            menu = await Top(game, "NewspaperMenu");
            await game.Until(() => Ads(menu).Length >= 2, 10, "the kept edition's offers");
            Assert.Equal(edition, paper.LastFreeNewspaperTimestamp);
            // An offer tapped visits its seller, the computer player, whose city opens on its market. The offer bought
            // there costs its price and brings its goods; the home button brings the player back.
            var adView = ((DisplayObjectContainer)menu).EnumerateAllChildren<InteractiveObject>().First(c => c.GetType().Name == "NewspaperAdView" && Shown(c) && c.GetType().GetProperty("data").GetValue(c) != null);
            var ad = (UserInterface.Bridges.Market.AdVO)adView.GetType().GetProperty("data").GetValue(adView);
            var client = game.World.GetGlobalComponent<Game.Online.GameClientComponent>();
            var inventory = Inventory(game);
            int coins = inventory.GetToken("sc"), goods = inventory.GetToken(ad.TokenId);
            UserInterface.RootAction Root() => game.World.LevelComponents?.GetComponent<Ixtarex.Engine.SWFComponent>()?.Stage?.Children.OfType<UserInterface.RootAction>().FirstOrDefault();
            UserInterface.RootAction visited = null;
            await game.Until(() => menu.GetType().GetField("_pageFlip", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(menu) == null, 5, "the magazine open");
            Tap(adView);
            await game.Until(() => client.IsPlayerLevelLoaded && client.VisitAI && (visited = Root()) != null && visited != game.Root && visited.MenuStack.Top?.GetType().Name == "MarketMenu", 30, "the computer player's market");
            var slots = ((DisplayObjectContainer)visited.MenuStack.Top).EnumerateAllChildren<Ixtarex.Engine.UI.Controls.ScrollingList>().First(l => l.GetDisplayedItems().Any(i => i.GetType().Name == "MarketSlotView"));
            var slot = slots.GetDisplayedItems().First(i => ((UserInterface.Menus.Market.MarketSlot)i.GetType().GetProperty("data").GetValue(i)).offer?.TokenId == ad.TokenId);
            var offer = ((UserInterface.Menus.Market.MarketSlot)slot.GetType().GetProperty("data").GetValue(slot)).offer;
            Tap((InteractiveObject)slot);
            await game.Until(() => inventory.GetToken(ad.TokenId) == goods + offer.Quantity, 10, "the offer bought");
            Assert.Equal(coins - offer.Price, inventory.GetToken("sc"));
            Tap(Child<InteractiveObject>(visited, "btn_home"));
            await game.Until(() => client.IsPlayerLevelLoaded && !client.VisitedPlayer && Root() is var root && root != null && root != visited && root.MenuStack.Top?.GetType().Name == "HUD", 30, "the player's own city");
        });
    }
}
