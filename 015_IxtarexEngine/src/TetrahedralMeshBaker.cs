/*
 * Builds a Delaunay tetrahedralization by Bowyer–Watson insertion inside an enclosing tetrahedron
 * whose corners are flagged as outer points, and exports it as TetrahedralMeshData. Faces are
 * shared by the tetrahedra on either side and carry the adjacency used by both the walking search
 * and the cavity flood fill. Inserting points outside the current box rebuilds everything from
 * scratch. Bake keeps tetrahedra with no outer corner as inner cells, and tetrahedra with exactly
 * one as outer cells over a hull triangle.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
	public class TetrahedralMeshBaker
	{
		private class Point
		{
			/// <summary>
			/// This counter is shared by every baker and reset to 0 by Init.
			/// </summary>
			public static int CurrentUID = 0;

			public Point(Vector3 position, bool outer = false)
			{
				Position = position;
				UID = CurrentUID++;
				Outer = outer;
			}
			public Vector3 Position { get; set; }
			public int UID { get; private set; }
			public bool Outer { get; set; }
		}
		private class Face
		{
			public Face(Point p0, Point p1, Point p2)
			{
				P0 = p0;
				P1 = p1;
				P2 = p2;
				T0 = null;
				T1 = null;
			}

			/// <summary>
			/// Points are compared by reference and in order, so the same triangle listed in
			/// another vertex order is a different key. The hash mixes UIDs in that same order:
			/// UIDs 0, 1, 2 give (391·23 + 1)·23 + 2 = 206864.
			/// </summary>
			public override bool Equals(object obj)
			{
				if (obj == null || !(obj is Face))
					return false;

				Face other = (Face)obj;
				return P0 == other.P0 && P1 == other.P1 && P2 == other.P2;
			}
			public override int GetHashCode()
			{
				int hash = 17 * 23 + P0.UID;
				hash = hash * 23 + P1.UID;
				hash = hash * 23 + P2.UID;
				return hash;
			}
			/// <summary>
			/// A face holds at most two tetrahedra; a third link is ignored.
			/// </summary>
			public void Link(Tetrahedron tH)
			{
				if (T0 == null)
					T0 = tH;
				else if (T1 == null)
					T1 = tH;
			}
			public void Unlink(Tetrahedron tH)
			{
				if (T0 == tH)
					T0 = null;
				else if (T1 == tH)
					T1 = null;
			}
			/// <summary>
			/// Returns null when tH is not linked to this face or when there is nothing on the
			/// other side.
			/// </summary>
			public Tetrahedron GetNeighbor(Tetrahedron tH)
			{
				if (T0 == tH)
					return T1;
				else if (T1 == tH)
					return T0;
				return null;
			}
			public int GetOuterPointCount()
			{
				int count = 0;
				if (P0.Outer)
					count++;
				if (P1.Outer)
					count++;
				if (P2.Outer)
					count++;
				return count;
			}
			/// <summary>
			/// Turns around the edge P1–P2. Starting from the tetrahedron across this face, it
			/// crosses faces that hold P1 and P2 in those positions without stepping back, until it
			/// reaches a tetrahedron with exactly one outer point.
			/// </summary>
			public Tetrahedron GetOuterNeighbor(Tetrahedron tH)
			{
				Tetrahedron prev = null;
				Tetrahedron n = GetNeighbor(tH);
				while (n.GetOuterPointCount() != 1)
				{
					for (int i = 0; i < 4; i++)
					{
						Face face = n.Faces[i];
						if (face != this && face.P1 == P1 && face.P2 == P2)
						{
							Tetrahedron _n = face.GetNeighbor(n);
							if (_n != prev)
							{
								prev = n;
								n = _n;
								break;
							}
						}
					}
				}
				return n;
			}
			public Point P0 { get; private set; }
			public Point P1 { get; private set; }
			public Point P2 { get; private set; }
			public Tetrahedron T0 { get; private set; }
			public Tetrahedron T1 { get; private set; }
		}
		private class Tetrahedron
		{
			public Tetrahedron(Point[] points, Face[] faces)
			{
				Points = points;
				Faces = faces;
				BarycentricsMatrix = Ixtarex.Engine.Tetrahedron.ComputeBarycentricsMatrix(Points[0].Position, Points[1].Position, Points[2].Position, Points[3].Position);
				Orient3D = GeometricPredicates.Orient3D(Points[0].Position, Points[1].Position, Points[2].Position, Points[3].Position);
			}
			public void Link()
			{
				foreach (Face face in Faces)
					face.Link(this);
			}
			public void Unlink()
			{
				foreach (Face face in Faces)
					face.Unlink(this);
			}
			public int GetOuterPointCount()
			{
				int count = 0;
				if (Points[0].Outer)
					count++;
				if (Points[1].Outer)
					count++;
				if (Points[2].Outer)
					count++;
				if (Points[3].Outer)
					count++;
				return count;
			}
			public Vector4 ToBarycentrics(Vector3 point)
			{
				Vector3 pt = new Vector3(point.X - Points[3].Position[0], point.Y - Points[3].Position[1], point.Z - Points[3].Position[2]);
				float x = BarycentricsMatrix.Col0.Dot(pt);
				float y = BarycentricsMatrix.Col1.Dot(pt);
				float z = BarycentricsMatrix.Col2.Dot(pt);
				return new Vector4(x, y, z, 1 - x - y - z);
			}
			/// <summary>
			/// InSphere's sign depends on vertex order, so it is read against Orient3D; a point
			/// exactly on the sphere counts as inside.
			/// </summary>
			public bool InCircumsphere(Vector3 p)
			{
				double insps = GeometricPredicates.InSphere(Points[0].Position, Points[1].Position, Points[2].Position,
					Points[3].Position, p);
				return (Orient3D > 0 && insps >= 0) || (Orient3D < 0 && insps <= 0);
			}
			public Point[] Points { get; private set; }
			public Face[] Faces { get; private set; }
			public double Orient3D { get; private set; }
			public Ixtarex.Engine.Tetrahedron.Matrix3 BarycentricsMatrix { get; private set; }

			public int DataIdx { get; set; }
		}

		/// <summary>
		/// A single point has no extent, so a box of size 1 around it is used; with no points, the
		/// box is placed around the origin.
		/// </summary>
		public TetrahedralMeshBaker(IEnumerable<Vector3> points = null)
		{
			if (points != null && points.Any())
			{
				AxisBox3 boundingBox = points.Count() == 1 ? AxisBox3.FromPointSize(points.First(), 1) : AxisBox3.FromPoints(points);
				Init(boundingBox);
				InsertPoints(points);
			}
			else
				Init(AxisBox3.FromPointSize(Vector3.Zero, 1));
		}

		/// <summary>
		/// A null return marks a duplicate position, which InsertPoints skips.
		/// </summary>
		private Point AddPoint(Vector3 position, bool outer = false)
		{
			if (!vertices.ContainsKey(position))
			{
				Point point = new Point(position, outer);
				vertices.Add(position, point);
				return point;
			}
			return null;
		}
		/// <summary>
		/// Tetrahedra that name the same triple in the same order share one Face and become
		/// neighbors through it.
		/// </summary>
		private Face GetOrAddFace(Point p0, Point p1, Point p2)
		{
			Face result, f = new Face(p0, p1, p2);
			if (!faces.TryGetValue(f, out result))
			{
				result = f;
				faces.Add(f, result);
			}
			return result;
		}
		/// <summary>
		/// Faces[i] is opposite Points[i], so the index of a barycentric coordinate selects the
		/// face to cross.
		/// </summary>
		private Tetrahedron AddTetrahedron(Point p0, Point p1, Point p2, Point p3)
		{
			Point[] points = { p0, p1, p2, p3 };
			Face[] fs =
			{
				GetOrAddFace(points[1], points[2], points[3]),
				GetOrAddFace(points[0], points[2], points[3]),
				GetOrAddFace(points[0], points[1], points[3]),
				GetOrAddFace (points[0], points[1], points[2])
			};

			Tetrahedron tetrahedron = new Tetrahedron(points, fs);
			tetrahedron.Link();
			tetrahedrons.Add(tetrahedron);
			return tetrahedron;
		}
		private void RemoveTetrahedron(Tetrahedron tH)
		{
			tH.Unlink();
			tetrahedrons.Remove(tH);
		}

		/// <summary>
		/// Performs the same walk as TetrahedralMesh.SearchCell, starting from the first
		/// tetrahedron the set enumerates.
		/// </summary>
		private Tetrahedron Search(Vector3 position)
		{
			Tetrahedron t = tetrahedrons.FirstOrDefault();
			if (t != null)
			{
				Tetrahedron prev = null;
				for (int i = 0, c = tetrahedrons.Count(); i < c; i++)
				{
					Vector4 barycentrics = t.ToBarycentrics(position);
					if (barycentrics.X >= 0 && barycentrics.Y >= 0 && barycentrics.Z >= 0 && barycentrics.W >= 0)
						break;

					Tetrahedron n;
					if (barycentrics.X < barycentrics.Y && barycentrics.X < barycentrics.Z && barycentrics.X < barycentrics.W)
						n = t.Faces[0].GetNeighbor(t);
					else if (barycentrics.Y < barycentrics.Z && barycentrics.Y < barycentrics.W)
						n = t.Faces[1].GetNeighbor(t);
					else if (barycentrics.Z < barycentrics.W)
						n = t.Faces[2].GetNeighbor(t);
					else
						n = t.Faces[3].GetNeighbor(t);

					if (n == prev)
						break;
					prev = t;
					t = n;
				}
			}
			return t;
		}

		/// <summary>
		/// Hull points, the non-outer corners of one-outer tetrahedra, are numbered first, so
		/// HullNormals covers exactly those indices; the other inner points follow them. Tetrahedra
		/// with two or more outer points are dropped. Inner cells take DataIdx values from 0, and
		/// outer cells continue after them.
		/// </summary>
		public TetrahedralMeshData Bake()
		{
			TetrahedralMeshData result = new TetrahedralMeshData();
			result.Points = new List<Vector3>(vertices.Count());
			Dictionary<int, int> innerPointsMap = new Dictionary<int, int>();
			int cellsCount = 0;
			List<Tetrahedron> innerTetrahedrons = new List<Tetrahedron>();
			List<Tetrahedron> outerTetrahedrons = new List<Tetrahedron>();
			foreach (var t in tetrahedrons)
			{
				int outerPoints = t.GetOuterPointCount();
				switch (outerPoints)
				{
					case 0:
						t.DataIdx = cellsCount++;
						innerTetrahedrons.Add(t);
						break;
					case 1:
						// Points[0] is treated as the outer corner, so indices 1..3 form the hull
						// triangle.
						for (int i = 1; i < 4; i++)
						{
							Point p = t.Points[i];
							if (!innerPointsMap.ContainsKey(p.UID))
							{
								result.Points.Add(p.Position);
								innerPointsMap.Add(p.UID, innerPointsMap.Count);
							}
						}
						outerTetrahedrons.Add(t);
						break;
				}
			}

			int pointsCount = result.Points.Count;
			Vector3[] hullNormals = new Vector3[pointsCount];
			// Each corner gains the triangle normal scaled by the sine of its corner angle,
			// computed as the cross product of two unit edges. All three crosses share one
			// direction, so the test against P flips them together.
			foreach (Tetrahedron T in outerTetrahedrons)
			{
				Vector3 P = T.Points[0].Position;
				int A = innerPointsMap[T.Points[1].UID];
				int B = innerPointsMap[T.Points[2].UID];
				int C = innerPointsMap[T.Points[3].UID];
				Vector3 AB = Vector3.Normalize(result.Points[B] - result.Points[A]);
				Vector3 BC = Vector3.Normalize(result.Points[C] - result.Points[B]);
				Vector3 CA = Vector3.Normalize(result.Points[A] - result.Points[C]);
				Vector3 AS = P - result.Points[A];
				Vector3 NA = AB.Cross(-CA);
				Vector3 NB = BC.Cross(-AB);
				Vector3 NC = CA.Cross(-BC);
				hullNormals[A] += AS.Dot(NA) < 0 ? -NA : NA;
				hullNormals[B] += AS.Dot(NB) < 0 ? -NB : NB;
				hullNormals[C] += AS.Dot(NC) < 0 ? -NC : NC;
			}
			result.HullNormals = new List<Vector3>(pointsCount);
			foreach (var n in hullNormals)
				result.HullNormals.Add(n.LengthSq > 0 ? Vector3.Normalize(n) : Vector3.Zero);

			foreach (var tetra in innerTetrahedrons)
			{
				foreach (Point p in tetra.Points)
				{
					if (!innerPointsMap.ContainsKey(p.UID))
					{
						result.Points.Add(p.Position);
						innerPointsMap.Add(p.UID, innerPointsMap.Count);
					}
				}
			}

			foreach (var t in outerTetrahedrons)
				t.DataIdx = cellsCount++;

			result.Tetrahedrons = new List<TetrahedralMeshData.CellData>(innerTetrahedrons.Count);
			// An inner tetrahedron's neighbor shares three non-outer points, so it is an inner or
			// one-outer tetrahedron that already has a DataIdx.
			foreach (var t in innerTetrahedrons)
				result.Tetrahedrons.Add(new TetrahedralMeshData.CellData()
				{
					P0 = innerPointsMap[t.Points[0].UID],
					P1 = innerPointsMap[t.Points[1].UID],
					P2 = innerPointsMap[t.Points[2].UID],
					P3 = innerPointsMap[t.Points[3].UID],
					N0 = t.Faces[0].GetNeighbor(t).DataIdx,
					N1 = t.Faces[1].GetNeighbor(t).DataIdx,
					N2 = t.Faces[2].GetNeighbor(t).DataIdx,
					N3 = t.Faces[3].GetNeighbor(t).DataIdx,
				});
			result.OuterCells = new List<TetrahedralMeshData.CellData>(innerTetrahedrons.Count);
			// P3 = -1 selects the cubic solve in TetrahedralMesh. Ni is the outer cell across the
			// hull edge opposite Pi; for example, N0 turns around the edge between Points[2] and
			// Points[3]. N3 lies across the hull triangle.
			foreach (var t in outerTetrahedrons)
				result.OuterCells.Add(new TetrahedralMeshData.CellData()
				{
					P0 = innerPointsMap[t.Points[1].UID],
					P1 = innerPointsMap[t.Points[2].UID],
					P2 = innerPointsMap[t.Points[3].UID],
					P3 = -1,
					N0 = t.Faces[1].GetOuterNeighbor(t).DataIdx,
					N1 = t.Faces[2].GetOuterNeighbor(t).DataIdx,
					N2 = t.Faces[3].GetOuterNeighbor(t).DataIdx,
					N3 = t.Faces[0].GetNeighbor(t).DataIdx,
				});

			// With no cells kept, every inserted position is still exported, because the enclosing
			// corners never enter vertices.
			if (!result.Points.Any())
				result.Points.AddRange(vertices.Keys);

			return result;
		}

		/// <summary>
		/// Creates one enclosing tetrahedron around a sphere centered on the box, with radius equal
		/// to the length of the box extent. Its corners stay out of vertices.
		/// </summary>
		private void Init(AxisBox3 boundingBox)
		{
			vertices.Clear();
			faces.Clear();
			tetrahedrons.Clear();

			Point.CurrentUID = 0;

			enclosingBox = boundingBox;

			Ixtarex.Engine.Tetrahedron enclosingTetrahedron = Ixtarex.Engine.Tetrahedron.FromInscribedSphere(enclosingBox.Center, enclosingBox.Extent.Length);
			Point p0 = new Point(enclosingTetrahedron.P0, true);
			Point p1 = new Point(enclosingTetrahedron.P1, true);
			Point p2 = new Point(enclosingTetrahedron.P2, true);
			Point p3 = new Point(enclosingTetrahedron.P3, true);
			AddTetrahedron(p0, p1, p2, p3);
		}

		/// <summary>
		/// Only tetrahedra reachable through faces from a bad tetrahedron are tested, so the cavity
		/// stays connected.
		/// </summary>
		private void AppendBadNeighborsRecursively(Tetrahedron tH, Vector3 position, List<Tetrahedron> badNeighbors)
		{
			for (int i = 0; i < 4; i++)
			{
				Tetrahedron n = tH.Faces[i].GetNeighbor(tH);
				if (n != null && !badNeighbors.Contains(n) && n.InCircumsphere(position))
				{
					badNeighbors.Add(n);
					AppendBadNeighborsRecursively(n, position, badNeighbors);
				}
			}
		}
		/// <summary>
		/// Because the enclosing corners are fixed, a larger box forces existing positions to be
		/// re-inserted together with the new ones.
		/// </summary>
		public void InsertPoints(IEnumerable<Vector3> points)
		{
			AxisBox3 boundingBox = AxisBox3.FromPoints(points);
			if (!enclosingBox.Contains(boundingBox))
			{
				points = vertices.Keys.Concat(points).ToArray();
				Init(AxisBox3.Union(enclosingBox, boundingBox));
			}

			List<Tetrahedron> badNeighbors = new List<Tetrahedron>();
			List<Face> boundaryFaces = new List<Face>();
			foreach (var point in points)
			{
				Point p = AddPoint(point);
				if (p != null)
				{
					Tetrahedron tH = Search(point);
					badNeighbors.Add(tH);
					AppendBadNeighborsRecursively(tH, p.Position, badNeighbors);
					// Faces with a non-bad or missing neighbor form the cavity boundary; faces
					// between two bad tetrahedra are dropped from the dictionary.
					foreach (var _tH in badNeighbors)
						foreach (var f in _tH.Faces)
						{
							Tetrahedron n = f.GetNeighbor(_tH);
							if (!badNeighbors.Contains(n))
								boundaryFaces.Add(f);
							else
								faces.Remove(f);
						}
					badNeighbors.ForEach(x => RemoveTetrahedron(x));
					badNeighbors.Clear();

					// The new point comes last, so Faces[3] is the boundary face itself, found
					// again in the dictionary and linked to the tetrahedron outside the cavity.
					foreach (var f in boundaryFaces)
						AddTetrahedron(f.P0, f.P1, f.P2, p);
					boundaryFaces.Clear();
				}
			}
		}

		/// <summary>
		/// The remaining positions are rebuilt over their own bounding box.
		/// </summary>
		public void RemovePoints(IEnumerable<Vector3> points)
		{
			foreach (var point in points)
				vertices.Remove(point);
			var _points = vertices.Keys.ToArray();
			Init(AxisBox3.FromPoints(_points));
			InsertPoints(_points);
		}
		/// <summary>
		/// Keeps the current box but drops every inserted point.
		/// </summary>
		public void Clear() => Init(enclosingBox);

		#region private
		private AxisBox3 enclosingBox;
		private Dictionary<Vector3, Point> vertices = new Dictionary<Vector3, Point>();
		private Dictionary<Face, Face> faces = new Dictionary<Face, Face>();
		private HashSet<Tetrahedron> tetrahedrons = new HashSet<Tetrahedron>();
		#endregion
	}
}
