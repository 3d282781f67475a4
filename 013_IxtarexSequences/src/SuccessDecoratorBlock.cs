/*
 * A behaviour-tree decorator that forces Success. Run hands control to OutConnection with an
 * Undefined result, and ProcessResult ignores whatever result it receives and returns Success.
 */
namespace Ixtarex.Sequences
{
	[SequenceBlock("Success", "Behaviour Tree/Decorator")]
	public class SuccessDecoratorBlock : FlowBlock
	{
		public Connection InConnection { get; private set; }
		public Connection OutConnection { get; private set; }

		public SuccessDecoratorBlock()
		{
			InConnection = this.AddFlowInput("in");
			OutConnection = this.AddFlowOutput("out");
		}

		public override void Run(Connection input, IScriptContext context, RunResult result)
		{
			result.Set(OutConnection, BehaviorTreeFlowResult.Undefined, true, fireAndForget: false);
		}

		public override BehaviorTreeFlowResult ProcessResult(BehaviorTreeFlowResult flowResult, IScriptContext context)
		{
			return BehaviorTreeFlowResult.Success;
		}
	}
}
