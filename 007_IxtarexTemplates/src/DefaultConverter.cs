using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using Ixtarex.Util;

namespace Ixtarex.Templates
{
    /// <summary>
    /// Default template converter for every type assignable to Type. Subclasses change how
    /// instances are created, bound and which properties are kept by overriding the virtual hooks.
    /// </summary>
    public class DefaultConverter : ITemplateConverter
    {
        public Type Type { get; private set; }

        /// <summary>
        /// Property lookups are cached per runtime type. A null entry records that the name was
        /// checked and rejected by KeepProperty, so the check is not repeated.
        /// </summary>
        private ConcurrentDictionary<Type, ConcurrentDictionary<string, PropertyReference>> propertyReferences = new ConcurrentDictionary<Type, ConcurrentDictionary<string, PropertyReference>>();
        private static Func<Type, ConcurrentDictionary<string, PropertyReference>> createPropRefDict = x => new ConcurrentDictionary<string, PropertyReference>();

        /// <summary>
        /// Records the types whose whole property set is already in propertyReferences. Access to
        /// it is under a lock, because conversion can run on several threads.
        /// </summary>
        private HashSet<Type> cachedTypes = new HashSet<Type>();

        public DefaultConverter(Type type)
        {
            Type = type;
        }

        public virtual bool CanConvertToTemplate(object sourceInstance)
        {
            return Type.IsAssignableFrom(sourceInstance.GetType());
        }

        /// <summary>
        /// Builds a node for the instance and one child node per property, child and layer. When
        /// the context asks for overrides only, the node for the instance itself may be skipped,
        /// and it is then created lazily when the first child node is added.
        /// </summary>
        public virtual TNode ConvertToTemplate(object sourceInstance, TemplateContext context)
        {
            TNode result = null;

            // If the instance declared as overriding a template,
            // make an object to capture what it overrides.
            var overrideObject = sourceInstance as ITemplatable;
            // All three override flags are false for non-templatable instances, whatever the
            // context contains.
            bool overridesOnly = overrideObject != null && context.Get<bool>("Override", false);
            bool overrideLayers = overrideObject != null && context.Get<bool>("OverrideLayers", false);
            bool templateChildrenAsReferences = overrideObject != null && context.Get<bool>("NoTemplateChildren", false);

            var templateRoot = (ITemplatable)context["TemplateRoot"];

            if (overrideObject == null)
            {
                result = CreateTemplateNode(sourceInstance, context);
            }
            else if (!overridesOnly)
            {
                result = CreateTemplateNode(sourceInstance, context);
            }
            else if (overrideObject == templateRoot || // If this is the template root we always create a node
                     (!templateChildrenAsReferences && // If we are overriding we create a node unless templateChildrenAsReferences is true
                      (!overrideObject.IsTemplated() || overrideObject.IsTemplateRoot()))) // and this child is not templated in the original template or is the template root
            {
                result = CreateTemplateNode(sourceInstance, context);
                // Recording the template being overridden lets the saved node be layered over it
                // again on load.
                result.DeclaredBase = overrideObject.Template;
            }

            // Write out all the instances 'predeclared' template properties and children.
            // This allows the object to declare template properties and children at runtime,
            // on instances where they may not be explicitly declared on the prototype.
            foreach (var name in GetNodeNames(sourceInstance, overridesOnly, overrideLayers))
            {
                context.PushNode(name);

                object nodeValue = GetNodeValue(sourceInstance, name, context);
                nodeValue = ResolveChildValue(nodeValue, context);

                TNode node = null;

                if (name.Type == TNameType.Property || name.Type == TNameType.Index)
                {
                    if (nodeValue is ITemplatable)
                    {
                        var templatableValue = (ITemplatable)nodeValue;

                        // See if it's referencing something in the hierarchy of the original object template root.
                        var path = templatableValue.GetPathFromRoot(templateRoot);

                        // If it references something outside the original object template root,
                        // handle the external reference as configured in the context.
                        if (path == null)
                        {
                            var externalMode = context.ExternalReferenceMode;
                            var externalRoot = context.ExternalReferenceRoot;

                            // Ignore or Preserve cause an automatic mode if one is not provided
                            if (externalMode == TemplateContext.ExternalReferenceModeType.Automatic)
                            {
                                // Use root and preserve if it's available
                                externalMode = externalRoot != null ?
                                               TemplateContext.ExternalReferenceModeType.Preserve :
                                               TemplateContext.ExternalReferenceModeType.NotAllowed;
                            }

                            // With an externa mode set to Ignore or Preserve...
                            if (externalMode == TemplateContext.ExternalReferenceModeType.Ignore ||
                                externalMode == TemplateContext.ExternalReferenceModeType.Preserve)
                            {
                                // If the external reference mode is preserve but there is not root, we've hit a misconfiguration error.
                                if (externalRoot == null && externalMode == TemplateContext.ExternalReferenceModeType.Preserve)
                                {
                                    throw new TemplateException("External Reference Mode wants to preserve, but has no ExternalReferenceRoot");
                                }

                                // In Ignore mode this path is only computed and then discarded.
                                path = templatableValue.GetPathFromRoot(externalRoot);

                                // If the external reference mode is Ignore, we are done.
                                if (externalMode == TemplateContext.ExternalReferenceModeType.Ignore)
                                {
                                    var currentNodePath = TName.BuildPath(context.NodeNames.Reverse());
                                    TemplateContext.GetErrorHandler(context)
                                        .OnReferenceIgnored(sourceInstance, name, currentNodePath, templatableValue.ToString());
                                    context.PopNode();
                                    // The node pushed above must be popped before skipping, or
                                    // every following name would be resolved under the wrong path.
                                    continue;
                                }

                                // With automatic or preserve mode, the external reference gets persisted as is, and prefixed.
                                if (path != null)
                                {
                                    // The prefix tells ConvertFromTemplate to resolve against
                                    // ExternalReferenceRoot instead of the template root. For
                                    // example, "/A/B" is stored as "external:/A/B".
                                    path = "external:" + path;
                                }
                            }
                        }

                        if (path == null)
                        {
                            // This is reached for NotAllowed mode, or when the value is not under
                            // the external root either.
                            throw new TemplateException(string.Format("Reference outside of template at '{0}{1}'.", result.Path, name.ToString(true, false)));
                        }

                        node = new TValue(path);
                        if (TemplateManager.TagKnownReferences)
                        {
                            node.IsTaggedReference = true;
                        }
                    }
                }

                // If it's not a property reference write out the value normally.
                if (node == null)
                {
                    node = TemplateActivator.CreateTemplate(nodeValue, context);
                    if (node != null)
                    {
                        // If we are saving an override, and the child is templatable, only keep the declared type
                        // when the child is not templated in the original (because this node is basically new).
                        var templatableValue = name.Type == TNameType.Child ? (nodeValue as ITemplatable) : null;
                        bool keepDeclaredType = true;
                        if (overridesOnly && templatableValue != null)
                        {
                            keepDeclaredType = !templatableValue.IsTemplated();
                        }
                        // Attributes are always strings, There's no need for declared types therein
                        else if (name.Type == TNameType.Attribute)
                        {
                            keepDeclaredType = false;
                        }
                        // If the target type matches exactly or if the target type is a value type, then the type is redundant.
                        // Only save the type if the underlying type is different from the target type.
                        else
                        {
                            var targetNodeType = name.Type == TNameType.Property || name.Type == TNameType.Index ?
                                                 GetNodeTargetType(sourceInstance, name) : null;
                            // A value type always matches its declared property type. A reference
                            // type needs the declared type saved only when the runtime type
                            // differs, for example a subclass assigned to a base-typed property.
                            var isJustSubclass = targetNodeType != null && nodeValue != null && !targetNodeType.IsValueType() && targetNodeType != nodeValue.GetType();
                            keepDeclaredType = targetNodeType == null || isJustSubclass;
                        }

                        if (!keepDeclaredType)
                        {
                            node.DeclaredType = null;
                        }
                    }
                }

                if (node != null)
                {
                    node.Name = name;
                    if (result == null)
                    {
                        // This is the lazy creation for the override case where the instance
                        // itself got no node above.
                        result = CreateTemplateNode(sourceInstance as ITemplatable, context);
                    }
                    result.Add(node);
                }
                context.PopNode();
            }
            return result;
        }

        public bool IsTypeSupported(System.Type targetType)
        {
            return Type.IsAssignableFrom(targetType);
        }

        public virtual bool CanConvertFromTemplate(System.Type targetType, TNode sourceNode)
        {
            // Strings are excluded so that a string property is never treated as a reference or an
            // object.
            return targetType != typeof(string) &&
                   (
                       Type.IsAssignableFrom(targetType) ||
                       IsReference(targetType, sourceNode)
                   );
        }

        /// <summary>
        /// A node is a reference when it sits at a property or index, holds a string value, and the
        /// target type is templatable.
        /// </summary>
        public virtual bool IsReference(Type targetType, TNode sourceNode)
        {
            var isReference = sourceNode.Name.Type == TNameType.Property || sourceNode.Name.Type == TNameType.Index;
            isReference &= sourceNode.GetValue<string>() != null;
            isReference &= typeof(ITemplatable).IsAssignableFrom(targetType);
            return isReference;
        }

        public virtual bool IsReference(object instance, TName name)
        {
            return (name.Type == TNameType.Property || name.Type == TNameType.Index) && instance is ITemplatable;
        }

        public virtual object ConvertFromTemplate(System.Type targetType, TNode sourceNode, TemplateContext context)
        {
            // Null values
            if (!targetType.IsValueType() && sourceNode is TValue && ((TValue)sourceNode).ValueType == TValueType.Null)
            {
                return null;
            }

            // If this is a reference, lookup the reference and use it if it's found.
            // For program runtime reference fixups this will remove the nodes so they won't be touched anymore.
            bool needsLateResolve = false;
            // References are resolved to existing instances instead of creating new objects.
            // Unresolved ones are queued for LateResolveReferences.
            if (IsReference(targetType, sourceNode))
            {
                string referenceString = sourceNode.GetValue<string>();

                object root = null;

                if (referenceString.StartsWith("external:"))
                {
                    var externalMode = context.ExternalReferenceMode;
                    var externalRoot = context.ExternalReferenceRoot;

                    // Ignore or Preserve cause an automatic mode if one is not provided
                    if (externalMode == TemplateContext.ExternalReferenceModeType.Automatic)
                    {
                        // Use root and preserve if it's available
                        externalMode = externalRoot != null ?
                                       TemplateContext.ExternalReferenceModeType.Preserve :
                                       TemplateContext.ExternalReferenceModeType.NotAllowed;
                    }

                    // Replace removes every occurrence of the prefix, not just the leading one.
                    string externalReference = referenceString.Replace("external:", "");

                    if (externalMode == TemplateContext.ExternalReferenceModeType.Ignore)
                    {
                        return null;
                    }
                    else if (externalMode == TemplateContext.ExternalReferenceModeType.NotAllowed)
                    {
                        throw new TemplateException("External reference " + externalReference + " not allowed in this context");
                    }
                    else if (externalMode == TemplateContext.ExternalReferenceModeType.Preserve)
                    {
                        if (externalRoot == null)
                        {
                            throw new TemplateException("No external reference root provided in template context to resolve reference " + externalReference);
                        }

                        root = externalRoot;
                        referenceString = externalReference;
                    }
                }
                else
                {
                    // Internal references resolve against the first instance being loaded whose
                    // template, or one of its bases, is this node's root.
                    root = context.Instances
                                  .OfType<ITemplatable>()
                                  .FirstOrDefault(o => o.Template.BasesAndSelf().Any(t => t == sourceNode.Root));
                }

                if (root == null)
                {
                    throw new TemplateException(string.Format("Reference '{0}' could not be resolved. Root not found.", referenceString));
                }

                var result = context.ResolveReference(root, referenceString);

                // Filter out incompatible types
                if (result != null && !targetType.IsAssignableFrom(result.GetType()))
                {
                    result = null;
                }

                if (result == null)
                {
                    context.AddUnresolvedReference(context.PeekInstance(), sourceNode, root, referenceString);
                }

                if (TemplateManager.TagKnownReferences)
                {
                    sourceNode.IsTaggedReference = true;
                }
                return result;
            }

            // Create the new instance
            object instance = null;

            // Try to bind instance first

            var parent = context.PeekInstance();
            // With no parent instance this is the root, which may be loaded into an existing
            // object supplied through the context.
            if (parent == null)
            {
                instance = context["ExistingRoot"];
            }
            else
            if (parent is ITemplatable)
            {
                var templatableParent = (ITemplatable)parent;
                var parentTemplateObject = templatableParent.Template;

                // Stop processing if the objects template is marked as a loading error to avoid a cascade of non helpful errors
                if (parentTemplateObject != null && (parentTemplateObject.GetExtendedError() != TObject.Error.None))
                {
                    return null;
                }

                // Reusing the existing child lets a reload update objects in place instead of
                // replacing them.
                instance = templatableParent.GetTemplateChild(sourceNode.Name.Name);
            }

            // If the object does not match the target type or the object cannot be bound, do not reuse it.
            if (instance != null)
            {
                // Only exact type matches are reused. The slot is cleared before a fresh instance
                // is created, so the stale child is not kept.
                if (instance.GetType() != targetType || !BindInstance(instance, sourceNode, context))
                {
                    if (parent is ITemplatable)
                    {
                        ((ITemplatable)parent).SetTemplateChild(sourceNode.Name.Name, null);
                    }
                    instance = null;
                }
            }

            // If we still don't have an instance, create one.
            if (instance == null)
            {
                // if we don't have an instance to bind, check if this is an uninitialized subclass.
                if (typeof(ITemplatable).IsAssignableFrom(targetType))
                {
                    var ignoreNew = context["IgnoreNewNodes"];
                    if (ignoreNew != null && (bool)ignoreNew)
                    {
                        return null;
                    }
                    object ignoreExtended = context["ignoreExtendedNodes"];
                    if (ignoreExtended != null && (bool)ignoreExtended)
                    {
                        // A copied context is used so that switching the flag off affects only
                        // this subtree. needsLateResolve makes its references resolve once the
                        // subtree is done.
                        context = new TemplateContext(context);
                        context["ignoreExtendedNodes"] = false;
                        needsLateResolve = true;
                    }
                }

                instance = CreateInstance(targetType, sourceNode, context);
                if (instance == null)
                {
                    return null;
                }
            }

            // Make sure converted TemplateObjects have the template and template converter set
            if (instance is ITemplatable)
            {
                var templatable = (ITemplatable)instance;
                // The cast assumes that a node converted into a templatable instance is always a
                // TObject.
                templatable.Template = (TObject)sourceNode;
                templatable.TemplateConverter = this;

                object disableUntemplatedNodes = context["disableUntemplatedNodes"];
                if (disableUntemplatedNodes != null && (bool)disableUntemplatedNodes)
                {
                    templatable.SetUntemplated(false);
                }
            }

            // Start processing the instance content
            context.PushInstance(instance);
            try
            {
                bool parallelize = ((bool?)context["Parallelize"]) ?? false;

                // Add in parallel all unparented nodes and run them over multiple threads
                List<Task<Action>> unparentedTasks = null;

                // Get all nodes that can be an instantiated
                List<TNode> baseOrLocalNodes;
                object ignoreExtended2 = context["ignoreExtendedNodes"];
                // With ignoreExtendedNodes only nodes declared locally are used. Otherwise nodes
                // inherited through bases are included as well.
                if (ignoreExtended2 != null && (bool)ignoreExtended2)
                {
                    baseOrLocalNodes = sourceNode.Nodes()
                                                 .ToList()
                                                 .FindAll(node => (node.Name.Type & TNameType.Extended) != 0);
                }
                else
                {
                    baseOrLocalNodes = sourceNode.ExtendedNodes(TNameType.Extended).ToList();
                }

                // Sort all property nodes so that the value nodes (non-base nodes) are processed first.
                SortInstanceNodes(baseOrLocalNodes, instance);
                for (var i = 0; i < baseOrLocalNodes.Count; ++i)
                {
                    var node = baseOrLocalNodes[i];

                    var nodeTargetType = GetNodeTargetType(instance, node.Name);
                    // A child whose base chain ends at a root template is built in its own
                    // context. This lets it be created on another thread and resolve its own
                    // references.
                    bool parallelizeRoot = node.Name.Type == TNameType.Child && node.LastBase().IsRoot;
                    var childContext = parallelizeRoot ? new TemplateContext(context) : context;

                    Action<object> finish = value =>
                    {
                        // A reference that did not resolve is left unset here; the late resolve
                        // assigns it afterwards.
                        bool skip = value == null && IsReference(nodeTargetType, node);
                        if (!skip)
                        {
                            SetNodeValue(instance, node.Name, value, childContext);
                        }

                        if (childContext != context)
                        {
                            childContext.LateResolveReferences();
                        }
                    };

                    if (parallelize && parallelizeRoot)
                    {
                        if (unparentedTasks == null)
                        {
                            unparentedTasks = new List<Task<Action>>();
                        }

                        // run the creation through a thread ...
                        unparentedTasks.Add(Task.Run(
                            () =>
                            {
                                var value = TemplateActivator.CreateInstance(node, nodeTargetType, childContext);
                                // ... but do the set back on the main thread
                                return new Action(() => finish(value));
                            }));
                    }
                    else
                    {
                        var value = TemplateActivator.CreateInstance(node, nodeTargetType, childContext);
                        if (unparentedTasks != null)
                        {
                            // keep the set behind the pending tasks so the order is preserved
                            unparentedTasks.Add(Task.FromResult(new Action(() => finish(value))));
                        }
                        else
                        {
                            finish(value);
                        }
                    }
                }

                if (unparentedTasks != null && unparentedTasks.Count > 0)
                {
                    var copiedTasks = unparentedTasks.ToArray();
                    // All tasks must finish before any assignment, since each task's Result is
                    // read in list order.
                    Task.WaitAll(copiedTasks);
                    for (var i = 0; i < unparentedTasks.Count; ++i)
                    {
                        unparentedTasks[i].Result.Invoke();
                    }
                }

                // Templatable objects can convert their layer value directly from the template.
                // We don't actually use this value, but allow the prototype or converter to override it.
                var layerNode = sourceNode.Node(TNode.LayerName);
                string layerValue = layerNode != null ? layerNode.GetValue<string>() : null;
                if (layerValue != null)
                {
                    SetNodeValue(instance, TNode.LayerName, layerValue, context);
                }
            }
            finally
            {
                // The pop happens even when conversion throws, so the context's instance stack
                // stays balanced.
                context.PopInstance();
            }

            // If this is a root instance, we are done with all content in the root,
            // so late resolves can be performed.
            if (context.PeekInstance() == null || needsLateResolve)
            {
                context.LateResolveReferences();
            }

            return instance;
        }

        /// <summary>
        /// This is a stable partition in place. For example, with [a, P, b, Q, c], where P and Q
        /// are provided, the result is [a, b, c, P, Q]. Each unprovided node shifts left by the
        /// number of provided nodes seen so far.
        /// </summary>
        private void SortInstanceNodes(List<TNode> nodes, object instance)
        {
            if (nodes == null)
            {
                return;
            }

            var moveToEnd = new List<TNode>(nodes.Count);

            for (int i = 0; i < nodes.Count; ++i)
            {
                var node = nodes[i];

                if (IsNodeProvided(instance, node))
                {
                    moveToEnd.Add(node);
                }
                else
                {
                    var begin = moveToEnd.Count;
                    if (begin > 0)
                    {
                        nodes[i - begin] = nodes[i];
                    }
                }
            }

            var moveStart = nodes.Count - moveToEnd.Count;
            for (int i = 0; i < moveToEnd.Count; ++i)
            {
                nodes[moveStart + i] = moveToEnd[i];
            }
        }

        protected virtual object CreateInstance(Type type, TNode node, TemplateContext context)
        {
            return Activator.CreateInstance(type);
        }

        protected virtual bool BindInstance(object instance, TNode node, TemplateContext context)
        {
            return true;
        }

        protected virtual TNode CreateTemplateNode(object instance, TemplateContext context)
        {
            return new TObject();
        }

        /// <summary>
        /// Index names reach the NotSupportedException at the end. A property with no reference
        /// gives a null target type.
        /// </summary>
        public virtual Type GetNodeTargetType(object instance, TName name)
        {
            if (name.Type == TNameType.Property)
            {
                var pref = GetPropertyReference(instance, name.Name);
                if (pref == null)
                {
                    return null;
                }

                return pref.PropertyType;
            }
            else if (name.Type == TNameType.Child)
            {
                return null;
            }
            else if (name.Type == TNameType.Attribute) // Should never happen
            {
                throw new InvalidOperationException();
            }

            throw new NotSupportedException();
        }

        public virtual bool IsNodeProvided(object instance, TNode node)
        {
            if (node.Name.Type == TNameType.Property)
            {
                var provider = instance as IPropertyProvider;
                // A provider of all unknown properties supplies every name that is not a real kept
                // property of the type.
                if (provider != null && provider.ProvidesAllUnknownProperties())
                {
                    var instanceType = instance.GetType();
                    CacheAllProperties(instanceType);
                    return !GetPropertyReferences(instanceType).ContainsKey(node.Name.Name);
                }

                return GetPropertyReference(instance, node.Name.Name)?.IsProvided ?? false;
            }

            return false;
        }

        public virtual void SetNodeValue(object instance, TName name, object value, TemplateContext context)
        {
            if (name.Type == TNameType.Property)
            {
                var pref = GetPropertyReference(instance, name.Name);
                if (pref != null)
                {
                    // This writes through the cached reference, or through a per-instance one
                    // built for provider properties.
                    pref.SetLocalValue(instance, value);
                }
                else
                {
                    TemplateContext.GetErrorHandler(context).OnPropertyNotFound(instance, name);
                }
            }
            else if (name.Type == TNameType.Child && instance is ITemplatable)
            {
                ((ITemplatable)instance).SetTemplateChild(name.Name, (ITemplatable)value);
            }
            else if (name == TNode.LayerName && instance is ITemplatable)
            {
                // We do not use the value set here, as loading priority is done on the Template Manager, and the target layers will be used.
                // Still, we allow this setter to be called.
                ((ITemplatable)instance).TemplateLayer = (string)value;
            }
        }

        public virtual object GetNodeValue(object instance, TName name, TemplateContext context)
        {
            if (name.Type == TNameType.Property)
            {
                var pref = GetPropertyReference(instance, name.Name);
                if (pref != null)
                {
                    return pref.GetLocalValue(instance);
                }
                else
                {
                    TemplateContext.GetErrorHandler(context).OnPropertyNotFound(instance, name);
                    return null;
                }
            }

            if (name.Type == TNameType.Child && instance is ITemplatable)
            {
                return ((ITemplatable)instance).GetTemplateChild(name.Name);
            }

            if (name == TNode.LayerName && instance is ITemplatable)
            {
                return ((ITemplatable)instance).TemplateLayer;
            }

            return null;
        }

        private IEnumerable<TName> GetNodeNames(object instance, bool overridesOnly, bool overrideLayers)
        {
            IEnumerable<TName> names;

            var templatableSource = instance as ITemplatable;
            if (overridesOnly && templatableSource != null)
            {
                // In override mode only the overridden properties are written, but template
                // children are still listed below.
                names = templatableSource.GetTemplateOverrides().Where(o => o.Type == TNameType.Property);
            }
            else
            {
                names = GetNodeNames(instance);
            }

            if (templatableSource != null)
            {
                var templachChildren = templatableSource.GetTemplateChildren().Select(n => TName.ChildName(n));
                names = names.Concat(templachChildren);
                // The layer is always written when not overriding; with OverrideLayers only when one is set
                if (!overridesOnly || (overrideLayers && templatableSource.TemplateLayer != null))
                {
                    // The layer name is placed first in the list.
                    names = new[] { TNode.LayerName }.Concat(names);
                }
            }

            return names;
        }

        protected virtual IEnumerable<TName> GetNodeNames(object instance)
        {
            var instanceType = instance.GetType();
            CacheAllProperties(instanceType);
            var names = GetPropertyReferences(instanceType)
                        .Where(p => p.Value != null)
                        .Select(p => TName.PropertyName(p.Key));


            if (instance is IPropertyProvider)
            {
                names = names.Concat(((IPropertyProvider)instance).GetPropertyNames().Select(n => TName.PropertyName(n)));
            }

            return names;
        }

        /// <summary>
        /// If true, requires a instance conversion.
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public virtual bool CanConvertObject(object instance)
        {
            return false;
        }

        /// <summary>
        /// Converts the object in it's final form that can be serialized.
        /// </summary>
        /// <returns>The object.</returns>
        /// <param name="instance">Instance.</param>
        public virtual object ConvertObject(object instance)
        {
            return instance;
        }

        /// <summary>
        /// Substitutes the object that should be serialized. A conversion from CanConvertObject
        /// takes priority over delegate unwrapping.
        /// </summary>
        public virtual object ResolveChildValue(object instance, TemplateContext context)
        {
            if (instance == null)
            {
                return null;
            }

            if (CanConvertObject(instance))
            {
                return ConvertObject(instance);
            }

            var objectDelegate = instance as ITemplateObjectDelegate;
            if (objectDelegate != null)
            {
                return objectDelegate.GetFinalDelegatedObject();
            }

            return instance;
        }

        private ConcurrentDictionary<string, PropertyReference> GetPropertyReferences(Type type)
        {
            return propertyReferences.GetOrAdd(type, createPropRefDict);
        }

        private PropertyReference GetPropertyReference(object instance, string name)
        {
            PropertyReference propertRef;
            var provider = instance as IPropertyProvider;
            // A provider that knows this name gets a per-instance reference, which is not cached
            // because it depends on the instance.
            if (provider != null && !provider.ProvidesAllUnknownProperties() && provider.HasProperty(name))
            {
                return new PropertyReference(instance, name);
            }

            var type = instance.GetType();
            var propRefs = GetPropertyReferences(type);

            if (!propRefs.TryGetValue(name, out propertRef))
            {
                propertRef = new PropertyReference(type, name);
                // A rejected name is cached as null, so the attribute checks run once per type and
                // name.
                propertRef = KeepProperty(propertRef) ? propertRef : null;
                propRefs[name] = propertRef;
            }

            // When the type has no real property by this name, a catch-all provider supplies it
            // per instance.
            if (propertRef == null && provider != null && provider.ProvidesAllUnknownProperties())
            {
                return new PropertyReference(instance, name);
            }

            return propertRef;
        }

        private void CacheAllProperties(Type type, bool forceUpdate = false)
        {
            lock (cachedTypes)
            {
                if (!forceUpdate && cachedTypes.Contains(type))
                {
                    return;
                }

                var propRefs = GetPropertyReferences(type);
                // Ordering by IsProvided puts provided properties after ordinary ones when they
                // are added to the dictionary.
                var comparer = MoreLinq.CreateComparer<PropertyReference>((x, y) => (x.IsProvided ? 1 : 0) - (y.IsProvided ? 1 : 0));

                // Move provided properties to the end of Dictionary
                foreach (var property in PropertyReference.FromType(type, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                                                  .Where(KeepProperty)
                                                  .OrderBy(p => p, comparer))
                {
                    // An entry already cached by GetPropertyReference is kept. A new one is added
                    // only when missing.
                    propRefs.AddOrUpdate(property.Name, n => property, (n, p) => p);
                }

                cachedTypes.Add(type);
            }
        }

        /// <summary>
        /// Only properties that are readable and writable are kept. A TemplateIgnore attribute on
        /// the property itself beats one on the property's type, and non-public accessors need an
        /// explicit keep.
        /// </summary>
        protected virtual bool KeepProperty(PropertyReference property)
        {
            if (!property.CanRead || !property.CanWrite)
            {
                return false;
            }

            bool publicOnly = property.CanPublicRead && property.CanPublicWrite;

            var templateIgnoreMethodAttribute = property.GetAttributes(typeof(TemplateIgnoreAttribute), true).SingleOrDefault() as TemplateIgnoreAttribute;
            var templateIgnoreTypeAttribute = property.PropertyType.GetCachedAttributes(typeof(TemplateIgnoreAttribute), true).SingleOrDefault() as TemplateIgnoreAttribute;

            bool typeIgnore = templateIgnoreTypeAttribute != null && templateIgnoreTypeAttribute.Ignore;
            bool typeOverride = templateIgnoreTypeAttribute != null && !templateIgnoreTypeAttribute.Ignore;

            bool methodIgnore = templateIgnoreMethodAttribute != null && templateIgnoreMethodAttribute.Ignore;
            bool methodOverride = templateIgnoreMethodAttribute != null && !templateIgnoreMethodAttribute.Ignore;

            // Ignore on the property always wins. Ignore on the type can be overridden by the
            // property's attribute set to not ignore.
            bool ignore = (typeIgnore && !methodOverride) || methodIgnore;
            bool keep = (typeOverride && !methodIgnore) || methodOverride;

            return !ignore && (keep || publicOnly);
        }
    }
}
