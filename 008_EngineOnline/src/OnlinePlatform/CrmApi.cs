using System.Net.Http.Headers;

namespace EngineOnline.OnlinePlatform
{
    public static class CrmApi
    {
        /// <summary>
        /// Requests both the config and read-only storage scopes in one space-separated string.
        /// </summary>
        public static FedRequestMessage GetConfigRequest(Session session, string selector = null, EntityTagHeaderValue etag = null)
        {
            var uri = "configs/users/me";
            if (!string.IsNullOrEmpty(selector))
            {
                uri += $"/{selector}";
            }
            var request = new FedRequestMessage(OnlineService.Configuration, uri, session, "config storage_ro");

            // Adds If-None-Match only when an entity tag is supplied, so a null tag fetches
            // unconditionally.
            if (etag != null)
            {
                request.Headers.IfNoneMatch.Add(etag);
            }
            return request;
        }
    }
}
