/*
 * Abstract base for blocks in the "Tutorial/Event" category: it adds one "in" input and looks up
 * the world's event manager component on every access, which subclasses null-check.
 */
using Game.Menus.Debug;
using Game.Tutorial;
using Ixtarex.Sequences;
using Game.Components.Gameplay.Buildings.Events;


namespace Game.Sequence.Tutorial.Event
{
    public abstract class EventBlock : TutorialBlock
    {
        public const string CategoryPath = "Tutorial/Event";

        public EventManagerComponent EventManager => EventManagerComponent.SafeLoader.GetInst(this.Sequence.World);

        protected Connection inConnection;
        
        public EventBlock()
        {
            this.inConnection = base.AddInput("in");
        }
    }
}
