/*
 * Runs a fixed number of iterations. Run evaluates numberOfLoops once; for each index it writes
 * the index to the "index" result and raises EventTriggered for the "loop" event output, then
 * continues on "out". Init(context) subscribes the script context's handler, which Run relies on
 * when the loop output is linked or public.
 */
using System;
using System.Collections.Generic;

namespace Ixtarex.Sequences
{
    [SequenceBlock("Loop", "Action")]
    class LoopBlock : ActionBlock
    {
        Connection inConnection;
        Connection outConnection;
        Connection loopConnection;
        Connection indexConnection;

        SequenceProperty<int> numberOfLoops;

		public event EventTriggeredEventHandler EventTriggered;

        public LoopBlock()
            : base()
        {
            inConnection = this.AddInput("in");
            outConnection = this.AddOutput("out");
            loopConnection = AddEventOutput("loop");
            indexConnection = this.AddResult("index", typeof(int));
            //Indicates how many times the code in the loop needs to be executed
            numberOfLoops = this.AddProperty<int>("numberOfLoops", true, false);

            this.Text = "Loop";
        }

        public override void Init(IScriptContext context)
        {
            base.Init();
            EventTriggered += context.scriptContext_EventTriggered;
        }

		public override void Run(Connection input, IScriptContext context, RunResult result)
        {
            int n = numberOfLoops.Evaluate(context);
            // With 3 loops, index takes 0, 1 and 2. Zero or a negative count runs no iterations
            // and goes straight to "out".
            for (int i = 0; i < n; ++i)
            {
                indexConnection.SetValue(i, context);

                if (loopConnection.Connected || loopConnection.IsPublic)
                {
                    EventTriggered(this, new EventTriggeredEventArgs(loopConnection, null, new Dictionary<Connection, object>()));
                }
            }

			result.Set(outConnection, BehaviorTreeFlowResult.Undefined, true, fireAndForget: false);
        }
    }
}
