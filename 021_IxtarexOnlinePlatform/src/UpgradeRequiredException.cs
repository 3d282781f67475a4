/*
 * An exception that keeps the responses received and the request that failed, with Response giving
 * the latest response and Reason fixed to "Upgrade Required". RequestHandler rethrows it as it is
 * rather than wrapping it.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Ixtarex.OnlinePlatform
{
    public class UpgradeRequiredException : Exception, IOnlineRequestException
    {
        /// <summary>
        /// The single response is wrapped in a one-item list even when null, so Responses then
        /// holds one null entry and Response returns null.
        /// </summary>
        public UpgradeRequiredException(string message, HttpResponseMessage failedRequestResponse = null, FedRequestMessage request = null, Exception innerException = null) :
            this(message, new List<HttpResponseMessage>() { failedRequestResponse }, request, innerException)
        {
        }

        public UpgradeRequiredException(string message, List<HttpResponseMessage> failedRequestResponses, FedRequestMessage request = null, Exception innerException = null) :
            base(message, innerException)
        {
            Responses = failedRequestResponses;
            FedRequest = request;
            Reason = "Upgrade Required";
        }
        public List<HttpResponseMessage> Responses { get; protected set; }
        public FedRequestMessage FedRequest { get; protected set; }

        public HttpResponseMessage Response
        {
            get
            {
                // A null or empty list gives null instead of throwing.
                if((this.Responses?.Count ?? 0) == 0)
                {
                    return null;
                }
                return this.Responses[this.Responses.Count - 1];
            }
        }
        public string Reason { get; protected set; }
    }
}
