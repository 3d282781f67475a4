/*
 * Carries the details of a ban as routed event data: the banning service, the JSON asset that
 * holds the messages, the text entry inside it and an optional debug error.
 * FromForbiddenHttpRequest builds one from a forbidden response body. LoadBanAssetsFromFederation
 * then fetches the named asset through the session's AssetsService and narrows it to the TextId
 * entry. GetLocalizedMessage reads a per-language string from that entry. Every property is marked
 * for JSON serialization, so a ban can be stored or passed along together with its loaded assets.
 */
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EngineOnline.OnlinePlatform
{
    public class BannedFrom : Ixtarex.Util.RoutedEventArgs
    {
        public BannedFrom() { }
        public BannedFrom(string from, string assetName, string textId, string debugError = "")
        {
            From = from;
            AssetName = assetName;
            TextId = textId;
            DebugError = debugError;
        }

        public BannedFrom(string from, string assetName, string textId, JObject assets)
        {
            From = from;
            AssetName = assetName;
            TextId = textId;
            BanAssets = assets;
        }

        /// <summary>
        /// Fetches only while BanAssets is still null, so assets given to the constructor are kept.
        /// Any exception, cancellation included, is swallowed and leaves BanAssets as it was last
        /// assigned.
        /// </summary>
        public async Task LoadBanAssetsFromFederation(CancellationToken ct, Session session)
        {
            try
            {
                if (BanAssets == null)
                {
                    var assets = session.GetService<AssetsService>();
                    BanAssets = await assets.GetJsonAsset(AssetName, ct);
                    // If TextId is absent, BanAssets keeps the whole asset. If the entry exists
                    // but is not an object, the as cast sets BanAssets back to null.
                    if (BanAssets != null
                        && BanAssets.TryGetValue(TextId, out var outTextId))
                    {
                        BanAssets = outTextId as JObject;
                    }
                }
            }
            catch (System.Exception)
            {
            }

        }

        [Newtonsoft.Json.JsonProperty]
        public string From { get; private set; }
        [Newtonsoft.Json.JsonProperty]
        public string AssetName { get; private set; }
        [Newtonsoft.Json.JsonProperty]
        public string TextId { get; private set; }

        [Newtonsoft.Json.JsonProperty]
        public string DebugError { get; private set; }

        [Newtonsoft.Json.JsonProperty]
        public JObject BanAssets { get; set; }

        /// <summary>
        /// Expects BanAssets to already be the narrowed text entry, keyed by language. Returns an
        /// empty string when no assets are loaded or the language has no entry.
        /// </summary>
        public string GetLocalizedMessage(string language)
        {
            if (BanAssets != null
                && BanAssets.TryGetValue(language, out var outTextId))
            {
                return outTextId.ToString();
            }
            return "";
        }

        /// <summary>
        /// Starts from authentication defaults and lets the body override them. JSON may be nested
        /// inside strings: a non-empty description is parsed and replaces the current object, then
        /// its reason is parsed the same way, so the innermost layer wins. For example, a
        /// description holding {"reason":"{\"text_id\":\"text_3\"}"} gives textId text_3 and the
        /// default asset name. A non-JSON string in either field makes JObject.Parse throw to the
        /// caller.
        /// </summary>
        public static BannedFrom FromForbiddenHttpRequest(Newtonsoft.Json.Linq.JObject body)
        {
            string banFrom = OnlineService.Authentication.ToString();
            string assetName = "default_ban_messages";
            string textId = "text_15";
            string debugError = "";


            var jObjForRetry = body;

            string description = jObjForRetry.SafeGetString("description", "");
            if (!string.IsNullOrEmpty(description))
                jObjForRetry = Newtonsoft.Json.Linq.JObject.Parse(description);

            string reason = jObjForRetry?.SafeGetString("reason", "");
            if (!string.IsNullOrEmpty(reason))
                jObjForRetry = Newtonsoft.Json.Linq.JObject.Parse(reason);

            if (jObjForRetry != null)
            {
                assetName = jObjForRetry.SafeGetString("asset_name", assetName);
                textId = jObjForRetry.SafeGetString("text_id", textId);
                debugError = jObjForRetry.SafeGetString("error", debugError);
            }

            return new BannedFrom(banFrom, assetName, textId, debugError);
        }
    }
}
