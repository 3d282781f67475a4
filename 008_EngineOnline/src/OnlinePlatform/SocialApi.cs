/*
 * Builds Social service requests for events, connections and pending connection requests. Each
 * method creates a FedRequestMessage with the "social" scope, so PrepareToSend adds an access
 * token. It sets the method (GET unless POST is chosen) and fills the parameters; POST parameters
 * go in the body, GET parameters in the query string. Nothing is sent here.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Collections.Generic;

namespace EngineOnline.OnlinePlatform
{
	public static class SocialApi
	{
		public static FedRequestMessage GetEventRequest(Session session, string eventId, string lang)
		{
			string requestString = @"events/" + eventId;
			FedRequestMessage request = new FedRequestMessage(OnlineService.Social, requestString, session, "social");
			request.Parameters.TryAdd("language", lang);
			return request;
		}

		public static FedRequestMessage GetEventsRequest(Session session, IEnumerable<string> eventIds, string lang)
		{
			FedRequestMessage request = new FedRequestMessage(OnlineService.Social, "events", session, "social");
			// Ids are joined by commas, e.g. ["a", "b"] gives "a,b".
			request.Parameters["event_ids"] = string.Join(",", eventIds);
			request.Parameters.TryAdd("language", lang);
			return request;
		}

		public static FedRequestMessage GetAwardParticipantsRequest(Session session, string eventId, string credential = "me")
		{
			// By default the path targets "me", e.g. "events/e1/participants/me/award".
			string requestString = @"events/" + eventId + "/participants/" + credential + "/award";
			FedRequestMessage request = new FedRequestMessage(OnlineService.Social, requestString, session, "social");
			request.Method = HttpMethod.Post;
			return request;
		}

		/// <summary>
		/// Creates a request to send an add friend demand.
		/// </summary>
		/// <returns>the AddFriendRequest</returns>
		public static FedRequestMessage GetAddConnectionRequest(Session session, Credential targetCredential, string connectionType = "friend", Credential? requesterCredential = null, bool requiredApproval = true, bool alertKairos = false)
		{
			string scopes = "social";
			// Skipping approval also requests a second scope; the space-separated string is split
			// into two scopes by FedRequestMessage.
			if (!requiredApproval) {
				scopes += " social_connection_override";
			}
			string requestString = @"accounts/me/connections/" + connectionType;
			FedRequestMessage request = new FedRequestMessage(OnlineService.Social, requestString, session, scopes);
			request.Method = HttpMethod.Post;
			// The credential is stored through its conversion to a parameter value, as is the
			// string cast used for the requester below.
			request.Parameters["target_credential"] = targetCredential;
			// Booleans are sent as "True" or "False".
			request.Parameters["required_approval"] = requiredApproval.ToString();
			request.Parameters["alert_kairos"] = alertKairos.ToString();
			request.Parameters.TryAdd("requester_credential", requesterCredential.HasValue ? (string)requesterCredential.Value : null);
			return request;
		}

		public static FedRequestMessage GetDeleteConnectionRequest(Session session, Credential targetCredential, string connectionType = "friend")
		{
			string scopes = "social";
			// The credential is formatted into the path, e.g.
			// "accounts/me/connections/friend/c1/delete".
			string requestString = string.Format("accounts/me/connections/{0}/{1}/delete", connectionType, targetCredential);
			FedRequestMessage request = new FedRequestMessage(OnlineService.Social, requestString, session, scopes);
			request.Method = HttpMethod.Post;
			return request;
		}

		public static FedRequestMessage GetConnectionListRequest(Session session, string connectionType = "friend", TimeSpan? timeSinceLastLogin = null, uint? limit = null, bool? online = null)
		{
			string requestString = @"accounts/me/connections/" + connectionType;
			FedRequestMessage request = new FedRequestMessage(OnlineService.Social, requestString, session, "social");
			// The game name is fixed for every list and count request.
			request.Parameters["game"] = "mygame";
			// Seconds are truncated to int, e.g. 90.7 seconds is sent as 90; a null span gives a
			// null value.
			request.Parameters.TryAdd("seconds_since_last_login", (int?)timeSinceLastLogin?.TotalSeconds);
			request.Parameters.TryAdd("limit", limit);
			request.Parameters.TryAdd("online", online);
			return request;
		}

		public static FedRequestMessage GetConnectionCountRequest(Session session, string connectionType = "friend", TimeSpan? timeSinceLastLogin = null, bool online = false)
		{
			string requestString = @"accounts/me/connections/" + connectionType + "/count";
			FedRequestMessage request = new FedRequestMessage(OnlineService.Social, requestString, session, "social");
			request.Parameters["game"] = "mygame";
			request.Parameters.TryAdd("seconds_since_last_login", (int?)timeSinceLastLogin?.TotalSeconds);
			request.Parameters.TryAdd("online", online);
			return request;
		}

		public static FedRequestMessage GetImportFriendsRequest(Session session, Credential fromCredential, string secret, string connectionType = "friend")
		{
			string requestString = @"accounts/me/connections/" + connectionType + "/import";
			FedRequestMessage request = new FedRequestMessage(OnlineService.Social, requestString, session, "social");
			request.Method = HttpMethod.Post;
			request.Parameters["from_credential"] = fromCredential;
			request.Parameters["secret"] = secret;
			return request;
		}

		public enum RequestOperation
		{
			/// <summary>
			/// The member names are used as lowercase path segments by MakeChoiceOnPendingRequest.
			/// </summary>
			accept,
			reject,
			ignore,
		}

		public static FedRequestMessage GetPendingRequests(Session session, string requestType = null, uint? limit = null, uint? offset = null, string status = null)
		{
			string requestString = @"accounts/me/requests";
			FedRequestMessage request = new FedRequestMessage(OnlineService.Social, requestString, session, "social");
			request.Parameters.TryAdd("request_type", requestType);
			request.Parameters.TryAdd("limit", limit);
			request.Parameters.TryAdd("status", status);
			request.Parameters.TryAdd("offset", offset);
			return request;
		}

		public static FedRequestMessage GetSentPendingRequests(Session session, string requestType = null, uint? limit = null, uint? offset = null)
		{
			string requestString = @"accounts/me/requests/sent";
			FedRequestMessage request = new FedRequestMessage(OnlineService.Social, requestString, session, "social");
			request.Parameters.TryAdd("request_type", requestType);
			request.Parameters.TryAdd("limit", limit);
			request.Parameters.TryAdd("offset", offset);
			return request;
		}

		public static FedRequestMessage CancelSentPendingRequest(Session session, string requestId)
		{
			// A leading "/" makes Uri resolve this path from the host root, dropping any path in
			// the service address.
			string requestString = @"/accounts/me/requests/sent/" + requestId + "/cancel";
			FedRequestMessage request = new FedRequestMessage(OnlineService.Social, requestString, session, "social");
			request.Method = HttpMethod.Post;
			return request;
		}

		public static FedRequestMessage MakeChoiceOnPendingRequest(Session session, RequestOperation op, string requestId)
		{
			// The enum prints its name, e.g. accept on "r1" gives
			// "/accounts/me/requests/r1/accept"; the leading "/" resolves from the host root.
			string requestString = string.Format(@"/accounts/me/requests/{0}/{1}", requestId, op);
			FedRequestMessage request = new FedRequestMessage(OnlineService.Social, requestString, session, "social");
			request.Method = HttpMethod.Post;
			return request;
		}
	}
}
