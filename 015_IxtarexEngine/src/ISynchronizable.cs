/*
 * Objects that synchronize for a given Connection and return a bool result.
 */
using EngineOnline.Engine;
namespace Ixtarex.Engine
{
    public interface ISynchronizable
    {
        bool SynchronizeForConnection(Connection connection);
    }
}
