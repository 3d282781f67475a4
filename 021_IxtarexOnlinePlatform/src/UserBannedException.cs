/*
 * An OnlineRequestFailedException that also carries the BannedFrom record describing a ban. Its
 * constructors either take a message alone, copy an existing failure or take one or many HTTP
 * responses, and they all set BanInfo.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Ixtarex.OnlinePlatform
{
    public class UserBannedException : OnlineRequestFailedException
    {
        public BannedFrom BanInfo { get; protected set; }

        /// <summary>
        /// The cast picks the base constructor that takes a single response, as a bare null would
        /// be ambiguous.
        /// </summary>
        public UserBannedException(BannedFrom bannedFrom, string message)
            : base(message, (HttpResponseMessage)null)
        {
            BanInfo = bannedFrom;
        }

        /// <summary>
        /// Copies the message, responses, request and inner exception of e; e itself is not kept as
        /// the inner exception.
        /// </summary>
        public UserBannedException(BannedFrom bannedFrom, OnlineRequestFailedException e)
            : this(bannedFrom, e.Message, e.Responses, e.FedRequest, e.InnerException)
        { }

        /// <summary>
        /// A single response, even null, is wrapped in a one-item list for the constructor below.
        /// </summary>
        public UserBannedException(BannedFrom bannedFrom, string message, HttpResponseMessage failedRequestResponse = null, FedRequestMessage request = null, Exception innerException = null)
            : this(bannedFrom, message, new List<HttpResponseMessage>() { failedRequestResponse }, request, innerException)
        { }

        public UserBannedException(BannedFrom bannedFrom, string message, List<HttpResponseMessage> failedRequestResponses, FedRequestMessage request = null, Exception innerException = null)
            : base(message, failedRequestResponses, request, innerException)
        {
            BanInfo = bannedFrom;
            Responses = failedRequestResponses;
            FedRequest = request;
            // Reason reads like "Failed with code BadRequest"; with no Response the status part is
            // empty.
            Reason = $"Failed with code {Response?.StatusCode}";
        }
    }
}
