/*
 * Describes one remote procedure call: a method id, a target component held as an
 * UnresolvedComponent, and arguments stored as unresolved references that Args resolves each time
 * it is read. Execute looks up the method by id and component type through
 * SynchronizationComponent.GetRPC and builds the argument list with FormatArguments. It then
 * invokes the method by reflection while the world's IsExecutingRPC flag is set, and requests
 * synchronization afterwards, after the task completes for async methods. RemoteSource identifies
 * the caller either by channel or by peer number.
 */
using EngineOnline.OnlinePlatform;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Ixtarex;
using Ixtarex.Engine;
using Ixtarex.Logs;
using Ixtarex.Util;
using System.Collections;

namespace EngineOnline.Engine
{
    public class RPC
    {
        /// <summary>
        /// Stores the component and will be used to resolve the underlying component
        /// </summary>
        public UnresolvedComponent UnresolvedComponent;

        /// <summary>
        /// The name is hashed with HashSum.ComputeHash, so it yields the same id as the int
        /// constructor given that hash.
        /// </summary>
        public RPC(string name, Component component, params object[] args) : this(HashSum.ComputeHash(name).Value, component, args) { }

        readonly List<object> unresolvedArguments = new List<object>();
        public RPC(int methodId, Component component, params object[] args)
        {
            MethodId = methodId;
            Component = component;
            foreach (var arg in args)
                AddArg(arg);
            // Only this constructor validates; the UnresolvedComponent constructors store
            // arguments unchecked.
            ValidateArguments();
        }

        void ValidateArguments()
        {
            if (Component == null)
                return;
            var rpcMethod = SynchronizationComponent.GetRPC(MethodId, Component.GetType());
            var method = rpcMethod.MethodInfo;
            var parameters = rpcMethod.Parameters;
            
            var argsArray = Args.ToArray();
            
            // RemoteSource parameters are excluded because the receiving side fills them in; e.g.
            // a method (int a, RemoteSource s) expects exactly one argument.
            var paramTypes = parameters.Where(x => x.ParameterType != typeof(RemoteSource)).Select(x => x.ParameterType.Name).ToArray();
            
            if (paramTypes.Length != argsArray.Length)
            {
                throw new Exception("Arguments count does not match Expected arguments count");
            }

            for (int i = 0; i < argsArray.Length; i++)
            {
                var paramInfo = parameters[i];
                var arg = argsArray[i];

                if (arg != null || !paramInfo.ParameterType.IsValueType() || Nullable.GetUnderlyingType(paramInfo.ParameterType) != null)
                {
                    if (!paramInfo.ParameterType.IsAssignableFrom(arg?.GetType() ?? paramInfo.ParameterType))
                    {

                    }
                }
            }
        }

        public RPC(string name, UnresolvedComponent unresolvedComponent, params object[] args) : this(HashSum.ComputeHash(name).Value, unresolvedComponent, args) { }

        public RPC(int methodId, UnresolvedComponent unresolvedComponent, params object[] args)
        {
            MethodId = methodId;
            UnresolvedComponent = unresolvedComponent;
            foreach (var arg in args)
                AddArg(arg);
        }

        /// <summary>
        /// Falls back to "UnresolvedMethodId_" plus the id when the component cannot be resolved.
        /// </summary>
        public string Name => Component != null ? SynchronizationComponent.GetRPC(MethodId, Component.GetType()).MethodInfo.Name : $"UnresolvedMethodId_{MethodId}";

        public int MethodId { get; set; }
        public IReadOnlyList<object> UnresolvedArguments => unresolvedArguments;
        internal RemoteSource Source { set; get; }

        bool? reliable;
        public bool Reliable
        {
            get
            {
                // Resolved lazily and cached; while the component is unresolved it returns true
                // without caching, so a later read can still consult the attribute.
                if (!reliable.HasValue)
                {
                    var component = Component;
                    if (component == null)
                        return true;
                    reliable = true;
                    var remoteAttribute = component.World.GetSynchronization_Atlas().GetRPCAttribute(MethodId, component.GetType());
                    // A method without a remote attribute counts as reliable; the setter can
                    // override the cached value.
                    reliable = remoteAttribute == null || remoteAttribute.Reliable;
                }
                return reliable.Value;
            }
            set => reliable = value;
        }

        bool? garanteed;

        public bool Guaranteed
        {
            get
            {
                if (!garanteed.HasValue)
                {
                    // Uses ComponentType rather than a resolved component, so it works for
                    // unresolved targets; a missing attribute gives false.
                    var rpc = SynchronizationComponent.GetRPC(MethodId, ComponentType);
                    var remoteAttribute = rpc.RemoteAttribute;
                    garanteed = remoteAttribute != null && remoteAttribute.Guaranteed;
                }
                return garanteed.Value;
            }
        }        

        /// <summary>
        /// Resolution happens on every enumeration; arguments that are not IUnresolvedReference are
        /// passed through as-is.
        /// </summary>
        public IEnumerable<object> Args => unresolvedArguments.Select(X => X is IUnresolvedReference reference ? (object)reference.Resolve() : X);

        public virtual Type ComponentType => UnresolvedComponent.ComponentType;

        public LogContext LogContext => new LogContext("RPC", new { Name, MethodId, Component = ComponentType?.ToString(), Reliable, Garanteed = Guaranteed });

        /// <summary>
        /// Builds an unresolved reference from the object's network id, the component type and its
        /// instance index on the object.
        /// </summary>
        UnresolvedComponent GetUnresolvedComponent(Component comonent)
        {
            var unresolvedGameObject = new UnresolvedGameObject(comonent.World, comonent.GameObject.GetNetworkId());
            return new UnresolvedComponent(unresolvedGameObject, comonent.GetType(), comonent.GameObject.GetComponentInstanceIndex(comonent));
        }

        public virtual Component Component
        {
            // Resolves on every access, so it may return null until the target exists.
            get => (Component)UnresolvedComponent.Resolve();
            set => UnresolvedComponent = new UnresolvedComponent(value);
        }

        void AddArg(object obj) => unresolvedArguments.Add(BitStream.CreateUnresolvedReference(obj));
        public void Execute(IChannel source)
        {
            // Source must be set before executing so FormatArguments can hand it to RemoteSource
            // parameters and nested RPC arguments.
            Source = new RemoteSource(source);
            Execute();
        }
        public void Execute()
        {
            // Quietly does nothing if the target component cannot be resolved.
            if (Component == null)
                return;
            var world = Component.World;
            var parameters = SynchronizationComponent.GetRPC(MethodId, Component.GetType());
            var methodInfo = parameters.MethodInfo;
            var result = Execute(methodInfo, FormatArguments(methodInfo, parameters.Parameters, Source));
            // For async methods, synchronization is requested only after the task finishes,
            // without blocking the caller; sync methods request it immediately.
            if (methodInfo.IsAsyncMethod())
                MoreAsync.FireAndForgetTask(ExecuteRPCAsync((Task)result));
            else
                world.GetSynchronization_Atlas().RequestSynchronization();
        }

        async Task ExecuteRPCAsync(Task rpc)
        {
            await rpc;
            Component.World.GetSynchronization_Atlas().RequestSynchronization();
        }


        /// <summary>
        /// Returns the method's value: null for a plain Task, or the Result property of a
        /// Task&lt;T&gt; read through reflection. Synchronization is requested after completion
        /// either way.
        /// </summary>
        public async Task<object> ExecuteAsync()
        {
            var parameters = SynchronizationComponent.GetRPC(MethodId, Component.GetType());
            var methodInfo = parameters.MethodInfo;
            object result = Execute(methodInfo, FormatArguments(methodInfo, parameters.Parameters, Source));
            if (methodInfo.IsAsyncMethod())
            {
                var task = (Task)result;
                await task;
                if (methodInfo.ReturnType == typeof(Task))
                    result = null;
                else
                    result = task.GetType().GetProperty("Result").GetValue(task);
            }
            Component.World.GetSynchronization_Atlas().RequestSynchronization();
            return result;
        }

        /// <summary>
        /// Lazy iterator, so its argument exceptions surface when Execute calls ToArray. It matches
        /// arguments positionally, then fills any remaining parameters with their default values,
        /// or with the context for RemoteSource ones. Example: for (int a, string b = "x",
        /// RemoteSource s) with one argument 5, it yields 5, "x", context.
        /// </summary>
        IEnumerable<object> FormatArguments(MethodInfo methodInfo, ParameterInfo[] parameters, RemoteSource context)
        {
            int i = 0;
            foreach (var arg in Args)
            {
                if (i >= parameters.Length)
                    throw new ArgumentException($"Arguments count does not match Expected arguments count for {methodInfo.Name}");
                var paramInfo = parameters[i++];
                if (paramInfo.ParameterType == typeof(RemoteSource))
                    throw new ArgumentException($"Argument {i - 1} of {methodInfo.Name} cannot be supplied by the caller");
                // Null is accepted for reference and nullable types; a null for a non-nullable
                // value type falls through to the conversion check and throws.
                if ((arg != null || !paramInfo.ParameterType.IsValueType() || Nullable.GetUnderlyingType(paramInfo.ParameterType) != null) && paramInfo.ParameterType.IsAssignableFrom(arg?.GetType() ?? paramInfo.ParameterType))
                {
                    // Strictly Typed parameters, no conversion needed
                }
                else
                {
                    bool cannotConvert = true;
                    // Enums handling, since RPC encodes them as ints
                    if (paramInfo.ParameterType.IsEnum() && arg is int)
                        cannotConvert = false;                        
                    if (cannotConvert)
                    {
                        throw new ArgumentException($"Argument {i - 1} of {methodInfo.Name} does not match expected type {paramInfo.ParameterType.Name}");
                    }
                }
                // Resolve the nested RPC parameters
                if (arg is RPC rpc)
                    rpc.Source = context;                    
                yield return arg;
            }
            for (int j = UnresolvedArguments.Count; j < parameters.Length; j++)
            {
                if (parameters[j].ParameterType != typeof(RemoteSource))
                    yield return parameters[j].DefaultValue;
                else
                    yield return context;
            }
        }

        /// <summary>
        /// IsExecutingRPC is set only while Invoke runs and is reset in finally even on exception.
        /// RemoteUtil.ShouldInvoke reads this flag. For async methods, Invoke returns at the first
        /// await, so the flag covers only that synchronous part.
        /// </summary>
        object Execute(MethodInfo methodInfo, IEnumerable<object> args)
        {
            var sync = Component.World.GetSynchronization_Atlas();
            sync.IsExecutingRPC = true;
            try
            {
                return methodInfo.Invoke(Component, args.ToArray());
            }
            finally
            {
                sync.IsExecutingRPC = false;
            }
        }        
    }

    /// <summary>
    /// Built either from a peer number or from a channel; Peer stays -1 for a channel source.
    /// Session and FedId go through Channel, so they need the channel form.
    /// </summary>
    public class RemoteSource
    {        
        /// <summary>
        /// Estabilished channel with the remote source, is posssible we can't resolve the channel yet
        /// </summary>
        public IChannel Channel { get; private set; }

        public int Peer { get; private set; } = -1;

        internal RemoteSource(int peer)
        {            
            Peer = peer;
        }

        internal RemoteSource(IChannel source)
        {
            Channel = source;           
        }

        public Session Session => Channel.Connection.Session;   
        
        public Credential FedId => Channel.Connection.FedId;
    }
}
