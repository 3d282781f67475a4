/*
 * Creates per-user game objects under a manager root and lets callers get the user components on
 * them, either right away or by awaiting. Each UserComponentBase registers itself through
 * RegisterComponent and leaves through UnregisterComponent. Requests and registrations meet in
 * readyComponents, a per-credential map from component type to a TaskCompletionSource, so a
 * request made before registration waits and one made after gets the completed task. Types are
 * matched by assignability, so a request for a base type is met by a registered derived component,
 * and destroying the manager cancels every outstanding task.
 */
using EngineOnline.OnlinePlatform;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EngineOnline.Engine
{
    [global::Ixtarex.Engine.ComponentAttribute("Manager Base", true)]
    public class ManagerBase : Component, IFastAccess
    {
        public class ManagerEventArgs : RoutedEventArgs
        {
            public readonly ManagerBase Manager;

			public ManagerEventArgs(ManagerBase manager)
			{
				this.Manager = manager;
			}
        }

        public static readonly RoutedEvent<ManagerEventArgs> ManagerCreated = new RoutedEvent<ManagerEventArgs>(RoutingStrategy.Tunnel);

        /// <summary>
        /// The inner dictionaries are plain Dictionary instances, so every read or write of one
        /// happens under a lock on that dictionary itself.
        /// </summary>
        private ConcurrentDictionary<Credential, Dictionary<Type, TaskCompletionSource<UserComponentBase>>> readyComponents = new ConcurrentDictionary<Credential, Dictionary<Type, TaskCompletionSource<UserComponentBase>>>();
        /// <summary>
        /// Parent under which user objects are created and looked up by FedId; it defaults to this
        /// component's own GameObject.
        /// </summary>
        protected virtual GameObject ManagerRoot => GameObject;

        [FileName("All", "*.tx")]
        public string UserObjectTemplate { get; set; }

        /// <summary>
        /// Returns null for a null or read-only session; otherwise returns the existing child named
        /// after the session's FedId, or instantiates UserObjectTemplate under that name, so
        /// repeated calls give the same object.
        /// </summary>
        protected GameObject CreateUserObject(Session session)
        {
            if (session == null || session.IsReadOnly)
                return null;
            var root = ManagerRoot;
            var go = root.GetChildByName(session.FedId);
            if (go == null)
            {
                // SuspendCreate defers creation so every UserComponentBase gets its Session before
                // FinishCreate runs.
                go = root.AddGameObjectFromFile(UserObjectTemplate, session.FedId, null, null, CreateOptions.SuspendCreate);
                go.AllComponents.OfType<UserComponentBase>().ForEach(x => x.Session = session);
                go.FinishCreate();
            }
            return go;
        }

        protected async Task<GameObject> CreateUserObjectAsync(Session session, CancellationToken ct)
        {
            if (session == null || session.IsReadOnly)
                return null;
            var root = ManagerRoot;
            var go = root.GetChildByName(session.FedId);
            if (go == null)
            {
                go = await root.AddGameObjectFromFileAsync(UserObjectTemplate, session.FedId, null, null, CreateOptions.SuspendCreate, ct);
                // Checked again after loading, so a cancelled request neither attaches the session
                // nor finishes creation.
                ct.ThrowIfCancellationRequested();
                go.AllComponents.OfType<UserComponentBase>().ForEach(x => x.Session = session);
                go.FinishCreate();
            }
            return go;
        }

        private Dictionary<Type, TaskCompletionSource<UserComponentBase>> GetComponentsTaskCompletionSource(Credential fedId)
        {
            return readyComponents.GetOrAdd(fedId, x => new Dictionary<Type, TaskCompletionSource<UserComponentBase>>());
        }

        private TaskCompletionSource<UserComponentBase> GetComponentTaskCompletionSource(Credential fedId, Type componentType)
        {
            var dict = GetComponentsTaskCompletionSource(fedId);
            lock (dict)
            {
                // Reuses any entry keyed by the requested type or a subtype of it; only when none
                // exists is a pending entry added under the requested type, for RegisterComponent
                // to complete later.
                var tcs = dict.FirstOrDefault(x => componentType.IsAssignableFrom(x.Key)).Value;
                if (tcs == null)
                {
                    tcs = new TaskCompletionSource<UserComponentBase>();
                    dict.Add(componentType, tcs);
                }
                return tcs;
            }
        }

        internal virtual void RegisterComponent(UserComponentBase component)
        {
            var dict = GetComponentsTaskCompletionSource(component.FedId);
            lock (dict)
            {
                // First completes every entry keyed by a base type of the component, so a pending
                // request for Base is fulfilled when a Derived registers.
                var assignableTCS = dict.Where(x => x.Key.IsAssignableFrom(component.GetType())).ToList();
                if (assignableTCS.Count() > 0)
                {
                    assignableTCS.ForEach(x => x.Value.TrySetResult(component));
                }

                var componentType = component.GetType();
                // Then makes the component findable by its own type: if no entry is keyed by this
                // type or a subtype, a completed one is added, so later requests for the concrete
                // type succeed at once.
                var tcs = dict.FirstOrDefault(x => componentType.IsAssignableFrom(x.Key)).Value;
                if (tcs == null)
                {
                    tcs = new TaskCompletionSource<UserComponentBase>();
                    dict.Add(componentType, tcs);
                    tcs.TrySetResult(component);
                }
            }
        }

        internal virtual void UnregisterComponent(UserComponentBase component)
        {
            var components = GetComponentsTaskCompletionSource(component.FedId);
            lock (components)
            {
                // Removes each entry whose task already returned this component, so a later
                // request gets a fresh pending entry; pending entries stay.
                var tcs = components.Where(x => x.Value.Task.IsCompletedSuccessfully && x.Value.Task.Result == component).ToList();
                tcs.ForEach(x => components.Remove(x.Key));
            }
        }

        protected override void OnCreate()
        {
            World.RaiseEvent(ManagerCreated, new ManagerEventArgs(this));
            base.OnCreate();
        }

        protected override void OnDestroy()
        {
            // Cancels all tasks, so anyone awaiting GetUserComponentAsync sees the wait cancelled.
            readyComponents.ForEach(components => components.Value.ForEach(x => x.Value.TrySetCanceled()));
        }

        protected GameObject GetUserGameObject(Credential fedId, bool recursive = false)
        {
            if (!fedId.IsValid)
                throw new ArgumentException($"credential {fedId} is not a valid credential");
            // Failures in resolution or lookup, including cancellation, are swallowed and reported
            // as null; only an invalid credential throws.
            try
            {
                var resolvedFedId = fedId.ResolveFedId(World);
                return ManagerRoot.GetChildByName(resolvedFedId, recursive);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
            }
            return null;
        }

        public async Task<T> GetUserComponentAsync<T>(CancellationToken ct) where T : class
        {
            return await GetUserComponentAsync<T>(Credential.Me, ct);
        }

        public async Task<T> GetUserComponentAsync<T>(Credential fedId, CancellationToken ct) where T : class
        {
            var resolvedFedId = await fedId.ResolveFedIdAsync(World, ct);
            ct.ThrowIfCancellationRequested();

            var tcs = GetComponentTaskCompletionSource(resolvedFedId, typeof(T));
            return await tcs.Task.WithCancellation(false, ct) as T;
        }

        public T GetUserComponent<T>() where T : class => GetUserComponent<T>(Credential.Me);

        public T GetUserComponent<T>(Credential fedId) where T : class
        {
            var resolvedFedId = fedId.ResolveFedId(World);
            if (!resolvedFedId.IsValid)
                throw new ArgumentException($"credential {resolvedFedId} is not a valid credential");

            var tcs = GetComponentTaskCompletionSource(resolvedFedId, typeof(T));
            // Never waits: returns null if the component has not registered yet, though the call
            // leaves a pending entry for a later registration to complete.
            return tcs.Task.IsCompletedSuccessfully ? tcs.Task.Result as T : default;
        }
    }
}
