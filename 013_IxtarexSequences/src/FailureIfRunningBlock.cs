/*
 * A behaviour-tree decorator that turns Running into Failure. Run passes flow to OutConnection
 * with an Undefined result, and ProcessResult maps Running to Failure. Any other value it receives
 * is returned unchanged.
 */
namespace Ixtarex.Sequences
{
	[SequenceBlock("FailureIfRunning", "Behaviour Tree/Decorator")]
	public class FailureIfRunningBlock : FlowBlock
	{
		public Connection InConnection { get; private set; }
		public Connection OutConnection { get; private set; }

		public FailureIfRunningBlock()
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
			if (flowResult == BehaviorTreeFlowResult.Running)
			{
				return BehaviorTreeFlowResult.Failure;
			}
			return flowResult;
		}
	}
}
