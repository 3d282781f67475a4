/*
 * Walks a game object hierarchy depth first, each parent before its children, and lazily yields
 * the objects that count as tagged by a TagComponent type. Tagging is inherited: each object
 * starts from its parent's result, and an object carrying the component replaces that result with
 * the component's Ignore flag. So one tag marks a whole subtree, and an ignoring tag lower down
 * cuts part of it out again. Editor-only objects, and disabled ones where Enabled is checked, are
 * skipped together with all their descendants.
 */
namespace Ixtarex.Engine
{
    using System.Collections.Generic;
    using System.Linq;

    public static class GameObjectTagExtension
    {
        public static IEnumerable<GameObject>
        EnumerateTaggedGameObjects<T>(this GameObject gameObject, bool defaultTagged = false) where T : TagComponent
        {
            if (gameObject.Enabled && !gameObject.EditorOnly)
            {
                bool tagged = defaultTagged;
                var component = gameObject.GetComponent<T>();
                if (component != null)
                {
                    tagged = !component.Ignore;
                }

                if (tagged)
                {
                    yield return gameObject;
                }

                // Passes this object's result down as the children's default, so a descendant
                // without its own component follows the nearest ancestor that has one; the root's
                // default comes from defaultTagged.
                foreach (var child in gameObject.Children.SelectMany(g => g.EnumerateTaggedGameObjects<T>(tagged)))
                {
                    yield return child;
                }
            }
        }


        public static IEnumerable<GameObject>
        EnumerateTaggedGameObjectsWithoutEnableCheck<T>(this GameObject gameObject, bool defaultTagged = false) where T : TagComponent
        {
            // Same walk as above without the Enabled test, so disabled objects and their subtrees
            // are still visited.
            if (!gameObject.EditorOnly)
            {
                bool tagged = defaultTagged;
                var component = gameObject.GetComponent<T>();
                if (component != null)
                {
                    tagged = !component.Ignore;
                }

                if (tagged)
                {
                    yield return gameObject;
                }

                foreach (var child in gameObject.Children.SelectMany(g => g.EnumerateTaggedGameObjectsWithoutEnableCheck<T>(tagged)))
                {
                    yield return child;
                }
            }
        }

        public static IEnumerable<GameObject>
        EnumerateTaggedGameObjects<T, U>(this GameObject gameObject, bool defaultTagged = false) where T : TagComponent where U : TagComponent
        {
            if (gameObject.Enabled && !gameObject.EditorOnly)
            {
                bool tagged = defaultTagged;
                var component1 = gameObject.GetComponent<T>();
                var component2 = gameObject.GetComponent<U>();
                if (component1 != null || component2 != null)
                {
                    // A missing component counts as the inherited default. Example: T present with
                    // Ignore true, U missing, inherited true gives false || true, so the object is
                    // tagged; with inherited false it is not.
                    tagged = (component1 != null ? !component1.Ignore : defaultTagged) || (component2 != null ? !component2.Ignore : defaultTagged);
                }

                if (tagged)
                {
                    yield return gameObject;
                }

                foreach (var child in gameObject.Children.SelectMany(g => g.EnumerateTaggedGameObjects<T, U>(tagged)))
                {
                    yield return child;
                }
            }
        }
    }
}
