using Ixtarex.Engine.UI.Input;

namespace Ixtarex.Engine.UI.Flash.Events
{
    /// <summary>
    /// Dispatch phases: from the root down to the target, at the target, then back up the tree.
    /// </summary>
    public enum EventPhase
    {
        Capturing,
        Target,
        Bubbling
    }

    /// <summary>
    /// Returns the delegate to invoke for the given target dispatcher.
    /// </summary>
    public delegate System.MulticastDelegate FunctionDelegate(EventDispatcher target);
    public delegate void EventDelegate(object sender, Event e);

    /// <summary>
    /// Base of the display list events. A new event stands at its target; DispatchCaptureEvent
    /// walks it through capture, target and bubbling.
    /// </summary>
    public class Event : System.EventArgs
    {
        public Event(bool bubbles, bool cancelable)
        {
            Bubbles = bubbles;
            Cancelable = cancelable;
            Phase = EventPhase.Target;
        }

        /// <summary>
        /// Cleared by StopPropaggation, which ends the capture walk and the bubbling.
        /// </summary>
        public bool Bubbles { get; private set; }

        public bool Cancelable { get; private set; }

        /// <summary>
        /// Set by StopImmediatePropaggation: the handlers not yet called on the current object are
        /// skipped too.
        /// </summary>
        public bool Consumed { get; private set; }

        public EventPhase Phase { get; internal set; }

        /// <summary>
        /// The object the event was dispatched on.
        /// </summary>
        public object Target { get; internal set; }

        /// <summary>
        /// The object whose handlers are running now; differs from Target while bubbling.
        /// </summary>
        public object CurrentTarget { get; internal set; }

        public void StopPropaggation()
        {
            Bubbles = false;
        }

        public void StopImmediatePropaggation()
        {
            Bubbles = false;
            Consumed = true;
        }
    }
}
