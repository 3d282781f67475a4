using System;

namespace Ixtarex.Sequences
{
    /// <summary>
    /// Named-state machine of a script owner. A change raises ChangingState first, so a host can
    /// rebind its event blocks, then ExitState for the old state, EnterState and PostEnterState
    /// for the new one.
    /// </summary>
    public class StateMachine : IStateMachine
    {
        /// <summary>
        /// Names of the owner's events that event blocks bind to for entering and leaving a state.
        /// </summary>
        public const string ENTER_STATE_TXT = "EnterState";
        public const string EXIT_STATE_TXT = "ExitState";

        public StateMachine(object owner)
        {
            this.Owner = owner;
            this.State = "";
        }

        public event StateChangedDelegate EnterState;
        public event StateChangedDelegate PostEnterState;
        public event StateChangedDelegate ChangingState;
        public event StateChangedDelegate ExitState;
        public event EventHandler SequenceStart;

        public string State { get; private set; }

        public object Owner { get; private set; }

        /// <summary>
        /// Raises SequenceStart, which starts the flow of the sequence's entry events.
        /// </summary>
        public void Start()
        {
            this.SequenceStart?.Invoke(this, EventArgs.Empty);
        }

        public void ChangeState(string newState)
        {
            StateChangedEventArgs args = new StateChangedEventArgs(this.State, newState);

            this.ChangingState?.Invoke(this, args);
            this.ExitState?.Invoke(this, args);

            this.State = newState;

            this.EnterState?.Invoke(this, args);
            this.PostEnterState?.Invoke(this, args);
        }
    }
}
