/*
 * Runs clan membership operations for the local player: joining a clan, cancelling a join request,
 * answering join requests, and sending, withdrawing and answering invites. Each operation has up
 * to three parts. A Task method calls the clan or social service and turns exceptions into a
 * SocialRequestStatus. A wrapper checks preconditions such as membership, capacity and rank
 * permissions, then refreshes the cached clan info. A Callback runs _CommonClanCallback and, on
 * success, sends "notification;id" messages to the affected players. The Message methods take a
 * notification and its tokens and only reload local clan and request state. Shared state is the
 * cached player clan id, _clansInfo and the pending requests read through _GetClanRequests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using static EngineOnline.OnlinePlatform.SocialApi;
using Game.Components.PlayerProfile;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Social
{
    public partial class GameSocialComponent : SocialComponent, IFastAccess
    {
		#region Google achievements
        private JsonFile<List<GoogleAchievementCache>> _googleCachedInfo;
        private bool _achievInit;
        private PlayerProgressionComponent _owner;

        private const int SAVE_RETRY_COUNT = 3;
        private const string GOOGLE_ACHIEVEMENT_CACHE = "GoogleAchievement";
        #endregion

        private ChatUser _chatPlayer;
        /// <summary>
        /// Event ids sent through a clan chat room; _JoinClanTask sends the new-member one with the
        /// joining player's empire name as its payload.
        /// </summary>
        public const string CHAT_EVENT_NEW_MEMBER_ID = "clan.NEW_MEMBER";
        public const string CHAT_EVENT_ABDICATE_ID = "clan.ABDICATE";
        public const string CHAT_EVENT_RANK_CHANGE_ID = "clan.RANK_CHANGE";
        #region Clans logic
        private const string CLAN_CATEGORY = "Clan";

        private const string CLAN_CACHE_FILE = "clans";
        private JsonFile<ClanCache> _clanCache;

        private string _alias;
        private Notification _lastNotification;
        #endregion
        private const int MAX_IN_GAME_FRIENDS = 150;
        private CancellationTokenSource _initCts;

        #region group leaderboards
        private const int _maxLeaderboardEntries = 200;
        #endregion

        #region Fast Access implementation
        private static Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;
        #endregion

        #region Game logic requests
        /// <summary>
        /// Resolves the player's clan from the cached clan id and returns null when there is none.
        /// Any exception, cancellation included, is swallowed and also yields null; only a lookup
        /// that finds no clan clears the cached clan id, which tells the two apart.
        /// </summary>
        private async Task<Clan> _GetPlayerClanTask(CancellationToken ct, bool force = false)
        {
            try
            {
                string clanId = await _GetPlayerClanId(ct, force);

                Clan clan = null;
                if (!string.IsNullOrEmpty(clanId))
                {
                    // clan is still null at this point, so the clan is always fetched from the
                    // service by the cached id.
                    clan = clan ?? await ClanSvc.GetClan(ct, clanId);
                    if (clan != null)
                    {
                        if (clan.Me == null)    // cached clan no longer valid, purge it
                        {
                            // Clearing the cached id makes the next lookup start from no clan
                            // instead of resolving the same stale id again.
                            _CachePlayerClanId(null);
                            clan = null;
                        }
                    }
                }
                else
                    _CachePlayerClanId(null);

                return clan;
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Brings _clansInfo.playerClan in line with the server. A null result drops the stored
        /// clan only when the lookup found no clan; a failed lookup leaves it as it is.
        /// </summary>
        private async Task _RefreshPlayerClanTask(CancellationToken ct, bool force = false)
        {
            Clan playerClan = await _GetPlayerClanTask(ct, force);
            // _GetPlayerClanTask returns null on cancellation as well, so this check stops a
            // cancelled lookup before it touches _clansInfo.
            if (ct.IsCancellationRequested) return;
            
            if (playerClan == null)
            {
                if (string.IsNullOrEmpty(_GetClanCache().clanId))
                    _clansInfo.playerClan = null;
                return;
            }

            // An existing ClanInfo is updated in place with the fresh Clan, which keeps the object
            // that other code already holds.
            if (_clansInfo.playerClan != null)
                await _clansInfo.playerClan.UpdateClanAndRefresh(ct, this, playerClan, true);
            else
            {
                var clanInfo = new ClanInfo() { Clan = playerClan };

                // A new ClanInfo is stored only after a successful forced Refresh, so a partly
                // loaded clan never becomes playerClan.
                SocialRequestStatus status = await clanInfo.Refresh(ct, this, true);
                if (ct.IsCancellationRequested) return;
                if (status != SocialRequestStatus.Success) return;

                _clansInfo.playerClan = clanInfo;
            }
        }
        #endregion

        #region Join clan
        private void _JoinClanMessage(Notification notification, string[] tokens)
        {
            // Forces a reload of the player's own clan and starts a forced reload of pending
            // requests without waiting for it; the tokens are not read.
            RefreshClan(PlayerClan, true);
            _GetClanRequests(World.CancellationToken, true).FireAndForgetTask();
        }

        private void _JoinClanCallback(ClanOpResult result, ClanInfo clanInfo)
        {
            _CommonClanCallback(result);
            if (result && clanInfo != null)
            {
                // Only members whose rank can accept or decline join requests are told, with this
                // player's FedId as the payload.
                var acceptees = clanInfo.Members.Where(m => m.Data.Rank.AcceptPlayer || m.Data.Rank.DeclinePlayer);
                SendMessages(acceptees.Select(m => m.FedId), $"{Notification.NewClanRequest};{FedId}");
            }
        }

        private async Task<SocialRequestStatus> _JoinClanTask(CancellationToken ct, ClanInfo clanInfo)
        {
            SocialRequestStatus status = SocialRequestStatus.Error;
            try
            {
                var joinResult = await ClanSvc.JoinClan(ct, clanInfo.Id);

                if (joinResult != null)
                {
                    // 200 OK means the player joined directly. The clan id is cached first, so a
                    // cancellation at the next line still leaves the new clan id cached.
                    if (joinResult.StatusCode == System.Net.HttpStatusCode.OK)      // direct join
                    {
                        _CachePlayerClanId(clanInfo.Id);

                        ct.ThrowIfCancellationRequested();
                        var chat = await _JoinChatRoomTask(ct, clanInfo.ChatId, false);
                        var player = World.GetPlayerProfile(FedId);
                        // chat may be null if joining the room gave nothing, and then no
                        // new-member event is sent.
                        chat?.SendEvent(CHAT_EVENT_NEW_MEMBER_ID, player.EmpireName);

                        status = SocialRequestStatus.Success;
                    }
                    else if (joinResult.StatusCode == System.Net.HttpStatusCode.Accepted)    // request to join completed
                    {
                        // 202 Accepted means the join became a pending request, so only the
                        // request lists are reloaded. Any other status, or a null result, leaves
                        // Error.
                        ct.ThrowIfCancellationRequested();
                        await _GetClanRequests(ct, true);
                        status = SocialRequestStatus.Success;
                    }
                }
            }
            catch (OnlineRequestFailedException)
            {
                // Connection failures map to NoConnections. Every other exception, cancellation
                // included, falls through and returns Error.
                return SocialRequestStatus.NoConnections;
            }
            catch (Exception)
            {
            }

            return status;
        }

        /// <summary>
        /// Preconditions run in this order: already in a clan, clan known to _clansInfo, clan full,
        /// then level. For example, MemberCount 50 with MemberLimit 50 returns ClanIsFull before
        /// any request is sent.
        /// </summary>
        public async Task<ClanOpResult> _JoinClan(string clanId)
        {
            if (PlayerClan != null)
                return new ClanOpResult(SocialRequestStatus.AlreadyInAClan);

            ClanInfo clanInfo = _clansInfo.FindClan(clanId);
            if (clanInfo == null)
                return new ClanOpResult(SocialRequestStatus.NotFound);
            if (clanInfo.Clan.MemberCount >= clanInfo.Clan.MemberLimit)
                return new ClanOpResult(SocialRequestStatus.ClanIsFull);
            
            var player = World.GetPlayerProfile();
            // The clan's data is loaded before minLevel is read. A level that is too low gives a
            // plain Failure rather than a specific status.
            await clanInfo.EnsureDataIsLoaded(World.CancellationToken, this);
            if (player.Level < clanInfo.Data.minLevel)   // level too low
                return ClanOpResult.Failure;

            var status = await _JoinClanTask(World.CancellationToken, clanInfo);

            // A connection failure returns at once: no refresh is made and no callback runs, so no
            // messages go out.
            if (status == SocialRequestStatus.NoConnections)
            {
                return ClanOpResult.NoConnections;
            }
            else if (status == SocialRequestStatus.Success)
            {
                // After a successful join, the status returned is the status of the clans-info
                // refresh. A refresh that fails therefore reports failure even though the join
                // went through.
                status = await _RefreshClansInfoTask(World.CancellationToken, true);
                var result = new ClanOpResult(status);
                _JoinClanCallback(result, clanInfo);
                
                return result;
            }

            // Other failures still refresh clan info. The callback gets Failure, so it runs only
            // the common handling and sends no messages.
            await _RefreshClansInfoTask(World.CancellationToken, true);
            _JoinClanCallback(ClanOpResult.Failure, clanInfo);

            return ClanOpResult.Failure;
        }
        #endregion

        #region Cancel clan request
        private void _CancelClanRequestMessage(Notification notification, string[] tokens)
        {
            // A cancelled join request only changes the pending request lists, so nothing else is
            // reloaded.
            _GetClanRequests(World.CancellationToken, true).FireAndForgetTask();
        }

        private void _CancelClanRequestCallback(ClanOpResult result, ClanInfo clanInfo)
        {
            _CommonClanCallback(result);
            if (result && clanInfo != null)
            {
                // Recipients are the same as for a new join request: members who can accept or
                // decline. The payload names this player.
                var acceptees = clanInfo.Members.Where(m => m.Data.Rank.AcceptPlayer || m.Data.Rank.DeclinePlayer);
                SendMessages(acceptees.Select(m => m.FedId), $"{Notification.ClanRequestCancelled};{FedId}");
            }
        }

        private async Task<SocialRequestStatus> _CancelClanRequestTask(CancellationToken ct, string requestId)
        {
            SocialRequestStatus result = SocialRequestStatus.Error;
            try
            {
                await SocialSvc.CancelSentPendingRequest(requestId, ct);
                await _GetClanRequests(ct, true);
                result = SocialRequestStatus.Success;
            }
            catch (OnlineRequestFailedException)
            {
                // NoConnections returns before the clans-info refresh below. Success and generic
                // errors both reach that refresh.
                return SocialRequestStatus.NoConnections;
            }
            catch (Exception)
            {
            }

            await _RefreshClansInfoTask(ct, true);

            return result;
        }

        private async Task<ClanOpResult> _CancelClanRequest(SocialRequestObject request)
        {
            if (request == null)
                return ClanOpResult.Failure;

            SocialRequestStatus status = await _CancelClanRequestTask(World.CancellationToken, request.Id);
            ClanOpResult result = new ClanOpResult(status);
            if (result)
            {
                // The clan is fetched by the request's clan id so that its member list can be
                // notified. On failure, a null ClanInfo makes the callback skip messaging.
                ClanInfo clanInfo = await _GetClan(World.CancellationToken, request.Clan.Id);
                _CancelClanRequestCallback(result, clanInfo);
            }
            else
            {
                _CancelClanRequestCallback(result, null);
            }

            return result;
        }
        #endregion

        #region Answer clan request
        private void _AnswerClanRequestMessage(Notification notification, string[] tokens)
        {
            // The async handler is started without being awaited; any result it produces is
            // dropped.
            _OnAcceptedClanJoinRequest(notification, tokens).FireAndForgetTask();
        }

        private void _AnswerClanRequestCallback(ClanOpResult result, string inviteeId, string clanId, bool accept)
        {
            _CommonClanCallback(result);
            // The requester is told the outcome, with the clan id as the payload.
            var clanAccepted = accept ? Notification.ClanRequestAccepted : Notification.ClanRequestDeclined;
            if (result && inviteeId != null)
                SendMessage(inviteeId, $"{clanAccepted};{clanId}");
        }

        private async Task _OnAcceptedClanJoinRequest(Notification notification, string[] tokens)
        {
            // clan roster/clansinfo could've changed, so refresh
            await _RefreshPlayerClanTask(World.CancellationToken, true);
            // Declined and accepted notifications both refresh the player's clan from the server,
            // but only an acceptance also forces a reload of the clan's roster.
            if (notification == Notification.ClanRequestAccepted)
                RefreshClan(PlayerClan, true);
            _GetClanRequests(World.CancellationToken, true).FireAndForgetTask();
        }

        /// <summary>
        /// Accepting needs room in the clan and a rank with AcceptPlayer. Declining needs only
        /// DeclinePlayer, so a full clan can still decline.
        /// </summary>
        private async Task<ClanOpResult> _AnswerClanRequest(SocialRequestObject request, bool accept)
        {
            if (request == null)
                return ClanOpResult.Failure;

            ClanInfo playerClan = PlayerClan;
            ClanMemberInfo playerInfo = PlayerMemberInfo;
            if (playerClan == null || playerInfo == null)
                return new ClanOpResult(SocialRequestStatus.NotInAClan);

            if (accept && playerClan.Clan.MemberCount >= playerClan.Clan.MemberLimit)
                return new ClanOpResult(SocialRequestStatus.ClanIsFull);
            if (accept && !playerInfo.Data.Rank.AcceptPlayer)
                return new ClanOpResult(SocialRequestStatus.UnauthorizedClanAction);
            if (!accept && !playerInfo.Data.Rank.DeclinePlayer)
                return new ClanOpResult(SocialRequestStatus.UnauthorizedClanAction);

            try
            {
                // request is replaced by the object the server returns, and its Requester is used
                // later to address the reply.
                if (accept)
                    request = await playerClan.Clan.AcceptPendingRequest(World.CancellationToken, Session, request.Id);
                else
                    request = await playerClan.Clan.DeclinePendingRequest(World.CancellationToken, Session, request.Id);
            }
            catch (OnlineRequestFailedException)
            {
                return ClanOpResult.NoConnections;
            }
            catch
            {
                return ClanOpResult.Failure;
            }

            // Requests are reloaded after either answer. The result is reported as Success
            // whatever these reloads return.
            await _GetClanRequests(World.CancellationToken, true);
            // An accepted player is a member now: the clan's members are read again.
            if (accept)
                await playerClan.Refresh(World.CancellationToken, this, true);
            _AnswerClanRequestCallback(ClanOpResult.Success, request.Requester.FedId, playerClan.Id, accept);

            return ClanOpResult.Success;
        }
        #endregion

        #region Send clan invite
        /// <summary>
        /// When no clan or member info is passed, the current PlayerClan and PlayerMemberInfo are
        /// used. Checks run in order: not in a clan, invitee already a member, clan full, no invite
        /// right, invite already sent, request already received from that player.
        /// </summary>
        private async Task<ClanOpResult> _CanInviteToClan(string fedId, ClanInfo playerClan = null, ClanMemberInfo playerInfo = null)
        {
            playerClan = playerClan ?? PlayerClan;
            playerInfo = playerInfo ?? PlayerMemberInfo;
            if (playerClan == null || playerInfo == null)
                return new ClanOpResult(SocialRequestStatus.NotInAClan);

            // The clan is refreshed without forcing before membership and capacity are read, so
            // the checks may use cached data.
            await _RefreshClan(playerClan.Id, false);
            if (playerClan.Clan.IsInClan(fedId))
                return new ClanOpResult(SocialRequestStatus.AlreadyInAClan);

            if (playerClan.Clan.MemberCount >= playerClan.Clan.MemberLimit)
                return new ClanOpResult(SocialRequestStatus.ClanIsFull);
            
            if (!playerInfo.Data.Rank.InvitePlayer)
                return new ClanOpResult(SocialRequestStatus.UnauthorizedClanAction);

            ClanCachedRequests requests;
            // Pending requests are read without forcing. invites are matched on Recipient and
            // requests on Requester.
            var cache = await _GetClanRequests(World.CancellationToken, false);
            requests = cache.Result;
            if (requests.invites.Any(i => i.Recipient.FedId == fedId))
                return new ClanOpResult(SocialRequestStatus.RequestAlreadySent);
            if (requests.requests.Any(r => r.Requester.FedId == fedId))
                return new ClanOpResult(SocialRequestStatus.RequestAlreadyReceived);

            return ClanOpResult.Success;
        }

        private void _InviteToClanMessage(Notification notification, string[] tokens)
        {
            // Forces a reload of the player's clan and starts a forced reload of pending requests
            // without waiting.
            RefreshClan(PlayerClan, true);
            _GetClanRequests(World.CancellationToken, true).FireAndForgetTask();
        }

        private void _InviteToClanCallback(ClanOpResult result, string playerId)
        {
            _CommonClanCallback(result);
            if (result && !string.IsNullOrEmpty(playerId))
            {
                // If PlayerClan is null, the interpolated message carries an empty clan id after
                // the separator.
                SendMessage(playerId, $"{Notification.NewClanInvite};{PlayerClan?.Id}");
            }
        }

        private async Task<SocialRequestStatus> _InviteToClanTask(CancellationToken ct, ClanInfo clanInfo, string playerId)
        {
            SocialRequestStatus status = SocialRequestStatus.Error;
            try
            {
                // The invite is sent through AddMember. Any non-null result counts as success once
                // the request lists have been reloaded.
                var inviteResult = await ClanSvc.AddMember(ct, clanInfo.Id, playerId);

                if (inviteResult != null)
                {
                    await _GetClanRequests(ct, true);

                    status = SocialRequestStatus.Success;
                }
            }
            catch (OnlineRequestFailedException)
            {
                return SocialRequestStatus.NoConnections;
            }
            catch (Exception)
            {
            }

            return status;
        }

        /// <summary>
        /// PlayerClan and PlayerMemberInfo are read once and passed to both the check and the
        /// invite, so both steps work on the same clan.
        /// </summary>
        public async Task<ClanOpResult> _InviteToClan(string inviteeId)
        {
            ClanInfo playerClan = PlayerClan;
            ClanMemberInfo playerInfo = PlayerMemberInfo;
            ClanOpResult result = await _CanInviteToClan(inviteeId, playerClan, playerInfo);
            if (!result)
                return result;

            var status = await _InviteToClanTask(World.CancellationToken, playerClan, inviteeId);
            result = new ClanOpResult(status);
            // Every failed invite, NoConnections included, still refreshes clan info and runs the
            // callback, which sends nothing on failure.
            if (!result)
            {
                await _RefreshClansInfoTask(World.CancellationToken, true);
                _InviteToClanCallback(result, inviteeId);
                return result;
            }
            // On success, the refresh status becomes the result, as in _JoinClan.
            status = await _RefreshClansInfoTask(World.CancellationToken, true);
            result = new ClanOpResult(status);
            _InviteToClanCallback(result, inviteeId);

            return result;
        }
        #endregion

        #region Recede clan invite
        private void _RecedeClanInviteMessage(Notification notification, string[] tokens)
        {
            _GetClanRequests(World.CancellationToken, true).FireAndForgetTask();
        }

        private void _RecedeClanInviteCallback(ClanOpResult result, ClanInfo clanInfo, string playerId)
        {
            _CommonClanCallback(result);
            if (result && !string.IsNullOrEmpty(playerId))
            {
                SendMessage(playerId, $"{Notification.ClanInviteCancelled};{clanInfo?.Id}");
            }
        }

        private async Task<SocialRequestStatus> _RecedeClanInviteTask(CancellationToken ct, string inviteId)
        {
            try
            {
                // The invite is cancelled through _socialRequests, and the request lists are then
                // reloaded.
                await _socialRequests.CancelSentPendingRequests(inviteId, ct);
                await _GetClanRequests(ct, true);

                return SocialRequestStatus.Success;
            }
            catch (OnlineRequestFailedException)
            {
                return SocialRequestStatus.NoConnections;
            }
            catch (Exception)
            {
            }

            return SocialRequestStatus.Error;
        }

        public async Task<ClanOpResult> _RecedeClanInvite(SocialRequestObject invite)
        {
            if (invite == null)
                return ClanOpResult.Failure;

            ClanInfo playerClan = PlayerClan;
            ClanMemberInfo playerInfo = PlayerMemberInfo;
            if (playerClan == null || playerInfo == null)
                return new ClanOpResult(SocialRequestStatus.NotInAClan);

            // Withdrawing an invite needs the same InvitePlayer right as sending one.
            if (!playerInfo.Data.Rank.InvitePlayer)
                return new ClanOpResult(SocialRequestStatus.UnauthorizedClanAction);

            var status = await _RecedeClanInviteTask(World.CancellationToken, invite.Id);
            ClanOpResult result = new ClanOpResult(status);
            // Clan info is refreshed only on success. The callback always runs, but the invitee is
            // messaged only when result is true.
            if (result)
            {
                await _RefreshClansInfoTask(World.CancellationToken, true);
            }
            _RecedeClanInviteCallback(result, playerClan, invite.Recipient.FedId);

            return result;
        }
        #endregion

        #region Answer clan invite
        private void _AnswerClanInviteMessage(Notification notification, string[] tokens)
        {
            // The clan is force-reloaded only for an accepted invite; a decline reloads just the
            // pending requests.
            if (notification == Notification.ClanInviteAccepted)
                RefreshClan(PlayerClan, true);
            _GetClanRequests(World.CancellationToken, true).FireAndForgetTask();
        }

        private void _AnswerClanInviteCallback(ClanOpResult result, string inviteeId, ClanInfo clanInfo, bool accept)
        {
            _CommonClanCallback(result);
            if (result && clanInfo != null)
            {
                var notificationType = accept ? Notification.ClanInviteAccepted : Notification.ClanInviteDeclined;
                // Members with invite rights are told the outcome, except the invitee, whose FedId
                // is the payload.
                var recipients = clanInfo.Members.Where(m => m.Data.Rank.InvitePlayer && m.FedId != inviteeId);
                SendMessages(recipients.Select(m => m.FedId), $"{notificationType};{inviteeId}");
            }
        }

        private async Task<ClanOpResult> _AnswerClanInvite(SocialRequestObject invite, bool accept)
        {
            if (invite == null)
                return ClanOpResult.Failure;

            // Only accepting needs the player to be clanless and the clan to have room. A decline
            // goes through even while in a clan.
            if (accept && PlayerClan != null)
                return new ClanOpResult(SocialRequestStatus.AlreadyInAClan);

            // The clan is fetched up front, both to check capacity and to know which members to
            // notify afterwards.
            ClanInfo clanInfo = await _GetClan(World.CancellationToken, invite.Clan.Id);
            if (clanInfo == null)
                return new ClanOpResult(SocialRequestStatus.NotFound);
            if (accept && clanInfo.Clan.MemberCount >= clanInfo.Clan.MemberLimit)
                return new ClanOpResult(SocialRequestStatus.ClanIsFull);
            
            try
            {
                // invite is replaced by the server's returned object, and its Clan.Id is what gets
                // cached below.
                if (accept)
                    invite = await invite.Clan.AcceptPendingRequest(World.CancellationToken, Session, invite.Id);
                else
                    invite = await invite.Clan.DeclinePendingRequest(World.CancellationToken, Session, invite.Id);
            }
            catch (OnlineRequestFailedException)
            {
                return ClanOpResult.NoConnections;
            }
            catch
            {
                return ClanOpResult.Failure;
            }

            await _GetClanRequests(World.CancellationToken, true);

            if (accept)
            {
                // The clan id is cached before the refresh so that the refresh resolves the newly
                // joined clan.
                _CachePlayerClanId(invite.Clan.Id);
                await _RefreshClansInfoTask(World.CancellationToken, true);
            }

            // The invitee is this player: left out of the recipients and named in the payload.
            _AnswerClanInviteCallback(ClanOpResult.Success, FedId, clanInfo, accept);

            return ClanOpResult.Success;
        }
        #endregion

        #region Public calls
        /// <summary>
        /// The ClanOpResult is converted to bool, so the specific failure status is lost here.
        /// </summary>
        public async Task<bool> CanInviteToClanAsync(string playerId)
        {
            ClanOpResult result = await _CanInviteToClan(playerId);
            return result;
        }

        /// <summary>
        /// Each operation comes in two forms. The void form starts the task and drops its result;
        /// the Async form returns the task.
        /// </summary>
        public void InviteToClan(string playerId) => _InviteToClan(playerId).FireAndForgetTask();
        public Task<ClanOpResult> InviteToClanAsync(string playerId) => _InviteToClan(playerId);

        public void RecedeClanInvite(SocialRequestObject invite) => _RecedeClanInvite(invite).FireAndForgetTask();
        public Task<ClanOpResult> RecedeClanInviteAsync(SocialRequestObject invite) => _RecedeClanInvite(invite);

        /// <summary>
        /// Only RequestOperation.accept means accept; any other value is treated as a decline.
        /// </summary>
        public void AnswerClanInvite(SocialRequestObject invite, RequestOperation op) => _AnswerClanInvite(invite, op == RequestOperation.accept).FireAndForgetTask();
        public Task<ClanOpResult> AnswerClanInviteAsync(SocialRequestObject invite, RequestOperation op) => _AnswerClanInvite(invite, op == RequestOperation.accept);

        public void JoinClan(string clanId) => _JoinClan(clanId).FireAndForgetTask();
        public Task<ClanOpResult> JoinClanAsync(string clanId) => _JoinClan(clanId);
        /// <summary>
        /// A null ClanInfo passes a null id on to _JoinClan.
        /// </summary>
        public void JoinClan(ClanInfo clanInfo) => _JoinClan(clanInfo?.Id).FireAndForgetTask();
        public Task<ClanOpResult> JoinClanAsync(ClanInfo clanInfo) => _JoinClan(clanInfo?.Id);

        public void CancelClanRequest(SocialRequestObject request) => _CancelClanRequest(request).FireAndForgetTask();
        public Task<ClanOpResult> CancelClanRequestAsync(SocialRequestObject request) => _CancelClanRequest(request);

        public void AnswerClanRequest(SocialRequestObject request, RequestOperation op) => _AnswerClanRequest(request, op == RequestOperation.accept).FireAndForgetTask();
        public Task<ClanOpResult> AnswerClanRequestAsync(SocialRequestObject request, RequestOperation op) => _AnswerClanRequest(request, op == RequestOperation.accept);
        #endregion
    }
}
