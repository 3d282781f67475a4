/*
 * Exception for a failed online request. It keeps a copy of the responses received and the
 * request, and its Reason text is built from the last response's status code.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;

namespace EngineOnline.OnlinePlatform
{
	public class OnlineRequestFailedException : Exception, IOnlineRequestException
	{
		public OnlineRequestFailedException (string message, HttpResponseMessage failedRequestResponse = null, FedRequestMessage request = null, Exception innerException = null) : this(message, new List<HttpResponseMessage>() { failedRequestResponse }, request, innerException)
		{
		}

		public OnlineRequestFailedException(string message, IReadOnlyList<HttpResponseMessage> failedRequestResponses, FedRequestMessage request = null, Exception innerException = null) : base(message, innerException)
		{
			// The list is copied, so later changes to the caller's list don't affect the
			// exception.
			Responses = new List<HttpResponseMessage>(failedRequestResponses);
			FedRequest = request;
			// An enum prints its name, e.g. a 404 gives "Failed with code NotFound"; with no
			// response, it gives "Failed with code 0".
			Reason = $"Failed with code {Response?.StatusCode ?? 0}";
		}

		public List<HttpResponseMessage> Responses { get; protected set; }

		public FedRequestMessage FedRequest { get; protected set; }

		public HttpResponseMessage Response => (Responses?.Count ?? 0) == 0 ? null : Responses[Responses.Count -1];

		public string Reason
		{
			get;
			protected set;
		}
	}
}
