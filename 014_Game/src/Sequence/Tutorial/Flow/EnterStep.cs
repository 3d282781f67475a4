/*
 * Entry gate for a tutorial step in a sequence. Init settles the tutorial name and starts four
 * readiness gates held as TaskCompletionSource objects: play mode, profile, synchronization and
 * user interface. A name ending in an underscore is deferred until Run can append a building
 * index. Play mode and user interface may complete later through world or UI events. Run returns
 * pending until every gate completes, then loads requirement, blocker and map data once. It then
 * takes one of four exits: skip when disabled, blocked, on the wrong map or already completed;
 * error without a name or flow; 'do' when the requirement step can execute; otherwise pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Menus.Debug;
using Game.Tutorial;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Ixtarex.Util;
using EngineOnline.OnlinePlatform;
using Game.Sequence;
using Game.Utils.Extensions;
using Game.Data.Tutorial;

namespace Game.Sequence.Tutorial.Flow
{
    [SequenceBlock("EnterStep", "Tutorial/Flow")]
    public class EnterStep : Step
    {
        #region properties

        /// <summary>
        /// SkipStep only ever ORs into this flag, so once it turns true it stays true for later
        /// runs of this instance.
        /// </summary>
        [BlockProperty]
        public bool Disabled { get; set; } = false;

        [BlockProperty]
        public bool Running { get; private set; } = false;

        /// <summary>
        /// True while Run waits for Requirement; cleared when the step is entered.
        /// </summary>
        [BlockProperty]
        public bool Pending { get; private set; } = false;

        /// <summary>
        /// Step that must pass Flow.ExecuteStep before this step is entered. The first full Run
        /// overwrites it with tutorial data, which is null when no data exists.
        /// </summary>
        [BlockProperty]
        [Choice("tutorial_achievements_choice")]
        public string Requirement { get; set; } = string.Empty;

        /// <summary>
        /// When this step passes Flow.ExecuteStep, this step is disabled and skipped. The first
        /// full Run also overwrites it from tutorial data.
        /// </summary>
        [BlockProperty]
        [Choice("tutorial_achievements_choice")]
        public string Blocker { get; set; } = string.Empty;
        /// <summary>
        /// Map kind on which the step may run, checked by IsValidActiveMap. Falls back to PlayerMap
        /// when no tutorial data is found.
        /// </summary>
        public MapType ActiveMapType { get; set; } = MapType.PlayerMap;

        #endregion properties

        /// <summary>
        /// 'do' output, taken when the step is entered.
        /// </summary>
        protected Connection pending;
        /// <summary>
        /// 'skip' output, taken when the step is disabled, on the wrong map or already completed.
        /// </summary>
        protected Connection skipped;

        #region init
        public EnterStep()
        {
            //Port initialization
            this.pending = this.AddOutput("do"); //The action has been performed
            this.skipped = this.AddOutput("skip");
        }

        /// <summary>
        /// Called on every Run. An unconnected 'do' output is recorded in ErrorLog and given a link
        /// to the 'skip' connection.
        /// </summary>
        private void CheckStepConnections()
        {
            if (!this.pending.Connected)
            {
                this.ErrorLog |= Errors.no_step_content;
                this.pending.AddLink(new Link(this.pending, this.skipped));
            }
        }

        /// <summary>
        /// True while the name is a template ending in '_' that still needs a building index; set
        /// by Init, cleared by ResolveTutorialName.
        /// </summary>
        private bool ShouldResolveTutorialName = false;
        /// <summary>
        /// Starts true so tutorial data is loaded once per instance, on the first Run that gets
        /// past all readiness gates.
        /// </summary>
        private bool ShouldResolveTutorialRequirements = true;
        static string Unresolved = "Unresolved";
        /// <summary>
        /// Name used in log lines: 'Unresolved' or 'Unresolved:' plus the template while resolution
        /// is pending, otherwise the sequence's tutorial name.
        /// </summary>
        private string GetTutorialName(IScriptContext context = null)
        {
            if (ShouldResolveTutorialName)
            {
                if (context != null)
                    return Unresolved + ":" + Name.Evaluate(context);

                return Unresolved;
            }
            else
                return Sequence?.Tutorial;
        }
        /// <summary>
        /// Run calls this only after every readiness gate has completed, so the owner's building
        /// component and the tutorial data can be read here.
        /// </summary>
        private void ResolveTutorialName(IScriptContext context)
        {
            if (ShouldResolveTutorialName)
            {
                string NameTemplate = Name.Evaluate(context);
                // For example, template 'build_' on a building whose TutorialBuildingIndex is 3
                // becomes 'build_3'; a missing index gives 'build_0'.
                if (NameTemplate.EndsWith("_"))
                {
                    BuildingComponent Building = Owner.GetComponent<BuildingComponent>();
                    int Row = Building.TutorialBuildingIndex.GetValueOrDefault();
                    // Name is fixed to the resolved value and detached from its connection, so
                    // later evaluations return the same name.
                    Name.ImmediateValue = NameTemplate + Row;
                    Name.UseConnection = false;
                    Sequence.Tutorial = Name.Evaluate(context);

                    TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, GetHostName(Sequence.World.Headless) + " " + GetType().Name + " " + MoreReflection.GetCaller() + " : substituated " + NameTemplate + " with " + Sequence?.Tutorial, true);
                }
                // Cleared after one attempt, so the template is resolved at most once.
                ShouldResolveTutorialName = false;
            }
            if(ShouldResolveTutorialRequirements)
            {
                // Requirement, Blocker and map kind come from the tutorial data for the resolved
                // name and replace any editor values. With no data, Requirement and Blocker become
                // null and the map PlayerMap.
                Data.Tutorial.Tutorial data = Game.Tutorial.TutorialProgression.ResolveTutorialData(Sequence.Tutorial);
                Requirement = data?.RequirementID;
                Blocker = data?.DisableID;
                ActiveMapType = data?.ActiveMapType ?? MapType.PlayerMap;
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, string.Format("{0} {1} {2} : {3} Requirement='{4}' Blocker='{5}' ActiveMapType={6}",
                    GetHostName(Sequence.World.Headless),
                    GetType().Name,
                    MoreReflection.GetCaller(),
                    GetTutorialName(context),
                    Requirement,
                    Blocker,
                    ActiveMapType), true);
                ShouldResolveTutorialRequirements = false;
            }
        }

        /// <summary>
        /// A tutorial name already on the sequence wins and is copied into Name, unless Name is fed
        /// by a connection. Otherwise Name supplies the sequence's tutorial name, except for a
        /// template ending in '_', which is left for ResolveTutorialName.
        /// </summary>
        public override void Init(IScriptContext context)
        {
            base.Init(context);
            if (Sequence != null)
            {
                if (!string.IsNullOrWhiteSpace(Sequence.Tutorial))
                {
                    if (Name.Connection?.Connected != true)
                    {
                        Name.ImmediateValue = Sequence.Tutorial;
                    }
                }
                else
                {
                    string NameTemplate = Name.Evaluate(context);
                    ShouldResolveTutorialName = NameTemplate?.EndsWith("_") ?? false;
                    if(!ShouldResolveTutorialName)
                    {
                        Sequence.Tutorial = Name.Evaluate(context);
                    }
                }
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, GetHostName(Sequence.World.Headless) + " " + GetType().Name + " " + MoreReflection.GetCaller() + " : " + GetTutorialName(context), true);
                // Each check completes its gate at once when the condition already holds; the logs
                // record which gates are still pending.
                CheckGameState();
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, GetHostName(Sequence.World.Headless) + " " + GetType().Name + " " + MoreReflection.GetCaller() + " : " + GetTutorialName(context) + " isGamePlaying " + (isGamePlaying.Task.IsCompleted ? "OK" : "pending..."), true);
                CheckProfileState();
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, GetHostName(Sequence.World.Headless) + " " + GetType().Name + " " + MoreReflection.GetCaller() + " : " + GetTutorialName(context) + " isProfileLoaded " + (isProfileLoaded.Task.IsCompleted ? "OK" : "pending..."), true);
                CheckUIState();
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, GetHostName(Sequence.World.Headless) + " " + GetType().Name + " " + MoreReflection.GetCaller() + " : " + GetTutorialName(context) + " isUserInterfaceLoaded " + (isUserInterfaceLoaded.Task.IsCompleted ? "OK" : "pending..."), true);
                CheckSynchronizationState();
            }
        }

        /// <summary>
        /// Readiness gates. A cancelled or faulted gate ends the block, and any incomplete gate
        /// keeps it pending. After most exits Run sets three of these to null so that the next Run
        /// rebuilds and rechecks them.
        /// </summary>
        TaskCompletionSource<bool> isGamePlaying = new TaskCompletionSource<bool>();
        TaskCompletionSource<bool> isProfileLoaded = new TaskCompletionSource<bool>();
        TaskCompletionSource<bool> isGameSynchronized = new TaskCompletionSource<bool>();
        TaskCompletionSource<bool> isUserInterfaceLoaded = new TaskCompletionSource<bool>();

        private void CheckSynchronizationState()
        {
            // No condition is checked; this gate completes immediately.
            isGameSynchronized.SetResult(true);
        }
        private void CheckUIState()
        {
            // Headless sequences and an existing stage complete the gate at once; otherwise the
            // gate waits for RootCreated.
            bool headless = Sequence.KeepInHeadless;
            SWFComponent UiCmp = (Sequence.World.GetSWFComponent());
            bool stage = UiCmp != null && UiCmp.Stage != null;
            // Unsubscribing first keeps repeated calls, such as those from Run's pending branch,
            // from attaching the handler more than once.
            if (UiCmp != null)
                UiCmp.RootCreated -= UiCmp_RootCreated;
            // With no SWF component outside headless mode, no handler is attached and the gate
            // stays open until a later call finds a stage.
            if (!headless && !stage && UiCmp != null)
                UiCmp.RootCreated += UiCmp_RootCreated;
            if (headless || stage)
            {
                isUserInterfaceLoaded.SetResult(true);
                return;
            }return;
        }
        private bool CheckProfileState()
        {
            // Returns early once the gate is complete, so the gate's result is set only on the
            // first successful check.
            if (isProfileLoaded.Task.IsCompleted)
                return true;

            bool IsValidCredential = Sequence.FedId?.IsValid == true;
            // The profile counts as loaded as soon as TutorialProgression exists.
            bool IsValidProfile = TutorialProgression != null;
            if(IsValidProfile)
            {
                isProfileLoaded.SetResult(true);
            }
            return IsValidProfile;
        }
        private void CheckGameState()
        {
            // Drops any earlier subscription, then either completes the gate now or waits for the
            // world to report Playing.
            bool IsPlaying = Sequence.World.PlayMode == PlayMode.Playing;
            Sequence.World.PlayModeChanged -= World_PlayModeChanged;
            if (!IsPlaying)
            {
                Sequence.World.PlayModeChanged += World_PlayModeChanged;
                return;
            }
            isGamePlaying.SetResult(true);
        }

        private void SyncCmp_SynchronizationStarted()
        {
        }

        private string GetConditionStatus(TaskCompletionSource<bool> condition) => condition.Task.IsCompleted ? "OK" : "pending...";

        #endregion init

        #region check
        private void World_PlayModeChanged(object sender, PlayModeChangedEventArgs e)
        {
            PlayMode mode = e.PlayMode;
            // Other play modes leave the handler attached and the gate open.
            if (e.PlayMode == PlayMode.Playing)
            {
                Sequence.World.PlayModeChanged -= World_PlayModeChanged;
                isGamePlaying.SetResult(true);
            }
        }
        /// <summary>
        /// Detaches itself from the sender before completing the UI gate.
        /// </summary>
        private void UiCmp_RootCreated(object sender, EventArgs e)
        {
            var UiCmp = sender as SWFComponent;
            if (UiCmp != null)
                UiCmp.RootCreated -= UiCmp_RootCreated;
            isUserInterfaceLoaded.SetResult(true);
        }

        #endregion

        /// <summary>
        /// Log prefix; callers pass World.Headless, so true marks the server side.
        /// </summary>
        private static string GetHostName(bool server)
        {
            return server ? "[SERVER]" : "[CLIENT]";
        }


        #region run
        /// <summary>
        /// On a tycoon map the step's map kind must match the visit state: PlayerMap when not
        /// visiting, FriendMap when visiting, AIMap when visiting an AI friend. Off tycoon maps
        /// only PlayerRace is valid.
        /// </summary>
        private bool IsValidActiveMap(RunResult r)
        {
            bool IsValidMap = false;
            if (Sequence.IsTycoonMap)
            {
                IsValidMap |= ActiveMapType == MapType.PlayerMap && !Sequence.IsVisiting;
                IsValidMap |= ActiveMapType == MapType.FriendMap && Sequence.IsVisiting;
                IsValidMap |= ActiveMapType == MapType.AIMap && Sequence.IsVisitingAIFriend;
            }
            else
            {
                IsValidMap |= ActiveMapType == MapType.PlayerRace;
            }

            return IsValidMap;
        }
        private bool SkipStep(RunResult r)
        {
            // A blocker step that passes ExecuteStep disables this step; an empty or blank Blocker
            // is ignored.
            if (!string.IsNullOrWhiteSpace(Blocker))
            {
                bool IsBlockerStarted = Flow.ExecuteStep(Blocker);
                if (IsBlockerStarted)
                    Disabled = true;
            }

            bool IsValidMap = IsValidActiveMap(r);
            // Keeps the value the blocker or the editor may have set, so a started blocker on a
            // valid map still disables the step.
            Disabled |= !IsValidMap;

            if (Disabled)
            {
                Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
                // Clears three gates so that a later Run starts the readiness checks again.
                this.isGamePlaying = isProfileLoaded = isUserInterfaceLoaded = null;
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, string.Format("{0} {1} {2} : {3} DISABLED, isValidMap={4}, wants to run on ActiveMapType={5}",
                    GetHostName(Sequence.World.Headless), GetType().Name, MoreReflection.GetCaller(), GetTutorialName(), IsValidMap, ActiveMapType), true);
                Skipped = true;
                r.Set(skipped, BehaviorTreeFlowResult.Success, true);
                return true;
            }

            return false;
        }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            // The input is ignored; every call runs the same sequence of checks.
            base.Run(null, context, r);
            CheckStepConnections();
            this.errors.SetValue(this.toErrorString(this.ErrorLog), context);
            // Gates cleared by an earlier exit are rebuilt and checked again here.
            if(isGamePlaying == null)
            {
                isGamePlaying = new TaskCompletionSource<bool>();
                CheckGameState();
            }
            if (isProfileLoaded == null)
            {
                isProfileLoaded = new TaskCompletionSource<bool>();
                CheckProfileState();
            }
            if (isGameSynchronized == null)
            {
                isGameSynchronized = new TaskCompletionSource<bool>();
                CheckSynchronizationState();
            }
            if (isUserInterfaceLoaded == null)
            {
                isUserInterfaceLoaded = new TaskCompletionSource<bool>();
                CheckUIState();
            }
            TaskCompletionSource<bool>[] checks = new TaskCompletionSource<bool>[] { isGamePlaying, isProfileLoaded, isGameSynchronized, isUserInterfaceLoaded };
            // A cancelled or faulted gate ends the block with no output connection.
            if (checks.Any((check) =>
            {
                return check.Task.IsCanceled || check.Task.IsFaulted;
            }))
            {
                Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, GetHostName(Sequence.World.Headless) + " " + GetType().Name + " " + MoreReflection.GetCaller() + " : " + GetTutorialName(context) + " CANCELLED", true);
                this.isGamePlaying = isProfileLoaded = isUserInterfaceLoaded = null;
                r.Set(null, BehaviorTreeFlowResult.Success, true);
                return;
            }
            // While any gate is incomplete the block stays pending. Profile and UI are polled
            // again on each pass, while play mode waits for its event.
            if (!checks.All((check) =>
            {
                return check.Task.IsCompleted;
            }))
            {
                Flow.ProgressionTracking__dbg(ProgressionState.Pending, Sequence, this);
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, GetHostName(Sequence.World.Headless) + " " + GetType().Name + " " + MoreReflection.GetCaller() + " : " + GetTutorialName(context) + "         isGamePlaying " + GetConditionStatus(isGamePlaying), isGamePlaying.Task.IsCompleted == false);
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, GetHostName(Sequence.World.Headless) + " " + GetType().Name + " " + MoreReflection.GetCaller() + " : " + GetTutorialName(context) + "       isProfileLoaded " + GetConditionStatus(isProfileLoaded), isProfileLoaded.Task.IsCompleted == false);
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, GetHostName(Sequence.World.Headless) + " " + GetType().Name + " " + MoreReflection.GetCaller() + " : " + GetTutorialName(context) + "    isGameSynchronized " + GetConditionStatus(isGameSynchronized), isGameSynchronized.Task.IsCompleted == false);
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, GetHostName(Sequence.World.Headless) + " " + GetType().Name + " " + MoreReflection.GetCaller() + " : " + GetTutorialName(context) + " isUserInterfaceLoaded " + GetConditionStatus(isUserInterfaceLoaded), isUserInterfaceLoaded.Task.IsCompleted == false);
                bool IsPlayerProgressionReady = CheckProfileState();
                if (!isUserInterfaceLoaded.Task.IsCompleted)
                    CheckUIState();
                r.setPending();
                return;
            }


            // Reached only when all four gates are complete.
            ResolveTutorialName(context);

            if (SkipStep(r))
            {
                return;
            }

            // A blank name or a missing flow leaves through the error output.
            if (string.IsNullOrWhiteSpace(Name.Evaluate(context)) || this.Flow == null)
            {
                Flow?.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
                this.isGamePlaying = isProfileLoaded = isUserInterfaceLoaded = null;
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, GetHostName(Sequence.World.Headless) + " " + GetType().Name + " " + MoreReflection.GetCaller() + " : " + GetTutorialName(context) + " ERROR", true);
                r.Set(this.error, BehaviorTreeFlowResult.Success, true);
                return;
            }

            // An already completed step leaves through 'skip' and marks the block Completed.
            if (this.Flow.IsCompleted(Name.Evaluate(context)))
            {
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, GetHostName(Sequence.World.Headless) + " " + GetType().Name + " " + MoreReflection.GetCaller() + " : " + GetTutorialName(context) + " already COMPLETED", true);
                Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
                this.isGamePlaying = isProfileLoaded = isUserInterfaceLoaded = null;
                Completed = true;
                r.Set(skipped, BehaviorTreeFlowResult.Success, true);
            }
            else if (this.Flow.ExecuteStep(Requirement))
            {
                // Requirement is tested with the same ExecuteStep call the blocker uses. When it
                // passes, the step is entered for the script owner's game object.
                this.Flow.EnterStep((context)?.GetScriptOwner()?.GetGameObject(), Name.Evaluate(context));
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, GetHostName(Sequence.World.Headless) + " " + GetType().Name + " " + MoreReflection.GetCaller() + " : " + Name.Evaluate(context), true);
                Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
                this.isGamePlaying = isProfileLoaded = isUserInterfaceLoaded = null;
                Running = true;
                this.Pending = false;
                r.Set(this.pending, BehaviorTreeFlowResult.Success, true);
                return;
            }
            else
            {
                // Otherwise the block stays pending, and the next Run tests the requirement again.
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, GetHostName(Sequence.World.Headless) + " " + GetType().Name + " " + MoreReflection.GetCaller() + " : " + Name.Evaluate(context) + ", waiting for " + Requirement, Pending == false);
                Flow.ProgressionTracking__dbg(ProgressionState.Pending, Sequence, this);
                Pending = true;
                r.setPending();
            }
        }
        #endregion run





        #region getters as choices
        /// <summary>
        /// Choice list for Requirement and Blocker: each achievement Id mapped to itself. Duplicate
        /// Ids would make ToDictionary throw.
        /// </summary>
        private Dictionary<string, object> tutorial_achievements_choice
        {
            get => Achievements.Table.ToDictionary(e => e.Id, e => e.Id as object);
        }
        #endregion
    }
}
