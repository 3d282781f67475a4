/*
 * Turns a tutorial highlight on or off through the on and off inputs. The target is either a UI
 * menu control, when MenuControl is non-zero, or a game object found by name. A UI control may not
 * be registered yet with the owner's BuildingInteractionEventsComponent. In that case the block
 * subscribes to register and deregister events, starts a timer, and stays pending across runs.
 * isControlAvailable records the outcome: a result once the control appears, cancellation on
 * timeout or deregistration. Once the outcome is known, the handlers are detached and the
 * highlight is applied, and the block fires onEnabled or onDisabled. A scene load also switches
 * the highlight off.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Sequences;
using Ixtarex.Util;
using Game.Components.Graphics;
using Game.Menus.Debug;
using Game.Tutorial;
using Game.Tutorial.Menu;
using Game.Utils.Extensions;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Game.Sequence.Tutorial.Util
{
    [SequenceBlock("Highlight", "Tutorial/Utils")]
    public class Highlight : UtilBlockWithMeta
    {
        #region Inputs
        /// <summary>
        /// Optional int parameter. When it has a value, its string form replaces
        /// UI_Highlight_Target as the element passed to Utils.Highlight.
        /// </summary>
        protected Connection indexOfElement;
        protected Connection on;
        protected Connection off;
        #endregion

        #region Inputs - in Connections
        /// <summary>
        /// Name searched for among leaf objects when highlighting a game object. If it is empty,
        /// the owner itself is highlighted.
        /// </summary>
        [BlockProperty]
        [DisplayName("Highlight Target")]
        [Category("002.Config")]
        public string TargetName
        {
            get;
            set;
        }

        /// <summary>
        /// Object path used as the root of the TargetName search.
        /// </summary>
        [BlockProperty]
        [DisplayName("Highlight Target")]
        [Category("002.Config")]
        public string TargetPath
        {
            get;
            set;
        }

        /// <summary>
        /// Selects the mode. A MenuControl whose numeric value is 0 means game-object highlighting,
        /// and any other value means a UI control.
        /// </summary>
        private bool IsUiHighlight => (int)MenuControl != 0;

        private string HighligthTarget => IsUiHighlight ? MenuControl.ToString() : "GameObject";

        private string HighligthFilter => IsUiHighlight ? TokenName : string.Empty;

        public override string Text => "Highlight : " + HighligthTarget + " " + HighligthFilter;

        /// <summary>
        /// Init sets this to MenuControl when its connection is not wired. Run aborts with Failure
        /// whenever the evaluated value differs from MenuControl, so a wired InputType acts as a
        /// gate.
        /// </summary>
        public SequenceProperty<MenusTypes> InputType;

        [BlockProperty("UIControl", true, true, "If Highlighting a menu item, the id of the menu item to Highlight")]
        [DisplayName("01 - Config : UI Control")]
        [Category("002.Config")]
        [Ixtarex.Util.Choice("menu_types")]
        public MenusTypes MenuControl { get; set; } = MenusTypes.None;

        private bool IsBuildingValid => !string.IsNullOrWhiteSpace(BuildingName) && BuildingName != "Building";
        private bool IsTokenValid => !string.IsNullOrWhiteSpace(TokenName) && TokenName != "Token";
        /// <summary>
        /// TokenName takes precedence over BuildingName. A blank value or the placeholders "Token"
        /// and "Building" count as unset, and a non-UI highlight always gets an empty string.
        /// Example: TokenName "Token" with BuildingName "Garage" gives "Garage".
        /// </summary>
        private string UI_Highlight_Target => IsUiHighlight && (IsTokenValid || IsBuildingValid) ? 
            IsTokenValid ? TokenName : BuildingName : string.Empty;
        #endregion

        #region Outputs
        protected Connection OutOnEnabled;
        protected Connection OutOnDisabled;
        #endregion

        #region Private members
        /// <summary>
        /// Cached after the first resolution. Later runs reuse the same object without searching
        /// again.
        /// </summary>
        private GameObject Target = null;

        /// <summary>
        /// Exists only while waiting for a UI control to register. Its Tick cancels the wait.
        /// </summary>
        private Ixtarex.Engine.UI.Flash.Display.Timer timeout = null;

        /// <summary>
        /// Holds the outcome of the current wait. It is set to null after each completed run, so
        /// the next run starts a fresh wait.
        /// </summary>
        private TaskCompletionSource<bool> isControlAvailable = new TaskCompletionSource<bool>();
        /// <summary>
        /// True while the timer and interaction event handlers are attached to this block.
        /// </summary>
        private bool registered = false;
        #endregion

        public Highlight()
        {
            // The generic in and out pins are replaced by the on and off inputs and by the two
            // event outputs.
            RemoveConnection(inConnection);
            RemoveConnection(outConnection);
            on = AddInput("on");
            off = AddInput("off");

            indexOfElement = AddParameter("index", typeof(int), false);
            InputType = this.AddProperty<MenusTypes>("InputType", true, true, "", -1);
            OutOnDisabled = this.AddEventOutput("onDisabled");
            OutOnEnabled = this.AddEventOutput("onEnabled");
        }

        public override void Init(IScriptContext context)
        {
            base.Init(context);

            // Comparing with != true covers both a missing connection and an unconnected one.
            if (InputType.Connection?.Connected != true)
            {
                InputType.ImmediateValue = MenuControl;
                InputType.UseConnection = false;
            }

            if (Owner != null && Owner.World != null)
            {
                // Paired with the unsubscription in OnStop, so the handler does not outlive the
                // block.
                Owner.World.LoadingScene += OnSceneLoading;
            }
        }

        public void OnSceneLoading(object sender, World.LoadingEventArgs e)
        {
            // Goes through the off path with no index parameter, so a UI highlight is cleared on
            // UI_Highlight_Target.
            Highlight_GameObjectOrUI(false);
        }

        public override void OnStop(IScriptContext context)
        {
            if (Owner != null && Owner.World != null)
            {
                Owner.World.LoadingScene -= OnSceneLoading;
            }

            base.OnStop(context);
        }

        private void ResolveTarget()
        {
            if (Target == null)
            {
                if (!string.IsNullOrEmpty(TargetName))
                {
                    // Falls back to the world root when TargetPath finds no object.
                    var searchRoot = Owner.World.Root.FindObject(TargetPath) ?? Owner.World.Root;
                    var finds = searchRoot.FindObjectsByName(TargetName, GameExt.FindDirection.Leaf);
                    // Takes the first active match. Inactive objects with the same name are
                    // ignored.
                    Target = finds.FirstOrDefault(go => go.Active);
                }

                // With no name or no active match, the highlight falls back to the owner.
                if (Target == null)
                    Target = Owner;
            }
        }

        private void Highlight_GameObjectOrUI(bool enable, string inputParam = "")
        {
            // Without Utils nothing happens in either mode, including the log line.
            if (Utils != null)
            {
                if ((int)MenuControl != 0)
                {
                    TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, "Hightlight " + enable + " : UI element " + HighligthTarget + " target "+ UI_Highlight_Target);
                    if (inputParam != "")
                    {
                        Utils.Highlight(MenuControl, inputParam, enable);
                    }
                    else
                    {
                        Utils.Highlight(MenuControl, UI_Highlight_Target, enable);
                    }
                }
                else
                {
                    ResolveTarget();
                    TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, "Hightlight "+enable+" : " + (Target?.ToString() ?? "null : ERROR target not found !"));
                    // A game-object highlight is a visual filter toggled on the target's
                    // visual-state owner. If that owner is missing, the call is skipped.
                    Target?.GetVisualStateOwner()?.ChangeVisualFilter(VisualStateOwnerComponent.VisualFilter.TutorialHighlight, enable);
                }
            }
        }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);

            // InputType is evaluated on every run, so a connected input can gate each trigger
            // separately.
            if (MenuControl != InputType.Evaluate(context))
            {
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, "Hightlight : InputType ("+ InputType.Evaluate(context) + ") different from MenuControl ("+ MenuControl + "). Abort.");
                Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
                r.Set(null, BehaviorTreeFlowResult.Failure, true);
                return;
            }
            
            Connection c = null;

            BuildingInteractionEventsComponent interactions =
                Owner.GetComponent<BuildingInteractionEventsComponent>();

            // True on the first run and on the first run after a completed one, since both reset
            // or never set the wait. Runs made while a wait is in progress take the branch below
            // instead.
            if (!registered || isControlAvailable == null)
            {
                isControlAvailable = new TaskCompletionSource<bool>();

                if (IsUiHighlight && input == on)
                {
                    // Only the on input asks for the control to be made visible, and it does so
                    // before registration is checked.
                    Utils.TryMakeVisible(MenuControl, UI_Highlight_Target);
                }
                // The block waits only when the interactions component exists and the control is
                // not yet registered. Without the component, the control is treated as available
                // at once.
                if (interactions != null && IsUiHighlight && !interactions.IsControlRegistered(MenuControl))
                {
                    interactions.ControlRegistered += Interactions_ControlRegistered;
                    interactions.ControlDeregistered += Interactions_ControlDeregistered;
                    registered = true;
                    // The timer's Tick cancels the wait, which limits how long the block can stay
                    // pending.
                    timeout = new Ixtarex.Engine.UI.Flash.Display.Timer(50);
                    timeout.Tick += Timeout_Tick;
                    Flow.ProgressionTracking__dbg(ProgressionState.Pending, Sequence, this);
                    r.setPending();
                    return;
                }
                else
                {
                    TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, "Hightlight : Control " + HighligthTarget + " is available for highlight.");
                    isControlAvailable.SetResult(true);
                }
            }
            else if (!isControlAvailable.Task.IsCompleted)
            {
                // A re-run while the control is still awaited stays pending without touching the
                // handlers.
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Verbose, "Hightlight : Waiting on Control " + HighligthTarget + " to be available.");
                Flow.ProgressionTracking__dbg(ProgressionState.Pending, Sequence, this);
                r.setPending();
                return;
            }

            // Reached once the wait has an outcome. The timer and events are detached before
            // acting, so no further ticks or registration events reach this block.
            if (registered)
            {
                if (timeout != null)
                {
                    timeout.Tick -= new System.EventHandler(Timeout_Tick);
                    timeout.Stop();
                    timeout = null;
                }
                if (interactions != null)
                {
                    interactions.ControlRegistered -= Interactions_ControlRegistered;
                    interactions.ControlDeregistered -= Interactions_ControlDeregistered;
                }
                registered = false;
            }

            // On timeout or deregistration, the block ends with no output and no change to the
            // highlight.
            if (isControlAvailable.Task.IsCanceled|| isControlAvailable.Task.IsFaulted)
            {
                Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
                isControlAvailable = null;
                r.Set(null, BehaviorTreeFlowResult.Failure, true);
            }
            else
            {
                // A value here becomes the UI element filter, for example index 2 gives "2". In
                // game-object mode it is ignored.
                object paramIndex = indexOfElement.GetValue(context);
                if (input == on)
                {
                    if (paramIndex != null)
                        Highlight_GameObjectOrUI(true, paramIndex.ToString());
                    else
                        Highlight_GameObjectOrUI(true);

                    c = OutOnEnabled;
                }
                if (input == off)
                {
                    if (paramIndex != null)
                        Highlight_GameObjectOrUI(false, paramIndex.ToString());
                    else
                        Highlight_GameObjectOrUI(false);
                    c = OutOnDisabled;
                }
                
       
                Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
                isControlAvailable = null;
                // c stays null if the input was neither on nor off.
                r.Set(c, BehaviorTreeFlowResult.Failure, true);
            }

        }

        private void Timeout_Tick(object sender, System.EventArgs e)
        {
            TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Error, "Hightlight : Cancel control for " + MenuControl + ". Not found timeout.");
            // TrySetCanceled does nothing if the wait already has an outcome, so a late tick
            // cannot throw.
            isControlAvailable.TrySetCanceled();
        }

        private void Interactions_ControlDeregistered(object sender, BuildingInteractionEventsComponent.MenuControlArgs e)
        {
            TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Verbose, "Hightlight : UNregistering Control " + e.ControlType);
            if (e.ControlType == MenuControl)
            {
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, "Hightlight : Cancel control for " + MenuControl);
                // Only the configured control cancels the wait. Deregistration of other controls
                // is just logged.
                isControlAvailable.TrySetCanceled();
            }
        }

        private void Interactions_ControlRegistered(object sender, BuildingInteractionEventsComponent.MenuControlArgs e)
        {
            TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Verbose, "Hightlight : Registering Control " + e.ControlType);
            if (e.ControlType == MenuControl)
            {
            
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, "Hightlight : Control " + MenuControl +" is available for highlight.");
                // The next run sees the completed task and goes on to apply the highlight.
                isControlAvailable.TrySetResult(true);
            }
        }
    }
}
