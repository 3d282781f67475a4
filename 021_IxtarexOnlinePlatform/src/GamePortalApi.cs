/*
 * Builds one game portal request on a fixed path. It always carries the request name, the session
 * federation's client id and datacenter name, and the access token, then appends the caller's
 * extra parameters. The HTTP method is left at the FedRequestMessage default.
 */
using EngineOnline.OnlinePlatform;

namespace Ixtarex.OnlinePlatform
{
    public static class GamePortalApi
    {
        public static FedRequestMessage SendRequest(Session session, string request,
            string accessToken, RequestParameters parameters)
        {
            var commandUrl = "ios/1916/public/gamePortal/gamePortal.wsgi";
            var result = new FedRequestMessage(OnlineService.GamePortal, commandUrl, session, "auth")
            {
                Parameters = {
                    ["request"] = request,
                    ["clientId"] = session.Federation.ClientId,
                    ["datacenter"] = session.Federation.DatacenterName,
                    ["accessToken"] = accessToken
                }
            };
            result.Parameters.AddRequestParameters(parameters);
            return result;
        }
    }
}
