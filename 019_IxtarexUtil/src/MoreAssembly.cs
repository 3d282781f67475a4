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

        /// <summary>
        /// Loads the named assembly into the domain; an assembly already loaded is returned as it is.
        /// </summary>
        public static Assembly AppDomainLoad(System.AppDomain domain, string name)
        {
            return domain.Load(name);
        }
    }
}
