/*
 * Adds two float parameters in a camera sequence block and passes control on. The constructor
 * registers one flow input, one flow output, two float parameters and one float result. Run reads
 * both parameters from the script context, writes their sum to the result and marks the out
 * connection successful.
 */
using Ixtarex.Sequences;
using Ixtarex.Engine;

namespace Game.Sequence.Camera
{
    [SequenceBlock("Addition", "Action/Camera")]
    public class Addition : ActionBlock
    {
        #region Members
        protected Connection inConnection;
        protected Connection outConnection;
        protected Connection value1;
        protected Connection value2;
        protected Connection result;

        #endregion

        public Addition()
        {
            Text = "Cam Addition";

            inConnection = AddInput("in");
            outConnection = AddOutput("out");
            value1 = AddParameter("Value1", typeof(float));
            value2 = AddParameter("Value2", typeof(float));
            result = AddResult("Result", typeof(float));
        }

        #region Methods
        public override void Init()
        {
            base.Init();
        }

        public override void Init(IScriptContext context)
        {
        }

        public override void OnStop(IScriptContext context)
        {
            base.OnStop(context);
        }

        /// <summary>
        /// The sum is stored in the context through the result connection, so blocks reading Result
        /// get the value from this run. Example: Value1 2.5 and Value2 1.5 give Result 4.
        /// </summary>
        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            float val = (float)value1.GetValue(context) + (float)value2.GetValue(context);
            result.SetValue(val, context);

            // Flow always continues with Success; there is no failure branch.
            r.Set(outConnection, BehaviorTreeFlowResult.Success);
        }
        #endregion
    }
}
