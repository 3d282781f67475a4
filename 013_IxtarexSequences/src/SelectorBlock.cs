/*
 * A behaviour-tree composite. Run hands control to OutConnection with an Undefined result,
 * ProcessResult passes Success and Running through and turns every other result into Undefined,
 * and DefaultResult supplies Failure. SequencerBlock mirrors this with Failure and Success
 * swapped.
 */
namespace Ixtarex.Sequences
{
	[SequenceBlock("Selector", "Behaviour Tree/Composite")]
	public class SelectorBlock : FlowBlock
	{
		public Connection InConnection { get; private set; }
		public Connection OutConnection { get; private set; }

		public SelectorBlock()
		{
			InConnection = this.AddFlowInput("in");
			OutConnection = this.AddFlowOutput("out");
		}

		public override BehaviorTreeFlowResult ProcessResult(BehaviorTreeFlowResult flowResult, IScriptContext context)
		{
			if (flowResult == BehaviorTreeFlowResult.Success || flowResult == BehaviorTreeFlowResult.Running)
			{
				return flowResult;
			}

			return BehaviorTreeFlowResult.Undefined;
		}

		public override BehaviorTreeFlowResult DefaultResult(IScriptContext context)
		{
			return BehaviorTreeFlowResult.Failure;
		}

		public override void Run(Connection input, IScriptContext context, RunResult result)
		{
			result.Set(OutConnection, BehaviorTreeFlowResult.Undefined, true, fireAndForget: false);
		}
	}
}
