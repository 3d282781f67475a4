/*
 * Fetches assets from the online platform over HTTP. Each method builds a request through
 * AssetsApi, applies the same timeout, sends it through a Federation and reads the body as bytes,
 * text or parsed JSON. The static GetJsonAsset needs no Session and builds its own Federation from
 * a client id and environment switcher URL. The other members use the Session and Federation
 * inherited from Service, so the service must be attached to a session before they are called.
 * Cancellation is checked again after each send, and every request is disposed in a using block
 * once its body has been read.
 */
using System;
using System.Net.Http;
using Ixtarex.Util;

namespace EngineOnline.OnlinePlatform
{
    using System.Threading;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    using Newtonsoft.Json.Linq;
    using System.Text;

    public class AssetsService : Service
    {
        /// <summary>
        /// Applied to every request in this class: 40000 ms, i.e. 40 seconds.
        /// </summary>
        private const int AssetRequestTimeoutMilliseconds = 40000;

        /// <summary>
        /// Return a JToken from an Asset name without needing a Session
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="assetName"></param>
        /// <param name="ct"></param>
        /// <returns>JToken</returns>
        public static async Task<JToken> GetJsonAsset(string clientId, string EnvironmentSwitcherUrl, string assetName, CancellationToken ct)
        {
            using (var request = AssetsApi.GetGetAssetRequest(clientId, assetName))
            {
                // A new Federation is created for each call, because there is no Session to supply
                // one.
                var fed = new Federation(clientId, EnvironmentSwitcherUrl);

                request.Timeout = AssetRequestTimeoutMilliseconds;
                var response = await fed.SendRequest(request, ct);
                ct.ThrowIfCancellationRequested();

                var stringAssets = await response.GetMessage();
                ct.ThrowIfCancellationRequested();

                // JToken.Parse accepts any JSON root (an object, an array or a single value),
                // unlike the instance overload, which requires an object.
                return JToken.Parse(stringAssets);
            }
        }

        public async Task<JObject> GetJsonAsset(string assetName, CancellationToken ct)
        {
            // Resolves the service through the session rather than using this instance, then
            // reuses GetAsset with no range so the whole asset is read.
            AssetsService assets = Session.GetService<AssetsService>();
            var bytes = await assets.GetAsset(assetName, null, ct);
            ct.ThrowIfCancellationRequested();

            var stringAssets = Encoding.UTF8.GetString(bytes, 0, bytes.Length);

            // JObject.Parse throws a JsonReaderException if the asset's root is not a JSON object.
            return JObject.Parse(stringAssets);
        }

        public async Task<byte[]> GetAsset(string assetName, RangeHeaderValue range = null, CancellationToken ct = default(CancellationToken))
        {
            using (var request = AssetsApi.GetGetAssetRequest(Session, assetName))
            {
                request.Timeout = AssetRequestTimeoutMilliseconds;
                // A null range leaves the Range header unset, so the full asset is requested.
                request.Headers.Range = range;
                var response = await Federation.SendRequest(request, ct);
                ct.ThrowIfCancellationRequested();
                
                return await response.Content.ReadAsByteArrayAsync();
            }
        }

        public async Task<(byte[], string)> GetAssetEtag(string assetName, EntityTagHeaderValue etag, RangeHeaderValue range = null, CancellationToken ct = default(CancellationToken))
        {
            using (var request = AssetsApi.GetGetAssetRequest(Session, assetName))
            {
                request.Timeout = AssetRequestTimeoutMilliseconds;
                request.Headers.Range = range;
                // If-None-Match lets the server skip the body when the tag still matches; the
                // tuple then carries whatever body came back, together with the response's tag.
                if (etag != null)
                {
                    // Add IfNoneMatch
                    request.Headers.IfNoneMatch.Add(etag);
                }

                var response = await Federation.SendRequest(request, ct);
                ct.ThrowIfCancellationRequested();

                var data = await response.Content.ReadAsByteArrayAsync();

                // Tag is null when the response has no ETag header, so callers must handle a null
                // second item.
                return (data, response.Headers?.ETag?.Tag);
            }
        }

        public async Task<string> GetAssetUrl(string assetName, CancellationToken ct)
        {
            using (var request = AssetsApi.GetGetAssetUrlRequest(Session, assetName))
            {
                request.Timeout = AssetRequestTimeoutMilliseconds;
                var response = await Federation.SendRequest(request, ct);
                ct.ThrowIfCancellationRequested();

                var data = await response.Content.ReadAsByteArrayAsync();
                // The body is returned as a UTF-8 string rather than parsed.
                return Encoding.UTF8.GetString(data);
            }
        }

        public async Task<string> GetAssets(
            string clientId,
            CancellationToken ct = default(CancellationToken))
        {
            // The request is built from the client id rather than the session, but it is still
            // sent through the session's Federation.
            using (var request = AssetsApi.GetGetAssetsRequest(clientId))
            {
                request.Timeout = AssetRequestTimeoutMilliseconds;
                var response = await Federation.SendRequest(request, ct);
                ct.ThrowIfCancellationRequested();
                return await response.Content.ReadAsStringAsync();
            }
        }

        public async Task<string> GetAssetMetadata(
            string assetName,
            string attribute = null,
            CancellationToken ct = default(CancellationToken))
        {
            using (var request = AssetsApi.GetGetAssetMetadataRequest(Session, assetName, attribute))
            {
                request.Timeout = AssetRequestTimeoutMilliseconds;
                var response = await Federation.SendRequest(request, ct);
                ct.ThrowIfCancellationRequested();
                return await response.Content.ReadAsStringAsync();
            }
        }

        public async Task<byte[]> RedeemCoupon(string couponCode, CancellationToken ct)
        {
            using (var request = AssetsApi.GetRedeemCouponRequest(Session, couponCode))
            {
                request.Timeout = AssetRequestTimeoutMilliseconds;
                var response = await Federation.SendRequest(request, ct);
                ct.ThrowIfCancellationRequested();

                // Raw response bytes are returned without being interpreted.
                return await response.Content.ReadAsByteArrayAsync();
            }
        }
    }
}
