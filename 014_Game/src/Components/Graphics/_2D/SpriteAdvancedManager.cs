/*
 * Drives 2D sprite rendering. It loads atlas frame data, collects per-sprite texture, mesh and
 * position requests in sets, and drains them once per OnRender before drawing. Renderables
 * registered with the DAG are culled against a square around the camera's ground point and then
 * ordered. Batched sprites are packed into one mesh per batch layer and atlas texture
 * (GridBatchingCellData), using fixed-size vertex/index slots that are handed out and reclaimed
 * through stacks of free ids. On removal, the registration just below the most recently freed id
 * is moved into the vacated slot. Dynamic sprites and offline static batched data share the same
 * cells, and RegistrationInfo_st records which kind owns each slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Game.Engine;
using Game.Utils;
using Game.Components.Settings;
using Game.Utils.Extensions;

namespace Game.Components.Graphics._2D
{
	/// <summary>
	/// One component owns the sprite queues, the DAG, the layout container and all batched cell
	/// meshes. Other code reaches it through GetInstance and enqueues work; that work only takes
	/// effect when OnRender calls ExecuteUpdateQueueForRendering and UpdateMesh.
	/// </summary>
	[KeepInHeadlessMode(false)]
public	class SpriteAdvancedManager : Ixtarex.Engine.Component
	{
		#region Public interface

		/// <summary>
		/// Returns the texture created in OnCreate. It is null before OnCreate and after OnDestroy.
		/// </summary>
		public Texture TextureNotFound {
			get {
				return TextureNotFound_internal;
			}
		}

		/// <summary>
		/// With IsForcingAtlasOffInEditor true, this reads true only when the backing flag is set
		/// and MainLoop.IsStandalone holds. For example, the flag is true but the program is not
		/// standalone: the result is false. ExecuteUpdateQueueForRendering compares this reported
		/// value, not the raw flag, against _atlasActivatedPrev.
		/// </summary>
		public bool AtlasActivated
		{
			get
			{
				// Force atlas off when in editor
				return IsForcingAtlasOffInEditor ? _atlasActivated && MainLoop.IsStandalone : _atlasActivated;
			}

			set
			{
				// Setting the flag marks nothing dirty by itself. The change is picked up at the
				// next flush, when the getter's result differs from the previous one.
				_atlasActivated = value;
			}
		}
		public bool IsForcingAtlasOffInEditor { get; set; } = true;

		/// <summary>
		/// When true, UpdateMeshImpl orders the culled DAG renderables through the DAG. When false,
		/// it orders every active SpriteRenderableComponent in the world by distance to the camera,
		/// with no culling.
		/// </summary>
		public bool UseDagSorting {get;set;} = true;
		
		//--------------------
		// Atlas Data
		public AtlasTextureManager_cl AtlasTextureManager = new AtlasTextureManager_cl();
		private Texture TextureNotFound_internal = null;
		/// <summary>
		/// _atlasActivatedPrev starts false and m_AtlasActivatedDirty starts true. Together they
		/// make the first flush reprocess every registered sprite.
		/// </summary>
		private bool _atlasActivated = true;
		private bool _atlasActivatedPrev = false;
		private bool m_AtlasActivatedDirty = true;
		/// <summary>
		/// Maps an image path to its index in FrameArray. LoadAtlases and CreateFrame2D fill it.
		/// Indices stay valid because FrameArray is only appended to here.
		/// </summary>
		private Dictionary<string, Int32> Frame2DMap = new Dictionary<string, Int32>();
		private List<Frame2D> FrameArray = new List<Frame2D>();
		/// <summary>
		/// Static batched data looks up its texture path here to decide between the real texture
		/// and a fallback id.
		/// </summary>
		private Dictionary<string, Int32> AtlasArray = new Dictionary<string, Int32>(); // Key: img_path, Value: index
		/// <summary>
		/// Euler angles of -30, 45 and 0 degrees. UpdateMeshImpl rotates the +Z axis by this to
		/// find the direction used to project the camera onto the ground plane.
		/// </summary>
		private Quaternion defaultRotation = GameExQuat.FromEuler(Ixtarex.Engine.Angle.FromDegrees(-30), Ixtarex.Engine.Angle.FromDegrees(45), Ixtarex.Engine.Angle.FromDegrees(0));
		/// <summary>
		/// Passed to every geometry cache update in the mesh pass of
		/// ExecuteUpdateQueueForRendering.
		/// </summary>
		private Quaternion rotation45y = GameExQuat.FromEuler(Ixtarex.Engine.Angle.FromDegrees(0), Ixtarex.Engine.Angle.FromDegrees(45), Ixtarex.Engine.Angle.FromDegrees(0));

		private readonly AtlasLoadingManager atlasLoadingManager = new AtlasLoadingManager();
		/// <summary>
		/// Backing field for Atlases. It is passed by ref to the loading manager so LoadDataFiles
		/// can fill it.
		/// </summary>
		private List<string> atlases;

		[FileName("Atlas", "*.atlas")]
		public List<string> Atlases { get { return atlases;}  set { atlases = value; } }

		/// <summary>
		/// Scanned and loaded at the end of LoadDataFiles.
		/// </summary>
		public StaticSpriteData StaticSpriteDatabase { get; set; } = new StaticSpriteData();

		//------------------------------------------
		// Animation
		public Dictionary<string, Animation2DSet> animation2DSets = new Dictionary<string, Animation2DSet>(); //key: animation2DSet.name

		/// <summary>
		/// Exposes the same dictionary instance as animation2DSets, so changes through either name
		/// are shared.
		/// </summary>
		public Dictionary<string , Animation2DSet> Animation2DSets 
		{ 
			get
			{
				return animation2DSets;
			} 
		}


		//-----------------------------------------
		// Render queue
		private Dictionary<SpriteBaseComponent.SpriteRenderLayer, GameObject> SpriteLayers= new Dictionary<SpriteBaseComponent.SpriteRenderLayer, GameObject>();

		/// <summary>
		/// In the editor this gates OnRender entirely. In every mode it also gates registration of
		/// batched cells for drawing in UpdateMeshImpl.
		/// </summary>
		public bool EnableRender = true;


		//-----------------------------
		// Tracking And Sorting
		private FastDirectedAcyclicGraph_cl<SpriteRenderableComponent, SpriteGraphNode_cl> Dag = null;

		/// <summary>
		/// Holds each sprite's layout info, including batch slot ids, texture id and layer. GetT
		/// retrieves it; sprites with ContainerAccessId -1 are not in it.
		/// </summary>
		private SpriteLayout_cl<Container_cl, SpriteBaseComponent, ContainerInfo_cl>  Container  = null;

		/// <summary>
		/// Sprites whose per-layer OptimizedMeshComponent is created lazily by
		/// UpdateMeshCreationAndInvalidation. RegisterForDagRendering adds a controller's cached
		/// children or a lone sprite.
		/// </summary>
		private List <SpriteBaseComponent> SpriteBaseComponentInDag = new List<SpriteBaseComponent>();
		
		/// <summary>
		/// Set by UpdateMeshImpl only when the DAG is non-empty, and reset to null in the same call
		/// once drawn.
		/// </summary>
		private List <SpriteBaseComponent>  SpriteBaseComponentFromDagListCache = null;

		//--------------------------------
		// Delayed Command Update Set
		private HashSet<SpriteRenderableComponent> SpriteRenderableUpdatePositionSet = new HashSet<SpriteRenderableComponent>();
		/// <summary>
		/// Sprites whose target geometry must be rebuilt. It is drained by the mesh pass of
		/// ExecuteUpdateQueueForRendering. Being a set, repeated requests in one frame collapse
		/// into one rebuild.
		/// </summary>
		private HashSet<SpriteBaseComponent> SpriteBaseUpdateMeshSet = new HashSet<SpriteBaseComponent>();
		/// <summary>
		/// Filled by the texture and mesh passes and by nothing else here. UpdateBatchedMeshList
		/// drains it to copy geometry into batched cells.
		/// </summary>
		private HashSet<SpriteBaseComponent> SpriteBaseUpdateBatchedSet = new HashSet<SpriteBaseComponent>();
		/// <summary>
		/// Drained by the texture pass, which picks each sprite's currentTextureId.
		/// </summary>
		private HashSet<SpriteBaseComponent> SpriteBaseUpdateTextureSet = new HashSet<SpriteBaseComponent>();
		/// <summary>
		/// Normally only the queued controllers are refreshed. When m_bRootSpriteControllerSetDirty
		/// is set, the snapshot is replaced by all active controllers in the world.
		/// </summary>
		private HashSet<RootSpriteController> RootSpriteControllerSet = new HashSet<RootSpriteController>();
		/// <summary>
		/// Filled only while MainLoop.IsEditor holds, by RegisterSpriteBaseComponent.
		/// OnEditorUpdate calls OnEditorUpdateInternal on each member while play mode is stopped.
		/// </summary>
		private HashSet<SpriteRenderableComponent> SpriteRenderableEditorUpdateSet = new HashSet<SpriteRenderableComponent>();
		/// <summary>
		/// Starts true so the first flush enumerates every active RootSpriteController. It is set
		/// again whenever the reported atlas state changes.
		/// </summary>
		public bool m_bRootSpriteControllerSetDirty = true;

		//-------------------------
		// Debugging
		private Texture2D TexColorMap = null;

		//-------------------------------
		// Registration System
		private List<SpriteBaseComponent> m_cSpriteBaseComponentRegistrationList = new List<SpriteBaseComponent>();
		/// <summary>
		/// Free registration ids, reused last-in first-out before the list grows. Freed positions
		/// in m_cSpriteBaseComponentRegistrationList hold null. A Dynamic RegistrationInfo_st
		/// stores this id in Address0.
		/// </summary>
		private Stack<int> m_cUnregisteredSpriteBaseComponentRegistrationIdList = new Stack<int>();

		//-----------------------------------
		// Batching System
		private List<Material> defaultMat = new List<Material>();

		/// <summary>
		/// Parent object for the per-layer batched grid objects. UpdateMeshImpl skips all batched
		/// drawing while it is inactive.
		/// </summary>
		private GameObject GridGameObject = null; //for both static and dynamic

		/// <summary>
		/// One child object per BatchRenderLayer_e, in the order of BatchRenderLayerArray. Each
		/// batched cell's MeshComponent is added to the child for its layer.
		/// </summary>
		private GameObject[] GridGameLayerObjectList = new GameObject[BatchRenderLayerArray.Length];

		/// <summary>
		/// Holds every enum value in declaration order. Because the enum has no explicit values,
		/// position i equals (int) value, which the casts into BatchRenderDescriptorArray rely on.
		/// Static initializers run in textual order, so this field must stay above the initializers
		/// that read it.
		/// </summary>
		[TemplateIgnore(true)]
		public static readonly BatchRenderLayer_e[] BatchRenderLayerArray = Enum
			.GetValues(typeof(BatchRenderLayer_e))
			.Cast<BatchRenderLayer_e>()
			.Distinct()
			.ToArray();

		/// <summary>
		/// Maps each batch layer value to its position in BatchRenderLayerArray. With sequential
		/// values, this is the same as the cast.
		/// </summary>
		[TemplateIgnore(true)]
		public static readonly Dictionary<BatchRenderLayer_e, int> BatchRenderLayerEnumToIndex = CreateBatchingRenderLayerToIndex();

		[TemplateIgnore(true)]
		public static readonly List<string> BatchingRenderLayerIndexToName = CreateBatchRenderLayerIndexToName();

		/// <summary>
		/// Built with Enum.GetNames and Enum.Parse, so the keys are exactly the enum member names.
		/// </summary>
		public static readonly Dictionary<string, BatchRenderLayer_e> BatchRenderLayerNameToEnum = CreateBatchRenderLayerNameToEnum();

		/// <summary>
		/// Parent of the lazily created LayeredDag__&lt;layer&gt; objects that carry the per-layer
		/// OptimizedMeshComponent.
		/// </summary>
		private GameObject DagGameObject = null;

		/// <summary>
		/// One dictionary per batch layer index. Each is keyed by the atlas texture id that
		/// AtlasTextureManager.Register returned, and holds the cell for all slots on that layer
		/// sharing that texture.
		/// </summary>
		private Dictionary<Int32, GridBatchingCellData>[] BatchingRenderLayerList = CreateBatchingRenderLayerList();

    /// <summary>
    /// Cells whose slots changed this frame. UpdateBatchedMeshList calls UpdatePart once per cell
    /// and then clears the set.
    /// </summary>
    private HashSet<GridBatchingCellData> GridBatchingCellDataUpdateSet = new HashSet<GridBatchingCellData>();

		/// <summary>
		/// Slot geometry sizes for one batched sprite. A slot of N vertices gets N-2 fan triangles
		/// and (N-2)*3 indices: with N=10 that is 8 triangles and 24 indices, with N=4 it is 2
		/// triangles and 6 indices.
		/// </summary>
		public class BatchDescriptor_cl
		{
			/// <summary>
			/// The constructor below overwrites these initializer values. Every instance therefore
			/// reflects the count passed in, not the static defaults.
			/// </summary>
			public Int32 NUM_TRIANGLE_PER_SPRITE { get; } = DEFAULT_NUM_TRIANGLE_PER_SPRITE;
			private static readonly Int32 DEFAULT_NUM_INDEX_PER_TRIANGLE = 3;
			public Int32 NUM_INDEX_PER_TRIANGLE { get; } = DEFAULT_NUM_INDEX_PER_TRIANGLE;

			private static readonly Int32 DEFAULT_NUM_VERTEX_PER_SPRITE_MESH = 10;
			public Int32 NUM_VERTEX_PER_SPRITE_MESH { get; } = DEFAULT_NUM_VERTEX_PER_SPRITE_MESH;

			/// <summary>
			/// Static initializers run in textual order, so this must follow
			/// DEFAULT_NUM_VERTEX_PER_SPRITE_MESH: 10 - 2 = 8 triangles, and the line below gives 8
			/// * 3 = 24 indices.
			/// </summary>
			private static readonly Int32 DEFAULT_NUM_TRIANGLE_PER_SPRITE = DEFAULT_NUM_VERTEX_PER_SPRITE_MESH - 2; // fan triangle, first triangle defined by vertex 0 1 2
			private static readonly Int32 DEFAULT_NUM_INDEX_PER_SPRITE_MESH = DEFAULT_NUM_TRIANGLE_PER_SPRITE * DEFAULT_NUM_INDEX_PER_TRIANGLE;
			public Int32 NUM_INDEX_PER_SPRITE_MESH { get; } = DEFAULT_NUM_INDEX_PER_SPRITE_MESH;
			public Vertex[] CollapsedSpriteVertexList { get; } = null;
			public UInt16[] DefaultSpriteIndexList { get; } = null;

			/// <summary>
			/// Filler vertex for empty or freed slots. Combined with indices that all name a single
			/// vertex, a filler slot only yields degenerate triangles.
			/// </summary>
			public static readonly Vertex CollapsedSpriteVertex = new Vertex
			{
				Position = new Vector3(Single.MaxValue, Single.MaxValue, Single.MaxValue),
				BendPosition = new Vector4(Single.MaxValue, Single.MaxValue, Single.MaxValue, 1),
				PivotXYZ_ScaleW = new Vector4(Single.MaxValue, Single.MaxValue, Single.MaxValue, 0),
			};

			/// <summary>
			/// Builds the filler arrays once per descriptor. They are appended whenever a cell
			/// gains a new slot, then overwritten by the real geometry.
			/// </summary>
			public BatchDescriptor_cl(Int32 NumVertexPerSpriteMesh)
			{
				NUM_VERTEX_PER_SPRITE_MESH = NumVertexPerSpriteMesh;
				NUM_TRIANGLE_PER_SPRITE = NumVertexPerSpriteMesh - 2;
				NUM_INDEX_PER_TRIANGLE =  3;
				NUM_INDEX_PER_SPRITE_MESH = NUM_TRIANGLE_PER_SPRITE * NUM_INDEX_PER_TRIANGLE;

				CollapsedSpriteVertexList = new Vertex[NUM_VERTEX_PER_SPRITE_MESH];
				DefaultSpriteIndexList = new UInt16[NUM_INDEX_PER_SPRITE_MESH];

				for(Int32 i = 0, num_vertex = CollapsedSpriteVertexList.Length; i < num_vertex; i++)
				{
					CollapsedSpriteVertexList[i] = CollapsedSpriteVertex;
				}
				for(Int32 i = 0 ; i < NUM_INDEX_PER_SPRITE_MESH ; i++)
				{
					// Every default index points at the slot-relative last vertex, N-1. For N=4
					// that is six copies of 3.
					DefaultSpriteIndexList[i] = (UInt16)(NUM_VERTEX_PER_SPRITE_MESH-1);
				}
			}
			
		}

		/// <summary>
		/// Indexed by (Int32)BatchDescriptor_e, so entry 0 must be the 4-vertex descriptor and
		/// entry 1 the 10-vertex one.
		/// </summary>
		private static readonly BatchDescriptor_cl[] BatchDescriptorArray = new BatchDescriptor_cl[]
		{
			new BatchDescriptor_cl(4),
			new BatchDescriptor_cl(10),
		};

		/// <summary>
		/// One batched mesh for a single batch layer and atlas texture. Slot r occupies vertices
		/// [r*NV, r*NV+NV) and indices [r*NI, r*NI+NI). This holds because each appended slot adds
		/// one info entry, NV vertices and NI indices together.
		/// </summary>
		public class GridBatchingCellData
		{
			/// <summary>
			/// Assigned only when the cell is first created. Reused cells keep it, which stays
			/// correct because cells are parked and reused per layer index.
			/// </summary>
			public BatchDescriptor_cl BD;

      public MeshComponent BatchedMeshComponent;

			public DynamicList<RegistrationInfo_st> BatchedRegistrationInfoList;
			/// <summary>
			/// For Dynamic, Address0 is the sprite's RegistrationAccessId. For Static, Address0 is
			/// the BatchedDataAccessId, Address1 the index in RenderDataArray, and Address2 the
			/// entry index within that RenderData's id lists. NOT_INITIALIZED marks a free slot.
			/// </summary>
			public struct RegistrationInfo_st
			{
				public static readonly RegistrationInfo_st NOT_INITIALIZED = new RegistrationInfo_st
				{
					RegistrationType = RegistrationType_en.Invalid,
					Address0 = -1,
					Address1 = -1,
					Address2 = -1,
				};

				public enum RegistrationType_en
				{
					Dynamic,
					Static,
					Invalid
				}
				public RegistrationType_en RegistrationType;
				public Int32 Address0;
				public Int32 Address1;
				public Int32 Address2;
			}

			public DynamicList<Vertex> BatchedVertexList; //prepared data for Mesh.SetVertices
			public DynamicList<UInt16> BatchedIndexList; //prepared data for Mesh.SetIndices
			public Material BatchedMaterial ;
			/// <summary>
			/// Free slot ids. When its count equals BatchedRegistrationInfoList.Count, every slot
			/// is free and the cell is retired.
			/// </summary>
			public Stack<Int32> BatchedRegistrationDispenser;
			/// <summary>
			/// Vertex offsets of slots written since the last UpdatePart. They drive partial
			/// uploads and are cleared after each upload.
			/// </summary>
			public List<Int32> DirtyVertexOffsetList;
			public List<Int32> DirtyIndexOffsetList;
			/// <summary>
			/// Vertex capacity of the mesh part currently allocated. A value of 0 makes the next
			/// UpdatePart create the part.
			/// </summary>
			public int BatchedMeshPartVertexNum;
			/// <summary>
			/// Set when list lengths change or the cell is reset. It makes UpdatePart recompute
			/// PrimitiveCount.
			/// </summary>
			public Boolean BatchedVertexListDirty = false; 
			public Boolean BatchedIndexListDirty = false;

			/// <summary>
			/// Forces the next UpdatePart to upload the whole lists. It is set when a cell is
			/// created or reused.
			/// </summary>
			public Boolean RefreshAll = false;

			/// <summary>
			/// Set true when a texture is assigned and false when the cell is retired.
			/// UpdateMeshImpl draws only enabled cells.
			/// </summary>
			public Boolean Enabled = false;

		}

		//---------------------------------------
		// Command Queue
		private static Boolean ENABLE_GBCD_DISPENSER = true;

		private List<SpriteRegistrationData_cl> SpriteRegistrationDataList = new List<SpriteRegistrationData_cl>();
		private List<Int32> SpriteRegistrationDataDispensor = new List<Int32>();

		/// <summary>
		/// One stack per batch layer index, holding retired cells. A new texture on that layer
		/// reuses one, keeping its MeshComponent, material and BD.
		/// </summary>
		private Stack<GridBatchingCellData>[] BatchingCellDataDispenser = CreateBatchingCellDataDispenserList();

		//--------------------------------
		// Static geo
		private List<SpriteOfflineStaticBatchingManager.BatchedData> BatchedDataList = new List<SpriteOfflineStaticBatchingManager.BatchedData>();
		/// <summary>
		/// Free ids for BatchedDataList, reused last-in first-out. Static RegistrationInfo_st
		/// entries store these ids in Address0.
		/// </summary>
		private Stack<Int32> BatchedDataAccessIdDispenser = new Stack<Int32>();
		/// <summary>
		/// Static data waiting for its add step. RegisterBatchedData fills it, and
		/// UpdateBatchedMeshList drains it.
		/// </summary>
		private HashSet<SpriteOfflineStaticBatchingManager.BatchedData> BatchedDataUpdateBatchedSet = new HashSet<SpriteOfflineStaticBatchingManager.BatchedData>();

		/// <summary>
		/// Set by the constructor, so the most recently constructed instance wins. OnDestroy resets
		/// it to null.
		/// </summary>
		private static SpriteAdvancedManager _singleton = null;
		private static Material _CollisionMaterial_ = null;

		/// <summary>
		/// A layer/shading pair. RenderDescriptorList lists these pairs in the same order as the
		/// BatchRenderLayer_e names, ending with the null/null pair for Null_X_Null.
		/// </summary>
		public class BatchRenderDescriptorKey_cl
		{
			public BatchLayer_e? BatchLayer;
			public BatchShading_e? BatchShading;

			public BatchRenderDescriptorKey_cl(BatchLayer_e? bl, BatchShading_e? bs)
			{
				BatchLayer = bl;
				BatchShading = bs;
			}
		}

		/// <summary>
		/// Per batch layer settings: shader file and technique for the cell material, object_layer
		/// written to the layer object's RenderLayers, material_layer passed to
		/// RegisterForRendering, and the slot size descriptor.
		/// </summary>
		public class BatchRenderDescriptor_cl
		{
			public String material_lib_path = "Shaders/simple.bdae";
			public String material_technique = "alphatest_batched";
			public Int32 object_layer = 0;
			public Int32 material_layer = 0;
			public BatchDescriptor_e batch_descriptor = BatchDescriptor_e.VertexPerSprite_10;

			public BatchRenderDescriptor_cl(String mlp, String mt, Int32 ol, Int32 ml, BatchDescriptor_e bd)
			{
				material_lib_path = mlp;
				material_technique = mt;
				object_layer = ol;
				material_layer = ml;
				batch_descriptor = bd;
			}
		}

		/// <summary>
		/// These values index BatchDescriptorArray. Default is an alias with the same value as
		/// VertexPerSprite_10.
		/// </summary>
		public enum BatchDescriptor_e
		{
			VertexPerSprite_4 = 0,
			VertexPerSprite_10 = 1,
			Default = VertexPerSprite_10
		}

		public enum BatchLayer_e
		{
			Planar_Ground,
			Planar_Ground_Decal,
			Planar_Ground_Shadow,
			Geometry_Cutout,
			Geometry_Cutout_Decal,
			Geometry_Cutout_AlwaysOnTop,
		} 

		public enum BatchShading_e
		{
			AlphaTest,
			AlphaTest_Shiny,
			AlphaTest_ColorMap,
			AlphaBlend,
			AlphaBlend_Shiny,
			AlphaBlend_Additive,
		} 

		//--------------------------------
		// Enums to define render string & layer


		public static readonly BatchRenderDescriptorKey_cl[] RenderDescriptorList = new BatchRenderDescriptorKey_cl[]
		{
				new BatchRenderDescriptorKey_cl(BatchLayer_e.Planar_Ground, 					BatchShading_e.AlphaBlend),
				new BatchRenderDescriptorKey_cl(BatchLayer_e.Planar_Ground, 					BatchShading_e.AlphaBlend_Shiny),
				new BatchRenderDescriptorKey_cl(BatchLayer_e.Planar_Ground_Decal, 		BatchShading_e.AlphaBlend),

				new BatchRenderDescriptorKey_cl(BatchLayer_e.Geometry_Cutout, 			BatchShading_e.AlphaTest),
				new BatchRenderDescriptorKey_cl(BatchLayer_e.Geometry_Cutout, 			BatchShading_e.AlphaTest_ColorMap),
				new BatchRenderDescriptorKey_cl(BatchLayer_e.Geometry_Cutout, 			BatchShading_e.AlphaTest_Shiny),
				new BatchRenderDescriptorKey_cl(BatchLayer_e.Planar_Ground_Shadow,		BatchShading_e.AlphaBlend),
				new BatchRenderDescriptorKey_cl(BatchLayer_e.Geometry_Cutout_Decal, 	BatchShading_e.AlphaBlend),
				new BatchRenderDescriptorKey_cl(BatchLayer_e.Geometry_Cutout_Decal, 	BatchShading_e.AlphaBlend_Additive),
				new BatchRenderDescriptorKey_cl(BatchLayer_e.Geometry_Cutout, 				BatchShading_e.AlphaBlend),
				new BatchRenderDescriptorKey_cl(BatchLayer_e.Geometry_Cutout_AlwaysOnTop, 				BatchShading_e.AlphaBlend),

				new BatchRenderDescriptorKey_cl(null,																	null),
		};

		/// <summary>
		/// Values 0 to 11 index BatchRenderDescriptorArray, BatchingRenderLayerList,
		/// GridGameLayerObjectList and BatchingCellDataDispenser. GetBatchingRenderLayerIndex
		/// returns these positions as literal numbers, so reordering the members changes which
		/// layer those numbers mean.
		/// </summary>
		public enum BatchRenderLayer_e
		{
			Planar_Ground_X_AlphaBlend,
			Planar_Ground_X_AlphaBlend_Shiny,
			Planar_Ground_Decal_X_AlphaBlend,

			Geometry_Cutout_X_AlphaTest,
			Geometry_Cutout_X_AlphaTest_ColorMap,
			Geometry_Cutout_X_AlphaTest_Shiny,
			Planar_Ground_Shadow_X_AlphaBlend,
			Geometry_Cutout_Decal_X_AlphaBlend,
			Geometry_Cutout_Decal_X_AlphaBlend_Additive,
			Geometry_Cutout_X_AlphaBlend,
			Geometry_Cutout_AlwaysOnTop_X_AlphaBlend,

			Null_X_Null,
		} 

		/// <summary>
		/// One row per BatchRenderLayer_e in the same order, as the trailing comments name. Only
		/// Planar_Ground_Decal_X_AlphaBlend uses 4-vertex slots. The Geometry_Cutout alpha-test
		/// rows use negative material layers.
		/// </summary>
		public static readonly BatchRenderDescriptor_cl[] BatchRenderDescriptorArray = new BatchRenderDescriptor_cl[]
		{
			new BatchRenderDescriptor_cl("Shaders/simple.bdae", "ground_surface_batched",     -500, 	2000, BatchDescriptor_e.VertexPerSprite_10), 		/*Planar_Ground_X_AlphaBlend*/
			new BatchRenderDescriptor_cl("Shaders/simple.bdae", "ground_shiny_batched",       -500, 	2200, BatchDescriptor_e.VertexPerSprite_10), 		/*Planar_Ground_X_AlphaBlend_Shiny*/
			new BatchRenderDescriptor_cl("Shaders/simple.bdae", "ground_surface_batched",     -500, 	2400, BatchDescriptor_e.VertexPerSprite_4),   	/*Planar_Ground_Decal_X_AlphaBlend*/

			new BatchRenderDescriptor_cl("Shaders/simple.bdae", "alphatest_batched",           -1000,																-4000, BatchDescriptor_e.VertexPerSprite_10), 	/*Geometry_Cutout_X_AlphaTest*/
			new BatchRenderDescriptor_cl("Shaders/simple.bdae", "alphatest_colormap_batched",  -1000,																-4200, BatchDescriptor_e.VertexPerSprite_10), 	/*Geometry_Cutout_X_AlphaTest_ColorMap*/
			new BatchRenderDescriptor_cl("Shaders/simple.bdae", "alphatest_shiny_batched",     -1000,																-4800, BatchDescriptor_e.VertexPerSprite_10), 	/*Geometry_Cutout_X_AlphaTest_Shiny*/
			new BatchRenderDescriptor_cl("Shaders/simple.bdae", "shadow_plane_batched",        0,  																2800,  BatchDescriptor_e.VertexPerSprite_10), 	/*Planar_Ground_Shadow_X_AlphaBlend*/
			new BatchRenderDescriptor_cl("Shaders/simple.bdae", "decal_blend_batched",         0,  																3000,  BatchDescriptor_e.VertexPerSprite_10), 	/*Geometry_Cutout_Decal_X_AlphaBlend*/
			new BatchRenderDescriptor_cl("Shaders/simple.bdae", "decal_additive_batched",      0,  																3200,  BatchDescriptor_e.VertexPerSprite_10), 	/*Geometry_Cutout_Decal_X_AlphaBlend_Additive*/
			new BatchRenderDescriptor_cl("Shaders/simple.bdae", "alphablend",             	   0,  				 10000, BatchDescriptor_e.VertexPerSprite_10), 	/*Geometry_Cutout_X_AlphaBlend*/
			new BatchRenderDescriptor_cl("Shaders/simple.bdae", "alphablend",             	   1000,  				 400000, BatchDescriptor_e.VertexPerSprite_10), 	/*Geometry_Cutout_AlwaysOnTop_X_AlphaBlend*/
			new BatchRenderDescriptor_cl("Shaders/simple.bdae", "alphatest_batched",           1000,											  800000, BatchDescriptor_e.VertexPerSprite_10), 	/*Null_X_Null*/
		};

	/// <summary>
	/// Registers this instance as the one GetInstance returns.
	/// </summary>
	public	SpriteAdvancedManager()
		{
			_singleton = this;
		}

		/// <summary>
		/// When Atlases is null, a new list is assigned through the property so the ref passed to
		/// ResearchAtlases is that new list. The atlas frames are then loaded into Frame2DMap,
		/// FrameArray and AtlasArray before the static sprite database.
		/// </summary>
		private void LoadDataFiles()
		{
			//-----------------------
			// Atlas
			if (Atlases == null)
			{
				Atlases = new List<string>();

				atlasLoadingManager.ResearchAtlases(ref atlases);
			}

			atlasLoadingManager.LoadAtlases(ref atlases, ref Frame2DMap, ref FrameArray, ref  AtlasArray);

			StaticSpriteDatabase.DebugScanForFiles();

			StaticSpriteDatabase.LoadGlobalData();
		}

		/// <summary>
		/// Enables option tweaking and pushes the sprite mip map bias into the global material
		/// parameter MipMapBias.
		/// </summary>
		public override void OnStart()
		{
			base.OnStart();

			GameOptionComponent.EnableParammeterTweak = true;

			IMaterialParameter mipMapBias = Material.GetGlobalParameter("MipMapBias");
			mipMapBias.SetValue(GameOptionComponent.SpriteMipMapBias);
		}

		/// <summary>
		/// Calls the atlas manager's Update with true, unlike the argument-less per-frame call in
		/// Update.
		/// </summary>
		public override void OnStop()
		{
			base.OnStop();

			AtlasTextureManager.Update(true);
		}

	/// <summary>
	/// Returns null before construction and after OnDestroy.
	/// </summary>
	public	static SpriteAdvancedManager GetInstance()
		{
			return _singleton;
		}

		/// <summary>
		/// Loads data first, then seeds SpriteLayers with a null entry per layer. The container,
		/// DAG, batched grid objects, DAG parent object, collision material, color map and atlas
		/// manager are set up after that.
		/// </summary>
		protected override void OnCreate()
		{
			base.OnCreate();

			TextureNotFound_internal = TextureUtils.LoadTextureFromColorOrPath("Texture2D:#FFFFFFFF");

			LoadDataFiles();
			
			// Seeding null entries lets later SpriteLayers[layer] reads test for null instead of
			// throwing for a missing key.
			foreach(SpriteBaseComponent.SpriteRenderLayer renderLayer in Enum.GetValues(typeof(SpriteBaseComponent.SpriteRenderLayer)))
			{
				SpriteLayers[renderLayer] = (GameObject) null ;
			}

			Container = new SpriteLayout_cl<Container_cl, SpriteBaseComponent, ContainerInfo_cl>();
			Dag = new FastDirectedAcyclicGraph_cl<SpriteRenderableComponent, SpriteGraphNode_cl>();
			
			GridGameObject = GameObject.AddGameObject(null, "BatchedGrid");
			GridGameObject.CanSave = false;


			// Creates one unsaved child named BatchedGrid__<enum name> per batch layer. Its
			// RenderLayers string comes from the descriptor's object_layer; for
			// Geometry_Cutout_X_AlphaTest that string is -1000.
			for (Int32 i = 0, g = BatchRenderLayerArray.Length ; i< g ; i++)
			{
				String s = BatchRenderLayerArray[i].ToString();
				String name = "BatchedGrid"+"__"+s;

				GridGameLayerObjectList[i] = GridGameObject.AddGameObject(null, name);
				GridGameLayerObjectList[i].CanSave = false;

				BatchRenderLayer_e brl = BatchRenderLayerArray[i];
				// The cast equals i here because the enum values are sequential from 0.
				BatchRenderDescriptor_cl brd = BatchRenderDescriptorArray[(Int32)brl];
				GridGameLayerObjectList[i].RenderLayers = brd.object_layer + "";

			}
		
			DagGameObject = GameObject.AddGameObject(null, "LayeredDag");
			DagGameObject.CanSave = false;
			
			_CollisionMaterial_ = Material.FromFile("Shaders/Standard.bdae", "");
			_CollisionMaterial_.CurrentTechnique = "BaseVertexColor";

			TexColorMap = AtlasTextureManager_cl.LoadTextureFromPath("Textures/FX/ColorMap/colormap_trophy.tga");

			AtlasTextureManager.Init();
  }

  /// <summary>
  /// Throws for an index outside FrameArray. Valid indices come from GetFrame2D or CreateFrame2D.
  /// </summary>
  public	Frame2D GetFrameData(Int32 index)
		{
			return FrameArray[index];
		}

	/// <summary>
	/// Returns -1 when the path has no frame.
	/// </summary>
	public	Int32 GetFrame2D(string imagepath)
		{
			if (Frame2DMap.TryGetValue(imagepath, out int value))
			{
				return value ;
			}

			return -1 ;
		}
	
	/// <summary>
	/// Returns the existing index for a known path. Otherwise it appends a frame; for example, with
	/// 5 frames already loaded, a new path gets index 5.
	/// </summary>
	public	Int32 CreateFrame2D(string imagepath)
		{
			Int32 resId= GetFrame2D(imagepath) ;
			if (resId == -1)
			{
				Int32 imgID = QuickAccessTextureIdManager_cl.GetId(imagepath) ;
				Frame2D frame2dsub= new Frame2D(imagepath, imgID);
				FrameArray.Add(frame2dsub);
				
				Frame2DMap.Add(imagepath,FrameArray.Count-1) ;
				resId = FrameArray.Count-1 ;
			}

			return resId;
		}

		/// <summary>
		/// Tears down in a fixed order: atlas manager, not-found texture, and every live cell's
		/// mesh component and diffuse binding. It then destroys the grid objects, the base
		/// component and registrations, the container and DAG, the per-layer DAG meshes, the
		/// materials and the collision material, and finally clears the singleton.
		/// </summary>
		protected override void OnDestroy()
		{
			AtlasTextureManager.Deinit();

			TextureNotFound_internal.Dispose();
			TextureNotFound_internal = null;

			//--------------------------------
			// Cleanup batch meshcomponent
			for (Int32 i = 0, j = BatchingRenderLayerList.Length ; i< j ; i++)
			{
        Dictionary<Int32, GridBatchingCellData> di = BatchingRenderLayerList[i];

        foreach (KeyValuePair<Int32, GridBatchingCellData> entry in di)
				{
					GridBatchingCellData gbcd = entry.Value;
					gbcd.BatchedMeshComponent.ClearParts();
					gbcd.BatchedMeshComponent.Dispose();

          // Unbinds the cell's diffuse texture. The material itself is disposed later through
          // defaultMat.
          var param = gbcd.BatchedMaterial.GetParameter("DiffuseSampler");
          if (param != null)
          {
            param.SetValueTexture(IntPtr.Zero);
          }

				 	gbcd.BatchedMeshComponent = null;
				}

				di.Clear();
			}

			for (Int32 i = 0, j = BatchRenderLayerArray.Length ; i< j ; i++)
			{
				GridGameLayerObjectList[i].Destroy();
				GridGameLayerObjectList[i] = null;
			}

			GridGameObject.Destroy();
			GridGameObject = null;

			base.OnDestroy();

			// Resets every registered sprite's id to -1 and empties the pending sets.
			UnregisterAllSpriteBaseComponent();

			Container.UnregisterAll();
			Dag.UnregisterAll();

			foreach(SpriteBaseComponent.SpriteRenderLayer renderLayer in Enum.GetValues(typeof(SpriteBaseComponent.SpriteRenderLayer)))
			{
				
				// Layers that never received a sprite still hold the seeded null and are skipped.
				if(SpriteLayers[renderLayer] != null)
				{
					OptimizedMeshComponent omc0 = SpriteLayers[renderLayer].GetComponent<OptimizedMeshComponent>();
					omc0.ClearParts();
					omc0.Dispose();

					SpriteLayers[renderLayer].Destroy() ;
					SpriteLayers[renderLayer] = null ;
					omc0 = null ;
				}
			}


			// defaultMat holds every cell material created here, including those of retired cells.
			foreach(Material mat in defaultMat)
			{
				if(mat != null) mat.Dispose() ; 
			}

			defaultMat.Clear();


			RootSpriteControllerSet.Clear();

			GridBatchingCellDataUpdateSet.Clear();

			_CollisionMaterial_.Dispose();
			_CollisionMaterial_ = null;
			if (TexColorMap != null)
			{
				TexColorMap.Dispose();
				TexColorMap = null;
			}
			_singleton = null;
		}

		/// <summary>
		/// Needs a camera that is non-null and not destroyed. In the editor, EnableRender must also
		/// be true. Queued updates are flushed before drawing so this frame sees them.
		/// </summary>
		public override void OnRender(RenderInfo renderInfo)
		{
			if(renderInfo.Camera !=null  )
			if( !renderInfo.Camera.Destroyed)
			if( !MainLoop.IsEditor || (MainLoop.IsEditor && EnableRender ))
			{

			ExecuteUpdateQueueForRendering();
			UpdateMesh(renderInfo.Camera);
			}
		}

		public override void OnEditorUpdate()
		{
			// The set is copied first so calls made while iterating can change it without breaking
			// the enumeration.
			List<SpriteRenderableComponent> cacheSpriteRenderableEditorUpdateSet = SpriteRenderableEditorUpdateSet.ToList();
			// Editor callbacks and the atlas update run only while the world's play mode is
			// Stopped.
			if(( World as World) .PlayMode == PlayMode.Stopped)
			{
			foreach(SpriteRenderableComponent src in cacheSpriteRenderableEditorUpdateSet)
			{
				src.OnEditorUpdateInternal();
			}

			Update();
			}	
		}

		public override void OnUpdate()
		{
			Update();
		}

		private void Update()
		{
			AtlasTextureManager.Update();
		}
		
	public	Quaternion GetSpriteFaceCameraRotation()
		{
			return defaultRotation;
		}	

	public	Quaternion GetSpriteRotation45y()
		{
			return rotation45y;
		}

		/// <summary>
		/// Tests only the X and Z extents of a square with half-size radius + s. Y is ignored. For
		/// example, radius 10 and s 0.7 give r = 10.7, so an offset with X = 11 is culled.
		/// </summary>
		private Boolean IsFastCulled(Single radius,Vector3 v, Single s)
		{
			float r = radius + s;
	
			if(v.X < -r||v.X > r ||  v.Z < -r||v.Z > r )
			{
				return true;
			}

			return false;
		}


		// Queries
		public void AddToSpriteRenderableUpdatePositionList(SpriteRenderableComponent src)
		{
			// Only queued. The DAG node is rebuilt in the position pass at the end of
			// ExecuteUpdateQueueForRendering, and only for renderables with GraphAccessId > -1.
			SpriteRenderableUpdatePositionSet.Add(src);
		}

		/// <summary>
		/// Besides queueing the texture pass, marks the cached geometry's vertex source dirty when
		/// a cache exists.
		/// </summary>
		public void AddToSpriteBaseUpdateTextureList(SpriteBaseComponent sbc)
		{
			if(sbc.GeometryCache != null)
			{
				sbc.GeometryCache.MarkDirty(GeometryCache_cl.DirtyFlag_e.E_VertexSource);
			}

			SpriteBaseUpdateTextureSet.Add(sbc);
		}

		/// <summary>
		/// The vertex target is marked dirty whenever a cache exists. The vertex source is marked
		/// only when vertexSourceDirty is passed as true.
		/// </summary>
		public void AddToSpriteBaseUpdateMeshList(SpriteBaseComponent sbc, Boolean vertexSourceDirty = false)
		{
			if(vertexSourceDirty)
			{
				if(sbc.GeometryCache != null)
				{
					sbc.GeometryCache.MarkDirty(GeometryCache_cl.DirtyFlag_e.E_VertexSource);
				}
			}

			if(sbc.GeometryCache != null)
			{
				sbc.GeometryCache.MarkDirty(GeometryCache_cl.DirtyFlag_e.E_VertexTarget);
			}

			SpriteBaseUpdateMeshSet.Add(sbc);
		}

		public void AddToRootSpriteControllerUpdateList(RootSpriteController rsc)
		{
			RootSpriteControllerSet.Add(rsc);
		}

		/// <summary>
		/// Drops only the pending mesh and texture requests. Position and batched requests stay
		/// queued.
		/// </summary>
		public void RemoveFromAllUpdateList(SpriteBaseComponent sbc)
		{
			SpriteBaseUpdateMeshSet.Remove(sbc);
			SpriteBaseUpdateTextureSet.Remove(sbc);
		}

		/// <summary>
		/// Drains the queues in a fixed order: layer invalidation, atlas change detection,
		/// snapshots, the texture pass, the controller refresh, layer creation, the mesh pass and
		/// the DAG position pass. Each live set is cleared after its snapshot is processed. The
		/// texture and mesh passes both feed SpriteBaseUpdateBatchedSet for UpdateBatchedMeshList.
		/// </summary>
		public void ExecuteUpdateQueueForRendering()
		{
			UpdateMeshInvalidationCheckAndExecute();

			// Compares the getter's result, so a change in standalone state or in
			// IsForcingAtlasOffInEditor triggers a full refresh as well.
			if(_atlasActivatedPrev != AtlasActivated)
			{
				m_AtlasActivatedDirty = true;
				_atlasActivatedPrev = AtlasActivated;
			}

			List<SpriteRenderableComponent> cacheSpriteRenderableUpdatePositionSet = SpriteRenderableUpdatePositionSet.ToList();
			List<SpriteBaseComponent> cacheSpriteBaseUpdateTextureSet = SpriteBaseUpdateTextureSet.ToList();
			List<SpriteBaseComponent> cacheSpriteBaseUpdateMeshSet = SpriteBaseUpdateMeshSet.ToList();
			List<RootSpriteController> cacheRootSpriteControllerSet = RootSpriteControllerSet.ToList();

			if(m_AtlasActivatedDirty)
			{
				m_AtlasActivatedDirty = false;

				// On an atlas change, every DAG renderable is repositioned and every registered
				// sprite gets both the texture and mesh passes. That list can contain null holes,
				// which the null checks below skip.
				cacheSpriteRenderableUpdatePositionSet = Dag.KeyCache.ToList();
				m_bRootSpriteControllerSetDirty = true;

				cacheSpriteBaseUpdateTextureSet = m_cSpriteBaseComponentRegistrationList.ToList();
				cacheSpriteBaseUpdateMeshSet = m_cSpriteBaseComponentRegistrationList.ToList();
			}

			if(m_bRootSpriteControllerSetDirty)
			{
				// Replaces the queued controllers with all active RootSpriteController components
				// in the world.
				cacheRootSpriteControllerSet = base.World.EnumerateActiveComponents<RootSpriteController>().ToList();
				m_bRootSpriteControllerSetDirty = false;
			}

			// Texture pass. Sprites without a current frame (not SpriteGenericComponent, or not
			// fully created and configured) keep their texture id but still go to the batched set.
			for (int i = 0, numSpriteBase = cacheSpriteBaseUpdateTextureSet.Count ; i < numSpriteBase; i++)
			{
				SpriteBaseComponent sbc = cacheSpriteBaseUpdateTextureSet[i];
				if(sbc != null)
				{
					if(sbc.Destroyed) continue ;

					Int32 imageIndexInFrame = -1 ;// key:imagepath
					if(sbc is SpriteGenericComponent)
					{
						SpriteGenericComponent spriteSt = sbc as SpriteGenericComponent;
			
						if( sbc.Created && spriteSt.SpriteConfig != null && spriteSt.SpriteSetting != null)
						{
							imageIndexInFrame = spriteSt.SpriteSetting.GetCurrentFrameId() ;
						}
					}

					bool bIsAtlassed = false;
					if(imageIndexInFrame != -1)
					{
						Frame2D mainFrame = FrameArray[imageIndexInFrame];
						
						// A frame is drawn from the atlas when it does not use the default mesh,
						// atlasing is active, the sprite supports it, and no debug texture is set.
						if (mainFrame.UseDefaultMesh == false && AtlasActivated && sbc.SupportsAtlassing && (sbc.DebugTextureFilename == null))
						{
							bIsAtlassed = true;
						}

						sbc.bIsAtlassedCurrentlyEnabled = bIsAtlassed;
						if (bIsAtlassed)
						{
							sbc.currentTextureId = mainFrame.Atlas_Image_Id;
						}
						else
						{
							// Without atlasing, a debug texture wins. A sprite already on the
							// frame's original image is left as is. Otherwise it switches to the
							// original image only when atlasing is off or unsupported.
							if(sbc.DebugTextureFilename != null)
							{
								sbc.currentTextureId = sbc.DebugTextureId;
							}
							else if(sbc.CurrentTextureName != null && sbc.CurrentTextureId == mainFrame.Original_Image_Id && sbc.CurrentTextureId != sbc.DebugTextureId) //original
							{
								// do nothing
							}
							else if(!AtlasActivated || !sbc.SupportsAtlassing) // originial is not set OR the right texture needs to be reload
							{
								sbc.currentTextureId = mainFrame.Original_Image_Id;
							}
						}
						
					}
					
					SpriteBaseUpdateBatchedSet.Add(sbc);
				}
			}

			SpriteBaseUpdateTextureSet.Clear();

			// Controllers refresh their sprite lists after texture ids are chosen and before
			// per-layer mesh objects are created.
			foreach(RootSpriteController rsc in cacheRootSpriteControllerSet)
			{
				rsc.UpdateSpriteBaseList();
			}

			RootSpriteControllerSet.Clear();

			// Creates any missing per-layer mesh objects before the mesh pass reads SpriteLayers.
			UpdateMeshCreationAndInvalidation();

			// note these loops are order important!
			for(int i = 0, numSpriteBase = cacheSpriteBaseUpdateMeshSet.Count ; i < numSpriteBase ; i++)
			{
				// Mesh pass. It rebuilds each sprite's target geometry in its GeometryCache.
				SpriteBaseComponent sbc = cacheSpriteBaseUpdateMeshSet[i];
				if(sbc != null)
				{
					if(sbc.Destroyed) continue ;

					GameObject gameObject = sbc.GameObject;
					GameObject gameObjectAttachmentObject = null;

					Color32 colorAO = (Color32.White.ToColor() * sbc.Opacity).ToColor32();
					Color32 colorA = (Color32.Black.ToColor() * sbc.Opacity).ToColor32();
					Quaternion rot = GetSpriteRotation45y();
					
					GeometryCache_cl gc = sbc.GeometryCache;

					//----------------
					// Set Mesh to cached

					Int32 imageIndexInFrame = -1 ;
					if(sbc is SpriteGenericComponent)
					{
						SpriteGenericComponent spriteSt = sbc as SpriteGenericComponent;
			
						if( sbc.Created && spriteSt.SpriteConfig != null && spriteSt.SpriteSetting != null)
						{
							imageIndexInFrame = spriteSt.SpriteSetting.GetCurrentFrameId() ;

							// An attachment object is used only when SpriteState and
							// AttachmentObject are both set.
							if(spriteSt.SpriteState != null && spriteSt.AttachmentObject != null)
							{
								gameObjectAttachmentObject = spriteSt.AttachmentObject;
							}
						}
					}

					bool bIsAtlassed = false;
					if(imageIndexInFrame != -1)
					{
						Frame2D mainFrame = FrameArray[imageIndexInFrame];

						// Uses the same atlas test as the texture pass, so the geometry source
						// matches the texture chosen there.
						if (mainFrame.UseDefaultMesh == false && AtlasActivated && sbc.SupportsAtlassing && (sbc.DebugTextureFilename == null))
						{
							bIsAtlassed = true;
						}

						// Use atlas if avalable
						if (bIsAtlassed)
						{
							// Atlassed frames take their precomputed VertexComputed geometry.
							// Everything else, including sprites with no frame, gets a quad from
							// UpdateTargetFromQuad.
							if( gc != null)
							gc.UpdateTargetFromDictionary(mainFrame.VertexComputed, rot, gameObject, gameObjectAttachmentObject, sbc);
						}
					}
					
					if(!bIsAtlassed)
					{
						if(gc != null)
						gc.UpdateTargetFromQuad(rot, gameObject, gameObjectAttachmentObject, sbc);
					}
						
					if(gc != null && sbc.GraphAccessId != -1 && sbc.Active)
					{
							
							OptimizedMeshComponent ometc = null;
							
							if(SpriteLayers[sbc.CurrentRenderLayer] != null)
							{
								ometc = SpriteLayers[sbc.CurrentRenderLayer].GetComponent<OptimizedMeshComponent>();
							}
							if(ometc != null)
							{
							}
					}

					SpriteBaseUpdateBatchedSet.Add(sbc);
				}
			}

			SpriteBaseUpdateMeshSet.Clear();

			// Position pass. The node footprint comes from the building object's Width and Depth
			// when both caches are set; otherwise the manager's own GameObject with a 1 by 1
			// footprint is used.
			foreach(SpriteRenderableComponent src in cacheSpriteRenderableUpdatePositionSet)
			{
				if(src.GraphAccessId > -1)
				{
					Single w = 1;
					Single d = 1;
					GameObject root = GameObject;

					if(src.BuildingObjectCache != null && src.BuildingComponentCache != null)
					{
						root = src.BuildingObjectCache;
						w = src.BuildingComponentCache.Width;
						d = src.BuildingComponentCache.Depth;
					}
					

					
					Dag.UpdateNode(src, new SpriteGraphNode_cl(root,w,d));
				}
			}

			SpriteRenderableUpdatePositionSet.Clear();
		}

		/// <summary>
		/// Uses the same footprint rule as the position pass. A RootSpriteController contributes
		/// each cached child sprite to SpriteBaseComponentInDag and the mesh queue; a lone
		/// SpriteBaseComponent contributes itself. The renderable is then queued for a position
		/// update.
		/// </summary>
		public void RegisterForDagRendering(SpriteRenderableComponent src)
		{
			Single w = 1;
			Single d = 1;
			GameObject root = GameObject;

			if(src.BuildingObjectCache != null && src.BuildingComponentCache != null)
			{
				root = src.BuildingObjectCache;
				w = src.BuildingComponentCache.Width;
				d = src.BuildingComponentCache.Depth;
			}
		
			Dag.Register(src, new SpriteGraphNode_cl(root,w,d));

			if(src is RootSpriteController) // this doesn't support the possibility of a root sprite controller that gets demoted to a sprite base component
			{
				RootSpriteController rsc = src as RootSpriteController;
				foreach(SpriteBaseComponent sbc in rsc.SpriteListCache)
				{
					SpriteBaseComponentInDag.Add(sbc);
					SpriteBaseUpdateMeshSet.Add(sbc);
				}
			}
			else if(src is SpriteBaseComponent)
			{
				SpriteBaseComponent sbc = src as SpriteBaseComponent;
				SpriteBaseComponentInDag.Add(sbc);
				SpriteBaseUpdateMeshSet.Add(sbc);
			}

			SpriteRenderableUpdatePositionSet.Add(src);
		}
		/// <summary>
		/// Unregisters the node, removes the renderable from SpriteBaseComponentInDag when it is
		/// itself a SpriteBaseComponent, and drops any pending position update.
		/// </summary>
		public void UnregisterForDagRendering(SpriteRenderableComponent src)
		{
			Dag.Unregister(src);

			if(src is SpriteBaseComponent)
			{
				SpriteBaseComponent sbc = src as SpriteBaseComponent;
				SpriteBaseComponentInDag.Remove(sbc);
			}

			SpriteRenderableUpdatePositionSet.Remove(src);
		}

		public void RegisterContainer(SpriteBaseComponent sbc)
		{
			Container.Register(sbc);
		}

		/// <summary>
		/// The forced removal runs first, while ContainerAccessId is still set and Container.GetT
		/// can still find the layout info. Unregistering from the container first would make
		/// UpdateBatchMesh skip the sprite.
		/// </summary>
		public void UnregisterContainer(SpriteBaseComponent sbc)
		{
			UpdateBatchMesh(sbc, true);
			SpriteBaseUpdateBatchedSet.Remove(sbc);

			SpriteRenderableUpdatePositionSet.Remove(sbc);

			Container.Unregister(sbc);
		}

		/// <summary>
		/// Flattens controllers into their cached children and keeps only sprites on the AlphaBlend
		/// layer, preserving input order.
		/// </summary>
		public List<SpriteBaseComponent>  BuildSpriteBaseComponentListFromSpriteRenderableComponentList(List<SpriteRenderableComponent> spriteRenderableComponentList)
		{
			List <SpriteBaseComponent> ret = new List<SpriteBaseComponent>();

			foreach(SpriteRenderableComponent src in spriteRenderableComponentList)
			{
				if(src is RootSpriteController)
				{
					RootSpriteController rsc = src as RootSpriteController;
					foreach(SpriteBaseComponent sbc in rsc.SpriteListCache)
					{
						if(sbc.CurrentRenderLayer == SpriteBaseComponent.SpriteRenderLayer.AlphaBlend)
						{
							ret.Add(sbc);
						}
					}
				}
				else if(src is SpriteBaseComponent)
				{
					SpriteBaseComponent sbc = src as SpriteBaseComponent;
					if(sbc.CurrentRenderLayer == SpriteBaseComponent.SpriteRenderLayer.AlphaBlend)
					{
						ret.Add(sbc);
					}
				}
			}
			return ret;
		}

		private void UpdateMesh(CameraComponent camera)
        {
			UpdateMeshImpl(camera);
		}

		/// <summary>
		/// Runs only when the DAG has nodes. For each existing layer mesh it resets the tag list,
		/// and clears its parts and geometry cache when invalidate-all was flagged by creation or
		/// by last frame's high-watermark check.
		/// </summary>
		void UpdateMeshInvalidationCheckAndExecute()
		{

			if(Dag.KeyCache.Length > 0)
			{
				Dictionary<SpriteBaseComponent.SpriteRenderLayer, int> numSpriteRenderLayerContainer = new Dictionary<SpriteBaseComponent.SpriteRenderLayer, int>();
				foreach(SpriteBaseComponent.SpriteRenderLayer spriteRenderLayer in Enum.GetValues(typeof(SpriteBaseComponent.SpriteRenderLayer)) )
				{
					OptimizedMeshComponent omc0 = null;
					if(SpriteLayers[spriteRenderLayer] != null)
					{
						omc0 = SpriteLayers[spriteRenderLayer].GetComponent<OptimizedMeshComponent>();
						omc0.ResetTagList();

						
						if(omc0.IsInvalidateAllParts())
						{
							omc0.ClearPartsAndGeometryCache();
						}
					}

					numSpriteRenderLayerContainer[spriteRenderLayer] = 0;
				}
			}
		}

		/// <summary>
		/// For each live sprite in SpriteBaseComponentInDag, creates that layer's
		/// LayeredDag__&lt;layer&gt; object and OptimizedMeshComponent if missing. The new mesh
		/// starts flagged invalidate-all. When a layer mesh is so flagged, each of its sprites
		/// invalidates its geometry cache part so it is rebuilt into the cleared mesh.
		/// </summary>
		void UpdateMeshCreationAndInvalidation()
		{
			for(int i = 0, c = SpriteBaseComponentInDag.Count ; i < c ; i++)
			{
				SpriteBaseComponent sbc = SpriteBaseComponentInDag[i];
				
				if(sbc != null)
				{
					if(!sbc.Destroyed)
					{
						
						OptimizedMeshComponent ometc = null;

						if(SpriteLayers[sbc.CurrentRenderLayer] == null)
						{
							String s = sbc.CurrentRenderLayer.ToString();

							String name = "LayeredDag"+"__"+s ;

							SpriteLayers[sbc.CurrentRenderLayer] 	= DagGameObject.AddGameObject(null, name);
							SpriteLayers[sbc.CurrentRenderLayer].CanSave = false;
							// The layer object's RenderLayers string comes from the RenderLayer of
							// whichever sprite first created that layer.
							SpriteLayers[sbc.CurrentRenderLayer].RenderLayers = sbc.RenderLayer.ToInt() + ""; 

							ometc = SpriteLayers[sbc.CurrentRenderLayer].AddComponent<OptimizedMeshComponent>();
							ometc.ResetTagList();
							ometc.InvalidateAllParts();
							ometc.AllowImplicitBoundingBoxUpdate = false;
							ometc.Enabled = true;
							ometc.SetAutomaticCulling(glitch.scene.E_CULLING_TYPE.EAC_FRUSTUM_BOX);
						}
						else
						{
							ometc = SpriteLayers[sbc.CurrentRenderLayer].GetComponent<OptimizedMeshComponent>();
						}

						if(ometc.IsInvalidateAllParts())
						{
							GeometryCache_cl gc = sbc.GeometryCache;
							if(gc != null)
							gc.InvalidatePart();
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs after drawing. It validates parts and tallies tags per layer mesh, and flags
		/// invalidate-all when IsHighWatermark reports true; UpdateMeshInvalidationCheckAndExecute
		/// then clears that mesh at the next flush.
		/// </summary>
		void UpdateMeshInvalidationHighWatermark()
		{
			if(SpriteLayers.Count > 0)
			{
				foreach(SpriteBaseComponent.SpriteRenderLayer spriteRenderLayer in Enum.GetValues(typeof(SpriteBaseComponent.SpriteRenderLayer)) )
				{
					OptimizedMeshComponent omc0 = null;
					if(SpriteLayers[spriteRenderLayer] != null)
					{
						omc0 = SpriteLayers[spriteRenderLayer].GetComponent<OptimizedMeshComponent>();

						omc0.ValidateAllParts();
						omc0.TallyTag();

						if(omc0.IsHighWatermark()) // invalidate all once any tag exceeds the high watermark threshold, this is probably too "all or nothing"
						{
							omc0.InvalidateAllParts();
						}
					}
				}
			}
		}

		/// <summary>
		/// Culls and orders DAG renderables, uploads batched cells, registers enabled cells for the
		/// solid pass, and renders the cached transparent list. The camera is dereferenced
		/// directly; OnRender passes one it has already checked.
		/// </summary>
		private void UpdateMeshImpl(CameraComponent camera)
		{
			
			(camera as CameraComponent)?.World.SetupCamera();

			if(Dag.KeyCache.Length > 0)
			{
				// 0.5 * sqrt(2), about 0.7071, scales each renderable's TileRadius. The culling
				// half-size is AspectRatio * Magnification * 2; for example, aspect 1.5 and
				// magnification 10 give 30.
				float magicNumber = (float)(0.5*Math.Sqrt(2));
				float radius = camera.AspectRatio*camera.Magnification * 2;
			
				Quaternion r = GetSpriteFaceCameraRotation();

				Vector3 n = new Vector3(0,0,1);

				Vector3 k = r*n;

				Vector3 p = -k.GetNormalized();
				
				Vector3 o = camera.GameObject.WorldPosition;
				
				// Intersects the ray from camera position o along p with the plane Y = 0. For
				// example, o.Y = 10 and p.Y = -0.5 give t = -20, so i = o + 20p, whose Y is 10 -
				// 10 = 0.
				float t = (o.Y)/(p.Y);
				
				Vector3 i = o - p*t;

				//-----------------------------------
				// Culling

				List<SpriteRenderableComponent> cacheSpriteRenderableList  = Dag.KeyCache.ToList();
				// Keeps active renderables whose offset from the ground point i passes
				// IsFastCulled, padded by TileRadius * 0.7071.
				List<SpriteRenderableComponent> cacheSpriteRenderableFilterList =cacheSpriteRenderableList.Where(x=>(x.Active && !IsFastCulled(radius, x.GameObject.WorldPosition - i,x.TileRadius*magicNumber))).ToList();; 
				
				List<SpriteRenderableComponent> cacheSortedList = null;
				if(UseDagSorting)
				{
					cacheSortedList = Dag.ComputedSortedList(cacheSpriteRenderableFilterList);
				}
				else
				{
					// Without DAG sorting, the culled list is not used. All active renderables are
					// ordered nearest-first by distance to o.
					cacheSortedList = base.World.EnumerateActiveComponents<SpriteRenderableComponent>().OrderBy(x => x.GameObject.WorldPosition.Distance( o )).ToList();
				}

				SpriteBaseComponentFromDagListCache = BuildSpriteBaseComponentListFromSpriteRenderableComponentList(cacheSortedList);
			}


			//--------------------------------------------
			// Calaculate & Update batched mesh
			UpdateBatchedMeshList();


			// drawCallCount is passed as layerId with an increment of -1, so the counter drops by
			// one per drawn sprite.
			int drawCallCount = 0;

			// A cell is registered for the solid pass only when the grid object, EnableRender, the
			// layer object, its mesh component and the cell are all active or enabled, and the
			// mesh has at least one part. It is registered with its descriptor's material_layer.
			if (GridGameObject.Active )
			{
				if(EnableRender)
				{
					//---------------------------
					// First batching

					for (int i = 0, g = BatchingRenderLayerList.Length ; i< g ; i++)
					{
						if( GridGameLayerObjectList[i].Active )
						{
						Dictionary<Int32, GridBatchingCellData> di = BatchingRenderLayerList[i];

						foreach (KeyValuePair<Int32, GridBatchingCellData> entry in di)
						{
							if((entry.Value.BatchedMeshComponent as MeshComponent).Active && entry.Value.Enabled && entry.Value.BatchedMeshComponent.GetPartCount() > 0)
							{
								Int32 key = (Int32)BatchRenderLayerArray[i];
								BatchRenderDescriptor_cl value = BatchRenderDescriptorArray[key];
								Int32 layer = value.material_layer;
								
								(entry.Value.BatchedMeshComponent as MeshComponent).RegisterForRendering(0, entry.Value.BatchedMaterial.Handle, SceneNodeComponent.RenderPass.Solid, new Vector3(), layer);

							}
						}
						}
					}
				}
			}

			// Clearing the cache keeps a later frame with an empty DAG from drawing a stale list.
			if(SpriteBaseComponentFromDagListCache != null)
			{
				//-------------------------------------
				// Second sprite group (non-batched)
				RenderSpriteBaseComponentList(SpriteBaseComponentFromDagListCache, SceneNodeComponent.RenderPass.Transparent, ref drawCallCount, -1 );
				SpriteBaseComponentFromDagListCache = null;
			}

			UpdateMeshInvalidationHighWatermark();

		}

	/// <summary>
	/// For every non-null, non-destroyed sprite, layerId advances by layerInc. For example, three
	/// sprites with layerInc -1 take layerId from 0 to -3.
	/// </summary>
	public	void RenderSpriteBaseComponentList(List<SpriteBaseComponent> sbcl, SceneNodeComponent.RenderPass rp, ref Int32 layerId, Int32 layerInc)
		{

			for(int i = 0, c = sbcl.Count ; i < c ; i++)
			{
				SpriteBaseComponent sbc = sbcl[i];

				if(sbc != null)
				{
					if(!sbc.Destroyed)
					{

					layerId += layerInc;
					int layerIdCache = layerId;
					
					GameObject gameObject = sbc.GameObject;

					OptimizedMeshComponent ometc = null;
					if(SpriteLayers[sbc.CurrentRenderLayer] != null)
					{
						ometc = SpriteLayers[sbc.CurrentRenderLayer].GetComponent<OptimizedMeshComponent>();
					}
					
					GeometryCache_cl gc = sbc.GeometryCache;
					
					if(ometc != null && ometc.Active )
					if(gc != null)
					if(gc.TriangleCount  > 0)
					if(gc.PartId > -1)
					{

					}
          else {
          }

					}


				}
			}
		}

	public	Animation2DSet CreateAnimationSetFromEntry(AnimationSetEntry ase)
		{
			return new Animation2DSet(ase);
		}

		//--------------------------
		// Registration system
		public void RegisterSpriteBaseComponent(SpriteBaseComponent sbc)
		{
			// Does nothing for a sprite that already has an id. Freed ids come back last-in
			// first-out: if ids 1 and then 3 were freed, the next sprite gets 3.
			if(sbc.RegistrationAccessId == -1)
			{
				if(m_cUnregisteredSpriteBaseComponentRegistrationIdList.Count() > 0)
				{
					sbc.RegistrationAccessId = m_cUnregisteredSpriteBaseComponentRegistrationIdList.Pop();

					m_cSpriteBaseComponentRegistrationList[sbc.RegistrationAccessId] = sbc;
				}
				else
				{
					sbc.RegistrationAccessId = m_cSpriteBaseComponentRegistrationList.Count;

					m_cSpriteBaseComponentRegistrationList.Add(sbc);
				}

				if(MainLoop.IsEditor)
				{
					SpriteRenderableEditorUpdateSet.Add(sbc);
				}
			}
		}
		/// <summary>
		/// Nulls the entry instead of removing it, so the ids of other sprites, and the Dynamic
		/// addresses that store them, stay valid.
		/// </summary>
		public void UnregisterSpriteBaseComponent(SpriteBaseComponent sbc)
		{
			if(sbc.RegistrationAccessId > -1)
			{
				m_cSpriteBaseComponentRegistrationList[sbc.RegistrationAccessId] = null;
				m_cUnregisteredSpriteBaseComponentRegistrationIdList.Push(sbc.RegistrationAccessId);
				
				sbc.RegistrationAccessId = -1;

				if(MainLoop.IsEditor)
				{
					SpriteRenderableEditorUpdateSet.Remove(sbc);
				}
			}
		}

		/// <summary>
		/// Resets each live sprite's id to -1, then empties the list and the free stack, so the
		/// next registrations start from id 0. Position, batched and texture requests are dropped
		/// too.
		/// </summary>
		public void UnregisterAllSpriteBaseComponent()
		{
			for(int i = 0, c =  m_cSpriteBaseComponentRegistrationList.Count ; i < c ; i++)
			{
				SpriteBaseComponent sbc = m_cSpriteBaseComponentRegistrationList[i];
				
				if(sbc != null && sbc.RegistrationAccessId > -1)
				{
					sbc.RegistrationAccessId = -1;
				}
			}

			if(MainLoop.IsEditor)
			{
				SpriteRenderableEditorUpdateSet.Clear();
			}

			SpriteRenderableUpdatePositionSet.Clear();
			SpriteBaseUpdateBatchedSet.Clear();
			SpriteBaseUpdateTextureSet.Clear();

			m_cSpriteBaseComponentRegistrationList.Clear();
			m_cUnregisteredSpriteBaseComponentRegistrationIdList.Clear();

		}

		//==========================
		// Batching..
		public void UpdateBatchedMeshList()
		{
			// Dynamic sprites are transferred first, then static data, and only then are the dirty
			// cells uploaded. This way each cell is uploaded once per frame, however many slots
			// changed.
			List<SpriteBaseComponent> list = SpriteBaseUpdateBatchedSet.ToList();
			for (int i = 0, j = list.Count ; i < j ; i++)
			{
				UpdateBatchMesh(list[i]);
  			}

			SpriteBaseUpdateBatchedSet.Clear();

			//--------------------------------------
			// Update static geo
			List<SpriteOfflineStaticBatchingManager.BatchedData> BatchedDataUpdateBatchedList = BatchedDataUpdateBatchedSet.ToList();
			for (int i = 0, j = BatchedDataUpdateBatchedList.Count ; i < j ; i++)
			{
				UpdateBatchMesh(BatchedDataUpdateBatchedList[i]);
  			}

			BatchedDataUpdateBatchedSet.Clear();

			List<GridBatchingCellData> gbcdList = GridBatchingCellDataUpdateSet.ToList();
			for (int i = 0, j = gbcdList.Count ; i < j ; i++)
			{
				GridBatchingCellData gbcd = gbcdList[i];
				UpdatePart(gbcd);
  			}

			GridBatchingCellDataUpdateSet.Clear();
		}

		/// <summary>
		/// Writes into srcBVL and srcBIL and reads from dstBVL and dstBIL. It fills srcVertexCount
		/// vertices at srcVertexId, copying the first dstVertexCount from the input and padding the
		/// rest with the filler vertex. Copied indices are rebased by srcVertexId, and padding
		/// indices name the slot's last vertex. Input beyond the slot size is ignored, and rebased
		/// indices are cast to UInt16.
		/// </summary>
		public void TransferData(DynamicList<Vertex> srcBVL, DynamicList<UInt16> srcBIL, Int32 srcVertexId, Int32 srcIndexId, Int32 srcVertexCount, Int32 srcIndexCount, Vertex[] dstBVL, UInt16[] dstBIL, Int32 dstVertexId, Int32 dstIndexId, Int32 dstVertexCount, Int32 dstIndexCount)
		{
			int numSrcVertexCount = srcVertexCount;
			for(int i = 0 ; i < numSrcVertexCount; i++)
			{
				if(i < dstVertexCount)
				{
					// For example, slot base 20 with 10-vertex slots and a 4-vertex input:
					// vertices 20 to 23 are copied and 24 to 29 become filler.
					srcBVL[i + srcVertexId] = dstBVL[i + dstVertexId];
				}
				else
				{
					srcBVL[i + srcVertexId] = BatchDescriptor_cl.CollapsedSpriteVertex;
				}
			}

			int numSrcIndexCount = srcIndexCount;
			for(int i = 0 ; i < numSrcIndexCount; i++)
			{
				if(i < dstIndexCount)
				{
					// Continuing the example, 6 input indices become input + 20, and the remaining
					// 18 of the 24 slot indices are all 29, giving degenerate triangles.
					srcBIL[i + srcIndexId] = (ushort) (dstBIL[i + dstIndexId] + srcVertexId);
				}
				else
				{
					srcBIL[i + srcIndexId] = (ushort) (srcVertexCount-1 + srcVertexId);
				}
			}
		}

		/// <summary>
		/// Overwrites the whole slot with filler (null input, zero counts), records its offsets as
		/// dirty, and queues the cell for upload.
		/// </summary>
		public void TransferInvalidData(GridBatchingCellData gbcd, SpriteLayoutInfo_cl sgn)
		{
			BatchRenderDescriptor_cl brd = BatchRenderDescriptorArray[sgn.RenderLayerId];
			BatchDescriptor_cl bd = BatchDescriptorArray[(Int32)brd.batch_descriptor];

			TransferData(gbcd.BatchedVertexList, gbcd.BatchedIndexList, sgn.VertexId, sgn.IndexId, bd.NUM_VERTEX_PER_SPRITE_MESH, bd.NUM_INDEX_PER_SPRITE_MESH, null,null, 0, 0, 0, 0);

			GridBatchingCellDataUpdateSet.Add(gbcd);
			gbcd.DirtyVertexOffsetList.Add(sgn.VertexId);
			gbcd.DirtyIndexOffsetList.Add(sgn.IndexId);
		}

		/// <summary>
		/// Copies the sprite's target geometry into its slot. The slot size comes from the
		/// descriptor of the layer stored in sgn.
		/// </summary>
		public void TransferValidData(GridBatchingCellData gbcd, SpriteLayoutInfo_cl sgn, SpriteBaseComponent sbc)
		{
			BatchRenderDescriptor_cl brd = BatchRenderDescriptorArray[sgn.RenderLayerId];
			BatchDescriptor_cl bd = BatchDescriptorArray[(Int32)brd.batch_descriptor];

			DynamicList<Vertex> bvl = gbcd.BatchedVertexList;
			DynamicList<UInt16> bil = gbcd.BatchedIndexList;

			Vertex[] vertexArray = sbc.GeometryCache.TargetVertexArray;
			UInt16[] indexArray = sbc.GeometryCache.TargetIndexArray;

			TransferData(bvl, bil, sgn.VertexId, sgn.IndexId, bd.NUM_VERTEX_PER_SPRITE_MESH, bd.NUM_INDEX_PER_SPRITE_MESH, vertexArray, indexArray, 0, 0, vertexArray.Length, indexArray.Length);
			
			GridBatchingCellDataUpdateSet.Add(gbcd);
			gbcd.DirtyVertexOffsetList.Add(sgn.VertexId);
			gbcd.DirtyIndexOffsetList.Add(sgn.IndexId);
		}

	/// <summary>
	/// Returns null when the sprite is not in the container.
	/// </summary>
	public	SpriteLayoutInfo_cl GetSpriteLayoutInfo(SpriteBaseComponent sbc)
		{
			if(sbc.ContainerAccessId != -1)
			{
				return (SpriteLayoutInfo_cl) Container.GetT(sbc);
			}
			else {

			return null;
			}
		}

	/// <summary>
	/// Works as a remove-then-add command. A new texture id, a new batching layer or
	/// BatchingForceUpdateAll requests both steps; forceRemove requests removal only. With no
	/// command pending, the forced-update flags recopy the geometry into the existing slot.
	/// </summary>
	public	void UpdateBatchMesh(SpriteBaseComponent sbc, SpriteLayoutInfo_cl sli, Boolean forceRemove = false)
		{
			SpriteLayoutInfo_cl sgn = sli;
			Int32 newTextureId = sbc.CurrentTextureId;

			if(sgn.TextureId != newTextureId || sgn.RenderLayerId != sbc.CurrentBatchingRenderLayerIndex || sbc.BatchingForceUpdateAll == true)
			{
				sgn.NeedRemove = true;
				sgn.NeedAdd = true;
				sbc.BatchingForceUpdateAll = false ; // do this here because HasChanged can be reset after partial update
			}

			if(forceRemove)
			{
				sgn.NeedRemove = true;
				sgn.NeedAdd = false;
			}

			//-------------------------------------
			// Command pattern for removal
			if(sgn.NeedRemove)
			if(sgn.TextureId != -1)
			if(sgn.VertexId != -1)
			if(sgn.RenderLayerId != -1)
			{
				// Removal runs only when the sprite holds a texture, slot and layer. It compacts
				// the cell, clears the freed slot, retires the cell when empty, releases the atlas
				// texture and resets the ids.
				sgn.NeedRemove = false;

				Dictionary<Int32, GridBatchingCellData> di = BatchingRenderLayerList[sgn.RenderLayerId];
				GridBatchingCellData gbcd = di[sgn.TextureId];

				Int32 pseudoCurrentRegistrationId = sgn.RegistrationId;

				Int32 count = gbcd.BatchedRegistrationDispenser.Count;
				// Picks the slot to move: (top of the free stack, or the slot count when none is
				// free) minus 1. For example, with 6 slots, none free, removing slot 2: slot 5's
				// owner moves into slot 2, and the removed sprite takes over slot 5, at vertex 50
				// and index 120 with 10-vertex slots.
				Int32 activeRegistration = (count == 0 ? gbcd.BatchedRegistrationInfoList.Count  : gbcd.BatchedRegistrationDispenser.Peek()) - 1;
				if(activeRegistration != sgn.RegistrationId)
				if(activeRegistration != -1)
				{

					// If that slot is itself free (Invalid), nothing is moved and the removed
					// sprite keeps its own slot.
					GridBatchingCellData.RegistrationInfo_st ri = gbcd.BatchedRegistrationInfoList[activeRegistration];
					switch(ri.RegistrationType)
					{
					case GridBatchingCellData.RegistrationInfo_st.RegistrationType_en.Dynamic:
					{
						SpriteBaseComponent sbc0 = m_cSpriteBaseComponentRegistrationList[ri.Address0];

						SpriteLayoutInfo_cl sli0 = GetSpriteLayoutInfo(sbc0);

						Int32 registrationId_cache = sli0.RegistrationId;
						Int32 vertexId_cache = sli0.VertexId;
						Int32 indexId_cache = sli0.IndexId;

						sli0.RegistrationId = pseudoCurrentRegistrationId;
						sli0.VertexId = sgn.VertexId;
						sli0.IndexId = sgn.IndexId;

						// transfer data to the spot being removed
						TransferValidData(gbcd, sli0, sbc0);

						gbcd.BatchedRegistrationInfoList[pseudoCurrentRegistrationId] = new GridBatchingCellData.RegistrationInfo_st
						{
							Address0 = sbc0.RegistrationAccessId,
							Address1 = -1,
							Address2 = -1,
							RegistrationType = GridBatchingCellData.RegistrationInfo_st.RegistrationType_en.Dynamic,
						};

						pseudoCurrentRegistrationId = registrationId_cache;
						sgn.RegistrationId = pseudoCurrentRegistrationId;
						sgn.VertexId = vertexId_cache;
						sgn.IndexId = indexId_cache;
						
						break;
					}
					case GridBatchingCellData.RegistrationInfo_st.RegistrationType_en.Static:
					{
						// Address2 indexes the entry within that RenderData's parallel id lists.
						Int32 i = ri.Address2;

						SpriteOfflineStaticBatchingManager.BatchedData bd = BatchedDataList[ri.Address0];
						SpriteOfflineStaticBatchingManager.RenderData rd = bd.RenderDataArray[ri.Address1];


						Int32 registrationId_cache = rd.RegistratonIdList[i];
						Int32 vertexId_cache = rd.VertexIdList[i];
						Int32 indexId_cache = rd.IndexIdList[i];

						rd.RegistratonIdList[i] = pseudoCurrentRegistrationId;
						rd.VertexIdList[i] = sgn.VertexId;
						rd.IndexIdList[i] = sgn.IndexId;

						// transfer data to the spot being removed
						TransferValidData(gbcd, rd, i);

						gbcd.BatchedRegistrationInfoList[pseudoCurrentRegistrationId] = new GridBatchingCellData.RegistrationInfo_st
						{
							Address0 = ri.Address0,
							Address1 = ri.Address1,
							Address2 = ri.Address2,
							RegistrationType = GridBatchingCellData.RegistrationInfo_st.RegistrationType_en.Static,
						};

						pseudoCurrentRegistrationId = registrationId_cache;
						sgn.RegistrationId = pseudoCurrentRegistrationId;
						sgn.VertexId = vertexId_cache;
						sgn.IndexId = indexId_cache;

						break;
					}
					case GridBatchingCellData.RegistrationInfo_st.RegistrationType_en.Invalid:
						break;
					}
				}

				// Clears whichever slot the removed sprite holds after the swap, then marks it
				// free.
				TransferInvalidData(gbcd, sgn);

 				gbcd.BatchedRegistrationInfoList[pseudoCurrentRegistrationId] = GridBatchingCellData.RegistrationInfo_st.NOT_INITIALIZED;
				gbcd.BatchedRegistrationDispenser.Push(pseudoCurrentRegistrationId);
				// All slots are free, so the cell is retired: either parked for reuse with its
				// mesh disabled, or disposed when reuse is off.
				if(gbcd.BatchedRegistrationDispenser.Count == gbcd.BatchedRegistrationInfoList.Count)
				{
					if(ENABLE_GBCD_DISPENSER)
					{
						BatchingCellDataDispenser[sgn.RenderLayerId].Push(gbcd);
						gbcd.BatchedMeshComponent.Enabled = false;
					}
					else
					{
						gbcd.BatchedMeshComponent.ClearParts();
						GridGameLayerObjectList[sgn.RenderLayerId].RemoveComponent(gbcd.BatchedMeshComponent);
						gbcd.BatchedMeshComponent.Dispose();
						
						gbcd.BatchedMeshComponent = null;
						gbcd.BatchedMeshPartVertexNum = 0;
					}

          var param = gbcd.BatchedMaterial.GetParameter("DiffuseSampler");
          if (param == null)
          {
          }
          else {
          param.SetValueTexture(IntPtr.Zero);
          }
					gbcd.Enabled = false;
					
					// Removing the cell from the dictionary means the next add for this texture on
					// this layer reuses a parked cell or creates a new one.
					di.Remove(sgn.TextureId);
				}

				gbcd.BatchedVertexListDirty = true;
				gbcd.BatchedIndexListDirty = true;

				Int32 outId = sgn.TextureId;
				AtlasTextureManager.Unregister(sgn.TextureId, ref outId);
				sgn.TextureId = outId;

				// All ids go back to -1 so the addition block's preconditions can hold.
				sgn.RegistrationId = -1;
				sgn.TextureId = -1;
				sgn.VertexId = -1;
				sgn.IndexId = -1;
				sgn.RenderLayerId = -1;
			}


			//------------------
			// Kick off next update cycle.
			sgn.NeedRemove = false;


			//-------------------------------------
			// Command pattern for addition
			if(sgn.NeedAdd)
			if(sgn.TextureId == -1)
			if(sgn.VertexId == -1)
			if(sgn.RenderLayerId == -1)
			if(sbc.CurrentTextureId != -1)
			if(sbc.CurrentBatchingRenderLayerIndex != -1)
			{
				// Addition needs the slot ids cleared and the sprite to have both a texture id and
				// a batching layer index.
				sgn.RenderLayerId = sbc.CurrentBatchingRenderLayerIndex;

		
				BatchRenderDescriptor_cl brd = BatchRenderDescriptorArray[sgn.RenderLayerId];
				BatchDescriptor_cl bd = BatchDescriptorArray[(Int32)brd.batch_descriptor];


				Dictionary<Int32, GridBatchingCellData> di = BatchingRenderLayerList[sbc.CurrentBatchingRenderLayerIndex];
				GridBatchingCellData gbcd = null;

				Int32 outId = sgn.TextureId;
				// The atlas manager turns the sprite's texture id into the id that keys cells and
				// that GetTexture accepts.
				AtlasTextureManager.Register(newTextureId, ref outId);
				sgn.TextureId = outId;

				if(!di.ContainsKey(sgn.TextureId))
				{
					// Cells on the AlwaysOnTop layer get depth test and depth write turned off on
					// their material.
					Boolean bCutout_AlwaysOnTop = (sgn.RenderLayerId == BatchRenderLayerEnumToIndex[BatchRenderLayer_e.Geometry_Cutout_AlwaysOnTop_X_AlphaBlend]);
					Material mat =null;
					// A reused cell has its lists and free stack emptied and is marked for a full
					// refresh. It keeps its mesh component, material and BD.
					if(ENABLE_GBCD_DISPENSER && BatchingCellDataDispenser[sbc.CurrentBatchingRenderLayerIndex].Count() > 0)
					{

						di[sgn.TextureId] = BatchingCellDataDispenser[sbc.CurrentBatchingRenderLayerIndex].Pop();

						gbcd = di[sgn.TextureId];

						gbcd.BatchedRegistrationInfoList.Clear();
						gbcd.BatchedVertexList.Clear();
						gbcd.BatchedIndexList.Clear();
						gbcd.BatchedRegistrationDispenser.Clear();
						gbcd.DirtyVertexOffsetList.Clear();
						gbcd.DirtyIndexOffsetList.Clear();

						gbcd.BatchedVertexListDirty = true;
						gbcd.BatchedIndexListDirty = true;
						
						gbcd.RefreshAll = true;

						mat = gbcd.BatchedMaterial;

					}
					else
					{
						di[sgn.TextureId] = new GridBatchingCellData();
		
						gbcd = di[sgn.TextureId];

						gbcd.BD = bd;

						gbcd.BatchedMeshComponent = GridGameLayerObjectList[sbc.CurrentBatchingRenderLayerIndex].AddComponent<MeshComponent>();
						gbcd.BatchedMeshComponent.AllowImplicitBoundingBoxUpdate = false;
						gbcd.BatchedMeshComponent.SetAutomaticCulling(glitch.scene.E_CULLING_TYPE.EAC_FRUSTUM_BOX);

						// Lists are pre-sized for 16 slots, for example 160 vertices and 384
						// indices with 10-vertex slots.
						gbcd.BatchedRegistrationInfoList = new DynamicList<GridBatchingCellData.RegistrationInfo_st>(16,16, GridBatchingCellData.RegistrationInfo_st.NOT_INITIALIZED);
						gbcd.BatchedVertexList = new DynamicList<Vertex>(bd.NUM_VERTEX_PER_SPRITE_MESH * 16,bd.NUM_VERTEX_PER_SPRITE_MESH*16);
						gbcd.BatchedIndexList = new DynamicList<UInt16>(bd.NUM_INDEX_PER_SPRITE_MESH * 16,bd.NUM_INDEX_PER_SPRITE_MESH*16);
						gbcd.BatchedRegistrationDispenser = new Stack<Int32>();
						gbcd.DirtyVertexOffsetList = new List<Int32>();
						gbcd.DirtyIndexOffsetList = new List<Int32>();
						gbcd.BatchedMeshPartVertexNum = 0;
						gbcd.BatchedVertexListDirty = true;
						gbcd.BatchedIndexListDirty = true;

						gbcd.RefreshAll = true;
					
						defaultMat.Add(Material.FromFile("Shaders/simple.bdae", ""));
						mat = defaultMat.Last();
						gbcd.BatchedMaterial = mat;
					}

					BatchRenderDescriptor_cl rd = BatchRenderDescriptorArray[sbc.CurrentBatchingRenderLayerIndex];

					// The technique and texture are rebound each time a cell is given a texture,
					// since a reused cell may come from a different texture.
					mat.CurrentTechnique = rd.material_technique;
					if(bCutout_AlwaysOnTop)
					{
						mat.DepthTestEnabled = false;
						mat.DepthWriteEnabled = false;
					}
					
					Texture texture = AtlasTextureManager.GetTexture(sgn.TextureId);

          var param02 = mat.GetParameter("DiffuseSampler");
          if (param02 == null)
          {
          }
          else {
					param02.SetValue(texture);
          }

					// Index 4 is Geometry_Cutout_X_AlphaTest_ColorMap, whose material also samples
					// TexColorMap.
					if(sbc.CurrentBatchingRenderLayerIndex == 4)
					{
						var param03 = mat.GetParameter("ColorMapSampler");
          if (param03 == null)
          {
          }
          else {
						param03.SetValue(TexColorMap);
          }
					}

					di[sgn.TextureId].BatchedMeshComponent.Name = texture.SourceFileName;
					di[sgn.TextureId].BatchedMeshComponent.Enabled = true;
					di[sgn.TextureId].Enabled = true;
				}
				else
				{
					gbcd = di[sgn.TextureId];
				}

				DynamicList<Vertex> bvl = gbcd.BatchedVertexList;
				DynamicList<UInt16> bil = gbcd.BatchedIndexList;

				// A reused id gives offsets id*NV and id*NI; for example, id 3 gives vertex 30 and
				// index 72 with 10-vertex slots. Otherwise a filler slot is appended at the end of
				// the lists.
				if(gbcd.BatchedRegistrationDispenser.Count > 0)
				{	
					sgn.RegistrationId = gbcd.BatchedRegistrationDispenser.Pop();
					sgn.VertexId = sgn.RegistrationId * gbcd.BD.NUM_VERTEX_PER_SPRITE_MESH;
					sgn.IndexId = sgn.RegistrationId * gbcd.BD.NUM_INDEX_PER_SPRITE_MESH;
				}
				else
				{
					sgn.RegistrationId = gbcd.BatchedRegistrationInfoList.Count ;
					gbcd.BatchedRegistrationInfoList.Add(GridBatchingCellData.RegistrationInfo_st.NOT_INITIALIZED);

					sgn.VertexId = bvl.Count;
					bvl.AddRange(bd.CollapsedSpriteVertexList);
					gbcd.BatchedVertexListDirty = true;

					sgn.IndexId = bil.Count;
					bil.AddRange(bd.DefaultSpriteIndexList);
					gbcd.BatchedIndexListDirty = true;
				}
			
				// Records the sprite's registration id as the slot's owner, so compaction can find
				// and move it later.
				gbcd.BatchedRegistrationInfoList[sgn.RegistrationId] = new GridBatchingCellData.RegistrationInfo_st
				{
					Address0 = sbc.RegistrationAccessId,
					Address1 = -1,
					Address2 = -1,

					RegistrationType = GridBatchingCellData.RegistrationInfo_st.RegistrationType_en.Dynamic,
				};

				TransferValidData(gbcd, sgn, sbc);
			
				sgn.NeedAdd = false;

				sbc.BatchingForceUpdateOnly = false ; // because NeedAdd will force an addition to be made always
			}
			else if((sbc.BatchingForceUpdateOnly == true || sbc.BatchingForceUpdateAll == true)
			&& sgn.TextureId != -1
			&& sgn.VertexId != -1
			&& sgn.RenderLayerId != -1
			)
			{
				// because HasChanged gets reset the NeedRempove/Add section, we need to handle the "no command issued from point below" case here
				
				BatchRenderDescriptor_cl brd = BatchRenderDescriptorArray[sgn.RenderLayerId];
				// In-place refresh of an existing slot. The cell is looked up with the sprite's
				// current texture id and batching layer.
				BatchDescriptor_cl bd = BatchDescriptorArray[(Int32)brd.batch_descriptor];

				Dictionary<Int32, GridBatchingCellData> di = BatchingRenderLayerList[sbc.CurrentBatchingRenderLayerIndex];
				GridBatchingCellData gbcd = di[newTextureId];
	
 				TransferValidData(gbcd, sgn, sbc);

				sbc.BatchingForceUpdateOnly = false;
			}
		}

	/// <summary>
	/// Skips destroyed sprites and sprites not in the container. Otherwise it runs the command
	/// logic with the sprite's ContainerInfo_cl.
	/// </summary>
	public	void UpdateBatchMesh(SpriteBaseComponent sbc, Boolean forceRemove = false)
		{
			if(sbc.Destroyed) 
			{
				return ;
			}

			if(sbc.ContainerAccessId != -1)
			{
				ContainerInfo_cl containerInfo = (ContainerInfo_cl) Container.GetT(sbc);

				UpdateBatchMesh(sbc, containerInfo, forceRemove);
			}
		}
		
		/// <summary>
		/// Keeps the mesh part's capacity in step with the CPU lists, refreshes the primitive
		/// count, and uploads either everything or only the dirty slots.
		/// </summary>
		private void UpdatePart(GridBatchingCellData gbcd)
		{
			BatchDescriptor_cl bd = gbcd.BD;
			int BatchLength = 8;
			int ResizeMinimum = 2;

			int cachedArraySize = gbcd.BatchedMeshPartVertexNum;
			bool forceFlush = gbcd.RefreshAll;

			if(cachedArraySize < gbcd.BatchedVertexList.Count)
			{
				// Growth leaves room for 8 more slots. For example, with 10-vertex slots, 200
				// vertices against a capacity of 150 give a new capacity of 280.
				Int32 newArraySize = gbcd.BatchedVertexList.Count + bd.NUM_VERTEX_PER_SPRITE_MESH * BatchLength;
				Int32 newIndexArraySize = gbcd.BatchedIndexList.Count + bd.NUM_INDEX_PER_SPRITE_MESH * BatchLength;

				gbcd.BatchedMeshComponent.ClearParts();
				var meshPart = gbcd.BatchedMeshComponent.AddPart<Vertex>( PrimitiveType.TriangleList, newArraySize, newIndexArraySize, gbcd.BatchedMaterial, MeshOptions.NoSkinning|MeshOptions.SimpleVertexSet);
				
				

				//----------------
				// Resize buffer
				
				gbcd.BatchedMeshPartVertexNum = newArraySize;
				// A freshly added part holds no data, so a full upload is forced.
				forceFlush = true;

			}

			if(gbcd.BatchedVertexList.Count + bd.NUM_VERTEX_PER_SPRITE_MESH * BatchLength*ResizeMinimum  < cachedArraySize)
			{
				// Shrinks only when capacity exceeds count plus 16 slots, and then to at least 16
				// slots. For example, 40 vertices with capacity 280: 40 + 160 = 200 < 280, so the
				// new capacity is max(160, 120) = 160.
				Int32 newArraySize = Math.Max( bd.NUM_VERTEX_PER_SPRITE_MESH * BatchLength*ResizeMinimum, gbcd.BatchedVertexList.Count + bd.NUM_VERTEX_PER_SPRITE_MESH * BatchLength);
				Int32 newIndexArraySize = Math.Max( bd.NUM_INDEX_PER_SPRITE_MESH * BatchLength*ResizeMinimum, gbcd.BatchedIndexList.Count + bd.NUM_INDEX_PER_SPRITE_MESH * BatchLength);

				gbcd.BatchedMeshComponent.ClearParts();
				var meshPart = gbcd.BatchedMeshComponent.AddPart<Vertex>( PrimitiveType.TriangleList, newArraySize, newIndexArraySize, gbcd.BatchedMaterial, MeshOptions.NoSkinning|MeshOptions.SimpleVertexSet);

				//----------------
				// Resize buffer
				gbcd.BatchedMeshPartVertexNum = newArraySize;
				forceFlush = true;
			}
			
			cachedArraySize = gbcd.BatchedMeshPartVertexNum;

			
			if(gbcd.BatchedMeshComponent.GetPartCount() > 0)
			{
				MeshPart meshPart = gbcd.BatchedMeshComponent.GetPart(0);
				
				if( (gbcd.BatchedVertexListDirty || gbcd.BatchedIndexListDirty) || forceFlush)
				{
					// A triangle-list part is used, so the primitive count is set to indices/3 to
					// match the fan-style triangle lists.
					if(meshPart.PrimitiveCount != gbcd.BatchedIndexList.Count/3)
					{
						// Primitive count is the index count divided by 3, since the part is a
						// triangle list.
						meshPart.PrimitiveCount = gbcd.BatchedIndexList.Count/3 ;
					}


					gbcd.BatchedVertexListDirty = false;
					gbcd.BatchedIndexListDirty = false;
				}

				// The dirty ratio is measured in slots. For example, capacity 280 with 10-vertex
				// slots is 28 slots, and 6 dirty slots (about 21%) trigger a full upload, as do
				// more than 20 dirty slots.
				Int32 tempDirtyVertexCount = gbcd.DirtyVertexOffsetList.Count;
				Int32 maximumVertexCapacity = (cachedArraySize/bd.NUM_VERTEX_PER_SPRITE_MESH);
				Single dirtyPercentage = (Single)tempDirtyVertexCount/ (Single)maximumVertexCapacity;

				if((forceFlush) || (dirtyPercentage > 0.20) || tempDirtyVertexCount > 20)
				{
					//-------------
					// Flush entire cache
					meshPart.SetVertices(gbcd.BatchedVertexList.UnsafeArray, gbcd.BatchedVertexList.Count, 0, 0);
					meshPart.SetIndices(gbcd.BatchedIndexList.UnsafeArray, gbcd.BatchedIndexList.Count, 0, 0);
				}
				else
				{ 
					//--------------
					// Flush just changes
					Int32[] dirtyVertexCountArray = gbcd.DirtyVertexOffsetList.ToArray();
					Int32[] dirtyIndexCountArray = gbcd.DirtyIndexOffsetList.ToArray();

					// The partial upload passes the dirty offsets with per-slot block sizes NV and
					// NI.
					meshPart.SetVertices(gbcd.BatchedVertexList.UnsafeArray, gbcd.DirtyVertexOffsetList.Count, bd.NUM_VERTEX_PER_SPRITE_MESH, dirtyVertexCountArray, dirtyVertexCountArray);
					meshPart.SetIndices(gbcd.BatchedIndexList.UnsafeArray, gbcd.DirtyIndexOffsetList.Count, bd.NUM_INDEX_PER_SPRITE_MESH, dirtyIndexCountArray, dirtyIndexCountArray);
				}

				gbcd.RefreshAll = false;
				
				gbcd.DirtyVertexOffsetList.Clear();
				gbcd.DirtyIndexOffsetList.Clear();
			}
		}

		/// <summary>
		/// Instance field initializers call this, by which time the static BatchRenderLayerArray is
		/// initialized, so there is one dictionary per batch layer.
		/// </summary>
		private static Dictionary<Int32, GridBatchingCellData>[] CreateBatchingRenderLayerList()
		{
		  Dictionary<Int32, GridBatchingCellData>[] list = new Dictionary<Int32, GridBatchingCellData>[BatchRenderLayerArray.Length];

			for(Int32 i = 0, j = list.Length ; i < j ; i++)
			{
				list[i] = new Dictionary<int, GridBatchingCellData>();
			}

			return list;
		}
		
		private static Stack<GridBatchingCellData>[] CreateBatchingCellDataDispenserList()
		{
			Stack<GridBatchingCellData>[] list = new Stack<GridBatchingCellData>[BatchRenderLayerArray.Length];

			for(Int32 i = 0, j = list.Length ; i < j ; i++)
			{
				list[i] = new Stack<GridBatchingCellData>();
			}

			return list;
		}

		// Collision mesh info

	public	static Material CollisionDefaultMaterial
		{
			get => _CollisionMaterial_;
		}
		
		//-----------------------------
		// Static geo methods
	public	void RegisterBatchedData(SpriteOfflineStaticBatchingManager.BatchedData bd)
		{
			// Does nothing for data that already has an id. Ids are reused last-in first-out.
			// Slots are allocated later, when UpdateBatchedMeshList processes
			// BatchedDataUpdateBatchedSet.
			if(bd.BatchedDataAccessId == -1)
			{
				if(BatchedDataAccessIdDispenser.Count() > 0)
				{
					bd.BatchedDataAccessId = BatchedDataAccessIdDispenser.Pop();
					
					BatchedDataList[bd.BatchedDataAccessId] = bd;
				}
				else
				{
					bd.BatchedDataAccessId = BatchedDataList.Count;

					BatchedDataList.Add(bd);
				}

				bd.NeedAdd = true;
				BatchedDataUpdateBatchedSet.Add(bd);
			}
		}
	public	void UnregisterBatchedData(SpriteOfflineStaticBatchingManager.BatchedData bd)
		{
			if(bd.BatchedDataAccessId > -1)
			{
				// Removal runs while BatchedDataAccessId is still valid, because static slot
				// owners store that id as Address0.
				UpdateBatchMesh(bd, true);
				
				BatchedDataList[bd.BatchedDataAccessId] = null;
				BatchedDataAccessIdDispenser.Push(bd.BatchedDataAccessId);
				bd.BatchedDataAccessId = -1;
			}
		}

		/// <summary>
		/// With RegistrationId -1, every entry of rd is cleared. Otherwise the value is used as an
		/// entry index into rd's lists, so 2 clears only entry 2.
		/// </summary>
		public void TransferInvalidData(GridBatchingCellData gbcd, SpriteOfflineStaticBatchingManager.RenderData rd, Int32 RegistrationId)
		{
			Int32 brl = (Int32)rd.BatchRenderLayer;
			BatchRenderDescriptor_cl brd = BatchRenderDescriptorArray[brl];
			BatchDescriptor_cl bd = BatchDescriptorArray[(Int32)brd.batch_descriptor];

			DynamicList<Vertex> bvl = gbcd.BatchedVertexList;
			DynamicList<UInt16> bil = gbcd.BatchedIndexList;

			for(Int32 j = (RegistrationId == -1 ? 0 : RegistrationId), n = (RegistrationId == -1 ? rd.RegistratonIdList.Length : RegistrationId+1); j < n ; j++)
			{
				Int32 vertexId = rd.VertexIdList[j];
				Int32 indexId = rd.IndexIdList[j];

				TransferData(bvl, bil, vertexId, indexId, bd.NUM_VERTEX_PER_SPRITE_MESH, bd.NUM_INDEX_PER_SPRITE_MESH, null, null, 0, 0, 0, 0);

				gbcd.DirtyVertexOffsetList.Add(vertexId);
				gbcd.DirtyIndexOffsetList.Add(indexId);
			}

			GridBatchingCellDataUpdateSet.Add(gbcd);
		}

		/// <summary>
		/// Writes every entry of rd. VertexArray and PerSpriteIndexArray are packed back to back,
		/// so the source offsets accumulate; with per-entry vertex counts 4 and 6, the second entry
		/// reads from vertex 4.
		/// </summary>
		public void TransferValidData(GridBatchingCellData gbcd, SpriteOfflineStaticBatchingManager.RenderData rd)
		{
			BatchRenderDescriptor_cl brd = BatchRenderDescriptorArray[(Int32)rd.BatchRenderLayer];
			BatchDescriptor_cl bd = BatchDescriptorArray[(Int32)brd.batch_descriptor];

			DynamicList<Vertex> bvl = gbcd.BatchedVertexList;
			DynamicList<UInt16> bil = gbcd.BatchedIndexList;
			

			Int32 offsetVertexId = 0;
			Int32 offsetIndexId = 0;
			for(Int32 i = 0, c = rd.RegistratonIdList.Length ; i < c ; i++)
			{
				Int32 perSpriteVertexCount = rd.PerSpriteVertexCountArray[i];
				Int32 perSpriteIndexCount = rd.PerSpriteIndexCountArray[i];
				
				Int32 vertexId = rd.VertexIdList[i];
				Int32 indexId = rd.IndexIdList[i];

				TransferData(bvl, bil, vertexId, indexId, bd.NUM_VERTEX_PER_SPRITE_MESH, bd.NUM_INDEX_PER_SPRITE_MESH, rd.VertexArray, rd.PerSpriteIndexArray, offsetVertexId, offsetIndexId, perSpriteVertexCount, perSpriteIndexCount);
				
				offsetVertexId += perSpriteVertexCount;
				offsetIndexId += perSpriteIndexCount;

				gbcd.DirtyVertexOffsetList.Add(vertexId);
				gbcd.DirtyIndexOffsetList.Add(indexId);
			}

			GridBatchingCellDataUpdateSet.Add(gbcd);
		}

		/// <summary>
		/// Writes a single entry, reading its source offsets from the precomputed offset arrays
		/// instead of accumulating them.
		/// </summary>
		public void TransferValidData(GridBatchingCellData gbcd, SpriteOfflineStaticBatchingManager.RenderData rd, Int32 OffsetId)
		{
			BatchRenderDescriptor_cl brd = BatchRenderDescriptorArray[(Int32)rd.BatchRenderLayer];
			BatchDescriptor_cl bd = BatchDescriptorArray[(Int32)brd.batch_descriptor];

			DynamicList<Vertex> bvl = gbcd.BatchedVertexList;
			DynamicList<UInt16> bil = gbcd.BatchedIndexList;
			
			Int32 i = OffsetId;
			{
				Int32 offsetVertexId = rd.PerSpriteVertexOffsetArray[i];
				Int32 offsetIndexId = rd.PerSpriteIndexOffsetArray[i];
				Int32 perSpriteVertexCount = rd.PerSpriteVertexCountArray[i];
				Int32 perSpriteIndexCount = rd.PerSpriteIndexCountArray[i];
				
				Int32 vertexId = rd.VertexIdList[i];
				Int32 indexId = rd.IndexIdList[i];

				TransferData(bvl, bil, vertexId, indexId, bd.NUM_VERTEX_PER_SPRITE_MESH, bd.NUM_INDEX_PER_SPRITE_MESH, rd.VertexArray, rd.PerSpriteIndexArray, offsetVertexId, offsetIndexId, perSpriteVertexCount, perSpriteIndexCount);
				
				gbcd.DirtyVertexOffsetList.Add(vertexId);
				gbcd.DirtyIndexOffsetList.Add(indexId);
			}

			GridBatchingCellDataUpdateSet.Add(gbcd);
		}


		/// <summary>
		/// Removal runs when NeedRemove and Loaded both hold. It uses the same compaction as the
		/// dynamic path for each entry of each RenderData, then retires empty cells and releases
		/// the texture. Addition runs when NeedAdd holds and Loaded does not: it registers each
		/// RenderData's texture, finds or makes a cell, and allocates one Static-owned slot per
		/// entry.
		/// </summary>
		public void UpdateBatchMesh(SpriteOfflineStaticBatchingManager.BatchedData bd, Boolean forceRemove = false)
		{
			if(forceRemove)
			{
				bd.NeedRemove = true;
				bd.NeedAdd = false;
			}

			//-------------------------------------
			// Command pattern for removal
			if(bd.NeedRemove)
			if(bd.Loaded)
			{
				bd.NeedRemove = false;
				bd.Loaded = false;

				for(Int32 ii = 0, iic = bd.RenderDataArray.Length ; ii < iic ; ii++)
				{
					SpriteOfflineStaticBatchingManager.RenderData rd = bd.RenderDataArray[ii];

					Int32 brli = (Int32)rd.BatchRenderLayer;

					Dictionary<Int32, GridBatchingCellData> di = BatchingRenderLayerList[brli];
					// The cell for this RenderData's atlas texture is expected to exist, since the
					// add step created it.
					GridBatchingCellData gbcd = di[rd.AtlasTextureId];

					// The entry count comes from PerSpriteVertexCountArray. A null array counts as
					// zero entries.
					Int32 lengthSpriteRegistration = rd.PerSpriteVertexCountArray?.Length ?? 0;
					if(lengthSpriteRegistration > 0)
					{
						for(Int32 i = 0, c = lengthSpriteRegistration; i < c ; i++)
						{
							

							Int32 pseudoCurrentRegistrationId = rd.RegistratonIdList[i];
				
							Int32 count = gbcd.BatchedRegistrationDispenser.Count;
							// Same slot choice as the dynamic path: the top free id or the slot
							// count, minus 1.
							Int32 activeRegistration = (count == 0 ? gbcd.BatchedRegistrationInfoList.Count  : gbcd.BatchedRegistrationDispenser.Peek()) - 1;
							if(activeRegistration != rd.RegistratonIdList[i] )
							if(activeRegistration != -1)
							{

								GridBatchingCellData.RegistrationInfo_st ri = gbcd.BatchedRegistrationInfoList[activeRegistration];
					switch(ri.RegistrationType)
					{
					case GridBatchingCellData.RegistrationInfo_st.RegistrationType_en.Dynamic:
					{
						SpriteBaseComponent sbc0 = m_cSpriteBaseComponentRegistrationList[ri.Address0];

						SpriteLayoutInfo_cl sli0 = GetSpriteLayoutInfo(sbc0);

						Int32 registrationId_cache = sli0.RegistrationId;
						Int32 vertexId_cache = sli0.VertexId;
						Int32 indexId_cache = sli0.IndexId;

						sli0.RegistrationId = pseudoCurrentRegistrationId;
						sli0.VertexId = rd.VertexIdList[i];
						sli0.IndexId = rd.IndexIdList[i];

						// transfer data to the spot being removed
						TransferValidData(gbcd, sli0, sbc0);

						gbcd.BatchedRegistrationInfoList[pseudoCurrentRegistrationId] = new GridBatchingCellData.RegistrationInfo_st
						{
							Address0 = sbc0.RegistrationAccessId,
							Address1 = -1,
							RegistrationType = GridBatchingCellData.RegistrationInfo_st.RegistrationType_en.Dynamic,
						};

						pseudoCurrentRegistrationId = registrationId_cache;
						rd.RegistratonIdList[i] = pseudoCurrentRegistrationId;
						rd.VertexIdList[i] = vertexId_cache;
						rd.IndexIdList[i] = indexId_cache;
						
						break;
					}
					case GridBatchingCellData.RegistrationInfo_st.RegistrationType_en.Static:
					{
						Int32 k = ri.Address2;

						// Address2 is checked against the list length of the RenderData being
						// moved.
						if(k < BatchedDataList[ri.Address0].RenderDataArray[ri.Address1].RegistratonIdList.Count())
						{

						SpriteOfflineStaticBatchingManager.BatchedData bd0 = BatchedDataList[ri.Address0];
						SpriteOfflineStaticBatchingManager.RenderData rd0 = bd0.RenderDataArray[ri.Address1];


						Int32 registrationId_cache = rd0.RegistratonIdList[k];
						Int32 vertexId_cache = rd0.VertexIdList[k];
						Int32 indexId_cache = rd0.IndexIdList[k];

						rd0.RegistratonIdList[k] = pseudoCurrentRegistrationId;
						rd0.VertexIdList[k] = rd.VertexIdList[i];
						rd0.IndexIdList[k] = rd.IndexIdList[i];

						// transfer data to the spot being removed
						TransferValidData(gbcd, rd0, k);

						gbcd.BatchedRegistrationInfoList[pseudoCurrentRegistrationId] = new GridBatchingCellData.RegistrationInfo_st
						{
							Address0 = ri.Address0,
							Address1 = ri.Address1,
							Address2 = ri.Address2,
							RegistrationType = GridBatchingCellData.RegistrationInfo_st.RegistrationType_en.Static,
						};

						pseudoCurrentRegistrationId = registrationId_cache;
						rd.RegistratonIdList[i] = pseudoCurrentRegistrationId;
						rd.VertexIdList[i] = vertexId_cache;
						rd.IndexIdList[i] = indexId_cache;

						}

						break;
					}
					case GridBatchingCellData.RegistrationInfo_st.RegistrationType_en.Invalid:
						break;
					}
							}

								// Clears the slot entry i holds after any swap, and marks its ids
								// -1 before freeing the registration.
								TransferInvalidData(gbcd, rd, i);

								rd.RegistratonIdList[i] = -1;
								rd.VertexIdList[i] = -1;
								rd.IndexIdList[i] = -1;

								gbcd.BatchedRegistrationInfoList[pseudoCurrentRegistrationId] = GridBatchingCellData.RegistrationInfo_st.NOT_INITIALIZED;

								gbcd.BatchedRegistrationDispenser.Push(pseudoCurrentRegistrationId);

							}
						}

					
					// Checked once per RenderData, after all its entries are freed.
					if(gbcd.BatchedRegistrationDispenser.Count == gbcd.BatchedRegistrationInfoList.Count)
					{
						
						
						if(ENABLE_GBCD_DISPENSER)
						{
							BatchingCellDataDispenser[brli].Push(gbcd);

							gbcd.BatchedMeshComponent.Enabled = false;
						}
						else
						{
							gbcd.BatchedMeshComponent.ClearParts();
							GridGameLayerObjectList[brli].RemoveComponent(gbcd.BatchedMeshComponent);
							gbcd.BatchedMeshComponent.Dispose();
							gbcd.BatchedMeshComponent = null ;
							gbcd.BatchedMeshPartVertexNum = 0;
						}
         
          var param02 = gbcd.BatchedMaterial.GetParameter("DiffuseSampler");
          if (param02 == null)
          {
          }
          else {
					param02.SetValueTexture(IntPtr.Zero);
          }
					gbcd.Enabled = false;
						di.Remove(rd.AtlasTextureId);
					}

					// Unregister may rewrite rd.AtlasTextureId through the ref.
					AtlasTextureManager.Unregister(rd.AtlasTextureId, ref rd.AtlasTextureId);


					gbcd.BatchedVertexListDirty = true;
					gbcd.BatchedIndexListDirty = true;

					rd.RegistratonIdList = null;
					rd.VertexIdList = null;
					rd.IndexIdList = null;
				}
			}

			
			//-------------------------------------
			// Command pattern for addition
			if(bd.NeedAdd)
			if(!bd.Loaded)
			{
				// Loaded is set before allocation, so a second add request is ignored until
				// removal runs.
				bd.NeedAdd = false;
				bd.Loaded = true;

				if(bd.RenderDataArray != null)
				{
					for(Int32 ii = 0, iic = bd.RenderDataArray.Length ; ii < iic ; ii++)
					{
						SpriteOfflineStaticBatchingManager.RenderData rd = bd.RenderDataArray[ii];

						Int32 brli = (Int32)rd.BatchRenderLayer;

						String s = QuickAccessTextureIdManager_cl.GetString(rd.TextureId);
						// A texture path found in AtlasArray is registered as is. Any other path
						// registers the id of a fixed fallback texture string instead.
						Boolean bOverrideFailure = AtlasArray.ContainsKey(s);

						if(bOverrideFailure)
						{
							AtlasTextureManager.Register(rd.TextureId, ref rd.AtlasTextureId);
						}
						else
						{
							Int32 failureId = QuickAccessTextureIdManager_cl.GetId("Texture#FF0000");
							AtlasTextureManager.Register(failureId, ref rd.AtlasTextureId);
						}

						// The texture is registered before this check, but a RenderData with layer
						// -1 gets no cell or slots.
						if(brli > -1)
						{

							BatchRenderDescriptor_cl brd = BatchRenderDescriptorArray[brli];
							BatchDescriptor_cl bhd = BatchDescriptorArray[(Int32)brd.batch_descriptor];


							Dictionary<Int32, GridBatchingCellData> di = BatchingRenderLayerList[brli];
							GridBatchingCellData gbcd = null;

							

							if(!di.ContainsKey(rd.AtlasTextureId))
							{
								Boolean bCutout_AlwaysOnTop = (brli == BatchRenderLayerEnumToIndex[BatchRenderLayer_e.Geometry_Cutout_AlwaysOnTop_X_AlphaBlend]);
							Material mat =null;
								if(ENABLE_GBCD_DISPENSER  && BatchingCellDataDispenser[brli].Count() > 0)
								{

									di[rd.AtlasTextureId] = BatchingCellDataDispenser[brli].Pop();

									gbcd = di[rd.AtlasTextureId];

									gbcd.BatchedRegistrationInfoList.Clear();
									gbcd.BatchedVertexList.Clear();
									gbcd.BatchedIndexList.Clear();
									gbcd.BatchedRegistrationDispenser.Clear();
									gbcd.DirtyVertexOffsetList.Clear();
									gbcd.DirtyIndexOffsetList.Clear();

									gbcd.BatchedVertexListDirty = true;
									gbcd.BatchedIndexListDirty = true;
									
									gbcd.RefreshAll = true;

									mat = gbcd.BatchedMaterial;
								}
								else
								{
									di[rd.AtlasTextureId] = new GridBatchingCellData();
		
									gbcd = di[rd.AtlasTextureId];

									gbcd.BD = bhd;

									gbcd.BatchedMeshComponent = GridGameLayerObjectList[brli].AddComponent<MeshComponent>();
									gbcd.BatchedMeshComponent.AllowImplicitBoundingBoxUpdate = false;
									gbcd.BatchedMeshComponent.SetAutomaticCulling(glitch.scene.E_CULLING_TYPE.EAC_FRUSTUM_BOX);

									gbcd.BatchedRegistrationInfoList = new DynamicList<GridBatchingCellData.RegistrationInfo_st>(16,16 ,GridBatchingCellData.RegistrationInfo_st.NOT_INITIALIZED);
									gbcd.BatchedVertexList = new DynamicList<Vertex>(bhd.NUM_VERTEX_PER_SPRITE_MESH * 16,bhd.NUM_VERTEX_PER_SPRITE_MESH*16);
									gbcd.BatchedIndexList = new DynamicList<UInt16>(bhd.NUM_INDEX_PER_SPRITE_MESH * 16,bhd.NUM_INDEX_PER_SPRITE_MESH*16);
									gbcd.BatchedRegistrationDispenser = new Stack<Int32>();
									gbcd.DirtyVertexOffsetList = new List<Int32>();
									gbcd.DirtyIndexOffsetList = new List<Int32>();
									gbcd.BatchedMeshPartVertexNum = 0;
									gbcd.BatchedVertexListDirty = true;
									gbcd.BatchedIndexListDirty = true;

									gbcd.RefreshAll = true;

									defaultMat.Add(Material.FromFile("Shaders/simple.bdae", ""));
									mat = defaultMat.Last();
									gbcd.BatchedMaterial = mat;
								}

								BatchRenderDescriptor_cl d = BatchRenderDescriptorArray[brli];

								mat.CurrentTechnique = d.material_technique;
							
								Texture texture = AtlasTextureManager.GetTexture(rd.AtlasTextureId);
								// The diffuse texture is bound by handle, and only when GetTexture
								// returned one.
								if(texture != null)
								{
                  var param02 = mat.GetParameter("DiffuseSampler");
                  if (param02 == null)
                  {
                  }
                  else {
                  	param02.SetValueTexture(texture.Handle);
                  }
								}

								// Index 4 is the color-map alpha-test layer, which also needs
								// TexColorMap.
								if(brli == 4)
								{
									var param02 = mat.GetParameter("ColorMapSampler");
                  if (param02 == null)
                  {
                  }
                  else {
									param02.SetValue(TexColorMap);
                  }
								}

								di[rd.AtlasTextureId].BatchedMeshComponent.Name = s;
								di[rd.AtlasTextureId].BatchedMeshComponent.Enabled = true;
								di[rd.AtlasTextureId].Enabled = true;
							}
							else
							{
								gbcd = di[rd.AtlasTextureId];
							}

							DynamicList<Vertex> bvl = gbcd.BatchedVertexList;
							DynamicList<UInt16> bil = gbcd.BatchedIndexList;

							Int32 lengthSpriteRegistration = rd.PerSpriteVertexCountArray?.Length ?? 0;

							//---------------------
							// Static
							if(lengthSpriteRegistration > 0)
							{

								(rd as SpriteOfflineStaticBatchingManager.RenderData).RegistratonIdList = new Int32[lengthSpriteRegistration];
								(rd as SpriteOfflineStaticBatchingManager.RenderData).VertexIdList = new Int32[lengthSpriteRegistration];
								(rd as SpriteOfflineStaticBatchingManager.RenderData).IndexIdList = new Int32[lengthSpriteRegistration];

								// Allocates one slot per entry, reusing freed ids before appending
								// filler slots. Address0, Address1 and Address2 record the data
								// id, the RenderData index ii and the entry index i.
								for(Int32 i = 0, c = lengthSpriteRegistration; i < c ; i++)
								{
									if(gbcd.BatchedRegistrationDispenser.Count > 0)
									{	
										(rd as SpriteOfflineStaticBatchingManager.RenderData).RegistratonIdList[i] = gbcd.BatchedRegistrationDispenser.Pop();
										(rd as SpriteOfflineStaticBatchingManager.RenderData).VertexIdList[i] = (rd as SpriteOfflineStaticBatchingManager.RenderData).RegistratonIdList[i] * gbcd.BD.NUM_VERTEX_PER_SPRITE_MESH;
										(rd as SpriteOfflineStaticBatchingManager.RenderData).IndexIdList[i] = (rd as SpriteOfflineStaticBatchingManager.RenderData).RegistratonIdList[i] * gbcd.BD.NUM_INDEX_PER_SPRITE_MESH;
									}
									else
									{
										(rd as SpriteOfflineStaticBatchingManager.RenderData).RegistratonIdList[i] = gbcd.BatchedRegistrationInfoList.Count ;
										gbcd.BatchedRegistrationInfoList.Add(GridBatchingCellData.RegistrationInfo_st.NOT_INITIALIZED);

										(rd as SpriteOfflineStaticBatchingManager.RenderData).VertexIdList[i] = bvl.Count;
										bvl.AddRange(bhd.CollapsedSpriteVertexList);
										gbcd.BatchedVertexListDirty = true;

										(rd as SpriteOfflineStaticBatchingManager.RenderData).IndexIdList[i] = bil.Count;
										bil.AddRange(bhd.DefaultSpriteIndexList);
										gbcd.BatchedIndexListDirty = true;
									}
			
									gbcd.BatchedRegistrationInfoList[(rd as SpriteOfflineStaticBatchingManager.RenderData).RegistratonIdList[i]] = new GridBatchingCellData.RegistrationInfo_st
									{
										Address0 = bd.BatchedDataAccessId,
										Address1 = ii,
										Address2 = i,
										RegistrationType = GridBatchingCellData.RegistrationInfo_st.RegistrationType_en.Static,
									};

								}

								// Geometry is copied once, after all entries have slots.
								TransferValidData(gbcd, rd);
							}
						}
					}
				}
			}

		}


		/// <summary>
		/// Maps each batch layer value to its position in BatchRenderLayerArray.
		/// </summary>
		private static Dictionary<BatchRenderLayer_e, Int32> CreateBatchingRenderLayerToIndex()
		{
			Dictionary<BatchRenderLayer_e, Int32> result = new Dictionary<BatchRenderLayer_e, Int32>();

			for(Int32 i = 0, g = BatchRenderLayerArray.Length ; i < g ; i++)
			{
				result[BatchRenderLayerArray[i]] = i;
			}

			return result;
		}
		/// <summary>
		/// Returns the raw enum value, which equals the array position because the values are
		/// sequential from 0.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	public	static Int32 GetBatchingRenderLayerIndexFromEnum(BatchRenderLayer_e e)
		{
			return (Int32) e;
		}

		/// <summary>
		/// The name at position i is the ToString of BatchRenderLayerArray[i].
		/// </summary>
		private static List<string> CreateBatchRenderLayerIndexToName()
		{
			List<string> result = new List<string>();

			for(Int32 i = 0, g = BatchRenderLayerArray.Length ; i < g ; i++)
			{
				String s = BatchRenderLayerArray[i].ToString();
				result.Add(s);
			}

			return result;
		}

		private static Dictionary<string, BatchRenderLayer_e> CreateBatchRenderLayerNameToEnum()
		{
			Dictionary<string, BatchRenderLayer_e> result = new Dictionary<string, BatchRenderLayer_e>();

			foreach(var v in Enum.GetNames(typeof(BatchRenderLayer_e)))
			{
				result[v] = (BatchRenderLayer_e) Enum.Parse(typeof(BatchRenderLayer_e), v);
			}

			return result;
		}

	/// <summary>
	/// Maps a sprite layer and color map to a batch layer index. For example, AlphaTest with
	/// ColorMap None gives 3 (Geometry_Cutout_X_AlphaTest), and any other color map gives 4.
	/// Unlisted layers give -1, which fails the addition test in UpdateBatchMesh.
	/// </summary>
	public	static Int32 GetBatchingRenderLayerIndex(SpriteBaseComponent.SpriteRenderLayer srl, SpriteBaseComponent.ColorMap_e cm)
		{
			switch(srl)
			{
			case SpriteBaseComponent.SpriteRenderLayer.Base:
			case SpriteBaseComponent.SpriteRenderLayer.Opaque:
			case SpriteBaseComponent.SpriteRenderLayer.AlphaTest:
			case SpriteBaseComponent.SpriteRenderLayer.AlphaTest_No_Bend:
				switch(cm)
				{
				case SpriteBaseComponent.ColorMap_e.None:
					return 3;
				default:
					return 4;
				}
			case SpriteBaseComponent.SpriteRenderLayer.AlphaTest_Shiny:
				return 5;
			case SpriteBaseComponent.SpriteRenderLayer.Ground:
				return 0;
			case SpriteBaseComponent.SpriteRenderLayer.Ground_Reflect:
				return 1;
			case SpriteBaseComponent.SpriteRenderLayer.Ground_Expansion:
				return 2;
			case SpriteBaseComponent.SpriteRenderLayer.Shadow:
				return 6;
			case SpriteBaseComponent.SpriteRenderLayer.Decal_Blend:
				return 7;
			case SpriteBaseComponent.SpriteRenderLayer.Decal_Add:
				return 8;
			case SpriteBaseComponent.SpriteRenderLayer.AlphaBlend:
				return 9;
			case SpriteBaseComponent.SpriteRenderLayer.AlwaysOnTop:
				return 10;
			case SpriteBaseComponent.SpriteRenderLayer.Invalid:
				return 11;
			default:
				return -1;
			}
		}

		#endregion
	}
}
