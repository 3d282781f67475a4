/*
 * Builds a flat grid of lines at height CellPosY as a single line-list mesh part, with two
 * vertices per grid line. Each property setter that changes its value calls UpdateGrid. UpdateGrid
 * uses CreateVertices to rebuild the part and the vertex array only when the line count changes,
 * then rewrites every vertex's position and color and refreshes the bounding box. OnCreate makes
 * the material that the part draws with before it first builds the grid, and OnDestroy disposes
 * that material.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using System.Linq;

namespace Game.Components.Level
{
    public class GridMeshComponent : MeshComponent, IFastAccess
    {
        public enum AnchorType
        {
            TopLeft,
            TopRight,
            Centered,
            BottomLeft,
            BottomRight,
        }

        public int NumCellX
        {
            get { return _cellCountX; }
            set
            {
                if (_cellCountX != value)
                {
                    _cellCountX = value;
                    UpdateGrid();
                }
            }
        }

        public int NumCellZ
        {
            get { return _cellCountZ; }
            set
            {
                if (_cellCountZ != value)
                {
                    _cellCountZ = value;
                    UpdateGrid();
                }
            }
        }

        public AnchorType Anchor
        {
            get { return _anchorType; }
            set
            {
                if (_anchorType != value)
                {
                    _anchorType = value;
                    UpdateGrid();
                }
            }
        }

        public Color32 Color
        {
            get { return _color; }
            set
            {
                // Colors are compared by their packed ARGB value, so assigning an equal color does
                // not rebuild the grid.
                if (_color.ToARGB() != value.ToARGB())
                {
                    _color = value;
                    UpdateGrid();
                }
            }
        }

        public float CellPosY
        {
            get { return _cellPosY; }
            set
            {
                if (_cellPosY != value)
                {
                    _cellPosY = value;
                    UpdateGrid();
                }
            }
        }

        public float CellWidth
        {
            get { return _cellWidth; }
            set
            {
                if (_cellWidth != value)
                {
                    _cellWidth = value;
                    UpdateGrid();
                }
            }
        }

        public float CellDepth
        {
            get { return _cellDepth; }
            set
            {
                if (_cellDepth != value)
                {
                    _cellDepth = value;
                    UpdateGrid();
                }
            }
        }

        private int CellCount => NumCellX * NumCellZ;

        private int _cellCountX = 2;
        private int _cellCountZ = 3;

        private float _cellWidth = 0.5f;
        private float _cellDepth = 0.5f;

        private float _cellPosY = 0.0003f;

        private Color32 _color = new Color32(0, 255, 0, 255);

        private AnchorType _anchorType = AnchorType.TopLeft;

        /// <summary>
        /// The attributes mark which field supplies the position and which the color in the vertex
        /// layout.
        /// </summary>
        public struct Vertex
        {
            [VertexPosition]
            public Vector3 Position;
            [VertexColor]
            public Color32 Color;
        }

        private BasicMaterial frontMaterial;

        private Vertex[] vertices;

        public GridMeshComponent() : base()
        {
        }

        protected override void OnDestroy()
        {
            frontMaterial?.Dispose();
            base.OnDestroy();
        }

        protected override void OnCreate()
        {
            frontMaterial = new BasicMaterial(MaterialStates.Alpha)
            {
                CancelExposure = true
            };
            // Clearing the array makes CreateVertices rebuild the part, so the part is created
            // with the material made just above.
            vertices = null;
            UpdateGrid();
        }

        private void CreateVertices()
        {
            // One line per column boundary plus one per row boundary; the defaults of 2 by 3 cells
            // give 3 + 4 = 7 lines and 14 vertices.
            int totalLines = NumCellX + 1 + (NumCellZ + 1);

            int vertexCount = totalLines * 2;
            // The part is rebuilt only when the vertex count differs, so going from 2x3 to 3x2
            // reuses both the part and the array.
            if (vertices == null || vertexCount != vertices.Length)
            {
                // Removing the old parts keeps exactly one part, which UpdateGrid reaches as
                // Parts.ElementAt(0).
                ClearParts();
                var lines = AddPart<Vertex>(PrimitiveType.LineList, vertexCount, 0, frontMaterial);
                lines.PrimitiveCount = totalLines;

                vertices = new Vertex[vertexCount];
            }
        }

        private void UpdateGrid()
        {
            CreateVertices();

            // Despite the names, these hold the full extent of the grid: 2 cells at 0.5 give 1.0.
            float halfWidth = NumCellX * CellWidth;
            float halfDepth = NumCellZ * CellDepth;

            float startX, startZ;
            // The anchor chooses which corner of the grid sits at the origin, and the default
            // branch (Centered) shifts by half the extent. With TopLeft and the defaults, the grid
            // spans x 0..1 and z -1.5..0.
            switch (Anchor)
            {
                case AnchorType.BottomRight:
                    startX = -halfWidth;
                    startZ = 0;
                    break;
                case AnchorType.TopRight:
                    startX = 0;
                    startZ = 0;
                    break;
                case AnchorType.BottomLeft:
                    startX = -halfWidth;
                    startZ = -halfDepth;
                    break;
                case AnchorType.TopLeft:
                    startX = 0;
                    startZ = -halfDepth;
                    break;
                default:
                    startX = -halfWidth / 2;
                    startZ = -halfDepth / 2;
                    break;
            }
            float endX = startX + halfWidth;
            float endZ = startZ + halfDepth;

            int vertexIndex = 0;
            // The inclusive bound draws NumCellX + 1 lines at constant x, each running from startZ
            // to endZ.
            for (var i = 0; i <= NumCellX; ++i)
            {
                float x = startX + i * CellWidth;
                
                vertices[vertexIndex].Position = new Vector3(x, CellPosY, startZ);
                vertices[vertexIndex].Color = Color;
                ++vertexIndex;
                vertices[vertexIndex].Position = new Vector3(x, CellPosY, endZ);
                vertices[vertexIndex].Color = Color;
                ++vertexIndex;
            }
            // vertexIndex carries on from the first loop, so together the two loops fill exactly
            // the vertexCount slots sized in CreateVertices.
            for (int j = 0; j <= NumCellZ; ++j)
            {
                float z = (float)startZ + j * CellDepth;

                vertices[vertexIndex].Position = new Vector3(startX, CellPosY, z);
                vertices[vertexIndex].Color = Color;
                ++vertexIndex;
                vertices[vertexIndex].Position = new Vector3(endX, CellPosY, z);
                vertices[vertexIndex].Color = Color;
                ++vertexIndex;
            }

            // The whole array is pushed to the single part on every update, even when only the
            // color changed.
            Parts.ElementAt(0).SetVertices(vertices);

            // Size, anchor or height may have moved the grid, so the bounds are recomputed after
            // the vertices are set.
            UpdateBoundingBox();
        }
    }
}
