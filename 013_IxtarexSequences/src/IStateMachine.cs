/*
 * Describes a machine whose states are named by strings: callers switch state by name through
 * ChangeState, while observers subscribe to four transition events.
 */
using System.Runtime.CompilerServices;

namespace Ixtarex.Sequences
{
    public interface IStateMachine
    {
        event StateChangedDelegate EnterState;

        event StateChangedDelegate PostEnterState;
        event StateChangedDelegate ChangingState;
        event StateChangedDelegate ExitState;

        void ChangeState(string newState);
        string State { get; }
        object Owner { get; }
    }
}
