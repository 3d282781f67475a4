using System.Linq;
using System.Threading.Tasks;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Utils.TokenTables;
using UserInterface.Menus.HUD.Controls;
using Xunit;
using OperationContext = Game.Components.PlayerProfile.InventoryComponent.OperationContext;

namespace Tests
{
    /// <summary>
    /// The user interface's HUD (010_Userinterface/src/Menus/HUD) as the booted game shows it: the base
    /// level's root (RootAction) pushes the HUD first, over the new player's profile the game data made.
    /// </summary>
    [Collection("GameApplication")]
    public class UserInterfaceHudTests
    {
        [Fact]
        public void TheHudBuiltOverAPlayerProfileShowsItsCurrencies() => BootedGame.Play(async game =>
        {
            // The new player starts with the design's startup coins and gems; the HUD is the first menu
            // and its top bar shows them.
            var inventory = game.World.GetInventoryProfile();
            var (coins, gems) = (inventory.GetToken(Token.SCToken), inventory.GetToken(Token.HCToken));
            Assert.True(coins >= 300 && gems > 0);
            Assert.Equal("UserInterface.Menus.HUD.HUD", game.Menus.Top.GetType().FullName);
            var topBar = game.Root.LayerFreemiumBar.Children.OfType<TopBar>().Single();
            Assert.Equal((coins, gems), (topBar.CoinBox.CurrencyValue, topBar.CashBox.CurrencyValue));
            Assert.Equal(coins.ToString("N0"), topBar.CoinBox.txt_count.Text);

            // Coins spent show at once.
            Assert.True((await inventory.WithdrawAsync(new OperationContext(new BaseTokenTable(Token.SCToken, 300), OperationContext.EReason.BUG_FIX))).IsSuccess);
            Assert.Equal(coins - 300, topBar.CoinBox.CurrencyValue);
        });

        [Fact]
        public void EveryGainInFlightLandsWhenTheFlightsAreStoppedOrCleared() => BootedGame.Play(async game =>
        {
            // Two rewards fly to the top bar; the HUD's home button stops the flights before it loads
            // (KillAllAnim), a load request destroys them (Clear). Each time none is left flying.
            var inventory = game.World.GetInventoryProfile();
            var flying = game.Root.DepositWidthdrawDisplayer;
            var stack = (System.Collections.IList)typeof(UserInterface.Components.Info.DepositWidthdrawDisplayer)
                .GetField("_depositStack", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(flying);
            async Task TwoInFlight()
            {
                for (int i = 0; i < 2; i++)
                    Assert.True((await inventory.DepositAsync(new OperationContext(new BaseTokenTable(Token.SCToken, 10), OperationContext.EReason.PlayerRewards))).IsSuccess);
                await game.Until(() => stack.Count == 2, 5, "two gains in flight");
            }
            foreach (System.Action stop in new System.Action[] { flying.KillAllAnim, flying.Clear })
            {
                await TwoInFlight();
                stop();
                Assert.Equal(0, stack.Count);
                Assert.Empty(flying.Children.OfType<UserInterface.Components.Info.TokenDisplayerAnimated>());
            }
        });
    }
}
