/*
 * Turns a registered UnitBatchingComponent into render data under UnitBatchingGameObject.
 * CreateBatchData builds the unit's node with Batcheable and Unbatcheable children, then sorts
 * each mesh part into either a batch keyed by material and layer or a standalone copy. Only after
 * every mesh is sorted does it call CreateBatchParts per batch, which groups the sources within
 * the per-batch limits. CreateBatchPart then merges each group into one triangle-list part. Each
 * material made by GenerateMaterial ends up held by the batch or copy data that uses it, or is
 * disposed, and draw-call and triangle counts accumulate on both the component and the manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;

namespace Game.Components.Graphics._3D
{
    public partial class UnitBatchingManager
    {
        /// <summary>
        /// Builds the unit of a registered component from the meshes it collects. Each part gets
        /// the material the component makes from its own; parts with an excluded material are
        /// left out. A part whose new material has a "_Batched" technique joins the batch of the
        /// same material and layer: one mesh whose parts each merge up to MAX_INSTANCES_PER_BATCH
        /// source parts, every vertex carrying the slot of its source's matrix in
        /// ObjectInstanceWorld. Any other part is copied to a node of its own that follows the
        /// source. The counts before and after are kept on the component and added to the totals.
        /// </summary>
        private void CreateBatchData(UnitBatchingComponent ubc)
        {
            // The entry for this RegistrationId must already exist in UnitDataList.
            UnitData_cl unitData = this.UnitDataList[ubc.RegistrationId];

            // The node is named like "TypeName[3]". CanSave false keeps the generated nodes out of
            // saved data, and visibility follows ubc.Visible.
            unitData.UnitGameObject = this.UnitBatchingGameObject.AddGameObject(null, ubc.GetTypeName() + "[" + ubc.RegistrationId + "]");
            unitData.UnitGameObject.CanSave = false;
            unitData.UnitGameObject.Enabled = ubc.Visible;
            unitData.BatcheableGameObject = unitData.UnitGameObject.AddGameObject(null, "Batcheable");
            unitData.UnbatcheableGameObject = unitData.UnitGameObject.AddGameObject(null, "Unbatcheable");

            // Without a MeshComponentManager, the unit's nodes are still created but receive no
            // parts.
            MeshComponent[] meshComponents = MeshComponentManager.GetInstance()?.GetMeshComponentArray(ubc) ?? Array.Empty<MeshComponent>();

            foreach (MeshComponent mc in meshComponents)
            {
                if (mc == null || mc.Destroyed)
                {
                    continue;
                }

                // A mesh under a hidden object is only batched by components that ask for it.
                bool visible = mc.GameObject.Active;
                if (!visible && !ubc.ProcessHiddenMesh())
                {
                    continue;
                }

                // A hidden mesh batched on request is still left out of VisibleMeshComponentList.
                if (visible)
                {
                    unitData.VisibleMeshComponentList.Add(mc);
                }

                for (int partId = 0, partCount = mc.PartCount; partId < partCount; ++partId)
                {
                    MeshPart part = mc.GetPart(partId);
                    Material source = part.Material;
                    // A part without a material, or with an excluded one, is counted neither
                    // before nor after batching.
                    if (source == null || ubc.IsMaterialExcluded(source))
                    {
                        continue;
                    }

                    // Before batching, each kept part counts as one draw call.
                    ubc.BeforeBatchingNumDrawCalls++;
                    ubc.BeforeBatchingNumTriangles += part.PrimitiveCount;

                    Material material = ubc.GenerateMaterial(source);
                    int layer = ubc.GetMaterialLayer(source);
                    // For example, the technique "Opaque" is batched only if the material also has
                    // "Opaque_Batched"; a negative id means it is absent.
                    string batchedTechnique = material.CurrentTechnique + "_Batched";

                    if (part.PrimitiveType.IsTriangle() && material.GetTechniqueId(batchedTechnique) >= 0)
                    {
                        material.CurrentTechnique = batchedTechnique;
                        // The key mixes material hash and layer, with overflow wrapping: hash 2
                        // and layer 1 give 2 × 397 = 794, and 794 XOR 1 = 795.
                        ulong key = unchecked(Material.GetMaterialHashCode(material.Handle) * 397UL ^ (ulong)(uint)layer);

                        UnitData_cl.BatcheableData_cl batcheableData;
                        if (!unitData.BatcheableDataDictionary.TryGetValue(key, out batcheableData))
                        {
                            // The first material seen for a key is kept by the batch and becomes
                            // the template for its batch parts.
                            batcheableData = new UnitData_cl.BatcheableData_cl() { MATERIAL = material, LAYER = layer };
                            unitData.BatcheableDataDictionary[key] = batcheableData;
                        }
                        else
                        {
                            // Later parts with the same key reuse the batch's material, so the
                            // freshly generated one is disposed here.
                            material.Dispose();
                        }

                        // The bracketed source names are joined later to name the batch node, for
                        // example "[Rock][Grass]".
                        batcheableData.MaterialNameSet.Add("[" + source.Name + "]");
                        batcheableData.MeshComponentAndPartIdList.Add(new UnitData_cl.MeshComponentAndPartId(mc, partId));
                    }
                    else
                    {
                        // A standalone copy counts at once as one draw call with its own
                        // triangles.
                        unitData.UnbatcheableDataList.Add(CreateUnbatcheableData(unitData, mc, partId, material, layer));
                        ubc.AfterBatchingNumDrawCalls++;
                        ubc.AfterBatchingNumTriangles += part.PrimitiveCount;
                    }
                }
            }

            // Batches are built only after every mesh is sorted, so each batch sees all of its
            // sources.
            foreach (UnitData_cl.BatcheableData_cl batcheableData in unitData.BatcheableDataDictionary.Values)
            {
                CreateBatchParts(unitData, batcheableData);
                // Each batch part is one draw call, and its triangles are summed over the batch
                // mesh's parts.
                ubc.AfterBatchingNumDrawCalls += batcheableData.BatchPartArray.Length;
                ubc.AfterBatchingNumTriangles += batcheableData.MC.Parts.Sum(p => p.PrimitiveCount);
            }

            // The manager totals add up over every component processed and are not reset here.
            this.BeforeBatchingNumDrawCalls += ubc.BeforeBatchingNumDrawCalls;
            this.AfterBatchingNumDrawCalls += ubc.AfterBatchingNumDrawCalls;
            this.BeforeBatchingNumTriangles += ubc.BeforeBatchingNumTriangles;
            this.AfterBatchingNumTriangles += ubc.AfterBatchingNumTriangles;
            // The text reads, for example, "NumDrawCalls: 12 | NumTriangles: 3400".
            this.BeforeBatchingDataInfoInternal = "NumDrawCalls: " + this.BeforeBatchingNumDrawCalls + " | NumTriangles: " + this.BeforeBatchingNumTriangles;
            this.AfterBatchingDataInfoInternal = "NumDrawCalls: " + this.AfterBatchingNumDrawCalls + " | NumTriangles: " + this.AfterBatchingNumTriangles;
            ubc.BeforeBatchingDataInfoInternal = "NumDrawCalls: " + ubc.BeforeBatchingNumDrawCalls + " | NumTriangles: " + ubc.BeforeBatchingNumTriangles;
            ubc.AfterBatchingDataInfoInternal = "NumDrawCalls: " + ubc.AfterBatchingNumDrawCalls + " | NumTriangles: " + ubc.AfterBatchingNumTriangles;
        }

        private UnitData_cl.UnbatcheableData_cl CreateUnbatcheableData(UnitData_cl unitData, MeshComponent mc, int partId, Material material, int layer)
        {
            MeshPart part = mc.GetPart(partId);

            GameObject node = unitData.UnbatcheableGameObject.AddGameObject(null, material.Name);
            node.CanSave = false;
            // The transform is copied once, at creation time.
            node.WorldTransform = mc.GameObject.WorldTransform;

            MeshComponent copy = node.AddComponent<MeshComponent>();
            copy.CanSave = false;
            copy.RenderingLayer = layer;

            byte[] vertices;
            int vertexCount;
            int vertexSize;
            // Only the raw vertex bytes are used; the count and stride come from the part below.
            part.GetVertices(out vertices, out vertexCount, out vertexSize);

            // The copy keeps the source's primitive type, vertex descriptor and counts, but
            // renders with the generated material, which the returned data holds.
            MeshPart copyPart = copy.AddPart(part.PrimitiveType, part.GlitchVertexDescriptor, part.VertexCount, part.IndexCount, material);
            copyPart.SetVertices(vertices);
            copyPart.SetIndices(part.GetIndices<ushort>());
            copyPart.PrimitiveCount = part.PrimitiveCount;

            // MeshComponentAndPartId ties the copy back to its source part.
            return new UnitData_cl.UnbatcheableData_cl()
            {
                MATERIAL = material,
                LAYER = layer,
                MeshComponentAndPartId = new UnitData_cl.MeshComponentAndPartId(mc, partId),
                NODE = node,
                MC = copy,
            };
        }

        /// <summary>
        /// Splits the parts of a batch into mesh parts of at most MAX_INSTANCES_PER_BATCH sources,
        /// MAX_VERTEX_PER_BATCH vertices and MAX_INDEX_PER_BATCH indices, in order.
        /// </summary>
        private void CreateBatchParts(UnitData_cl unitData, UnitData_cl.BatcheableData_cl batcheableData)
        {
            // The node is named by joining the bracketed material names of the batch.
            GameObject go = unitData.BatcheableGameObject.AddGameObject(null, string.Concat(batcheableData.MaterialNameSet));
            go.CanSave = false;
            batcheableData.MC = go.AddComponent<MeshComponent>();
            batcheableData.MC.CanSave = false;
            batcheableData.MC.RenderingLayer = batcheableData.LAYER;

            var groups = new List<List<UnitData_cl.MeshComponentAndPartId>>();
            var group = new List<UnitData_cl.MeshComponentAndPartId>();
            int groupVertices = 0;
            int groupIndices = 0;

            foreach (var source in batcheableData.MeshComponentAndPartIdList)
            {
                MeshPart part = source.MC.GetPart(source.ID);
                int indexCount = part.PrimitiveCount * 3;
                // A group is closed before adding a source that would exceed any limit. The Count
                // > 0 test lets a single oversized part still form its own group instead of
                // leaving an empty one. For example, with a 65535-vertex limit, parts of 40000 and
                // 30000 vertices go to two groups.
                if (group.Count > 0 && (group.Count == MAX_INSTANCES_PER_BATCH
                    || groupVertices + part.VertexCount > MAX_VERTEX_PER_BATCH
                    || groupIndices + indexCount > MAX_INDEX_PER_BATCH))
                {
                    groups.Add(group);
                    group = new List<UnitData_cl.MeshComponentAndPartId>();
                    groupVertices = 0;
                    groupIndices = 0;
                }
                group.Add(source);
                groupVertices += part.VertexCount;
                groupIndices += indexCount;
            }
            // The last, still-open group is kept as well.
            if (group.Count > 0)
            {
                groups.Add(group);
            }

            // One batch part per group, in source order.
            batcheableData.BatchPartArray = groups.Select(g => CreateBatchPart(batcheableData, g)).ToArray();
        }

        private UnitData_cl.BatcheableData_cl.BatchPart_cl CreateBatchPart(UnitData_cl.BatcheableData_cl batcheableData, List<UnitData_cl.MeshComponentAndPartId> sources)
        {
            // Each batch part gets its own clone of the batch material, held in
            // BatchPart_cl.MATERIAL.
            Material material = batcheableData.MATERIAL.Clone(true);
            // Every source is converted to this one layout built from the technique's attributes,
            // so the merged vertices share a stride.
            GlitchVertexDescriptor gvd = BatchingUtils.CreateVertexDescriptorFromTechniqueAttributeDescriptor(material.GetCurrentTechniqueAttributeDescriptor());
            var layout = new BatchingUtils.SafeGlitchVertexDescriptor(gvd);

            // RawData_cl.CreateFromMeshPart builds, per source, its vertex data as per-field
            // arrays (rd.VERTICES[field]) for this material, plus its indices.
            var rawData = sources.Select(s => RawData_cl.CreateFromMeshPart(s.MC.GetPart(s.ID), material)).ToArray();
            int vertexTotal = rawData.Sum(r => r.VertexCount);
            // Triangle-list index counts: a source with 10 triangles contributes 30 indices.
            int indexTotal = sources.Sum(s => s.MC.GetPart(s.ID).PrimitiveCount * 3);

            var vertices = new byte[vertexTotal * layout.VertexSize];
            var indices = new ushort[indexTotal];
            // The position of the InstanceId field in the layout; that field is filled with
            // generated values, not source data.
            uint instanceField = layout.FieldAttributesReverseMap[(int)VertexAttributes.InstanceId];
            int vertexBase = 0;
            int indexBase = 0;

            for (int instance = 0; instance < rawData.Length; ++instance)
            {
                RawData_cl rd = rawData[instance];
                for (int field = 0; field < layout.FieldCount; ++field)
                {
                    int elementSize = (int)(layout.FieldTypesSizes[field] * layout.FieldArraySizes[field]);
                    // Every vertex of source n gets the float n in its InstanceId field, for
                    // example 2.0f for the third source. This matches that source's slot in
                    // MatrixArray.
                    byte[] stream = (field == instanceField) ? BitConverter.GetBytes((float)instance) : rd.VERTICES[field];
                    // A field the source lacks stays zero in the merged vertices.
                    if (stream == null)
                    {
                        continue;
                    }

                    for (int v = 0; v < rd.VertexCount; ++v)
                    {
                        // The instance value is always copied from the start of its 4-byte array.
                        int from = (field == instanceField) ? 0 : v * elementSize;
                        // Vertices are interleaved: with VertexSize 32, field offset 12,
                        // vertexBase 100 and v 2, the target is 102 × 32 + 12 = 3276.
                        int to = (vertexBase + v) * (int)layout.VertexSize + (int)layout.FieldOffsets[field];
                        // The copy is trimmed when the stream is shorter than the element, so the
                        // instance field copies at most 4 bytes.
                        Buffer.BlockCopy(stream, from, vertices, to, Math.Min(elementSize, stream.Length - from));
                    }
                }

                int partIndexCount = sources[instance].MC.GetPart(sources[instance].ID).PrimitiveCount * 3;
                // Copying stops at the source's index count; any slot left unfilled stays 0.
                for (int i = 0; i < partIndexCount && i < rd.INDICES.Length; ++i)
                {
                    // Indices are shifted past the vertices of earlier sources in the group.
                    indices[indexBase + i] = (ushort)(rd.INDICES[i] + vertexBase);
                }
                vertexBase += rd.VertexCount;
                indexBase += partIndexCount;
            }

            // Only triangle parts reach a batch, so the merged part is always a triangle list of
            // indexTotal / 3 triangles.
            MeshPart batchPart = batcheableData.MC.AddPart(PrimitiveType.TriangleList, gvd, vertexTotal, indexTotal, material);
            batchPart.SetVertices(vertices);
            batchPart.SetIndices(indices);
            batchPart.PrimitiveCount = indexTotal / 3;

            // Matrices are read once, here, in the same order as the instance values written into
            // the vertices; OriginalMC keeps that order too.
            return new UnitData_cl.BatcheableData_cl.BatchPart_cl()
            {
                MATERIAL = material,
                MatrixArray = sources.Select(s => s.MC.GameObject.GetWorldTransformMatrix()).ToArray(),
                OriginalMC = sources.Select(s => s.MC).ToArray(),
            };
        }
    }
}
