/*
 * Keeps a list of connections and guards list access with a lock on the list itself. Lookups match
 * a credential by its string form, ignoring case, and return null when nothing matches.
 * Enumeration walks a snapshot array rather than the live list.
 */
using EngineOnline.OnlinePlatform;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace EngineOnline.Engine
{
    public class Connections : IEnumerable<Connection>
    {
        private const int LockTimeoutMs = 1000;

        List<Connection> connections = new List<Connection>();

        /// <summary>
        /// Returns the first match in insertion order, so a duplicate FedId string hides any later
        /// entries.
        /// </summary>
        public Connection ByFedId(Credential fedId)
        {
            lock (connections) { return connections.FirstOrDefault(x => string.Compare(x.FedId.ToString(), fedId.ToString(), System.StringComparison.OrdinalIgnoreCase) == 0); }
        }
        public Connection ByCredential(Credential credential)
        {
            lock (connections) { return connections.FirstOrDefault(x => string.Compare(x.Credential.ToString(), credential.ToString(), System.StringComparison.OrdinalIgnoreCase) == 0); }
        }

        public Connection this[int i]
        {
            get { lock (connections) { return connections[i]; } }
        }

        public int Count
        {
            get { lock (connections) { return connections.Count; } }
        }

        public int OpenedConnectionCount
        {
            get { lock (connections) { return connections.Count(x => x.State == Connection.ConnectionState.Opened); } }
        }

        public Connection[] ToArray()
        {
            Connection[] copy;
            // Copying under the lock lets callers use the array after the lock is released; later
            // Add or Remove calls don't change it.
            lock (connections) { copy = connections.ToArray(); }
            return copy;
        }
        
        public void Add(Connection connection)
        {
            lock (connections) { connections.Add(connection); }
        }

        public bool Contains(Connection connection)
        {
            lock (connections) { return connections.Contains(connection); }
        }

        public void Remove(Connection connection)
        {
            lock (connections) { connections.Remove(connection); }
        }

        public IEnumerator<Connection> GetEnumerator()
        {
            // Iterating the snapshot lets a loop Add or Remove connections without disturbing the
            // enumerator, but the loop won't see those changes.
            return ((IEnumerable<Connection>)ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool Empty()
        {
            return !connections.Any();
        }

    }
}
