using Game.Components;

namespace Game.Progression
{
    /// <summary>
    /// Defines a task owner
    /// </summary>
    public interface ITaskOwner
    {
        /// <summary>
        /// Gets the context.
        /// </summary>
        /// <value>The context.</value>
        GameComponent Context { get; }

        /// <summary>
        /// Gets the unique identifier.
        /// </summary>
        /// <value>The unique identifier.</value>
        string UniqueID { get; }

        /// <summary>
        /// Gets the task previous to the specified one.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <returns>ITask.</returns>
        ITask GetPrevious(ITask task);

        #region Task management
        /// <summary>
        /// Raise a task progress event
        /// </summary>
        /// <param name="task">The task.</param>
        void RaiseTaskProgressed(ITask task);

        /// <summary>
        /// Raise a task completion event
        /// </summary>
        /// <param name="task">The task.</param>
        void RaiseTaskCompleted(ITask task);

        /// <summary>
        /// Raise a task claim event
        /// </summary>
        /// <param name="task">The task.</param>
        void RaiseTaskClaimed(ITask task);
        #endregion
    }
}
