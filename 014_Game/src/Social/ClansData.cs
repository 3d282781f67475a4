/*
 * Keeps the player's clan and a searched clan list in step with the social service. Each clan
 * operation calls its service task and, on success, forces Refresh so the cached state matches the
 * server; on an Error substatus it refreshes silently before reporting. Refresh loads the player's
 * clan first, refreshes that clan, and only then searches the clan list with the stored keywords,
 * with a five-minute minimum between non-forced refreshes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Game.Online;
using Game.Utils;
using Ixtarex.Util;
using Newtonsoft.Json;

namespace Game.Social
{
    public class ClansData
    {
        [Serialize]
        private ClanData _playerClan;
        /// <summary>
        /// Returns the current list object; Refresh replaces it with a new list, so a caller
        /// holding an earlier enumeration keeps seeing the old clans.
        /// </summary>
        public IEnumerable<ClanData> clans => _clans;
        /// <summary>
        /// Null when the player has no clan, and also while a refresh is running or after one
        /// failed to load the player's clan.
        /// </summary>
        public ClanData playerClan => _playerClan;

        [Serialize]
        private List<ClanData> _clans = new List<ClanData>();

        /// <summary>
        /// Applies only to non-forced Refresh calls; every clan operation and Search force the
        /// refresh.
        /// </summary>
        private readonly TimeSpan _minRefreshDelay = TimeSpan.FromMinutes(5);
        [Serialize]
        private bool _isRefreshing;
        [Serialize]
        private DateTime _lastRefresh;

        [Serialize]
        private string _searchKeywords;
        /// <summary>
        /// Set by Search and reused by every later Refresh, forced or not, until the next Search.
        /// </summary>
        public string SearchKeywords => _searchKeywords;

        public ClansData()
        {
            // MinValue makes the first non-forced Refresh pass the delay check.
            _lastRefresh = DateTime.MinValue;
        }

        public ClanData FindClan(string clanId)
        {
            // Returns null when no cached clan has that Id; only the searched list is consulted,
            // not playerClan.
            return _clans.Find(c => c.clan.Id == clanId);
        }

        /// <summary>
        /// On success the callback is handed to Refresh, so it receives the refresh result while
        /// the method still returns the creation response. On an Error substatus the state is
        /// refreshed without a callback and the callback then gets the creation response; any other
        /// failure skips the refresh.
        /// </summary>
        public async Task<GameSocialComponent.SocialRequestResponse> CreateClan(CancellationToken ct, GameSocialComponent socialComponent, string clanName, string avatarUrl, Action<GameSocialComponent.SocialRequestResponse> callback)
        {
            GameSocialComponent.SocialRequestResponse response = await socialComponent.CreateClanTask(ct, clanName, avatarUrl);
            if (response.Status == Online.RequestResponse.RequestStatus.Success)
            {
                await Refresh(ct, socialComponent, callback, true);

                return response;
            }
            else if (response.SubStatus == SocialRequestStatus.Error)
            {
                await Refresh(ct, socialComponent, null, true);
            }

            callback?.Invoke(response);
            return response;
        }

        /// <summary>
        /// Same flow as CreateClan: success passes the callback to a forced Refresh, an Error
        /// substatus refreshes silently, and the join response is always returned.
        /// </summary>
        public async Task<GameSocialComponent.SocialRequestResponse> JoinClan(CancellationToken ct, GameSocialComponent socialComponent, string clanId, Action<GameSocialComponent.SocialRequestResponse> callback)
        {
            GameSocialComponent.SocialRequestResponse response = await socialComponent.JoinClanTask(ct, clanId);
            if (response.Status == Online.RequestResponse.RequestStatus.Success)
            {
                await Refresh(ct, socialComponent, callback, true);

                return response;
            }
            else if (response.SubStatus == SocialRequestStatus.Error)
            {
                await Refresh(ct, socialComponent, null, true);
            }

            callback?.Invoke(response);
            return response;
        }

        public async Task<GameSocialComponent.SocialRequestResponse> LeaveClan(CancellationToken ct, GameSocialComponent socialComponent, Action<GameSocialComponent.SocialRequestResponse> callback)
        {
            GameSocialComponent.SocialRequestResponse response = await socialComponent.LeaveClanTask(ct);
            if (response.Status == Online.RequestResponse.RequestStatus.Success)
            {
                await Refresh(ct, socialComponent, callback, true);

                return response;
            }
            else if (response.SubStatus == SocialRequestStatus.Error)
            {
                await Refresh(ct, socialComponent, null, true);
            }

            callback?.Invoke(response);
            return response;
        }

        public async Task<GameSocialComponent.SocialRequestResponse> CancelClanRequest(CancellationToken ct, GameSocialComponent socialComponent, string requestId, Action<GameSocialComponent.SocialRequestResponse> callback)
        {
            GameSocialComponent.SocialRequestResponse response = await socialComponent.CancelClanRequestTask(ct, requestId);
            if (response.Status == Online.RequestResponse.RequestStatus.Success)
            {
                await Refresh(ct, socialComponent, callback, true);

                return response;
            }
            else if (response.SubStatus == SocialRequestStatus.Error)
            {
                await Refresh(ct, socialComponent, null, true);
            }

            callback?.Invoke(response);
            return response;
        }

        public async Task<GameSocialComponent.SocialRequestResponse> AnswerClanRequest(CancellationToken ct, GameSocialComponent socialComponent, string requestId, EngineOnline.OnlinePlatform.SocialApi.RequestOperation op, Action<GameSocialComponent.SocialRequestResponse> callback)
        {
            GameSocialComponent.SocialRequestResponse response = await socialComponent.AnswerClanRequestTask(ct, requestId, op);
            if (response.Status == Online.RequestResponse.RequestStatus.Success)
            {
                await Refresh(ct, socialComponent, callback, true);

                return response;
            }
            else if (response.SubStatus == SocialRequestStatus.Error)
            {
                await Refresh(ct, socialComponent, null, true);
            }

            callback?.Invoke(response);
            return response;
        }

        public async Task<GameSocialComponent.SocialRequestResponse> KickClanMember(CancellationToken ct, GameSocialComponent socialComponent, string memberId, Action<GameSocialComponent.SocialRequestResponse> callback)
        {
            GameSocialComponent.SocialRequestResponse response = await socialComponent.KickClanMemberTask(ct, memberId);
            if (response.Status == Online.RequestResponse.RequestStatus.Success)
            {
                await Refresh(ct, socialComponent, callback, true);

                return response;
            }
            else if (response.SubStatus == SocialRequestStatus.Error)
            {
                await Refresh(ct, socialComponent, null, true);
            }

            callback?.Invoke(response);
            return response;
        }

        public async Task<GameSocialComponent.SocialRequestResponse> Search(CancellationToken ct, GameSocialComponent socialComponent, Action<GameSocialComponent.SocialRequestResponse> callback, string keywords)
        {
            _searchKeywords = keywords;
            // Forced, so it runs even within five minutes of the last refresh or while another
            // refresh is marked as running.
            return await Refresh(ct, socialComponent, callback, true);
        }

        public async Task<GameSocialComponent.SocialRequestResponse> Refresh(CancellationToken ct, GameSocialComponent socialComponent, Action<GameSocialComponent.SocialRequestResponse> callback, bool forceUpdate = false)
        {
            // Starts as Success, so a throttled call reports Success to the callback without
            // contacting the service.
            GameSocialComponent.SocialRequestResponse response = new GameSocialComponent.SocialRequestResponse() { Status = Online.RequestResponse.RequestStatus.Success };
            // Example: a non-forced call three minutes after the last full refresh is skipped; at
            // five minutes or later it runs, unless _isRefreshing is still set.
            if (forceUpdate || (!_isRefreshing && (ServerTime.Now - _lastRefresh) >= _minRefreshDelay))
            {
                _isRefreshing = true;
                // Reset up front so that any failure below leaves _lastRefresh at MinValue and the
                // next non-forced call retries instead of waiting five minutes.
                _lastRefresh = DateTime.MinValue;
                _playerClan = null;

                GameSocialComponent.ClanListResponse playerClanResponse = await socialComponent.GetClanTask(ct);
                if (playerClanResponse.Status != Online.RequestResponse.RequestStatus.Success)
                {
                    // If the clan lookup fails, playerClan stays null and the clan list keeps its
                    // previous contents.
                    response = playerClanResponse;
                }
                else
                {
                    bool playerClanRefreshed = true;
                    if (playerClanResponse.Clans.Count > 0)
                    {
                        // Only the first returned clan is used as the player's clan; an empty
                        // result leaves playerClan null and skips the clan refresh.
                        _playerClan = new ClanData() { clan = playerClanResponse.Clans[0] };
                    }
                    if (playerClan != null)
                    {
                        // A failure here is reported and also skips the clan search below.
                        GameSocialComponent.SocialRequestResponse clanRefreshResponse = await playerClan.Refresh(ct, socialComponent, null, true);
                        if (clanRefreshResponse.Status != Online.RequestResponse.RequestStatus.Success)
                        {
                            response = clanRefreshResponse;
                            playerClanRefreshed = false;
                        }
                    }

                    if (playerClanRefreshed)
                    {
                        // Searches with the stored keywords; on failure the previous list is left
                        // untouched and _lastRefresh stays at MinValue.
                        GameSocialComponent.ClanListResponse clansResponse = await socialComponent.SearchClansTask(ct, "Clan", _searchKeywords, 100);
                        if (clansResponse.Status != Online.RequestResponse.RequestStatus.Success)
                        {
                            response = clansResponse;
                        }
                        else
                        {
                            // A fresh list replaces the old one, and null entries from the service
                            // are skipped.
                            _clans = new List<ClanData>();
                            foreach (var clan in clansResponse.Clans)
                            {
                                if (clan != null)
                                    _clans.Add(new ClanData() { clan = clan });
                            }

                            // Only a fully successful pass records the time that throttles later
                            // non-forced calls.
                            _lastRefresh = ServerTime.Now;
                        }
                    }
                }
            }

            // Cleared on every path, including throttled calls that never set it.
            _isRefreshing = false;
            callback?.Invoke(response);
            return response;
        }
    }
}
