/*
 * Base type for events bounded by a start and end date. Initialize fills it from a platform
 * SocialEvent plus a JSON template. Its time queries compare those dates against ServerTime.Now to
 * tell whether the event has started, is running or has finished, and how long remains. The world
 * argument to these queries is only tested for null; a null world makes them report false or zero.
 * Subclasses can override Initialize and use ParseRewardList to read reward arrays.
 */
using EngineOnline.Engine.Utils;
using EngineOnline.OnlinePlatform;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EngineOnline.Engine
{
    [Serializable]
    public abstract class TimeLimitedEvent
    {
        [TemplateIgnore(true)]
        public int TemplateVersion { get; internal set; }

        [Serialize]
        [TemplateIgnore(false)]
        public string SemName { get; internal set; }

        [Serialize]
        [TemplateIgnore(false)]
        public int Revision { get; internal set; }

        [Serialize]
        [TemplateIgnore(false)]
        public bool CanParticipate { get; internal set; }

        public int Priority { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Id { get; set; }
        public string Lang { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// True for any tournament method other than None.
        /// </summary>
        public bool HasLeaderboard { get => LeaderboardType != OnlinePlatform.SocialEvent.TournamentMethod.None; }
        public string LeaderboardId { get; set; }
        public OnlinePlatform.SocialEvent.TournamentMethod LeaderboardType { get; set; }

        public List<OnlinePlatform.SocialEvent.TournamentRewards> LeaderboardRewards { get; set; }

        public bool IsInProgress(World world)
        {
            if (world == null)
                return false;

            DateTime now = ServerTime.Now;

            // Start is inclusive and end is exclusive: at exactly EndDate the event counts as
            // finished, not in progress.
            return StartDate <= now && EndDate > now;
        }

        public bool IsStarted(World world)
        {
            if (world == null)
                return false;

            return StartDate <= ServerTime.Now;
        }

        public bool IsFinished(World world)
        {
            if (world == null)
                return false;

            return EndDate <= ServerTime.Now;
        }

        public TimeSpan TimeLeft(World world)
        {
            if (world == null)
                return TimeSpan.Zero;

            TimeSpan ts;

            // Before the start this measures the time until StartDate. After EndDate both
            // differences are negative, so the result is clamped to zero below.
            if (IsInProgress(world))
            {
                ts = EndDate - ServerTime.Now;
            }
            else
            {
                ts = StartDate - ServerTime.Now;
            }

            return ts.TotalSeconds < 0 ? TimeSpan.Zero : ts;
        }

        public virtual bool Initialize(OnlinePlatform.SocialEvent osirisEvent, int priority, JObject template)
        {
            Id = osirisEvent.Id;
            Revision = osirisEvent.Revision;
            // Missing template keys fall back to empty strings or 0 instead of failing.
            Lang = template.SafeGetString("lang", "");
            TemplateVersion = template.SafeGetInt("template_version", 0);
            Title = template.SafeGetString("title", "");
            Description = template.SafeGetString("description", "");
            Priority = priority;
            StartDate = osirisEvent.StartDate;
            EndDate = osirisEvent.EndDate;
            SemName = osirisEvent.Name;
            LeaderboardType = osirisEvent.TournamentType;
            LeaderboardId = osirisEvent.LeaderboardId;
            LeaderboardRewards = osirisEvent.LeaderboardRewards;

            return true;
        }

        protected static List<Reward> ParseRewardList(JToken data, string key = null)
        {
            // With no key, data itself is read as the array; with a key, the array is read from
            // that property. If the lookup gives null, an empty list is returned rather than null.
            JArray array = string.IsNullOrEmpty(key) ? data.Value<JArray>() : data.Value<JArray>(key);

            return array?.Select(r => new Reward { Item = r.Value<string>("item"), Quantity = r.Value<int>("quantity") }).ToList() ?? new List<Reward>();
        }
    }
}
