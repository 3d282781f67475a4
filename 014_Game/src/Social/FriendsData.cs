/*
 * Keeps a cached copy of the local player's friends and of pending sent and received friend
 * requests, each paired with the other player's profile info. The send, answer, cancel and delete
 * operations call the social component and then either patch a local list or call Refresh, which
 * reloads at most once per five minutes unless forced. LoadFriendsAndRequests fetches friends
 * (optionally), sent requests and received requests, and gathers all their credentials into one
 * comma-joined profile query. SetFriendsInfo and SetRequestsInfo then replace the lists wholesale.
 * The first failing step's response is returned, and the lists loaded earlier are left as they
 * were.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EngineOnline.OnlinePlatform;
using Game.Online;
using Game.Utils;
using Ixtarex.Util;

namespace Game.Social
{
    public class FriendsData
    {
        /// <summary>
        /// Set while a load is running; an unforced Refresh will not start a second load while it
        /// is true.
        /// </summary>
        [Serialize] bool _isRefreshing;
        [Serialize] List<Player> _friends = new List<Player>();
        /// <summary>
        /// MinValue means never loaded or last load failed; since any current time is more than
        /// five minutes past MinValue, the next unforced Refresh loads at once.
        /// </summary>
        [Serialize] DateTime _lastRefresh;
        [Serialize] List<PlayerRequest> _sentRequests = new List<PlayerRequest>();
        [Serialize] List<PlayerRequest> _receivedRequests = new List<PlayerRequest>();

        /// <summary>
        /// The value -1 turns off the profile-version filter in validProfileFriends.
        /// </summary>
        public int UserProfileVersion { get; set; } = -1;

        readonly TimeSpan _minRefreshDelay = TimeSpan.FromMinutes(5);


        public IEnumerable<Player> friends { get { return _friends; } }

        public IEnumerable<Player> validProfileFriends
        {
            get
            {
                // Evaluated lazily on each enumeration, so it reflects later changes to _friends
                // and UserProfileVersion; with a version of 3, only friends whose
                // CurrentProfileVersion is 3 are yielded.
                return _friends.Where(f =>
                    UserProfileVersion == -1 || f.info.CurrentProfileVersion == UserProfileVersion);
            }
        }

        public IEnumerable<PlayerRequest> sentRequests { get { return _sentRequests; } }

        public IEnumerable<PlayerRequest> receivedRequests { get { return _receivedRequests; } }

        public FriendsData()
        {
            _lastRefresh = DateTime.MinValue;
        }

        /// <summary>
        /// Non-anonymous friends and every pending sent request both count against the cap; e.g. 3
        /// friends plus 2 sent requests with a max of 5 gives 5 &lt; 5, so false.
        /// </summary>
        public bool CanAddNewFriend(int maxInGameFriends)
        {
            var inGameFriendsCount =
                _friends.FindAll(o => o.connection.Credential.CredentialType != CredentialType
                    .anonymous).Count; // count friends added
            return (inGameFriendsCount + _sentRequests.Count < maxInGameFriends); // count sent requests
        }

        /// <summary>
        /// Anonymous-credential friends are ignored, so a matching FedId on an anonymous friend
        /// still returns false.
        /// </summary>
        public bool IsInGameFriend(string fedId)
        {
            return _friends.Find(o =>
                       o.connection.Credential.CredentialType != CredentialType.anonymous &&
                       o.info.FedId == fedId) !=
                   null;
        }

        public bool IsSentRequest(string fedId)
        {
            return _sentRequests.Find(o => o.info.FedId == fedId) != null;
        }

        public bool IsReceivedRequest(string fedId)
        {
            return _receivedRequests.Find(o => o.info.FedId == fedId) != null;
        }

        /// <summary>
        /// On success, the callback is handed to a forced, requests-only Refresh and receives the
        /// refresh result, while the method still returns the send response. On an Error substatus,
        /// a full forced refresh runs first with no callback, and then the callback gets the send
        /// response. Other failures skip refreshing.
        /// </summary>
        public async Task<GameSocialComponent.SocialRequestResponse> SendFriendRequest(CancellationToken ct,
            GameSocialComponent socialComponent, string fedId, Action<GameSocialComponent.SocialRequestResponse> callback)
        {
            var response =
                await socialComponent.SendFriendRequestTask(ct, (Credential)fedId);
            if (response.Status == RequestResponse.RequestStatus.Success)
            {
                await Refresh(ct, socialComponent, callback, true, false);
                return response;
            }
            if (response.SubStatus == SocialRequestStatus.Error)
            {
                await Refresh(ct, socialComponent, null, true, true);
            }
            callback?.Invoke(response);
            return response;
        }

        public async Task<GameSocialComponent.SocialRequestResponse> AnswerFriendRequest(CancellationToken ct,
            GameSocialComponent socialComponent, string requestId, SocialApi.RequestOperation op,
            Action<GameSocialComponent.SocialRequestResponse> callback)
        {
            var response =
                await socialComponent.AnswerFriendRequestTask(ct, op, requestId, false);
            if (response.Status == RequestResponse.RequestStatus.Success)
            {
                // The friends list is reloaded only when the request was accepted; a rejection
                // only changes the request lists.
                await Refresh(ct, socialComponent, callback, true, op == SocialApi.RequestOperation.accept);
                return response;
            }
            if (response.SubStatus == SocialRequestStatus.Error)
            {
                await Refresh(ct, socialComponent, null, true, true);
            }
            callback?.Invoke(response);
            return response;
        }

        public async Task<GameSocialComponent.SocialRequestResponse> CancelFriendRequest(CancellationToken ct,
            GameSocialComponent socialComponent, string requestId, Action<GameSocialComponent.SocialRequestResponse> callback)
        {
            var response =
                await socialComponent.CancelFriendRequestTask(ct, requestId);

            if (response.Status == RequestResponse.RequestStatus.Success)
            {
                // A successful cancel is applied locally by request id instead of reloading from
                // the server.
                _sentRequests.RemoveAll(o => o.request.Id == requestId);
            }
            else if (response.SubStatus == SocialRequestStatus.Error)
            {
                await Refresh(ct, socialComponent, null, true, true);
            }
            callback?.Invoke(response);
            return response;
        }

        public async Task<GameSocialComponent.SocialRequestResponse> DeleteFriend(CancellationToken ct,
            GameSocialComponent socialComponent, Credential targetCredential,
            Action<GameSocialComponent.SocialRequestResponse> callback)
        {
            var response =
                await socialComponent.DeleteFriendTask(ct, targetCredential);
            if (response.Status == RequestResponse.RequestStatus.Success)
            {
                // The local removal matches on the connection's FedId against the credential's
                // string form.
                _friends.RemoveAll(o => o.connection.FedId == (string)targetCredential);
            }
            // Runs a full forced reload whatever the delete outcome, so the lists always end up
            // matching the server.
            await Refresh(ct, socialComponent, null, true, true);
            callback?.Invoke(response);
            return response;
        }

        /// <summary>
        /// Returns and reports success when throttled: a call three minutes after the last load
        /// with forceUpdate false fetches nothing but still invokes the callback with Success.
        /// </summary>
        public async Task<GameSocialComponent.SocialRequestResponse> Refresh(CancellationToken ct, GameSocialComponent socialComponent,
            Action<GameSocialComponent.SocialRequestResponse> callback,
            bool forceUpdate = false, bool refreshFriends = true)
        {
            var response = new GameSocialComponent.SocialRequestResponse {Status = RequestResponse.RequestStatus.Success};
            if (forceUpdate || (!_isRefreshing && ServerTime.Now - _lastRefresh >= _minRefreshDelay))
            {
                _isRefreshing = true;
                // Cleared before loading so that, if the load fails, the next unforced call
                // retries instead of waiting five minutes.
                _lastRefresh = DateTime.MinValue;

                var failedResponse = await LoadFriendsAndRequests(ct, socialComponent, refreshFriends);
                if (failedResponse != null)
                {
                    response = failedResponse;
                }
            }

            _isRefreshing = false;
            callback?.Invoke(response);
            return response;
        }

        /// <summary>
        /// Returns null on full success, otherwise the response of the first call that failed,
        /// before any list is replaced.
        /// </summary>
        async Task<GameSocialComponent.SocialRequestResponse> LoadFriendsAndRequests(CancellationToken ct,
            GameSocialComponent socialComponent, bool refreshFriends)
        {
            var credentials = new List<string>();
            var socialConnections = new List<SocialConnection>();

            if (refreshFriends)
            {
                var friendsResponse =
                    await socialComponent.GetFriendsTask(ct);
                if (friendsResponse.Status != RequestResponse.RequestStatus.Success)
                {
                    return friendsResponse;
                }
                // Null connections are dropped before their credentials are collected.
                socialConnections = friendsResponse.Connection.FindAll(o => o != null);
                credentials.AddRange(socialConnections.Select(o =>
                    o.Credential.FormattedCredential));
            }

            var sentRequestsResponse =
                await socialComponent.GetSentFriendRequestsTask(ct);
            if (sentRequestsResponse.Status != RequestResponse.RequestStatus.Success)
            {
                return sentRequestsResponse;
            }

            // Sent requests without a Connector are dropped, since their credential and later
            // profile match come from it.
            var sentRequests = sentRequestsResponse.RequestList.FindAll(o => o.Connector != null);
            credentials.AddRange(sentRequests.Select(o => o.Connector.Credential.FormattedCredential));

            var receivedRequestsResponse =
                await socialComponent.GetReceivedFriendRequestsTask(ct);
            if (receivedRequestsResponse.Status != RequestResponse.RequestStatus.Success)
            {
                return receivedRequestsResponse;
            }

            // Received requests without a Requester are dropped for the same reason.
            var receivedRequests = receivedRequestsResponse.RequestList.FindAll(o => o.Requester != null);
            credentials.AddRange(receivedRequests.Select(o =>
                o.Requester.Credential.FormattedCredential));

            var friendInfo = new List<PlayerInfo>();
            // With no credentials the profile query is skipped, and the lists being refreshed
            // become empty.
            if (credentials.Count > 0)
            {
                var friendInfoResponse =
                    await socialComponent.GetPlayersInfoTask(ct, string.Join(",", credentials));
                if (friendInfoResponse.Status != RequestResponse.RequestStatus.Success)
                {
                    return friendInfoResponse;
                }
                friendInfo = friendInfoResponse.PlayerInfo;
            }

            // When refreshFriends is false, _friends keeps its previous contents.
            if (refreshFriends)
            {
                SetFriendsInfo(friendInfo, socialConnections);
            }
            SetRequestsInfo(friendInfo, sentRequests, receivedRequests);

            // Stamped only after every step has succeeded.
            _lastRefresh = ServerTime.Now;
            return null;
        }

        /// <summary>
        /// Entries are matched to profiles by FedId; a connection with no matching profile is left
        /// out, and the first match wins if profiles repeat.
        /// </summary>
        void SetFriendsInfo(List<PlayerInfo> friendInfo, List<SocialConnection> friends)
        {
            var friendsInfo = new List<Player>();
            foreach (var connection in friends)
            {
                var info = friendInfo.Find(f => f.FedId == connection.FedId);
                if (info != null)
                {
                    friendsInfo.Add(new Player {connection = connection, info = info});
                }
            }
            _friends = friendsInfo;
        }

        /// <summary>
        /// Sent requests match on the Connector's FedId and received ones on the Requester's;
        /// unmatched requests are dropped.
        /// </summary>
        void SetRequestsInfo(List<PlayerInfo> friendInfo, List<SocialRequestObject> sentRequests,
            List<SocialRequestObject> receivedRequests)
        {
            var sentRequestsInfo = new List<PlayerRequest>();
            foreach (var request in sentRequests)
            {
                var info = friendInfo.Find(f => f.FedId == request.Connector.FedId);
                if (info != null)
                {
                    sentRequestsInfo.Add(new PlayerRequest {request = request, info = info});
                }
            }
            _sentRequests = sentRequestsInfo;

            var receivedRequestsInfo = new List<PlayerRequest>();
            foreach (var request in receivedRequests)
            {
                var info = friendInfo.Find(f => f.FedId == request.Requester.FedId);
                if (info != null)
                {
                    receivedRequestsInfo.Add(new PlayerRequest {request = request, info = info});
                }
            }
            _receivedRequests = receivedRequestsInfo;
        }
    }
}
