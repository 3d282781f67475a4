/*
 * Defines the cancellation error for online requests and a token extension that logs it and throws
 * it. A cancelled FedRequestMessage therefore surfaces as OnlineRequestCanceledException carrying
 * the request and any responses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading;
using Ixtarex.Logs;

namespace Ixtarex.OnlinePlatform
{
    public static class CancellationTokenExtension
    {
        public static void ThrowIfCancellationRequested(this CancellationToken token, FedRequestMessage request)
        {
            // A missing session leaves the brackets empty in the log line, since a null FedId
            // interpolates as nothing.
            if (token.IsCancellationRequested)
            {
                Log.Error($"[{request.Session?.FedId}] Request {request.RequestUri} cancelled", "Online");
                throw new OnlineRequestCanceledException($"Request {request.RequestUri} cancelled", (HttpResponseMessage) null, request);
            }
        }
    }

    public class OnlineRequestCanceledException : OperationCanceledException, IOnlineRequestException
    {
        /// <summary>
        /// Wraps the single response in a one-element list, so passing no response gives [null] and
        /// Response then returns null.
        /// </summary>
        public OnlineRequestCanceledException(string message, HttpResponseMessage failedRequestResponse = null, FedRequestMessage request = null, Exception innerException = null) :
            this(message, new List<HttpResponseMessage>{failedRequestResponse}, request, innerException)
        {
        }
        public OnlineRequestCanceledException(string message, List<HttpResponseMessage> failedRequestResponses, FedRequestMessage request = null, Exception innerException = null) :
            base(message, innerException)
        {
            // The caller's list is kept as is, not copied, so later changes to it show through.
            Responses = failedRequestResponses;
            FedRequest = request;
        }

        public List<HttpResponseMessage> Responses { get; private set; }
        public FedRequestMessage FedRequest { get; private set; }
        public HttpResponseMessage Response => Responses?.Count > 0 ? Responses[Responses.Count-1] : null;
        public string Reason => "Canceled";
    }
}
