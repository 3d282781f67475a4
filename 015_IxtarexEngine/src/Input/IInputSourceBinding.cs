using System;

namespace Ixtarex.Engine.Input
{
    /// <summary>
    /// Binds an input source of a device to an action.
    /// </summary>
    public interface IInputSourceBinding
    {
        /// <summary>
        /// Each call adds a binding, and UnbindAll removes every binding made through this
        /// instance.
        /// </summary>
        void Bind(IInputDevice device, Action<float> action);
        void UnbindAll();
    }
}
