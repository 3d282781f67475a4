/*
 * Holds the single loaded instance of a component type and lets callers act on it whether or not
 * it has arrived. Register runs a handler at once if the instance is set, otherwise queues it with
 * an optional owner context; SetInstance fires the queued handlers once and drops them.
 * CancelRegistration works by context: before loading it removes that context's pending handlers,
 * after loading it runs a cleaner on the instance. WaitForInstance polls instead of using the
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

using Ixtarex.Engine;

namespace Game.Utils
{
    public class Loader<T> where T : Component
    {
        public delegate void Handler(T instance);

        public T Instance { get; private set; } = null;

        private event Handler _OnLoaded;

        private List<(Handler, object)> _handlers = new List<(Handler, object)>();

        private void _RegisterHandler(Handler h, object owner)
        {
            _handlers.Add((h, owner));
            _OnLoaded += h;
        }

        /// <summary>
        /// A null owner never matches, so handlers registered without a context cannot be
        /// cancelled.
        /// </summary>
        private bool _IsHandlerTarget((Handler, object) h, object t)
        {
            if (h.Item2 != null && h.Item2 == t)
                return true;

            return false;
        }

        private void _UnregisterHandlerForContext(object context)
        {
            _handlers.RemoveAll(h =>
            {
                if (_IsHandlerTarget(h, context))
                {
                    _OnLoaded -= h.Item1;
                    return true;
                }
                return false;
            });
        }

        /// <summary>
        /// Only the first instance is kept, until ClearInstance with that same object empties it
        /// again.
        /// </summary>
        public void SetInstance(T instance)
        {
            if (Instance == null)
            {
                Instance = instance;
                _OnLoaded?.Invoke(instance);
                _OnLoaded = null;
                _handlers.Clear();
            }
        }

        public void ClearInstance(T instance)
        {
            if (instance == Instance)
                Instance = null;
        }

        public void CancelRegistration(object context, Handler cleaner)
        {
            if (Instance == null)
                _UnregisterHandlerForContext(context);
            else
            {
                if (cleaner == null)
                    return;

                cleaner(Instance);
            }
        }

        public void Register(Handler h, object context = null)
        {
            if (h != null)
            {
                if (Instance == null)
                    _RegisterHandler(h, context);
                else
                    h(Instance);
            }
        }

        /// <summary>
        /// Checks about once a millisecond; cancelling ct throws from Task.Delay rather than
        /// returning.
        /// </summary>
        public async Task<T> WaitForInstance(CancellationToken ct)
        {
            while (Instance == null)
            {
                await Task.Delay(1, ct);
            }

            return Instance;
        }

        
    }
}
