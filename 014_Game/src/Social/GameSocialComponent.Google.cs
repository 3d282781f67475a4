/*
 * Tracks platform achievements. It builds one GoogleAchievementInfo per table entry and keeps each
 * achievement's progress and claim state in a JSON file cache. Static events drive the flow:
 * progress adds amounts to the cache, and a completed entry raises the completion event. The
 * completion handler deactivates the achievement, records the full amount, posts it, and marks it
 * claimed only when the post succeeds. _CreateGoogleAchievement must fill the list before
 * _InitGoogleAchievements subscribes once and activates unclaimed entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EngineOnline.Engine;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Social;
using Game.Utils;
using Ixtarex.Aspects;
using Newtonsoft.Json;

namespace Game.Social
{
    public partial class GameSocialComponent : IFastAccess
    {
        public static event GoogleAchievementHandler OnGoogleAchivementCompleted;
        public static event TaskChangedDelegate OurTaskProgressed;
        public static event TaskChangedDelegate OurTaskClaimed;
        /// <summary>
        /// Return all Google quest
        /// </summary>
        public IEnumerable<IGoogleAchievement> GoogleAchievements { get => _googleAchievements; }

        /// <summary>
        /// The build runs only while the list is empty, so repeated calls add nothing. Cache
        /// entries are added only for table ids not already cached, which keeps stored progress.
        /// </summary>
        private void _CreateGoogleAchievement()
        {
            _owner = GameDll.World.GetPlayerProgressionProfile();
            if (_googleAchievements.Count == 0)
            {
                List<GoogleAchievementCache> cache = _getGoogleAchievementCahce();
                foreach (var quest in Game.Data.GoogleAchievements.Table)
                {
                    _googleAchievements.Add(new GoogleAchievementInfo(quest, _owner));
                    if (!cache.Any(item => item.CurrentData.Id == quest.Id))
                    {
                        cache.Add(new GoogleAchievementCache(quest));
                    }
                }
                _SaveGoogleAchievementCache();
            }
        }
        private void _InitGoogleAchievements()
        {
            if (_achievInit)
                return;
            _achievInit = true;
            // These events are static and shared by all instances, and removing before adding
            // prevents a second subscription.
            OnGoogleAchivementCompleted -= OnTaskCompletedAsync;
            OnGoogleAchivementCompleted += OnTaskCompletedAsync;

            OurTaskProgressed -= OntaskProgressed;
            OurTaskProgressed += OntaskProgressed;
            _ActivateGoogleAchievements();
        }

        private void OntaskProgressed(GoogleAchievementInfo info)
        {
            List<GoogleAchievementCache> googleAchievementCache = _getGoogleAchievementCahce();
            foreach (GoogleAchievementCache cache in googleAchievementCache.Where(x => x.CurrentData.Id == info.Data.Id))
            {
                // The task's current amount is added to the cached entry, and completion is
                // checked after each addition.
                cache.addAmount(info.ActiveTask.CurrentAmount);
                if (cache.IsCompleted)
                {
                    OnGoogleAchivementCompleted?.Invoke(info);
                }
            }
            _SaveGoogleAchievementCache();
        }

        private async void OnTaskCompletedAsync(GoogleAchievementInfo googleInfo)
        {
            // Deactivating first stops further progress. The cached amount is set to the full
            // target before the post, and the entry is marked claimed only when the post returns
            // Ok. After a failed post the entry stays completed but unclaimed, so the next
            // activation raises completion again.
            googleInfo.Deactivate();
            _ModifAchievementCache(googleInfo.Data.Id, googleInfo.Data.Amount);
            SnsResult result = await PostGoogleAchivevement(googleInfo.Data.GoogleAchievementID);

            if (result != SnsResult.Ok)
                return;
            _ModifAchievementCache(googleInfo.Data.Id, IsClaimed: true);
        }

        private void _RefreshGoogleAchievements()
        {
            for (int i = 0, n = _googleAchievements.Count; i < n; ++i)
                _googleAchievements[i].Refresh();
        }

        private void _ActivateGoogleAchievements()
        {
            // Does nothing until init has run.
            if (!_achievInit)
                return;

            foreach (var achievement in _googleAchievements)
            {
                IEnumerable<GoogleAchievementCache> cache = _getGoogleAchievementCahce().Where(x => x.CurrentData.Id == achievement.Data.Id);
                foreach (GoogleAchievementCache cached_achievement in cache)
                {
                    if (!cached_achievement.IsClaimed)
                    {
                        // Unclaimed entries that are already complete, in the cache or in the live
                        // task, go straight to completion. The rest are activated and start
                        // caching from the task's current amount, and claimed entries stay
                        // inactive.
                        if (cached_achievement.IsCompleted || achievement.ActiveTask.IsCompleted)
                        {
                            OnGoogleAchivementCompleted?.Invoke(achievement);
                        }
                        else
                        {
                            achievement.Activate();
                            cached_achievement.StartCaching(achievement.ActiveTask.CurrentAmount);
                        }
                    }
                }
            }
        }

        private void _DeactivateGoogleAchievements()
        {
            _googleAchievements.ForEach(a => a.Deactivate());
        }
        private List<GoogleAchievementCache> _getGoogleAchievementCahce()
        {
            if (_googleCachedInfo == null)
            {
                _googleCachedInfo = new JsonFile<List<GoogleAchievementCache>>(GOOGLE_ACHIEVEMENT_CACHE, true, true);
            }
            return _googleCachedInfo.Data;
        }
        private void _SaveGoogleAchievementCache()
        {
            // Saves nothing if the cache file was never opened.
            _googleCachedInfo?.Save();
        }

        /// <summary>
        /// A null argument leaves that field unchanged, so one call can set the amount, the claim
        /// flag, or both. The file is saved even when no entry matches.
        /// </summary>
        private void _ModifAchievementCache(string AchievementID, int? currentAmount = null, bool? IsClaimed = null)
        {
            IEnumerable<GoogleAchievementCache> cache = _getGoogleAchievementCahce().Where(x => x.CurrentData.Id == AchievementID);
            foreach (var cached_achievement in cache)
            {
                if (currentAmount != null)
                {
                    cached_achievement.CurrentAmount = (int)currentAmount;
                }
                if (IsClaimed != null)
                {
                    cached_achievement.IsClaimed = (bool)IsClaimed;
                }
            }
            _SaveGoogleAchievementCache();
        }
    }
}
