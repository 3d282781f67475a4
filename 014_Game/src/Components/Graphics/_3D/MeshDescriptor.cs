/*
 * Prepares mesh data for batching and defines lookup keys for it. MeshDescriptor wraps a
 * MeshComponent and copies each part into a RawData_cl entry. CookedData_cl splits one entry's
 * indices into partitions sized by block size and a partition cap. ReferenceDescriptor builds one
 * CookedData_cl per raw entry for a given creator key. The two key structs compare by the mesh
 * component's DataID rather than by descriptor identity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Portal.Common;


namespace Game.Components.Graphics._3D
{
    /// <summary>
    /// Raw data is built once in the constructor; an entry is null for a part with no material or
    /// with no technique named by the current technique plus appendTech.
    /// </summary>
    public class MeshDescriptor
    {
        // The underlying Mesh Component
        public MeshComponent MC = null;

        // Unique ID of Mesh Component
        public string MeshComponentDataID { get; } = null;

        // Raw Data from MC
        public RawData_cl[] RawDataArray = null;

        // Construct from Mesh Component
        public MeshDescriptor(MeshComponent mc, string appendTech = "_Batched")
        {
            // Store the Mesh Component
            MC = mc;

            // Query ID
            MeshComponentDataID = MC.DataID;

            // Build Raw Data Array
            BuildRawDataArray(appendTech);
        }

        /// <summary>
        /// Disposes the cloned materials held by the raw entries; DestroyRawDataArray returns at
        /// once if the array is already null.
        /// </summary>
        ~MeshDescriptor()
        {
            ClearRawDataArray();
        }

        public void ClearRawDataArray()
        {
            RawData_cl.DestroyRawDataArray(ref RawDataArray);
        }

        public void BuildRawDataArray(string appendTech)
        {
            RawData_cl.CreateRawDataArrayFromMesh(MC, ref RawDataArray, appendTech);
        }
    }

    public class CookedData_cl
    {
        private const Int32 START_VERTEX_OFFSET = 1;

        public List<VertexIndexMap_cl> PartitionDataMap;

        private CookedData_cl(List<VertexIndexMap_cl> pdm)
        {
            PartitionDataMap = pdm;
        }

        public static void CreateFromRawData(RawData_cl rd, BatchingUtils.BlockSize_e bs, BatchingUtils.MaxNumPartition_e mnp, ref CookedData_cl cd)
        {
            // A null raw entry leaves cd as it was, so the slot in the cooked array stays null.
            if (rd == null)
            {
                return;
            }

            Int32 vertexCount = rd.VertexCount;
            Int32 indexCount = rd.IndexCount;
            UInt16[] indices = rd.INDICES;
            Int32 numPartition = 0;
            Int32 maxNumPartition = (Int32)mnp;
            Int32 blockSize = (Int32)bs;
            // Both partition limits are three times the block size value: a block size that casts
            // to 64 allows 192 indices and 192 vertices per partition.
            Int32 maxIndexPerPartition = blockSize * 3;
            Int32 maxVertexPerPartition = blockSize * 3;

            List<VertexIndexMap_cl> vimc = BatchingUtils.PartititionVertexIndexData(vertexCount, indexCount, indices, maxIndexPerPartition, maxVertexPerPartition, maxNumPartition, START_VERTEX_OFFSET, out numPartition);
            cd = new CookedData_cl(vimc);
        }

        public static void CreateFromRawDataArray(RawData_cl[] rda, BatchingUtils.BlockSize_e bs, BatchingUtils.MaxNumPartition_e mnp, ref CookedData_cl[] cda)
        {
            // Always replaces cda with a new array of the same length as rda, so any array the
            // caller passed in is discarded.
            cda = new CookedData_cl[rda.Length];
            for (int i = 0; i < rda.Length; ++i)
            {
                CreateFromRawData(rda[i], bs, mnp, ref cda[i]);
            }
        }

        public void Free()
        {
            PartitionDataMap = null;
        }
    }



    /// <summary>
    /// Equality uses the DataID string, block size and partition cap, so descriptors of different
    /// components with the same DataID count as the same key; MD must not be null.
    /// </summary>
    public struct ReferenceDescriptorCreatorKey_cl : IEquatable<ReferenceDescriptorCreatorKey_cl>
    {
        // The Mesh Descriptor
        public MeshDescriptor MD { get; }

        // The Block Size
        public BatchingUtils.BlockSize_e BS { get; }

        // The Max Number Of Partition
        public BatchingUtils.MaxNumPartition_e MNP { get; }



        // Construct
        public ReferenceDescriptorCreatorKey_cl(MeshDescriptor md, BatchingUtils.BlockSize_e bs, BatchingUtils.MaxNumPartition_e mnp)
        {
            MD = md;
            BS = bs;
            MNP = mnp;
        }

        public Boolean Equals(ReferenceDescriptorCreatorKey_cl other)
        {
            return this.MD.MeshComponentDataID == other.MD.MeshComponentDataID && this.BS == other.BS && this.MNP == other.MNP;
        }



        // Hashing Function
        public override Int32 GetHashCode()
        {
            return MD.MeshComponentDataID.GetHashCode() ^ BS.GetHashCode() ^ MNP.GetHashCode();
        }
    }

    /// <summary>
    /// Same as the creator key without the partition cap, so descriptors that differ only in that
    /// cap share one hash key.
    /// </summary>
    public struct ReferenceDescriptorHashKey_cl : IEquatable<ReferenceDescriptorHashKey_cl>
    {
        // The Mesh Descriptor
        public MeshDescriptor MD { get; }

        // The Block Size
        public BatchingUtils.BlockSize_e BS { get; }



        // Construct
        public ReferenceDescriptorHashKey_cl(MeshDescriptor md, BatchingUtils.BlockSize_e bs)
        {
            MD = md;
            BS = bs;
        }

        public Boolean Equals(ReferenceDescriptorHashKey_cl other)
        {
            return this.MD.MeshComponentDataID == other.MD.MeshComponentDataID && this.BS == other.BS;
        }



        // Hashing Function
        public override Int32 GetHashCode()
        {
            return MD.MeshComponentDataID.GetHashCode() ^ BS.GetHashCode();
        }
    }

    /// <summary>
    /// Holds the cooked data for one creator key plus the reduced hash key derived from it.
    /// </summary>
    public class ReferenceDescriptor
    {
        // The Reference Descriptor Creator Key
        public ReferenceDescriptorCreatorKey_cl RDCK { get; }

        // The Reference Descriptor Hash Key
        public ReferenceDescriptorHashKey_cl RDHK { get; }

        // The Cooked Data
        public CookedData_cl[] CookedDataArray = null;



        // Construct By Key
        public ReferenceDescriptor(ReferenceDescriptorCreatorKey_cl rdck)
        {
            // Store the Key
            RDCK = rdck;

            // Convert Key
            RDHK = new ReferenceDescriptorHashKey_cl(rdck.MD, rdck.BS);

            // Create Cooked
            CookedDataArray = new CookedData_cl[rdck.MD.RawDataArray.Length];
            // Replaces the array allocated on the line above with one cooked entry per raw entry,
            // null where the raw entry is null.
            CookedData_cl.CreateFromRawDataArray(rdck.MD.RawDataArray, rdck.BS, rdck.MNP, ref CookedDataArray);
        }

        public void Free()
        {
            CookedDataArray = null;
        }
    }
}
