/*
 * Keeps the world's component groups: cached sets of components that the update and render loops
 * iterate. A group is keyed by a type, a method, a selector or a list of other groups. GetGroup
 * creates groups lazily and stores them in a concurrent cache, and each component type's group
 * table lists the groups its components can join. The OnGroup* handlers keep membership in step as
 * components are added, removed, activated or deactivated, or as an IUngroupableComponent changes
 * its own membership. ClearGroups drops every group that is neither permanent nor watched by
 * handlers, so the per-frame method groups built by InitializeOrdering survive it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ixtarex.Collections;
using Ixtarex.Logs;
using Ixtarex.Sequences;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	/// Container of GameObject that defines all the elements of a 3D level.
	/// <summary>
	/// A world is the container that contains and organizes all GameObjects and provides services such as update, rendering and
	/// physics. All operations that need to analyse the level structure are handled by a World
	/// </summary>
	///
	public partial class World : IDisposable
	{
		#region Order On Method.

		/// <summary>
		/// Must run before any update or render pass reads these fields. The last two methods are
		/// non-public instance members, and reflection only finds them when given explicit binding
		/// flags.
		/// </summary>
		private void InitializeOrdering()
		{
			updateMethodGroup = GetGroup( typeof( Component ).GetMethod( "OnUpdate" ) );
			physicsUpdateMethodGroup = GetGroup( typeof( Component ).GetMethod( "OnPhysicsUpdate" ) );
			postUpdateMethodGroup = GetGroup( typeof( Component ).GetMethod( "OnPostUpdate" ) );
			constantUpdateMethodGroup = GetGroup( typeof( Component ).GetMethod( "OnConstantUpdate" ) );
			editorUpdateMethodGroup = GetGroup( typeof( Component ).GetMethod( "OnEditorUpdate" ) );
			beforeRenderMethodGroup = GetGroup( typeof( Component ).GetMethod( "OnBeforeRender" ) );
			renderMethodGroup = GetGroup( typeof( Component ).GetMethod( "OnRender" ) );
			postRenderMethodGroup = GetGroup( typeof( Component ).GetMethod( "OnPostRender" ) );
			beginRenderLayerMethodGroup = GetGroup( typeof( Component ).GetMethod( "OnBeginRenderLayer", BindingFlags.NonPublic | BindingFlags.Instance ) );
			endRenderLayerMethodGroup = GetGroup( typeof( Component ).GetMethod( "OnEndRenderLayer", BindingFlags.NonPublic | BindingFlags.Instance ) );
		}

		internal void OnComponentActiveChanged(Component component)
		{
			OnGroupComponentActiveChanged( component);
		}

		/// <summary>
		/// Only ActiveOnly groups react to activation; groups that include inactive components keep
		/// the component either way. A component that is an IUngroupableComponent is touched only
		/// for the groups it declares itself a member of.
		/// </summary>
		private void OnGroupComponentActiveChanged(Component component)
		{
			foreach (var group in component.GroupTable.Groups)
			{
				if (group.ActiveOnly)
				{
					IUngroupableComponent ungroupableComponent = component.GroupTable.AsUngroupableComponent( component );
					if (ungroupableComponent == null || ungroupableComponent.IsGroupMember( group ) )
					{
						if (component.Active)
						{
							group.OnComponentAdded( component );
						}
						else
						{
							group.OnComponentRemoved( component );
						}
					}
				}
			}
		}

		/// <summary>
		/// Subscribes to the component's own membership changes first. It then adds the component
		/// to each group in its table whose active filter it passes and whose membership it
		/// accepts.
		/// </summary>
		private void OnGroupComponentAdded( Component component )
		{
			IUngroupableComponent ungroupableComponent = component.GroupTable.AsUngroupableComponent( component );
			if (ungroupableComponent != null)
			{
				ungroupableComponent.GroupMembershipChanged += World_GroupMembershipChanged;
			}

			foreach ( var group in component.GroupTable.Groups )
			{
				if ( !group.ActiveOnly || component.Active)
				{
					if (ungroupableComponent == null || ungroupableComponent.IsGroupMember( group ) )
					{
						group.OnComponentAdded( component );
					}
				}
			}
		}

		private void World_GroupMembershipChanged(Component component, ComponentGroup group)
		{
			OnGroupLocalMembershipChanged( component, group);
		}

		/// <summary>
		/// Removes the component from every group in its table without checking membership, then
		/// unsubscribes, mirroring OnGroupComponentAdded in reverse order.
		/// </summary>
		private void OnGroupComponentRemoved( Component component )
		{
			foreach ( var group in component.GroupTable.Groups )
			{
				group.OnComponentRemoved( component );
			}

			IUngroupableComponent ungroupableComponent = component.GroupTable.AsUngroupableComponent( component );
			if ( ungroupableComponent != null)
			{
				ungroupableComponent.GroupMembershipChanged -= World_GroupMembershipChanged;
			}
		}

		/// <summary>
		/// Raised only by IUngroupableComponent instances, which is why the direct cast at the
		/// membership check holds. Groups outside the component's table are left untouched, and so
		/// are inactive components in ActiveOnly groups.
		/// </summary>
		private void OnGroupLocalMembershipChanged(Component component, ComponentGroup group)
		{
			if ( component.GroupTable.Contains( group ) )
			{
				if ( !group.ActiveOnly || component.Active)
				{
					if ( ( (IUngroupableComponent) component ).IsGroupMember( group ) )
					{
						group.OnComponentAdded( component );
					}
					else
					{
						group.OnComponentRemoved( component );
					}
				}
			}
		}

		public IEnumerable< Component > EnumerateGroupComponents( ComponentGroup group )
		{
			return group.Components;
		}

		public IEnumerable<Component> EnumerateActiveComponents(MethodInfo method)
		{
			return EnumerateGroupComponents(GetGroup(method));
		}

		/// <summary>
		/// Asking for the base Component type bypasses groups and walks the root's active
		/// components, so options are ignored in that case.
		/// </summary>
		public IEnumerable<Component> EnumerateActiveComponents(Type type, ComponentGroupOptions options = ComponentGroupOptions.None)
		{
			if ( type == typeof( Component ) )
			{
				return Root.AllActiveComponents;
			}

			return EnumerateGroupComponents( GetGroup( type, options) );
		}

		public IEnumerable<T> EnumerateActiveComponents< T >(ComponentGroupOptions options = ComponentGroupOptions.None) where T : class
		{
			return EnumerateActiveComponents( typeof( T ), options ).Cast<T>();
		}

		public ComponentGroup GetGroup<T>(ComponentGroupOptions options = ComponentGroupOptions.None)
		{
			return GetGroup(typeof(T), options);
		}

		public ComponentGroup GetGroup( Type type, ComponentGroupOptions options = ComponentGroupOptions.None )
		{
			return GetGroup( ComponentGroup.CreateTypeSelector( type ), type, options );
		}

		public ComponentGroup GetGroup( MethodInfo methodInfo )
		{
			// Method groups are always ordered, unlike type groups, whose options come from the
			// caller. They are permanent: the world's per-frame groups must outlive a level change.
			const ComponentGroupOptions options = ComponentGroupOptions.Ordered | ComponentGroupOptions.Permanent;
			return GetGroup( ComponentGroup.CreateMethodSelector( methodInfo ), methodInfo, options );
		}

		public ComponentGroup GetGroup( IEnumerable<ComponentGroup> groups, ComponentGroupOptions options = ComponentGroupOptions.None )
		{
			return GetGroup( ComponentGroup.CreateAggregateSelector( groups ), groups.Select( g => g.KeyObject).ToArray(), options );
		}

		/// <summary>
		/// The delegate itself is the key, so two separate delegate instances with the same logic
		/// create two separate groups.
		/// </summary>
		public ComponentGroup GetGroup( Func< Type, bool > typeSelector, ComponentGroupOptions options = ComponentGroupOptions.None )
		{
			return GetGroup( typeSelector, typeSelector, options );
		}

		/// <summary>
		/// The cache key is the key object plus whether inactives are excluded, so the same type
		/// with and without IncludeInactives yields two distinct groups. Ordered and Permanent are
		/// not part of the key. They are applied to whichever group comes back, and this method
		/// only ever switches them on, so a later request can add them to an existing group.
		/// </summary>
		private ComponentGroup GetGroup(Func<Type, bool> typeSelector, object key, ComponentGroupOptions options)
		{
			var groupKey = new ComponentGroup.Key( key, ( options & ComponentGroupOptions.IncludeInactives ) == 0 );
			ComponentGroup group = groups.GetOrAdd( groupKey, k =>
			{
				// The new group is announced through ComponentGroupAdded before its Initialize
				// call runs.
				var g = new ComponentGroup( this, typeSelector, key, options );
				OnComponentGroupCreated( g);
				g.Initialize();

				return g;
			} );

			if ( ( options & ComponentGroupOptions.Ordered ) != 0 )
			{
				group.MakeOrdered();
			}

			if ( ( options & ComponentGroupOptions.Permanent ) != 0)
			{
				group.MakePermanent();
			}

			return group;
		}

		public IEnumerable< ComponentGroup > Groups
		{
			get{ return groups.Values; }
		}

		/// <summary>
		/// Keys are compared with ComponentGroup.Key's own equality comparer, not default reference
		/// equality.
		/// </summary>
		private ConcurrentCache< ComponentGroup.Key, ComponentGroup > groups = new ConcurrentCache< ComponentGroup.Key, ComponentGroup >( null, new ComponentGroup.Key.EqualityComparer() );

		/// <summary>
		/// One table per component type, created on first request and never removed here.
		/// </summary>
		public ComponentGroupTable GetGroupTable( Type type )
		{
			return groupTables.GetOrAdd( type, t => new ComponentGroupTable( this, t) );
		}

		private void OnComponentGroupCreated( ComponentGroup group )
		{
			ComponentGroupAdded?.Invoke( group );
		}

		/// <summary>
		/// Returning true tells Clean to drop the group. That happens, with ComponentGroupRemoved
		/// raised, only for groups that are neither permanent nor have handlers.
		/// </summary>
		private void ClearGroups()
		{
			groups.Clean(group =>
		    {
				if ( !group.Permanent && !group.HasHandlers )
				{
					ComponentGroupRemoved?.Invoke( group );
					return true;
				}

				return false;
			});
		}

		public event Action<ComponentGroup> ComponentGroupAdded;
		public event Action<ComponentGroup> ComponentGroupRemoved;

		/// <summary>
		/// Per-frame method groups filled by InitializeOrdering; all of them are ordered and
		/// permanent because they come from GetGroup(MethodInfo).
		/// </summary>
		private ComponentGroup updateMethodGroup;
		private ComponentGroup physicsUpdateMethodGroup;
		private ComponentGroup postUpdateMethodGroup;
		private ComponentGroup constantUpdateMethodGroup;
		private ComponentGroup editorUpdateMethodGroup;
		private ComponentGroup beforeRenderMethodGroup;
		private ComponentGroup renderMethodGroup;
		private ComponentGroup postRenderMethodGroup;
		private ComponentGroup beginRenderLayerMethodGroup;
		private ComponentGroup endRenderLayerMethodGroup;

		private ConcurrentDictionary<Type, ComponentGroupTable> groupTables = new ConcurrentDictionary<Type, ComponentGroupTable>();

		#endregion
	}
}
