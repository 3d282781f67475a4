using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Game.Components.Gameplay.Buildings.Orders;
using Game.Components.Gameplay.Buildings.Orders.Generic;
using Game.Components.Gameplay.Buildings.Productions;
using Game.Components.Gameplay.Buildings.Productions.Generic;
using Game.Components.Map;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Extensions;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Stubs;
using Xunit;
using static Tests.GameSetUp;

namespace Tests
{
    /// <summary>
    /// The city's economy (014_Game/src/Components/Gameplay/Buildings: Productions, Orders): a
    /// production building makes goods from the player's inventory and hands them over, and the order
    /// board asks for goods and pays for them, by the design workbooks of Data/Design. The player is
    /// logged in through the online platform's server stand-in and its profile object stands where the
    /// profile manager puts it (Meta/Profiles/&lt;fed id&gt;).
    /// </summary>
    [Collection("GameApplication")]
    public class GameEconomyTests
    {
        /// <summary>
        /// The application's world with a logged-in player, the profile object of that player with its
        /// inventory, and the given goods in it.
        /// </summary>
        private static async Task<InventoryComponent> StartPlayer(OnlinePlatformServer server, string user, params (string token, int amount)[] goods)
        {
            var profile = await StartProfile(server, user);
            var inventory = profile.AddComponent<InventoryComponent>();
            foreach (var (token, amount) in goods)
                await Give(inventory, token.ToToken(), amount);
            return inventory;
        }

        /// <summary>
        /// A building of the design tables on the city's map, which places it when its id is set.
        /// </summary>
        private static T AddBuilding<T>(string buildingId) where T : Game.Components.Gameplay.Buildings.Generic.BuildingComponent, new()
        {
            var world = GameApplication.Instance.World;
            if (world.GetMap() == null)
                world.Root.AddGameObject(name: "Map").AddComponent<MapComponent>();
            var building = world.Root.AddGameObject(name: buildingId).AddComponent<T>();
            building.BuildingID = buildingId;
            return building;
        }

        /// <summary>
        /// Lets the game's timers run as its frame does (Scheduler.HandleQueuedUpdates) until done
        /// holds, for at most ten seconds.
        /// </summary>
        private static void RunTimersUntil(Func<bool> done)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                Thread.Sleep(50);
                Scheduler.HandleQueuedUpdates();
            }
        }

        [Fact]
        public void AProductionTheInventoryCannotPayIsRefusedAndNothingIsCollectedBeforeItEnds() => OnGameThread(async () =>
        {
            using (var server = NewServer())
            {
                var inventory = await StartPlayer(server, "player-short", ("level", 2), ("wood", 2), ("sc", 10));
                var sawmill = AddBuilding<TransformerComponent>("sawmill");
                var wood = "wood".ToToken();
                var plank = "plank".ToToken();

                // Planks take three wood and five coins: with two wood nothing starts and nothing is taken.
                await sawmill.StartTokenAsync(plank);
                Assert.Equal((2, 10), (inventory.GetToken(wood), inventory.GetToken(Token.SCToken)));
                Assert.Equal(0, sawmill.WorkQueueCount);
                Assert.Equal(ProductionComponent.EWorkState.Idle, sawmill.WorkState);

                // Paid, it works for the recipe's five minutes; collecting before that gives nothing.
                await Give(inventory, wood, 4);
                await sawmill.StartTokenAsync(plank);
                Assert.Equal((3, 5), (inventory.GetToken(wood), inventory.GetToken(Token.SCToken)));
                Assert.InRange(sawmill.WorkTimeLeft, TimeSpan.FromMinutes(4), TimeSpan.FromMinutes(5));
                sawmill.ClaimToken();
                Assert.Equal(0, inventory.GetToken(plank));
                Assert.Same(plank, sawmill.WorkToken);
                Assert.Equal(0, sawmill.PickupQueueCount);
            }
        });

        [Fact]
        public void AnOrderOfTheBoardIsPaidWithGoodsAndRewarded() => OnGameThread(async () =>
        {
            using (var server = NewServer())
            {
                var inventory = await StartPlayer(server, "player-orders", ("level", 1));
                inventory.GameObject.AddComponent<PlayerProfileComponent>();
                var board = AddBuilding<AtomicComponent>("atomic_orders");
                var wood = "wood".ToToken();

                // The board fills the orders of the player's level (OrderProgression_Atomic): wood,
                // the level's fallback token, as much as its difficulty allows, paid 10 coins and
                // 2 XP a unit times the level's multipliers.
                RunTimersUntil(() => board.NumOrders > 0 && board.Orders.All(o => o.Recipe?.Any() == true));
                Assert.Equal(2, board.NumOrders);
                var order = board.Orders.First();
                Assert.Equal(new[] { ("wood", 1) }, order.Recipe.Select(e => (e.Token.Id, e.Amount)));
                var rewards = order.Rewards.ToDictionary(e => e.Token.Id, e => e.Amount);
                Assert.InRange(rewards["sc"], 10, 15);
                Assert.InRange(rewards["xp"], 2, 3);

                // Without the goods the order is refused and stays as it is.
                board.FulfillOrder(order);
                Assert.Equal(0, inventory.GetToken(Token.SCToken));
                Assert.Equal(OrderComponent.EOrderState.Ready, order.State & OrderComponent.EOrderState.Ready);

                // With them it is paid, completed and its rewards deposited at once.
                await Give(inventory, wood, 5);
                board.FulfillOrder(order);
                Assert.Equal(4, inventory.GetToken(wood));
                Assert.Equal(rewards["sc"], inventory.GetToken(Token.SCToken));
                Assert.Equal(rewards["xp"], inventory.GetToken(Token.PrimaryXPToken));
            }
        });
    }
}
