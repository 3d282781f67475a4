/*
 * Base for events that are live only between StartDate and EndDate, filled from a SocialEvent plus
 * a JSON template in Initialize. Time checks read the server clock: a client uses the server time
 * from its connection when it has one, and a server uses its own UTC time. Subclasses can read
 * reward lists from template JSON through ParseRewardList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Templates;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Newtonsoft.Json.Linq;
using Ixtarex.Util;

namespace Ixtarex.Engine {
    [Serializable]
    public abstract class TimeLimitedEvent {
        [TemplateIgnore(true)]
        public int TemplateVersion { get; internal set; }
        [TemplateIgnore(false), Serialize]
        public string SemName { get; internal set; }
        [TemplateIgnore(false), Serialize]
        public int Revision { get; internal set; }
        [TemplateIgnore(false), Serialize]
        public bool CanParticipate { get; internal set; }

        public int Priority { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        public string Id { get; set; }
        public string Lang { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        
        public bool HasLeaderboard { get { return LeaderboardType != SocialEvent.TournamentMethod.None; } }
        public string LeaderboardId { get;set; }
        public SocialEvent.TournamentMethod LeaderboardType { get; set; }
        public List<SocialEvent.TournamentRewards> LeaderboardRewards { get; set; }

        protected DateTime GetServerTimestamp(World world) {
            if (!world.IsServer()) {
                // Falls back to local UTC when there is no client link or connection.
                return world.GetClient().CurrentClientLink?.Connection?.ServerTime ?? DateTime.UtcNow;
            }
            return DateTime.UtcNow;
        }

        public bool IsInProgress(World world) {
            // A null world means no clock, so every check reports false and TimeLeft reports zero.
            if (world == null) return false;
            var now = GetServerTimestamp(world);
            // Half-open interval: with StartDate 10:00 and EndDate 12:00, at 12:00 the event is no
            // longer in progress and IsFinished is already true.
            return StartDate <= now && EndDate > now;
        }

        public bool IsStarted(World world) {
            if (world == null) return false;
            var now = GetServerTimestamp(world);
            return StartDate <= now;
        }

        public bool IsFinished(World world) {
            if (world == null) return false;
            var now = GetServerTimestamp(world);
            return EndDate <= now;
        }

        public TimeSpan TimeLeft(World world) {
            if (world == null) return TimeSpan.Zero;

            // While in progress this is the time until the end; otherwise it is the time until the
            // start. Thirty minutes before the start gives 30 minutes, and after the end the
            // negative value is clamped to zero.
            TimeSpan time = (this.IsInProgress(world))
                                ? EndDate - GetServerTimestamp(world)
                                : StartDate - GetServerTimestamp(world);
            // if time <0, return time is 0 
            return (time.TotalSeconds < 0d)
                    ? TimeSpan.Zero
                    : time;
        }

        /// <summary>
        /// Missing template fields become "" or 0; the base version always returns true.
        /// </summary>
        public virtual bool Initialize(SocialEvent osirisEvent, int priority, JObject template) {
            this.Id = osirisEvent.Id;
            this.Revision = osirisEvent.Revision;
            this.Lang = template.SafeGetString("lang", "");
            this.TemplateVersion = template.SafeGetInt("template_version", 0);
            this.Title = template.SafeGetString("title", "");
            this.Description = template.SafeGetString("description", "");
            this.Priority = priority;
            this.StartDate = osirisEvent.StartDate;
            this.EndDate = osirisEvent.EndDate;
            this.SemName = osirisEvent.Name;

			//Leaderboard
            this.LeaderboardType = osirisEvent.TournamentType;
            this.LeaderboardId = osirisEvent.LeaderboardId;
            this.LeaderboardRewards = osirisEvent.LeaderboardRewards;

            return true;
        }

        protected static List<Reward> ParseRewardList(JToken data, string key = null) {
            // Without a key the token itself is read as the array; with a key its named property
            // is used. A null array gives an empty list, and each element gives a Reward from its
            // "item" and "quantity", so [{"item":"gem","quantity":3}] gives one Reward of 3 gems.
            var array = String.IsNullOrEmpty(key) ? data.Value<JArray>() : data.Value<JArray>(key);
            if (array != null)
                return array.Select(r => new Reward { Item = r.Value<string>("item"), Quantity = r.Value<int>("quantity") }).ToList();
            else
                return new List<Reward>();

        }
    }
}
