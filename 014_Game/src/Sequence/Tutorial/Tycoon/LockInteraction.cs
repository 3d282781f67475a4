/*
 * Locks or unlocks player interaction through one static flag on the interactable component,
 * chosen by which input fired, and continues through "out" in every case. Stopping the sequence
 * clears the flag, whichever input fired last.
 */
using Game.Components.Gameplay.Utils;
using Ixtarex.Sequences;

namespace Game.Sequence.Tutorial.Tycoon
{
    [SequenceBlock("LockInteraction", "Tutorial")]
    public class LockInteraction : TutorialBlock
    {
        Connection inLockPin, inUnlockPin, outPin;

        public LockInteraction()
        {
            inLockPin = AddInput("lock");
            inUnlockPin = AddInput("unlock");
            outPin = AddOutput("out");
        }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);

            // Any input other than the two pins changes nothing and just passes the flow through.
            if (input == inLockPin)
            {
                InteractableComponent.InteractionLocked = true;
            }
            else if (input == inUnlockPin)
            {
                InteractableComponent.InteractionLocked = false;
            }

            r.Set(outPin);
        }

        public override void OnStop(IScriptContext context)
        {
            InteractableComponent.InteractionLocked = false;
        }
    }
}
