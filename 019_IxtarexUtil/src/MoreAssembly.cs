using System.Collections.Generic;
using System.Reflection;

namespace Ixtarex.Util
{
    public static class MoreAssembly
    {
        /// <summary>
        /// An assembly is valid when all of its types load.
        /// </summary>
        public static bool IsAssemblyValid(Assembly assembly)
        {
            IEnumerable<System.Type> types;
            return assembly.TryGetTypes(out types);
        }
    }
}
