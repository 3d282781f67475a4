using System;
using System.Linq;
using System.Threading.Tasks;
using EngineOnline.OnlinePlatform;
using Game.Components.Market;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Extensions;
using Game.Utils.TokenTables;
using Newtonsoft.Json.Linq;
using Xunit;
using static Tests.GameSetUp;
using OperationContext = Game.Components.PlayerProfile.InventoryComponent.OperationContext;

namespace Tests
{
    /// <summary>
    /// The player's components (014_Game/src/Components): the profile's currencies, the market, the
    /// store offers and the legal rules. The player is logged in through the online platform's
    /// server stand-in and its profile object stands where the profile manager puts it
    /// (Meta/Profiles/&lt;fed id&gt;); the game data are the design workbooks of Data/Design.
    /// </summary>
    [Collection("GameApplication")]
    public class GameComponentsTests
    {
        private static Task<InventoryComponent.OperationResult> Spend(InventoryComponent inventory, Token token, int amount)
            => inventory.WithdrawAsync(new OperationContext(new BaseTokenTable(token, amount), OperationContext.EReason.Shop));

        [Fact]
        public void SpendingIsRefusedBeyondTheBalanceAndHardCurrencyWaitsForTheConfirmation() => OnGameThread(async () =>
        {
            using (var server = NewServer())
            {
                var inventory = (await StartProfile(server, "player-spender")).AddComponent<InventoryComponent>();
                await Give(inventory, Token.SCToken, 50);
                await Give(inventory, Token.HCToken, 20);

                // More than held: refused, nothing taken.
                Assert.False((await Spend(inventory, Token.SCToken, 51)).IsSuccess);
                Assert.Equal(50, inventory.GetToken(Token.SCToken));

                // Hard currency always asks the player first: with nobody to confirm it is refused,
                // once confirmed it is taken.
                Assert.False((await Spend(inventory, Token.HCToken, 5)).IsSuccess);
                Assert.Equal(20, inventory.GetToken(Token.HCToken));
                inventory.OnWithdrawalPrompt += resolver => resolver.Confirm();
                Assert.True((await Spend(inventory, Token.HCToken, 5)).IsSuccess);
                Assert.Equal(15, inventory.GetToken(Token.HCToken));
            }
        });

        [Fact]
        public void MarketOfferIsAddedToItsSlotAndQueuedForTheServer() => OnGameThread(async () =>
        {
            using (var server = NewServer())
            {
                var profile = await StartProfile(server, "player-seller");
                var inventory = profile.AddComponent<InventoryComponent>();
                var market = profile.AddComponent<MarketComponent>();
                var wood = "wood".ToToken();
                await Give(inventory, Token.PrimaryLevelToken, 1);
                await Give(inventory, wood, 5);

                var added = market.AddOffer(new MarketOfferEventArgs(PendingTransactionType.ADD_OFFER, slotIndex: 0, tokenId: "wood", quantity: 2, price: 8));

                Assert.Equal(Game.Online.RequestResponse.RequestStatus.Success, added.Status);
                var offer = (JObject)market.Market["0"];
                Assert.Equal(("wood", 2, 8, false), (offer["tokenId"].Value<string>(), offer["quantity"].Value<int>(), offer["price"].Value<int>(), offer["sold"].Value<bool>()));
                Assert.Equal(3, inventory.GetToken(wood));
                // The operation waits in the queue for the next profile save to reach the server.
                Assert.Contains("wood", Assert.Single(market.OperationQueue));
            }
        });

        [Fact]
        public void MarketRefusesAnOfferItCannotTake() => OnGameThread(async () =>
        {
            using (var server = NewServer())
            {
                var profile = await StartProfile(server, "player-refused");
                var inventory = profile.AddComponent<InventoryComponent>();
                var market = profile.AddComponent<MarketComponent>();
                var wood = "wood".ToToken();
                await Give(inventory, Token.PrimaryLevelToken, 1);
                await Give(inventory, wood, 5);
                Func<int, int, int, Game.Online.RequestResponse.RequestStatus> offer = (slot, quantity, price)
                    => market.AddOffer(new MarketOfferEventArgs(PendingTransactionType.ADD_OFFER, slotIndex: slot, tokenId: "wood", quantity: quantity, price: price)).Status;

                Assert.Equal(Game.Online.RequestResponse.RequestStatus.Success, offer(0, 1, 5));
                var failure = Game.Online.RequestResponse.RequestStatus.Failure;
                // A taken slot, more goods than held, a price above the token's ceiling.
                Assert.Equal(failure, offer(0, 1, 5));
                Assert.Equal(failure, offer(1, 6, 5));
                Assert.Equal(failure, offer(1, 1, (int)wood.MaxSellPrice + 1));
                Assert.Equal(4, inventory.GetToken(wood));
                Assert.Single(market.OperationQueue);
            }
        });
    }
}
