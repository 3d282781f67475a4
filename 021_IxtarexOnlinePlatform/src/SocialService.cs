/*
 * Wraps the social API: events and their rewards, connection requests, connection lists, and sent
 * and received pending requests. Each method builds a request with SocialApi and disposes it after
 * sending. It then either parses the JSON reply into SocialEvent, SocialRequestObject or
 * SocialConnection values, or sends the request through Session.Federation without reading the
 * body. Apart from MakeChoiceOnPendingRequest, request errors are not caught and reach the caller,
 * and the list-returning methods never return null.
 */
using System;
using Ixtarex;
using Ixtarex.Logs;
using System.Collections;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;


namespace EngineOnline.OnlinePlatform
{
    public class SocialService : Service
    {
        public async Task<SocialEvent> GetEvent(string eventId, string lang, CancellationToken ct)
        {
            using (var request = SocialApi.GetEventRequest(Session, eventId, lang))
            {
                // The raw reply token goes straight to the SocialEvent constructor, which does the
                // parsing.
                return new SocialEvent((await JsonRequest(request, ct)).Token);
            }
        }

        public async Task<List<SocialEvent>> GetEvents(IEnumerable<string> eventIDs, string lang, CancellationToken ct)
        {
            using (var request = SocialApi.GetEventsRequest(Session, eventIDs, lang))
            {
                JToken token = (await JsonRequest(request, ct)).Token;
                List<SocialEvent> events = new List<SocialEvent>();
                // A token with no values yields an empty list; otherwise each child token becomes
                // one SocialEvent, in reply order.
                if (token.HasValues)
                {
                    foreach (var childToken in token.Children())
                    {
                        events.Add(new SocialEvent(childToken));
                    }
                }
                return events;
            }
        }

        /// <summary>
        /// The reply token is returned unparsed for the caller to read.
        /// </summary>
        public async Task<JToken> GetEventRewards(string eventId, CancellationToken ct, string credential = "me")
        {
            using (var request = SocialApi.GetAwardParticipantsRequest(Session, eventId, credential))
            {
                return (await JsonRequest(request, ct)).Token;
            }
        }
        //ADDCONNECTION REQUEST
        public async Task<List<SocialRequestObject>> GetAddConnectionRequest(Credential targetCredential,string connectionType = "friend", Credential? requesterCredential = null, bool requiredApproval = true, bool alertKairos = false, CancellationToken ct = default(CancellationToken))
        {
            List<SocialRequestObject> connectionRequests = null;
            using (var request = SocialApi.GetAddConnectionRequest(Session, targetCredential, connectionType, requesterCredential, requiredApproval, alertKairos))
            {
                JsonResponse jsonResponse = await JsonRequest(request, ct);
                // The reply may be one object or an array. A single object is wrapped in a
                // one-item list, so {…} gives a list of one; an array is deserialized directly,
                // and a null token leaves null for the fallback below.
                if (jsonResponse.Token?.Type == JTokenType.Object)
                {
                    connectionRequests = new List<SocialRequestObject>(1);
                    connectionRequests.Add(jsonResponse.Token?.ToObject<SocialRequestObject> ());
                }
                else
                {
                    connectionRequests = jsonResponse.Token?.ToObject<List<SocialRequestObject>>();
                }

            }
            return connectionRequests ?? new List<SocialRequestObject>();
        }

        /// <summary>
        /// Builds the same request as GetDeleteConnectionRequest but sends it through JsonRequest,
        /// so the reply is read as JSON and then discarded.
        /// </summary>
        public async Task DeleteConnectionRequest(Credential targetCredential, string connectionType = "friend", CancellationToken ct = default(CancellationToken))
        {
            using (var request = SocialApi.GetDeleteConnectionRequest(Session, targetCredential, connectionType))
            {
                await JsonRequest(request, ct);
            }
        }

        //LISTCONNECTIONS
        public async Task<List<SocialConnection>> ListConnections(string connectionType= "friend", TimeSpan? timeSinceLastLogin= null, uint? limit = null , bool? online = null, CancellationToken ct = default(CancellationToken))
        {
            List<SocialConnection> socialConnections = new List<SocialConnection>();
            using (var request = SocialApi.GetConnectionListRequest(Session, connectionType, timeSinceLastLogin, limit, online ))
            {
				JToken token = (await JsonRequest(request, ct)).Token;
                // Only an array reply is read, and any other token gives an empty list; non-object
                // elements are skipped, so [{…}, 5] yields one connection.
                if (token is JArray)
				{
                    foreach(var child in (JArray)token)
                    {
					    if (child is JObject)
                        {
							// Deserialization runs the FedId setter, so every id arrives carrying
							// the "fed_id:" prefix.
							var socialConnection = child.ToObject<SocialConnection>();
							socialConnections.Add(socialConnection);
                        }
                    }
				}
            }
            return socialConnections;
        }

		//GETPENDINGREQUESTS

		public async Task<List<SocialRequestObject>> GetPendingRequests(string requestType = null, uint? limit= null, uint? offset= null, CancellationToken ct = default(CancellationToken), string status = null)
		{
			List<SocialRequestObject> socialRequestObjects = null;
			using (var request = SocialApi.GetPendingRequests(Session, requestType, limit, offset, status))
			{
				// A null token gives null here and an empty list after the fallback below.
				socialRequestObjects = (await JsonRequest(request, ct)).Token?.ToObject<List<SocialRequestObject>>();
			}
			return socialRequestObjects ?? new List<SocialRequestObject>();
		}

        public async Task<List<SocialRequestObject>> GetSentPendingRequests(string requestType = null, uint? limit = null, uint? offset = null, CancellationToken ct = default(CancellationToken))
        {
            List<SocialRequestObject> socialRequestObjects = null;
            using (var request = SocialApi.GetSentPendingRequests(Session, requestType, limit, offset))
            {
                socialRequestObjects = (await JsonRequest(request, ct)).Token?.ToObject<List<SocialRequestObject>>();
            }
            return socialRequestObjects ?? new List<SocialRequestObject>();
        }

        public async Task CancelSentPendingRequest(string requestId, CancellationToken ct)
        {
            using (var request = SocialApi.CancelSentPendingRequest(Session, requestId))
            {
                // Sent raw through Session.Federation; any failure reaches the caller.
                await Session.Federation.SendRequest(request, ct);
            }
        }

		/// <summary>
		/// Sends the delete request raw through Session.Federation, unlike DeleteConnectionRequest,
		/// which goes through JsonRequest.
		/// </summary>
		public async Task GetDeleteConnectionRequest(Credential targetCredential, string connectionType = "friend", CancellationToken ct= default(CancellationToken))
		{
			using (var request = SocialApi.GetDeleteConnectionRequest(Session, targetCredential, connectionType))
			{
				await Session.Federation.SendRequest(request, ct);
			}
		}

		public async Task<SocialRequestObject> MakeChoiceOnPendingRequest(SocialApi.RequestOperation op, string requestId, CancellationToken ct)
		{
			SocialRequestObject pendingAnswer = null;
			using (var request = SocialApi.MakeChoiceOnPendingRequest(Session, op, requestId))
			{
				// Any failure, cancellation included, is logged and turns into a null result.
				try
				{
					pendingAnswer = (await JsonRequest(request, ct)).Token?.ToObject<SocialRequestObject>();
				}
				catch(Exception e)
				{
					Log.Error("SocialService.MakeChoiceOnPendingRequest", "SocialService", null, e);
				}
			}
			return pendingAnswer;
        }
    
	}
}
