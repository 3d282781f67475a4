/*
 * Action block that asks the script owner's state machine to switch to a named state, then passes
 * flow to its output. If the owner or its state machine is absent, no switch happens, but flow
 * still continues.
 */
using System;

namespace Ixtarex.Sequences
{
    [SequenceBlock("Change state", "Action")]
    public class ChangeStateBlock : ActionBlock
    {
        public ChangeStateBlock()
        {
            StateConnection = AddParameter("state", typeof(string), false);

            InConnection = AddInput("in");
            OutConnection = AddOutput("out");

            Text = "ChangeState";
        }

        public override void Init()
        {
            base.Init();
        }

        public override void Run(Connection input, IScriptContext context, RunResult result)
        {
            if (context.GetScriptOwner()!=null && context.GetScriptOwner().GetStateMachine() != null)
            {
                // A wired or public "state" parameter takes precedence over the State property;
                // its value is cast to string, so a non-string value would throw here.
                string param = (this.StateConnection.Connected || this.StateConnection.IsPublic) ? (string)this.StateConnection.GetValue(context) : State;
                context.GetScriptOwner().GetStateMachine().ChangeState(param);
            }

            result.Set(OutConnection, BehaviorTreeFlowResult.Undefined, true);
        }


        public Connection StateConnection
        {
            get;
            private set;
        }
        public Connection InConnection
        {
            get;
            private set;
        }
        public Connection OutConnection
        {
            get;
            private set;
        }

        [BlockProperty()]
        public String State
        {
            get;
            set;
        }
    }
}
