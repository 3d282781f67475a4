/*
 * Decides whether a call on a component should be forwarded remotely, judged from the method's
 * RemoteAttribute callee permission and the world's current role.
 */
using System.Reflection;
using Ixtarex.Engine;
using Ixtarex.Logs;
using Ixtarex.Collections;
using System.Runtime.CompilerServices;

namespace EngineOnline.Engine
{
    static class RemoteUtil
    {
        internal static bool ShouldInvoke(Component component, int methodId, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            if (component == null)
                throw new InvalidRemoteContextException("RemoteContext should be created using the component extension method : this.RemoteCall() or this.RemoteRequest() for remote method", "");

            // Stays false when the world has no synchronization component.
            bool update = false;
            var synchronization = component.World?.GetSynchronization_Atlas();
            if (synchronization != null)
            {
                var remoteMethodInfo = SynchronizationComponent.GetRPC(methodId, component.GetType());
                var attribute = remoteMethodInfo.RemoteAttribute;
                if (attribute == null)
                    throw new RemoteAttributeMissingException(remoteMethodInfo.MethodInfo.Name);
                // Non-server worlds that act as server slaves use the Slave permission; other
                // non-server worlds use Client, and server worlds use Server.
                var currentType = component.World.IsServer_Atlas() ? RemoteAttribute.Permission.Server : synchronization.IsServerSlave ? RemoteAttribute.Permission.Slave : RemoteAttribute.Permission.Client;
                // When the current role is exactly the callee, the method just runs locally.
                if (attribute.Callee == currentType)
                    return false; // Ignore, nothing to do
                // On a server or server slave, outside an executing RPC and while the
                // application's world is running, the call is forwarded.
                update = GameApplication.Instance.World.IsRunning && !synchronization.IsExecutingRPC && (synchronization.IsServer || synchronization.IsServerSlave);
                // Otherwise it is forwarded when the callee flags exclude this role, e.g. Callee
                // Server on a client gives HasFlag(Client) false, so true.
                if (!update && !attribute.Callee.HasFlag(currentType))
                {
                    update = true;
                }
                // A non-server world in client-side mode never forwards, whatever was decided
                // above.
                if (update && !component.World.IsServer_Atlas())
                {
                    if (component.World.GetClient_Atlas()?.CurrentClientMode == ClientComponent.ClientMode.ClientSide)
                    {
                        update = false;
                    }
                }
            }
            return update;
        }
    }
}
