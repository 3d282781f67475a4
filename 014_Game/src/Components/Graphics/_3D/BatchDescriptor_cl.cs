/*
 * Packs many copies of a fixed-size block of geometry into a small number of shared meshes.
 * BatchDescriptor_cl holds the target object, material, vertex layout and limits. BatchData owns a
 * growing list of BatchMesh instances and hands out BatchAddress_cl values naming a mesh index and
 * a block slot. AcquireBatchAddress takes a free slot, calling CreateBatchMesh to add or extend a
 * mesh when none is free. RelinquishBatchingKeyID returns a slot, and GarbageCollectBatchUnitData
 * may then drop an empty last mesh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Portal.Common;


namespace Game.Components.Graphics._3D
{
    /// <summary>
    /// Shared settings read by BatchData and by every BatchMesh: OBJECT receives one MeshComponent
    /// per mesh, MATERIAL is cloned for each mesh, GVD gives the vertex size, and the two configs
    /// give block sizes, per-mesh limits and buffer flags.
    /// </summary>
    public class BatchDescriptor_cl
    {
        private const int MAX_BLOCK_PER_BATCH_DEFAULT = 32;

        ////////////////////
        // Represents the Object which this Batch is operating on
        public GameObject OBJECT = null;

        // Material Basis
        public Material MATERIAL = null;

        // A Glitch Vertex Descriptor Basis.
        public GlitchVertexDescriptor GVD = default;


        /////////////////////

        // The Batching Config
        public BatchingUtils.BatchConfig_cl BatchConfig = new BatchingUtils.BatchConfig_cl();

        // The Memory Config
        public BatchingUtils.MemoryConfig_cl MemoryConfig = new BatchingUtils.MemoryConfig_cl();
    }

    /// <summary>
    /// Location of one block: MeshId indexes BatchData.BatchMeshList and BlockId is a slot inside
    /// that mesh; -1 in either field means no slot could be given.
    /// </summary>
    public class BatchAddress_cl
    {
        public Int32 MeshId = -1;
        public Int32 BlockId = -1;

        public BatchAddress_cl(Int32 meshId, Int32 blockId)
        {
            MeshId = meshId;
            BlockId = blockId;
        }

        public override Boolean Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var addr = obj as BatchAddress_cl;
            if (addr == null)
            {
                return false;
            }

            return this.MeshId == addr.MeshId && this.BlockId == addr.BlockId;
        }

        public Boolean Equals(BatchAddress_cl address)
        {
            if (address == null)
            {
                return false;
            }

            return this.MeshId == address.MeshId && this.BlockId == address.BlockId;
        }

        /// <summary>
        /// Equal addresses give equal hashes; swapped pairs such as (1,2) and (2,1) both hash to 3
        /// but still compare unequal.
        /// </summary>
        public override int GetHashCode()
        {
            return MeshId ^ BlockId;
        }
    }

    /// <summary>
    /// Per-descriptor batching state; every mesh it creates shares BD, so changing BD's limits
    /// after meshes exist affects later capacity checks on them.
    /// </summary>
    public class BatchData
    {
        // The Batch Descriptor this Batch is built from.
        public BatchDescriptor_cl BD = null;

        // Vertex buffer of one block
        public Byte[] VERTICES = null;

        // Index buffer of one block
        public UInt16[] INDICES = null;

        // This List handles the Batch's Mesh which is freed and reallocated on need.
        public List<BatchMesh> BatchMeshList = new List<BatchMesh>();



        public BatchData(BatchDescriptor_cl bd)
        {
            BD = bd;
            // The Stack constructor pushes 16, 4, 2, 1 in that order, so pops yield 1, then 2,
            // then 4, and 16 stays on top for good; this replaces the empty stack from the field
            // initializer.
            AllocSizeSequence = new Stack<Int32>(new Int32[] { 16, 4, 2, 1 });



            // Scratch arrays sized for exactly one block: vertex size in bytes times vertices per
            // block, and indices per block.
            VERTICES = new Byte[BD.GVD.VertexSize * BD.BatchConfig.BlockConfig.NUM_VERTEX_PER_BLOCK];
            INDICES = new UInt16[BD.BatchConfig.BlockConfig.NUM_INDEX_PER_BLOCK];
        }

        ~BatchData()
        {
            BD = null;
        }

        /// <summary>
        /// Each mesh removes and disposes its component and material before the list is emptied, so
        /// no BatchAddress_cl issued earlier stays valid.
        /// </summary>
        public void Clear()
        {
            var count = BatchMeshList.Count;
            for (int i = 0, imax = count; i < imax; ++i)
            {
                BatchMeshList[i].Clear();
            }
            BatchMeshList.Clear();
        }


        #region BatchUnitAllocation
        public Stack<Int32> AllocSizeSequence = new Stack<Int32>();

        public Int32 BatchUnitCount
        {
            get
            {
                return BatchMeshList.Count;
            }
        }

        /// <summary>
        /// Grows capacity by the next size from AllocSizeSequence, popping until one entry is left;
        /// the entry is used up even when the size is overridden below. With 32 blocks per mesh and
        /// a large index limit, calls add 1, 2, 4 and 16 blocks (totals 1, 3, 7, 23), then 9
        /// because 16 no longer fits, then start a new mesh of 16.
        /// </summary>
        public void CreateBatchMesh()
        {
            Int32 allocSize = (AllocSizeSequence.Count > 1 ? AllocSizeSequence.Pop() : AllocSizeSequence.Peek());

            Boolean extendNewBatch = false;
            if (BatchMeshList.Count == 0)
            {
                extendNewBatch = true;
            }
            else if (!BatchMeshList.Last().CanAllocExtend(allocSize))
            {
                // The last mesh still has room, but less than requested, so it is filled to its
                // limit instead of starting a new mesh.
                Int32 remainingAlloc = BatchMeshList.Last().RemainAllocExtend();
                if (remainingAlloc == 0)
                {
                    extendNewBatch = true;
                }
                else
                {
                    allocSize = remainingAlloc;
                }
            }

            if (extendNewBatch)
            {
                var isInitAllocOK = BatchMesh.CanAllocInit(allocSize, BD.BatchConfig.BlockConfig.NUM_INDEX_PER_BLOCK, BD.BatchConfig.MAX_INDEX_PER_BATCH, BD.BatchConfig.MAX_BLOCK_PER_BATCH);
                if (!isInitAllocOK)
                {
                    // A first allocation larger than one mesh may hold is cut to the largest whole
                    // number of blocks allowed by both the index limit and the block limit.
                    allocSize = Math.Min(BD.BatchConfig.MAX_INDEX_PER_BATCH / BD.BatchConfig.BlockConfig.NUM_INDEX_PER_BLOCK, BD.BatchConfig.MAX_BLOCK_PER_BATCH);
                    isInitAllocOK = BatchMesh.CanAllocInit(allocSize, BD.BatchConfig.BlockConfig.NUM_INDEX_PER_BLOCK, BD.BatchConfig.MAX_INDEX_PER_BATCH, BD.BatchConfig.MAX_BLOCK_PER_BATCH);
                }

                if (isInitAllocOK)
                {
                    BatchMeshList.Add(new BatchMesh(BD, BD.BatchConfig.BlockConfig.NUM_TRIANGLE_PER_BLOCK, BD.BatchConfig.BlockConfig.NUM_VERTEX_PER_BLOCK, BD.BatchConfig.BlockConfig.NUM_INDEX_PER_BLOCK));
                }
            }

            // Extends whichever mesh is last, either the one just added or the partly filled one;
            // Alloc does nothing if the size does not fit.
            if (BatchMeshList.Count > 0)
            {
                BatchMeshList.Last().Alloc(allocSize);
            }
        }

        /// <summary>
        /// Only the last mesh is checked, and only when every one of its slots is free. It is
        /// dropped when the other meshes together hold more free slots than the current allocation
        /// step, or when forceDelete is set.
        /// </summary>
        public void GarbageCollectBatchUnitData(Boolean forceDelete = false)
        {
            if (BatchMeshList.Count > 0)
            {
                if (BatchMeshList.Last().BlockCount == BatchMeshList.Last().KeyIdDispenser.Count)
                {
                    var batchMesh = BatchMeshList.Last();
                    // Sums the free slots of all meshes except the last one.
                    var filledCount = BatchMeshList.Sum(x => x.KeyIdDispenser.Count) - batchMesh.KeyIdDispenser.Count;
                    if (filledCount > AllocSizeSequence.Peek() || forceDelete)
                    {
                        var index = BatchMeshList.Count - 1;
                        batchMesh.Clear();
                        BatchMeshList.RemoveAt(index);
                    }
                }
            }
        }

        /// <summary>
        /// Scans meshes in list order, so lower meshes are filled first. With peekOnly the slot is
        /// read but stays free, though a new mesh may still be created.
        /// </summary>
        public BatchAddress_cl AcquireBatchAddress(Boolean peekOnly = false)
        {
            Int32 meshId = -1;
            Int32 blockId = -1;

            // Find a Mesh which has remaining blocks
            for (int i = 0, imax = BatchMeshList.Count; i < imax; ++i)
            {
                var meshTemp = BatchMeshList[i];
                if (meshTemp.KeyIdDispenser.Count > 0)
                {
                    meshId = i;
                    break;
                }
            }


            // All have none remaining block => Allocate more batch
            if (meshId == -1)
            {
                // After this call the last mesh is the new or extended one; if nothing could be
                // created the list stays empty and the address returned is (-1, -1).
                CreateBatchMesh();
                meshId = BatchMeshList.Count - 1;
            }

            if (meshId > -1)
            {
                var meshTarget = BatchMeshList[meshId];
                if (meshTarget.KeyIdDispenser.Count > 0)
                {
                    // The top of the stack is the lowest slot added by the latest Alloc, because
                    // Alloc pushes slots in descending order.
                    blockId = (peekOnly) ? meshTarget.KeyIdDispenser.Peek() : meshTarget.KeyIdDispenser.Pop();
                }
            }

            return new BatchAddress_cl(meshId, blockId);
        }

        /// <summary>
        /// Pushes the slot back with no check, so releasing the same address twice lets two later
        /// callers receive the same block.
        /// </summary>
        public void RelinquishBatchingKeyID(BatchAddress_cl batchAddress)
        {
            BatchMeshList[batchAddress.MeshId].KeyIdDispenser.Push(batchAddress.BlockId);
        }
        #endregion








        /// <summary>
        /// One MeshComponent with a single triangle-list part, grown block by block; KeyIdDispenser
        /// holds the slot numbers that are not in use.
        /// </summary>
        public class BatchMesh
        {
            public MeshComponent MESH = null;
            public Material MATERIAL = null;
            public IMaterialParameter ObjectInstanceWorldParameter = null;

            public const Int32 MAX_INSTANCE_IN_SHADER = 128;



            public Int32 BlockCount { get { return BlockCount_internal; } }
            public Int32 PrimitivePerBlock { get; }
            public Int32 VertexPerBlock { get; }
            public Int32 IndexPerBlock { get; }



            private Int32 BlockCount_internal = 0;
            public BatchDescriptor_cl BD { get; }
            public Stack<Int32> KeyIdDispenser = new Stack<Int32>();



            public BatchMesh(BatchDescriptor_cl bd, Int32 primitivePerBlock, Int32 vertexPerBlock, Int32 indexPerBlock)
            {
                this.BD = bd;

                this.PrimitivePerBlock = primitivePerBlock;
                this.VertexPerBlock = vertexPerBlock;
                this.IndexPerBlock = indexPerBlock;

                // Each mesh becomes its own component on the shared object; culling and implicit
                // bounds updates are turned off.
                MESH = bd.OBJECT.AddComponent<MeshComponent>();
                MESH.SetAutomaticCulling(glitch.scene.E_CULLING_TYPE.EAC_OFF);
                MESH.AllowImplicitBoundingBoxUpdate = false;

                MATERIAL = bd.MATERIAL.Clone(true);
                ObjectInstanceWorldParameter = MATERIAL.GetParameter("ObjectInstanceWorld");
                // If the cloned material has an ObjectInstanceWorld parameter and the block limit
                // is at most 128, it is set to one matrix per allowed block.
                if (ObjectInstanceWorldParameter.IsValid && bd.BatchConfig.MAX_BLOCK_PER_BATCH <= MAX_INSTANCE_IN_SHADER)
                {
                    var objectInstanceWorldParameterSize = ObjectInstanceWorldParameter.GetArraySize();
                    ObjectInstanceWorldParameter.SetValue(new Matrix4[bd.BatchConfig.MAX_BLOCK_PER_BATCH]);
                }
            }

            /// <summary>
            /// Leaves the mesh unusable: MESH and MATERIAL are null afterwards, so it must be
            /// removed from the list right after.
            /// </summary>
            public void Clear()
            {
                MESH.ClearParts();
                BD.OBJECT.RemoveComponent(MESH);
                MESH.Dispose();
                MESH = null;
                MATERIAL.Dispose();
                MATERIAL = null;
                ObjectInstanceWorldParameter = null;
            }

            public Boolean CanAllocExtend(Int32 numBlock)
            {
                Int32 newNumBlock = BlockCount_internal + numBlock;
                Int32 newNumIndex = newNumBlock * IndexPerBlock;
                return newNumIndex <= BD.BatchConfig.MAX_INDEX_PER_BATCH && newNumBlock <= BD.BatchConfig.MAX_BLOCK_PER_BATCH;
            }

            /// <summary>
            /// Largest number of blocks that still fits both limits. With 32 blocks max, 100
            /// indices max, 6 indices per block and 10 blocks used: 22 by block count, (100 - 60) /
            /// 6 = 6 by indices, so 6.
            /// </summary>
            public Int32 RemainAllocExtend()
            {
                Int32 remainNumBlock = BD.BatchConfig.MAX_BLOCK_PER_BATCH - BlockCount_internal;
                Int32 remainNumIndex = BD.BatchConfig.MAX_INDEX_PER_BATCH - BlockCount_internal * IndexPerBlock;
                Int32 remainNumBlockF = remainNumIndex / IndexPerBlock;
                return Math.Min(remainNumBlock, remainNumBlockF);
            }

            /// <summary>
            /// Same test as CanAllocExtend for a mesh that holds no blocks yet, usable before a
            /// mesh exists.
            /// </summary>
            public static Boolean CanAllocInit(Int32 numBlock, Int32 indexPerBlock, Int32 maxIndexPerBatch, Int32 maxBlockPerBatch) 
            {
                Int32 numIndex = numBlock * indexPerBlock;
                return numBlock * indexPerBlock <= maxIndexPerBatch && numBlock <= maxBlockPerBatch;
            }

            public void Alloc(Int32 numBlock)
            {
                // The New Number
                Int32 newNumBlock = BlockCount_internal + numBlock;
                Int32 newNumVertex = newNumBlock * VertexPerBlock;
                Int32 newNumIndex = newNumBlock * IndexPerBlock;

                // A request that does not fit changes nothing and adds no slots, and callers get
                // no error.
                if (!CanAllocExtend(numBlock))
                {
                    return;
                }

                // Shortcut
                GlitchVertexDescriptor gvd = BD.GVD;

                // Fresh mesh
                if (MESH.PartCount == 0)
                {
                    var newPart = MESH.AddPart(PrimitiveType.TriangleList, gvd, newNumVertex, newNumIndex, MATERIAL, BD.MemoryConfig.USE_SINGLE_BUFFER ? MeshOptions.None : MeshOptions.INDEX_SHORT_BUFFER | MeshOptions.VERTEX_BUFFER);
                    // Bounds are set once by hand because implicit updates were turned off in the
                    // constructor.
                    MESH.SetBoundingBox(new AxisBox3());


                    // The part starts with zero-filled vertex and 16-bit index buffers sized for
                    // every block; block contents are written elsewhere.
                    Byte[] vertex = new Byte[newNumVertex * gvd.VertexSize];
                    newPart.SetVertices(vertex, MeshVertexOptions.None);
                    UInt16[] indices = new UInt16[newNumIndex];
                    newPart.SetIndices(indices, MeshIndexOptions.U16);


                    if (BD.MemoryConfig.USE_UNBIND_BUFFER)
                    {
                        MESH.UnbindVertexBuffer(0);
                        MESH.UnbindIndexBuffer(0);
                    }


                    MESH.GetPart(0).PrimitiveCount = PrimitivePerBlock * newNumBlock;
                }

                // Resize buffers to desired number of elements
                else
                {
                    // Grows the existing part to the new totals and updates the triangle count to
                    // cover every block.
                    MESH.GetPart(0).ResizeMeshPart(newNumVertex, newNumIndex, false, true);
                    MESH.GetPart(0).PrimitiveCount = PrimitivePerBlock * newNumBlock;
                }


                // Update KeyIdDispenser
                for (int i = newNumBlock - 1; i >= BlockCount_internal; --i)
                {
                    // Pushing from the highest new slot down leaves the lowest on top. Growing
                    // from 3 to 7 blocks pushes 6, 5, 4, 3, so 3 is handed out first.
                    // BlockCount_internal is updated only after the loop because the loop uses the
                    // old count as its lower bound.
                    KeyIdDispenser.Push(i);
                }




                // Update Internal One
                BlockCount_internal = newNumBlock;
            }

        }

    }
}
