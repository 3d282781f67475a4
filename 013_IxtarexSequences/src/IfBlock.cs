/*
 * Branches flow on a boolean parameter: Run reads "Bool" and continues on exactly one of the True
 * and False outputs.
 */
using System;

namespace Ixtarex.Sequences
{
    [SequenceBlock("If", "Action")]
    public class IfBlock : ActionBlock
    {
        public Connection InConnection { get; set; }
        public Connection BoolConnection { get; set; }

        public Connection TrueConnection { get; set; }
        public Connection FalseConnection { get; set; }
        
        public IfBlock() :
            base()
        {
            this.InConnection = this.AddInput("In");
            this.BoolConnection = this.AddParameter("Bool", typeof(bool));

            this.TrueConnection = this.AddOutput("True");
            this.FalseConnection = this.AddOutput("False");

            this.Text = "IF";
        }

        public override void Run(Connection input, IScriptContext context, RunResult result)
        {
			// A null value is treated as false and takes the False branch. A non-null value that
			// is not a bool makes the cast throw InvalidCastException.
			bool condition = (bool?)this.BoolConnection.GetValue(context) ?? false;

            if (condition)
            {
                result.Set(TrueConnection, BehaviorTreeFlowResult.Undefined, true, fireAndForget: false);
            }
            else
            {
				result.Set(FalseConnection, BehaviorTreeFlowResult.Undefined, true, fireAndForget: false);
            }
        }
    }
}
