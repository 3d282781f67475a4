/*
 * Reads and updates the player's social profile through the session. The profile read turns every
 * failure into null, while the two updates throw on a non-success status and pass any exception on
 * to the caller. LeaveAllGroups chains a profile read with one ClanService.LeaveClan call per
 * group, one after another.
 */
namespace EngineOnline.OnlinePlatform
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using static SocialProfileApi;

    public class SocialProfileService : Service
    {
        public async Task<SocialProfile> GetSocialProfile(CancellationToken ct, Credential credential)
        {
            using (var request = SocialProfileApi.GetSocialProfile(Session, credential))
            {
                try
                {
                    var response = await Session.JsonRequest(request, ct);
                    // A body that is not a JSON object makes profileData null, so the method
                    // returns null rather than failing.
                    JObject profileData = response.Token as JObject;
                    return profileData?.ToObject<SocialProfile>();
                }
                catch (System.Exception)
                {
                    // Request errors, cancellation and conversion failures all end here, so a null
                    // result cannot be told apart from a missing profile.
                    return null;
                }
            }
        }

        public async Task UpdateSocialProfile(CancellationToken ct, string name = null, string language = null, string country = null)
        {
            using (var request = SocialProfileApi.UpdateSocialProfile(Session, name, language, country))
            {
                HttpResponseMessage response = null;
                try
                {
                    // Failures and cancellation are passed on to the caller, so it knows when
                    // the update did not happen.
                    response = await Session.Federation.SendRequest(request, ct);
                    // EnsureSuccessStatusCode throws HttpRequestException for any status outside
                    // 2xx.
                    response.EnsureSuccessStatusCode();
                }
                catch (System.Exception)
                {
                    throw;
                }
            }
        }

        public async Task UpdateStatusLine(CancellationToken ct, string statusLine = null)
        {
            using (var request = SocialProfileApi.UpdateStatusLine(Session, statusLine))
            {
                HttpResponseMessage response = null;
                try
                {
                    response = await Session.Federation.SendRequest(request, ct);
                    // Same rule as the profile update: a non-success status throws and reaches the
                    // caller.
                    response.EnsureSuccessStatusCode();
                }
                catch (System.Exception)
                {
                    throw;
                }
            }
        }
        public async Task LeaveAllGroups(CancellationToken ct, Credential credential)
        {
            var profile = await GetSocialProfile(ct, credential);
            // A failed or empty profile read leaves every group untouched, and the method returns
            // normally.
            if (profile != null)
            {
                // Each leave is awaited before the next starts, so an exception stops the loop
                // with the earlier groups already left.
                foreach (string group in profile.Groups)
                    await Session.GetService<ClanService>().LeaveClan(group, ct);
            }
        }
    }
}
