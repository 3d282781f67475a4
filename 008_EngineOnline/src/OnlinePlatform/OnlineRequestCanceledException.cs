/*
 * Cancellation exception that carries the FedRequestMessage and the responses received before the
 * cancel. It still derives from OperationCanceledException, so existing cancellation handlers
 * catch it.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;

namespace EngineOnline.OnlinePlatform
{
	public class OnlineRequestCanceledException : OperationCanceledException, IOnlineRequestException
	{
		/// <summary>
		/// A single response is wrapped into a one-item list, even when it is null.
		/// </summary>
		public OnlineRequestCanceledException (string message, HttpResponseMessage failedRequestResponse = null, FedRequestMessage request = null, Exception innerException = null) : this(message, new List<HttpResponseMessage>(){ failedRequestResponse }, request, innerException)
		{
		}

		public OnlineRequestCanceledException(string message, List<HttpResponseMessage> failedRequestResponses, FedRequestMessage request = null, Exception innerException = null) : base(message, innerException)
		{
			Responses = failedRequestResponses;
			FedRequest = request;
		}


		public List<HttpResponseMessage> Responses { get; private set; }

		public FedRequestMessage FedRequest { get; private set; }

		/// <summary>
		/// The last response in the list is the most recent one; with none, it is null.
		/// </summary>
		public HttpResponseMessage Response => (Responses?.Count ?? 0) == 0 ? null : Responses[Responses.Count - 1];

		public string Reason => "Canceled";
	}
}
