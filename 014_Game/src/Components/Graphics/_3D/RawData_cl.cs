using System;
using System.Collections.Generic;
using Ixtarex.Engine;
using Portal.Common;


namespace Game.Components.Graphics._3D
{
    public class RawData_cl
    {
        //////////////////
        // MESH COMPONENT
        //////////////////

        // MATERIAL used by the Mesh Component
        public Material MATERIAL;

        //////////////////
        // MESH PART / IGLVertexRecord
        /////////////////

        // GVD used by the Mesh Part
        public GlitchVertexDescriptor GVD;

        // Packed Vertices        
        public byte[][] VERTICES = null;

        // Indices
        public ushort[] INDICES = null;


        /////////////////
        // HELPER PROPERTY
        ////////////////

        // Cached Vertex Count
        public int VertexCount = 0;

        // Chached Index Count
        public int IndexCount = 0;

        // Dispose the materials and release the array
        public static void DestroyRawDataArray(ref RawData_cl[] RawDataArray)
        {
            // A null array is accepted and left as is.
            if (RawDataArray == null)
            {
                return;
            }

            for (int i = 0; i < RawDataArray.Length; ++i)
            {
                RawData_cl rd = RawDataArray[i];
                // Null entries are skipped, so a partly filled array can be destroyed without
                // failing.
                if (rd != null)
                {
                    // Each entry's material is disposed before the array is dropped, so every
                    // non-null entry must hold a material.
                    rd.MATERIAL.Dispose();
                    rd.MATERIAL = null;
                }
            }
            // Only the local reference is cleared here; the caller's variable goes null because
            // the array is passed by ref.
            RawDataArray = null;
        }

        /// <summary>
        /// One entry per part of the mesh, laid out for the part's material switched to its
        /// technique named with appendTech added; null for a part whose material has no such
        /// technique.
        /// </summary>
        public static void CreateRawDataArrayFromMesh(MeshComponent mc, ref RawData_cl[] RawDataArray, string appendTech)
        {
            RawDataArray = new RawData_cl[mc.PartCount];
            for (int i = 0; i < RawDataArray.Length; ++i)
            {
                MeshPart part = mc.GetPart(i);
                Material material = part.Material;
                if (material == null)
                {
                    continue;
                }

                string technique = material.CurrentTechnique + appendTech;
                if (material.GetTechniqueId(technique) < 0)
                {
                    continue;
                }

                Material clone = material.Clone(true);
                clone.CurrentTechnique = technique;
                RawDataArray[i] = CreateFromMeshPart(part, clone);
            }
        }

        /// <summary>
        /// The part's vertices, one stream per field of the material technique's layout and
        /// converted to that field's type, and its indices. A field the part has no data for
        /// keeps a null stream.
        /// </summary>
        public static RawData_cl CreateFromMeshPart(MeshPart part, Material material)
        {
            GlitchVertexDescriptor gvd = BatchingUtils.CreateVertexDescriptorFromTechniqueAttributeDescriptor(material.GetCurrentTechniqueAttributeDescriptor());
            var target = new BatchingUtils.SafeGlitchVertexDescriptor(gvd);
            var source = new BatchingUtils.SafeGlitchVertexDescriptor(part.GlitchVertexDescriptor);

            RawData_cl rd = new RawData_cl();
            rd.MATERIAL = material;
            rd.GVD = gvd;
            rd.VertexCount = part.VertexCount;
            rd.VERTICES = new byte[target.FieldCount][];

            for (int k = 0; k < target.FieldCount; ++k)
            {
                var attribute = (VertexAttributes)target.FieldAttributes[k];
                if (!part.HasAttribute(attribute))
                {
                    continue;
                }

                byte[] vertices;
                int vertexCount;
                int vertexSize;
                part.GetVertices(attribute, out vertices, out vertexCount, out vertexSize);

                int typeSize = (int)target.FieldTypesSizes[k];
                int arraySize = (int)target.FieldArraySizes[k];
                uint sourceField = source.FieldAttributesReverseMap[(int)attribute];
                if (vertexSize == typeSize * arraySize || sourceField >= source.FieldCount)
                {
                    rd.VERTICES[k] = vertices;
                    continue;
                }

                var converted = new byte[typeSize * arraySize * vertexCount];
                Game.Utils.ByteArrayUtils.ConvertStream(converted, 0, (VertexAttributeTypes)target.FieldTypes[k], typeSize, arraySize,
                    vertices, (VertexAttributeTypes)source.FieldTypes[sourceField], (int)source.FieldTypesSizes[sourceField], (int)source.FieldArraySizes[sourceField], vertexCount);
                rd.VERTICES[k] = converted;
            }

            rd.INDICES = part.GetIndices<ushort>();
            rd.IndexCount = rd.INDICES.Length;
            return rd;
        }
    }

    public class SafeRawData_cl
    {
        /// <summary>
        /// The mesh component is not read yet; every call yields an empty object with default
        /// fields.
        /// </summary>
        public static void CreateFromMesh(MeshComponent mc, ref SafeRawData_cl srd)
        {
            srd = new SafeRawData_cl();
        }

        /// <summary>
        /// Builds one entry per mesh component, in the same order, so index i of the result matches
        /// index i of the input.
        /// </summary>
        public static void CreateFromMesh(MeshComponent[] mca, ref SafeRawData_cl[] srda)
        {
            srda = new SafeRawData_cl[mca.Length];
            for (int i = 0; i < mca.Length; ++i)
            {
                CreateFromMesh(mca[i], ref srda[i]);
            }
        }



        //////////////////
        // MESH COMPONENT
        //////////////////

        // MATERIAL used by the Mesh Component
        public Material MATERIAL;



        //////////////////
        // MESH PART / IGLVertexRecord
        /////////////////

        // GVD used by the Mesh Part
        public BatchingUtils.SafeGlitchVertexDescriptor SGVD;

        // Packed Vertices        
        public byte[][] VERTICES = null;

        // Indices
        public ushort[] INDICES = null;

        // Primitive Type
        public PrimitiveType PT;




        /////////////////
        // HELPER PROPERTY
        ////////////////

        // Cached Vertex Count
        public int VertexCount = 0;

        // Chached Index Count
        public int IndexCount = 0;

        // Cached Primitive Count
        public int PrimitiveCount = 0;
    }

    /// <summary>
    /// Per-partition lookup tables produced by partitioning a mesh's vertices and indices.
    /// </summary>
    public class VertexIndexMap_cl
    {
        // Vertex Map
        public short[] VertexMap;

        // Index Map
        public ushort[] IndexMap;
    }

    public class ReferenceData_cl
    {
        // Reference Data
        public List<VertexIndexMap_cl> BlockDataList = null;
    }
}
