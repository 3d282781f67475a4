/*
 * Holds the buyer details that MarketOperations.BuyOffer copies onto a sold offer.
 */
namespace Portal.Common
{
    public sealed class PlayerInfo
    {
        public string Credential { get; set; }

        public string EmpireName { get; set; }

        public string Avatar { get; set; }

        public int Level { get; set; }
    }
}
