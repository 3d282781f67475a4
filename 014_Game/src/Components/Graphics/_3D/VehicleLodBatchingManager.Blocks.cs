/*
 * Clears a single block inside a shared batched vehicle mesh by overwriting only its index range,
 * so the vertex data and the block layout stay untouched.
 */
using System;
using Ixtarex.Engine;

namespace Game.Components.Graphics._3D
{
    public partial class VehicleLodBatchingManager
    {
        /// <summary>
        /// Empties one block of a shared mesh while keeping its slot: every index of the block
        /// points at the block's first vertex, so its triangles draw nothing.
        /// </summary>
        private void TransferInvalidData(VehicleLodBatchingComponentData vlbcd, int meshId, int partId, int blockId)
        {
            // A -1 id means the slot has no assignment, so there is nothing to clear.
            if (meshId == -1 || partId == -1 || blockId == -1)
            {
                return;
            }

            var td = vlbcd.TD;
            if (td == null || td.RD == null || td.UnitDataArray == null)
            {
                return;
            }

            // The batch mesh and block are taken from this stored address rather than from the
            // arguments.
            BatchAddress_cl bk = td.UnitDataArray[meshId].ReferenceAddressArray[partId].AddressList[blockId];
            if (bk == null || bk.MeshId == -1 || bk.BlockId == -1)
            {
                return;
            }

            BatchData batchData = td.RD.BatchDataArray[partId].V;
            var batchMesh = batchData.BatchMeshList[bk.MeshId];

            // Example: BlockId 3, VertexPerBlock 4 and IndexPerBlock 6 give vertex offset 12 and
            // index offset 18.
            int vertexDestinationOffset = bk.BlockId * batchMesh.VertexPerBlock;
            int indexDestinationOffset = bk.BlockId * batchMesh.IndexPerBlock;
            var indexArray = batchData.INDICES;

            // The start of the shared INDICES buffer serves as scratch; in the example all six
            // entries become 12.
            for (int i = 0; i < batchMesh.IndexPerBlock; i++)
            {
                indexArray[i] = (ushort)vertexDestinationOffset;
            }

            // Copies the scratch indices into the block's own range of the first part, starting at
            // indexDestinationOffset.
            batchMesh.MESH.GetPart(0).SetIndices(indexArray, batchData.BD.BatchConfig.BlockConfig.NUM_INDEX_PER_BLOCK, 0, indexDestinationOffset);
        }
    }
}
