/*
 * Builds unsent message-service requests. They cover reading and deleting the caller's messages on
 * a transport, sending to one credential or to many through a multicast path, and registering or
 * removing a device endpoint. The scope is passed in three forms, a Scope value, a string and a
 * List<string>, to different FedRequestMessage constructors. Both send builders follow the same
 * rules: a secured flag widens the scope to "message message_secured", and the label, gift and
 * alert flags add parameters only when set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace EngineOnline.OnlinePlatform
{
    public static class MessagingApi
    {
        public static FedRequestMessage GetRetrieveRequest(Session session, string transport, bool delete)
        {
            var uri = $"messages/{transport}/me";
            var request = new FedRequestMessage(OnlineService.Message, uri, session, Scope.Message);

            if (delete)
            {
                // The flag is sent as delete=delete, and only when requested.
                request.Parameters.Add("delete", "delete");
            }

            request.Method = HttpMethod.Get;

            return request;
        }

        public static FedRequestMessage GetPostMessageRequest(Session session, Credential credential, string transport,
            string message, bool alertKairos, bool isGift, bool secured, TimeSpan delay, string attachment, // can't use string[]
            string label,
            bool replaceMatchingLabel,
            int? rateLimitCount,
            bool rollover,
            Dictionary<string, string> customArgs)
        {
            // The recipient is written into the path through ToUrlEncodedString.
            var uri = $"messages/{transport}/{credential.ToUrlEncodedString()}";
            var scope = "message";
            if (secured)
            {
                scope += " message_secured";
            }

            var request = new FedRequestMessage(OnlineService.Message, uri, session, scope);
            request.Method = HttpMethod.Post;
            request.Parameters["body"] = message;
            // The cast truncates toward zero, so a delay of 1.9 seconds is sent as "1" and
            // TimeSpan.Zero as "0".
            request.Parameters["delay"] = ((int) delay.TotalSeconds).ToString();

            request.Parameters.TryAdd("attachment", attachment);
            request.Parameters.TryAdd("message_label", label);
            request.Parameters.TryAdd("rate_limit_count", rateLimitCount);
            request.Parameters.TryAdd("rollover", rollover);

            // These flags are sent as the literal strings "True" or "gift" only when set; false
            // leaves the parameter out entirely.
            if (replaceMatchingLabel)
            {
                request.Parameters.TryAdd("replace_matching_label", "True");
            }
            if (isGift)
            {
                request.Parameters.TryAdd("type", "gift");
            }
            if (alertKairos)
            {
                request.Parameters.TryAdd("alert_kairos", "True");
            }
            // Custom arguments are added after every fixed parameter.
            request.Parameters.AddCustomFields(customArgs);

            return request;
        }

        public static FedRequestMessage GetPostMessagesRequest(Session session, List<Credential> credentials, string transport,
            string message, bool alertKairos, bool isGift, bool secured, string attachment, string label,
            bool replaceMatchingLabel,
            bool rollover, Dictionary<string, string> customArgs)
        {
            var uri = $"messages/{transport}/multicast";
            var scope = "message";
            if (secured)
            {
                scope += " message_secured";
            }
            var request = new FedRequestMessage(OnlineService.Message, uri, session, scope);
            request.Method = HttpMethod.Post;
            request.Parameters["body"] = message;
            // credentials must not be null, because Select throws on a null source. The value is a
            // JSON array of each credential's FormattedCredential string.
            request.Parameters["credentials"] = Newtonsoft.Json.JsonConvert.SerializeObject(credentials.Select(x => x.FormattedCredential).ToArray());
            request.Parameters.TryAdd("attachment", attachment);
            request.Parameters.TryAdd("message_label", label);
            request.Parameters.TryAdd("rollover", rollover);

            if (replaceMatchingLabel)
            {
                request.Parameters.TryAdd("replace_matching_label", "True");
            }
            if (isGift)
            {
                request.Parameters.TryAdd("type", "gift");
            }
            if (alertKairos)
            {
                request.Parameters.TryAdd("alert_kairos", "True");
            }

            request.Parameters.AddCustomFields(customArgs);

            return request;
        }

        public static FedRequestMessage GetRegisterDeviceRequest(Session session, string transport, string endpoint)
        {
            var uri = $"transports/{transport}/endpoints/{endpoint}";
            var request = new FedRequestMessage(OnlineService.Message, uri, session, new List<string>{"message"});
            request.Method = HttpMethod.Post;

            return request;
        }

        public static FedRequestMessage GetUnregisterDeviceRequest(Session session, string transport)
        {
            // Unregistering takes no endpoint; it posts to a fixed delete path under the
            // transport.
            var uri = $"transports/{transport}/endpoints/delete";
            var request = new FedRequestMessage(OnlineService.Message, uri, session, new List<string>{"message"});
            request.Method = HttpMethod.Post;

            return request;
        }

        public static FedRequestMessage GetDeleteRequest(Session session, string transport, IEnumerable<string> toDelete)
        {
            var uri = $"messages/{transport}/me";
            // Deletion asks for both the message and message_secured scopes.
            var request = new FedRequestMessage(OnlineService.Message, uri, session, new List<string>{"message", "message_secured"});
            if (toDelete != null && toDelete.Any())
            {
                // Ids are comma-joined, so "7" and "9" become "7,9"; a null or empty sequence
                // sends no msgids parameter.
                request.Parameters.Add("msgids", string.Join(",", toDelete));
            }
            request.Method = HttpMethod.Delete;

            return request;
        }
    }
}
