/*
 * Look-ups under the "auth_admin_ro" scope: whether a credential has an account for a given client
 * id, and which accounts a device id has.
 */
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;

namespace EngineOnline.OnlinePlatform
{
    public partial class Session
    {
        // for lb
        public async Task<bool> CheckIfUserExists(CancellationToken ct, Credential cred, string clientId)
        {
            bool found = false;
            string credential = cred.ToUrlEncodedString();
            clientId = MoreUri.EscapeLongDataString(clientId);
            // Example: credential "x" and client id "c" give "/users/x/games/c"; unlike the other
            // paths, this one starts with a slash.
            string path = "/users/" + credential + "/games/" + clientId;
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                using (FedRequestMessage request = new FedRequestMessage(OnlineService.Authentication, path, this, "auth_admin_ro"))
                {
                    try
                    {
                        var response = await this.Federation.SendRequest(request, cts.Token);
                        // Only a 200 counts as found; a 404 failure gives false, and any other
                        // failure propagates.
                        found = response?.StatusCode == System.Net.HttpStatusCode.OK;
                    }
                    catch (OnlineRequestFailedException e) when (e.Response?.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        found = false;
                    }
                }
            }
            return found;
        }

        public Task<JArray> GetAccountsForDeviceId(string deviceId, CancellationToken ct) => GetAccountsForDeviceId(deviceId, false, ct);

        // for lb
        public async Task<JArray> GetAccountsForDeviceId(string deviceId, bool allGames, CancellationToken ct)
        {
            string path = "users";
            using (FedRequestMessage request = new FedRequestMessage(OnlineService.Authentication, path, this, "auth_admin_ro"))
            {
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct))
                {
                    request.Method = System.Net.Http.HttpMethod.Get;
                    request.Parameters["device_id"] = deviceId;
                    if (allGames)
                    {
                        // all_games is only sent when true; otherwise the parameter is left out.
                        request.Parameters["all_games"] = allGames;
                    }

                    var response = await JsonRequest(request, cts.Token);
                    // A reply that is not a JSON array gives null.
                    return response.Token as JArray;
                }
            }
        }

        public Task<bool> HasAccountsForDeviceId(string deviceId, CancellationToken ct) => HasAccountsForDeviceId(deviceId, false, ct);
        public async Task<bool> HasAccountsForDeviceId(string deviceId, bool allGames, CancellationToken ct)
        {
            var accountsJson = await GetAccountsForDeviceId(deviceId, allGames, ct);
            // True when the returned array has at least one entry.
            return accountsJson.Count > 0;
        }
    }
}
