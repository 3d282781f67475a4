/*
 * Shows all traffic or hides it according to two boolean parameters, then continues through "out"
 * in every case, even when the world has no traffic component.
 */
using Game.Components.Map;
using Game.Utils.Extensions;
using Ixtarex.Sequences;

namespace Game.Sequence.Tutorial.Tycoon
{
    [SequenceBlock("ToggleTraffic", "Tutorial")]
    public class ToggleTraffic : TutorialBlock
    {
        Connection inPin, outPin, viewPin, hidePin;

        public ToggleTraffic()
        {
            inPin = AddInput("in");
            outPin = AddOutput("out");
            viewPin = AddParameter("enable", typeof(bool));
            hidePin = AddParameter("onlyHide", typeof(bool));
        }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);
            var traffic = Sequence.World.GetTraffic();
            bool show = (bool)viewPin.GetValue(context);
            bool onlyHide = (bool)hidePin.GetValue(context);

            if (traffic != null)
            {
                if (show)
                {
                    traffic.ShowAll();
                }
                else
                {
                    // onlyHide chooses between hiding vehicles and despawning them; it is ignored
                    // when enable is true.
                    traffic.HideAll(onlyHide ? TrafficComponent.EHideType.HideVehicles : TrafficComponent.EHideType.DespawnVehicles);
                }
            }

            r.Set(outPin);
        }
    }
}
