/*
 * Builds a time-limited mini game event from a server social event and its JSON template.
 * Initialize runs the base setup and then reads the event type, ranked and milestone rewards, a
 * start gift, leaderboard scoping levels, display durations and content and sponsor ids from
 * template keys. LoadSave attaches a save record and copies the event's id, type, dates, computed
 * result and reward dates and minimum leaderboard score into it, so it should run after Initialize
 * has filled those values. Several members then read progress from that save record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EngineOnline;
using EngineOnline.Engine;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Data.Extensions;
using Game.Data.MiniGameEvents;
using EngineOnline.OnlinePlatform;
using Game.Components.PlayerProfile;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Newtonsoft.Json.Linq;
using Portal.Common.IDs;

namespace Game.Data.SemEvents
{
    /// <summary>
    /// Contains common data for Mini Game events
    /// </summary>
    public class MiniGameEvent : TimeLimitedEvent, IEvent
    {
        #region Members
        /// <summary>
        /// Set in Initialize by drawing one number from a Random seeded with the hash of the event
        /// id.
        /// </summary>
        public int Seed { get; set; }

        /// <summary>
        /// The type of the Event
        /// </summary>
        public EEventType Type { get; set; } = EEventType.UNKNOWN;

        /// <summary>
        /// How long before the Event should be presented as "Upcoming" (in days)
        /// </summary>
        public float UpcomingDuration { get; set; } = 7f;

        /// <summary>
        /// How long after the Event should still be presented as "Results" (in days)
        /// </summary>
        public float ResultsDuration { get; set; } = 0f;

        /// <summary>
        /// How long after the Event's Ended State, the Event should still be presented as "Rank Computing" (in minutes)
        /// </summary>
        public float RankComputingDurationMin { get; set; } = 1f;

        /// <summary>
        /// Dlc that will provide the content for this Event.
        /// </summary>
        public string DLCTag { get; set; } = string.Empty;

        /// <summary>
        /// An event counts as valid only once a known type and a non-blank template path have both
        /// been set.
        /// </summary>
        public virtual bool IsValid => Type != EEventType.UNKNOWN && !string.IsNullOrWhiteSpace(TemplatePath);

        /// <summary>
        /// URL or local path for content DLC
        /// </summary>
        public virtual string TemplatePath { get; set; } = string.Empty;

        public List<LeaderboardReward> RankedRewards { get; set; }

        public List<ScaledReward> EventStartGift { get; set; }

        public string EventDataId { get; set; } = string.Empty;

        public string SponsorDataId { get; set; } = string.Empty;

        public List<int> LeaderboardScopingLevel { get; set; } = null;

        public MilestoneReward MilestoneRewards { get; set; } = null;

        /// <summary>
        /// Reads 0 until a save record has been attached through LoadSave.
        /// </summary>
        public int MilestoneClaimed => _saveEvent?.MilestoneClaimed ?? 0;

        public bool HasRewardToGive => _saveEvent != null && _saveEvent.HasRewardToGive;

        /// <summary>
        /// Scans the sponsor table for a matching id on every read and gives null when none
        /// matches.
        /// </summary>
        public SponsorData Sponsor => SponsorData.DataTable.Where(d => d.Id == SponsorDataId).FirstOrDefault();

        #endregion

        #region Local fields

        /// <summary>
        /// Local reference to the save data
        /// </summary>
        protected BaseSaveEvent _saveEvent = null;

        public int MinScoreForLeaderboard { get; set; } = 0;
        /// <summary>
        /// Both accessors go through the virtual GetSave and LoadSave, so a subclass overriding
        /// those changes where this property reads and writes.
        /// </summary>
        public BaseSaveEvent SaveEvent
        {
            get
            {
                return this.GetSave();
            }
            set
            {
                this.LoadSave(value);
            }
        }

        /// <summary>
        /// Null when the save has no rank leaderboard; otherwise the save's leaderboard id with a
        /// compatibility suffix built from the client's developer and cheater flags, each taken as
        /// false when there is no client.
        /// </summary>
        public string RankLeaderboardId => string.IsNullOrEmpty(SaveEvent?.RankLeaderboard) ? null : SaveEvent?.RankLeaderboard + CommonIDs.GetCompatibilityString(PlayerProfileComponent.SafeLoader.Client?.IsDeveloper ?? false, PlayerProfileComponent.SafeLoader.Client?.IsCheater ?? false);
        #endregion

        /// <summary>
        /// Subclasses can override this to map template reward ids to tokens differently; every
        /// reward conversion in Initialize and the milestone parser goes through it, except the
        /// start gift, which calls ToToken directly.
        /// </summary>
        public virtual Token ConvertEventRewardTokenId(string tokenId) =>
            tokenId?.ToToken();

        /// <summary>
        /// Function triggered when receiving the Osiris Event.
        /// </summary>
        public override bool Initialize(SocialEvent osirisEvent, int priority, JObject template)
        {
            // Template fields are only read when the base setup succeeds; on failure the method
            // returns false and leaves these members as they were.
            bool ret = base.Initialize(osirisEvent, priority, template);
            if(ret)
            {
                // An unknown or missing "param_type._id" value leaves the type UNKNOWN, which
                // makes IsValid false.
                Type = Utils.Helpers.ParseEnum<EEventType>(template.FindValue<string>("param_type._id"), EEventType.UNKNOWN);

                // The null check only tells whether LeaderboardRewards exists; each reward is then
                // cast and converted through ConvertEventRewardTokenId.
                var rankedRewards = LeaderboardRewards?.OfType<SocialEvent.RankedRewards>();
                if (rankedRewards != null)
                {
                    RankedRewards = LeaderboardRewards.Select((rr) => new LeaderboardReward(rr as SocialEvent.RankedRewards, ConvertEventRewardTokenId)).ToList();
                }
                Seed = new Random(Id.GetHashCode()).Next();
				
				// Gift entries are kept only when the quantity is above zero and the item id
				// converts to a token; if the key is absent, EventStartGift stays unset.
				var jStartGift = template.GetValue("param_start_gift", StringComparison.InvariantCulture) as Newtonsoft.Json.Linq.JArray;
                if(jStartGift != null)
                {
                    EventStartGift = new List<ScaledReward>();
                    foreach (JObject rew in jStartGift)
                    {
                        int scaledQuantity = 0;
                        rew?.TryFindValue("quantity", out scaledQuantity);

                        Token itemToken = rew?.FindValue<string>("item")?.ToToken();

                        if (scaledQuantity > 0 && itemToken != null)
                        {
                            EventStartGift.Add(new ScaledReward(itemToken, scaledQuantity));
                        }
                    }
                }

                // The last milestone repeats unless the template sets
                // "param_repeated_last_milestone" to false.
                bool repeatedLastMileStone = template.FindValue<bool>("param_repeated_last_milestone", true);
                MilestoneRewards = MilestoneReward.GetMilestonesFromJObject(template, repeatedLastMileStone, ConvertEventRewardTokenId);
                // Steps are sorted by score, so the lowest milestone score becomes the minimum
                // leaderboard score; with no steps it is 0.
                MinScoreForLeaderboard = MilestoneRewards?.Steps?.Count > 0 ? MilestoneRewards.Steps.First().Key : 0;

                var jLeaderScoping = template.GetValue("param_LeaderboardScopingLevel", StringComparison.InvariantCulture) as JArray;
                LeaderboardScopingLevel = null;
                if(jLeaderScoping?.Count > 0)
                {
                    LeaderboardScopingLevel = new List<int>();
                    // Negative, missing and repeated levels are skipped, so the list keeps the
                    // first occurrence of each level in template order.
                    foreach (JObject scopeLevel in jLeaderScoping)
                    {
                        int level = -1;
                        scopeLevel.TryFindValue("Level", out level, -1);
                        if (level >= 0 && !LeaderboardScopingLevel.Contains(level))
                        {
                            LeaderboardScopingLevel.Add(level);
                        }
                    }
                }

				// When the template gives no usable level, the fixed list 0, 20, 30, 40, 50, 60 is
				// used instead.
				if(LeaderboardScopingLevel == null || LeaderboardScopingLevel.Count == 0)
				{
					LeaderboardScopingLevel = new List<int>{ 0, 20, 30, 40, 50, 60 };
				}

                // Each of these keeps its current value when the template lacks the key.
                UpcomingDuration = template.FindValue<float>("param_upcoming_duration", UpcomingDuration);
                ResultsDuration = template.FindValue<float>("param_results_duration", ResultsDuration);
                RankComputingDurationMin = template.FindValue<float>("param_rank_computing", RankComputingDurationMin);
                DLCTag = template.FindValue<string>("param_dlc", DLCTag);
                TemplatePath = template.FindValue<string>("param_template_path", TemplatePath);

                EventDataId = template.FindValue<string>("param_EventId", EventDataId) ?? EventDataId;
                // Unlike the fields above, this has no fallback, so the sponsor id is whatever the
                // lookup returns when the key is missing.
                SponsorDataId = template.FindValue<string>("param_SponsorId");
            }
            return ret;
        }

        /// <summary>
        /// Override this function if the Mini Game is placed in its own Session Scene
        /// </summary>
        public virtual BaseSaveEvent GetSave()
        {
            return _saveEvent;
        }

        /// <summary>
        /// Override this function if the Mini Game is placed in its own Session Scene
        /// </summary>
        public virtual bool LoadSave(BaseSaveEvent saveData)
        {
            // A null argument is replaced by a fresh save record, so after this call _saveEvent is
            // never null.
            if (saveData == null)
            {
                saveData = new BaseSaveEvent();
            }

            // The id and type are only rewritten when the record belongs to a different event; a
            // matching record keeps its own type.
            if (saveData.Id != this.Id)
            {
                saveData.Id = this.Id;
                saveData.Type = this.Type;
            }

            // Dates are recomputed on every call; for example, an end date of noon with the
            // default 1 minute of rank computing gives a reward ready time of 12:01.
            saveData.StartDate = this.StartDate;
            saveData.EndDate = this.EndDate;
            saveData.ClearEventDate = this.EndDate.AddDays(ResultsDuration);   // EndDate -> Results
            saveData.RewardReadyDate = this.EndDate.AddMinutes(RankComputingDurationMin);
            // False both when there are no leaderboard rewards and when the list is null.
            saveData.HasLeaderboardRewards = LeaderboardRewards?.Count > 0;
            saveData.MinScoreForLeaderboard = MinScoreForLeaderboard;

            _saveEvent = saveData;

            return true;
        }

        #region IEvent overrides
        /// <summary>
        /// Explicit interface members route to the base event's values, so IEvent callers see the
        /// same id and dates as the base class.
        /// </summary>
        string IEvent.Id { get => base.Id; }
        DateTime IEvent.StartDate { get => base.StartDate; }
        DateTime IEvent.EndDate { get => base.EndDate; }
        #endregion
    }
}
