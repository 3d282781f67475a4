using Ixtarex.Engine;
using Ixtarex.Sequences;
using System;

namespace Game.Tutorial
{
    /// <summary>
    /// interface that defines what a tutorial must do to keep track of progression
    /// </summary>
    public interface IProgress
    {
        /// <summary>
        /// Defines whether a specified step is considered running
        /// </summary>
        /// <param name="name">The step name.</param>
        /// <param name="source">The flags.</param>
        /// <returns><c>true</c> if the specified step is considered running, <c>false</c> otherwise.</returns>
        bool IsRunning(string name, TutorialComponent.TutoFlags source = TutorialComponent.TutoFlags.NoneFlag);

        /// <summary>
        /// Defines whether a specified step is considered completed.
        /// </summary>
        /// <param name="name">The step name.</param>
        /// <param name="source">The flags.</param>
        /// <returns><c>true</c> if the specified step is considered completed, <c>false</c> otherwise.</returns>
        bool IsCompleted(string name, TutorialComponent.TutoFlags source = TutorialComponent.TutoFlags.NoneFlag);

        /// <summary>
        /// Starts the specified step.
        /// </summary>
        /// <param name="name">The step name.</param>
        /// <param name="source">The flags.</param>
        void EnterStep(object gameobject, string name, TutorialComponent.TutoFlags source = TutorialComponent.TutoFlags.NoneFlag);

        /// <summary>
        /// Stops the specified step.
        /// </summary>
        /// <param name="name">The step name.</param>
        /// <param name="source">The flags.</param>
        void ExitStep(object gameobject, string name, TutorialComponent.TutoFlags source = TutorialComponent.TutoFlags.NoneFlag);

        /// <summary>
        /// Returns whether the named condition allowed the step to run.
        /// </summary>
        bool ExecuteStep(string condition_name);

        /// <summary>
        /// A debug hook that reports each state change of a sequence block.
        /// </summary>
        void ProgressionTracking__dbg(ProgressionState state, TutorialSequence seq, Block element);
    }
}
