/*
 * Extension helpers that route worlds, game objects and components to the world's global
 * SynchronizationComponent. IsServer and the game-object GetNetworkId fall back to false and -1
 * when no such component exists. GetBitstreamContext and EnsureDeterministic dereference it
 * directly and throw without it. The remote-call helpers capture the caller's member name, file
 * and line through caller-info attributes.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;
using Ixtarex.Collections;
using ArraySegment = System.ArraySegment<byte>;
using EngineOnline.Engine;

namespace Ixtarex.Engine
{
    public static class SceneExtentions
    {
        public static bool IsServer(this World world)
        {
            return world.GetSynchronization()?.IsServer ?? false;
        }
		
        public static SynchronizationComponent GetSynchronization(this World world)
        {
            return world.GetGlobalComponent<SynchronizationComponent>();
        }

        public static BitStream.BitStreamContext GetBitstreamContext(this World world)
        {
            return world.GetSynchronization().BitstreamContext;
        }
    }

    public static class GameObjectExtentions
    {
        public static int GetNetworkId(this GameObject go)
        {
            return go.World.GetSynchronization()?.GetGameObjectNetworkId(go) ?? -1;
        }

        /// <summary>
        /// Unlike the game object overload, this id is the component's instance index within its
        /// own game object, not a lookup through synchronization.
        /// </summary>
        public static int GetNetworkId(this Component component)
        {
            return component.GameObject.GetComponentInstanceIndex(component);
        }
    }

    public static class ComponentExtentions
    {
        public static bool EnsureDeterministic(this Component component) => component.World.GetSynchronization().EnsureDeterministic();

        public static void ValidateRestrictedCommandSource(this Component component, RemoteSource context, [CallerMemberName] string name = null)
		{
            // Throws only on the server when a remote source is given. Server-local calls pass a
            // null context, and on non-server worlds every call passes.
            if (component.World.IsServer() && context != null)
                throw new UnauthorizedAccessException(name + " is restricted and can only be called from server");
		}

        /// <summary>
        /// Both name and member default to the caller's member name. RemoteCall lets the caller
        /// choose queue and passes false as the fourth argument, while RemoteCommand forces queue
        /// to true and passes true there.
        /// </summary>
        public static RemoteCallContext RemoteCall(this Component component, bool queue = true, [CallerMemberName] string name = "", [CallerFilePath]string file = "", [CallerMemberName]string member = "", [CallerLineNumber]int line = 0) => new RemoteCallContext(component, queue, name, false, file, member, line);
        public static RemoteCallContext RemoteCommand(this Component component, [CallerMemberName] string name = "", [CallerFilePath]string file = "", [CallerMemberName]string member = "", [CallerLineNumber]int line = 0) => new RemoteCallContext(component, true, name, true, file, member, line);
        public static RemoteRequestContext RemoteRequest(this Component component, [CallerMemberName] string name = "", [CallerFilePath]string file = "", [CallerMemberName]string member = "", [CallerLineNumber]int line = 0) => new RemoteRequestContext(component, name, file, member, line);
    }
}
