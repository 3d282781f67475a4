/*
 * Turns a race result into a table of reward tokens. The XP, credit and BPC formulas are stored as
 * calculators, built from strings when the properties are set. GetRewards evaluates them against
 * the chapter and race and scales them by the summed multipliers of the earned trophy flags. It
 * also adds a fixed item for each earned tier. For special event chapters it adds a clamped score
 * token as well.
 */
using Game.Data.Generic;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;
using Game.Data.Cells;
using Game.Components.PlayerProfile;
using Game.Components.Gameplay;
using Game.Components.Gameplay.MiniGames;
using static Game.Components.Gameplay.MiniGames.racing.RacingProgression;
using Game.Utils;
using Game.Utils.Calculator;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Game.Data.SemEvents;
using Game.Data.MiniGameEvents.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Game.Data
{
    public class TrophyReward : BaseData, GenericElement<string>
    {
        public string Id { get; set; } = string.Empty;
        public float CompletionMultiplier { get; set; }
        public float BronzeMultiplier { get; set; }
        public float SilverMultiplier { get; set; }
        public float GoldMultiplier { get; set; }

        /// <summary>
        /// Setting a formula builds a new calculator; reading returns that calculator's formula
        /// text, or an empty string if none was set.
        /// </summary>
        public string XP
        {
            set
            {
                XPCalc = new CalculatorAutoGenerateFromString(value);
            }
            get
            {
                return XPCalc?.formula ?? "";
            }
        }
        public string Credits
        {
            set
            {
                CreditsCalc = new CalculatorAutoGenerateFromString(value);
            }
            get
            {
                return CreditsCalc?.formula ?? "";
            }
        }
        public string BPC
        {
            set
            {
                BPCCalc = new CalculatorAutoGenerateFromString(value);
            }
            get
            {
                return BPCCalc?.formula ?? "";
            }
        }
        /// <summary>
        /// Null until the matching string property is set; AddToken treats a null calculator as a
        /// value of zero.
        /// </summary>
        private CalculatorAutoGenerateFromString XPCalc = null;
        private CalculatorAutoGenerateFromString CreditsCalc = null;
        private CalculatorAutoGenerateFromString BPCCalc = null;

        public TokenCell BronzeItemId { get; set; }
        public string BronzeItemQty
        {
            set
            {
                BronzeItemQtyCalc = new CalculatorAutoGenerateFromString(value);
            }
            get
            {
                return BronzeItemQtyCalc?.formula ?? "";
            }
        }
        public CalculatorAutoGenerateFromString BronzeItemQtyCalc = null;
        public TokenCell SilverItemId { get; set; }
        public string SilverItemQty
        {
            set
            {
                SilverItemQtyCalc = new CalculatorAutoGenerateFromString(value);
            }
            get
            {
                return SilverItemQtyCalc?.formula ?? "";
            }
        }
        public CalculatorAutoGenerateFromString SilverItemQtyCalc = null;
        public TokenCell GoldItemId { get; set; }
        public string GoldItemQty
        {
            set
            {
                GoldItemQtyCalc = new CalculatorAutoGenerateFromString(value);
            }
            get
            {
                return GoldItemQtyCalc?.formula ?? "";
            }
        }
        public CalculatorAutoGenerateFromString GoldItemQtyCalc = null;
        /// <summary>
        /// trophy is a flag set in which each present flag adds its multiplier; e.g. Completition
        /// and Bronze with multipliers 1 and 0.5 give 1.5, applied to XP, credits and BPC. Tier
        /// item rewards ignore this sum.
        /// </summary>
        public BaseTokenTable GetRewards(RaceChapter chapter, Race race, RaceProg.RaceTrophy trophy, RacingConfig raceConfig = null, bool validateEventTime = false)
        {
            float trophyMultiplierBonus = 0;
            if ((trophy & RaceProg.RaceTrophy.Completition) == RaceProg.RaceTrophy.Completition)
            {
                trophyMultiplierBonus += CompletionMultiplier;
            }

            if ((trophy & RaceProg.RaceTrophy.Bronze) == RaceProg.RaceTrophy.Bronze)
            {
                trophyMultiplierBonus += BronzeMultiplier;
            }

            if ((trophy & RaceProg.RaceTrophy.Silver) == RaceProg.RaceTrophy.Silver)
            {
                trophyMultiplierBonus += SilverMultiplier;
            }

            if ((trophy & RaceProg.RaceTrophy.Gold) == RaceProg.RaceTrophy.Gold)
            {
                trophyMultiplierBonus += GoldMultiplier;
            }

            var World = GameDll.World;

            // A null chapter counts as not being a special event.
            bool isSEChapter = chapter?.Type == ChapterType.SpecialEvent;

            // Without a race config the current mini-game event is used; otherwise the event named
            // by raceConfig.SEId is used.
            RacingEventBase racingEvent = isSEChapter ? (raceConfig == null
                ? World.CurrentMiniGameEvent().GetMiniGameEvent<RacingEventBase>()
                : World.GetMiniGameEvent(raceConfig.SEId).GetMiniGameEvent<RacingEventBase>()) : null;

            // An event without data, or one not in progress when validateEventTime is set, is
            // dropped, so no BPC dust token and no score are granted.
            if(racingEvent?.EventData == null || (validateEventTime && !racingEvent.IsInProgress(World)))
            {
                racingEvent = null;
            }

            var rewards = new BaseTokenTable();
            List<object> calcVal = new List<object> { new RaceRewardCalcData(chapter, race) };
            AddToken(XPCalc, calcVal, Token.PrimaryXPToken, rewards, trophyMultiplierBonus);
            AddToken(CreditsCalc, calcVal, Token.SCToken, rewards, trophyMultiplierBonus);
            // Special event chapters pay BPC in the event's dust token; when no event remains, the
            // token is null and AddToken adds nothing.
            AddToken(BPCCalc, calcVal, isSEChapter ? racingEvent?.BPDustToken : Token.BPCToken, rewards, trophyMultiplierBonus);

            if (BronzeItemId != null && (trophy & RaceProg.RaceTrophy.Bronze) == RaceProg.RaceTrophy.Bronze)
            {
                // Uses multiplier 1 and minimum 1, so an earned tier item is granted at least once
                // even if its formula is missing or evaluates to zero.
                AddToken(BronzeItemQtyCalc, calcVal, BronzeItemId.Data, rewards, 1, 1);
            }

            if (SilverItemId != null && (trophy & RaceProg.RaceTrophy.Silver) == RaceProg.RaceTrophy.Silver)
            {
                AddToken(SilverItemQtyCalc, calcVal, SilverItemId.Data, rewards, 1, 1);
            }

            if (GoldItemId != null && (trophy & RaceProg.RaceTrophy.Gold) == RaceProg.RaceTrophy.Gold)
            {
                AddToken(GoldItemQtyCalc, calcVal, GoldItemId.Data, rewards, 1, 1);
            }

            if (isSEChapter && (trophy & RaceProg.RaceTrophy.Completition) == RaceProg.RaceTrophy.Completition)
            {
                var eventData = racingEvent?.EventData;
                var raceIdx = chapter.GetRaceIdx(race);
                // Score is granted only when the event has a score token and a base score for this
                // race's index.
                if (eventData?.ScoreToken?.Data != null && eventData.BaseScores?.Count > raceIdx)
                {
                    // Difference between raceTime and targetTime divided by 1000f; 0 when there is
                    // no config.
                    var timeLeft = raceConfig == null ? 0 : ((raceConfig.raceTime - raceConfig.targetTime) / 1000f);
                    var timeBonus = eventData.BonusScoresPerSec?.Count > raceIdx ? eventData.BonusScoresPerSec[raceIdx] : 0;
                    // Falls back to the last listed max score, then to the base score itself when
                    // no maxima exist.
                    var maxScore = eventData.MaxScore?.Count > raceIdx ? eventData.MaxScore[raceIdx] : (eventData.MaxScore?.Count > 0 ? eventData.MaxScore.Last() : eventData.BaseScores[raceIdx]);
                    // The bonus applies only when timeLeft is negative; e.g. base 100, raceTime
                    // 50000 and targetTime 60000 give timeLeft -10, and 5 per second adds 50 for
                    // 150, clamped to 0..maxScore.
                    rewards.Add(eventData.ScoreToken.Data, GameMath.Clamp((int)(eventData.BaseScores[raceIdx] + GameMath.Max(0, -timeLeft) * timeBonus), 0, maxScore));
                }
            }

            return rewards;
        }

        /// <summary>
        /// Evaluates the formula, scales it, truncates toward zero, then raises the result to
        /// minVal; e.g. 33 × 1.5 = 49.5 becomes 49. A null token or a result of zero or less adds
        /// nothing.
        /// </summary>
        private void AddToken(CalculatorAutoGenerateFromString calculator, List<object> calcVal, Token rewardToken, BaseTokenTable rewards, float multiplier, int minVal = 0)
        {
            int val = GameMath.Max((int)((calculator?.Calc(calcVal) ?? 0) * multiplier), minVal);

            if (rewardToken != null && val > 0)
            {
                rewards.Add(rewardToken, val);
            }
        }
    }
}
