using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Sequences.Blocks
{
    /// <summary>
    /// Block standing for a macro file: it holds the macro's own blocks and links, and shows some
    /// of their connections as public connections of its own. Flow and values entering a public
    /// connection go on at the inner connection it stands for, and back out the same way.
    /// </summary>
    [SequenceBlock("Macro", "Macro")]
    public class MacroBlock : Block
    {
        private readonly Dictionary<Connection, Connection> originalConnections = new Dictionary<Connection, Connection>();
        private readonly Dictionary<Connection, Connection> publicConnections = new Dictionary<Connection, Connection>();

        public List<Block> Blocks { get; set; } = new List<Block>();

        public List<Link> Links { get; set; } = new List<Link>();

        /// <summary>
        /// The event blocks inside the macro, which a host binds like the sequence's own.
        /// </summary>
        public IEnumerable<Block> EntryPoints
        {
            get { return this.Blocks.OfType<EventBlock>(); }
        }

        public string RelativePath { get; private set; }

        public Sequence Sequence { get; private set; }

        /// <summary>
        /// The inner connection becomes public, so it reads and writes its values through the
        /// macro's connection when it has no link of its own.
        /// </summary>
        public void AddPublicConnection(Connection publicConnection, Connection originalConnection)
        {
            originalConnection.IsPublic = true;
            this.originalConnections.Add(publicConnection, originalConnection);
            this.publicConnections.Add(originalConnection, publicConnection);
            this.AddExistingConnection(publicConnection);
        }

        /// <summary>
        /// The inner connection a public connection stands for; null for any other connection.
        /// </summary>
        public Connection GetOriginalConnection(Connection publicConnection)
        {
            return this.originalConnections.GetValueOrDefault(publicConnection);
        }

        /// <summary>
        /// The public connection that stands for an inner connection; null when it has none.
        /// </summary>
        public Connection GetPublicConnection(Connection originalConnection)
        {
            return this.publicConnections.GetValueOrDefault(originalConnection);
        }

        public void Init(string relativePath, Sequence sequence)
        {
            this.RelativePath = relativePath;
            this.Sequence = sequence;
        }
    }
}
