/*
 * Carries the token and quantity that the claim popup displays.
 */
namespace UserInterface.Popups.Ads
{
	public class PopupClaimAdsRewardArgs
	{
		public Game.Data.Token Token;
		public int Quantity;

		public PopupClaimAdsRewardArgs()
		{
		}
	}
}
