/*
 * Builds the list of application assemblies once, on the first request, and hands every later
 * caller that same list. It also holds a replaceable static delegate for judging whether an
 * assembly name is external.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ixtarex.Util;

namespace Ixtarex.Sequences
{
	public class AssemblyManager
	{
		public delegate bool IsExternalAssemblyDelegate(string assemblyName);

		public static IsExternalAssemblyDelegate IsExternalAssembly = null;

		private static bool isInitialized = false;
		private static void Initialize()
		{
			if (isInitialized)
			{
				return;
			}

			isInitialized = true;
		}

		private static List<Assembly> cachedAssemblies = null;
		private static List<Assembly> externalAssemblies = new List<Assembly>();

		public static IEnumerable<Assembly> GetAllAssemblies()
		{
			// The first call fills the cache, and later calls return that same list instance.
			if (cachedAssemblies == null)
			{
				cachedAssemblies = MoreReflection.GetApplicationAssemblies().ToList();
			}

			return cachedAssemblies;
		}
	}
}
