using Game.Data;
using Game.Components.PlayerProfile;
using Game.Utils.TokenTables;
using Xunit;
using static Tests.GameSetUp;
using OperationContext = Game.Components.PlayerProfile.InventoryComponent.OperationContext;

namespace Tests
{
    /// <summary>
    /// The popup the user interface (010_Userinterface) shows when the player's inventory cannot pay a
    /// spend: in the booted game the base level's root (RootAction) hooks the inventory's withdrawal
    /// prompt once the loaded profile announces its inventory.
    /// </summary>
    [Collection("GameApplication")]
    public class UserInterfacePopupTests
    {
        [Fact]
        public void ASpendThePlayerCannotPayShowsTheMissingResourcesPopupAndBackingOutRefusesIt() => BootedGame.Play(async game =>
        {
            var inventory = game.World.GetInventoryProfile();
            await Give(inventory, Token.HCToken, 10);
            int held = inventory.GetToken(Token.HCToken);

            // 20 gems more than held asked: the popup is the overlay on the IAP layer and the spend
            // waits for the player.
            var spend = inventory.WithdrawAsync(new OperationContext(new BaseTokenTable(Token.HCToken, held + 20), OperationContext.EReason.Shop));
            var popup = game.Root.PopupManager.CurrentOverlayPopup;
            Assert.Equal("InsufficientResourcesPopup", popup?.GetType().Name);
            Assert.Same(game.Root.LayerIAP, popup.Parent);
            Assert.False(spend.IsCompleted);

            // Backing out cancels the spend: refused, nothing taken.
            popup.OnBackKeyPress();
            Assert.False((await spend).IsSuccess);
            Assert.Equal(held, inventory.GetToken(Token.HCToken));
        });
    }
}
