using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net.Http;

namespace EngineOnline.OnlinePlatform
{
	/// <summary>
	/// A string-backed membership rule. Equality is by value, so a converted "open" equals
	/// ClanMembership.Open.
	/// </summary>
	public class ClanMembership
	{
		/// <summary>
		/// The rule for adding members to the clan
		/// </summary>
		[JsonProperty(PropertyName = "membership")]
		public string Membership { get; private set; }

		private ClanMembership() { }
		private ClanMembership(string membership) { Membership = membership; }

		public static implicit operator string(ClanMembership clanMembership) { return clanMembership.Membership; }
		public static implicit operator ClanMembership(string clanMembership) { return new ClanMembership(clanMembership); }
		public override string ToString() { return Membership; }
        /// <summary>
        /// Null-safe value equality: two nulls are equal, and null never equals an instance with a
        /// non-null value.
        /// </summary>
        public static bool operator ==(ClanMembership a, ClanMembership b) { return a?.Membership == b?.Membership; }
        public static bool operator !=(ClanMembership a, ClanMembership b) { return !(a == b); }
        /// <summary>
        /// "as" yields null for other types, so this compares against null and is true only when
        /// this instance's Membership is also null.
        /// </summary>
        public override bool Equals(object o) { return o as ClanMembership == this; }
        /// <summary>
        /// Throws when Membership is null, which can happen when an instance is built from a null
        /// string.
        /// </summary>
        public override int GetHashCode() { return this.Membership.GetHashCode(); }

        public static ClanMembership Open = new ClanMembership("open");
		public static ClanMembership OwnerApproved = new ClanMembership("owner_approved");
	}

	public class ClanType
	{
        /// <summary>
        /// The type of the clan
        /// </summary>
        [JsonProperty(PropertyName = "type")]
		public string Type { get; private set; }

		private ClanType() { }
		private ClanType(string type) { Type = type; }

		public static implicit operator string(ClanType clanType) { return clanType.Type; }
		public static implicit operator ClanType(string clanType) { return new ClanType(clanType); }
		public override string ToString() { return Type; }
        /// <summary>
        /// Same value-equality rules as ClanMembership.
        /// </summary>
        public static bool operator ==(ClanType a, ClanType b) { return a?.Type == b?.Type; }
        public static bool operator !=(ClanType a, ClanType b) { return !(a == b); }
        public override bool Equals(object o) { return o as ClanType == this; }
        /// <summary>
        /// Throws when Type is null.
        /// </summary>
        public override int GetHashCode() { return this.Type.GetHashCode(); }

        public static ClanType Group = new ClanType("group");
		public static ClanType Clan = new ClanType("clan");
	}

	public class ClanVisibility
	{
        /// <summary>
        /// The visibility of the clan
        /// </summary>
        [JsonProperty(PropertyName = "visibility")]
		public string Visibility { get; private set; }

		private ClanVisibility() { }
		private ClanVisibility(string visibility) { Visibility = visibility; }

		public static implicit operator string(ClanVisibility clanVisibility) { return clanVisibility.Visibility; }
		public static implicit operator ClanVisibility(string clanVisibility) { return new ClanVisibility(clanVisibility); }
		public override string ToString() { return Visibility; }
        /// <summary>
        /// Same value-equality rules as ClanMembership.
        /// </summary>
        public static bool operator ==(ClanVisibility a, ClanVisibility b) { return a?.Visibility == b?.Visibility; }
        public static bool operator !=(ClanVisibility a, ClanVisibility b) { return !(a == b); }
        public override bool Equals(object o) { return o as ClanVisibility == this; }
        /// <summary>
        /// Throws when Visibility is null.
        /// </summary>
        public override int GetHashCode() { return this.Visibility.GetHashCode(); }

        public static ClanVisibility Open = new ClanVisibility("open");
		public static ClanVisibility Owner = new ClanVisibility("owner");
		public static ClanVisibility Member = new ClanVisibility("member");
		public static ClanVisibility Restricted = new ClanVisibility("restricted");
	}

    /// <summary>
    /// Provides wrappers for the Clan consumer API endpoints
    /// </summary>
    public static class ClanApi
    {
        /// <summary>
        /// Clan pagination parameters constants
        /// </summary>
        public const int BaseOffset = 0, BaseLimit = 100;

        /// <summary>
        /// Creates a clan. Optional parameters will be set with default values by the backend.
        /// </summary>
        /// <param name="session">The session object containing Oauth token</param>
        /// <param name="clanName">The name of the clan (minimum 4 characters and maximum 30)</param>
        /// <param name="clanCategory">The category of the clan. Default: "Clan"</param>
        /// <param name="clanDescription">The description of the clan</param>
        /// <param name="clanMaxSize">The maximum allowed number of members</param>
        /// <param name="clanMembership">Indicates the rule for adding members to this clan (values: open/owner_approved). Default: "owner_approved"</param>
        /// <param name="clanType">Indicates the type of the clan (values: group/clan). Default: "clan"</param>
        /// <param name="clanVisibility">Indicates whether the clan is visible to non-members (values: open/owner/member/restricted). Default: "member"</param>
        /// <param name="clanAvatarUrl">The avatar (image) URL fot the clan</param>
        /// <param name="score">The score for the clan</param>
        /// <param name="matchmakingScore">The matchmaking score for the clan</param>
        /// <param name="recommendationScore">The recommendation score for the clan</param>
        /// <param name="recommendationFilter">The recommendation filter used for the clan</param>
        /// <param name="customParams">Custom optional parameters</param>
        /// <returns>The request message</returns>
        public static FedRequestMessage CreateClan(Session session, string clanName, string clanCategory = "Clan", string clanDescription = null, int? clanMaxSize = null, ClanMembership clanMembership = null, ClanType clanType = null, ClanVisibility clanVisibility = null, string clanAvatarUrl = null, int? score = null, int? matchmakingScore = null, int? recommendationScore = null, string recommendationFilter = null, CustomProperties customParams = null, string clanID = null)
        {
			// No leading slash here, unlike the "/groups/config" paths further down.
			var path = "groups";

            var request = new FedRequestMessage(OnlineService.Social, path, session, "social_group");
            request.Method = HttpMethod.Post;
            request.Parameters["name"] = clanName;
            request.Parameters["category"] = clanCategory;
            // Set with the indexer, so "group_id" is present even when clanID is null, unlike the
            // TryAdd fields.
            request.Parameters["group_id"] = clanID;
            request.Parameters.TryAdd("description", clanDescription);
            request.Parameters.TryAdd("member_limit", clanMaxSize);
            // On create, these three are always sent, with defaults owner_approved, clan and
            // member when not given.
            request.Parameters["membership"] = clanMembership?.Membership ?? ClanMembership.OwnerApproved.Membership;
            request.Parameters["type"] = clanType?.Type ?? ClanType.Clan.Type;
            request.Parameters["visibility"] = clanVisibility?.Visibility ?? ClanVisibility.Member.Visibility;
            request.Parameters.TryAdd("avatar", clanAvatarUrl);
            request.Parameters.TryAdd("score", score);
            request.Parameters.TryAdd("matchmaking_score", matchmakingScore);
            request.Parameters.TryAdd("recommendation_score", recommendationScore);
            request.Parameters.TryAdd("recommendation_filter", recommendationFilter);
            // Custom fields go through JsonInterpretedConverter, and the same thing is done in
            // UpdateClan and MemberUpdateCustomFields.
            request.Parameters.AddCustomFields(customParams, true, new JsonInterpretedConverter());

            return request;
        }

        /// <summary>
        /// Updates the remote settings of a clan. Set a given parameter to null to reset it to default value by the backend or to the prior value. <br />
        /// Based on which parameters are set to null there will be different (default) semantics: <br />
        /// - For clanName, clanCategory, clanDescription, clanVisibility - if the parameter is null it will remain unchanged. <br />
        /// - For all the rest of parameters - if the parameter is null then it will be reset to its default value.
        /// All custom parameters are set if customParams is not null.
        /// </summary>
        /// <param name="session">The session object containing Oauth token</param>
        /// <param name="clanId">The id of the clan to be updated</param>
        /// <param name="clanName">The name of the clan</param>
        /// <param name="clanCategory">The category of the clan. Default: "Clan"</param>
        /// <param name="clanDescription">The description of the clan</param>
        /// <param name="clanMaxSize">The maximum allowed number of members</param>
        /// <param name="clanMembership">Indicates the rule for adding members to this clan (values: open/owner_approved). Default: "owner_approved"</param>
        /// <param name="clanType">Indicates the type of the clan (values: group/clan). Default: "clan"</param>
        /// <param name="clanVisibility">Indicates whether the clan is visible to non-members (values: open/owner). Default: "owner"</param>
        /// <param name="clanAvatarUrl">The avatar (image) URL fot the clan</param>
        /// <param name="clanScore">The score for the clan</param>
        /// <param name="matchmakingScore">The matchmaking score for the clan</param>
        /// <param name="recommendationScore">The recommendation score for the clan</param>
        /// <param name="recommendationFilter">The recommendation filter used for the clan</param>
        /// <param name="customParams">Custom optional parameters</param>
        /// <param name="promoteToOwnerCredentials">List of clan credentials that will be promoted to owners (optional)</param>
        /// <param name="demoteFromOwnerCredentials">List of clan credentials that will be demoted to members (optional)</param>
        /// <returns>The request message</returns>
        public static FedRequestMessage UpdateClan(Session session, string clanId = null, string clanName = null, string clanCategory = null, string clanDescription = null, int? clanMaxSize = null, ClanMembership clanMembership = null, ClanType clanType = null, ClanVisibility clanVisibility = null, string clanAvatarUrl = null, long? clanScore = null, int? matchmakingScore = null, int? recommendationScore = null, string recommendationFilter = null, CustomProperties customParams = null, IEnumerable<string> promoteToOwnerCredentials = null, IEnumerable<string> demoteFromOwnerCredentials = null)
        {
            // With clanId left at its default of null, the path becomes "groups/".
            var path = $"groups/{clanId}";

            // Needs both the "social_group" and "social_admin" scopes, given as one
            // space-separated string.
            var request = new FedRequestMessage(OnlineService.Social, path, session, "social_group social_admin");
            request.Method = HttpMethod.Post;
            // Every field uses TryAdd, so anything left null is not sent at all. Its reset or
            // keep-as-is behavior is decided by the backend.
            request.Parameters.TryAdd("name", clanName);
            request.Parameters.TryAdd("category", clanCategory);
            request.Parameters.TryAdd("description", clanDescription);
            request.Parameters.TryAdd("member_limit", clanMaxSize);
            request.Parameters.TryAdd("membership", clanMembership?.Membership);
            request.Parameters.TryAdd("type", clanType?.Type);
            request.Parameters.TryAdd("visibility", clanVisibility?.Visibility);
            request.Parameters.TryAdd("avatar", clanAvatarUrl);
            // A long here, while CreateClan takes an int score.
            request.Parameters.TryAdd("score", clanScore);
            request.Parameters.TryAdd("matchmaking_score", matchmakingScore);
            request.Parameters.TryAdd("recommendation_score", recommendationScore);
            request.Parameters.TryAdd("recommendation_filter", recommendationFilter);
            request.Parameters.AddCustomFields(customParams, true, new JsonInterpretedConverter());
            // The credential lists are passed as the enumerables themselves. How they are
            // serialized is left to the parameter collection.
            request.Parameters.TryAdd("promote_owners", promoteToOwnerCredentials);
            request.Parameters.TryAdd("demote_owners", demoteFromOwnerCredentials);

            return request;
        }

        /// <summary>
        /// Deletes the information about the clan. This operation can be done by the owners of the clan or clan administrators.
        /// </summary>
        /// <param name="session">The session object containing Oauth token</param>
        /// <param name="clanId">The id of the clan with to be deleted</param>
        /// <returns>The request message</returns>
        public static FedRequestMessage DeleteClan(Session session, string clanId)
        {
            var path = $"groups/{clanId}/delete";

            // Same path as DeleteClanAsAdmin. Only the requested scopes differ.
            var request = new FedRequestMessage(OnlineService.Social, path, session, "social");
            request.Method = HttpMethod.Post;

            return request;
        }

        /// <summary>
        /// Deletes the information about the clan. This operation can be done by clan administrators (Kairos admins only).
        /// </summary>
        /// <param name="session">The session object containing Oauth token</param>
        /// <param name="clanId">The id of the clan with to be deleted</param>
        /// <returns>The request message</returns>
        public static FedRequestMessage DeleteClanAsAdmin(Session session, string clanId)
        {
            var path = $"groups/{clanId}/delete";

            // Four scopes, one of which is social_admin, are requested as one space-separated
            // string.
            var request = new FedRequestMessage(OnlineService.Social, path, session, "social social_admin social_clan social_group");
            request.Method = HttpMethod.Post;

            return request;
        }

        /// <summary>
        /// Creates a clan on the base of an existing group. This operation request is using HTTP POST method.
        /// This function can be called only if the group that we want to convert is created with category = "". <br />
        /// After a successful conversion the value of category should be non-empty so that the new clan can be visible to the consumers.
        /// </summary>
        /// <param name="session">The session object containing Oauth token</param>
        /// <param name="clanId">the ID of group that has to be transformed into a clan</param>
        /// <param name="clanCategory">the category defined for the clan</param>
        /// <param name="currency">amount of currency the clan has (optional)</param>
        /// <param name="score">the score of the clan (optional)</param>
        /// <param name="inventory">the inventory of the clan (array [key -> item_id, value - > qty]) (optional)</param>
        /// <param name="matchmakingScore">the matchmaking score of the clan (optional)</param>
        /// <param name="recommendationScore">the recommendation score of the clan (optional)</param>
        /// <param name="recommendationFilter">configured filter for the recommendation score (optional)</param>
        /// <param name="daysOfflineBeforeAutomaticDemotion">number of days of offline status before automatic demotion of clan owners (optional)</param>
        /// <returns>The request message</returns>
        public static FedRequestMessage TransformGroupToClan(Session session, string clanId, string clanCategory, int? currency = null, int? score = null, Dictionary<string, object> inventory = null, int? matchmakingScore = null, int? recommendationScore = null, string recommendationFilter = null, int? daysOfflineBeforeAutomaticDemotion = null)
        {
            var path = $"groups/{clanId}/to_clan";

            var request = new FedRequestMessage(OnlineService.Social, path, session, "social_group");
            request.Method = HttpMethod.Post;
            // Category is always set, because the conversion depends on a non-empty category
            // afterward.
            request.Parameters["category"] = clanCategory;
            request.Parameters.TryAdd("currency", currency);
            request.Parameters.TryAdd("score", score);
            request.Parameters.TryAdd("inventory", inventory);
            request.Parameters.TryAdd("matchmaking_score", matchmakingScore);
            request.Parameters.TryAdd("recommendation_score", recommendationScore);
            request.Parameters.TryAdd("recommendation_filter", recommendationFilter);
            request.Parameters.TryAdd("days_offline_before_demotion", daysOfflineBeforeAutomaticDemotion);

            return request;
        }

        /// <summary>
        /// Returns the information about the clan specified by "clanId".
        /// </summary>
        /// <param name="session">The session object</param>
        /// <param name="clanId">The id of the clan to be shown</param>
        /// <returns>The request message</returns>
        public static FedRequestMessage ShowClan(Session session, string clanId)
        {
            var path = $"groups/{clanId}";

            var request = new FedRequestMessage(OnlineService.Social, path, session, "social");
            request.Method = HttpMethod.Get;

            return request;
        }

        /// <summary>
        /// Returns the clan configuration
        /// </summary>
        /// <param name="session">The session object</param>
        /// <returns>The request message</returns>
        public static FedRequestMessage GetClanConfiguration(Session session)
        {
            // Leading slash, unlike most clan paths, and it needs the social_admin scope.
            var path = "/groups/config";

            var request = new FedRequestMessage(OnlineService.Social, path, session, "social_admin");
            request.Method = HttpMethod.Get;

            return request;
        }

        /// <summary>
        /// Updates the clan configuration
        /// </summary>
        /// <param name="session">The session object</param>
        /// <param name="config">The configuration to be set to the clan</param>
        /// <returns>The request message</returns>
        public static FedRequestMessage UpdateClanConfiguration(Session session, JObject config)
        {
            var path = "/groups/config";

            var request = new FedRequestMessage(OnlineService.Social, path, session, "social_admin");
            request.Method = HttpMethod.Post;
            // A null config is left out, which sends a request with no configuration.
            request.Parameters.TryAdd("configuration", config);

            return request;
        }

        /// <summary>
        /// Returns the specified field of the clan specified by "clanId".
        /// </summary>
        /// <param name="session">The session object containing Oauth token</param>
        /// <param name="clanId">The id of the clan with the field we want to be displayed</param>
        /// <param name="clanField">The name of the field to be read</param>
        /// <returns>The request message</returns>
        public static FedRequestMessage GetClanField(Session session, string clanId, string clanField)
        {
            var path = $"groups/{clanId}/fields/{clanField}";

            var request = new FedRequestMessage(OnlineService.Social, path, session, "social");
            request.Method = HttpMethod.Get;

            return request;
        }

        /// <summary>
        /// Sets the specified field of the clan specified by "clanId".
        /// </summary>
        /// <param name="session">The session object containing Oauth token</param>
        /// <param name="clanId">The id of the clan with the field we want to be set</param>
        /// <param name="clanField">The name of the field to be written. Naming rule: s(string), i(integer), b(boolean), a(array), o(object), f(file)</param>
        /// <param name="clanFieldValue">The value of the field to be read</param>
        /// <returns>The request message</returns>
        public static FedRequestMessage SetClanField(Session session, string clanId, string clanField, string clanFieldValue)
        {
            var path = $"groups/{clanId}/fields/{clanField}";

            var request = new FedRequestMessage(OnlineService.Social, path, session, "social");
            request.Method = HttpMethod.Post;
            // Calling ToString on a string changes nothing, but a null value throws here before
            // the request is built.
            request.Parameters["object"] = clanFieldValue.ToString();

            return request;
        }

        /// <summary>
        /// Increments the specified (integer) field of the clan specified by "clanId". If the field does not exist it will be set at the increment value. If the field is not of integer value then an error will be thrown.
        /// </summary>
        /// <param name="session">The session object containing Oauth token</param>
        /// <param name="clanId">The id of the clan with the field we want to be incremented</param>
        /// <param name="clanField">The name of the field to be incremented</param>
        /// <param name="clanFieldIncrementBy">The value to increment by</param>
        /// <returns>The request message</returns>
        public static FedRequestMessage IncrementClanField(Session session, string clanId, string clanField, int clanFieldIncrementBy)
        {
            var path = $"groups/{clanId}/fields/{clanField}";

            var request = new FedRequestMessage(OnlineService.Social, path, session, "social");
            request.Method = HttpMethod.Post;
            // Increment and decrement use the same path and POST as SetClanField, told apart only
            // by "operation". Use a positive amount; the operation gives the direction.
            request.Parameters.TryAdd("object", clanFieldIncrementBy);
            request.Parameters["operation"] = "inc";

            return request;
        }

        /// <summary>
        /// Decrements the specified (integer) field of the clan specified by "clanId". If the field does not exist it will be set at the increment value. If the field is not of integer value then an error will be thrown.
        /// </summary>
        /// <param name="session">The session object containing Oauth token</param>
        /// <param name="clanId">The id of the clan with the field we want to be decremented</param>
        /// <param name="clanField">The name of the field to be decremented</param>
        /// <param name="clanFieldDecrementBy">The value to decrement by</param>
        /// <returns>The request message</returns>
        public static FedRequestMessage DecrementClanField(Session session, string clanId, string clanField, int clanFieldDecrementBy)
        {
            var path = $"groups/{clanId}/fields/{clanField}";

            var request = new FedRequestMessage(OnlineService.Social, path, session, "social");
            request.Method = HttpMethod.Post;
            request.Parameters.TryAdd("object", clanFieldDecrementBy);
            request.Parameters["operation"] = "dec";

            return request;
        }

        /// <summary>
        /// Search all defined clans in the given category. Results will be sorted by recommendation score and recommendation filter metadata.
        /// </summary>
        /// <param name="session">The session object containing Oauth token</param>
        /// <param name="category">The category to which the clans are belonging to. If not set all clans will be listed as a result.</param>
        /// <param name="limit">The number of clans to be returned</param>
        /// <param name="offset">The offset of the clans to be returned, where 0 is the first clan. If not set then 0</param>
        /// <param name="random">Whether the searching results should be randomized or not.</param>
        /// <returns>The request message</returns>
        public static FedRequestMessage SearchClans(Session session, string category = null, int limit = BaseLimit, int offset = BaseOffset, bool random = false)
        {
            var path = "groups";

            var request = new FedRequestMessage(OnlineService.Social, path, session, "social");
            request.Method = HttpMethod.Get;
            request.Parameters.TryAdd("category", category);
            request.Parameters.TryAdd("limit", limit);
            request.Parameters.TryAdd("offset", offset);
            // "random" is sent only when true, so false is never written.
            if (random) request.Parameters.TryAdd("random", random);

            return request;
        }

        /// <summary>
        /// Search open clans by score. Results will be sorted by the difference between the given user score and the clan matchmaking score.
        /// </summary>
        /// <param name="session">The session object containing Oauth token</param>
        /// <param name="category">The category to which the clans are belonging to.</param>
        /// <param name="limit">The number of clans to be returned</param>
        /// <param name="score">The user score at which we search the closest clan. If not set then the rank of current user 
        /// score is determined by the backend (or failure if the user has no score)</param>
        /// <returns>The request message</returns>
        public static FedRequestMessage SearchClansByMatchmakingScore(Session session, string category, int limit = BaseLimit, int? score = null)
        {
            // The category goes into the path unescaped.
            var path = $"groups/categories/{category}/find/matchmaking_score";

            var request = new FedRequestMessage(OnlineService.Social, path, session, "social");
            request.Method = HttpMethod.Get;
            request.Parameters.TryAdd("limit", limit);
            // A null score is left out, so the backend uses the caller's own score.
            request.Parameters.TryAdd("score", score);

            return request;
        }

        /// <summary>
        /// Search open clans with optional filter. Results will be sorted by recommendation score closest to the given score.
        /// </summary>
        /// <param name="session">The session object containing Oauth token</param>
        /// <param name="category">The category to which the clans are related</param>
        /// <param name="exactMatchFilter">Exact match filter (optional)</param>
        /// <param name="limit">The number of clans to be returned</param>
        /// <param name="score">The user score at which we search the closest clan. If not set then the rank of current user score is determined by the backend (or failure if the user has no score)</param>
        /// <returns>The request message</returns>
        public static FedRequestMessage SearchClansByRecommendationScore(Session session, string category, string exactMatchFilter, int limit = BaseLimit, int? score = null)
        {
            var path = $"groups/categories/{category}/find/recommendation_score";

            var request = new FedRequestMessage(OnlineService.Social, path, session, "social");
            request.Method = HttpMethod.Get;
            request.Parameters.TryAdd("limit", limit);
            request.Parameters.TryAdd("score", score);
            request.Parameters.TryAdd("filter", exactMatchFilter);

            return request;
        }

        /// <summary>
        /// Search clans by keywords which are splitted into tokens (separators are any whitespace character). <br />
        /// This function assumes there is an index defined at the backend on clan name and description (both fields analyzed).
        /// </summary>
        /// <param name="session">The session object containing Oauth token</param>
        /// <param name="category">The category to which the clans are related</param>
        /// <param name="keywords">The keywords that will be used for searching</param>
        /// <param name="limit">The number of clans to be returned</param>
        /// <param name="offset">The offset of the result to start the listing from</param>
        /// <returns>The request message</returns>
        public static FedRequestMessage SearchClansByKeywords(Session session, string category, string keywords, int limit = BaseLimit, int offset = BaseOffset)
        {
            var path = $"groups/categories/{category}/find/keyword";

            var request = new FedRequestMessage(OnlineService.Social, path, session, "social");
            request.Method = HttpMethod.Get;
            request.Parameters.TryAdd("keywords", keywords);
            request.Parameters.TryAdd("limit", limit);
            request.Parameters.TryAdd("offset", offset);

            return request;
        }

        /// <summary>
        /// Join an existing and open clan
        /// </summary>
        /// <param name="session">The session object containing Oauth token</param>
        /// <param name="clanId">The clan for which membership should be updated</param>
        /// <param name="alertKairos">Alert Kairos</param>
        /// <returns>The request message</returns>
        public static FedRequestMessage JoinClan(Session session, string clanId, bool alertKairos = true)
        {
            // "me" converts implicitly to a Credential, so joining is the same as adding the
            // current user.
            return AddMember(session, clanId, "me", alertKairos);
        }

        /// <summary>
        /// Leave an existing clan
        /// </summary>
        /// <param name="session">The session object containing Oauth token</param>
        /// <param name="clanId">The clan for which membership should be removed</param>
        /// <returns>The request message</returns>
        public static FedRequestMessage LeaveClan(Session session, string clanId)
        {
            var path = $"groups/{clanId}/members/me/delete";

            var request = new FedRequestMessage(OnlineService.Social, path, session, "social");
            request.Method = HttpMethod.Post;

            return request;
        }

        /// <summary>
        /// Adds a user to the clan specified by "clanId"
        /// </summary>
        /// <param name="session">The session object containing Oauth token</param>
        /// <param name="clanId">The clan for which membership should be updated</param>
        /// <param name="credential">The user who will become a member of the clan</param>
        /// <param name="alertKairos">Alert Kairos</param>
        /// <returns>The request message</returns>
        public static FedRequestMessage AddMember(Session session, string clanId, Credential credential, bool alertKairos = true)
        {
            var path = $"groups/{clanId}/members";

            var request = new FedRequestMessage(OnlineService.Social, path, session, "social");
            request.Method = HttpMethod.Post;
            // A null credential is left out of the request.
            request.Parameters.TryAdd("credential", credential);
            // bool.ToString gives "True" or "False" with a capital letter, unlike the formatting
            // TryAdd gives to the same flag in the wall request.
            request.Parameters["alert_kairos"] = alertKairos.ToString();

            return request;
        }

        /// <summary>
        /// Removes an existing membership to clan specified by "clanId"
        /// </summary>
        /// <param name="session">The session object containing Oauth token</param>
        /// <param name="clanId">The identifier of the clan for which we want to remove a member</param>
        /// <param name="credential">The credential of the member to be removed</param>
        /// <returns>The request message</returns>
        public static FedRequestMessage DeleteMember(Session session, string clanId, Credential credential)
        {
            // The credential is URL-encoded because it is used as a path segment.
            var path = $"groups/{clanId}/members/{credential.ToUrlEncodedString()}/delete";

            var request = new FedRequestMessage(OnlineService.Social, path, session, "social");
            request.Method = HttpMethod.Post;

            return request;
        }

        /// <summary>
        /// Returns all members of the clan specified by "clanId"
        /// </summary>
        /// <param name="session">The session object containing Oauth token</param>
        /// <param name="clanId">The clan for which we retrieve the list of members</param>
        /// <param name="limit">The maximum number of members to be returned</param>
        /// <param name="offset">The offset of the member list from where we start returning members</param>
        /// <param name="showOnlyOwners">If true, the function will return only these members that are marked as owners (otherwise all members will be returned)</param>
        /// <returns>The request message</returns>
        public static FedRequestMessage ListMembers(Session session, string clanId, int limit = BaseLimit, int offset = BaseOffset, bool showOnlyOwners = false)
        {
            var path = $"groups/{clanId}/members";

            var request = new FedRequestMessage(OnlineService.Social, path, session, "social");
            request.Method = HttpMethod.Get;
            request.Parameters["limit"] = limit.ToString();
            request.Parameters["offset"] = offset.ToString();
            // Always sent, as "True" or "False", even when the flag is false.
            request.Parameters["owners"] = showOnlyOwners.ToString();

            return request;
        }

        /// <summary>
        /// Returns the membershipt status of the specified user to the clan specified by "clanId"
        /// </summary>
        /// <param name="session">The session object containing Oauth token</param>
        /// <param name="clanId">The clan for which we retrieve the membership status</param>
        /// <param name="credential">The credential of the member for which we retrieve the membership status</param>
        /// <returns>The request message</returns>
        public static FedRequestMessage CheckMembership(Session session, string clanId, Credential credential)
        {
            var path = $"groups/{clanId}/members/{credential.ToUrlEncodedString()}";

            var request = new FedRequestMessage(OnlineService.Social, path, session, "social");
            request.Method = HttpMethod.Get;

            return request;
        }

        /// <summary>
        /// Updates the custom fields of the specified member to the clan specified by "clanId"
        /// </summary>
        /// <param name="session">The session object containing Oauth token</param>
        /// <param name="clanId">The clan for which we update the membership status</param>
        /// <param name="credential">The credential of the member for which we update information</param>
        /// <param name="customFields">The custom fields of the member</param>
        /// <returns>The request message</returns>
        public static FedRequestMessage MemberUpdateCustomFields(Session session, string clanId, Credential credential, CustomProperties customFields)
        {
            var path = $"groups/{clanId}/members/{credential.ToUrlEncodedString()}";

            var request = new FedRequestMessage(OnlineService.Social, path, session, "social");
            request.Method = HttpMethod.Post;
            // Only custom fields are posted. The member is identified by the encoded credential in
            // the path.
            request.Parameters.AddCustomFields(customFields, true, new JsonInterpretedConverter());

            return request;
        }
    }
}
