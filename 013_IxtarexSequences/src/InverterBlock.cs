/*
 * A behaviour-tree decorator that swaps outcomes. Run passes flow to OutConnection with an
 * Undefined result, and ProcessResult turns Failure into Success and Success into Failure.
 */
namespace Ixtarex.Sequences
{
	[SequenceBlock("Inverter", "Behaviour Tree/Decorator")]
	public class InverterBlock : FlowBlock
	{
		public Connection InConnection { get; private set; }
		public Connection OutConnection { get; private set; }

		public InverterBlock()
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
			if (flowResult == BehaviorTreeFlowResult.Failure)
			{
				return BehaviorTreeFlowResult.Success;
			}
			else if (flowResult == BehaviorTreeFlowResult.Success)
			{
				return BehaviorTreeFlowResult.Failure;
			}

			// Any other result, such as Running or Undefined, is returned unchanged.
			return flowResult;
		}
	}
}
