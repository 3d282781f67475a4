using System;

namespace Ixtarex.Sequences
{
    /// <summary>
    /// A state machine's move from one state to the next.
    /// </summary>
    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(string previousState, string newState)
        {
            this.PreviousState = previousState;
            this.NewState = newState;
        }

        public string PreviousState { get; private set; }
        public string NewState { get; private set; }
    }

    /// <summary>
    /// Notification about a sub state machine.
    /// </summary>
    public class SubStateMachineEventArgs : EventArgs
    {
    }
}
