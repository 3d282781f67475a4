using System;

namespace Ixtarex.Util
{
    /// <summary>
    /// Carries the value a member held before a change and the one it holds after.
    /// </summary>
    public class ValueChangedEventArgs<T> : EventArgs
    {
        public ValueChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; private set; }

        public T NewValue { get; private set; }
    }

    /// <summary>
    /// Carries the current value and the one about to replace it, before the change is made.
    /// </summary>
    public class ValueChangingEventArgs<T> : EventArgs
    {
        public ValueChangingEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; private set; }

        public T NewValue { get; private set; }
    }
}
