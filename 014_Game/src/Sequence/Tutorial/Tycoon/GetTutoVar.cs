/*
 * Reads a named integer from the player profile's tutorial variables and writes it to the "value"
 * result, continuing through "out" on both paths.
 */
using Game.Components.PlayerProfile;
using Game.Utils.Extensions;
using Ixtarex.Sequences;

namespace Game.Sequence.Tutorial.Tycoon
{
    [SequenceBlock("GetTutoVar", "Tutorial")]
    public class GetTutoVar : TutorialBlock
    {
        Connection inPin, outPin, namePin, valuePin;

        public GetTutoVar()
        {
            inPin = AddInput("in");
            outPin = AddOutput("out");

            namePin = AddParameter("name", typeof(string));
            valuePin = AddResult("value", typeof(int));
        }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);

            var profile = Sequence.World.GetPlayer();
            var name = namePin.GetValue(context) as string;
            // A missing profile and an unknown name both yield 0 and mark the flow as Failure, so
            // later blocks still read a defined value.
            if (profile != null
                && profile.TutoVars.SafeTryGet(name, out var val))
            {
                valuePin.SetValue(val, context);
                r.Set(outPin);
            }
            else
            {
                valuePin.SetValue(0, context);
                r.Set(outPin, Ixtarex.Sequences.BehaviorTreeFlowResult.Failure);
            }
        }
    }
}
