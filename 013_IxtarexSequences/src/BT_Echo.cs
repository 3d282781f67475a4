/*
 * Behaviour-tree action that writes its Text to the script owner's game log and then reports
 * success.
 */
using Ixtarex;

namespace Ixtarex.Sequences
{
	[SequenceBlock("Log", "Behaviour Tree/Actions/Debug")]
	public class BT_Echo : BT_ActionBlock 
    {
		public BT_Echo() 
        {
            DefaultName = "Echo";
            shortDescription = "ECHO";
            Text = "";
		}

        /// <summary>
        /// Hides the inherited display Text. Base-class code still sets the label, while this
        /// property holds the logged message.
        /// </summary>
        [BlockProperty]
        public string Text { get; set; }   
        
        public override void Run(Connection input, IScriptContext context, RunResult result)
		{
            context.GetScriptOwner().GameLog(Text);
            
            result.Set(null, BehaviorTreeFlowResult.Success, true, false);
        }
    }
}
