using System.Linq;
using System.Runtime.InteropServices;
using Game.Components.PlayerProfile;
using Game.Data;
using UserInterface.Menus.HUD.Controls;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The player's profile between boots (BootedGame): saved as the game saves it, to the portal (its server
    /// stand-in), and loaded back when the same player boots the game again.
    /// </summary>
    [Collection("GameApplication")]
    public class ProfileJobsTests
    {
        // The phone takes the focus from the game (the engine stand-in's host side).
        [DllImport("nativeengine")]
        private static extern void NativeEngineStandIn_FocusLost();

        [Fact]
        public void TheProfileSavedWhenTheGameLosesTheFocusIsLoadedOnTheNextBoot()
        {
            int coins = 0;
            BootedGame.Play(async game =>
            {
                var inventory = game.World.GetInventoryProfile();
                inventory.SimpleDeposit(Token.SCToken.Id, 250, InventoryComponent.OperationContext.EReason.Bonus);
                coins = inventory.GetToken(Token.SCToken);
                // The game saves its profile to the portal when it loses the focus, once five seconds have
                // passed since its last save there (the profile's load).
                await game.Frames(5);
                NativeEngineStandIn_FocusLost();
            }, async game =>
            {
                // The player's next boot: the coins on the top bar are those saved.
                var coinBox = game.Root.LayerFreemiumBar.Children.OfType<TopBar>().Single().CoinBox;
                await game.Until(() => coinBox.CurrencyValue == coins, what: coins + " coins, not " + coinBox.CurrencyValue);
                Assert.Equal(750, coins);
            });
        }
    }
}
