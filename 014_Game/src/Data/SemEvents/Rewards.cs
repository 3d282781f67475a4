/*
 * Defines the reward types of events: a token and base quantity that can scale, rewards tied to
 * leaderboard rank intervals, and score milestones parsed from a JSON template. Milestone parsing
 * sorts steps by score, and when the last milestone repeats it records the score gap between the
 * last two steps so later scores keep earning the last reward. The lookup methods turn a score
 * into a reached milestone index, a shifted step list or a milestone's rewards.
 */
using System.Collections.Generic;
using System.Linq;
using EngineOnline.OnlinePlatform;
using Game.Components.PlayerProfile;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Data.Extensions;
using Game.Utils.TokenTables;
using Newtonsoft.Json.Linq;
using Ixtarex.Util;

namespace Game.Data.SemEvents
{
    /// <summary>
    /// Only the token id is stored; the token and the scaled quantity are recomputed from it on
    /// every read.
    /// </summary>
    public struct ScaledReward
    {
        /// <summary>
        /// Resolved on each read; when there is no profile or progression, the soft currency
        /// scaling defaults to 1.
        /// </summary>
        PlayerProfileComponent owner => PlayerProfileComponent.SafeLoader.GetInst(GameDll.World);
        public int baseQty { get; set; }
        public Token token => tokenId.ToToken();
        public string tokenId { get; set; }
        public int Quantity
        {
            get
            {
                // Soft currency amounts are divided by the player's scaling and rounded, for
                // example 100 with a scaling of 2 gives 50; Math.Round rounds halves to even, so 5
                // with scaling 2 gives 2; other tokens return the base quantity unchanged.
                return token.Equals(Token.SCToken) ? (int)System.Math.Round(baseQty / (owner?.Progression?.SCScaling??1f)) : baseQty;
            }
        }
        public ScaledReward(Token t, int q)
        {
            baseQty = q;
            tokenId = t.Id;
        }
    }

    public class LeaderboardReward
    {
        public int[] RankInterval { get; set; }
        public int MinimumScore { get; set; }
        public List<ScaledReward> Rewards { get; set; }

        public LeaderboardReward() { }

        /// <summary>
        /// Keeps the rank interval and minimum score as given and converts each reward item through
        /// convertToken.
        /// </summary>
        public LeaderboardReward(SocialEvent.RankedRewards rewards, System.Func<string, Token> convertToken)
        {
            RankInterval = rewards.RankInterval;
            MinimumScore = rewards.MinimumScore;

            // Invalid or null tokens are filtered out, and items that convert to the same token
            // are combined into a single reward.
            Rewards = rewards.Rewards.Select((r) => new { Key = convertToken.Invoke(r.Item), Value = r.Quantity }).Where(r => r.Key?.IsValid ?? false).GroupBy(r => r.Key).Select(g => new ScaledReward(g.Key, g.Sum(r => r.Value))).ToList();
        }
    }

    public class MilestoneReward
    {
        public bool RepeatedLastMileStone { get; set; }
        public int RepeatedLastMileStoneDScore { get; set; }
        public SortedDictionary<int, List<ScaledReward>> Steps { get; set; }


        public MilestoneReward() { }

        public MilestoneReward(bool repeatedLastMileStone)
        {
            this.RepeatedLastMileStone = repeatedLastMileStone;
            Steps = new SortedDictionary<int, List<ScaledReward>>();
        }

        /// <summary>
        /// Entries with a score of 0 or less, or with no reward array, are skipped, as are items
        /// whose quantity is not positive or whose id converts to null. SortedDictionary.Add throws
        /// if two entries share a score.
        /// </summary>
        public static MilestoneReward GetMilestonesFromJObject(JObject o, bool repeatedLastMileStone, System.Func<string, Token> convertToken)
        {
            MilestoneReward milestone = new MilestoneReward(repeatedLastMileStone);
            var jMilestoneRewards = o?.GetValue("param_milestone_rewards", System.StringComparison.InvariantCulture) as JArray;
            if (jMilestoneRewards?.Count > 0)
            {
                foreach (JObject scope in jMilestoneRewards)
                {
                    int score = 0;
                    scope.TryFindValue("Score", out score);
                    var stepReward = scope?.GetValue("reward", System.StringComparison.InvariantCulture) as JArray;
                    if (score > 0 && stepReward?.Count > 0)
                    {
                        BaseTokenTable scaledRewards = new BaseTokenTable();
                        foreach (JObject rew in stepReward)
                        {
                            int scaledQuantity = 0;
                            rew?.TryFindValue("quantity", out scaledQuantity);

                            Token itemToken = convertToken.Invoke(rew?.FindValue<string>("item"));

                            if (scaledQuantity > 0 && itemToken != null)
                            {
                                scaledRewards.Add(itemToken, scaledQuantity, false);
                            }
                        }

                        if (scaledRewards.Count > 0)
                        {
                            milestone.Steps.Add(score, scaledRewards.ToDictionary((e) => e.Token, (e) => new ScaledReward(e.Token, e.Amount)).Values.ToList());
                        }
                    }
                }

                // The repeat gap is the difference between the last two scores, for example 100
                // and 250 give 150; with a single step the gap is that step's score.
                int count = milestone.Steps.Count;
                if (repeatedLastMileStone && count > 0)
                {
                    if (count > 1)
                    {
                        var lastStep = milestone.Steps.Last().Value;
                        var prevLastStep = milestone.Steps[milestone.Steps.Keys.ToList()[count - 2]];
                        milestone.RepeatedLastMileStoneDScore = milestone.Steps.Last().Key - milestone.Steps.Keys.ToList()[count - 2];
                        // The last step is removed when it has the same size as the previous one
                        // and every reward in it has a match in the previous step.
                        if (lastStep.Count == prevLastStep.Count && !lastStep.Where(v => !prevLastStep.Where(pv => pv.token == v.token && pv.Quantity == v.Quantity).Any()).Any())
                        {
                            milestone.Steps.Remove(milestone.Steps.Last().Key);
                        }
                    }
                    else
                    {
                       milestone.RepeatedLastMileStoneDScore = milestone.Steps.Last().Key; 
                    }
                }
            }
            return milestone;
        }

        /// <summary>
        /// The predicate looks for the first step whose score is above the given one; a negative
        /// result means the score is at or past every step.
        /// </summary>
        public int LastReachMileStone(int score)
        {
            int index = 0;
            if (Steps?.Count > 0)
            {
                index = Steps.FindIndex((s) => s.Key > score);
                if (index < 0)
                {
                    if (RepeatedLastMileStone && RepeatedLastMileStoneDScore > 0)
                    {
                        var lastStepScore = Steps.Keys.Last();
                        // Past the last step the index keeps growing by one per gap, for example
                        // steps 100 and 200 with gap 100 and score 450 give 2 + 250 / 100 = 4.
                        index = (Steps.Count + (score - lastStepScore) / RepeatedLastMileStoneDScore);
                    }
                    else
                    {
                        // Without repetition the index stops at the last step.
                        index = Steps.Count - 1;
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// Works on a copy so Steps is not changed; when the score has reached the last step, that
        /// step's rewards move to the next repeat threshold, for example last 200, gap 100 and
        /// score 250 give 200 + 100 * (0 + 1) = 300.
        /// </summary>
        public IOrderedEnumerable<KeyValuePair<int, List<ScaledReward>>> GetStepScaleForCurrentScore(int score)
        {
            Dictionary<int, List<ScaledReward>> scaledSteps = new Dictionary<int, List<ScaledReward>>(Steps);
            if (RepeatedLastMileStone && scaledSteps.Count > 0 && scaledSteps.Last().Key <= score)
            {
                var lastStepScore = scaledSteps.Last().Key;
                var scaledStepScore = lastStepScore + RepeatedLastMileStoneDScore * (((score - lastStepScore) / RepeatedLastMileStoneDScore) + 1);
                scaledSteps[scaledStepScore] = scaledSteps[lastStepScore];
                scaledSteps.Remove(lastStepScore);
            }
            return scaledSteps.OrderBy(r => r.Key);
        }

        public List<ScaledReward> GetMilestoneReward(int milestone)
        {
            // No steps or a negative milestone gives an empty list, not null.
            if (!(Steps?.Count > 0) || milestone < 0)
            {
                return new List<ScaledReward>();
            }
            else if (milestone >= Steps.Count)
            {
                // Beyond the last step, a repeating last milestone keeps paying that step's
                // rewards; otherwise the result is empty.
                return RepeatedLastMileStone ? Steps.Last().Value : new List<ScaledReward>();
            }
            return Steps.ElementAt(milestone).Value;
        }
    }
}
