/*
 * Converts engine objects to and from template nodes. EventBinderConverter shows an EventBinder as
 * one node per distinct event name, each holding a BinderList, and on load replaces that event's
 * bindings. EventParameterBindingConverter stores a parameter binding either as an argument index
 * or as a typed constant value. GameObjectConverter creates game objects in the context's World,
 * from a Collada scene node when one is found. It reads the context keys World, CreateOptions,
 * InhibitCollada, ReloadCollada, ExistingRoot, exceptionHandler and handleExceptions to steer
 * loading and error handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Ixtarex.Collections;
using Ixtarex.Templates;
using Ixtarex.Sequences;
using Ixtarex.Util;
using System.Collections;
using Ixtarex.Logs;

namespace Ixtarex.Engine.Templates
{
	public class EventBinderConverter : DefaultConverter
	{
		/// <summary>
		/// A concrete list type reported by GetNodeTargetType, so each event node is read and
		/// written as a list of bindings.
		/// </summary>
		public class BinderList : List<Component.EventBinder.EventBinding>
		{
			public BinderList() : base() { }
			public BinderList(IEnumerable<Component.EventBinder.EventBinding> enumerable) : base(enumerable) { }
		}

		public EventBinderConverter()
			: base(typeof(Component.EventBinder))
		{ }

		protected override object CreateInstance(Type type, TNode node, TemplateContext context)
		{
			// The binder is created with a null component. SetNodeValue later copies
			// binder.Component onto every binding it adds.
			return new Component.EventBinder((Component)null);
		}

		protected override IEnumerable<TName> GetNodeNames(object instance)
		{
			// Distinct is needed because several bindings can share one event; for example, three
			// bindings on two events give two nodes.
			return ((Component.EventBinder)instance).Bindings.Select(b => TName.PropertyName(b.Event)).Distinct();
		}

		public override object GetNodeValue(object instance, TName name, TemplateContext context)
		{
			// Collects every binding whose Event equals the node name into a new list.
			return new BinderList(((Component.EventBinder)instance).Bindings.Where(b => b.Event == name.Name));
		}

		public override Type GetNodeTargetType(object instance, TName name)
		{
			return typeof(BinderList);
		}

		public override void SetNodeValue(object instance, TName name, object value, TemplateContext context)
		{
			var binder = (Component.EventBinder)instance;
			var bindingsList = (BinderList)value;
			// ToList takes a snapshot, so removing bindings does not change the sequence being
			// walked. The old bindings for this event are replaced, not merged with the loaded
			// ones.
			foreach(var binding in binder.Bindings.Where(b => b.Event == name.Name).ToList())
				binder.RemoveBinding(binding);
			
			foreach(var binding in bindingsList)
			{
				// Overwrites whatever component and event each loaded binding carried with the
				// binder's component and this node's name.
				binding.EventComponent = binder.Component;
				binding.Event = name.Name;
				binder.AddBinding(binding);
			}
		}
	}

	public class EventParameterBindingConverter : ITemplateConverter
	{
		public bool CanConvertFromTemplate(Type targetType, TNode sourceNode)
		{
			return typeof(Component.EventBinder.ParameterBinding).IsAssignableFrom(targetType);
		}

		public bool CanConvertToTemplate(object sourceInstance)
		{
			return sourceInstance is Component.EventBinder.ParameterBinding;
		}

		public object ConvertFromTemplate(Type targetType, TNode sourceNode, TemplateContext context)
		{
			// An object with a .Index child means the parameter is taken from the event argument
			// at that index. Any other node is a constant, marked with ParameterIndex -1.
			if(sourceNode is TObject && sourceNode.HasName(".Index"))
			{
				return new Component.EventBinder.ParameterBinding()
				{
					ParameterIndex = sourceNode.Node(".Index").GetValue<int>()
				};
			}
			else
			{
				var valueNode = sourceNode.Node(".Value");
				// When the value node has no declared type, it takes it from the sibling .Type, so
				// TemplateActivator knows which type to create.
				if(string.IsNullOrEmpty(valueNode.DeclaredType))
					valueNode.DeclaredType = sourceNode.Node(".Type").GetValue<string>();
				return new Component.EventBinder.ParameterBinding()
				{
					ParameterIndex = -1,
					Value = TemplateActivator.CreateInstance(valueNode, null, context)
				};
			}
		}

		public TNode ConvertToTemplate(object sourceInstance, TemplateContext context)
		{
			var pb = (Component.EventBinder.ParameterBinding)sourceInstance;
			// -1 is the marker for a constant value; any other index is written as a single .Index
			// entry.
			if(pb.ParameterIndex != -1)
				return new TObject(new TValue(".Index", pb.ParameterIndex));
			else
			{
				var valueNode = TemplateActivator.CreateTemplate(pb.Value, context);
				valueNode.Name = ".Value";
				// The declared type is moved from the value node into a .Type sibling and then
				// cleared, which is the reverse of what ConvertFromTemplate restores.
				var resultNode = new TObject(valueNode, new TValue(".Type", valueNode.DeclaredType));
				valueNode.DeclaredType = null;
				return resultNode;
			}
		}

		public bool IsTypeSupported(Type type)
		{
			return typeof(Component.EventBinder.ParameterBinding).IsAssignableFrom(type);
		}
	}

	internal class GameObjectConverter : DefaultConverter
	{
		public GameObjectConverter() :
		    base(typeof(GameObject))
		{ }
		
		
		/// <summary>
		/// The parent is whatever GameObject sits on top of the context's instance stack. A scene
		/// node is fetched first and released in the finally block when owned, even if creation
		/// throws.
		/// </summary>
		protected override object CreateInstance(Type targetType, TNode sourceNode, TemplateContext context)
		{
			World world = (World)context["World"];
			GameObject parent = context.PeekInstance() as GameObject;
			GameObject result;
			bool hasOwnership;
			var scene = ColladaDatabase.GetGameObjectSceneNode(targetType, sourceNode, context, out hasOwnership);
			try
			{
				// The as-cast yields null when the key is absent or holds another type, and
				// default options are then used.
				CreateOptions createOptions = (context["CreateOptions"] as CreateOptions?) ?? default(CreateOptions);
				// Cand se instantiaza un object, e bine sa se recompacteze ierarhia. Exceptie, daca se instantiaza un repertoriu, caz in care se foloseste optiunea Unordered,
				// pentru ca repertoriul sa fie creat in pozitia respectiva, ca hack pentru popup-uri
			    if(parent != null)
			    {
			        // For a child, only the caller's Unordered bit is kept and SuspendCreate is
			        // added: Unordered|SuspendCreate when Unordered was given, otherwise
			        // SuspendCreate alone.
			        createOptions = (createOptions & CreateOptions.Unordered) | CreateOptions.SuspendCreate;
			        // A child prefers the World from the context and falls back to its parent's
			        // World. The object is built from the scene node when one was found, otherwise
			        // as an empty object with the node's name.
			        if(scene != IntPtr.Zero)
			            result = (world ?? parent.World).CreateObjectFromSceneNode(scene, sourceNode.Name.Name, createOptions);
			        else
			            result = (world ?? parent.World).CreateObject(null, sourceNode.Name.Name, null, null, createOptions, null);
			    }
			    else
			    {
			        // A root object has no fallback, so the context must hold a World here.
			        if(scene != IntPtr.Zero)
			            result = world.CreateObjectFromSceneNode(scene, sourceNode.Name.Name, createOptions);
			        else
			            result = world.CreateObject(null, sourceNode.Name.Name, null, null, createOptions, null);
			    }
			}
			finally
			{
				if(hasOwnership)
					ColladaDatabase.ReleaseScene(scene);
			}
			return result;
		}

		protected override bool BindInstance(object instance, TNode sourceNode, TemplateContext context)
		{
			// Rebinding happens only when ReloadCollada is set to true. In that case false is
			// returned for an instance that is not a GameObject; otherwise the result is true.
			object reload = context["ReloadCollada"];
			if(reload != null && (bool)reload)
			{
				GameObject go = instance as GameObject;
				if(go == null)
					return false;
				bool hasOwnership;
				var scene = ColladaDatabase.GetGameObjectSceneNode(instance.GetType(), sourceNode, context, out hasOwnership);
                try
                {
					if(scene != IntPtr.Zero)
                        go.BindToSceneNode(scene);
                }
                finally
                {
                    if(hasOwnership)
						ColladaDatabase.ReleaseScene(scene);
                }
			}
			return true;
		}
		
		/// <summary>
		/// Accepts a TObject that is a Collada root, or one whose file was not found and whose
		/// source name contains ".bdae"; anything else, including non-objects, gives false.
		/// </summary>
		private bool IsColladaTemplate(TNode sourceNode)
		{
			TObject templateObject = sourceNode as TObject;
			if(templateObject == null)
				return false;
			if(ColladaDatabase.IsColladaRoot(templateObject))
			    return true;
			if(templateObject.GetError() == TObject.Error.FileNotFound &&
			        templateObject.SourceName.Contains(".bdae"))
			    return true;
			return false;
		}
		
		public override object ConvertFromTemplate(Type targetType, TNode sourceNode, TemplateContext context)
		{
			object instance = null;
			try
			{
				object inhibitCollada = context["InhibitCollada"];
				// The replacement node keeps only the name, the extended type as its declared
				// type, and the last base's source name; the original node's other content is not
				// carried over.
				if(inhibitCollada != null && (bool)inhibitCollada && IsColladaTemplate(sourceNode))
				{
					// Exemplu:
					// TI "..\Scene\Xul\Tal\Intro\Level1\FightNew\FightNewScene.bdae"
					// TO Root extends TI
					// Vrem sa modificam TO in asa fel incat sa para ca TO extends Root, ceea ce va indica parsarii sa il parseze ca obiect generic.
					sourceNode = new TObject(sourceNode.Name)
					{
						DeclaredType = sourceNode.ExtendedType,
						SourceName = sourceNode.LastBase().SourceName,
					};
				}
				instance = base.ConvertFromTemplate(targetType, sourceNode, context);
				object reload = context["ReloadCollada"];
				// This runs only when reloading the existing root: every descendant relinks its
				// native parent after the rebuild.
				if(reload != null && (bool)reload && instance != null && instance == context["ExistingRoot"])
				{
					foreach(GameObject child in ((GameObject)instance).AllChildren)
						child.RelinkNativeParent();
				}
			}
			catch(Exception e) when(ExceptionUtil.CanHandleException(e) && CanHandleException(e, context))
			{
				// suppress
			}
			// If the base conversion threw, the caught exception leaves null. If relinking threw
			// after creation, the created instance is still returned.
			return instance;
		}
		
		private bool CanHandleException(Exception e, TemplateContext ctx)
		{
			// Runs inside the exception filter, so the optional exceptionHandler from the context
			// sees every exception, including ones that are then rethrown. The filter returns the
			// context's handleExceptions setting; with no context it returns true, and the
			// exception is swallowed.
			if(ctx != null)
			{
				Action<Exception> exceptionHandler;
				if((exceptionHandler = ctx.Get("exceptionHandler", true) as Action<Exception>) != null)
				{
					exceptionHandler(e);
				}
				return ctx.Get<bool>("handleExceptions", true, true);
			}
			return true;
		}
		
		public override object GetNodeValue(object instance, TName name, TemplateContext context)
		{
			object value = base.GetNodeValue(instance, name, context);
			// In the editor only, a Link property that the base could not resolve is looked up by
			// name from the instance's world root.
			if(value == null && MainLoop.IsEditor && name.Type == TNameType.Link && instance is GameObject)
				return ((GameObject)instance).World.Root.FindObject(name.Name);
			return value;
		}
    }
}
