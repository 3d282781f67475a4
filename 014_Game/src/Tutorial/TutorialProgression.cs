/*
 * Tracks tutorial step progress, rewards and achievements for a sync component. Step state lives
 * in the owner's dictionaries, reached through ProgressionData, so nothing is copied. Each step
 * records, as flags, which side (server or headless world, or client) started and finished it.
 * Exiting a step can raise a reward counter and grant an achievement when enough rewards pile up.
 * Achievement ids earned this way then gate ExecuteStep. A separate debug store buckets sequence
 * blocks by tutorial and state.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Sequences;

using System.Collections.Generic;
using Game.Menus.Debug;
using Game.Data.Tutorial;
using Game.Utils;
using System.Linq;
using Game.Camera;
using Ixtarex.Util;

namespace Game.Tutorial
{
    // Tutorial step marker
    public class TutorialStepInfo
    {
        // World-related
        public static TutorialComponent.TutoFlags GetFlagFor(Component owner)
        {
            // A headless world counts as the server; any other world counts as the client.
            return owner.World.Headless ? TutorialComponent.TutoFlags.ServerFlag : TutorialComponent.TutoFlags.ClientFlag;
        }

        /// <summary>
        /// Sources are ORed in, so a step can carry starts from more than one side.
        /// </summary>
        public TutorialComponent.TutoFlags Started = TutorialComponent.TutoFlags.NoneFlag;
        public bool  IsStarted(TutorialComponent.TutoFlags by = TutorialComponent.TutoFlags.NoneFlag)      => IsSet(Started, by);
        public void  SetStarted(TutorialComponent.TutoFlags source)                                         => Set(ref Started, source);

        public TutorialComponent.TutoFlags Finished = TutorialComponent.TutoFlags.NoneFlag;
        public bool  IsFinished(TutorialComponent.TutoFlags by = TutorialComponent.TutoFlags.NoneFlag)      => IsSet(Finished, by);
        public void  SetFinished(TutorialComponent.TutoFlags source)                                        => Set(ref Finished, source);

        void Set(ref TutorialComponent.TutoFlags flag, TutorialComponent.TutoFlags source)                  => flag |= source;
        /// <summary>
        /// A by of NoneFlag asks whether any source set the flag; otherwise every bit of by must be
        /// set. Example: Started=ServerFlag gives IsStarted() true and IsStarted(ServerFlag) true.
        /// </summary>
        bool IsSet(TutorialComponent.TutoFlags? flag, TutorialComponent.TutoFlags by) =>
            (TutorialComponent.TutoFlags.NoneFlag == by)  ? flag != null && flag != TutorialComponent.TutoFlags.NoneFlag
                                                        : flag != null && flag.Value.HasFlag(by);
    }

    public class TutorialProgression : IProgress
    {
        /// <summary>
        /// These properties read the owner's collections live, and each yields null when there is
        /// no owner.
        /// </summary>
        struct ProgressionData
        {
            SyncTutorialComponent owner_;
            public ProgressionData(SyncTutorialComponent owner) { owner_ = owner; }
            public Dictionary<string, TutorialStepInfo> savepoint => owner_?.Steps;
            public List<string> achievements                      => owner_?.Requirements;
            public Dictionary<string, int> rewards                => owner_?.Rewards;
        };

        struct ProgressionDebugData
        {
            public Dictionary<ProgressionState, List<Block>> orphans;
            public List<string> tutorials;
            public Dictionary<string, Dictionary<ProgressionState, List<Block>>> active;
            public Dictionary<string, List<Block>> finished;

            public ProgressionDebugData(int i)
            {
                orphans     = new Dictionary<ProgressionState, List<Block>>();
                tutorials   = new List<string>();
                active      = new Dictionary<string, Dictionary<ProgressionState, List<Block>>>();
                finished    = new Dictionary<string, List<Block>>();
            }
        }

        ProgressionData         progression;
        SyncTutorialComponent   owner_;

        static Dictionary<string, Data.Tutorial.Tutorial> _tutorialData = null;
        /// <summary>
        /// The table is built once on first access and shared by all instances; duplicate Ids make
        /// ToDictionary throw.
        /// </summary>
        public static Dictionary<string, Data.Tutorial.Tutorial> TutorialData => _tutorialData ?? GetTutorialData();
        static Dictionary<string, Data.Tutorial.Tutorial> GetTutorialData()
        {
            
            _tutorialData = Data.Tutorial.Tutorials.Table.ToDictionary(t => t.Id, t => t);
            return _tutorialData;
        }

        void CheckAndSetSource(ref TutorialComponent.TutoFlags flag)
        {
        }

        public TutorialProgression(SyncTutorialComponent owner)
        {
            owner_ = owner;
            progression = new ProgressionData(owner_);
        }

        /// <summary>
        /// An exact name match wins; otherwise the name is cut after its last underscore. Example:
        /// "intro_3" falls back to the entry with Id "intro_".
        /// </summary>
        public static Data.Tutorial.Tutorial ResolveTutorialData(string fromName)
        {
            Data.Tutorial.Tutorial data;
            TutorialData.TryGetValue(fromName, out data);
            if (data == null)
            {
                var i = fromName.LastIndexOf('_');
                TutorialData.TryGetValue(fromName.Substring(0, i + 1), out data);
            }

            return data;
        }

        /// <summary>
        /// A step is added only on its first entry. A later entry from another source does not add
        /// that source's started flag.
        /// </summary>
        public void EnterStep(object gameobject, string name, TutorialComponent.TutoFlags source = TutorialComponent.TutoFlags.NoneFlag)
        {
            CheckAndSetSource(ref source);

            var tutorial = ResolveTutorialData(name);
            if (tutorial == null)
            {
            }

            if (progression.savepoint.ContainsKey(name))
                return;

            var step = new TutorialStepInfo();
            step.SetStarted(source);

            progression.savepoint.Add(name, step);
        }

        /// <summary>
        /// A missing step, or one already finished by this source, logs a warning and returns. With
        /// NoneFlag, any finisher counts.
        /// </summary>
        public void ExitStep(object gameobject, string name, TutorialComponent.TutoFlags source = TutorialComponent.TutoFlags.NoneFlag)
        {
            CheckAndSetSource(ref source);

            var tutorial = ResolveTutorialData(name);
            if (tutorial == null)
            {
            }

            TutorialStepInfo step;
            progression.savepoint.TryGetValue(name, out step);
            if (step?.IsFinished(source) ?? true)
            {
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Warning, $"Step {name} already finished !", step != null);
                return;
            }

            {
                // Each exit adds 1 to the reward counter. If the first achievement with that event
                // id needs no more than the counter and is not yet earned, it is granted and its
                // Amount is subtracted. Example: Amount 3 and counter reaching 3 grants it and
                // leaves 0. Once it is granted, the counter keeps growing.
                if(tutorial != null && !string.IsNullOrWhiteSpace(tutorial.RewardID))
                {
                    progression.rewards.TryGetValue(tutorial.RewardID, out int rewards);
                    progression.rewards[tutorial.RewardID] = ++rewards;
                    TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, $"Step {name} exited, got {rewards} rewards '{tutorial.RewardID}'", true);

                    var achievements = Data.Tutorial.Achievements.Table;
                    var achievement = achievements.FirstOrDefault(e => e.EventID == tutorial.RewardID);
                    if (achievement != null && achievement.Amount <= rewards) 
                    {
                        var checkAndAdd = new Action<List<string>, Achievement>((list, a) => {
                            if (!list.Contains(a.Id))
                            {
                                list.Add(a.Id);
                                progression.rewards[tutorial.RewardID] -= a.Amount;
                                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, $"Step {name} exited, added achievement {a.Id}, got {progression.rewards[tutorial.RewardID]} reward '{tutorial.RewardID}'", true);
                            }
                        });

                        checkAndAdd(progression.achievements, achievement);
                    }
                }
            }

            // SetFinished changes the stored object; the remove and add put that same reference
            // back under the same key.
            step.SetFinished(source);
            progression.savepoint.Remove(name);
            progression.savepoint.Add(name, step);
        }

        /// <summary>
        /// With NoneFlag this means started by some source and finished by none.
        /// </summary>
        public bool IsRunning(string name, TutorialComponent.TutoFlags source = TutorialComponent.TutoFlags.NoneFlag)
        {
            CheckAndSetSource(ref source);

            TutorialStepInfo step;
            progression.savepoint.TryGetValue(name, out step);
            if (step == null)
                return false;

            return step.IsStarted(source) && !step.IsFinished(source);
        }

        public bool IsCompleted(string name, TutorialComponent.TutoFlags source = TutorialComponent.TutoFlags.NoneFlag)
        {
            CheckAndSetSource(ref source);

            TutorialStepInfo step;
            progression.savepoint.TryGetValue(name, out step);
            return step?.IsFinished(source) ?? false;
        }

        /// <summary>
        /// An empty condition always passes; otherwise the achievement id must already be earned,
        /// and a null list fails.
        /// </summary>
        public bool ExecuteStep(string condition_name)
        {
            return (string.IsNullOrWhiteSpace(condition_name) ? true : (progression.achievements?.Contains(condition_name) ?? false));
        }

        private ProgressionDebugData debug = new ProgressionDebugData(0);

        /// <summary>
        /// Blocks with no tutorial go into orphan lists per state, where duplicates are allowed. A
        /// block with a tutorial is taken out of every orphan list and out of that tutorial's
        /// active lists. It is then put into the list for its new state, so it sits in at most one
        /// active state.
        /// </summary>
        public void ProgressionTracking__dbg(ProgressionState state, TutorialSequence seq, Block element)
        {
            if (string.IsNullOrWhiteSpace(seq?.Tutorial))
            {
                List<Block> list;
                debug.orphans.TryGetValue(state, out list);
                if (list == null)
                {
                    list = new List<Block>();
                    debug.orphans[state] = list;
                }

                list.Add(element);
            }
            else
            {
                if(!debug.tutorials.Contains(seq.Tutorial))
                {
                    debug.tutorials.Add(seq.Tutorial);
                    debug.active.Add(seq.Tutorial, new Dictionary<ProgressionState, List<Block>>());
                }

                IEnumerable<KeyValuePair<ProgressionState, List<Block>>> kvp;
                kvp = from x in debug.orphans where x.Value != null && x.Value.Contains(element) select x;
                if (kvp.Any())
                    MoreLinq.ForEach(kvp, x => debug.orphans[x.Key].Remove(element));

                kvp = from x in debug.active[seq.Tutorial] where x.Value != null && x.Value.Contains(element) select x;
                if (kvp.Any())
                    MoreLinq.ForEach(kvp, x => debug.active[seq.Tutorial][x.Key].Remove(element));

                if (state != ProgressionState.Finished)
                {
                    Dictionary<ProgressionState, List<Block>> s;
                    // The lookup always succeeds because the tutorial was registered above.
                    debug.active.TryGetValue(seq.Tutorial, out s);
                    List<Block> list;
                    s.TryGetValue(state, out list);
                    if (list == null)
                    {
                        list = new List<Block>();
                        s[state] = list;
                    }
                    if(!list.Contains(element))
                        list.Add(element);
                }
                else
                {
                    List<Block> s;
                    debug.finished.TryGetValue(seq.Tutorial, out s);
                    if (s == null)
                    {
                        s = new List<Block>();
                        debug.finished.Add(seq.Tutorial, s);
                    }
                    // The finished list does not check for duplicates, so a block finished twice
                    // appears twice.
                    s.Add(element);
                }
            }
        }

    }
}
