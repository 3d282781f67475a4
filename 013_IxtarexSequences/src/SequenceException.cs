/*
 * Defines the exception for sequence errors. The block overload prefixes the message with the
 * block's Text in quotes and its runtime type name.
 */
using System;

namespace Ixtarex.Sequences
{
    public class SequenceException : Exception
    {
        public SequenceException()
        {
        }

        public SequenceException(Block block, string message, Exception inner = null)
            : base("Error in block \"" + block.Text + "\" (" + block.GetType().Name + ") -> " + message, inner)
        {
        }

        public SequenceException(string message) : base(message)
        {
        }

        public SequenceException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
