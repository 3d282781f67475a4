/*
 * Describes a pending social request, such as a connection approval or a group invitation, read
 * from JSON. The kind of request and the kind of connection are held in small types that wrap a
 * string. Each of those types offers a few predefined instances and converts implicitly to and
 * from a plain string, so callers can pass or compare them as text.
 */
using System;
using Newtonsoft.Json;

namespace EngineOnline.OnlinePlatform
{
    public class RequestObjectType
    {
        /// <summary>
        /// Converting a string creates a new instance, and Equals is not overridden here, so ==
        /// between two instances compares references; compare the Type strings or the string forms
        /// to match kinds.
        /// </summary>
        public static RequestObjectType ConnectionApproval = new RequestObjectType("connection_approval");
        public static RequestObjectType MembershipApproval = new RequestObjectType("membership_approval");
        public static RequestObjectType GroupInvitation = new RequestObjectType("group_invitation");

        [JsonProperty(PropertyName = "type")]
        public string Type { get; private set; }

        private RequestObjectType() { }

        private RequestObjectType(string type)
        {
            Type = type;
        }

        public static implicit operator string(RequestObjectType requestObjectType)
        {
            return requestObjectType.Type;
        }

        public static implicit operator RequestObjectType(string requestObjectType)
        {
            return new RequestObjectType(requestObjectType);
        }

        public override string ToString()
        {
            return Type;
        }
    }

    public class RequestObjectConnectionType
    {
        /// <summary>
        /// Follows the same pattern as RequestObjectType, with friend as the only predefined kind.
        /// </summary>
        public static RequestObjectConnectionType Friend = new RequestObjectConnectionType("friend");

        [JsonProperty(PropertyName = "type")]
        public string Type { get; private set; }

        private RequestObjectConnectionType() { }

        private RequestObjectConnectionType(string type)
        {
            Type = type;
        }

        public static implicit operator string(RequestObjectConnectionType requestObjectConnectionType)
        {
            return requestObjectConnectionType.Type;
        }

        public static implicit operator RequestObjectConnectionType(string requestObjectConnectionType)
        {
            return new RequestObjectConnectionType(requestObjectConnectionType);
        }

        public override string ToString()
        {
            return Type;
        }
    }

    /// <summary>
    /// Each property maps to the JSON key named in its attribute. The setters are internal, so only
    /// this assembly fills them in, and a key that is missing from the JSON leaves its property
    /// null or at its default value.
    /// </summary>
    public class SocialRequestObject
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; internal set; }

        [JsonProperty(PropertyName = "creation")]
        public DateTime Creation { get; internal set; }

        [JsonProperty(PropertyName = "type")]
        public RequestObjectType Type { get; internal set; }

        [JsonProperty(PropertyName = "requester")]
        public SocialConnection Requester { get; internal set; }

        [JsonProperty(PropertyName = "game")]
        public string Game { get; internal set; }

        [JsonProperty(PropertyName = "connection_type")]
        public RequestObjectConnectionType ConnectionType { get; internal set; }

        [JsonProperty(PropertyName = "connector")]
        public SocialConnection Connector { get; internal set; }

        [JsonProperty(PropertyName = "group")]
        public Clan Clan { get; internal set; }

        [JsonProperty(PropertyName = "recipient")]
        public SocialConnection Recipient { get; internal set; }

        internal SocialRequestObject() { }
    }
}
