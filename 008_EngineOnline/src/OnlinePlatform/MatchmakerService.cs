namespace EngineOnline.OnlinePlatform
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Ixtarex.Aspects;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class MatchmakerService : Service
    {
        // <summary>
        // The Quick Launch call will check if a player with similar ping (according to the server settings) is available and will set up a game immediately.
        // If no other player is available, the method will return an empty player list and the Status will be set to "searching".
        // A second call to Quick Launch will keep polling for a match, so that the players will eventually find each other.
        // </summary>
        public async Task<Room> QuickLaunch(string serverType, CancellationToken ct)
        {

            using (var request = MatchmakerApi.GetQuickLaunch(Session, serverType))
            {
                var response = await JsonRequest(request, ct);
                // A cancellation that arrives after the response was read still throws here,
                // instead of returning a Room built from that response.
                ct.ThrowIfCancellationRequested();
                JToken room = response.Token;
                return new Room(room);
            }
        }

        public async Task<Room> Automatch(string serverType, string automatcher,
            RoomUser user, int? timeout = null, Dictionary<string, object> filters = null, int? score = null,
            int? scoreMinRange = null, int? scoreMaxRange = null, bool? scoreAutomatchEnabled = null, int? fill = null,
            bool? midgameJoin = null, int? joins = null, bool? instant = null, string country = null,
            string team_room_id = null, int? maxTags = null, CancellationToken ct = new CancellationToken())
        {
            // The user is sent in its string form. All the optional nullable arguments are passed
            // through unchanged, so leaving them null is what decides what the server receives.
            using (var request = MatchmakerApi.GetAutomatch(Session, serverType, automatcher, user.ToString(), timeout,
                    filters, score, scoreMinRange, scoreMaxRange, scoreAutomatchEnabled, fill, midgameJoin, joins,
                    instant, country, team_room_id, maxTags))
            {
                var response = await JsonRequest(request, ct);
                ct.ThrowIfCancellationRequested();
                JToken room = response.Token;
                return new Room(room);
            }
        }
        public async Task<List<Room>> FindRooms(string serverType, Dictionary<string, object> filters, int limit, CancellationToken ct)
        {
            // Any failure returns an empty list, including cancellation, request errors, and a
            // body that is not an array (roomArray would be null in the foreach). A caller
            // therefore cannot tell "no rooms" apart from "request failed".
            try
            {
                using (var request = MatchmakerApi.FindRooms(Session, serverType, filters, limit))
                {
                    var response = await JsonRequest(request, ct);
                    ct.ThrowIfCancellationRequested();

                    JArray roomArray = response.Token as JArray;
                    List<Room> rooms = new List<Room>();
                    foreach (JToken roomObject in roomArray)
                    {
                        rooms.Add(new Room(roomObject));
                    }
                    return rooms;
                }

            }
            catch (Exception)
            {
                return new List<Room>();
            }
        }
    }
}
