using System.Collections.Generic;


namespace Ixtarex.Sequences
{
    /// <summary>
    /// Contract a running script uses to reach its variables, connection values, owner and the
    /// current time step.
    /// </summary>
    public interface IScriptContext
    {
        /// <summary>
        /// Reads a variable from the given scope, which defaults to the sequence scope like the
        /// setters, so omitting it on both sides targets the same store.
        /// </summary>
        object GetVariable(string name, VariableContext context = VariableContext.Sequence);

        /// <summary>
        /// Inits a variable in a fsm
        /// </summary>
        /// <param name="name">Name of the variable</param>
        /// <param name="value">Initial value of the variable. Must be convertible into FsmData</param>
        void InitVariable(string name, object value, VariableContext context = VariableContext.Sequence);

        /// <summary>
        /// Sets a variable in SequenceHost fiber
        /// </summary>
        /// <param name="name">Name of the variable</param>
        /// <param name="value">New value of the variable. Must be convertible into FsmData</param>
        void SetVariable(string name, object value, VariableContext context = VariableContext.Sequence);

        /// <summary>
        /// Sets the value of the public output connection
        /// </summary>
        /// <param name="value">Value to set</param>
        void SetPublicConnectionValue(Connection connection, object value);

        /// <summary>
        /// Gets the value of the public intput connection
        /// </summary>
        object GetPublicConnectionValue(Connection connection);

        /// <summary>
        /// Returns the component that owns and runs this script.
        /// </summary>
        IScriptComponent GetScriptOwner();

        /// <summary>
        /// Delta time of the current time step
        /// </summary>
        float DeltaTime { get; }

        /// <summary>
        /// Sub state machine blocks the context is currently nested in.
        /// </summary>
        IEnumerable<SubStateMachineBlock> SubStateMachineBlocksStack { get; }

        /// <summary>
        /// Handler with the standard event signature, so it can be subscribed directly to an event
        /// carrying EventTriggeredEventArgs.
        /// </summary>
        void scriptContext_EventTriggered(object sender, EventTriggeredEventArgs e);
    }
}
