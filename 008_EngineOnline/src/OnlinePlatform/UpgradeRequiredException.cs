/*
 * Exception for a request answered with an upgrade requirement, carrying the failed responses and
 * the federation request. RequestHandler rethrows it unwrapped when an inspector demands an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace EngineOnline.OnlinePlatform
{
    public class UpgradeRequiredException : Exception, IOnlineRequestException
    {
        /// <summary>
        /// Wraps the single response in a list, so a missing response gives a one-item list holding
        /// null.
        /// </summary>
        public UpgradeRequiredException(
            string message, 
            HttpResponseMessage failedRequestResponse = null, 
            FedRequestMessage request = null, 
            Exception innerException = null)
            : this(message, new List<HttpResponseMessage>() { failedRequestResponse }, request, innerException)
        {
        }
        
        public UpgradeRequiredException(
            string message, 
            List<HttpResponseMessage> failedRequestResponses, 
            FedRequestMessage request = null, 
            Exception innerException = null)
            : base(message, innerException)
        {
            Responses = failedRequestResponses;
            FedRequest = request;
            // The same fixed text for every instance.
            Reason = "Upgrade Required";
        }

        public List<HttpResponseMessage> Responses { get; protected set; }

        public FedRequestMessage FedRequest { get; protected set; }

        /// <summary>
        /// The last response, or null when the list is null or empty.
        /// </summary>
        public HttpResponseMessage Response => Responses?.Count > 0 ? Responses[Responses.Count - 1] : null;

        public string Reason { get; protected set; }
    }
}
