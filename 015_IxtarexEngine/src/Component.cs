/*
 * Defines the abstract base for anything attached to a GameObject. A component takes its owner
 * from a per-thread constructor stack, gives itself a unique default name, and keeps two
 * byte-sized bit sets: Flags for stored options and status for lifecycle state. The internal
 * Invoke methods drive the lifecycle: they check status bits, call the virtual On* hooks through
 * EventsTable between World begin and end calls, and recompute Active as Created and Enabled and
 * owner active. The nested EventBinder resolves bindings from an event on this component to a
 * Scriptable method on a handler component by reflection, and wraps the handler so each argument
 * comes from the sender, an event argument, a property path of one, or a fixed value. Destroying
 * tears down those bindings and cancels the component's token, and GetFastTokenAtLevel maps member
 * names to the tokens used by the IFastAccess switches.
 */
using Ixtarex.Collections;
using Ixtarex.Util;
using Ixtarex.Sequences;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Reflection;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Ixtarex.Templates;
using Newtonsoft.Json;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Subclasses override the virtual On* hooks below; the base versions are empty, so the engine
	/// can call every hook without checking whether a subclass defines it.
	/// </summary>
	[FastAccess]
	[DebuggerDisplay("{Path}")]
    public abstract class Component : IGameNode, ITemplatable, IVolatileObject, IEngineFriendComponent, ILockable, IRoutedEventNode, IFastAccess
	{
		/// <summary>
		/// Backing delegate for the explicit ILockable.LockedChanged event, raised only from
		/// OnLockedChanged.
		/// </summary>
		private EventHandler lockedChanged;
		/// <summary>
		/// Created only on the first SetExtension, so a component that never stores an extension
		/// keeps this null.
		/// </summary>
		private Dictionary<string, object> extensions;
		internal int cachedIndex = -1;
		/// <summary>
		/// Backing delegate for the explicit IVolatileObject.ReferenceChanged event, raised by
		/// IVolatileObject.OnReferenceChanged.
		/// </summary>
		private ValueChangedEventHandler<object> referenceChanged;

        /// <summary>
        /// Buffer for creating constructors in thread local variables
        /// </summary>
        internal static ThreadLocal<Stack<GameObject>> ConstructorOwnerStack = new ThreadLocal<Stack<GameObject>>(() => new Stack<GameObject>());

        /// <summary>
        /// Shared cache of GetDefaultName results, one entry per concrete type, filled on first
        /// request from any thread.
        /// </summary>
        private static ConcurrentDictionary<Type, string> defaultNames = new ConcurrentDictionary<Type, string>();

		/// <summary>
		/// Computes the type's default name once and serves it from defaultNames afterwards. The
		/// type's simple name is used, minus a trailing "Component" suffix if it has one.
		/// </summary>
		public static string GetDefaultName(Type type)
		{
			return defaultNames.GetOrAdd(type, (t) => {
				string name = t.Name;
				// The suffix test is ordinal and case-sensitive: "LightComponent" becomes "Light",
				// while "Lightcomponent" and "Light" stay unchanged.
				if (name.EndsWith(nameof(Component), StringComparison.Ordinal))
					name = name.Substring(0, name.Length - nameof(Component).Length);
				return name;
			});
		}

		/// <summary>
		/// Runs only while the creating code has pushed the owning GameObject onto
		/// ConstructorOwnerStack on the current thread. Peek on an empty stack throws
		/// InvalidOperationException, so a component cannot be constructed outside that setup.
		/// </summary>
		protected Component()
		{
            // GameObject must be set first, because the group table reads World through
            // GameObject, and SetName asks the owner for a unique name.
            GameObject = ConstructorOwnerStack.Value.Peek();

            // The group table is built once here for the runtime type, against whatever World the
            // owner has at construction time.
            InitializeGroupTable();
            InitEventBinder();

            // Passing true makes the owner turn a clashing default name into a unique one, so two
            // components of the same type on one object get distinct names.
            SetName(GetDefaultName(GetType()), true);

			// New components are saveable by default; this goes through SetFlag and so raises
			// Changed if the flag was clear.
			CanSave = true;
		}

		private string name;

		[Browsable(true)]
		[Category("000.Component")]
		[TemplateIgnore(true)]
		[NodeName]
		[AllowEmpty(false)]
		[AllowNull(false)]
		public virtual string Name
		{
			get { return name; }
			// Changed is raised only when the string actually differs, so assigning the same name
			// twice notifies once.
			set {
				if (name != value)
				{
					name = value;
					OnChanged();
				}
			}
		}

        /// <summary>
        /// When renameDuplicate is true and an owner exists, the owner's GetUniqueName may alter
        /// newName before it is assigned. Otherwise newName is stored as given, and the Name setter
        /// raises Changed only on a real change.
        /// </summary>
        public void SetName(string newName, bool renameDuplicate = false)
        {
            var go = GameObject;
            if (renameDuplicate && go != null)
            {
                newName = go.GetUniqueName(newName);
            }
            Name = newName;
        }

        GameObject IGameNode.ParentNode
		{
			get { return GameObject; }
		}

		[Browsable(false)]
        public GameObject GameObject { get; private set; }

		#region Hierarchy Cascade

        /// <summary>
        /// Lazily yields the owning GameObject first, then each ancestor that the owner's own
        /// Parents yields, nearest first.
        /// </summary>
        [PassCheckSum]
		public IEnumerable<GameObject> Parents
		{
			get
			{
			    yield return GameObject;
			    foreach (var p in GameObject.Parents)
			        yield return p;
			}
		}
		/// <summary>
		/// Clears Detached before setting Added, and each SetStatus call raises OnStatusChanged
		/// separately, so listeners see two events. The owner is told last, after the status
		/// already reads as attached.
		/// </summary>
		void IEngineFriendComponent.Attach()
		{
			SetStatus(StatusFlags.Detached, false);
			SetStatus(StatusFlags.Added, true);
			((IEngineFriendObject)GameObject).AttachComponent(this);
		}
		/// <summary>
		/// Mirror of Attach: the status is marked Detached and not Added before the owner removes
		/// the component. Path and GetTemplateParent change their results as soon as Detached is
		/// set.
		/// </summary>
		void IEngineFriendComponent.Detach()
		{
			SetStatus(StatusFlags.Detached, true);
			SetStatus(StatusFlags.Added, false);
			((IEngineFriendObject)GameObject).DetachComponent(this);
		}

		#endregion

		#region Simple Properties

		/// <summary>
		/// Returns null when there is no owner, instead of throwing.
		/// </summary>
		public World World
		{
			get
			{
				var go = GameObject;
				if(go != null) return go.World;
				return null;
			}
		}

		[Category("000.Component")]
		public bool Enabled
		{
			get { return GetStatus(StatusFlags.Enabled); }
			// Only a real change stores the bit and recomputes Active. Disabling an active
			// component therefore runs its Deactivate hook at once, and enabling it can activate
			// it if it is also created and its owner is active.
			set {
				if (GetStatus(StatusFlags.Enabled) != value)
				{
					SetStatus(StatusFlags.Enabled, value);
					UpdateActive();
				}
			}
		}

		/// <summary>
		/// A component has no lock state of its own; it reports its owner's, so an owner is
		/// required here.
		/// </summary>
		public bool IsLocked()
		{
			return GameObject.IsLocked();
		}
		bool ILockable.Locked { get { return IsLocked(); } }
		event EventHandler ILockable.LockedChanged
		{
			add { lockedChanged += value; }
			remove { lockedChanged -= value; }
		}
		/// <summary>
		/// Raises the ILockable event before the general Changed event, so lock-specific listeners
		/// run first.
		/// </summary>
		internal void OnLockedChanged()
		{
			lockedChanged?.Invoke(this, EventArgs.Empty);
			OnChanged();
		}

        /// <summary>
        /// True if this component's own EditorOnly flag is set; otherwise the answer comes from the
        /// owner, so an editor-only GameObject makes all of its components editor-only.
        /// </summary>
        public bool IsEditorOnly()
        {
	        var thisIsEditorOnly = GetFlag(FlagsType.EditorOnly);
	        if (thisIsEditorOnly)
		        return true;

	        var gameObject = GameObject;
            return gameObject.IsEditorOnly();
        }

		/// <summary>
		/// Reads the first EditorModeAttribute on the type, including inherited ones. With no
		/// attribute the component counts as visible.
		/// </summary>
		public bool VisibleInPlayMode
		{
			get
			{
				var editorModeAttr = GetType().GetCachedAttributes<EditorModeAttribute>(true).FirstOrDefault();
				return editorModeAttr == null || !editorModeAttr.HiddenInPlayMode;
            }
		}

		/// <summary>
		/// Same lookup as VisibleInPlayMode, but tests HiddenInStopMode; a type without the
		/// attribute is visible.
		/// </summary>
		public bool VisibleInStopMode
		{
			get
			{
				var editorModeAttr = GetType().GetCachedAttributes<EditorModeAttribute>(true).FirstOrDefault();
				return editorModeAttr == null || !editorModeAttr.HiddenInStopMode;
			}
		}


		/// <summary>
		/// Builds the path from the owner's Path plus ":" plus Name. For example, an owner path "P"
		/// and name "Mesh" give "P:Mesh". A detached component uses the fixed prefix "detached:"
		/// instead of the owner's path.
		/// </summary>
		[PassCheckSum]
        public string Path
		{
			get
			{
				if (status.HasFlag(StatusFlags.Detached))
					return "detached:" + Name;
				return GameObject.Path + ":" + Name;
			}
		}

		public override string ToString()
		{
			return Path;
		}

		/// <summary>
		/// Uses the other component's GameObject as the reference point; a null argument passes a
		/// null GameObject on to the overload below.
		/// </summary>
		public string GetRelativePath(Component relativeTo)
		{
			return GetRelativePath(relativeTo?.GameObject);
		}
		/// <summary>
		/// Returns null when there is no owner or when the owner cannot produce a relative path.
		/// Otherwise it appends ":" and Name, in the same form as Path.
		/// </summary>
		public string GetRelativePath(GameObject relativeTo)
		{
			string p = GameObject?.GetRelativePath(relativeTo);
			if(p == null) return null;
			return p + ":" + Name;
		}

		#endregion

		#region Common Properties

		public bool IsGameSpecific
		{
			// Decided entirely by ComponentAssemblies from the runtime type, so every instance of
			// a class gives the same answer.
			get { return ComponentAssemblies.IsGameSpecific(GetType()); }
		}

		#endregion

		#region Composition

		/// <summary>
		/// Searches the owning GameObject, not this component alone.
		/// </summary>
		public T GetComponent<T>() where T : Component
		{
			return GameObject.GetComponent<T>();
		}

		public IEnumerable<T> GetComponents<T>() where T : Component
		{
			return GameObject.GetComponents<T>();
		}

		#endregion

		#region Extensions

		/// <summary>
		/// A second call with the same key replaces the earlier value.
		/// </summary>
		public void SetExtension(string key, object value)
		{
			if(extensions == null)
				extensions = new Dictionary<string, object>();
			extensions[key] = value;
		}
		/// <summary>
		/// Returns null for a missing key and for a key stored with a null value alike, so callers
		/// cannot tell the two apart.
		/// </summary>
		public object GetExtension(string key)
		{
			object ext;
			if (extensions != null && extensions.TryGetValue(key, out ext))
				return ext;
			return null;
		}

		#endregion

		#region Components Fast Methods

		/// <summary>
		/// Public lifecycle hooks with empty defaults. The engine reaches them through the
		/// EventsTable delegates, and the Invoke methods below gate Start, PostStart and Stop on
		/// status bits.
		/// </summary>
		public virtual void OnStart() { }
		public virtual void OnPostStart() { }
		public virtual void OnStop() { }

		/// <summary>
		/// Protected hooks that are reached only through EventsTable.Create and
		/// EventsTable.Destroy, which InvokeCreate and InvokeDestroy call at most once per
		/// component.
		/// </summary>
		protected virtual void OnCreate() { }
		protected virtual void OnDestroy() { }

		public virtual void OnActivate() { }
		public virtual void OnDeactivate() { }

		public virtual void OnEditorUpdate() { }

		public virtual void OnUpdate() { }
		public virtual void OnConstantUpdate() { }
		public virtual void OnPhysicsUpdate() { }

		public virtual void OnPostUpdate() { }

		/// <summary>
		/// The three render hooks receive the owning World's RenderInfo, read when EventsTable
		/// calls them, so a component without a World cannot be rendered.
		/// </summary>
		public virtual void OnBeforeRender(RenderInfo renderInfo) { }

		public virtual void OnRender(RenderInfo renderInfo) { }

		public virtual void OnPostRender(RenderInfo renderInfo) { }

		/// <summary>
		/// Internal so that only engine-side subclasses can hook the start and end of a render
		/// layer.
		/// </summary>
		internal virtual void OnBeginRenderLayer(RenderInfo renderInfo) { }
		internal virtual void OnEndRenderLayer(RenderInfo renderInfo) { }

		#endregion

		#region Querying

		/// <summary>
		/// Shared across all components and keyed by path text. A path whose query is unsupported
		/// is cached as null, so it is parsed only once.
		/// </summary>
		private static ConcurrentDictionary<string, PathQuery> queryCache = new ConcurrentDictionary<string, PathQuery>();
        /// <summary>
        /// Two threads that miss the cache at the same time each parse the path, and the later
        /// store wins; both results come from the same text.
        /// </summary>
        private PathQuery GetPathQuery(string path)
        {
            PathQuery query;
            if (!queryCache.TryGetValue(path, out query))
            {
                query = new PathQuery(path);
                // Only queries that resolve to components and properties are kept; any other query
                // kind is stored as null, and later calls return null at once.
                if (!query.IsSupported(PathObjectType.Component, PathObjectType.Property))
                    query = null;
                queryCache[path] = query;
            }
            return query;
        }

        /// <summary>
        /// Returns null when the path is not a supported component or property query; otherwise it
        /// returns an array of every property the query finds, starting from this component.
        /// </summary>
        public PropertyReference[] CreatePropertyReferences(string path)
        {
            var query = GetPathQuery(path);
            return query?.FindProperties(this).ToArray();
        }
		#endregion
		#region Changes Notification

		/// <summary>
		/// Central change signal, reached from Name, Flags, lock changes, activation, template
		/// overrides and OnPropertyChanged.
		/// </summary>
		protected virtual void OnChanged()
		{
			Changed?.Invoke(this, EventArgs.Empty);
		}
		public event EventHandler Changed;

		#endregion

		#region Editors Query

		/// <summary>
		/// Public entry point that only forwards to the overridable OnQueryCreateEditors; the base
		/// does nothing.
		/// </summary>
		public void CreateEditors()
		{
			OnQueryCreateEditors();
		}
		
		protected virtual void OnQueryCreateEditors()
		{
		}

		#endregion
		#region IVolatileObject

		event ValueChangedEventHandler<object> IVolatileObject.ReferenceChanged
		{
			add { referenceChanged += value; }
			remove { referenceChanged -= value; }
		}
		/// <summary>
		/// Raises the event with this component as sender and the new reference as the value, so
		/// listeners can swap a stored reference for the replacement.
		/// </summary>
		void IVolatileObject.OnReferenceChanged(object newReference)
		{
			referenceChanged?.Invoke(this, new ValueChangedEventArgs<object>(this, newReference));
		}

		#endregion
		#region Flags

		/// <summary>
		/// Stored option bits in one byte; five of the eight bits are defined.
		/// </summary>
		[Flags]
		public enum FlagsType : byte
		{
			EditorOnly = 1 << 0,
			CanSave = 1 << 1,
			UpdateOnLoad = 1 << 2,
			UpdateOnPause = 1 << 3,
			Unordered = 1 << 4,
		}
		/// <summary>
		/// Backing field; writes through Flags raise Changed, while direct field writes such as
		/// fast access token 7 do not.
		/// </summary>
		private FlagsType flags;
		[Browsable(false)]
		[TemplateIgnore(false)]
		public FlagsType Flags
		{
			get { return flags; }
			set {
				if (flags != value)
				{
					flags = value;
					OnChanged();
				}
			}
		}
		/// <summary>
		/// Sets or clears the given bits through Flags, so Changed fires only if the byte actually
		/// changes. For example, Flags of CanSave (2) with SetFlag(EditorOnly, true) becomes 3, and
		/// a repeat call changes nothing.
		/// </summary>
		public void SetFlag(FlagsType flag, bool value)
		{
			if (value)
				Flags |= flag;
			else
				Flags = Flags & ~flag;
		}
		/// <summary>
		/// True when any of the given bits is set; a combined mask such as EditorOnly | CanSave
		/// returns true if just one of them is present.
		/// </summary>
		public bool GetFlag(FlagsType flag)
		{
			return (Flags & flag) != 0;
		}

		#endregion
		#region Status
		/// <summary>
		/// Lifecycle bits in one byte; all eight bits are used. Created and Destroyed are set by
		/// InvokeCreate and InvokeDestroy, Started and PostStarted by the start and stop methods,
		/// and Detached and Added by Attach and Detach.
		/// </summary>
		[Flags]
		public enum StatusFlags : byte
		{
			Enabled = 1 << 0,
			Active = 1 << 1,
			Started = 1 << 2,
			PostStarted = 1 << 3,
			Created = 1 << 4,
			Destroyed = 1 << 5,
			Detached = 1 << 6,
			Added = 1 << 7,
		};

		/// <summary>
		/// Snapshot of the whole status byte before and after one SetStatus call; the Was, Is and
		/// Changed properties decode individual bits from those two bytes.
		/// </summary>
		public class StatusChangedArgs : EventArgs
		{
            public StatusFlags OldFlags { get; set; }

            public StatusFlags NewFlags { get; set; }

            public bool EnableChanged { get { return WasEnabled != IsEnabled; } }
            public bool WasEnabled { get { return (OldFlags & StatusFlags.Enabled) != 0; } }
            public bool IsEnabled { get { return (NewFlags & StatusFlags.Enabled) != 0; } }

            public bool ActiveChanged { get { return WasActive != IsActive; } }
            public bool WasActive { get { return (OldFlags & StatusFlags.Active) != 0; } }
            public bool IsActive { get { return (NewFlags & StatusFlags.Active) != 0; } }

            public bool CreatedChanged { get { return WasCreated != IsCreated; } }
            public bool WasCreated { get { return (OldFlags & StatusFlags.Created) != 0; } }
            public bool IsCreated { get { return (NewFlags & StatusFlags.Created) != 0; } }
        }

        /// <summary>
        /// Backing field for lifecycle state; writes through SetStatus raise OnStatusChanged, and
        /// direct field writes such as fast access token 8 do not.
        /// </summary>
        private StatusFlags status;
		/// <summary>
		/// Sets or clears the given bits and then raises OnStatusChanged, even when the bits were
		/// already in the requested state. Handlers must compare OldFlags and NewFlags, or use the
		/// Changed helpers, to detect real transitions.
		/// </summary>
		public void SetStatus(StatusFlags flag, bool value)
		{
            StatusFlags oldFlags = status;
            if (value)
				status |= flag;
			else
				status = status & ~flag;

		    OnStatusChanged?.Invoke(this, new StatusChangedArgs { OldFlags = oldFlags, NewFlags = status });
		}
		/// <summary>
		/// True when any of the given bits is set, as with GetFlag.
		/// </summary>
		public bool GetStatus(StatusFlags flag)
		{
			return (status & flag) != 0;
		}

        #endregion
		#region Save And Load in json

		/// <summary>
		/// The next three properties are views over bits in Flags and share its change
		/// notification; nothing extra is stored.
		/// </summary>
		[TemplateIgnore(true)]
		[Browsable(false)]
		public bool CanSave
		{
			get { return GetFlag(FlagsType.CanSave); }
			set { SetFlag(FlagsType.CanSave, value); }
		}

		[TemplateIgnore(true)]
		[Browsable(false)]
		public bool UpdateOnLoad
		{
			get { return GetFlag(FlagsType.UpdateOnLoad); }
			set { SetFlag(FlagsType.UpdateOnLoad, value); }
		}

		[TemplateIgnore(true)]
		[Browsable(false)]
		public bool UpdateOnPause
		{
			get { return GetFlag(FlagsType.UpdateOnPause); }
			set { SetFlag(FlagsType.UpdateOnPause, value); }
		}

		#endregion

		#region EventBinder

		/// <summary>
		/// Holds the event bindings whose event source is the owning component. A binding is
		/// registered on the real event as soon as both its event and its handler method resolve.
		/// Registered bindings are indexed by handler component, so they can be unregistered when
		/// that handler is destroyed.
		/// </summary>
		public class EventBinder : IList<EventBinder.EventBinding>, IList, IDisposable
		{
			/// <summary>
			/// One link from a named event on EventComponent to a named method on HandlerComponent,
			/// with one ParameterBinding per method argument. Each setter re-resolves by reflection
			/// and raises Changed or Completed, which the owning EventBinder uses to register or
			/// refresh the live delegate.
			/// </summary>
			public class EventBinding
            {
				public EventBinding()
				{
					Parameters = new List<ParameterBinding>();
				}

				/// <summary>
				/// Parameters is assigned first because the Method setter, assigned last, chooses
				/// among overloads by Parameters.Count. The setters run in order: resolving the
				/// event, clearing the handler state, then searching for the method. A null
				/// parameters array throws from ToList.
				/// </summary>
				public EventBinding(string eventName, Component eventComponent, string method, Component handlerComponent, ParameterBinding[] parameters)
				{
					Parameters = parameters.ToList();
					EventComponent = eventComponent;
					Event = eventName;
					HandlerComponent = handlerComponent;
					Method = method;
					HandlerDelegate = null;
				}

				[TemplateIgnore(true)]
				public Component EventComponent
				{
					get
					{
						return eventComponent; }
					// A real change re-resolves EventInfo against the new component's type.
					set
					{
						if (eventComponent != value)
						{
							eventComponent = value;
							UpdateEvent();
						}
					}	
				}

				[TemplateIgnore(true)]
				public string Event
				{
					get
					{ return eventName; }
					set
					{
						if (eventName != value)
						{
							eventName = value;
							UpdateEvent();
						}
					}
				}

				/// <summary>
				/// Clears EventInfo when the component or event name is missing. Otherwise it looks
				/// up a public event by name, which yields null if none exists.
				/// </summary>
				private void UpdateEvent()
				{
					if (eventComponent == null || string.IsNullOrEmpty(eventName))
					{
						EventInfo = null;
						return;
					}

					EventInfo = eventComponent.GetType().GetEvent(eventName);
				    // Completed is raised only once a method is also resolved, so the binder
				    // learns that the binding can be registered. It fires even if the event lookup
				    // just returned null.
				    if (methodInfo != null)
				        Completed?.Invoke(this);

				    OnChanged();
                }

                public EventInfo EventInfo { get; private set; }

				public Component HandlerComponent
				{
					get { return handlerComponent; }
					// A new handler clears the resolved method before UpdateHandler runs, which
					// forces a fresh search by name on the new handler type.
					set
					{
						if (handlerComponent != value)
						{
							handlerComponent = value;
							methodInfo = null;
							UpdateHandler();
						}
					}
				}

				[TemplateIgnore(true)]
				public MethodInfo MethodInfo
				{
					get { return methodInfo; }
					// Assigning a method also replaces Method with its name, or with null when the
					// value is null. UpdateHandler then finds a resolved method with a matching
					// name and only adjusts the parameter list.
					set
					{
						if (methodInfo != value)
						{
							methodInfo = value;
							methodName = methodInfo?.Name;
							UpdateHandler();
						}
					}
				}

				public string Method
				{
					get { return methodName; }
					// Changing the name alone leaves the stale methodInfo in place, so
					// UpdateHandler sees the name mismatch and searches again.
					set
					{
						if (methodName != value)
						{
							methodName = value;
							UpdateHandler();
						}
					}
				}

				/// <summary>
				/// Accepts a property setter when its property carries ScriptableAttribute. For
				/// "set_Speed", the name after the four-character prefix is "Speed", and that
				/// property's public setter must be this very method.
				/// </summary>
				private static bool IsSetterGeneratedFromPropertyWithScriptableAttribute(MethodInfo methodInfo)
				{
					if (methodInfo.Name.StartsWith("set_"))
					{
						var propertyInfo = methodInfo.DeclaringType.GetProperty(methodInfo.Name.Substring(4));
						return propertyInfo != null && propertyInfo.GetSetMethod() == methodInfo &&
							   Attribute.IsDefined(propertyInfo, typeof(ScriptableAttribute));
					}
					return false;
				}
				/// <summary>
				/// Resolves methodInfo from handlerComponent and Method, then raises Completed when
				/// the event is also resolved, and Changed in every case.
				/// </summary>
				private void UpdateHandler()
				{
					// Missing handler or name: clearing through the MethodInfo setter also clears
					// Method when a method had been resolved, and that setter re-enters this
					// method. Changed can therefore be raised twice for one change.
					if (handlerComponent == null || string.IsNullOrEmpty(Method))
					{
						MethodInfo = null;
						OnChanged();
						return;
					}

					// A new search runs only when there is no resolved method or its name differs
					// from Method. A resolved method with the same name keeps its identity and
					// only has its parameters reconciled.
					if(methodInfo == null || methodInfo.Name != Method)
					{
						// Candidates are the handler type's public methods with the requested name
						// that carry ScriptableAttribute, or that are setters of a Scriptable
						// property. The first candidate whose signature fits the current parameter
						// bindings wins; if none fits, methodInfo stays null and the binding
						// remains incomplete.
						methodInfo = handlerComponent.GetType().GetMethods()
						    .Where(m => m.Name == Method && 
						                (m.HasAttributeOfType(typeof(ScriptableAttribute)) || IsSetterGeneratedFromPropertyWithScriptableAttribute(m)))
						    .FirstOrDefault(m =>
						    {
						        // The argument count must equal the number of existing parameter
						        // bindings, so among overloads only one of the same arity can
						        // match.
						        if (m.GetParameters().Count() != Parameters.Count)
						            return false;
						        bool parameterTypeValid = true;
						        m.GetParameters().ForEach((p) =>
						        {
						            ParameterBinding pbinding;
						            if(p.Position >= Parameters.Count || (pbinding = Parameters[p.Position]) == null)
						            {
						                parameterTypeValid = false;
						                return;
						            }
						            // A binding with a fixed Value needs an exact runtime type
						            // match: an int value of 5 matches an int parameter but not a
						            // long or object one. A binding with a null Value accepts any
						            // parameter type.
						            parameterTypeValid &= pbinding.Value != null ? pbinding.Value.GetType().Equals(p.ParameterType) : true;
						        });
						        return parameterTypeValid;

						    });
                    }
                    else
                    {
                        // Same method as before: pads or trims Parameters to the method's arity
                        // and resets bindings whose type no longer fits.
                        ResetParameters();
                    }

                    // Completed tells the binder that the binding can now be registered; it fires
                    // only when the event side is resolved too.
                    if (EventInfo != null)
				        Completed?.Invoke(this);

				    OnChanged();
                }

				/// <summary>
				/// Brings Parameters to the method's arity. A method with three arguments and one
				/// existing binding gains two bindings with index -1 and default values, 0 for an
				/// int and null for a reference type; extra bindings are dropped from the end. Then
				/// every binding's type is checked.
				/// </summary>
				private void ResetParameters()
				{
					var methodParameters = methodInfo?.GetParameters();
					if (methodParameters == null)
					{
						Parameters = new List<ParameterBinding>();
					}
					else if (Parameters.Count < methodParameters.Length)
					{
						for(int i = Parameters.Count; i < methodParameters.Length; i++)
							Parameters.Add(new ParameterBinding() { ParameterIndex = -1, Value = CreateDefaultValue(methodParameters[i].ParameterType) });
					}
					else
					{
						// Removes from the end so the indexes still to be visited stay valid.
						for (int i = Parameters.Count - 1; i >= methodParameters.Length; i--)
							Parameters.RemoveAt(i);
					}

					ValidateParameters();
				}

				/// <summary>
				/// Each binding whose source type cannot be assigned to the matching method
				/// argument is reset to a constant default value with index -1. With no method the
				/// list is emptied.
				/// </summary>
				private void ValidateParameters()
				{
					var methodParameters = methodInfo?.GetParameters();
					if (methodParameters == null)
					{
						Parameters = new List<ParameterBinding>();
						return;
					}

					// The parameter types of the event delegate's Invoke signature, which
					// GetBindingType uses to resolve bindings that read event arguments.
					var eventParameters = EventInfo?.EventHandlerType.GetMethod("Invoke").GetParameters();

					for(var i = 0; i < Parameters.Count; i++)
					{
						var expectedType = methodParameters[i].ParameterType;
						// A null type, from a null Value or an unresolved path, fails
						// IsAssignableFrom, so such bindings are reset as well.
						var replacementType = Parameters[i].GetBindingType(EventInfo, eventParameters);

						if (!expectedType.IsAssignableFrom(replacementType))
						{
							Parameters[i].ParameterIndex = -1;
							Parameters[i].Value = CreateDefaultValue(expectedType);
						}
					}
				}
				/// <summary>
				/// Returns null for reference types and the zero value for value types, by calling
				/// the parameterless constructor.
				/// </summary>
				private object CreateDefaultValue(Type type)
				{
					if(!type.IsValueType)
						return null;

					return Activator.CreateInstance(type);
				}

				/// <summary>
				/// Completed announces that both the event and the method are resolved; Changed
				/// announces any re-resolution. EventBinder listens to both.
				/// </summary>
				public event Action<EventBinding> Completed;
				public event Action<EventBinding> Changed;
				public bool IsComplete
				{
					get { return methodInfo != null && EventInfo != null; }
				}

				/// <summary>
				/// Builds the runtime handler: each ParameterBinding becomes a
				/// MagicDelegate.Binding, and the method bound to HandlerComponent is wrapped in
				/// the event's delegate type with EventComponent as the sender.
				/// </summary>
				private void CreateDelegate()
				{
					MagicDelegate.Binding[] bindings = Parameters.Select(b => CreateMagicBinding(b)).ToArray();
					HandlerDelegate = MagicDelegate.BindAction(EventInfo.EventHandlerType, methodInfo, HandlerComponent, bindings, eventComponent);
				}
				/// <summary>
				/// A property path is resolved only for bindings that read an event argument (index
				/// 1 or above). Index 1 maps to the first Invoke parameter of the event, so the
				/// path is resolved against eventParameters[index - 1]. Other bindings pass Value
				/// through unchanged.
				/// </summary>
				private MagicDelegate.Binding CreateMagicBinding(EventBinder.ParameterBinding binding)
				{
					PropertyReference property = null;
					if (binding.ParameterIndex > 0 && binding.Path != null)
					{
						var eventParameters = EventInfo?.EventHandlerType.GetMethod("Invoke").GetParameters();
						var Names = binding.Path.Split('.');
						property = PropertyReference.FromNames(eventParameters[binding.ParameterIndex - 1].ParameterType, Names);
					}
					return new MagicDelegate.Binding()
					{
						ParameterIndex = binding.ParameterIndex,
						Value = binding.Value,
						Property = property
					};
				}

				/// <summary>
				/// Builds the delegate on first use, attaches it to the event on EventComponent,
				/// and remembers the event and component it was attached to.
				/// </summary>
				public void Register()
				{
					if(HandlerDelegate == null)
						CreateDelegate();
					EventInfo.AddEventHandler(EventComponent, HandlerDelegate);
					// Unregister detaches from these remembered values, not from the current
					// properties, so it still works after the binding has been pointed at another
					// event or component.
					registeredEventInfo = EventInfo;
					registeredEventComponent = EventComponent;
					registered = true;
				}
				/// <summary>
				/// Does nothing when not registered, so repeated calls are harmless.
				/// </summary>
				public void Unregister()
				{
					if(registered)
					{
						registeredEventInfo.RemoveEventHandler(registeredEventComponent, HandlerDelegate);
						registeredEventInfo = null;
						registeredEventComponent = null;
						registered = false;
					}
				}
				/// <summary>
				/// Rebuilds the live delegate from the current settings when registered, because a
				/// cached delegate would still call the old method with the old argument bindings.
				/// An unregistered binding is left alone.
				/// </summary>
				public void Update()
				{
					if (registered)
					{
						Unregister();
						HandlerDelegate = null;
						Register();
					}
				}

				protected virtual void OnChanged() => Changed?.Invoke(this);
				/// <summary>
				/// Cached wrapper delegate; cleared whenever the settings change, so the next
				/// Register builds it again.
				/// </summary>
				public Delegate HandlerDelegate { get; private set; }

				/// <summary>
				/// One entry per method argument, in argument order; the method search and
				/// ResetParameters both depend on this count.
				/// </summary>
				public List<EventBinder.ParameterBinding> Parameters { get; set; }

                private MethodInfo methodInfo;
				private string methodName;
				private string eventName;
				private Component eventComponent;
				private Component handlerComponent;
				private bool registered;
				private EventInfo registeredEventInfo;
				private Component registeredEventComponent;
            }

			/// <summary>
			/// Describes where one method argument comes from. ParameterIndex -1 means the constant
			/// Value, 0 means the event sender, and n greater than 0 means the event's nth
			/// argument. An optional dotted Path then reads a property from that source.
			/// </summary>
			public class ParameterBinding
			{
				public ParameterBinding()
				{
					Value = null;
					ParameterIndex = -1;
				}
				public Object Value { get; set; }
				public int ParameterIndex { get; set; }
				public string Path { get; set; }

				/// <summary>
				/// Returns the static type a binding will deliver, or null when it cannot be
				/// determined. ParameterIndex 0 uses the type that declares the event, -1 uses the
				/// runtime type of Value, and n uses event parameter n - 1. A Path then replaces
				/// this with the resolved property's type, or with null if the path does not
				/// resolve.
				/// </summary>
				public Type GetBindingType(EventInfo eventInfo, ParameterInfo[] eventParameters)
				{
					Type type = ParameterIndex == 0 ? eventInfo.DeclaringType :
						(ParameterIndex != -1 ? eventParameters[ParameterIndex - 1].ParameterType : Value?.GetType());

					if (Path != null)
					{
						var Names = Path.Split('.');
						var property = PropertyReference.FromNames(type, Names);
						type = property.IsResolved ? property.PropertyType : null;
					}
					return type;
				}
			}


			//this class is specifically designed to tackle the problems of torturing the c# type system
			private static class MagicDelegate
			{
				/// <summary>
				/// Indexed by the number of generic arguments: slot 0 holds the non-generic
				/// CreateConvertAction, and slots 1 to 5 hold the overloads for events with that
				/// many parameters.
				/// </summary>
				private static MethodInfo[] createConvertActions = new MethodInfo[6];
				static MagicDelegate()
				{
					// Fills the table by reflection once per process, so BindAction can pick an
					// overload by parameter count.
					foreach(var method in typeof(MagicDelegate).GetMethods(BindingFlags.NonPublic | BindingFlags.Static).Where(m => m.Name == "CreateConvertAction"))
					{
						createConvertActions[method.GetGenericArguments().Length] = method;
					}
				}

				/// <summary>
				/// Wraps the method in a matching Func or Action type bound to the instance. For
				/// example, void Foo(int, string) becomes Action&lt;int, string&gt;, and int Bar()
				/// becomes Func&lt;int&gt;.
				/// </summary>
				public static Delegate CreateDelegate(MethodInfo methodInfo, object instance)
				{
					Type funcType = null;
					var results = methodInfo.GetParameters().Select(p => p.ParameterType);
					if (methodInfo.ReturnType != typeof(void))
						funcType = Expression.GetFuncType(results.Concat(methodInfo.ReturnType.Yield()).ToArray());
					else
						funcType = Expression.GetActionType(results.ToArray());
					return methodInfo.CreateDelegate(funcType, instance);
				}
				/// <summary>
				/// Re-creates the delegate over the same target and method under the event's
				/// delegate type. This works because the wrapper's parameters match the event's
				/// Invoke parameters.
				/// </summary>
				private static Delegate ConvertDelegate(Delegate sourceDelegate, Type targetType)
				{
					if (sourceDelegate.GetType() != targetType)
					{
						return Delegate.CreateDelegate(targetType, sourceDelegate.Target, sourceDelegate.Method);
					}
					return sourceDelegate;
				}
				/// <summary>
				/// Returns null when no method is given; otherwise it binds the method to the
				/// instance and wraps it for the event type.
				/// </summary>
				public static Delegate BindAction(Type targetType, MethodInfo method, object instance, Binding[] bindings, object sender)
				{
					if (method == null) return null;
					return BindAction(targetType, CreateDelegate(method, instance), bindings, sender);
				}
				// try to convert the source delegate to the event delegate type and wrap it with a paramless delegate.
				public static Delegate BindAction(Type targetType, Delegate sourceDelegate, Binding[] bindings, object sender)
				{
					// The arity of the event's Invoke method chooses the wrapper: 0 uses the
					// non-generic one, 1 to 5 use the generic one closed over the event's own
					// parameter types, and more than 5 throws NotSupportedException.
					var method = targetType.GetMethod("Invoke");
					var paramCount = method.GetParameters().Length;
					if (paramCount == 0)
					{
						return ConvertDelegate(CreateConvertAction(sourceDelegate, bindings, sender), targetType);
					}
					else if (paramCount <= MaxParameterCount)
					{
						var parameters = method.GetParameters().Select(p => p.ParameterType).ToArray();

						// For an EventHandler event, with sender and args, this closes
						// CreateConvertAction<object, EventArgs> and converts the resulting
						// Action<object, EventArgs> to EventHandler.
						return ConvertDelegate((Delegate)createConvertActions[paramCount].MakeGenericMethod(parameters).Invoke(null, new object[] { sourceDelegate, bindings, sender }), targetType);
					}
					else
					{
						throw new NotSupportedException(string.Format("Event binding with more than '{0}' parameters ar enot supported.", MaxParameterCount));
					}
				}

				private const int MaxParameterCount = 5;

				/// <summary>
				/// Runtime form of a ParameterBinding, with the property path already resolved into
				/// a PropertyReference.
				/// </summary>
				public struct Binding
				{
					public int ParameterIndex;
					public object Value;
					public PropertyReference Property;
				}

				/// <summary>
				/// Each wrapper packs the stored sender followed by the event arguments and invokes
				/// the handler by DynamicInvoke with the array that Bind builds. The handler must
				/// therefore take exactly one argument per binding.
				/// </summary>
				private static Action CreateConvertAction(Delegate source, Binding[] bindings, object sender)
				{
					return () => { source.DynamicInvoke(Bind(bindings, sender)); };
				}
				private static Action<P1> CreateConvertAction<P1>(Delegate source, Binding[] bindings, object sender)
				{
					return (a1) => { source.DynamicInvoke(Bind(bindings, sender, a1)); };
				}
				private static Action<P1, P2> CreateConvertAction<P1, P2>(Delegate source, Binding[] bindings, object sender)
				{
					return (a1, a2) => { source.DynamicInvoke(Bind(bindings, sender, a1, a2)); };
				}
				private static Action<P1, P2, P3> CreateConvertAction<P1, P2, P3>(Delegate source, Binding[] bindings, object sender)
				{
					return (a1, a2, a3) => { source.DynamicInvoke(Bind(bindings, sender, a1, a2, a3)); };
				}
				private static Action<P1, P2, P3, P4> CreateConvertAction<P1, P2, P3, P4>(Delegate source, Binding[] bindings, object sender)
				{
					return (a1, a2, a3, a4) => { source.DynamicInvoke(Bind(bindings, sender, a1, a2, a3, a4)); };
				}
				private static Action<P1, P2, P3, P4, P5> CreateConvertAction<P1, P2, P3, P4, P5>(Delegate source, Binding[] bindings, object sender)
				{
					return (a1, a2, a3, a4, a5) => { source.DynamicInvoke(Bind(bindings, sender, a1, a2, a3, a4, a5)); };
				}

				/// <summary>
				/// The parameters array holds the stored sender at index 0 and the event arguments
				/// from index 1. For an event raised with (s, e), a binding with index 2 reads e,
				/// index 0 reads the sender captured at bind time, and -1 uses its fixed Value. A
				/// Property then reads from that value.
				/// </summary>
				private static object[] Bind(Binding[] bindings, params object[] parameters)
				{
					var output = new object[bindings.Length];
					object parameter = null;
					for(int i = 0; i < bindings.Length; i++)
					{
						// Taken by reference to avoid copying the struct on each pass.
						ref var binding = ref bindings[i];
						if (binding.ParameterIndex >= 0)
							parameter = parameters[binding.ParameterIndex];
						else
							parameter = binding.Value;

						if (binding.Property != null)
							output[i] = binding.Property.GetValue(parameter);
						else
							output[i] = parameter;
					}

					return output;
				}
			}
			#region Body

			/// <summary>
			/// Index of registered bindings by handler component, used to unregister all of a
			/// handler's bindings when it raises Destroying. Guarded by locking on itself.
			/// </summary>
			private Dictionary<Component, List<EventBinding>> boundComponents = new Dictionary<Component, List<EventBinding>>();

			/// <summary>
			/// The component whose events these bindings subscribe to; every binding's
			/// EventComponent is kept equal to it.
			/// </summary>
			private Component component;

			/// <summary>
			/// All bindings in display order, registered or waiting for completion.
			/// </summary>
			private List<EventBinding> bindings = new List<EventBinding>();

			/// <summary>
			/// Construction without an owner is refused; only the constructor that takes a
			/// component can be used.
			/// </summary>
			public EventBinder()
			{
				throw new InvalidOperationException();
			}

			public EventBinder(Component component)
			{
				Component = component;
			}

			/// <summary>
			/// Changing the owner re-points every binding's EventComponent, and each binding
			/// re-resolves its event on the new component's type.
			/// </summary>
			public Component Component
			{
				get { return component; }
				internal set
				{
					if (component != value)
					{
						component = value;
					    if (Bindings != null && Bindings.Any())
					    {
					        foreach (var binding in Bindings)
					            binding.EventComponent = component;
					    }
					}
				}
			}

			/// <summary>
			/// A binding without a source is adopted by this owner; one that already belongs to
			/// another component throws. An index of -1 appends. A complete binding is registered
			/// at once; an incomplete one registers itself on its first Completed.
			/// </summary>
			public void AddBinding(EventBinding binding, int index = -1)
			{
				if(binding.EventComponent == null)
					binding.EventComponent = Component;
				if(binding.EventComponent != Component)
					throw new InvalidOperationException("Event binding '" + binding.Event + "' for component '" + binding.EventComponent.Path + "' was already assigned to another component '" + binding.EventComponent.Path + "'");

				lock(boundComponents)
				{
					if(index == -1)
						index = bindings.Count;
					bindings.Insert(index, binding);
					if(binding.IsComplete)
						RegisterBinding(binding);
					else
						binding.Completed += Binding_Completed;
				}
			}

			/// <summary>
			/// Unsubscribes before registering, so a binding registers only on its first
			/// completion.
			/// </summary>
			private void Binding_Completed(EventBinding binding)
			{
				binding.Completed -= Binding_Completed;
				RegisterBinding(binding);
			}

			/// <summary>
			/// Attaches the live delegate, rebuilds it on every later Changed, and records the
			/// binding under its handler. The handler's Destroying event is subscribed once per
			/// registered binding, and RemoveBinding unsubscribes once per binding it finds.
			/// </summary>
			private void RegisterBinding(EventBinding binding)
			{
				binding.Register();
				binding.Changed += Binding_Changed;
				lock (boundComponents)
				{
				    // Several bindings can share a handler component; they are grouped in one list
				    // under that key.
				    if (boundComponents.TryGetValue(binding.HandlerComponent, out List<EventBinding> list))
				        list.Add(binding);
				    else
				        boundComponents.Add(binding.HandlerComponent, new List<EventBinding> { binding });

				    binding.HandlerComponent.Destroying += Component_Destroying;
				}
			}

			/// <summary>
			/// Any change to a registered binding's event, method or parameters re-attaches a
			/// freshly built delegate.
			/// </summary>
			private void Binding_Changed(EventBinding binding)
			{
				binding.Update();
			}

			/// <summary>
			/// Detaches the binding's event handlers and unregisters it before touching the index.
			/// It returns true only when the binding was in the handler index, meaning it had been
			/// registered. It is removed from the display list either way, and the handler key is
			/// dropped once its list is empty.
			/// </summary>
			public bool RemoveBinding(EventBinding binding)
			{
				binding.Changed -= Binding_Changed;
				binding.Completed -= Binding_Completed;
				binding.Unregister();
				lock(boundComponents)
				{
					if (binding?.HandlerComponent != null && boundComponents.TryGetValue(binding.HandlerComponent, out var list))
					{
						var found = list.Remove(binding);
						if(found)
							binding.HandlerComponent.Destroying -= Component_Destroying;
						if(list.Count == 0)
							boundComponents.Remove(binding.HandlerComponent);
						bindings.Remove(binding);
						return found;
					}
					else
					{
						bindings.Remove(binding);
						return false;
					}
				}
			}
			/// <summary>
			/// Unregisters every binding whose handler is being destroyed but keeps them in both
			/// lists, so they stay visible and can be registered again later.
			/// </summary>
			private void RemoveComponentBindings(Component handlerComponent)
			{
				lock (boundComponents)
				{
					handlerComponent.Destroying -= Component_Destroying;
					if (boundComponents.TryGetValue(handlerComponent, out var list))
					{
						foreach (var binding in list)
							binding.Unregister();
					}
				}
			}
			private void Component_Destroying(Component component)
			{
				RemoveComponentBindings(component);
			}

			/// <summary>
			/// Appends through AddBinding, which uses index -1, so the new binding is last and
			/// Count - 1 is its position.
			/// </summary>
			int IList.Add(Object value)
			{
				AddBinding((EventBinding)value);
				return bindings.Count - 1;
			}

			bool IList.Contains(Object value)
			{
				return bindings.Contains((EventBinding)value);
			}
			int IList.IndexOf(Object value)
			{
				return bindings.IndexOf((EventBinding)value);
			}
			void IList.Insert(int index, Object value)
			{
				AddBinding((EventBinding)value, index);
			}
			void IList.Remove(Object value)
			{
				RemoveBinding((EventBinding)value);
			}
			/// <summary>
			/// Goes through RemoveBinding so the binding is also unregistered and dropped from the
			/// handler index.
			/// </summary>
			void IList.RemoveAt(int index)
			{
				RemoveBinding(bindings[index]);
			}

			/// <summary>
			/// Copies only into an EventBinding array; any other array type fails the cast with
			/// InvalidCastException.
			/// </summary>
			void ICollection.CopyTo(Array array, int index)
			{
				bindings.CopyTo((EventBinding[])array, index);
			}
			IEnumerator IEnumerable.GetEnumerator()
			{
				return bindings.GetEnumerator();
			}

			bool IList.IsFixedSize
			{
				get { return false; }
			}
			bool IList.IsReadOnly
			{
				get { return false; }
			}
			int ICollection.Count
			{
				get { return bindings.Count; }
			}
			bool ICollection.IsSynchronized
			{
				get { return false; }
			}
			Object ICollection.SyncRoot
			{
				get { return ((ICollection)bindings).SyncRoot; }
			}
			/// <summary>
			/// Setting through the indexer replaces the slot directly, with no registration,
			/// unregistration or owner check for either binding.
			/// </summary>
			Object IList.this[int index]
			{
				get { return bindings[index]; }
				set { bindings[index] = (EventBinding)value; }
			}

			int IList<EventBinding>.IndexOf(EventBinding item)
			{
				return bindings.IndexOf(item);
			}
			void IList<EventBinding>.Insert(int index, EventBinding item)
			{
				AddBinding(item, index);
			}
			void IList<EventBinding>.RemoveAt(int index)
			{
				RemoveBinding(bindings[index]);
			}
			/// <summary>
			/// Routed through IList.Add so both interfaces share one adding path.
			/// </summary>
			void ICollection<EventBinding>.Add(EventBinding item)
			{
				((IList)this).Add(item);
			}
			void ICollection<EventBinding>.Clear()
			{
				((IList)this).Clear();
			}
			bool ICollection<EventBinding>.Contains(EventBinding item)
			{
				return bindings.Contains(item);
			}
			void ICollection<EventBinding>.CopyTo(EventBinding[] array, int arrayIndex)
			{
				bindings.CopyTo(array, arrayIndex);
			}
			bool ICollection<EventBinding>.Remove(EventBinding item)
			{
				return RemoveBinding(item);
			}
			IEnumerator<EventBinding> IEnumerable<EventBinding>.GetEnumerator()
			{
				return bindings.GetEnumerator();
			}
			int ICollection<EventBinding>.Count
			{
				get { return bindings.Count; }
			}
			bool ICollection<EventBinding>.IsReadOnly
			{
				get { return false; }
			}
			/// <summary>
			/// Setting a slot replaces the entry without registering the new binding or
			/// unregistering the old one.
			/// </summary>
			public EventBinding this[int index]
			{
				get { return bindings[index]; }
				set { bindings[index] = value; }
			}

			/// <summary>
			/// Iterates a copy because RemoveBinding removes from the list being cleared.
			/// </summary>
			void IList.Clear()
			{
				foreach (var binding in bindings.ToList())
					RemoveBinding(binding);
			}

			/// <summary>
			/// Unregisters everything and then drops the list, which leaves the binder unusable
			/// except through ReplaceWith. Nulling the list before clearing Component makes the
			/// Component setter skip re-pointing bindings.
			/// </summary>
			private void Reset()
			{
				((IList)this).Clear();
				bindings = null;
				boundComponents.Clear();
				Component = null;
			}
			public void Dispose()
			{
				Reset();
			}

			/// <summary>
			/// Takes over another binder's list, index and owner without copying them, so both
			/// binders share the same collections afterwards. The Component setter then points the
			/// adopted bindings at the new owner.
			/// </summary>
			internal void ReplaceWith(EventBinder other)
			{
				Reset();
				bindings = other.bindings;
				boundComponents = other.boundComponents;
				Component = other.Component;
			}

			public IEnumerable<EventBinding> Bindings
			{
				get { return bindings; }
			}

			#endregion
		}
		/// <summary>
		/// The binder for this component, created in the constructor and disposed when the
		/// component raises Destroying.
		/// </summary>
		private EventBinder events;
		/// <summary>
		/// Subscribes to this component's own Destroying, so its bindings are unregistered before
		/// OnDestroy runs.
		/// </summary>
		private void InitEventBinder()
		{
			Events = new EventBinder(this);

			Destroying += componentEventBinder_Destroying;
		}
		/// <summary>
		/// Unsubscribes itself first and clears the field, so the binder is disposed only once.
		/// </summary>
		private void componentEventBinder_Destroying(Component cmp)
		{
			Destroying -= componentEventBinder_Destroying;
			var eventBinder = cmp.events;
			if(eventBinder != null)
			{
				eventBinder.Dispose();
				cmp.events = null;
			}
		}

		[Category("900.Events")]
        [AllowNullItem(false)]
        [AllowNull(false)]
        [TemplateIgnore(false)]
		public EventBinder Events
		{
			get { return events; }
			// When a binder already exists, the existing instance absorbs the new one's contents
			// through ReplaceWith, so references to the old binder stay valid. Either way the
			// binder ends up owned by this component.
			set
			{
				if(events != null && events != value)
					events.ReplaceWith(value);
				else
					events = value;
				if(events != null && events.Component != this)
					events.Component = this;
			}
		}

		#endregion

		#region INPC

		/// <summary>
		/// Property change callback carrying the component and the property name.
		/// </summary>
		public delegate void PropertyChangedDelegate(Component sender, string propertyName);
		/// <summary>
		/// Raises PropertyChanged with the name, then the general Changed event, so one property
		/// change reaches both kinds of listener.
		/// </summary>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, propertyName);
			OnChanged();
		}

		/// <summary>
		/// Stores the value and notifies only when the default equality comparer sees a difference,
		/// and returns whether it did. The caller's member name is used as the property name unless
		/// one is given.
		/// </summary>
		protected bool NotifySet<T>(ref T field, T value, [CallerMemberName] string name = null)
		{
			if (!EqualityComparer<T>.Default.Equals(value, field))
			{
				field = value;
				OnPropertyChanged(name);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Looks up a public field or property by name, instance or static, reads it from this
		/// component and applies the predicate. It throws InvalidOperationException when no such
		/// member exists.
		/// </summary>
		private bool CheckPredicate<T>(string name, Predicate<T> predicate)
		{
			var member = GetType().GetFieldOrProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static);
			if (member == null)
				throw new InvalidOperationException("Property doesn't exist");
			if (member.GetType().IsAssignableFrom(typeof(T)))
				throw new InvalidOperationException("Property doesn't have a matching type");
			
			T value = (T) member.GetValue(this);
			return predicate(value);
		}

		/// <summary>
		/// Completes at once if the predicate already holds. Otherwise it waits until
		/// OnPropertyChanged reports the named property with a value that passes. Cancelling ct, or
		/// destroying the component, ends the wait with a cancellation exception.
		/// </summary>
		public async Task AwaitPredicate<T>(string name, Predicate<T> predicate, CancellationToken ct)
		{
			if (CheckPredicate(name, predicate))
				return;
			TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
			// Only notifications raised through OnPropertyChanged with this exact name wake the
			// wait; direct field writes and other events do not.
			void PropertyChanged(Component sender, string propertyName)
			{
				if (propertyName == name && CheckPredicate(name, predicate))
				{
					tcs.TrySetResult(true);
				}
			}
			try
			{
				this.PropertyChanged += PropertyChanged;
				// Reading CancellationToken creates the component's token source if it does not
				// exist yet, and that source is cancelled when the component raises Destroying.
				using (var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(ct, CancellationToken))
				{
					var token = linkedTokenSource.Token;
					// Cancelling the task makes the await throw, and disposing the registration in
					// the using block stops a late cancellation from touching the finished task.
					using (token.Register(() => tcs.TrySetCanceled()))
					{
						await tcs.Task;
						// A cancellation that races with a successful completion is still reported
						// by throwing.
						linkedTokenSource.Token.ThrowIfCancellationRequested();
					}
				}
			}
			finally
			{
				// The handler is always removed, whether the wait succeeded, was cancelled or
				// threw.
				this.PropertyChanged -= PropertyChanged;
			}
		}

        /// <summary>
        /// Raises the notification for the caller's member regardless of value; unlike NotifySet it
        /// neither compares nor stores anything.
        /// </summary>
        protected void Notify<T>(T value, [CallerMemberName] string name = null)
        {
            OnPropertyChanged(name);
        }


        public event PropertyChangedDelegate PropertyChanged;

		#endregion
		#region Routed Events Interface

		/// <summary>
		/// Routed event handler storage, created only when a caller asks for it.
		/// </summary>
		private RoutedEventNodeHandlers handlers;

		/// <summary>
		/// Routed events travel from a component to its owning GameObject.
		/// </summary>
		IRoutedEventNode IRoutedEventNode.Parent
		{
			get { return GameObject; }
		}


		/// <summary>
		/// With create false this returns null for a component that never had a handler added, so
		/// lookups do not allocate storage.
		/// </summary>
		IRoutedEventNodeHandlers IRoutedEventNode.GetRoutedEventNodeHandlers(bool create)
		{
			if (handlers == null & create)
				handlers = new RoutedEventNodeHandlers();
			return handlers;
		}

		/// <summary>
		/// The routed event methods delegate to RoutedEvents with this component as the node.
		/// </summary>
		public void AddHandler<T>(RoutedEvent<T> routedEvent, RoutedEventHandler<T> handler) where T : RoutedEventArgs
		{
			RoutedEvents.AddHandler(this, routedEvent, handler);
		}

		public void RemoveHandler<T>(RoutedEvent<T> routedEvent, RoutedEventHandler<T> handler) where T : RoutedEventArgs
		{
			RoutedEvents.RemoveHandler(this, routedEvent, handler);
		}

		public void RaiseEvent<T>(RoutedEvent<T> routedEvent, T args) where T : RoutedEventArgs
		{
			RoutedEvents.RaiseEvent(this, routedEvent, args);
		}

		#endregion
		#region CancellationToken

		/// <summary>
		/// Created on first read of CancellationToken; null until then.
		/// </summary>
		private CancellationTokenSource source;
        /// <summary>
        /// The first read creates the source and hooks two teardown paths. Destroying cancels it,
        /// and the status change that sets Destroyed passes it to MoreAsync.CancelAndDispose.
        /// Because InvokeDestroy raises Destroying before setting Destroyed, the token is cancelled
        /// before that status change.
        /// </summary>
        public CancellationToken CancellationToken
        {
            get
            {
                if (source == null)
                {
                    source = new CancellationTokenSource();
                    Destroying += c => source?.Cancel();
                    // Runs on every SetStatus, so the Destroyed and non-null checks keep the
                    // teardown to the first status change after destruction.
                    OnStatusChanged += (sender, args) =>
                    {
                        if (Destroyed && source != null)
                            MoreAsync.CancelAndDispose(ref source);
                    };
                }

                return source.Token;
            }
        }

        /// <summary>
        /// Raised by EventsTable.Destroy just before OnDestroy; the event binder, binder
        /// registrations and the token source subscribe to it.
        /// </summary>
        public event Action<Component> Destroying;
        [Scriptable(false)]
		public event EventHandler<StatusChangedArgs> OnStatusChanged;

		#endregion
		#region GroupTable

        /// <summary>
        /// Uses World, which depends on GameObject being set, so it must run after the owner is
        /// assigned in the constructor.
        /// </summary>
        private void InitializeGroupTable()
		{
			GroupTable = ComponentGroupTable.FromType(World, GetType());
		}

        public ComponentGroupTable GroupTable { get; private set; }
		#endregion

		#region Logging

		/// <summary>
		/// Runtime class name, so a subclass reports its own name.
		/// </summary>
		protected string GetCallerClass() => GetType().Name;

		/// <summary>
		/// Returns the member name the compiler supplies for the calling method.
		/// </summary>
		protected string GetCaller([CallerMemberName] string member = "")
		{
			return member;
		}

		private void LogGeneric([CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
		{
		}

		protected void LogGeneric(Exception ex, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
		{
		}

		/// <summary>
		/// With no message it dispatches to the exception overload when an exception is given, or
		/// to the parameterless overload otherwise, passing the caller information through.
		/// </summary>
		protected void LogGeneric(string message = null, Exception ex = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
		{
			if (string.IsNullOrEmpty(message))
			{
				if (ex == null) LogGeneric(file, member, line);
				else LogGeneric(ex, file, member, line);
				return;
			}
		}

		/// <summary>
		/// Returns true for every input.
		/// </summary>
		internal static bool HandleConstructionException(GameObject gameObject, Type type, Exception exception) => true;

		/// <summary>
		/// One shared log created with no component, so its weak reference is null; every
		/// component's Log returns this same instance.
		/// </summary>
		private static ComponentLog empty = new ComponentLog(null);

		[PassCheckSum]
		public ComponentLog Log
		{
			get { return empty; }
		}

		/// <summary>
		/// Log front end: the plain level methods are conditional on ENABLE_LOGGER, and the When
		/// methods forward to Ixtarex.Log along with the weak component reference.
		/// </summary>
		public class ComponentLog
        {
            public ComponentLog(Component component)
            {
                // Keeps only a weak reference to the volatile reference, so the log does not keep
                // the component alive.
                if (component != null)
                {
                    dataRef = VolatileReference.Create(component);
                    data = new WeakReference(dataRef);
                }
            }

            object dataRef;
            System.WeakReference data;

            /// <summary>
            /// With ENABLE_LOGGER undefined, the compiler removes calls to these methods from
            /// callers, including evaluation of their arguments.
            /// </summary>
            [Conditional("ENABLE_LOGGER")]
            public void Assert(bool test, string text = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
            {
            }
            [Conditional("ENABLE_LOGGER")]
            public void Debug(string message, string category = null, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
            {
            }
            [Conditional("ENABLE_LOGGER")]
            public void Debug<T>(string message, string category = null, Exception exception = null, [CallerFilePath] string @file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
            { }
            [Conditional("ENABLE_LOGGER")]
            public void Server(string message, string category = null, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
            {
            }

            [Conditional("ENABLE_LOGGER")]
            public void Server<T>(string message, string category = null, Exception exception = null, [CallerFilePath] string @file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
            { }
            [Conditional("ENABLE_LOGGER")]
            public void Info(string message, string category = null, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
            {
            }
            [Conditional("ENABLE_LOGGER")]
            public void Info<T>(string message, string category = null, Exception exception = null, [CallerFilePath] string @file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
            { }
            [Conditional("ENABLE_LOGGER")]
            public void Warning(string message, string category = null, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
            {
            }
            [Conditional("ENABLE_LOGGER")]
            public void Warning<T>(string message, string category = null, Exception exception = null, [CallerFilePath] string @file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
            { }
            [Conditional("ENABLE_LOGGER")]
            public void Error(string message, string category = null, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
            {
            }
            [Conditional("ENABLE_LOGGER")]
            public void Error<T>(string message, string category = null, Exception exception = null, [CallerFilePath] string @file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
            { }

            /// <summary>
            /// Not conditional: these always forward and return the result from Ixtarex.Log, so
            /// callers can branch on the condition in one expression.
            /// </summary>
            public bool ErrorWhen(bool condition, string message, string category = null, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
            {
                return Ixtarex.Log.ErrorWhen(condition, message, category, data, exception, @file, member, line);
            }
            public bool WarningWhen(bool condition, string message, string category = null, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
            {
                return Ixtarex.Log.WarningWhen(condition, message, category, data, exception, @file, member, line);
            }
            public bool DebugWhen(bool condition, string message, string category = null, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
            {
                return Ixtarex.Log.DebugWhen(condition, message, category, data, exception, @file, member, line);
            }
            public bool InfoWhen(bool condition, string message, string category = null, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
            {
                return Ixtarex.Log.InfoWhen(condition, message, category, data, exception, @file, member, line);
            }
        }

        #endregion
        /// <summary>
        /// Per-type cache of default templates, keyed by component type.
        /// </summary>
        private static ConcurrentDictionary<Type, TObject> defaultTemplates = new ConcurrentDictionary<Type, TObject>();

		/// <summary>
		/// One cached delegate per lifecycle phase, built once when the class is first used, so the
		/// engine can call the protected and internal hooks of any component.
		/// </summary>
		public static class EventsTable
		{
            public static event Action<Component, ComponentEventType> DebugBeforeEvent;

            [DebuggerHidden]
            private static void TryBreakBeforeEvent(Component component, ComponentEventType eventType)
            {
			    DebugBeforeEvent?.Invoke(component, eventType);
            }

            /// <summary>
            /// Returns the action unchanged; the event type is not used.
            /// </summary>
            private static Action<Component> GetSafeAction(Action<Component> action, ComponentEventType eventType) => action;

			static EventsTable()
            {
                Create = GetSafeAction(c => c.OnCreate(), ComponentEventType.Create);
                Start = GetSafeAction(c => c.OnStart(), ComponentEventType.Start);
                PostStart = GetSafeAction(c => c.OnPostStart(), ComponentEventType.PostStart);
                Activate = GetSafeAction(c => c.OnActivate(), ComponentEventType.Activate);
                Deactivate = GetSafeAction(c => c.OnDeactivate(), ComponentEventType.Deactivate);
                Update = GetSafeAction(c => c.OnUpdate(), ComponentEventType.Update);
                EditorUpdate = GetSafeAction(c => c.OnEditorUpdate(), ComponentEventType.EditorUpdate);
                ConstantUpdate = GetSafeAction(c => c.OnConstantUpdate(), ComponentEventType.ConstantUpdate);
                PhysicsUpdate = GetSafeAction(c => c.OnPhysicsUpdate(), ComponentEventType.PhysicsUpdate);
                PostUpdate = GetSafeAction(c => c.OnPostUpdate(), ComponentEventType.PostUpdate);
                // The render delegates read RenderInfo from the component's World at the moment
                // they are called.
                BeforeRender = GetSafeAction(c => c.OnBeforeRender(c.World.RenderInfo), ComponentEventType.BeforeRender);
                Render = GetSafeAction(c => c.OnRender(c.World.RenderInfo), ComponentEventType.Render);
                PostRender = GetSafeAction(c => c.OnPostRender(c.World.RenderInfo), ComponentEventType.PostRender);
                BeginRenderLayer = GetSafeAction(c => c.OnBeginRenderLayer(c.World.RenderInfo), ComponentEventType.BeginRenderLayer);
                EndRenderLayer = GetSafeAction(c => c.OnEndRenderLayer(c.World.RenderInfo), ComponentEventType.EndRenderLayer);
                Stop = GetSafeAction(c => c.OnStop(), ComponentEventType.Stop);
                // Destroying runs before OnDestroy, so bindings are unregistered and the token is
                // cancelled while the component's own state is still intact.
                Destroy = GetSafeAction(c =>
                {
                    c.Destroying?.Invoke(c);

                    c.OnDestroy();
                }, ComponentEventType.Destroy);
            }

            public static readonly Action<Component> Create;
            public static readonly Action<Component> Start;
            public static readonly Action<Component> PostStart;
            public static readonly Action<Component> Activate;
            public static readonly Action<Component> Deactivate;
            public static readonly Action<Component> Update;
            public static readonly Action<Component> EditorUpdate;
            public static readonly Action<Component> ConstantUpdate;
            public static readonly Action<Component> PhysicsUpdate;
            public static readonly Action<Component> PostUpdate;
            public static readonly Action<Component> BeforeRender;
            public static readonly Action<Component> Render;
            public static readonly Action<Component> PostRender;
            public static readonly Action<Component> BeginRenderLayer;
            public static readonly Action<Component> EndRenderLayer;
            public static readonly Action<Component> Stop;
            public static readonly Action<Component> Destroy;
        }

        #region Active

        #region State Functions

        /// <summary>
        /// Active is derived, never set directly: Created and Enabled and the owner's Active. For
        /// example, a created, enabled component on an inactive owner stays inactive until the
        /// owner activates and this runs again.
        /// </summary>
        internal void UpdateActive()
        {
            var oldActive = GetStatus(StatusFlags.Active);

            SetStatus(StatusFlags.Active, GetStatus(StatusFlags.Created) && GetStatus(StatusFlags.Enabled) && GameObject.Active);

            var isActive = GetStatus(StatusFlags.Active);

            // Hooks and World notification run only on an actual transition, so repeated calls do
            // not re-activate a component.
            if (oldActive != isActive)
                OnActiveChanged();
        }

        /// <summary>
        /// Runs the component's own Activate or Deactivate hook before the World is told, then
        /// raises Changed.
        /// </summary>
        void OnActiveChanged()
        {
            if (GetStatus(StatusFlags.Active))
            {
                EventsTable.Activate(this);
                World.OnComponentActiveChanged(this);
            }
            else
            {
                EventsTable.Deactivate(this);
                World.OnComponentActiveChanged(this);
            }

            OnChanged();
        }

        [TemplateIgnore(true)]
        public bool Active
        {
            get { return GetStatus(StatusFlags.Active); }
        }

        [TemplateIgnore(true)]
        public bool Created
        {
            get { return GetStatus(StatusFlags.Created); }
        }

        /// <summary>
        /// Runs only once per component: not on a component that is already created, and never
        /// after destruction.
        /// </summary>
        internal void InvokeCreate()
        {
            if (!GetStatus(StatusFlags.Created) && !GetStatus(StatusFlags.Destroyed))
            {
                // The Begin and End calls bracket the creation even when OnCreate throws. In that
                // case Created is not set, because the exception propagates past the lines below.
                World.BeginCreate();
                try
                {
					// Required systems are set up in the World before OnCreate runs, so the hook
					// can rely on them.
					World.CreateRequiredSystems(this);

                    EventsTable.Create(this);
                }
                finally
                {
                    World.EndCreate();
                }
                // Created is set before Active is recomputed, which lets an enabled component on
                // an active owner receive Activate right after OnCreate.
                SetStatus(StatusFlags.Created, true);

                UpdateActive();
            }
        }

        /// <summary>
        /// Only a created, not yet destroyed component is torn down, so a second call does nothing.
        /// </summary>
        internal void InvokeDestroy()
        {
            if (GetStatus(StatusFlags.Created) && !GetStatus(StatusFlags.Destroyed))
            {
                World.BeginDestroy();
                try
                {
                    // Raises Destroying and then OnDestroy, inside the World's destroy bracket.
                    EventsTable.Destroy(this);
                }
                finally
                {
                    World.EndDestroy();
                }
                // Created is cleared before Destroyed is set; each step raises OnStatusChanged,
                // and the token teardown reacts to the second.
                SetStatus(StatusFlags.Created, false);
                SetStatus(StatusFlags.Destroyed, true);
            }
        }

        public bool Started
        {
            get { return GetStatus(StatusFlags.Started); }
        }

        public bool Destroyed
        {
            get { return GetStatus(StatusFlags.Destroyed); }
        }

        /// <summary>
        /// Requires Created and runs once until InvokeStop clears Started. Started is set only
        /// after OnStart returns normally.
        /// </summary>
        internal void InvokeStart()
        {
            if (!GetStatus(StatusFlags.Started) && GetStatus(StatusFlags.Created))
            {
                World.BeginStart();
                try
                {
                    EventsTable.Start(this);
                }
                finally
                {
                    World.EndStart();
                }
                SetStatus(StatusFlags.Started, true);
            }
        }
        /// <summary>
        /// Requires both Created and Started, so it cannot run before InvokeStart, and runs once
        /// per start cycle.
        /// </summary>
        internal void InvokePostStart()
        {
            if (GetStatus(StatusFlags.Created) && GetStatus(StatusFlags.Started) && !GetStatus(StatusFlags.PostStarted))
            {
                World.BeginPostStart();
                try
                {
                    EventsTable.PostStart(this);
                }
                finally
                {
                    World.EndPostStart();
                }
                SetStatus(StatusFlags.PostStarted, true);
            }
        }

        /// <summary>
        /// Stops only a started component, without a World bracket. Clearing both Started and
        /// PostStarted lets a later InvokeStart and InvokePostStart run again.
        /// </summary>
        internal void InvokeStop()
        {
            if (GetStatus(StatusFlags.Started))
            {
                EventsTable.Stop(this);
                SetStatus(StatusFlags.Started, false);
                SetStatus(StatusFlags.PostStarted, false);
            }
        }

        #endregion

        #endregion
		#region ITemplatable

		[Browsable(false)]
		[TemplateIgnore(true)]
		TObject ITemplatable.DefaultTemplate
		{
			// Components have no default template.
			get { return null; }
		}

		[Browsable(false)]
        public TObject Template => ((ITemplatable)this).Template;

		[TemplateIgnore(true)]
		[Browsable(false)]
		TObject ITemplatable.Template
		{
			get { return template; }
			// NotifySet raises PropertyChanged with "Template", the public property's name, then
			// Changed, and only when the template reference actually changes.
			set { this.NotifySet(ref template, value, nameof(Template)); }
		}

		[TemplateIgnore(true)]
		[Browsable(false)]
		ITemplateConverter ITemplatable.TemplateConverter { get; set; }

		[TemplateIgnore(true)]
		[Browsable(false)]
		string ITemplatable.TemplateLayer { get; set; }

		/// <summary>
		/// Names of template values overridden on this component; null whenever no override exists.
		/// </summary>
		private Ixtarex.Collections.HashSet<TName> overrides;

		/// <summary>
		/// Raises Changed only when the set actually gains or loses the name, and drops the set
		/// once its last name is removed.
		/// </summary>
		public void SetTemplateOverride(TName name, bool value)
		{
			if (value)
			{
				if (overrides == null)
					overrides = new Ixtarex.Collections.HashSet<TName>();
				if (overrides.Add(name))
					OnChanged();
			}
			else if (overrides != null)
			{
				if (overrides.Remove(name))
					OnChanged();
				if (overrides.Count == 0)
					overrides = null;
			}
		}

		/// <summary>
		/// False when the set is missing or empty; otherwise it checks membership.
		/// </summary>
		public bool GetTemplateOverride(TName name)
		{
			if (overrides == null || overrides.Count == 0)
				return false;
			return overrides.Contains(name);
		}

		/// <summary>
		/// Returns the live set, not a copy, or an empty sequence when there are no overrides.
		/// </summary>
		public IEnumerable<TName> GetTemplateOverrides()
		{
			return overrides ?? Enumerable.Empty<TName>();
		}

		IEnumerable<string> ITemplatable.GetTemplateChildren()
		{
			yield break;
		}

		ITemplatable ITemplatable.GetTemplateChild(string name)
		{
			return null;
		}

		TObject template;

		/// <summary>
		/// A detached component has no template parent; otherwise its owning GameObject is the
		/// parent.
		/// </summary>
		ITemplatable ITemplatable.GetTemplateParent()
		{
			if (status.HasFlag(StatusFlags.Detached))
				return null;
			return GameObject;
		}

		void ITemplatable.SetTemplateChild(string name, ITemplatable child)
		{
		}

		void ITemplatable.SetUntemplated(bool enable)
		{
		}

		internal void InitTemplate()
		{
		}

		public bool IsColladaNode() => this.IsTemplated() && this.GetDeclaringTemplate().IsColladaNode();

		#endregion
		#region IFastAccess
		/// <summary>
		/// Explicit interface members forward to the protected level methods below, whose tokens
		/// come from GetFastTokenAtLevel.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value) => SetFastValueAtLevel(token, level, value);
		object IFastAccess.GetFastValue(int token, int level) => GetFastValueAtLevel(token, level);

		/// <summary>
		/// Only level 0 belongs to this class; any other level returns null.
		/// </summary>
		protected object GetFastValueAtLevel(int token, int level)
		{
		    if (level != 0)
		        return null;

		    // Tokens 1 to 16 return raw fields, including event delegates, and 17 to 45 return
		    // properties. Reading 34 creates the token source on first use, and an unknown token
		    // throws FastAccessException.
		    switch (token)
		    {
		        case 1: return lockedChanged;
		        case 2: return extensions;
		        case 3: return Changed;
		        case 4: return cachedIndex;
		        case 5: return referenceChanged;
		        case 6: return name;
		        case 7: return flags;
		        case 8: return status;
		        case 9: return events;
		        case 10: return PropertyChanged;
		        case 11: return Destroying;
		        case 12: return OnStatusChanged;
		        case 13: return source;
		        case 14: return handlers;
		        case 15: return template;
		        case 16: return overrides;
		        case 17: return Name;
		        case 18: return ((IGameNode)this).ParentNode;
		        case 19: return GameObject;
		        case 20: return Parents;
		        case 21: return World;
		        case 22: return Enabled;
		        case 23: return ((ILockable)this).Locked;
		        case 24: return VisibleInPlayMode;
		        case 25: return VisibleInStopMode;
		        case 26: return Path;
		        case 27: return IsGameSpecific;
		        case 28: return Flags;
		        case 29: return CanSave;
		        case 30: return UpdateOnLoad;
		        case 31: return UpdateOnPause;
		        case 32: return Events;
		        case 33: return ((IRoutedEventNode)this).Parent;
		        case 34: return CancellationToken;
		        case 35: return GroupTable;
		        case 36: return Log;
		        case 37: return Active;
		        case 38: return Created;
		        case 39: return Started;
		        case 40: return Destroyed;
		        case 41: return ((ITemplatable)this).DefaultTemplate;
		        case 42: return Template;
		        case 43: return ((ITemplatable)this).Template;
		        case 44: return ((ITemplatable)this).TemplateConverter;
		        case 45: return ((ITemplatable)this).TemplateLayer;
		        default:
		            throw new FastAccessException(token);
		    }
		}

		/// <summary>
		/// Levels other than 0 are ignored. Read-only members are skipped silently. Tokens 1 to 16
		/// write fields directly with no change events; tokens 17 and up that have setters go
		/// through them, so Name, Enabled, Flags and the Flags-backed booleans raise their
		/// notifications.
		/// </summary>
		protected void SetFastValueAtLevel(int token, int level, object value)
		{
		    if (level != 0)
		        return;

		    switch (token)
		    {
		        // These tokens are computed or read-only members, so writes to them are ignored.
		        case 18:
		        case 20:
		        case 21:
		        case 23:
		        case 24:
		        case 25:
		        case 26:
		        case 27:
		        case 33:
		        case 34:
		        case 36:
		        case 37:
		        case 38:
		        case 39:
		        case 40:
		        case 41:
		        case 42:
		            return;
		        case 1: lockedChanged = (EventHandler)value; return;
		        case 2: extensions = (Dictionary<string, object>)value; return;
		        case 3: Changed = (EventHandler)value; return;
		        case 4: cachedIndex = (int)value; return;
		        case 5: referenceChanged = (ValueChangedEventHandler<object>)value; return;
		        case 6: name = (string)value; return;
		        case 7: flags = (FlagsType)value; return;
		        case 8: status = (StatusFlags)value; return;
		        case 9: events = (EventBinder)value; return;
		        case 10: PropertyChanged = (PropertyChangedDelegate)value; return;
		        case 11: Destroying = (Action<Component>)value; return;
		        case 12: OnStatusChanged = (EventHandler<StatusChangedArgs>)value; return;
		        case 13: source = (CancellationTokenSource)value; return;
		        case 14: handlers = (RoutedEventNodeHandlers)value; return;
		        case 15: template = (TObject)value; return;
		        case 16: overrides = (Ixtarex.Collections.HashSet<TName>)value; return;
		        // Goes through the Name setter, so Changed fires, unlike token 6, which writes the
		        // field directly.
		        case 17: Name = (string)value; return;
		        case 19: GameObject = (GameObject)value; return;
		        case 22: Enabled = (bool)value; return;
		        case 28: Flags = (FlagsType)value; return;
		        case 29: CanSave = (bool)value; return;
		        case 30: UpdateOnLoad = (bool)value; return;
		        case 31: UpdateOnPause = (bool)value; return;
		        case 32: Events = (EventBinder)value; return;
		        case 35: GroupTable = (ComponentGroupTable)value; return;
		        case 43: ((ITemplatable)this).Template = (TObject)value; return;
		        case 44: ((ITemplatable)this).TemplateConverter = (ITemplateConverter)value; return;
		        case 45: ((ITemplatable)this).TemplateLayer = (string)value; return;
		        default:
		            throw new FastAccessException(token);
		    }
		}
		#endregion
		#region FastTokens
				/// <summary>
				/// Built on first use and never rebuilt; keyed by declaring type and member name.
				/// </summary>
				private static Dictionary<FastTokenKey, int> __FastAccessMap;

				/// <summary>
				/// Synchronized locks on the type, so only one thread can build or read the map at
				/// a time.
				/// </summary>
				[MethodImpl(MethodImplOptions.Synchronized)]
				protected static int GetFastTokenAtLevel(FastTokenKey fastTokenKey, int level)
				{
				        // Names match the tokens used by the two switches above; explicit
				        // interface members are keyed by their full interface name.
				        if(__FastAccessMap == null)
				        {
				            __FastAccessMap = new Dictionary<FastTokenKey, int>(45)
				            {
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "lockedChanged")] = 1,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "extensions")] = 2,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "Changed")] = 3,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "cachedIndex")] = 4,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "referenceChanged")] = 5,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "name")] = 6,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "flags")] = 7,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "status")] = 8,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "events")] = 9,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "PropertyChanged")] = 10,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "Destroying")] = 11,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "OnStatusChanged")] = 12,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "source")] = 13,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "handlers")] = 14,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "template")] = 15,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "overrides")] = 16,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "Name")] = 17,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "Ixtarex.Engine.IGameNode.ParentNode")] = 18,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "GameObject")] = 19,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "Parents")] = 20,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "World")] = 21,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "Enabled")] = 22,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "Ixtarex.Util.ILockable.Locked")] = 23,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "VisibleInPlayMode")] = 24,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "VisibleInStopMode")] = 25,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "Path")] = 26,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "IsGameSpecific")] = 27,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "Flags")] = 28,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "CanSave")] = 29,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "UpdateOnLoad")] = 30,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "UpdateOnPause")] = 31,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "Events")] = 32,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "Ixtarex.Util.IRoutedEventNode.Parent")] = 33,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "CancellationToken")] = 34,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "GroupTable")] = 35,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "Log")] = 36,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "Active")] = 37,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "Created")] = 38,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "Started")] = 39,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "Destroyed")] = 40,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "Ixtarex.Templates.ITemplatable.DefaultTemplate")] = 41,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "Template")] = 42,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "Ixtarex.Templates.ITemplatable.Template")] = 43,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "Ixtarex.Templates.ITemplatable.TemplateConverter")] = 44,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Component", "Ixtarex.Templates.ITemplatable.TemplateLayer")] = 45
				            };
				        }
				        // A name that is not in the map leaves the token at 0, which the switches
				        // reject as unknown.
				        __FastAccessMap.TryGetValue(fastTokenKey, out int token);
				        // The level occupies bits 24 and up, and the member token the low bits.
				        // For example, Name (17) at level 1 gives 17 | (1 << 24) = 16777233.
				        token |= level << 24;
				        return token;
				}
				#endregion

	}
}
