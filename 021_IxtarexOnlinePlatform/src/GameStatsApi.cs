/*
 * Builds requests for the GameStats service: two default-query reads of a category's stats, one of
 * them bounded by start and end, and one write that records an event for the caller. Sequences are
 * flattened to comma-joined strings before they become parameters.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

using EngineOnline.OnlinePlatform;

namespace Ixtarex.OnlinePlatform
{
    public static class GameStatsApi
    {
        public static FedRequestMessage GetGameStats(Session session, string category,
            IEnumerable<string> groupKeys = null)
        {
            var commandUrl = $"gamestats/users/queries/default";
            var request = new FedRequestMessage(OnlineService.GameStats, commandUrl, session, "game_stats");
            request.Parameters.FormatType = RequestParametersSerializationFormat.FormUrlEncodedCustom;
            request.Method = HttpMethod.Get;
            request.Parameters["category"] = category;
            // group_keys is omitted when null; ["a", "b"] becomes "a,b".
            if (groupKeys != null) request.Parameters["group_keys"] = string.Join(",", groupKeys);
            return request;
        }

        public static FedRequestMessage GetGameStatsByTime(Session session, string category,
            IEnumerable<string> groupKeys = null, int? start = null, int? end = null)
        {
            var commandUrl = $"gamestats/users/queries/game_stats_by_time";
            var request = new FedRequestMessage(OnlineService.GameStats, commandUrl, session, "game_stats");
            request.Parameters.FormatType = RequestParametersSerializationFormat.FormUrlEncodedCustom;
            request.Method = HttpMethod.Get;
            request.Parameters["category"] = category;
            if (groupKeys != null) request.Parameters["group_keys"] = string.Join(",", groupKeys);
            // start and end are offered to TryAdd independently, so either bound can be given
            // without the other.
            request.Parameters.TryAdd("start", start);
            request.Parameters.TryAdd("end", end);
            return request;
        }

        
        /// <summary>
        /// keys and aggregates are each joined with commas, aggregates through their ToString, so
        /// aggregates 3 and 7 become "3,7". Neither sequence may be null, since string.Join and
        /// Select throw ArgumentNullException on null.
        /// </summary>
        public static FedRequestMessage AddUserEvent(Session session, string category, IEnumerable<string> keys,
            IEnumerable<object> aggregates)
        {
            var commandUrl = "gamestats/users/me/events/default";
            return new FedRequestMessage(OnlineService.GameStats, commandUrl, session, "game_stats")
            {
                Method = HttpMethod.Post,
                Parameters =
                {
                    ["category"] = category,
                    ["keys"] = string.Join(",", keys),
                    ["aggregates"] = string.Join(",", aggregates.Select(x => x.ToString())),
                }
            };
        }
    }
}
