/*
 * Holds per-operation state for template conversion and falls back to a base context for anything
 * it lacks: keyed data, converters, type resolvers, error handler, default type name, and the
 * stacks of instances and node names being processed. Lookups try local entries in insertion
 * order, then recurse into the base. References that cannot be resolved during a pass are queued,
 * and LateResolveReferences later resolves them or hands them up to a non-shared parent context.
 * Converters that support a target type are cached per type, and the cache is cleared whenever a
 * converter is added.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Util;

namespace Ixtarex.Templates
{
	public class TemplateContext
	{
        public enum ExternalReferenceModeType { Automatic, Ignore, Preserve, NotAllowed }

        /// <summary>
        /// Records where a resolved reference must be stored (the instance and node) and how to
        /// find it (a root object plus a property path).
        /// </summary>
        private struct UnresolvedReference
        {
            public object SourceInstance;
            public TNode SourceNode;
			public object ReferencedRoot;
            public string ReferencedPath;
        }

        private ITemplateErrorHandler errorHandler = null;
		private string defaultTypeName = null;
		private TemplateContext baseContext = null;
		private List<ITemplateConverter> converters = new List<ITemplateConverter>();
		private List<ITemplateTypeResolver> resolvers = new List<ITemplateTypeResolver>();
		private List<UnresolvedReference> unresolvedReferences = new List<UnresolvedReference>();
		
        private Dictionary<string, object> data = new Dictionary<string, object>();
		private Stack<object> instances = new Stack<object>();
		private Stack<TName> nodeNames = new Stack<TName>();
		
        private ConcurrentDictionary<Type, List<ITemplateConverter>> typeConverters = new ConcurrentDictionary<Type, List<ITemplateConverter>>();
		
		public TemplateContext(TemplateContext baseContext)
		{
			this.baseContext = baseContext;
		}
		
		/// <summary>
		/// Without an explicit base, chains to the shared default context, or to the global one
		/// when defaultBase is false, which skips converters and resolvers registered through
		/// TemplateActivator.
		/// </summary>
		public TemplateContext(bool defaultBase = true)
		{
			if (defaultBase)
				baseContext = TemplateActivator.DefaultContext;
			else
				baseContext = TemplateActivator.GlobalContext;
		}
		
		public object this[string key]
		{
			get { return Get(key); }
			set { Set(key, value); }
		}
		
		/// <summary>
		/// Local values shadow inherited ones; with inherit false, only this context's data is
		/// searched.
		/// </summary>
		public object Get(string key, bool inherit = true)
		{
            if(data == null)
                return null;

			object ret;
			if(!data.TryGetValue(key, out ret) && inherit && baseContext != null)
				ret = baseContext.Get(key, inherit);
			
			return ret;
		}
		
		/// <summary>
		/// A stored null and a missing key both give defaultValue; a stored value of another type
		/// throws on the cast.
		/// </summary>
		public T Get<T>(string key, T defaultValue, bool inherit = true)
		{
			object ret = Get(key, inherit);
			if(ret != null)
				return (T)ret;
			return defaultValue;
		}
		
		/// <summary>
		/// Setting null removes the key, so a base context's value becomes visible again through
		/// Get.
		/// </summary>
		public void Set(string key, object value)
		{
            if(data == null && value != null)
                data = new Dictionary<string, object>();

			if(value == null)
				data.Remove(key);
			else
				data[key] = value;
		}
		
		public void PushInstance(object instance)
		{
			if(instance == null)
				throw new ArgumentNullException();
			
			instances.Push(instance);
		}
		
		/// <summary>
		/// Falls back to the base's top instance, so a nested context sees the outer object being
		/// built.
		/// </summary>
		public object PeekInstance()
		{
            if(instances.Count > 0)
			    return instances.Peek();
            return baseContext?.PeekInstance();
		}
		
		/// <summary>
		/// Pops only from this context's own stack and throws when it is empty, so calls must pair
		/// with PushInstance.
		/// </summary>
		public object PopInstance()
		{
			return instances.Pop();
		}

		/// <summary>
		/// Yields innermost first: this context's stack from top to bottom, then the base's.
		/// </summary>
		public IEnumerable<object> Instances
		{
			get 
			{
				foreach(object instance in instances)
					yield return instance;
				if(baseContext != null)
				{
					foreach(object instance in baseContext.Instances)
						yield return instance;
				}
			}
		}
		
		/// <summary>
		/// Parses the path into property names and follows them one at a time through
		/// DefaultConverter.GetNodeValue, returning null as soon as a step yields null; an
		/// unparsable path is reported and gives null.
		/// </summary>
		public object ResolveReference(object referencedRoot, string referencedPath)
		{
			object referencedInstance = referencedRoot;
			IEnumerable<TName> co;
			if(!TName.TryParsePath(referencedPath, out co, TNameType.Property))
            {
                ErrorHandler.OnReferenceNotFound(referencedPath);
				return null;
            }
			
			foreach(TName n in co)
            {
                ITemplateConverter converter = this.GetConverter(referencedRoot);
                if(converter is DefaultConverter)
			        referencedInstance = ((DefaultConverter)converter).GetNodeValue(referencedInstance, n, this);
                else
                    ErrorHandler.OnReferenceNotFound(referencedPath);

                if(referencedInstance == null)
                    return null;
            }
			
			return referencedInstance;
		}
		
		/// <summary>
		/// The reference is only queued here and is looked up when LateResolveReferences runs.
		/// </summary>
		public void AddUnresolvedReference(object sourceInstance, TNode sourceNode, object referencedRoot, string referencedPath)
		{
            unresolvedReferences.Add(new UnresolvedReference() { 
                SourceInstance = sourceInstance, 
                SourceNode = sourceNode, 
                ReferencedRoot = referencedRoot,
                ReferencedPath = referencedPath});
		}

        /// <summary>
        /// Stored in the keyed data, so the mode is inherited from base contexts and is Automatic
        /// when unset anywhere.
        /// </summary>
        public ExternalReferenceModeType ExternalReferenceMode
        {
            get { return Get("ExternalReferenceMode", ExternalReferenceModeType.Automatic); }
            set { this["ExternalReferenceMode"] = value; }
        }

        public ITemplatable ExternalReferenceRoot
        {
            get { return Get<ITemplatable>("ExternalReferenceRoot", null); }
            set { this["ExternalReferenceRoot"] = value; }
        }

		/// <summary>
		/// For each queued reference, resolves the path and sets the result on the source node if
		/// the node's target type accepts it. Unresolved ones go up to the base only while an
		/// instance is being processed and the base is not one of the two shared contexts;
		/// otherwise the error handler is told. The queue is cleared afterwards.
		/// </summary>
		public void LateResolveReferences()
		{
			foreach(UnresolvedReference unres in unresolvedReferences)
			{
				object refInstance = ResolveReference(unres.ReferencedRoot, unres.ReferencedPath);
				
				if(refInstance != null)
				{
					DefaultConverter dc = this.GetConverter(unres.SourceInstance) as DefaultConverter;
					if(dc != null && dc.GetNodeTargetType(unres.SourceInstance, unres.SourceNode.Name).IsAssignableFrom(refInstance.GetType()))
						dc.SetNodeValue(unres.SourceInstance, unres.SourceNode.Name, refInstance, this);
					else
						ErrorHandler.OnReferenceNotFound(unres.ReferencedPath);
				}
                else if(PeekInstance() != null && baseContext != TemplateActivator.DefaultContext && baseContext != TemplateActivator.GlobalContext)
                {
                    baseContext.AddUnresolvedReference(unres.SourceInstance, unres.SourceNode, unres.ReferencedRoot, unres.ReferencedPath);
                }
                else
                {
                    ErrorHandler.OnReferenceNotFound(unres.ReferencedPath);
                }
			}
			
			unresolvedReferences.Clear();
		}
		
		public void AddConverter(ITemplateConverter converter)
		{
			converters.Add(converter);
			// Cached per-type lists may now be incomplete, so the cache is dropped and rebuilt
			// lazily.
			typeConverters.Clear();
        }
		
		/// <summary>
		/// Works out the concrete type from the node's declared type and the target type; gives
		/// null only when both are unknown.
		/// </summary>
		public ITemplateConverter GetConverter(TNode template, Type targetType, out Type convertType)
		{
			convertType = this.ResolveNodeType(template, targetType);
			if(convertType == null && targetType == null)
				return null;

			return GetConverterFromTemplate(template, convertType);
        }

        public ITemplateConverter GetConverter(object instance)
		{
			return GetConverterToTemplate(instance);
        }
		
		/// <summary>
		/// Among converters supporting the type, the first whose CanConvertFromTemplate accepts the
		/// node wins; otherwise the base chain is asked.
		/// </summary>
		protected virtual ITemplateConverter GetConverterFromTemplate(TNode template, Type targetType)
		{
			ITemplateConverter converter = null;
			List<ITemplateConverter> available = GetTypeConverters(targetType);
			if(available != null)
            {
				foreach(ITemplateConverter tc in available)
                {
					if(tc.CanConvertFromTemplate(targetType, template))
                    {
						converter = tc;
						break;
                    }
                }
            }

            if(converter == null && baseContext != null)
				converter = baseContext.GetConverterFromTemplate(template, targetType);

            return converter;
        }

        private List<ITemplateConverter> GetTypeConverters(Type type)
		{
			// With no local converters, nothing is cached and the caller goes straight to the
			// base.
			if(converters.Count <= 0)
				return null;

			// A null result, meaning no supporting converter, is cached too, so each type is
			// scanned once until converters change.
			return typeConverters.GetOrAdd(type, FindTypeConverters);
        }

        private List<ITemplateConverter> FindTypeConverters(Type type)
        {
            List<ITemplateConverter> available = null;
            for(int i = 0, n = converters.Count; i < n; i++)
            {
                if(converters[i].IsTypeSupported(type))
                {
                    if(available == null)
                        available = new List<ITemplateConverter>();

                    available.Add(converters[i]);
                }
            }

            if(available != null)
                return available;

            return null;
        }

		/// <summary>
		/// Unlike the template direction, this checks every local converter in order, without the
		/// per-type cache.
		/// </summary>
		protected virtual ITemplateConverter GetConverterToTemplate(object instance)
		{
			ITemplateConverter converter = converters.FirstOrDefault(c => c.CanConvertToTemplate(instance));
			if(converter == null && baseContext != null)
				converter = baseContext.GetConverterToTemplate(instance);
			
			return converter;
		}
		
		public void AddTypeResolver(ITemplateTypeResolver resolver)
		{
			resolvers.Add(resolver);
		}
		
		/// <summary>
		/// The first resolver to return non-null wins, in the order added; then the base chain is
		/// tried.
		/// </summary>
		public Type ResolveTypeFromName(string typeName)
		{
			Type type = null;
			for(int i = 0; i < resolvers.Count; i++)
			{
				type = resolvers[i].ResolveTypeFromName(typeName);
				if(type != null)
					return type;
			}
			
			if(type == null && baseContext != null)
				type = baseContext.ResolveTypeFromName(typeName);
			
			return type;
		}
		
		public string ResolveNameFromType(Type type)
		{
			string name = null;
			for(int i = 0; i < resolvers.Count; i++)
			{
				name = resolvers[i].ResolveNameFromType(type);
				if(name != null)
					return name;
			}
			
			if(name == null && baseContext != null)
				name = baseContext.ResolveNameFromType(type);
				
			return name;
		}
		
		/// <summary>
		/// A declared type wins if it resolves to a non-generic-definition type assignable to
		/// targetType, e.g. a node declared as a subclass of the target gives the subclass; an
		/// incompatible pair throws. With neither type known, child nodes fall back to
		/// DefaultTypeName and report only a declared name that failed, while other nodes are
		/// reported and get null.
		/// </summary>
		public Type ResolveNodeType(TNode node, Type targetType)
		{
			string nodeType = node.ExtendedType;

			Type type = (nodeType != null ? ResolveTypeFromName(nodeType) : null);
			if(type != null && type.IsGenericTypeDefinition)
				type = null;

			if(type != null && targetType != null && !targetType.IsAssignableFrom(type))
				throw new TemplateException("Declared and target type are incompatible: " + node.Path);

			if(type == null && targetType == null)
			{
                if(node.Name.Type == TNameType.Child)
                {
                    if(nodeType != null)
                        ErrorHandler.OnNodeTypeNotFound(node);
					type = ResolveTypeFromName(DefaultTypeName);
                }
                else
                {
                    ErrorHandler.OnNodeTypeNotFound(node);
                }
			}
			
			return (type ?? targetType);
		}
		
		public ITemplateErrorHandler ErrorHandler
        {
            set { errorHandler = value; }
            get { return GetErrorHandler(this); }
        }

        /// <summary>
        /// The nearest context with a handler set wins; otherwise the activator-wide handler is
        /// used.
        /// </summary>
        public static ITemplateErrorHandler GetErrorHandler(TemplateContext context)
		{
			for(TemplateContext c = context; c != null; c = c.baseContext)
				if(c.errorHandler != null)
					return c.errorHandler;
			return TemplateActivator.DefaultErrorHandler;
		}
		
		public string DefaultTypeName
		{
			set 
			{ 
				defaultTypeName = value; 
			}
			get 
			{ 
				return defaultTypeName ?? baseContext?.DefaultTypeName; 
			}
		}
		
		public void PushNode(TName node)
		{
			nodeNames.Push(node);
		}
		
		/// <summary>
		/// Popping an empty stack is ignored here, unlike PopInstance.
		/// </summary>
		public void PopNode()
		{
			if(nodeNames.Count > 0)
				nodeNames.Pop();
		}
		
		public IEnumerable<TName> NodeNames
		{
			get 
			{ 
				foreach(TName node in nodeNames)
					yield return node;
				if(baseContext != null)
				{
					foreach(TName node in baseContext.NodeNames)
						yield return node;
				}
			}
		}

    }
	
	/// <summary>
	/// Follows DelegatedObject links until reaching an object that does not delegate, which may be
	/// null.
	/// </summary>
	public static class ITemplateObjectDelegateExt
	{
		public static object GetFinalDelegatedObject(this ITemplateObjectDelegate tod)
		{
			object dobj = tod.DelegatedObject;
			while(dobj is ITemplateObjectDelegate)
				dobj = ((ITemplateObjectDelegate)dobj).DelegatedObject;
			return dobj;
		}
	}

}
