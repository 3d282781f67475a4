using System.Collections.Generic;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Cell fields index into Points. N0 to N3 hold neighbouring cell indices.
    /// </summary>
    public struct TetrahedralMeshData
    {
        /// <summary>
        /// A cell represents an index to a vertex in the point list.
        /// The indices are sorted in ascending order, such that P3 has always
        /// the higher value.
        /// </summary>
        public struct CellData
        {
            /// <summary>
            /// P0 to P3 are kept in ascending order, so P3 is always the largest index.
            /// </summary>
            public int P0;
            public int P1;
            public int P2;
            public int P3;

            public int N0;
            public int N1;
            public int N2;
            public int N3;
        }

        public List<Vector3> Points;
        public List<Vector3> HullNormals;
        public List<CellData> Tetrahedrons;
        public List<CellData> OuterCells;
    }
}
