using System;
using System.Threading.Tasks;
using Ixtarex.Engine;

namespace Game.Social
{
    public static class RemoteOperationExtensions
    {
        public static RemoteOperation Remote(this Component component, string name) => new RemoteOperation(component, name);
    }

    /// <summary>
    /// A named operation of a component, made of a remote step that does the work and answers a
    /// result, and a completion step that runs with that result where the call was made. The
    /// game's social calls go from the client to the online services itself, so both steps run
    /// here, one after the other.
    /// </summary>
    public sealed class RemoteOperation
    {
        public RemoteOperation(Component component, string name)
        {
            Component = component;
            Name = name;
        }

        public Component Component { get; }

        public string Name { get; }

        public RemoteOperation<T> Prep<T>(object[] arguments) => new RemoteOperation<T>(this, arguments);
    }

    public sealed class RemoteOperation<T>
    {
        public RemoteOperation(RemoteOperation operation, object[] arguments)
        {
            Operation = operation;
            Arguments = arguments ?? new object[0];
        }

        public RemoteOperation Operation { get; }

        public object[] Arguments { get; }

        public async Task<T> Exec2(Func<Task<T>> remote, Func<T, Task> completion)
        {
            T result = await remote();
            if (completion != null)
                await completion(result);
            return result;
        }
    }
}
