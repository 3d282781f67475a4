/*
 * Stores an integer under a name in the player profile's tutorial variables. It continues through
 * "out" in every case, but marks the flow as Failure when there is no profile or SafeAdd returns
 * false.
 */
using Game.Components.PlayerProfile;
using Game.Utils.Extensions;
using Ixtarex.Sequences;
using System.Linq;

namespace Game.Sequence.Tutorial.Tycoon
{
    [SequenceBlock("SetTutoVar", "Tutorial")]
    public class SetTutoVar : TutorialBlock
    {
        Connection inPin, outPin, namePin, valuePin;

        public SetTutoVar()
        {
            inPin = AddInput("in");
            outPin = AddOutput("out");

            namePin = AddParameter("name", typeof(string));
            valuePin = AddParameter("value", typeof(int));
        }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);

            var profile = Sequence.World.GetPlayer();
            var name = namePin.GetValue(context) as string;
            // When nothing is linked to the value pin, 0 is stored and the pin is not read.
            int val = valuePin.Links.Any() ? (int)valuePin.GetValue(context) : 0;
            if(profile != null
                && profile.TutoVars.SafeAdd(name, val))
            {
                r.Set(outPin);
            }
            else
            {
                r.Set(outPin, Ixtarex.Sequences.BehaviorTreeFlowResult.Failure);
            }
        }
    }
}
