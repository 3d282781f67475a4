/*
 * Wraps the social API for game events, event reward participants, connection requests, connection
 * lists and pending requests. Each method builds one request through SocialApi from the session,
 * awaits it once and disposes it when the using block ends. Most replies are read as JSON through
 * JsonRequest and mapped with Newtonsoft. CancelSentPendingRequest and GetDeleteConnectionRequest
 * instead send raw through Session.Federation and leave the reply unread. The connection and
 * pending-request methods fall back to an empty list rather than returning null.
 */
namespace EngineOnline.OnlinePlatform
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using static IxtarexAtlas.SocialApi;

    public class SocialService : Service
    {
        // <summary>
        // Gets a single event from the game event list. Events need to be downloaded from the CRM SaaS manually (usually at the start of the game)
        // </summary>
        // <param name=`event_id:`>
        // ID of the event to download
        // </param>
        // 
        // <param name=`lang:`>
        // A 3-letter language code such as "eng"
        // </param>
        public async Task<SocialEvent> GetEvent(string eventId, string lang, CancellationToken ct)
        {
            using (var request = SocialApi.GetEventRequest(Session, eventId, lang))
            {
                var response = await JsonRequest(request, ct);
                // The whole token, whatever its shape, is handed to SocialEvent for parsing.
                JToken eventData = response.Token;
                return new SocialEvent(eventData);
            }
        }

        // <summary>
        // Gets several events from the game event list. Events need to be downloaded from the CRM SaaS manually (usually at the start of the game)
        // </summary>
        // <param name=`eventIDs:`>
        // IDs of the events to download
        // </param>
        // 
        // <param name=`lang:`>
        // A 3-letter language code such as "eng"
        // </param>
        public async Task<List<SocialEvent>> GetEvents(IEnumerable<string> eventIDs, string lang, CancellationToken ct)
        {
            using (var request = SocialApi.GetEventsRequest(Session, eventIDs, lang))
            {
                var response = await JsonRequest(request, ct);
                JToken eventsData = response.Token;

                List<SocialEvent> events = new List<SocialEvent>();
                // HasValues is false for an empty array, an empty object or a scalar, so those
                // give an empty list.
                if (eventsData.HasValues)
                {
                    // For an array, each element becomes one SocialEvent in server order; for an
                    // object, the children are its JProperty entries, so each property is passed
                    // on rather than its value.
                    foreach (JToken eventData in eventsData.Children())
                    {
                        events.Add(new SocialEvent(eventData));
                    }
                }
                return events;
            }
        }
        /// <summary>
        /// Returns the reply token unshaped; unlike the other methods here, the credential is a
        /// plain string that defaults to "me".
        /// </summary>
        public async Task<JToken> GetEventRewards(string eventId, CancellationToken ct, string credential = "me")
        {
            using (var request = SocialApi.GetAwardParticipantsRequest(Session, eventId, credential))
            {
                var response = await JsonRequest(request, ct);
                return response.Token;
            }
        }
        public async Task<List<SocialRequestObject>> GetAddConnectionRequest(Credential targetCredential, string connectionType = "friend", Credential? requesterCredential = null,
            bool requiredApproval = true, bool alertKairos = false, CancellationToken ct = new CancellationToken())
        {
            List<SocialRequestObject> pendingRequests;
            using (var request = SocialApi.GetAddConnectionRequest(Session, targetCredential, connectionType, requesterCredential, requiredApproval, alertKairos))
            {
                var response = await JsonRequest(request, ct);

                // The reply may be one object or an array: an object is wrapped in a one-element
                // list and anything else is converted as a list, so {...} gives one entry and [a,
                // b] gives two.
                if (response.Token?.Type == JTokenType.Object)
                {
                    pendingRequests = new List<SocialRequestObject>(1);
                    pendingRequests.Add(response.Token?.ToObject<SocialRequestObject>());
                }
                else
                    pendingRequests = response.Token?.ToObject<List<SocialRequestObject>>();
            }
            // A missing token or a JSON null leaves pendingRequests null, which becomes an empty
            // list here.
            return pendingRequests ?? new List<SocialRequestObject>();
        }
        public async Task DeleteConnectionRequest(Credential targetCredential, string connectionType = "friend", CancellationToken ct = new CancellationToken())
        {
            using (var request = SocialApi.GetDeleteConnectionRequest(Session, targetCredential, connectionType))
            {
                // The parsed reply is discarded; only completion matters to the caller.
                await JsonRequest(request, ct);
            }
        }
        public async Task<List<SocialConnection>> ListConnections(string connectionType = "friend",
            System.TimeSpan? timeSinceLastLogin = null, uint? limit = null, bool? online = null, CancellationToken ct = new CancellationToken())
        {
            var socialConnections = new List<SocialConnection>();
            using (var request = SocialApi.GetConnectionListRequest(Session, connectionType, timeSinceLastLogin, limit, online))
            {
                var response = await JsonRequest(request, ct);
                // Any body that is not a JSON array, including a missing one, yields an empty
                // list.
                if (response.Token is JArray connections)
                {
                    foreach (JToken jConnection in connections)
                    {
                        // Entries that are not objects, such as nulls or numbers, are skipped, so
                        // the result can be shorter than the array.
                        if (jConnection is JObject)
                        {
                            var connection = jConnection.ToObject<SocialConnection>();
                            socialConnections.Add(connection);
                        }
                    }
                }
            }
            return socialConnections;
        }

        /// <summary>
        /// ct comes before status in the parameters, so a caller giving status by position must
        /// pass a token first; null filters are handed to SocialApi unchanged.
        /// </summary>
        public async Task<List<SocialRequestObject>> GetPendingRequests(string requestType = null, uint? limit = null, uint? offset = null, CancellationToken ct = default(CancellationToken), string status = null)
        {
            List<SocialRequestObject> pendingRequests;
            using (var request = SocialApi.GetPendingRequests(Session, requestType, limit, offset, status))
            {
                var response = await JsonRequest(request, ct);
                // The body must convert to a list; unlike GetAddConnectionRequest, a lone object
                // is not wrapped.
                pendingRequests = response.Token?.ToObject<List<SocialRequestObject>>();
            }
            return pendingRequests ?? new List<SocialRequestObject>();
        }

        /// <summary>
        /// Same handling as GetPendingRequests, using SocialApi.GetSentPendingRequests and no
        /// status filter.
        /// </summary>
        public async Task<List<SocialRequestObject>> GetSentPendingRequests(string requestType = null, uint? limit = null, uint? offset = null, CancellationToken ct = default(CancellationToken))
        {
            List<SocialRequestObject> pendingRequests;
            using (var request = SocialApi.GetSentPendingRequests(Session, requestType, limit, offset))
            {
                var response = await JsonRequest(request, ct);
                pendingRequests = response.Token?.ToObject<List<SocialRequestObject>>();
            }
            return pendingRequests ?? new List<SocialRequestObject>();
        }

        public async Task CancelSentPendingRequest(string requestId, CancellationToken ct)
        {
            using (var request = SocialApi.CancelSentPendingRequest(Session, requestId))
            {
                // The response is not read, so nothing about the outcome reaches the caller beyond
                // what SendRequest itself raises.
                var response = await Session.Federation.SendRequest(request, ct);
            }
        }

        #region Request datas

        // <summary>
        // Gets the delete connection request and can be used to create request parameter for the social service!
        // </summary>
        // <param name=`credential:`>
        // A credential that needs to be removed
        // </param>
        // <param name=`connection_type:`>
        // A type of connection that should be removed
        // </param> 
        public async Task GetDeleteConnectionRequest(Credential targetCredential, string connectionType = "friend", CancellationToken ct = default(CancellationToken))
        {
            using (var request = SocialApi.GetDeleteConnectionRequest(Session, targetCredential, connectionType))
            {
                // Builds the same request as DeleteConnectionRequest but sends it raw, so the
                // reply is never parsed as JSON.
                var response = await Session.Federation.SendRequest(request, ct);
            }
        }
        public async Task<SocialRequestObject> MakeChoiceOnPendingRequest(RequestOperation op, string requestId, CancellationToken ct)
        {
            // Every exception, including cancellation, is passed on to the caller, so null
            // means an empty answer.
            SocialRequestObject pendingAnswer = null;
            using (var request = SocialApi.MakeChoiceOnPendingRequest(Session, op, requestId))
            {
                try
                {
                    var response = await JsonRequest(request, ct);
                    // op is the choice applied to requestId; the reply object is mapped to a
                    // SocialRequestObject, and a missing token leaves the answer null.
                    pendingAnswer = response.Token?.ToObject<SocialRequestObject>();
                }
                catch (System.Exception)
                {
                    throw;
                }
            }
            return pendingAnswer;
        }
        #endregion
    }
}
