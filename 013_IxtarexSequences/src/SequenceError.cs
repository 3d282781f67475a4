/*
 * Holds an error message together with the Block it concerns; both are set by the constructor and
 * cannot be changed afterwards.
 */
namespace Ixtarex.Sequences
{
    using System;
    using Ixtarex.Sequences.Blocks;

    public class SequenceError
    {
        public String Error { get; private set; }

        public Block Block
        {
            get;
            private set;
        }

        public SequenceError(Block block, string error)
        {
            this.Error = error;
            this.Block = block;
        }
    }
}
