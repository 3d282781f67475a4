/*
 * Builds FedRequestMessage objects for the Social service's groups API: creating, updating,
 * converting and deleting clans, reading and changing per-clan fields, searching, membership
 * changes and the shared group configuration. Every method targets OnlineService.Social with a
 * path under groups and returns the request unsent. Optional arguments go through
 * Parameters.TryAdd, while values that must always be present use the indexer or the object
 * initializer. Member-specific paths embed the URL-encoded credential, and JoinClan reuses
 * AddMember with "me" as the credential.
 */
using System.Collections.Generic;
using System.Net.Http;
using Ixtarex.Logs;
using Newtonsoft.Json.Linq;
using static Ixtarex.OnlinePlatform.RequestValueExtensions;

namespace Ixtarex.OnlinePlatform
{
    public static class ClanApi
    {
        /// <summary>
        /// Default paging values shared by the search and listing methods: start at offset 0 and
        /// return up to 100 entries.
        /// </summary>
        public const int BaseOffset = 0;
        public const int BaseLimit = 100;

        /// <summary>
        /// Posts to groups with name, category (default "Clan") and group_id set in the
        /// initializer. Membership, type and visibility are always written through the indexer, so
        /// a null argument falls back to owner_approved, clan and member. Every other option is
        /// offered to TryAdd, and custom properties are merged last through AddCustomFields with a
        /// JsonInterpretedConverter.
        /// </summary>
        public static FedRequestMessage CreateClan(Session session, string clanName, string clanCategory = "Clan",
            string clanDescription = null, int? clanMaxSize = null, ClanMembership clanMembership = null,
            ClanType clanType = null, ClanVisibility clanVisibility = null, string clanAvatarUrl = null,
            int? score = null, int? matchmakingScore = null, int? recommendationScore = null,
            string recommendationFilter = null, CustomProperties customParams = null, string clanID = null)
        {
            var command = "groups";
            var request = new FedRequestMessage(OnlineService.Social, command, session, "social_group")
            {
                Method = HttpMethod.Post,
                Parameters =
                {
                    ["name"] = clanName,
                    ["category"] = clanCategory,
                    ["group_id"] = clanID
                }
            };
            request.Parameters.TryAdd("description", clanDescription);
            request.Parameters.TryAdd("member_limit", clanMaxSize);
            // required, but we're just giving it a default
            request.Parameters["membership"] = clanMembership?.Membership ?? ClanMembership.OwnerApproved.Membership;
            request.Parameters["type"] = clanType?.Type ?? ClanType.Clan.Type;
            // Example: a null clanVisibility gives "member", while ClanVisibility.Open gives
            // "open".
            request.Parameters["visibility"] = clanVisibility?.Visibility ?? ClanVisibility.Member.Visibility;
            request.Parameters.TryAdd("avatar", clanAvatarUrl);
            request.Parameters.TryAdd("score", score);
            request.Parameters.TryAdd("matchmaking_score", matchmakingScore);
            request.Parameters.TryAdd("recommendation_score", recommendationScore);
            request.Parameters.TryAdd("recommendation_filter", recommendationFilter);
            request.Parameters.AddCustomFields<object>(customParams, true, new JsonInterpretedConverter());
            return request;
        }

        /// <summary>
        /// Partial update posted to groups/{clanId}. Every field, including membership, type and
        /// visibility, goes through TryAdd with no default, unlike CreateClan. clanId is
        /// interpolated as is, so a null id produces the path "groups/". The owner lists are passed
        /// as string sequences under promote_owners and demote_owners.
        /// </summary>
        public static FedRequestMessage UpdateClan(Session session, string clanId = null, string clanName = null,
            string clanCategory = null, string clanDescription = null, int? clanMaxSize = null,
            ClanMembership clanMembership = null, ClanType clanType = null, ClanVisibility clanVisibility = null,
            string clanAvatarUrl = null, long? clanScore = null, int? matchmakingScore = null,
            int? recommendationScore = null, string recommendationFilter = null, CustomProperties customParams = null,
            IEnumerable<string> promoteToOwnerCredentials = null, IEnumerable<string> demoteFromOwnerCredentials = null)
        {
            var commandUrl = $"groups/{clanId}";
            // The fourth argument combines social_group and social_admin here, where CreateClan
            // passes social_group alone.
            var request = new FedRequestMessage(OnlineService.Social, commandUrl, session,
                "social_group social_admin")
            {
                Method = HttpMethod.Post
            };
            request.Parameters.TryAdd("name", clanName);
            request.Parameters.TryAdd("category", clanCategory);
            request.Parameters.TryAdd("description", clanDescription);
            request.Parameters.TryAdd("member_limit", clanMaxSize);
            request.Parameters.TryAdd("membership", clanMembership?.Membership);
            request.Parameters.TryAdd("type", clanType?.Type);
            request.Parameters.TryAdd("visibility", clanVisibility?.Visibility);
            request.Parameters.TryAdd("avatar", clanAvatarUrl);
            request.Parameters.TryAdd("score", clanScore);
            request.Parameters.TryAdd("matchmaking_score", matchmakingScore);
            request.Parameters.TryAdd("recommendation_score", recommendationScore);
            request.Parameters.TryAdd("recommendation_filter", recommendationFilter);
            request.Parameters.AddCustomFields<object>(customParams, true, new JsonInterpretedConverter());
            request.Parameters.TryAdd<string>("promote_owners", promoteToOwnerCredentials);
            request.Parameters.TryAdd<string>("demote_owners", demoteFromOwnerCredentials);
            return request;
        }

        /// <summary>
        /// Same path as DeleteClanAsAdmin. The two differ only in the fourth constructor argument:
        /// "social" here, versus a list that adds social_admin, social_clan and social_group.
        /// </summary>
        public static FedRequestMessage DeleteClan(Session session, string clanId)
        {
            var command = $"groups/{clanId}/delete";
            return new FedRequestMessage(OnlineService.Social, command, session, "social")
            {
                Method = HttpMethod.Post
            };
        }

        public static FedRequestMessage DeleteClanAsAdmin(Session session, string clanId)
        {
            var command = $"groups/{clanId}/delete";
            return new FedRequestMessage(OnlineService.Social, command, session,
                    "social social_admin social_clan social_group")
            {
                Method = HttpMethod.Post
            };
        }

        /// <summary>
        /// Converts an existing group by posting to groups/{clanId}/to_clan. The category is always
        /// set, and each clan-only setting, such as currency, score and the offline-days demotion
        /// threshold, is offered to TryAdd.
        /// </summary>
        public static FedRequestMessage TransformGroupToClan(Session session, string clanId, string clanCategory,
            int? currency = null,
            int? score = null, Dictionary<string, object> inventory = null,
            int? matchmakingScore = null, int? recommendationScore = null, string recommendationFilter = null,
            int? daysOfflineBeforeAutomaticDemotion = null)
        {
            var command = $"groups/{clanId}/to_clan";
            var request = new FedRequestMessage(OnlineService.Social, command, session, "social_group")
            {
                Method = HttpMethod.Post, Parameters =
                {
                    ["category"] = clanCategory
                }
            };
            request.Parameters.TryAdd("currency", currency);
            request.Parameters.TryAdd("score", score);
            request.Parameters.TryAdd<object>("inventory", inventory);
            request.Parameters.TryAdd("matchmaking_score", matchmakingScore);
            request.Parameters.TryAdd("recommendation_score", recommendationScore);
            request.Parameters.TryAdd("recommendation_filter", recommendationFilter);
            request.Parameters.TryAdd("days_offline_before_demotion", daysOfflineBeforeAutomaticDemotion);
            return request;
        }

        public static FedRequestMessage ShowClan(Session session, string clanId)
        {
            var command = $"groups/{clanId}";
            return new FedRequestMessage(OnlineService.Social, command, session, "social")
            {
                Method = HttpMethod.Get
            };
        }

        /// <summary>
        /// Reads the group configuration from /groups/config, the same path UpdateClanConfiguration
        /// writes; unlike the other group paths here, it starts with a slash.
        /// </summary>
        public static FedRequestMessage GetClanConfiguration(Session session)
        {
            var command = $"/groups/config";
            return new FedRequestMessage(OnlineService.Social, command, session, "social_admin")
            {
                Method = HttpMethod.Get
            };
        }

        /// <summary>
        /// Posts the whole configuration object as a single "configuration" parameter; the cast to
        /// JToken picks the TryAdd overload for JSON values.
        /// </summary>
        public static FedRequestMessage UpdateClanConfiguration(Session session, JObject config)
        {
            var command = $"/groups/config";
            var request = new FedRequestMessage(OnlineService.Social, command, session, "social_admin")
            {
                Method = HttpMethod.Post
            };
            request.Parameters.TryAdd("configuration", (JToken) config);
            return request;
        }

        /// <summary>
        /// GetClanField, SetClanField, IncrementClanField and DecrementClanField all address
        /// groups/{clanId}/fields/{clanField}; the HTTP method and the object and operation
        /// parameters decide the action.
        /// </summary>
        public static FedRequestMessage GetClanField(Session session, string clanId, string clanField)
        {
            var command = $"groups/{clanId}/fields/{clanField}";
            return new FedRequestMessage(OnlineService.Social, command, session, "social")
            {
                Method = HttpMethod.Get
            };
        }

        /// <summary>
        /// Sends the new value under "object"; clanFieldValue must be non-null, since ToString is
        /// called on it.
        /// </summary>
        public static FedRequestMessage SetClanField(Session session, string clanId, string clanField,
            string clanFieldValue)
        {
            var command = $"groups/{clanId}/fields/{clanField}";
            return new FedRequestMessage(OnlineService.Social, command, session, "social")
            {
                Method = HttpMethod.Post, Parameters =
                {
                    ["object"] = clanFieldValue.ToString()
                }
            };
        }

        /// <summary>
        /// Posts the amount under "object" with operation "inc", so incrementing by 5 sends object
        /// 5 and operation inc.
        /// </summary>
        public static FedRequestMessage IncrementClanField(Session session, string clanId, string clanField,
            int clanFieldIncrementBy)
        {
            var command = $"groups/{clanId}/fields/{clanField}";
            var request = new FedRequestMessage(OnlineService.Social, command, session, "social")
            {
                Method = HttpMethod.Post
            };
            request.Parameters.TryAdd("object", (int?) clanFieldIncrementBy);
            request.Parameters["operation"] = "inc";
            return request;
        }

        /// <summary>
        /// The amount is sent as given, and the direction comes from operation "dec": decrementing
        /// by 3 sends object 3, not -3.
        /// </summary>
        public static FedRequestMessage DecrementClanField(Session session, string clanId, string clanField,
            int clanFieldDecrementBy)
        {
            var command = $"groups/{clanId}/fields/{clanField}";
            var request = new FedRequestMessage(OnlineService.Social, command, session, "social")
            {
                Method = HttpMethod.Post
            };
            request.Parameters.TryAdd("object", (int?) clanFieldDecrementBy);
            request.Parameters["operation"] = "dec";
            return request;
        }

        /// <summary>
        /// Lists clans with an optional category filter. limit and offset are cast to int? for
        /// TryAdd, and random is added only when true, so the default request carries no random
        /// parameter at all.
        /// </summary>
        public static FedRequestMessage SearchClans(Session session, string category = null, int limit = BaseLimit,
            int offset = BaseOffset, bool random = false)
        {
            var command = "groups";
            var request = new FedRequestMessage(OnlineService.Social, command, session, "social")
            {
                Method = HttpMethod.Get
            };
            request.Parameters.TryAdd("category", category);
            request.Parameters.TryAdd("limit", (int?) limit);
            request.Parameters.TryAdd("offset", (int?) offset);
            if (random)
                request.Parameters.TryAdd("random", (bool?) random);
            return request;
        }

        /// <summary>
        /// The category goes into the path groups/categories/{category}/find/matchmaking_score;
        /// score is optional and is offered to TryAdd alongside the limit.
        /// </summary>
        public static FedRequestMessage SearchClansByMatchmakingScore(Session session, string category,
            int limit = BaseLimit, int? score = null)
        {
            var command = $"groups/categories/{category}/find/matchmaking_score";
            var request = new FedRequestMessage(OnlineService.Social, command, session, "social")
            {
                Method = HttpMethod.Get
            };
            request.Parameters.TryAdd("limit", (int?) limit);
            request.Parameters.TryAdd("score", score);
            return request;
        }

        /// <summary>
        /// Like the matchmaking search, but on the recommendation_score path, with exactMatchFilter
        /// sent as "filter".
        /// </summary>
        public static FedRequestMessage SearchClansByRecommendationScore(Session session, string category, string exactMatchFilter,
            int limit = BaseLimit, int? score = null)
        {
            var command = $"groups/categories/{category}/find/recommendation_score";
            var request = new FedRequestMessage(OnlineService.Social, command, session, "social")
            {
                Method = HttpMethod.Get
            };
            request.Parameters.TryAdd("limit", (int?) limit);
            request.Parameters.TryAdd("score", score);
            request.Parameters.TryAdd("filter", exactMatchFilter);
            return request;
        }

        /// <summary>
        /// Keyword search within a category, paged by limit and offset with the BaseLimit and
        /// BaseOffset defaults.
        /// </summary>
        public static FedRequestMessage SearchClansByKeywords(Session session, string category, string keywords,
            int limit = BaseLimit, int offset = BaseOffset)
        {
            var command = $"groups/categories/{category}/find/keyword";
            var request = new FedRequestMessage(OnlineService.Social, command, session, "social")
            {
                Method = HttpMethod.Get
            };
            request.Parameters.TryAdd("keywords", keywords);
            request.Parameters.TryAdd("limit", (int?) limit);
            request.Parameters.TryAdd("offset", (int?) offset);
            return request;
        }

        /// <summary>
        /// Delegates to AddMember with "me", which converts implicitly to Credential, so the
        /// request adds the caller's own membership on groups/{clanId}/members.
        /// </summary>
        public static FedRequestMessage JoinClan(Session session, string clanId, bool alertKairos = true) =>
            AddMember(session, clanId, "me", alertKairos);

        /// <summary>
        /// Removes the caller through the literal members/me path rather than an encoded
        /// credential.
        /// </summary>
        public static FedRequestMessage LeaveClan(Session session, string clanId)
        {
            var command = $"groups/{clanId}/members/me/delete";
            return new FedRequestMessage(OnlineService.Social, command, session, "social")
            {
                Method = HttpMethod.Post
            };
        }

        /// <summary>
        /// Posts to groups/{clanId}/members with the credential cast to string. alert_kairos is
        /// always sent as bool.ToString, that is "True" or "False".
        /// </summary>
        public static FedRequestMessage AddMember(Session session, string clanId, Credential credential, bool alertKairos = true)
        {
            var command = $"groups/{clanId}/members";
            var request = new FedRequestMessage(OnlineService.Social, command, session, "social")
            {
                Method = HttpMethod.Post
            };
            request.Parameters.TryAdd("credential", (string) credential);
            request.Parameters["alert_kairos"] = alertKairos.ToString();
            return request;
        }

        /// <summary>
        /// Member paths here embed the URL-encoded credential. DeleteMember appends /delete and
        /// posts, while CheckMembership gets the same path without a suffix.
        /// </summary>
        public static FedRequestMessage DeleteMember(Session session, string clanId, Credential credential)
        {
            var command = $"groups/{clanId}/members/{credential.ToUrlEncodedString()}/delete";
            return new FedRequestMessage(OnlineService.Social, command, session, "social")
            {
                Method = HttpMethod.Post
            };
        }

        /// <summary>
        /// All three parameters are set unconditionally as text, so the defaults send limit "100",
        /// offset "0" and owners "False".
        /// </summary>
        public static FedRequestMessage ListMembers(Session session, string clanId, int limit = BaseLimit,
            int offset = BaseOffset, bool showOnlyOwners = false)
        {
            var command = $"groups/{clanId}/members";
            return new FedRequestMessage(OnlineService.Social, command, session, "social")
            {
                Method = HttpMethod.Get,
                Parameters =
                {
                    ["limit"] = limit.ToString(),
                    ["offset"] = offset.ToString(),
                    ["owners"] = showOnlyOwners.ToString()
                }
            };
        }

        public static FedRequestMessage CheckMembership(Session session, string clanId, Credential credential)
        {
            var command = $"groups/{clanId}/members/{credential.ToUrlEncodedString()}";
            return new FedRequestMessage(OnlineService.Social, command, session, "social")
            {
                Method = HttpMethod.Get
            };
        }

        /// <summary>
        /// Posts custom fields to the member path that CheckMembership reads, using the same
        /// JsonInterpretedConverter as CreateClan and UpdateClan.
        /// </summary>
        public static FedRequestMessage MemberUpdateCustomFields(Session session, string clanId, Credential credential,
            CustomProperties customFields)
        {
            var command = $"groups/{clanId}/members/{credential.ToUrlEncodedString()}";
            var request = new FedRequestMessage(OnlineService.Social, command, session, "social")
            {
                Method = HttpMethod.Post
            };
            request.Parameters.AddCustomFields<object>(customFields, true, new JsonInterpretedConverter());
            return request;
        }
    }
}
