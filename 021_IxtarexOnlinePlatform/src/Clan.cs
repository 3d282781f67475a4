using Ixtarex.Collections;
using Ixtarex.OnlinePlatform.Helpers;
using Ixtarex.Util;
using Ixtarex.Logs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.OnlinePlatform;
using System.Net.Http.Headers;

namespace Ixtarex.OnlinePlatform
{
	/// <summary>
	/// Representation of a clan within the service.
	/// One cannot create or modify a Clan object manually, only through the provided APIs.
	/// </summary>
	public partial class Clan : ICustomProperties
	{
		public delegate void ChangedHandler(Clan sender);

		[SerializeIgnore]
		public Session Session { get; internal set; }

		[JsonProperty(PropertyName = "edit_permissions")]
		[SerializeIgnore]
		public string EditPermission { get; protected set; }
		[SerializeIgnore]
		[JsonProperty(PropertyName = "recommendation_score")]
		public float RecommendationScore { get; protected set; }
		[SerializeIgnore]
		[JsonProperty(PropertyName = "matchmaking_score")]
		public int MatchmakingScore { get; protected set; }
		[SerializeIgnore]
		[JsonProperty(PropertyName = "days_offline_before_demotion")]
		public int DaysOfflineBeforeDemotion { get; protected set; }
		[JsonProperty(PropertyName = "recommendation_filter")]
		[SerializeIgnore]
		public string RecommendationFilter { get; protected set; }

		[SerializeIgnore]
		[JsonProperty(PropertyName = "participations")]
		public List<string> Participations { get; protected set; }

		[JsonProperty(PropertyName = "visibility")]
		[SerializeIgnore]
		public ClanVisibility Visibility { get; protected set; }

		[SerializeIgnore]
		[JsonProperty(PropertyName = "type")]
		public ClanType Type { get; protected set; }

		[JsonProperty(PropertyName = "id")]
		public string Id { get; protected set; }
		[JsonProperty(PropertyName = "name")]
		public string Name { get; protected set; }
		[JsonProperty(PropertyName = "description")]
		public string Description { get; set; }
		[JsonProperty(PropertyName = "category")]
		public string Category { get; protected set; }
		[JsonProperty(PropertyName = "currency")]
		public int Currency { get; set; }

		[JsonProperty(PropertyName = "score")]
		public long Score { get; set; }
		[JsonProperty(PropertyName = "inventory")]
		public Dictionary<string, object> Inventory { get; set; }

		[JsonProperty(PropertyName = "avatar")]
		public string AvatarUrl { get; set; }
		[JsonProperty(PropertyName = "member_count")]
		public int MemberCount { get; protected set; }
		[JsonProperty(PropertyName = "member_limit", NullValueHandling = NullValueHandling.Ignore)]
		public int MemberLimit { get; protected set; }
		[JsonProperty(PropertyName = "owner")]
		public ClanMember Owner { get; protected set; }
		[JsonProperty(PropertyName = "owners")]
		public List<ClanMember> Owners { get; protected set; }
		[JsonProperty(PropertyName = "members")]
		public List<ClanMember> Members { get; protected set; }

		[JsonProperty(PropertyName = "membership")]
		public ClanMembership Membership { get; set; }

		/// <summary>
		/// This member is populate only when the current Clan-Object is obtained by a call
		/// of GetMyClan ()
		/// </summary>
		/// <returns>the current user's member object represented by Member object</returns>
		public Credential Caller { get; internal set; }

		/// <summary>
		/// Retrieves an instance of the ClanMember type for the current Session's user
		/// </summary>
		public ClanMember Me => Members.FirstOrDefault(x => x.Credential == Caller || x.FedId == Caller);

		/// <summary>
		/// Checks if the give user is an owner of this clan
		/// </summary>
		public bool IsOwner(Credential credential)
			=> Owners.Any(x => x.FedId == credential || x.Credential == credential);

		public event ChangedHandler Changed;

		public CustomProperties CustomProperties { get; protected set; } = new CustomProperties();
		
		/// <summary>
		/// CustomProperties, Owners and Members start empty so lookups work before the first server
		/// response.
		/// </summary>
		internal Clan()  // Only Deserializers or Internal Code should create new objects of this class
		{
			CustomProperties = new CustomProperties();
			Owners = new List<ClanMember>();
			Members = new List<ClanMember>();
		}

		/// <summary>
		/// Updates the clan's details
		/// You can disable creation of a new clan with the same name by specifying the unique option in clan service web settings
		/// </summary>
		/// <param name="name">new name, null to leave untouched. leave untouched if provided is same as the existing name</param>
		/// <param name="category">category name</param>
		/// <param name="description">new description, use empty string to erase</param>
		/// <param name="clanMaxSize">new clan size in number of members, must be greater than the current size, null to leave untouched</param>
		/// <param name="avatarUrl">clan avatar url</param>
		/// <param name="customParams">custom fields</param>
		public async Task UpdateClan(CancellationToken ct,
			string name = null,
			string category = "Clan",
			string description = null,
			int? clanMaxSize = null,
			ClanMembership membership = null,
			string avatarUrl = null,
			long? score = null,
			int? matchmakingScore = null,
			int? recommendationScore = null,
			string recommendationFilter = null,
			CustomProperties customParams = null)
		{
			using (var request = ClanApi.UpdateClan(Session, Id, name, category, description, clanMaxSize, membership, null,null, avatarUrl, score, matchmakingScore, recommendationScore, recommendationFilter, customParams))
			{
				var data = (await Session.JsonRequest(request, ct)).Token as JObject;
				PopulateClan(data);
				await GetAllMembers(ct);
				Changed?.Invoke(this);
			}
		}

		/// <summary>
		/// delete clan
		/// </summary>
		public async Task DeleteClan(CancellationToken ct)
		{
			using (var request = ClanApi.DeleteClan(Session, Id))
			{
				await Session.JsonRequest(request, ct);
			}
		}

		/// <summary>
		/// invite member to be a clan
		/// </summary>
		public async Task InviteMember(CancellationToken ct, Credential memberToAdd)
		{
			using (var request = ClanApi.AddMember(Session, Id, memberToAdd, isInviting: true))
			{
				var data = (await Session.JsonRequest(request, ct)).Token as JObject;
				PopulateClan(data.Value<JObject>("group"));
				await GetAllMembers(ct);
				Changed?.Invoke(this);
			}
		}

		/// <summary>
		/// Method to accept a pending request received by a user - i.e. the user accept to enter a clan ;
		/// </summary>
		public async Task<SocialRequestObject> AcceptPendingRequest(CancellationToken ct, Session ownerSession, string requestId)
		{
			using (var request = SocialApi.MakeChoiceOnPendingRequest(Session, SocialApi.RequestOperation.accept, requestId))
			{
				var response = await ownerSession.JsonRequest(request, ct);
				if (response?.Token != null)
				{
					PopulateClan(response.Token.Value<JObject>("group"));
					await GetAllMembers(ct);
					Changed?.Invoke(this);
					return response.Token.ToObject<SocialRequestObject>();
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Method to decline a pending request received by a user - i.e. the user don't want anymore to enter to join the clan ;
		/// </summary>
		public async Task<SocialRequestObject> DeclinePendingRequest(CancellationToken ct, Session ownerSession, string requestId)
		{
			using (var request = SocialApi.MakeChoiceOnPendingRequest(Session, SocialApi.RequestOperation.reject, requestId))
			{
				return (await ownerSession.JsonRequest(request, ct))?.Token?.ToObject<SocialRequestObject>();
			}
		}

		/// <summary>
		/// remove a member from the clan
		/// </summary>
		public async Task DeleteMember(Credential memberToDelete, CancellationToken ct)
		{
			using (var request = ClanApi.DeleteMember(Session, Id, memberToDelete))
			{
				var data = (await Session.JsonRequest(request, ct)).Token as JObject;
				PopulateClan(data);
				await GetAllMembers(ct);
				Changed?.Invoke(this);
			}
		}

		/// <summary>
		/// leave the current clan
		/// </summary>
		public async Task LeaveClan(CancellationToken ct)
		{
			using (var request = ClanApi.LeaveClan(Session, this.Id))
			{
				var data = (await Session.JsonRequest(request, ct)).Token as JObject;
				PopulateClan(data);
				await GetAllMembers(ct);
				Changed?.Invoke(this);
			}
		}

		/// <summary>
		/// Add a member to the clan
		/// This method allows the developer to manually add members to the clan without sending and accepting an invitation
		/// </summary>
		public void AddCachedMember(ClanMember member)
		{
			// A member without a FedId, or one whose FedId is already listed, is not added. This
			// keeps MemberCount matching the list.
			if (member == null || IsInClan(member.FedId))
				return;

			Members.Add(member);
			MemberCount++;
			Changed?.Invoke(this);
		}

		/// <summary>
		/// Remove a member to the clan
		/// This method allows the developer to manually remove members to the clan without sending and accepting an invitation
		/// </summary>
		public void RemoveCachedMember(ClanMember member)
		{
			var memberToRemove = GetMember(member?.FedId);
			if (memberToRemove != null)
			{
				Members.Remove(memberToRemove);
				// Both the list and the count go down together, so GetAllMembers keeps skipping
				// its refetch.
				MemberCount--;
				Changed?.Invoke(this);
			}
		}

		/// <summary>
		/// From a Member to an Owner clan role
		/// </summary>
		public async Task PromoteMemberToOwner(CancellationToken ct, ClanMember member, Session ownerSession)
			=> await PromoteMemberToOwner(ct, member.Credential, ownerSession);

		/// <summary>
		/// From a Member to an Owner clan role
		/// </summary>
		public async Task PromoteMemberToOwner(CancellationToken ct, Credential member, Session ownerSession)
		{
			// A list holding one credential in this slot asks the server to promote that member.
			// DemoteOwnerToMember passes it in the next slot instead.
			using (var request = ClanApi.UpdateClan(ownerSession, Id, null, null, null, null, null, null, null, null, null, null, null, null, null, new List<string>() { member }, null))
			{
				// The request is built for ownerSession but is sent through this clan's Session.
				var data = (await Session.JsonRequest(request, ct)).Token as JObject;
				PopulateClan(data);
				await GetAllMembers(ct);
				Changed?.Invoke(this);
			}
		}

		/// <summary>
		/// From an Owner to a Member clan role
		/// </summary>
		public async Task DemoteOwnerToMember(CancellationToken ct, ClanMember member, Session ownerSession)
			=> await DemoteOwnerToMember(ct, member.Credential, ownerSession);

		/// <summary>
		/// From an Owner to a Member clan role
		/// </summary>
		public async Task DemoteOwnerToMember(CancellationToken ct, Credential owner, Session ownerSession)
		{
			using (var request = ClanApi.UpdateClan(ownerSession, Id, null, null, null, null, null, null, null, null, null, null, null, null, null, null, new List<string>() { owner }))
			{
				var data = (await Session.JsonRequest(request, ct)).Token as JObject;
				PopulateClan(data);
				await GetAllMembers(ct);
				Changed?.Invoke(this);
			}
		}

		/// <summary>
		/// gets the list of current clan's membership requests
		/// </summary>
		public async Task<List<SocialRequestObject>> GetPendingRequests(Session ownerSession, CancellationToken ct)
		{
			SocialService socialService = ownerSession.GetService<SocialService>();
			List<SocialRequestObject> pendingRequestObjects = await socialService?.GetPendingRequests(RequestObjectType.MembershipApproval, ct: ct);

			// Only requests for this clan are kept, because the service returns membership
			// requests for every clan.
			return pendingRequestObjects.Where(request => request.Clan?.Id == Id).ToList() ?? new List<SocialRequestObject>();
		}

		/// <summary>
		/// gets the list of current session's user's membership requests sent to clans
		/// </summary>
		public async Task<List<SocialRequestObject>> GetSentPendingRequests(CancellationToken ct)
		{
			var socialService = Session.GetService<SocialService>();
			var pendingSentRequestObjects = await socialService?.GetSentPendingRequests(RequestObjectType.MembershipApproval, ct: ct);

			return pendingSentRequestObjects.Where(request => request.Clan?.Id == Id).ToList() ?? new List<SocialRequestObject>();
		}

		/// <summary>
		/// gets all members currently listed in the clan
		/// </summary>
		public async Task GetAllMembers(CancellationToken ct)
		{
			// The list is only fetched again when the cached count differs from MemberCount.
			// Callers that change MemberCount themselves rely on this check.
			if (Members.Count != MemberCount)
			{
				// Page size is the member limit plus one, with a floor of 100. For example, a
				// limit of 50 gives 100 and a limit of 250 gives 251, so one page holds the whole
				// clan.
				using (var request = ClanApi.ListMembers(Session, Id, Math.Max(MemberLimit + 1, 100), 0))
				{
					var members = ((JArray)(await Session.JsonRequest(request, ct)).Token).ToObject<List<ClanMember>>();
					Members = members;
					// MemberCount is reset to the fetched size, so the next call skips the request
					// until the two differ again.
					MemberCount = members.Count;
				}
			}
		}

		/// <summary>
		/// gets the list of the current clan's owners
		/// </summary>
		public async Task GetOwners(CancellationToken ct)
		{
			using (var request = ClanApi.ListMembers(Session, Id, Math.Max(MemberLimit + 1, 100), 0, true))
			{
				var owners = ((JArray)(await Session.JsonRequest(request, ct)).Token).ToObject<List<ClanMember>>();
				Owners = owners;
			}
		}

		/// <summary>
		/// gets the clan's configuration on the server side
		/// </summary>
		public async Task<JObject> GetConfiguration(CancellationToken ct)
		{
			using (var request = ClanApi.GetClanConfiguration(Session))
				return (await Session.JsonRequest(request, ct)).Token as JObject;
		}

		/// <summary>
		/// udpates the clan's configuration on the server side
		/// </summary>
		public async Task UpdateConfiguration(CancellationToken ct, JObject config)
		{
			using (var request = ClanApi.UpdateClanConfiguration(Session, config))
			{
				await Session.JsonRequest(request, ct);
			}
		}

		public bool IsInClan(Credential? credentialOrFedId)
		{
			// A null argument becomes a null id, which only matches members whose credential or
			// FedId is also null.
			string id = credentialOrFedId.HasValue ? (string)credentialOrFedId.Value : null;
			// Matches on either credential or FedId, so a member known by only one of them is
			// still found.
			return Members?.Any(x => (string)x.Credential == id || (string)x.FedId == id) ?? false;
		}

		/// <summary>
		/// Returns a clan member by either User credential or FedId
		/// </summary>
		/// <param name="credentialOrFedId">Can be Null!</param>
		/// <returns>Member if in clan, Null otherwise.</returns>
		public ClanMember GetMember(Credential? credentialOrFedId)
		{
			string id = credentialOrFedId.HasValue ? (string)credentialOrFedId.Value : null;
			return Members?.FirstOrDefault(x => (string)x.Credential == id || (string)x.FedId == id);
		}

		/// <summary>
		/// Returns clan field Value as object.
		/// </summary>
		/// <returns>server side constructed object</returns>
		public async Task<ObjectResponse<T>> GetField<T>(CancellationToken ct, string fieldName, T defaultValue)
		{
			ObjectResponse<T> response = null;
			using (var request = ClanApi.GetClanField(Session, this.Id, fieldName))
			{
				try
				{
					// The fetched value is written back onto the clan through the same path as a
					// server response. A field starting with "_" also lands in CustomProperties.
					response = await Session.ObjectRequest<T>(request, ct);
					UpdateField(fieldName, response.Value);
					Changed?.Invoke(this);
				}
				catch (OnlineRequestFailedException e)
				{
					// A missing field is not an error. The caller's default comes back instead.
					if (e.Response?.StatusCode == HttpStatusCode.NotFound)
					{
						Log.Warning($"Clan field \"{fieldName}\" does not exists");
						return new ObjectResponse<T>(defaultValue);
					}
					Log.Error("GetField Error", Tag: "Clan", e: e);
				}
			}

			// Any other request failure is logged and ends up here as null.
			return response;
		}


		/// <summary>
		/// Updates a general clan field.
		/// Note you should not use this method unless you encounter specific business requirements.Provided fieldValue them to the same format that will be expected by the
		/// objects that will serialize the response;
		/// </summary>
		/// <param name="fieldName">Name of the field or path to field (comma separated)</param>
		/// <param name="fieldValue">Value of field. Note that this value will be serialized as JSON</param>
		/// <param name="etag">Specify if you need consistency</param>
		public async Task SetField(string fieldName, object fieldValue, CancellationToken ct, EntityTagHeaderValue etag = null, bool loadMembers = true)
		{
			using (var request = ClanApi.SetClanField(Session, this.Id, fieldName, JsonConvert.SerializeObject(fieldValue)))
			{
				// With an etag, the write only succeeds if the server copy still matches it.
				if (etag != null)
				{
					request.Headers.IfMatch.Add(etag);
				}

				var data = (await Session.JsonRequest(request, ct)).Token as JObject;
				PopulateClan(data);

				if (loadMembers)
				{
					await GetAllMembers(ct);
				}
				else
				{
					// Setting MemberCount to the cached list size makes a later GetAllMembers skip
					// its request.
					MemberCount = Members.Count;
				}

				Changed?.Invoke(this);
			}
		}

		/// <summary>
		/// Increments declared value for given field, in order to update these new values, GetField method need to be called.
		/// </summary>
		/// <param name="incrementBy">How much should be incremented. (note that if type is not numeric operation will not succeed)</param>
		public async Task IncrementField(string fieldName, int incrementBy, CancellationToken ct, bool loadMembers = true)
		{
			using (var request = ClanApi.IncrementClanField(Session, this.Id, fieldName, incrementBy))
			{
				var data = (await Session.JsonRequest(request, ct)).Token as JObject;
				PopulateClan(data);

				if (loadMembers)
				{
					await GetAllMembers(ct);
				}
				else
				{
					MemberCount = Members.Count;
				}

				Changed?.Invoke(this);
			}
		}

		/// <summary>
		/// Decrements declared value for given field, in order to update these new values, GetField method need to be called.
		/// </summary>
		/// <param name="fieldName">Name of the field or path to field (comma separated)</param>
		/// <param name="decrementBy">How much should be decremented. (note that if type is not numeric operation will not succeed)</param>
		public async Task DecrementField(string fieldName, int decrementBy, CancellationToken ct, bool loadMembers = true)
		{
			using (var request = ClanApi.DecrementClanField(Session, this.Id, fieldName, decrementBy))
			{
				var data = (await Session.JsonRequest(request, ct)).Token as JObject;
				PopulateClan(data);

				if (loadMembers)
				{
					await GetAllMembers(ct);
				}
				else
				{
					MemberCount = Members.Count;
				}

				Changed?.Invoke(this);
			}
		}

		public async Task UpdateMemberCustomFields(ClanMember member, CustomProperties newCustomProperties, CancellationToken ct)
		{
			// This is the member's own property object, so it is changed in place even if the
			// request then fails.
			var newProperties = member.CustomProperties;
			newCustomProperties.ForEach(x => newProperties.AddOrReplace(x.Key, x.Value));

			using (var request = ClanApi.MemberUpdateCustomFields(Session, this.Id, member.Credential, newProperties))
			{
				// Sent through Federation, and the response body is not read back into the clan.
				await Session.Federation.SendRequest(request, ct);
				member.CustomProperties = newProperties;
				Changed?.Invoke(this);
			}
		}

		private void PopulateClan(JObject data)
		{
			// Only properties present in data are overwritten, and the rest of the clan keeps its
			// values.
			data.Populate(this);

			// Fields whose names start with "_" are dynamic clan fields. They are copied into
			// CustomProperties and never removed from it.
			foreach (var customProperty in data.Properties().Where(x => x.Name.StartsWith("_")))   //include dynamic clan fields
				CustomProperties.AddOrReplace(customProperty.Name, customProperty.Value.ToObject<object>());
		}

		private void UpdateField(string fieldName, object fieldValue)
		{
			// Wrapping the value as a one-property object lets it go through the same mapping as a
			// server response.
			var data = new JObject(new JProperty(fieldName, fieldValue));
			PopulateClan(data);
		}

		public override int GetHashCode()
		{
			// Throws if Id is null, so it needs a clan that came from the server.
			return Id.GetHashCode();
		}
	}
}
