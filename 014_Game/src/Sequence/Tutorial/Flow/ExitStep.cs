/*
 * Final step of a tutorial flow: it marks the step finished for tracking and asks the flow to exit
 * the named step for the script owner's game object. It then marks itself and its sequence
 * completed and continues through "done".
 */
using System.Collections.Generic;
using System.Linq;

using Ixtarex.Engine;
using Ixtarex.Sequences;
using Ixtarex.Util;
using Game.Components;
using Game.Menus.Debug;
using Game.Tutorial;
using Game.Data.Tutorial;

namespace Game.Sequence.Tutorial.Flow
{
    [SequenceBlockAttribute("ExitStep", CategoryPath)]
    public class ExitStep : Step
    {
        protected Connection completed;

        /// <summary>
        /// Editor choice list of tutorial event ids, mapped id to id; ToDictionary throws if two
        /// entries share an id.
        /// </summary>
        private Dictionary<string, object> tutorial_rewards_choice =>
            Data.Tutorial.Events.Table.ToDictionary(e => e.Id, e => e.Id as object);
        [BlockProperty]
        [Choice("tutorial_rewards_choice")]
        public string Reward { get; set; } = string.Empty;

        public ExitStep()
            : base()
        {
            completed = AddOutput("done");
        }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            // The base step runs with a null input; it still fills a blank Name from the tutorial
            // and reports step errors before the exit.
            base.Run(null, context, r);

            this.Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
            this.Flow.ExitStep(context?.GetScriptOwner()?.GetGameObject(), Name.Evaluate(context));
            Completed = true;
            r.Set(completed, BehaviorTreeFlowResult.Success);
            Sequence.SequenceCompleted = true;
        }
    }
}
