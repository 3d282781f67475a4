/*
 * Asks the emote manager to show a tutorial emote on a character, then waits for it to appear and
 * exposes the vehicle's emote bubble anchor as a result. The first run requests the emote and
 * stores the vehicle index it gets back. Later runs poll that vehicle through the traffic
 * component and stay pending until it shows an emote.
 */
using Game.Components.Gameplay.Emotes;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Sequences;

namespace Game.Sequence.Tutorial.Tycoon
{
    [SequenceBlock("ShowEmoteTuto", "Tutorial")]
    public class ShowEmoteTuto : TutorialBlock
    {
        Connection inPin, outPin, emoteIdPin, charIdPin, vehiclePin;
        /// <summary>
        /// -1 means no emote has been requested yet; any other value is the vehicle index used for
        /// polling.
        /// </summary>
        int vehicleIdx = -1;

        public ShowEmoteTuto()
        {
            inPin = AddInput("in");
            outPin = AddOutput("out");
            emoteIdPin = AddParameter("Emote ID", typeof(string));
            charIdPin = AddParameter("Char ID", typeof(string));

            vehiclePin = AddResult("Vehicle", typeof(GameObject));
        }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);

            var emoteId = emoteIdPin.GetValue(context) as string;
            var charId = charIdPin.GetValue(context) as string;
            if (vehicleIdx == -1)
            {
                var emoteMgr = EmoteManagerComponent.SafeLoader.GetInst(Sequence.World);
                if (emoteMgr != null && emoteMgr.TUTO_ShowEmote(emoteId, charId, out vehicleIdx))
                {
                    r.setPending();
                }
                else
                {
                    vehiclePin.SetValue(null, context);
                    r.Set(outPin, Ixtarex.Sequences.BehaviorTreeFlowResult.Failure);
                }
            }
            else
            {
                var traffic = Sequence.World.GetTraffic();
                var vehicle = traffic?.GetVehicle(vehicleIdx);
                // A vehicle that cannot be found yet, or is not yet showing an emote, keeps the
                // block pending.
                if (vehicle == null || !vehicle.HasEmote)
                {
                    r.setPending();
                }
                else if (vehicle.IsAutoEmoteEnabled || vehicle.Emote.Data.Id != emoteId)
                {
                    // A different emote on the vehicle, or automatic emotes being enabled, counts
                    // as failure, and the anchor result is cleared.
                    vehiclePin.SetValue(null, context);
                    r.Set(outPin, Ixtarex.Sequences.BehaviorTreeFlowResult.Failure);
                }
                else
                {
                    vehiclePin.SetValue(vehicle.EmoteBubbleAnchor, context);
                    r.Set(outPin);
                }
            }
        }
    }
}
