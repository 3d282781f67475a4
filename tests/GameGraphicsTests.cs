using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Game.Components.Graphics._2D;
using Game.Components.Graphics._3D;
using Game.Utils;
using Ixtarex.Engine;
using Xunit;

namespace Tests
{
    public class GameGraphicsTests
    {
        /// <summary>
        /// A row of quads: quad q has vertices 2q to 2q + 3 and two triangles.
        /// </summary>
        static RawData_cl QuadRow(int quads)
        {
            var indices = new List<ushort>();
            for (int q = 0; q < quads; q++)
            {
                ushort a = (ushort)(2 * q);
                indices.AddRange(new ushort[] { a, (ushort)(a + 1), (ushort)(a + 2), (ushort)(a + 2), (ushort)(a + 1), (ushort)(a + 3) });
            }
            return new RawData_cl { VertexCount = 2 * quads + 2, IndexCount = indices.Count, INDICES = indices.ToArray() };
        }

        static CookedData_cl Cook(RawData_cl rd)
        {
            CookedData_cl cd = null;
            CookedData_cl.CreateFromRawData(rd, BatchingUtils.BlockSize_e.Num_Primitive_64, BatchingUtils.MaxNumPartition_e.Max_Num_4, ref cd);
            return cd;
        }

        /// <summary>
        /// The part's triangles, read back from the blocks through their vertex maps.
        /// </summary>
        static List<int> Rebuild(IEnumerable<VertexIndexMap_cl> blocks, int vertexBudget)
        {
            var triangles = new List<int>();
            foreach (var block in blocks)
            {
                var source = Enumerable.Range(0, block.VertexMap.Length).Where(v => block.VertexMap[v] != -1)
                    .ToDictionary(v => (int)block.VertexMap[v], v => v);
                // Block vertex 0 is kept for the batch's marker vertex; the others follow without gaps.
                Assert.Equal(Enumerable.Range(1, source.Count), source.Keys.OrderBy(k => k));
                Assert.True(source.Count < vertexBudget);
                triangles.AddRange(block.IndexMap.Select(i => source[i]));
            }
            return triangles;
        }

        [Fact]
        public void A_mesh_part_is_cut_into_blocks_that_hold_its_triangles()
        {
            // 80 triangles in blocks of 64.
            var rd = QuadRow(40);
            var cooked = Cook(rd);
            Assert.Equal(new[] { 64 * 3, 16 * 3 }, cooked.PartitionDataMap.Select(b => b.IndexMap.Length));
            Assert.Equal(rd.INDICES.Select(i => (int)i), Rebuild(cooked.PartitionDataMap, 64 * 3));

            // A vertex budget of 8 (7 after the marker) holds two separate triangles a block.
            var separate = Enumerable.Range(0, 12).Select(i => (ushort)i).ToArray();
            int blockCount;
            var blocks = BatchingUtils.PartititionVertexIndexData(12, 12, separate, 8, 300, 10, 1, out blockCount);
            Assert.Equal(2, blockCount);
            Assert.Equal(Enumerable.Range(0, 12), Rebuild(blocks, 8));
        }

        [Fact]
        public void A_part_that_needs_too_many_blocks_or_names_a_missing_vertex_gets_none()
        {
            // Four blocks of 64 triangles hold 256 triangles: 128 quads fit, 130 do not.
            Assert.Equal(4, Cook(QuadRow(128)).PartitionDataMap.Count);
            Assert.Null(Cook(QuadRow(130)).PartitionDataMap);

            var broken = QuadRow(2);
            broken.INDICES[5] = 99;
            Assert.Null(Cook(broken).PartitionDataMap);
        }

        [Fact]
        public void A_technique_lays_out_its_vertex_attributes_in_order()
        {
            var tad = new TechniqueAttributeDescriptor
            {
                Count = 3,
                Name = new[] { "Position", "Color", "BatchId" },
                Type = new[] { (uint)VertexAttributes.Position, (uint)VertexAttributes.Color0, (uint)VertexAttributes.InstanceId },
                ValueType = new[] { (uint)VertexAttributeTypes.Float, (uint)VertexAttributeTypes.UByte, (uint)VertexAttributeTypes.Float },
                ArraySize = new uint[] { 3, 4, 1 },
                ValueTypeSize = new uint[] { 4, 1, 4 },
                Index = new uint[3],
            };

            var layout = new BatchingUtils.SafeGlitchVertexDescriptor(BatchingUtils.CreateVertexDescriptorFromTechniqueAttributeDescriptor(tad));
            Assert.Equal(20u, layout.VertexSize);
            Assert.Equal(new uint[] { 0, 12, 16 }, layout.FieldOffsets.Take(3));
            Assert.Equal(2u, layout.FieldAttributesReverseMap[(int)VertexAttributes.InstanceId]);
            // An attribute the technique lacks maps to 255: past the fields, and the value the
            // vehicle batching checks for.
            Assert.Equal((uint)byte.MaxValue, layout.FieldAttributesReverseMap[(int)VertexAttributes.Normal]);

            var sizes = BatchingUtils.CreateBatchedVertexDescriptorFromTechniqueAttributeDescriptor(tad);
            Assert.Equal(new[] { 12, 4, 4 }, sizes.FieldArraySizes.Zip(sizes.FieldTypesSizes, (count, size) => count * size));
        }

        [Fact]
        public void Baked_batching_data_reads_back_as_written_and_old_vertices_convert()
        {
            var parameters = new[]
            {
                new FileData.ParameterFileData { NAME = "Alpha", TYPE = "Float", PARAM_float = 0.5f },
                new FileData.ParameterFileData { NAME = "Tint", TYPE = "Color32", PARAM_Color32 = new Color32(1, 2, 3, 4) },
                new FileData.ParameterFileData { NAME = "World", TYPE = "Matrix4", PARAM_Matrix4 = Matrix4.CreateTranslation(1, 2, 3) },
                new FileData.ParameterFileData { NAME = "Diffuse", TYPE = "Texture2D" },
            };
            var vertices = new[] { new Vertex { Position = new Vector3(1, 2, 3), Texture = new Vector2(0.5f, 1) } };
            // Sprite batches baked before the current vertex layout hold the deprecated one.
            var oldVertices = new[] { new VertexDeprecated { Position = new Vector3(4, 5, 6), PivotXYZ_ScaleW = new Vector4(1, 1, 1, 2), ColorAdd = new Color32(9, 9, 9, 9) } };

            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream, System.Text.Encoding.UTF8, true))
            {
                foreach (var parameter in parameters)
                    writer.Write(parameter);
                writer.Write(new ushort[] { 0, 1, 2 });
                writer.Write(new[] { 7, 8 });
                writer.Write(vertices);
                writer.Write(oldVertices.Length);
                writer.Write(MemoryMarshal.AsBytes(oldVertices.AsSpan()));
            }

            stream.Position = 0;
            using (var reader = new BinaryReader(stream))
            {
                var read = parameters.Select(p => reader.ReadParameter()).ToArray();
                Assert.Equal(0.5f, read[0].PARAM_float);
                Assert.Equal(new Color32(1, 2, 3, 4), read[1].PARAM_Color32);
                Assert.Equal(Matrix4.CreateTranslation(1, 2, 3), read[2].PARAM_Matrix4);
                // No texture is written as the "[NULL]" the loader skips.
                Assert.Equal("[NULL]", read[3].PARAM_Texture2D);
                Assert.Equal(parameters.Select(p => p.NAME + p.TYPE), read.Select(p => p.NAME + p.TYPE));

                Assert.Equal(new ushort[] { 0, 1, 2 }, reader.ReadIndexArray());
                Assert.Equal(new[] { 7, 8 }, reader.ReadIntArray());
                Assert.Equal(vertices, reader.ReadVertexArray());

                var converted = reader.ReadVertexArray<Vertex, VertexDeprecated>().Single();
                Assert.Equal(new Vector3(4, 5, 6), converted.Position);
                Assert.Equal(new Vector4(1, 1, 1, 2), converted.PivotXYZ_ScaleW);
                Assert.Equal(stream.Length, stream.Position);
            }
        }
    }
}
