/*
 * Wraps a TetrahedralMesh as a point cloud field: the mesh supplies the positions, hull normals
 * and cells, and a bounding box is computed from its points when Init runs. A field is built from
 * a given mesh, from a binary reader through TetrahedralMesh.FromBinaryReader, or by
 * CreateDefault, which bakes a mesh from box corners. Barycentric conversion and cell search are
 * passed straight to the mesh.
 */
using System.Collections.Generic;

namespace Ixtarex.Engine
{
    public class PointCloudField : IPointCloudField
    {
        /// <summary>
        /// The only store of field data; the private properties below read through to it rather
        /// than keeping their own lists.
        /// </summary>
        private TetrahedralMesh tetrahedralMesh; // for lower memory consumption
        /// <summary>
        /// Set only in Init from the mesh points, so it reflects the points as they were at that
        /// call.
        /// </summary>
        private AxisBox3 boundingBox;

        /// <inheritdoc cref="IPointCloudField.Positions"/>
        private IReadOnlyList<Vector3> positions => tetrahedralMesh.Points;

        /// <inheritdoc cref="IPointCloudField.HullNormals"/>
        private IReadOnlyList<Vector3> hullNormals => tetrahedralMesh.HullNormals;

        /// <inheritdoc cref="IPointCloudField.Cells"/>
        private IReadOnlyList<TetrahedralMesh.Cell> cells => tetrahedralMesh.Cells;

        //---------------------------------------------------------------

        private PointCloudField()
        {
        }

        //---------------------------------------------------------------

        public PointCloudField(TetrahedralMesh mesh)
        {
            // Init stores the mesh and computes its bounding box in one step.
            Init(mesh);
        }

        //---------------------------------------------------------------

        /// <summary>
        /// Create default point cloud field, built from the corners of a unit box centered at the origin (0, 0, 0).
        /// </summary>
        /// <returns>Default point cloud field.</returns>
        public static PointCloudField CreateDefault()
        {
            // The corner points of a size-1 box centred on the origin are the input to the baker.
            var points = AxisBox3.FromPointSize(Vector3.Zero, 1).Points;
            var baker = new TetrahedralMeshBaker(points);
            // The baked data becomes a mesh, which then goes through the normal constructor and
            // Init.
            return new PointCloudField(TetrahedralMesh.FromData(baker.Bake()));
        }

        //---------------------------------------------------------------

        public void Init(TetrahedralMesh mesh)
        {
            tetrahedralMesh = mesh;
            // With no points, FromPoints is skipped and the box is AxisBox3.Empty.
            boundingBox = (mesh.Points.Count > 0)
                ? AxisBox3.FromPoints(mesh.Points)
                : AxisBox3.Empty;
        }

        //---------------------------------------------------------------

        public static PointCloudField Read(System.IO.BinaryReader reader)
        {
            // The reader must sit at the start of the mesh data;
            // PointCloudFieldComponent.ReadDataFile keeps reading extra elements from the same
            // reader after this call.
            return new PointCloudField(TetrahedralMesh.FromBinaryReader(reader));
        }

        /// <inheritdoc cref="IPointCloudField.Positions"/>
        public IReadOnlyList<Vector3> Positions => positions;

        /// <inheritdoc cref="IPointCloudField.HullNormals"/>
        public IReadOnlyList<Vector3> HullNormals => hullNormals;

        /// <inheritdoc cref="IPointCloudField.Cells"/>
        public IReadOnlyList<TetrahedralMesh.Cell> Cells => cells;

        /// <inheritdoc cref="IPointCloudField.BoundingBox"/>
        public AxisBox3 BoundingBox => boundingBox;

        /// <inheritdoc cref="IPointCloudField.ToBarycentrics(int, Vector3)"/>
        public Vector4 ToBarycentrics(int cellIdx, Vector3 position) =>
            tetrahedralMesh.Cells[cellIdx].ToBarycentrics(position, tetrahedralMesh);

        /// <inheritdoc cref="IPointCloudField.SearchCell(Vector3, out Vector4, int)"/>
        public int SearchCell(Vector3 position, out Vector4 baryCoords, int startingCellIdx = -1) =>
            tetrahedralMesh.SearchCell(position, out baryCoords, startingCellIdx);
    }
}
