/*
 * Creates a resource by reflection, calling the type's public static LoadResource method with the
 * name; a null or empty name returns null.
 */
using Ixtarex.Engine;
using System;

namespace Ixtarex.Engine
{
    public static class ResourceLoader
    {
        public static IResource Instanciate(Type type, string resourceName)
        {
            if (string.IsNullOrEmpty(resourceName))
                return null;

            return (IResource)type
                .GetMethod("LoadResource")
                .Invoke(null, new object[] { resourceName });
        }
    }
}
