/*
 * Builds request messages for the ban tool HTTP API under one fixed base URL. Each request carries
 * an HTTP Basic header built from the credential and password passed in. Campaign creation posts a
 * JSON body with ids taken from BanToolAction and BanToolReason, and the retrieval methods issue
 * GETs, with paging and filter parameters for campaigns.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

using EngineOnline.OnlinePlatform;

namespace Ixtarex.OnlinePlatform
{
	public static class BanToolApi
	{
		/// <summary>
		/// Every method here targets this base URL; there is no parameter to choose another host.
		/// </summary>
		public const string BanToolStagingUrl = "https://bantoolv3.example";

		/// <summary>
		/// Basic scheme: "user:password", UTF-8 encoded, then Base64; for credential "a" and
		/// password "b" the header value is "Basic YTpi".
		/// </summary>
		private static AuthenticationHeaderValue GetBanToolCredentialHeader(string credential, string password)
		{
			var banToolCredential = credential + ":" + password;
			byte[] byteCredential = Encoding.UTF8.GetBytes(banToolCredential);
			return new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteCredential));
		}

		public static FedRequestMessage CreateCampaign(Session session, string credential, string password, string comment, JArray users, JToken actions, BanToolAction action, BanToolReason reason, bool processAllFoundAccounts = false)
		{
			// Json format makes the parameters below form the request body, with users and actions
			// kept as JSON arrays and tokens.
			var request = new FedRequestMessage(BanToolStagingUrl + "/api/campaign", session) { Parameters = { FormatType = RequestParametersSerializationFormat.Json } };
			request.Parameters.TryAdd("comment", comment);
			request.Parameters.TryAdd("credentials", users);
			request.Parameters.TryAdd("actionParams", actions);
			// Only the numeric ids are sent, e.g. BanToolAction.Ban gives 1 and
			// BanToolReason.TimeTampering gives 3.
			request.Parameters.TryAdd("actionId", action.Id);
			request.Parameters.TryAdd("reasonId", reason.Id);
			request.Parameters.TryAdd("processAllFoundAccounts", processAllFoundAccounts);
			request.Headers.Authorization = GetBanToolCredentialHeader(credential, password);
			request.Method = HttpMethod.Post;

			return request;
		}

		public static FedRequestMessage RetrieveCampaigns(Session session, string credential, string password, int page, string id = null, string creatorEmailAddress = null, string action = null, DateTime? startDate = null, DateTime? endDate = null, int? pageLimit = null, List<string> campaignAccountsType = null)
		{
			// page is always sent, set in the initializer; the optional filters go through TryAdd.
			var request = new FedRequestMessage(BanToolStagingUrl + "/api/campaign", session) { Parameters = { { "page", page.ToString() } } };
			request.Parameters.TryAdd("id", id);
			request.Parameters.TryAdd("user", creatorEmailAddress);
			request.Parameters.TryAdd("action", action);
			// The date filters are formatted as year-month-day with no time part.
			request.Parameters.TryAdd("startDate", startDate, "yyyy-MM-dd");
			request.Parameters.TryAdd("endDate", endDate, "yyyy-MM-dd");
			request.Parameters.TryAdd("pageLimit", pageLimit);
			// A null list gives null > 0, which is false, so null and empty lists both pass null;
			// two entries "x" and "y" give "x,y".
			request.Parameters.TryAdd("campaignAccountsType", (campaignAccountsType?.Count > 0) ? string.Join(",", campaignAccountsType) : null);
			request.Headers.Authorization = GetBanToolCredentialHeader(credential, password);
			request.Method = HttpMethod.Get;

			return request;
		}

		public static FedRequestMessage RetrieveActions(Session session, string credential, string password)
		{
			// The action, asset and reason lookups differ only in path; each is a GET with the
			// same Basic header.
			return new FedRequestMessage(BanToolStagingUrl + "/api/action", session) { Headers = { Authorization = GetBanToolCredentialHeader(credential, password) }, Method = HttpMethod.Get };
		}

		public static FedRequestMessage RetrieveAssets(Session session, string credential, string password)
		{
			return new FedRequestMessage(BanToolStagingUrl + "/api/asset", session) { Headers = { Authorization = GetBanToolCredentialHeader(credential, password) }, Method = HttpMethod.Get };
		}

		public static FedRequestMessage RetrieveReasons(Session session, string credential, string password)
		{
			return new FedRequestMessage(BanToolStagingUrl + "/api/reason", session) { Headers = { Authorization = GetBanToolCredentialHeader(credential, password) }, Method = HttpMethod.Get };
		}

	}
}
