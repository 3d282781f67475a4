using Ixtarex.Engine;

namespace Game.Components.Graphics._3D
{
    public partial class BlockBatchingManager
    {
        public partial class MeshDescriptor
        {
            /// <summary>
            /// The raw data of one part, laid out for the manager's batched copy of its material;
            /// none when the material has no batched technique, so the part is not batched.
            /// </summary>
            public void CreateRawData(int PartID)
            {
                if (RawDataArray == null)
                { return; }

                MeshPart part = MC.GetPart(PartID);
                Material material = (part.Material != null) ? BBM.CreateMaterialFrom(part.Material, true) : null;
                if (material == null)
                { return; }

                RawDataArray[PartID] = RawData_cl.CreateFromMeshPart(part, material);
            }
        }

        /// <summary>
        /// Empties one block of a batch mesh while keeping its slot: every index of the block
        /// points at the block's first vertex, so its triangles draw nothing.
        /// </summary>
        private void TransferInvalidData(BlockBatchingCollectorData bbcd, int meshId, int partId, BlockSize_e bsID, int blockId)
        {
            if ((meshId == -1) || (partId == -1) || (blockId == -1) || (bsID == BlockSize_e.Invalid))
            { return; }

            var TDD = bbcd.TD.DataArray[meshId];
            if ((TDD == null) || (TDD.BatchedResultArray == null))
            { return; }

            TargetData.BatchedResult br = TDD.BatchedResultArray[partId];
            if ((br == null) || (br.AddressList == null))
            { return; }

            BatchMeshBlockAddress_cl address = br.AddressList[blockId];
            if ((address == null) || (address.BatchId == -1) || (address.MeshId == -1) || (address.BlockId == -1))
            { return; }

            var BD = BatchDataList[address.BatchId];
            var BM = BD.BatchMeshList[address.MeshId];

            int VS = address.BlockId * BM.VertexPerBlock;
            int IS = address.BlockId * BM.IndexPerBlock;
            ushort[] I = BD.INDICES;

            for (int index = 0; index < BM.IndexPerBlock; index++)
            {
                I[index] = (ushort)VS;
            }

            BM.MESH.GetPart(0).SetIndices(I, BD.BD.BatchConfig.BlockConfig.NUM_INDEX_PER_BLOCK, 0, IS);
        }
    }
}
