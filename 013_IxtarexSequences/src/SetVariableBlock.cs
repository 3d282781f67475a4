/*
 * Action block that writes its value input into the variable block linked to its variable input,
 * then continues on out.
 */
using Ixtarex.Util;
using Ixtarex.Logs;
using System;
using System.Linq;

namespace Ixtarex.Sequences
{
    [SequenceBlock("Set variable", "Action")]
    public class SetVariableBlock : ActionBlock
    {
        public SetVariableBlock()
            : base()
        {

            this.InConnection = AddInput("in");
            this.OutConnection = AddOutput("out");
            this.ValueConnection = AddParameter("value", typeof(object));
            this.VariableConnection = AddParameter("variable", typeof(object));
            Text = "Set variable";
        }

        public override void Init()
        {
            base.Init();
        }

        /// <summary>
        /// Empty because the target variable is found through the link on each run.
        /// </summary>
        public override void Init(IScriptContext context)
        {
        }

        public override void Run(Connection input, IScriptContext context, RunResult result)
        {
            // Only the first link on the variable input is used. Any failure here, such as no
            // link, a source that is not a VariableBlock, or an error from Set, is rethrown as a
            // SequenceException with the original as its inner exception.
            Link variableLink = null;
            try
            {
                variableLink = VariableConnection.Links.FirstOrDefault();
                VariableBlock variableBlock = variableLink.Source.Block as VariableBlock;
                variableBlock.Set(context, ValueConnection.GetValue(context));
                
            }
            catch(Exception e)
            {
                throw new SequenceException(this, "A variableBlock must be attached to VariableConnection.", e);
            }
            result.Set(OutConnection, BehaviorTreeFlowResult.Undefined);
        }

        public Connection InConnection
        {
            get; private set;
        }
        public Connection OutConnection
        {
            get; private set;
        }
        public Connection ValueConnection
        {
            get; private set;
        }
        public Connection VariableConnection
        {
            get; private set;
        }
    }
}
