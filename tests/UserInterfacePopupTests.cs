using Game.Components.PlayerProfile;
using Game.Data;
using Game.Utils.TokenTables;
using UserInterface;
using Xunit;
using static Tests.GameSetUp;
using static Tests.UserInterfaceSetUp;
using OperationContext = Game.Components.PlayerProfile.InventoryComponent.OperationContext;

namespace Tests
{
    /// <summary>
    /// The popup the user interface (010_Userinterface) shows when the player's inventory cannot pay a
    /// spend: the main screen's root (RootAction) stands on the stage of the UI component and hooks
    /// the inventory's withdrawal prompt, as it does in the game.
    /// </summary>
    [Collection("GameApplication")]
    public class UserInterfacePopupTests
    {
        [Fact]
        public void ASpendThePlayerCannotPayShowsTheMissingResourcesPopupAndBackingOutRefusesIt() => OnGameThread(async () =>
        {
            using (var server = NewServer())
            {
                var world = await LevelPlaying(StartApplication(server, "player-short", headless: false));
                var inventory = await StartPlayer(world);
                var root = await OpenRoot<RootAction>(world);
                // The loaded profile announces its inventory (its start does, once the profile manager
                // has loaded it); the UI hooks the inventory's withdrawal prompt then.
                InventoryComponent.SafeLoader.RaiseLoad(inventory);
                Assert.True((await inventory.DepositAsync(new OperationContext(new BaseTokenTable(Token.HCToken, 10), OperationContext.EReason.BUG_FIX))).IsSuccess);

                // 30 gems asked, 10 held: the popup is the overlay on the IAP layer and the spend
                // waits for the player.
                var spend = inventory.WithdrawAsync(new OperationContext(new BaseTokenTable(Token.HCToken, 30), OperationContext.EReason.Shop));
                var popup = root.PopupManager.CurrentOverlayPopup;
                Assert.Equal("InsufficientResourcesPopup", popup?.GetType().Name);
                Assert.Same(root.LayerIAP, popup.Parent);
                Assert.False(spend.IsCompleted);

                // Backing out cancels the spend: refused, nothing taken.
                popup.OnBackKeyPress();
                Assert.False((await spend).IsSuccess);
                Assert.Equal(10, inventory.GetToken(Token.HCToken));
            }
        });
    }
}
