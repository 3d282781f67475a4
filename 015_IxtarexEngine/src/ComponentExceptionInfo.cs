/*
 * Records which component failed, on which event and with which exception.
 */
using System;

namespace Ixtarex.Engine
{
    public struct ComponentExceptionInfo
    {
        public GameObject GameObject;
        public Ixtarex.Util.VolatileReference<Component> Component;
        public Type ComponentType;
        public ComponentEventType FailType;
        public Exception Exception;
        public ComponentExceptionInfo(Component component, ComponentEventType failType, Exception exception)
        {
            this.GameObject = null;
            this.Component = new Ixtarex.Util.VolatileReference<Component>(component);
            // The type is read once here and kept as a plain field; a null component makes this
            // call throw a NullReferenceException.
            ComponentType = component.GetType();
            FailType = failType;
            Exception = exception;
        }
    }
}
