/*
 * Declares handler signatures for sub-state-machine and state-change events, each taking a sender
 * plus args.
 */
namespace Ixtarex.Sequences
{
    #region delegates
    public delegate void SubStateMachineDelegate(object sender, SubStateMachineEventArgs e);
    public delegate void StateChangedDelegate(object sender, StateChangedEventArgs e);
    #endregion
}
