using System;
using System.Runtime.CompilerServices;

namespace Ixtarex.Sequences
{
    /// <summary>
    /// A host is itself the script context of the sequence it runs, and must be disposed when no
    /// longer needed.
    /// </summary>
    public interface ISequenceHost : IScriptContext, IDisposable
    {
        /// <summary>
        /// The sequence processed by the SequenceHost
        /// </summary>
	    Sequence Sequence { get; set; }

        /// <summary>
        /// Uses this library's own PropertyChangedEventHandler delegate, not the
        /// System.ComponentModel one.
        /// </summary>
        event PropertyChangedEventHandler CurrentSequenceExecutedChanged;

        /// <summary>
        /// Starts the sequence execution over
        /// </summary>
        /// <param name="sequence">The sequence to process</param>
        void SetSequence(Sequence sequence);

        /// <summary>
        /// Processes a sequence node
        /// </summary>
        bool Step();

        /// <summary>
        /// Resume the fiber
        /// </summary>
        void Resume();

        /// <summary>
        /// Updates the sequence system
        /// </summary>
        /// <param name="deltaTime">Delta time of the current time step</param>
        void Update(float deltaTime);
    }
}
