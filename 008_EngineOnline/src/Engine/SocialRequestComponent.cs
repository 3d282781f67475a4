using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Engine;
using EngineOnline.OnlinePlatform;
using System;

namespace EngineOnline.Engine
{
    [Component("Online Platform/Social/Social Request", false)]
    public class SocialRequestComponent : SocialBaseComponent
    {
        public async Task<List<SocialRequestObject>> GetAddConnectionRequest(
            Credential targetCredential,
            string connectionType = "friend",
            Credential? requesterCredential = null,
            bool requiredApproval = true,
            bool alertKairos = false,
            CancellationToken ct = default)
        {
            // CancellationToken.None equals default, so passing it explicitly also falls back to
            // the component's own token.
            if (ct == default)
            {
                ct = CancellationToken;
            }
 

            var requests = await (Session?.GetService<SocialService>()?.GetAddConnectionRequest(
                targetCredential, 
                connectionType, 
                requesterCredential, 
                requiredApproval, 
                alertKairos, 
                ct) ?? Task.FromResult<List<SocialRequestObject>>(null));

            // A null result from the service is turned into an empty list, so callers never
            // receive null from this method.
            return requests ?? new List<SocialRequestObject>();
        }

 

        
        public async Task<List<EngineOnline.OnlinePlatform.SocialConnection>> ListConnections(
            string connectionType = "friend",
            TimeSpan? timeSinceLastLogin = null,
            uint? limit = null,
            bool? online = null,
            CancellationToken ct = default)  
        {
            if (ct == default)
            {
                ct = CancellationToken;
            }
                

            // Arguments left null are passed to the service as given.
            var requests = await (Session?.GetService<SocialService>()?.ListConnections(
                connectionType, 
                timeSinceLastLogin, 
                limit, 
                online, 
                ct) ?? Task.FromResult<List<EngineOnline.OnlinePlatform.SocialConnection>>(null));
            // A null result from the service becomes an empty list, matching the other listing
            // methods.
            return requests ?? new List<EngineOnline.OnlinePlatform.SocialConnection>();
        }
        


        /*
     <summary>
     Gets pending requests associated to FP
     </summary>
     - **requestType**: Optional type of request (FRIEND, PLAYER_INVITE, etc.)
     - **limit**: The maximum number of requests to show per page
     - **offset**: The offset into the requests collection to start
     - **status**: The status of the request to retrieve (APPROVED, PENDING, REJECTED)
    */
        public async Task<List<SocialRequestObject>> GetPendingRequests(string requestType = null, uint limit = 100, uint offset = 0, CancellationToken ct = default, string status = null)
        {
            // Same fallback as above: an unset token is replaced by the component's token, tying
            // the call to the component's lifetime.
            if (ct == default)
            {
                ct = CancellationToken;
            }
               

            // Status goes in last, after the named arguments; a null status is passed through.
            var requests = await (Session?.GetService<SocialService>()?.GetPendingRequests(requestType, limit: limit, offset: offset, ct: ct, status) ?? Task.FromResult<List<SocialRequestObject>>(null));
            return requests ?? new List<SocialRequestObject>();
        }


        /*
         <summary>
         Gets pending requests sent by current session
         </summary>
        - **requestType**: Optional type of request (FRIEND, PLAYER_INVITE, etc.)
        - **limit**: The maximum number of requests to show per page
        - **offset**: The offset into the requests collection to start
        */
        public async Task<List<SocialRequestObject>> GetSentPendingRequests(string requestType = null, uint limit = 100, uint offset = 0, CancellationToken ct = default)
        {
            // Unlike GetPendingRequests, there is no status filter here.
            if (ct == default)
            {
                ct = CancellationToken;
            }


            var requests = await (Session?.GetService<SocialService>()?.GetSentPendingRequests(requestType, limit: limit, offset: offset, ct: ct) ?? Task.FromResult<List<SocialRequestObject>>(null));
            return requests ?? new List<SocialRequestObject>();
        }



        /*
        <summary>
        Cancel a sent pending request
        </summary>
        - **requestId**: RequestId to cancel
        */
        public async Task CancelSentPendingRequests(string requestId, CancellationToken ct)
        {
            // An empty or null id is ignored without calling the service.
            if (string.IsNullOrEmpty(requestId))
                return;

            await (Session?.GetService<SocialService>()?.CancelSentPendingRequest(requestId, ct) ?? Task.CompletedTask);

            
        }



        /*
        <summary>
        Deletes a connection or a request
        </summary>
        - **targetCredential**: attribute includes `credentialType`, and `credentialId` where the `credentialType` is the source that the game provides the `credentialId` from, like a Kairos Id or Battlenet BNET Id.
        - **connectionType**: Main type of connection for these credentials (ex: "friend")
        */
        public async Task GetDeleteConnectionRequests(Credential targetCredential, string connectionType = "friend", CancellationToken ct = default)
        {
            // Nothing is sent when the connection type is empty or the credential is not valid;
            // the caller gets no error in that case.
            if (string.IsNullOrEmpty(connectionType) || !targetCredential.IsValid)
                return;

             await (Session?.GetService<SocialService>()?.GetDeleteConnectionRequest(
                    targetCredential,
                    connectionType,
                    ct) ?? Task.CompletedTask);
        }

        /*
         <summary>
         Make an approval or a rejection choice on a request
         </summary>
         - **op**: choice - accept/reject
         - **requestId**: request's id
        */

        public async Task<SocialRequestObject> MakeChoiceOnPendingRequest(SocialApi.RequestOperation op, string requestId, CancellationToken ct)
        {
            // Returns null for an empty or null id, so callers must handle null as well as the
            // service result.
            if (string.IsNullOrEmpty(requestId))
                return null;


            return await (Session?.GetService<SocialService>()?.MakeChoiceOnPendingRequest(op, requestId, ct) ?? Task.FromResult<SocialRequestObject>(null));
        }
        

        


    }
}
