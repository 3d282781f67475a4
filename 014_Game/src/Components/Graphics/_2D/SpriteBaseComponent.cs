/*
 * Holds the render state of a 2D sprite: render layer, bend type, color map, scale, flips, centre
 * offset, opacity and texture ids. Most setters compare old and new values and then queue work on
 * the SpriteAdvancedManager singleton through RegisterMeshChange or
 * RegisterMaterialAndOrTextureChange, instead of rebuilding geometry on the spot. RegisterLayout
 * decides how the sprite is drawn: a container slot when its batching layer index is valid, DAG
 * rendering otherwise, or a RootSpriteController found toward the root when one is cached.
 * OnCreate builds the collision mesh and geometry cache, OnActivate registers with the manager and
 * the controller, and OnDeactivate and OnDestroy undo those registrations.
 */
#pragma warning disable
using System.Collections.Generic;
#pragma warning restore
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Ixtarex.Sequences;
using Ixtarex.Aspects;
using Game.Components.Graphics;
using Game.Components.Graphics._3D;
using Game.Utils.Extensions;
using DebugAttribute = Ixtarex.Engine.UI.Diagnostics.DebugAttribute;
using BrowsableAttribute = System.ComponentModel.BrowsableAttribute;
using CategoryAttribute = System.ComponentModel.CategoryAttribute;

// Config
namespace Game.Components.Graphics._2D
{
    /// <summary>
    /// Implements IFastAccessId so the sprite layout can store and read the container slot of this
    /// component through ContainerAccessId.
    /// </summary>
    [Component("Graphics/Sprite Simple Component", true)]
    [KeepInHeadlessMode(false)]
    [Scriptable]
    public class SpriteBaseComponent : SpriteRenderableComponent, SpriteLayout_cl<Container_cl, SpriteBaseComponent, ContainerInfo_cl>.IFastAccessId
    {
        //Debug Component
        static bool s_dbgCollisionEnabled = false;
        /// <summary>
        /// The same name is given to collision meshes in CreateCollisionMesh and used to find them
        /// again in ToggleCollisionVisible, so the two must stay identical.
        /// </summary>
        static String s_dbgDefaultSpriteCollisionMeshName = "CollisionMesh";
        [Debug("Debug")]
        static void ToggleCollisionVisible()
        {
            // Flips the shared flag and applies it to every MeshComponent with the collision name
            // in the current world; meshes built later pick the flag up in CreateCollisionMesh.
            s_dbgCollisionEnabled = !s_dbgCollisionEnabled;
            World world = GameDll.World;
            if (world != null)
            {
                world.Root.AllComponents.OfType<MeshComponent>().Where(mc => mc.Name == s_dbgDefaultSpriteCollisionMeshName).ForEach(mc => mc.Enabled = s_dbgCollisionEnabled);
            }
        }

        // Render
        public class MaterialDescriptor_cl
        {
            /// <summary>
            /// Default shader library and technique, with both layers starting at zero.
            /// </summary>
            public String material_lib = "Shaders/simple.bdae";
            public String material_technique = "alphatest_batched";
            public int object_layer = 0;
            public int material_layer = 0;
        }

        // enum SpriteRenderLayerType
        public enum SpriteRenderLayer
        {
            /// <summary>
            /// The integer value of each member is used directly as the layer index by
            /// GetIndexOfSpriteRenderLayer, so inserting a member shifts every later index
            /// (AlphaTest is 5, Shadow is 8, Invalid is 13); Default is an alias of AlphaTest, not
            /// a separate layer.
            /// </summary>
            Base = 0,

            // Bellow will force flatten if not too high
            Ground,
            Ground_Reflect,
            Ground_Expansion,

            // Bellow will bend with ground
            Opaque,

            // Keep following order in sync with SpriteAdvancedManager type ids and IsAnimBatched and maybe IsBendable
            AlphaTest, // target for bend if not flag by material_layer
            AlphaTest_No_Bend, // target for forced flatten
            AlphaTest_Shiny, // target for forced flatten

            // Keep the following SpriteRenderLayers before the last 3
            Shadow,

            // Always on top of other Sprites
            Decal_Blend,
            Decal_Add,

            // Bellow will be treated like a normal geometry and thus will bend in 3d!!!!
            AlphaBlend,

            // Over everything
            AlwaysOnTop,

            // Don't insert any more after the Last
            Invalid,

            // Convenience for final render layers some objects will never change from 
            Default = AlphaTest,
        }

        // enum SpriteRenderingType
        public enum SpriteBendType
        {
            // When SpriteBaseComponent.SpriteRenderLayer = ...
            // Ground                       -> Planar_Up
            // AlphaTest / Decal_Blend      -> Bend_Out
            // AlphaTest_No_Bend/Shiny      -> Planar_Front
            // Default                      -> Should force a specific type debug
            Default = 0,

            // Planar rendering in UP (ground) direction
            // The bend vertex stream is Tangent0 (good for buildings or any other UP vertically oriented plane)
            Planar_Up,

            // Planar rendering in Front (facade) direction
            // The bend vertex stream Tangent1
            Planar_Front,

            // Vertex bend in max distance point, the bend will be negative (as if looking from outside the circle)
            // A vertical sprite will appear as a tangent to a sphere/ cilynder, etc.. the position at top or sides determine the bending amount
            Bend_In,

            // Vertex bend in max distance point, the bend will be positive (as if looking from inside the circle)
            Bend_Out,

            // Don't bend!
            No_Bend
        }

        #region inspector_members

        /// <summary>
        /// Created in OnCreate and set back to null in OnDestroy, so it is null before creation and
        /// after destruction.
        /// </summary>
        [TemplateIgnore(true)]
        [System.ComponentModel.Browsable(false)]
        public GeometryCache_cl GeometryCache { get; set; } = null;


        // Debug in EDITOR
        [TemplateIgnore(true)]
        [System.ComponentModel.Browsable(false)]
        public GameObject AttachmentObject = null;
        /// <summary>
        /// Name of a child object that UpdateAttachment looks up; null or empty means no lookup is
        /// made.
        /// </summary>
        string m_sAttachmentName = null;

        string m_sDebugTextureFilename = null;
        /// <summary>
        /// Filled from QuickAccessTextureIdManager_cl whenever DebugTextureFilename changes; -1
        /// until then.
        /// </summary>
        int m_sDebugTextureId = -1;

        // Render

        public System.Int32 RegistrationAccessId = -1;

        /// <summary>
        /// Set to true by every queued mesh, texture or reflection change and by
        /// OnMoveAndOrResizeInternal.
        /// </summary>
        public bool BatchingForceUpdateOnly = false;
        public bool BatchingForceUpdateAll = true;

        #endregion

        [Browsable(false)]
        public bool IsVisible { get; set; } = true;

        /// <summary>
        /// -1 means the sprite holds no container slot; RegisterLayout and UnregisterLayout test
        /// this value before registering or unregistering.
        /// </summary>
        public int ContainerAccessId { get; private set; } = -1;
        [TemplateIgnore(true)]
        [Browsable(false)]
        int SpriteLayout_cl<Container_cl, SpriteBaseComponent, ContainerInfo_cl>.IFastAccessId.FastAccessId { get { return ContainerAccessId; } set { ContainerAccessId = value; } }



        // Render

        // Mesh
        // spriteMaterial
        private SpriteRenderLayer m_eRenderLayer = SpriteRenderLayer.AlphaTest;
        /// <summary>
        /// Kept in step with m_eRenderLayer by the RenderLayer setter.
        /// </summary>
        Int32 m_eRenderLayerIndex = GetIndexOfSpriteRenderLayer(SpriteRenderLayer.AlphaTest);
        private SpriteRenderLayer m_eCurrentRenderLayer = SpriteRenderLayer.AlphaTest;

        /// <summary>
        /// Default means the BendType getter derives the bend from the current render layer.
        /// </summary>
        private SpriteBendType m_eBendType = SpriteBendType.Default;
        /// <summary>
        /// Starts from the same AlphaTest layer and None color map as the other defaults. This
        /// keeps the index consistent even though the CurrentRenderLayer and ColorMap setters never
        /// run for unchanged values.
        /// </summary>
        private Int32 m_eCurrentBatchingRenderLayerIndex = SpriteAdvancedManager.GetBatchingRenderLayerIndex(SpriteRenderLayer.AlphaTest, ColorMap_e.None);

        [Category("RenderData")]
        public float Opacity { get; set; } = 1;

        private float _scale = 1;
        private bool _flipH = false;
        private bool _flipV = false;
        private bool _flipD = false;

        private Vector3 _centerOffset = default;

        /// <summary>
        /// World Y of the object, captured in OnCreate and again by RecalculateLayerPriority.
        /// </summary>
        [TemplateIgnore(true)]
        [Browsable(false)]
        public float LayerPriorityDeterminedByPosY = 0;

        /// <summary>
        /// -1 means no texture; ResetTexture clears only positive ids.
        /// </summary>
        public int currentTextureId = -1;

        /// <summary>
        /// Backing field of SupportsAtlassing; IsAtlassed reports the separate
        /// bIsAtlassedCurrentlyEnabled field instead.
        /// </summary>
        private bool supportsAtlassingInternal = true;
        public bool bIsAtlassedCurrentlyEnabled = true;

        // Constructor
        public SpriteBaseComponent()
        {
            // At construction the debug filename is already null and the texture id already -1, so
            // both resets find nothing to change.
            ResetToDefault();
        }

        // Mesh
        public void CreateCollisionMesh()
        {
            // Any MeshComponent already on the object is reused and its parts cleared; only when
            // there is none is a new, non-renderable one added.
            MeshComponent collisionMesh = GameObject.GetComponent<MeshComponent>();
            if (collisionMesh == null)
            {
                collisionMesh = GameObject.AddComponent<MeshComponent>();
                collisionMesh.SetRenderable(false);
            }
            else
            {
                collisionMesh.ClearParts();
            }

            collisionMesh.CastShadow = false;
            collisionMesh.ReceiveShadow = false;
            collisionMesh.Enabled = s_dbgCollisionEnabled;
            collisionMesh.Name = s_dbgDefaultSpriteCollisionMeshName;

            // The base version adds nothing, so a plain SpriteBaseComponent gets an empty
            // collision mesh; derived classes supply the geometry.
            CreateCollisionMeshInternal(collisionMesh, CollisionDefaultMaterial);
        }
        /// <summary>
        /// Override point for filling the collision mesh with parts using the shared collision
        /// material.
        /// </summary>
        protected virtual void CreateCollisionMeshInternal(MeshComponent mesh, Material mat)
        {

        }

        private static Material CollisionDefaultMaterial => SpriteAdvancedManager.CollisionDefaultMaterial;

        [Choice("SpriteRenderLayerMapping")]
        [Category("RenderData")]
        public SpriteRenderLayer RenderLayer
        {
            get
            {
                return m_eRenderLayer;
            }
            set
            {
                // The index is the enum cast to int, so -1 comes only from a value cast from -1;
                // in that case the layer falls back to AlphaTest.
                Int32 layerIndex = GetIndexOfSpriteRenderLayer(value);
                if (layerIndex != -1)
                {
                    m_eRenderLayerIndex = layerIndex;
                    m_eRenderLayer = value;
                    // Setting the base layer also sets the current layer, which re-registers
                    // layout and mesh when it differs; CurrentRenderLayer can also be changed
                    // alone, leaving RenderLayer as it is.
                    CurrentRenderLayer = value;
                }
                else
                {
                    m_eRenderLayerIndex = GetIndexOfSpriteRenderLayer(SpriteRenderLayer.AlphaTest);
                    m_eRenderLayer = SpriteRenderLayer.AlphaTest;
                    CurrentRenderLayer = m_eRenderLayer;
                }
            }
        }

        // m_eCurrentRenderLayer:
        [TemplateIgnore(true)]
        [Browsable(false)]
        public SpriteRenderLayer CurrentRenderLayer
        {
            get
            {
                return m_eCurrentRenderLayer;
            }
            set
            {
                // Repeated assignments of the same layer do nothing. The batching index is
                // recomputed before RegisterLayout because RegisterLayout reads it to choose
                // between a container slot and DAG rendering.
                if (m_eCurrentRenderLayer != value)
                {
                    m_eCurrentRenderLayer = value;
                    CurrentBatchingRenderLayerIndex = SpriteAdvancedManager.GetBatchingRenderLayerIndex(m_eCurrentRenderLayer, _colorMap);

                    SpriteAdvancedManager aiiMngr = SpriteAdvancedManager.GetInstance();
                    // Need this because of Decal vs Regular
                    aiiMngr.AddToSpriteBaseUpdateMeshList(this);
                    RegisterLayout();

                    RegisterMeshChange();
                }
            }
        }


        [Category("RenderData")]
        [Choice("SpriteBendTypeMapping")]
        public SpriteBendType BendType
        {
            get
            {
                // An explicit bend type wins. For Default, Ground, Ground_Reflect,
                // Ground_Expansion and Shadow give Planar_Up, AlphaTest gives Bend_Out, and
                // AlphaTest_No_Bend and AlphaTest_Shiny give Planar_Front. Any other layer returns
                // Default unchanged.
                if (m_eBendType == SpriteBendType.Default)
                {
                    switch (m_eCurrentRenderLayer)
                    {
                        case SpriteRenderLayer.Ground:
                        case SpriteRenderLayer.Ground_Reflect:
                        case SpriteRenderLayer.Ground_Expansion:
                        case SpriteRenderLayer.Shadow:
                            {
                                return SpriteBendType.Planar_Up;
                            }
                        case SpriteRenderLayer.AlphaTest:
                            {
                                return SpriteBendType.Bend_Out;
                            }
                        case SpriteRenderLayer.AlphaTest_No_Bend:
                        case SpriteRenderLayer.AlphaTest_Shiny:
                            {
                                return SpriteBendType.Planar_Front;
                            }
                    }
                }
                return m_eBendType;
            }
            set
            {
                // No equality check here, so every assignment queues a mesh update.
                m_eBendType = value;
                RegisterMeshChange();
            }
        }
        /// <summary>
        /// The derived table never produces No_Bend, so this is true only when No_Bend was set
        /// explicitly.
        /// </summary>
        public Boolean IsNoBend()
        {
            return BendType == SpriteBendType.No_Bend;
        }
        public Boolean IsPlanarFront
        {
            get
            {
                return BendType == SpriteBendType.Planar_Front;
            }
        }
        public Boolean IsPlanarUp
        {
            get
            {
                return BendType == SpriteBendType.Planar_Up;
            }
        }
        /// <summary>
        /// True for either planar direction after Default has been resolved; for example, Default
        /// on AlphaTest_Shiny counts as planar.
        /// </summary>
        public Boolean IsPlanar
        {
            get { return IsPlanarFront || IsPlanarUp; }
        }
        public Boolean IsBendIn
        {
            get
            {
                return BendType == SpriteBendType.Bend_In;
            }
        }
        public Boolean IsBendOut
        {
            get
            {
                return BendType == SpriteBendType.Bend_Out;
            }
        }
        /// <summary>
        /// True for Bend_In or Bend_Out after resolution, so Default on AlphaTest counts as a bend.
        /// </summary>
        public Boolean IsBend
        {
            get { return this.IsBendIn || this.IsBendOut; }
        }
        /// <summary>
        /// This and the next checks read the current layer, not RenderLayer.
        /// </summary>
        public Boolean IsLayerShadow
        {
            get { return (m_eCurrentRenderLayer == SpriteRenderLayer.Shadow); }
        }
        public Boolean IsLayerGround
        {
            get { return (m_eCurrentRenderLayer == SpriteRenderLayer.Ground); }
        }
        public Boolean IsLayerGroundOrShadow
        {
            get { return IsLayerGround || IsLayerShadow; }
        }
        /// <summary>
        /// Example: AlphaTest with bend Default resolves to Bend_Out and gives true;
        /// AlphaTest_No_Bend resolves to Planar_Front and gives false; Ground gives true through
        /// the layer test, but Ground_Reflect does not.
        /// </summary>
        public Boolean RequiresBendPosition
        {
            get { return IsLayerGroundOrShadow || IsBend; }
        }

        [TemplateIgnore(true)]
        [Browsable(false)]
        public int CurrentBatchingRenderLayerIndex
        {
            get { return m_eCurrentBatchingRenderLayerIndex; }
            // Stores the value only; callers such as CurrentRenderLayer and ColorMap do the
            // re-registration themselves.
            set
            {
                if (m_eCurrentBatchingRenderLayerIndex != value)
                {
                    m_eCurrentBatchingRenderLayerIndex = value;
                }
            }
        }
        public int CurrentTextureId { get { return currentTextureId; } }
        [Category("RenderingInfo")]
        [Browsable(true)]
        public string CurrentTextureName { get => SpriteAdvancedManager.GetInstance().AtlasTextureManager.GetTextureName(currentTextureId); }
        
        [Category("RenderingOptimization")]
        public bool SupportsAtlassing
        {
            get
            {
                return supportsAtlassingInternal;
            }
            set
            {
                // A change queues both a texture and a mesh update through
                // RegisterMaterialAndOrTextureChange.
                if (supportsAtlassingInternal != value)
                {
                    supportsAtlassingInternal = value;
                    RegisterMaterialAndOrTextureChange();
                }
            }
        }

        [Category("RenderingOptimization")]
        [Browsable(true)]
        public bool IsAtlassed { get => bIsAtlassedCurrentlyEnabled; }

        [Category("RenderData")]
        public float Scale
        {
            get
            {
                return _scale;
            }
            set
            {
                // Before creation only the value is stored, because OnCreate builds the collision
                // mesh and queues the mesh later; once created, the collision mesh is rebuilt and
                // a mesh update queued.
                if (_scale != value)
                {
                    _scale = value;
                    if (Created)
                    {
                        CreateCollisionMesh();
                        RegisterMeshChange();
                    }
                }
            }
        }

        [Category("Flip")]
        public bool FlipH
        {
            get
            {
                return _flipH;
            }
            set
            {
                // Same pattern as Scale: flips change collision and render geometry, so both are
                // redone once created.
                if (_flipH != value)
                {
                    _flipH = value;
                    if (Created)
                    {
                        CreateCollisionMesh();
                        RegisterMeshChange();
                    }
                }
            }
        }

        [Category("Flip")]
        public bool FlipV
        {
            get
            {
                return _flipV;
            }
            set
            {
                // Same store-then-rebuild pattern as FlipH.
                if (_flipV != value)
                {
                    _flipV = value;
                    if (Created)
                    {
                        CreateCollisionMesh();
                        RegisterMeshChange(); // Need it because of motorcycle wheels (pin data)
                    }
                }
            }
        }

        [Category("Flip")]
        public bool FlipD
        {
            get
            {
                return _flipD;
            }
            set
            {
                // Same store-then-rebuild pattern as FlipH.
                if (_flipD != value)
                {
                    _flipD = value;
                    if (Created)
                    {
                        CreateCollisionMesh();
                        RegisterMeshChange();
                    }
                }
            }
        }

        [Category("RenderData")]
        public Vector3 CenterOffset
        {
            get
            {
                return _centerOffset;
            }
            set
            {
                bool bIsDifferent = _centerOffset != value;
                // The offset moves the geometry, so once created the collision mesh is rebuilt and
                // a mesh update queued.
                if(_centerOffset != value)
                {
                    _centerOffset = value;

                    if(Created)
                    {
                        CreateCollisionMesh();
                        RegisterMeshChange();
                    }
                }                
            }
        }

        /// <summary>
        /// Runs first in OnCreate, before the collision mesh is built.
        /// </summary>
        protected virtual void OnCreateInternal()
        {

        }

        // On Create
        protected override void OnCreate()
        {
            base.OnCreate();

            // The subclass hook runs first so that CreateCollisionMeshInternal, called next, sees
            // the derived state it sets up.
            OnCreateInternal();
            LayerPriorityDeterminedByPosY = GameObject.WorldPosition.Y;
            CreateCollisionMesh();
            // This and the texture registration below queue work only if m_bOnCreateCalled is
            // already set at this point.
            RegisterMeshChange();
            GeometryCache = new GeometryCache_cl();
            RegisterMaterialAndOrTextureChange();
        }
        // On Destroy
        protected override void OnDestroy()
        {
            // The component is disabled while still active, then removed from every manager update
            // list so no queued work refers to it after destruction.
            if (Active)
            {
                Enabled = false;
            }

            SpriteAdvancedManager aiiMngr = SpriteAdvancedManager.GetInstance();
            if (aiiMngr != null)
            {
                aiiMngr.RemoveFromAllUpdateList(this);
            }

            GeometryCache = null;
            // Attachment should be destroyed on its own!

            base.OnDestroy();

            if (CurrentTextureId > 0)
            {
            }
        }

        // On Activate/Deactivate
        public override void OnActivate()
        {
            base.OnActivate();

            // Cached before RegisterLayout runs, because RegisterLayout and the position-update
            // choice below branch on whether a root controller exists.
            RootSpriteControllerCache = GameExt.FindComponents<RootSpriteController>(GameObject, GameExt.FindDirection.Root).FirstOrDefault();

            SpriteAdvancedManager aiiMngr = SpriteAdvancedManager.GetInstance();
            // The manager registration comes before layout registration, which asks the same
            // manager for a container slot or DAG slot.
            aiiMngr.RegisterSpriteBaseComponent(this);

            RegisterLayout();
            if (RootSpriteControllerCache == null)
            {
                // Update position if not in a Container
                // !!!!!!!!!!! Must be called here otherwise dripping sliding!!!!!!!!!!!!
                aiiMngr.AddToSpriteRenderableUpdatePositionList(this);
            }

            // Queues a full mesh update on each activation, then resolves the attachment and
            // queues a texture refresh.
            aiiMngr.AddToSpriteBaseUpdateMeshList(this);
            UpdateAttachment();
            RegisterMaterialAndOrTextureChange();

            // With a root controller the sprite is registered there and position updates go
            // through it instead of the manager list.
            RootSpriteControllerCache?.RegisterSpriteBase(this);
            OnMoveAndOrResizeInternal();
        }
        public override void OnDeactivate()
        {
            base.OnDeactivate();

            // Drops container and DAG slots first, then leaves the manager and controller.
            // Clearing the cache makes a later RegisterLayout take the path without a controller
            // until OnActivate looks it up again.
            UnregisterLayout();

            SpriteAdvancedManager aiiMngr = SpriteAdvancedManager.GetInstance();
            aiiMngr?.UnregisterSpriteBaseComponent(this);

            RootSpriteControllerCache?.UnregisterSpriteBase(this);
            RootSpriteControllerCache = null;
        }

        public override void OnMoveAndOrResizeInternal()
        {
            // After a move or resize the position is refreshed. Sprites outside a container are
            // queued for a manager position update, and batching is flagged for refresh.
            base.OnMoveAndOrResizeInternal();

            OnUpdatePositionInternal();

            SpriteAdvancedManager aiiMngr = SpriteAdvancedManager.GetInstance();
            if (RootSpriteControllerCache == null)
            {
                // Update position if not in a Container
                // !!!!!!!!!!! Must be called here otherwise dripping sliding!!!!!!!!!!!!
                aiiMngr.AddToSpriteRenderableUpdatePositionList(this);
            }

            BatchingForceUpdateOnly = true;
        }

        // Container?
        private void RegisterLayout()
        {
            SpriteAdvancedManager aiiMngr = SpriteAdvancedManager.GetInstance();
            // A batching index of -1 means the layer and color map pair has no batch, so the
            // sprite cannot live in a container.
            Boolean isVisible = (CurrentBatchingRenderLayerIndex != -1);
            Boolean handledBy = false;
            // Active with a valid index: a container slot is taken once, only while
            // ContainerAccessId is still -1. Otherwise any held slot is released.
            if (Active && isVisible)
            {
                if (ContainerAccessId == -1)
                {
                    aiiMngr.RegisterContainer(this);
                }
                handledBy = true;
            }
            else
            {
                if (ContainerAccessId != -1)
                {
                    aiiMngr.UnregisterContainer(this);
                }
            }

            // Without a controller, an active sprite not placed in a container gets a DAG slot,
            // and one that is inactive or in a container gives its DAG slot up. Example: active,
            // index -1, no controller gives no container slot and a DAG slot. With a controller,
            // neither branch runs and the controller refreshes its own registration instead.
            if (RootSpriteControllerCache == null)
            {
                if (Active && !handledBy)
                {
                    if (GraphAccessId == -1)
                    {
                        aiiMngr.RegisterForDagRendering(this);
                    }
                }
                else
                {
                    if (GraphAccessId != -1)
                    {
                        aiiMngr.UnregisterForDagRendering(this);
                    }
                }
            }
            else
            {
                RootSpriteControllerCache.UpdateRegistrationForRendering(false, false);
            }
        }

        private void UnregisterLayout()
        {
            SpriteAdvancedManager aiiMngr = SpriteAdvancedManager.GetInstance();

            // Returns quietly when no manager instance exists; each slot is released only if one
            // is held.
            if (aiiMngr == null)
            {
                return;
            }
            if (GraphAccessId != -1)
            {
                aiiMngr.UnregisterForDagRendering(this);
            }
            if (ContainerAccessId != -1)
            {
                aiiMngr.UnregisterContainer(this);
            }
        }

        /// <summary>
        /// Only an attachment or HierarchyChildOfNodeCTRL makes the sprite count as animated; every
        /// other case returns false.
        /// </summary>
        protected override bool IsAnimated()
        {
            if (AttachmentObject != null || HierarchyChildOfNodeCTRL)
            {
                return true;
            }

            if (BuildingComponentCache != null)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// The name is resolved right away only when the component is both active and started;
        /// otherwise OnActivate resolves it through UpdateAttachment.
        /// </summary>
        public void SetAttachmentName(string sAttachmentName)
        {
            m_sAttachmentName = sAttachmentName;
            if (Active && Started)
            {
                UpdateAttachment();
            }
        }
        private void UpdateAttachment()
        {
            // A null or empty name leaves AttachmentObject as it was; a missing composed root
            // gives null through the null-conditional call.
            if (m_sAttachmentName != null && m_sAttachmentName.Length > 0)
            {
                AttachmentObject = GeneratedComposedRootObjectCache?.GetChildByName(m_sAttachmentName);
            }
            // The layer priority is refreshed from world Y, and an update is requested on every
            // call, even when no attachment was looked up.
            RecalculateLayerPriority();
            SetOnUpdate();
        }

        public void RecalculateLayerPriority()
        {
            LayerPriorityDeterminedByPosY = GameObject.WorldPosition.Y;
        }

        /// <summary>
        /// Queues a texture update and a mesh update with its flag false, and flags batching for
        /// refresh, but only after m_bOnCreateCalled is set.
        /// </summary>
        public void RegisterMaterialAndOrTextureChange()
        {
            if (m_bOnCreateCalled)
            {
                SpriteAdvancedManager aiiMngr = SpriteAdvancedManager.GetInstance();

                aiiMngr.AddToSpriteBaseUpdateTextureList(this);
                aiiMngr.AddToSpriteBaseUpdateMeshList(this, false);

                BatchingForceUpdateOnly = true;
            }
        }

        /// <summary>
        /// The manager gets a single flag, sourceVertexDirty OR internalDataDirty. The default call
        /// passes true, while RegisterMeshChange(false, false) passes false.
        /// </summary>
        public void RegisterMeshChange(bool sourceVertexDirty = false, bool internalDataDirty = true, bool worldTransformDirty = false)
        {
            if (m_bOnCreateCalled)
            {
                SpriteAdvancedManager aiiMngr = SpriteAdvancedManager.GetInstance();

                aiiMngr.AddToSpriteBaseUpdateMeshList(this, sourceVertexDirty || internalDataDirty);

                BatchingForceUpdateOnly = true;
            }
        }

        // Visual interface!!
        public void ResetTexture()
        {
            // Only positive ids are cleared to -1; 0 and -1 are left as they are.
            if (currentTextureId > 0)
            {
                currentTextureId = -1; // NOTE: this memeber is not kept upto date with current material, must use the current material static container
            }
        }

        protected virtual void ResetVisualInternal()
        {

        }

        /// <summary>
        /// When created, the subclass hook runs, the texture id is cleared and a texture and mesh
        /// update is queued; m_visualDirty is set in every case.
        /// </summary>
        public void ResetVisual()
        {
            if (Created)
            {
                ResetVisualInternal();

                ResetTexture();

                RegisterMaterialAndOrTextureChange();
            }
            m_visualDirty = true;
        }


        [Scriptable]
        public void ResetToDefault()
        {
            DebugTextureFilename = null;
            ResetTexture();
        }

        [Browsable(false)]
        [TemplateIgnore(true)]
        public String DebugTextureFilename
        {
            get
            {
                return m_sDebugTextureFilename;
            }
            set
            {
                // A new name looks up its id and queues a texture refresh; assigning the same name
                // does nothing.
                if (m_sDebugTextureFilename != value)
                {
                    m_sDebugTextureFilename = value;
                    m_sDebugTextureId = QuickAccessTextureIdManager_cl.GetId(m_sDebugTextureFilename);

                    RegisterMaterialAndOrTextureChange();
                }
            }
        }
        public int DebugTextureId
        {
            get
            {
                return m_sDebugTextureId;
            }
        }

        /// <summary>
        /// Selects the color map variant; together with the current render layer it decides the
        /// batching layer index.
        /// </summary>
        public enum ColorMap_e
        {
            None,//The default map
            Gold,//Specular B&W only so needs to multiply specular amount in shader; otherwise very dark
            Silver,//Specular B&W only so needs to multiply specular amount in shader; otherwise very dark
            Bronze,//Specular B&W only so needs to multiply specular amount in shader; otherwise very dark
        }

        /// <summary>
        /// Writing this field directly skips the setter below, so the batching index and layout are
        /// not updated.
        /// </summary>
        public ColorMap_e _colorMap = ColorMap_e.None;
        public ColorMap_e ColorMap
        {
            get
            {
                return _colorMap;
            }
            set
            {
                if (_colorMap != value)
                {
                    _colorMap = value;
                    // The same sequence as CurrentRenderLayer: recompute the batching index, queue
                    // a mesh update, then re-register layout, since a color map can move the
                    // sprite between batches.
                    CurrentBatchingRenderLayerIndex = SpriteAdvancedManager.GetBatchingRenderLayerIndex(m_eCurrentRenderLayer, _colorMap);

                    SpriteAdvancedManager aiiMngr = SpriteAdvancedManager.GetInstance();
                    // Need this because of Decal vs Regular
                    aiiMngr.AddToSpriteBaseUpdateMeshList(this);
                    RegisterLayout();

                    RegisterMeshChange();
                }
            }
        }
        public Vector3 ReflectionMultiplier
        {
            get
            {
                return _reflectionMultiplier;
            }
            // No equality check: every assignment queues a mesh update with its flag false and
            // flags batching for refresh.
            set
            {
                _reflectionMultiplier = value;

                SpriteAdvancedManager aiiMngr = SpriteAdvancedManager.GetInstance();
                aiiMngr.AddToSpriteBaseUpdateMeshList(this, false);
                BatchingForceUpdateOnly = true;
            }
        }

        /// <summary>
        /// Default reflection multiplier is (0, 0, 1).
        /// </summary>
        Vector3 _reflectionMultiplier = new Vector3(0.0f, 0.0f, 1.0f);

        /// <summary>
        /// Maps each enum name to its value. Enum.GetNames also returns the alias Default, so both
        /// Default and AlphaTest map to AlphaTest.
        /// </summary>
        private static Dictionary<string, SpriteRenderLayer> GetSpriteRenderLayerMapping()
        {
            Dictionary<string, SpriteRenderLayer> spriteRenderLayerMapping = new Dictionary<string, SpriteRenderLayer> ();

            foreach ( string name in System.Enum.GetNames( typeof( SpriteRenderLayer ) ) )
            {
                spriteRenderLayerMapping[ name ] = ( SpriteRenderLayer )System.Enum.Parse( typeof( SpriteRenderLayer ), name );
            }

            return spriteRenderLayerMapping;
        }

        /// <summary>
        /// Maps each bend type name to its value; this enum has no aliases, so every key has a
        /// distinct value.
        /// </summary>
        private static Dictionary<string, SpriteBendType> GetSpriteBendTypeMapping()
        {
            Dictionary<string, SpriteBendType> spriteBendTypeMapping = new Dictionary<string, SpriteBendType> ();

            foreach( string name in System.Enum.GetNames( typeof( SpriteBendType ) ) )
            {
                spriteBendTypeMapping[ name ] = ( SpriteBendType )System.Enum.Parse( typeof( SpriteBendType ), name );
            }

            return spriteBendTypeMapping;
        }

        /// <summary>
        /// The names given to the Choice attributes on RenderLayer and BendType match these two
        /// properties; both dictionaries are built once, when static fields are initialized.
        /// </summary>
        private static Dictionary<string, SpriteRenderLayer> s_cSpriteRenderLayerMapping = GetSpriteRenderLayerMapping ();
        public static Dictionary<string, SpriteRenderLayer> SpriteRenderLayerMapping
        {
            get { return s_cSpriteRenderLayerMapping; }
        }

        private static Dictionary<string, SpriteBendType> s_cSpriteBendTypeMapping = GetSpriteBendTypeMapping ();
        public static Dictionary<string, SpriteBendType> SpriteBendTypeMapping
        {
            get { return s_cSpriteBendTypeMapping; }
        }

        /// <summary>
        /// Returns the enum's integer value, for example Shadow gives 8. It is never -1 for a
        /// declared member, so the fallback in RenderLayer is reached only by values cast from -1.
        /// </summary>
        private static Int32 GetIndexOfSpriteRenderLayer(SpriteRenderLayer m_eRenderLayer)
        {
            return (Int32)m_eRenderLayer;
        }
    }
}
