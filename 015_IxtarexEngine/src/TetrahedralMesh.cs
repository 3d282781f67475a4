/*
 * Locates positions in a baked cell mesh made of point positions, hull normals for some of those
 * points, and cells that are either tetrahedra or open outer cells built on hull triangles. A mesh
 * is built either from a binary stream or from TetrahedralMeshData. Each cell computes its cached
 * geometry from the mesh's points and normals while it is being constructed, so both lists are
 * filled before any cell. SearchCell walks from cell to cell through the stored neighbor indices,
 * letting each cell's ToBarycentrics choose the next step.
 */
using System.Collections.Generic;
using System.IO;

namespace Ixtarex.Engine
{
	public class TetrahedralMesh
	{
		private List<Vector3> points;
		private List<Vector3> hullNormals;

		public IReadOnlyList<Vector3> Points => points;
		public IReadOnlyList<Vector3> HullNormals => hullNormals;

		/// <summary>
		/// Cells below this index are Tetrahedron instances and the rest are OuterCell instances,
		/// because both factory methods fill the list in that order.
		/// </summary>
		public int InnerTetrahedronCount { get; private set; }

		private List<Cell> cells;
		public IReadOnlyList<Cell> Cells => cells;

		public Vector4 ToBarycentrics(int cellIdx, Vector3 position) => cells[cellIdx].ToBarycentrics(position, this);

		/// <summary>
		/// Moves to the neighbor across the face opposite the most negative coordinate. It stops
		/// when all four coordinates are non-negative, when a step would return to the previous
		/// cell, or after Cells.Count steps. Ties go to the later coordinate: for (0.5, -0.2, -0.2,
		/// 0.9), neither X nor Y is strictly smallest and Z &lt; W holds, so the walk follows N2.
		/// </summary>
		public int SearchCell(Vector3 position, out Vector4 baryCoords, int startingCellIdx = -1)
		{
			baryCoords = Vector4.Zero;

			if (cells.Count == 0)
				return -1;

			int cellIdx = startingCellIdx >= 0 && startingCellIdx < cells.Count ? startingCellIdx : 0;

			int prevCellIdx = -1;
			for (int i = 0, c = cells.Count; i < c; i++)
			{
				baryCoords = cells[cellIdx].ToBarycentrics(position, this);
				if (baryCoords.X >= 0 && baryCoords.Y >= 0 && baryCoords.Z >= 0 && baryCoords.W >= 0)
					break;

				Cell cell = cells[cellIdx];
				int nextCellIdx;
				if (baryCoords.X < baryCoords.Y && baryCoords.X < baryCoords.Z && baryCoords.X < baryCoords.W)
					nextCellIdx = cell.N0;
				else if (baryCoords.Y < baryCoords.Z && baryCoords.Y < baryCoords.W)
					nextCellIdx = cell.N1;
				else if (baryCoords.Z < baryCoords.W)
					nextCellIdx = cell.N2;
				else
					nextCellIdx = cell.N3;

				// Stepping straight back means the walk is bouncing between two cells, so it stops
				// at the current one.
				if (nextCellIdx == prevCellIdx)
					break;

				prevCellIdx = cellIdx;
				cellIdx = nextCellIdx;
			}

			return cellIdx;
		}

		private TetrahedralMesh() { }

		/// <summary>
		/// The stream holds an int32 point count and float triples, an int32 normal count and float
		/// triples, the int32 inner count, the int32 total cell count, then eight int32s per cell
		/// with tetrahedra first.
		/// </summary>
		public static TetrahedralMesh FromBinaryReader(BinaryReader reader)
		{
			TetrahedralMesh result = new TetrahedralMesh();

			int points_count = reader.ReadInt32();
			result.points = new List<Vector3>(points_count);
			for (int idx = 0; idx < points_count; idx++)
			{
				float x = reader.ReadSingle();
				float y = reader.ReadSingle();
				float z = reader.ReadSingle();
				result.points.Add(new Vector3(x, y, z));
			}

			int hullNormals_count = reader.ReadInt32();
			result.hullNormals = new List<Vector3>(hullNormals_count);
			for (int idx = 0; idx < hullNormals_count; idx++)
			{
				float x = reader.ReadSingle();
				float y = reader.ReadSingle();
				float z = reader.ReadSingle();
				result.hullNormals.Add(new Vector3(x, y, z));
			}

			result.InnerTetrahedronCount = reader.ReadInt32();

			int cells_count = reader.ReadInt32();
			result.cells = new List<Cell>(cells_count);
			for (int idx = 0; idx < result.InnerTetrahedronCount; idx++)
				result.cells.Add(new Tetrahedron(reader, result));
			for (int idx = result.InnerTetrahedronCount; idx < cells_count; idx++)
				result.cells.Add(new OuterCell(reader, result));

			return result;
		}

		/// <summary>
		/// The point and normal lists are assigned by reference rather than copied into new lists.
		/// </summary>
		public static TetrahedralMesh FromData(TetrahedralMeshData data)
		{
			TetrahedralMesh result = new TetrahedralMesh();

			result.points = data.Points;
			result.hullNormals = data.HullNormals;
			result.InnerTetrahedronCount = data.Tetrahedrons.Count;
			result.cells = new List<Cell>(data.Tetrahedrons.Count + data.OuterCells.Count);
			foreach (var tetra in data.Tetrahedrons)
				result.cells.Add(new Tetrahedron(tetra, result));
			foreach (var outer in data.OuterCells)
				result.cells.Add(new OuterCell(outer, result));

			return result;
		}

		/// <summary>
		/// P0..P3 are point indices and N0..N3 are neighbor cell indices, where Ni is the cell
		/// crossed to when Pi's coordinate is the most negative. Init runs from the base
		/// constructors after the indices are set, so overrides can read them.
		/// </summary>
		public abstract class Cell
		{
			public int P0, P1, P2, P3;
			public readonly int N0, N1, N2, N3;

			protected abstract void Init(TetrahedralMesh mesh);
			public abstract Vector4 ToBarycentrics(Vector3 position, TetrahedralMesh mesh);

			public Cell(TetrahedralMeshData.CellData data, TetrahedralMesh mesh)
			{
				P0 = data.P0;
				P1 = data.P1;
				P2 = data.P2;
				P3 = data.P3;
				N0 = data.N0;
				N1 = data.N1;
				N2 = data.N2;
				N3 = data.N3;
				Init(mesh);
			}
			public Cell(BinaryReader reader, TetrahedralMesh mesh)
			{
				P0 = reader.ReadInt32();
				P1 = reader.ReadInt32();
				P2 = reader.ReadInt32();
				P3 = reader.ReadInt32();
				N0 = reader.ReadInt32();
				N1 = reader.ReadInt32();
				N2 = reader.ReadInt32();
				N3 = reader.ReadInt32();
				Init(mesh);
			}
		}

		public class OuterCell : Cell
		{
			public Vector3 Normal { get; private set; }
			public Matrix3x4 Matrix { get; private set; }

			public struct Matrix3x4
			{
				public Vector4 Row0, Row1, Row2;
				public static Vector3 operator *(Matrix3x4 m, Vector4 v) => new Vector3(m.Row0.Dot(v), m.Row1.Dot(v), m.Row2.Dot(v));
			}

			/// <summary>
			/// The normal of the hull triangle is flipped when needed so that it points the same
			/// way as P0's hull normal.
			/// </summary>
			private void ComputeNormal(TetrahedralMesh mesh)
			{
				IReadOnlyList<Vector3> meshPoints = mesh.Points;

				Vector3 t0 = meshPoints[P1] - meshPoints[P0];
				Vector3 t1 = meshPoints[P2] - meshPoints[P0];
				Normal = Vector3.Normalize(t0.Cross(t1));
				Vector3 extNormal = mesh.hullNormals[P0];
				if (Normal.Dot(extNormal) < 0)
					Normal = -Normal;
			}

			/// <summary>
			/// Moving each corner Pi to Pi + w·ni turns the plane test against a position into a
			/// cubic in w. The cross product of the moved edges is m0 + w(m1 + m2) + w²m3. Each
			/// row, applied to (position, 1), yields one lower coefficient. Dividing by the leading
			/// coefficient makes the cubic monic, so ToBarycentrics gets (b, c, d).
			/// </summary>
			private void ComputeMatrix(TetrahedralMesh mesh)
			{
				Vector3 ab = mesh.Points[P0] - mesh.Points[P2];
				Vector3 ab_ = mesh.hullNormals[P0] - mesh.hullNormals[P2];
				Vector3 ac = mesh.Points[P1] - mesh.Points[P2];
				Vector3 ac_ = mesh.hullNormals[P1] - mesh.hullNormals[P2];
				Vector3 a = mesh.Points[P2];
				Vector3 a_ = -mesh.hullNormals[P2];

				Matrix3x4 matrix;
				Vector3 m0 = ab.Cross(ac);
				Vector3 m1 = ab.Cross(ac_);
				Vector3 m2 = ab_.Cross(ac);
				Vector3 m3 = ab_.Cross(ac_);
				matrix.Row0 = new Vector4(m3.X, m3.Y, m3.Z, (m1 + m2).Dot(a_) - m3.Dot(a));
				Vector3 _m1 = m2 + m1;
				matrix.Row1 = new Vector4(_m1.X, _m1.Y, _m1.Z, m0.Dot(a_) - _m1.Dot(a));
				matrix.Row2 = new Vector4(m0.X, m0.Y, m0.Z, -m0.Dot(a));
				float denom = m3.Dot(a_);
				// When the leading coefficient is near zero, the rows stay unscaled and P3 changes
				// from -1, which makes ToBarycentrics use the quadratic or linear solve.
				if (GameMath.Abs(denom) > 1e-6f)
				{
					matrix.Row0 /= denom;
					matrix.Row1 /= denom;
					matrix.Row2 /= denom;
				}
				else
					P3 = -2;

				Matrix = matrix;
			}

			protected override void Init(TetrahedralMesh mesh)
			{
				ComputeNormal(mesh);
				ComputeMatrix(mesh);
			}

			public OuterCell(TetrahedralMeshData.CellData data, TetrahedralMesh mesh) : base(data, mesh) { }
			public OuterCell(BinaryReader reader, TetrahedralMesh mesh) : base(reader, mesh) { }

			/// <summary>
			/// Solves w³ + b·w² + c·w + d = 0 through the depressed cubic. With a positive
			/// discriminant there is one real root, formed from two real cube roots: for b = 0, c =
			/// 0, d = -8, q = 4 and delta = 16, so the cube roots are 2 and 0, giving 2.
			/// </summary>
			private static float CubicPolynomialRoot(float b, float c, float d)
			{
				double b_3 = b / 3d;
				double b_3_sq = b_3 * b_3;
				double p = c / 3d - b_3_sq;
				double q = (b_3 * c - d) / 2 - b_3_sq * b_3;
				double q_sq = q * q;
				double p_3 = p * p * p;
				double delta = q_sq + p_3;
				if (delta > 0)
				{
					double sqrt_delta = System.Math.Sqrt(delta);
					double c_ = q + sqrt_delta;
					if (c_ < 0) c_ = -System.Math.Pow(-c_, 1d / 3);
					else c_ = System.Math.Pow(c_, 1d / 3);
					double d_ = q - sqrt_delta;
					if (d_ < 0) d_ = -System.Math.Pow(-d_, 1d / 3);
					else d_ = System.Math.Pow(d_, 1d / 3);
					return (float)(c_ + d_ - b_3);
				}
				else
				{
					Angle phi_3 = Angle.FromRadians((float)(System.Math.Atan2(System.Math.Sqrt(-delta), q) / 3));
					float t = (float)(2 * System.Math.Sqrt(-p));
					float x0 = t * GameMath.Cos(phi_3) - (float)b_3;
					float x1 = t * GameMath.Cos(phi_3 + Angle.FromRadians(2.0943952f)) - (float)b_3;
					float x2 = t * GameMath.Cos(phi_3 + Angle.FromRadians(4.1887903f)) - (float)b_3;
					// Takes the smallest non-negative root. When no root is non-negative the result is 0.
					float min = float.MaxValue;
					if (x0 >= 0)
						min = x0;
					if (x1 >= 0 && x1 < min)
						min = x1;
					if (x2 >= 0 && x2 < min)
						min = x2;
					return min == float.MaxValue ? 0 : min;
				}
			}
			/// <summary>
			/// Returns the smaller root when both are non-negative, otherwise r1 when it is
			/// non-negative, else r2. For a = 1, b = -3, c = 2 the roots are 2 and 1, giving 1.
			/// </summary>
			private static float QuadraticPolynomialRoot(float a, float b, float c)
			{
				float s = GameMath.Sqrt(b * b - 4 * a * c);
				float r1 = (-b + s) * 0.5f / a;
				float r2 = (-b - s) * 0.5f / a;
				if (r1 >= 0)
				{
					if (r2 >= 0)
						return GameMath.Min(r1, r2);
					return r1;
				}
				return r2;
			}

			/// <summary>
			/// Computes weights for t0, t1, t2 in the triangle's plane. v3 is in-plane and
			/// perpendicular to v0, so dotting with v3 isolates t2's weight, and dotting with v0
			/// then yields t1's weight; any out-of-plane offset drops out.
			/// </summary>
			private static Vector3 ToBarycentrics(Vector3 t0, Vector3 t1, Vector3 t2, Vector3 point)
			{
				Vector3 v0 = t1 - t0, v1 = t2 - t0, v3 = v0.Cross(v1).Cross(v0);
				Vector3 v2 = point - t0;
				float d0 = v2.Dot(v0), d1 = v1.Dot(v0), d = -v0.Dot(v0);
				float d2 = v2.Dot(v3), d3 = v1.Dot(v3);

				float denom = d * d3;
				float v = d * d2 / denom;
				float w = (d1 * d2 - d3 * d0) / denom;
				return new Vector3(1 - v - w, w, v);
			}
			/// <summary>
			/// Finds the sweep offset w at which the moved triangle's plane passes through
			/// position, and takes position's weights in that triangle as the first three
			/// coordinates. The fourth coordinate is 0 for w ≥ 0, or w itself when negative, so a
			/// negative w steers SearchCell toward N3.
			/// </summary>
			public override Vector4 ToBarycentrics(Vector3 position, TetrahedralMesh mesh)
			{
				float w = (position - mesh.Points[P0]).Dot(Normal);
				Vector3 intersect = Matrix * new Vector4(position, 1);
				if (P3 == -1)
					w = CubicPolynomialRoot(intersect.X, intersect.Y, intersect.Z);
				else if (intersect.X != 0)
					w = QuadraticPolynomialRoot(intersect.X, intersect.Y, intersect.Z);
				else if (intersect.Y != 0)
					w = -intersect.Z / intersect.Y;
				else
					w = -intersect.Z;

				Vector3 t0 = mesh.Points[P0] + mesh.hullNormals[P0] * w;
				Vector3 t1 = mesh.Points[P1] + mesh.hullNormals[P1] * w;
				Vector3 t2 = mesh.Points[P2] + mesh.hullNormals[P2] * w;
				return new Vector4(ToBarycentrics(t0, t1, t2, position), w >= 0 ? 0 : w);
			}
		}

		public class Tetrahedron : Cell
		{
			public Ixtarex.Engine.Tetrahedron.Matrix3 BarycentricsMatrix;

			protected override void Init(TetrahedralMesh mesh)
			{
				IReadOnlyList<Vector3> meshPoints = mesh.Points;

				BarycentricsMatrix = Ixtarex.Engine.Tetrahedron.ComputeBarycentricsMatrix(meshPoints[P0], meshPoints[P1], meshPoints[P2], meshPoints[P3]);
			}
			/// <summary>
			/// Coordinates are taken relative to P3; the matrix columns give the weights of P0..P2,
			/// and P3 receives the remainder of 1.
			/// </summary>
			public override Vector4 ToBarycentrics(Vector3 position, TetrahedralMesh mesh)
			{
				Vector3 pt = position - mesh.Points[P3];
				float x = BarycentricsMatrix.Col0.Dot(pt);
				float y = BarycentricsMatrix.Col1.Dot(pt);
				float z = BarycentricsMatrix.Col2.Dot(pt);
				return new Vector4(x, y, z, 1 - x - y - z);
			}

			public Tetrahedron(TetrahedralMeshData.CellData data, TetrahedralMesh mesh) : base(data, mesh) { }
			public Tetrahedron(BinaryReader reader, TetrahedralMesh mesh) : base(reader, mesh) { }
		}
	}
}
