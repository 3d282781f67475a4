using System.Linq;
using System.Threading.Tasks;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Utils.TokenTables;
using UserInterface;
using UserInterface.Menus.HUD.Controls;
using Xunit;
using static Tests.GameSetUp;
using static Tests.UserInterfaceSetUp;
using OperationContext = Game.Components.PlayerProfile.InventoryComponent.OperationContext;

namespace Tests
{
    /// <summary>
    /// The user interface's HUD (010_Userinterface/src/Menus/HUD) as the program builds it: the
    /// scene's SWF component creates the main screen's root (RootAction), which pushes the HUD first.
    /// The player is logged in through the online platform's server stand-in and its profile object
    /// stands where the profile manager puts it.
    /// </summary>
    [Collection("GameApplication")]
    public class UserInterfaceHudTests
    {
        [Fact]
        public void TheHudBuiltOverAPlayerProfileShowsItsCurrencies() => OnGameThread(async () =>
        {
            using (var server = NewServer())
            {
                var world = await LevelPlaying(StartApplication(server, "player-hud", headless: false));
                var inventory = await StartPlayer(world);
                foreach (var (token, amount) in new[] { (Token.SCToken, 1500), (Token.HCToken, 25) })
                    Assert.True((await inventory.DepositAsync(new OperationContext(new BaseTokenTable(token, amount), OperationContext.EReason.BUG_FIX))).IsSuccess);
                var root = await OpenRoot<RootAction>(world);

                // The HUD is the first menu; its top bar shows the profile's coins and gems.
                Assert.Equal("UserInterface.Menus.HUD.HUD", root.MenuStack.Top.GetType().FullName);
                var topBar = root.LayerFreemiumBar.Children.OfType<TopBar>().Single();
                Assert.Equal((1500, 25), (topBar.CoinBox.CurrencyValue, topBar.CashBox.CurrencyValue));
                Assert.Equal("1,500", topBar.CoinBox.txt_count.Text);

                // Coins spent show at once.
                Assert.True((await inventory.WithdrawAsync(new OperationContext(new BaseTokenTable(Token.SCToken, 500), OperationContext.EReason.BUG_FIX))).IsSuccess);
                Assert.Equal(1000, topBar.CoinBox.CurrencyValue);
            }
        });
    }
}
