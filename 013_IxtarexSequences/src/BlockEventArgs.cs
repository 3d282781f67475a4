/*
 * Event-argument carriers for sequence notifications. Each one wraps a single block, link or
 * connection, an instance name with a block id, or an old and new value pair. The values are set
 * once in the constructor and are read-only afterwards through private setters.
 */
using System;

namespace Ixtarex.Sequences
{
    public class BlockEventArgs : EventArgs
    {
        public BlockEventArgs(Block block)
        {
            this.Block = block;
        }

        public Block Block { get; private set; }
    }

    public class LinkEventArgs : EventArgs
    {
        public LinkEventArgs(Link link)
        {
            this.Link = link;
        }

        public Link Link { get; private set; }
    }

    public class ConnectionEventArgs : EventArgs
    {
        public ConnectionEventArgs(Connection connection)
        {
            this.Connection = connection;
        }

        public Connection Connection { get; private set; }
    }

    public class InstanceEventArgs : EventArgs
    {
        /// <summary>
        /// Both strings are stored as given. The debug context builds this from the instance name
        /// and block id passed to OnBreak.
        /// </summary>
        public InstanceEventArgs(string instanceName, string blockId)
        {
            this.InstanceName = instanceName;
            this.BlockId = blockId;
        }

        public string InstanceName { get; private set; }

        public string BlockId { get; private set; }
    }

    public class PropertyChangedEventArgs : EventArgs
    {
        public PropertyChangedEventArgs(object oldValue, object newValue)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }
}
