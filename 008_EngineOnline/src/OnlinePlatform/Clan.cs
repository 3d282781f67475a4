/*
 * Holds a client-side copy of a clan and sends its server operations through the attached Session,
 * which must be set before any request method is called. Most mutating calls follow the same path:
 * a ClanApi request, then PopulateClan on the returned JSON, then GetAllMembers, then Changed.
 * GetAllMembers refetches only when Members.Count differs from MemberCount, so every method that
 * touches either value keeps them in step or breaks them on purpose. Clan notifications travel as
 * wall posts whose message is a serialized ClanWallPostExtraFields, written by SendNotification
 * and read back by GetLastAlerts.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using static EngineOnline.OnlinePlatform.SocialApi;

namespace EngineOnline.OnlinePlatform
{
    public class Clan : ICustomProperties
    {
        [SerializeIgnore]
        public CustomProperties CustomProperties { get; protected set; } = new CustomProperties();

        [SerializeIgnore]
        public Session Session { get; internal set; } //weird... session is not populated by DTO.populate, so it must be done artificially...

        // Fulfilled by populate from /user
        [SerializeIgnore][JsonProperty(PropertyName = "edit_permissions")] public string     EditPermission { get; protected set; }
        [SerializeIgnore][JsonProperty(PropertyName = "recommendation_score")] public float RecommendationScore { get; protected set; }
        [SerializeIgnore][JsonProperty(PropertyName = "matchmaking_score")] public int      MatchmakingScore { get; protected set; }
        [SerializeIgnore][JsonProperty(PropertyName = "days_offline_before_demotion")] public int DaysOfflineBeforeDemotion { get; protected set; }
        [SerializeIgnore][JsonProperty(PropertyName = "recommendation_filter")] public string RecommendationFilter { get; protected set; }
        [SerializeIgnore][JsonProperty(PropertyName = "participations")] public List<string> Participations { get; protected set; }
        [SerializeIgnore][JsonProperty(PropertyName = "visibility")] public ClanVisibility  Visibility { get; protected set; }
        [SerializeIgnore][JsonProperty(PropertyName = "type")] public ClanType             Type { get; protected set; }

        [JsonProperty(PropertyName = "id")] public string              Id { get; protected set; }
        [JsonProperty(PropertyName = "name")] public string            Name { get; protected set; }
        [JsonProperty(PropertyName = "description")] public string     Description { get; set; }
        [JsonProperty(PropertyName = "category")] public string        Category { get; protected set; }
        [JsonProperty(PropertyName = "currency")] public int           Currency { get; set; }
        [JsonProperty(PropertyName = "score")] public long             Score { get; set; }
        [JsonProperty(PropertyName = "inventory")] public Dictionary<string, object> Inventory { get; set; }
        [JsonProperty(PropertyName = "avatar")] public string          AvatarUrl { get; set; }
        [JsonProperty(PropertyName = "member_count")] public int       MemberCount { get; protected set; }
        [JsonProperty(PropertyName = "member_limit", NullValueHandling = NullValueHandling.Ignore)] public int     MemberLimit { get; protected set; }
        [JsonProperty(PropertyName = "owner")] public ClanMember           Owner { get; protected set; }
        [JsonProperty(PropertyName = "owners")] public List<ClanMember>    Owners { get; protected set; }
        [JsonProperty(PropertyName = "members")] public List<ClanMember>   Members { get; protected set; }
        [JsonProperty(PropertyName = "membership")] public ClanMembership  Membership { get; set; }

        public Credential Caller { get; internal set; }

        /// <summary>
        /// Matches the caller by either Credential or FedId, because some members carry only one of
        /// them. Gives null when the caller is not in the loaded Members list.
        /// </summary>
        public ClanMember Me { get => Members.FirstOrDefault(m => m.Credential == Caller || m.FedId == Caller); }
        /// <summary>
        /// Checks only the Owners list as last populated or fetched by GetOwners, so it can be
        /// stale.
        /// </summary>
        public bool IsOwner(Credential credential) => Owners.Any(m => m.FedId == credential || m.Credential == credential);

        public async Task SendNotification(CancellationToken ct, ClanNotifictionType type, ClanMember receiver, ClanMember sender)
        {
            // The sender falls back to the member that matches the session's own credential. If
            // neither exists, nothing is posted.
            var fields = new ClanWallPostExtraFields { Type = type, Receiver = receiver, TriggeredBy = sender ?? GetMember(Session?.Credential) };

            if (fields.TriggeredBy == null)
            {
                return;
            }

            // Without a WallService or a clan Id, the call returns without posting and without
            // error.
            var wallService = Session?.GetService<WallService>();
            if (wallService != null && !string.IsNullOrEmpty(Id))
            {

                await wallService.PostOnWall(ct, WallObjectType.Groups,
                Id,
                JsonConvert.SerializeObject(fields),
                "en",
                WallActivityType.GamePost,
                true);

            }
        }

        public async Task<List<ClanWallPost>> GetLastAlerts(CancellationToken ct)
        {
            var clanWalls = new List<ClanWallPost>();

            var wallService = Session?.GetService<WallService>();
            if (wallService != null && !string.IsNullOrEmpty(Id))
            {
                // The wall is read from this clan's group wall, the same target SendNotification
                // posts to.
                var walls = await wallService.ViewWall(ct, WallObjectType.Groups, Id, null, null, 3);
                foreach (var wall in walls)
                {
                    ClanWallPostExtraFields fields = null;

                    try
                    {
                        // A post whose message is not this JSON shape leaves fields null, but the
                        // post is still returned below.
                        fields = JsonConvert.DeserializeObject<ClanWallPostExtraFields>(wall.Message);

                        // When the wall has no usable sender, one is rebuilt from the member
                        // recorded in the payload. A failure at this step is swallowed too, yet
                        // fields keeps its parsed value.
                        if ((wall.Sender == null || !wall.Sender.Credential.IsValid) && fields.TriggeredBy != null)
                        {
                            wall.Sender = new ChatUser() { Credential = fields.TriggeredBy.Credential, Nickname = fields.TriggeredBy.Name, AvatarUrl = fields.TriggeredBy.AvatarUrl };
                        }
                    }
                    catch
                    {

                    }

                    clanWalls.Add(new ClanWallPost { OriginalPost = wall, ExtraFields = fields });

                    fields = null;
                }
            }
            return clanWalls;
        }

        /// <summary>
        /// Starts with empty lists so Me, IsOwner, IsInClan and the cached-member helpers work
        /// before any population.
        /// </summary>
        internal Clan()
        {
            CustomProperties = new CustomProperties();
            Owners = new List<ClanMember>();
            Members = new List<ClanMember>();
        }

        public async Task UpdateClan(CancellationToken ct, string name = null, string category = "Clan", string description = null, int? clanMaxSize = null, ClanMembership membership = null, string avatarUrl = null, long? score = null, int? matchmakingScore = null, int? recommendationScore = null, string recommendationFilter = null, CustomProperties customParams = null)
        {
            // Parameters left null are passed through as null; the server reply is the updated
            // clan, and it is merged straight into this instance.
            using (var request = ClanApi.UpdateClan(Session, Id, name, category, description, clanMaxSize, membership, null, null, avatarUrl, score, matchmakingScore, recommendationScore, recommendationFilter, customParams))
            {
                var response = await Session.JsonRequest(request, ct);
                var data = response.Token as JObject;
                PopulateClan(data);
                await GetAllMembers(ct);
                Changed?.Invoke(this);
            }
        }

        public async Task DeleteClan(CancellationToken ct)
        {
            using (var request = ClanApi.DeleteClan(Session, Id))
            {
                await Session.JsonRequest(request, ct);
            }
        }

        public async Task InviteMember(CancellationToken ct, Credential memberToAdd)
        {
            using (var request = ClanApi.AddMember(Session, Id, memberToAdd, true))
            {
                var response = await Session.JsonRequest(request, ct);
                var data = response.Token as JObject;
                // Unlike the other calls, this reply wraps the clan under "group".
                PopulateClan(data.Value<JObject>("group"));
                await GetAllMembers(ct);
                Changed?.Invoke(this);
            }
        }

        public async Task<SocialRequestObject> AcceptPendingRequest(CancellationToken ct, Session ownerSession, string requestId)
        {
            // The request is built with this clan's Session when one is set, otherwise with
            // ownerSession, but it is always sent through ownerSession.
            using (var request = MakeChoiceOnPendingRequest(Session ?? ownerSession, RequestOperation.accept, requestId))
            {
                var response = await ownerSession.JsonRequest(request, ct);
                // With no response body, nothing is refreshed and null is returned.
                if (response?.Token != null)
                {
                    PopulateClan(response.Token.Value<JObject>("group"));
                    await GetAllMembers(ct);
                    Changed?.Invoke(this);
                    return response.Token.ToObject<SocialRequestObject>();
                }
                return null;
            }
        }

        public async Task<SocialRequestObject> DeclinePendingRequest(CancellationToken ct, Session ownerSession, string requestId)
        {
            // Rejection does not touch the local member list, so no refresh or Changed follows.
            using (var request = MakeChoiceOnPendingRequest(Session ?? ownerSession, RequestOperation.reject, requestId))
            {
                var response = await ownerSession.JsonRequest(request, ct);
                return response?.Token?.ToObject<SocialRequestObject>();
            }
        }

        public async Task DeleteMember(Credential memberToDelete, CancellationToken ct)
        {
            using (var request = ClanApi.DeleteMember(Session, Id, memberToDelete))
            {
                var response = await Session.JsonRequest(request, ct);
                var data = response.Token as JObject;
                PopulateClan(data);
                await GetAllMembers(ct);
                Changed?.Invoke(this);
            }
        }

        public async Task LeaveClan(CancellationToken ct)
        {
            using (var request = ClanApi.LeaveClan(Session, Id))
            {
                var response = await Session.JsonRequest(request, ct);
                var data = response.Token as JObject;
                PopulateClan(data);
                await GetAllMembers(ct);
                Changed?.Invoke(this);
            }
        }

        public void AddCachedMember(ClanMember member)
        {
            // Local only, with no request. Both Members and MemberCount change together so their
            // counts stay equal and GetAllMembers does not refetch. A null member or one already
            // present (matched by FedId) is ignored.
            if (member != null && !IsInClan(member.FedId))
            {
                Members.Add(member);
                MemberCount++;
                Changed?.Invoke(this);
            }
        }

        public void RemoveCachedMember(ClanMember member)
        {
            // The lookup is by FedId, so a null member or an unknown one leaves everything
            // unchanged.
            var searchedMember = GetMember(member?.FedId);
            if (searchedMember != null)
            {
                Members.Remove(searchedMember);
                MemberCount--;
                Changed?.Invoke(this);
            }
        }

        public async Task PromoteMemberToOwner(CancellationToken ct, ClanMember member, Session ownerSession)
        {
            await PromoteMemberToOwner(ct, member.Credential, ownerSession);
        }
        /// <summary>
        /// The server reply is merged into this clan, then members are reloaded if the counts
        /// differ.
        /// </summary>
        public async Task PromoteMemberToOwner(CancellationToken ct, Credential member, Session ownerSession)
        {
            using (var request = ClanApi.UpdateClan(ownerSession, Id, promoteToOwnerCredentials: new List<string> { member }))
            {
                var response = await Session.JsonRequest(request, ct);
                var data = response.Token as JObject;
                PopulateClan(data);
                await GetAllMembers(ct);
                Changed?.Invoke(this);
            }
        }

        public async Task DemoteOwnerToMember(CancellationToken ct, ClanMember member, Session ownerSession)
        {
            await DemoteOwnerToMember(ct, member.Credential, ownerSession);
        }

        public async Task DemoteOwnerToMember(CancellationToken ct, Credential owner, Session ownerSession)
        {
            using (var request = ClanApi.UpdateClan(ownerSession, Id, demoteFromOwnerCredentials: new List<string> { owner }))
            {
                var response = await Session.JsonRequest(request, ct);
                var data = response.Token as JObject;
                PopulateClan(data);
                await GetAllMembers(ct);
                Changed?.Invoke(this);
            }
        }


        public async Task<List<SocialRequestObject>> GetPendingRequests(Session ownerSession, CancellationToken ct)
        {
            List<SocialRequestObject> requests = await ownerSession.GetService<SocialService>()?.GetPendingRequests(RequestObjectType.MembershipApproval, null, null, ct);

            // Keeps only the membership-approval requests that belong to this clan, matched by
            // clan Id.
            return requests.Where(request => request.Clan?.Id == Id).ToList() ?? new List<SocialRequestObject>();
        }

        public async Task<List<SocialRequestObject>> GetSentPendingRequests(CancellationToken ct)
        {
            List<SocialRequestObject> requests = await Session.GetService<SocialService>()?.GetSentPendingRequests(RequestObjectType.MembershipApproval, null, null, ct);

            return requests.Where(request => request.Clan?.Id == Id).ToList() ?? new List<SocialRequestObject>();
        }

        public async Task GetAllMembers(CancellationToken ct)
        {
            // Example: with 5 members loaded and MemberCount 7 from the server, the list is
            // refetched and MemberCount becomes the fetched size. When the counts are equal,
            // nothing is requested.
            if (Members.Count != MemberCount)
            {
                // The page size is at least MemberLimit + 1 (51 for a limit of 50) and never below
                // BaseLimit, so one request returns the whole membership.
                using (var request = ClanApi.ListMembers(Session, Id, Math.Max(MemberLimit + 1, ClanApi.BaseLimit), ClanApi.BaseOffset, false))
                {
                    var response = await Session.JsonRequest(request, ct);
                    var membersJson = response.Token as JArray;
                    var members = membersJson.ToObject<List<ClanMember>>();
                    Members = members;
                    MemberCount = members.Count();
                }
            }
        }

        public async Task GetOwners(CancellationToken ct)
        {
            // The same listing call, with the final flag set to true; its result replaces Owners.
            using (var request = ClanApi.ListMembers(Session, Id, Math.Max(MemberLimit + 1, ClanApi.BaseLimit), ClanApi.BaseOffset, true))
            {
                var response = await Session.JsonRequest(request, ct);
                var ownersJson = response.Token as JArray;
                var owners = ownersJson.ToObject<List<ClanMember>>();
                Owners = owners;
            }
        }

        public async Task<JObject> GetConfiguration(CancellationToken ct)
        {
            using (var request = ClanApi.GetClanConfiguration(Session))
            {
                var response = await Session.JsonRequest(request, ct);
                return response.Token as JObject;

            }
        }

        public async Task UpdateConfiguration(CancellationToken ct, JObject config)
        {
            using (var request = ClanApi.UpdateClanConfiguration(Session, config))
            {
                await Session.JsonRequest(request, ct);
            }
        }

        public bool IsInClan(Credential? credentialOrFedId)
        {
            // A null Members list answers false rather than throwing.
            return Members?.Any(x => x.Credential == credentialOrFedId || x.FedId == credentialOrFedId) ?? false; // Credential can be null for some members
        }

        public ClanMember GetMember(Credential? credentialOrFedId)
        {
            return Members?.FirstOrDefault(x => x.Credential == credentialOrFedId || x.FedId == credentialOrFedId); // Credential can be null for some members
        }

        public async Task<ObjectResponse<T>> GetField<T>(CancellationToken ct, string fieldName, T defaultValue = default(T))
        {
            ObjectResponse<T> response = null;

            using (var request = ClanApi.GetClanField(Session, Id, fieldName))
            {
                try
                {
                    response = await Session.ObjectRequest<T>(request, ct);
                    // The single value goes through the same merge as a full clan reply, so a name
                    // starting with "_" also lands in CustomProperties.
                    UpdateField(fieldName, response.Value);

                    Changed?.Invoke(this);
                }
                catch (OnlineRequestFailedException ex)
                {
                    // A missing field (404) yields defaultValue. Any other request failure is
                    // swallowed and returns a null response.
                    if (ex.Response?.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        return new ObjectResponse<T>(defaultValue);
                    }
                }

                return response;
            }
        }

        public async Task SetField(string fieldName, object fieldValue, CancellationToken ct, EntityTagHeaderValue etag = null, bool loadMembers = true)
        {
            // The value is sent as its JSON text.
            using (var request = ClanApi.SetClanField(Session, Id, fieldName, JsonConvert.SerializeObject(fieldValue)))
            {
                // With an ETag the server applies the change only if the clan still matches that
                // version, through the If-Match header.
                if (etag != null)
                    request.Headers.IfMatch.Add(etag);

                var response = await Session.JsonRequest(request, ct);
                var data = response.Token as JObject;
                PopulateClan(data);
                // Passing loadMembers false resets MemberCount to the loaded list's size, so a
                // later GetAllMembers will not refetch either.
                if (loadMembers)
                    await GetAllMembers(ct);
                else
                    MemberCount = Members.Count;

                Changed?.Invoke(this);
            }
        }

        public async Task IncrementField(string fieldName, int incrementBy, CancellationToken ct, bool loadMembers = true)
        {
            using (var request = ClanApi.IncrementClanField(Session, Id, fieldName, incrementBy))
            {
                var response = await Session.JsonRequest(request, ct);
                var data = response.Token as JObject;
                PopulateClan(data);

                // Same member handling as SetField: reload if counts differ, or align MemberCount
                // to the loaded list.
                if (loadMembers)
                    await GetAllMembers(ct);
                else
                    MemberCount = Members.Count;

                Changed?.Invoke(this);
            }
        }

        public async Task DecrementField(string fieldName, int decrementBy, CancellationToken ct, bool loadMembers = true)
        {
            using (var request = ClanApi.DecrementClanField(Session, Id, fieldName, decrementBy))
            {
                var response = await Session.JsonRequest(request, ct);
                var data = response.Token as JObject;
                PopulateClan(data);

                // Same member handling as IncrementField.
                if (loadMembers)
                    await GetAllMembers(ct);
                else
                    MemberCount = Members.Count;

                Changed?.Invoke(this);
            }
        }

        public async Task UpdateMemberCustomFields(ClanMember member, CustomProperties newCustomProperties, CancellationToken ct)
        {
            var newProperties = member.CustomProperties;
            // New keys are added and existing keys are replaced; keys absent from
            // newCustomProperties keep their current values, and the merged set is what is sent.
            newCustomProperties.ForEach(x => newProperties.AddOrReplace(x.Key, x.Value));

            using (var request = ClanApi.MemberUpdateCustomFields(Session, Id, member.Credential, newProperties))
            {
                await Session.Federation.SendRequest(request, ct);
                // The member and Changed are updated only after the request finished without
                // throwing.
                member.CustomProperties = newProperties;
                Changed?.Invoke(this);
            }
        }

        private void PopulateClan(JObject data)
        {
            // Properties are populated from the JSON first; then every name starting with "_" is
            // also stored as a custom property. For example, {"_motto": "x"} sets
            // CustomProperties["_motto"] to "x".
            data.Populate(this);

            foreach (var property in data.Properties().Where(x => x.Name.StartsWith("_")))
            {
                CustomProperties.AddOrReplace(property.Name, property.Value.ToObject<object>());
            }
        }
        private void UpdateField(string fieldName, object fieldValue)
        {
            // Wraps one value as {fieldName: value} so it follows the same path as a full clan
            // reply.
            var data = new JObject(new JProperty(fieldName, fieldValue));
            PopulateClan(data);
        }

        public override int GetHashCode()
        {
            // The hash depends only on Id.
            return this.Id.GetHashCode();
        }

        public delegate void ChangedHandler(Clan sender);
        public event ChangedHandler Changed;
    }
}
