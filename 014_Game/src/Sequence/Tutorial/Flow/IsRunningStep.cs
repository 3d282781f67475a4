/*
 * Two query blocks for tutorial flows; each branches to 'yes' or 'no' and also writes the answer
 * to a bool result. IsInStep asks whether the context is currently in the step. IsStepCompleted
 * asks the flow whether the step named by Name is completed. Both report progression as finished
 * on either branch and ignore which input triggered them.
 */
using Game.Data.Tutorial;
using Game.Tutorial;
using Ixtarex.Sequences;

namespace Game.Sequence.Tutorial.Flow
{
    [SequenceBlock("IsRunning", "Tutorial/Flow")]
    public class IsInStep : Step
    {
        #region init
        protected Connection yes;
        protected Connection no;
        protected Connection result;

        public IsInStep()
        {
            this.yes = this.AddOutput("yes");
            this.no = this.AddOutput("no");
            // The 'running' result mirrors the chosen branch, for blocks that read a value instead
            // of following a path.
            this.result = this.AddResult("running", typeof(bool));
        }
        #endregion init
        #region run

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(null, context, r);
            // The input passed to Run is ignored; each call re-evaluates InStep for the current
            // context.
            if (InStep(context))
            {
                Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
                this.result?.SetValue(true, context);
                r.Set(this.yes, BehaviorTreeFlowResult.Success, true);
                return;
            }
            Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
            this.result?.SetValue(false, context);
            r.Set(this.no, BehaviorTreeFlowResult.Success, true);
        }
        #endregion run
    }

    [SequenceBlock("IsCompleted", "Tutorial/Flow")]
    public class IsStepCompleted : Step
    {
        #region init
        protected Connection yes;
        protected Connection no;
        protected Connection result;

        public IsStepCompleted()
        {
            this.yes = this.AddOutput("yes");
            this.no = this.AddOutput("no");
            this.result = this.AddResult("completed", typeof(bool));
        }
        #endregion init
        #region run

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(null, context, r);
            // Completion is looked up by the evaluated Name, not by the context's current step.
            if (this.Flow.IsCompleted(Name.Evaluate(context)))
            {
                Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
                this.result?.SetValue(true, context);
                r.Set(this.yes, BehaviorTreeFlowResult.Success, true);
                return;
            }
            Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
            this.result?.SetValue(false, context);
            r.Set(this.no, BehaviorTreeFlowResult.Success, true);
        }
        #endregion run
    }
}
