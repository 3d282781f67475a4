/*
 * Defines the sprite vertex layout and Frame2D, the mesh of one sprite frame. The atlas
 * constructor turns a trimmed sprite's polygon, given in pixels, into positions normalized to the
 * original image with the pivot at bottom centre. It also turns the polygon into texture
 * coordinates inside an atlas region read from 15-bit fixed-point values. It derives AtlasOffset
 * and the vertex and primitive counts. The second constructor marks a frame that uses a default
 * mesh.
 */
using Ixtarex.Engine;
using System;

namespace Game.Components.Graphics._2D
{
    public struct Vertex
    {
        [VertexPosition]
        public Vector3 Position;
        [VertexTexture(0)]
        public Vector2 Texture;
        [VertexTexture(1)]
        public Vector4 BendPosition;
        [VertexTexture(2)]
        public Vector4 PivotXYZ_ScaleW;

        /// <summary>
        /// Only position and texture are copied; BendPosition and PivotXYZ_ScaleW keep their zero
        /// defaults.
        /// </summary>
        public static explicit operator Vertex(VertexPT v)
        {
            return new Vertex { Position = v.Position, Texture = v.Texture };
        }
    }

    public class Frame2DRect
    {
        public Frame2DRect()
        {
        }
    }

    public class Frame2D
    {
        private String atlas_image;
        private String original_image;

        private VertexPT[] vertexComputed;
        private int indexVertice;
        private int primitiveCount;
        private int vertexCount;
        private int atlas_image_id = -1;
        private int original_image_id = -1;

        public String Atlas_Image
        {
            get
            {
                return atlas_image;
            }
        }
        public int Atlas_Image_Id
        {
            get
            {
                return atlas_image_id;
            }
        }

        public String Original_Image
        {
            get
            {
                return original_image;
            }
        }

        public int Original_Image_Id
        {
            get
            {
                return original_image_id;
            }
        }

        public VertexPT[] VertexComputed
        {
            get
            {
                return vertexComputed;
            }
            set
            {
                vertexComputed = value;
            }
        }

        public int IndexVertice
        {
            get
            {
                return indexVertice;
            }
            set
            {
                indexVertice = value;
            }
        }

        public int PrimitiveCount
        {
            get
            {
                return primitiveCount;
            }
            set
            {
                primitiveCount = value;
            }
        }

        private bool useDefaultMesh = false;

        private static int SHIFT_FACTOR = 15;
        /// <summary>
        /// 1 &lt;&lt; 15 is 32768, so a stored atlas_fp_uv value of 16384 becomes 0.5.
        /// </summary>
        private static float factor = 1.0f / (1 << SHIFT_FACTOR);

        public bool UseDefaultMesh
        {
            get
            {
                return useDefaultMesh;
            }
            set
            {
                useDefaultMesh = value;
            }
        }

        public bool IsAtlased
        {
            get
            {
                return !useDefaultMesh;
            }
        }

        public int VertexCount
        {
            get
            {
                return vertexCount;
            }
            set
            {
                vertexCount = value;
            }
        }

        public float[] AtlasOffset
        {
            get
            {
                return AtlasOffset_internal;
            }
        }

        private float[] AtlasOffset_internal = new float[] { 0, 0, 1, 1 };

        /// <summary>
        /// trim_rect is read as x, y, width and height of the kept pixels within the original
        /// image, and original_size as width and height. Vertices are flat x, y pixel pairs
        /// relative to the trim rectangle, and their count must be even or the pair loop reads past
        /// the end.
        /// </summary>
        public Frame2D(String pOriginal_image, String pAtlas_image, int original_image_id, int atlas_image_id, ref int[] pAtlas_fp_uv, ref int[] pOriginal_size, ref int[] oTrim_rect, ref int[] pVertices)
        {
            original_image = pOriginal_image;
            atlas_image = pAtlas_image;

            int height = oTrim_rect[3];
            int width = oTrim_rect[2];

            this.atlas_image_id = atlas_image_id;
            this.original_image_id = original_image_id;

            Vector3 shiftAlign = new Vector3(0, 0, 0);
            // With original size 100x100 and trim (10, 20, 50, 40): X = 0.1 - 0.5 = -0.4 and Y = 1
            // - 0.6 - 0.5 = -0.1. After shiftPivot adds 0.5 to Y, the image spans -0.5 to 0.5 in X
            // and 0 to 1 in Y, with Y growing upward.
            shiftAlign.X = ((float)oTrim_rect[0] / (float)pOriginal_size[0]) - 0.5f;
            shiftAlign.Y = 1.0f - ((float)(oTrim_rect[1] + height) / (float)pOriginal_size[1]) - 0.5f;


            float[] atlas_fp_uv = new float[] { pAtlas_fp_uv[0] * factor, pAtlas_fp_uv[1] * factor, pAtlas_fp_uv[2] * factor, pAtlas_fp_uv[3] * factor };

            var texHeight = atlas_fp_uv[3];
            var texWidth = atlas_fp_uv[2];

            Vector3 shiftPivot = new Vector3(0, 0.5f, 0);

            // Pixels per UV unit: a trim width of 50 over a UV width of 0.125 gives 400.
            double divX = Math.Round((double)(width / texWidth), 15);
            double divY = Math.Round((double)(height / texHeight), 15);

            // Projects the trim origin back to where the untrimmed image would start in UV and how
            // far it would extend: 0.25 - 10 / 400 = 0.225 and 100 / 400 = 0.25.
            AtlasOffset_internal[0] = atlas_fp_uv[0] - oTrim_rect[0] / (float)divX;
            AtlasOffset_internal[1] = atlas_fp_uv[1] - oTrim_rect[1] / (float)divY;
            AtlasOffset_internal[2] = pOriginal_size[0] / (float)divX;
            AtlasOffset_internal[3] = pOriginal_size[1] / (float)divY;

            // Index count for n/2 points split into n/2 - 2 triangles: 8 ints give 4 points, 2
            // triangles and 6 indices. At least three points are assumed.
            vertexCount = ((pVertices.GetLength(0) / 2) - 2) * 3;
            float[] vertice_position = new float[pVertices.GetLength(0)];

            for (int i = 0; i < pVertices.GetLength(0); i++)
            {
                vertice_position[i] = (float)pVertices[i] / (float)pOriginal_size[0];
                i++;
                // Y is flipped against the trim height, so pixel y 0 in the example maps to 0.4,
                // which becomes 0.8 after the shifts.
                vertice_position[i] = (float)(height - pVertices[i]) / (float)pOriginal_size[1];
            }

            vertexComputed = new VertexPT[pVertices.GetLength(0) / 2];

            // indexVertice doubles as the cursor into the flat array. After the loop it equals the
            // array length and stays readable through IndexVertice.
            indexVertice = 0;
            for (int i = 0; i < vertexComputed.GetLength(0); i++)
            {
                vertexComputed[i].Position = new Vector3(vertice_position[indexVertice], vertice_position[indexVertice + 1], 0) + shiftAlign + shiftPivot;

                // UV is the region start plus the pixel offset over pixels-per-UV: x 50 with start
                // 0.25 gives 0.25 + 50 / 400 = 0.375.
                float posX = (float)(atlas_fp_uv[0] + (float)(pVertices[indexVertice]) / divX);
                float posY = (float)(atlas_fp_uv[1] + (float)(pVertices[indexVertice + 1]) / divY);

                vertexComputed[i].Texture = new Vector2(posX, posY);

                indexVertice += 2;
            }

            primitiveCount = (vertexComputed.GetLength(0) - 2);
        }

        /// <summary>
        /// Leaves vertexComputed null, the counts at zero, atlas_image_id at -1 and AtlasOffset at
        /// {0, 0, 1, 1}; IsAtlased reads false.
        /// </summary>
        public Frame2D(String original_image, int original_image_id)
        {
            UseDefaultMesh = true;
            this.original_image = original_image;
            this.original_image_id = original_image_id;
        }
    }
}
