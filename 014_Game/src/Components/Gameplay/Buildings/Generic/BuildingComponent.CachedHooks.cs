/*
 * Finds, optionally creates, and caches named child objects (hooks) that other parts of the
 * building attach things to. It keeps their local positions consistent with the building's
 * rotation by swapping X and Z.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Game.Components.Gameplay.Buildings.Utils;
using Game.Components.Map;
using Game.Utils;
using Ixtarex.Util;
using Game.Utils.Extensions;

namespace Game.Components.Gameplay.Buildings.Generic
{
    public partial class BuildingComponent
    {
        private Dictionary<string, GameObject> _cachedHooks = new Dictionary<string, GameObject>();
        private const string BASE_HOOK_PATH = "Visual/GeneratedComposedRoot";

        /// <summary>
        /// The swap restores the original position when applied twice, so calling this on each
        /// rotation toggle keeps every cached hook in step.
        /// </summary>
        private void _RotateHooks()
        {
            foreach (var hook in _cachedHooks.Values)
            {
                if (hook != null)
                {
                    _RotateHook(hook);
                }
            }
        }
        private void _RotateHook(GameObject hook)
        {
            foreach (var child in hook.Children)
            {
                _RotateHook(child);
            }
            hook.LocalPosition = new Vector3(hook.LocalPosition.Z, hook.LocalPosition.Y, hook.LocalPosition.X);
        }

        /// <summary>
        /// Lookup order is the cache, then the generated composed root (falling back to a search
        /// from the building), then the building object itself. A cached null is returned as is
        /// unless create is set. Created hooks are not serialized and have slashes in their name
        /// replaced, so 'OtherAnchors/InfoBubble' becomes a child named 'OtherAnchors_InfoBubble'.
        /// A null result is cached too.
        /// </summary>
        protected GameObject GetHook(string path, bool create = false, bool ignoreCache = false)
        {
            if (GameObject.Parent == null)
                return null;

            GameObject cachedHook = null;
            if (!ignoreCache && _cachedHooks.TryGetValue(path, out cachedHook) && (cachedHook != null || !create))
                return cachedHook;

            var root = GameObject.FindObject(BASE_HOOK_PATH);
            if (root != null)
            {
                cachedHook = root.FindObject(path) ?? GameObject.FindObject(path);
            }
            else
            {
                root = GameObject;
                cachedHook = root.FindObject(path);
            }

            if (cachedHook == null && create)
            {
                cachedHook = root.AddGameObject(null, path.Replace('/', '_'), options: CreateOptions.NotSerialized);
            }

            // A freshly found or created hook gets the X/Z swap when the building is already
            // rotated.
            if (cachedHook != null && IsRotated)
            {
                _RotateHook(cachedHook);
            }

            return _cachedHooks[path] = cachedHook;
        }
    }
}
