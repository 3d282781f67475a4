/*
 * A sprite component that takes part in a directed acyclic sprite graph through its access id and
 * SpriteGraphNode_cl data. While started or active, it caches its owning building and its composed
 * root object. Lifecycle callbacks fill these caches on start and activate and clear them on stop.
 * Footprint size comes from the cached building when there is one, and otherwise from the editable
 * tile size. Per-frame update is opt-in: subclasses report animation through IsAnimated and call
 * SetOnUpdate to make the engine re-check it. Update, editor update and move/resize calls all lead
 * into empty virtual hooks.
 */
using System;
using System.Linq;
using System.Reflection;

using Ixtarex.Engine;
using Game.Components.Gameplay;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Utils;
using System.ComponentModel;
using Game.Utils.Extensions;

using Game.Components.Gameplay.Buildings;
using Ixtarex.Templates;
using Ixtarex.Sequences;
using Component = Ixtarex.Engine.Component;

namespace Game.Components.Graphics._2D
{
    [Ixtarex.Sequences.Scriptable]
    [KeepInHeadlessMode(false)]
    [Component("Graphics/Sprite Renderable Component", true)]
    public class SpriteRenderableComponent : Component, FastDirectedAcyclicGraph_cl<SpriteRenderableComponent, SpriteGraphNode_cl>.FastAccessId, IUngroupableComponent
    {
        public SpriteRenderableComponent()
            : base()
        {
            // Looks up the engine's group of components that run OnUpdate, using the reflected
            // base method, so that IsGroupMember can treat that group specially.
            updateGroup = World.GetGroup(updateMethod);
        }

        protected override void OnCreate()
        {
            // Recorded so callers can ask through IsOnCreateCalled whether the engine has created
            // this component yet.
            m_bOnCreateCalled = true;
        }

        protected override void OnDestroy()
        {
        }

        /// <summary>
        /// Takes the first BuildingComponent found from the hierarchy root and keeps its
        /// GameObject. It also notes whether the composed root object's parent has a name
        /// containing _CTRL. If no building is found, both building caches end up null.
        /// </summary>
        private void CacheStuff()
        {
            SetBuildingComponentCache(GameObject.FindComponents<BuildingComponent>(GameExt.FindDirection.Root).FirstOrDefault());
            BuildingObjectCache = BuildingComponentCache?.GameObject;
            GeneratedComposedRootObjectCache = GameObject.FindObjectRoot();

            // The _CTRL flag is only recomputed when a root with a parent exists; otherwise it
            // keeps its earlier value.
            if(GeneratedComposedRootObjectCache != null && GeneratedComposedRootObjectCache.Parent != null)
            {
                HierarchyChildOfNodeCTRL = GeneratedComposedRootObjectCache.Parent.Name.Contains("_CTRL");
            }
        }

        /// <summary>
        /// Puts every cache back to its initial state; called when the component stops.
        /// </summary>
        private void UnCacheStuff()
        {
            SetBuildingComponentCache(null);
            BuildingObjectCache = null;
            HierarchyChildOfNodeCTRL = false;
            GeneratedComposedRootObjectCache = null;
        }

        public override void OnStart()
        {
            base.OnStart();
            CacheStuff();
        }

        public override void OnStop()
        {
            base.OnStop();
            UnCacheStuff();
        }

        public override void OnActivate()
        {
            base.OnActivate();
            CacheStuff();
        }

        /// <summary>
        /// Only the building cache is dropped here. The building object, the root object and the
        /// _CTRL flag stay set until the next CacheStuff or OnStop.
        /// </summary>
        public override void OnDeactivate()
        {
            base.OnDeactivate();
            SetBuildingComponentCache(null);
        }

        /// <summary>
        /// Editable footprint in tiles. The effective sizes fall back to these values only when no
        /// building is cached; otherwise the building's Width and Depth win. TileRadius is the
        /// larger of the two effective sizes, e.g. 3 for a 2 by 3 building.
        /// </summary>
        [Browsable(true)]
        public float TileWidth { get; set; } = 1;

        [Browsable(true)]
        public float TileDepth { get; set; } = 1;

        //TemplateIgnore
        [TemplateIgnore]
        [Browsable(true)]
        public float EffectiveTileWidth { get => BuildingComponentCache?.Width ?? TileWidth; }

        //TemplateIgnore
        [TemplateIgnore]
        [Browsable(true)]
        public float EffectiveTileDepth { get => BuildingComponentCache?.Depth ?? TileDepth; }


        //TemplateIgnore
        [Browsable(false)]
        [TemplateIgnore]
        public float TileRadius { get => Math.Max(EffectiveTileDepth, EffectiveTileWidth); }


        // graph access ids
        //TemplateIgnore
        [TemplateIgnore]
        [Browsable(false)]
        public int GraphAccessId { get; set; } = -1;

        //TemplateIgnore
        [TemplateIgnore]
        [Browsable(true)]
        public bool DebugGraph { get; set; } = false;

        // SPRITE GRAPH
        //TemplateIgnore
        [TemplateIgnore]
        [Browsable(false)]
        public GameObject GeneratedComposedRootObjectCache = null;
        
        //TemplateIgnore
        [TemplateIgnore]
        [Browsable(false)]
        public RootSpriteController RootSpriteControllerCache = null;


        // Actual building of the sprite object
        public BuildingComponent BuildingComponentCache { get; private set; }

        /// <summary>
        /// Set by CacheStuff to the cached building's GameObject, or null when no building was
        /// found.
        /// </summary>
        [Browsable(false)]
        [TemplateIgnore]
        public GameObject BuildingObjectCache = null;

        //TemplateIgnore
        [TemplateIgnore]
        [Browsable(false)]
        public bool HierarchyChildOfNodeCTRL = false;

        /// <summary>
        /// Virtual so subclasses can react when the cached building changes; each fill and clear of
        /// it in this class goes through here.
        /// </summary>
        public virtual void SetBuildingComponentCache(BuildingComponent value)
        {
            BuildingComponentCache = value;
        }


        //TemplateIgnore
        [TemplateIgnore]
        [Browsable(false)]
        public bool m_visualDirty = true;


        protected bool m_bOnCreateCalled = false;

        #region Update

        /// <summary>
        /// Reflected once and shared by all instances; the constructor uses it to resolve the
        /// update group.
        /// </summary>
        private static MethodInfo updateMethod = typeof(Component).GetMethod("OnUpdate");

        /// <summary>
        /// Raised by SetOnUpdate to tell the engine to re-query this component's membership in a
        /// group.
        /// </summary>
        private event Action<Component, ComponentGroup> groupMembershipChanged;
        event Action<Component, ComponentGroup> IUngroupableComponent.GroupMembershipChanged { add { groupMembershipChanged += value; } remove { groupMembershipChanged -= value; } }

        ComponentGroup updateGroup;
        /// <summary>
        /// Membership in the update group follows IsAnimated; for every other group the component
        /// reports itself a member.
        /// </summary>
        bool IUngroupableComponent.IsGroupMember(ComponentGroup group)
        {
            return group == updateGroup ? IsAnimated() : true;
        }

        /// <summary>
        /// Returns false by default, so the base sprite stays out of the per-frame update group
        /// until a subclass returns true.
        /// </summary>
        protected virtual bool IsAnimated() { return false; }

        /// <summary>
        /// Call this after IsAnimated's answer changes; nothing is raised if no handler is
        /// subscribed.
        /// </summary>
        public void SetOnUpdate()
        {
            groupMembershipChanged?.Invoke(this, updateGroup);
        }

        public bool IsOnCreateCalled()
        {
            return m_bOnCreateCalled;
        }

        /// <summary>
        /// Editor ticks run the same internal update as game ticks.
        /// </summary>
        public virtual void OnEditorUpdateInternal()
        {
            OnUpdateInternal();
        }

        public override void OnUpdate()
        {
            OnUpdateInternal();
        }

        /// <summary>
        /// Empty hook reached from both OnUpdate and OnEditorUpdateInternal.
        /// </summary>
        protected virtual void OnUpdateInternal()
        {
            
        }

        

        protected virtual void OnUpdatePositionInternal()
        {
        }

        #endregion

        #region Move And Scale
        /// <summary>
        /// Starts as NaN, which compares unequal to any position, including itself.
        /// </summary>
        Vector3 m_cLastWorldPosition = Vector3.NaN;

        public virtual void OnMoveAndOrResizeInternal()
        {
        }

        /// <summary>
        /// Shaped as an event handler; the sender and arguments are ignored and the call goes
        /// straight to the virtual hook.
        /// </summary>
        public void OnMoveAndOrResize(object sender, EventArgs e)
        {
            OnMoveAndOrResizeInternal();
        }
        #endregion
	}
}
