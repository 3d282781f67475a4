/*
 * Keeps the player's clan state in step with the online services. Clan refreshes drive the clan
 * chat: _OnStartClans subscribes _CheckClanChat to OnClansRefreshed, and _OnStopClans unsubscribes
 * it and leaves the chat. The player's clan id and pending membership requests and invitations
 * live in a JSON file cache. Each read of that cache gets a fresh ClanCache object, and changes
 * persist only through _SaveClanCache. The file also fetches clans on demand, validates and
 * creates clans through either the portal or the clan service, and routes clan notifications to
 * their handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Portal.Common;
using Game.Components.PlayerProfile;
using Game.Data.Social;
using Game.Social;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Util;
using RpcStatusCode = Ixtarex.Rpc.Core.StatusCode;

namespace Game.Social
{
    public partial class GameSocialComponent
    {
        public event DefaultHandler OnClansRefreshed;
        public event ClanHandler OnClanRefreshed;
        public event LearboardEntryHandler OnClanScoreSubmitted;
        public event DefaultHandler OnClanRequestsRefreshed;
        /// <summary>
        /// The service is fetched from the session on every access rather than held in a field.
        /// </summary>
        public EngineOnline.OnlinePlatform.ClanService ClanSvc => Session.GetService<EngineOnline.OnlinePlatform.ClanService>();
        public ClanParameters ClanParams => Game.Data.Social.Clans.Params;

        public IReadOnlyList<ClanInfo> Clans => _clansInfo.clans;
        public GameObject ClanBuilding => this.GameObject;
        public ClanInfo PlayerClan => _clansInfo.playerClan;
        public ClanMemberInfo PlayerMemberInfo
        {
            get
            {
                var clan = PlayerClan;
                // Null when the player has no clan or no member of it is flagged as the local
                // player.
                return clan?.Members.FirstOrDefault(m => m.Player.isMe);
            }
        }

        public ChatInfo PlayerClanChat { get; private set; }
        /// <summary>
        /// Records which clan the open chat belongs to, so _CheckClanChat can tell a clan switch
        /// apart from an unchanged clan.
        /// </summary>
        private string _playerClanChatClanId;
        private void _OnStartClans()
        {
            // Removing before adding keeps a repeated start from subscribing the handler twice.
            OnClansRefreshed -= _CheckClanChat;
            OnClansRefreshed += _CheckClanChat;
            _CheckClanChat();
        }
        private void _OnStopClans()
        {
            OnClansRefreshed -= _CheckClanChat;
            // The leave call is not awaited, and the chat reference is cleared at once.
            _LeaveChatRoomTask(PlayerClanChat);
            PlayerClanChat = null;
        }
        /// <summary>
        /// Keeps the clan chat in step with membership: it joins when the player has a clan but no
        /// chat, and leaves when the chat exists but the clan is gone. If the player switches clans
        /// directly, the old chat is left and the new one joined.
        /// </summary>
        private async void _CheckClanChat()
        {
            if (PlayerClanChat == null)
            {
                if (PlayerClan != null)
                {
                    _playerClanChatClanId = PlayerClan.Clan.Id;
                    PlayerClanChat = await _JoinChatRoomTask(World.CancellationToken, PlayerClan.ChatId, false);
                }
                // The clan's screens take the chat on a refresh: the one that made the clan came before its chat.
                if (PlayerClanChat != null)
                    OnClansRefreshed?.Invoke();
            }
            else
            {
                // A switch shows up as an id mismatch: if the chat was opened for clan "A" and
                // PlayerClan is now "B", the chat for A is left and the chat for B is joined.
                if (PlayerClan == null || PlayerClan.Clan.Id != _playerClanChatClanId)
                {
                    _LeaveChatRoomTask(PlayerClanChat);
                    PlayerClanChat = null;
                    if (PlayerClan != null)
                    {
                        _playerClanChatClanId = PlayerClan.Clan.Id;
                        PlayerClanChat = await _JoinChatRoomTask(World.CancellationToken, PlayerClan.ChatId, false);
                        // Raising OnClansRefreshed re-enters _CheckClanChat through its
                        // subscription, but by then the chat is set and the ids match, so that
                        // nested call does nothing.
                        if (PlayerClanChat != null)
                            OnClansRefreshed?.Invoke();
                    }
                }
            }
        }
        /// <summary>
        /// Opens the JSON file once, on first use. It then returns a new ClanCache built from the
        /// file's data, so callers edit that object and the file changes only through
        /// _SaveClanCache.
        /// </summary>
        private ClanCache _GetClanCache(bool create = true)
        {
            if (_clanCache == null)
                _clanCache = new JsonFile<ClanCache>(CLAN_CACHE_FILE, true, true);

            return new ClanCache(_clanCache.Data);
        }
        /// <summary>
        /// A null cache is ignored. The file must already have been opened by _GetClanCache,
        /// because _clanCache is dereferenced here.
        /// </summary>
        private void _SaveClanCache(ClanCache clanCache)
        {
            if (clanCache != null)
            {
                _clanCache.Data = new ClanCache(clanCache);
                _clanCache.Save();
            }
        }
        /// <summary>
        /// The cached id is used unless the call is forced, the id is null, or the cache is
        /// outdated. Otherwise the first group in the player's social profile is taken as the clan.
        /// </summary>
        private async Task<string> _GetPlayerClanId(CancellationToken ct, bool force = false)
        {
            ClanCache cache = _GetClanCache();
            if (force || cache.clanId == null || cache.IsOutdated)
            {
                ct.ThrowIfCancellationRequested();
                var socialProfile = await Session?.GetService<SocialProfileService>()?.GetSocialProfile(ct, FedId);

                if (socialProfile != null)
                {
                    string clan = socialProfile.Groups.FirstOrDefault();
                    _CachePlayerClanId(clan);
                }
                else
                {
                    // When no profile comes back, only the timestamp moves forward, so the old id
                    // is kept and is not fetched again until the cache is outdated.
                    cache.lastUpdate = DateTime.Now;
                    _SaveClanCache(cache);
                }

                // Re-read, because _CachePlayerClanId saved its own copy and the local object no
                // longer matches the file.
                cache = _GetClanCache();
            }
            return cache.clanId;
        }

        private void _CachePlayerClanId(string clanId)
        {
            ClanCache cache = _GetClanCache();
            // Null becomes empty, so a null clanId in the cache keeps meaning "never fetched",
            // which _GetPlayerClanId uses to decide whether to fetch.
            clanId = clanId ?? string.Empty;

            // An unchanged id leaves lastUpdate as it was, so nothing is written.
            if (clanId != cache.clanId)
            {
                cache.clanId = clanId;
                cache.lastUpdate = DateTime.Now;
                _SaveClanCache(cache);
            }
        }

        /// <summary>
        /// Which lists are fetched depends on the player's role. In a clan, the player gets the
        /// received membership approvals and the sent invitations. Outside one, the player gets the
        /// sent approvals and the received invitations. A fetch happens when forced, when the role
        /// has changed, or when the cache is outdated; otherwise the cached lists come back with
        /// the status stored by the last fetch.
        /// </summary>
        private async Task<ClanOpResult<ClanCachedRequests>> _GetClanRequests(CancellationToken ct, bool forceUpdate = false)
        {
            var cache = _GetClanCache();
            var inClan = PlayerClan != null;
            SocialRequestStatus status = SocialRequestStatus.Success;

            if (forceUpdate || inClan != cache.requests.inClan || cache.requests.IsOutdated)
            {
                // After a role change the old lists point the other way, so they are cleared
                // before any fetch can fail and leave them in place.
                if (inClan != cache.requests.inClan)
                {
                    cache.requests.requests.Clear();
                    cache.requests.invites.Clear();
                }

                if (inClan)
                {
                    ct.ThrowIfCancellationRequested();

                    try
                    {
                        var requests = await SocialSvc.GetPendingRequests(RequestObjectType.MembershipApproval, ct: ct);
                        var invites = await SocialSvc.GetSentPendingRequests(RequestObjectType.GroupInvitation, ct: ct);
                        // Both lists are assigned only after both awaits finish, so if either call
                        // throws, neither cached list is replaced.
                        cache.requests.requests = requests;
                        cache.requests.invites = invites;
                    }
                    catch (OnlineRequestFailedException)
                    {
                        status = SocialRequestStatus.NoConnections;
                    }
                    catch
                    {
                        status = SocialRequestStatus.Error;
                    }
                    // These queries are lazy and run again over the cached lists each time they
                    // are used, so the names set below land on the cached connection objects. They
                    // also run after a failed fetch, over the old lists.
                    var reqConns = cache.requests.requests.SelectMany(r => new[] { r.Recipient, r.Requester }).Where(c => c != null);
                    var invConns = cache.requests.invites.SelectMany(r => new[] { r.Recipient, r.Requester }).Where(c => c != null);
                    var reqFedIDs = reqConns.Select(c => c.FedId);
                    var invFedIDs = invConns.Select(c => c.FedId);

                    // All distinct ids go out in one comma-joined lookup. For example, a request
                    // from p1 to p2 and an invitation from p2 to p3 give "p1,p2,p3".
                    var fedIDs = reqFedIDs.Concat(invFedIDs).Distinct();
                    if (fedIDs.Any())
                    {
                        var response = await GetPlayersInfoTask(ct, string.Join(",", fedIDs));

                        if (response.IsSuccessful)
                        {
                            foreach (var info in response.PlayerInfo)
                            {
                                reqConns.Where(c => c.FedId == info.FedId).ForEach(c => c.DisplayName = info.DisplayName);
                                invConns.Where(c => c.FedId == info.FedId).ForEach(c => c.DisplayName = info.DisplayName);
                            }
                        }
                    }

                }
                else
                {
                    ct.ThrowIfCancellationRequested();

                    try
                    {
                        var requests = await SocialSvc.GetSentPendingRequests(RequestObjectType.MembershipApproval, ct: ct);
                        var invites = await SocialSvc.GetPendingRequests(RequestObjectType.GroupInvitation, ct: ct);
                        cache.requests.requests = requests;
                        cache.requests.invites = invites;
                    }
                    catch (OnlineRequestFailedException)
                    {
                        status = SocialRequestStatus.NoConnections;
                    }
                    catch
                    {
                        status = SocialRequestStatus.Error;
                    }
                }

                // Status, time and role are stored even when the fetch failed. A failure is
                // therefore not retried until the cache is forced, outdated or the role changes,
                // and until then that status is returned from the cache.
                cache.requests.lastStatus = status;
                cache.requests.lastUpdate = DateTime.Now;
                cache.requests.inClan = inClan;
                _SaveClanCache(cache);

                // Raised after every fetch attempt, including failed ones.
                OnClanRequestsRefreshed?.Invoke();
            }
            else
            {
                status = cache.requests.lastStatus;
            }
            return new ClanOpResult<ClanCachedRequests>(cache.requests, status);
        }

        /// <summary>
        /// A clan already in _clansInfo is returned as it is. Otherwise it is fetched, refreshed
        /// and added, and the result is null for an empty id or when the service finds no clan.
        /// </summary>
        private async Task<ClanInfo> _GetClan(CancellationToken ct, string clanId)
        {
            var clanInfo = _clansInfo.FindClan(clanId);
            if (clanInfo == null && !string.IsNullOrEmpty(clanId))
            {
                var clan = await ClanSvc.GetClan(ct, clanId);
                if (clan != null)
                {
                    clanInfo = new ClanInfo() { Clan = clan };
                    await clanInfo.Refresh(ct, this, false);
                    _clansInfo.AddOrUpdateClan(clanInfo);
                }
            }

            return clanInfo;
        }

        private void _WarnIfError(ClanOpResult result)
        {
            // The result is tested through its conversion to bool, and only a false result reports
            // its status.
            if (!result) InvokeSocialRequestError(result.Status);
        }
        private void _WarnIfError<T>(ClanOpResult<T> result)
        {
            if (!result) InvokeSocialRequestError(result.Status);
        }
        private void _CommonClanCallback(ClanOpResult result)
        {
            // Listeners refresh before the error is reported, whether or not the operation
            // succeeded.
            OnClansRefreshed?.Invoke();
            _WarnIfError(result);
        }
        private void _WarnIfError(SocialRequestResponse response)
        {
            if (!response.IsSuccessful) InvokeSocialRequestError(response.SubStatus);
        }

        /// <summary>
        /// Returns true when a bad word is found and false when the check is skipped or there is
        /// nothing to check. It returns null when the check itself throws. Non-blank texts are
        /// joined with spaces into one validity check, so a name "Wolves" with a null description
        /// checks just "Wolves".
        /// </summary>
        private async Task<bool?> _HasBadWords(bool forced, CancellationToken ct, params string[] texts)
        {
            if (CLAN_IN_PORTAL && !forced)
            {
                return false; //By pass verifcation in game if it is done in Portal
            }

            var validTexts = texts.Where(t => !string.IsNullOrWhiteSpace(t));
            if (validTexts.Any())
            {
                var combinedTexts = string.Join(" ", validTexts);
                try
                {
                    var isValid = await World.GetPlayerProfile().NameIsValid(ct, combinedTexts);
                    return !isValid;
                }
                catch
                {
                    return null;
                }
            }
            else return false;
        }

        private void _OnClanAlert(Alert a)
        {
        }

        private void _OnClanMessage(Notification notification, string[] tokens)
        {
            // Accepted and declined answers share one handler per request type, and any other
            // notification is ignored.
            switch (notification)
            {
                case Notification.NewClanRequest:
                    _JoinClanMessage(notification, tokens);
                    break;
                case Notification.ClanRequestCancelled:
                    _CancelClanRequestMessage(notification, tokens);
                    break;
                case Notification.ClanRequestAccepted:
                    _AnswerClanRequestMessage(notification, tokens);
                    break;
                case Notification.ClanRequestDeclined:
                    _AnswerClanRequestMessage(notification, tokens);
                    break;
                case Notification.NewClanInvite:
                    _InviteToClanMessage(notification, tokens);
                    break;
                case Notification.ClanInviteCancelled:
                    _RecedeClanInviteMessage(notification, tokens);
                    break;
                case Notification.ClanInviteAccepted:
                    _AnswerClanInviteMessage(notification, tokens);
                    break;
                case Notification.ClanInviteDeclined:
                    _AnswerClanInviteMessage(notification, tokens);
                    break;
                case Notification.ClanMemberLeft:
                    _LeaveClanMessage(notification, tokens);
                    break;
                case Notification.KickedFromClan:
                    _KickClanMemberMessage(notification, tokens);
                    break;
                default:
                    break;
            }
        }

        public async Task<ClanOpResult<IReadOnlyList<SocialRequestObject>>> GetClanInvitationsAsync()
        {
            // Invitations and requests come from the same cached fetch, so calling both methods
            // costs at most one refresh.
            var result = await _GetClanRequests(World.CancellationToken, false);
            return new ClanOpResult<IReadOnlyList<SocialRequestObject>>(result.Result.invites, result.Status);
        }
        public async Task<ClanOpResult<IReadOnlyList<SocialRequestObject>>> GetClanRequestsAsync()
        {
            var result = await _GetClanRequests(World.CancellationToken, false);
            return new ClanOpResult<IReadOnlyList<SocialRequestObject>>(result.Result.requests, result.Status);
        }
        /// <summary>
        /// Returns without error when there is no board id, no clan, or no board. The score is
        /// posted under the clan's name, and the player's own entry is then read back for the
        /// event.
        /// </summary>
        public async Task SubmitClanScore(string leaderboardId, int score)
        {
            if (string.IsNullOrWhiteSpace(leaderboardId))
                return;

            if (PlayerClan == null)
                return;

            var leaderboardService = Session?.GetService<LeaderboardService>();
            var board = leaderboardService?.GetLeaderboard(leaderboardId, Leaderboard.LeaderboardSort.Descending);
            if (board == null)
                return;

            await board.PostScore(score, PlayerClan.Clan.Name, ct: World.CancellationToken);
            var entry = await board.SelfEntry(World.CancellationToken);
            OnClanScoreSubmitted?.Invoke(leaderboardId, entry);
        }
        private async Task<SocialRequestStatus> _ValidateClanInfo(CancellationToken ct, string name, string category, string description = null, bool nameRequired = true)
        {
            name = name?.Trim() ?? string.Empty;
            category = category?.Trim();
            description = description?.Trim();

            // Names are trimmed first. A required name needs at least 2 characters, while an
            // optional one may be empty but not a single character. For example, " A " trims to
            // "A" and is rejected in both modes, and "" passes only when the name is not required.
            if ((nameRequired && name.Length < 2) || (!nameRequired && name.Length == 1))
                return SocialRequestStatus.ClanNameRejected;

            if (string.IsNullOrWhiteSpace(category))
                return SocialRequestStatus.Error;

            // The category is not part of the bad-word check. A failed check maps to Error and a
            // positive one to ClanNameRejected.
            bool? profanityCheck = await _HasBadWords(false, ct, name, description);
            if (!profanityCheck.HasValue) return SocialRequestStatus.Error;
            else if (profanityCheck.Value) return SocialRequestStatus.ClanNameRejected;

            return SocialRequestStatus.Success;
        }
        /// <summary>
        /// Validation checks the trimmed name, but the create requests below send clanName exactly
        /// as given.
        /// </summary>
        private async Task<SocialRequestStatus> _CreateClanTask(CancellationToken ct, string clanName, string icon)
        {
            SocialRequestStatus status = await _ValidateClanInfo(ct, clanName, CLAN_CATEGORY);

            try
            {
                if (status == SocialRequestStatus.Success)
                {
                    if (CLAN_IN_PORTAL)
                    {
                        var request = new CreateClanRequest()
                        {
                            Name = clanName,
                            Icon = icon,
                            Category = CLAN_CATEGORY,
                            MemberLimit = ClanParams.NumMembers
                        };
                        var response = await PortalSvc.Clans.CreateClanAsync(request, ct);
                        ct.ThrowIfCancellationRequested();

                        if (response.Success)
                        {
                            // The portal path re-reads the clan id from the social profile by
                            // force, while the service path below caches the id of the returned
                            // clan directly.
                            await _GetPlayerClanId(ct, true);
                        }
                        else
                        {
                            status = SocialRequestStatus.Error;
                        }
                    }
                    else
                    {
                        var clan = await ClanSvc.CreateClan(ct, clanName, CLAN_CATEGORY, string.Empty, ClanParams.NumMembers,
                                                            clanAvatarUrl: icon);
                        ct.ThrowIfCancellationRequested();

                        if (clan != null)
                        {
                            _CachePlayerClanId(clan.Id);
                        }
                        else
                        {
                            status = SocialRequestStatus.Error;
                        }
                    }
                }
            }
            catch (OnlineRequestFailedException)
            {
                // Connection failures and deadline timeouts return at once and skip the clan
                // refresh below, while other exceptions become Error and still refresh.
                return SocialRequestStatus.NoConnections;
            }
            catch (Ixtarex.Rpc.Core.RpcException rpcException) when (rpcException.StatusCode == Ixtarex.Rpc.Core.StatusCode.DeadlineExceeded)
            {
                return SocialRequestStatus.NoConnections;
            }
            catch (Exception)
            {
                status = SocialRequestStatus.Error;
            }

            if (status == SocialRequestStatus.Success)
            {
                // On success the refresh status becomes the result, so a failed refresh reports a
                // created clan as failed. On failure the clans are still refreshed, but that
                // status is ignored.
                status = await _RefreshClansInfoTask(ct, true);
                await _UpdateClanTask(ct);
            }
            else
            {
                await _RefreshClansInfoTask(ct, true);
            }
            return status;
        }
    }
}
