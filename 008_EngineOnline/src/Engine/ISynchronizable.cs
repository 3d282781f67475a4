using Ixtarex.Engine;

namespace EngineOnline.Engine
{
    /// <summary>
    /// This is implemented by objects that can send their full state to a newly added connection.
    /// </summary>
    public interface ISynchronizable
    {
        /// <summary>
        /// Adds RPCs to a specific connection. This function will add all the data necessary
        /// to synchronize the state of the object since the beginning of time. 
        /// </summary>
        /// <param name="connection">The connection that this component will be synchronized over</param>
        /// <returns>True, if we need to send at least one RPC to completely synchronize the object</returns>
        bool SynchronizeForConnection(Connection connection);
    }
}
