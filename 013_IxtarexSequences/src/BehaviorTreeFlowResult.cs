namespace Ixtarex.Sequences
{
    /// <summary>
    /// Result a behaviour-tree block reports to the flow blocks above it; Undefined means the
    /// block reports nothing and the flow goes on.
    /// </summary>
    public enum BehaviorTreeFlowResult
    {
        Undefined,
        Success,
        Failure,
        Running
    }
}
