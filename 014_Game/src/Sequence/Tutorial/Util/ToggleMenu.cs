/*
 * Tutorial block that toggles the menu chosen in MenuControl through Utils, passing the block's
 * owner, and then continues with Success through its out connection. It completes within one run.
 * When Utils is absent, nothing is toggled but the flow still moves on.
 */
using Game.Menus;
using Game.Menus.Debug;
using Game.Utils.Extensions;

using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Sequences;
using Ixtarex.Util;

using Game.Tutorial;
using System.ComponentModel;

namespace Game.Sequence.Tutorial.Util
{
    [SequenceBlock("ToggleMenu", "Tutorial/Utils")]
    public class ToggleMenu : UtilBlock
    {
        /// <summary>
        /// Which menu we want to control
        /// </summary>
        [BlockProperty("UIControl", true, true, "")]
        [DisplayName("01 - Config : UI Menu")]
        [Category("002.Config")]
        [Ixtarex.Util.Choice("menu_types")]
        public MenusTypes MenuControl { get; set; } = MenusTypes.None;
        
        /// <summary>
        /// The label includes the chosen menu so instances of the block can be told apart.
        /// </summary>
        public override string Text => "Toggle : " + MenuControl;

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);
            // Progression is marked finished before the toggle is requested, so tracking is
            // recorded even if the toggle throws.
            Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);

            // A null Utils skips the toggle without stopping the flow.
            Utils?.ToggleMenu(MenuControl, Owner);

            r.Set(outConnection, BehaviorTreeFlowResult.Success, true);
        }
    }
}
