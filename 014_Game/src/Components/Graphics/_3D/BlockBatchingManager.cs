/*
 * Groups mesh parts from registered collectors into shared batch meshes keyed by material, vertex
 * layout and block size, and keeps plain copies of parts that must stay unbatched. For each
 * collector, BlockBatchingCollectorData.Init reads the collector's rule from Database and picks a
 * directive, block size and block count for every part. It then attaches each mesh to a
 * MeshDescriptor shared by all collectors whose mesh has the same DataID. MeshDescriptor splits
 * each part into fixed-size blocks and gets a batch id from RegisterBatchId, which
 * reference-counts BatchData entries in BatchDataList. Register and Unregister post tasks to the
 * registration map: take block slots, copy vertices and indices into them, and later give the
 * slots back. OnPostUpdate and OnEditorUpdate drain that map, OnRender writes each block's world
 * matrix into its batch material, and the editor section edits the named BatchProcess presets
 * stored in Database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Aspects;
using Ixtarex.Util;
using Game.Utils;

namespace Game.Components.Graphics._3D
{
    [Ixtarex.Engine.ComponentAttribute("Graphics/BlockBatchingManager", false)]
    [Ixtarex.Engine.KeepInHeadlessMode(false)]
    public partial class BlockBatchingManager : Ixtarex.Engine.Component, Ixtarex.Aspects.IFastAccess
    {
        #region Data Records

        /// <summary>
        /// Passed unchanged as the start-vertex offset argument of
        /// BatchingUtils.PartititionVertexIndexData in CreatePartitionDataArray; every block size
        /// uses the same value.
        /// </summary>
        private static readonly int START_VERTEX_OFFSET = 1;
        /// <summary>
        /// Holds every distinct BlockSize_e value once, Invalid included, in declaration order.
        /// </summary>
        private static readonly BlockSize_e[] BlockSizeArray = Enum.GetValues(typeof(BlockSize_e)).Cast<BlockSize_e>().Distinct().ToArray();

        /// <summary>
        /// Maps each fixed-size directive to the block size of the same name. NoBatch_Skip maps to
        /// Invalid, and NoBatch_Keep and Auto have no entry, so GetBlockSize also returns Invalid
        /// for those two.
        /// </summary>
        private static Dictionary<BatchDirective_e, BlockSize_e> BlockDirectiveToBlockSize = new Dictionary<BatchDirective_e, BlockSize_e>()
            {
                { BatchDirective_e.NoBatch_Skip, BlockSize_e.Invalid },
                { BatchDirective_e.Num_Primitive_32, BlockSize_e.Num_Primitive_32 },
                { BatchDirective_e.Num_Primitive_64, BlockSize_e.Num_Primitive_64 },
                { BatchDirective_e.Num_Primitive_128, BlockSize_e.Num_Primitive_128 },
                { BatchDirective_e.Num_Primitive_256, BlockSize_e.Num_Primitive_256 },
                { BatchDirective_e.Num_Primitive_512, BlockSize_e.Num_Primitive_512 },
                { BatchDirective_e.Num_Primitive_1024, BlockSize_e.Num_Primitive_1024 },
                { BatchDirective_e.Num_Primitive_2048, BlockSize_e.Num_Primitive_2048 },
            };

        /// <summary>
        /// Indexed by (int)BlockSize_e, so slot 0 is the null entry for Invalid and every lookup
        /// must rule Invalid out first, as CreatePartitionDataArray does. Each entry gives the
        /// blocks one batch holds and the triangle capacity of one block, for example 32 blocks of
        /// 128 triangles for Num_Primitive_128, or 8 blocks of 2048 for the largest size. Auto
        /// selection in Init scans these capacities from index 1 upward.
        /// </summary>
        private static BatchingUtils.PartitionDescriptor_cl[] PartitionDescriptorArray = new BatchingUtils.PartitionDescriptor_cl[]
            {
                null,
                new BatchingUtils.PartitionDescriptor_cl() { max_block_per_batch = 32, max_unit_triangle_count = 32 },
                new BatchingUtils.PartitionDescriptor_cl() { max_block_per_batch = 32, max_unit_triangle_count = 64 },
                new BatchingUtils.PartitionDescriptor_cl() { max_block_per_batch = 32, max_unit_triangle_count = 128 },
                new BatchingUtils.PartitionDescriptor_cl() { max_block_per_batch = 32, max_unit_triangle_count = 256 },
                new BatchingUtils.PartitionDescriptor_cl() { max_block_per_batch = 32, max_unit_triangle_count = 512 },
                new BatchingUtils.PartitionDescriptor_cl() { max_block_per_batch = 16, max_unit_triangle_count = 1024 },
                new BatchingUtils.PartitionDescriptor_cl() { max_block_per_batch = 8, max_unit_triangle_count = 2048 },
            };

        #endregion


        #region Hash

        /// <summary>
        /// Key that decides which partitions share one BatchData. Two keys are equal when their
        /// material hash codes, vertex descriptors and block sizes match. Two separate Material
        /// objects with the same hash code therefore land in the same batch.
        /// </summary>
        public class HashKey_cl
        {
            #region Constructors

            public HashKey_cl(Material m, GlitchVertexDescriptor gvd, BlockSize_e bs)
            {
                M = m;
                GVD = gvd;
                BS = bs;
            }

            #endregion

            #region Overrides

            /// <summary>
            /// Gives the same result as the typed overload below. A null argument or an object of
            /// another type is never equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                { return false; }

                HashKey_cl hk = obj as HashKey_cl;
                if (hk == null)
                { return false; }

                // A null material counts as hash code 0, so two keys with null materials compare
                // equal on this field.
                ulong mhc0 = (M != null) ? Material.GetMaterialHashCode(M.Handle) : 0;
                ulong mhc1 = (hk.M != null) ? Material.GetMaterialHashCode(hk.M.Handle) : 0;
                return (mhc0 == mhc1) && GVD.Equals(hk.GVD) && (BS == hk.BS);
            }

            public bool Equals(HashKey_cl hk)
            {
                if (hk == null)
                { return false; }

                ulong mhc0 = (M != null) ? Material.GetMaterialHashCode(M.Handle) : 0;
                ulong mhc1 = (hk.M != null) ? Material.GetMaterialHashCode(hk.M.Handle) : 0;
                return (mhc0 == mhc1) && GVD.Equals(hk.GVD) && (BS == hk.BS);
            }

            /// <summary>
            /// XORs the same three parts that Equals compares, so equal keys always produce equal
            /// hashes, as Dictionary lookups in HashKeytoBatchIdReferenceCountMap require.
            /// </summary>
            public override int GetHashCode()
            {
                ulong mhc0 = (M != null) ? Material.GetMaterialHashCode(M.Handle) : 0;
                return mhc0.GetHashCode() ^ GVD.GetHashCode() ^ BS.GetHashCode();
            }

            #endregion

            #region Attributes

            /// <summary>
            /// For keys stored in HashKeytoBatchIdReferenceCountMap this is the batch's cloned
            /// material, which OnDestroy disposes through the key.
            /// </summary>
            public Material M { get; }
            public GlitchVertexDescriptor GVD { get; }
            public BlockSize_e BS { get; }

            #endregion
        }

        /// <summary>
        /// Same fields as HashKey_cl, but it stores the material hash code value instead of a
        /// Material reference. It has no equality override, so it uses the default field-by-field
        /// struct comparison.
        /// </summary>
        public struct SafeHashKey_cl
        {
            #region Constructor

            public SafeHashKey_cl(ulong mhc, GlitchVertexDescriptor gvd, BlockSize_e bs)
            {
                MaterialHashCode = mhc;
                GVD = gvd;
                BS = bs;
            }

            #endregion

            #region Attributes

            public ulong MaterialHashCode { get; }
            public GlitchVertexDescriptor GVD { get; }
            public BlockSize_e BS { get; }

            #endregion
        }

        #endregion


        #region Prefix

        /// <summary>
        /// Name of the root game object created in OnCreate. A derived class can override it to
        /// give its root a different name.
        /// </summary>
        protected virtual string ClassNamePrefix { get; } = "BlockBatching";

        #endregion

        #region Access Control

        private bool m_enableBatching = true;
        public bool EnableBatching
        {
            get { return m_enableBatching; }
            set { m_enableBatching = value; } 
        }

        /// <summary>
        /// When false, OnRender returns at once: keep-copies stop following their source transforms
        /// and no block matrices are written.
        /// </summary>
        public bool EnableRender { get; set; } = true;

        #endregion


        #region Game Objects

        /// <summary>
        /// Parent of every batch object and every per-collector keep-copy object. Created in
        /// OnCreate and destroyed in OnDestroy.
        /// </summary>
        private GameObject BlockBatchingGameObject = null;
        /// <summary>
        /// Every batch object created by CreateBatchDescriptor is added here so OnDestroy can
        /// destroy them all.
        /// </summary>
        private HashSet<GameObject> BatchedObjectSet = new HashSet<GameObject>(); 

        #endregion

        #region Component Registration

        /// <summary>
        /// Holds one BlockBatchingCollectorData per registered collector, plus the tasks posted
        /// through the Request_ methods. ExecuteSmallTasks and RemoveAll run on it in OnPostUpdate,
        /// OnEditorUpdate and OnDestroy.
        /// </summary>
        private SafeAccessMapping<BlockBatchingCollector, BlockBatchingCollectorData> SafeAccessRegistrationMap = new SafeAccessMapping<BlockBatchingCollector, BlockBatchingCollectorData>(false, false);
        /// <summary>
        /// Keyed by mesh DataID. One descriptor is shared by every collector whose mesh carries
        /// that id, and Deinit removes the entry once the last such collector leaves.
        /// </summary>
        protected Dictionary<string, MeshDescriptor> MeshDescriptorMap = new Dictionary<string, MeshDescriptor>();

        #endregion


        #region Batch Data / Address

        /// <summary>
        /// For each batch key, stores the batch id and the number of partitions currently using it.
        /// When that count reaches zero, UnregisterBatchId destroys the batch.
        /// </summary>
        private Dictionary<HashKey_cl, BatchIdReferenceCount> HashKeytoBatchIdReferenceCountMap = new Dictionary<HashKey_cl, BatchIdReferenceCount>();
        private Stack<int> HashIdDispenser = new Stack<int>();
        /// <summary>
        /// Indexed by batch id. A freed slot is set to null and its id pushed onto
        /// BatchDataIdDispenser, so any loop over this list must allow null entries, as OnDestroy
        /// does.
        /// </summary>
        protected List<BatchData> BatchDataList = new List<BatchData>();
        /// <summary>
        /// Holds freed batch ids. They are reused last-in-first-out before the list grows.
        /// </summary>
        private Stack<int> BatchDataIdDispenser = new Stack<int>();

        /// <summary>
        /// State for one collector. SD.DataArray and TD.DataArray run in parallel: index i in both
        /// is the i-th mesh component that MeshComponentManager returned for the collector at Init
        /// time.
        /// </summary>
        public class BlockBatchingCollectorData : SafeAccessMapping<BlockBatchingCollector, BlockBatchingCollectorData>.IValue
        {
            #region Public Methods

            /// <summary>
            /// Builds source and target entries for each mesh and classifies every part from the
            /// collector's rule. It creates keep-copies right away and registers batchable meshes
            /// on their shared MeshDescriptor. In the editor it also appends a status line per mesh
            /// and per part to BatchingDataInfo.
            /// </summary>
            public void Init(BlockBatchingCollector bbc)
            {
                var cm = MeshComponentManager.GetInstance();
                var bbm = bbc.GetManager();

                // With no manager or no array the mesh list is empty, so both data arrays have
                // length zero and nothing gets batched or rendered for this collector.
                var meshComponentArray = cm?.GetMeshComponentArray(bbc);
                if (meshComponentArray == null)
                { meshComponentArray = Array.Empty<MeshComponent>(); }

                BBC = bbc;

                SD = new SourceData();
                TD = new TargetData();

                SD.DataArray = new SourceData.Data[meshComponentArray.Length];
                TD.DataArray = new TargetData.Data[meshComponentArray.Length];

                for (int i = 0; i < meshComponentArray.Length; i++)
                {
                    var mc = meshComponentArray[i];
                    SD.DataArray[i] = new SourceData.Data() { BBC = bbc, MC = mc };
                    TD.DataArray[i] = new TargetData.Data() { MeshComponentDataID = mc.DataID };


                    var sd = SD.DataArray[i];
                    var td = TD.DataArray[i];

                    sd.BatchDirectiveArray = new BatchDirective_e[mc.PartCount];
                    sd.BlockSizeArray = new BlockSize_e[mc.PartCount];
                    sd.BlockCountArray = new BlockCount_e[mc.PartCount];

                    td.NonBatchedResultArray = new TargetData.NonBatchedResult[mc.PartCount];

                    // One builder is reused for every status line of this mesh. Its maximum
                    // capacity is 1024 characters, and an AppendFormat past that limit throws.
                    StringBuilder sb = new StringBuilder(64, 1024);

                    for (int j = 0; j < mc.PartCount; j++)
                    {
                        // Every part starts as skipped, with an Invalid size and a count of one.
                        // It keeps these values when the rule id is missing, the part, material or
                        // material name is null, or no rule matches the material name.
                        sd.BatchDirectiveArray[j] = BatchDirective_e.NoBatch_Skip;
                        sd.BlockSizeArray[j] = BlockSize_e.Invalid;
                        sd.BlockCountArray[j] = BlockCount_e.Max_Count_1;

                        // If the collector's RuleID is missing from Database, every part stays
                        // NoBatch_Skip and the mesh ends up not batchable.
                        if (!bbm.Database.ContainsKey(bbc.RuleID))
                        { continue; }

                        var batchProcess = bbm.Database[bbc.RuleID];

                        MeshPart part = mc.GetPart(j);
                        if (part == null)
                        { continue; }

                        Material material = part.Material;
                        if (material == null)
                        { continue; }

                        string materialName = material.Name;
                        if (materialName == null)
                        { continue; }

                        // Rules are matched on the exact material name, so a rule applies to every
                        // part that uses a material with that name.
                        if (batchProcess.BatchRuleMap.ContainsKey(materialName))
                        {
                            BatchRule batchRule = batchProcess.BatchRuleMap[materialName];
                            BatchDirective_e batchDirective = batchRule.BatchDirective;
                            sd.BatchDirectiveArray[j] = batchDirective;

                            // NoBatch_Keep builds a separate MeshComponent that copies the part
                            // with a cloned material. This part never receives a block size or
                            // batch slot.
                            if (batchDirective == BatchDirective_e.NoBatch_Keep)
                            {
                                td.NonBatchedResultArray[j] = new TargetData.NonBatchedResult();
                                var nonBatchedResult = td.NonBatchedResultArray[j];

                                // TD.GO is one parent per collector, named after the collector's
                                // object and created by the first kept part. The td.GO below is
                                // one child per mesh, named after the source mesh's object.
                                if (TD.GO == null)
                                {
                                    TD.GO = bbm.BlockBatchingGameObject.AddGameObject(null, null);
                                    TD.GO.Name = bbc.GameObject.Name;
                                }

                                if (td.GO == null)
                                {
                                    td.GO = TD.GO.AddGameObject(null, null);
                                    td.GO.Name = sd.MC.GameObject.Name;
                                }

                                
                                var part0 = sd.MC.GetPart(j);
                                nonBatchedResult.MC = td.GO.AddComponent<MeshComponent>();
                                // Called with batched set to false, so the clone keeps the
                                // source's current technique.
                                nonBatchedResult.M = bbm.CreateMaterialFrom(part0.Material, false);

                                // When no material is returned, the entry is set back to null so
                                // Deinit, ApplyMaterialParameters and OnRender skip it. Game
                                // objects already created here stay in place until Deinit.
                                if (nonBatchedResult.M == null)
                                {
                                    td.NonBatchedResultArray[j] = null;
                                    continue;
                                }

                                nonBatchedResult.MC.Name = nonBatchedResult.M.Name;

                                byte[] vertices = null;
                                int startIndex = 0;
                                int vertexCount = 0;
                                part0.GetVertices(out vertices, out startIndex, out vertexCount);

                                var indices = part0.GetIndices<ushort>(MeshIndexOptions.NoCopy);

                                // The copy reuses the source part's vertex descriptor, vertex
                                // count, index count and primitive count, and draws as a triangle
                                // list with the cloned material.
                                var newPart = nonBatchedResult.MC.AddPart(PrimitiveType.TriangleList,
                                    part0.GlitchVertexDescriptor,
                                    part0.VertexCount,
                                    part0.IndexCount,
                                    nonBatchedResult.M,
                                    MeshOptions.None);

                                newPart.SetVertices(vertices, MeshVertexOptions.None);
                                newPart.PrimitiveCount = part0.PrimitiveCount;
                                newPart.SetIndices(indices, MeshIndexOptions.NoCopy);
                            }
                            else if (batchDirective == BatchDirective_e.Auto)
                            {
                                // Auto picks the smallest block size whose triangle capacity is
                                // strictly greater than the part's primitive count. For example,
                                // 100 primitives fail 32 and 64 and get Num_Primitive_128, and
                                // exactly 64 primitives also get 128. At 2048 or more nothing
                                // matches and the size stays Invalid, which the editor report
                                // flags.
                                var part1 = mc.GetPart(j);
                                int primitiveCount = part1.PrimitiveCount;

                                for (int k = 1; k < PartitionDescriptorArray.Length; k++)
                                {
                                    if (primitiveCount < PartitionDescriptorArray[k].max_unit_triangle_count)
                                    {
                                        sd.BlockSizeArray[j] = (BlockSize_e)k;
                                        sd.BlockCountArray[j] = batchRule.BlockCount;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                
                                // Fixed-size directives map straight to the block size of the same
                                // name; the block count comes from the rule in both this branch
                                // and Auto.
                                sd.BlockSizeArray[j] = GetBlockSize(batchDirective);
                                sd.BlockCountArray[j] = batchRule.BlockCount;
                            }
                        }
                    }

                    // A mesh is batchable unless every part is NoBatch_Skip. A mesh with zero
                    // parts gives 0 == 0 and is not batchable, while a mesh whose only rules are
                    // NoBatch_Keep counts as batchable and still gets a descriptor.
                    bool batcheable = (sd.BatchDirectiveArray.Count(x => x == BatchDirective_e.NoBatch_Skip) != sd.BlockSizeArray.Length);
                    sd.Batcheable = batcheable;

                    if (batcheable)
                    {
                        if (MainLoop.IsEditor)
                        {
                            sb.Clear();
                            sb.AppendFormat("=> Mesh: {0} | Num Parts: {1}", i, mc.PartCount);
                            bbc.BatchingDataInfo.Add(sb.ToString());
                        }
                    }
                    else
                    {
                        if (MainLoop.IsEditor)
                        {
                            sb.Clear();
                            sb.AppendFormat("=> Mesh: {0} | Num Parts: {1} | Status: Nothing to Batch! ", i, mc.PartCount);
                            bbc.BatchingDataInfo.Add(sb.ToString());
                        }
                        // Non-batchable meshes never reach a descriptor. AcquireBatchingKeyId
                        // needs one, so no BatchedResultArray is created for them and OnRender
                        // skips them.
                        continue;
                    }

                    string dataID = mc.DataID;
                    MeshDescriptor md = null;

                    // The descriptor is created on first use of this DataID, and later collectors
                    // with the same mesh data reuse it and its partitions.
                    if (!bbm.MeshDescriptorMap.ContainsKey(dataID))
                    {
                        md = new MeshDescriptor(bbm, mc, bbm.Database);
                        bbm.MeshDescriptorMap[dataID] = md;
                    }
                    else
                    {
                        md = bbm.MeshDescriptorMap[dataID];
                    }

                    // Register builds the raw, intermediate and partition data for this mesh's
                    // parts. It must run before the editor report below, which reads those arrays.
                    md.Register(sd);

                    if (MainLoop.IsEditor)
                    {
                        // Reports each part in order: the directive first, then an Invalid size,
                        // then missing raw or intermediate data, and finally the block count the
                        // partitioning produced.
                        for (int j = 0; j < md.RawDataArray.Length; j++)
                        {
                            sb.Clear();

                            var batchDirective = SD.DataArray[i].BatchDirectiveArray[j];
                            var blockSize = SD.DataArray[i].BlockSizeArray[j];

                            if (batchDirective == BatchDirective_e.NoBatch_Keep)
                            {
                                sb.AppendFormat("Part: {0} | Primitives: {1} | Status: BatchDirective_e.NoBatch_Keep!", j, mc.GetPart(j).PrimitiveCount);
                            }
                            else if (batchDirective == BatchDirective_e.NoBatch_Skip)
                            {
                                sb.AppendFormat("Part: {0} | Primitives: {1} | Status: BatchDirective_e.NoBatch_Skip!", j, mc.GetPart(j).PrimitiveCount);
                            }
                            else if (blockSize == BlockSize_e.Invalid)
                            {
                                if (batchDirective == BatchDirective_e.Auto)
                                {
                                    sb.AppendFormat("Part: {0} | Primitives: {1} | Status: 'BatchDirective_e.Auto' cannot find a suitable BlockSize_e!", j, mc.GetPart(j).PrimitiveCount);
                                }
                                else
                                {
                                    sb.AppendFormat("Part: {0} | Primitives: {1} | Status: BlockSize_e.Invalid", j, mc.GetPart(j).PrimitiveCount);
                                }
                            }
                            else
                            {
                                if (md.RawDataArray[j] == null)
                                {
                                    sb.AppendFormat("Part: {0} | Status: Failed to create RawDataArray!", j);
                                }
                                else if (md.IntermediateDataArray[j] == null)
                                {
                                    sb.AppendFormat("Part: {0} | Vertices: {1} | Indices: {2} | Status: Failed to create IntermediateDataArray!", j, md.RawDataArray[j].VertexCount, md.RawDataArray[j].IndexCount);
                                }
                                else
                                {
                                    // The target is the BlockCount from the rule, and the actual
                                    // count is the number of blocks the partitioning produced, so
                                    // a line can read "BlockCount: 3 / 1" when a part needed more
                                    // blocks than the rule asked for.
                                    int targetBlockCount = (int)SD.DataArray[i].BlockCountArray[j];
                                    int actualBlockCount = 0;

                                    // With no partition for this size, or an empty block list, the
                                    // actual count stays 0 and the part is reported as Failed.
                                    if (md.IntermediateDataArray[j].PartitionDataMap.ContainsKey(blockSize))
                                    {
                                        actualBlockCount = md.IntermediateDataArray[j].PartitionDataMap[SD.DataArray[i].BlockSizeArray[j]].ReferenceData.BlockDataList.Count;
                                    }

                                    if (actualBlockCount > 0)
                                    {
                                        sb.AppendFormat("Part: {0} | Vertices: {1} | Indices: {2} | BlockCount: {3} / {4} | Status: Success", j, md.RawDataArray[j].VertexCount, md.RawDataArray[j].IndexCount, actualBlockCount, targetBlockCount);
                                    }
                                    else
                                    {
                                        sb.AppendFormat("Part: {0} | Vertices: {1} | Indices: {2} | BlockCount: 0 | Status: Failed", j, md.RawDataArray[j].VertexCount, md.RawDataArray[j].IndexCount);
                                    }
                                }
                            }

                            bbc.BatchingDataInfo.Add(sb.ToString());
                        }
                    }
                }
            }

            /// <summary>
            /// Undoes Init for each mesh in order. It leaves the shared descriptor first, then
            /// disposes keep-copies and their materials, then destroys the per-mesh objects, and
            /// the per-collector parent last.
            /// </summary>
            public void Deinit(BlockBatchingCollector bbc)
            {
                var cm = MeshComponentManager.GetInstance();
                var bbm = bbc.GetManager();

                for (int i = 0; i < SD.DataArray.Length; i++)
                {
                    var sd = SD.DataArray[i];
                    var td = TD.DataArray[i];

                    // Results are released even when the source mesh object is already gone, so
                    // the data ID recorded at Init is used here.
                    if (td == null)
                    { continue; }

                    string dataID = td.MeshComponentDataID;

                    // Only batchable meshes were registered on a descriptor in Init, so only those
                    // are unregistered.
                    if (sd.Batcheable)
                    {
                        if (!bbm.MeshDescriptorMap.ContainsKey(dataID))
                        { continue; }

                        var md = bbm.MeshDescriptorMap[dataID];
                        md.Unregister(sd);

                        // Once no collector references the descriptor, its map entry is removed,
                        // and the next Init for this DataID builds a new one from scratch.
                        if (md.BlockBatchingCollectorReferenceList.Count() == 0)
                        {
                            bbm.MeshDescriptorMap.Remove(dataID);
                        }
                    }

                    for (int j = 0; j < td.NonBatchedResultArray.Length; j++)
                    {
                        var nonBatchedResult = td.NonBatchedResultArray[j];
                        if (nonBatchedResult != null)
                        {
                            // Parts are cleared and the component is detached before it is
                            // disposed. The cloned material from CreateMaterialFrom is disposed
                            // after it.
                            nonBatchedResult.MC.ClearParts();
                            nonBatchedResult.MC.GameObject.RemoveComponent(nonBatchedResult.MC);
                            nonBatchedResult.MC.Dispose();
                            nonBatchedResult.MC = null;

                            nonBatchedResult.M.Dispose();
                            nonBatchedResult.M = null;
                        }

                        td.NonBatchedResultArray[j] = null;
                    }

                    if (td.GO != null)
                    {
                        td.GO.Destroy();
                        td.GO = null;
                    }
                }


                // The per-collector parent is destroyed after all of its per-mesh children have
                // been handled.
                if (TD.GO != null)
                {
                    TD.GO.Destroy();
                    TD.GO = null;
                }

                this.BBC = null;
            }

            #endregion

            #region Source Data

            public BlockBatchingCollector BBC { get; private set; } = null;
            public SourceData SD;
            public TargetData TD;

            #endregion
        }

        /// <summary>
        /// Per-mesh input taken at Init. The three arrays are indexed by part number and have one
        /// entry per part of MC.
        /// </summary>
        public class SourceData
        {
            #region Data

            public class Data
            {
                public BlockBatchingCollector BBC = null;
                public MeshComponent MC = null;
                public BatchDirective_e[] BatchDirectiveArray = null;
                public BlockSize_e[] BlockSizeArray = null;
                public BlockCount_e[] BlockCountArray = null;
                /// <summary>
                /// Set once in Init from the rule check. Deinit uses it to decide whether the mesh
                /// must be unregistered from its descriptor.
                /// </summary>
                public bool Batcheable = false;
            }

            #endregion

            #region Attributes

            public Data[] DataArray = null;

            #endregion
        }

        /// <summary>
        /// Per-mesh output. Batched results are block addresses in shared batches, and non-batched
        /// results are the keep-copies.
        /// </summary>
        public class TargetData
        {
            #region Data

            public class BatchedResult
            {
                /// <summary>
                /// Entry k is the batch slot holding block k of the part's partition, in the same
                /// order as ReferenceData.BlockDataList.
                /// </summary>
                public List<BatchMeshBlockAddress_cl> AddressList = null;
            }

            public class NonBatchedResult
            {
                public MeshComponent MC = null;
                public Material M = null;
            }

            public class Data
            {
                public GameObject GO = null;
                public string MeshComponentDataID = null;
                /// <summary>
                /// Sized to the descriptor's part count by AcquireBatchingKeyId and set back to
                /// null by RelinquishBatchingKeyId. While it is null, OnRender skips the mesh.
                /// </summary>
                public BatchedResult[] BatchedResultArray = null;
                public NonBatchedResult[] NonBatchedResultArray = null;
            }

            #endregion

            #region Attributes

            /// <summary>
            /// Parent object for this collector's keep-copies; it stays null when no part is
            /// NoBatch_Keep.
            /// </summary>
            public GameObject GO = null;
            public Data[] DataArray = null;

            #endregion
        }


        #endregion

        #region Classifier

        /// <summary>
        /// Returns Invalid for any directive not in the table, which covers NoBatch_Keep and Auto.
        /// </summary>
        private static BlockSize_e GetBlockSize(BatchDirective_e BatchDirective)
        {
            if (BlockDirectiveToBlockSize.ContainsKey(BatchDirective))
            {
                return BlockDirectiveToBlockSize[BatchDirective];
            }
            else
            {
                return BlockSize_e.Invalid;
            }
        }

        public partial class MeshDescriptor
        {
            #region Constructor

            /// <summary>
            /// Creates no arrays here. Register creates them when the first collector arrives, and
            /// Unregister tears them down when the last one leaves.
            /// </summary>
            public MeshDescriptor(BlockBatchingManager bbm, MeshComponent mc, Dictionary<string, BatchProcess> db)
            {
                BBM = bbm;
                MC = mc;
                DB = db;
            }

            #endregion

            #region Raw Data

            /// <summary>
            /// Disposes the material held by each part's raw data. The array and its entries stay
            /// referenced.
            /// </summary>
            public void DestroyRawDataArray()
            {
                if (RawDataArray != null)
                {
                    for (int i = 0; i < RawDataArray.Length; i++)
                    {
                        DestroyRawData(i);
                    }
                }
            }

            /// <summary>
            /// With zero parts the method returns early and RawDataArray keeps its earlier value,
            /// null for a new descriptor, so CreateIntermediateDataArray also does nothing.
            /// </summary>
            public void CreateRawDataArray()
            {
                int partCount = MC.PartCount;

                if (partCount == 0)
                { return; }

                RawDataArray = new RawData_cl[partCount];
            }

            private void DestroyRawData(int PartID)
            {
                RawData_cl RawData = RawDataArray[PartID];
                if (RawData != null)
                {
                    RawData.MATERIAL.Dispose();
                    RawData.MATERIAL = null;
                }
            }

            #endregion

            #region Intermediate Data

            /// <summary>
            /// Only drops the references. Each partition's batch id has already been released by
            /// DestroyPartitionDataArray when its last collector left.
            /// </summary>
            public void DestroyIntermediateDataArray()
            {
                IntermediateDataArray = null;
            }

            public void CreateIntermediateDataArray()
            {
                if (RawDataArray == null)
                { return; }

                IntermediateDataArray = new IntermediateData[RawDataArray.Length];
            }

            /// <summary>
            /// Only parts that already have raw data get intermediate data. The caller must have
            /// created IntermediateDataArray first.
            /// </summary>
            public void CreateIntermediateData(int PartID)
            {
                if (RawDataArray == null)
                { return; }

                if (RawDataArray[PartID] == null)
                { return; }

                IntermediateDataArray[PartID] = new IntermediateData();
            }

            /// <summary>
            /// Builds the partition for one part and block size, at most once. It does nothing when
            /// the size is Invalid, the part has no intermediate data, or that size already exists.
            /// </summary>
            public void CreatePartitionDataArray(int partID, BlockSize_e BlockSize)
            {
                if (IntermediateDataArray == null)
                { return; }

                if (BlockSize == BlockSize_e.Invalid)
                { return; }

                IntermediateData ImmData = IntermediateDataArray[partID];
                if (ImmData == null)
                { return; }

                if (ImmData.PartitionDataMap.ContainsKey(BlockSize))
                { return; }

                ImmData.PartitionDataMap[BlockSize] = new IntermediateData.PartitionData();
                IntermediateData.PartitionData PartData = ImmData.PartitionDataMap[BlockSize];


                RawData_cl RawData = RawDataArray[partID];

                PartData.ReferenceData = new ReferenceData_cl();
                ReferenceData_cl RefData = PartData.ReferenceData;

                RawData_cl Raw = RawDataArray[partID];
                int VC = Raw.VertexCount;
                int IC = Raw.IndexCount;
                ushort[] indices = Raw.INDICES;

                int originalMaxVertexIndex;

                // The array index equals the enum value, so Invalid, index 0 with a null entry, is
                // ruled out above.
                BatchingUtils.PartitionDescriptor_cl PD = PartitionDescriptorArray[(int)BlockSize];
                int PRIMITIVE_VERTEX_COUNT = 4;
                int TARGET_NUM_TRIANGLE = PD.max_unit_triangle_count;
                int TARGET_NUM_INDICES = PD.max_unit_index_count;

                // Splits the part's index data into blocks that each fit the size's triangle and
                // index limits. Each element holds the vertex and index maps for one block.
                var vertexIndexMapList = BatchingUtils.PartititionVertexIndexData(VC, IC, indices, TARGET_NUM_TRIANGLE, TARGET_NUM_INDICES, PRIMITIVE_VERTEX_COUNT, START_VERTEX_OFFSET, out originalMaxVertexIndex);
                RefData.BlockDataList = vertexIndexMapList;

                // When partitioning fails, the entry stays in the map with a null block list, no
                // batch key and BatchID -1. The editor reports it as Failed, AcquireBatchingKeyId
                // skips it, and UnregisterBatchId later receives the null key and returns.
                if (vertexIndexMapList == null)
                { return; }

                // The key uses the raw part's material and vertex descriptor. Parts of different
                // meshes with an equal material hash, layout and size therefore share one batch id
                // and its reference count.
                PartData.BatchKey = new HashKey_cl(RawData.MATERIAL, RawData.GVD, BlockSize);
                PartData.BatchID = BBM.RegisterBatchId(PartData.BatchKey);
            }

            /// <summary>
            /// Removes one partition and releases its batch id. Doing so destroys the BatchData if
            /// this was its last user.
            /// </summary>
            public void DestroyPartitionDataArray(int partID, BlockSize_e BlockSize)
            {
                if (IntermediateDataArray == null)
                { return; }

                IntermediateData ImmData = IntermediateDataArray[partID];
                if (ImmData == null)
                { return; }

                if (!ImmData.PartitionDataMap.ContainsKey(BlockSize))
                { return; }

                IntermediateData.PartitionData PartData = ImmData.PartitionDataMap[BlockSize];

                BBM.UnregisterBatchId(PartData.BatchKey);

                ImmData.PartitionDataMap.Remove(BlockSize);
            }
            #endregion

            #region Register

            /// <summary>
            /// Collectors currently using this descriptor. The first addition creates the arrays,
            /// and an empty set after a removal destroys them.
            /// </summary>
            public HashSet<BlockBatchingCollector> BlockBatchingCollectorReferenceList = new HashSet<BlockBatchingCollector>();
            public RawData_cl[] RawDataArray = null;
            public IntermediateData[] IntermediateDataArray = null;

            /// <summary>
            /// Registers one collector's view of this mesh. For every part to be batched, it makes
            /// sure raw, intermediate and partition data exist for the chosen size, and records the
            /// collector on that partition.
            /// </summary>
            public void Register(SourceData.Data SDD)
            {
                if (BlockBatchingCollectorReferenceList.Count() == 0)
                {
                    CreateRawDataArray();
                    CreateIntermediateDataArray();
                }

                BlockBatchingCollectorReferenceList.Add(SDD.BBC);

                for (int j = 0; j < SDD.BatchDirectiveArray.Length; j++)
                {
                    BatchDirective_e BatchDirective = SDD.BatchDirectiveArray[j];

                    // Kept and skipped parts never get raw or partition data, so their slots in
                    // the arrays stay null.
                    if ((BatchDirective == BatchDirective_e.NoBatch_Keep) ||
                        (BatchDirective == BatchDirective_e.NoBatch_Skip))
                    { continue; }

                    // Raw and intermediate data are created once per part and shared by every
                    // collector that registers later.
                    if (RawDataArray[j] == null)
                    {
                        CreateRawData(j);
                        CreateIntermediateData(j);
                    }

                    var RD = IntermediateDataArray[j];
                    if (RD == null)
                    { continue; }

                    BlockSize_e BlockSize = SDD.BlockSizeArray[j];

                    if (BlockSize == BlockSize_e.Invalid)
                    { continue; }


                    if (!RD.PartitionDataMap.ContainsKey(BlockSize))
                    {
                        CreatePartitionDataArray(j, BlockSize);
                    }

                    // A partition lives as long as any collector is listed here. Two collectors
                    // that pick different sizes for the same part create two partitions, each with
                    // its own batch id.
                    RD.PartitionDataMap[BlockSize].BlockBatchingCollectorReferenceList.Add(SDD.BBC);
                }  
            }

            /// <summary>
            /// Mirrors Register. Kept and skipped parts carry an Invalid size, so they are passed
            /// over, and each partition whose collector set empties is destroyed.
            /// </summary>
            public void Unregister(SourceData.Data TDD)
            {
                for (int j = 0; j < TDD.BlockSizeArray.Length; j++)
                {
                    IntermediateData RD = IntermediateDataArray[j];
                    BlockSize_e BlockSize = TDD.BlockSizeArray[j];

                    if ((RD == null) || (BlockSize == BlockSize_e.Invalid))
                    { continue; }

                    if (!RD.PartitionDataMap.ContainsKey(BlockSize))
                    { continue; }

                    RD.PartitionDataMap[BlockSize].BlockBatchingCollectorReferenceList.Remove(TDD.BBC);

                    if (RD.PartitionDataMap[BlockSize].BlockBatchingCollectorReferenceList.Count() == 0)
                    {
                        DestroyPartitionDataArray(j, BlockSize);
                    }
                }

                BlockBatchingCollectorReferenceList.Remove(TDD.BBC);

                // When the last collector leaves, the intermediate data is dropped first and then
                // the raw materials are disposed.
                if (BlockBatchingCollectorReferenceList.Count() == 0)
                {
                    DestroyIntermediateDataArray();
                    DestroyRawDataArray();
                }
            }


            #endregion

            #region Intermediate Data

            /// <summary>
            /// Per-part data for one mesh: one PartitionData for each block size that some
            /// collector requested for this part.
            /// </summary>
            public class IntermediateData
            {
                #region Partition Data

                public class PartitionData
                {
                    /// <summary>
                    /// Collectors using this partition; it is destroyed when the set becomes empty.
                    /// </summary>
                    public HashSet<BlockBatchingCollector> BlockBatchingCollectorReferenceList = new HashSet<BlockBatchingCollector>();
                    public HashKey_cl BatchKey = null;
                    /// <summary>
                    /// Stays -1 when partitioning produced no blocks and no batch was registered.
                    /// </summary>
                    public int BatchID = -1;
                    public ReferenceData_cl ReferenceData = null;
                }

                #endregion

                #region Attributes

                /// <summary>
                /// At most one entry per block size. Invalid is never added.
                /// </summary>
                public Dictionary<BlockSize_e, PartitionData> PartitionDataMap = new Dictionary<BlockSize_e, PartitionData>();

                #endregion
            }

            #endregion

            private MeshComponent MC = null;

            #region Internal

            private Dictionary<string, BatchProcess> DB = null;
            private BlockBatchingManager BBM = null;

            #endregion
        }

        #endregion

        #region Access Address

        /// <summary>
        /// Location of one block: the batch id, an index into that batch's BatchMeshList, and a
        /// block index within that mesh. A value of -1 in any field means the address is not
        /// assigned.
        /// </summary>
        public class BatchMeshBlockAddress_cl
        {
            #region Constructor

            public BatchMeshBlockAddress_cl(int batchId, int meshId, int blockId)
            {
                BatchId = batchId;
                MeshId = meshId;
                BlockId = blockId;
            }

            #endregion

            #region IEquatable

            public override bool Equals(object obj)
            {
                if (obj == null)
                { return false; }

                BatchMeshBlockAddress_cl address = obj as BatchMeshBlockAddress_cl;

                if (address == null)
                { return false; }

                return ((BatchId == address.BatchId) && (MeshId == address.MeshId) && (BlockId == address.BlockId));
            }

            public bool Equals(BatchMeshBlockAddress_cl address)
            {
                if (address == null)
                { return false; }

                return ((BatchId == address.BatchId) && (MeshId == address.MeshId) && (BlockId == address.BlockId));
            }

            /// <summary>
            /// Equal addresses hash equally, but the XOR also collides often: for example, (1,2,3)
            /// and (3,2,1) both give 0.
            /// </summary>
            public override int GetHashCode()
            {
                return BatchId ^ MeshId ^ BlockId;
            }

            #endregion

            #region Attributes

            public int BatchId;
            public int MeshId;
            public int BlockId;

            #endregion
        }

        /// <summary>
        /// Batch id together with the number of partitions sharing it, as kept by RegisterBatchId
        /// and UnregisterBatchId.
        /// </summary>
        public class BatchIdReferenceCount
        {
            public int BatchId = -1;
            public int ReferenceCount = 0;
        }

        #endregion

        #region Create / Destroy Batch

        public BlockBatchingManager()
        {
        }

        /// <summary>
        /// Fetches the manager registered as a global component of the current application's world.
        /// </summary>
        public static BlockBatchingManager GetInstance()
        {
            return GameApplication.Instance.World.GetGlobalComponent<BlockBatchingManager>();
        }

        /// <summary>
        /// Creates the non-saved root object, then chooses a preset for the editor fields.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();

            BlockBatchingGameObject = GameObject.AddGameObject(null, ClassNamePrefix);
            BlockBatchingGameObject.CanSave = false;

            SetTemplateOverride(TName.PropertyName("Database"), true);

            // With presets present, the CurrentBatchProcess setter loads the first one's rules and
            // description into the editor fields. With none, the BatchProcessName setter stores
            // "Default" and sets the help text.
            if (BatchProcessNameMap.Count > 0)
            {
                CurrentBatchProcess = BatchProcessNameMap.Keys.First();
            }
            else
            {
                BatchProcessName = BatchProcessName_Default;
            }
        }

        /// <summary>
        /// Runs pending tasks and clears registrations before any batch is torn down, so queued
        /// work still finds its BatchData.
        /// </summary>
        protected override void OnDestroy()
        {
            SafeAccessRegistrationMap.ExecuteSmallTasks();
            SafeAccessRegistrationMap.RemoveAll();

            for (int i = 0; i < BatchDataList.Count; i++)
            {
                if (BatchDataList[i] != null)
                {
                    BatchDataList[i].Clear();
                }
            }

            // The keys are copied to an array before the loop. Their materials are the batch
            // clones stored by CreateBatchData.
            HashKey_cl[] hashKeys = HashKeytoBatchIdReferenceCountMap.Keys.ToArray();
            for (int i = 0; i < hashKeys.Length; i++)
            {
                HashKey_cl hashKey = hashKeys[i];
                hashKey.M.Dispose();
            }

            HashKeytoBatchIdReferenceCountMap.Clear();
            HashIdDispenser.Clear();
            BatchDataList.Clear();

            foreach (GameObject go in BatchedObjectSet)
            {
                go.Destroy();
            }

            BatchedObjectSet.Clear();

            BlockBatchingGameObject.Destroy();
            BlockBatchingGameObject = null;

            base.OnDestroy();
        }


        /// <summary>
        /// Walks every keep-copy material and every batch-mesh material used by this collector's
        /// blocks, and calls the virtual overload with lightweight set to false. In this class that
        /// overload acts only when both flags are true, so this walk does nothing here unless a
        /// derived class overrides it.
        /// </summary>
        public virtual void ApplyMaterialParameters(BlockBatchingCollectorData bbcd)
        {
            SourceData sd = bbcd.SD;
            TargetData td = bbcd.TD;

            if ((sd.DataArray == null) || (td.DataArray == null))
            { return; }

            for (int i = 0; i < sd.DataArray.Length; i++)
            {
                var SDD = sd.DataArray[i];
                var TDD = td.DataArray[i];

                if ((SDD == null) || (TDD == null))
                { continue; }

                MeshComponent MC = SDD.MC;
                if (MC == null)
                { continue; }

                string mcDataID = MC.DataID;

                if (!MeshDescriptorMap.ContainsKey(mcDataID))
                { continue; }


                if (TDD.NonBatchedResultArray != null)
                {
                    for (int j = 0; j < TDD.NonBatchedResultArray.Length; j++)
                    {
                        TargetData.NonBatchedResult nonBatchedResult = TDD.NonBatchedResultArray[j];
                        if (nonBatchedResult == null)
                        { continue; }

                        ApplyMaterialParameters(bbcd, false, false, SDD, TDD, nonBatchedResult.M, -1);

                    }
                }

                var md = MeshDescriptorMap[mcDataID];
                if (md.IntermediateDataArray == null)
                { continue; }


                for (int j = 0; j < md.IntermediateDataArray.Length; j++)
                {
                    MeshDescriptor.IntermediateData ImmData = md.IntermediateDataArray[j];
                    if (ImmData == null)
                    { continue; }


                    // Kept and skipped parts have no batch slots; a kept part's material was
                    // already handled in the loop above.
                    BatchDirective_e BatchDirective = SDD.BatchDirectiveArray[j];
                    if ((BatchDirective == BatchDirective_e.NoBatch_Keep) ||
                        (BatchDirective == BatchDirective_e.NoBatch_Skip))
                    { continue; }

                    BlockSize_e BlockSize = SDD.BlockSizeArray[j];

                    if (BlockSize == BlockSize_e.Invalid)
                    { continue; }


                    if (!ImmData.PartitionDataMap.ContainsKey(BlockSize))
                    { continue; }

                    if (TDD.BatchedResultArray == null)
                    { continue; }

                    TargetData.BatchedResult batchedResult = TDD.BatchedResultArray[j];
                    if (batchedResult.AddressList == null)
                    { continue; }

                    // The partition's batch id selects the BatchData. Each address's MeshId then
                    // selects the batch mesh whose material the block draws with.
                    int batchID = ImmData.PartitionDataMap[BlockSize].BatchID;
                    var batchData = BatchDataList[batchID];

                    for (int k = 0; k < batchedResult.AddressList.Count; k++)
                    {
                        BatchData.BatchMesh batchMesh = batchData.BatchMeshList[batchedResult.AddressList[k].MeshId];

                        ApplyMaterialParameters(bbcd, true, false, SDD, TDD, batchMesh.MATERIAL, batchedResult.AddressList[k].BlockId);
                    }
                }
            }
        }

        /// <summary>
        /// The batched flag tells batch materials apart from keep-copy materials, and lightweight
        /// marks the per-frame call from OnRender. Only the batched lightweight case does anything
        /// here, and only while the source mesh and its object still exist.
        /// </summary>
        protected virtual void ApplyMaterialParameters(BlockBatchingCollectorData bbcd, bool batched, bool lightweight, SourceData.Data SDD, TargetData.Data TDD, Material m, int blockId)
        {
            if (batched && (SDD != null) && lightweight)
            {
                if (!SDD.MC.Destroyed && !SDD.MC.GameObject.Destroyed)
                {
                    var so = SDD.MC.GameObject.GetWorldTransformMatrix();
                    var objectInstanceWorld = m.GetParameter("ObjectInstanceWorld");

                    // The world matrix goes into element blockId of the ObjectInstanceWorld array,
                    // so each block of a batch mesh has its own transform; block 5, for example,
                    // writes element 5.
                    objectInstanceWorld.SetValueMatrix4AtIndex(so, blockId);
                }
            }
        }

        /// <summary>
        /// For each part to be batched, gives every block of its partition a slot in the
        /// partition's BatchData and stores the slots in TDD.BatchedResultArray. TransferValidData
        /// later reads these addresses, so this must run first.
        /// </summary>
        private void AcquireBatchingKeyId(BlockBatchingCollectorData bbcd)
        {
            SourceData sd = bbcd.SD;
            TargetData td = bbcd.TD;

            if ((sd.DataArray == null) || (td.DataArray == null))
            { return; }

            for (int i = 0; i < sd.DataArray.Length; i++)
            {
                var SDD = sd.DataArray[i];
                var TDD = td.DataArray[i];

                if (SDD == null)
                { continue; }

                MeshComponent MC = SDD.MC;
                if (MC == null)
                { continue; }

                string mcDataID = MC.DataID;

                if (!MeshDescriptorMap.ContainsKey(mcDataID))
                { continue; }

                var md = MeshDescriptorMap[mcDataID];
                if ((md.RawDataArray == null) || (md.IntermediateDataArray == null))
                { continue; }

                if (TDD == null)
                { continue; }

                // Sized to the descriptor's part count. An existing array is kept, so repeated
                // calls do not lose other parts' results.
                if (TDD.BatchedResultArray == null)
                {
                    TDD.BatchedResultArray = new TargetData.BatchedResult[md.RawDataArray.Length];
                }

                for (int j = 0; j < md.IntermediateDataArray.Length; j++)
                {
                    MeshDescriptor.IntermediateData ImmData = md.IntermediateDataArray[j];
                    if (ImmData == null)
                    { continue; }

                    BatchDirective_e BatchDirective = SDD.BatchDirectiveArray[j];
                    if ((BatchDirective == BatchDirective_e.NoBatch_Keep) ||
                        (BatchDirective == BatchDirective_e.NoBatch_Skip))
                    { continue; }

                    BlockSize_e BlockSize = SDD.BlockSizeArray[j];

                    if (BlockSize == BlockSize_e.Invalid)
                    { continue; }

                    if (!ImmData.PartitionDataMap.ContainsKey(BlockSize))
                    { continue; }

                    ReferenceData_cl refData = ImmData.PartitionDataMap[BlockSize].ReferenceData;
                    if (refData == null)
                    { continue; }

                    // A new BatchedResult replaces any earlier one for this part, so its
                    // AddressList always starts out null here.
                    TDD.BatchedResultArray[j] = new TargetData.BatchedResult();

                    if (refData.BlockDataList == null)
                    { continue; }

                    TargetData.BatchedResult batchedResult = TDD.BatchedResultArray[j];
                    if (batchedResult.AddressList == null)
                    {
                        // Starts with one null entry per block; a partition of 3 blocks gives
                        // [null, null, null].
                        batchedResult.AddressList = Enumerable.Repeat<BatchMeshBlockAddress_cl>(null, refData.BlockDataList.Count).ToList();
                    }

                    int batchID = md.IntermediateDataArray[j].PartitionDataMap[BlockSize].BatchID;
                    BatchData batchData = BatchDataList[batchID];

                    for (int k = 0; k < refData.BlockDataList.Count; k++)
                    {
                        BatchMeshBlockAddress_cl address = batchedResult.AddressList[k];

                        if (address == null)
                        {
                            // A null entry takes a fresh slot from the batch, with the flag set to
                            // false, and records it together with the batch id.
                            BatchAddress_cl batchAddress = batchData.AcquireBatchAddress(false);
                            batchedResult.AddressList[k] = new BatchMeshBlockAddress_cl(batchID, batchAddress.MeshId, batchAddress.BlockId);
                            continue;
                        }

                        if ((address.BatchId == -1) || (address.MeshId == -1) || (address.BlockId == -1))
                        { continue; }

                        // For an assigned address in a batch mesh after the first, the batch is
                        // asked for a candidate slot with the flag set to true. The block moves
                        // only if that candidate lies in an earlier mesh.
                        if (address.MeshId > 0)
                        {
                            BatchAddress_cl candidateAddress = batchData.AcquireBatchAddress(true);

                            if (address.MeshId > candidateAddress.MeshId)
                            {
                                // The steps run in this order: the old slot's content is
                                // invalidated while the address is still valid, a new slot is
                                // taken, the old slot is released, and the block is written to its
                                // new slot. Last, the batch garbage-collects with the flag set to
                                // false.
                                TransferInvalidData(bbcd, i, j, BlockSize, k);

                                candidateAddress = batchData.AcquireBatchAddress(false);
                                BatchAddress_cl previousAddress = new BatchAddress_cl(address.MeshId, address.BlockId);
                                batchedResult.AddressList[k] = new BatchMeshBlockAddress_cl(batchID, candidateAddress.MeshId, candidateAddress.BlockId);
                                batchData.RelinquishBatchingKeyID(previousAddress);

                                TransferValidData(bbcd, i, j, BlockSize, k);
                                batchData.GarbageCollectBatchUnitData(false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives every assigned block slot of this collector back to its BatchData and
        /// garbage-collects after each release. It then drops the address lists and the per-mesh
        /// BatchedResultArray, which makes OnRender skip these meshes.
        /// </summary>
        private void RelinquishBatchingKeyId(BlockBatchingCollectorData bbcd)
        {
            TargetData td = bbcd.TD;

            if (td.DataArray == null)
            { return; }


            for (int i = 0; i < td.DataArray.Length; i++)
            {
                TargetData.Data TDD = td.DataArray[i];
                if(TDD == null)
                { continue; }

                if (TDD.BatchedResultArray != null)
                {
                    for (int j = 0; j < TDD.BatchedResultArray.Length; j++)
                    {
                        TargetData.BatchedResult batchedResult = TDD.BatchedResultArray[j];
                        if (batchedResult == null)
                        { continue; }

                        if (batchedResult.AddressList != null)
                        {
                            for (int k = 0; k < batchedResult.AddressList.Count; k++)
                            {
                                BatchMeshBlockAddress_cl BatchMeshBlockAddress = batchedResult.AddressList[k];

                                var BatchData = BatchDataList[BatchMeshBlockAddress.BatchId];

                                // Only addresses with a real mesh and block index are released;
                                // the BatchId is used above to pick the BatchData.
                                if ((BatchMeshBlockAddress.MeshId > -1) && (BatchMeshBlockAddress.BlockId > -1))
                                {
                                    BatchAddress_cl BatchAddress = new BatchAddress_cl(BatchMeshBlockAddress.MeshId, BatchMeshBlockAddress.BlockId);
                                    BatchData.RelinquishBatchingKeyID(BatchAddress);
                                    BatchData.GarbageCollectBatchUnitData(true);
                                }
                            }

                            batchedResult.AddressList = null;
                        }
                    }

                    TDD.BatchedResultArray = null;
                }
            }
        }


        /// <summary>
        /// Copies every assigned block of every part of this collector into its batch slot, through
        /// the per-block overload.
        /// </summary>
        public void TransferValidData(BlockBatchingCollectorData bbcd)
        {
            SourceData sd = bbcd.SD;
            TargetData td = bbcd.TD;

            if (td.DataArray != null)
            {
                for (int i = 0; i < td.DataArray.Length; i++)
                {
                    SourceData.Data SDD = sd.DataArray[i];
                    TargetData.Data TDD = td.DataArray[i];

                    if (TDD.BatchedResultArray != null)
                    {
                        for (int j = 0; j < TDD.BatchedResultArray.Length; j++)
                        {
                            BlockSize_e bsID = SDD.BlockSizeArray[j];
                            TargetData.BatchedResult batchedResult = TDD.BatchedResultArray[j];

                            if ((batchedResult != null) && (batchedResult.AddressList != null))
                            {
                                for (int k = 0; k < batchedResult.AddressList.Count; k++)
                                {
                                    TransferValidData(bbcd, i, j, bsID, k);
                                }
                            }

                        }
                    }

                }
            }
        }

        /// <summary>
        /// Runs the per-block invalidation for every assigned block of this collector. Unregister
        /// posts it before RelinquishBatchingKeyId, so the slots are cleared while their addresses
        /// are still held.
        /// </summary>
        private void TransferInvalidData(BlockBatchingCollectorData bbcd)
        {
            SourceData sd = bbcd.SD;
            TargetData td = bbcd.TD;

            if (td.DataArray != null)
            {
                for (int i = 0; i < td.DataArray.Length; i++)
                {
                    TargetData.Data TDD = td.DataArray[i];

                    if (TDD.BatchedResultArray != null)
                    {
                        for (int j = 0; j < TDD.BatchedResultArray.Length; j++)
                        {
                            SourceData.Data SDD = sd.DataArray[i];

                            BlockSize_e bsID = SDD.BlockSizeArray[j];
                            TargetData.BatchedResult batchedResult = TDD.BatchedResultArray[j];

                            if ((batchedResult != null) && (batchedResult.AddressList != null))
                            {
                                for (int k = 0; k < batchedResult.AddressList.Count; k++)
                                {
                                    TransferInvalidData(bbcd, i, j, bsID, k);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one partition block into its batch slot. Vertices are assembled in the batch's
        /// vertex buffer V through the block's vertex map, with InstanceId set to the slot's block
        /// index. Indices are shifted by the slot's first vertex and padded to the block's index
        /// count, and both go to part 0 of the batch mesh.
        /// </summary>
        private void TransferValidData(BlockBatchingCollectorData bbcd, int meshId, int partId, BlockSize_e bsID, int blockId)
        {
            if ((meshId == -1) || (partId == -1) || (blockId == -1) || (bsID == BlockSize_e.Invalid))
            { return; }

            SourceData sd = bbcd.SD;
            TargetData td = bbcd.TD;

            var SDD = sd.DataArray[meshId];

            MeshComponent mc = SDD.MC;
            if (mc == null)
            { return; }

            string mcDataID = mc.DataID;

            if (!MeshDescriptorMap.ContainsKey(mcDataID))
            { return; }

            var md = MeshDescriptorMap[mcDataID];
            if (md == null)
            { return; }

            var TDD = td.DataArray[meshId];

            TargetData.BatchedResult br = TDD.BatchedResultArray[partId];
            BatchMeshBlockAddress_cl address = br.AddressList[blockId];

            int batchId = address.BatchId;
            int batchMeshId = address.MeshId;
            int batchBlockId = address.BlockId;

            // An address that was never assigned has no slot to write to.
            if ((batchId == -1) || (batchMeshId == -1) || (batchBlockId == -1))
            { return; }


            RawData_cl RD = md.RawDataArray[partId];

            if (!md.IntermediateDataArray[partId].PartitionDataMap.ContainsKey(bsID))
            { return; }

            ReferenceData_cl refData = md.IntermediateDataArray[partId].PartitionDataMap[bsID].ReferenceData;
            // The vertex and index maps for this one block of the part's partition.
            VertexIndexMap_cl VIM = refData.BlockDataList[blockId];



            var BD = BatchDataList[batchId];
            var BM = BD.BatchMeshList[batchMeshId];
            var GVD = BD.BD.GVD;


            // Field sizes, offsets and attributes are read from the batch mesh's vertex
            // descriptor, so the raw data's fields must follow that same layout.
            var GVDSafe = new BatchingUtils.SafeGlitchVertexDescriptor(BM.BD.GVD);


            MeshPart MP = BM.MESH.GetPart(0);
            short[] vertexMap = VIM.VertexMap;

            



            // Index of the slot's first vertex in the batch mesh; block 3 with 128 vertices per
            // block starts at vertex 384.
            int VS = batchBlockId * BM.VertexPerBlock;
            int VC = 0;

            // The block is assembled in V starting at byte 0. VS passed to SetVertices is what
            // places it at the slot.
            byte[] V = BD.VERTICES;


            int eVPB = BM.VertexPerBlock;
            int eSize = eVPB * (int)GVDSafe.VertexSize;
            int eStride = batchBlockId * eSize;


            // Shader Signature - Hard code
            uint fieldIndex = GVDSafe.FieldAttributesReverseMap[(uint)VertexAttributes.Position];
            // When the descriptor has a Position field, the first vertex of V gets the position
            // (float.MaxValue, float.MaxValue, float.MaxValue, 1) written before the copy.
            if (fieldIndex < GVDSafe.FieldCount)
            {
                VertexAttributes attr = (VertexAttributes)GVDSafe.FieldAttributes[fieldIndex];

                if (attr == VertexAttributes.Position)
                {
                    int fieldOffset = (int)GVDSafe.FieldOffsets[fieldIndex];
                    Vector4 byteBlock0 = new Vector4(float.MaxValue, float.MaxValue, float.MaxValue, 1);
                    byte[] byteBlock1 = ByteArrayUtils.Vector4ToByteArray(byteBlock0, VertexAttributeTypes.Float, (int)GVDSafe.FieldTypesSizes[fieldIndex], (int)GVDSafe.FieldArraySizes[fieldIndex]);
                    Buffer.BlockCopy(byteBlock1, 0, V, fieldOffset, (int)(GVDSafe.FieldTypesSizes[fieldIndex] * GVDSafe.FieldArraySizes[fieldIndex]));
                }
            }

            // RD.VERTICES holds one byte array per vertex field, and field l of the raw data is
            // paired with field l of the batch descriptor.
            for (int l = 0, L = RD.VERTICES.Length; l < L; l++)
            {
                VertexAttributes attr = (VertexAttributes)GVDSafe.FieldAttributes[l];
                VertexAttributeTypes attrType = (VertexAttributeTypes)GVDSafe.FieldTypes[l];

                int attrSize = (int)GVDSafe.FieldTypesSizes[l];
                int attrCount = (int)GVDSafe.FieldArraySizes[l];
                int blockSize = attrSize * attrCount;

                byte[] VERTICES = RD.VERTICES[l];

                // A field with no source bytes is skipped, except InstanceId, which is generated
                // here and so needs no source.
                if ((VERTICES == null) && (attr != VertexAttributes.InstanceId))
                { continue; }

                for (int index = 0, endIndex = vertexMap.Length; index < endIndex; index++)
                {
                    int i = index + VC;

                    short vertexIndex = vertexMap[index];
                    // vertexMap is indexed by source vertex and gives that vertex's position
                    // inside the block, or -1 when the vertex belongs to another block; positions
                    // at or past VertexPerBlock are dropped too.
                    if ((vertexIndex == -1) || (vertexIndex >= BM.VertexPerBlock))
                    { continue; }

                    int blockIndex = vertexIndex;

                    // Byte position of this field for the block-local vertex; vertex 7 with a
                    // 32-byte vertex and field offset 12 lands at 7 * 32 + 12 = 236.
                    int baseLocation = blockIndex * (int)GVDSafe.VertexSize + (int)GVDSafe.FieldOffsets[l];

                    if (attr == VertexAttributes.InstanceId)
                    {
                        // Stores the slot's block index as a float, so block 3 writes 3.0f. The
                        // copy takes blockSize bytes from a 4-byte array, so the InstanceId field
                        // must be no larger than 4 bytes.
                        var byteBlock= BitConverter.GetBytes((float)batchBlockId);
                        Buffer.BlockCopy(byteBlock, 0, V, baseLocation, blockSize);
                    }
                    else
                    {
                        // Each raw field array is packed, so source vertex i begins at i times the
                        // field's byte size.
                        Buffer.BlockCopy(VERTICES, i * blockSize, V, baseLocation, blockSize);
                    }

                }
            }


            MP.SetVertices(V, BD.BD.BatchConfig.BlockConfig.NUM_VERTEX_PER_BLOCK, (int)GVDSafe.VertexSize, VC, VS, MeshVertexOptions.None);


            // The block's indices refer to vertices inside the block, so each one is shifted by VS
            // to address the slot's vertices in the batch mesh.
            ushort[] indexMap = VIM.IndexMap;

            int IS = batchBlockId * BM.IndexPerBlock;
            int IC = 0;

            ushort[] I = BD.INDICES;

            // The index scratch buffer is written from entry 0. IS passed to SetIndices places it
            // at the slot's first index.
            for (int index = 0, endIndex = BM.IndexPerBlock; index < endIndex; index++)
            {
                ushort i = (ushort)index;

                if (index < indexMap.Length)
                {
                    // A block-local index of 5 in a slot starting at vertex 384 becomes 389.
                    // Entries past the map's length all become VS, so the padding only ever points
                    // at the slot's first vertex.
                    I[i] = (ushort)(indexMap[index] + VS);
                }
                else
                {
                    I[i] = (ushort)(VS);
                }
            }


            MP.SetIndices(I, BD.BD.BatchConfig.BlockConfig.NUM_INDEX_PER_BLOCK, IC, IS, MeshIndexOptions.NoCopy);
        }

        /// <summary>
        /// Posts the work to the registration map instead of running it here. The other Request_
        /// methods below post their tasks in the same way.
        /// </summary>
        public virtual void Request_ApplyMaterialParameters(BlockBatchingCollectorData bbcd)
        {
            SafeAccessRegistrationMap.Post(() => ApplyMaterialParameters(bbcd));
        }

        protected void Request_AcquireBatchingKeyId(BlockBatchingCollectorData bbcd)
        {
            SafeAccessRegistrationMap.Post(() => AcquireBatchingKeyId(bbcd));
        }

        protected void Request_RelinquishBatchingKeyId(BlockBatchingCollectorData bbcd)
        {
            SafeAccessRegistrationMap.Post(() => RelinquishBatchingKeyId(bbcd));
        }

        protected void Request_TransferValidData(BlockBatchingCollectorData bbcd)
        {
            SafeAccessRegistrationMap.Post(() => TransferValidData(bbcd));
        }

        protected void Request_TransferInvalidData(BlockBatchingCollectorData bbcd)
        {
            SafeAccessRegistrationMap.Post(() => TransferInvalidData(bbcd));
        }

        public bool IsRegistered(BlockBatchingCollector bbc)
        {
            return SafeAccessRegistrationMap.IsRegistered(bbc);
        }

        /// <summary>
        /// Validates the collector's RuleID, writing an error line to BatchingDataInfo if it is
        /// null or missing from Database. A collector that is already registered is left unchanged.
        /// </summary>
        public void Register(BlockBatchingCollector bbc)
        {
            if(bbc.RuleID == null)
            {
                bbc.BatchingDataInfo.Clear();

                StringBuilder sb = new StringBuilder(64, 1024);
                sb.AppendFormat("Error: RuleID cannot be null!");
                bbc.BatchingDataInfo.Add(sb.ToString());

                return;
            }

            if (!Database.ContainsKey(bbc.RuleID))
            {
                bbc.BatchingDataInfo.Clear();

                StringBuilder sb = new StringBuilder(64, 1024);
                sb.AppendFormat("Error: RuleID '{0}' doesn't exist in Batch Process!", bbc.RuleID);
                bbc.BatchingDataInfo.Add(sb.ToString());

                return;
            }
            else if (!SafeAccessRegistrationMap.IsRegistered(bbc))
            {
                bbc.BatchingDataInfo.Clear();

                // Registering creates the collector's data. The three tasks are posted in a fixed
                // order: slots first, then material parameters, then the vertex and index copy,
                // which reads the addresses the first task fills in.
                var accessRegister = SafeAccessRegistrationMap.Register(bbc);
                var bbcd = accessRegister.V;

                Request_AcquireBatchingKeyId(bbcd);
                Request_ApplyMaterialParameters(bbcd);
                Request_TransferValidData(bbcd);
            }
        }

        /// <summary>
        /// Posts invalidation, then slot release, and unregisters the collector right away. The
        /// posted lambdas hold bbcd, so the tasks still reach its data.
        /// </summary>
        public void Unregister(BlockBatchingCollector bbc)
        {
            if (SafeAccessRegistrationMap.IsRegistered(bbc))
            {
                bbc.BatchingDataInfo.Clear();

                var accessRegister = SafeAccessRegistrationMap.Get(bbc);
                var bbcd = accessRegister.V;

                Request_TransferInvalidData(bbcd);
                Request_RelinquishBatchingKeyId(bbcd);

                SafeAccessRegistrationMap.Unregister(bbc);
            }
        }

        /// <summary>
        /// Creates a non-saved child object named "[material][blocksize]" and a descriptor with a
        /// cloned material. Block limits come from the PartitionDescriptorArray entry for the key's
        /// size.
        /// </summary>
        public void CreateBatchDescriptor(ref BatchDescriptor_cl BD, HashKey_cl hashKey)
        {
            Material M = hashKey.M;
            GlitchVertexDescriptor GVD = hashKey.GVD;
            int BS = (int)hashKey.BS;

            string batchUnitName = "[" + M.Name + "][" + hashKey.BS.ToString() + "]";

            GameObject go = BlockBatchingGameObject.AddGameObject(null, batchUnitName);
            go.CanSave = false;
            BatchedObjectSet.Add(go);


            BatchingUtils.PartitionDescriptor_cl PD = PartitionDescriptorArray[BS];
            int PARTITION_BLOCK = PD.max_block_per_part;
            int PARTITION_TRIANGLE = PD.max_unit_triangle_count;
            int PARTITION_INDICES = PD.max_unit_index_count;

            // The vertex capacity of a block is set equal to its triangle capacity:
            // Num_Primitive_128 gives 128 triangles and 128 vertices per block, in batches of 32
            // blocks.
            BD = new BatchDescriptor_cl()
            {
                OBJECT = go,
                MATERIAL = M.Clone(true),
                GVD = GVD,
                BatchConfig =
                {
                    MAX_BLOCK_PER_BATCH = PD.max_block_per_batch,
                    BlockConfig =
                    {
                        NUM_TRIANGLE_PER_BLOCK = PD.max_unit_triangle_count,
                        NUM_VERTEX_PER_BLOCK = PARTITION_TRIANGLE,
                        NUM_INDEX_PER_BLOCK = PD.max_unit_index_count
                    }
                },

                MemoryConfig =
                {
                    USE_SINGLE_BUFFER = true,
                    USE_UNBIND_BUFFER = true
                },
            };
        }

        /// <summary>
        /// Disposes the cloned material and destroys the batch object. Nulling BD clears only the
        /// caller's variable.
        /// </summary>
        private void DestroyBatchDescriptor(ref BatchDescriptor_cl BD)
        {
            BD.MATERIAL.Dispose();
            BD.OBJECT.Destroy();

            BD.MATERIAL = null;
            BD.OBJECT = null;

            BD = null;
        }


        /// <summary>
        /// Builds the descriptor and a new BatchData. It reuses the most recently freed batch id if
        /// one exists, and appends otherwise: with 3 slots and id 1 freed, the new batch gets 1,
        /// and with no freed ids it gets 3.
        /// </summary>
        public void CreateBatchData(HashKey_cl hashKey)
        {
            BatchDescriptor_cl BD = null;
            CreateBatchDescriptor(ref BD, hashKey);

            int batchId = -1;
            if (BatchDataIdDispenser.Count > 0)
            {
                batchId = BatchDataIdDispenser.Pop();
                BatchDataList[batchId] = new BatchData(BD);
            }
            else
            {
                batchId = BatchDataList.Count;
                BatchDataList.Add(new BatchData(BD));
            }

            BatchIdReferenceCount BRC = new BatchIdReferenceCount()
            {
                BatchId = batchId,
                ReferenceCount = 0,
            };

            // The stored key holds the cloned material. RegisterBatchId looks up its own key right
            // after this call, so that lookup depends on the clone having the same material hash
            // code as the source.
            HashKey_cl batchKey = new HashKey_cl(BD.MATERIAL, BD.GVD, hashKey.BS);
            HashKeytoBatchIdReferenceCountMap[batchKey] = BRC;
        }

        /// <summary>
        /// Nulls the list slot and pushes its id for reuse before the descriptor is destroyed. The
        /// key passed in must be present in the map.
        /// </summary>
        public void DestroyBatchData(HashKey_cl hashKey)
        {
            BatchIdReferenceCount batchIdReferenceCount = HashKeytoBatchIdReferenceCountMap[hashKey];
            BatchData batchData =  BatchDataList[batchIdReferenceCount.BatchId];

            BatchDataList[batchIdReferenceCount.BatchId] = null;
            BatchDataIdDispenser.Push(batchIdReferenceCount.BatchId);

            HashKeytoBatchIdReferenceCountMap.Remove(hashKey);

            BatchDescriptor_cl BD = batchData.BD;
            DestroyBatchDescriptor(ref BD);
        }

        /// <summary>
        /// A null key returns -1 without creating anything. Otherwise the call creates the batch on
        /// first use and counts one more user: three partitions sharing a key give a count of 3 and
        /// the same id.
        /// </summary>
        public int RegisterBatchId(HashKey_cl hashKey)
        {
            if (hashKey == null)
            { return -1; }

            if (!HashKeytoBatchIdReferenceCountMap.ContainsKey(hashKey))
            {
                CreateBatchData(hashKey);
            }

            BatchIdReferenceCount BRC = HashKeytoBatchIdReferenceCountMap[hashKey];
            ++BRC.ReferenceCount;
            return BRC.BatchId;
        }

        /// <summary>
        /// Unknown or null keys are ignored. When the count drops to zero, the batch and its
        /// material and object are destroyed, and the id becomes free for reuse.
        /// </summary>
        public void UnregisterBatchId(HashKey_cl hashKey)
        {
            if (hashKey == null)
            { return; }

            if (!HashKeytoBatchIdReferenceCountMap.ContainsKey(hashKey))
            { return; }

            BatchIdReferenceCount BRC = HashKeytoBatchIdReferenceCountMap[hashKey];
            --BRC.ReferenceCount;

            if (BRC.ReferenceCount == 0)
            {
                DestroyBatchData(hashKey);
            }
        }

        /// <summary>
        /// For batched use, the source must have a technique named after its current one plus
        /// "_Batched", or the method returns null. The returned clone has its technique set to the
        /// name that was chosen.
        /// </summary>
        public virtual Material CreateMaterialFrom(Material srcMat, bool batched)
        {
            string tech = srcMat.CurrentTechnique;
            string batchTech = tech;

            if (batched)
            {
                batchTech = batchTech + "_Batched";

                int batchTechid = srcMat.GetTechniqueId(batchTech);

                if (batchTechid < 0)
                {
                    return null;
                }
            }


            Material m = srcMat.Clone(true);
            m.CurrentTechnique = batchTech;

            return m;
        }

        #endregion

        /// <summary>
        /// Posted tasks run here once per update, and RemoveAll is called on the same map right
        /// after.
        /// </summary>
        public override void OnPostUpdate()
        {
            base.OnPostUpdate();

            SafeAccessRegistrationMap.ExecuteSmallTasks();
            SafeAccessRegistrationMap.RemoveAll();
        }


        /// <summary>
        /// Drains the same posted tasks while in the editor, mirroring OnPostUpdate.
        /// </summary>
        public override void OnEditorUpdate()
        {
            base.OnEditorUpdate();

            SafeAccessRegistrationMap.ExecuteSmallTasks();
            SafeAccessRegistrationMap.RemoveAll();
        }


        /// <summary>
        /// Each frame, every registered collector's per-mesh keep-copy objects follow their source
        /// mesh's world transform, and every assigned block writes its source's world matrix into
        /// its batch material.
        /// </summary>
        public override void OnRender(RenderInfo renderInfo)
        {
            if(!EnableRender)
            { return; }

            if ((renderInfo.Camera == null) || (renderInfo.Camera.Destroyed))
            { return; }

            int blockCount = 0;

            var allBlockBatchingCollectorData = SafeAccessRegistrationMap.GetAll();
            foreach (var blockBatchingCollectorData in allBlockBatchingCollectorData)
            {
                BlockBatchingCollectorData bbcd = blockBatchingCollectorData.V;

                SourceData sd = bbcd.SD;
                TargetData td = bbcd.TD;
                BlockBatchingCollector bbc = blockBatchingCollectorData.K;

                if (td.DataArray == null)
                { continue; }

                for (int i = 0; i < td.DataArray.Length; i++)
                {
                    SourceData.Data SDD = sd.DataArray[i];
                    TargetData.Data TDD = td.DataArray[i];

                    // A mesh is handled only when both result arrays exist, so meshes without
                    // slots from AcquireBatchingKeyId are skipped.
                    if ((TDD.BatchedResultArray == null) || (TDD.NonBatchedResultArray == null))
                    { continue; }

                    if ((TDD.GO != null) && !TDD.GO.Destroyed)
                    {
                        if (!SDD.MC.Destroyed && !SDD.MC.GameObject.Destroyed)
                        {
                            // Copies the transform only while the source mesh and its object still
                            // exist, so keep-copies stay at their last position after the source
                            // is destroyed.
                            TDD.GO.WorldTransform = SDD.MC.GameObject.WorldTransform;
                        }
                    }


                    for (int j = 0; j < TDD.NonBatchedResultArray.Length; j++)
                    {
                        TargetData.NonBatchedResult nonBatchedResult = TDD.NonBatchedResultArray[j];
                        if (nonBatchedResult == null)
                        { continue; }

                        // Keep-copy materials are passed with lightweight set but batched cleared,
                        // which the base overload ignores.
                        ApplyMaterialParameters(bbcd, false, true, SDD, TDD, nonBatchedResult.M, -1);
                    }


                    for (int j = 0; j < TDD.BatchedResultArray.Length; j++)
                    {
                        TargetData.BatchedResult batchedResult = TDD.BatchedResultArray[j];
                        if((batchedResult == null) || (batchedResult.AddressList == null))
                        { continue; }

                        for (int k = 0; k < batchedResult.AddressList.Count; k++)
                        {
                            var address = batchedResult.AddressList[k];

                            if ((address.MeshId == -1) || (address.MeshId == -1) || (address.BlockId == -1))
                            { continue; }

                            BatchData batchData = BatchDataList[address.BatchId];
                            BatchData.BatchMesh batchMesh = batchData.BatchMeshList[address.MeshId];

                            // Each assigned block writes its source's world matrix into its batch
                            // mesh's material at its block index.
                            ApplyMaterialParameters(bbcd, true, true, SDD, TDD, batchMesh.MATERIAL, batchedResult.AddressList[k].BlockId);

                            blockCount++;
                        }
                    }
                }

            }
        }

        #region Editor - Batch Process

        #region Editor


        /// <summary>
        /// Message shown after Set and Delete. Setting BatchProcessName clears it.
        /// </summary>
        private string StatusAlert_Internal = "";

        [System.ComponentModel.Category("BatchProcess Add / Set")]
        [System.ComponentModel.Browsable(true)]
        [TemplateIgnore(true)]
        public string StatusAlert
        {
            get { return StatusAlert_Internal; }
        }

        /// <summary>
        /// The next two texts are recomputed by the BatchProcessName setter from whether that name
        /// exists in Database.
        /// </summary>
        private string helpAlertInternal = "";
        [System.ComponentModel.Category("BatchProcess Add / Set")]
        [System.ComponentModel.Browsable(true)]
        [TemplateIgnore(true)]
        public string HelpAlert
        {
            get { return helpAlertInternal; }
        }

        private string helpDescriptionInternal = "";
        [System.ComponentModel.Category("BatchProcess Add / Set")]
        [System.ComponentModel.Browsable(true)]
        [TemplateIgnore(true)]
        public string HelpDescription
        {
            get { return helpDescriptionInternal; }
        }

        #endregion


        #region Batch Process Data

        /// <summary>
        /// Presets keyed by name. Init and Register look a collector's RuleID up here.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public Dictionary<string, BatchProcess> Database { get; set; } = new Dictionary<string, BatchProcess>();

        /// <summary>
        /// Rules being edited for the selected preset. Set copies them into Database, and choosing
        /// a preset loads them back.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [TemplateIgnore(true)]
        public List<BatchRule> BatchRuleList { get; set; } = new List<BatchRule>();

        /// <summary>
        /// One rule per material name. The defaults shown apply only to newly created rules.
        /// </summary>
        public class BatchRule
        {
            public string MaterialName { get; set; } = "LOD2";

            public BatchDirective_e BatchDirective { get; set; } = BatchDirective_e.Auto;

            public BlockCount_e BlockCount { get; set; } = BlockCount_e.Max_Count_1;
        }

        public class BatchProcess
        {
            public string BatchDescription { get; set; } = "Write description here!";

            /// <summary>
            /// Keyed by material name; Set rebuilds this from BatchRuleList, so names are unique.
            /// </summary>
            public Dictionary<string, BatchRule> BatchRuleMap { get; set; } = new Dictionary<string, BatchRule>();
        }

        #region Enumerator

        /// <summary>
        /// NoBatch_Skip, NoBatch_Keep and Auto are handled by Init; each Num_Primitive value maps
        /// to the block size of the same name.
        /// </summary>
        public enum BatchDirective_e
        {
            NoBatch_Skip, // Skip Batch Behavior
            NoBatch_Keep, // Keep ; Use the same Vertex Buffer and Index Buffer
            Num_Primitive_32,
            Num_Primitive_64,
            Num_Primitive_128,
            Num_Primitive_256,
            Num_Primitive_512,
            Num_Primitive_1024,
            Num_Primitive_2048,
            Auto,
        }

        /// <summary>
        /// Values line up with PartitionDescriptorArray indices, so Invalid is 0 and
        /// Num_Primitive_2048 is 7; Init's Auto selection casts a loop index straight to this type.
        /// </summary>
        public enum BlockSize_e
        {
            Invalid,
            Num_Primitive_32,
            Num_Primitive_64,
            Num_Primitive_128,
            Num_Primitive_256,
            Num_Primitive_512,
            Num_Primitive_1024,
            Num_Primitive_2048,
        }

        /// <summary>
        /// Target block count from a rule, shown as the second number of the editor's "BlockCount"
        /// status.
        /// </summary>
        public enum BlockCount_e
        {
            Max_Count_1 = 1,
            Max_Count_2 = 2
        }

        #endregion

        #endregion

        #region Internal Data

        private string BatchProcessName_Internal = "";

        [System.ComponentModel.Browsable(true)]
        [TemplateIgnore(true)]
        public string BatchProcessName
        {
            get
            {
                return BatchProcessName_Internal;
            }
            // A null or empty name falls back to the first preset name, or to "Default" when
            // Database is empty. The help texts then say whether Set would update or create a
            // preset.
            set
            {
                if (value == null || value == "")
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

                else if (BatchProcessName_Internal != value)
                {
                    BatchProcessName_Internal = value;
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
        /// Backing value of CurrentBatchProcess. Set writes it directly, which skips the setter's
        /// reload of the editor fields.
        /// </summary>
        private string CurrentBatchProcess_Internal = "";

        [System.ComponentModel.Browsable(true)]
        [TemplateIgnore(true)]
        public string BatchDescription { get; set; } = "Write description here!";

        #endregion


        #region Action


        [System.ComponentModel.Browsable(true)]
        [Ixtarex.Util.Verb(ShowInContext = true)]
        [System.ComponentModel.Category("BatchProcess Add / Set")]
        public void Set()
        {
            // Rejects the rule list if any entry is null, before reading material names.
            if (BatchRuleList.Count(x => x == null) > 0)
            {
                StatusAlert_Internal = "Cannot Set: There an Empty Rule (null) in Batch System!";
            }
            else
            {
                List<string> distinctMaterialNameList = BatchRuleList.Select(x => x.MaterialName).Distinct().ToList();

                // Names must be unique: three rules where two are named "LOD2" give 2 distinct
                // names against 3 rules, so the list is rejected.
                if (distinctMaterialNameList.Count != BatchRuleList.Count)
                {
                    StatusAlert_Internal = "Cannot Set: Duplicate Material Name in Batch System!";

                }
                else
                {
                    StatusAlert_Internal = "";

                    bool b = Database.ContainsKey(BatchProcessName);

                    BatchProcess batchPreset = b ? Database[BatchProcessName] : new BatchProcess();
                    // The preset's rule map is replaced as a whole, so rules removed from the list
                    // disappear from the preset.
                    batchPreset.BatchRuleMap = BatchRuleList.ToDictionary(x => x.MaterialName, x => x);
                    batchPreset.BatchDescription = BatchDescription;

                    if (!b)
                    {
                        Database[BatchProcessName] = batchPreset;
                        StatusAlert_Internal = "Batch Process " + BatchProcessName + " is successfully created!";
                    }
                    else
                    {
                        StatusAlert_Internal = "Batch Process " + BatchProcessName + " is successfully updated!";
                    }

                    CurrentBatchProcess_Internal = BatchProcessName;
                }
            }
        }

        [System.ComponentModel.Browsable(true)]
        [Ixtarex.Util.Verb(ShowInContext = true)]
        [System.ComponentModel.Category("BatchProcess Add / Set")]
        public void Delete()
        {
            // Deletes the preset named by BatchProcessName. Afterwards the selection moves to the
            // first remaining preset, or "" when none is left.
            bool b = Database.ContainsKey(BatchProcessName);

            if (b)
            {
                Database.Remove(BatchProcessName);

                if (Database.Count > 0)
                {
                    CurrentBatchProcess = Database.Keys.First();
                }
                else
                {
                    // Assigning "" fails the Database check in the setter, so the editor fields
                    // reset to their defaults.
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
        /// Maps each preset name to itself. CurrentBatchProcess names it as its list of choices.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [TemplateIgnore(true)]
        public Dictionary<string, string> BatchProcessNameMap {
            get 
            {
                Dictionary<string, string> BatchProcessNameMap = new Dictionary<string, string>();

                if (Database != null)
                {
                    foreach (KeyValuePair<string, BatchProcess> batchProcess in Database)
                    {
                        BatchProcessNameMap.Add(batchProcess.Key, batchProcess.Key );
                    }
                }

                return BatchProcessNameMap;
            }
        }

        [Ixtarex.Util.Choice("BatchProcessNameMap")]
        public string CurrentBatchProcess 
        { 
            get
            {
                return CurrentBatchProcess_Internal;
            }
            set
            {
                // Runs only when the value changes. A known name loads its rules and description
                // into the editor fields, and an unknown name resets them, while null leaves the
                // selection empty.
                if (CurrentBatchProcess_Internal != value)
                {
                    CurrentBatchProcess_Internal = "";

                    if (value != null)
                    {
                        bool b = Database.ContainsKey(value);
                        if(b)
                        {
                            CurrentBatchProcess_Internal = value;
                            BatchProcessName = value;

                            BatchProcess preset = b ? Database[BatchProcessName] : new BatchProcess();
                            BatchRuleList = preset.BatchRuleMap.Values.ToList();
                            BatchDescription = preset.BatchDescription;
                        }
                        else
                        {
                            // An unknown name clears the selection and rules and sets the name to
                            // "Default", which also updates the help texts.
                            CurrentBatchProcess_Internal = "";
                            BatchRuleList = new List<BatchRule>();
                            BatchProcessName = BatchProcessName_Default;
                            BatchDescription = "Write description here!";
                        }
                    }
                }
            } 
        }

        /// <summary>
        /// A null argument makes Dictionary.ContainsKey throw.
        /// </summary>
        public bool BatchProcessExists(string s)
        {
            return Database.ContainsKey(s);
        }


        #endregion

        /// <summary>
        /// Fallback preset name used when no preset is available or the selected one is not found.
        /// </summary>
        private const string BatchProcessName_Default = "Default";

        #endregion
    }
}
