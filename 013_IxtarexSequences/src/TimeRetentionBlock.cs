/*
 * A behaviour-tree decorator that throttles forwarding. Run forwards to OutConnection only when
 * enough owner time has passed; otherwise it reports the last recorded result again. ProcessResult
 * records each result it receives, and that result picks the next retention: success, failure, or
 * the running one for any other state.
 */
namespace Ixtarex.Sequences
{
	[SequenceBlock("TimeRetention", "Behaviour Tree/Decorator")]
	public class TimeRetentionBlock : FlowBlock
	{
		[BlockProperty] public float RetentionOnSuccess_sec { get; set; }
		[BlockProperty] public float RetentionOnFailure_sec { get; set; }
		[BlockProperty] public float RetentionOnRunning_sec { get; set; }

		public Connection InConnection { get; private set; }
		public Connection OutConnection { get; private set; }

		float lastExecution;
		BehaviorTreeFlowResult lastResultState = BehaviorTreeFlowResult.Running;

		public TimeRetentionBlock()
		{
			InConnection = this.AddFlowInput("in");
			OutConnection = this.AddFlowOutput("out");
			// float.MinValue makes the elapsed time enormous, so the first Run always forwards.
			lastExecution = float.MinValue;
			RetentionOnSuccess_sec = 1.0f;
			RetentionOnFailure_sec = 1.0f;
			RetentionOnRunning_sec = 1.0f;
		}

		public override void Init(IScriptContext context)
		{
			base.Init(context);
		}

		public override void Run(Connection input, IScriptContext context, RunResult result)
		{
			float timeInOwner = context.GetScriptOwner().Time;

			float retention = lastResultState == BehaviorTreeFlowResult.Success ? RetentionOnSuccess_sec
				: lastResultState == BehaviorTreeFlowResult.Failure ? RetentionOnFailure_sec
				: RetentionOnRunning_sec;

			// Elapsed owner time is divided by 1000 before the comparison. With a retention of
			// 1.0, a last forward at 3500 and a current time of 5000 gives 1.5, so Run forwards.
			if ((timeInOwner - lastExecution) / 1000 > retention)
			{
				lastExecution = timeInOwner;
				result.Set(OutConnection, BehaviorTreeFlowResult.Undefined, true, fireAndForget: false);
			}
			else
			{
				result.Set(null, lastResultState, true, fireAndForget: false);
			}
		}

		public override BehaviorTreeFlowResult ProcessResult(BehaviorTreeFlowResult flowResult, IScriptContext context)
		{
			lastResultState = flowResult;
			return flowResult;
		}
	}
}
