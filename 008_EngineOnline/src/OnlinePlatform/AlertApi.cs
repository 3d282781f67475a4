/*
 * Defines a string-backed set of alert kinds and builds the alert-service requests that use them.
 * AlertType wraps one string and converts to and from string implicitly. It also reads and writes
 * as a bare JSON string, so a list of types can be joined straight into a comma-separated query
 * value. AlertsApi returns unsent FedRequestMessage objects: two GET requests for a streamed event
 * feed that differ only in path, and one POST that carries a serialized alert to a receiver.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace EngineOnline.OnlinePlatform
{
    /// <summary>
    /// The converter attribute makes Newtonsoft write and read the value as its plain string
    /// instead of as an object.
    /// </summary>
    [JsonConverter(typeof(AlertType.AlertTypeJsonConverter))]
    public struct AlertType
    {
        public static readonly AlertType Message = "message";
        public static readonly AlertType Connection = "connection";
        public static readonly AlertType ConnectionRequest = "connection_request";
        public static readonly AlertType ConnectionRequestAccepted = "connection_request_accepted";
        public static readonly AlertType Invitation = "invitation";
        public static readonly AlertType WallPost = "wall_post";
        public static readonly AlertType JoinRoom = "join_room";
        public static readonly AlertType LeftRroom = "left_room";
        public static readonly AlertType OnlineStatus = "online_status";
        public static readonly AlertType GroupRequest = "group_request";
        public static readonly AlertType SetProfile = "set_profile";
        /// <summary>
        /// Static fields initialize in textual order, so this list must stay below the fields it
        /// names; placed above them it would capture default values whose string is null.
        /// </summary>
        public static readonly List<AlertType> All = new List<AlertType>
        {
            Message,
            Connection,
            ConnectionRequest,
            ConnectionRequestAccepted,
            Invitation,
            WallPost,
            JoinRoom,
            LeftRroom,
            OnlineStatus,
            GroupRequest,
            SetProfile,
        };

        /// <summary>
        /// A default(AlertType) leaves this null, so ToString and the string conversion then return
        /// null.
        /// </summary>
        private readonly string alertType;

        private AlertType(string alertType)
        {
            this.alertType = alertType;
        }

        public static implicit operator string(AlertType alertType)
        {
            return alertType.alertType;
        }

        /// <summary>
        /// Any string converts, with no check against All, so an unknown name still yields a usable
        /// value.
        /// </summary>
        public static implicit operator AlertType(string alertType)
        {
            return new AlertType(alertType);
        }

        public static AlertType FromName(string alertType)
        {
            return new AlertType(alertType);
        }

        public override string ToString()
        {
            return this.alertType;
        }

        private sealed class AlertTypeJsonConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(AlertType);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteValue(((AlertType)value).alertType);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // A token that is not a string, such as a number or a JSON null, gives an
                // AlertType whose string is null rather than an exception.
                return new AlertType(reader.Value as string);
            }
        }
    }

    public static class AlertsApi
    {
        public static FedRequestMessage ListenRequest(Session session,
            IEnumerable<AlertType> alertTypes, IEnumerable<Credential> targets)
        {
            var uri = $"alerts/me";
            var request = new FedRequestMessage(OnlineService.Alert, uri, session, "alert");
            request.Parameters.FormatType = RequestParametersSerializationFormat.FormUrlEncodedCustom;
            request.Method = HttpMethod.Get;
            request.Parameters["push_method"] = "streaming";
            // string.Join calls ToString on each item, so Message followed by WallPost becomes
            // "message,wall_post".
            request.Parameters["alert_types"] = string.Join(",", alertTypes);
            request.Parameters["content_type"] = "event-stream";

            // Targets are space-separated, each written by its own ToString, and are set with
            // TryAdd rather than the indexer used for the fixed values above.
            request.Parameters.TryAdd("targets", string.Join(" ", targets));
            return request;
        }

        /// <summary>
        /// Gets the current alert targets.
        /// </summary>
        /// <param name="session">The user session</param>
        /// <param name="alertTypes">The types to listen for</param>
        /// <param name="targets">An optional list of targets to limit results</param>
        /// <returns></returns>
        public static FedRequestMessage GetTargetAlerts(Session session,
            IEnumerable<AlertType> alertTypes, IEnumerable<Credential> targets)
        {
            // Takes the same parameters as ListenRequest; only the path differs.
            var uri = $"alerts/targets";
            var request = new FedRequestMessage(OnlineService.Alert, uri, session, "alert");
            request.Parameters.FormatType = RequestParametersSerializationFormat.FormUrlEncodedCustom;
            request.Method = HttpMethod.Get;
            request.Parameters["push_method"] = "streaming";
            request.Parameters["alert_types"] = string.Join(",", alertTypes);
            request.Parameters["content_type"] = "event-stream";

            request.Parameters.TryAdd("targets", string.Join(" ", targets));
            return request;
        }

        /// <summary>
        /// Posts an alert to the specified target.
        /// </summary>
        /// <param name="session">The user session</param>
        /// <param name="receiver">The user to send the alert to</param>
        /// <param name="alert">The alert to post</param>
        /// <returns></returns>
        public static FedRequestMessage PostAlert(Session session, Credential receiver, Alert alert)
        {
            var uri = $"/alerts/{receiver}";
            var request = new FedRequestMessage(OnlineService.Alert, uri, session, "alert_send");
            request.Method = HttpMethod.Post;
            // The whole alert travels as one form value holding its Newtonsoft JSON serialization.
            // The receiver enters the path through its ToString, and the scope here is alert_send
            // rather than alert.
            request.Parameters["alert"] = JsonConvert.SerializeObject(alert);

            return request;
        }
    }
}
