/*
 * Timeout exception for an online request, thrown by FedRequestHandler when its own timer ends the
 * send. It derives from TimeoutException and carries the request and the responses received.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Linq;

namespace EngineOnline.OnlinePlatform
{
	public class OnlineRequestTimeout : TimeoutException, IOnlineRequestException
	{
		public OnlineRequestTimeout (string message, HttpResponseMessage failedRequestResponse = null, FedRequestMessage request = null, Exception innerException = null) : this(message, new List<HttpResponseMessage>(){ failedRequestResponse }, request, innerException)
		{
		}

		public OnlineRequestTimeout(string message, List<HttpResponseMessage> failedRequestResponses, FedRequestMessage request = null, Exception innerException = null) : base(message, innerException)
		{
			// The list is stored as passed, not copied.
			Responses = failedRequestResponses;
			FedRequest = request;
		}


		public List<HttpResponseMessage> Responses { get; private set; }

		public FedRequestMessage FedRequest { get; private set; }

		/// <summary>
		/// The last response is the most recent one, or null when the list is null or empty.
		/// </summary>
		public HttpResponseMessage Response => Responses?.LastOrDefault();

		public string Reason => "Timeout";
	}
}
