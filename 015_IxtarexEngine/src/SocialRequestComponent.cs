using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.Aspects;

namespace Ixtarex.Engine
{
    /// <summary>
    /// The Social Request Component for client-server remote calls. Inherits from SocialBaseComponent.
    /// </summary>
    [Component("Online Platform/Social/Social Request", false)]
    public class SocialRequestComponent : SocialBaseComponent
    {

        /// <summary>
        /// This method gets all social pending requests. Can do multiple parts of filtering based on query parameters.
        /// </summary>
        /// <param name="requestType">The type of the request(invite, friend, partner, etc.)</param>
        /// <param name="limit">Limit of the number of requested elements.</param>
        /// <param name="ct">The associated cancellation token.</param>
        /// <returns>Task of List of type <see cref="SocialRequestObject"/></returns>
        [Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server)]
        public async Task<List<SocialRequestObject>> GetPendingRequests(string requestType = null, uint limit = 100,
            uint offset = 0, CancellationToken ct = default, string status = null)
        {
            // A default token is replaced by the component's own token, so these calls still stop
            // with the component.
            if (ct == default(CancellationToken))
            {
                ct = CancellationToken;
            }

            var remoteRequestContext = this.RemoteRequest();
            if (remoteRequestContext.ShouldInvoke)
            {
                // Null requestType is sent as an empty string across the remote boundary, but a
                // local call passes it through as null.
                return (List<SocialRequestObject>)await remoteRequestContext.InvokeAsync(requestType ?? "",
                    limit, offset, ct, status);
            }

            // Falls back to an empty list when the service returns null; a null Session or service
            // still makes the await throw.
            return await Session?.GetService<SocialService>()?.GetPendingRequests(requestType,
                limit, offset, ct, status) ?? new List<SocialRequestObject>();
        }

        /// <summary>
        /// This method returns pending requests sent by the user.
        /// </summary>
        [Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server)]
        public async Task<List<SocialRequestObject>> GetSentPendingRequests(string requestType = null,
            uint limit = 100, uint offset = 0, CancellationToken ct = default)
        {
            if (ct == default(CancellationToken))
            {
                ct = CancellationToken;
            }

            var remoteRequestContext = this.RemoteRequest();
            if (remoteRequestContext.ShouldInvoke)
            {
                // Same rule as GetPendingRequests: a null type is forwarded as an empty string.
                return (List<SocialRequestObject>)await remoteRequestContext.InvokeAsync(requestType ?? "",
                    limit, offset, ct);
            }

            return await Session?.GetService<SocialService>()?.GetSentPendingRequests(requestType,
                limit, offset, ct) ?? new List<SocialRequestObject>();
        }
        
        /// <summary>
        /// Cancels the request by using the request id.
        /// </summary>
        /// <param name="requestId">Request ID</param>
        [Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server)]
        public async Task CancelSentPendingRequests(string requestId, CancellationToken ct)
        {
            // Empty ids are dropped before forwarding, so no remote call is made for them.
            if (string.IsNullOrEmpty(requestId))
                return;

            if (this.RemoteCall().CheckAndInvoke(requestId, ct))
                return;

            // Unlike the list methods, there is no fallback here, so a null session or service
            // throws.
            await Session?.GetService<SocialService>()?.CancelSentPendingRequest(requestId, ct);
        }

        /// <summary>
        /// This method sends request to LCS to remove the connection from the imposed credential user.
        /// Eg: targetCredential's request will send the request to disconnect user 1 to user 2 in LCS.
        /// </summary>
        /// <param name="targetCredential">Credential of the user to have connection removed from.</param>
        /// <param name="connectionType">The type of the connection to remove(friends, partners, blocked, etc).</param>
        /// <param name="ct">The associated cancellation token.</param>
        /// <returns>Task representing whether connection was removed successfully or not.</returns>
        [Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server)]
        public async Task GetDeleteConnectionRequests(Credential targetCredential,
            string connectionType = SocialApi.FriendKey, CancellationToken ct = default)
        {
            // Both checks run before forwarding, so an invalid credential or empty type never
            // leaves this side.
            if (string.IsNullOrEmpty(connectionType) || !targetCredential.IsValid) 
                return;

            if (this.RemoteCall().CheckAndInvoke(targetCredential, connectionType, ct))
                return;

            await Session?.GetService<SocialService>()?.GetDeleteConnectionRequest(targetCredential, connectionType, ct);
        }
        
        /// <summary>
        /// Gets the add connection request. This request can be both accepted and rejected as the status is set to
        /// pending.
        /// </summary>
        /// <param name="connectionType">Connection type.</param>
        /// <param name="targetCredential">The credential the request is going to be valid for.</param>
        /// <param name="ct">The ct.</param>
        /// <returns>Task List of Social Request Objects</returns>
        [Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server)]
        public async Task<List<SocialRequestObject>> GetAddConnectionRequest(Credential targetCredential,
            string connectionType = SocialApi.FriendKey, Credential? requesterCredential = null,
            bool requiredApproval = true, bool alertKairos = false, CancellationToken ct = default)
        {
            // Unlike the cancel and delete methods, there is no argument validation here; the
            // service gets whatever was passed.
            if (ct == default(CancellationToken))
            {
                ct = CancellationToken;
            }

            var remoteRequestContext = this.RemoteRequest();
            if (remoteRequestContext.ShouldInvoke)
            {
                return (List<SocialRequestObject>)await remoteRequestContext.InvokeAsync(
                    targetCredential, connectionType, requesterCredential, requiredApproval, alertKairos, ct);
            }

            return await Session?.GetService<SocialService>()?.GetAddConnectionRequest(
                       targetCredential, connectionType, requesterCredential, requiredApproval, alertKairos, ct) ??
                   new List<SocialRequestObject>();
        }

        /// <summary>
        /// This method gets all connections. Can do multiple parts of filtering based on query parameters.
        /// </summary>
        /// <param name="connectionType">The type of the request(friends, partners, pending_sent, pending_accepted, etc)</param>
        /// <param name="limit">Limit of the number of requested elements.</param>
        /// <param name="timeSinceLastLogin">Filter to limit results after the TimeSpan in minutes.</param>
        /// <param name="online">Filter to limit to only online players.</param>
        /// <param name="ct">The associated cancellation token.</param>
        /// <returns>Task of List of type <see cref="SocialConnection"/></returns>
        [Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server)]
        public async Task<List<SocialConnection>> ListConnections(string connectionType = SocialApi.FriendKey,
            TimeSpan? timeSinceLastLogin = null, uint? limit = null, bool? online = null, CancellationToken ct = default)
        {
            // A null timeSinceLastLogin, limit or online means that filter is not applied and is
            // forwarded as null.
            if (ct == default(CancellationToken))
            {
                ct = CancellationToken;
            }

            var remoteRequestContext = this.RemoteRequest();
            if (remoteRequestContext.ShouldInvoke)
            {
                return (List<SocialConnection>)await remoteRequestContext.InvokeAsync(
                    connectionType, timeSinceLastLogin, limit, online, ct);
            }

            return await Session?.GetService<SocialService>()?.ListConnections(
                       connectionType, timeSinceLastLogin, limit, online, ct) ?? 
                   new List<SocialConnection>();
        }

        /// <summary>
        /// Make choice on pending request.
        /// </summary>
        /// <param name="op">The operation to perform on the pending request as per <see cref="SocialApi.RequestOperation"/> enumeration. </param>
        /// <param name="requestId">Request id of the pending request to make choice on.</param>
        /// <param name="ct">The associated cancellation token.</param>
        /// <returns>Task of the request</returns>
        [Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server)]
        public async Task<SocialRequestObject> MakeChoiceOnPendingRequest(
            SocialApi.RequestOperation op, string requestId, CancellationToken ct)
        {
            // Returns null, not an empty object, for a missing request id.
            if(string.IsNullOrEmpty(requestId))
                return null;

            var remoteRequestContext = this.RemoteRequest();
            if (remoteRequestContext.ShouldInvoke)
            {
                return (SocialRequestObject)await remoteRequestContext.InvokeAsync(op, requestId, ct);
            }

            // Can also throw here when there is no session or service, since the awaited task
            // would be null.
            return await Session?.GetService<SocialService>()?.MakeChoiceOnPendingRequest(op, requestId, ct);
        }
    }
}
