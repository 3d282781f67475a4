/*
 * Sequence block that publishes the tutorial base table name of the progression owner, taken as a
 * SyncTutorialComponent, on its version result and then continues through out. It never waits, so
 * each Run completes at once.
 */
using Game.Data;
using Ixtarex.Sequences;
using Newtonsoft.Json;

namespace Game.Sequence.Tutorial.Util
{
    [SequenceBlock("GetTutoVersion", "Tutorial")]
    public class GetTutoVersion : TutorialBlock
    {
        private Connection inPin;
        private Connection outPin;
        private Connection versionPin;

        public GetTutoVersion()
        {
            inPin = AddInput("in");
            outPin = AddOutput("out");
            versionPin = AddResult("version", typeof(string));
        }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);
            versionPin.SetValue((ProgressionOwner as Game.Tutorial.SyncTutorialComponent).TutorialBaseTableName, context);
            r.Set(outPin, BehaviorTreeFlowResult.Failure, completed: true);
        }
    }

}
