/*
 * Builds GET request messages for the asset service from path templates. The clientId overloads
 * pass an empty string and the client id to the constructor, while the session overloads take the
 * client id from session.Federation.
 */
using System.Net.Http;

namespace Ixtarex.OnlinePlatform
{
	public static class AssetsApi
	{
		public static FedRequestMessage GetGetAssetsRequest(string clientId)
		{
			string resource = $"assets/{clientId}";
			return new FedRequestMessage(OnlineService.Asset, resource, "", clientId);
		}

		public static FedRequestMessage GetGetAssetRequest(string clientId, string assetName)
		{
			string resource = $"assets/{clientId}/{assetName}";
			return new FedRequestMessage(OnlineService.Asset, resource, "", clientId);
		}

		public static FedRequestMessage GetGetAssetRequest(Session session, string assetName)
		{
			string resource = $"assets/{session.Federation.ClientId}/{assetName}";
			return new FedRequestMessage(OnlineService.Asset, resource, session);
		}

		/// <summary>
		/// With attribute "size" the path becomes assets/{clientId}/{assetName}/metadata/size; a
		/// null or empty attribute leaves the path ending at metadata.
		/// </summary>
		public static FedRequestMessage GetGetAssetMetadataRequest(Session session, string assetName, string attribute = null)
		{
			string resource = $"assets/{session.Federation.ClientId}/{assetName}/metadata";
			if(!string.IsNullOrEmpty(attribute))
			{
				resource += $"/{attribute}";
			}
			return new FedRequestMessage(OnlineService.Asset, resource, session);
		}

		public static FedRequestMessage GetGetAssetUrlRequest(Session session, string assetName)
		{
			string resource = $"assets/{session.Federation.ClientId}/{assetName}/url";
			return new FedRequestMessage(OnlineService.Asset, resource, session);
		}

		/// <summary>
		/// Coupon redemption goes to the same Asset service, under "coupons" rather than "assets".
		/// </summary>
		public static FedRequestMessage GetRedeemCouponRequest(Session session, string couponCode)
		{
			string resource = $"coupons/{session.Federation.ClientId}/{couponCode}";
			return new FedRequestMessage(OnlineService.Asset, resource, session);
		}
	}
}
