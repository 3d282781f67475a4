/*
 * Keeps the engine's Connection objects in one list and runs lookups, counts, copies and changes
 * under a lock on that list, so threads adding or dropping connections do not interleave with
 * readers. Credential lookups compare ToString text ignoring case and return the first match or
 * null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
    public class Connections : IEnumerable<Connection>
    {
        const int LockTimeoutMs = 1000;

        
        #region Locked access
        /// <summary>
        /// Compares each connection's FedId text with the given one, case-insensitively; with
        /// duplicates the earliest added wins.
        /// </summary>
        public Connection ByFedId(OnlinePlatform.Credential fedId)
        {
            lock (connections)
            {
                return connections.FirstOrDefault(x => String.Compare(x.FedId.ToString(), fedId.ToString(), StringComparison.OrdinalIgnoreCase) == 0);
            }
        }

        public Connection ByCredential(OnlinePlatform.Credential credential)
        {
            lock (connections)
            {
                return connections.FirstOrDefault(x => String.Compare(x.Credential.ToString(), credential.ToString(), StringComparison.OrdinalIgnoreCase) == 0);
            }
        }

        public Connection this[int i]
        {
            get
            {
                lock (connections)
                {
                    // An index outside 0..Count-1 throws from the list.
                    return connections[i];
                }
            }
        }

        public int Count
        {
            get
            {
                lock (connections)
                {
                    return connections.Count;
                }
            }
        }

        public int OpenedConnectionCount
        {
            get
            {
                lock (connections)
                {
                    // Counts only connections whose State is Opened, so it can be lower than
                    // Count.
                    return connections.Count(x => x.State == Connection.ConnectionState.Opened);
                }
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock; callers such as the P2P room builder loop over it
        /// while connections keep being added or removed.
        /// </summary>
        public Connection[] ToArray()
        {
            lock (connections)
            {
                return connections.ToArray();
            }
        }

        public void Add(Connection connection)
        {
            lock(connections)
            {
                connections.Add(connection);
            }
        }

        public bool Contains(Connection connection)
        {
            lock (connections)
            {
                return connections.Contains(connection);
            }
        }

        public void Remove(Connection connection)
        {
            lock (connections)
            {
                // Removing a connection that is not in the list does nothing.
                connections.Remove(connection);
            }
        }

        public IEnumerator<Connection> GetEnumerator()
        {
            return connections.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return connections.GetEnumerator();
        }

        public bool Empty()
        {
            return !connections.Any();
        }
        #endregion

        List<Connection> connections = new List<Connection>();
    }
}
