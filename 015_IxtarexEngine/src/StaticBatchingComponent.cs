/*
 * Loads pre-baked static geometry batches into the native renderer and binds the scene's mesh
 * components to segments of those batches. LoadBatches clears the previous state and, through
 * ReadBatchingFile, reads a versioned archive into the static BatchSceneNodes list and the pending
 * SegmentInfosDict array. It then resolves each stored path to a MeshComponent in the static
 * Segments map, creates one material per batch, and loads one archive file per batch scene node
 * through the native layer. The native side calls back into SegmentCompile and BatchMaterial,
 * which read the same static collections, so every instance shares that state. Setting Reload and
 * running UpdateImpl through the world's RenderContext is how loads are triggered, and IFastAccess
 * exposes the members through numeric tokens.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Ixtarex.Util;
using Ixtarex.Aspects;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace Ixtarex.Engine
{
    /// <summary>
    /// The component keeps its archive metadata and mesh bindings in static fields, because the
    /// native callbacks are registered process-wide and carry no instance pointer. The per-instance
    /// state is mostly flags, and several of them live on the native object behind base.Self.
    /// </summary>
    [Component("Graphics/Batching/Static Batching", true)]
    [KeepInHeadlessMode(false)]
    public class StaticBatchingComponent : SceneNodeComponent, IBakeable, IFastAccess
    {
        /// <summary>
        /// One entry per batch scene node read from the archive. The list index is the
        /// batchSceneNodeIdx passed to every native call, and it is also the n in the per-layer
        /// archive name "StaticGeo.Layer{n}".
        /// </summary>
        private static List<BatchSceneNodeInfos> BatchSceneNodes;
        /// <summary>
        /// Maps each bound mesh component to its segment and batch handles. LoadBatches rebuilds it
        /// from SegmentInfosDict, and it drops meshes whose vertex counts disagree with the batch.
        /// </summary>
        private static Dictionary<MeshComponent, SegmentInfos> Segments;

        /// <summary>
        /// Read and written in this class only through fast-access token 1.
        /// </summary>
        private Dictionary<MeshComponent, SegmentInfos> UnresolvedSegments = new Dictionary<MeshComponent, SegmentInfos>();

        /// <summary>
        /// OnCreate adds the render-layer assignment handler here when animated mesh separation is
        /// on in the editor.
        /// </summary>
        public Action OnPreUpdateBatches;
        /// <summary>
        /// Raised at the very start of LoadBatches, before any state is cleared.
        /// </summary>
        public Action OnPreReloadBatch;
        /// <summary>
        /// Raised from LoadBatches' finally block, so it also fires after early returns and failed
        /// layer loads.
        /// </summary>
        public Action OnPostReloadBatch;

        /// <summary>
        /// Used only by ConstructNative to create the native object whose pointer becomes
        /// base.Self.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr StaticBatchingComponent_Construct();

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void StaticBatchingComponent_ClearBatchSceneNodes_private(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void StaticBatchingComponent_BakeBatchSceneNode_private(IntPtr self, string archivePath, int batchSceneNodeIdx, IntPtr meshComponents, int count, IntPtr quantizationTypes, int batchSeparationConfig);

        /// <summary>
        /// Returns false when a layer archive cannot be loaded, and LoadBatches then throws away
        /// all batch state.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool StaticBatchingComponent_LoadBatchSceneNode_private(IntPtr self, string archivePath, int batchSceneNodeIdx, IntPtr renderLayers, int renderLayerCount, [MarshalAs(UnmanagedType.I1)] bool optimizeBufferForSpace, [MarshalAs(UnmanagedType.I1)] bool isAnimated);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void StaticBatchingComponent_SetSegmentVisibility(IntPtr self, int batchSceneNodeIdx, int segmentHandle, [MarshalAs(UnmanagedType.I1)] bool visible);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void StaticBatchingComponent_SetSegmentMaterial(IntPtr self, int batchSceneNodeIdx, int segmentHandle, IntPtr materialPtr, IntPtr attributeMapPtr);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int StaticBatchingComponent_GetSegmentVertexCount_private(IntPtr self, int batchSceneNodeIdx, int segmentHandle);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int StaticBatchingComponent_GetSegmentBatch(IntPtr self, int batchSceneNodeIdx, int segment);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void StaticBatchingComponent_GetBatchMaterial(IntPtr self, int batchSceneNodeIdx, int segment, IntPtr material, IntPtr attributeMap);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int StaticBatchingComponent_GetBatchCount(IntPtr self, int batchSceneNodeIdx);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void StaticBatchingComponent_SetMeshSceneNodeVisibility_private(IntPtr self, IntPtr meshComponentPtr, [MarshalAs(UnmanagedType.I1)] bool visible);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void StaticBatchingComponent_SetMeshSceneNodesVisibility_private(IntPtr self, IntPtr meshComponents, int count, [MarshalAs(UnmanagedType.I1)] bool visible);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void StaticBatchingComponent_SetDriverBindings(IntPtr self, IntPtr meshComponentPtr, int batchSceneNodeIdx, IntPtr segmentHandles);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void StaticBatchingComponent_ResetDriverBindings(IntPtr self, IntPtr meshComponentPtrs, int count);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool StaticBatchingComponent_IsLoadingCompleted(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void StaticBatchingComponent_SetTintBatches(IntPtr self, [MarshalAs(UnmanagedType.I1)] bool tintBatches);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void StaticBatchingComponent_FreeMeshBuffers_private(IntPtr self, IntPtr meshComponentPtrs, int count);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void StaticBatchingComponent_FreeMeshes_private(IntPtr self, IntPtr meshComponentPtrs, int count);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr StaticBatchingComponent_GetBatchMesh_private(IntPtr self, int batchSceneNodeIdx);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void StaticBatchingComponent_UpdateSegmentsMaterial(IntPtr self, IntPtr meshComponentPtr, int batchSceneNodeIdx, IntPtr segmentHandles);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void StaticBatchingComponent_SetCastShadow_private(IntPtr self, [MarshalAs(UnmanagedType.I1)] bool castShadow);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void StaticBatchingComponent_SetTechniqueModifierEnable(IntPtr self, string techniqueModifier, [MarshalAs(UnmanagedType.I1)] bool enable);

        /// <summary>
        /// The native side reports each compiled segment through this delegate. SegmentCompile
        /// stores the first argument as the batch scene node index and the last one as the handle
        /// for the given part.
        /// </summary>
        public delegate void SegmentCompileCallback(int renderLayer, int meshIdx, int partIdx, int segmentHandle);
        [DllImport("nativeengine",
            CallingConvention = CallingConvention.Cdecl)]
        static extern void StaticBatchingComponent_SetSegmentCompileCallback(SegmentCompileCallback segmentCompile);

        /// <summary>
        /// The native side asks for the material handle of one batch in one batch scene node.
        /// BatchMaterial answers from BatchSceneNodes.
        /// </summary>
        public delegate IntPtr BatchMaterialCallback(int batchSceneNodeIdx, int batchIdx);
        [DllImport("nativeengine",
            CallingConvention = CallingConvention.Cdecl)]
        static extern void StaticBatchingComponent_SetBatchMaterialCallback(BatchMaterialCallback getMaterial);

        /// <summary>
        /// These accessors back properties that keep no managed copy, so every read and write goes
        /// to the native object.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool StaticBatchingComponent_GetUseRunTimeTransformSceneNode(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void StaticBatchingComponent_SetUseRunTimeTransformSceneNode(IntPtr self, [MarshalAs(UnmanagedType.I1)] bool useRunTimeTransformSceneNode);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool StaticBatchingComponent_GetUseAnimatedMeshSeparation(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void StaticBatchingComponent_SetUseAnimatedMeshSeparation(IntPtr self, [MarshalAs(UnmanagedType.I1)] bool useAnimatedMeshSeparation);

        /// <summary>
        /// These take no instance pointer, so the settings they read and write are process-wide.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        extern static bool StaticBatchingComponent_GetIsRunTimeSoftwareTransformSceneNodeMultiThread();

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        extern static void StaticBatchingComponent_SetIsRunTimeSoftwareTransformSceneNodeMultiThread([MarshalAs(UnmanagedType.I1)] bool isRunTimeSoftwareTransformSceneNodeMultiThread);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        extern static int StaticBatchingComponent_GetRunTimeSoftwareTransformSceneNodeMultiThreadMultiBufferCount();

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        extern static void StaticBatchingComponent_SetRunTimeSoftwareTransformSceneNodeMultiThreadMultiBufferCount(int count);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool StaticBatchingComponent_GetBatchInactiveMesh(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void StaticBatchingComponent_SetBatchInactiveMesh(IntPtr self, [MarshalAs(UnmanagedType.I1)] bool batchInactiveMesh);

        /// <summary>
        /// Returns a count of colors. GetAllVertexColors allocates four bytes per color from it.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int StaticBatchingComponent_GetVertexColorsCount_private(IntPtr self, int batchSceneNodeIdx);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void StaticBatchingComponent_GetVertexColors_private(IntPtr self, int batchSceneNodeIdx, IntPtr data);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void StaticBatchingComponent_SetVertexColors_private(IntPtr self, int batchSceneNodeIdx, IntPtr data);

        /// <summary>
        /// Returns an int per mesh, which LoadBatches adds up.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int StaticBatchingComponent_CopyMissingVertexStreams(IntPtr self, IntPtr meshComponentPtr, int batchSceneNodeIdx, IntPtr segmentHandles, [MarshalAs(UnmanagedType.I1)] bool hasTransformationAnimation);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr StaticBatchingComponent_GetStreamingSceneNode(IntPtr self, int layer);

        /// <summary>
        /// Per-mesh binding with parallel arrays indexed by part: SegmentHandles[i] is the segment
        /// of part i inside the batch scene node, and BatchHandles[i] indexes that node's Batches
        /// array.
        /// </summary>
        public class SegmentInfos
        {
            /// <summary>
            /// Used by SegmentCompile: both arrays are sized to the mesh part count, and
            /// BatchHandles stays all zeros.
            /// </summary>
            public SegmentInfos(int batchSceneNodeIdx, int segmentCount)
            {
                BatchSceneNodeIdx = batchSceneNodeIdx;
                SegmentHandles = new int[segmentCount];
                BatchHandles = new int[segmentCount];
            }

            /// <summary>
            /// Used when reading the archive; the arrays passed in become the instance's arrays.
            /// </summary>
            public SegmentInfos(int batchSceneNodeIdx, int[] segmentHandles, int[] batchHandles)
            {
                BatchSceneNodeIdx = batchSceneNodeIdx;
                SegmentHandles = segmentHandles;
                BatchHandles = batchHandles;
            }

            public int BatchSceneNodeIdx { get; private set; }
            public int[] SegmentHandles { get; private set; }
            public int[] BatchHandles { get; private set; }
        }

        /// <summary>
        /// Holds one batch scene node's render layers and one material slot per batch.
        /// RenderLayers[0] acts as the node's key in GetBatchSceneNodeLayerID, and its sign selects
        /// the animated or static handling in LoadBatches.
        /// </summary>
        public class BatchSceneNodeInfos : IDisposable
        {
            public int[] RenderLayers;
            public Material[] Batches;

            /// <summary>
            /// Every slot starts null; CreateBatchMaterials fills them before the native layer asks
            /// for them.
            /// </summary>
            public BatchSceneNodeInfos(int[] renderLayers, int batchCount)
            {
                RenderLayers = renderLayers;
                Batches = new Material[batchCount];
            }

            /// <summary>
            /// Disposes each non-null material and nulls its slot, so a second call finds only
            /// nulls and does nothing.
            /// </summary>
            public void Dispose()
            {
                for (int i = 0; i < Batches.Length; i++)
                {
                    if (Batches[i] != null)
                    {
                        Batches[i].Dispose();
                        Batches[i] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Passes a zero scene node to the base constructor.
        /// </summary>
        public StaticBatchingComponent() : this(IntPtr.Zero)
        {
        }

        /// <summary>
        /// Reload starts true, so the first UpdateImpl performs a full LoadBatches. The
        /// native-backed flags are written through their setters into the native object.
        /// </summary>
        public StaticBatchingComponent(IntPtr sceneNode) : base(sceneNode)
        {
            Reload = true;
            BatchInactiveMesh = false;
            BatchSkinnedMesh = false;
            UseRunTimeTransformSceneNode = false;
            SkipReadBatchingFile = false;
            UseAnimatedMeshSeparation = false;
            StripOriginalMeshesBuffers = false;
        }

        // We must keep the 2 delegate passed to native side. If the delegate are getting GCed, their native callback won't be called anymore.
        // If only staticbatching class are initialized, delegate will get GCed
        static StaticBatchingComponent()
        {
            // The delegates are stored in static fields before they are handed to the native side,
            // so the references stay held for the lifetime of the type.
            SegmentCompileCallbackDelegate = SegmentCompile;
            BatchMaterialCallbackDelegate = BatchMaterial;

            // The registration is global: the native setters take no instance, so all instances
            // share these two handlers and the static collections they read.
            StaticBatchingComponent_SetSegmentCompileCallback(SegmentCompileCallbackDelegate);
            StaticBatchingComponent_SetBatchMaterialCallback(BatchMaterialCallbackDelegate);

            BatchSceneNodes = new List<BatchSceneNodeInfos>();
            Segments = new Dictionary<MeshComponent, SegmentInfos>();
        }

        /// <summary>
        /// Returns null when the mesh has no binding in Segments.
        /// </summary>
        public SegmentInfos GetSegmentInfos(MeshComponent mc)
        {
            SegmentInfos infos = null;
            Segments.TryGetValue(mc, out infos);
            return infos;
        }
        /// <summary>
        /// SegmentCompile indexes this list with the mesh index reported by the native side.
        /// </summary>
        static List<MeshComponent> SegmentCompileMeshComponents = null;
        [MonoTouch.MonoPInvokeCallback(typeof(SegmentCompileCallback))]
        static void SegmentCompile(int batchSceneNodeIdx, int meshIdx, int partIdx, int segmentHandle)
        {
            // The first report for a mesh creates its SegmentInfos sized to the mesh part count,
            // and later reports fill the other parts. For example, a three-part mesh reported for
            // parts 0, 1 and 2 ends with all three SegmentHandles set, in a single entry.
            MeshComponent mesh = SegmentCompileMeshComponents[meshIdx];
            SegmentInfos infos;
            if (!Segments.TryGetValue(mesh, out infos))
            {
                infos = new SegmentInfos(batchSceneNodeIdx, mesh.GetPartCount());
                Segments.Add(mesh, infos);
            }
            infos.SegmentHandles[partIdx] = segmentHandle;
        }

        [MonoTouch.MonoPInvokeCallback(typeof(BatchMaterialCallback))]
        static IntPtr BatchMaterial(int batchSceneNodeIdx, int batchIdx)
        {
            // When nodes are loaded, the slot must already be filled, which CreateBatchMaterials
            // does before any layer load. With no nodes, a fresh default color material's handle
            // is returned instead.
            if (BatchSceneNodes.Any())
                return BatchSceneNodes[batchSceneNodeIdx].Batches[batchIdx].Handle;
            else
                return Material.CreateDefault(DefaultMaterialType.Color).Handle;
        }

        /// <summary>
        /// With clearStaticGeoFile false, the archive metadata in BatchSceneNodes is kept, which is
        /// how LoadBatches reuses what the StaticGeoFilePath setter has just read. The bindings are
        /// then dropped, and the native batch scene nodes are cleared in every case.
        /// </summary>
        private void Clear(bool clearStaticGeoFile = true)
        {
            if (clearStaticGeoFile)
            {
                // Dispose releases each node's batch materials before the list itself is emptied.
                foreach (BatchSceneNodeInfos batchSceneNodeInfos in BatchSceneNodes)
                {
                    batchSceneNodeInfos.Dispose();
                }
                BatchSceneNodes.Clear();
            }

            if (Segments.Any())
            {
                ResetDriverBindings(Segments.Keys);
                Segments.Clear();
            }

            ClearBatchSceneNodes_private();
        }
        /// <summary>
        /// An empty value means the path is derived from the baked data path with the StaticGeo
        /// extension.
        /// </summary>
        string staticGeoFilePath = string.Empty;
        [FileName("Static Geometry File", "*.StaticGeo")]
        public virtual string StaticGeoFilePath
        {
            get
            {
                if (!string.IsNullOrEmpty(staticGeoFilePath))
                    return staticGeoFilePath;
                return this.GetBakedDataPath(Ext);
            }
            set
            {
                staticGeoFilePath = value;
                Reload = true;
                ReadBatchingFile();
                SkipReadBatchingFile = true;
            }
        }
        /// <summary>
        /// One-shot flag: the StaticGeoFilePath setter sets it, and LoadBatches consumes it and
        /// resets it to false.
        /// </summary>
        bool SkipReadBatchingFile { get; set; }
        [Browsable(false)]
        public bool Reload { get; set; }
        /// <summary>
        /// CollectMeshComponents passes this to each mesh's batchability check.
        /// </summary>
        public bool BatchSkinnedMesh { get; set; }
        public bool StripOriginalMeshesBuffers { get; set; }

        /// <summary>
        /// When no path was set, the derived path is assigned through the property, so the archive
        /// is read here and the first load reuses it.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();
            if (string.IsNullOrEmpty(staticGeoFilePath))
            {
                StaticGeoFilePath = this.GetBakedDataPath(Ext);
            }

            // Both conditions are checked once, at creation; changing UseAnimatedMeshSeparation
            // later does not add or remove the handler.
            if (UseAnimatedMeshSeparation && MainLoop.IsEditor)
            {
                OnPreUpdateBatches += StaticBatchingArchiveRootComponent.AssignRenderLayersForWorld;
            }

            // OnDestroy removes this handler again.
            this.World.LoadedScene += World_LoadedScene;
        }

        protected override void OnDestroy()
        {
            this.World.LoadedScene -= World_LoadedScene;
        }

        /// <summary>
        /// After a scene load, an active component on a live game object schedules a full reload
        /// through the world's RenderContext.
        /// </summary>
        public void World_LoadedScene(object sender, EventArgs e)
        {
            if (Active && !this.GameObject.IsDisposed())
            {
                Reload = true;
                this.World.RenderContext.Run(() => UpdateImpl());
            }
        }

        /// <summary>
        /// Activation reloads only once the component is created, outside the Loading play mode,
        /// and on a game object that is not disposed. During loading, the reload is left to
        /// World_LoadedScene.
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();
            if (Created && this.World.PlayMode != PlayMode.Loading && !this.GameObject.IsDisposed())
            {
                Reload = true;
                this.World.RenderContext.Run(() => UpdateImpl());
            }
        }

        public override void OnDeactivate()
        {
            // Deactivation disposes the batch materials and the archive metadata, so the next load
            // reads the file again unless the path setter ran in between.
            base.OnDeactivate();
            if (Created)
                Clear(true);
        }

        /// <summary>
        /// The value is only stored; it is exposed to fast access through both token 6 (field) and
        /// token 13 (property).
        /// </summary>
        bool useBaseFileName = false;
        public bool UseBaseFileName
        {
            get
            {
                return useBaseFileName;
            }
            set
            {
                if (useBaseFileName != value)
                {
                    useBaseFileName = value;
                }
            }
        }

        /// <summary>
        /// IBakeable members: in this class IsDirty reports false and Bake has no body.
        /// </summary>
        public virtual bool IsDirty { get { return false; } }

        [Verb]
        public virtual void Bake()
        {

        }

        /// <summary>
        /// Used both for the default baked path and as the stem of each per-layer extension, for
        /// example "StaticGeo.Layer0".
        /// </summary>
        private static readonly string Ext = "StaticGeo";

        /// <summary>
        /// Only read and written through fast-access token 15.
        /// </summary>
        private int RenderingLayer { get; set; }

        /// <summary>
        /// The setter calls the native side only on a change. LoadBatches pushes the current value
        /// again after the batches are loaded.
        /// </summary>
        bool castShadow = false;
        public bool CastShadow
        {
            get { return castShadow; }
            set
            {
                if (castShadow != value)
                {
                    castShadow = value;
                    SetCastShadow_private(castShadow);
                }

            }
        }

        /// <summary>
        /// Gathers tagged game objects under root. With BatchInactiveMesh the enumeration variant
        /// that skips the enable check is used. The result is passed through stripFunction, and the
        /// method keeps every MeshComponent that reports itself statically batchable under the
        /// BatchSkinnedMesh setting.
        /// </summary>
        public List<MeshComponent> CollectMeshComponents(GameObject root, out IEnumerable<GameObject> taggedGameObjects, bool defaultTagged = false)
        {
            if (BatchInactiveMesh)
            {
                taggedGameObjects = root.EnumerateTaggedGameObjectsWithoutEnableCheck<TagStaticBatchingComponent>(defaultTagged);

            }
            else
            {
                taggedGameObjects = root.EnumerateTaggedGameObjects<TagStaticBatchingComponent>(defaultTagged);
            }

            // The default stripFunction returns its input unchanged.
            taggedGameObjects = stripFunction(taggedGameObjects);
            return taggedGameObjects
                .SelectMany(x => x.GetComponents<MeshComponent>())
                .Where(m => m.GetStaticallyBatchable(BatchSkinnedMesh))
                .ToList();
        }

        // Returns All modified scaleOffset
        private List<Tuple<IMaterialParameter, Vector4>> SetTexCoordScaleOffsets(IEnumerable<MeshComponent> meshComponents, int unit)
        {
            // For each material of each mesh, a non-identity TexCoord{unit}ScaleOffset is copied
            // onto the mesh part with the same position in the material list, and the parameter
            // with its value is recorded. In LoadBatches this runs before
            // UpdateAllSegmentsMaterial resets the material parameter to identity.
            List<Tuple<IMaterialParameter, Vector4>> modifiedScaleOffsets = new List<Tuple<IMaterialParameter, Vector4>>();
            foreach (MeshComponent meshComponent in meshComponents)
            {
                int partIndex = 0;
                foreach (Material material in meshComponent.Materials)
                {
                    var texCoordScaleOffset = material.GetParameter(string.Format("TexCoord{0}ScaleOffset", unit));
                    if (texCoordScaleOffset.IsValid)
                    {
                        Vector4 scaleOffset = texCoordScaleOffset.GetVector4();
                        // Example: (2, 2, 0.5, 0) differs from the identity (1, 1, 0, 0) and is
                        // applied, while an exact identity is skipped.
                        if (scaleOffset.X != 1f || scaleOffset.Y != 1f || scaleOffset.Z != 0 || scaleOffset.W != 0)
                        {
                            meshComponent.SetTexCoordScaleOffset(partIndex, 0, scaleOffset);
                            modifiedScaleOffsets.Add(new Tuple<IMaterialParameter, Vector4>(texCoordScaleOffset, scaleOffset));
                        }
                    }
                    // Counts materials even when their parameter is absent, so partIndex stays
                    // aligned with the mesh's material order.
                    ++partIndex;
                }
            }
            return modifiedScaleOffsets;
        }

        /// <summary>
        /// Path separators for FindComponent_Quick; ':' splits exactly like a slash does.
        /// </summary>
        public static readonly char[] seps = new char[] { '\\', '/', ':' };

        /// <summary>
        /// Walks from the world root through every path segment except the last, by child name,
        /// then returns the first component of the reached object whose name equals the last
        /// segment. Example: "Level/Props:Crate" splits into Level, Props and Crate; it descends
        /// Level then Props and looks for a component named Crate. Any missing child returns null.
        /// </summary>
        private Component FindComponent_Quick(string path)
        {
            GameObject parent = this.World.Root;
            String[] segments = path.Split(seps);
            for (int i = 0, end = segments.Length - 1; i < end; i++)
            {
                // Empty segments from a leading separator or doubled separators are skipped
                // instead of being looked up.
                if (!string.IsNullOrEmpty(segments[i]))
                {
                    parent = parent.GetChildByName(segments[i]);
                    if (parent == null)
                        return null;
                }
            }

            foreach (Component c in parent.Components)
            {
                if (c.Name == segments.Last())
                    return c;
            }
            return null;
        }

        /// <summary>
        /// Returns the index of the first node whose first render layer equals layer, or -1 when
        /// none matches. Every node is expected to have at least one render layer.
        /// </summary>
        public static int GetBatchSceneNodeLayerID(int layer)
        {
            for (int batchSceneNodeIdx = 0; batchSceneNodeIdx < BatchSceneNodes.Count; batchSceneNodeIdx++)
            {
                if (BatchSceneNodes[batchSceneNodeIdx].RenderLayers[0] == layer)
                    return batchSceneNodeIdx;
            }
            return -1;
        }

        /// <summary>
        /// An archive whose leading int differs from this value is ignored, and the previous
        /// BatchSceneNodes and SegmentInfosDict stay as they were.
        /// </summary>
        static readonly int FileVersion = 4;

        /// <summary>
        /// Archive layout, in order: version int; an ignored child count; a count of name pairs
        /// that are skipped; a node count, then for each node its layer count, its layers and its
        /// batch count; and finally a segment entry count, each entry holding a key string, a node
        /// index, a segment count, the segment handles and then the batch handles. Nothing happens
        /// when the path is null or the file is missing.
        /// </summary>
        private void ReadBatchingFile()
        {
            if (StaticGeoFilePath != null && TalrolinStream.Exists(StaticGeoFilePath))
            {
                using (var stream = AssetStream.OpenRead(StaticGeoFilePath, false))
                {
                    using (var mStream = MoreReflection.BufferStream(stream))
                    {
                        // When buffering yields no stream, the batched mesh registry is left
                        // untouched.
                        if (mStream != null)
                        {
                            // The registry is cleared before the version check, so a version
                            // mismatch leaves it empty.
                            ColladaFactory.ClearBatchedColladaDb();
                            using (var read = new BinaryReader(mStream))
                            {
                                int fileVersion = read.ReadInt32();
                                if (FileVersion != fileVersion)
                                    return;

                                // Read only to move the reader past it.
                                read.ReadInt32(); // children count

                                // skip all children name
                                int numberOfsceneNodeNames = read.ReadInt32();
                                for (int i = 0; i < numberOfsceneNodeNames; ++i)
                                {
                                    read.ReadString(); // skip
                                    read.ReadString(); // skip
                                }

                                // read all batchsceneNodeInfos
                                int batchSceneNodeCount = read.ReadInt32();
                                // Replaces the shared list. In the LoadBatches path, Clear(true)
                                // has already disposed the previous materials.
                                BatchSceneNodes = new List<BatchSceneNodeInfos>();
                                for (int i = 0; i < batchSceneNodeCount; ++i)
                                {
                                    // Each node carries its own render layer list; its batch count
                                    // sizes the material slot array.
                                    int renderLayerCount = read.ReadInt32();
                                    int[] renderLayers = new int[renderLayerCount];
                                    for (int j = 0; j < renderLayerCount; ++j)
                                    {
                                        renderLayers[j] = read.ReadInt32();
                                    }
                                    int batchCount = read.ReadInt32();
                                    BatchSceneNodes.Add(new BatchSceneNodeInfos(renderLayers, batchCount));
                                }

                                // read segment infos
                                int numberOfSegmentInfos = read.ReadInt32();
                                int[] segmentHandles;
                                int[] batchHandles;

                                // Keys stay unresolved strings here; LoadBatches later turns them
                                // into mesh components with FindComponent_Quick.
                                SegmentInfosDict = new Tuple<string, SegmentInfos>[numberOfSegmentInfos];
                                for (int i = 0; i < numberOfSegmentInfos; ++i)
                                {
                                    string key = read.ReadString();
                                    int batchSceneNodeIdx = read.ReadInt32();
                                    int segmentCount = read.ReadInt32();
                                    segmentHandles = new int[segmentCount];
                                    for (int j = 0; j < segmentCount; j++)
                                        segmentHandles[j] = read.ReadInt32();
                                    batchHandles = new int[segmentCount];
                                    for (int j = 0; j < segmentCount; j++)
                                        batchHandles[j] = read.ReadInt32();
                                    SegmentInfosDict[i] = new Tuple<string, SegmentInfos>(key, new SegmentInfos(batchSceneNodeIdx, segmentHandles, batchHandles));

                                    // Example: key "Root/Wall_PIVOT:Mesh" yields "Wall_PIVOT:Mesh"
                                    // after the last slash, then "Wall_PIVOT" before the first
                                    // colon. The suffix check below then trims it to "Wall".
                                    var meshName = key.Split('/').Last().Split(':').First();
                                    // The six characters removed are exactly the length of
                                    // "_PIVOT".
                                    if (meshName.EndsWith("_PIVOT"))
                                        meshName = meshName.Substring(0, meshName.Length - 6);
                                    ColladaFactory.AddBatchedMesh(meshName);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills every batch material slot in two passes and stops once all slots are filled.
        /// Example: nodes with 3 and 2 batches give 5 slots; if the bound meshes fill 4 of them,
        /// the second pass fills the last one.
        /// </summary>
        private void CreateBatchMaterials()
        {
            // Materials must be created during the loding phase, otherwise, mosby would import the model ...
            // Find total batch count and create a material dictionary
            int totalBatchCount = 0;
            // The total counts slots over all nodes, including any already filled, and the early
            // returns compare against it.
            BatchSceneNodes.ForEach(x => totalBatchCount += x.Batches.Length);
            int loadedBatchCount = 0;
            // Slot filling follows the enumeration order of Segments, so the first mesh met that
            // refers to a batch gives its material to it.
            foreach (var meshBatchSegment in Segments)
            {
                Material[] batches = BatchSceneNodes[meshBatchSegment.Value.BatchSceneNodeIdx].Batches;
                int segmentIndex = 0;
                foreach (int batchHandle in meshBatchSegment.Value.BatchHandles)
                {
                    // Only empty slots are filled, and only for segment positions that exist among
                    // the mesh's parts; later meshes sharing the batch leave it unchanged.
                    if (batches[batchHandle] == null && segmentIndex < meshBatchSegment.Key.GetPartCount())
                    {
                        // Ressource does not exist, Clone mesh's segment material
                        var mat = meshBatchSegment.Key.Materials.ElementAt(segmentIndex).Clone(true);
                        // The clone gets an identity TexCoord0ScaleOffset, so the batch material
                        // carries no per-mesh tiling.
                        mat.GetParameter("TexCoord0ScaleOffset").SetValue(ScaleOffsetIdentity);
                        batches[batchHandle] = mat;
                        if (++loadedBatchCount == totalBatchCount)
                            return;
                    }
                    ++segmentIndex;
                }
            }

            // Create default material for missing batch resource
            foreach (BatchSceneNodeInfos batchSceneNodeInfos in BatchSceneNodes)
            {
                for (int batchIdx = 0; batchIdx < batchSceneNodeInfos.Batches.Length; ++batchIdx)
                {
                    if (batchSceneNodeInfos.Batches[batchIdx] == null)
                    {
                        // Slots that no bound mesh refers to get a default color material set to
                        // purple.
                        var mat = Material.CreateDefault(DefaultMaterialType.Color);
                        mat.GetParameter("color").SetValue(Color.Purple);
                        batchSceneNodeInfos.Batches[batchIdx] = mat;
                        if (++loadedBatchCount == totalBatchCount)
                            return;
                    }
                }
            }
        }

        /// <summary>
        /// Scale (1, 1) with offset (0, 0), the same value SetTexCoordScaleOffsets treats as
        /// unchanged.
        /// </summary>
        public static readonly Vector4 ScaleOffsetIdentity = new Vector4(1f, 1f, 0f, 0f);
        /// <summary>
        /// Filled by ReadBatchingFile and set to null at the end of a load that completes; null
        /// makes LoadBatches stop right after clearing.
        /// </summary>
        private Tuple<string, StaticBatchingComponent.SegmentInfos>[] SegmentInfosDict;

        [Category("Batching")]
        public bool OptimizeBufferForSpace { get; set; }

        /// <summary>
        /// Full reload in this order: clear, read or reuse the archive, resolve bindings, create
        /// materials, load each layer archive, bind or hide segments, hand the segments to the
        /// visibility manager, then free the original mesh data in a player build. The finally
        /// block always raises OnPostReloadBatch and, when Texture2DArray is disabled, refreshes
        /// the segment materials.
        /// </summary>
        [Verb("Load")]
        public void LoadBatches()
        {
            // Prepare
            OnPreReloadBatch?.Invoke();
            IntPtr[] meshComponentPtrs = null;
            try
            {
                // Load baked archive datas
                Clear(!SkipReadBatchingFile);
                if (!SkipReadBatchingFile)
                {
                    ReadBatchingFile();
                }
                else
                {
                    SkipReadBatchingFile = false;
                }
                // Returning here still runs the finally block but skips the post-load freeing
                // below.
                if (SegmentInfosDict == null)
                    return;


                // Restore firstPartIdx for each mesh
                List<SegmentInfos> notBindInfos = new List<SegmentInfos>();
                // Paths that resolve to no mesh component go to notBindInfos, and their segments
                // are hidden further down. Two keys resolving to the same component make Add throw
                // an ArgumentException.
                Segments = new Dictionary<MeshComponent, SegmentInfos>(SegmentInfosDict.Length);
                foreach (var kvp in SegmentInfosDict)
                {
                    MeshComponent mc = FindComponent_Quick(kvp.Item1) as MeshComponent;
                    if (mc != null)
                        Segments.Add(mc, kvp.Item2);
                    else
                        notBindInfos.Add(kvp.Item2);
                }

                // Before sorting batches, materials must be created so mosby can find them (engine calls back to .net)
                // Result is used inside engine to sort material in ascending order
                CreateBatchMaterials();

                // In a player without a runtime transform scene node, the original mesh buffers
                // are freed before the batches load. The captured pointer array is reused
                // afterwards for FreeMeshes_private.
                if (!UseRunTimeTransformSceneNode && !MainLoop.IsEditor)
                {
                    meshComponentPtrs = Segments.Keys.Select(m => m.Self).ToArray();
                    // The pin keeps the array in place while the native call reads it.
                    var pinnedMCPtrs = GCHandle.Alloc(meshComponentPtrs, GCHandleType.Pinned);
                    var meshComponentPtrsPinnedPtr = pinnedMCPtrs.AddrOfPinnedObject();
                    FreeMeshBuffers_private(meshComponentPtrsPinnedPtr, meshComponentPtrs.Length);
                    pinnedMCPtrs.Free();
                }

                // Load all archive render layer
                string staticGeoFilePath = StaticGeoFilePath;
                // The layer index doubles as the batchSceneNodeIdx given to the native loader and
                // as the archive suffix.
                int renderLayerIdx = 0;
                foreach (BatchSceneNodeInfos batchSceneNodeInfos in BatchSceneNodes)
                {
                    // Example: "Levels/Town.StaticGeo" with index 1 becomes
                    // "Levels/Town.StaticGeo.Layer1".
                    var archivePath = System.IO.Path.ChangeExtension(staticGeoFilePath, string.Format("{0}.Layer{1}", Ext, renderLayerIdx));
                    var pinnedRenderLayers = GCHandle.Alloc(batchSceneNodeInfos.RenderLayers, GCHandleType.Pinned);
                    var renderLayersPinnedPtr = pinnedRenderLayers.AddrOfPinnedObject();
                    bool isOK;
                    try
                    {
                        // The last argument: with animated separation, a node counts as animated
                        // when its first render layer is negative or it is the only node; without
                        // it, only a single node does. For example, with separation on, a node
                        // with layers [-1] passes true and a node with layers [2] among three
                        // nodes passes false.
                        isOK = LoadBatchSceneNode_private(
                            archivePath,
                            renderLayerIdx,
                            renderLayersPinnedPtr,
                            batchSceneNodeInfos.RenderLayers.Length,
                            OptimizeBufferForSpace,
                            UseAnimatedMeshSeparation ?
                            batchSceneNodeInfos.RenderLayers[0] < 0 || BatchSceneNodes.Count == 1 : BatchSceneNodes.Count == 1);
                        // One failed layer drops all batches, materials and bindings, and later
                        // layers are not attempted.
                        if (!isOK)
                        {
                            Clear(true);
                            return;
                        }
                    }
                    finally
                    {
                        // The pin is released even if the native call throws.
                        pinnedRenderLayers.Free();
                    }
                    ++renderLayerIdx;
                }

                // Create scene node for runtime in editor
                if (MainLoop.IsEditor || UseRunTimeTransformSceneNode)
                { // in editor, mesh scene node transform are sync when mesh component is cooked
                  // create a duplicate mesh scene node. Or compare vertex count.
                    List<MeshComponent> forgottenMeshComponents = new List<MeshComponent>();
                    // A mesh is bound only when every part's vertex count equals its segment's
                    // vertex count. For example, a part with 120 vertices against a segment
                    // reporting 118 leaves the whole mesh unbound and its segments hidden.
                    foreach (var entry in Segments)
                    {
                        bool needBind = true;
                        int segmentIdx = 0;
                        foreach (int segmentHandle in entry.Value.SegmentHandles)
                        {
                            int meshVertexCount = entry.Key.GetPart(segmentIdx++).VertexCount;
                            int batchVertexCount = GetSegmentVertexCount_private(entry.Value.BatchSceneNodeIdx, segmentHandle);
                            if (meshVertexCount != batchVertexCount)
                            {
                                needBind = false;
                                break;
                            }
                        }
                        if (!needBind)
                        {
                            forgottenMeshComponents.Add(entry.Key);
                            notBindInfos.Add(entry.Value);
                        }
                        else
                        {
                            SetDriverBindings(entry.Key, entry.Value);
                        }
                    }

                    // Removal waits until the loop ends, because changing a Dictionary while it is
                    // being enumerated throws.
                    forgottenMeshComponents.ForEach(x => Segments.Remove(x));
                    SetTexCoordScaleOffsets(Segments.Keys, 0);
                }
                else
                {
                    // In a player without a runtime transform scene node, nothing is rebound; only
                    // inactive meshes have their segments hidden.
                    foreach (var entry in Segments)
                    {
                        if (!entry.Key.Active)
                            notBindInfos.Add(entry.Value);
                    }
                }

                // The baked children are meant to be deactivated
                if (PvsManagerExtensions.GetVisibilityManager(this.World) != null)
                {
                    // Each bound mesh is given to the visibility manager together with its node's
                    // batch mesh and its pinned segment handles.
                    foreach (var entry in Segments)
                    {
                        var pinnedPtrs = GCHandle.Alloc(entry.Value.SegmentHandles, GCHandleType.Pinned);
                        var pinnedPtr = pinnedPtrs.AddrOfPinnedObject();
                        PvsManagerExtensions.GetVisibilityManager(this.World).SetPvsHandles(entry.Key.Self, GetBatchMesh_private(entry.Value.BatchSceneNodeIdx), pinnedPtr, entry.Value.SegmentHandles.Length);
                        pinnedPtrs.Free();
                    }
                }
                // This covers both unresolved paths and meshes rejected for vertex count or
                // inactivity.
                notBindInfos.ForEach(x => SetSegmentsVisibility(x, false));
                // Re-applies the managed shadow flag to the freshly loaded batches.
                SetCastShadow_private(castShadow);
                // Marks the archive entries as consumed; the next load either reads the file again
                // or uses what the path setter read.
                SegmentInfosDict = null;
            }
            finally
            {
                // Runs on every exit from the try block, including the early returns.
                OnPostReloadBatch?.Invoke();
                if (!Texture2DArray.Enabled)
                    UpdateAllSegmentsMaterial();
            }

            // Post load, free objects
            if (!MainLoop.IsEditor)
            {
                // Reached only when the try block finished without returning. In a player without
                // a runtime transform scene node, the original meshes are freed through the
                // pointers captured before the layers loaded, their material caches are cleared,
                // and the method ends.
                if (!UseRunTimeTransformSceneNode)
                {
                    var pinnedMCPtrs = GCHandle.Alloc(meshComponentPtrs, GCHandleType.Pinned);
                    var meshComponentPtrsPinnedPtr = pinnedMCPtrs.AddrOfPinnedObject();
                    FreeMeshes_private(meshComponentPtrsPinnedPtr, meshComponentPtrs.Length);
                    pinnedMCPtrs.Free();

                    Segments.ForEach(x => x.Key.ClearMaterialCache(true));
                    return;
                }
                else
                { // Immediate copy extra streams ...
                    int totalSize = 0;
                    // With a runtime transform scene node, each bound mesh gets its missing vertex
                    // streams copied at once, and each call's result is added to totalSize.
                    Segments.ForEach(x => totalSize += CopyMissingVertexStreams(x.Key, x.Value));
                }

                if (UseAnimatedMeshSeparation)
                {
                    // A mesh's transform scene node is marked never dirty when the first render
                    // layer of its batch scene node is positive.
                    Segments.ForEach(x => x.Key.SetTransformSceneNodeIsNeverDirty((BatchSceneNodes[x.Value.BatchSceneNodeIdx].RenderLayers[0] > 0)));
                }
            }
        }

        /// <summary>
        /// Returns the bound meshes of one batch scene node, or an empty list when none match.
        /// </summary>
        public List<MeshComponent> GetAnimatedMeshComponent(int batchSceneNodeIdx)
        {
            List<MeshComponent> result = new List<MeshComponent>();

            Segments.Where(x => x.Value.BatchSceneNodeIdx == batchSceneNodeIdx)
                .ForEach(x => result.Add(x.Key));

            return result;
        }

        /// <summary>
        /// Four bytes per reported color; for example, 1000 colors give a 4000-byte array that the
        /// native side fills through the pin.
        /// </summary>
        public byte[] GetAllVertexColors(int idx)
        {
            var count = GetVertexColorsCount_private(idx);
            var values = new byte[count * 4];
            using (var buffer = new PinnedPointer(values))
            {
                GetVertexColors_private(idx, buffer);
            }
            return values;

        }

        /// <summary>
        /// The native side receives only a pointer, so pass an array shaped like
        /// GetAllVertexColors' result, with four bytes per reported color.
        /// </summary>
        public void SetAllVertexColors(int idx, byte[] colors)
        {
            var count = GetVertexColorsCount_private(idx);
            using (var buffer = new PinnedPointer(colors))
            {
                SetVertexColors_private(idx, buffer);
            }
        }

        public int GetBatchSceneNodesCount()
        {
            return BatchSceneNodes.Count;
        }

        /// <summary>
        /// Shows or hides every segment of one binding within its batch scene node.
        /// </summary>
        private void SetSegmentsVisibility(SegmentInfos infos, bool visible)
        {
            foreach (int h in infos.SegmentHandles)
            {
                SetSegmentVisibility(infos.BatchSceneNodeIdx, h, visible);
            }
        }

        /// <summary>
        /// Returns false and changes nothing when the mesh is not bound.
        /// </summary>
        private bool SetSegmentsVisibility(MeshComponent mc, bool visible)
        {
            SegmentInfos infos;
            if (Segments.TryGetValue(mc, out infos))
            {
                SetSegmentsVisibility(infos, visible);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only active bound meshes are passed, and the native call is skipped when there are none.
        /// </summary>
        private void SetMeshSceneNodesVisibility(bool visible)
        {
            IntPtr[] meshComponentPtrs = Segments.Keys.Where(x => x.Active).Select(m => m.Self).ToArray();
            if (meshComponentPtrs.Length > 0)
            {
                var pinnedMCPtrs = GCHandle.Alloc(meshComponentPtrs, GCHandleType.Pinned);
                var meshComponentPtrsPinnedPtr = pinnedMCPtrs.AddrOfPinnedObject();
                SetMeshSceneNodesVisibility_private(meshComponentPtrsPinnedPtr, meshComponentPtrs.Length, visible);
                pinnedMCPtrs.Free();
            }
        }

        /// <summary>
        /// Does nothing unless running in the editor or with a runtime transform scene node, the
        /// same condition LoadBatches uses before binding.
        /// </summary>
        private void SetDriverBindings(MeshComponent meshComponent, SegmentInfos infos)
        {
            if (MainLoop.IsEditor || UseRunTimeTransformSceneNode)
            {
                var pinnedSHs = GCHandle.Alloc(infos.SegmentHandles, GCHandleType.Pinned);
                var pinnedPtr = pinnedSHs.AddrOfPinnedObject();
                SetDriverBindings(meshComponent.Self, infos.BatchSceneNodeIdx, pinnedPtr);
                pinnedSHs.Free();
            }
        }

        private void ResetDriverBindings(IEnumerable<MeshComponent> meshComponents)
        {
        }

        /// <summary>
        /// This wrapper and the ones below forward to the native object through base.Self.
        /// </summary>
        protected void FreeMeshBuffers_private(IntPtr meshComponentPtrs, int count)
        {
            StaticBatchingComponent_FreeMeshBuffers_private(( base.Self ), meshComponentPtrs, count);
        }

        protected void FreeMeshes_private( IntPtr meshComponentPtrs,  int count)
        {
            StaticBatchingComponent_FreeMeshes_private(( base.Self ), meshComponentPtrs, count);
        }
        protected IntPtr GetBatchMesh_private( int batchSceneNodeIdx)
        {
            return StaticBatchingComponent_GetBatchMesh_private(( base.Self ), batchSceneNodeIdx);
        }
        /// <summary>
        /// Returns 0 without a runtime transform scene node. Otherwise a node whose first render
        /// layer is negative counts as static, and in the editor false is passed regardless.
        /// </summary>
        private int CopyMissingVertexStreams(MeshComponent meshComponent, SegmentInfos infos)
        {
            if (UseRunTimeTransformSceneNode)
            {
                bool isStatic = (BatchSceneNodes[infos.BatchSceneNodeIdx].RenderLayers[0] < 0);
                var pinnedSHs = GCHandle.Alloc(infos.SegmentHandles, GCHandleType.Pinned);
                var pinnedPtr = pinnedSHs.AddrOfPinnedObject();
                // tricky: In editor, even in the animatedSN we may copy additional materials because they may become not visibile
                // eg: animation changes
                var sum = CopyMissingVertexStreams(meshComponent.Self, infos.BatchSceneNodeIdx, pinnedPtr, MainLoop.IsEditor ? false : isStatic);
                pinnedSHs.Free();
                return sum;
            }
            return 0;
        }

        /// <summary>
        /// Update all segment materials.
        /// Update is done by native layer.
        /// </summary>
        public void UpdateAllSegmentsMaterial()
        {
            UpdateSegmentsMaterial(Segments.Keys);
        }

        /// <summary>
        /// For each bound mesh, every material's TexCoord0ScaleOffset is reset to identity before
        /// the native side refreshes the segment materials. Unbound meshes are skipped.
        /// </summary>
        public void UpdateSegmentsMaterial(IEnumerable<MeshComponent> meshComponents)
        {
            foreach (var mc in meshComponents)
            {
                SegmentInfos infos;
                if (Segments.TryGetValue(mc, out infos))
                {
                    foreach (Material mat in mc.Materials)
                    {
                        var scaleOffset = mat.GetParameter("TexCoord0ScaleOffset");
                        if (scaleOffset.IsValid)
                        {
                            scaleOffset.SetValue(ScaleOffsetIdentity);
                        }
                    }
                    var pinnedSHs = GCHandle.Alloc(infos.SegmentHandles, GCHandleType.Pinned);
                    var pinnedPtr = pinnedSHs.AddrOfPinnedObject();
                    UpdateSegmentsMaterial(mc.Self, infos.BatchSceneNodeIdx, pinnedPtr);
                    pinnedSHs.Free();
                }
            }
        }

        /// <summary>
        /// Returns one material per segment of the mesh, or an empty list when it is unbound. The
        /// lookup goes through the world's static batching component rather than this instance.
        /// </summary>
        public unsafe List<Material> GetBatchMaterials(MeshComponent mesh)
        {
            List<Material> result = new List<Material>();
            var segInfos = GetSegmentInfos(mesh);
            if (segInfos != null)
            {
                int idx = segInfos.BatchSceneNodeIdx;
                foreach (var i in segInfos.SegmentHandles)
                {
                    // These locals receive the native outputs through their addresses, which is
                    // why the method is unsafe.
                    IntPtr m = default(IntPtr);
                    IntPtr attr = default(IntPtr);
                    this.World.GetStaticBatching().GetBatchMaterial(idx, i, new IntPtr(&m), new IntPtr(&attr));
                    // Only the material handle is wrapped; the attribute map output is not used.
                    result.Add(Material.FromHandle(m, false));
                }
            }
            return result;
        }

        /// <summary>
        /// If LoadBatches throws, Reload stays true and the next scheduled update tries again.
        /// </summary>
        private void UpdateImpl()
        {
            if (Reload)
            {
                LoadBatches();

                Reload = false;
            }
        }

        /// <summary>
        /// Schedules an update on every editor tick; it only does work when Reload is set.
        /// </summary>
        public override void OnEditorUpdate()
        {
            this.World.RenderContext.Run(() => UpdateImpl());
        }

        /// <summary>
        /// A static hook shared by all instances; its default, strip, returns its input unchanged.
        /// </summary>
        public static Func<IEnumerable<GameObject>, IEnumerable<GameObject>> stripFunction = strip;

        public static IEnumerable<GameObject> strip(IEnumerable<GameObject> m) { return m; }

        /// <summary>
        /// Always reports an empty box.
        /// </summary>
        public override AxisBox3 WorldBoundingBox
        {
            get { return AxisBox3.Empty; }
        }

        // Preload methods, causes the delegate to be preloaded and not be disposed
        static SegmentCompileCallback SegmentCompileCallbackDelegate;
        /// <summary>
        /// Together with SegmentCompileCallbackDelegate, it holds the delegates registered by the
        /// static constructor.
        /// </summary>
        static BatchMaterialCallback BatchMaterialCallbackDelegate;

        /// <summary>
        /// Creates the native object and makes it this component's base.Self.
        /// </summary>
        protected override void ConstructNative() => InitSelf(StaticBatchingComponent_Construct(), true);
        protected void ClearBatchSceneNodes_private()
        {
            StaticBatchingComponent_ClearBatchSceneNodes_private(( base.Self ));
        }
        /// <summary>
        /// The path is encoded by the UTF-8 marshaler and read back with PtrToStringAnsi before the
        /// native call. If the marshaler returns zero, the original string is passed. The native
        /// buffer is released after the call.
        /// </summary>
        protected void BakeBatchSceneNode_private(string archivePath, int batchSceneNodeIdx, IntPtr meshComponents, int count, IntPtr quantizationTypes, int batchSeparationConfig)
        {
            IntPtr MarshalResult = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(archivePath);
            archivePath = MarshalResult == IntPtr.Zero ? archivePath : Marshal.PtrToStringAnsi(MarshalResult);
            StaticBatchingComponent_BakeBatchSceneNode_private(( base.Self ), archivePath, batchSceneNodeIdx, meshComponents, count, quantizationTypes, batchSeparationConfig);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(MarshalResult);
        }
        /// <summary>
        /// Same string handling as BakeBatchSceneNode_private; the native success flag is returned
        /// unchanged.
        /// </summary>
        protected bool LoadBatchSceneNode_private(string archivePath, int batchSceneNodeIdx, IntPtr renderLayers, int renderLayerCount, bool optimizeBufferForSpace, bool isAnimated)
        {
            IntPtr MarshalResult = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(archivePath);
            archivePath = MarshalResult == IntPtr.Zero ? archivePath : Marshal.PtrToStringAnsi(MarshalResult);
            var result = StaticBatchingComponent_LoadBatchSceneNode_private(( base.Self ), archivePath, batchSceneNodeIdx, renderLayers, renderLayerCount, optimizeBufferForSpace, isAnimated);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(MarshalResult);
            return result;
        }
        public void SetSegmentVisibility(int batchSceneNodeIdx, int segmentHandle, bool visible)
        {
            StaticBatchingComponent_SetSegmentVisibility(( base.Self ), batchSceneNodeIdx, segmentHandle, visible);
        }
        public void SetSegmentMaterial(int batchSceneNodeIdx, int segmentHandle, IntPtr materialPtr, IntPtr attributeMapPtr)
        {
            StaticBatchingComponent_SetSegmentMaterial(( base.Self ), batchSceneNodeIdx, segmentHandle, materialPtr, attributeMapPtr);
        }
        protected int GetSegmentVertexCount_private(int batchSceneNodeIdx, int segmentHandle)
        {
            return StaticBatchingComponent_GetSegmentVertexCount_private(( base.Self ), batchSceneNodeIdx, segmentHandle);
        }
        public int GetSegmentBatch(int batchSceneNodeIdx, int segment)
        {
            return StaticBatchingComponent_GetSegmentBatch(( base.Self ), batchSceneNodeIdx, segment);
        }
        public void GetBatchMaterial(int batchSceneNodeIdx, int segment, IntPtr material, IntPtr attributeMap)
        {
            StaticBatchingComponent_GetBatchMaterial(( base.Self ), batchSceneNodeIdx, segment, material, attributeMap);
        }
        public int GetBatchCount(int batchSceneNodeIdx)
        {
            return StaticBatchingComponent_GetBatchCount(( base.Self ), batchSceneNodeIdx);
        }
        protected void SetMeshSceneNodeVisibility_private(IntPtr meshComponentPtr, bool visible)
        {
            StaticBatchingComponent_SetMeshSceneNodeVisibility_private(( base.Self ), meshComponentPtr, visible);
        }
        protected void SetMeshSceneNodesVisibility_private(IntPtr meshComponents, int count, bool visible)
        {
            StaticBatchingComponent_SetMeshSceneNodesVisibility_private(( base.Self ), meshComponents, count, visible);
        }

        public void SetDriverBindings(IntPtr meshComponentPtr, int batchSceneNodeIdx, IntPtr segmentHandles)
        {
            StaticBatchingComponent_SetDriverBindings(( base.Self ), meshComponentPtr, batchSceneNodeIdx, segmentHandles);
        }
        public void ResetDriverBindings(IntPtr meshComponentPtrs, int count)
        {
            StaticBatchingComponent_ResetDriverBindings(( base.Self ), meshComponentPtrs, count);
        }
        /// <summary>
        /// Reports the native loading state; LoadBatches itself does not wait on it.
        /// </summary>
        public bool IsLoadingCompleted()
        {
            return StaticBatchingComponent_IsLoadingCompleted(( base.Self ));
        }
        public void SetTintBatches(bool tintBatches)
        {
            StaticBatchingComponent_SetTintBatches(( base.Self ), tintBatches);
        }
        public void UpdateSegmentsMaterial(IntPtr meshComponentPtr, int batchSceneNodeIdx, IntPtr segmentHandles)
        {
            StaticBatchingComponent_UpdateSegmentsMaterial(( base.Self ), meshComponentPtr, batchSceneNodeIdx, segmentHandles);
        }
        protected void SetCastShadow_private(bool castShadow)
        {
            StaticBatchingComponent_SetCastShadow_private(( base.Self ), castShadow);
        }
        /// <summary>
        /// Same UTF-8 string handling as the archive path wrappers.
        /// </summary>
        public void SetTechniqueModifierEnable(string techniqueModifier, bool enable)
        {
            IntPtr MarshalResult = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(techniqueModifier);
            techniqueModifier = MarshalResult == IntPtr.Zero ? techniqueModifier : Marshal.PtrToStringAnsi(MarshalResult);
            StaticBatchingComponent_SetTechniqueModifierEnable(( base.Self ), techniqueModifier, enable);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(MarshalResult);
        }

        /// <summary>
        /// Replaces the handler set by the static constructor for the whole process. The caller
        /// must keep its delegate referenced, as the static constructor does with its own.
        /// </summary>
        public static void SetSegmentCompileCallback(SegmentCompileCallback segmentCompile)
        {
            StaticBatchingComponent_SetSegmentCompileCallback(segmentCompile);
        }

        /// <summary>
        /// Also replaces a process-wide handler; the same rule about keeping the delegate
        /// referenced applies.
        /// </summary>
        public static void SetBatchMaterialCallback(BatchMaterialCallback getMaterial)
        {
            StaticBatchingComponent_SetBatchMaterialCallback(getMaterial);
        }

        protected int GetVertexColorsCount_private(int batchSceneNodeIdx)
        {
            return StaticBatchingComponent_GetVertexColorsCount_private(( base.Self ), batchSceneNodeIdx);
        }
        protected void GetVertexColors_private(int batchSceneNodeIdx, IntPtr data)
        {
            StaticBatchingComponent_GetVertexColors_private(( base.Self ), batchSceneNodeIdx, data);
        }
        protected void SetVertexColors_private(int batchSceneNodeIdx, IntPtr data)
        {
            StaticBatchingComponent_SetVertexColors_private(( base.Self ), batchSceneNodeIdx, data);
        }

        public int CopyMissingVertexStreams(IntPtr meshComponentPtr, int batchSceneNodeIdx, IntPtr segmentHandles, bool hasTransformationAnimation)
        {
            return StaticBatchingComponent_CopyMissingVertexStreams(( base.Self ), meshComponentPtr, batchSceneNodeIdx, segmentHandles, hasTransformationAnimation);
        }
        public global::System.IntPtr GetStreamingSceneNode(int layer)
        {
            return StaticBatchingComponent_GetStreamingSceneNode(( base.Self ), layer);
        }

        /// <summary>
        /// The value lives only on the native object, so the constructor's assignment goes straight
        /// to base.Self.
        /// </summary>
        public bool UseRunTimeTransformSceneNode
        {
            get { return StaticBatchingComponent_GetUseRunTimeTransformSceneNode(( base.Self )); }
            set
            {
                StaticBatchingComponent_SetUseRunTimeTransformSceneNode(( base.Self ), value);
            }
        }

        public bool UseAnimatedMeshSeparation
        {
            get { return StaticBatchingComponent_GetUseAnimatedMeshSeparation(( base.Self )); }
            set
            {
                StaticBatchingComponent_SetUseAnimatedMeshSeparation(( base.Self ), value);
            }
        }

        /// <summary>
        /// Static and process-wide: no instance pointer is passed.
        /// </summary>
        public static bool IsRunTimeSoftwareTransformSceneNodeMultiThread
        {
            get { return StaticBatchingComponent_GetIsRunTimeSoftwareTransformSceneNodeMultiThread(); }
            set
            {
                StaticBatchingComponent_SetIsRunTimeSoftwareTransformSceneNodeMultiThread(value);
            }
        }

        public static int RunTimeSoftwareTransformSceneNodeMultiThreadMultiBufferCount
        {
            get { return StaticBatchingComponent_GetRunTimeSoftwareTransformSceneNodeMultiThreadMultiBufferCount(); }
            set
            {
                StaticBatchingComponent_SetRunTimeSoftwareTransformSceneNodeMultiThreadMultiBufferCount(value);
            }
        }

        /// <summary>
        /// Also native-backed, and read by CollectMeshComponents to choose the enumeration.
        /// </summary>
        public bool BatchInactiveMesh
        {
            get { return StaticBatchingComponent_GetBatchInactiveMesh(( base.Self )); }
            set
            {
                StaticBatchingComponent_SetBatchInactiveMesh(( base.Self ), value);
            }
        }

        #region IFastAccess implementation

        /// <summary>
        /// Level 0 addresses this class's tokens from QueryFastTokenFromKey, and deeper levels go
        /// to the base with the level reduced by one. An unknown token throws FastAccessException,
        /// and a value of the wrong type throws InvalidCastException.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level == 0)
            {
                switch (token)
                {
              // Tokens 14 (IsDirty) and 18 (WorldBoundingBox) are read-only, so writes to them are
              // ignored.
              case 14:
                break;
              case 18:
                break;
              case 1:
                  UnresolvedSegments = (Dictionary<MeshComponent, SegmentInfos>)value;
                  break;
              case 2:
                  OnPreUpdateBatches = (Action)value;
                  break;
              case 3:
                  OnPreReloadBatch = (Action)value;
                  break;
              case 4:
                  OnPostReloadBatch = (Action)value;
                  break;
              // Tokens 5 to 7 write the backing fields directly: no file read and no native call
              // happen.
              case 5:
                  staticGeoFilePath = (string)value;
                  break;
              case 6:
                  useBaseFileName = (bool)value;
                  break;
              case 7:
                  castShadow = (bool)value;
                  break;
              // Unlike token 5, this goes through the setter, which reads the archive and sets
              // SkipReadBatchingFile.
              case 8:
                  this.StaticGeoFilePath = (string)value;
                  break;
              case 9:
                  SkipReadBatchingFile = (bool)value;
                  break;
              case 10:
                  Reload = (bool)value;
                  break;
              case 11:
                  BatchSkinnedMesh = (bool)value;
                  break;
              case 12:
                  StripOriginalMeshesBuffers = (bool)value;
                  break;
              case 13:
                  this.UseBaseFileName = (bool)value;
                  break;
              case 15:
                  RenderingLayer = (int)value;
                  break;
              // Through the property, so the native side is updated when the value changes.
              case 16:
                  CastShadow = (bool)value;
                  break;
              case 17:
                  OptimizeBufferForSpace = (bool)value;
                  break;
              case 19:
                  UseRunTimeTransformSceneNode = (bool)value;
                  break;
              case 20:
                  UseAnimatedMeshSeparation = (bool)value;
                  break;
              case 21:
                  BatchInactiveMesh = (bool)value;
                  break;
              default:
                    throw new FastAccessException(token);
                }
            }
            else
            {
                // Each level up the hierarchy removes one from the level.
                base.SetFastValueAtLevel(token, level - 1, value);
            }
        }

        /// <summary>
        /// Mirrors SetFastValue: level 0 reads this class's members by token, deeper levels go to
        /// the base with the level reduced by one, and unknown tokens throw FastAccessException.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            object result;

            if (level == 0)
            {
                switch (token)
                {
            case 1:
                result = UnresolvedSegments;
                break;
            case 2:
                result = OnPreUpdateBatches;
                break;
            case 3:
                result = OnPreReloadBatch;
                break;
            case 4:
                result = OnPostReloadBatch;
                break;
            case 5:
                result = staticGeoFilePath;
                break;
            case 6:
                result = useBaseFileName;
                break;
            case 7:
                result = castShadow;
                break;
            case 8:
                result = this.StaticGeoFilePath;
                break;
            case 9:
                result = SkipReadBatchingFile;
                break;
            case 10:
                result = Reload;
                break;
            case 11:
                result = BatchSkinnedMesh;
                break;
            case 12:
                result = StripOriginalMeshesBuffers;
                break;
            case 13:
                result = this.UseBaseFileName;
                break;
            // Read-only tokens can be read here even though SetFastValue ignores writes to them.
            case 14:
                    result = IsDirty;
                    break;
                case 15:
                    result = RenderingLayer;
                    break;
                case 16:
                    result = CastShadow;
                    break;
                case 17:
                    result = OptimizeBufferForSpace;
                    break;
                case 18:
                    result = WorldBoundingBox;
                    break;
                  case 19:
                    result = UseRunTimeTransformSceneNode;
                    break;
                  case 20:
                    result = UseAnimatedMeshSeparation;
                    break;
                  case 21:
                    result = BatchInactiveMesh;
                    break;
              default:
                    throw new FastAccessException(token);
                }
            }
            else
            {
                result = base.GetFastValueAtLevel(token, level - 1);
            }

            return result;
        }

        /// <summary>
        /// Built lazily on the first query and never rebuilt.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Synchronized, so only one thread at a time can build the map or look up a token. A name
        /// found here returns its token with the level in bits 24 and up; for example "Reload" at
        /// level 2 gives 10 | (2 &lt;&lt; 24) = 33554442. Names not found are passed to the scene
        /// node lookup with level + 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected new static int QueryFastTokenFromKey(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
                __FastAccessMap = new Dictionary<FastTokenKey, int>(21) {
                {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.StaticBatchingComponent", "UnresolvedSegments"), 1},
                {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.StaticBatchingComponent", "OnPreUpdateBatches"), 2},
                {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.StaticBatchingComponent", "OnPreReloadBatch"), 3},
                {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.StaticBatchingComponent", "OnPostReloadBatch"), 4},
                {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.StaticBatchingComponent", "staticGeoFilePath"), 5},
                {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.StaticBatchingComponent", "useBaseFileName"), 6},
                {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.StaticBatchingComponent", "castShadow"), 7},
                {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.StaticBatchingComponent", "StaticGeoFilePath"), 8},
                {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.StaticBatchingComponent", "SkipReadBatchingFile"), 9},
                {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.StaticBatchingComponent", "Reload"), 10},
                {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.StaticBatchingComponent", "BatchSkinnedMesh"), 11},
                {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.StaticBatchingComponent", "StripOriginalMeshesBuffers"), 12},
                {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.StaticBatchingComponent", "UseBaseFileName"), 13},
                {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.StaticBatchingComponent", "IsDirty"), 14},
                {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.StaticBatchingComponent", "RenderingLayer"), 15},
                {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.StaticBatchingComponent", "CastShadow"), 16},
                {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.StaticBatchingComponent", "OptimizeBufferForSpace"), 17},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.StaticBatchingComponent", "WorldBoundingBox"), 18},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.StaticBatchingComponent", "UseRunTimeTransformSceneNode"), 19},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.StaticBatchingComponent", "UseAnimatedMeshSeparation"), 20},
                   {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.StaticBatchingComponent", "BatchInactiveMesh"), 21},
               };

            // The tokens 1 to 21 stay below bit 24, so OR-ing in the shifted level does not
            // disturb them.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out int result))
                result = SceneNodeComponent.GetSceneNodeFastToken(fastTokenKey, level + 1);
            else
                result |= (level << 24);

            return result;
        }
        #endregion
    }
}
