/*
 * Three tutorial query blocks, each answering one yes/no question and branching to its yes or no
 * output. The questions are whether a chosen menu is open, whether the HUD is in focus, and
 * whether the legal manager forbids personal information. Each block decides within a single run
 * and never stays pending. It then reports itself finished for progression tracking.
 */
using Ixtarex.Sequences;
using Ixtarex.Util;
using Game.Tutorial;
using System.ComponentModel;

namespace Game.Sequence.Tutorial.Util
{
    [SequenceBlock("IsMenuOpen", "Tutorial/Utils")]
    public class IsMenuOpen : UtilBlock
    {
        /// <summary>
        /// Output taken when the chosen menu is open. no is taken otherwise, including when the
        /// answer cannot be obtained.
        /// </summary>
        protected Connection yes;
        protected Connection no;

        /// <summary>
        /// Which menu we want to control
        /// </summary>
        [BlockProperty("UIControl", true, true, "")]
        [DisplayName("01 - Config : UI Menu")]
        [Category("002.Config")]
        [Ixtarex.Util.Choice("menu_types")]
        public MenusTypes MenuControl { get; set; } = MenusTypes.None;

        public IsMenuOpen()
        {
            yes = AddOutput("yes");
            no = AddOutput("no");
        }

        /// <summary>
        /// Label shown for the block, including the chosen menu so instances can be told apart.
        /// </summary>
        public override string Text => "IsMenuOpen : " + MenuControl;

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);

            // Without Utils the menu counts as closed, and the no branch is taken.
            bool isOpen = Utils?.IsMenuOpen(MenuControl) ?? false;

            if (isOpen)
            {
                r.Set(yes, BehaviorTreeFlowResult.Failure, true);
            }
            else
            {
                r.Set(no, BehaviorTreeFlowResult.Failure, true);
            }

            // Tracking is reported after the output is chosen, so both branches finish the same
            // way.
            Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
        }
    }


    [SequenceBlock("IsHudInFocus", "Tutorial/Utils")]
    public class IsHudInFocus : UtilBlock
    {
        protected Connection yes;
        protected Connection no;

        public IsHudInFocus()
        {
            yes = AddOutput("yes");
            no = AddOutput("no");
        }

        public override string Text => "IsHudInFocus";

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);

            // Without Utils the HUD counts as not in focus, and the flow goes to no.
            bool IsInFocus = Utils?.IsHudInFocus() ?? false;


            if (IsInFocus)
            {
                r.Set(yes, BehaviorTreeFlowResult.Failure, true);
            }
            else
            {
                r.Set(no, BehaviorTreeFlowResult.Failure, true);
            }

            Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
        }

    }


    [SequenceBlock("IsChangeNameForbidden", "Tutorial/Utils")]
    public class IsChangeNameForbidden : UtilBlock
    {
        protected Connection yes;
        protected Connection no;

        public IsChangeNameForbidden()
        {
            yes = AddOutput("yes");
            no = AddOutput("no");
        }

        public override string Text => "IsChangeNameForbidden";

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);

            // The legal manager is fetched from the world's global components on each run, so the
            // answer reflects its current setting.
            var legalManager = GameDll.World.GetGlobalComponent<Components.Legal.LegalManagerComponent>();

            // A forbidden result routes to yes and an allowed one routes to no.
            if (legalManager.IsForbiddenPersonalInfomation())
            {
                r.Set(yes, BehaviorTreeFlowResult.Failure, true);
            }
            else
            {
                r.Set(no, BehaviorTreeFlowResult.Failure, true);
            }

            Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
        }
    }
}
