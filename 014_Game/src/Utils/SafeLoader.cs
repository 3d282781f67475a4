/*
 * Gives callers access to one instance of type T held by a Loader<T>. Callbacks from every OnLoad
 * and OnClientLoad overload end up in Loader.Register. The world- and component-based overloads do
 * nothing when the world is null, and the component variants pass the caller as context. In that
 * same case the instance getters return null, or a task already completed with null.
 */
using Ixtarex.Engine;

namespace Game.Utils
{
    public class SafeLoader<T> where T : Component
    {
        public T Client => _client.Instance;

        public void RaiseLoad(T instance) => _client.SetInstance(instance);

        public void ClearInstance(T instance) => _client.ClearInstance(instance);

        /// <summary>
        /// No cancellation is sent for a null component or for one without a World.
        /// </summary>
        public void CancelOnLoad(Component component, Loader<T>.Handler cleaner=null)
        {
            if (component?.World != null) _client.CancelRegistration(component, cleaner);
        }

        public void OnLoad(Loader<T>.Handler callback, object context=null)
        {
            if (callback != null)
            {
                _client.Register(callback, context);
            }
        }
        public void OnClientLoad(Loader<T>.Handler callback, object context=null)
        {
            if (callback != null)
            {
                OnLoad(inst => callback(inst), context);
            }
        }
        /// <summary>
        /// Despite its name, this forwards to OnClientLoad, which wraps the callback and registers
        /// it.
        /// </summary>
        public void OnLoad(World world, Loader<T>.Handler callback, object context=null)
        {
            if (world != null)
            {
                OnClientLoad(callback, context);
            }
        }
        public void OnClientLoad(World world, Loader<T>.Handler callback, object context=null)
        {
            if (world != null)
            {
                OnClientLoad(callback, context);
            }
        }
        
        public void OnLoad(Component caller, Loader<T>.Handler callback) => OnLoad(caller?.World, callback, caller);
        public void OnClientLoad(Component caller, Loader<T>.Handler callback) => OnClientLoad(caller?.World, callback, caller);
        public T GetInst(World world) => world == null ? null : Client;
        public T GetInst(Component context) => GetInst(context?.World);
        public T GetInst(Ixtarex.Engine.UI.Flash.Display.Stage context) => GetInst(context?.World);
        public System.Threading.Tasks.Task<T> GetClientAsync(System.Threading.CancellationToken ct) => _client.WaitForInstance(ct);
        public System.Threading.Tasks.Task<T> GetInstAsync(World world, System.Threading.CancellationToken ct)
            => world == null ? System.Threading.Tasks.Task.FromResult<T>(null) : GetClientAsync(ct);

        public System.Threading.Tasks.Task<T> GetInstAsync(Component component, System.Threading.CancellationToken ct)
            => GetInstAsync(component?.World, ct);

        private Loader<T> _client = new Loader<T>();
    }
}
