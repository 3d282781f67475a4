using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Ixtarex.Engine.UI.Flash.Events
{
    /// <summary>
    /// Calls the handlers that a FunctionDelegate picks from a dispatcher; DisplayObject adds the
    /// capture and bubbling walk over the display list.
    /// </summary>
    public class EventDispatcher : IDisposable
    {
        internal bool HasListener(FunctionDelegate func)
        {
            return func(this) != null;
        }

        /// <summary>
        /// Calls each handler with the sender and the event; a handler that consumes the event
        /// stops the ones after it.
        /// </summary>
        internal virtual void DispatchEvent(FunctionDelegate func, object sender, Event e)
        {
            MulticastDelegate handlers = func(this);
            if (handlers == null)
            {
                return;
            }

            e.CurrentTarget = this;
            foreach (Delegate handler in handlers.GetInvocationList())
            {
                if (e.Consumed)
                {
                    break;
                }
                try
                {
                    handler.DynamicInvoke(sender, e);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
            }
        }

        public virtual void Dispose()
        {
        }
    }
}
