
/*
 * Builds unsent asset-service requests whose paths all begin with a client id. The two overloads
 * that take a raw client id pass an empty string and that id to the FedRequestMessage constructor
 * instead of a session. The session overloads read the id from session.Federation.ClientId. The
 * metadata request appends an attribute segment only when one is given, so asset "icon" with
 * attribute "size" gives assets/{id}/icon/metadata/size. Coupon redemption uses the same service
 * under a coupons path.
 */
namespace EngineOnline.OnlinePlatform
{
    public static class AssetsApi
    {
        public static FedRequestMessage GetGetAssetsRequest(string clientId)
        {
            var uri = $"assets/{clientId}";
            return new FedRequestMessage(OnlineService.Asset, uri, "", clientId);
        }

        public static FedRequestMessage GetGetAssetRequest(string clientId, string assetName)
        {
            var uri = $"assets/{clientId}/{assetName}";

            return new FedRequestMessage(OnlineService.Asset, uri, "", clientId);
        }

        public static FedRequestMessage  GetGetAssetRequest(Session session, string assetName)
        {
            var uri = $"assets/{session.Federation.ClientId}/{assetName}";

            return new FedRequestMessage(OnlineService.Asset, uri, session);
        }

        public static FedRequestMessage GetGetAssetMetadataRequest(Session session, string assetName, string attribute = null)
        {
            var uri = $"assets/{session.Federation.ClientId}/{assetName}/metadata";
            if (!string.IsNullOrEmpty(attribute))
            {
                uri += $"/{attribute}";
            }

            return new FedRequestMessage(OnlineService.Asset, uri, session);
        }

        public static FedRequestMessage GetGetAssetUrlRequest(Session session, string assetName)
        {
            var uri = $"assets/{session.Federation.ClientId}/{assetName}/url";

            return new FedRequestMessage(OnlineService.Asset, uri, session);
        }

        public static FedRequestMessage GetRedeemCouponRequest(Session session, string couponCode)
        {
            var uri = $"coupons/{session.Federation.ClientId}/{couponCode}";

            return new FedRequestMessage(OnlineService.Asset, uri, session);
        }
    }
}
