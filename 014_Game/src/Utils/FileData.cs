using System.IO;
using System.IO.Compression;
namespace Game.Utils
{
    public class FileData
    {
        /// <summary>
        /// Same to the renderer meta data used to compose a Geometry
        /// </summary>
        public struct GeometryFileData
        {
            public int VertexCount;
            public int IndexCount;

            /// <summary>
            /// Outer array holds one byte block per vertex attribute type, not one per vertex.
            /// </summary>
            public byte[][] Vertices;//bytes per type, allow for user do customized compression / quantization if need
            /// <summary>
            /// 16-bit indices limit a geometry to 65536 addressable vertices.
            /// </summary>
            public ushort[] Indices;
        }
        /// <summary>
        /// same to the renderer metadata used to compose a SubMeshRenderParam
        /// </summary>
        public struct ParameterFileData
        {
            /// <summary>
            /// TYPE selects which PARAM field holds the value; the other PARAM fields are left at
            /// their defaults.
            /// </summary>
            public string NAME;
            public string TYPE;

            //value content
            public int PARAM_int;
            public float PARAM_float;

            public Ixtarex.Engine.Vector2 PARAM_Vector2;
            public Ixtarex.Engine.Vector3 PARAM_Vector3;
            public Ixtarex.Engine.Vector4 PARAM_Vector4;
            public Ixtarex.Engine.Color PARAM_Color;
            public Ixtarex.Engine.Color32 PARAM_Color32;
            public Ixtarex.Engine.Matrix4 PARAM_Matrix4;

            /// <summary>
            /// Textures are stored by name, not as pixel data.
            /// </summary>
            public string PARAM_Texture2D;//PPM name
        }

        /// <summary>
        /// Same to the renderer MetaData used to compose a ComponentRender
        /// </summary>
        public struct RenderFileData
        {

            public string MaterialName;
            public string MaterialFile;
            public string MaterialTechnique;
            /// <summary>
            /// One entry per submesh, matching the submesh count.
            /// </summary>
            public string[] TAD;//number of submehs is the same as the number of Tad entries
            /// <summary>
            /// Goemetry File Data are use for static meshes and is layout identically to the game engine source
            /// </summary>
            public GeometryFileData[] GFD;


            /// <summary>
            /// Array for SubMeshRenderParams
            /// </summary>
            public ParameterFileData[] PFD;

        }


    }
}
