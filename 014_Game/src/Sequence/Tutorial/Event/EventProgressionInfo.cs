/*
 * Tutorial sequence block that reads the active event's current level and its minimum and maximum
 * common progression levels into three int results, then continues through the out pin. Without an
 * event manager or an active event, it logs an error and sets a null result instead of out.
 */
using Ixtarex.Sequences;

namespace Game.Sequence.Tutorial.Event
{
    [SequenceBlock("EventProgression", "Tutorial/Event")]
    public class EventProgressionInfo : EventBlock
    {
        protected Connection outpin;
        protected Connection CurrentLevel;
        protected Connection MinLevel;
        protected Connection MaxLevel;
        public EventProgressionInfo()
        {
            outpin = AddOutput("out");

            CurrentLevel = AddResult("CurrentLevel", typeof(int));
            MinLevel = AddResult("MinLevel", typeof(int));
            MaxLevel = AddResult("MaxLevel", typeof(int));
        }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);

            if (EventManager == null || EventManager.ActiveEvent == null)
            {
                Menus.Debug.TutorialCheatComponent.Print(Menus.Debug.TutorialCheatComponent.TutorialLogLevels.Error, "Tutorial " + Sequence.Tutorial + ", block=" + GetType().Name + " : Cannot find a Event to execute block instruction !", true);
                r.Set(null);
            }
            else
            {
                int currentLevel = EventManager.ActiveEvent.Level;
                int minLevel = EventManager.ActiveEvent.MinCommonProgression.Level;
                int maxLevel = EventManager.ActiveEvent.MaxCommonProgression.Level;

                // The results are written before the out pin is chosen, so blocks reached from it
                // can read the three levels from the context.
                CurrentLevel.SetValue(currentLevel, context);
                MinLevel.SetValue(minLevel, context);
                MaxLevel.SetValue(maxLevel, context);

                r.Set(outpin);
            }
        }
    }
}
