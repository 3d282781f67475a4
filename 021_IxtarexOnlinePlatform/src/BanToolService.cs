/*
 * Wraps ban-tool calls that are made with the credential and password held in two settable
 * properties, and passes both to every request and campaign it builds. ApplyActions hands users,
 * sanctions and a comment to a BanToolCampaign. RetrieveCampaigns, RetrieveActions, RetrieveAssets
 * and RetrieveReasons build a BanToolApi request and send it through Session.JsonRequest.
 * ApplyActions and RetrieveCampaigns log failures and rethrow them. The three lookup methods log
 * failures and return null, and return indented JSON text on success.
 */
using Ixtarex.Logs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.OnlinePlatform
{
    public class BanToolService : Service
    {
        /// <summary>
        /// Read on every call and forwarded together with the password; nothing in this class
        /// checks or clears them.
        /// </summary>
        public string BanToolCredential { get; set; }
        public string BanToolPassword { get; set; }

        public async Task ApplyActions(CancellationToken ct, List<SuspiciousUser> users, List<BanToolCampaign.SanctionType> actions, string comment)
        {
            Log.Debug($"BanToolService.ApplyActions(users:{users})", "BanToolService");

            try
            {
                // A new campaign object is built from the Session on each call, and CreateCampaign
                // does the sending with the stored credentials.
                var banToolCampaign = new BanToolCampaign(Session);
                await banToolCampaign.CreateCampaign(ct, BanToolCredential, BanToolPassword, users, actions, comment);
            }
            catch (Exception e)
            {
                // The first argument is true here. After logging, throw; rethrows the original
                // exception with its stack trace, so callers still see the failure.
                Log.ErrorWhen(true, $"BanToolService.ApplyActions(users:{users})", "BanToolService", null, e);
                throw;
            }
        }

        /// <summary>
        /// Only page is required. Every filter defaults to null and is forwarded to
        /// BanToolApi.RetrieveCampaigns in the same order, so filters that are left unset reach the
        /// request builder as null.
        /// </summary>
        public async Task RetrieveCampaigns(CancellationToken ct, int page,
            string id = null, string creatorEmailAddress = null, string action = null,
            DateTime? startDate = null, DateTime? endDate = null, int? pageLimit = null, List<string> campaignAccountsType = null)
        {
            Log.Debug($"BanToolService.RetrieveCampaigns(page:{page}, id:{id}, creatorEmailAddress:{creatorEmailAddress}, action:{action}, startDate:{startDate}, endDate:{endDate}, pageLimit:{pageLimit}, campaignAccountsType:{campaignAccountsType})", "BanToolService");

            try
            {
                JObject json;
                // The request is disposed as soon as the JSON response has been read, before the
                // result is used.
                using (var request = BanToolApi.RetrieveCampaigns(Session, BanToolCredential, BanToolPassword, page, id, creatorEmailAddress, action, startDate, endDate, pageLimit, campaignAccountsType))
                {
                    var jsonTask = Session.JsonRequest(request, ct);

                    var response = await jsonTask;
                    // as yields null when the token is not a JSON object, so json may be null
                    // after this line.
                    json = response.Token as JObject;
                }

                json?.ToString(Formatting.Indented);
            } catch (Exception e)
            {
                // The message repeats the entry log, so a failure can be matched to the parameters
                // of its call.
                Log.ErrorWhen(true, $"BanToolService.RetrieveCampaigns(page:{page}, id:{id}, creatorEmailAddress:{creatorEmailAddress}, action:{action}, startDate:{startDate}, endDate:{endDate}, pageLimit:{pageLimit}, campaignAccountsType:{campaignAccountsType})", "BanToolService", null, e);
                throw;
            }
        }

        public async Task<string> RetrieveActions(CancellationToken ct)
        {
            Log.Debug($"BanToolService.RetrieveActions()", "BanToolService");

            JArray json = null;

            using (var request = BanToolApi.RetrieveActions(Session, BanToolCredential, BanToolPassword))
            {
                try
                {
                    // The request builder received the stored credentials; here the Session only
                    // sends the request and returns the parsed token.
                    var jsonTask = Session.JsonRequest(request, ct);

                    var response = await jsonTask;
                    // A JSON object or any other non-array token becomes null through as, and the
                    // method still completes without an error.
                    json = response.Token as JArray;
                }
                catch (Exception e)
                {
                    // Unlike ApplyActions and RetrieveCampaigns, errors here are swallowed. A
                    // failure returns null, while success returns the formatted JSON.
                    Log.Error($"BanToolService.RetrieveActions()", "BanToolService", exception: e);
                    return null;
                }
            }
            // The formatted text is returned, or an empty string when the response was not an
            // array.
            return json?.ToString(Formatting.Indented) ?? "";
        }

        /// <summary>
        /// Same shape as RetrieveActions; it differs only in which BanToolApi request is built.
        /// </summary>
        public async Task<string> RetrieveAssets(CancellationToken ct)
        {
            Log.Debug($"BanToolService.RetrieveAssets()", "BanToolService");

            JArray json = null;

            using (var request = BanToolApi.RetrieveAssets(Session, BanToolCredential, BanToolPassword))
            {
                try
                {
                    var jsonTask = Session.JsonRequest(request, ct);

                    var response = await jsonTask;
                    json = response.Token as JArray;
                }
                catch (Exception e)
                {
                    Log.Error($"BanToolService.RetrieveAssets()", "BanToolService", exception: e);
                    // Returning inside the using block still disposes the request before the null
                    // reaches the caller.
                    return null;
                }
            }
            // Callers receive the indented JSON, or an empty string when the response was not an array.
            return json?.ToString(Formatting.Indented) ?? "";
        }

        /// <summary>
        /// Shares the lookup pattern of RetrieveActions and RetrieveAssets; only the request
        /// builder differs.
        /// </summary>
        public async Task<string> RetrieveReasons(CancellationToken ct)
        {
            Log.Debug($"BanToolService.RetrieveReasons()", "BanToolService");

            JArray json = null;

            using (var request = BanToolApi.RetrieveReasons(Session, BanToolCredential, BanToolPassword))
            {
                try
                {
                    // If the await throws because the token was cancelled, the catch below handles
                    // that as well, and the method returns null.
                    var jsonTask = Session.JsonRequest(request, ct);

                    var response = await jsonTask;
                    json = response.Token as JArray;
                }
                catch (Exception e)
                {
                    // Any failure is logged and reported as null, which is how callers tell it
                    // apart from a successful result.
                    Log.Error($"BanToolService.RetrieveReasons()", "BanToolService", exception: e);
                    return null;
                }
            }

            // The indented JSON is returned, or an empty string when the response was not an
            // array.
            return json?.ToString(Formatting.Indented) ?? "";
        }
    }
}
