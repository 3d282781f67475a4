/*
 * Maps template type names to types defined in one assembly and back, letting names leave out a
 * configured default namespace. Name lookups are cached per name in a concurrent dictionary, so a
 * name that fails to resolve is cached as null as well.
 */
using System;
using System.Reflection;
using Ixtarex.Util;
using System.Collections.Concurrent;

namespace Ixtarex.Templates
{
	public class DefaultTemplateTypeResolver : ITemplateTypeResolver
	{
        private ConcurrentDictionary<string, Type> cachedResolvedTypes = new ConcurrentDictionary<string, Type>();

        public DefaultTemplateTypeResolver(Assembly assembly, string defaultNamespace = null)
        {
            Assembly = assembly;
            // The namespace is kept with a trailing dot so it can be prepended or stripped
            // directly; with "Game", the type "Game.Unit" is named "Unit".
            DefaultNamespace = (defaultNamespace != null ? defaultNamespace + "." : null);
        }
        
        private Type resolveTypeFromName(string name)
        {
            Type type = Assembly.GetType(name);
            if(type == null && DefaultNamespace != null)
                type = Assembly.GetType(DefaultNamespace + name);
            
            return type;
        }
		
		public Type ResolveTypeFromName(string name)
		{
            return cachedResolvedTypes.GetOrAdd(name, resolveTypeFromName);
		}
		
		public string ResolveNameFromType(Type type)
        {
            // Types from other assemblies give null, so another resolver can answer.
            if(type.Assembly != Assembly)
                return null;

			string name = type.FullName;
			if(DefaultNamespace != null && name.StartsWith(DefaultNamespace))
				name = name.Substring(DefaultNamespace.Length);
			return name;
		}

        public string DefaultNamespace { get; private set; }
        public Assembly Assembly { get; private set; }
    }
}
