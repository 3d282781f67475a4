/*
 * A behaviour-tree composite. Run hands control to OutConnection with an Undefined result, and
 * ProcessResult passes Failure and Running through while turning every other result, including
 * Success, into Undefined. DefaultResult supplies Success, the opposite of SelectorBlock.
 */
namespace Ixtarex.Sequences
{
	[SequenceBlock("Sequencer", "Behaviour Tree/Composite")]
	public class SequencerBlock : FlowBlock
	{
		public Connection InConnection { get; private set; }
		public Connection OutConnection { get; private set; }

		public SequencerBlock()
		{
			InConnection = this.AddFlowInput("in");
			OutConnection = this.AddFlowOutput("out");
		}

		public override BehaviorTreeFlowResult ProcessResult(BehaviorTreeFlowResult flowResult, IScriptContext context)
		{
			if (flowResult == BehaviorTreeFlowResult.Failure || flowResult == BehaviorTreeFlowResult.Running)
			{
				return flowResult;
			}

			return BehaviorTreeFlowResult.Undefined;
		}

		public override BehaviorTreeFlowResult DefaultResult(IScriptContext context)
		{
			return BehaviorTreeFlowResult.Success;
		}

		public override void Run(Connection input, IScriptContext context, RunResult result)
		{
			result.Set(OutConnection, BehaviorTreeFlowResult.Undefined, true, fireAndForget: false);
		}
	}
}
