/*
 * Lets any code subscribe to or raise the DebugChanged and OnCrmRefreshed events through one
 * shared dispatcher, with this instance as the sender.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Events;

namespace UserInterface.Managers
{
    public class GlobalEventDispatcher : EventDispatcher
    {
        public delegate void GenericEventHandler(EventDispatcher sender, Event e);        
        public event GenericEventHandler DebugChanged;        
        public event GenericEventHandler OnCrmRefreshed;
        /// <summary>
        /// The null-conditional call means dispatching with no subscribers does nothing, and each
        /// call builds a new Event with both flags false.
        /// </summary>
        public void DispatchDebugChanged() => DebugChanged?.Invoke(this, new Event(false, false));        
        public void DispatchOnCrmRefreshed() => OnCrmRefreshed?.Invoke(this, new Event(false, false));
    }
}
