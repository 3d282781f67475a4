/*
 * Extension methods on Component that reach the world's synchronization component: a determinism
 * check, a guard for restricted commands, and factories for remote call and request contexts. The
 * factories record the caller's member name, file and line through compiler caller attributes;
 * name and member both default to the caller's member name.
 */
using System;
using Ixtarex.Collections;
using Ixtarex.Engine;
using Ixtarex.Logs;
using Ixtarex.OnlinePlatform;
using System.Runtime.CompilerServices;
using System.Linq;

namespace EngineOnline.Engine
{
    public static class ComponentExtentions
    {
        public static bool EnsureDeterministic(this Component component)
        {
            return component.World.GetSynchronization_Atlas().EnsureDeterministic();
        }

        public static void ValidateRestrictedCommandSource(this Component component, RemoteSource context, [CallerMemberName] string name = null)
        {
            // Throws only on a server world when a remote context is supplied; a null context
            // counts as a local call and passes.
            if (component.World.IsServer_Atlas() && context != null)
                throw new UnauthorizedAccessException($"{name} is restricted and can only be called from server");
        }

        public static RemoteCallContext RemoteCall_Atlas(this Component component, bool queue = true, [CallerMemberName] string name = "", [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            return new RemoteCallContext(component, queue, name, false, file, member, line);
        }

        /// <summary>
        /// Same as RemoteCall_Atlas except the call is always queued and the context is built with
        /// its command flag set to true.
        /// </summary>
        public static RemoteCallContext RemoteCommand(this Component component, [CallerMemberName] string name = "", [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            return new RemoteCallContext(component, true, name, true, file, member, line);
        }

        public static RemoteRequestContext RemoteRequest_Atlas(this Component component, [CallerMemberName] string name = "", [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            return new RemoteRequestContext(component, name, file, member, line);
        }
    }
}
