/*
 * Wraps the social, storage and messaging services in async task methods for friend requests,
 * player and portal profile lookups, direct messages and leaderboards, and holds the shared social
 * state those flows use. Most task methods start from a response marked Failure, await one service
 * call, set Success only if that call returns, and turn any exception into SubStatus Error, so
 * callers read Status instead of catching. SNS login events are wired up separately, and
 * completing that wiring releases the overridden auto-login. Leaderboard refreshes store their
 * data and then notify listeners on the main thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Logs;
using Ixtarex.Util;
using static Ixtarex.Util.Json;
using Game.Components.PlayerProfile;
using Game.Components.Settings;
using Game.Components.Messaging;
using Game.Data.Social;
using Game.Utils;
using Game.Online;
using static Game.Online.RequestResponse;
using Portal.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Game.Social
{
    public partial class GameSocialComponent : SocialComponent, IFastAccess
    {
        #region fields
        private readonly bool CLAN_IN_PORTAL = true;

        /// <summary>
        /// Created with initial and maximum count 1, so it admits one holder at a time and works as
        /// an async mutex.
        /// </summary>
        private SemaphoreSlim _refreshClansInfoMtx = new SemaphoreSlim(1, 1);
        private ChatsInfo _chatsInfo = new ChatsInfo();
        /// <summary>
        /// Also a single-slot semaphore, so only one holder at a time.
        /// </summary>
        private SemaphoreSlim _joinChatMtx = new SemaphoreSlim(1, 1);

        private readonly TimeSpan COOLDOWN_AFTER_IGNORE = TimeSpan.FromHours(24);

        /// <summary>
        /// Set by the conflict handler to the conflicting account's SNS, or to Undefined when the
        /// conflict carries no account.
        /// </summary>
        public SnsBridge snsLogged = SnsBridge.Undefined;

        private List<GoogleAchievementInfo> _googleAchievements = new List<GoogleAchievementInfo>();

        // iosPlugin
        public GameSocialIOSPluging iosPlugin = null;

        private ClansInfo _clansInfo = new ClansInfo();

        private FriendsData _friends = new FriendsData();
        #endregion

        #region temp code
        #region GetSentFriendRequestsTask
        /// <summary>
        /// Pages through sent pending requests, 100 at a time from offset 0 by default. RequestList
        /// is assigned only when the service call returns, so after an exception it keeps its
        /// default value.
        /// </summary>
        public async Task<SocialRequestListResponse> GetSentFriendRequestsTask(CancellationToken ct, string requestType = null, uint limit = 100, uint offset = 0)
        {
            var response = new SocialRequestListResponse() { Status = RequestResponse.RequestStatus.Failure };
            try
            {
                response.RequestList = await _socialRequests.GetSentPendingRequests(requestType, limit, offset, ct);
                response.Status = RequestResponse.RequestStatus.Success;
            }
            catch (Exception ex)
            {
                response.SubStatus = SocialRequestStatus.Error;
            }
            return response;
        }
        #endregion
        #region GetPlayerInfoTask
        /// <summary>
        /// Returns the first parsed entry of a batch lookup. It returns null when the lookup failed
        /// or when every entry was dropped for lacking _matchers or fed_id.
        /// </summary>
        public async Task<PlayerInfo> GetPlayerInfoTask(CancellationToken ct, string credential)
        {
            PlayerInfoListResponse response = await GetPlayersInfoTask(ct, credential);

            if (response.IsSuccessful && response.PlayerInfo.Count > 0)
            {
                return response.PlayerInfo[0];
            }
            else
            {
                return null;
            }
        }
        #endregion
        #region GetPlayersInfoTask
        /// <summary>
        /// Asks storage for only the _matchers and fed_id fields of each listed credential. A null
        /// or empty reply still yields Success with an empty PlayerInfo list.
        /// </summary>
        public async Task<PlayerInfoListResponse> GetPlayersInfoTask(CancellationToken ct, string commaSeparatedCredentials)
        {
            var response = new PlayerInfoListResponse() { PlayerInfo = new List<PlayerInfo>(), Status = RequestStatus.Failure };

            try
            {
                string result = await Session.GetService<StorageService>().GetBatchProfiles(commaSeparatedCredentials, "_matchers,fed_id", ct);
                response.Status = RequestStatus.Success;

                if (!string.IsNullOrEmpty(result))
                {
                    // create json objects from response
                    var root = JArray.Parse(result);
                    // validate json
                    if (root != null)
                    {
                        foreach (var json in root)
                        {
                            // do not create object if json has no _matchers
                            if (json["_matchers"] == null || json["fed_id"] == null)
                            {
                                continue;
                            }
                            var info = json["_matchers"].ToObject<PlayerInfo>();
                            // The raw id is prefixed, so a fed_id of abc becomes "fed_id:abc".
                            info.FedId = "fed_id:" + json["fed_id"].ToString();
                            response.PlayerInfo.Add(info);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                response.SubStatus = SocialRequestStatus.Error;
            }

            return response;
        }
        #endregion
        #region SendFriendRequestTask
        public async Task<SocialRequestResponse> SendFriendRequestTask(CancellationToken ct, Credential targetCredential)
        {
            var response = new SocialRequestResponse() { Status = RequestResponse.RequestStatus.Failure };

            // Sent requests count against the friend limit, so a full list fails with
            // TooManyFriends without contacting the service.
            if (!Friends.CanAddNewFriend(MAX_IN_GAME_FRIENDS))
            {
                response.SubStatus = SocialRequestStatus.TooManyFriends;
                return response;
            }

            try
            {
                // The returned value is not inspected; reaching the next line, with no exception,
                // is what counts as success.
                await _socialRequests.GetAddConnectionRequest(targetCredential, ct: ct);
                response.Status = RequestResponse.RequestStatus.Success;
            }
            catch (Exception)
            {
                response.SubStatus = SocialRequestStatus.Error;
            }

            return response;
        }
        #endregion
        #region AnswerFriendRequestTask
        /// <summary>
        /// Only an accept is checked against MAX_IN_GAME_FRIENDS, since only an accept adds a
        /// friend; other choices are sent straight to the service.
        /// </summary>
        public async Task<SocialRequestResponse> AnswerFriendRequestTask(CancellationToken ct, SocialApi.RequestOperation op, string requestId, bool isUndoRejected = false)
        {
            var response = new SocialRequestResponse() { Status = RequestResponse.RequestStatus.Failure };

            if (op == SocialApi.RequestOperation.accept && !Friends.CanAddNewFriend(MAX_IN_GAME_FRIENDS))
            {
                response.SubStatus = SocialRequestStatus.TooManyFriends;
                return response;
            }

            try
            {
                SocialRequestObject result = await _socialRequests.MakeChoiceOnPendingRequest(op, requestId, ct);

                // An ignore counts as success even when the service returns null. Any other
                // operation needs a non-null result. For example, an accept that returns null
                // stays Failure with no SubStatus set.
                if (result != null || op == SocialApi.RequestOperation.ignore)
                {
                    response.Status = RequestResponse.RequestStatus.Success;
                }
            }
            catch (Exception ex)
            {
                response.SubStatus = SocialRequestStatus.Error;
                string errorType = isUndoRejected ? "rejected" : "pending";
            }

            return response;
        }
        #endregion
        #region CancelFriendRequestTask
        public async Task<SocialRequestResponse> CancelFriendRequestTask(CancellationToken ct, string requestId)
        {
            var response = new SocialRequestResponse() { Status = RequestResponse.RequestStatus.Failure };

            try
            {
                // As with the other wrappers, success means only that this call finished without
                // throwing.
                await _socialRequests.CancelSentPendingRequests(requestId, ct);
                response.Status = RequestResponse.RequestStatus.Success;
            }
            catch (Exception ex)
            {
                response.SubStatus = SocialRequestStatus.Error;
            }

            return response;
        }
        #endregion
        #region DeleteFriendTask
        public async Task<SocialRequestResponse> DeleteFriendTask(CancellationToken ct, Credential targetCredential, string connectionType = "friend",
            Credential? requesterCredential = null, bool requiredApproval = true, bool alertKairos = false)
        {
            var response = new SocialRequestResponse() { Status = RequestResponse.RequestStatus.Failure };

            try
            {
                // connectionType defaults to "friend" and is passed through unchanged, so the same
                // call can remove other connection kinds.
                await _socialRequests.GetDeleteConnectionRequests(targetCredential, connectionType, ct);
                response.Status = RequestResponse.RequestStatus.Success;
            }
            catch (Exception ex)
            {
                response.SubStatus = SocialRequestStatus.Error;
            }

            return response;
        }
        #endregion
        #region SendMessageTask
        static readonly TimeSpan MESSAGE_TIMEOUT = TimeSpan.FromSeconds(5);
        public async Task<SendNotificationResponse> SendMessageTask(CancellationToken ct, Credential targetCredential, string message)
        {
            // Status is assigned only on success. After an exception the response is returned with
            // the type's default Status and no SubStatus.
            var response = new SendNotificationResponse();

            try
            {
                // Posted over the secured messaging transport to the single target credential.
                await _messagingManager.PostMessage(targetCredential, ct, message, EngineOnline.Engine.MessagingTransportType.secured);
                response.Status = RequestResponse.RequestStatus.Success;
            }
            catch (Exception ex)
            {

            }

            return response;
        }
        #endregion
        #endregion

        private void SetTriggerAutoLoginGoogle()
        {
            var greaseSettings = GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>();
            // Copies the saved IsTriggerAutoLogin setting into IsAutoLoginGoogle.
            IsAutoLoginGoogle = greaseSettings.SavedSettings.IsTriggerAutoLogin;
        }


        #region HandleGoogleEvents
        #endregion

        #region HandleConflictEvents
        protected void Social_ConflictEvent(object sender, ConflictEventData conflictEvent)
        {
            // The SNS is recorded before OnConflictAccount is raised, so handlers can read
            // snsLogged.
            snsLogged = conflictEvent.Infos.ConflictingAccount?.Sns ?? SnsBridge.Undefined;
            OnConflictAccount?.Invoke(conflictEvent);
        }
        #endregion

        #region Portal side
        #region GetSocialProfile
        public void GetSocialProfile(string fedId, Action<SocialAccoutData> callback)
        {
            // Runs the lookup without awaiting it, under the world's cancellation token. The
            // outcome reaches the caller only through the callback.
            MoreAsync.FireAndForgetTask(GetSocialProfileTask(World.CancellationToken, fedId, callback));
        }

        public async Task GetSocialProfileTask(CancellationToken ct, string fedId, Action<SocialAccoutData> callback)
        {
            // Starts from an empty object, so the callback always gets a non-null value even when
            // nothing usable comes back.
            SocialAccoutData res = new SocialAccoutData();
            string result = await GetSocialProfileRequest(ct, fedId);
            if (!string.IsNullOrEmpty(result))
            {
                // create json objects from response
                var root = JArray.Parse(result);
                // validate json
                if (root != null)
                {
                    // get game info from portal
                    foreach (var json in root)
                    {
                        // do not create object if json has no profile or game section
                        if (!json.HasValues || json["game"] == null || json["game"]["snapshot"] == null)
                        {
                            continue;
                        }
                        // Each qualifying entry overwrites res, so when several entries carry
                        // game.snapshot, the last one wins.
                        res = json["game"]["snapshot"].ToObject<SocialAccoutData>();
                    }
                }
            }

            callback?.Invoke(res);
        }

        private async Task<string> GetSocialProfileRequest(CancellationToken ct, string fedId)
        {
            // Requests only the game.snapshot field of the given federated id's profile.
            string result = await Session.GetService<EngineOnline.OnlinePlatform.StorageService>().GetBatchProfiles(fedId, "game.snapshot", World.CancellationToken);
            return result;
        }
        #endregion
        #endregion

        #region SNS MISC API
        public void AskForRestartGame(object sender, EventArgs e)
        {
            // iOS gets the restart message, and every other platform gets the manual-restart
            // message.
            var cRestart = PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.iOS ? "menu.SNS_REQUIRE_RESTART".LocString() : "menu.SNS_REQUIRE_MANUAL_RESTART".LocString();
            OnChangedProfile?.Invoke(cRestart);
        }
        #endregion

        #region AUTOLOGIN
        private void CheckToTriggerAutoLoginGameAPI()
        {
            var greaseSettings = GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>();
            // Missing settings are treated as age 0, which never triggers a login.
            int ageLocal = greaseSettings?.SavedSettings?.UserAge ?? 0;

            // Google Play Games login starts at 16: an age of 15 does nothing, and 16 calls
            // LoginToGooglePlayGames.
            if (ageLocal >= 16)
            {
                LoginToGooglePlayGames();
            }
        }
        #endregion
        #region SNS EVENTS REGISTRATION
        /// <summary>
        /// _isSNSEventRegistered is the gate InitSocialAutoLogin waits on. It completes when the
        /// handlers are attached and is replaced on unregistration.
        /// </summary>
        private bool _isFirstInit = true;
        private TaskCompletionSource<bool> _isSNSEventRegistered = new TaskCompletionSource<bool>();

        public void RegisterLoginSNSEvent()
        {
            ConflictEvent += Social_ConflictEvent;
            ProfileChanged += AskForRestartGame;
            ReLoadOldProfile += SendMessageToOldProfile;

            // Completing the source releases any pending InitSocialAutoLogin. Calling this twice
            // without UnregisterLoginSNSEvent in between makes SetResult throw, because the source
            // is already complete.
            _isSNSEventRegistered.SetResult(true);
        }

        public void UnregisterLoginSNSEvent()
        {
            ConflictEvent -= Social_ConflictEvent;
            ProfileChanged -= AskForRestartGame;
            ReLoadOldProfile -= SendMessageToOldProfile;
            // Cancelling wakes a waiting InitSocialAutoLogin with a cancellation, and that waiter
            // then skips the base login.
            _isSNSEventRegistered.TrySetCanceled();

            // A fresh, uncompleted source means a later auto-login waits again until
            // RegisterLoginSNSEvent is called.
            _isSNSEventRegistered = new TaskCompletionSource<bool>();
        }

        protected override async Task InitSocialAutoLogin(CancellationToken ct)
        {
            try
            {
                // The base auto-login runs only after the SNS handlers are attached, so conflict
                // and profile-change events raised during login are not missed. Cancellation of
                // ct, cancellation of the source, and any failure in the base call are all
                // swallowed by the empty catch.
                await _isSNSEventRegistered.Task.WithCancellation(ct);
                await base.InitSocialAutoLogin(ct);
            }
            catch { }
        }
        #endregion

        #region LEADERBOARDS
        public LeaderboardsData Leaderboards { get { return _leaderboards; } set { _leaderboards = value; } }

        public int maxLeaderBoardEntries { get { return _maxLeaderboardEntries; } }

        private LeaderboardsData _leaderboards = new LeaderboardsData();

        public event LeaderboardsRefreshedDelegate OnLeaderboardsRefreshed;

        /// <summary>
        /// Context.Send runs the event on the main thread and waits for it before the error check
        /// below.
        /// </summary>
        private void RefreshLeaderboardCallback(SocialRequestResponse response)
        {
            // Send callback on main thread
            GameApplication.Instance.Context.Send(_ => { OnLeaderboardsRefreshed?.Invoke(); }, null);

            // Invoke SocialRequestError event for any leaderboard error
            if (response.Status != Game.Online.RequestResponse.RequestStatus.Success)
            {
                // Listeners are notified first, even on failure; the error event then carries the
                // SubStatus.
                InvokeSocialRequestError(response.SubStatus);
            }
        }

        public async Task<LeaderboardRequestResponse> RefreshLeaderboard(
            string leaderboardId,
            int size = 20,
            LeaderboardFilter filter = LeaderboardFilter.AroundMe,
            bool force = false,
            int? previousKnowScore = null)
        {
            // Defaults ask for 20 entries around the current player; force and previousKnowScore
            // are passed on unchanged.
            LeaderboardRequestResponse response = await RefreshLeaderboardRequest(leaderboardId, size, filter, force, previousKnowScore);
            // Leaderboards is replaced by whatever the response holds, whether or not the request
            // succeeded.
            Leaderboards = response.Leaderboards;
            RefreshLeaderboardCallback(response.RequestResponse);

            return response;
        }
        #endregion
    }
}
