/*
 * Packs triangles from many mesh components into shared, fixed-size instanced mesh blocks. Blocks
 * are grouped by material and block size, and the manager keeps them in step with each source
 * object's world transform. Register reads the rule set named by a collector's RuleID from
 * Database and decides, part by part, whether to skip the part, copy it as an ordinary mesh, or
 * batch it. A batched part is cut into blocks by a MeshDescriptor shared per mesh DataID, each
 * block gets a slot in an InstanceData pool, and the block's data is written into that slot.
 * OnBeforeRender rewrites the world-matrix attributes of changed objects, while Unregister blanks
 * the slots, returns them and disposes everything created. Pools, layouts and collectors are
 * reference counted through FastAccessMapping registries, and the Set and Delete verbs with their
 * properties edit Database from the editor.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Game.Components.Graphics._3D
{
    [Component("Graphics/InstanceBatchingManager", false)]
    [KeepInHeadlessMode(false)]
    public partial class InstanceBatchingManager : Component, Game.Utils.FastAccessMapping<InstanceBatchingCollector, InstanceBatchingManager.InstanceBatchingCollectorData>.IFastAccessRegistryFunc
    {
        /// <summary>
        /// Passed to BatchingUtils.PartititionVertexIndexData as its start vertex offset argument
        /// whenever a part is cut into blocks for one block size.
        /// </summary>
        private const int START_VERTEX_OFFSET = -1;
        /// <summary>
        /// Fallback process name, used when BatchProcessName is set to null or empty while Database
        /// is empty, and when CurrentBatchProcess is set to a name not in Database.
        /// </summary>
        private const string BatchProcessName_Default = "Default";

        /// <summary>
        /// Looks the manager up as a global component of the running world on every call; nested
        /// classes such as MeshDescriptor reach the shared registries through it instead of holding
        /// a reference.
        /// </summary>
        public static InstanceBatchingManager GetInstance()
        {
            return
                GameApplication.Instance
                .World
                .GetGlobalComponent<InstanceBatchingManager>();
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            {
                // Collector registry; each collector registered here gets a fresh
                // InstanceBatchingCollectorData, so its SourceData and TargetData live in the
                // registry entry that Register stores in the collector's REG.
                FastAccessMap =
                    new Game.Utils.FastAccessMapping<InstanceBatchingCollector, InstanceBatchingCollectorData>
                    (
                        (x) => new InstanceBatchingCollectorData(),
                        true
                    );
            }
            {
                // Shares one InstanceTechniqueAttributeDescriptor per technique attribute
                // descriptor between the per-part RawData entries and the per-pool
                // InstanceDescriptor_cl entries that register it.
                FastAccessInstanceTechniqueAttributeDescriptorMap =
                    new Game.Utils.FastAccessMapping<TechniqueAttributeDescriptor, InstanceTechniqueAttributeDescriptor>
                    (
                        (x) => new InstanceTechniqueAttributeDescriptor(ref x),
                        false
                    );
            }
            {
                // The value for each material/block-size key is a batch id taken from NextIndex
                // and later used as the index into InstanceDataList. The lambda reads
                // FastAccessInstanceIdMap only when a key is first registered, and by then the
                // field has been assigned.
                FastAccessInstanceIdMap =
                    new Game.Utils.FastAccessMapping<HashKey_cl, int>
                    (
                        (x) => FastAccessInstanceIdMap.NextIndex(),
                        false
                    );
            }
            {
                // Root for every object this manager creates: the per-pool objects holding
                // instance meshes and the holder objects for NoBatch_Keep copies. Like each
                // per-pool object under it, the root is marked CanSave = false.
                InstanceBatchingGameObject = GameObject.AddGameObject(null, "InstanceBatching");
                InstanceBatchingGameObject.CanSave = false;
            }
            {
                SetTemplateOverride(TName.PropertyName("Database"), true);
            }
            // When Database has entries, the first stored process is selected through the
            // CurrentBatchProcess setter, which also loads its rules into the editing properties.
            // When Database is empty, only the name is reset to Default.
            if (BatchProcessNameMap.Count > 0)
            {
                CurrentBatchProcess = BatchProcessNameMap.Keys.First();
            }
            else
            {
                BatchProcessName = BatchProcessName_Default;
            }
        }

        protected override void OnDestroy()
        {
            FastAccessMap = null;
            {
                FastAccessInstanceTechniqueAttributeDescriptorMap = null;
            } {
                FastAccessInstanceIdMap = null;
            }

            // Clearing each InstanceData removes and disposes every InstanceMesh's MeshComponent
            // and cloned material. Null entries are slots already freed by DestroyInstanceData.
            for (int i = 0; i < InstanceDataList.Count; ++i)
            {
                if (InstanceDataList[i] != null)
                {
                    InstanceDataList[i].Clear();
                }
            }
            InstanceDataList.Clear();

            // BatchedObjectSet collects the per-pool game objects made by
            // CreateInstanceDescriptor, so they are destroyed here before the root itself.
            foreach (var go in BatchedObjectSet)
            {
                go.Destroy();
            }

            BatchedObjectSet.Clear();

            InstanceBatchingGameObject.Destroy();
            InstanceBatchingGameObject = null;

            base.OnDestroy();
        }

        /// <summary>
        /// Runs before rendering and pushes world transforms for every registered collector. The
        /// public TransferWorldMatrixData skips meshes whose transform equals the last one written,
        /// so an unmoving object costs one matrix comparison per mesh.
        /// </summary>
        public override void OnBeforeRender(RenderInfo renderInfo)
        {
            FastAccessMap.GetAll().ForEach(x => TransferWorldMatrixData(x.K));
        }

        /// <summary>
        /// When true, the copied parts made for NoBatch_Keep in Register are created with
        /// MeshOptions.Default; when false, with MeshOptions.BufferPerEntity.
        /// </summary>
        static bool USE_SINGLE_BUFFER = true;
        /// <summary>
        /// When true, Register calls UnbindAllVertexBuffers on a source mesh component after
        /// copying one of its NoBatch_Keep parts.
        /// </summary>
        static bool USE_UNBIND_BUFFER = true;

        private GameObject InstanceBatchingGameObject = null;
        /// <summary>
        /// CreateInstanceDescriptor adds each per-pool game object here so that OnDestroy can
        /// destroy it.
        /// </summary>
        private HashSet<GameObject> BatchedObjectSet = new HashSet<GameObject>();

        /// <summary>
        /// Register stores the registry entry returned for a collector in that collector's REG; V
        /// of that entry holds the collector's SourceData and TargetData.
        /// </summary>
        [Browsable(false)]
        [TemplateIgnore(true)]
        public Game.Utils.FastAccessMapping<InstanceBatchingCollector, InstanceBatchingCollectorData> FastAccessMap { get; set; } = null;
        /// <summary>
        /// Reference counted: each RawData and each InstanceDescriptor_cl registers its technique
        /// attribute descriptor here and unregisters it when destroyed.
        /// </summary>
        public Game.Utils.FastAccessMapping<TechniqueAttributeDescriptor, InstanceTechniqueAttributeDescriptor> FastAccessInstanceTechniqueAttributeDescriptorMap = null;
        /// <summary>
        /// Maps a material/block-size key to a batch id. The entry's RefCount tells
        /// RegisterInstanceId and UnregisterInstanceId when to create or destroy the InstanceData
        /// at that id.
        /// </summary>
        public Game.Utils.FastAccessMapping<HashKey_cl, int> FastAccessInstanceIdMap = null;
        /// <summary>
        /// Per-collector state. SD records each source mesh and the batching choice resolved for
        /// each of its parts; TD records what was built for them, either slot addresses for batched
        /// parts or standalone copies.
        /// </summary>
        public class InstanceBatchingCollectorData
        {
            public SourceData SD = new SourceData();
            public TargetData TD = new TargetData();
        }

        /// <summary>
        /// Vertex layout of an instanced technique, together with where its four world-matrix rows
        /// sit in that layout.
        /// </summary>
        public class InstanceTechniqueAttributeDescriptor
        {
            public GlitchVertexDescriptor GVD;
            public BatchingUtils.SafeGlitchVertexDescriptor SGVD;

            public VertexAttributes[] WorldMatrixAttributeArray = null;
            public uint[] WorldMatrixAttributeIndexArray = null;

            /// <summary>
            /// Builds GVD from the technique attribute descriptor and wraps it in SGVD, whose
            /// FieldAttributesReverseMap turns a VertexAttributes value into its field index within
            /// the layout.
            /// </summary>
            public InstanceTechniqueAttributeDescriptor(ref TechniqueAttributeDescriptor tad)
            {
                GVD = BatchingUtils.CreateVertexDescriptorFromTechniqueAttributeDescriptor(tad);
                SGVD = new BatchingUtils.SafeGlitchVertexDescriptor(GVD);

                // Each entry is the position of ci_World0 to ci_World3 in the descriptor's name
                // list, or -1 when that name is absent.
                int[] worldMatrixAttributeIndex = new int[4] { -1, -1, -1, -1 };

                worldMatrixAttributeIndex[0] = tad.Name.IndexOf("ci_World0");
                worldMatrixAttributeIndex[1] = tad.Name.IndexOf("ci_World1");
                worldMatrixAttributeIndex[2] = tad.Name.IndexOf("ci_World2");
                worldMatrixAttributeIndex[3] = tad.Name.IndexOf("ci_World3");

                // The arrays are filled only when all four rows exist. Otherwise
                // WorldMatrixAttributeArray and WorldMatrixAttributeIndexArray stay null, and the
                // transfer methods that read them need a technique providing all four rows.
                if (worldMatrixAttributeIndex[0] != -1 && worldMatrixAttributeIndex[1] != -1 && worldMatrixAttributeIndex[2] != -1 && worldMatrixAttributeIndex[3] != -1)
                {
                    WorldMatrixAttributeArray = new VertexAttributes[4];
                    WorldMatrixAttributeArray[0] = (VertexAttributes)tad.Type[worldMatrixAttributeIndex[0]];
                    WorldMatrixAttributeArray[1] = (VertexAttributes)tad.Type[worldMatrixAttributeIndex[1]];
                    WorldMatrixAttributeArray[2] = (VertexAttributes)tad.Type[worldMatrixAttributeIndex[2]];
                    WorldMatrixAttributeArray[3] = (VertexAttributes)tad.Type[worldMatrixAttributeIndex[3]];

                    WorldMatrixAttributeIndexArray = new uint[4];
                    WorldMatrixAttributeIndexArray[0] = SGVD.FieldAttributesReverseMap[(int)WorldMatrixAttributeArray[0]];
                    WorldMatrixAttributeIndexArray[1] = SGVD.FieldAttributesReverseMap[(int)WorldMatrixAttributeArray[1]];
                    WorldMatrixAttributeIndexArray[2] = SGVD.FieldAttributesReverseMap[(int)WorldMatrixAttributeArray[2]];
                    WorldMatrixAttributeIndexArray[3] = SGVD.FieldAttributesReverseMap[(int)WorldMatrixAttributeArray[3]];
                }
            }
        }
        
        /// <summary>
        /// Identity of one batch pool: the material's hash plus the block size. Two materials with
        /// equal GetMaterialHashCode values and the same block size therefore share one
        /// InstanceData.
        /// </summary>
        public class HashKey_cl
        {
            ulong MAT { get; }
            int BS { get; }

            public HashKey_cl(Material m, BlockSize_e bs)
            {
                // A null material maps to hash 0.
                MAT = m != null ? (ulong)Material.GetMaterialHashCode(m.Handle) : 0;
                BS = (int)bs;
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                HashKey_cl hk = obj as HashKey_cl;

                if (hk == null)
                {
                    return false;
                }
                else
                {
                    return MAT == hk.MAT && BS == hk.BS;
                }
            }

            public bool Equals(HashKey_cl hk)
            {
                if (hk == null)
                {
                    return false;
                }
                else
                {
                    return MAT == hk.MAT && BS == hk.BS;
                }
            }

            /// <summary>
            /// XOR of the two field hashes; keys that are equal under Equals always give equal
            /// hashes, which dictionary lookup needs.
            /// </summary>
            public override int GetHashCode()
            {
                return ((MAT.GetHashCode()) ^ (BS.GetHashCode()));
            }
        }

        /// <summary>
        /// Fixed parameters of one pool, set in CreateInstanceDescriptor. Per block,
        /// NUM_TRIANGLE_PER_BLOCK equals the block size, NUM_VERTEX_PER_BLOCK is twice that and
        /// NUM_INDEX_PER_BLOCK is three times that.
        /// </summary>
        public class InstanceDescriptor_cl
        {
            public GameObject GO;
            public Material MATERIAL;
            public BlockSize_e BS;
            public Game.Utils.FastAccessMapping<TechniqueAttributeDescriptor, InstanceTechniqueAttributeDescriptor>.Registry REG;
            public int NUM_TRIANGLE_PER_BLOCK;
            public int NUM_VERTEX_PER_BLOCK;
            public int NUM_INDEX_PER_BLOCK;
            /// <summary>
            /// Index cap for one InstanceMesh: 65535. At 3 indices and 2 vertices per triangle, a
            /// mesh holds at most 43690 vertices, so 16-bit indices stay in range.
            /// Num_Primitive_2048 needs 6144 indices per block, so one mesh fits 10 blocks.
            /// </summary>
            public int MAX_INDEX_PER_BATCH = UInt16.MaxValue;
        }

        /// <summary>
        /// Where one source block sits: the batch id (an index into InstanceDataList), the
        /// InstanceMesh within that pool, and the block slot within that mesh. The transfer methods
        /// treat -1 in any field as no slot.
        /// </summary>
        public class InstanceMeshBlockAddress_cl
        {
            public int BatchId;
            public int MeshId;
            public int BlockId;

            public InstanceMeshBlockAddress_cl(int batchId, int meshId, int blockId)
            {
                BatchId = batchId;
                MeshId = meshId;
                BlockId = blockId;
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                InstanceMeshBlockAddress_cl address = obj as InstanceMeshBlockAddress_cl;

                if (address == null)
                {
                    return false;
                }
                else
                {
                    return BatchId == address.BatchId && MeshId == address.MeshId && BlockId == address.BlockId;
                }
            }

            public bool Equals(InstanceMeshBlockAddress_cl address)
            {
                if (address == null)
                {
                    return false;
                }
                else
                {
                    return BatchId == address.BatchId && MeshId == address.MeshId && BlockId == address.BlockId;
                }
            }

            /// <summary>
            /// XOR of the three ids. For example, (1, 2, 3) hashes to 0, the same as (0, 0, 0);
            /// Equals still tells the two apart, so such collisions only share a bucket.
            /// </summary>
            public override int GetHashCode()
            {
                return (BatchId ^ MeshId ^ BlockId);
            }
        }

        /// <summary>
        /// One MeshDescriptor per MeshComponent.DataID, shared by every collector whose batchable
        /// mesh has that data id. Unregister removes the entry once no collector references it.
        /// </summary>
        protected Dictionary<string, MeshDescriptor> MeshDescriptorMap = new Dictionary<string, MeshDescriptor>();

        /// <summary>
        /// Indexed by the batch id from FastAccessInstanceIdMap; a slot is null while no key owns
        /// that id.
        /// </summary>
        protected List<InstanceData> InstanceDataList = new List<InstanceData>();

        /// <summary>
        /// Pool of instanced meshes for one material/block-size key. VERTICES and INDICES are
        /// single-block staging buffers reused by every transfer into this pool, and
        /// InstanceMeshList grows as blocks are requested.
        /// </summary>
        public class InstanceData
        {
            public byte[] VERTICES;
            public ushort[] INDICES;

            public InstanceDescriptor_cl ID { get; }

            public List<InstanceMesh> InstanceMeshList = new List<InstanceMesh>();
            public Stack<int> AllocSizeSequence = new Stack<int>();

            public InstanceData(InstanceDescriptor_cl id)
            {
                ID = id;

                // The Stack constructor pushes items in array order, so pops yield 1, 2, then 4,
                // after which 16 stays on top. Successive growth steps therefore add 1, 2, 4 and
                // then 16 blocks each.
                AllocSizeSequence = new Stack<int>(new int[] { 16, 4, 2, 1 });

                // Staging sizes are VertexSize times NUM_VERTEX_PER_BLOCK bytes and
                // NUM_INDEX_PER_BLOCK indices, exactly one block of each.
                VERTICES = new byte[(uint)(ID.REG.V.GVD.VertexSize) * ID.NUM_VERTEX_PER_BLOCK];
                INDICES = new ushort[(uint)ID.NUM_INDEX_PER_BLOCK];
            }

            /// <summary>
            /// Releases each InstanceMesh's component and material and empties the list; the
            /// staging buffers are kept.
            /// </summary>
            public void Clear()
            {
                for (int i = 0; i < InstanceMeshList.Count; ++i)
                {
                    InstanceMeshList[i].Clear();
                }
                InstanceMeshList.Clear();
            }

            /// <summary>
            /// Adds capacity when no mesh has a free block. It takes the next growth step and first
            /// tries to extend the last mesh; if that would pass MAX_INDEX_PER_BATCH, it extends by
            /// whatever still fits. A new mesh is started only when nothing fits at all.
            /// </summary>
            public void CreateInstanceMesh()
            {
                // Pops only while more than one step remains, so the last step (16) repeats for
                // every later call.
                int numBlock = (AllocSizeSequence.Count > 1) ? AllocSizeSequence.Pop() : AllocSizeSequence.Peek();

                bool reserveMeshPart = false;

                if (InstanceMeshList.Count == 0)
                {
                    reserveMeshPart = true;
                }
                else
                {
                    // Example with Num_Primitive_2048 (6144 indices per block): after steps 1, 2
                    // and 4, the last mesh has 7 blocks. Step 16 does not fit, and
                    // RemainAllocExtend gives (65535 - 43008) / 6144 = 3, so 3 blocks are added.
                    // On the next call 0 remain, so a new mesh is started.
                    if (!InstanceMeshList.Last().CanAllocExtend(numBlock))
                    {
                        int remainAllocExtend = InstanceMeshList.Last().RemainAllocExtend();
                        if (remainAllocExtend == 0)
                        {
                            reserveMeshPart = true;
                        }
                        else
                        {
                            numBlock = remainAllocExtend;
                        }
                    }
                }

                if (reserveMeshPart)
                {
                    bool canAllocInit = InstanceMesh.CanAllocInit(numBlock, ID.NUM_INDEX_PER_BLOCK, ID.MAX_INDEX_PER_BATCH);

                    // A fresh mesh whose step exceeds the cap is sized to as many blocks as fit,
                    // MAX_INDEX_PER_BATCH / NUM_INDEX_PER_BLOCK; for 6144 indices per block that
                    // is 10.
                    if (!canAllocInit)
                    {
                        numBlock = ID.MAX_INDEX_PER_BATCH / ID.NUM_INDEX_PER_BLOCK;
                        canAllocInit = InstanceMesh.CanAllocInit(numBlock, ID.NUM_INDEX_PER_BLOCK, ID.MAX_INDEX_PER_BATCH);
                    }

                    if (canAllocInit)
                    {
                        InstanceMeshList.Add(new InstanceMesh(ID, ID.NUM_TRIANGLE_PER_BLOCK, ID.NUM_VERTEX_PER_BLOCK, ID.NUM_INDEX_PER_BLOCK));
                    }
                }

                // Alloc always targets the last mesh, whether it was just created or is being
                // extended, and Alloc itself refuses a step that would pass the cap.
                if (InstanceMeshList.Count > 0)
                {
                    InstanceMeshList.Last().Alloc(numBlock);
                }
            }

            /// <summary>
            /// Removes the last InstanceMesh when every block in it is free. Without forceDelete,
            /// this happens only if the other meshes together still have more free blocks than the
            /// current top of AllocSizeSequence. With forceDelete, only the all-free condition
            /// applies.
            /// </summary>
            public void GarbageCollectBatchUnitData(bool forceDelete = false)
            {
                if (InstanceMeshList.Count > 0)
                {
                    if (InstanceMeshList.Last().BlockCount == InstanceMeshList.Last().KeyIdDispenser.Count)
                    {
                        // KeyIdDispenser holds a mesh's free block ids, so these sums count free
                        // blocks. Example: free counts [5, 8], with the last mesh's 8 blocks all
                        // free and a top step of 16, leave 5 after the pop; 5 > 16 fails, so the
                        // mesh stays unless forced.
                        int batchCountTotal = InstanceMeshList.Sum(x => x.KeyIdDispenser.Count);

                        var lastIm = InstanceMeshList.Last();
                        int batchCountRemainAfterPop = batchCountTotal - lastIm.KeyIdDispenser.Count;

                        if (batchCountRemainAfterPop > AllocSizeSequence.Peek() | forceDelete)
                        {
                            int index = InstanceMeshList.Count - 1;

                            lastIm.Clear();

                            InstanceMeshList.RemoveAt(index);
                        }
                    }
                }
            }

            /// <summary>
            /// Returns the first free block, scanning meshes from index 0 so that slots fill from
            /// the front. With peekOnly, the block id is read but left in the dispenser, although a
            /// new mesh is still created when no block is free. blockId stays -1 when
            /// CreateInstanceMesh could not produce a free block.
            /// </summary>
            public BatchAddress_cl AcquireBatchAddress(bool peekOnly = false)
            {
                int meshId = -1;
                int blockId = -1;

                // find any available slot in current batches
                for (int i = 0, n = InstanceMeshList.Count; i < n; ++i)
                {
                    InstanceMesh im = InstanceMeshList[i];

                    if (im.KeyIdDispenser.Count > 0)
                    {
                        meshId = i;
                        break;
                    }
                }

                // allocate and get new meshId, if none can be found
                if (meshId == -1)
                {
                    CreateInstanceMesh();
                    meshId = InstanceMeshList.Count - 1;
                }

                // from the meshId (through mesh instance)
                if (meshId > -1)
                {
                    var im = InstanceMeshList[meshId];

                    if (im.KeyIdDispenser.Count > 0)
                    {
                        blockId = peekOnly ? im.KeyIdDispenser.Peek() : im.KeyIdDispenser.Pop();
                    }
                }

                return new BatchAddress_cl(meshId, blockId);
            }

            /// <summary>
            /// Pushes a block id back onto its mesh's free stack. The slot's contents are left as
            /// they are; Unregister and the move in AcquireBatchingKeyId blank the slot with
            /// TransferInvalidData before returning it.
            /// </summary>
            public void RelinquishBatchingKeyID(BatchAddress_cl batchAddress)
            {
                this.InstanceMeshList[batchAddress.MeshId].KeyIdDispenser.Push(batchAddress.BlockId);
            }

            /// <summary>
            /// One MeshComponent with a single mesh part divided into equal blocks.
            /// BlockCount_internal is the number of blocks allocated, and KeyIdDispenser holds
            /// those currently free.
            /// </summary>
            public class InstanceMesh
            {
                public MeshComponent MESH;
                public Material MATERIAL;
                public InstanceMesh(InstanceDescriptor_cl id, int primitivePerBlock, int vertexPerBlock, int indexPerBlock)
                {
                    ID = id;
                    PrimitivePerBlock = primitivePerBlock;
                    VertexPerBlock = vertexPerBlock;
                    IndexPerBlock = indexPerBlock;

                    // Each mesh is a component on the pool's game object, with automatic culling
                    // set to none and implicit bounding-box updates turned off. Its material is a
                    // private clone that Clear disposes.
                    MESH = id.GO.AddComponent<MeshComponent>();
                    MESH.SetAutomaticCulling(glitch.scene.E_CULLING_TYPE.E_CULLING_TYPE_NO);
                    MESH.AllowImplicitBoundingBoxUpdate = false;

                    MATERIAL = id.MATERIAL.Clone(true);
                }
                public InstanceDescriptor_cl ID { get; }
                public int BlockCount { get { return BlockCount_internal; } }
                public int PrimitivePerBlock { get; }
                public int VertexPerBlock { get; }
                public int IndexPerBlock { get; }

                int BlockCount_internal = 0;
                public Stack<int> KeyIdDispenser = new Stack<int>();
                public BatchAddress_cl[] BatchAddressList;

                public void Clear()
                {
                    MESH.ClearParts();

                    ID.GO.RemoveComponent(MESH);
                    MESH.Dispose();
                    MESH = null;

                    MATERIAL.Dispose();
                    MATERIAL = null;
                }

                /// <summary>
                /// Example for block size 64 (192 indices) with 300 blocks: adding 41 gives 341 *
                /// 192 = 65472 &lt;= 65535 and succeeds, while adding 42 gives 65664 and fails.
                /// </summary>
                public bool CanAllocExtend(int numBlock)
                {
                    int blockCountOut = BlockCount_internal + numBlock;
                    int indexCountOut = blockCountOut * IndexPerBlock;

                    return (indexCountOut <= ID.MAX_INDEX_PER_BATCH);
                }

                /// <summary>
                /// Counts the whole blocks that still fit under the cap; integer division drops any
                /// partial block.
                /// </summary>
                public int RemainAllocExtend()
                {
                    int indexCountRemain = ID.MAX_INDEX_PER_BATCH - (BlockCount_internal * IndexPerBlock);
                    int blockCount = indexCountRemain / IndexPerBlock;

                    return blockCount;
                }

                /// <summary>
                /// Static form of the same cap check, for a mesh that has no blocks yet.
                /// </summary>
                public static bool CanAllocInit(int numBlock, int indexPerBlock, int maxIndexPerBatch)
                {
                    int indexCount = numBlock * indexPerBlock;

                    return ((numBlock * indexPerBlock) <= maxIndexPerBatch);
                }

                /// <summary>
                /// Adds numBlock blocks to the single part. If that would pass the cap, nothing
                /// changes and no ids are pushed.
                /// </summary>
                public void Alloc(int numBlock)
                {
                    int blockCountOut = BlockCount_internal + numBlock;

                    int vertexCountOut = blockCountOut * VertexPerBlock;
                    int indexCountOut = blockCountOut * IndexPerBlock;

                    if (!CanAllocExtend(numBlock))
                    {
                        return;
                    }
                    else
                    {
                        var GVD = ID.REG.V.GVD;
                        // The first allocation creates the part with zero-filled vertex and index
                        // arrays and an empty bounding box. Later allocations resize the existing
                        // part.
                        if (MESH.PartCount == 0)
                        {
                            MeshPart mp = this.MESH.AddPart(PrimitiveType.Triangles, GVD, vertexCountOut, indexCountOut, MATERIAL, MeshOptions.Default);

                            MESH.SetBoundingBox(new AxisBox3());

                            byte[] vertices = new byte[(uint)vertexCountOut * GVD.VertexSize];
                            mp.SetVertices(vertices, MeshVertexOptions.Default);

                            ushort[] indices = new ushort[indexCountOut];
                            mp.SetIndices(indices, MeshIndexOptions.IndicesNoCopy);
                        }
                        else
                        {
                            MeshComponent.MeshPartInternal mpi = (MeshComponent.MeshPartInternal)this.MESH.GetPart(0);
                            // Vertices and indices are both copied across the resize, so live
                            // blocks keep their data.
                            mpi.ResizeMeshPart(vertexCountOut, indexCountOut, copyVertices: true, copyIndices: true);
                        }

                        ((MeshComponent.MeshPartInternal)this.MESH.GetPart(0)).PrimitiveCount = PrimitivePerBlock * blockCountOut;

                        // New ids are pushed from highest to lowest, so the lowest new id pops
                        // first. Growing from 2 to 6 blocks pushes 5, 4, 3, 2, and the next pop
                        // returns 2. The primitive count set just above covers every allocated
                        // block, free ones included.
                        for (int i = (blockCountOut - 1); i >= BlockCount_internal; --i)
                        {
                            KeyIdDispenser.Push(i);
                        }

                        BlockCount_internal = blockCountOut;
                    }
                }
            }
        }

        /// <summary>
        /// Per-collector description of each source mesh component. For each part, it holds the
        /// directive and the resolved block size and count taken from the rule set.
        /// </summary>
        public class SourceData
        {
            public SourceData()
            { }
            public class MeshData
            {
                public MeshData()
                { }

                public InstanceBatchingCollector IBC = null;
                public MeshComponent MC = null;

                public class PartData
                {
                    public PartData()
                    { }
                    /// <summary>
                    /// The defaults mean skip, invalid size and invalid count. Register overwrites
                    /// them only for parts whose material name has a rule in the selected process.
                    /// </summary>
                    public BlockSizeDirective_e BlockSizeDirectiveArray = BlockSizeDirective_e.NoBatch_Skip;
                    public BlockCountDirective_e BlockCountDirectiveArray = BlockCountDirective_e.Max_Count_Invalid;

                    public BlockSize_e BlockSizeArray = BlockSize_e.Num_Primitive_Invalid;
                    public BlockCount_e BlockCountArray = BlockCount_e.Max_Count_Invalid;
                }
                public PartData[] PartDataArray = null;

                /// <summary>
                /// True when at least one part got a BatchedResult; only such meshes are registered
                /// with a MeshDescriptor and get slots.
                /// </summary>
                public bool Batcheable = false;
            }
            public MeshData[] MeshDataArray = null;
        }

        /// <summary>
        /// What Register produced for each part: a BatchedResult, with one slot address per block
        /// plus the pool registration, or a NonBatchedResult, which holds a standalone copy.
        /// </summary>
        public class TargetData
        {
            public class BatchedResult
            {
                /// <summary>
                /// One entry per block of the part's partition, in BlockDataList order, so blockId
                /// indexes both lists alike.
                /// </summary>
                public List<InstanceMeshBlockAddress_cl> AddressList = null;
                public Material MAT = null;
                public Game.Utils.FastAccessMapping<HashKey_cl, int>.Registry REG = null;
            }
            public class NonBatchedResult
            {
                public MeshComponent MC = null;
                public Material M = null;
            }

            public class MeshData
            {
                public class PartData
                {
                    public BatchedResult BatchedResult = null;
                    public NonBatchedResult NonBatchedResult = null;
                }
                public PartData[] PartDataArray;
                public GameObject GO = null;

                /// <summary>
                /// Last world matrix written to this mesh's blocks. It starts as Matrix4.NaN and is
                /// compared in TransferWorldMatrixData to skip unchanged meshes.
                /// </summary>
                public Matrix4 World = Matrix4.NaN;
            }


            public MeshData[] MeshDataArray = null;
            /// <summary>
            /// Holder object created under InstanceBatchingGameObject for this collector's
            /// NoBatch_Keep copies; each mesh's TD_MD.GO is a child of it.
            /// </summary>
            public GameObject GO = null;
        }

        public partial class MeshDescriptor
        {
            /// <summary>
            /// Collectors sharing this mesh data. The raw and intermediate arrays are created when
            /// the first collector registers and destroyed when the set becomes empty.
            /// </summary>
            public HashSet<InstanceBatchingCollector> BlockBatchingCollectorReferenceList = new HashSet<InstanceBatchingCollector>();

            /// <summary>
            /// Source geometry of one part. VERTICES holds one byte array per vertex field, indexed
            /// like the SGVD fields, and REG is the shared layout registration.
            /// </summary>
            public class RawData
            {
                public Material MATERIAL;
                public byte[][] VERTICES;
                public ushort[] INDICES;

                public int VertexCount;
                public int IndexCount;

                public Game.Utils.FastAccessMapping<TechniqueAttributeDescriptor, InstanceTechniqueAttributeDescriptor>.Registry REG = null;
            }
            public RawData[] RawDataArray = null;

            /// <summary>
            /// Per part, one partition per block size in use; each partition records the collectors
            /// using it and the resulting block list.
            /// </summary>
            public class IntermediateData
            {
                public class PartitionData
                {
                    public HashSet<InstanceBatchingCollector> BlockBatchingCollectorReferenceList = new HashSet<InstanceBatchingCollector>();

                    public ReferenceData_cl ReferenceData = null;
                }
                public Dictionary<BlockSize_e, PartitionData> PartitionDataMap = new Dictionary<BlockSize_e, PartitionData>();
            }
            public IntermediateData[] IntermediateDataArray = null;

            private MeshComponent MC = null;
            private Dictionary<string, BatchProcess> DB = null;
            public MeshDescriptor(MeshComponent mc, Dictionary<string, BatchProcess> db)
            {
                MC = mc;
                DB = db;
            }

            public void DestroyRawDataArray()
            {
                if (RawDataArray != null)
                {
                    for (int i = 0; i < RawDataArray.Length; ++i)
                    {
                        DestroyRawData(i);
                    }
                }
            }
            public void CreateRawDataArray()
            {
                int length = MC.PartCount;
                if (length == 0)
                {
                    return;
                }

                RawDataArray = new RawData[length];
            }
            /// <summary>
            /// Unregisters the part's layout descriptor and disposes its material; the RawData
            /// entry itself stays in the array.
            /// </summary>
            private void DestroyRawData(int PartID)
            {
                var rd = RawDataArray[PartID];

                if (rd != null)
                {
                    InstanceBatchingManager ibm = InstanceBatchingManager.GetInstance();
                    rd.REG = ibm.FastAccessInstanceTechniqueAttributeDescriptorMap.Unregister(rd.REG.K);
                    rd.MATERIAL.Dispose();
                    rd.MATERIAL = null;
                }
            }

            public void DestroyIntermediateDataArray()
            {
                IntermediateDataArray = null;
            }
            public void CreateIntermediateDataArray()
            {
                if (RawDataArray == null)
                {
                    return;
                }
                IntermediateDataArray = new IntermediateData[RawDataArray.Length];
            }
            /// <summary>
            /// Intermediate data is made only for parts that have raw data.
            /// </summary>
            public void CreateIntermediateData(int PartID)
            {
                if (RawDataArray == null) { return; }
                if (RawDataArray[PartID] == null) { return; }
                IntermediateDataArray[PartID] = new IntermediateData();
            }
            /// <summary>
            /// Cuts a part into blocks, once per block size. BlockSize caps the triangles per block
            /// (indices are 3 times that) and BlockCount caps the number of blocks, with
            /// Max_Count_Unlimited becoming int.MaxValue. Example: Num_Primitive_64 with
            /// Max_Count_2 asks for at most 2 blocks of 64 triangles and 192 indices. Each
            /// resulting block carries the VertexMap and IndexMap the transfer methods read.
            /// </summary>
            public void CreatePartitionDataArray(int partID, BlockSize_e BlockSize, BlockCount_e BlockCount)
            {
                var id = IntermediateDataArray[partID];
                if (id == null) { return; }

                // An existing partition is kept, so a later collector asking for the same size
                // with a different BlockCount reuses the blocks of the first collector.
                if (id.PartitionDataMap.ContainsKey(BlockSize)) { return; }

                id.PartitionDataMap[BlockSize] = new IntermediateData.PartitionData();
                var pd = id.PartitionDataMap[BlockSize];

                var rd = this.RawDataArray[partID];
                pd.ReferenceData = new ReferenceData_cl();
                var rcd = pd.ReferenceData;
                var rd2 = this.RawDataArray[partID];

                int vertexCount = rd2.VertexCount;
                int indexCount = rd2.IndexCount;
                ushort[] indices = rd2.INDICES;

                int blockCountOut = 0;

                int blockCountMax = (BlockCount == BlockCount_e.Max_Count_Unlimited) ? Int32.MaxValue : (int)BlockCount;
                int triPerBlockMax = (int)BlockSize;
                int indPerBlockMax = triPerBlockMax * 3;

                var bufferList =
                BatchingUtils.PartititionVertexIndexData
                (
                    vertexCount,
                    indexCount,
                    indices,
                    triPerBlockMax,
                    indPerBlockMax,
                    blockCountMax,
                    START_VERTEX_OFFSET,
                    out blockCountOut
                );

                rcd.BlockDataList = bufferList;
            }
            /// <summary>
            /// Drops the partition for one size; Unregister calls this only after the partition's
            /// last collector has left.
            /// </summary>
            public void DestroyPartitionDataArray(int partID, BlockSize_e BlockSize)
            {
                if (IntermediateDataArray == null)
                {
                    return;
                }

                var id = IntermediateDataArray[partID];
                if (id == null) { return; }

                if (!id.PartitionDataMap.ContainsKey(BlockSize)) { return; }

                var pd = id.PartitionDataMap[BlockSize];
                id.PartitionDataMap.Remove(BlockSize);
            }

            /// <summary>
            /// Adds one collector's mesh. The first reference creates the per-part arrays, then
            /// each batched part gets raw data, intermediate data and a partition for its block
            /// size, with the collector recorded in that partition.
            /// </summary>
            public void Register(SourceData.MeshData SDMD)
            {
                if (this.BlockBatchingCollectorReferenceList.Count == 0)
                {
                    CreateRawDataArray();
                    CreateIntermediateDataArray();
                }

                this.BlockBatchingCollectorReferenceList.Add(SDMD.IBC);

                for (int PartID = 0; PartID < SDMD.PartDataArray.Length; ++PartID)
                {
                    var pd = SDMD.PartDataArray[PartID];
                    
                    // Parts marked NoBatch_Keep or NoBatch_Skip get no raw data and no partition.
                    if (pd.BlockSizeDirectiveArray == BlockSizeDirective_e.NoBatch_Keep || pd.BlockSizeDirectiveArray == BlockSizeDirective_e.NoBatch_Skip)
                    {
                        continue;
                    }

                    // If the raw entry is still null after CreateRawData, CreateIntermediateData
                    // makes nothing and the null check below skips the part.
                    if (RawDataArray[PartID] == null)
                    {
                        CreateRawData(PartID);
                        CreateIntermediateData(PartID);
                    }
                    var id = this.IntermediateDataArray[PartID];
                    if (id == null) { continue; }

                    var bs = pd.BlockSizeArray;
                    var bc = pd.BlockCountArray;

                    // Parts whose size or count was not resolved, such as Auto parts too large for
                    // every block size, are not partitioned.
                    if (bs == BlockSize_e.Num_Primitive_Invalid | bc == BlockCount_e.Max_Count_Invalid)
                    {
                        continue;
                    }

                    if (!id.PartitionDataMap.ContainsKey(bs))
                    {
                        CreatePartitionDataArray(PartID, bs, bc);
                    }
                    id.PartitionDataMap[bs].BlockBatchingCollectorReferenceList.Add(SDMD.IBC);
                }
            }

            /// <summary>
            /// Mirror of Register. It removes the collector from each partition it used, drops
            /// partitions left empty, and tears down all per-part data once no collector remains.
            /// </summary>
            public void Unregister(SourceData.MeshData SDMD)
            {
                for (int PartID = 0; PartID < SDMD.PartDataArray.Length; ++PartID)
                {
                    var pd = SDMD.PartDataArray[PartID];
                    var id = this.IntermediateDataArray[PartID];

                    var bs = pd.BlockSizeArray;

                    // Parts that were never partitioned have no intermediate data or an invalid
                    // size, and are skipped.
                    if (id == null || bs == BlockSize_e.Num_Primitive_Invalid)
                    {
                        continue;
                    }

                    if (id.PartitionDataMap.ContainsKey(bs))
                    {
                        id.PartitionDataMap[bs].BlockBatchingCollectorReferenceList.Remove(SDMD.IBC);
                        if (id.PartitionDataMap[bs].BlockBatchingCollectorReferenceList.Count == 0)
                        {
                            DestroyPartitionDataArray(PartID, bs);
                        }
                    }
                }

                this.BlockBatchingCollectorReferenceList.Remove(SDMD.IBC);
                if (this.BlockBatchingCollectorReferenceList.Count == 0)
                {
                    DestroyIntermediateDataArray();
                    DestroyRawDataArray();
                }
            }
        }

        /// <summary>
        /// Result text of the last Set or Delete; it is cleared whenever BatchProcessName is
        /// assigned.
        /// </summary>
        [Category("BatchProcess Add / Set")]
        [TemplateIgnore(true)]
        [Browsable(true)]
        public string StatusAlert { get { return this.StatusAlert_Internal; } }
        private string StatusAlert_Internal = "";

        /// <summary>
        /// HelpAlert and HelpDescription are refreshed by the BatchProcessName setter, according to
        /// whether the entered name already exists in Database.
        /// </summary>
        [Category("BatchProcess Add / Set")]
        [TemplateIgnore(true)]
        [Browsable(true)]
        public string HelpAlert { get { return this.helpAlertInternal; } }
        private string helpAlertInternal = "";

        [Category("BatchProcess Add / Set")]
        [TemplateIgnore(true)]
        [Browsable(true)]
        public string HelpDescription { get { return this.helpDescriptionInternal; } }
        private string helpDescriptionInternal = "";

        private HashSet<InstanceBatchingCollector> InstanceBatchingCollectorUpdateList = new HashSet<InstanceBatchingCollector>();

        /// <summary>
        /// Per-material rule within a process. Register matches each part's Material.Name against
        /// MaterialName.
        /// </summary>
        public class BatchRule
        {
            public String MaterialName { get; set; } = "LOD3";
            public BlockSizeDirective_e BlockSizeDirective { get; set; } = BlockSizeDirective_e.Auto;
            public BlockCountDirective_e BlockCountDirective { get; set; } = BlockCountDirective_e.Max_Count_1;
        }

        /// <summary>
        /// Named rule set. BatchRuleMap is keyed by material name and is rebuilt by Set from
        /// BatchRuleList.
        /// </summary>
        public class BatchProcess
        {
            public String BatchDescription { get; set; } = "Write description here!";
            public Dictionary<String, BatchRule> BatchRuleMap { get; set; } = new Dictionary<String, BatchRule>();
        }

        /// <summary>
        /// Values equal the BlockCount_e members one for one, so Register converts a directive with
        /// a plain cast.
        /// </summary>
        public enum BlockCountDirective_e : int
        {
            Max_Count_Unlimited = -1000000,
            Max_Count_Invalid = -100,
            Max_Count_1 = 1,
            Max_Count_2 = 2,
            Max_Count_5 = 5,
            Max_Count_10 = 10,
        }

        public enum BlockCount_e : int
        {
            Max_Count_Unlimited = -1000000,
            Max_Count_Invalid = -100,
            Max_Count_1 = 1,
            Max_Count_2 = 2,
            Max_Count_5 = 5,
            Max_Count_10 = 10,
        }

        /// <summary>
        /// The numeric primitive-count members match BlockSize_e, so a fixed directive casts
        /// directly to a size. NoBatch_Keep and Auto are handled in Register before that cast is
        /// reached.
        /// </summary>
        public enum BlockSizeDirective_e : int
        {
            NoBatch_Skip = 0,
            NoBatch_Keep = -10000,
            Num_Primitive_8 = 8,
            Num_Primitive_16 = 16,
            Num_Primitive_32 = 32,
            Num_Primitive_64 = 64,
            Num_Primitive_128 = 128,
            Num_Primitive_256 = 256,
            Num_Primitive_512 = 512,
            Num_Primitive_1024 = 1024,
            Num_Primitive_2048 = 2048,
            Auto = -1000000,
        }

        /// <summary>
        /// Triangles per block. CreateInstanceDescriptor derives 2 vertices and 3 indices per
        /// triangle from this value.
        /// </summary>
        public enum BlockSize_e : int
        {
            Num_Primitive_Invalid = -100,
            Num_Primitive_8 = 8,
            Num_Primitive_16 = 16,
            Num_Primitive_32 = 32,
            Num_Primitive_64 = 64,
            Num_Primitive_128 = 128,
            Num_Primitive_256 = 256,
            Num_Primitive_512 = 512,
            Num_Primitive_1024 = 1024,
            Num_Primitive_2048 = 2048,
        }

        /// <summary>
        /// Every named batch process, keyed by name. Register looks up each collector's RuleID
        /// here, and OnCreate calls SetTemplateOverride for this property.
        /// </summary>
        [Browsable(false)]
        public Dictionary<string, BatchProcess> Database { get; set; } = new Dictionary<string, BatchProcess>();

        /// <summary>
        /// Name of the process currently loaded into the editing properties; it is empty when none
        /// is loaded.
        /// </summary>
        private string CurrentBatchProcess_Internal = "";

        [Browsable(true)]
        [TemplateIgnore(true)]
        public String BatchDescription { get; set; } = "Write description here!";

        private String BatchProcessName_Internal = "";
        [TemplateIgnore(true)]
        [Browsable(true)]
        public String BatchProcessName
        {
            get
            {
                return BatchProcessName_Internal;
            }
            // A non-empty value is taken as given; null or empty falls back to the first stored
            // name, or to Default when Database is empty. In every case, the help texts are
            // recomputed and StatusAlert is cleared.
            set
            {
                if (value != null && value != "")
                {
                    if (BatchProcessName_Internal != value)
                    {
                        BatchProcessName_Internal = value;
                    }
                }
                else
                {
                    if (Database.Count > 0)
                    {
                        BatchProcessName_Internal = Database.Keys.First();
                    }
                    else
                    {
                        BatchProcessName_Internal = BatchProcessName_Default;
                    }
                }

                if (Database.ContainsKey(BatchProcessName_Internal))
                {
                    helpAlertInternal = "Batch Process Name Exists In Database";
                    helpDescriptionInternal = "Click 'Set' to Update Preset";
                }
                else
                {
                    helpAlertInternal = "Preset Name Doesn't Exist In Database";
                    helpDescriptionInternal = "Click 'Set' to Create Preset";
                }

                StatusAlert_Internal = "";
            }
        }

        /// <summary>
        /// Editing copy of a process's rules. Set validates this list and writes it back into
        /// Database.
        /// </summary>
        [TemplateIgnore(true)]
        [Browsable(true)]
        public List<BatchRule> BatchRuleList { get; set; } = new List<BatchRule>();

        [Category("BatchProcess Add / Set")]
        [Browsable(true)]
        [Verb(ShowInContext = true)]
        public void Set()
        {
            // Null rules are rejected first, because the duplicate check below reads MaterialName
            // from every rule.
            if (this.BatchRuleList.Count(x => x == null) > 0)
            {
                this.StatusAlert_Internal = "Cannot Set: There an Empty Rule (null) in Batch System!";
                return;
            }

            // Fewer distinct material names than rules means a duplicate: rules for A, B, A give 2
            // names against 3 rules. Without this check, ToDictionary below would throw on the
            // repeated key.
            var errorList = this.BatchRuleList.Select(x => x.MaterialName).Distinct().ToList();

            if (errorList.Count != this.BatchRuleList.Count)
            {
                this.StatusAlert_Internal = "Cannot Set: Duplicate Material Name in Batch System!";
                return;
            }

            this.StatusAlert_Internal = "";

            var exists = Database.ContainsKey(BatchProcessName);
            // An existing process object is updated in place rather than replaced; only a new name
            // adds an entry.
            var bp = exists ? Database[BatchProcessName] : new BatchProcess();
            bp.BatchRuleMap = this.BatchRuleList.ToDictionary(x => x.MaterialName, x => x);
            bp.BatchDescription = this.BatchDescription;

            if (!exists)
            {
                Database[BatchProcessName] = bp;
                StatusAlert_Internal = "Batch Process " + BatchProcessName + " is successfully created!";
            }
            else {
                StatusAlert_Internal = "Batch Process " + BatchProcessName + " is successfully updated!";
            }
            // Sets the backing field directly, bypassing the CurrentBatchProcess setter so the
            // editing fields are not reloaded.
            this.CurrentBatchProcess_Internal = BatchProcessName;
        }

        [Category("BatchProcess Add / Set")]
        [Browsable(true)]
        [Verb(ShowInContext = true)]
        public void Delete()
        {
            var exists = Database.ContainsKey(BatchProcessName);

            if (exists)
            {
                Database.Remove(BatchProcessName);
                // After removal, the first remaining process is loaded through
                // CurrentBatchProcess. With none left, the setter receives an empty string, which
                // is not a key, so the editing fields reset to Default.
                if (Database.Count > 0)
                {
                    CurrentBatchProcess = Database.Keys.First();
                }
                else
                {
                    CurrentBatchProcess = "";
                }

                StatusAlert_Internal = "Batch Process " + BatchProcessName + " is successfully deleted!";
                
            }
            else
            {
                StatusAlert_Internal = "Cannot Delete: " + BatchProcessName + " doesn't exist in Batch System!";
            }
        }
        /// <summary>
        /// Built fresh on every read, as name-to-name pairs for the Choice list of
        /// CurrentBatchProcess. It is empty when Database is null.
        /// </summary>
        [TemplateIgnore(true)]
        [Browsable(false)]
        public Dictionary<string, string> BatchProcessNameMap
        {
            get
            {
                var map = new Dictionary<string, string>();
                if (Database != null)
                {
                    foreach (var kvp in Database)
                    {
                        map.Add(kvp.Key, kvp.Key);
                    }
                }
                return map;
            }
        }
        [Choice("BatchProcessNameMap")]
        public String CurrentBatchProcess
        {
            get
            {
                return this.CurrentBatchProcess_Internal;
            }
            // Assigning the current name does nothing. A stored name loads that process into
            // BatchProcessName, BatchRuleList and BatchDescription; BatchRuleList then holds the
            // same BatchRule objects as the stored map, so editing a rule changes the stored
            // process before Set. Any other non-null name clears the rules and resets the fields,
            // and null only clears the current name.
            set
            {
                if (CurrentBatchProcess_Internal != value)
                {
                    this.CurrentBatchProcess_Internal = "";
                    if (value != null)
                    {
                        var exists = Database.ContainsKey(value);

                        if (exists)
                        {
                            this.CurrentBatchProcess_Internal = value;

                            BatchProcessName = value;
                            var bp = exists ? Database[BatchProcessName] : new BatchProcess();
                            BatchRuleList = bp.BatchRuleMap.Values.ToList();
                            BatchDescription = bp.BatchDescription;
                        }
                        else
                        {
                            this.CurrentBatchProcess_Internal = "";

                            BatchRuleList = new List<BatchRule>();
                            BatchProcessName = BatchProcessName_Default;
                            BatchDescription = "Write description here!";
                        }
                    }
                }
            }
        }

        private static readonly BlockSizeDirective_e[] BlockSizeDirectiveArray =
            (BlockSizeDirective_e[])Enum.GetValues(typeof(BlockSizeDirective_e)).Cast<BlockSizeDirective_e>().Distinct().ToArray();

        /// <summary>
        /// BlockSizeArray and BlockSizeIntArray come from the same Enum.GetValues order, so index i
        /// names the same member in both. GetValues orders members by unsigned value, so index 0 is
        /// Num_Primitive_8 and Num_Primitive_Invalid (-100) sorts last, after Num_Primitive_2048.
        /// </summary>
        private static readonly BlockSize_e[] BlockSizeArray =
            (BlockSize_e[])Enum.GetValues(typeof(BlockSize_e)).Cast<BlockSize_e>().ToArray();

        private static readonly int[] BlockSizeIntArray =
            (int[])Enum.GetValues(typeof(BlockSize_e)).Cast<int>().ToArray();

        public bool BatchProcessExists(string s)
        {
            return Database.ContainsKey(s);
        }

        public bool IsRegistered(InstanceBatchingCollector ibc)
        {
            return FastAccessMap.IsRegistered(ibc);
        }

        /// <summary>
        /// Writes every block of every batched part of the collector into its reserved slot; it
        /// relies on AcquireBatchingKeyId having filled the address lists.
        /// </summary>
        public void TransferValidData(InstanceBatchingCollector ibc)
        {
            var REG = ibc.REG;

            if (REG == null)
            { return; }

            var SD = REG.V.SD;
            var TD = REG.V.TD;

            if (TD.MeshDataArray != null)
            {
                for (int meshId = 0; meshId < TD.MeshDataArray.Length; ++meshId)
                {
                    var SD_MD = SD.MeshDataArray[meshId];
                    var TD_MD = TD.MeshDataArray[meshId];
                    for (int partId = 0; partId < TD_MD.PartDataArray.Length; ++partId)
                    {
                        var TD_MD_PD = TD_MD.PartDataArray[partId];
                        if (TD_MD_PD.BatchedResult != null)
                        {
                            var SD_MD_PD = SD_MD.PartDataArray[partId];
                            var bs = SD_MD_PD.BlockSizeArray;
                            var br = TD_MD_PD.BatchedResult;

                            if (br != null)
                            {
                                if (br.AddressList != null)
                                {
                                    for (int blockId = 0; blockId < br.AddressList.Count; ++blockId)
                                    {
                                        TransferValidData(ibc, meshId, partId, bs, blockId);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies one source block into its slot. It finds the shared MeshDescriptor by the mesh's
        /// DataID, takes the block's VertexMap and IndexMap from the partition for bs, and takes
        /// the pool and InstanceMesh from the block's address. It then uploads vertices and indices
        /// for that block's range only, and returns without writing if any piece is missing.
        /// </summary>
        private void TransferValidData(InstanceBatchingCollector ibc, int meshId, int partId, BlockSize_e bs, int blockId)
        {
            var REG = ibc.REG;

            if (REG == null)
            { return; }

            if ((meshId == -1 | partId == -1 | blockId == -1) || bs == BlockSize_e.Num_Primitive_Invalid)
            {
                return;
            }

            var SD = REG.V.SD;
            var TD = REG.V.TD;

            var SD_MD = SD.MeshDataArray[meshId];
            var SD_MD_MC = SD.MeshDataArray[meshId].MC;
            if (SD_MD_MC == null)
            {
                return;
            }
            var dataID = SD_MD_MC.DataID;

            if (!this.MeshDescriptorMap.ContainsKey(dataID))
            {
                return;
            }
            var MDM = this.MeshDescriptorMap[dataID];

            var TD_MD = TD.MeshDataArray[meshId];
            var TD_MD_PD = TD_MD.PartDataArray[partId];
            var addr = TD_MD_PD.BatchedResult.AddressList[blockId];
            var bId = addr.BatchId;
            var mId = addr.MeshId;
            var blkId = addr.BlockId;

            // An id of -1 means no slot was reserved for this block.
            if (bId == -1 || mId == -1 || blkId == -1)
            {
                return;
            }

            var RD = MDM.RawDataArray[partId];

            if (!MDM.IntermediateDataArray[partId].PartitionDataMap.ContainsKey(bs))
            {
                return;
            }
            var rcd = MDM.IntermediateDataArray[partId].PartitionDataMap[bs].ReferenceData;
            var bd = rcd.BlockDataList[blockId];

            var ID = InstanceDataList[bId];
            var IM = ID.InstanceMeshList[mId];

            var ASD = RD.REG.V;
            var SGVD = ASD.SGVD;

            var MESH = IM.MESH.GetPart(0);

            // VertexMap[j] is the block-local slot of vertex j of the part's raw streams, or -1
            // when that vertex is not part of this block.
            short[] VertexMap = bd.VertexMap;

            // First vertex of this block within the mesh part. For Num_Primitive_64 (128 vertices
            // per block), block 3 starts at vertex 384.
            int voffsets = blkId * IM.VertexPerBlock;

            // sync vertex data
            {
                // prepare
                int voffsets_p = 0;
                byte[] va2 = ID.VERTICES;
                int vSubCount = (int)(IM.VertexPerBlock);
                int vSubSize = (int)(vSubCount * SGVD.VertexSize);
                int vSubOffset = (int)(blkId * vSubSize); // blockid * num_vertex_per_block * vertex_size

                // update buffers if neccessary
                {
                    // Converts the per-field source streams into the interleaved layout: field s
                    // of source vertex j goes to slot * VertexSize + FieldOffsets[s] in the
                    // staging buffer. Example: with a 32-byte vertex, a field at offset 12 and
                    // slot 5, the bytes land at 172. The staging block is then uploaded with
                    // target offset voffsets.
                    for (int s = 0, x = RD.VERTICES.Length; s < x; ++s)
                    {
                        var attr = (VertexAttributes)SGVD.FieldAttributes[s];
                        var type = (VertexAttributeTypes)SGVD.FieldTypes[s];
                        var size = (int)SGVD.FieldTypesSizes[s];
                        var count = (int)SGVD.FieldArraySizes[s];
                        var stride = (int)(size * count);

                        byte[] va0 = RD.VERTICES[s];

                        for (int j = 0, v_len = VertexMap.Length; j < v_len; ++j)
                        {
                            int dstPos = 0;
                            int dstLoc = 0;

                            short va1_value = VertexMap[j];

                            // Slots at or beyond VertexPerBlock are dropped, so a block's writes
                            // stay inside its own slot range of the staging buffer.
                            if (va1_value != -1 && va1_value < IM.VertexPerBlock)
                            {
                                dstPos = j;
                                dstLoc = va1_value;

                                int src = ((int)dstPos * stride);
                                int dst = ((int)(dstLoc * SGVD.VertexSize) + (int)SGVD.FieldOffsets[s]);

                                // world matrix attributes are written separately
                                if (!(attr == ASD.WorldMatrixAttributeArray[0] ||
                                      attr == ASD.WorldMatrixAttributeArray[1] ||
                                      attr == ASD.WorldMatrixAttributeArray[2] ||
                                      attr == ASD.WorldMatrixAttributeArray[3]
                                    ))
                                {
                                    Buffer.BlockCopy(va0, src, va2, dst, stride);
                                }
                            }
                        }
                    }
                }

                // update
                MESH.SetVertices(va2, ID.ID.NUM_VERTEX_PER_BLOCK, (int)SGVD.VertexSize, voffsets_p, voffsets, MeshVertexOptions.Default);
            }

            // sync indices data
            {
                // prepare 
                ushort[] im = bd.IndexMap;

                // First index of this block. For Num_Primitive_64 (192 indices per block), block 3
                // starts at index 576.
                int ioffsets = blkId * IM.IndexPerBlock;
                int ioffsets_p = 0;

                ushort[] ia0 = ID.INDICES;
                // Padding index for the unused tail of the block: its last vertex, 384 + 128 - 1 =
                // 511 in the block-3 example. Leftover triangles therefore collapse onto one
                // vertex and cover no area.
                ushort defaultInd = (ushort)(voffsets + IM.VertexPerBlock - 1);
                for (int i = 0, im_len = IM.IndexPerBlock; i < im_len; ++i)
                {
                    ushort indexIm = (ushort)i;

                    // IndexMap entries are block-local, so they are shifted by voffsets into the
                    // part's shared vertex range. They fit in 16 bits because the index cap bounds
                    // a part at 43690 vertices.
                    if (i < im.Length)
                    {
                        ia0[(int)indexIm] = (ushort)(im[i] + voffsets);
                    }
                    else
                    {
                        ia0[(int)indexIm] = defaultInd;
                    }
                }

                // update
                MESH.SetIndices(ia0, ID.ID.NUM_INDEX_PER_BLOCK, ioffsets_p, ioffsets, MeshIndexOptions.IndicesNoCopy);
            }
        }

        /// <summary>
        /// Blanks every reserved slot of the collector. Unregister runs this while the addresses
        /// are still in place.
        /// </summary>
        private void TransferInvalidData(InstanceBatchingCollector ibc)
        {
            var REG = ibc.REG;

            if (REG == null)
            { return; }

            var SD = REG.V.SD;
            var TD = REG.V.TD;

            if (TD.MeshDataArray != null)
            {
                for (int meshId = 0; meshId < TD.MeshDataArray.Length; ++meshId)
                {
                    var SD_MD = SD.MeshDataArray[meshId];
                    var TD_MD = TD.MeshDataArray[meshId];
                    for (int partId = 0; partId < TD_MD.PartDataArray.Length; ++partId)
                    {
                        var TD_MD_PD = TD_MD.PartDataArray[partId];
                        if (TD_MD_PD.BatchedResult != null)
                        {
                            var SD_MD_PD = SD_MD.PartDataArray[partId];
                            var bs = SD_MD_PD.BlockSizeArray;
                            var br = TD_MD_PD.BatchedResult;

                            if (br != null)
                            {
                                if (br.AddressList != null)
                                {
                                    for (int blockId = 0; blockId < br.AddressList.Count; ++blockId)
                                    {
                                        TransferInvalidData(ibc, meshId, partId, bs, blockId);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hides one block without touching its neighbours. It points every index of the block at
        /// the block's first vertex, so all of its triangles have zero area, and also moves that
        /// vertex to an extreme position when the first vertex field is Position.
        /// </summary>
        private void TransferInvalidData(InstanceBatchingCollector ibc, int meshId, int partId, BlockSize_e bs, int blockId)
        {
            var REG = ibc.REG;

            if (REG == null)
            { return; }

            if ((meshId == -1 | partId == -1 | blockId == -1) || bs == BlockSize_e.Num_Primitive_Invalid)
            {
                return;
            }

            var SD = REG.V.SD;
            var TD = REG.V.TD;
            
            var SD_MD_MC = SD.MeshDataArray[meshId].MC;
            if (SD_MD_MC == null)
            {
                return;
            }
            var dataID = SD_MD_MC.DataID;

            if (!this.MeshDescriptorMap.ContainsKey(dataID))
            {
                return;
            }
            var MDM = this.MeshDescriptorMap[dataID];

            var TD_MD = TD.MeshDataArray[meshId];
            var TD_MD_PD = TD_MD.PartDataArray[partId];
            var addr = TD_MD_PD.BatchedResult.AddressList[blockId];
            var bId = addr.BatchId;
            var mId = addr.MeshId;
            var blkId = addr.BlockId;

            if (bId == -1 || mId == -1 || blkId == -1)
            {
                return;
            }

            var RD = MDM.RawDataArray[partId];
            var ASD = RD.REG.V;
            var SGVD = ASD.SGVD;

            var ID = InstanceDataList[bId];
            var IM = ID.InstanceMeshList[mId];

            var MESH = IM.MESH.GetPart(0);

            int voffsets = blkId * IM.VertexPerBlock;

            {
                int voffsets_p = 0;

                byte[] va2 = ID.VERTICES;

                int vSubCount = (int)(IM.VertexPerBlock);
                int vSubSize = (int)(vSubCount * SGVD.VertexSize);
                int vSubOffset = (int)(blkId * vSubSize);

                {
                    var attr = (VertexAttributes)SGVD.FieldAttributes[0];
                    var type = (VertexAttributeTypes)SGVD.FieldTypes[0];
                    var size = (int)SGVD.FieldTypesSizes[0];
                    var count = (int)SGVD.FieldArraySizes[0];
                    var stride = (int)(size * count);

                    // Only the first field is examined. When it is not Position, no vertex data is
                    // uploaded and only the indices change.
                    if (attr == VertexAttributes.Position)
                    {
                        var v4MV = new Vector4(float.MaxValue, float.MaxValue, float.MaxValue, 1);

                        int SubSize = IM.VertexPerBlock * (int)SGVD.VertexSize;
                        int subOffset = (int)(blkId * SubSize);

                        // A position of float.MaxValue in x, y and z, with w of 1, is written at
                        // the first field's offset of the staging buffer's first vertex only.
                        byte[] va3 = Game.Utils.ByteArrayUtils.Vector4ToByteArray(v4MV, VertexAttributeTypes.Float, size, count);
                        int dst = ((int)SGVD.FieldOffsets[0]);
                        Buffer.BlockCopy(va3, 0, va2, dst, size * count);

                        MESH.SetVertices(va2, ID.ID.NUM_VERTEX_PER_BLOCK, (int)SGVD.VertexSize, voffsets_p, voffsets, MeshVertexOptions.Default);
                    }
                }
            }

            {
                int ioffsets = blkId * IM.IndexPerBlock;
                int ioffsets_p = 0;

                ushort[] ia0 = ID.INDICES;

                // Every index becomes voffsets, the block's first vertex; for block 3 of
                // Num_Primitive_64, that means 384 for all 192 indices.
                for (int i = 0, im_len = IM.IndexPerBlock; i < im_len; ++i)
                {
                    ia0[i] = ((ushort)(voffsets));
                }

                MESH.SetIndices(ia0, ID.ID.NUM_INDEX_PER_BLOCK, ioffsets_p, ioffsets, MeshIndexOptions.IndicesNoCopy);
            }
        }

        /// <summary>
        /// For each mesh whose transform changed since the last write, writes the transform into
        /// all of that mesh's batched blocks, then caches the new matrix in TD_MD.World.
        /// </summary>
        public void TransferWorldMatrixData(InstanceBatchingCollector ibc)
        {
            var REG = ibc.REG;

            if (REG == null)
            { return; }

            var SD = REG.V.SD;
            var TD = REG.V.TD;

            if (TD.MeshDataArray != null)
            {
                for (int meshId = 0; meshId < TD.MeshDataArray.Length; ++meshId)
                {
                    var SD_MD = SD.MeshDataArray[meshId];
                    var TD_MD = TD.MeshDataArray[meshId];

                    var SD_MD_MC = SD.MeshDataArray[meshId].MC;
                    var SD_MD_MC_GO_WTM = SD_MD_MC.GameObject.GetWorldTransformMatrix();
                    if (SD_MD_MC_GO_WTM == TD_MD.World)
                    {
                        continue;
                    }

                    for (int partId = 0; partId < TD_MD.PartDataArray.Length; ++partId)
                    {
                        var TD_MD_PD = TD_MD.PartDataArray[partId];
                        var br = TD_MD_PD.BatchedResult;

                        if (br != null)
                        {
                            var SD_MD_PD = SD_MD.PartDataArray[partId];
                            var bs = SD_MD_PD.BlockSizeArray;

                            if (br != null)
                            {
                                if (br.AddressList != null)
                                {
                                    for (int blockId = 0; blockId < br.AddressList.Count; ++blockId)
                                    {
                                        TransferWorldMatrixData(ibc, meshId, partId, bs, blockId);
                                    }
                                }
                            }
                        }
                    }

                    // The cache is updated after all of the mesh's blocks have been written. It is
                    // also updated for meshes without batched parts, which then skip this work on
                    // later frames while they stay still.
                    TD_MD.World = SD_MD_MC_GO_WTM;
                }
            }
        }

        /// <summary>
        /// For one block, writes the four rows of the world matrix as the four ci_World attribute
        /// streams. Each row becomes a float vector of that field's size, is repeated once per
        /// block vertex in the staging buffer, and is uploaded with the attribute-specific
        /// SetVertices overload at the block's vertex offset.
        /// </summary>
        private void TransferWorldMatrixData(InstanceBatchingCollector ibc, int meshId, int partId, BlockSize_e bs, int blockId)
        {
            var REG = ibc.REG;

            if (REG == null)
            { return; }

            if ((meshId == -1 | partId == -1 | blockId == -1) || bs == BlockSize_e.Num_Primitive_Invalid)
            {
                return;
            }

            var SD = REG.V.SD;
            var TD = REG.V.TD;
            
            var SD_MD = SD.MeshDataArray[meshId];
            var TD_MD = TD.MeshDataArray[meshId];

            var SD_MD_MC = SD.MeshDataArray[meshId].MC;

            if (SD_MD_MC == null)
            {
                return;
            }
            var dataID = SD_MD_MC.DataID;

            if (!this.MeshDescriptorMap.ContainsKey(dataID))
            {
                return;
            }
            var MDM = this.MeshDescriptorMap[dataID];

            var TD_MD_PD = TD_MD.PartDataArray[partId];
            var addr = TD_MD_PD.BatchedResult.AddressList[blockId];
            var bId = addr.BatchId;
            var mId = addr.MeshId;
            var blkId = addr.BlockId;

            if (bId == -1 || mId == -1 || blkId == -1)
            {
                return;
            }

            var RD = MDM.RawDataArray[partId];

            if (!MDM.IntermediateDataArray[partId].PartitionDataMap.ContainsKey(bs))
            {
                return;
            }
            var rcd = MDM.IntermediateDataArray[partId].PartitionDataMap[bs].ReferenceData;
            var bd = rcd.BlockDataList[blockId];

            var ID = InstanceDataList[bId];
            var IM = ID.InstanceMeshList[mId];

            var ASD = RD.REG.V;
            var SGVD = ASD.SGVD;

            var MESH = IM.MESH.GetPart(0);

            short[] VertexMap = bd.VertexMap;

            // sync vertex data
            {
                // prepare
                int voffsets = blkId * IM.VertexPerBlock;
                int voffsets_p = 0;
                byte[] va2 = ID.VERTICES;
                int vSubCount = (int)(IM.VertexPerBlock);
                int vSubSize = (int)(vSubCount * SGVD.VertexSize);
                int vSubOffset = (int)(blkId * vSubSize); // blockid * num_vertex_per_block * vertex_size

                var SD_MD_MC_GO_WTM = SD_MD_MC.GameObject.GetWorldTransformMatrix();

                // update buffers if neccessary
                {
                    // The loop runs over the four WorldMatrixAttributeArray entries, so the part's
                    // technique must define all of ci_World0 to ci_World3.
                    for (int WorldMatrixStepIdx = 0, WorldMatrixStepCnt = ASD.WorldMatrixAttributeArray.Length; WorldMatrixStepIdx < WorldMatrixStepCnt; ++WorldMatrixStepIdx)
                    {
                        var attr = ASD.WorldMatrixAttributeArray[WorldMatrixStepIdx];
                        var fi = SGVD.FieldAttributesReverseMap[(int)attr];

                        var type = (VertexAttributeTypes)SGVD.FieldTypes[(int)fi];
                        var size = (int)SGVD.FieldTypesSizes[(int)fi];
                        var count = (int)SGVD.FieldArraySizes[(int)fi];
                        var stride = (int)(size * count);

                        byte[] va0 = RD.VERTICES[WorldMatrixStepIdx];

                        // Row selection: attribute 0 takes M11 to M14, attribute 1 takes M21 to
                        // M24, attribute 2 takes M31 to M34, and attribute 3 takes M41 to M44.
                        Vector4 v4MV = new Vector4(SD_MD_MC_GO_WTM.M11, SD_MD_MC_GO_WTM.M12, SD_MD_MC_GO_WTM.M13, SD_MD_MC_GO_WTM.M14);

                        if (attr == ASD.WorldMatrixAttributeArray[0])
                        {
                            v4MV = new Vector4(SD_MD_MC_GO_WTM.M11, SD_MD_MC_GO_WTM.M12, SD_MD_MC_GO_WTM.M13, SD_MD_MC_GO_WTM.M14);
                        }
                        else if (attr == ASD.WorldMatrixAttributeArray[1])
                        {
                            v4MV = new Vector4(SD_MD_MC_GO_WTM.M21, SD_MD_MC_GO_WTM.M22, SD_MD_MC_GO_WTM.M23, SD_MD_MC_GO_WTM.M24);
                        }
                        else if (attr == ASD.WorldMatrixAttributeArray[2])
                        {
                            v4MV = new Vector4(SD_MD_MC_GO_WTM.M31, SD_MD_MC_GO_WTM.M32, SD_MD_MC_GO_WTM.M33, SD_MD_MC_GO_WTM.M34);
                        }
                        else if (attr == ASD.WorldMatrixAttributeArray[3])
                        {
                            v4MV = new Vector4(SD_MD_MC_GO_WTM.M41, SD_MD_MC_GO_WTM.M42, SD_MD_MC_GO_WTM.M43, SD_MD_MC_GO_WTM.M44);
                        }

                        // replicate the matrix row for every vertex of the block
                        {
                            byte[] va3 = Game.Utils.ByteArrayUtils.Vector4ToByteArray(v4MV, VertexAttributeTypes.Float, size, count);

                            // Values are packed at j * stride, with no vertex size or field
                            // offset, forming a tight single-attribute stream instead of the
                            // interleaved layout used by TransferValidData. Example: a 16-byte row
                            // over 128 vertices fills the first 2048 bytes.
                            for (int j = 0, NumVertices = IM.VertexPerBlock; j < NumVertices; ++j)
                            {
                                int src = 0;
                                int dst = ((int)(j * stride));

                                Buffer.BlockCopy(va3, src, va2, dst, stride);
                            }
                        }

                        MESH.SetVertices(attr, va2, IM.VertexPerBlock, stride, voffsets_p, voffsets, MeshVertexOptions.Default);
                    }
                }
            }
        }

        /// <summary>
        /// Returns every slot the collector holds to its pool, compacting with forceDelete so that
        /// a fully free last mesh is removed at once. It then releases each batched part's pool
        /// registration and clears its address list.
        /// </summary>
        private void RelinquishBatchingKeyId(InstanceBatchingCollector ibc)
        {
            var REG = ibc.REG;

            if (REG == null)
            { return; }

            var SD = REG.V.SD;
            var TD = REG.V.TD;

            if (TD.MeshDataArray == null)
            {
                return;
            }

            for (int meshId = 0, m = TD.MeshDataArray.Length; meshId < m; ++meshId)
            {
                var SD_MD = SD.MeshDataArray[meshId];

                var TD_MD = TD.MeshDataArray[meshId];
                if (TD_MD == null) { continue; }

                for (int partId = 0; partId < TD_MD.PartDataArray.Length; ++partId)
                {
                    var TD_MD_PD = TD_MD.PartDataArray[partId];
                    var TD_MD_PD_BR = TD_MD_PD.BatchedResult;
                    if (TD_MD_PD_BR == null) { continue; }

                    if (TD_MD_PD_BR.AddressList == null)
                    {
                        continue;
                    }

                    var SD_MD_PD = SD_MD.PartDataArray[partId];
                    var bs = SD_MD_PD.BlockSizeArray;

                    for (int blockId = 0, p = TD_MD_PD_BR.AddressList.Count; blockId < p; ++blockId)
                    {
                        var addr = TD_MD_PD_BR.AddressList[blockId];
                        var ID = InstanceDataList[addr.BatchId];

                        // Addresses with a -1 mesh or block id never received a slot, so nothing
                        // is pushed back for them.
                        if (addr.MeshId > -1 && addr.BlockId > -1)
                        {
                            var ba = new BatchAddress_cl(addr.MeshId, addr.BlockId);
                            ID.RelinquishBatchingKeyID(ba);
                            ID.GarbageCollectBatchUnitData(true);
                        }
                    }

                    // Dropping the last registration for the material/block-size key destroys that
                    // pool's InstanceData; this happens after all of the part's slots have been
                    // returned.
                    UnregisterInstanceId(ref TD_MD_PD_BR.REG, TD_MD_PD_BR.MAT, bs);

                    TD_MD_PD_BR.AddressList = null;
                }
            }
        }

        /// <summary>
        /// Sets up batching for one collector. It resolves a rule for every mesh part from the
        /// process named by RuleID, creates standalone copies or instanced materials, and shares
        /// partitioning through MeshDescriptorMap. It then reserves slots and writes the block
        /// data. An already registered collector returns at once, and an unknown RuleID leaves the
        /// collector unregistered with an Invalid RuleID message.
        /// </summary>
        public void Register(InstanceBatchingCollector ibc)
        {
            MeshComponentManager meshComponentManager = MeshComponentManager.GetInstance();

            if (FastAccessMap.IsRegistered(ibc))
            {
                return;
            }

            StringBuilder sb = new StringBuilder(64, 1024);

            // BatchingDataInfo is rebuilt on every attempt; per-mesh and per-part lines are added
            // only while MainLoop.IsEditor is true.
            ibc.BatchingDataInfo.Clear();

            if (!Database.ContainsKey(ibc.RuleID))
            {
                sb.Clear();
                sb.AppendFormat("Invalid RuleID!");
                ibc.BatchingDataInfo.Add(sb.ToString());
            }
            else
            {
                ibc.REG = FastAccessMap.Register(ibc);

                var REG = ibc.REG;
                var SD = REG.V.SD;
                var TD = REG.V.TD;

                // One SourceData and one TargetData entry per mesh component, in the order
                // MeshComponentManager returns them. meshId indexes both arrays everywhere else in
                // this class.
                MeshComponent[] mca = meshComponentManager.GetMeshComponentArray(ibc);

                SD.MeshDataArray = new SourceData.MeshData[mca.Length];
                TD.MeshDataArray = new TargetData.MeshData[mca.Length];

                for (int meshId = 0; meshId < mca.Length; ++meshId)
                {
                    var mc = mca[meshId];

                    SD.MeshDataArray[meshId] = new SourceData.MeshData() { IBC = ibc, MC = mc };
                    TD.MeshDataArray[meshId] = new TargetData.MeshData();

                    var SD_MD = SD.MeshDataArray[meshId];
                    var TD_MD = TD.MeshDataArray[meshId];

                    SD_MD.PartDataArray = new SourceData.MeshData.PartData[mc.PartCount];

                    for (int partId = 0; partId < mc.PartCount; ++partId)
                    {
                        SD_MD.PartDataArray[partId] = new SourceData.MeshData.PartData();

                        var SD_MD_PD = SD_MD.PartDataArray[partId];
                        var mp = mc.GetPart(partId);
                        var mat = mp.Material;

                        var bp = Database[ibc.RuleID];

                        // The do/while(false) lets each break leave the rule lookup early. A
                        // material name with no rule keeps the part at NoBatch_Skip; NoBatch_Keep
                        // records the directive and leaves size and count invalid.
                        do
                        {
                            if (!bp.BatchRuleMap.ContainsKey(mat.Name))
                            {
                                break;
                            }

                            var br = bp.BatchRuleMap[mat.Name];
                            SD_MD_PD.BlockSizeDirectiveArray = br.BlockSizeDirective;

                            if (br.BlockSizeDirective == BlockSizeDirective_e.NoBatch_Keep)
                            {
                                break;
                            }

                            // Auto picks the first size above the part's primitive count, starting
                            // at index 1, always with Max_Count_1. Example: 100 primitives fails
                            // 16, 32 and 64 and takes Num_Primitive_128, while 5 primitives takes
                            // Num_Primitive_16. From 2048 on, no entry matches, and the part stays
                            // invalid.
                            if (br.BlockSizeDirective == BlockSizeDirective_e.Auto)
                            {
                                int numPrimitives = mp.PrimitiveCount;

                                for (int i = 1; i < BlockSizeIntArray.Length; ++i)
                                {
                                    if (numPrimitives < BlockSizeIntArray[i])
                                    {
                                        SD_MD_PD.BlockSizeArray = BlockSizeArray[i];
                                        SD_MD_PD.BlockCountArray = BlockCount_e.Max_Count_1;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // A fixed directive is cast straight to a size and its count
                                // directive to a count, relying on the matching enum values.
                                SD_MD_PD.BlockSizeArray = (BlockSize_e)br.BlockSizeDirective;
                                SD_MD_PD.BlockCountArray = (BlockCount_e)br.BlockCountDirective;
                            }
                        } while (false);
                    }

                    TD_MD.PartDataArray = new TargetData.MeshData.PartData[mc.PartCount];

                    for (int partID = 0; partID < mc.PartCount; ++partID)
                    {
                        TD_MD.PartDataArray[partID] = new TargetData.MeshData.PartData();

                        var SD_MD_PD = SD_MD.PartDataArray[partID];
                        var TD_MD_PD = TD_MD.PartDataArray[partID];
                        // NoBatch_Keep parts are copied as ordinary meshes under this manager's
                        // hierarchy: one holder object per collector and one child per mesh, each
                        // named after its source. The copy uses a clone of the material with the
                        // source's current technique.
                        if (SD_MD_PD.BlockSizeDirectiveArray == BlockSizeDirective_e.NoBatch_Keep)
                        {
                            TD_MD_PD.NonBatchedResult = new TargetData.NonBatchedResult();
                            var NBR = TD_MD_PD.NonBatchedResult;

                            if (TD.GO == null)
                            {
                                TD.GO = InstanceBatchingGameObject.AddGameObject();
                                TD.GO.Name = ibc.GameObject.Name;
                            }

                            if (TD_MD.GO == null)
                            {
                                TD_MD.GO = TD.GO.AddGameObject();
                                TD_MD.GO.Name = mc.GameObject.Name;
                            }

                            var partSrc = mc.GetPart(partID);

                            NBR.MC = TD_MD.GO.AddComponent<MeshComponent>();
                            NBR.M = CreateMaterialFrom(partSrc.Material, false);
                            if (NBR.M == null)
                            {
                                TD_MD_PD.NonBatchedResult = null;
                                continue;
                            }
                            NBR.MC.Name = NBR.M.Name;

                            byte[] vertices = null;
                            int vertexPitch = 0;
                            int vertexCount = 0;

                            // The source part's vertices and indices are read and uploaded whole,
                            // along with its primitive count.
                            partSrc.GetVertices(ref vertices, ref vertexPitch, ref vertexCount);

                            ushort[] indices = partSrc.GetIndices<ushort>(MeshIndexOptions.IndicesNoCopy);

                            var part = NBR.MC.AddPart(PrimitiveType.Triangles, partSrc.GlitchVertexDescriptor, partSrc.VertexCount, partSrc.IndexCount, NBR.M, USE_SINGLE_BUFFER ? MeshOptions.Default : MeshOptions.BufferPerEntity);
                            part.SetVertices(vertices, MeshVertexOptions.Default);
                            part.PrimitiveCount = partSrc.PrimitiveCount;
                            part.SetIndices(indices, MeshIndexOptions.IndicesNoCopy);

                            if (USE_UNBIND_BUFFER)
                            {
                                mc.UnbindAllVertexBuffers();
                            }
                        }
                        else if (SD_MD_PD.BlockSizeArray != BlockSize_e.Num_Primitive_Invalid && SD_MD_PD.BlockCountArray != BlockCount_e.Max_Count_Invalid)
                        {
                            var BR = new TargetData.BatchedResult();

                            var partSrc = mc.GetPart(partID);

                            // Batched parts need an _Instanced variant of the material's current
                            // technique. Without one, CreateMaterialFrom returns null and the part
                            // gets no BatchedResult, which the editor report shows as a missing
                            // instanced technique.
                            BR.MAT = CreateMaterialFrom(partSrc.Material, true);
                            if (BR.MAT == null)
                            {
                                continue;
                            }
                            TD_MD_PD.BatchedResult = BR;
                        }
                    }

                    // A mesh counts as batchable when at least one part got a BatchedResult. Other
                    // meshes skip the MeshDescriptor and slot reservation, but keep any
                    // NoBatch_Keep copies made above.
                    SD_MD.Batcheable = TD_MD.PartDataArray.Count(x => x.BatchedResult != null) > 0;

                    if (SD_MD.Batcheable)
                    {
                        if (MainLoop.IsEditor)
                        {
                            sb.Clear();
                            sb.AppendFormat("=> Mesh: {0} | Num Parts: {1}", meshId, mc.PartCount);
                            ibc.BatchingDataInfo.Add(sb.ToString());
                        }
                    }
                    else
                    {
                        if (MainLoop.IsEditor)
                        {
                            sb.Clear();
                            sb.AppendFormat("=> Mesh: {0} | Num Parts: {1} | Status: Nothing to Batch! ", meshId, mc.PartCount);
                            ibc.BatchingDataInfo.Add(sb.ToString());
                        }
                        continue;
                    }

                    // Meshes sharing a DataID share one MeshDescriptor, so their raw data and
                    // partitions are built once.
                    var dataID = mc.DataID;
                    MeshDescriptor md = null;
                    if (!MeshDescriptorMap.ContainsKey(dataID))
                    {
                        md = new MeshDescriptor(mc, this.Database);
                        MeshDescriptorMap[dataID] = md;
                    }
                    else
                    {
                        md = MeshDescriptorMap[dataID];
                    }

                    md.Register(SD_MD);

                    // Editor-only report, one line per part, checked in this order: keep, skip,
                    // unresolved size or count, missing instanced technique, then raw data,
                    // intermediate data and block count.
                    if (MainLoop.IsEditor)
                    {
                        for (int partID = 0; partID < SD_MD.PartDataArray.Length; ++partID)
                        {
                            sb.Clear();

                            var SD_MD_PD = SD_MD.PartDataArray[partID];
                            var TD_MD_PD = TD_MD.PartDataArray[partID];

                            var bdr = SD_MD_PD.BlockSizeDirectiveArray;

                            var bs = SD_MD_PD.BlockSizeArray;
                            var bcd = SD_MD_PD.BlockCountDirectiveArray;
                            var bc = SD_MD_PD.BlockCountArray;

                            if (bdr == BlockSizeDirective_e.NoBatch_Keep)
                            {
                                sb.AppendFormat("Part: {0} | Primitives: {1} | Status: BatchDirective_e.NoBatch_Keep!", partID, mc.GetPart(partID).PrimitiveCount);
                            }
                            else if (bdr == BlockSizeDirective_e.NoBatch_Skip)
                            {
                                sb.AppendFormat("Part: {0} | Primitives: {1} | Status: BatchDirective_e.NoBatch_Skip!", partID, mc.GetPart(partID).PrimitiveCount);
                            }
                            else if (bs == BlockSize_e.Num_Primitive_Invalid || bc == BlockCount_e.Max_Count_Invalid)
                            {
                                if (bdr == BlockSizeDirective_e.Auto)
                                {
                                    sb.AppendFormat("Part: {0} | Primitives: {1} | Status: 'BatchDirective_e.Auto' cannot find a suitable BlockSize_e!", partID, mc.GetPart(partID).PrimitiveCount);
                                }
                                else
                                {
                                    sb.AppendFormat("Part: {0} | Primitives: {1} | Status: BlockSize_e.Invalid", partID, mc.GetPart(partID).PrimitiveCount);
                                }

                                if (bcd == BlockCountDirective_e.Max_Count_Invalid)
                                {
                                    sb.AppendFormat("Part: {0} | Primitives: {1} | Status: BlockCountDirective_e.Max_Count_Invalid", partID, mc.GetPart(partID).PrimitiveCount);
                                }
                            }
                            else if (TD_MD_PD.NonBatchedResult == null && TD_MD_PD.BatchedResult == null)
                            {
                                sb.AppendFormat("Part: {0} | Status: Material doesn't have Instanced Technique!", partID);
                            }
                            else
                            {
                                if (md.RawDataArray[partID] == null)
                                {
                                    sb.AppendFormat("Part: {0} | Status: Failed to create RawDataArray!", partID);
                                }
                                else
                                {
                                    if (md.IntermediateDataArray[partID] == null)
                                    {
                                        sb.AppendFormat("Part: {0} | Vertices: {1} | Indices: {2} | Status: Failed to create IntermediateDataArray!",
                                            partID,
                                            md.RawDataArray[partID].VertexCount,
                                            md.RawDataArray[partID].IndexCount);
                                    }
                                    else
                                    {
                                        int numBlockCount = 0;

                                        if (md.IntermediateDataArray[partID].PartitionDataMap.ContainsKey(bs))
                                        {
                                            numBlockCount = md.IntermediateDataArray[partID].PartitionDataMap[SD_MD_PD.BlockSizeArray].ReferenceData.BlockDataList.Count;
                                        }

                                        if (numBlockCount > 0)
                                        {
                                            sb.AppendFormat("Part: {0} | Vertices: {1} | Indices: {2} | BlockCount: {3} / {4} | Status: Success", partID,
                                            md.RawDataArray[partID].VertexCount,
                                            md.RawDataArray[partID].IndexCount,
                                            numBlockCount,
                                            bc);
                                        }
                                        else
                                        {
                                            sb.AppendFormat("Part: {0} | Vertices: {1} | Indices: {2} | BlockCount: 0 | Status: Failed", partID,
                                            md.RawDataArray[partID].VertexCount,
                                            md.RawDataArray[partID].IndexCount);
                                        }
                                    }
                                }
                            }

                            ibc.BatchingDataInfo.Add(sb.ToString());
                        }
                    }
                }

                // Slots must be reserved first, because TransferValidData writes through the
                // addresses that AcquireBatchingKeyId stores in each AddressList.
                AcquireBatchingKeyId(ibc);
                TransferValidData(ibc);
            }
        }

        /// <summary>
        /// Undoes Register in a fixed order. Blocks are blanked while their addresses are known;
        /// then slots and pool registrations are released; then shared descriptors, standalone
        /// copies, instanced materials and holder objects are disposed; finally the collector's
        /// registry entry is dropped. A collector with a null REG is left alone.
        /// </summary>
        public void Unregister(InstanceBatchingCollector ibc)
        {
            var REG = ibc.REG;

            if (REG != null)
            {
                ibc.BatchingDataInfo.Clear();

                // TransferInvalidData must run before RelinquishBatchingKeyId, because the latter
                // nulls each AddressList and may destroy the pool the addresses point into.
                TransferInvalidData(ibc);
                RelinquishBatchingKeyId(ibc);

                var SD = REG.V.SD;
                var TD = REG.V.TD;

                for (int meshId = 0, m = SD.MeshDataArray.Length; meshId < m; ++meshId)
                {
                    var SD_MD = SD.MeshDataArray[meshId];
                    var TD_MD = TD.MeshDataArray[meshId];

                    var SD_MD_MC = SD.MeshDataArray[meshId].MC;
                    var dataID = SD_MD_MC.DataID;

                    // Only batchable meshes were registered with a MeshDescriptor, and the
                    // descriptor leaves MeshDescriptorMap once its last collector is gone.
                    if (SD_MD.Batcheable)
                    {
                        var MDM = MeshDescriptorMap[dataID];
                        MDM.Unregister(SD_MD);
                        if (MDM.BlockBatchingCollectorReferenceList.Count == 0)
                        {
                            MeshDescriptorMap.Remove(dataID);
                        }
                    }

                    for (int partId = 0; partId < TD_MD.PartDataArray.Length; ++partId)
                    {
                        var TD_MD_PD = TD_MD.PartDataArray[partId];
                        var NBR = TD_MD_PD.NonBatchedResult;
                        if (NBR != null)
                        {
                            NBR.MC.ClearParts();
                            NBR.MC.GameObject.RemoveComponent(NBR.MC);
                            NBR.MC.Dispose();
                            NBR.MC = null;
                            NBR.M.Dispose();
                            NBR.M = null;
                        }
                        TD_MD_PD.NonBatchedResult = null;
                    }

                    for (int partId = 0; partId < TD_MD.PartDataArray.Length; ++partId)
                    {
                        var TD_MD_PD = TD_MD.PartDataArray[partId];
                        var BR = TD_MD_PD.BatchedResult;
                        if (BR != null)
                        {
                            BR.MAT.Dispose();
                        }
                        TD_MD_PD.BatchedResult = null;
                    }
                    TD_MD.PartDataArray = null;

                    if (TD_MD.GO != null)
                    {
                        TD_MD.GO.Destroy();
                        TD_MD.GO = null;
                    }
                }

                if (TD.GO != null)
                {
                    TD.GO.Destroy();
                    TD.GO = null;
                }

                // As with the other registries, Unregister's return value replaces REG.
                ibc.REG = FastAccessMap.Unregister(ibc);
            }
        }

        /// <summary>
        /// Gives each block of every batched part a slot in the pool for its material and block
        /// size. A block with no address takes the first free slot. A block already sitting in a
        /// later mesh moves to a free slot in an earlier mesh when one exists, so pools fill from
        /// the front and trailing meshes can be collected.
        /// </summary>
        private void AcquireBatchingKeyId(InstanceBatchingCollector ibc)
        {
            var REG = ibc.REG;

            if (REG == null)
            { return; }

            var SD = REG.V.SD;
            var TD = REG.V.TD;

            if (SD.MeshDataArray == null || TD.MeshDataArray == null)
            {
                return;
            }

            for (int meshId = 0, k = SD.MeshDataArray.Length; meshId < k; ++meshId)
            {
                var SD_MD = SD.MeshDataArray[meshId];
                var TD_MD = TD.MeshDataArray[meshId];

                if (SD_MD == null) { continue; }

                var SD_MD_MC = SD_MD.MC;
                if (SD_MD_MC == null) { continue; }
                var dataID = SD_MD_MC.DataID;

                if (!MeshDescriptorMap.ContainsKey(dataID))
                {
                    continue;
                }
                var meshDescriptor = MeshDescriptorMap[dataID];

                if (meshDescriptor.RawDataArray == null || meshDescriptor.IntermediateDataArray == null)
                {
                    continue;
                }
                if (TD_MD == null)
                {
                    continue;
                }
                for (int partId = 0; partId < meshDescriptor.IntermediateDataArray.Length; ++partId)
                {
                    var id = meshDescriptor.IntermediateDataArray[partId];

                    if (id == null) { continue; }

                    var SD_MD_PD = SD_MD.PartDataArray[partId];

                    var bdr = SD_MD_PD.BlockSizeDirectiveArray;

                    if (bdr == BlockSizeDirective_e.NoBatch_Keep || bdr == BlockSizeDirective_e.NoBatch_Skip)
                    {
                        continue;
                    }

                    var bs = SD_MD_PD.BlockSizeArray;
                    var bc = SD_MD_PD.BlockCountArray;

                    if (bs == BlockSize_e.Num_Primitive_Invalid | bc == BlockCount_e.Max_Count_Invalid)
                    {
                        continue;
                    }

                    if (!id.PartitionDataMap.ContainsKey(bs))
                    {
                        continue;
                    }

                    var rcd = id.PartitionDataMap[bs].ReferenceData;

                    if (rcd == null)
                    {
                        continue;
                    }

                    if (rcd.BlockDataList == null)
                    {
                        continue;
                    }

                    var TD_MD_PD = TD_MD.PartDataArray[partId];

                    var br = TD_MD_PD.BatchedResult;

                    if (br == null)
                    {
                        continue;
                    }

                    if (br.AddressList == null)
                    {
                        // AddressList is sized to the partition's block count, with one null entry
                        // per block, filled in the loop below.
                        br.AddressList = Enumerable.Repeat<InstanceMeshBlockAddress_cl>(null, rcd.BlockDataList.Count).ToList();
                    }

                    // Registers this part with its pool, which creates the InstanceData on the
                    // first registration of the material/block-size key; the registry value is the
                    // batch id.
                    RegisterInstanceId(out br.REG, br.MAT, bs);

                    var BatchId = br.REG.V;
                    var ID = InstanceDataList[BatchId];

                    for (int blockId = 0, p = rcd.BlockDataList.Count; blockId < p; ++blockId)
                    {
                        var bd = rcd.BlockDataList[blockId];

                        if (br.AddressList[blockId] == null)
                        {
                            var ud = ID.AcquireBatchAddress();
                            br.AddressList[blockId] = new InstanceMeshBlockAddress_cl(BatchId, ud.MeshId, ud.BlockId);
                        }
                        else
                        {
                            var user = br.AddressList[blockId];
                            if (user.BatchId != -1 && user.MeshId != -1 && user.BlockId != -1)
                            {
                                // Blocks in mesh 0 cannot move any further forward, so they are
                                // left where they are.
                                if (user.MeshId > 0)
                                {
                                    // The peek shows which mesh a new slot would come from without
                                    // taking it.
                                    var ud = ID.AcquireBatchAddress(true); // peek only
                                    if (user.MeshId > ud.MeshId)
                                    {
                                        // Move order: blank the old slot while the stored address
                                        // still points at it, take the new slot, store its
                                        // address, free the old slot, write the block at the new
                                        // address, and finally let the pool drop a trailing mesh
                                        // that is now fully free.
                                        TransferInvalidData(ibc, meshId, partId, bs, blockId);

                                        ud = ID.AcquireBatchAddress();

                                        var addr = new BatchAddress_cl(user.MeshId, user.BlockId);

                                        br.AddressList[blockId] = new InstanceMeshBlockAddress_cl(BatchId, ud.MeshId, ud.BlockId);

                                        ID.RelinquishBatchingKeyID(addr);

                                        TransferValidData(ibc, meshId, partId, bs, blockId);

                                        ID.GarbageCollectBatchUnitData();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a clone of srcMat set to its current technique, or, for instanced use, to that
        /// technique's name with _Instanced appended, so a technique T becomes T_Instanced. Returns
        /// null when srcMat has no technique id for the instanced name.
        /// </summary>
        public virtual Material CreateMaterialFrom(Ixtarex.Engine.Material srcMat, bool instanced)
        {
            var techniqueName = srcMat.CurrentTechnique;

            if (instanced)
            {
                techniqueName += "_Instanced";

                var id = srcMat.GetTechniqueId(techniqueName);

                if (id < 0)
                {
                    return null;
                }
            }

            var destMaterial = (Ixtarex.Engine.Material)srcMat.Clone(true);

            destMaterial.CurrentTechnique = techniqueName;

            return destMaterial;
        }

        public override void OnRender(RenderInfo renderInfo)
        {
            if (renderInfo.Camera != null && !renderInfo.Camera.Destroyed)
            {

            }
        }

        /// <summary>
        /// Registers one user of a material/block-size pool; the key uses the material's hash, so
        /// materials with equal hashes share a pool. A RefCount of 1 right after Register marks the
        /// first user, and that user creates the InstanceData at batch id REG.V.
        /// </summary>
        public void RegisterInstanceId(out Game.Utils.FastAccessMapping<HashKey_cl, int>.Registry reg, Material m, BlockSize_e bs)
        {
            var hk = new HashKey_cl(m, bs);
            var REG = FastAccessInstanceIdMap.Register(hk);

            if (REG.RefCount == 1)
            {
                CreateInstanceData(hk, m, bs, REG.V);
            }

            reg = REG;
        }

        /// <summary>
        /// When this is the last user, the pool is destroyed while its registration still exists.
        /// The registry's return value then replaces reg.
        /// </summary>
        public void UnregisterInstanceId(ref Game.Utils.FastAccessMapping<HashKey_cl, int>.Registry reg, Material m, BlockSize_e bs)
        {
            var hk = new HashKey_cl(m, bs);

            if (reg.RefCount == 1)
            {
                DestroyInstanceData(hk, reg.V);
            }

            var REG = FastAccessInstanceIdMap.Unregister(hk);

            reg = REG;
        }

        /// <summary>
        /// Creates the per-pool game object under the root, named from the material and block size,
        /// such as "[M][Num_Primitive_64]" for material M. It clones the material and registers its
        /// current technique's attribute layout. Block size 64 gives 64 triangles, 128 vertices and
        /// 192 indices per block.
        /// </summary>
        private void CreateInstanceDescriptor(out InstanceDescriptor_cl ID, HashKey_cl hashKey, Material m, BlockSize_e bs)
        {
            var descriptorName = "[" + m.Name + "][" + bs.ToString() + "]";

            var go = InstanceBatchingGameObject.AddGameObject(null, descriptorName);
            go.CanSave = false;
            BatchedObjectSet.Add(go);

            var blockSizeInt = (int)(bs);

            var atad = m.GetCurrentTechniqueAttributeDescriptor();

            ID = new InstanceDescriptor_cl()
            {
                GO = go,
                MATERIAL = m.Clone(true),
                BS = bs,
                REG = FastAccessInstanceTechniqueAttributeDescriptorMap.Register(atad),
                NUM_TRIANGLE_PER_BLOCK = blockSizeInt,
                NUM_VERTEX_PER_BLOCK = blockSizeInt * 2,
                NUM_INDEX_PER_BLOCK = blockSizeInt * 3
            };
        }

        /// <summary>
        /// Reverses CreateInstanceDescriptor: it releases the layout registration, disposes the
        /// cloned material, destroys the pool object and nulls the caller's reference through ref.
        /// </summary>
        private void DestroyInstanceDescriptor(ref InstanceDescriptor_cl ID)
        {
            ID.REG = FastAccessInstanceTechniqueAttributeDescriptorMap.Unregister(ID.REG.K);
            ID.BS = BlockSize_e.Num_Primitive_Invalid;

            ID.MATERIAL.Dispose();
            ID.MATERIAL = null;

            ID.GO.Destroy();
            ID.GO = null;
            ID = null;
        }

        /// <summary>
        /// Places the new pool at index batchId, padding with nulls when the id lies past the end.
        /// Example: with 2 entries and batchId 4, slots 2 and 3 get null and the pool goes into
        /// slot 4.
        /// </summary>
        private void CreateInstanceData(HashKey_cl hashKey, Material m, BlockSize_e bs, int batchId)
        {
            InstanceDescriptor_cl ID = null;
            CreateInstanceDescriptor(out ID, hashKey, m, bs);

            if (batchId < InstanceDataList.Count)
            {
                InstanceDataList[batchId] = new InstanceData(ID);
            }
            else
            {
                while (batchId > InstanceDataList.Count)
                {
                    InstanceDataList.Add(null);
                }
                InstanceDataList.Add(new InstanceData(ID));
            }
        }

        /// <summary>
        /// Sets the slot to null so CreateInstanceData can reuse the index, then destroys the
        /// pool's descriptor.
        /// </summary>
        private void DestroyInstanceData(HashKey_cl hashKey, int batchId)
        {
            var ID = InstanceDataList[batchId];
            InstanceDataList[batchId] = null;

            var idc = ID.ID; DestroyInstanceDescriptor(ref idc);
        }
    }
}
