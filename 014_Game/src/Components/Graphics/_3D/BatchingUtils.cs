using System;
using System.Collections.Generic;
using Ixtarex.Engine;

namespace Game.Components.Graphics._3D
{
    /// <summary>
    /// What the batching managers share: the keys of a batch, its configuration, the vertex layouts
    /// built from a technique, and the split of a mesh part into blocks.
    /// </summary>
    public static class BatchingUtils
    {
        /// <summary>
        /// The number of triangles of a block.
        /// </summary>
        public enum BlockSize_e
        {
            Num_Primitive_64 = 64,
        }

        /// <summary>
        /// The most blocks a mesh part may be split into.
        /// </summary>
        public enum MaxNumPartition_e
        {
            Max_Num_4 = 4,
        }

        /// <summary>
        /// Parts with equal keys go in one batch: the same material (by its hash code, so clones
        /// share a batch), vertex layout and block size.
        /// </summary>
        public class HashKey_cl
        {
            public HashKey_cl(Material m, GlitchVertexDescriptor gvd, BlockSize_e bs)
            {
                M = m;
                GVD = gvd;
                BS = bs;
            }

            public Material M { get; }
            public GlitchVertexDescriptor GVD { get; }
            public BlockSize_e BS { get; }

            public override bool Equals(object obj)
            {
                return Equals(obj as HashKey_cl);
            }

            public bool Equals(HashKey_cl hk)
            {
                if (hk == null)
                { return false; }

                return MaterialHashCode(M) == MaterialHashCode(hk.M) && GVD.Equals(hk.GVD) && BS == hk.BS;
            }

            public override int GetHashCode()
            {
                return MaterialHashCode(M).GetHashCode() ^ GVD.GetHashCode() ^ BS.GetHashCode();
            }

            private static ulong MaterialHashCode(Material m)
            {
                return (m != null) ? Material.GetMaterialHashCode(m.Handle) : 0;
            }
        }

        /// <summary>
        /// The key of a batch without the material object, so it can outlive it.
        /// </summary>
        public struct SafeHashKey_cl
        {
            public SafeHashKey_cl(ulong mhc, GlitchVertexDescriptor gvd, BlockSize_e bs)
            {
                MaterialHashCode = mhc;
                GVD = gvd;
                BS = bs;
            }

            public ulong MaterialHashCode { get; }
            public GlitchVertexDescriptor GVD { get; }
            public BlockSize_e BS { get; }
        }

        public class BlockConfig_cl
        {
            public int NUM_TRIANGLE_PER_BLOCK;
            public int NUM_VERTEX_PER_BLOCK;
            public int NUM_INDEX_PER_BLOCK;

            /// <summary>
            /// Sizes a block from its vertex count: as many whole triangles as vertices / 3, and
            /// their indices. 64 gives 21 triangles and 63 indices.
            /// </summary>
            public int AUTO_SET_FROM_NUM_VERTEX_PER_BLOCK
            {
                set
                {
                    NUM_VERTEX_PER_BLOCK = value;
                    NUM_TRIANGLE_PER_BLOCK = value / 3;
                    NUM_INDEX_PER_BLOCK = NUM_TRIANGLE_PER_BLOCK * 3;
                }
            }
        }

        /// <summary>
        /// The sizes of a batch: its blocks, and the most blocks and indices one batch mesh holds
        /// (16-bit indices by default).
        /// </summary>
        public class BatchConfig_cl
        {
            public int MAX_BLOCK_PER_BATCH;
            public int MAX_INDEX_PER_BATCH = UInt16.MaxValue;
            public BlockConfig_cl BlockConfig = new BlockConfig_cl();
        }

        public class MemoryConfig_cl
        {
            public bool USE_SINGLE_BUFFER;
            public bool USE_UNBIND_BUFFER;
        }

        public class PartitionDescriptor_cl
        {
            public int max_block_per_batch;
            public int max_block_per_part;
            public int max_unit_triangle_count;
            public int max_unit_index_count;
        }

        /// <summary>
        /// A managed copy of a renderer vertex layout, so it can be read outside unsafe code.
        /// A reverse-map entry at or past FieldCount means the layout has no such attribute.
        /// </summary>
        public class SafeGlitchVertexDescriptor
        {
            public uint VertexSize;
            public uint FieldCount;
            public uint[] FieldAttributes = new uint[32];
            public uint[] FieldAttributesReverseMap = new uint[32];
            public uint[] FieldOffsets = new uint[32];
            public uint[] FieldTypes = new uint[32];
            public uint[] FieldArraySizes = new uint[32];
            public uint[] FieldTypesSizes = new uint[32];

            public unsafe SafeGlitchVertexDescriptor(GlitchVertexDescriptor gvd)
            {
                VertexSize = gvd.VertexSize;
                FieldCount = gvd.FieldCount;
                for (int i = 0; i < 32; i++)
                {
                    FieldAttributes[i] = gvd.FieldAttributes[i];
                    FieldAttributesReverseMap[i] = gvd.FieldAttributesReverseMap[i];
                    FieldOffsets[i] = gvd.FieldOffsets[i];
                    FieldTypes[i] = gvd.FieldTypes[i];
                    FieldArraySizes[i] = gvd.FieldArraySizes[i];
                    FieldTypesSizes[i] = gvd.FieldTypesSizes[i];
                }
            }
        }

        /// <summary>
        /// The per-attribute sizes of a technique's vertex layout, as the mesh calls take them.
        /// </summary>
        public class BatchedVertexDescriptor
        {
            public int[] FieldArraySizes;
            public int[] FieldTypesSizes;
        }

        /// <summary>
        /// The vertex layout of a technique: its attributes packed one after another in the
        /// technique's order.
        /// </summary>
        public static unsafe GlitchVertexDescriptor CreateVertexDescriptorFromTechniqueAttributeDescriptor(TechniqueAttributeDescriptor tad)
        {
            var gvd = new GlitchVertexDescriptor();
            for (int i = 0; i < 32; i++)
            {
                gvd.FieldAttributesReverseMap[i] = byte.MaxValue;
            }

            uint offset = 0;
            for (uint i = 0; i < tad.Count && i < 32; i++)
            {
                uint attribute = tad.Type[i];
                gvd.FieldAttributes[i] = attribute;
                gvd.FieldTypes[i] = tad.ValueType[i];
                gvd.FieldArraySizes[i] = tad.ArraySize[i];
                gvd.FieldTypesSizes[i] = tad.ValueTypeSize[i];
                gvd.FieldOffsets[i] = offset;
                offset += tad.ArraySize[i] * tad.ValueTypeSize[i];

                if (attribute < 32)
                {
                    gvd.FieldAttributesReverseMap[attribute] = i;
                    gvd.Attributes |= 1u << (int)attribute;
                }
                if (attribute >= (uint)VertexAttributes.Texture0 && attribute <= (uint)VertexAttributes.Texture15)
                {
                    gvd.TextureCount++;
                }
                gvd.FieldCount++;
            }
            gvd.VertexSize = offset;
            gvd.AllAttributes = gvd.Attributes;
            return gvd;
        }

        public static BatchedVertexDescriptor CreateBatchedVertexDescriptorFromTechniqueAttributeDescriptor(TechniqueAttributeDescriptor tad)
        {
            var descriptor = new BatchedVertexDescriptor
            {
                FieldArraySizes = new int[tad.Count],
                FieldTypesSizes = new int[tad.Count],
            };
            for (int i = 0; i < tad.Count; i++)
            {
                descriptor.FieldArraySizes[i] = (int)tad.ArraySize[i];
                descriptor.FieldTypesSizes[i] = (int)tad.ValueTypeSize[i];
            }
            return descriptor;
        }

        /// <summary>
        /// Splits the triangles of a part into blocks of at most maxVertexPerBlock vertices and
        /// maxIndexPerBlock indices, in order. A block's VertexMap gives, for each vertex of the
        /// part, its index in the block (-1 when the block doesn't use it); block vertices are
        /// numbered from startVertexOffset, as the slots before it are kept for a marker. Its
        /// IndexMap holds the block's triangles in block vertex indices. Null when a triangle
        /// doesn't fit in a block or the part needs more than maxBlockCount blocks.
        /// </summary>
        public static List<VertexIndexMap_cl> PartititionVertexIndexData(int vertexCount, int indexCount, ushort[] indices,
            int maxVertexPerBlock, int maxIndexPerBlock, int maxBlockCount, int startVertexOffset, out int blockCount)
        {
            var blocks = new List<VertexIndexMap_cl>();
            blockCount = 0;

            if (indices == null || indexCount < 3 || maxIndexPerBlock < 3 || maxVertexPerBlock - startVertexOffset < 3)
            {
                return null;
            }

            short[] vertexMap = null;
            List<ushort> indexList = null;
            int nextVertex = 0;
            var triangle = new int[3];

            for (int t = 0; t + 2 < indexCount; t += 3)
            {
                triangle[0] = indices[t];
                triangle[1] = indices[t + 1];
                triangle[2] = indices[t + 2];

                if (triangle[0] >= vertexCount || triangle[1] >= vertexCount || triangle[2] >= vertexCount)
                {
                    return null;
                }

                if (vertexMap != null)
                {
                    int newVertices = 0;
                    for (int k = 0; k < 3; k++)
                    {
                        if (vertexMap[triangle[k]] == -1 && Array.IndexOf(triangle, triangle[k], 0, k) < 0)
                        {
                            newVertices++;
                        }
                    }

                    if (indexList.Count + 3 > maxIndexPerBlock || nextVertex + newVertices > maxVertexPerBlock)
                    {
                        blocks.Add(new VertexIndexMap_cl { VertexMap = vertexMap, IndexMap = indexList.ToArray() });
                        vertexMap = null;
                    }
                }

                if (vertexMap == null)
                {
                    vertexMap = new short[vertexCount];
                    for (int v = 0; v < vertexCount; v++)
                    {
                        vertexMap[v] = -1;
                    }
                    indexList = new List<ushort>(maxIndexPerBlock);
                    nextVertex = startVertexOffset;
                }

                for (int k = 0; k < 3; k++)
                {
                    if (vertexMap[triangle[k]] == -1)
                    {
                        vertexMap[triangle[k]] = (short)nextVertex++;
                    }
                    indexList.Add((ushort)vertexMap[triangle[k]]);
                }
            }

            if (vertexMap != null)
            {
                blocks.Add(new VertexIndexMap_cl { VertexMap = vertexMap, IndexMap = indexList.ToArray() });
            }

            blockCount = blocks.Count;
            return blockCount <= maxBlockCount ? blocks : null;
        }
    }
}
