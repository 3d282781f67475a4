/*
 * Branches a tutorial on the state of the active event. Pending, InProgress, CoolOff and Completed
 * each have their own output pin, and every other value goes to "None". Without an active event it
 * logs an error and leaves with no pin. The block only reads state and stores no results.
 */
using Ixtarex.Sequences;

using Game.Menus.Debug;
using Game.Utils;
using Game.Data;
using Game.Tutorial;
using Game.Components.PlayerProfile;
using Ixtarex.Engine;
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;


namespace Game.Sequence.Tutorial.Event
{
    [SequenceBlockAttribute("EventState", CategoryPath)]
    public class MiniGameEventState : EventBlock
    {
        protected Connection outpin;
        /// <summary>
        /// Run picks exactly one of these state pins; it does not route through outpin.
        /// </summary>
        protected Connection None, Pending, InProgress,CoolOff, Completed;

        public MiniGameEventState()
        {
            outpin = AddOutput("out");
            None = AddOutput("None");
            Pending = AddOutput("Pending");
            InProgress = AddOutput("InProgress");
            CoolOff = AddOutput("CoolOff");
            Completed = AddOutput("Completed");
        }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);

            if (EventManager?.ActiveEvent == null)
            {
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Error,
                    "Tutorial " + this.Sequence.Tutorial + ", block=" + this.GetType().Name + 
                    " : Cannot find a Event to execute block instruction !");
                r.Set((Connection)null, BehaviorTreeFlowResult.Failure);
                return;
            }

            // The state is read on every run, so the same block can take a different pin each time
            // the event's state changes.
            switch (EventManager.ActiveEvent.State)
            {
                case EventComponent.EEventState.Pending:
                    r.Set(Pending, BehaviorTreeFlowResult.Failure);
                    break;
                case EventComponent.EEventState.InProgress:
                    r.Set(InProgress, BehaviorTreeFlowResult.Failure);
                    break;
                case EventComponent.EEventState.CoolOff:
                    r.Set(CoolOff, BehaviorTreeFlowResult.Failure);
                    break;
                case EventComponent.EEventState.Completed:
                    r.Set(Completed, BehaviorTreeFlowResult.Failure);
                    break;
                // None, the combined None | Pending value and any state not listed above all fall
                // to the "None" pin, so a new enum member lands there until it gets its own case.
                case EventComponent.EEventState.None:
                case EventComponent.EEventState.None | EventComponent.EEventState.Pending:
                default:
                    r.Set(None, BehaviorTreeFlowResult.Failure);
                    break;
            }
        }
    }
}
