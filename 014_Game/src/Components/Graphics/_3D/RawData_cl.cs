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
