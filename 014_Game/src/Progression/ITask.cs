using Game.Components.Gameplay.Buildings.Generic;
using Game.Data;

namespace Game.Progression
{
    /// <summary>
    /// Interface that defines a generic progression task
    /// </summary>
    public interface ITask
    {
        /// <summary>
        /// Gets the owner.
        /// </summary>
        /// <value>The owner.</value>
        ITaskOwner Owner { get; }



        /// <summary>
        /// Get the base task data
        /// </summary>
        Data.Progression.Task Data { get; }

        /// <summary>
        /// Gets the unique identifier.
        /// </summary>
        /// <value>The unique identifier.</value>
        string UniqueID { get; }

        /// <summary>
        /// Gets the item to be displayed by the finder
        /// </summary>
        /// <value>The hint.</value>
        BuildingComponent Hint { get; }

        /// <summary>
        /// Get an alternative gathering place for this task
        /// </summary>
        Building AltHint { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is completed.
        /// </summary>
        /// <value><c>true</c> if this instance is completed; otherwise, <c>false</c>.</value>
        bool IsCompleted { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is claimed.
        /// </summary>
        /// <value><c>true</c> if this instance is claimed; otherwise, <c>false</c>.</value>
        bool IsClaimed { get; }

        /// <summary>
        /// Gets a value indicating whether this instance has an amount progress.
        /// </summary>
        /// <value><c>true</c> if this instance has an amount progress; otherwise, <c>false</c>.</value>
        bool HasAmount { get; }

        /// <summary>
        /// Gets the current amount.
        /// </summary>
        /// <value>The current amount.</value>
        int CurrentAmount { get; }

        /// <summary>
        /// Gets the total amount.
        /// </summary>
        /// <value>The total amount.</value>
        int TotalAmount { get; }

        /// <summary>
        /// Gets the message to be displayed in the HUD
        /// </summary>
        /// <value>The message.</value>
        string Message { get; }

        /// <summary>
        /// Gets the message to be displayed by the finder
        /// </summary>
        /// <value>The hint.</value>
        string FinderHint { get; }
    }
}
