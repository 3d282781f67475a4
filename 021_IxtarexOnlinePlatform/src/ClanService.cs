using System.Net.Http;
using System.Threading;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Ixtarex.Logs;

namespace Ixtarex.OnlinePlatform
{
	/// <summary>
	/// Clan operations. Unlike the chat service, failures propagate as exceptions, but cancellation
	/// after a search returns null.
	/// </summary>
	public class ClanService : Service
	{
		/// <summary>
		/// Create a Clan and return it
		/// </summary>
		/// <param name="ct">Ct.</param>
		/// <param name="clanName">Clan name.</param>
		/// <param name="clanCategory">Clan category.</param>
		/// <param name="clanDescription">Clan description.</param>
		/// <param name="clanMaxSize">Clan max size.</param>
		/// <param name="clanMembership">Clan membership.</param>
		/// <param name="clanType">Clan type.</param>
		/// <param name="clanVisibility">Clan visibility.</param>
		/// <param name="clanAvatarUrl">Clan avatar url.</param>
		/// <param name="score">Score.</param>
		/// <param name="matchmakingScore">Matchmaking score.</param>
		/// <param name="recommendationScore">Recommendation score.</param>
		/// <param name="recommendationFilter">Recommendation filter.</param>
		/// <param name="customParams">Custom parameters.</param>
		/// <param name="clanID">Clan ID.</param>
		public async Task<Clan> CreateClan(CancellationToken ct,
			string clanName,
			string clanCategory = "Clan",
			string clanDescription = null,
			int? clanMaxSize = null,
			ClanMembership clanMembership = null,
			ClanType clanType = null,
			ClanVisibility clanVisibility = null,
			string clanAvatarUrl = null,
			int? score = null,
			int? matchmakingScore = null,
			int? recommendationScore = null,
			string recommendationFilter = null,
			CustomProperties customParams = null,
			string clanID = null)
		{
			Clan clan = null;
			using(var request = ClanApi.CreateClan(Session, clanName, clanCategory, clanDescription, clanMaxSize, clanMembership, clanType, clanVisibility, clanAvatarUrl, score, matchmakingScore, recommendationScore, recommendationFilter, customParams, clanID))
			{
				// Server-created clans come back without a session, so Session and Caller are
				// filled in before the clan is handed out.
				var resp = await Session.ObjectRequest<Clan>(request, ct);
				clan = resp.Value;
				clan.Session = Session;
				clan.Caller = Session.Credential;
			}
			return clan;
		}

		/// <summary>
		/// Leave the clan with the specified clanId.
		/// </summary>
		/// <param name="clanId">Clan identifier.</param>
		/// <param name="ct">Ct.</param>
		public async Task<Clan> LeaveClan(string clanId, CancellationToken ct)
		{
			Log.Debug("ClanService.LeaveClan(clanId:" + clanId + ")", "ClanService");
			using(var request = ClanApi.LeaveClan(Session, clanId))
			{
				var resp = await Session.ObjectRequest<Clan>(request, ct);
				// The request may have finished before cancellation was seen; this makes
				// cancellation win over a completed result.
				ct.ThrowIfCancellationRequested();
				return resp.Value;
			}
		}

		/// <summary>
		/// Gets the Clan with the specified clanId.
		/// </summary>
		/// <param name="ct">Ct.</param>
		/// <param name="clanId">Clan identifier.</param>
		/// <param name="isMyClan">if set to true gets all members of the clan</param>
		public async Task<Clan> GetClan(CancellationToken ct, string clanId,bool isMyClan)
		{
			Clan clan;
			using(var request = ClanApi.ShowClan(Session, clanId))
			{
				var resp = await Session.JsonRequest(request, ct);
				ct.ThrowIfCancellationRequested();
				var jClan = resp.Token as JObject;
				// If the response is not a JSON object, jClan is null and this throws.
				clan = jClan.ToObject<Clan>();
				clan.Session = Session;
				// Caller falls back to the default credential when there is no session.
				clan.Caller = Session?.Credential ?? default;
				// Members are always loaded, whatever isMyClan says, so each call costs a second
				// request.
				await clan.GetAllMembers(ct);
				ct.ThrowIfCancellationRequested();
			}
			return clan;
		}

		/// <summary>
		/// Send a request to join a Clan.
		/// </summary>
		/// <param name="ct">Ct.</param>
		/// <param name="clanId">Clan identifier.</param>
		/// <returns>The clan join.</returns>
		public async Task<HttpResponseMessage> JoinClan(CancellationToken ct, string clanId)
		{
			// Goes through the federation directly and returns the raw HTTP response, so the
			// caller owns disposing it and checking the status.
			using(var request = ClanApi.JoinClan(Session, clanId, true))
			{
				return await Session.Federation.SendRequest(request, ct);
			}
		}

		/// <summary>
		/// Gets the member of clan.
		/// </summary>
		/// <param name="clanId">Clan identifier.</param>
		/// <param name="credential">Credential.</param>
		/// <param name="ct">Ct.</param>
		public async Task<ClanMember> GetMemberOfClan(string clanId, Credential credential, CancellationToken ct)
		{
			ClanMember clanMember = null;
			using(var request = ClanApi.CheckMembership(Session, clanId, credential))
			{
				var resp = await Session.JsonRequest(request, ct);
				var jClanMember = resp.Token as JObject;
				// Cancellation here returns null rather than throwing, so callers must distinguish
				// null from "not a member" themselves.
				if(ct.IsCancellationRequested)
				{
					return null;
				}
				clanMember = jClanMember.ToObject<ClanMember>();
			}
			return clanMember;
		}


		/// <summary>
		/// Gets a list of clans that contains the provided string
		/// </summary>
		/// <param name="category">Clan category.</param>
		/// <param name="limit">The amount of clans to retrieve</param>
		/// <param name="offset">The offset where to start retrieving clans</param>
		/// <param name="ct">Ct.</param>
		public async Task<List<Clan>> SearchClan(string category, int limit = 100, int offset = 0, bool random = false, CancellationToken ct = default(CancellationToken))
		{
			var clans = new List<Clan>();
			using(var request = ClanApi.SearchClans(Session, category, limit, offset, random))
			{
				var resp = await Session.JsonRequest(request, ct);
				var jClans = resp.Token as JArray;
				// A null result means cancelled; a non-cancelled call returns the deserialized
				// list.
				if(ct.IsCancellationRequested)
				{
					return null;
				}
				clans = jClans.ToObject<List<Clan>>();
				// Each clan needs the session to make its own follow-up requests.
				clans?.ForEach(c => c.Session = Session);
			}
			return clans;
		}

		/// <summary>
		/// Gets the clan by keyword in name/description
		/// </summary>
		/// <returns>The clan by keyword in name/description.</returns>
		/// <param name="category">Clan category.</param>
		/// <param name="keywords">The keywords in the clan name/description</param>
		/// <param name="limit">The amount of clans to retrieve</param>
		/// <param name="offset">The offset where to start retrieving clans</param>
		/// <param name="ct">Ct.</param>
		public async Task<List<Clan>> SearchClanByKeywords(string category, string keywords = null, int limit = 100, int offset = 0, CancellationToken ct = default(CancellationToken))
		{
			// Empty or whitespace keywords fall back to a plain category search with random off.
			if(string.IsNullOrWhiteSpace(keywords))
			{
				return await SearchClan(category, limit, offset, false, ct);
			}
			var clans = new List<Clan>();
			using(var request = ClanApi.SearchClansByKeywords(Session, category, keywords, limit, offset))
			{
				var resp = await Session.JsonRequest(request, ct);
				var jClans = resp.Token as JArray;
				if(ct.IsCancellationRequested)
				{
					return null;
				}
				clans = jClans.ToObject<List<Clan>>();
				clans?.ForEach(c => c.Session = Session);
			}
			return clans;
		}

		/// <summary>
		/// Gets the clan by matchmaking score
		/// </summary>
		/// <returns>The clan by matchmaking score.</returns>
		/// <param name="category">Clan category.</param>
		/// <param name="limit">The amount of clans to retrieve</param>
		/// <param name="score">The score to filter the clans</param>
		/// <param name="ct">Ct.</param>
		public async Task<List<Clan>> SearchClansByMatchmakingScore(string category, int limit = 100, int? score = null, CancellationToken ct = default(CancellationToken))
		{
			var clans = new List<Clan>();
			using(var request = ClanApi.SearchClansByMatchmakingScore(Session, category, limit, score))
			{
				var resp = await Session.JsonRequest(request, ct);
				var jClans = resp.Token as JArray;
				if(ct.IsCancellationRequested)
				{
					return null;
				}
				clans = jClans.ToObject<List<Clan>>();
				clans?.ForEach(c => c.Session = Session);
			}
			return clans;
		}

		/// <summary>
		/// Gets the clan by recommendation score
		/// </summary>
		/// <returns>The clan by recommendation score.</returns>
		/// <param name="ct">Ct.</param>
		/// <param name="category">Clan category.</param>
		/// <param name="filter">Filter.</param>
		/// <param name="limit">The amount of clans to retrieve</param>
		/// <param name="score">The score to filter the clans</param>
		public async Task<List<Clan>> SearchClansByRecommendationScore(CancellationToken ct, string category, string filter, int limit = 100, int? score = null)
		{
			var clans = new List<Clan>();
			using(var request = ClanApi.SearchClansByRecommendationScore(Session, category, filter, limit, score))
			{
				var resp = await Session.JsonRequest(request, ct);
				var jClans = resp.Token as JArray;
				if(ct.IsCancellationRequested)
				{
					return null;
				}
				clans = jClans.ToObject<List<Clan>>();
				clans?.ForEach(c => c.Session = Session);
			}
			return clans;
		}
	}
}
