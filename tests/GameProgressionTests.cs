/*
 * Tests the tutorial progression over the loaded design data, and the helpers that tutorial jobs
 * rely on: the formula calculator, contextual values, scrambled value holders, the timed-update
 * scheduler, synced dictionaries and sequence blocks. The static constructor loads the game data
 * once for the class. The instance constructor gives each test a fresh headless application, and
 * Dispose destroys it, so tests in the shared "GameApplication" collection start from their own
 * application. Progression tests call EnterStep and ExitStep on a TutorialProgression bound to a
 * SyncTutorialComponent, then read the outcome back from both objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Game.Tutorial;
using Game.Utils;
using Game.Utils.Calculator;
using Ixtarex.Engine;
using Xunit;
using static Tests.GameSetUp;
using Flags = Game.Tutorial.TutorialComponent.TutoFlags;

namespace Tests
{
    /// <summary>
    /// The game's tutorial progression (014_Game/src/Tutorial) over the design workbook
    /// Data/Design/Tutorials.xlsx, and the utilities its jobs rest on (014_Game/src/Utils).
    /// </summary>
    [Collection("GameApplication")]
    public class GameProgressionTests : IDisposable
    {
        /// <summary>
        /// Runs once, before the first test, and loads the data that every test reads.
        /// </summary>
        static GameProgressionTests()
        {
            // The game loads its workbooks through GameDataComponent; the engine's streams stand over a
            // running application.
            bool made = GameApplication.Instance == null;
            // An application is created only when none is running, and only that one is destroyed
            // afterwards, so an application that was already running stays.
            if (made)
                GameApplication.Create(new GameApplication.Arguments { Headless = true });
            LoadGameData();
            if (made)
                GameApplication.Destroy();
        }

        /// <summary>
        /// The per-test profile component that records finished steps, requirements and reward
        /// counters.
        /// </summary>
        private readonly SyncTutorialComponent profile;
        private readonly TutorialProgression progression;

        /// <summary>
        /// A player's tutorial profile component and the progression that sequences drive on it.
        /// </summary>
        public GameProgressionTests()
        {
            // Destroying before creating replaces whatever application a previous test or the
            // static constructor left running.
            GameApplication.Destroy();
            GameApplication.Create(new GameApplication.Arguments { Headless = true });
            // The profile lives in its own headless World rather than in the application's world.
            profile = new World(headless: true).WorldComponents.AddGameObject(name: "Profile").AddComponent<SyncTutorialComponent>();
            progression = new TutorialProgression(profile);
        }

        public void Dispose()
        {
            GameApplication.Destroy();
        }

        [Fact]
        public void TutorialStepRunsOnceEnteredAndIsCompletedOnceExited()
        {
            // Entering a step only marks it running; the profile records nothing until the exit.
            progression.EnterStep(null, "TUT_FRIEND_SHOP_VISIT", Flags.ClientFlag);
            Assert.True(progression.IsRunning("TUT_FRIEND_SHOP_VISIT"));
            Assert.False(profile.IsStepFinished("TUT_FRIEND_SHOP_VISIT"));

            progression.ExitStep(null, "TUT_FRIEND_SHOP_VISIT", Flags.ClientFlag);
            Assert.False(progression.IsRunning("TUT_FRIEND_SHOP_VISIT"));
            Assert.True(progression.IsCompleted("TUT_FRIEND_SHOP_VISIT"));
            Assert.True(profile.IsStepFinished("TUT_FRIEND_SHOP_VISIT"));
        }

        [Fact]
        public void ExitStepBlockTakesItsDoneOutputAsASuccess()
        {
            // The block reads its tutorial through the Sequence property of TutorialBlock, which
            // the test sets by reflection.
            var step = new Game.Sequence.Tutorial.Flow.ExitStep();
            var sequence = new World(headless: true).WorldComponents.AddGameObject(name: "Tutorial").AddComponent<TutorialSequence>();
            sequence.Tutorial = "TUT_FRIEND_SHOP_VISIT";
            typeof(Game.Sequence.Tutorial.TutorialBlock).GetProperty("Sequence").SetValue(step, sequence);
            var result = new Ixtarex.Sequences.RunResult();

            // Run gets no incoming connection and no context; the block still has to finish the
            // sequence and choose its "done" output.
            step.Run(null, null, result);
            Assert.Same(step.GetConnection("done"), result.NextConnection);
            Assert.Equal(Ixtarex.Sequences.BehaviorTreeFlowResult.Success, result.FlowResult);
            Assert.True(sequence.SequenceCompleted);
        }

        [Fact]
        public void FinishingTheCarCenterTutorialUnlocksTheRaceCareerTutorial()
        {
            var next = TutorialProgression.ResolveTutorialData("TUT_RACECAREER_RACE_1");
            // Before the car center step has been played, the race career tutorial's requirement
            // does not hold.
            Assert.False(progression.ExecuteStep(next.RequirementID));

            progression.EnterStep(null, "TUT_CARCENTER_UNLOCK_1", Flags.ClientFlag);
            progression.ExitStep(null, "TUT_CARCENTER_UNLOCK_1", Flags.ClientFlag);

            // The step's reward reaches the achievement's amount: the achievement is kept as a
            // requirement met and the rewards it took are spent.
            Assert.True(progression.ExecuteStep(next.RequirementID));
            // The achievement is recorded once, and its reward counter falls back to 0 after being
            // spent.
            Assert.Equal(new[] { "ACH_CARCENTER" }, profile.Requirements);
            Assert.Equal(0, profile.Rewards["carcenter_unlocked"]);
        }

        [Fact]
        public void StepsOnlyFinishOnceEnteredAndRewardOnlyOnce()
        {
            // Exiting a step that never started records nothing.
            progression.ExitStep(null, "TUT_CARCENTER_UNLOCK_1", Flags.ClientFlag);
            // An exit without a matching enter is ignored.
            Assert.False(progression.IsCompleted("TUT_CARCENTER_UNLOCK_1"));
            Assert.Empty(profile.Rewards);

            progression.EnterStep(null, "TUT_CARCENTER_UNLOCK_1", Flags.ClientFlag);
            progression.ExitStep(null, "TUT_CARCENTER_UNLOCK_1", Flags.ClientFlag);
            // A second exit of the same step neither pays again nor adds a second requirement, so
            // the counter stays 0 and Requirements keeps one entry.
            progression.ExitStep(null, "TUT_CARCENTER_UNLOCK_1", Flags.ClientFlag);
            Assert.Equal(0, profile.Rewards["carcenter_unlocked"]);
            Assert.Single(profile.Requirements);

            // Each side keeps its own flags; a blank condition always passes, an unknown one never.
            Assert.True(profile.Steps["TUT_CARCENTER_UNLOCK_1"].IsFinished(Flags.ClientFlag));
            Assert.False(profile.Steps["TUT_CARCENTER_UNLOCK_1"].IsFinished(Flags.ServerFlag));
            Assert.True(progression.ExecuteStep(" "));
            Assert.False(progression.ExecuteStep("ACH_UNKNOWN"));
            // ResolveTutorialData returns null for an id it does not know, so a caller must check
            // the result before reading RequirementID, as the race career test does.
            Assert.Null(TutorialProgression.ResolveTutorialData("TUT_UNKNOWN_2"));
        }

        [Fact]
        public void FormulasFollowPrecedenceAndRejectWhatDoesNotParse()
        {
            // Parses the formula, then evaluates it with an empty argument list.
            float Calc(string formula) => CalculatorParser.ParseString(formula).Calc(new List<object>());

            // Multiplication binds tighter, so 1+2*3 is 1+6 = 7.
            Assert.Equal(7f, Calc("1+2*3"));
            // Evaluation is left to right: (10-2)-3 = 5, not 10-(2-3) = 11.
            Assert.Equal(5f, Calc("10-2-3"));
            // Likewise (8/2)/2 = 2, not 8/(2/2) = 8.
            Assert.Equal(2f, Calc("8/2/2"));
            Assert.Equal(9f, Calc("(1+2)*3"));
            Assert.Equal(8f, Calc("pow(2,3)"));
            Assert.Equal(3f, Calc("root(9)"));
            // log is base ten, since log(100) = 2.
            Assert.Equal(2f, Calc("log(100)"));
            Assert.Equal(5f, Calc("min(7,5)"));
            // if(condition, a, b) returns a when the condition holds; here && joins 2>1 and 1==1,
            // both true.
            Assert.Equal(4f, Calc("if(2>1&&1==1,4,5)"));
            Assert.Equal(4f, Calc("if((1+2)*2>5,4,5)"));
            Assert.Equal(3f, Calc("ceil(2.1)"));
            // Text that does not parse gives null instead of an exception.
            Assert.Null(CalculatorParser.ParseString("2x"));
        }

        /// <summary>
        /// The context object; its attribute publishes the object itself under the name "player",
        /// so "{player.Value}" reads Value.
        /// </summary>
        public class Level
        {
            [ContextualValue("player")]
            public Level Player => this;
            public int Value { get; set; }
        }

        [Fact]
        public void ContextualQuantitiesReadTheirContextsAndFunctions()
        {
            var value = new ContextualValue(new Level { Value = 3 });

            // Worked: {player.Value} is 3, so 3*2 + floor(2.7) = 6 + 2 = 8.
            Assert.Equal(8.0, value.GetDouble("{player.Value}*2+floor(2.7)"));
            // Worked: 1 + floor(2.7) + ceil(1.2) = 1 + 2 + 2 = 5.
            Assert.Equal(5.0, value.GetDouble("1+floor(2.7)+ceil(1.2)"));
            // Unknown names read 0, division by zero gives 0 and unbalanced brackets make the whole 0.
            Assert.Equal(0.0, value.GetDouble("{nobody.Value}"));
            Assert.Equal(0.0, value.GetDouble("4/0"));
            Assert.Equal(0.0, value.GetDouble("floor(2.7"));
        }

        [Fact]
        public void ScrambledValuesReadBackWhatWasStored()
        {
            var date = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            var scrambledInt = new ScrambledInt(-1234);

            Assert.Equal(-1234, scrambledInt.Value);
            // The stored form differs from the value it holds, while Value still returns -1234.
            Assert.NotEqual(-1234, scrambledInt.Scrambled);
            Assert.Equal(2.5f, new ScrambledFloat(2.5f).Value);
            Assert.Equal(date, new ScrambledDateTime(date).Value);
            // The DateTimeKind survives the round trip as well as the ticks.
            Assert.Equal(DateTimeKind.Utc, new ScrambledDateTime(date).Value.Kind);
        }

        [Fact]
        public void TimedUpdatesRunInDueOrderOnceDrainedAndCancelledOnesNever()
        {
            var ran = new List<string>();
            // The delays are scheduled out of due order, and all of them are shorter than the 300
            // ms sleep below.
            Scheduler.ScheduleUpdate(0.06, () => ran.Add("later"));
            Scheduler.ScheduleUpdate(0.02, () => ran.Add("sooner"));
            var cancelled = Scheduler.ScheduleUpdate(0.04, () => ran.Add("cancelled"));
            Scheduler.CancelUpdate(ref cancelled);

            // CancelUpdate resets the id passed by reference, so a second cancel has nothing to
            // act on.
            Assert.Equal(Scheduler.INVALID_UPDATE_ID, cancelled);
            Thread.Sleep(300);
            // Due callbacks do not run by themselves; they wait until HandleQueuedUpdates runs
            // them on the calling thread.
            Assert.Empty(ran);
            Scheduler.HandleQueuedUpdates();
            // Updates run in order of their due time, and the cancelled one never runs.
            Assert.Equal(new[] { "sooner", "later" }, ran);
        }

        [Fact]
        public void AQueuedUpdateThatThrowsLeavesTheOthersToRunOnce()
        {
            var ran = new List<string>();
            Scheduler.ScheduleUpdate(0.02, () => ran.Add("first"));
            Scheduler.ScheduleUpdate(0.04, () => throw new InvalidOperationException("broken"));
            Scheduler.ScheduleUpdate(0.06, () => ran.Add("last"));

            Thread.Sleep(300);
            // The throwing callback's exception escapes the drain after "first" has already run.
            Assert.Throws<InvalidOperationException>(() => Scheduler.HandleQueuedUpdates());
            // The second drain runs "last"; "first" appears once in the list, so updates that
            // already ran are not repeated.
            Scheduler.HandleQueuedUpdates();
            Assert.Equal(new[] { "first", "last" }, ran);
        }

        /// <summary>
        /// A full item and its slim copy, matched by Key; ToSlim and FromSlim copy Key and Amount
        /// in each direction.
        /// </summary>
        public class Item : ISyncDictItem<string, Slim>
        {
            public string Key { get; set; }
            public int Amount;
            public Slim ToSlim() => new Slim { Key = Key, Amount = Amount };
            public void FromSlim(Slim slim) { Key = slim.Key; Amount = slim.Amount; }
        }

        public class Slim : ISyncDictSlimItem<string>
        {
            public string Key { get; set; }
            public int Amount;
        }

        [Fact]
        public void SyncedDictionariesFollowTheirSlimCopiesByKey()
        {
            var removed = new List<string>();
            // The factory builds an Item for a slim key the dictionary does not hold, and FromSlim
            // then fills it.
            var dict = new SyncDict<string, Item, Slim>(slim => new Item());
            dict.OnItemRemoved += item => removed.Add(item.Key);
            dict.Add(new Item { Key = "a", Amount = 1 });
            dict.Add(new Item { Key = "b", Amount = 2 });
            var kept = dict["a"];

            // Worked: "a" is present, so it is updated in place from 1 to 5; "b" is absent, so it
            // is removed and reported; "c" is new, so it is created with 3.
            dict.FromSlim(new List<Slim> { new Slim { Key = "a", Amount = 5 }, new Slim { Key = "c", Amount = 3 } });

            Assert.Same(kept, dict["a"]);
            Assert.Equal(5, dict["a"].Amount);
            Assert.Equal(3, dict["c"].Amount);
            Assert.Equal(new[] { "b" }, removed);
            // The assertion sorts by key because it does not depend on the order of ToSlim.
            Assert.Equal(new[] { ("a", 5), ("c", 3) }, dict.ToSlim().Select(s => (s.Key, s.Amount)).OrderBy(s => s.Key));
        }

        /// <summary>
        /// A sound block whose sound has gone out already (a headless world has no audio actor to send it to).
        /// </summary>
        public class SentSfxAction : Game.Sequence.Tutorial.Util.StartSfxAction
        {
            /// <summary>
            /// Setting _DoAction to false makes the block act as if its sound had already been
            /// sent.
            /// </summary>
            public SentSfxAction() { _DoAction = false; }
        }

        [Fact]
        public void SoundBlockTakesItsDoneOutputOnceItsSoundIsSent()
        {
            var block = new SentSfxAction();
            var sequence = new World(headless: true).WorldComponents.AddGameObject(name: "Tutorial").AddComponent<TutorialSequence>();
            typeof(Game.Sequence.Tutorial.TutorialBlock).GetProperty("Sequence").SetValue(block, sequence);
            var result = new Ixtarex.Sequences.RunResult();

            // Run has to complete the block at once and leave through "done".
            block.Run(null, null, result);
            Assert.True(result.Completed);
            Assert.Same(block.GetConnection("done"), result.NextConnection);
            Assert.Equal(Ixtarex.Sequences.BehaviorTreeFlowResult.Success, result.FlowResult);
            Assert.True(block.Completed);
        }

        [Fact]
        public void CompareBlockComparesAnIntegerWithAFloatByValue()
        {
            var compare = new Game.Scripting.CompareBlock();
            // A is fed the text "3" and B the text "2.5", each through a constant block's "get"
            // output.
            foreach (var (parameter, value) in new[] { ("A", "3"), ("B", "2.5") })
            {
                var constant = new Ixtarex.Sequences.ConstantBlock { ConstantValue = value };
                compare.GetConnection(parameter).AddLink(new Ixtarex.Sequences.Link(constant.GetConnection("get"), compare.GetConnection(parameter)));
            }
            var result = new Ixtarex.Sequences.RunResult();

            compare.Run(compare.GetConnection("in"), null, result);
            // 3 > 2.5, so the flow leaves by "A > B"; the integer and the float are compared as
            // numbers.
            Assert.Same(compare.GetConnection("A > B"), result.NextConnection);
            Assert.Equal(Ixtarex.Sequences.BehaviorTreeFlowResult.Success, result.FlowResult);
        }
    }
}
