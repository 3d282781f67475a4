/*
 * Builds clan requests with ClanApi, sends them through the inherited Session and maps the JSON
 * replies onto Clan and ClanMember objects. Create, update and fetch attach the Session and its
 * Credential to the returned clan, while the search methods attach only the Session. Join and
 * add-member return the raw HTTP response from the federation. The searches share one pattern: a
 * reply that is not a JSON array becomes an empty list, and a cancellation seen after the reply
 * arrives yields null.
 */
using EngineOnline.OnlinePlatform;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace EngineOnline.OnlinePlatform
{
    public class ClanService : Service
    {
        /// <summary>
        /// Creates a clan. clanCategory defaults to "Clan", and every other optional argument goes
        /// to ClanApi.CreateClan unchanged, null included.
        /// </summary>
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
            int? recommendationScore = null, string recommendationFilter = null, 
            CustomProperties customParams = null,
            string clanID = null)
        {
            using (var request = ClanApi.CreateClan(this.Session, 
                clanName, clanCategory, clanDescription, 
                clanMaxSize, clanMembership, clanType, clanVisibility, clanAvatarUrl, 
                score, matchmakingScore, recommendationScore, recommendationFilter,
                customParams, clanID))
            {
                var response = await this.Session.ObjectRequest<Clan>(request, ct);
                var clan = response.Value;
                // Session and Caller are set here so the returned clan holds the service's session
                // and credential, as GetClan also does before calling GetAllMembers.
                clan.Session = this.Session;
                clan.Caller = this.Session.Credential;
                return clan;
            }
        }

        /// <summary>
        /// Follows the same flow as CreateClan but targets an existing clanID. clanCategory still
        /// defaults to "Clan", so an update that omits it passes "Clan" rather than null to
        /// ClanApi.UpdateClan.
        /// </summary>
        public async Task<Clan> UpdateClan(CancellationToken ct,
            string clanID,
            string clanName = null,
            string clanCategory = "Clan",
            string clanDescription = null,
            int? clanMaxSize = null,
            ClanMembership clanMembership = null,
            ClanType clanType = null,
            ClanVisibility clanVisibility = null,
            string clanAvatarUrl = null,
            int? score = null,
            int? matchmakingScore = null,
            int? recommendationScore = null, string recommendationFilter = null,
            CustomProperties customParams = null)
        {
            using (var request = ClanApi.UpdateClan(
                this.Session, clanID,
                clanName, clanCategory, clanDescription,
                clanMaxSize, clanMembership, clanType, clanVisibility, clanAvatarUrl,
                score, matchmakingScore, recommendationScore, recommendationFilter,
                customParams))
            {
                var response = await this.Session.ObjectRequest<Clan>(request, ct);
                var clan = response.Value;
                clan.Session = this.Session;
                clan.Caller = this.Session.Credential;
                return clan;
            }
        }

        /// <summary>
        /// Returns the Clan parsed from the leave reply without attaching Session or Caller, unlike
        /// CreateClan and UpdateClan.
        /// </summary>
        public async Task<Clan> LeaveClan(string clanId, CancellationToken ct)
        {
            using (var request = ClanApi.LeaveClan(this.Session, clanId))
            {
                var response = await this.Session.ObjectRequest<Clan>(request, ct);
                // A cancellation that arrives after the reply throws OperationCanceledException
                // instead of returning the parsed clan.
                ct.ThrowIfCancellationRequested();

                return response.Value;
            }
        }

        /// <summary>
        /// Fetches the clan by id, deserializes it, attaches this session and then awaits
        /// GetAllMembers before returning. Cancellation is checked after each await and throws.
        /// </summary>
        public async Task<Clan> GetClan(CancellationToken ct, string clanId)
        {
            using (var request = ClanApi.ShowClan(this.Session, clanId))
            {
                var response = await this.Session.JsonRequest(request, ct);
                ct.ThrowIfCancellationRequested();

                var data = response.Token as JObject;
                var clan = data.ToObject<Clan>();
                clan.Session = this.Session;
                // Caller falls back to default(Credential) when Session is null.
                clan.Caller = this.Session?.Credential ?? default(Credential);

                await clan.GetAllMembers(ct);
                ct.ThrowIfCancellationRequested();

                return clan;
            }
        }

        /// <summary>
        /// Sends the join request through Session.Federation and returns the HttpResponseMessage as
        /// it is, so checking its status is left to the caller.
        /// </summary>
        public async Task<System.Net.Http.HttpResponseMessage> JoinClan(CancellationToken ct, string clanId)
        {
            using (var request = ClanApi.JoinClan(this.Session, clanId))
            {
                return await this.Session.Federation.SendRequest(request, ct);
            }
        }

        /// <summary>
        /// Uses the same raw-response pattern as JoinClan, with playerCred naming the player to
        /// add.
        /// </summary>
        public async Task<System.Net.Http.HttpResponseMessage> AddMember(CancellationToken ct, string clanId, Credential playerCred)
        {
            using (var request = ClanApi.AddMember(this.Session, clanId, playerCred))
            {
                return await this.Session.Federation.SendRequest(request, ct);
            }
        }

        /// <summary>
        /// Looks up the membership of credential in the clan. Returns null when cancellation was
        /// requested after the reply arrived.
        /// </summary>
        public async Task<ClanMember> GetMemberOfClan(string clanId, Credential credential, CancellationToken ct)
        {
            using (var request = ClanApi.CheckMembership(this.Session, clanId, credential))
            {
                var response = await this.Session.JsonRequest(request, ct);
                var memberJson = response.Token as JObject;

                if (ct.IsCancellationRequested)
                    return null;

                return memberJson.ToObject<ClanMember>();
            }
        }

        /// <summary>
        /// Lists clans in a category one page at a time using limit and offset, with random passed
        /// on to ClanApi.SearchClans. The defaults come from ClanApi.BaseLimit and BaseOffset.
        /// </summary>
        public async Task<List<Clan>> SearchClan(string category, int limit = ClanApi.BaseLimit, int offset = ClanApi.BaseOffset, bool random = false, CancellationToken ct = default(CancellationToken))
        {
            List<Clan> clans = new List<Clan>();

            using (var request = ClanApi.SearchClans(this.Session, category, limit, offset, random))
            {
                var response = await this.Session.JsonRequest(request, ct);
                var clansData = response.Token as JArray;

                if (ct.IsCancellationRequested)
                    return null;

                // A reply that is not a JSON array leaves clansData null, so the method returns an
                // empty list rather than null.
                clans = clansData?.ToObject<List<Clan>>() ?? new List<Clan>();
                // Search results get only Session, and Caller stays unset.
                clans?.ForEach(c => c.Session = this.Session);
            }
            return clans;
        }

        public async Task<List<Clan>> SearchClanByKeywords(string category, string keywords = null, int limit = ClanApi.BaseLimit, int offset = ClanApi.BaseOffset, CancellationToken ct = default)
        {
            // Blank or whitespace keywords fall back to a plain category search with random false,
            // so "  " behaves like no keywords.
            if (string.IsNullOrWhiteSpace(keywords))
                return await SearchClan(category, limit, offset, false, ct);

            var clans = new List<Clan>();
            using (var request = ClanApi.SearchClansByKeywords(this.Session, category, keywords, limit, offset))
            {
                var response = await this.Session.JsonRequest(request, ct);
                var clansData = response.Token as JArray;

                if (ct.IsCancellationRequested)
                    return null;

                clans = clansData?.ToObject<List<Clan>>() ?? new List<Clan>();
                clans?.ForEach(c => c.Session = this.Session);
            }
            return clans;
        }

        /// <summary>
        /// Searches by matchmaking score without an offset. A score left null is passed on as null.
        /// </summary>
        public async Task<List<Clan>> SearchClansByMatchmakingScore(string category, int limit = ClanApi.BaseLimit, int? score = null, CancellationToken ct = default)
        {
            List<Clan> clans = new List<Clan>();

            using (var request = ClanApi.SearchClansByMatchmakingScore(this.Session, category, limit, score))
            {
                var response = await this.Session.JsonRequest(request, ct);
                var clansData = response.Token as JArray;

                if (ct.IsCancellationRequested)
                    return null;

                clans = clansData?.ToObject<List<Clan>>() ?? new List<Clan>();
                clans?.ForEach(c => c.Session = this.Session);
            }

            return clans;
        }

        /// <summary>
        /// Searches by recommendation score under the given filter. Here the token comes first and
        /// has no default.
        /// </summary>
        public async Task<List<Clan>> SearchClansByRecommendationScore(CancellationToken ct,
            string category,
            string filter,
            int limit = ClanApi.BaseLimit,
            int? score = null)
        {
            var clans = new List<Clan>();
            using (var request = ClanApi.SearchClansByRecommendationScore(this.Session, category, filter, limit, score))
            {
                var response = await this.Session.JsonRequest(request, ct);
                var clansData = response.Token as JArray;

                // As in the other searches, a cancellation after the reply returns null rather
                // than a list, so callers must check for null as well as for an empty list.
                if (ct.IsCancellationRequested)
                    return null;

                clans = clansData?.ToObject<List<Clan>>() ?? new List<Clan>();
                clans?.ForEach(c => c.Session = this.Session);
            }
            return clans;
        }
    }
}
