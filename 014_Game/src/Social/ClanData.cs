/*
 * Holds a cached view of one clan for the local player and rebuilds it from the social service.
 * Refresh runs at most once every five minutes unless forced. It gathers credentials of the clan's
 * members plus either the requests received by the owner or the player's own sent requests, and
 * fetches all their player info in one call. The three Set methods then rebuild the member and
 * request lists by matching FedId, dropping entries that have no info. The player's membership
 * state is then derived from those lists.
 */
namespace Game.Social
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Game.Online;
    using Ixtarex.Util;
    using EngineOnline.OnlinePlatform;
    using EngineOnline.Engine;
    using Game.Utils;

    public class ClanData
    {
        /// <summary>
        /// Must be set before Refresh, which dereferences clan.Owner without a null check.
        /// </summary>
        public Clan clan { get; set; }

        /// <summary>
        /// Refresh sets this to Owner, PendingMember or Member; when no case applies, the previous
        /// value stays.
        /// </summary>
        public MembershipState playerMembership { get; set; }

        [SerializeAttribute]
        Credential _owner;
        public Credential owner
        {
            get { return _owner; }
        }

        [SerializeAttribute]
        private List<Player> _members = new List<Player>();
        public IEnumerable<Player> members
        {
            get { return _members; }
        }

        [SerializeAttribute]
        private List<PlayerRequest> _receivedRequests = new List<PlayerRequest>();
        /// <summary>
        /// If player is owner, received request is a request that a player wants to join
        /// </summary>
        public IEnumerable<PlayerRequest> receivedRequests
        {
            get { return _receivedRequests; }
        }

        [SerializeAttribute]
        private List<PlayerRequest> _sentRequests = new List<PlayerRequest>();
        /// <summary>
        /// If player is owner, sent request is a request that the owner of the clan wants to send to a player for joining
        /// </summary>
        public IEnumerable<PlayerRequest> sentRequests
        {
            get { return _sentRequests; }
        }

        [SerializeAttribute]
        bool _isRefreshing;

        /// <summary>
        /// DateTime.MinValue means the next Refresh passes the throttle.
        /// </summary>
        [SerializeAttribute]
        DateTime _lastRefresh;

        readonly TimeSpan _minRefreshDelay = TimeSpan.FromMinutes(5);

        public ClanData()
        {
            _lastRefresh = DateTime.MinValue;
        }

        public async Task<GameSocialComponent.SocialRequestResponse> Refresh(CancellationToken ct, GameSocialComponent socialComponent, Action<GameSocialComponent.SocialRequestResponse> callback, bool forceUpdate = false)
        {
            GameSocialComponent.SocialRequestResponse response = new GameSocialComponent.SocialRequestResponse();
            // Starts as Success, so a throttled call or one with no credentials to look up still
            // reports success.
            response.Status = Game.Online.RequestResponse.RequestStatus.Success;

            // With a refresh at 10:00, a call at 10:03 is skipped and one at 10:05 proceeds;
            // forceUpdate bypasses both the delay and the in-progress check.
            if (forceUpdate || (!_isRefreshing && ServerTime.Now - _lastRefresh >= _minRefreshDelay))
            {
                _isRefreshing = true;
                // Cleared before the awaits so that a failed lookup leaves it at MinValue and the
                // next call is not throttled; it is set to the current time only after success.
                _lastRefresh = DateTime.MinValue;

                List<string> credentials = new List<string>();
                if (this.clan.Members != null)
                    credentials = this.clan.Members.Select(o => o.Credential.FormattedCredential).ToList();

                _owner = this.clan.Owner.Credential;

                List<SocialRequestObject> receivedRequests = null;
                List<SocialRequestObject> sentRequests = null;

                // Owners look at requests received for the clan; everyone else looks at the
                // requests they sent.
                if (this.clan.Owner.FedId == socialComponent.FedId)
                {
                    this.playerMembership = MembershipState.Owner;
                    //get pending request on that clan
                    receivedRequests = await socialComponent.Session.GetService<SocialService>().GetPendingRequests(RequestObjectType.MembershipApproval, null, null, ct);
                    // Requests are kept only for this clan, and their requesters' credentials are
                    // added so their info arrives in the same lookup.
                    receivedRequests = receivedRequests.Where(request => request.Clan?.Id == this.clan.Id).ToList() ?? new List<SocialRequestObject>();

                    credentials.AddRange(receivedRequests.Select(r => r.Requester.Credential.FormattedCredential));
                }
                else
                {
                    sentRequests = await socialComponent.Session.GetService<SocialService>().GetSentPendingRequests(RequestObjectType.MembershipApproval, null, null, ct);
                    sentRequests = sentRequests.Where(request => request.Clan?.Id == this.clan.Id).ToList() ?? new List<SocialRequestObject>();

                    credentials.AddRange(sentRequests.Select(r => r.Requester.Credential.FormattedCredential));
                }
                
                List<PlayerInfo> friendInfo = new List<PlayerInfo>();

                // With no credentials, the lookup is skipped and friendInfo stays empty, so every
                // rebuilt list ends up empty.
                if (credentials.Count > 0)
                {
                    // All credentials travel as one comma-joined string, such as "a,b,c".
                    GameSocialComponent.PlayerInfoListResponse friendInfoResponse = await socialComponent.GetPlayersInfoTask(ct, string.Join(",", credentials));

                    if (friendInfoResponse.Status != Game.Online.RequestResponse.RequestStatus.Success)
                    {
                        response.Status = Game.Online.RequestResponse.RequestStatus.Failure;
                    }
                    else
                    {
                        friendInfo = friendInfoResponse.PlayerInfo;
                    }
                }

                // On failure, the lists, owner state and timestamp keep their earlier values.
                if (response.Status == Game.Online.RequestResponse.RequestStatus.Success)
                {
                    SetMembersInfo(friendInfo, this.clan.Members, socialComponent.FedId);
                    SetReceivedRequestsInfo(friendInfo, receivedRequests);
                    SetSentRequestsInfo(friendInfo, sentRequests);

                    // Any sent request for this clan marks the player as pending, ahead of Member;
                    // owners never reach this, because their sentRequests stays null and the list
                    // is rebuilt empty.
                    if (this._sentRequests.Count > 0)
                    {
                        this.playerMembership = MembershipState.PendingMember;
                    }
                    else if (this.playerMembership != MembershipState.Owner && this._members.Find(m => m.info.FedId == socialComponent.FedId) != null)
                    {
                        this.playerMembership = MembershipState.Member;
                    }

                    _lastRefresh = ServerTime.Now;
                }
            }

            // Cleared whether or not a refresh ran.
            _isRefreshing = false;

            // The callback receives the same response object that is returned.
            callback?.Invoke(response);

            return response;
        }

        /// <summary>
        /// The list is replaced, not merged; members without matching info are left out, and isMe
        /// marks the entry whose FedId equals the player's.
        /// </summary>
        void SetMembersInfo(List<PlayerInfo> friendInfo, List<ClanMember> members, string playerFedId)
        {
            this._members = new List<Player>();

            if (members == null)
                return;

            foreach (ClanMember member in members)
            {
                var info = friendInfo.Find(o => o.FedId == member.FedId);
                if (info != null)
                    this._members.Add(new Player { connection = null, info = info, isMe = info.FedId == playerFedId });
            }
        }

        /// <summary>
        /// Replaces the list; a null input, as on a non-owner refresh, leaves it empty.
        /// </summary>
        void SetReceivedRequestsInfo(List<PlayerInfo> friendInfo, List<SocialRequestObject> receivedRequests)
        {
            this._receivedRequests = new List<PlayerRequest>();

            if (receivedRequests == null)
                return;

            foreach (SocialRequestObject request in receivedRequests)
            {
                var info = friendInfo.Find(o => o.FedId == request.Requester.FedId);
                if (info != null)
                    this._receivedRequests.Add(new PlayerRequest { request = request, info = info });
            }
        }

        void SetSentRequestsInfo(List<PlayerInfo> friendInfo, List<SocialRequestObject> sentRequests)
        {
            this._sentRequests = new List<PlayerRequest>();

            if (sentRequests == null)
                return;

            foreach (SocialRequestObject request in sentRequests)
            {
                // Each sent request is the player's own, so every entry is marked isMe.
                var info = friendInfo.Find(o => o.FedId == request.Requester.FedId);
                if (info != null)
                    this._sentRequests.Add(new PlayerRequest { request = request, info = info, isMe = true });
            }
        }
    }
}
