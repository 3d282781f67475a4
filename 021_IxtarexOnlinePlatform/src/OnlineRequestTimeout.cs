/*
 * Timeout error for online requests, raised as a TimeoutException that keeps the failed responses
 * and the request, with a fixed Reason of "Timeout".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Ixtarex.Util;

namespace Ixtarex.OnlinePlatform
{
    // Thrown on network timeouts
    public class OnlineRequestTimeout : TimeoutException, IOnlineRequestException
    {
        public OnlineRequestTimeout(string message, HttpResponseMessage failedRequestResponse = null, FedRequestMessage request = null, Exception innerException = null) :
            this(message, new List<HttpResponseMessage>{failedRequestResponse}, request, innerException)
        {
        }
        public OnlineRequestTimeout(string message, List<HttpResponseMessage> failedRequestResponses, FedRequestMessage request = null, Exception innerException = null) : 
            base(message, innerException)
        {
            Responses = failedRequestResponses;
            FedRequest = request;
        }

        public List<HttpResponseMessage> Responses { get; private set; }
        public FedRequestMessage FedRequest { get; private set; }
        /// <summary>
        /// LastOrDefault gives the last entry, or null for an empty list; with the single-response
        /// constructor and no response it is the stored null.
        /// </summary>
        public HttpResponseMessage Response => Responses?.LastOrDefault();
        public string Reason => "Timeout";
    }
}
