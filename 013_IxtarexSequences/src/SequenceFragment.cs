using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Sequences
{
    /// <summary>
    /// A set of blocks with the links between them, cut from a sequence.
    /// </summary>
    public class SequenceFragment
    {
        public SequenceFragment(IEnumerable<Block> blocks, IEnumerable<Link> links)
        {
            this.Blocks = blocks.ToList();
            this.Links = links.ToList();
        }

        public List<Block> Blocks { get; private set; }

        public List<Link> Links { get; private set; }

        /// <summary>
        /// Drops the links whose source or target block is not in the fragment.
        /// </summary>
        public void RemoveDanglingLinks()
        {
            this.Links.RemoveAll(link => !this.Blocks.Contains(link.Source.Block) || !this.Blocks.Contains(link.Target.Block));
        }
    }
}
