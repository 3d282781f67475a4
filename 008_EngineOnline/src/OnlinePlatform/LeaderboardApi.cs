/*
 * Builds unsent leaderboard-service requests addressed as leaderboards/{sortString}/{name}, where
 * a /me, /settings or other suffix chooses the operation. Numbers are sent as their ToString text,
 * and the paging methods always send both offset and limit. Most methods ask for the leaderboard
 * scope. The friends and clan queries interpolate two Scope values into one space-separated
 * string, "leaderboard social", and the settings and league methods use leaderboard_admin.
 */
using System.Net.Http;

namespace EngineOnline.OnlinePlatform
{
    public static class LeaderboardApi
    {
        public static FedRequestMessage GetPostRequest(Session session, string name, string sortString, int score, string replaceScoreIf = null, string displayName = null, CustomProperties customArgs = null)
        {
            string uri = $"leaderboards/{sortString}/{name}/me";
            var request = new FedRequestMessage(OnlineService.Leaderboard, uri, session, Scope.Leaderboard);
            request.Method = HttpMethod.Post;
            request.Parameters["score"] = score.ToString();
            request.Parameters.TryAdd("replace_score_if", replaceScoreIf);
            // A null or empty displayName falls back to the session credential's Username, so a
            // display_name is always supplied.
            request.Parameters.Add("display_name", string.IsNullOrEmpty(displayName) ? request.Session.Credential.Username : displayName);
            request.Parameters.AddCustomFields(customArgs);

            return request;
        }

        public static FedRequestMessage GetTopEntries(Session session, string name, string sortString, int offset, int limit)
        {
            string uri = $"leaderboards/{sortString}/{name}";
            var request = new FedRequestMessage(OnlineService.Leaderboard, uri, session, Scope.Leaderboard);
            request.Method = HttpMethod.Get;
            request.Parameters["offset"] = offset.ToString();
            request.Parameters["limit"] = limit.ToString();

            return request;
        }

        public static FedRequestMessage GetLocationEntries(Session session, string name, string sortString, int offset, int limit, bool aroundMe = false, int distance = -1)
        {
            string uri = $"leaderboards/{sortString}/{name}/me/location";
            var request = new FedRequestMessage(OnlineService.Leaderboard, uri, session, Scope.Leaderboard);
            request.Method = HttpMethod.Get;
            request.Parameters["offset"] = offset.ToString();
            request.Parameters["limit"] = limit.ToString();
            // around_me is sent only when true, and then as bool.ToString(), which is "True".
            if (aroundMe)
            {
                request.Parameters["around_me"] = aroundMe.ToString();
            }
            // distance is sent only when positive, so both the default -1 and 0 leave it out; a
            // distance of 50 is sent as "50".
            if (distance > 0)
            {
                request.Parameters["distance"] = distance.ToString();
            }

            return request;
        }

        public static FedRequestMessage GetFriends(Session session, string name, string sortString, int offset, int limit, string connectionType)
        {
            string uri = $"leaderboards/{sortString}/{name}/me/friends";
            // Interpolation runs each Scope through ToString, giving the single string
            // "leaderboard social".
            var request = new FedRequestMessage(OnlineService.Leaderboard, uri, session, $"{Scope.Leaderboard} {Scope.Social}");
            request.Method = HttpMethod.Get;
            request.Parameters["offset"] = offset.ToString();
            request.Parameters["limit"] = limit.ToString();
            request.Parameters.TryAdd("connection_type", connectionType);

            return request;
        }

        public static FedRequestMessage GetClan(Session session, string name, string clanId, string sortString, int offset, int limit)
        {
            // clanId becomes a path segment: sortString "s", name "weekly" and clanId "42" give
            // leaderboards/s/weekly/me/clans/42.
            string uri = $"leaderboards/{sortString}/{name}/me/clans/{clanId}";
            var request = new FedRequestMessage(OnlineService.Leaderboard, uri, session, $"{Scope.Leaderboard} {Scope.Social}");
            request.Method = HttpMethod.Get;
            request.Parameters["offset"] = offset.ToString();
            request.Parameters["limit"] = limit.ToString();

            return request;
        }

        /// <summary>
        /// Uses the same path as GetPostRequest but never sets Method, so the verb is whatever
        /// FedRequestMessage defaults to.
        /// </summary>
        public static FedRequestMessage GetAroundMe(Session session, string name, string sortString, int offset, int limit)
        {
            string uri = $"leaderboards/{sortString}/{name}/me";
            var request = new FedRequestMessage(OnlineService.Leaderboard, uri, session, Scope.Leaderboard);
            request.Parameters["offset"] = offset.ToString();
            request.Parameters["limit"] = limit.ToString();

            return request;
        }

        public static FedRequestMessage GetCreateLeagueRequest(Session session, string name, string sortString, int groupSize, int expiration_seconds)
        {
            string uri = $"leaderboards/{sortString}/{name}/settings";
            var request = new FedRequestMessage(OnlineService.Leaderboard, uri, session, Scope.LeaderboardAdmin);
            request.Method = HttpMethod.Post;
            request.Parameters["type"] = "league";
            request.Parameters["group_size"] = groupSize.ToString();
            // The expiration_seconds argument is sent under the name expiration_duration.
            request.Parameters["expiration_duration"] = expiration_seconds.ToString();

            return request;
        }

        public static FedRequestMessage GetSettingsRequest(Session session, string name, string sortString)
        {
            string uri = $"leaderboards/{sortString}/{name}/settings";
            var request = new FedRequestMessage(OnlineService.Leaderboard, uri, session, Scope.LeaderboardAdmin);
            request.Method = HttpMethod.Get;

            return request;
        }

        public static FedRequestMessage GetDeleteEntryRequest(Session session, string name, string sortString)
        {
            // Deletion is a POST to a /delete suffix rather than an HTTP DELETE.
            string uri = $"leaderboards/{sortString}/{name}/me/delete";
            var request = new FedRequestMessage(OnlineService.Leaderboard, uri, session, Scope.Leaderboard);
            request.Method = HttpMethod.Post;

            return request;
        }
    }
}
