/*
 * Builds the request that fetches the caller's configuration from the Configuration service,
 * optionally narrowed by a selector path segment and conditioned on an entity tag.
 */
using System.Net.Http.Headers;

namespace Ixtarex.OnlinePlatform
{
    public static class CrmApi
    {
        public static FedRequestMessage GetConfigRequest(Session session, string selector, EntityTagHeaderValue etag)
        {
            var commandUrl = "configs/users/me";
            // A selector such as "shop" yields configs/users/me/shop; a null or empty selector
            // keeps the base path.
            if (!string.IsNullOrEmpty(selector))
                commandUrl += "/" + selector;

            var request = new FedRequestMessage(OnlineService.Configuration, commandUrl, session,
                "config storage_ro");
            if (etag != null)
                request.Headers.IfMatch.Add(etag);
            return request;
        }
    }
}
