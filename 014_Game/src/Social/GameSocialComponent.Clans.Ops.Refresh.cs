/*
 * Refreshes the clan list and the player's clan from the clan service, and runs keyword searches.
 * __RefreshClansInfoTask is serialized by _refreshClansInfoMtx and throttled by
 * ClansInfo.MIN_REFRESH_DELAY. It runs the player-clan refresh and the list search in parallel,
 * then merges the player's clan into the list. Searches store their keywords in
 * _clansInfo.searchKeywords, so later refreshes repeat the same query. Public entry points come in
 * fire-and-forget and awaitable pairs and report through _CommonClanCallback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixtarex.Util;
using Game.Utils;
using System.Linq;
using Game.Utils.Extensions;
using System.Threading;
using static Ixtarex.Util.MoreLinq;

namespace Game.Social
{
    partial class GameSocialComponent
    {
        async Task<List<EngineOnline.OnlinePlatform.Clan>> _FindClansTask(CancellationToken ct, string keywords = null)
        {
            try
            {
                // Sanitize input
                var keywordTokens = keywords?.Split(null as char[], StringSplitOptions.RemoveEmptyEntries);
                // Splitting on a null separator array splits on whitespace. For example "  red
                // fox " becomes "red fox", while blank or null input falls through to the general
                // search.
                if(keywordTokens?.Length > 0)
                {
                    keywords = string.Join(" ", keywordTokens);
                    var clans = await ClanSvc.SearchClanByKeywords(CLAN_CATEGORY, keywords, ClanParams.SearchLimit, 0, ct);
                    ct.ThrowIfCancellationRequested();
                    return clans;
                }

                else
                {
                    var clans = await ClanSvc.SearchClan(CLAN_CATEGORY, ClanParams.SearchLimit, 0, true, ct);
                    ct.ThrowIfCancellationRequested();
                    return clans;
                }
            }
            catch(Exception)
            {
                // Ignored.
            }

            // Any failure, including cancellation, yields null, which _RefreshClansTask treats as
            // no new data.
            return default;
        }

        async Task _RefreshClansTask(CancellationToken ct)
        {
            var clans = await _FindClansTask(ct, _clansInfo.searchKeywords);
            // A cancelled or failed search keeps the previous list. Otherwise the list is replaced
            // wholesale, dropping null entries.
            if(ct.IsCancellationRequested || clans == null)
                return;

            _clansInfo.clans = clans.Where(c => c != null).Select(c => new ClanInfo { Clan = c }).ToList();
        }

        async Task<SocialRequestStatus> _RefreshClansInfoTask(CancellationToken ct, bool forceUpdate = false)
        {
            await _refreshClansInfoMtx.WaitAsync(ct);
            try
            {
                // Returns Error when cancellation is seen after the lock is acquired.
                if(!ct.IsCancellationRequested)
                    return await __RefreshClansInfoTask(ct, forceUpdate);
            }
            finally {
                _refreshClansInfoMtx.Release();
            }

            return SocialRequestStatus.Error;
        }

        async Task<SocialRequestStatus> __RefreshClansInfoTask(CancellationToken ct, bool forceUpdate = false)
        {
            // Unless forced, a refresh within MIN_REFRESH_DELAY of the last successful one is
            // skipped, and the method still reports Success.
            if(!_clansInfo.isRefreshing &&
                (forceUpdate || (ServerTime.Now - _clansInfo.lastRefresh >= ClansInfo.MIN_REFRESH_DELAY)))
            {
                _clansInfo.isRefreshing = true;
                // Cleared for the duration so that a refresh that throws leaves no timestamp and
                // the next call is not throttled. It is set to now only after both tasks finish.
                _clansInfo.lastRefresh = DateTime.MinValue;

                try
                {
                    await Task.WhenAll(
                        _RefreshPlayerClanTask(ct, forceUpdate),
                        _RefreshClansTask(ct));

                    // The player's clan is merged into the list after both tasks, so it appears
                    // even when the search did not return it.
                    _clansInfo.AddOrUpdateClan(_clansInfo.playerClan);
                    _clansInfo.lastRefresh = ServerTime.Now;
                }
                finally
                {
                    _clansInfo.isRefreshing = false;
                }
            }

            return SocialRequestStatus.Success;
        }




        async Task<ClanOpResult> _SearchClans(string keywords)
        {
            // Stored before the forced refresh, so this refresh and later ones search with these
            // keywords.
            _clansInfo.searchKeywords = keywords;

            var status = await _RefreshClansInfoTask(World.CancellationToken, true);
            var result = new ClanOpResult(status);

            _CommonClanCallback(result);
            return result;
        }

        async Task<ClanOpResult> _RefreshClans(bool force)
        {
            var status = await _RefreshClansInfoTask(World.CancellationToken, force);
            var result = new ClanOpResult(status);

            _CommonClanCallback(result);
            _messagingManager?.RetrieveMessages();
            return result;
        }

        async Task<ClanOpResult> _RefreshClan(string clanId, bool force)
        {
            var clanInfo = _clansInfo.FindClan(clanId);
            if(clanInfo == null)
                return ClanOpResult.Failure;

            var status = await clanInfo.Refresh(World.CancellationToken, this, force);
            var result = new ClanOpResult(status);

            _CommonClanCallback(result);
            _messagingManager?.RetrieveMessages();
            return result;
        }

        public void SearchClans(string keywords)
            => _SearchClans(keywords).FireAndForgetTask();
        public Task<ClanOpResult> SearchClansAsync(string keywords)
            => _SearchClans(keywords);
        public void RefreshClans(bool force = false)
            => _RefreshClans(force).FireAndForgetTask();
        public Task<ClanOpResult> RefreshClansAsync(bool force = false)
            => _RefreshClans(force);

        public void RefreshClan(ClanInfo info, bool force = false)
            => _RefreshClan(info?.Id, force).FireAndForgetTask();
        public Task<ClanOpResult> RefreshClanAsync(ClanInfo info, bool force = false)
            => _RefreshClan(info?.Id, force);


        public async Task<List<EngineOnline.OnlinePlatform.Clan>> GetSuggestedClans(string languageCode = null, string name = null, string id = null)
        {
            var result = new List<EngineOnline.OnlinePlatform.Clan>();
            var keywords = ClanExt.GetKeywords(name, id, languageCode?.ToEnumerable());
            var r = await SearchClansAsync(keywords);
            // Only after a successful search are clans with fewer members than their limit added;
            // on failure the list stays empty.
            if(r)
                result.AddRange(_clansInfo.clans.Select(ci => ci.Clan).Where(c => c.MemberCount < c.MemberLimit));

            return result;
        }
    }
}
