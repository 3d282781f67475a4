using System.Collections.Generic;
using System.Net.Http;

namespace EngineOnline.OnlinePlatform
{
    public static class MatchmakerApi
    {
        public static FedRequestMessage GetQuickLaunch(Session session, string serverType)
        {
            string uri = $"rooms/{session.Federation.ClientId}/quick_launch";
            FedRequestMessage request = new FedRequestMessage(OnlineService.Matchmaker, uri, session, Scope.Lobby);
            request.Method = HttpMethod.Post;
            request.Parameters.Add("server_type", serverType);

            return request;
        }
        /// <summary>
        /// Only server_type is always sent; the other optional values go through TryAdd and are
        /// left out when null, judging by how it is used with nullable arguments.
        /// </summary>
        public static FedRequestMessage GetAutomatch(Session session, string serverType, string automatcher, string user = null,
            int? timeout = null, Dictionary<string, object> filters = null, int? score = null, int? scoreMinRange = null, int? scoreMaxRange = null,
            bool? scoreAutomatchEnabled = null, int? fill = null, bool? midgameJoin = null, int? joins = null, bool? instant = null, string country = null, 
            string team_room_id = null, int? maxTags = null)
        {
            string uri = $"rooms/{session.Federation.ClientId}/automatch/{automatcher}";
            FedRequestMessage request = new FedRequestMessage(OnlineService.Matchmaker, uri, session, Scope.Lobby);
            request.Method = HttpMethod.Post;

            request.Parameters.Add("server_type", serverType);
            request.Parameters.TryAdd("user", user);
            
            if (filters != null)
            {
                // Filters are encoded into a separate URL-encoded string and sent as one "filter"
                // parameter, not as top-level fields.
                RequestParameters filter = new RequestParameters();
                filter.AddCustomFields(filters);
                request.Parameters.Add("filter", filter.ToUrlEncodedString());
            }

            request.Parameters.TryAdd("timeout", timeout);
            request.Parameters.TryAdd("score", score);
            request.Parameters.TryAdd("score_min_range", scoreMinRange);
            request.Parameters.TryAdd("score_max_range", scoreMaxRange);
            request.Parameters.TryAdd("score_automatch_enabled", scoreAutomatchEnabled);
            request.Parameters.TryAdd("fill", fill);
            request.Parameters.TryAdd("midgame_join", midgameJoin);
            // Upper limit on players matched together.
            request.Parameters.TryAdd("joins", joins); //# Maximum number of concurrent players to match
            request.Parameters.TryAdd("instant", instant);
            request.Parameters.TryAdd("country", country);
            request.Parameters.TryAdd("team_room_id", team_room_id);
            request.Parameters.TryAdd("max_tags", maxTags);

            return request;
        }

        /// <summary>
        /// Returns the currently existing non full rooms.
        /// Optional parameters:
        ///     user: user ID of the owner
        ///     server_type: "host" or "dedicated" (defaults to all)
        ///     status: "open" or "closed"
        ///     filter: match any profile elements from provided user
        ///     limit: maximum number of results, default is 1
        ///     assoc: true or false, should query use room server type for lookup
        ///     tags: A json list of tags to try to match. For example ["PvP", "King's Landing"]
        /// </summary>
        /// <param name="session">The user to search rooms for</param>
        /// <param name="serverType">The server type of rooms to search for</param>
        /// <param name="filters">A dictionary of filters to help in the search</param>
        /// <param name="limit">The amount of rooms to find</param>
        /// <returns></returns>
        public static FedRequestMessage FindRooms(Session session, string serverType, Dictionary<string, object> filters = null, int? limit = null)
        {
            string uri = $"rooms/{session.Federation.ClientId}";
            // No explicit scope is passed, unlike the other matchmaker requests.
            var request = new FedRequestMessage(OnlineService.Matchmaker, uri, session);
            request.Method = HttpMethod.Get;
            request.Parameters.TryAdd("server_type", serverType);
            request.Parameters.TryAdd("limit", limit);

            // Filters here are added as top-level parameters, unlike automatch which nests them
            // under "filter".
            request.Parameters.AddCustomFields(filters);

            return request;
        }
    }
}
