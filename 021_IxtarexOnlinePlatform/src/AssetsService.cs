/*
 * Fetches assets, asset URLs, metadata and asset listings, and redeems coupons, over HTTP. Most
 * methods build a request through AssetsApi, set a 40-second timeout, send it through a
 * Federation, check the cancellation token once the response arrives, and read the body as bytes
 * or text. The static JSON overload needs no session: it builds its own Federation from a client
 * id and URL. The other methods send through this service's own Federation.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Logs;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;

namespace Ixtarex.OnlinePlatform
{
    public class AssetsService : Service
    {
        /// <summary>
        /// 40 * 1000 = 40000 ms, set on the request's Timeout before it is sent.
        /// </summary>
        const int AssetRequestTimeoutMilliseconds = 40 * 1000;

        /// <summary>
        /// Works without a session: a Federation is built for each call from the client id and URL,
        /// with null as its third argument. The body is parsed as any JSON token, object or array,
        /// whereas the instance overload requires an object.
        /// </summary>
        public static async Task<JToken> GetJsonAsset(string clientId, string EnvironmentSwitcherUrl, string assetName, CancellationToken ct)
        {
            using var request = AssetsApi.GetGetAssetRequest(clientId, assetName);

            var vanillaFederation = new Federation(clientId, EnvironmentSwitcherUrl, null); ;

            request.Timeout = AssetRequestTimeoutMilliseconds;
            var response = await vanillaFederation.SendRequest(request, ct);

            // Checked after each await, so a cancellation that arrives during the response throws
            // OperationCanceledException instead of going on to read and parse.
            ct.ThrowIfCancellationRequested();

            var stringResponse = await response.GetMessage();
            ct.ThrowIfCancellationRequested();
            return JToken.Parse(stringResponse);
        }

        public async Task<JObject> GetJsonAsset(string assetName, CancellationToken ct)
        {
            // Fetches the whole asset, with no range, through the session's AssetsService and
            // decodes it as UTF-8; JObject.Parse throws if the body is not a JSON object.
            byte[] responseData = await Session.GetService<AssetsService>().GetAsset(assetName, ct: ct);

            ct.ThrowIfCancellationRequested();

            return JObject.Parse(Encoding.UTF8.GetString(responseData, 0, responseData.Length));
        }

        public async Task<byte[]> GetAsset(string assetName, RangeHeaderValue range = null, CancellationToken ct = default)
        {
            using var request = AssetsApi.GetGetAssetRequest(Session, assetName);
            request.Timeout = AssetRequestTimeoutMilliseconds;
            // A null range leaves the Range header unset, so the full body is requested; a value
            // such as bytes=0-1023 asks for only that slice.
            request.Headers.Range = range;
            var response = await Federation.SendRequest(request, ct);

            ct.ThrowIfCancellationRequested();

            return await response.Content.ReadAsByteArrayAsync();
        }

        public async Task<(byte[] data, string etag)> GetAssetEtag(string assetName, EntityTagHeaderValue etag, RangeHeaderValue range = null, CancellationToken ct = default)
        {
            using var request = AssetsApi.GetGetAssetRequest(Session, assetName);
            request.Timeout = AssetRequestTimeoutMilliseconds;
            request.Headers.Range = range;
            // With an etag, If-None-Match lets the server skip resending an unchanged asset. The
            // returned tuple carries the response's ETag tag so the caller can pass it back on the
            // next request.
            if (etag != null)
            {
                request.Headers.IfNoneMatch.Add(etag);
            }
            var response = await Federation.SendRequest(request, ct);

            ct.ThrowIfCancellationRequested();

            return (await response.Content.ReadAsByteArrayAsync(), response.Headers.ETag.Tag);
        }

        public async Task<string> GetAssetUrl(string assetName, CancellationToken ct)
        {
            using var request = AssetsApi.GetGetAssetUrlRequest(Session, assetName);
            request.Timeout = AssetRequestTimeoutMilliseconds;
            var response = await Federation.SendRequest(request, ct);

            ct.ThrowIfCancellationRequested();

            byte[] responseData = await response.Content.ReadAsByteArrayAsync();

            // The whole body is decoded as UTF-8 and returned as the URL string, without parsing
            // or trimming.
            return Encoding.UTF8.GetString(responseData);
        }

        public async Task<string> GetAssets(string clientId, CancellationToken ct = default)
        {
            // The request is built from a client id rather than from the Session, though it is
            // still sent through this service's Federation.
            using var request = AssetsApi.GetGetAssetsRequest(clientId);
            request.Timeout = AssetRequestTimeoutMilliseconds;
            var response = await Federation.SendRequest(request, ct);

            ct.ThrowIfCancellationRequested();

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// attribute defaults to null and is passed unchanged to the request builder; the raw body
        /// is returned as a string.
        /// </summary>
        public async Task<string> GetAssetMetadata(string assetName, string attribute = null, CancellationToken ct = default)
        {
            using var request = AssetsApi.GetGetAssetMetadataRequest(Session, assetName, attribute);
            request.Timeout = AssetRequestTimeoutMilliseconds;
            var response = await Federation.SendRequest(request, ct);

            ct.ThrowIfCancellationRequested();

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// The raw response bytes are returned without interpretation; decoding them is left to the
        /// caller.
        /// </summary>
        public async Task<byte[]> RedeemCoupon(string couponCode, CancellationToken ct)
        {
            using var request = AssetsApi.GetRedeemCouponRequest(Session, couponCode);
            request.Timeout = AssetRequestTimeoutMilliseconds;
            var response = await Federation.SendRequest(request, ct);

            ct.ThrowIfCancellationRequested();

            return await response.Content.ReadAsByteArrayAsync();
        }
    }
}
