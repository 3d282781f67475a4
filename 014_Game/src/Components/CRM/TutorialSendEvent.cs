/*
 * Sequence action block that records a "tutorial_interaction" analytics event through DDNA for the
 * tutorial step running the sequence, tagged with EventValue. A missing step or tutorial only logs
 * a warning.
 */
using System;
using System.Linq;
using Game.Tutorial;
using Game.Data.Tutorial;
using Ixtarex;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Game.Components.PlayerProfile;
using Game.Utils.Extensions;

namespace Game.Components.CRM
{
    [SequenceBlock("Send Tutorial Event", "Action/DeltaDNA")]
    class TutorialSendEvent : ActionBlock
    {
        /// <summary>
        /// Becomes the tutorial_action parameter with a "Running-" prefix, e.g. "OpenShop" gives
        /// "Running-OpenShop".
        /// </summary>
        [BlockProperty()]
        public string EventValue { get; set; } = string.Empty;
        
        protected Connection inConnection;
        protected Connection outConnection;

        /// <summary>
        /// Ports named "in" and "out"; Run reports its result on outConnection.
        /// </summary>
        public TutorialSendEvent()
        {
            Text = "Send Tutorial Event";

            inConnection = AddInput("in");
            outConnection = AddOutput("out");
        }

        public override void Init(IScriptContext context)
        {

        }

        public override void OnStop(IScriptContext context)
        {
            base.OnStop(context);
        }

        /// <summary>
        /// The out connection is always set to Success, even when no event is sent, so the sequence
        /// never stalls on a missing step or an unknown tutorial id.
        /// </summary>
        public override void Run(Connection input, IScriptContext context, RunResult result)
        {
            // Only a TutorialGameStep owner supplies the tutorial id; any other owner just logs a
            // warning.
            var ctx = context.GetScriptOwner() as TutorialGameStep;
            if (ctx != null)
            {
                var gameObject = context.GetScriptOwner().GetGameObject() as GameObject;
                var tutorialId = ctx.Tutorial;
                // The first table entry whose TutorialID equals the step's tutorial; its index is
                // sent with the event.
                var tutorial = Tutorials.Table.Where( t => t.TutorialID == tutorialId).FirstOrDefault();

                if (tutorial != null) {
                    var playerProfileComponent = GameApplication.Instance.World.GetPlayerProfile();

                    // The parameters also carry the player's progress and the tutorial save points
                    // name.
                    var metricEvent = new GameEvent("tutorial_interaction")
                        .AddPlayerProgress(playerProfileComponent)
                        .AddParam("tutorial_action", "Running-" + EventValue)
                        .AddParam("tutorial_step", tutorialId)
                        .AddParam("tutorialSavepoints", Tutorials_Base.SavePointsName)
                        .AddParam("tutorial_index", tutorial?.TutorialIndex);

                    // If no DDNA instance exists, the null-conditional call records nothing and
                    // raises no error.
                    Singleton<DDNA>.Instance?.RecordEvent(metricEvent);
                }
                else {
                    Log.Warning("No tutorial of given id");
                }
            }
            else {
				Log.Warning("No context for tutorial");
            }

            result.Set(outConnection, BehaviorTreeFlowResult.Success);
        }
    }
}
