/*
 * Represents one remote procedure call: a method id (a hash of the method name), the target
 * component and the arguments, held as unresolved references that are resolved when the call runs.
 * Execute looks up the method through SynchronizationComponent.GetRPC and fills in the trailing
 * parameters. It then invokes the method by reflection while IsExecutingRPC is set, and finally
 * requests a synchronization pass. For async methods that request comes only after the returned
 * task finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Ixtarex.Util;

namespace Ixtarex.Engine{
    public class RPC {

        public UnresolvedComponent UnresolvedComponent;

        /// <summary>
        /// Both string constructors hash the name with HashSum and forward it, so the name itself
        /// is not stored; Name looks it up again from the id.
        /// </summary>
        public RPC( string name, Component component, params object[] args ) : this( HashSum.ComputeHash( name ).Value, component, args ) { }

        private List<object> unresolvedArguments = new List<object>();

        public RPC( int methodId, Component component, params object[] args ) {
            MethodId = methodId;
            Component = component;

            foreach ( var arg in args ) {
                AddArg( arg );
            }
            // Only this constructor validates; the UnresolvedComponent constructors skip the
            // check.
            ValidateArguments();
        }

        private void ValidateArguments() {
            if ( Component == null ) {
                return;
            }
            var methodInfo = SynchronizationComponent.GetRPC( MethodId, Component.GetType() );
            var parameters = methodInfo.Parameters;

            var actualArgs = Args.ToArray();

            // RemoteSource parameters are not counted because FormatArguments supplies them. For
            // example, a method (int, RemoteSource) must get exactly one argument, otherwise this
            // throws.
            if ( parameters.Where( x => x.ParameterType != typeof(RemoteSource) ).Select( x => x.ParameterType.Name ).ToArray().Length != actualArgs.Length ) {
                throw new Exception( "Arguments count does not match Expected arguments count" );
            }
        }

        public RPC( string name, UnresolvedComponent unresolvedComponent, params object[] args ) : this( HashSum.ComputeHash( name ).Value, unresolvedComponent, args ) { }

        public RPC( int methodId, UnresolvedComponent unresolvedComponent, params object[] args ) {
            MethodId = methodId;
            UnresolvedComponent = unresolvedComponent;

            foreach ( var arg in args ) {
                AddArg( arg );
            }
        }

        /// <summary>
        /// With no resolvable component there is no method to consult, so the name is built from
        /// the id.
        /// </summary>
        public string Name => Component == null ? $"UnresolvedMethodId_{MethodId}" : SynchronizationComponent.GetRPC( MethodId, Component.GetType() ).MethodInfo.Name;

        public int MethodId { get; set; }

        public IReadOnlyList<object> UnresolvedArguments => unresolvedArguments;

        internal RemoteSource Source { get; set; }

        bool? reliable;
        /// <summary>
        /// The reliable flag is resolved with priority:
        /// rpc settings -> rpc attribute -> default (true)
        /// </summary>
        public bool Reliable {
            get {
                // Resolved on first read and cached. A value assigned through the setter wins,
                // because the lookup is skipped once reliable has a value.
                if ( !reliable.HasValue ) {
                    reliable = true;
                    var rpc = Component.World.GetSynchronization().GetRPCAttribute( MethodId, Component.GetType() );
                    reliable = rpc == null || rpc.Reliable;
                }
                return reliable.Value;
            }
            set => reliable = value;
        }

        /// <summary>
        /// Resolve runs again on every enumeration; plain values pass through unchanged.
        /// </summary>
        public IEnumerable<object> Args => unresolvedArguments.Select( X => X is IUnresolvedReference ? ( X as IUnresolvedReference ).Resolve() : X );

        public virtual Type ComponentType => this.UnresolvedComponent.ComponentType;

        public virtual Component Component {
            get => ( Component )UnresolvedComponent.Resolve();
            set => UnresolvedComponent = new UnresolvedComponent( value );
        }

        private void AddArg( object obj ) {
            unresolvedArguments.Add( BitStream.CreateUnresolvedReference( obj ) );
        }

        public void Execute( IChannel source ) {
            Source = new RemoteSource( source );

            Execute();
        }

        public void Execute() {
            // An unresolvable target turns the call into a no-op.
            if ( Component == null ) {
                return;
            }

            var world = Component.World;
            var method = SynchronizationComponent.GetRPC( MethodId, Component.GetType() );
            var methodInfo = method.MethodInfo;
            object result = Execute( methodInfo, FormatArguments( methodInfo, method.Parameters, Source ) );

            // Async methods are not awaited here: the task runs on in the background and
            // synchronization is requested after it completes. Synchronous ones request it at
            // once.
            if ( methodInfo.IsAsyncMethod() ) {
                ExecuteRPCAsync( ( Task )result ).FireAndForgetTask();
                return;
            }

            world.GetSynchronization().RequestSynchronization();
        }

        private async Task ExecuteRPCAsync( Task rpc ) {
            await rpc;
            Component.World.GetSynchronization().RequestSynchronization();
        }

        public async Task<object> ExecuteAsync() {
            var method = SynchronizationComponent.GetRPC( MethodId, Component.GetType() );
            var methodInfo = method.MethodInfo;
            object result = Execute( methodInfo, FormatArguments( methodInfo, method.Parameters, Source ) );

            if ( methodInfo.IsAsyncMethod() ) {
                var task = ( Task )result;
                await task;
                // A plain Task carries no value, so null is returned. For Task<T> the Result
                // property is read by reflection because T is not known here.
                result = methodInfo.ReturnType == typeof(Task) ? null : task.GetType().GetProperty( "Result" ).GetValue( task );
            }

            Component.World.GetSynchronization().RequestSynchronization();

            return result;
        }

        private IEnumerable<object> FormatArguments( MethodInfo methodInfo, ParameterInfo[] parameters, RemoteSource context ) {
            int index = 0;
            foreach ( var arg in Args ) {
                var parameter = parameters[ index++ ];

                // Nested RPC arguments take on this call's source.
                if ( arg is RPC ) {
                    ( arg as RPC ).Source = context;
                }

                yield return arg;
            }

            // Pads the parameters beyond the supplied arguments: a RemoteSource parameter gets the
            // context, others their declared default. For (int a, int b = 5, RemoteSource s)
            // called with one argument, the result is a, 5, context.
            for ( int i = UnresolvedArguments.Count; i < parameters.Length; ++i ) {
                if ( parameters[ i ].ParameterType != typeof(RemoteSource) )
                    yield return parameters[ i ].DefaultValue;
                else
                    yield return context;
            }
        }

        private object Execute( MethodInfo methodInfo, IEnumerable<object> args ) {
            var sync = Component.World.GetSynchronization();
            // RemoteUtil.ShouldInvoke reads this flag when deciding whether a call made from
            // inside the RPC goes out remotely.
            sync.IsExecutingRPC = true;
            object ret;
            try {
                ret = methodInfo.Invoke( Component, args.ToArray() );
            } finally {
                // The flag is restored even if Invoke throws.
                sync.IsExecutingRPC = false;
            }

            return ret;
        }
    }
}
