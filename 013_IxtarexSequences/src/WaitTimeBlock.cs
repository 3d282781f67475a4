/*
 * Holds the flow for the number of seconds in the time property. Each Run adds the context's
 * DeltaTime to an elapsed counter kept in a fiber-scoped variable and reports pending until the
 * counter exceeds the time. It then resets the counter to zero and continues through "out".
 */
using Ixtarex.Engine;

namespace Ixtarex.Sequences
{
    [SequenceBlockAttribute("Wait time", "Action")]
    public class WaitTimeBlock : ActionBlock
    {
        SequenceProperty<float> timeProperty;

        public WaitTimeBlock()
        {
            InConnection = AddInput("in");
            OutConnection = AddEventOutput("out");
            timeProperty = AddProperty<float>("time", true);
            Text = "Wait";
        }

        public override void Init()
        {
            base.Init();
        }

        public override void Run(Connection input, IScriptContext context, RunResult result)
        {
            float timeElapsed = GetTimeElapsed(context);
            // The += updates the local before the comparison below, so the new total is both
            // stored and tested.
            SetTimeElapsed(context, timeElapsed += context.DeltaTime);
            float time = timeProperty.Evaluate(context);

            // Strictly greater: with time 1.0 and DeltaTime 0.4 the totals are 0.4, 0.8, then 1.2,
            // so the output fires on the third run.
            if (timeElapsed > time)
            {
                // The counter restarts at zero instead of keeping the 0.2 overshoot, so the next
                // wait starts fresh.
                SetTimeElapsed(context, 0);
                result.Set(OutConnection);
            }
            else
            {
                // Pending keeps this block active, so Run is called again on a later update.
                result.setPending();
            }
        }

        private float GetTimeElapsed(IScriptContext context)
        {
            object storedTime = context.GetVariable(timeElapsedVarName, VariableContext.Fiber);
            if (storedTime == null)
            {
                // A missing variable is created as 0 and read again; the second read finds it, so
                // the recursion stops after one level.
                SetTimeElapsed(context, 0);
                storedTime = GetTimeElapsed(context);
            }
            return (float)storedTime;
        }

        private void SetTimeElapsed(IScriptContext context, float timeElapsed)
        {
            context.SetVariable(timeElapsedVarName, timeElapsed, VariableContext.Fiber);
        }

        private string timeElapsedVarName
        {
            // Adding the block's Id gives each wait block its own counter, and the fiber scope
            // separates concurrent fibers running the same block.
            get { return "_waitBlock_timeElapsed" + SerialHints.Id; }
        }

        public Connection InConnection { get; private set; }
        public Connection OutConnection { get; private set; }
    }

}
