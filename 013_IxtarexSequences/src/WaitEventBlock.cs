/*
 * A one-shot latch. A signal on "set" arms it and ends that flow. The first later signal on
 * "event" continues through "out", and further events are swallowed until "set" arms it again.
 * Example: set, event, event gives one "out". The flags live on the block, so they are shared
 * across every context that runs it.
 */
using Ixtarex.Engine;

namespace Ixtarex.Sequences
{
    [SequenceBlockAttribute("Wait event", "Action")]
    public class WaitEventBlock : ActionBlock
    {
        public WaitEventBlock()
        {
            SetConnection = AddInput("set");
            EventConnection = AddInput("event");
            OutConnection = AddEventOutput("out");

            Text = "WaitEvent";
        }

        private bool IsSet;
        private bool HasTriggered;

        public override void Run(Connection input, IScriptContext context, RunResult result)
        {
            if (input == SetConnection)
            {
                // Re-arming clears HasTriggered, so each "set" allows exactly one more "out".
                IsSet = true;
                HasTriggered = false;
                result.Set(null);
            }
            // Inputs other than set and event leave result untouched.
            if (input == EventConnection)
            {
                if (IsSet && !HasTriggered)
                {
                    HasTriggered = true;
                    result.Set(OutConnection);
                }
                else
                    result.Set(null);
            }
        }
        
        public Connection SetConnection { get; private set; }
        public Connection EventConnection { get; private set; }

        public Connection OutConnection { get; private set; }

    }
}
