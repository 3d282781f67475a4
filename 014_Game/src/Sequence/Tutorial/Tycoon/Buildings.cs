/*
 * Tutorial sequence blocks that watch or drive a building on the owner object and steer the
 * tutorial graph through named outputs. A shared base looks up the owner's building, production,
 * canvas, transformer and items components during Init, and then lets each block attach whatever
 * event handlers it needs. Handlers record what happened in a private state field. Each Run reads
 * that state, fires one output or stays pending, and reports progress to the flow tracker. Once a
 * block sets HasFinished it detaches its handlers, and every later Run returns failure with no
 * output.
 */
#region Using Directives

using Game.Components.Gameplay;
using Game.Components.Gameplay.Buildings;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.Buildings.Productions;
using Game.Components.Gameplay.Buildings.Productions.Generic;
using Game.Data;
using Token = Game.Data.Token;
using Game.Menus.Debug;
using Game.Sequence.Tutorial.Util;
using Game.Tutorial;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex;
using Ixtarex.Sequences;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

#endregion

namespace Game.Sequence.Tutorial.Tycoon
{
    /// <summary>
    /// Base for the tycoon tutorial blocks, whose subclasses supply RegisterEvents and
    /// DeregisterEvents. Init calls RegisterEvents only after the component properties are filled,
    /// so handlers can subscribe to events on Building.
    /// </summary>
    public abstract class TycoonBlock : TutorialBlock
    {
        /// <summary>
        /// Menu paths passed to the SequenceBlock attribute; the Player, Buildings, Inventory and
        /// Map paths all nest under Tutorial/Tycoon.
        /// </summary>
        public const string CategoryPath = "Tutorial/Tycoon";
        public const string PlayerCategoryPath = CategoryPath + "/Player";
        public const string BuildingCategoryPath = CategoryPath + "/Buildings";
        public const string InventoryCategoryPath = CategoryPath + "/Inventory";
        public const string PlayerMapCategoryPath = CategoryPath + "/Map";


        protected Connection inConnection;
        /// <summary>
        /// Result pin left for subclasses to create; BuildingConstruction creates it and writes the
        /// stage countdown into it.
        /// </summary>
        protected Connection timeleft;

        protected abstract void RegisterEvents();
        protected abstract void DeregisterEvents();

        /// <summary>
        /// Component lookups on the owner; each is null when the owner lacks that component or when
        /// Owner itself is null.
        /// </summary>
        protected BuildingComponent Building { get; private set; }
        protected ProductionComponent Crafting { get; private set; }
        protected CanvasComponent Canvas { get; private set; }
        protected TransformerComponent Transformer { get; private set; }
        protected ItemsComponent ItemsBuilding { get; private set; }

        /// <summary>
        /// Seconds shown on the remaining time result; zero unless a subclass reads a real timer.
        /// </summary>
        protected virtual int CountDown => 0;

        /// <summary>
        /// Candidate data for the editor choice lists, limited to entries whose data scope is
        /// active; subclasses may narrow or replace these sources.
        /// </summary>
        protected virtual IEnumerable<Building> GetBuildings() => Buildings.Table.Where(b => b.IsDataScopeActive);
        protected virtual IEnumerable<Token> GetTokens() => Tokens.Table.Where(t => t.IsDataScopeActive);

        /// <summary>
        /// Latch set when a block reaches its terminal output; the Run methods check it first and
        /// then answer failure with no connection.
        /// </summary>
        protected bool HasFinished = false;


        public TycoonBlock()
        {
            // Each tycoon block gets one input named in; BuildingConstruction compares the
            // incoming connection with it to detect its first activation.
            inConnection = AddInput("in");
        }

        public override void Init(IScriptContext context)
        {
            base.Init(context);
            Building = Owner?.GetComponent<BuildingComponent>();
            Crafting = Owner?.GetComponent<ProductionComponent>();
            Canvas = Owner?.GetComponent<CanvasComponent>();
            Transformer = Owner?.GetComponent<TransformerComponent>();
            ItemsBuilding = Owner?.GetComponent<ItemsComponent>();


            // Runs after the lookups above so that subclass handlers see the resolved components.
            RegisterEvents();
        }

    }


    /// <summary>
    /// Waits for the player to leave layout edit mode with the chosen building in preview, then
    /// fires built when the placement or purchase succeeded and not built otherwise.
    /// </summary>
    [SequenceBlock("Preview", BuildingCategoryPath)]
    public class BuildingPreview : TycoonBlock
    {
        /// <summary>
        /// Progress of one placement attempt: preview once the matching building is seen at
        /// edit-mode exit, then added or failedToAdd from the move result.
        /// </summary>
        private enum State
        {
            none, preview, added, failedToAdd
        }
        /// <summary>
        /// Editor choice list that maps each active building Id to itself; ToDictionary throws if
        /// two active buildings share an Id.
        /// </summary>
        public Dictionary<string, object> buildings_choice => this.GetBuildings().Where(b => b.IsDataScopeActive).ToDictionary(b => b.Id, b => (object)b.Id);


        [DisplayName("02 - Meta : Building"), Category("002.Meta"), Choice("buildings_choice"), BlockProperty]
        public string BuildingName { get; protected set; } = "Building";

        /// <summary>
        /// Building name latched when the matching preview object is seen at edit-mode exit. It
        /// keeps IsInPreview true and tells Run that an attempt was made, and Run clears it after
        /// reporting the outcome.
        /// </summary>
        string selected;
        State state = State.none;

        protected Connection built;
        protected Connection notbuilt;

        public BuildingPreview()
        {
            built = AddOutput("built");
            notbuilt = AddOutput("not built");
        }

        protected override void DeregisterEvents()
        {
            LayoutManagement inputs = Sequence?.Inputs;
            if(inputs != null)
            {
                inputs.OnExitEditMode -= Inputs_OnExitEditMode;
            }
        }

        protected override void RegisterEvents()
        {
            LayoutManagement inputs = Sequence?.Inputs;
            if (inputs != null)
            {
                inputs.OnExitEditMode += Inputs_OnExitEditMode;
            }
        }

        /// <summary>
        /// True while the layout is in preview or after a matching building was latched, so the Run
        /// after the edit-mode exit can still report the outcome even if the Preview flag is false
        /// by then.
        /// </summary>
        bool IsInPreview => (Sequence?.Inputs?.Preview ?? false) ||  selected != null;

        /// <summary>
        /// Both checks run in one call. If the previewed object's BuildingID equals BuildingName
        /// the state becomes preview, and the second check at once turns it into added for SUCCESS
        /// or PURCHASE_SUCCESS, or into failedToAdd for any other result; a different building
        /// leaves the state as it was.
        /// </summary>
        private void Inputs_OnExitEditMode(LayoutManagement.MoveResult result, Building building)
        {
            if (IsInPreview && Sequence.Inputs.PreviewObject?.GetComponent<BuildingComponent>()?.BuildingID == BuildingName)
            {
                selected = BuildingName;
                state = State.preview;
            }
            if (state == State.preview)
            {
                bool success = result == LayoutManagement.MoveResult.SUCCESS || result == LayoutManagement.MoveResult.PURCHASE_SUCCESS;
                state = success ? State.added : State.failedToAdd;
            }
        }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);

            if (HasFinished)
            {
                r.Set(null, BehaviorTreeFlowResult.Failure);
                return;
            }
            // Outside preview there is nothing to wait for, so the block resets its state, records
            // progress and fails with no output.
            if (!IsInPreview)
            {
                state = State.none;
                r.Set(null, BehaviorTreeFlowResult.Failure);
                Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
                return;
            }

            Ixtarex.Engine.GameObject selectedObject = Sequence?.Inputs?.SelectedObject;
            // A selected object or a latched name means a placement is under way; with neither,
            // the block goes to not built.
            if (selectedObject != null || selected != null)
            {
                // Only a successful placement finishes the block. failedToAdd clears the latch but
                // leaves HasFinished false, so a later attempt can still succeed.
                if (state == State.added)
                {
                    r.Set(built, BehaviorTreeFlowResult.Failure);
                    selected = null;
                    HasFinished = true;
                    Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
                }
                else if (state == State.failedToAdd)
                {
                    r.Set(notbuilt, BehaviorTreeFlowResult.Failure);
                    selected = null;
                    Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
                }
                else
                {
                    // No result from the edit-mode exit yet, so the block keeps the branch
                    // running.
                    r.setPending();
                    Flow.ProgressionTracking__dbg(ProgressionState.Pending, Sequence, this);
                }
            }
            else
            {
                Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
                r.Set(notbuilt, BehaviorTreeFlowResult.Failure);
            }

            if (HasFinished)
            {
                DeregisterEvents();
            }
            // State is reset after every reporting Run, so each added or failedToAdd result is
            // reported once and a new result needs another edit-mode exit.
            state = State.none;
        }
    }


    /// <summary>
    /// Checks whether the layout's selected object is the configured building: yes finishes the
    /// block, no can repeat, and no selection fires no output.
    /// </summary>
    [Obsolete]
    [SequenceBlock("IsSelected", BuildingCategoryPath)]
    public class BuildingSelectedInLayoutBlock : TycoonBlock
    {
        /// <summary>
        /// Node label that names the building when BuildingName matches an active building Id and
        /// otherwise falls back to the class name; for example, the default value Building shows
        /// the class name unless some building has that Id.
        /// </summary>
        public override string Text => buildings_choice.ContainsValue(BuildingName) ? "Is " + BuildingName + " selected" : GetType().Name;
        public Dictionary<string, object> buildings_choice =>
            GetBuildings().Where(b=>b.IsDataScopeActive).ToDictionary(b => b.Id, b => (object)b.Id);


        [BlockProperty, DisplayName("02 - Meta : Building"), Category("002.Meta"), Choice("buildings_choice")]
        public string BuildingName { get; protected set; } = "Building";

        protected Connection yes;
        protected Connection no;

        public BuildingSelectedInLayoutBlock()
        {
            yes = AddOutput("yes");
            no = AddOutput("no");
        }

        public override void Init(IScriptContext context)
        {
            base.Init(context);
        }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);

            if (HasFinished)
            {
                r.Set(null, BehaviorTreeFlowResult.Failure);
                return;
            }

            Ixtarex.Engine.GameObject selectedObject = Sequence?.Inputs?.SelectedObject;
            if (selectedObject != null)
            {
                // Compares the selected object's building data Id, so an object with no
                // BuildingComponent or no data reports no.
                if (selectedObject?.GetComponent<BuildingComponent>()?.Data?.Id == BuildingName)
                {
                    Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
                    r.Set(yes, BehaviorTreeFlowResult.Failure);
                    HasFinished = true;
                }
                else
                {
                    Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
                    r.Set(no, BehaviorTreeFlowResult.Failure);
                }
            }
            else
            {
                // Nothing is selected, so the block fails with no output and records no progress,
                // and the graph can poll again.
                r.Set(null, BehaviorTreeFlowResult.Failure);
            }

            if (HasFinished)
            {
                DeregisterEvents();
            }
        }

        /// <summary>
        /// This block reads the selection on demand and keeps no handlers.
        /// </summary>
        protected override void DeregisterEvents()
        {
        }

        protected override void RegisterEvents()
        {
        }
    }


    /// <summary>
    /// Follows the owner's building from placement through its construction stages while publishing
    /// the current stage countdown. It fires pending once when work starts, claimable once when a
    /// stage waits behind a pay wall, and operational when the building works.
    /// </summary>
    [SequenceBlock("Construction", BuildingCategoryPath)]
    public class BuildingConstruction : TycoonBlock
    {
        protected Connection construct;
        protected Connection reveal;
        protected Connection operate;

        /// <summary>
        /// Remaining seconds of the current stage, taken from GetRemainingStageTimeSec with its
        /// flag set to true; zero when the owner has no building.
        /// </summary>
        protected override int CountDown
        {
            get
            {
                if (Building != null)
                {
                    Building.GetRemainingStageTimeSec(true, out int current, out int total);
                    return current;
                }
                return 0;
            }
        }

        /// <summary>
        /// Lifecycle as seen by Run: added and claimable are one-shot states that fire their output
        /// and then advance to building or waitingForClaim. Those two states stay pending until a
        /// building event calls UpdateStage.
        /// </summary>
        private enum State
        {
            none,
            added,
            building,
            claimable,
            waitingForClaim,
            operational,
        }

        State state = State.none;

        /// <summary>
        /// Set on the first Run that arrives through the in pin; until then Run ignores state and
        /// only reports pending progress.
        /// </summary>
        private bool IsSet = false;

        public BuildingConstruction()
        {
            // The output labelled pending is the construct connection, fired when construction
            // starts.
            reveal = AddOutput("claimable");
            operate = AddOutput("operational");
            construct = AddOutput("pending");

            timeleft = AddResult("remaining time", typeof(int));

        }

        protected override void RegisterEvents()
        {
            if (Building != null)
            {
                // Placement and stage changes both feed the state field; these handlers are
                // attached only when the owner has a BuildingComponent.
                Building.OnAddedToMap += Building_OnAddedToMap;
                Building.OnStageChanged += Building_OnStageChanged;
            }
        }

        protected override void DeregisterEvents()
        {
            if (Building != null)
            {
                Building.OnAddedToMap -= Building_OnAddedToMap;
                Building.OnStageChanged -= Building_OnStageChanged;
            }
        }

        private void Building_OnAddedToMap(object sender, EventArgs e) => state = State.added;
        private void Building_OnStageChanged(object sender, EventArgs e) => UpdateStage();

        /// <summary>
        /// Derives state from the current stage, checked in order so the last match wins. A PayWall
        /// stage gives claimable, an operational building gives operational even if its stage is
        /// also PayWall, and anything else gives added. It reads Building directly, so it expects
        /// the owner to carry a BuildingComponent.
        /// </summary>
        void UpdateStage()
        {
            state = State.added;
            if (Building.Stage.AdvanceType == BuildingStage.EAdvanceType.PayWall)
            {
                state = State.claimable;
            }
            if (Building.IsOperational)
            {
                state = State.operational;
            }
        }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);

            if (HasFinished)
            {
                r.Set(null, BehaviorTreeFlowResult.Failure);
                return;
            }

            // The first activation through in syncs with the building's current stage, so a
            // building that is already operational finishes on this same Run.
            if (input == inConnection && !IsSet)
            {
                Flow.ProgressionTracking__dbg(ProgressionState.Initialized, Sequence, this);
                UpdateStage();
                IsSet = true;

            }
            if (IsSet)
            {
                // Example: a fresh stage fires pending and moves to building. A later stage event
                // to a PayWall stage fires claimable and moves to waitingForClaim. The event that
                // makes the building operational fires operational with completed set to true and
                // finishes the block.
                switch (state)
                {
                    case State.added:
                        r.Set(construct, BehaviorTreeFlowResult.Failure, completed: false);
                        state = State.building;
                        break;
                    case State.building:
                        r.setPending();
                        break;
                    case State.claimable:
                        r.Set(reveal, BehaviorTreeFlowResult.Failure, completed: false);
                        state = State.waitingForClaim;
                        break;
                    case State.waitingForClaim:
                        //Waiting for player to claim 
                        r.setPending();
                        break;
                    case State.operational:
                        r.Set(operate, BehaviorTreeFlowResult.Failure, completed: true);
                        HasFinished = true;
                        break;
                    default:
                        break;
                }
                // The countdown is written on every Run after setup, including pending ones, so
                // the graph sees the time change while construction runs.
                timeleft.SetValue(CountDown, context);
            }

            if (HasFinished)
            {
                Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
            }
            else
            {
                Flow.ProgressionTracking__dbg(ProgressionState.Pending, Sequence, this);
            }
            if (HasFinished)
            {
                DeregisterEvents();
            }
        }
    }

    /// <summary>
    /// Setup block that forces the owner building to a chosen construction stage and can complete a
    /// token's production at once. It logs the resulting state and fires done only when the stage
    /// took effect.
    /// </summary>
    [SequenceBlock("ProductionConfig", BuildingCategoryPath)]
    public class ProductionConfig : TycoonBlock
    {
        /// <summary>
        /// Building types offered in the editor choice list.
        /// </summary>
        private readonly Building.EType[] BUILDING_TYPES = { Game.Data.Building.EType.Canvas, Game.Data.Building.EType.Common, Game.Data.Building.EType.Transformer, Game.Data.Building.EType.Container };

        protected override IEnumerable<Building> GetBuildings() => UtilBlock.GetBuildings(b => BUILDING_TYPES.Contains(b.Type));
        /// <summary>
        /// Tokens produced by the selected building. A null lookup maps to UtilBlock.NoToken, and
        /// an empty list falls back to the tokens a canvas can be assigned.
        /// </summary>
        protected override IEnumerable<Token> GetTokens()
        {
            IEnumerable<Token> tokens = UtilBlock.GetTokens(BuildingData);
            if (tokens == null) return UtilBlock.NoToken;
            if (!tokens.Any())
            {
                tokens = CanvasComponent.GetAssignableTokens();
            }

            return tokens;
        }


        public Dictionary<string, object> building_choice => GetBuildings().Where(b => b.IsDataScopeActive).ToDictionary(b => b.Id, b => (object)b.Id);
        public Dictionary<string, object> tokens_choice => GetTokens().Where(b => b.IsDataScopeActive).ToDictionary(b => b.Id, b => (object)b.Id);

        private static IEnumerable<ProductionComponent.EWorkState> GetWorkingStates() => Enum.GetValues(typeof(ProductionComponent.EWorkState)).Cast<ProductionComponent.EWorkState>();
        public Dictionary<string, object> state_choice => GetWorkingStates().ToDictionary(s => s.ToString(), s => (object)s);

        /// <summary>
        /// Looked up by Id among all buildings from UtilBlock, not only the filtered choice list;
        /// null when no Id matches.
        /// </summary>
        public Building BuildingData => UtilBlock.GetBuildings(b => b.Id == BuildingName).FirstOrDefault();
        public Token Token => GetTokens()?.FirstOrDefault(t => t.Id == TokenName);

        /// <summary>
        /// Fallback choice list, offering stage 0, used when the building is unknown or has no
        /// stage table.
        /// </summary>
        private static Dictionary<string, object> NoStage = new Dictionary<string, object> { { "None", 0 } };


        /// <summary>
        /// Maps each stage's SequenceEvent to its Index for the editor; two stages with the same
        /// SequenceEvent would make ToDictionary throw.
        /// </summary>
        public Dictionary<string, object> stage_choice
        {
            get
            {
                Dictionary<string, object> dict = BuildingData?.StageTable?.ToDictionary(s => s.SequenceEvent, s => (object)s.Index);
                if (dict == null)
                {
                    dict = NoStage;
                }
                return dict;
            }
        }

        [BlockProperty, Category("002.Meta"), DisplayName("Building"), Choice("building_choice")]
        public string BuildingName { get; protected set; } = "Building";

        [BlockProperty, Category("002.Meta"), DisplayName("Token"), Choice("tokens_choice")]
        public string TokenName { get; protected set; } = "Token";

        [BlockProperty, Category("002.Meta"), DisplayName("Production state"), Choice("state_choice")]
        public ProductionComponent.EWorkState ProductionStage { get; protected set; } = ProductionComponent.EWorkState.Idle;

        [BlockProperty, Category("002.Meta"), DisplayName("Construction stage"), Choice("stage_choice")]
        public int BuildingStage { get; protected set; } = 0;

        protected Connection done;
        protected Connection failed;

        public ProductionConfig()
        {
            done = AddOutput("done");
            failed = AddOutput("error");
        }

        public override void Init(IScriptContext context)
        {
            base.Init(context);
        }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);

            if (HasFinished)
            {
                r.Set(null, BehaviorTreeFlowResult.Failure);
                return;
            }

            // The stage is forced before any token is completed, so production runs against the
            // requested stage; nothing happens when the owner has no building.
            Building?.TUTORIAL_SetBuildingStage(BuildingStage);


            // Idle leaves production alone; DoneIdle passes true as the crafting flag, and every
            // other state passes false.
            if (ProductionStage != ProductionComponent.EWorkState.Idle)
            {
                bool crafting = ProductionStage == ProductionComponent.EWorkState.DoneIdle;
                ItemsBuilding?.TUTORIAL_CompleteTokenNow(Token?.Id, crafting);
            }

            // Logs the requested stage and token against the actual ones through the tutorial
            // cheat output.
            TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, $"Stage : requested={BuildingStage} actual={Building?.StageIndex}", true);
            TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, "Token : requested=" + Token?.Id + "     actual=" + ItemsBuilding?.WorkToken?.Id, true);

            // ItemsBuilding may be null here, as in the lines around it.
            if (ItemsBuilding != null && ItemsBuilding.PickupQueue.Any())
            {
                System.Text.StringBuilder pickupables = new System.Text.StringBuilder();
                ItemsBuilding?.PickupQueue.ForEach(t => pickupables.Append(t.Id).Append(" "));
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, $"ProductionConfig : pickups=" + pickupables.ToString(), true);
            }
            else
            {
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, $"ProductionConfig : pickups=none", true);
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, $"ProductionConfig : state={ItemsBuilding?.WorkState} end={ItemsBuilding?.WorkEndTime} delay={ItemsBuilding?.WorkEndTime - ServerTime.Now}", true);
            }

            Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
            // Success is judged by the stage alone. With BuildingStage 2, a building now at stage
            // 2 fires done and finishes, and one still at stage 1 fires error and may be retried.
            // A missing building compares null with 2 and also fires error.
            HasFinished = Building?.StageIndex == BuildingStage;
            r.Set(HasFinished ? done : failed, BehaviorTreeFlowResult.Failure);
            if (HasFinished)
            {
                DeregisterEvents();
            }
        }

        protected override void DeregisterEvents()
        {
        }

        protected override void RegisterEvents()
        {
        }
    }
}
