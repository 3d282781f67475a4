using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Game.Components.Scene;
using Game.Data;
using Game.Data.Cars;
using Game.Data.Cars.Extensions;
using Game.Data.Economy;
using Game.Data.Extensions;
using Game.Utils;
using Ixtarex.Engine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The game data (014_Game/src/Data) read from the design workbooks in Data/Design.
    /// </summary>
    public class GameDataTests
    {
        static GameDataTests()
        {
            // The workbooks GameDataComponent loads that the repository's Data folder holds, as it
            // loads them (once per process), read from there in place of the engine's asset reader.
            var data = GameSetUp.DataFolder();

            var files = (string[])typeof(GameDataComponent).GetField("DATABASE_FILES", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            if (GameDatabase.NumDBs == 0)
            {
                foreach (var file in files.Where(f => File.Exists(Path.Combine(data, f))))
                {
                    // Other tests swap the reader too: it is put in place and taken back only if
                    // unchanged, and a load that met another reader is made again.
                    GameDatabase db;
                    do
                    {
                        Func<string, Stream> previous, design;
                        do
                        {
                            previous = Database.FileOpenRead;
                            design = name => name == file ? File.OpenRead(Path.Combine(data, name)) : previous(name);
                        }
                        while (Interlocked.CompareExchange(ref Database.FileOpenRead, design, previous) != previous);
                        db = new GameDatabase(file);
                        Interlocked.CompareExchange(ref Database.FileOpenRead, previous, design);
                    }
                    while (db.File == null);
                }
            }
        }

        [Fact]
        public void TokenRecipeIsReadFromTheEconomyTables()
        {
            var plank = "plank".ToToken();
            var recipe = plank.Recipe;

            Assert.Equal(Token.EType.Transformed, plank.Type);
            Assert.Equal(TimeSpan.FromMinutes(5), recipe.TimeToProduce.TimeSpan);
            Assert.Equal(new[] { ("wood", 3), ("sc", 5) }, recipe.TokenList.Select(e => (e.Token.Id, e.Amount)));
            // The produced token comes first with the quantity produced, then the recipe's rewards.
            Assert.Equal(new[] { ("plank", 2), ("xp", 4) }, recipe.GetRewards(plank, addToken: true).Select(e => (e.Token.Id, e.Amount)));
            Assert.Equal(new[] { ("xp", 4) }, recipe.GetRewards(plank).Select(e => (e.Token.Id, e.Amount)));
            // Bought with hard currency, the order difficulty is the buy quantity; with no buy currency it is zero.
            Assert.Equal((3f, 0f), (plank.OrderDifficulty, "car_starter".ToToken().OrderDifficulty));
        }

        [Fact]
        public void CarStatsFollowItsRankAndTierUpgrades()
        {
            var car = "car_starter".ToCar();

            Assert.Equal("make_ixa", car.CarMake.Id);
            Assert.Equal("D", car.CarClass.Id);
            Assert.Same(car, car.Token.ToCar());

            // Rank 3 adds the rank-up rows of ranks 2 and 3 to the base stats (at tier 0: CalcStats takes
            // the tier less one, as the car's info hands it).
            var ranked = car.CalcStats(3, -1);
            Assert.Equal(12f, ranked.Acceleration, 3);
            Assert.Equal(8.8f, ranked.Braking, 3);
            Assert.Equal(165f, ranked.TopSpeed, 3);
            Assert.Equal(6f, ranked.Grip, 3);
            var rankCost = car.RankUpCostTable.GetSubTable(3);
            Assert.Equal(1, rankCost.Count);
            Assert.Equal(("sc", 250), (rankCost[0].Token.Id, rankCost[0].Amount));

            // Tier 1 counts both parts of tier 1; below it, only the parts flagged as bought count.
            var tiered = car.CalcStats(1, 0);
            Assert.Equal(7.2f, tiered.Grip, 3);
            Assert.Equal(4.8f, tiered.MaxForceDrift, 3);
            var partial = car.CalcStats(1, -1, tierCostState: 0b10);
            Assert.Equal(6f, partial.Grip, 3);
            Assert.Equal(4.8f, partial.MaxForceDrift, 3);
        }

        [Fact]
        public void OrderProgressionIsLookedUpByLevel()
        {
            IOrderProgressionTable table = new AtomicOrderProgressionTable("OrderProgression_Atomic");

            Assert.Equal(2, table.Get(1).NumOrders);
            Assert.Equal("plank", table.Get(3).FallbackToken.Id);
            // Levels outside the table clamp to its ends.
            Assert.Equal(1, table.Get(0).Level);
            Assert.Equal(3, table.Get(9).Level);
        }

        [Fact]
        public void PlayerXpCurveGivesEachLevelItsNeedAndRewards()
        {
            var curve = Progressions.PlayerXpTable;

            Assert.Equal(250, LevelProgression.CalcMaxXP(2, curve));
            Assert.Equal(350, LevelProgression.GetPreviousMaxXP(3, curve));
            Assert.Equal(new[] { ("hc", 5), ("sc", 100) }, curve[2].Data.RewardTokens.Select(e => (e.Token.Id, e.Amount)));
            // Past the last row each level needs IncrementXP more than the one before.
            Assert.Equal(700, LevelProgression.CalcMaxXP(5, curve));
            Assert.Equal(850 + 600, LevelProgression.GetPreviousMaxXP(5, curve));
        }

        [Fact]
        public void OrderCustomersAndTheirFlavorsComeFromTheOrderBoard()
        {
            var builder = OrderCustomer.PickSpecific("customer_builder", new Random(1));

            Assert.Equal("customer_builder", builder.ID);
            Assert.Equal("ORDER_BUILDER_1", builder.PickFlavor(7).TextID);
            // An unknown customer falls back to an enabled one; a flavor index out of range gives Empty.
            Assert.Contains(OrderCustomer.PickSpecific("nobody", new Random(1)).ID, new[] { "customer_mayor", "customer_builder" });
            Assert.Same(OrderCustomerFlavor.Empty, builder.FlavorFromIndex(1));
        }

        [Fact]
        public void AClanMemberAtTheBottomRankIsNotDemotedToLeader()
        {
            // A member joins at the built-in bottom rank; with the clan rank table read, demoting it keeps
            // that rank and never gives the table's first rank, the leader's.
            Assert.NotEmpty(Game.Data.Social.Clans.Ranks);
            var demoted = Game.Data.Social.ClanRank.DEFAULT.GetDemotedRank();
            Assert.False(demoted.IsLeader);
            Assert.Equal(Game.Data.Social.ClanRank.DEFAULT.Level, demoted.Level);
        }
    }
}
