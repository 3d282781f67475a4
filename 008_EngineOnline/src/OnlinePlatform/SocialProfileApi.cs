/*
 * Builds Social service requests that read or update an account's profile and status line. Each
 * request uses the "social" scope and only returns the FedRequestMessage. The updates are POSTs,
 * so their parameters travel in the body.
 */
using System.Collections.Generic;
using System.Net.Http;
using Ixtarex.Util;

namespace EngineOnline.OnlinePlatform
{
	public static class SocialProfileApi
	{
		public static FedRequestMessage GetSocialProfile(Session session, Credential credential)
		{
			// The credential is URL-encoded, because it becomes a path segment.
			string requestString = @"accounts/" + credential.ToUrlEncodedString();
			var request = new FedRequestMessage(OnlineService.Social, requestString, session, "social");
			request.Method = HttpMethod.Get;
			return request;
		}
		
		/// <summary>
		/// Updates the social profile.
		/// </summary>
		/// <returns>request to update the profile</returns>
		/// <param name="session">Session</param>
		/// <param name="name">Name</param>
		/// <param name="language">Language</param>
		/// <param name="country">Country</param>
		public static FedRequestMessage UpdateSocialProfile(Session session, string name = null, string language = null, string country = null)
		{
			string requestString = @"accounts/me";
			FedRequestMessage request = new FedRequestMessage(OnlineService.Social, requestString, session, "social");
			request.Method = HttpMethod.Post;

			// TryAdd is used for each optional field rather than the indexer.
			request.Parameters.TryAdd("name", name);
			request.Parameters.TryAdd("language", language);
			request.Parameters.TryAdd("country", country);
			return request;
		}

		/// <summary>
		/// Updates the status line.
		/// </summary>
		/// <returns>the request</returns>
		/// <param name="session">Session</param>
		/// <param name="statusLine">Status line</param>
		public static FedRequestMessage UpdateStatusLine(Session session, string statusLine = null)
		{
			string requestString = @"accounts/me/status_line";
			FedRequestMessage request = new FedRequestMessage(OnlineService.Social, requestString, session, "social");
			request.Method = HttpMethod.Post;
			// The status line is cut by Truncate(250), and a null result from it is sent as an
			// empty string.
			request.Parameters.Add("status_line", statusLine.Truncate(250) ?? "");
			return request;
		}
	}
}
