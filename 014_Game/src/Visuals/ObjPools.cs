/*
 * Reuses GameObject instances built from template files, keeping one pool per template path in
 * static state shared across calls. ObtainInstance creates a pool the first time a path is
 * requested. It then hands out a live pooled object, or instantiates the template, which is loaded
 * lazily and cached. ReturnInstance disables an object, detaches it, parks it at a far position
 * and pushes it back. New objects go by default under a shared, non-saved container in the world
 * root. FlushTemplates drops cached templates so they reload on next use, and FlushPools destroys
 * the pooled objects.
 */
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Game.Visuals
{
    public static class ObjPools
    {
        private const string OBJECTS_CONTAINER = "ObjPool";
        private static GameObject _parent;

        private static readonly Vector3 DISABLED_POSITION = new Vector3 (0f, 100000f, 0f);
        private static GameObject _GetParent(World w)
        {
            // The cached container is looked up again when it is null or disposed, and is created
            // only if the world root has no child of that name.
            if (_parent == null || _parent.IsDisposed())
            {
                // Set parent
                _parent = w.Root.GetChildByName(OBJECTS_CONTAINER, false);
                if (_parent == null)
                {
                    _parent = w.Root.AddGameObject((TObject)null, OBJECTS_CONTAINER);
                    _parent.CanSave = false;
                }
            }

            return _parent;
        }

        private static Dictionary<string, PoolInfo> _pools = new Dictionary<string, PoolInfo>();

        internal static void FlushTemplates()
        {
            _pools.Values.ForEach(d => d.FlushTemplate());
        }
        
        internal static void FlushPools()
        {
            _pools.Values.ForEach(d => d.FlushPool());
        }

        internal static GameObject ObtainInstance(World w, string path, Vector3 position, GameObject parent = null, bool needReset = false)
        {
            // A null, empty or whitespace path returns null without creating a pool.
            if (!string.IsNullOrWhiteSpace(path))
            {
                // Retrieve or create PoolInfo
                PoolInfo pool;
                if (!_pools.TryGetValue(path, out pool))
                {
                    _pools.Add(path, pool = new PoolInfo(path));
                }

                // Obtain
                return pool.Obtain(position, parent ?? _GetParent(w), needReset);
            }

            return null;
        }

        internal static void ReturnInstance(World w, string path, GameObject obj)
        {
            PoolInfo pool;
            // An object whose path has no pool is not pooled and is left as it is, still enabled.
            if (obj != null && path != null && _pools.TryGetValue(path, out pool))
            {
                // Return to pool
                pool.Return(obj);
            }
        }

        private class PoolInfo
        {
            private string _path;
            private TObject _template;
            private TObject _Template => _template ?? (_template = TObject.FromFile(_path));
            private Stack<GameObject> _pool = new Stack<GameObject>();

            public PoolInfo(string path)
            {
                _path = path;
            }

            public void FlushTemplate() => _template = null;
            public void FlushPool()
            {
                _pool.ForEach(o => o.Destroy () );
                _pool.Clear();
            }

            public GameObject Obtain(Vector3 position, GameObject parent, bool needReset)
            {
                // Disposed objects popped here are discarded and the next one is tried; an empty
                // pool falls through to instantiating the template.
                while (_pool.Count > 0)
                {
                    var obj = _pool.Pop();
                    if (!obj.IsDisposed())
                    {
                        // Get lost template changes
                        if (needReset)
                        {
                            // With needReset the template is applied again to undo changes made
                            // while the object was in use.
                            _Template.ApplyTo(obj);
                        }

                        // Init object
                        obj.WorldPosition = position;
                        obj.Parent = parent;
                        obj.Enabled = true;
                        return obj;
                    }
                }
                return parent.AddGameObject(_Template, position: position);
            }

            public void Return(GameObject obj)
            {
                // Disable
                obj.Enabled = false;
                obj.Parent = null;
                obj.WorldPosition = DISABLED_POSITION;
                _pool.Push(obj);
            }
        }
    }
}
