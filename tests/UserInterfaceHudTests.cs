using System.Linq;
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
    }
}
