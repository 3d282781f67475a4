/*
 * Builds Leaderboard service requests addressed as leaderboards/{sortString}/{name}, with /me,
 * /me/location, /me/friends, /me/clans/{clanId}, /settings or /me/delete appended for the specific
 * operation. Reads are paged by offset and limit, sent as text. Posting a score and deleting an
 * entry act on the caller's own entry through the me segment, while league creation and settings
 * use leaderboard_admin.
 */
using System.Net.Http;

namespace Ixtarex.OnlinePlatform
{
    public static class LeaderboardApi
    {
        /// <summary>
        /// score is always sent, and replace_score_if is optional. display_name falls back to the
        /// session credential's username when the argument is null or empty, so a player named p
        /// who posts without a name is shown as p. Custom arguments are merged last with false as
        /// the second argument, where the chat and clan builders pass true.
        /// </summary>
        public static FedRequestMessage GetPostRequest(Session session, string name, string sortString, int score,
            string replaceScoreIf = null, string displayName = null, CustomProperties customArgs = null)
        {
            var commandUrl = $"leaderboards/{sortString}/{name}/me";
            var request = new FedRequestMessage(OnlineService.Leaderboard, commandUrl, session, "leaderboard");
            request.Method = HttpMethod.Post;
            request.Parameters["score"] = score.ToString();
            request.Parameters.TryAdd("replace_score_if", replaceScoreIf);
            request.Parameters.Add("display_name", string.IsNullOrEmpty(displayName) ? request.Session.Credential.Username : displayName);
            request.Parameters.AddCustomFields<object>(customArgs, false, null);
            return request;
        }

        public static FedRequestMessage GetTopEntries(Session session, string name, string sortString, int offset, int limit)
        {
            var commandUrl = $"leaderboards/{sortString}/{name}";
            return new FedRequestMessage(OnlineService.Leaderboard, commandUrl, session, "leaderboard") {
                Method = HttpMethod.Get, Parameters = {
                    ["offset"] = offset.ToString(),
                    ["limit"] = limit.ToString(),
                }
            };
        }

        /// <summary>
        /// around_me is added only when true, so it is always "True" when present. distance is
        /// added only when positive, so the default -1 and also 0 leave it out, while 50 sends
        /// "50".
        /// </summary>
        public static FedRequestMessage GetLocationEntries(Session session, string name, string sortString, int offset,
            int limit, bool aroundMe = false, int distance = -1)
        {
            var commandUrl = $"leaderboards/{sortString}/{name}/me/location";
            var request = new FedRequestMessage(OnlineService.Leaderboard, commandUrl, session, "leaderboard");
            request.Method = HttpMethod.Get;
            request.Parameters["offset"] = offset.ToString();
            request.Parameters["limit"] = limit.ToString();
            if (aroundMe)
                request.Parameters["around_me"] = aroundMe.ToString();
            if (distance > 0)
                request.Parameters["distance"] = distance.ToString();
            return request;
        }

        /// <summary>
        /// Friend scores for the caller. connection_type is optional and goes through TryAdd, and
        /// the request passes both leaderboard and social in its fourth argument.
        /// </summary>
        public static FedRequestMessage GetFriends(Session session, string name, string sortString, int offset, int limit, string connectionType)
        {
            var commandUrl = $"leaderboards/{sortString}/{name}/me/friends";
            var request = new FedRequestMessage(OnlineService.Leaderboard, commandUrl, session,
                "leaderboard social") {
                Method = HttpMethod.Get, Parameters = {
                    ["offset"] = offset.ToString(),
                    ["limit"] = limit.ToString(),
                }
            };
            request.Parameters.TryAdd("connection_type", connectionType);
            return request;
        }

        /// <summary>
        /// Entries for one clan, with the clan id as the last path segment.
        /// </summary>
        public static FedRequestMessage GetClan(Session session, string name, string clanId, string sortString,
            int offset, int limit)
        {
            var commandUrl = $"leaderboards/{sortString}/{name}/me/clans/{clanId}";
            return new FedRequestMessage(OnlineService.Leaderboard, commandUrl, session,
                "leaderboard social")
            {
                Method = HttpMethod.Get,
                Parameters =
                {
                    ["offset"] = offset.ToString(),
                    ["limit"] = limit.ToString(),
                }
            };
        }

        /// <summary>
        /// Same path as GetPostRequest, but with no Method set, so it uses the FedRequestMessage
        /// default instead of the explicit GET the other reads use.
        /// </summary>
        public static FedRequestMessage GetAroundMe(Session session, string name, string sortString, int offset, int limit)
        {
            var commandUrl = $"leaderboards/{sortString}/{name}/me";
            return new FedRequestMessage(OnlineService.Leaderboard, commandUrl, session, "leaderboard") {
                Parameters = {
                    ["offset"] = offset.ToString(),
                    ["limit"] = limit.ToString(),
                }
            };
        }

        /// <summary>
        /// Posts settings that turn the board into a league. type is fixed to "league", and
        /// group_size and expiration_duration come from the arguments, the latter in seconds as
        /// given.
        /// </summary>
        public static FedRequestMessage GetCreateLeagueRequest(Session session, string name, string sortString, int groupSize, int expiration_seconds)
        {
            var commandUrl = $"leaderboards/{sortString}/{name}/settings";
            return new FedRequestMessage(OnlineService.Leaderboard, commandUrl, session, "leaderboard_admin") {
                Method = HttpMethod.Post,
                Parameters =
                {
                    ["type"] = "league",
                    ["group_size"] = groupSize.ToString(),
                    ["expiration_duration"] = expiration_seconds.ToString(),
                }
            };
        }

        public static FedRequestMessage GetSettingsRequest(Session session, string name, string sortString)
        {
            var commandUrl = $"leaderboards/{sortString}/{name}/settings";
            return new FedRequestMessage(OnlineService.Leaderboard, commandUrl, session, "leaderboard_admin") {
                Method = HttpMethod.Get
            };
        }

        /// <summary>
        /// Removes the caller's own entry by posting to the me/delete path.
        /// </summary>
        public static FedRequestMessage GetDeleteEntryRequest(Session session, string name, string sortString)
        {
            var commandUrl = $"leaderboards/{sortString}/{name}/me/delete";
            return new FedRequestMessage(OnlineService.Leaderboard, commandUrl, session, "leaderboard")
            {
                Method = HttpMethod.Post
            };
        }
    }
}
