/*
 * Gates a tutorial flow on an outside event that can be cancelled. The first 'in' arms the block
 * and fires onSet. While the context is still in the step, an 'event' input fires onEvent, and a
 * 'cancel' input fires onCancel and latches the block as cancelled. After that latch, later inputs
 * end with no output. Leaving the step also fires onCancel. Init clears both flags so the block
 * can be armed again.
 */
using Ixtarex.Sequences;
using Game.Tutorial;
using Game.Menus.Debug;

namespace Game.Sequence.Tutorial.Flow
{
    [SequenceBlock("WaitOrIgnoreEvent", "Tutorial/Flow")]
    public class CancellableWaitEventBlock : Step
    {
        public Connection EventConnection { get; private set; }
        public Connection CancelConnection { get; private set; }

        public Connection OutOnSet { get; private set; }
        public Connection OutOnEvent { get; private set; }
        public Connection OutOnCancel { get; private set; }

        private bool IsSet = false;
        private bool IsCancelled = false;
        public CancellableWaitEventBlock()
        {
            this.EventConnection = base.AddInput("event");
            this.CancelConnection = base.AddInput("cancel");
            this.OutOnCancel = base.AddEventOutput("onCancel");
            this.OutOnEvent = base.AddEventOutput("onEvent");
            this.OutOnSet = base.AddEventOutput("onSet");
        }
        public override void Init()
        {
            base.Init();
            IsSet = false;
            IsCancelled = false;
        }
        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);
            // Only the first 'in' arms the block; a repeated 'in' falls through to the warning
            // branch further down.
            if (input == this.inConnection && !IsSet)
            {
                IsSet = true;
                Flow.ProgressionTracking__dbg(ProgressionState.Initialized, Sequence, this);
                r.Set(this.OutOnSet, BehaviorTreeFlowResult.Success, true);
                return;
            }
            // Before arming, or once cancelled, every input ends successfully with no output
            // connection, so nothing downstream runs.
            if (IsCancelled || !IsSet)
            {
                r.Set(null, BehaviorTreeFlowResult.Success, true);
                return;
            }
            base.Run(null, context, r);
            // Leaving the step counts as a cancellation and fires onCancel, but unlike the
            // 'cancel' input it does not latch IsCancelled.
            if (!InStep(context))
            {
                Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
                r.Set(this.OutOnCancel, BehaviorTreeFlowResult.Success, true);
                return;
            }
            if (input == this.inConnection)
            {
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Warning, Sequence?.Tutorial + " " + GetType().Name + " triggered input 'in' but block was already set !", true);
                r.Set(this.OutOnSet, BehaviorTreeFlowResult.Success, true);
                return;
            }
            // The latch is set after the output, so this cancel still fires onCancel once, and
            // every later input is stopped by the earlier check.
            if (input == this.CancelConnection)
            {
                Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
                r.Set(this.OutOnCancel, BehaviorTreeFlowResult.Success, true);
                IsCancelled = true;
                return;
            }
            // Not latched, so each further event while armed and in the step fires onEvent again.
            if (input == this.EventConnection)
            {
                Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
                r.Set(this.OutOnEvent, BehaviorTreeFlowResult.Success, true);
                return;
            }
            IsCancelled = false;
        }
    }
}
