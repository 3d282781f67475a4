/*
 * Builds unsent storage-service requests for profiles, keyed data and profile matching, and
 * defines the exception for a banned user. Profile and data paths embed the target credential
 * through ToUrlEncodedString. Two private maps turn the Operation and Visibility enums into their
 * wire names. Every enum member has an entry, so a lookup fails, with KeyNotFoundException, only
 * for a value cast from an undefined number. Optional parameter sets are written through the same
 * indexer after the fixed values, so a repeated key is assigned last.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;

namespace EngineOnline.OnlinePlatform
{
    /// <summary>
    /// Carries the ban details alongside the failed-request data held by its base exception.
    /// </summary>
    public class UserBannedException : OnlineRequestFailedException
    {
        public BannedFrom BanInfo { get; protected set; }

        /// <summary>
        /// Passes only the message to the base and does not assign Reason itself.
        /// </summary>
        public UserBannedException(BannedFrom bannedFrom, string message)
            : base(message)
        {
            this.BanInfo = bannedFrom;
        }

        /// <summary>
        /// Copies the message, responses, request and inner exception from an existing failure and
        /// attaches the ban details.
        /// </summary>
        public UserBannedException(BannedFrom bannedFrom, OnlineRequestFailedException e)
            : this(bannedFrom, e.Message, e.Responses, e.FedRequest, e.InnerException) { }

        /// <summary>
        /// A single response is wrapped in a one-element list, so a null response still yields a
        /// list holding one null entry.
        /// </summary>
        public UserBannedException(BannedFrom bannedFrom,
                               string message,
                               HttpResponseMessage failedRequestResponse = null,
                               FedRequestMessage request = null,
                               System.Exception innerException = null)
            : this(bannedFrom, message, new List<HttpResponseMessage>{failedRequestResponse},
                request, innerException) { }

        public UserBannedException(BannedFrom bannedFrom,
                                    string message,
                                    List<HttpResponseMessage> failedRequestResponses,
                                    FedRequestMessage request = null,
                                    System.Exception innerException = null)
            : base(message, failedRequestResponses, request, innerException)
        {
            this.BanInfo = bannedFrom;
            this.Responses = failedRequestResponses;
            this.FedRequest = request;

            // Reason names the status through enum formatting, so a 403 response gives "Failed
            // with code Forbidden". With no Response, the null formats as empty, leaving "Failed
            // with code ".
            this.Reason = string.Format("Failed with code {0}", this.Response?.StatusCode);
        }
    }

    public static class StorageApi
    {
        public enum Operation { Set, Add, Increment, Append, Merge, BatchSet, Delete, BatchDelete }
        public enum Visibility { Private, Public, PublicWrite, Restricted, PrivateRestricted, Hidden }

        private static readonly Dictionary<Operation, string> OperationName = new Dictionary<Operation, string>
        {
            { Operation.Set, "set" },
            { Operation.Add, "add" },
            { Operation.Increment, "increment" },
            { Operation.Append, "append" },
            { Operation.Merge, "merge" },
            { Operation.BatchSet, "batch_set" },
            { Operation.Delete, "delete" },
            { Operation.BatchDelete, "batch_delete" },
        };

        private static readonly Dictionary<Visibility, string> VisibilityName = new Dictionary<Visibility, string>
        {
            { Visibility.Private, "private" },
            { Visibility.Public, "public" },
            { Visibility.PublicWrite, "public_write" },
            { Visibility.Restricted, "restricted" },
            { Visibility.PrivateRestricted, "private_restricted" },
            { Visibility.Hidden, "hidden" },
        };

        public static FedRequestMessage GetProfileRequest(Session session, Credential credential, string scope, string selector, List<string> includeFields)
        {
            var uri = $"profiles/{credential.ToUrlEncodedString()}/myprofile";
            if (!string.IsNullOrEmpty(selector))
            {
                uri += $"/{selector}";
            }
            var request = new FedRequestMessage(OnlineService.Storage, uri, session, scope);

            // The null-conditional makes a null list compare as false, so include_fields is sent
            // only for a non-empty list; "name" and "level" are sent as "name,level".
            if (includeFields?.Count > 0)
            {
                request.Parameters["include_fields"] = string.Join(",", includeFields);
            }

            return request;
        }

        public static FedRequestMessage SetProfileRequest(Session session, Credential credential, string scope, string profileString, string selector = null,
            Visibility? visibility = null, Operation operation = Operation.Set, EntityTagHeaderValue etag = null, bool alertKairos = false)
        {
            var uri = $"profiles/{credential.ToUrlEncodedString()}/myprofile";
            if (!string.IsNullOrEmpty(selector))
            {
                uri += $"/{selector}";
            }
            var request = new FedRequestMessage(OnlineService.Storage, uri, session, scope);
            request.Method = HttpMethod.Post;

            // An entity tag is sent as If-Match, so under standard HTTP semantics the write
            // applies only while the stored tag still matches.
            if (etag != null)
            {
                request.Headers.IfMatch.Add(etag);
            }
            // Set is the default and sends no operation parameter; any other value sends its wire
            // name, for example Increment as "increment".
            if (operation != Operation.Set)
            {
                request.Parameters["operation"] = OperationName[operation];
            }
            if (visibility.HasValue)
            {
                // Without a selector, visibility covers the whole profile as a JSON object keyed
                // "*", so Public gives {"*":"public"}. With a selector, the bare name "public"
                // applies to that field.
                request.Parameters["visibility"] = string.IsNullOrEmpty(selector) ?
                    $"{{\"*\":\"{VisibilityName[visibility.Value]}\"}}"
                    : VisibilityName[visibility.Value];
            }
            if (alertKairos)
            {
                request.Parameters["alert_kairos"] = "True";
            }

            // The profile body is always assigned, whatever its value.
            request.Parameters["object"] = profileString;
            return request;
        }

        public static FedRequestMessage GetProfileFieldRequest(Session session, Credential credential, string scope,
            string selector)
        {
            // Unlike GetProfileRequest, selector is appended unconditionally, so an empty one
            // leaves a trailing slash.
            var uri = $"profiles/{credential.ToUrlEncodedString()}/myprofile/{selector}";

            return new FedRequestMessage(OnlineService.Storage, uri, session, scope);
        }

        public static FedRequestMessage GetBatchProfiles(Session session, string credentials, string include_fields)
        {
            string uri = "/profiles";
            FedRequestMessage request = new FedRequestMessage(OnlineService.Storage, uri, session, Scope.Storage);
            request.Parameters["credentials"] = credentials;
            // credentials is passed through as one preformatted string; include_fields is added
            // only when non-empty.
            if (!string.IsNullOrEmpty(include_fields)) request.Parameters["include_fields"] = include_fields;
            return request;
        }

        public static FedRequestMessage PostDeleteProfileRequest(Session session, Credential credential, string scope)
        {
            var uri = $"profiles/{credential.ToUrlEncodedString()}/myprofile/delete";
            var request = new FedRequestMessage(OnlineService.Storage, uri, session, scope);
            request.Method = HttpMethod.Post;

            return request;
        }

        public static FedRequestMessage GetDataRequest(Session session, Credential credential, string scope, string selector)
        {
            var uri = $"data/{credential.ToUrlEncodedString()}/{selector}";

            return new FedRequestMessage(OnlineService.Storage, uri, session, scope);
        }

        public static FedRequestMessage PutDataRequest(Session session, Credential credential, string scope,
            string selector, string data, RequestParameters optionalParams)
        {
            var uri = $"data/{credential.ToUrlEncodedString()}/{selector}";
            var request = new FedRequestMessage(OnlineService.Storage, uri, session, scope);
            
            request.Method = HttpMethod.Post;
            // data is set before optionalParams are copied, so an optional entry keyed "data" is
            // assigned last.
            request.Parameters["data"] = data;

            if (optionalParams != null)
            {
                foreach (var entry in optionalParams)
                {
                    request.Parameters[entry.Key] = entry.Value;
                }
            }

            return request;
        }

        public static FedRequestMessage SearchDataRequest(Session session, Credential credential, string scope,
            string category, RequestParameters optionalParams)
        {
            var uri = $"data";
            var request = new FedRequestMessage(OnlineService.Storage, uri, session, scope);
            request.Method = HttpMethod.Get;
            // optionalParams is enumerated without a null check, so it must be non-null here.
            foreach (var entry in optionalParams)
            {
                request.Parameters[entry.Key] = entry.Value;
            }

            return request;
        }

        public static FedRequestMessage DeleteDataRequest(Session session, Credential credential, string scope, string selector)
        {
            var uri = $"data/{credential.ToUrlEncodedString()}/{selector}/delete";
            var request = new FedRequestMessage(OnlineService.Storage, uri, session, scope);
            request.Method = HttpMethod.Post;

            return request;
        }

        public static FedRequestMessage GetMatchesRequest(Session session, string name, int limit, string include_fields, Dictionary<string, string> profile_override = null )
        {
            string uri = "/profiles/matchers/" + name + "/matches";

            FedRequestMessage request = new FedRequestMessage(OnlineService.Storage, uri, session, Scope.Storage);
            // limit is assigned as an int rather than its string form.
            request.Parameters["limit"] = limit;
            request.Parameters.TryAdd("include_fields", include_fields);

            if (profile_override != null)
            {
                // Override entries are written after limit and include_fields, so keys with those
                // names are assigned last.
                foreach (var entry in profile_override)
                {
                    request.Parameters[entry.Key] = entry.Value;
                }
            }
                
            return request;
        }

        public static FedRequestMessage SetVisibilityObject(Session session, string selector, Visibility visibility)
        {
            // The selector is appended to the visibility path, and only the bare visibility name
            // is sent, never the "*" object form.
            string uri = "/profiles/me/myprofile/visibility/" + selector;
            FedRequestMessage request = new FedRequestMessage(OnlineService.Storage, uri, session, Scope.Storage);
            request.Method = HttpMethod.Post;
            request.Parameters["visibility"] = VisibilityName[visibility];
            return request;
        }

        public static FedRequestMessage GetVisibilityObject(Session session)
        {
            string uri = "/profiles/me/myprofile/visibility";
            FedRequestMessage request = new FedRequestMessage(OnlineService.Storage, uri, session, Scope.Storage);
            request.Method = HttpMethod.Get;
            return request;
        }
    }
}
