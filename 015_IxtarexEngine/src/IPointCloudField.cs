using System.Collections.Generic;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Common interface for point cloud query object
    /// </summary>
    public interface IPointCloudField
    {
        /// <summary>
        /// Gets the collection of positions that have been used to create the triangulation.
        /// </summary>
        IReadOnlyList<Vector3> Positions { get; }

        /// <summary>
        /// Gets the collection of normalized vectors that represents the normals
        /// of the corresponding convex hull triangle.
        /// </summary>
        IReadOnlyList<Vector3> HullNormals { get; }
        /// <summary>
        /// Gets the collection of triangulation cells, represented as a list of indexes to the <see cref="Positions"/>
        /// collection.
        /// </summary>
        IReadOnlyList<TetrahedralMesh.Cell> Cells { get; }

        /// <summary>
        /// A bounding box containing the positions that have been used to create the triangulation.
        /// It's done such that the triangulation will cover the entire box as well.
        /// </summary>
        AxisBox3 BoundingBox { get; }

        /// <summary>
        /// Converts a position to the barycentric coordinates relative to the given cell.
        /// </summary>
        /// <returns>The barycentric coordinates</returns>
        Vector4 ToBarycentrics(int cellIdx, Vector3 position);

        /// <summary>
        /// Searches the tetrahedrons in order of Euclidean distance to @startingCellIdx and returns
        /// the first tetrahedral cell that contains the given position.
        /// </summary>
        /// <returns>the first found cell index</returns>
        int SearchCell(Vector3 position, out Vector4 baryCoords, int startingCellIdx = -1);
    }
}
